/*
 * Keeps a list of external storage devices of two kinds, each entry recording its type, drive
 * name, volume label and a selection flag. DiverMate entries take the caller's drive name and
 * label, while DiverPocket entries always use the class's fixed label and drive name. Selection is
 * set through SetSelectedStatus, which clears every other entry, and read back through
 * GetSelectFieldDevice as an index. The removal methods take entries out by type.
 * FieldDeviceException carries messages and inner exceptions for device connection errors.
 */
using System;

namespace DiverOffice.BL
{
    /// <summary>
    /// 外部裝置資訊。
    /// </summary>
    public class FieldDevice
    {
        /// <summary>
        /// 卷標名稱。
        /// </summary>
        public string VolumeLabel { get; set; }

        /// <summary>
        /// 此外部裝置是否已被使用者挑選。
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// 外部裝置類型。
        /// </summary>
        public FieldDeviceType Type { get; set; }

        /// <summary>
        /// 磁碟機名稱(ex - E:、DP)。
        /// </summary>
        public string DriveName { get; set; }

        /// <summary>
        /// 初始化外部裝置資訊。
        /// </summary>
        public FieldDevice() { }

    }

    /// <summary>
    /// 外部裝置群。
    /// </summary>
    public class FieldDeviceCollection
    {
        #region(constant)

        // 預設的 Diver-Pocket 卷標名稱 
        private const string DIVERPOCKETLABLENAME = "Diver-Pocket";

        // 預設的 Diver-Pocket 磁碟機名稱
        private const string DIVERPOCKETVOLUMNNAME = "DP";

        #endregion

        #region(variable)

        // 外部儲存裝置清單
        private readonly System.Collections.ArrayList m_fieldDevice;

        #endregion

        /// <summary>
        /// 初始化(1)外部裝置群。
        /// </summary>
        public FieldDeviceCollection()
        {
            // Only the two add methods insert into this list, so every element is a FieldDevice,
            // and the casts in the other methods depend on that.
            m_fieldDevice = new System.Collections.ArrayList();
        }

        /// <summary>
        /// 取得外部裝置群數量。
        /// </summary>
        public int Length
        { get => m_fieldDevice.Count; }

        /// <summary>
        /// 主要提供給 GUI 的下拉清單來取得外部裝置群的指定元素的顯示內容(EX - [E:] VolumeLabel1)；或是取得下拉清單已選中的項目。
        /// </summary>
        /// <param name="index">指定的清單索引值</param>
        /// <returns>根據索引值返回清單的值</returns>
        public FieldDevice this[int index]
        { get => (index >= 0) ? m_fieldDevice?[index] as FieldDevice : null; }

        /// <summary>
        /// 將外部儲存裝置(DiverMate)加入清單。
        /// </summary>
        /// <param name="driveName"> 磁碟機名稱(E:、 X10)。</param>
        /// <param name="volumeLabel">卷標名稱。</param>
        public void AddFieldDeviceForDiverMate(string driveName,string volumeLabel)
        {
            // The drive name and label are stored as given; nothing checks for duplicates, so
            // adding the same drive twice leaves two entries.
            FieldDevice fieldDevice = new FieldDevice
            {
                Type = FieldDeviceType.DiverMate,
                VolumeLabel = volumeLabel,
                DriveName = driveName
            };
            m_fieldDevice.Add(fieldDevice);
        }

        /// <summary>
        /// 將外部儲存裝置(DiverPocket)加入清單。
        /// </summary>
        public void AddFieldDeviceForDiverPocket()
        {
            // Each call appends another DiverPocket entry with the fixed label and drive name,
            // even if one is already in the list.
            FieldDevice fieldDevice = new FieldDevice
            {
                Type = FieldDeviceType.DiverPocket,
                VolumeLabel = DIVERPOCKETLABLENAME,
                DriveName = DIVERPOCKETVOLUMNNAME
            };

            m_fieldDevice.Add(fieldDevice);
        }

