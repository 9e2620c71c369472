/*
 * Defines a calibration history row with read-only fields (time, sequence number, value array) and
 * an abstract controller that reads, parses and writes the device's calibration history table.
 * GetInstance picks the CTD24 or 12/17 implementation by type id, as the calibration controller
 * does. TryParseM40 wraps the subclass parser so that any exception becomes a false result.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace DiverOffice.BL.CtdUserCalibration
{
    #region Namespaces

    #endregion

    public class CalibrationHistoryRow
    {
        public int SequenceNumber => sequenceNumber;

        public DateTime CalibrationTime => calibrationTime;

        public int[] R => r;

        private readonly int[] r;
        private readonly DateTime calibrationTime;
        private readonly int sequenceNumber;

        public CalibrationHistoryRow(DateTime dtCalibrationTime, int nSequenceNumber, Int32[] nR)
        {
            calibrationTime = dtCalibrationTime;
            sequenceNumber = nSequenceNumber;
            // The array is stored as given, so later changes to the caller's array show through R.
            r = nR;
        }
    }

    public abstract class CalibrationHistoryController
    {
        #region Static Member variables
        private static CalibrationHistoryController _calibrationHistoryController;

        /// <summary>
        /// Sixteen rows; the CTD24 reader reads no more than this.
        /// </summary>
        public const int NUMBEROFROWSINCALIBRATIONHISTORYTABLE = 16;

        public abstract bool GetCalibrationHistory(DataTable dtHistoryTable);

        public abstract bool ReadHistoryData(out List<CalibrationHistoryRow> calibrationHistoryList);

        public abstract CalibrationHistoryRow ParseCalHistoryRow(byte[] calHistoryM40);

        public abstract bool WriteCalibrationRowToHistory(CalibrationHistoryRow calibrationHistoryRow, int row);

        #endregion

        #region Construction/Destruction

        protected CalibrationHistoryController() { }

        #endregion

        #region Operation

        /// <summary>
        /// Builds a new controller on every call and stores it in the static field.
        /// </summary>
        public static CalibrationHistoryController GetInstance(int typeId)
        {
            if (typeId == (int)TypeID.CTD24)
                _calibrationHistoryController = new CalibrationHistoryControllerCtd24();
            else
                _calibrationHistoryController = new CalibrationHistoryControllerCtd12_17();

            return _calibrationHistoryController;
        }

        /// <summary>
        /// Catches every exception from ParseCalHistoryRow, whatever its cause, and reports it as
        /// false with a null row.
        /// </summary>
        public bool TryParseM40(byte[] calHistoryM40, out CalibrationHistoryRow calibrationHistoryRow)
        {
            calibrationHistoryRow = null;
            try
            {
                calibrationHistoryRow = ParseCalHistoryRow(calHistoryM40);
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

    }
}
