/*
 * Looks up a logger's part number, product name, pressure range and accuracy in a fixed in-memory
 * table, keyed by the TypeId property and a maximum calibration pressure. Callers set TypeId first
 * and then call GetLoggerInfo, which fills the string and range properties when a row matches.
 * Each object also keeps one lazily created inner instance, which GetInstance hands out and
 * Dispose drops.
 */
using System;
using System.Data;
using System.Linq;

namespace Draretor.CalibrationCertificate
{
    public class LoggerInfo : IDisposable
    {
        private bool m_disposed = false;
        /// <summary>
        /// Created on the first GetInstance call and held per object, so it is not shared across
        /// LoggerInfo objects.
        /// </summary>
        private LoggerInfo m_loggerInfo = null;
        public LoggerInfo() { }

        public int TypeId { get; set; }

        public string PartNo { get; set; }
        public string ProductName { get; set; }
        public double PressureRange { get; set; }

        public string PressureAccuracy { get; set; }

        /// <summary>
        /// Returns the same inner object on every call until Dispose clears it. It is a separate
        /// LoggerInfo, not this one, so its properties start empty.
        /// </summary>
        public LoggerInfo GetInstance()
        {
            if (m_loggerInfo == null)
            {
                m_loggerInfo = new LoggerInfo();
            }
            return m_loggerInfo;
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The m_disposed flag makes repeated calls do nothing. The finalizer passes false, which
        /// leaves the inner reference alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
                return;

            if (disposing)
            { m_loggerInfo = null; }

            m_disposed = true;
        }

        ~LoggerInfo()
        {
            Dispose(false);
        }

        /// <summary>
        /// Matches by exact double equality, so the pressure must equal a table value exactly. For
        /// example, TypeId 19 with 1975 gives DI801, TD-Diver, range 1000 and 0.2% F.S. With no
        /// match it returns false and leaves the previous property values unchanged.
        /// </summary>
        public bool GetLoggerInfo(double maxCalibrationPressure)
        {
            var isSuccess = false;
            var dr =
                GetDiverTable().AsEnumerable()
                .Where(row =>
                     row.Field<int>("TypeId") == TypeId
                        &&
                    row.Field<double>("MaxCalibrationPressure") == maxCalibrationPressure).FirstOrDefault();
            if (dr != null)
            {
                PartNo = dr["PartNo"].ToString();
                PressureAccuracy = dr["PressureAccuracy"].ToString();
                ProductName = dr["ProductName"].ToString();
                PressureRange = Convert.ToDouble(dr["PressureRange"]);
                isSuccess = true;
            }
            return isSuccess;
        }

        /// <summary>
        /// Rebuilds the table on every call. Each TypeId and maximum calibration pressure pair
        /// appears once, so the first match is the only one.
        /// </summary>
        private DataTable GetDiverTable()
        {
            var dt = new DataTable();
            dt.Columns.Add("TypeId", typeof(int));
            dt.Columns.Add("PressureRange", typeof(double));
            dt.Columns.Add("MaxCalibrationPressure", typeof(double));
            dt.Columns.Add("PartNo", typeof(string));
            dt.Columns.Add("ProductName", typeof(string));
            dt.Columns.Add("PressureAccuracy", typeof(string));

            dt.Rows.Add(new object[] { 19, 150, 1075, "DI800", "Baro-Diver", "2 cmH2O" });
            dt.Rows.Add(new object[] { 19, 1000, 1975, "DI801", "TD-Diver", "0.2% F.S." });
            dt.Rows.Add(new object[] { 19, 2000, 2875, "DI802", "TD-Diver", "0.2% F.S." });
            dt.Rows.Add(new object[] { 19, 5000, 5575, "DI805", "TD-Diver", "0.2% F.S." });
            dt.Rows.Add(new object[] { 19, 10000, 10075, "DI810", "TD-Diver", "0.2% F.S." });

            dt.Rows.Add(new object[] { 21, 1000, 1975, "DI801-s", "TD-Diver", "0.2% F.S." });
            dt.Rows.Add(new object[] { 21, 2000, 2875, "DI802-s", "TD-Diver", "0.2% F.S." });
            dt.Rows.Add(new object[] { 21, 5000, 5575, "DI805-s", "TD-Diver", "0.2% F.S." });
            dt.Rows.Add(new object[] { 21, 10000, 10075, "DI810-s", "TD-Diver", "0.2% F.S." });

            dt.Rows.Add(new object[] { 24, 1000, 1975, "DI281", "CTD-Diver", "0.2% F.S." });
            dt.Rows.Add(new object[] { 24, 5000, 5575, "DI282", "CTD-Diver", "0.2% F.S." });
            dt.Rows.Add(new object[] { 24, 10000, 10075, "DI283", "CTD-Diver", "0.2% F.S." });
            dt.Rows.Add(new object[] { 24, 20000, 19075, "DI284", "CTD-Diver", "0.2% F.S." });
            return dt;
        }
    }
}