        /// <summary>
        /// 列挙出目前已選擇的外部儲存裝置索引值。
        /// </summary>
        /// <param name="index">已選擇的外部儲存裝置索引值(已選擇則大於或等於0)。</param>
        public void GetSelectFieldDevice(out int index)
        {
            // -1 stands for no selection. The loop does not stop at the first match, so when
            // several entries are selected the last one wins: if entries 1 and 3 are selected,
            // index is 3.
            index = -1;
            for (int i = 0; i < Length; i++)
            {
                if ((m_fieldDevice[i] as FieldDevice).Selected)
                {
                    index = i;
                }
            }
        }

        /// <summary>
        /// 將清單內所有DiverMate 移除。
        /// </summary>
        /// <returns>成功回True，否則False。</returns>
        public bool RemoveAllFieldDeviceForDiverMate()
        {
            bool res = true;

            // i holds the current count. After RemoveAt shifts later items down, both i and j are
            // decremented so the same slot is checked again. For [Mate, Mate, Pocket], j=0 removes
            // the first Mate, j returns to 0 and removes the second, and the Pocket at j=0 is
            // kept.
            for (int i = m_fieldDevice.Count, j = 0; j < i; j++)
            {
                if ((int)((m_fieldDevice[j] as FieldDevice).Type) == (int)FieldDeviceType.DiverMate)
                {
                    m_fieldDevice.RemoveAt(j);
                    i--;
                    j--;
                }
            }

            // Callers get true in every case, including an empty list or one with no DiverMate
            // entries.
            return res;
        }

        /// <summary>
        /// 移除清單內的 DiverPocket。
        /// </summary>
        /// <returns>成功回True，否則False。</returns>
        public bool RemoveFieldDeviceForDiverPocket()
        {
            bool bDeleted = false;
            // Only the first DiverPocket found is removed, and the result is false when there is
            // none. The break also stops the loop before it can use the count in i, which no
            // longer matches the list after RemoveAt.
            for (int i = m_fieldDevice.Count, j = 0; j < i; j++)
            {
                if ((m_fieldDevice[j] as FieldDevice).Type == FieldDeviceType.DiverPocket)
                {
                    m_fieldDevice.RemoveAt(j);
                    bDeleted = true;
                    break;
                }
            }

            return bDeleted;
        }

        /// <summary>
        /// 設定指定外部裝置在外部裝置群裡頭的選取狀態。
        /// </summary>
        /// <param name="index">外部裝置群裡頭的指標。</param>
        /// <param name="status">若此外部裝置已被選取，傳回 true，否則傳回 false。</param>
        public void SetSelectedStatus(int index, bool status)
        {
            // The entry at index gets status and every other entry is cleared. An index outside
            // the list, such as -1, leaves every entry unselected, and so does a status of false.
            for (int i = 0; i < Length; i++)
            {
                if (i == index)
                {
                    this[i].Selected = status;
                }
                else
                {
                    this[i].Selected = false;
                }
            }
        }       
    }

    /// <summary>
    /// 此文件描述外部裝置在連線時發生的錯誤信息。
    /// </summary>
    public class FieldDeviceException : ApplicationException
    {

        /// <summary>
        /// 初始化(2)外部裝置在連線時發生的錯誤信息物件。
        /// </summary>
        public FieldDeviceException() { }

        /// <summary>
        /// 初始化(2)外部裝置在連線時發生的錯誤信息物件。
        /// </summary>
        /// <param name="strMessage">錯誤訊息。</param>
        public FieldDeviceException(string strMessage)
            : base(strMessage) { }

        /// <summary>
        /// 初始化(2)外部裝置在連線時發生的錯誤信息物件。
        /// </summary>
        /// <param name="strMessage">錯誤訊息。</param>
        /// <param name="inner">在上一個 System.Exception，它會導致目前的例外狀況發生。</param>
        public FieldDeviceException(string strMessage, Exception inner)
            : base(strMessage, inner) { }
    }
}
