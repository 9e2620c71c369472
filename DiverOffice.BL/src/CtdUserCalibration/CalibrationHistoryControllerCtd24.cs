/*
 * Reads and writes the CTD24 calibration history through the logger controller. ReadHistoryData
 * parses stored rows from the first one on. When the first row cannot be parsed, it builds a
 * factory row from the two-row reference table, interpolated at the five standard solutions,
 * writes it to history row 0 and returns it alone. GetCalibrationHistory turns each row into one
 * table line whose value is the mean ratio of its values to the factory row's values. Rows are
 * written as 64-byte blocks and parsed with every field shifted by five bytes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Data;
using System.Text;
using System.Linq;

namespace DiverOffice.BL.CtdUserCalibration
{
    #region Namespaces

    #endregion

    internal class CalibrationHistoryControllerCtd24 : CalibrationHistoryController
    {
        #region Member variables

        //ref to singleton instance
        private readonly LoggerController _loggerController;

        #endregion

        #region Construction/Destruction

        public CalibrationHistoryControllerCtd24()
        {
            _loggerController = LoggerController.GetInstance();
        }

        #endregion

        #region Overrides

        public override bool GetCalibrationHistory(DataTable dtHistoryTable)
        {
            // The setup must run before the CTD24 check; any other diver type returns false before
            // anything is read.
            _loggerController.GetTypeIDLoggerUnchangableInfoAndInitialLoggerConnection();
            if (!_loggerController.Is24CTDDiver())
                return false;

            var calibrationHistoryList = new List<CalibrationHistoryRow>();
            if (!ReadHistoryData(out calibrationHistoryList))
            {
                return false;
            }

            // Needs a row with sequence number 0. Otherwise this is null and the first division in
            // the loop throws NullReferenceException.
            var factoryCalibrationHistoryRow = calibrationHistoryList.FirstOrDefault(x => x.SequenceNumber == 0);

            foreach (CalibrationHistoryRow calHistoryRow in calibrationHistoryList)
            {
                DataRow dr = dtHistoryTable.NewRow();

                double sum = 0;
                // Starting at 1 skips R[0], which the factory row built in this class holds as 0.
                // With six values the mean covers five ratios, and the factory row itself averages
                // to 1.0.
                int minimumIndex = 1;
                for (int i = minimumIndex; i < calHistoryRow.R.Length; i++)
                {
                    sum += (calHistoryRow.R[i] / (double)factoryCalibrationHistoryRow.R[i]);
                }
                double average = sum / (calHistoryRow.R.Length - minimumIndex);
                // The table must have "Value" and "DateAndTime" columns, or the DataRow indexer
                // throws ArgumentException.
                dr["Value"] = average;

                dr["DateAndTime"] = calHistoryRow.CalibrationTime;

                dtHistoryTable.Rows.Add(dr);
            }

            return true;
        }

        public override bool ReadHistoryData(out List<CalibrationHistoryRow> calibrationHistoryList)
        {
            calibrationHistoryList = new List<CalibrationHistoryRow>();

            const int startOffset = 0;
            // The first row is read with argument 0 and later rows with i * 64, so row 15 is read
            // at 960.
            const int rowSize = 64;

            byte[] firstRow;
            if (!_loggerController.ReadRowInCalibrationHistoryTable(out firstRow, 0))
                return false;

            CalibrationHistoryRow calibrationHistoryRow;
            //if M40 row 0 is not available, try the factory calibration plane (M30)
            if (!TryParseM40(firstRow, out calibrationHistoryRow))
            {
                //Read the date of calibration from the Conductivity Factory Calibration Reference table M30 row 0
                DateTime factoryCalibrationDate;
                // A date that does not match "yyyy-MM-dd" falls back to the stored calibration
                // date plus one day.
                if (!DateTime.TryParseExact(_loggerController.ReadConductivityFactoryCalibrationDate(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out factoryCalibrationDate))
                    factoryCalibrationDate = _loggerController.ReadCalibrationDate().AddDays(1);
                //take the hours to avoid the conversion to summer/winter time that may take place
                factoryCalibrationDate = factoryCalibrationDate.AddHours(12);

                // The rebuilt row is also written to history row 0, and the list returned holds
                // only this row.
                calibrationHistoryRow = CreateFactoryCalibrationAndWriteToHistory(factoryCalibrationDate);

                calibrationHistoryList.Add(calibrationHistoryRow);
                return true;
            }

            calibrationHistoryList.Add(calibrationHistoryRow);

            // Stops at the first row that TryParseM40 rejects, or after rows 1 to 15.
            for (int i = 1; i < NUMBEROFROWSINCALIBRATIONHISTORYTABLE; i++)
            {
                _loggerController.ReadRowInCalibrationHistoryTable(out var ms, startOffset + i * rowSize);
                if (!TryParseM40(ms, out calibrationHistoryRow))
                    break;
                calibrationHistoryList.Add(calibrationHistoryRow);
            }
            return true;
        }

        private CalibrationHistoryRow CreateFactoryCalibrationAndWriteToHistory(DateTime factoryCalibrationDate)
        {
            var (calMicroSiemens, calFactory) = ReadFactoryCalibrationTable();

            CalibrationElementCollection factoryCalibrationElements = ParseFactoryCalibrationTable(calMicroSiemens, calFactory);

            return WriteFactoryCalibrationToHistory(factoryCalibrationDate, factoryCalibrationElements, 0);
        }

        /// <summary>
        /// Each reference row holds 32 Int32 values from byte 5 onward, read in BitConverter's host
        /// byte order, so every buffer needs at least 133 bytes (5 + 32 * 4).
        /// </summary>
        private (int[], int[]) ReadFactoryCalibrationTable()
        {
            var calMicroSiemens = new int[32];
            var calFactory = new int[32];
            
            //Read Factory CalCustom from CTD, M30 table
            _loggerController.ReadRowInCalibrationReferenceTable(out var ms, 0);
            for (int j = 0; j < 32; j++)
            {
                calMicroSiemens[j] = BitConverter.ToInt32(ms, j * 4 + 5);
            }
           
            _loggerController.ReadRowInCalibrationReferenceTable(out ms, 1);
            for (int j = 0; j < 32; j++)
            {
                calFactory[j] = BitConverter.ToInt32(ms, j * 4 + 5);
            }
            return (calMicroSiemens, calFactory);
        }

        private CalibrationElementCollection ParseFactoryCalibrationTable(int[] calMicroSiemens, int[] calFactory)
        {
            //calculate 5 values
            var calibrationElements = new CalibrationElementCollection();
            // Each element's found index is passed to the next search; the elements come in
            // ascending solution order, from 1413 to 111800.
            int tmpIndex = -1;

            for (var i = 0; i < calibrationElements.Count; i++)
            {
                var calSolution = calibrationElements[i].Solution;
            
                //Find correct values
                var index = Utility.SearchArray((int)calSolution, calMicroSiemens, tmpIndex);
                tmpIndex = index;

                var lresult = Utility.LinearInterpolation((int)calSolution, calMicroSiemens[index], calMicroSiemens[index + 1], calFactory[index], calFactory[index + 1]);

                calibrationElements[i].Selected = false;
                calibrationElements[i].Calculated = false;
                // Math.Round uses banker's rounding, so 4999.5 becomes 5000 and 5000.5 also
                // becomes 5000.
                calibrationElements[i].ReferenceTableValue = (int)Math.Round(lresult);
            }
            return calibrationElements;
        }

        private CalibrationHistoryRow WriteFactoryCalibrationToHistory(DateTime factoryCalibrationDate, CalibrationElementCollection calibrationElements, int row)
        {
            // Slot 0 stays 0 and slots 1 to 5 take the five reference values in collection order.
            // Sequence number 0 marks the result as the factory row.
            int[] referenceRow = new int[6] { 0, 0, 0, 0, 0, 0 };

            for (int i = 0; i < calibrationElements.Count; i++)
                referenceRow[i + 1] = calibrationElements[i].ReferenceTableValue;
        
            var calibrationHistoryRow = new CalibrationHistoryRow(factoryCalibrationDate, 0, referenceRow);

            WriteCalibrationRowToHistory(calibrationHistoryRow, row);

            return calibrationHistoryRow;
        }

        public override bool WriteCalibrationRowToHistory(CalibrationHistoryRow calibrationHistoryRow, int row)
        {
            // Layout: 17 ASCII date characters at byte 0, the row index as Int32 at 17, then the R
            // values at 21, 25 and so on. Six values end at byte 45, and bytes 45 to 63 keep 0xFF.
            // R can hold at most 10 values before CopyTo runs past 64 bytes.
            byte[] arrayByte = new byte[64];

            //erase all bytes in the row
            for (int i = 0; i < arrayByte.Length; i++)
            {
                arrayByte[i] = byte.MaxValue;
            }

            // The pattern "ss:mm:HH dd/MM/yy" is exactly 17 characters, matching the 17 that
            // ParseCalHistoryRow reads back.
            Encoding.ASCII.GetBytes(calibrationHistoryRow.CalibrationTime.ToString("ss:mm:HH dd/MM/yy", CultureInfo.InvariantCulture)).CopyTo(arrayByte, 0);
            // The row argument, not the row's own SequenceNumber, is stored as the sequence
            // number, so a parsed row reports the row it was written to.
            BitConverter.GetBytes(row).CopyTo(arrayByte, 17);

            for (int i = 0; i < calibrationHistoryRow.R.Length; i++)
            {
                BitConverter.GetBytes(((int)calibrationHistoryRow.R[i])).CopyTo(arrayByte, 21 + i * 4);
            }

            return _loggerController.WriteCalibrationHistory(arrayByte, row);
        }

        public override CalibrationHistoryRow ParseCalHistoryRow(byte[] calHistoryM40)
        {
            // Fields sit five bytes later than in the written block: date at 5, sequence number at
            // 22, values at 26 to 49. The buffer therefore needs at least 50 bytes; a shorter one
            // throws, and TryParseM40 returns false.
            int startOffset = 5;

            StringBuilder tempString = new StringBuilder("");
            for (int j = 0; j < 17; j++)
            {
                // Convert.ToChar maps each byte to the char with the same code.
                tempString.Append(Convert.ToChar(calHistoryM40[startOffset + j]));
            }

            DateTime calTime = Utility.GetDateTimeFromStringReverse(tempString.ToString());
            startOffset += 17;

            int sequenceNumber = BitConverter.ToInt32(calHistoryM40, startOffset);
            startOffset += 4;


            int[] r = new int[6];
            for (int i = 0; i < r.Length; i++)
            {
                r[i] = BitConverter.ToInt32(calHistoryM40, startOffset + i * 4);
            }

            return new CalibrationHistoryRow(calTime, sequenceNumber, r);
        }

        #endregion
    }
}
