/*
 * Keeps logger records in a SortedList keyed by their DateTime. There is at most one record per
 * timestamp, and enumeration, index access and FirstKey/LastKey follow chronological order. Add
 * silently ignores a record whose timestamp is already taken, while AddOrReplace updates the value
 * of the stored record.
 */
using System;
using System.Collections.Generic;

namespace DiverOffice.BL
{
    public class LoggerRecordCollection
    {
        #region Properties

        public SortedList<DateTime, LoggerRecord> Records { get; }

        #endregion

        #region Constructors

        public LoggerRecordCollection()
        {
            Records = new SortedList<DateTime, LoggerRecord>();
        }

        #endregion

        #region Functions

        /// <summary>
        /// Keeps the first record for a timestamp; later records with the same DateTime are dropped
        /// without error.
        /// </summary>
        public void Add(LoggerRecord loggerRecord)
        {
            if (!Records.ContainsKey(loggerRecord.DateTime))
            {
                Records.Add(loggerRecord.DateTime, loggerRecord);
            }
        }

        /// <summary>
        /// Returns null for a missing timestamp instead of throwing.
        /// </summary>
        public LoggerRecord this[DateTime dateTime]
        {
            get
            {
                try
                {
                    return Records[dateTime];
                }
                catch
                {
                    return null;
                }
            }
        }

        public LoggerRecord this[int index] => Records.Values[index];

        public bool Contains(DateTime dateTime)
        {
            return Records.ContainsKey(dateTime);
        }

        public int Count => Records.Count;

        public IList<DateTime> Keys => Records.Keys;

        /// <summary>
        /// FirstKey and LastKey throw ArgumentOutOfRangeException on an empty collection.
        /// </summary>
        public DateTime FirstKey => Records.Keys[0];

        public DateTime LastKey => Records.Keys[Keys.Count - 1];

        public void Clear()
        {
            Records.Clear();
        }

        public void Remove(DateTime dateTime)
        {
            if (Records.ContainsKey(dateTime))
            {
                Records.Remove(dateTime);
            }
        }

        /// <summary>
        /// For an existing timestamp, the stored record object stays in place and only its
        /// CurrentValue is overwritten; the incoming record's other fields are discarded. For
        /// example, a stored (10:00, 1.5, deleted) plus an incoming (10:00, 2.0) leaves (10:00,
        /// 2.0, deleted).
        /// </summary>
        public void AddOrReplace(LoggerRecord loggerRecord)
        {
            if (Records.ContainsKey(loggerRecord.DateTime))
            {
                var rec = loggerRecord.CurrentValue;
                Records.TryGetValue(loggerRecord.DateTime, out loggerRecord);
                loggerRecord.CurrentValue = rec;
                Records[loggerRecord.DateTime] = loggerRecord;
            }
            else
            {
                Records.Add(loggerRecord.DateTime, loggerRecord);
            }
        }

        public IEnumerator<LoggerRecord> GetEnumerator()
        {
            foreach (var item in Records.Values)
            {
                yield return item;
            }
        }

        #endregion
    }
}
