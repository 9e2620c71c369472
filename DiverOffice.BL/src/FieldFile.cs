using System;
using System.Collections;
using System.IO;

namespace DiverOffice.BL
{
    /// <summary>
    /// 實地檔案資訊。
    /// </summary>
    public class FieldFile
    {
        /// <summary> 本地端檔案名稱 ( BladesID_TimeStart_TimEnd )。</summary>
        public string DestName { get; set; } = string.Empty;

        /// <summary> 本地端根目錄。</summary>
        public string DestPath { get; set; } = string.Empty;

        /// <summary> QAQC 檢查報告 (作為檢查依據)。</summary>
        public string QAQCReport { get; set; } = string.Empty;

        /// <summary> 來源端(資料卡)檔名 ( CK180614BA75FE583A_20131129T185400_20131129T193844.dlf )。</summary>
        public string SourceName { get; set; } = string.Empty;

        /// <summary> 來源端(資料卡)目錄 ( 最後一層為BladesID )。</summary>
        public string SourcePath { get; set; } = string.Empty;

        /// <summary> 檔案是否已成功匯入勾選。</summary>
        public bool IsImportedSuccessfully { get; set; }

        /// <summary> 來源檔案是否已經被刪除勾選。</summary>
        public bool IsSourceDeleted { get; set; }

        /// <summary> 壞檔報告。</summary>
        public string CorruptedReport { get; set; } = string.Empty;

        /// <summary>
        /// 包含檔名(本地目錄路徑 + 完整的檔名)。
        /// </summary>
        public string FullNameOfDest { get => Path.Combine(DestPath, DestName); }

        /// <summary>
        /// 包含檔名(來源目錄路徑 + 完整的檔名)。
        /// </summary>
        public string FullNameOfSource { get => Path.Combine(SourcePath, SourceName); }

        /// <summary>
        /// 初始化實地檔案資訊。
        /// </summary>
        public FieldFile()
        {
        }


    }

    /// <summary>
    /// 實地檔案群。此類別用來方便讀取實地檔案群並進行指定的動作。
    /// </summary>
    public class FieldFileCollection
    {
        #region(variable)
        /// <summary>
        /// 本地端工作目錄。
        /// </summary>
        public string DestPath { get; set; } = string.Empty;

        /// <summary>
        /// 所有來源檔案的集合。
        /// </summary>
        private readonly ArrayList m_fieldFiles;
        #endregion

        /// <summary>
        /// 初始化(1)實地檔案群。
        /// </summary>
        public FieldFileCollection()
        {
            m_fieldFiles = new ArrayList();
        }

        /// <summary>
        /// 欲讀取總檔案數。
        /// </summary>
        public int Length
        {
            get
            {
                return m_fieldFiles == null ? 0 : m_fieldFiles.Count;
            }
        }

        /// <summary>
        /// 主要提供給 GUI 的下拉清單來取得實地檔案群的指定元素的顯示內容，
        /// 或是取得下拉清單已選中的項目。
        /// </summary>
        /// <param name="index">指定的清單索引值。</param>
        /// <returns>根據索引值返回清單的值。</returns>
        public FieldFile this[int index]
        {
            get
            {
                if (index < 0)
                {
                    return null;
                }

                return m_fieldFiles?[index] as FieldFile;
            }
        }

        /// <summary>
        /// 加入一個新的實地檔案到群組裡。
        /// </summary>
        /// <param name="sourceName">來源檔案名稱。</param>
        /// <param name="sourcePath">來源目錄路徑。</param>
        public void AddSourceFile(string sourceName, string sourcePath)
        {
            FieldFile ff = new FieldFile
            {
                SourceName = sourceName,    // 來源檔案名稱。
                SourcePath = sourcePath,    // 來源目錄路徑。
                DestName = sourceName,      // 先將目的檔案名稱指定為與來源檔案名稱相同。
                DestPath = DestPath          // 未來的的目的檔案目錄路徑指定為基準目錄路徑。
            };
            m_fieldFiles.Add(ff);
        }

        /// <summary>
        /// 清空資料。
        /// </summary>
        public void Clear()
        {
            m_fieldFiles.Clear();
        }

        /// <summary>
        /// 搜尋指定的檔案。
        /// </summary>
        /// <param name="fileName">完整的檔名(本地目錄路徑 + 完整的檔名)。</param>
        /// <returns>若搜尋到檔名與引數指定的檔名相同，則會返回該檔名的實地檔案資訊。</returns>
        public FieldFile FindFieldFile(string fileName)
        {
            for (int i = 0; i < Length; i++)
            {
                FieldFile ff = (m_fieldFiles[i] as FieldFile);
                if (ff.FullNameOfDest.Equals(fileName))
                {
                    return ff;
                }
            }
            return null;
        }

    }
}
