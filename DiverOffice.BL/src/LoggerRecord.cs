/*
 * Represents one timestamped logger reading: its value, serial number and correction factor, an
 * optional data-point key, flags for the deleted, resampled and QA/QC states, and two comment
 * strings. The value-taking constructors differ only in which of these they are given. Each one
 * sets the rest to defaults: a null key, false flags, empty strings and a zero correction factor.
 */
using System;

namespace DiverOffice.BL
{
    public class LoggerRecord
    {
        #region Attributes

        private double m_currentValue;

        /// <summary>
        /// Nullable key of the stored data point; constructors that take no PK_DataPoint argument
        /// leave it null.
        /// </summary>
        private long? m_PK_DataPoint;

        #endregion

        #region Constructors

        /// <summary>
        /// Stamps the record with the local time at construction (DateTime.Now) and a value of
        /// zero.
        /// </summary>
        public LoggerRecord()
        {
            m_PK_DataPoint = null;
            DateTime = DateTime.Now;
            m_currentValue = 0;
            Deleted = false;
            Resampled = false;
            QAQCd = false;
            Comments = "";
            SerialNumber = "";
            CorrectionFactor = 0;
            CommentsForApprove = "";
        }

        public LoggerRecord(DateTime dateTime, double recordValue)
        {
            m_PK_DataPoint = null;
            DateTime = dateTime;
            m_currentValue = recordValue;
            Deleted = false;
            Resampled = false;
            QAQCd = false;
            Comments = "";
            SerialNumber = "";
            CorrectionFactor = 0;
            CommentsForApprove = "";
        }

        /// <summary>
        /// Besides the two full constructors, this is the only one that takes the Deleted flag; the
        /// others start the record as not deleted.
        /// </summary>
        public LoggerRecord(DateTime dateTime, double recordValue, string serialNumber, bool isDeleted)
        {
            m_PK_DataPoint = null;
            DateTime = dateTime;
            m_currentValue = recordValue;
            Deleted = isDeleted;
            Resampled = false;
            QAQCd = false;
            Comments = "";
            SerialNumber = serialNumber;
            CorrectionFactor = 0;
            CommentsForApprove = "";
        }

        /// <summary>
        /// The only short constructor that takes a correction factor; the others without one leave
        /// it at 0.
        /// </summary>
        public LoggerRecord(DateTime dateTime, double recordValue, double correctionFactor, string serialNumber)
        {
            m_PK_DataPoint = null;
            DateTime = dateTime;
            m_currentValue = recordValue;
            CorrectionFactor = correctionFactor;
            Deleted = false;
            Resampled = false;
            QAQCd = false;
            Comments = "";
            SerialNumber = serialNumber;
            CommentsForApprove = "";
        }

        /// <summary>
        /// Restores a record with its key, flags and comments but sets the correction factor to 0;
        /// the next overload keeps a given factor.
        /// </summary>
        public LoggerRecord(long? PK_DataPoint, DateTime dateTime, double recordValue, string serialNumber,
            bool isDeleted, bool isResampled, bool isQAQCd, string comments, string commentsForApprove)
        {
            m_PK_DataPoint = PK_DataPoint;
            DateTime = dateTime;
            m_currentValue = recordValue;
            CorrectionFactor = 0;
            SerialNumber = serialNumber;
            Deleted = isDeleted;
            Resampled = isResampled;
            QAQCd = isQAQCd;
            Comments = comments;
            CommentsForApprove = commentsForApprove;
        }

        public LoggerRecord(long? PK_DataPoint, DateTime dateTime, double recordValue, double correctionFactor,
            string serialNumber, bool isDeleted, bool isResampled, bool isQAQCd, string comments,
            string commentsForApprove)
        {
            m_PK_DataPoint = PK_DataPoint;
            DateTime = dateTime;
            m_currentValue = recordValue;
            CorrectionFactor = correctionFactor;
            SerialNumber = serialNumber;
            Deleted = isDeleted;
            Resampled = isResampled;
            QAQCd = isQAQCd;
            Comments = comments;
            CommentsForApprove = commentsForApprove;
        }

        /// <summary>
        /// Copies the key, timestamp, value, serial number, flags and comments field by field.
        /// These are all value types or strings, so the two records share no mutable state.
        /// </summary>
        public LoggerRecord(LoggerRecord loggerRecord)
        {
            if (loggerRecord == null)
            {
                return;
            }

            m_PK_DataPoint = loggerRecord.PK_DataPoint;
            DateTime = loggerRecord.DateTime;
            m_currentValue = loggerRecord.CurrentValue;
            SerialNumber = loggerRecord.SerialNumber;
            Deleted = loggerRecord.Deleted;
            Resampled = loggerRecord.Resampled;
            QAQCd = loggerRecord.QAQCd;
            Comments = loggerRecord.Comments;
            CommentsForApprove = loggerRecord.CommentsForApprove;
        }

        #endregion

        #region Properties

        public long? PK_DataPoint
        {
            get => m_PK_DataPoint;
            set => m_PK_DataPoint = value;
        }

        public double CurrentValue
        {
            get => m_currentValue;
            set => m_currentValue = value;
        }

        /// <summary>
        /// LoggerRecordCollection uses this as its sort key at insertion, so changing it on a
        /// record already in a collection does not move the record.
        /// </summary>
        public DateTime DateTime { get; set; }

        public string SerialNumber { get; set; }

        public bool Deleted { get; set; }

        public bool Resampled { get; set; }

        public bool QAQCd { get; set; }

        public string Comments { get; set; }

        /// <summary>
        /// Only the correction-factor constructors and this setter change it from 0.
        /// </summary>
        public double CorrectionFactor { get; set; }
        public string CommentsForApprove { get; set; }

        #endregion
    }
}
