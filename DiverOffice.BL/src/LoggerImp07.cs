/*
 * Specialises the logger base for type 7, whose single current reading is a pressure converted
 * from relative to absolute with the altitude stored in the device. DownloadActualData reads and
 * timestamps the pressure, then calls ReadAltitude and passes that value and unit to
 * Utility.ConvertPressureFromRelativeToAbsolute.
 */
using System;
using UnitConverter = ZenraTor.Units.UnitConverter;

namespace DiverOffice.BL
{
    public class LoggerImp07 : LoggerImp
    {
        #region MAGIC CONSTANT

        #endregion
        #region CONSTRUCTOR
        public LoggerImp07(ILoggerConnection connection)
            : base(connection)
        {
            this.typeID = 7;
            this.capacity = 16000;
        }
        #endregion
        #region CONCRETE OPERATIONS
        /// <summary>
        /// The payload is a 10-character value followed by a 6-character unit, and a blank payload
        /// is returned unchanged. A non-empty unit that UnitConverter.Length rejects is mapped by
        /// its first letter: "m" to UnitConvertWrapper.Meter, "f" to UnitConvertWrapper.Feet, and
        /// anything else is kept. The unit is then padded back to 6 and rejoined to the value.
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
            ActualValueCollection actuals = new ActualValueCollection(1);
            ParameterActualValue actual = ReadLoggerParameterActualData("I14", "V10", ParameterType.DiverPressure);
            actual.MeasurementDateTime = ReadLastMeasurementDateTimeForOldDivers(1);
            string stringAltitude = ReadAltitude(); 
            if (stringAltitude.Trim().Length == 0)
                stringAltitude = "0".PadRight(16);
            actual.ParameterValueUnit.Value=Utility.ConvertPressureFromRelativeToAbsolute(
                actual.ParameterValueUnit.Value,
                actual.ParameterValueUnit.ExportUnit,
                Convert.ToDouble(stringAltitude.Substring(0,10).Trim(),CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter),
                stringAltitude.Substring(10,6).Trim());
            actuals[0] = actual;
            return actuals;
        }

        #endregion
    }
}
