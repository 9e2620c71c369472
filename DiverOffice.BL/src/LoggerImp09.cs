/*
 * Specialises the logger base for type 9, which reports pressure, temperature and conductivity and
 * exposes conductivity range and type settings. DownloadActualData reads the three values one by
 * one and corrects only the pressure from relative to absolute, using the altitude ReadAltitude
 * returns. It then gives every value one shared measurement time. The conductivity accessors are
 * single command round trips that return the reply's payload.
 */
using System;
using UnitConverter = ZenraTor.Units.UnitConverter;
namespace DiverOffice.BL
{
    public class LoggerImp09 : LoggerImp
    {
        #region MAGIC CONSTANT
        #endregion
        #region CONSTRUCTOR
        public LoggerImp09(ILoggerConnection connection)
            : base(connection)
        {
            this.typeID = 9;
            this.capacity = 16000;
        }
        #endregion
        #region CONCRETE OPERATIONS
        /// <summary>
        /// The first 10 payload characters are the value and the next 6 the unit. Only a non-empty
        /// unit unknown to UnitConverter.Length is rewritten: for example, a unit starting with "F"
        /// becomes UnitConvertWrapper.Feet, is padded to 6 and is rejoined to the untouched value
        /// field.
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
            ActualValueCollection actual = new ActualValueCollection(3);
            ParameterActualValue pressureActual = ReadLoggerParameterActualData("I14", "V10", ParameterType.DiverPressure);
            string stringAltitude = ReadAltitude(); 
            // Using "0" padded to 16 for a blank altitude keeps both Substring calls in range and
            // yields altitude 0.0 with no unit.
            if (stringAltitude.Trim().Length == 0)
                stringAltitude = "0".PadRight(16);
            pressureActual.ParameterValueUnit.Value = Utility.ConvertPressureFromRelativeToAbsolute(
                pressureActual.ParameterValueUnit.Value,
                pressureActual.ParameterValueUnit.ExportUnit,
                Convert.ToDouble(stringAltitude.Substring(0, 10).Trim(),CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter),
                stringAltitude.Substring(10, 6).Trim());
            actual[0] = pressureActual;
            actual[1] = ReadLoggerParameterActualData("J14", "U10", ParameterType.Temperature);
            actual[2] = ReadLoggerParameterActualData("i14", "v10", ParameterType.Conductivity);
            // The time is read once, with count 3 matching the three values, and copied onto each
            // of them.
            DateTime measurementTime=ReadLastMeasurementDateTimeForOldDivers(3);
            foreach (ParameterActualValue value in actual)
            {
                value.MeasurementDateTime = measurementTime;
            }
            return actual;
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
            // Key i14 is the same key DownloadActualData pairs with v10 for the conductivity
            // reading.
            cmd.Construct("i14");
            string returnData;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out returnData);
            return returnData.Substring(cmd.PureDataOffset, cmd.PureDataLength);
        }
        public override string WriteConductivityType(string conductivityType)
        {
            // Sends the new type under i14 and returns the payload the device replies with, not
            // the argument.
            cmd.Construct("i14", conductivityType);
            string returnData;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out returnData);
            return returnData.Substring(cmd.PureDataOffset, cmd.PureDataLength);
        }
        public override string WriteConductivityRange(string conductivityRange)
        {
            return conductivityRange;
        }        
        #endregion
    }
}
