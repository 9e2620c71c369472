/*
 * Specialises the logger base for type 10, which reports pressure and temperature.
 * DownloadActualData corrects the pressure from relative to absolute with the altitude from
 * ReadAltitude and reads temperature with keys i14/v10. It then stamps both values with one shared
 * measurement time.
 */
using System;
using UnitConverter = ZenraTor.Units.UnitConverter;
namespace DiverOffice.BL
{
    public class LoggerImp10 : LoggerImp
    {
        #region MAGIC CONSTANT
        #endregion
        #region CONSTRUCTOR
        public LoggerImp10(ILoggerConnection connection)
            : base(connection)
        {
            this.typeID = 10;
            this.capacity = 24000;
        }
        #endregion
        #region CONCRETE OPERATIONS
        /// <summary>
        /// The altitude payload is a 10-character value plus a 6-character unit. A non-empty unit
        /// that UnitConverter.Length does not accept is replaced by UnitConvertWrapper.Meter or
        /// UnitConvertWrapper.Feet when it begins with m or f in either case. Otherwise its trimmed
        /// text is re-padded to 6.
        /// </summary>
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
        public override ActualValueCollection DownloadActualData()
        {
            ActualValueCollection actual = new ActualValueCollection(2);
            ParameterActualValue pressureActual = ReadLoggerParameterActualData("I14", "V10", ParameterType.DiverPressure);
            string stringAltitude = ReadAltitude(); 
            // A blank altitude is swapped for "0" padded to 16, so the conversion gets 0.0 with an
            // empty unit rather than failing to parse.
            if (stringAltitude.Trim().Length == 0)
                stringAltitude = "0".PadRight(16);
            pressureActual.ParameterValueUnit.Value = Utility.ConvertPressureFromRelativeToAbsolute(
                pressureActual.ParameterValueUnit.Value,
                pressureActual.ParameterValueUnit.ExportUnit,
                Convert.ToDouble(stringAltitude.Substring(0, 10).Trim(),CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter),
                stringAltitude.Substring(10, 6).Trim());            
            actual[0] = pressureActual;
            actual[1] = ReadLoggerParameterActualData("i14", "v10", ParameterType.Temperature);
            // Count 2 matches the two values in the collection, and both receive this same time.
            DateTime measurementTime = ReadLastMeasurementDateTimeForOldDivers(2);
            foreach (ParameterActualValue value in actual)
            {
                value.MeasurementDateTime = measurementTime;
            }           
            return actual;
        }
        #endregion
    }
}
