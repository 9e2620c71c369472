/*
 * Reads calibration history from 12 and 17 type CTD-Divers and summarises each user calibration
 * against the factory one. ReadHistoryData reads up to 16 slots of 64 bytes and stops at the first
 * later slot that fails to parse. GetCalibrationHistory turns every row with a sequence number
 * above 1 into a table row holding its time and its mean resistance ratio to row 1.
 * ParseCalHistoryRow decodes one slot, and WriteCalibrationRowToHistory reports failure without
 * writing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace DiverOffice.BL.CtdUserCalibration
{
    class CalibrationHistoryControllerCtd12_17 : CalibrationHistoryController
    {
        private readonly LoggerController _loggerController;

        public CalibrationHistoryControllerCtd12_17()
        {
            _loggerController = LoggerController.GetInstance();
        }

        public override bool GetCalibrationHistory(DataTable dtHistoryTable)
        {
            _loggerController.GetTypeIDLoggerUnchangableInfoAndInitialLoggerConnection();
            if (!_loggerController.Is12CTDDiver() && !_loggerController.Is17CTDDiver())
                return false;
            if (!ReadHistoryData(out var calibrationHistoryList))
                return false;

            // Row 1 is taken as the factory calibration that every later row is compared against.
            var factoryCal = calibrationHistoryList.FirstOrDefault(x => x.SequenceNumber == 1);
            foreach (var row in calibrationHistoryList)
            {
                if (row.SequenceNumber > 1)
                {
                    DataRow drHistoryRow = dtHistoryTable.NewRow();
                    double sumRatio = 0.0;
                    int numOffset = 2; // CH25 resistance is the users 1000 uS calibration refererence, not usefull.
                    // Averages the ratio of each resistance from R[2] on to the factory row's;
                    // with R of length 6 that is four ratios, so 1.02, 0.98, 1.00 and 1.00 average
                    // to 1.00.
                    for (int i=numOffset; i < row.R.Length; i++)
                        sumRatio +=  (double)row.R[i] / (double)factoryCal.R[i];
                    drHistoryRow["Value"] = (sumRatio / (row.R.Length - numOffset));
                    drHistoryRow["DateAndTime"] = row.CalibrationTime;
                    dtHistoryTable.Rows.Add(drHistoryRow);
                }
            }
            return true;
        }
        public override bool ReadHistoryData(out List<CalibrationHistoryRow> calibrationHistoryList)
        {
            calibrationHistoryList = new List<CalibrationHistoryRow>();
            int addr = 0x0;
            int blockSize = 64;
            // Failing to read or parse slot 0 fails the whole read, while a later slot that fails
            // to parse just ends the list.
            if (!_loggerController.ReadRowInCalibrationHistoryTable(out byte[] calRow, 0))
                return false;
            if (!TryParseM40(calRow, out CalibrationHistoryRow row))
                return false;
            calibrationHistoryList.Add(row);
            for (int i = 1; i < 16; i++)
            {
                // Slot i starts at i × 64, so the 16 slots span addresses 0 to 1023.
                _loggerController.ReadRowInCalibrationHistoryTable(out calRow, addr + i * blockSize);
                {
                    if (!TryParseM40(calRow, out row))
                        break;
                    else
                        calibrationHistoryList.Add(row);
                }
            }
            return true;
        }
        /**
     * Parse the response from CMD_READ_CAL_HISTORY_SLOT_FLASH
     * into a CalHistoryRow object.
     */
        public override CalibrationHistoryRow ParseCalHistoryRow(byte[] calHistoryM40)
        {
            // Layout after a 5-byte header: 17 characters of date text, an Int16 sequence number,
            // then six Int16 values ending at byte 35.
            int offset = 5;
            StringBuilder sb = new StringBuilder("");
            for (int i = 0; i < 17; i++)
                sb.Append(Convert.ToChar(calHistoryM40[offset + i]));
            DateTime calibrationTime = Utility.GetDateTimeFromStringReverse(sb.ToString());
            offset += 17;

            short sequenceNo = BitConverter.ToInt16(calHistoryM40, offset);
            offset += 2;

            int[] r = new int[6]; // R[0] unused.
            for (int i = 0; i < r.Length; i++)
                r[i] = BitConverter.ToInt16(calHistoryM40, offset + (i * 2));

            return new CalibrationHistoryRow(calibrationTime, sequenceNo, r);
        }

        public override bool WriteCalibrationRowToHistory(CalibrationHistoryRow calibrationHistoryRow, int row)
        {
            return false;
        }
    }
}
