using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.Threading;

namespace DiverOffice.BL
{

    public class LoggerImp19 : LoggerImp
    {
        public LoggerImp19(ILoggerConnection connection)
            : base(connection)
        {
            this.typeID = 19;
            this.capacity = 72000;
        }


        public override int MinimumReadingUnitSerialPortTimeout => MINIMUMTIMEOUTREADINGUNIT;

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
            //containing pressure and temp by TD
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

        //Not used by the TD. And this command doesn't work by the TD.
        public override string ReadAltitude()
        {
            return "".PadRight(16, ' ');
        }

        //Not used by the TD. And this command doesn't work by the TD.
        public override string WriteAltitude(string strAltitude)
        {
            return "".PadRight(16, ' ');
        }

        public override bool WriteNewSamplingMethodClusters(byte[] byteValues)
        {
            string strPointer = POINTER_PUMPTEST_SAMPLE_METHOD_TD_19_21.ToString("X5") + ":";
            cmd.Construct("M20", strPointer, byteValues);
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out byte[] byteLoggerData);

            byte[] byteResponse = new byte[cmd.PureDataLength];
            Array.Copy(byteLoggerData, cmd.PureDataOffset, byteResponse, 0, cmd.PureDataLength);

            return Utility.CompareArray(byteResponse, byteValues);
        }

