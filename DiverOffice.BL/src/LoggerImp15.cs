/*
 * Specialises the logger base for type 15, which reports pressure and temperature and stores a
 * custom sampling method through M20 memory commands. The method's raw cluster bytes sit at
 * POINTER_PUMPTEST_SAMPLE_METHOD_TD and its display name at POINTER_PUMPTEST_NAME_TD. Each write
 * appends ":" to the five-hex-digit address and counts as successful only if the echoed payload
 * matches the bytes sent. Reads use the same address without ":". DownloadActualData takes both
 * readings and their shared time from one G28 reply, and the location-name and partial-download
 * methods delegate to base helpers with fixed pointers.
 */
using System;
using System.Text;
namespace DiverOffice.BL
{
    public class LoggerImp15 : LoggerImp
    {
        #region MAGIC CONSTANT
        #endregion
        #region CONSTRUCTOR
        public LoggerImp15(ILoggerConnection connection)
            : base(connection)
        {
            this.typeID = 15;
            this.capacity = 48000;
        }
        #endregion
        #region CONCRETE OPERATIONS
        public override bool LowBatterVoltage()
        {
            cmd.Construct("!5");
            string strReturnData;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strReturnData);
            // True only when the payload character at index 4 is "-".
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
            // The first two 10-character fields are pressure and temperature, and the last 20
            // characters are the time. Units are set to cmH2O and ºC here, and no altitude
            // correction is applied.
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
        public override bool WriteNewSamplingMethodClusters(byte[] byteValues)
        {
            // The address is written as five hex digits plus ':', so 4096 would become "01000:".
            // The result is true only when the echoed payload equals byteValues byte for byte.
            string strPointerNewSamplingMethodCluster = POINTER_PUMPTEST_SAMPLE_METHOD_TD.ToString("X5")+":";
            cmd.Construct("M20", strPointerNewSamplingMethodCluster, byteValues);
            byte[] byteLoggerData;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out byteLoggerData);
            byte[] byteLoggerReceivedCommand = new byte[cmd.PureDataLength];
            Array.Copy(byteLoggerData, cmd.PureDataOffset, byteLoggerReceivedCommand, 0, cmd.PureDataLength);
            return Utility.CompareArray(byteLoggerReceivedCommand, byteValues);
        }
        public override bool ReadNewSamplingMethodClusters(out byte[] byteClusters)
        {
            // With no trailing ':', the command reads, and the whole payload is copied out as the
            // cluster bytes.
            string strPointerNewSamplingMethodCluster = POINTER_PUMPTEST_SAMPLE_METHOD_TD.ToString("X5");
            cmd.Construct("M20", strPointerNewSamplingMethodCluster);
            byte[] byteLoggerData;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out byteLoggerData);
            byteClusters = new byte[cmd.PureDataLength];
            Array.Copy(byteLoggerData, cmd.PureDataOffset, byteClusters, 0, cmd.PureDataLength);
            return true;
        }

        public override bool WriteNewSamplingMethodDisplayName(string strDisplayName)
        {
            string command = "M20";
            string strPointerNewSamplingName = POINTER_PUMPTEST_NAME_TD.ToString("X5")+":";
            // The name area is a fixed 32-byte buffer, zero-filled at creation, so a shorter name
            // ends in zero bytes.
            byte[] nameValues = new byte[32];
            byte[] byteNewDisplayName = Encoding.UTF8.GetBytes(strDisplayName);
            // Characters are dropped from the end until the UTF-8 form fits 32 bytes. For example,
            // 31 ASCII letters plus "é" encode to 33 bytes, so "é" is removed, leaving 31 bytes
            // and one zero.
            while (byteNewDisplayName.Length > 32)
            {
                strDisplayName = strDisplayName.Substring(0, strDisplayName.Length - 1);
                byteNewDisplayName = Encoding.UTF8.GetBytes(strDisplayName);
            }
            Array.Copy(byteNewDisplayName, nameValues, byteNewDisplayName.Length);
            int pureDataLength = LoggerCommand.GetPureDataLength(command);
            cmd.Construct(command,strPointerNewSamplingName,nameValues);
            byte[] byteLoggerData;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out byteLoggerData);
            byte[] byteLoggerReceivedCommand = new byte[pureDataLength];
            Array.Copy(byteLoggerData, cmd.PureDataOffset, byteLoggerReceivedCommand, 0, cmd.PureDataLength);
            // Success means the echo equals the full 32-byte buffer that was sent, zero padding
            // included.
            return Utility.CompareArray(byteLoggerReceivedCommand, nameValues);
        }
        public override bool ReadNewSamplingMethodDisplayName(out string strDisplayName)
        {
            string strPointerNewSamplingName = POINTER_PUMPTEST_NAME_TD.ToString("X5");
            cmd.Construct("M20", strPointerNewSamplingName);
            byte[] byteLoggerData;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out byteLoggerData);
            int nMemoryLength = cmd.PureDataLength;
            byte[] byteLoggerReceivedCommand = new byte[nMemoryLength];
            Array.Copy(byteLoggerData, cmd.PureDataOffset, byteLoggerReceivedCommand, 0, nMemoryLength);
            strDisplayName = Encoding.UTF8.GetString(byteLoggerReceivedCommand);
            // Removing "\0" strips the zero bytes that pad names shorter than the buffer.
            strDisplayName = strDisplayName.Replace("\0", "");
            return true;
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
            // dataDownloadMethod is ignored, and the name always comes from address 241920, where
            // CopySpecialLocationWhenStartingLogger writes it.
            return Read2BytesCharacterLocation(241920);
        }
        public override bool CopySpecialLocationWhenStartingLogger()
        {
            // True only if the text returned by the write to 241920 equals the name read from
            // POINTER_TWO_BYTE_LOCATION_NAME_TD.
            string strOldLocation = Read2BytesCharacterLocation(POINTER_TWO_BYTE_LOCATION_NAME_TD);
            string strNewLocation = Write2ByteCharacterLocation(strOldLocation, 241920);
            return (strOldLocation.Equals(strNewLocation));
        }
        public override bool ReadPartialDownloadSettings(out byte[] startTimeOfNewData)
        {
            // Reading, clearing and updating the partial-download start all target
            // POINTER_NEXT_SAMPLE_TD.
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
            // Reads M40 at 192, sent as "000C0", and returns 17 characters from 35 past the
            // payload offset.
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
