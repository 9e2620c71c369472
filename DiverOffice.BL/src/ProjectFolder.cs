using System.Collections;
using System.Xml.Serialization;

namespace DiverOffice.BL
{
    /// <summary>
    /// 此類別用來描述工作區。
    /// </summary>
    [XmlRoot("ProjectFolder")]
    public class ProjectFolder
    {
        /// <summary>
        /// 工作區名稱。
        /// </summary>
        [XmlAttribute("ProjectName")]
        public string m_projectName = string.Empty;

        /// <summary>
        /// 所有檔案的名稱。
        /// </summary>
        [XmlArray("FileNames")]
        [XmlArrayItem("FileNames", typeof(DATFile))]
        public ArrayList m_fileNames;

        /// <summary>
        /// 取得檔案的個數。
        /// </summary>
        public int Length
        { get => m_fileNames?.Count ?? 0; }
    }

    /// <summary>
    /// 此類別用來描述工作區集合。
    /// </summary>
    public class ProjectFolderCollection
    {
        /// <summary>
        /// 工作區集合。
        /// </summary>
        [XmlArray("ProjectFolder")]
        [XmlArrayItem("ProjectFolder", typeof(ProjectFolder))]
        public ArrayList m_projectFolder;

        /// <summary>
        /// 初始化(1)工作區集合。
        /// </summary>
        public ProjectFolderCollection()
        {
            m_projectFolder = new ArrayList();
        }

        /// <summary>
        /// 工作區個數。
        /// </summary>
        public int Length
        {get => m_projectFolder.Count;}

        /// <summary>
        /// 列挙出指定工作區的實體。
        /// </summary>
        /// <param name="index">指定工作區的索引值。</param>
        /// <returns>返回指定工作區的實體。</returns>
        public ProjectFolder this[int index]
        { get => (index < 0) ? null : m_projectFolder[index] as ProjectFolder; }

        /// <summary>
        /// 清除集合。
        /// </summary>
        public void Clear()
        { m_projectFolder.Clear(); }
    }
}