        public override bool ReadNewSamplingMethodClusters(out byte[] byteClusters)
        {
            string strPointer = POINTER_PUMPTEST_SAMPLE_METHOD_TD_19_21.ToString("X5");
            cmd.Construct("M20", strPointer);
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out byte[] byteLoggerData);
            byteClusters = new byte[cmd.PureDataLength];
            Array.Copy(byteLoggerData, cmd.PureDataOffset, byteClusters, 0, cmd.PureDataLength);
            return true;
        }

        public override bool WriteNewSamplingMethodDisplayName(string strDisplayName)
        {
            string strCommand = "M20";
            string strAddress = POINTER_PUMPTEST_NAME_TD_19_21.ToString("X5") + ":";
            byte[] byteLoggerDataWriteOperation = new byte[32];
            byte[] byteSamplingMethodDisplayName = System.Text.Encoding.UTF8.GetBytes(strDisplayName);
            //https://www.unicode.org/faq/unexpected_results_html.html
            while (byteSamplingMethodDisplayName.Length > 32)
            {
                strDisplayName = strDisplayName.Substring(0, strDisplayName.Length - 1);
                byteSamplingMethodDisplayName = System.Text.Encoding.UTF8.GetBytes(strDisplayName);
            }

            Array.Copy(byteSamplingMethodDisplayName, byteLoggerDataWriteOperation, byteSamplingMethodDisplayName.Length);

            int nPureDataLength = LoggerCommand.GetPureDataLength(strCommand);

            cmd.Construct(strCommand, strAddress, byteLoggerDataWriteOperation);

            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out byte[] byteLoggerData);

            byte[] byteResponse = new byte[nPureDataLength];
            Array.Copy(byteLoggerData, cmd.PureDataOffset, byteResponse, 0, cmd.PureDataLength);

            return Utility.CompareArray(byteResponse, byteLoggerDataWriteOperation);
        }

        public override bool ReadNewSamplingMethodDisplayName(out string strDisplayName)
        {
            string strPointer = POINTER_PUMPTEST_NAME_TD_19_21.ToString("X5");
            cmd.Construct("M20", strPointer);
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out byte[] byteLoggerData);

            int nPureDataLength = cmd.PureDataLength;
            byte[] byteDisplayName = new byte[nPureDataLength];
            Array.Copy(byteLoggerData, cmd.PureDataOffset, byteDisplayName, 0, nPureDataLength);
            strDisplayName = System.Text.Encoding.UTF8.GetString(byteDisplayName);

            strDisplayName = strDisplayName.Replace("\0", "");

            return true;
        }

        /// <summary>
        /// Write general station name into various memory locations affected by MS-Sync
        /// Sets Database, V6 and V7 Database
        /// </summary>
        /// <param name="strLocationL14">new general station name in L14 format</param>
        public override string WriteSpecialLocation(string strLocationL14)
        {
            //Save Database and V6 Database Location Name Before MS-Syc
            string strDatabaseLocation = Read2BytesCharacterLocation(741632);
            string strV6DatabaseLocation = Read2BytesCharacterLocation(741888);

            //Write Database Location and get the response 
            string strDatabaseLocationResponse = Write2ByteCharacterLocation(strLocationL14, POINTER_TWO_BYTE_LOCATION_NAME_TD_19_21);

            //Before Ms sync is executed, Write back the  Database and V6 Database Location Name
            Write2ByteCharacterLocation(strDatabaseLocation, 741632);
            Write2ByteCharacterLocation(strV6DatabaseLocation, 741888);
            return strDatabaseLocationResponse;
        }
        public override string ReadSpecialLocation()
        {
            return Read2BytesCharacterLocation(POINTER_TWO_BYTE_LOCATION_NAME_TD_19_21);
        }


        /// <summary>
        /// Special Location for datfile head --
        /// Read The Location From the respective section based on download type
        /// </summary>
        public override string ReadSpecialLocationForDATHead(DataDownloadMethod dataDownloadMethod)
        {
            string strLocationForDatHead;
            if (dataDownloadMethod == DataDownloadMethod.Backup)
            {
                strLocationForDatHead = Read2BytesCharacterLocation(741888);
            }
            else // Regular
            {
                strLocationForDatHead = Read2BytesCharacterLocation(741632);
            }
            return strLocationForDatHead;
        }

        /// <summary>
        /// Special Location for V6 datfile head
        /// Read The Location From Backup Location
        /// </summary>
        public override string ReadSpecialLocationForBackupDATHead()
        {
            return Read2BytesCharacterLocation(741888);
        }


        /// <summary>
        /// Copy Location, when deploying logger
        /// -- Copy the location written by the user to Logger program region.
        /// </summary>
        public override bool CopySpecialLocationWhenStartingLogger()
        {

            string strUserLocationTD = Read2BytesCharacterLocation(POINTER_TWO_BYTE_LOCATION_NAME_TD_19_21);
            string strBackUpLocationInLoggerProgram = Read2BytesCharacterLocation(741632);

            string strDatabaseLocationResponse = Write2ByteCharacterLocation(strUserLocationTD, POINTER_TWO_BYTE_LOCATION_NAME_TD_19_21);
            string strV6DatabaseLocationResponse = Write2ByteCharacterLocation(strUserLocationTD, 741632);
            string strV6LocationResponse = Write2ByteCharacterLocation(strBackUpLocationInLoggerProgram, 741888);

            return strDatabaseLocationResponse.Equals(strV6DatabaseLocationResponse) && strV6LocationResponse.Equals(strBackUpLocationInLoggerProgram);
        }


        /// <summary>
        /// Reads the partial download configuration (the start date of the new data) --for v4&v5
        /// </summary>
        public override bool ReadPartialDownloadSettings(out byte[] startTimeOfNewData)
        {
            cmd.Construct("d11");
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strDataReceivedFromLogger);

            startTimeOfNewData = new byte[17];
            //initialise the startTimeOfNewData
            for (int i = 0; i < startTimeOfNewData.Length; i++)
            {
                startTimeOfNewData[i] = 0xfe;
            }

            strDataReceivedFromLogger = strDataReceivedFromLogger.Substring(cmd.PureDataOffset, cmd.PureDataLength);
            System.Text.Encoding _latin1 = System.Text.Encoding.GetEncoding("iso-8859-1");
            startTimeOfNewData = _latin1.GetBytes(strDataReceivedFromLogger);
            return true;
        }

        /// <summary>
        /// Clear start time and position of new data in the Diver after a download, regardless of it's partial or not. --for v4&v5
        /// </summary>
        public override bool ResetPartialDownloadSettings()
        {
            cmd.Construct("d11", "ÿÿÿÿÿÿÿÿÿÿÿÿÿÿÿÿÿ");
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string _);

            return true;
        }


        /// <summary>
        /// Sets the time from when the new data should be downloaded next time (partial download) --for v4 & v5
        /// by this information the logger can save time an will only send the newer data
        /// </summary>
        /// <param name="newDataStartTime">set this information to the newest timestamp you have from downloaded samples</param> 
        public override bool UpdatePartialDownloadSettings(DateTime newDataStartTime)
        {
            string _strInterval = newDataStartTime.ToString("ss:mm:HH dd/MM/yy", CultureInfo.InvariantCulture);

            cmd.Construct("d11", _strInterval);
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string _);

            return true;
        }


        #region needed to update a diver with a firmware update
        public override bool WriteFirmwareData(byte[] firmwareBlock, int offset)
        {
            int nPointer = POINTER_FIRMWARE_TD_19_21 + offset; //registros de 64 bytes			
            cmd.Construct("m80", nPointer.ToString("X7") + ":", firmwareBlock);

            int nExpectedDataLength = cmd.ExpectedDataLength;

            conn.SendAndReceive(cmd.ConstructedCommand, nExpectedDataLength, out byte[] _);

            return true;
        }

        /// <summary>
        /// After the fw file was transmitted to the logger, it needs to build the new fw from the fw file.
        /// </summary>
        /// <returns>current fw version</returns>
        public override string ExecuteFirmwareUpdate()
        {
            cmd.Construct("+4", "0151");
            int nExpectedDataLength = cmd.ExpectedDataLength;
            conn.SendAndReceive(cmd.ConstructedCommand, nExpectedDataLength, out byte[] _);

            //One commandslow down. Builing takes time
            Thread.Sleep(2000);

            cmd.Construct("C14");
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strValueReceived);

            string s = strValueReceived.Substring(cmd.PureDataOffset, cmd.PureDataLength);
            return s.Substring(15);
        }

        #endregion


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

        /// <summary>
        /// Tells the logger whether the backup memory or the regular memory is downloaded
        /// </summary>
        public override bool SetDataDownloadMethod(DataDownloadMethod dataDownloadMethod)
        {
            string strResponse;
            if (dataDownloadMethod == DataDownloadMethod.Backup)
            {
                cmd.Construct("b1", "1");
                conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strResponse);
            }
            else
            {
                cmd.Construct("b1", "0");
                conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strResponse);
            }
            return true;
        }

        /// <summary>
        /// if the diver does not respond than we switch the serial port
        /// </summary>
        /// <param name="baudRate"></param>
        /// <param name="firmwareVersion">TD logger fw need to chech if its v123 or v014</param>
        /// <returns></returns>
        public override Baudrate SetBaudRate(Baudrate baudRate, string firmwareVersion)
        {
            //if connected logger is v123 or versions lower than v123 , and the serail baudrate has to be 9600 
            Double.TryParse(firmwareVersion.Substring(1), NumberStyles.Float, CultureInfo.InvariantCulture, out double firmwareVersonNumber);
            if (firmwareVersonNumber < 1.23)
                return Baudrate.baud9k6;

            cmd.Construct("*1", ((int)baudRate / 9600 + 1).ToString());
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strDataLoggerDataReceived);
            strDataLoggerDataReceived = strDataLoggerDataReceived.Substring(cmd.PureDataOffset, cmd.PureDataLength);

            return strDataLoggerDataReceived == "3" ? Baudrate.baud19k2 : Baudrate.baud9k6;
        }

        public override string ReadClockOffsetFromProductionLog()
        {
            var strPointer = POINTER_PRODUCTION_LOG_TD_19_21.ToString("X7");
            cmd.Construct("m04", strPointer);
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out byte[] byteLoggerData);
            var nPureDataLength = cmd.PureDataLength;
            var byteResponse = new byte[nPureDataLength];
            Array.Copy(byteLoggerData, cmd.PureDataOffset, byteResponse, 0, nPureDataLength);
            return System.Text.Encoding.UTF8.GetString(byteResponse).Replace("\0", "");
        }

        public override bool NeedToUpdateClockOffset(string strClockOffsetFromProductionLog)
        {
            cmd.Construct("x4");
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strReaded);
            strReaded = strReaded.Substring(cmd.PureDataOffset, cmd.PureDataLength);
            return strReaded == "0   " || strReaded == strClockOffsetFromProductionLog;
        }

        public override string WriteClockOffset(string strClockOffset)
        {
            cmd.Construct("x4", strClockOffset.PadRight(4, ' '));
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strWritten);
            return strWritten.Substring(cmd.PureDataOffset, cmd.PureDataLength);
        }

        public override string ReadCalibrationDate()
        {
            cmd.Construct("m0A", 1839111.ToString("X7"));
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strReaded);
            return strReaded.Substring(cmd.PureDataOffset, cmd.PureDataLength);
        }

        public override bool ReadDxtNetworkIds(out byte[] byteNetworkIds)
        {
            /// Static address of the network ids
            string strPointer = POINTER_DXT_NETWORK_ID_TD_19_21.ToString("X5");

            /// LOGGER - get the 10 Network IDS
            cmd.Construct("M20", strPointer);

            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out byte[] byteLoggerData);
            byteNetworkIds = new byte[cmd.PureDataLength];
            Array.Copy(byteLoggerData, cmd.PureDataOffset, byteNetworkIds, 0, cmd.PureDataLength);

            return true;
        }
        public override bool WriteDxtNetworkIds(byte[] byteNetworkIds)
        {
            return WriteM20Data(byteNetworkIds, POINTER_DXT_NETWORK_ID_TD_19_21, out byte[] _);
        }

        /// <summary>
        /// Read the Backup Memory Status of the Diver
        /// </summary>
        /// <returns>true - if backup available</returns>
        public override bool ReadBackupMemoryAvailable()
        {
            return true;
        }

        /// <summary>
        /// The location of temperature and pressure calibration data, annual calibration date and calibration check date.
        /// </summary>
        public override List<int> PointerTempPresssureCalibrationData => new List<int>() { POINTER_TEMP_PRESSURE_CALIBRATION_DATA_TD_19_21 };

        /// <summary>
        /// Logger configuration 10, and all temperature and pressure calibratin data descriptions can have lenth up to 1312, plus 20
        /// </summary>
        public override int MaxSizeTempPressureCalibrationData => 1353;

        /// <summary>
        /// Read the diagnostic lifetime data from the logger
        /// </summary>
        /// <param name="memoryBlockSize">Maximum data block size</param>
        /// <param name="diagnosticData">diagnostic data byte[]</param>
        /// <param name="actualSize"></param>
        /// <returns></returns>
        public override bool GetDiagnosticLifetimeData(int memoryBlockSize, out byte[] diagnosticData, int nOffset, out int nActualSize, out bool bDataEnd)
        {
            switch (memoryBlockSize)
            {
                case 64:
                    return ReadDataM40(out diagnosticData, nOffset + POINTER_DIAGNOSTIC_LIFETIME_DATA_TD_19_21, out nActualSize, out bDataEnd);

                case 128:
                    return ReadDataM80(out diagnosticData, nOffset + POINTER_DIAGNOSTIC_LIFETIME_DATA_TD_19_21, out nActualSize, out bDataEnd);

                case 256:
                default:
                    return ReadDataM00(out diagnosticData, nOffset + POINTER_DIAGNOSTIC_LIFETIME_DATA_TD_19_21, out nActualSize, out bDataEnd);
            }
        }

        public override string UnlockDataRead(byte[] token)
        {
            try
            {
                cmd.Construct("K14", "", token);
                conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strDataLoggerDataReceived);
                return strDataLoggerDataReceived.Substring(cmd.PureDataOffset, cmd.PureDataLength);
            }
            catch (Exception ex)
            {
                throw new CommunicationExceptionUnlockDataRead(ex.Message);
            }
        }
    }
}
