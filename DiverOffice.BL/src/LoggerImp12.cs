/*
 * Specialises the logger base for type 12, adding calibration commands and conductivity settings
 * to pressure, temperature and conductivity readings. DownloadActualData takes all three readings
 * and their time from one G32 reply and corrects only the pressure from relative to absolute via
 * ReadAltitude. Calibration reference cells are addressed by a "%" key built from row and column
 * digits. RestoreFactorySettings reuses those keys to copy one row onto another before sending k10
 * and then E. Every bool method here returns true once the exchange finishes, without inspecting
 * the reply.
 */
using System;
using UnitConverter = ZenraTor.Units.UnitConverter;
namespace DiverOffice.BL
{
    public class LoggerImp12 : LoggerImp
    {
        #region MAGIC CONSTANT
        #endregion
        #region CONSTRUCTOR
        public LoggerImp12(ILoggerConnection connection)
            : base(connection)
        {
            this.typeID = 12;
            this.capacity = 16000;
        }
        #endregion
        #region CONCRETE OPERATIONS
        public override string ReadAltitude()
        {
            cmd.Construct("Q10");
            string returnData;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out returnData);
            string altitude = returnData.Substring(cmd.PureDataOffset, cmd.PureDataLength);
            if (altitude.Trim().Length > 0)
            {
                string value = altitude.Substring(0, 10);
                string unit = altitude.Substring(10, 6).Trim();
                if (UnitConverter.Length.IsValidUnit(unit) == false && unit.Length > 0)
                {
                    if (unit.Substring(0, 1).ToLower().Equals("m"))
                    {
                        unit = UnitConvertWrapper.Meter;
                    }
                    else if (unit.Substring(0, 1).ToLower().Equals("f"))
                    {
                        unit = UnitConvertWrapper.Feet;
                    }
                    unit = unit.PadRight(6, ' ');
                    altitude = value + unit;
                }
            }
            return altitude;
        }
        /// <summary>
        /// The G32 payload holds three 10-character fields: pressure at 0, temperature at 10 and
        /// conductivity at 20. A 20-character date and time ends the payload. The raw fields and
        /// that time go to the ReadLoggerParameterActualData overload, so no extra read is made per
        /// value.
        /// </summary>
        public override ActualValueCollection DownloadActualData()
        {
            string keyValue = "G32";
            cmd.Construct(keyValue);
            string tempIn;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out tempIn);
            string temp = tempIn.Substring(cmd.PureDataOffset, cmd.PureDataLength);
            DateTime dateTime = Utility.GetDateTimeFromString(temp.Substring(temp.Length - 20)); // 20 = 8*2+4
            ActualValueCollection actual = new ActualValueCollection(3);
            ParameterActualValue pressureActual = ReadLoggerParameterActualData("I14", "V10",
                temp.Substring(0, 10), dateTime, ParameterType.DiverPressure);
            string stringAltitude = ReadAltitude(); 
            // A blank altitude becomes "0" padded to 16, giving 0.0 with an empty unit for the
            // conversion.
            if (stringAltitude.Trim().Length == 0)
                stringAltitude = "0".PadRight(16);
            pressureActual.ParameterValueUnit.Value = Utility.ConvertPressureFromRelativeToAbsolute(
                pressureActual.ParameterValueUnit.Value,
                pressureActual.ParameterValueUnit.ExportUnit,
                Convert.ToDouble(stringAltitude.Substring(0, 10).Trim(),CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter),
                stringAltitude.Substring(10, 6).Trim());
            actual[0] = pressureActual;
            actual[1] = ReadLoggerParameterActualData("J14", "U10", temp.Substring(10, 10), dateTime, ParameterType.Temperature);
            actual[2] = ReadLoggerParameterActualData("i14", "v10", temp.Substring(20, 10), dateTime, ParameterType.Conductivity);
            return actual;
        }

        public override bool ReadRowInCalibrationHistoryTable(out byte[] byteLoggerDataM40, int nOffset)
        {
            // The address is the history base plus nOffset in five hex digits, so a sum of 416
            // gives "001A0". The caller receives the whole raw reply, not only its payload.
            cmd.Construct("M40", (POINTER_CALIBRATION_HISTORY_CTD_12 + nOffset).ToString("X5"));
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out byteLoggerDataM40);
            return true;
        }        
        public override bool ReadCellInCalibrationReferenceTable(out string strCalibrationCell, int nRow, int nColumn)
        {
            // Row and column are appended as decimal text, so row 1, column 3 gives "%13". The
            // cell is the 5 characters at fixed offset 5 of the raw reply, trimmed.
            cmd.Construct("%" + nRow.ToString() + nColumn.ToString());
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strCalibrationCell);
            strCalibrationCell = strCalibrationCell.Substring(5, 5).Trim();
            return true;
        }
        public override bool WriteCellInCalibrationReferenceTable(string strCalibrationCell, int nRow, int nColumn)
        {
            // Padding to at least 5 characters matches the 5-character field the read extracts.
            // Longer input is sent unshortened, and the reply is ignored.
            strCalibrationCell = strCalibrationCell.PadRight(5, ' ');
            cmd.Construct("%" + nRow.ToString() + nColumn.ToString(), strCalibrationCell);
            string returnData;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out returnData);
            return true;
        }       
        public override bool StartCalibration(string strCalibrationStart)
        {
            cmd.Construct("k10", strCalibrationStart);
            string returnData;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out returnData);
            return true;
        }
        public override bool RestoreFactorySettings()
        {
            string returnData;
            string strCellData;
            // set up Cell D/E/F/G/H/I = Cell C
            for (int i = 0; i <= 5; i++)
            {
                // For i from 0 to 5 (six cells), cell "%1i" is read and its raw 5 characters,
                // untrimmed, are written to "%2i".
                cmd.Construct("%1" + i.ToString());
                conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strCellData);
                strCellData = strCellData.Substring(5, 5);
                cmd.Construct("%2" + i.ToString(), strCellData);
                conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out returnData);
            }
            // k10 is sent without data only after all six copies, then E follows. Neither reply is
            // examined.
            cmd.Construct("k10");
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out returnData);
            cmd.Construct("E");
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out returnData);
            return true;
        }
        public override bool ReadTemperature(out double temperatureValue, out string temperatureUnit)
        {
            // The payload is a 10-character number, parsed with a dot as the decimal separator
            // regardless of culture, followed by a 6-character unit.
            cmd.Construct("U10");
            string strTemperatureValueAndUnit;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strTemperatureValueAndUnit);
            strTemperatureValueAndUnit = strTemperatureValueAndUnit.Substring(cmd.PureDataOffset, cmd.PureDataLength);
            temperatureValue = Convert.ToDouble(strTemperatureValueAndUnit.Substring(0, 10).Trim(),CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter);
            temperatureUnit = strTemperatureValueAndUnit.Substring(10, 6).Trim();
            return true;
        }
        public override bool ReadCalibrationValue(out string strCalibrationValue)
        {
            cmd.Construct("y10");
            string strLoggerData;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strLoggerData);
            // Takes 10 characters from fixed offset 5 of the raw reply rather than from the
            // payload offset, then trims them.
            strCalibrationValue = strLoggerData.Substring(5, 10).Trim();
            return true;
        }
        public override string ReadConductivityRange()
        {
            cmd.Construct("t10");
            string returnData;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out returnData);
            string range = returnData.Substring(cmd.PureDataOffset, cmd.PureDataLength);
            return range;
        }
        public override string ReadConductivityType()
        {
            cmd.Construct("i14");
            string returnData;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out returnData);
            return returnData.Substring(cmd.PureDataOffset, cmd.PureDataLength);
        }
        public override string WriteConductivityType(string conductivityType)
        {
            cmd.Construct("i14", conductivityType);
            string returnData;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out returnData);
            return returnData.Substring(cmd.PureDataOffset, cmd.PureDataLength);
        }
        public override string WriteConductivityRange(string conductivityRange)
        {
            // Sends the range under t10 and returns the payload the device echoes back.
            cmd.Construct("t10", conductivityRange);
            string returnData;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out returnData);
            return returnData.Substring(cmd.PureDataOffset, cmd.PureDataLength);
        }        
        #endregion
    }
}
