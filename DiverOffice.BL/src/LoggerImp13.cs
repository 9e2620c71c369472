/*
 * Specialises the logger base for type 13, whose single current reading is typed
 * ParameterType.Flowman and which adds totalisation and pressure-range settings. Altitude is
 * unsupported, so both altitude methods return sixteen spaces without contacting the device.
 */
namespace DiverOffice.BL
{
    public class LoggerImp13 : LoggerImp
    {
        #region MAGIC CONSTANT
        #endregion
        #region CONSTRUCTOR
        public LoggerImp13(ILoggerConnection connection)
            : base(connection)
        {
            this.typeID = 13;
            this.capacity = 32000;
        }
        #endregion
        #region CONCRETE OPERATIONS
        /// <summary>
        /// The value is stored as read: no altitude correction is applied and no measurement time
        /// is set here.
        /// </summary>
        public override ActualValueCollection DownloadActualData()
        {
            ActualValueCollection actual = new ActualValueCollection(1);
            ParameterActualValue pressureActual = ReadLoggerParameterActualData("I14", "V10", ParameterType.Flowman);
            actual[0] = pressureActual;

            return actual;
        }

        public override string ReadAltitude()
        {
            return "".PadRight(16, ' ');
        }

        public override string WriteAltitude(string strAltitude)
        {
            return "".PadRight(16, ' ');
        }
        public override bool ReadTotalisationValue(out string strTotalisationValue)
        {
            // Reading and writing the totalisation both use key W10.
            cmd.Construct("W10");
            string strLoggerData;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strLoggerData);
            strTotalisationValue = strLoggerData.Substring(cmd.PureDataOffset, cmd.PureDataLength);
            return true;
        }
        public override string WriteTotalisation(string totalisation)
        {
            // Returns the payload of the device's reply to the write, not the argument.
            cmd.Construct("W10", totalisation);
            string strLoggerData;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strLoggerData);
            return strLoggerData.Substring(cmd.PureDataOffset, cmd.PureDataLength);
        }
        public override string WritePressureRange(string pressureRange)
        {
            // The range is sent under key T10, and the returned string is the reply payload rather
            // than the value passed in.
            cmd.Construct("T10", pressureRange);
            string returnData;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out returnData);
            return returnData.Substring(cmd.PureDataOffset, cmd.PureDataLength);
        }
        #endregion
    }
}
