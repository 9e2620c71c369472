using System;

namespace DiverOffice.BL
{
    public class LoggerImp20 : LoggerImp
    {
        public LoggerImp20(ILoggerConnection connection)
            : base(connection)
        {
            this.typeID = 20;
            this.capacity = 24000;
        }

        //DXT - not implemented. Normally not used.
        public override string ReadSampleMethod()
        {
            return "T   ";
        }
        //DXT - not implemented. Normally not used.
        public override string ReadPressureRange()
        {
            return "750.0     CMH2O ";
        }

        /// <summary>
        /// Read Clock
        /// </summary>
        /// <returns></returns>
        public override string GetClock()
        {
            cmd.Construct("G28");			// request the clock and dive count data
            string strValueReceived;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strValueReceived);

            return strValueReceived.Substring(cmd.PureDataOffset + 20, 17);
        }
        /// <summary>
        /// Read status
        /// </summary>
        /// <returns></returns>
        public override string ReadStatusAndMemory()
        {
            cmd.Construct("#14");
            string strValueReceived;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strValueReceived);
            return strValueReceived.Substring(cmd.PureDataOffset, cmd.PureDataLength);
        }

        /// <summary>
        /// Diver won't use Radio use other than DXT
        /// </summary>
        /// <returns></returns>
        public override bool DxtSwitchOffRadio()
        {
            cmd.Construct("H");
            string ack;
            //the logger will not send any ACK or NAK
            conn.SendAndReceive(cmd.ConstructedCommand, 0, out ack);
            return true;
        }

        /// <summary>
        /// Reads the battery voltage
        /// </summary>
        /// <returns>true if low</returns>
        public override bool LowBatterVoltage()
        {
            //select the command to send
            cmd.Construct("!5");

            //send the command
            string strValueReceived;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strValueReceived);


            strValueReceived = strValueReceived.Substring(cmd.PureDataOffset, cmd.PureDataLength);
            if (strValueReceived.Substring(4, 1) == "-")
                return true;
            else
                return false;
        }

        /// <summary>
        /// Download the actual data
        /// </summary>
        /// <returns>Returns a ActualValueCollection object.</returns>
        public override ActualValueCollection DownloadActualData()
        {

            //select the command to send
            string strCommand = "G28";
            //get the data and timestamp at the same time 
            cmd.Construct(strCommand);

            //send the commanD
            string strValueReceived;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strValueReceived);
            string strActualValue = strValueReceived.Substring(cmd.PureDataOffset, cmd.PureDataLength);


            //get the timestamp
            DateTime actualValueTimestamp = Utility.GetDateTimeFromString(strActualValue.Substring(strActualValue.Length - 20));

            //the return value data
            //containing pressure and temp
            ActualValueCollection actualValues = new ActualValueCollection(2);
            ParameterActualValue pressure = new ParameterActualValue("PRESSURE", Convert.ToDouble(strActualValue.Substring(0, 10).Trim(),
                                            CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter), "cmH2O",
                                            actualValueTimestamp, ParameterType.DiverPressure);
            actualValues[0] = pressure;
            ParameterActualValue temp = new ParameterActualValue("TEMPERATURE", Convert.ToDouble(strActualValue.Substring(10, 10).Trim(),
                                            CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter), "ºC",
                                            actualValueTimestamp, ParameterType.Temperature);
            actualValues[1] = temp;

            return actualValues;

        }


        #region whole techinique around 
        //Not used by the DXT. And this command doesn't work by the DXT.
        public override string ReadAltitude()
        {
            return "".PadRight(16, ' ');
        }

        //Not used by the DXT. And this command doesn't work by the DXT.
        public override string WriteAltitude(string strAltitude)
        {
            return "".PadRight(16, ' ');
        }

        /// <summary>
        /// Write the location set by the user
        /// </summary>
        /// <returns></returns>
        public override string WriteSpecialLocation(string strLocation)
        {
            //For DXT 
            return Write2ByteCharacterLocation(strLocation, POINTER_TWO_BYTE_LOCATION_NAME_DXT20);
        }


        public override string ReadSpecialLocation()
        {
            return Read2BytesCharacterLocation(POINTER_TWO_BYTE_LOCATION_NAME_DXT20);
        }

        /// <summary>
        /// Special Location for datfile head --
        /// Backup/Partial/Regular -- Read the location which is set by the user while deploying the DXT. -> Read the location
        /// already set by the user.And It is not Editable.
        /// </summary>
        public override string ReadSpecialLocationForDATHead(DataDownloadMethod dataDownloadMethod)
        {
            return Read2BytesCharacterLocation(983040);
        }

        /// <summary>
        /// Copy Location, when deploying logger
        /// -- Copy the location written by the user to Logger program region.
        /// </summary>
        /// <returns></returns>
        public override bool CopySpecialLocationWhenStartingLogger()
        {
            string strUserLocationDXT = Read2BytesCharacterLocation(POINTER_TWO_BYTE_LOCATION_NAME_DXT20);

            string strBackUpLocationInLoggerProgram = Write2ByteCharacterLocation(strUserLocationDXT, 983040);

            return strUserLocationDXT.Equals(strBackUpLocationInLoggerProgram);
        }


        /// <summary>
        /// Reads the partial download configuration (the start date of the new data)
        /// </summary>
        public override bool ReadPartialDownloadSettings(out byte[] startTimeOfNewData)
        {
            return ReadStartTimeNewData(out startTimeOfNewData, POINTER_NEXT_SAMPLE_DXT20);
        }


        /// <summary>
        /// Clear start time and position of new data in the Diver after a download, regardless of it's partial or not.
        /// </summary>
        public override bool ResetPartialDownloadSettings()
        {
            return ClearStartTimeAndPositionOfNewData(POINTER_NEXT_SAMPLE_DXT20);
        }

        /// <summary>
        /// reads the sampling method data of series 5 that identifies what the diver is logging
        /// </summary>
        /// <returns>string of sampling method and rate</returns>
        public override string ReadSampleMethodAndRateDataSeries()
        {
            //A0 = 10.240
            //0xC0 = 192
            //LOGGER - INTERNAL CONSTANT INFORMATION
            string _strPointer = 192.ToString("X5");

            cmd.Construct("M40", _strPointer);

            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strDataLoggerDataReceived);
            return strDataLoggerDataReceived.Substring(cmd.PureDataOffset + 35, 17);
        }
        #endregion
    }
}
