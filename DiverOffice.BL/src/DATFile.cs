using System.Collections;
using System.Xml.Serialization;

namespace DiverOffice.BL
{
    /// <summary>
    /// A DAT file of a project folder (ProjectSettings.xml of a field device): its name, the Diver type id
    /// and the parameters with their range and reference.
    /// </summary>
    [XmlRoot("DATFile")]
    public class DATFile
    {
        /// <summary>
        /// Name of the DAT file.
        /// </summary>
        [XmlAttribute("FileName")]
        public string m_fileName = string.Empty;

        /// <summary>
        /// Diver type id; 0 when unknown.
        /// </summary>
        [XmlAttribute("TypeId")]
        public int m_typeId = 0;

        /// <summary>
        /// Parameters of the file.
        /// </summary>
        [XmlArray("Parameters")]
        [XmlArrayItem("Parameters", typeof(Parameter))]
        public ArrayList m_parameters = new ArrayList();
    }
}
