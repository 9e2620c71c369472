/*
 * Parses a byte buffer of fixed-size measurement records that comes in one of two layouts, told
 * apart by its first four bytes. The constructor stores the buffer and lets CheckBlob read any
 * header and pick the record size. It then calls Reset to place Pointer on the first record. Each
 * ReadRecord call decodes the record at Pointer and advances Pointer past it, so callers loop
 * Count times after construction or a Reset. The extended layout has a 12-byte header, then the
 * records, then a comment block that is copied into BufferOfComments.
 */
using System;
using System.Text;

namespace DiverOffice.BL
{
    public class Blob
    {
        /// <summary>
        /// True when the first four bytes equal m_QAQCFlag; this decides the header size, the
        /// record size and whether ReadRecord decodes the extra fields.
        /// </summary>
        private readonly bool m_QAQCblob;
        private readonly int m_lenOfFlag = sizeof(int);
        private readonly uint m_QAQCFlag = uint.MaxValue;
        /// <summary>
        /// Byte length of the comment block, read from header bytes 8 to 11.
        /// </summary>
        private int m_lengthOfComments;
        /// <summary>
        /// Byte length of the record area, read from header bytes 4 to 7; Count divides this
        /// instead of the whole buffer so that the header and comments are not counted as records.
        /// </summary>
        private int m_lengthOfExtendRecord;

        public Blob(byte[] bytesBuffer)
        {
            Buffer = bytesBuffer;

            m_QAQCblob = CheckBlob();

            Reset();
        }

        public byte[] Buffer { get; set; }

        public byte[] BufferOfComments { get; set; }

        public int Count
        {
            get
            {
                // Example: an extended blob with a record length of 72 gives 72 / 36 = 2 records;
                // a plain 100-byte buffer gives 100 / 20 = 5, and integer division drops any
                // remainder.
                if (m_QAQCblob)
                {
                    return m_lengthOfExtendRecord / currentNumberOfBytesPerRecord;
                }
                else
                {
                    return Buffer.Length / currentNumberOfBytesPerRecord;
                }
            }
        }

        public int Pointer { get; set; }

        public int PointerOfComments { get; set; }

        /// <summary>
        /// Each field is copied byte by byte into a local's memory, so values are read in the
        /// machine's byte order. A plain record is 4 + 8 + 8 = 20 bytes; an extended one adds 8 + 5
        /// + 3 for 36. The comment outputs are always returned empty.
        /// </summary>
        public unsafe void ReadRecord(out int nParameterID, out double nRecordValue, out long lRecordTime, out double nOriginalValue,
            out string serialNumber, out bool isDeleted, out bool isResampled, out bool isQAQCd, out string comments, out string commentsForApprove)
        {
            byte* ptr;
            int lOriginalParameterID;
            ptr = (byte*)&lOriginalParameterID;

            for (int i = 0; i < 4; i++)
            {
                ptr[i] = Buffer[Pointer];

                Pointer++;
            }

            double lOriginalRecordValue;
            ptr = (byte*)&lOriginalRecordValue;

            for (int i = 0; i < 8; i++)
            {
                ptr[i] = Buffer[Pointer];

                Pointer++;
            }

            long lOriginalRecordTime;
            ptr = (byte*)&lOriginalRecordTime;

            for (int i = 0; i < 8; i++)
            {
                ptr[i] = Buffer[Pointer];

                Pointer++;
            }

            nParameterID = lOriginalParameterID;

            nRecordValue = lOriginalRecordValue;

            lRecordTime = lOriginalRecordTime;

            // Defaults for plain records, which carry none of these fields.
            nOriginalValue = 0;
            serialNumber = "";
            isDeleted = false;
            isQAQCd = false;
            isResampled = false;

            comments = "";
            commentsForApprove = "";

            if (m_QAQCblob)
            {
                double lOriginalValue;
                ptr = (byte*)&lOriginalValue;

                for (int i = 0; i < 8; i++)
                {
                    ptr[i] = Buffer[Pointer];

                    Pointer++;
                }

                nOriginalValue = lOriginalValue;


                byte[] sn = new byte[numberOfBytesPerSerialNumber];

                for (int i = 0; i < numberOfBytesPerSerialNumber; i++)
                {
                    sn[i] = Buffer[Pointer];

                    Pointer++;
                }

                // The serial number is five ASCII bytes; NUL padding is removed, so a shorter
                // serial comes back without trailing zero characters.
                serialNumber = Encoding.ASCII.GetString(sn).Replace("\0", "");

                // Each flag takes one byte, and any nonzero byte reads as true.
                isDeleted = BitConverter.ToBoolean(Buffer, Pointer);
                Pointer++;
                isResampled = BitConverter.ToBoolean(Buffer, Pointer);
                Pointer++;
                isQAQCd = BitConverter.ToBoolean(Buffer, Pointer);
                Pointer++;
            }
        }

        public void Reset()
        {
            if (m_QAQCblob)
            {
                Pointer = m_lenOfFlag + 4 + 4;  //m_QAQC flag = 4 + the length of extend records (4) + the length of comments (4)
                PointerOfComments = 0;
            }
            else
            {
                // Plain buffers have no header, so records start at byte 0; this also undoes the
                // four bytes that CheckBlob consumed.
                Pointer = 0;
            }
        }

        /// <summary>
        /// Reads the flag from wherever Pointer stands, which is 0 only during construction; it
        /// relies on field initializers having already set m_lenOfFlag and m_QAQCFlag.
        /// </summary>
        private unsafe bool CheckBlob()
        {
            bool isQAQCblob = true;
            byte* ptr;
            uint lqaqcFlag;

            ptr = (byte*)&lqaqcFlag;

            for (int i = 0; i < 4; i++)
            {
                ptr[i] = Buffer[Pointer];

                Pointer++;
            }

            isQAQCblob = lqaqcFlag == m_QAQCFlag;


            if (isQAQCblob)
            {
                currentNumberOfBytesPerRecord = numberOfBytesPerExtendRecord;

                // Header bytes 4 to 7 land in indices 0 to 3; the index shift assumes m_lenOfFlag
                // is 4.
                byte[] buffer = new byte[4];
                for (int i = m_lenOfFlag; i < m_lenOfFlag + 4; i++)
                {
                    buffer[i - 4] = Buffer[i];

                    Pointer++;
                }

                m_lengthOfExtendRecord = BitConverter.ToInt32(buffer, 0);

                buffer = new byte[4];
                for (int i = m_lenOfFlag + 4; i < m_lenOfFlag + 4 + 4; i++)
                {
                    buffer[i - 4 - m_lenOfFlag] = Buffer[i];

                    Pointer++;
                }

                m_lengthOfComments = BitConverter.ToInt32(buffer, 0);

                BufferOfComments = new byte[m_lengthOfComments];

                // Comments start right after the records; for example, a record length of 72 puts
                // them at 72 + 12 = 84.
                Array.Copy(Buffer, m_lengthOfExtendRecord + 4 + 4 + 4, BufferOfComments, 0, m_lengthOfComments);
            }
            else
            {
                currentNumberOfBytesPerRecord = numberOfBytesPerRecord;
            }


            return isQAQCblob;
        }
        /// <summary>
        /// Starts at the extended size, but CheckBlob overwrites it for whichever layout it finds.
        /// </summary>
        private int currentNumberOfBytesPerRecord = numberOfBytesPerExtendRecord;
        private const int numberOfBytesPerExtendRecord = 36;
        private const int numberOfBytesPerRecord = 20;
        private const int numberOfBytesPerSerialNumber = 5;
    }
}
