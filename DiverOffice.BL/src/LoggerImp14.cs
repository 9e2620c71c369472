/*
 * Specialises the logger base for type 14, which reports pressure and temperature and keeps a
 * location name in two-byte characters. DownloadActualData parses both readings and one shared
 * time from a single G28 reply and sets their units itself. The location name is stored at
 * POINTER_TWO_BYTE_LOCATION_NAME_TD and is copied to address 241920 when logging starts.
 * ReadSpecialLocationForDATHead reads it back from that address. Partial-download settings go
 * through base helpers at POINTER_NEXT_SAMPLE_TD.
 */
using System;
namespace DiverOffice.BL
{
    public class LoggerImp14 : LoggerImp
    {
        #region MAGIC CONSTANT
        #endregion
        #region CONSTRUCTOR
        public LoggerImp14(ILoggerConnection connection)
            : base(connection)
        {
            this.typeID = 14;
            this.capacity = 24000;
        }
        #endregion
        #region CONCRETE OPERATIONS
        /// <summary>
        /// The character at index 4 of the payload decides the result: "-" gives true, anything
        /// else false.
        /// </summary>
        public override bool LowBatterVoltage()
        {
            cmd.Construct("!5");
            string strReturnData;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strReturnData);
            if (strReturnData.Substring(cmd.PureDataOffset, cmd.PureDataLength).Substring(4, 1) == "-") { return true; }
            else { return false; }
        }
        public override ActualValueCollection DownloadActualData()
        {
            string keyValue = "G28";
            cmd.Construct(keyValue);
            string tempIn;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out tempIn);
            string temp = tempIn.Substring(cmd.PureDataOffset, cmd.PureDataLength);
            DateTime dateTime = Utility.GetDateTimeFromString(temp.Substring(temp.Length - 20)); // 20 = 8*2+4
            ActualValueCollection actual = new ActualValueCollection(2);

            // Pressure is the first 10 characters and temperature the next 10, both parsed with a
            // dot as decimal separator. Units are fixed to cmH2O and ºC rather than read from the
            // device, and no altitude correction is made.
            ParameterActualValue pressureActual = new ParameterActualValue(
                "PRESSURE",Convert.ToDouble(temp.Substring(0,10).Trim(),CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter),
                "cmH2O", dateTime, ParameterType.DiverPressure);
            actual[0] = pressureActual;

            ParameterActualValue tempratureActual = new ParameterActualValue(
                "TEMPERATURE", Convert.ToDouble(temp.Substring(10, 10).Trim(), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter),
                "ºC", dateTime, ParameterType.Temperature);
            actual[1] = tempratureActual;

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
        public override string WriteSpecialLocation(string strLocation)
        {
            return Write2ByteCharacterLocation(strLocation, POINTER_TWO_BYTE_LOCATION_NAME_TD);
        }
        public override string ReadSpecialLocation()
        {
            return Read2BytesCharacterLocation(POINTER_TWO_BYTE_LOCATION_NAME_TD);
        }

        public override string ReadSpecialLocationForDATHead(DataDownloadMethod dataDownloadMethod)
        {
            // dataDownloadMethod is not used, and the name is read from address 241920 whatever
            // its value.
            return Read2BytesCharacterLocation(241920);
        }
        public override bool CopySpecialLocationWhenStartingLogger()
        {
            // Returns true only if the text Write2ByteCharacterLocation returns equals the name
            // first read.
            string strOldLocation = Read2BytesCharacterLocation(POINTER_TWO_BYTE_LOCATION_NAME_TD);
            string strNewLocation = Write2ByteCharacterLocation(strOldLocation, 241920);
            return (strOldLocation.Equals(strNewLocation));
        }
        public override bool ReadPartialDownloadSettings(out byte[] startTimeOfNewData)
        {
            // All three partial-download methods pass the same POINTER_NEXT_SAMPLE_TD to their
            // base helpers.
            return ReadStartTimeNewData(out startTimeOfNewData, POINTER_NEXT_SAMPLE_TD);
        }
        public override bool ResetPartialDownloadSettings()
        {
            return ClearStartTimeAndPositionOfNewData(POINTER_NEXT_SAMPLE_TD);
        }
        public override bool UpdatePartialDownloadSettings(DateTime newDataStartTime)
        {
            return WriteNewDataStartTimeAsBytes(newDataStartTime, POINTER_NEXT_SAMPLE_TD);
        }

        public override string ReadSampleMethodAndRateDataSeries()
        {
            // 192 in five hex digits is "000C0". The result is the 17 characters starting 35 past
            // the payload offset of the M40 reply.
            string pointerLocationName = 192.ToString("X5");
            cmd.Construct("M40", pointerLocationName);
            string returnData;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out returnData);
            return returnData.Substring(cmd.PureDataOffset + 35, 
                17);
        }
        #endregion
    }
}
