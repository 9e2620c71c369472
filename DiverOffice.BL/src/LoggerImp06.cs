/*
 * Specialises the shared logger base for type 6, which gives a single current value and has no
 * altitude field, so the altitude methods never contact the device.
 */
namespace DiverOffice.BL
{
    public class LoggerImp06 : LoggerImp
    {
        #region MAGIC CONSTANT
        #endregion
        #region CONSTRUCTOR
        public LoggerImp06(ILoggerConnection connection)
            : base(connection)
        {
            this.typeID = 6;
            this.capacity = 32000;
        }
        #endregion
        #region CONCRETE OPERATIONS
        /// <summary>
        /// One value is read with keys I14/V10. It is timestamped through
        /// ReadLastMeasurementDateTimeForOldDivers with count 1, which matches the one reading.
        /// </summary>
        public override ActualValueCollection DownloadActualData()
        {
            ActualValueCollection actual = new ActualValueCollection(1);
            actual[0] = ReadLoggerParameterActualData("I14", "V10");
            actual[0].MeasurementDateTime = ReadLastMeasurementDateTimeForOldDivers(1);
            return actual;
        }

        public override string ReadAltitude()
        {
            // Altitude is a 16-character field, so sixteen spaces stand for an empty altitude.
            return "".PadRight(16, ' ');
        }

        public override string WriteAltitude(string strAltitude)
        {
            return "".PadRight(16, ' ');
        }
        #endregion
    }
}
