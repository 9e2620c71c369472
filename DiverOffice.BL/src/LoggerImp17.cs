using System;

namespace DiverOffice.BL
{
    public class LoggerImp17 : LoggerImp
    {
        public LoggerImp17(ILoggerConnection connection)
            : base(connection)
        {

            this.typeID = 17;
            this.capacity = 48000;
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
            string strCommand = "G32";
            //get the data and timestamp at the same time 
            cmd.Construct(strCommand);

            //send the commanD
            string strValueReceived;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strValueReceived);
            string strActualValue = strValueReceived.Substring(cmd.PureDataOffset, cmd.PureDataLength);

            //get the timestamp
            DateTime actualValueTimestamp = Utility.GetDateTimeFromString(strActualValue.Substring(strActualValue.Length - 20));

            //the return value data
            //containing pressure, temp and cond
            ActualValueCollection actualValues = new ActualValueCollection(3);
            actualValues[0] = new ParameterActualValue("PRESSURE", Convert.ToDouble(strActualValue.Substring(0, 10).Trim(), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter),
                                            "cmH2O", actualValueTimestamp, ParameterType.DiverPressure);
            actualValues[1] = new ParameterActualValue("TEMPERATURE", Convert.ToDouble(strActualValue.Substring(10, 10).Trim(), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter), "ºC",
                                        actualValueTimestamp, ParameterType.Temperature);
            actualValues[2] = new ParameterActualValue(ReadConductivityType().Trim(), Convert.ToDouble(strActualValue.Substring(20, 10),
                                                    CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter),
                                            "mS/cm", actualValueTimestamp, ParameterType.Conductivity);

            return actualValues;

        }


        #region whole techinique around 
        //reading the diver calibration history
        public override bool ReadRowInCalibrationHistoryTable(out byte[] byteLoggerDataM40, int nOffset)
        {
            int nCalHistoryPointer = POINTER_CALIBRATION_HISTORY_CTD_17 + nOffset; //registros de 64 bytes
            cmd.Construct("M40", nCalHistoryPointer.ToString("X5"));
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out byteLoggerDataM40);

            return true;

        }


        public override bool ReadCellInCalibrationReferenceTable(out string strCalibrationCell, int nRow, int nColumn)
        {
            cmd.Construct("%" + nRow.ToString() + nColumn.ToString());
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strCalibrationCell);
            strCalibrationCell = strCalibrationCell.Substring(5, 5).Trim();
            return true;

        }


        public override bool WriteCellInCalibrationReferenceTable(string strCalibrationCell, int nRow, int nColumn)
        {
            strCalibrationCell = strCalibrationCell.PadRight(5, ' ');
            cmd.Construct("%" + nRow.ToString() + nColumn.ToString(), strCalibrationCell);
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string loggerResponse);

            return true;

        }

        public override bool StartCalibration(string strCalibrationStart)
        {
            cmd.Construct("k10", strCalibrationStart);
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string loggerResponse);

            return true;

        }

        public override bool RestoreFactorySettings()
        {
            for (int i = 0; i <= 5; i++)
            {
                cmd.Construct("%1" + i.ToString());
                conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strResponse);
                strResponse = strResponse.Substring(5, 5);
                cmd.Construct("%2" + i.ToString(), strResponse);
                conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strResponse);
            }

            cmd.Construct("k10");
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string loggerResponse);
            cmd.Construct("E");
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out loggerResponse);

            return true;
        }


        //methods needed to calibrate a diver -> TEMPERATURE
        public override bool ReadTemperature(out double temperatureValue, out string temperatureUnit)
        {
            cmd.Construct("U10");
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strResponse);

            strResponse = strResponse.Substring(cmd.PureDataOffset, cmd.PureDataLength);

            temperatureValue = Convert.ToDouble(strResponse.Substring(0, 10).Trim(), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter);
            temperatureUnit = strResponse.Substring(10, 6).Trim();

            return true;
        }

        public override bool ReadCalibrationValue(out string strCalibrationValue)
        {
            cmd.Construct("y10");
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strCalibrationValue);
            strCalibrationValue = strCalibrationValue.Substring(5, 10).Trim();
            return true;
        }

        public override string ReadConductivityRange()
        {
            cmd.Construct("t10");
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strResponse);

            return strResponse.Substring(cmd.PureDataOffset, cmd.PureDataLength);

        }

        public override string ReadConductivityType()
        {
            cmd.Construct("i14");
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strResponse);

            return strResponse.Substring(cmd.PureDataOffset, cmd.PureDataLength);
        }

        public override string WriteConductivityType(string conductivityType)
        {
            cmd.Construct("i14", conductivityType);
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strResponse);

            return strResponse.Substring(cmd.PureDataOffset, cmd.PureDataLength);
        }

        public override string WriteConductivityRange(string conductivityRange)
        {
            cmd.Construct("t10", conductivityRange);
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strResponse);
            return strResponse.Substring(cmd.PureDataOffset, cmd.PureDataLength);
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

            string strPointer = POINTER_PUMPTEST_SAMPLE_METHOD_CTD.ToString("X5") + ":";
            cmd.Construct("M20", strPointer, byteValues);
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out byte[] byteLoggerData);

            byte[] byteResponse = new byte[cmd.PureDataLength];
            Array.Copy(byteLoggerData, cmd.PureDataOffset, byteResponse, 0, cmd.PureDataLength);

            return Utility.CompareArray(byteResponse, byteValues);
        }

        public override bool ReadNewSamplingMethodClusters(out byte[] byteClusters)
        {
            string strPointer = POINTER_PUMPTEST_SAMPLE_METHOD_CTD.ToString("X5");
            cmd.Construct("M20", strPointer);
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out byte[] byteLoggerData);
            byteClusters = new byte[cmd.PureDataLength];
            Array.Copy(byteLoggerData, cmd.PureDataOffset, byteClusters, 0, cmd.PureDataLength);
            return true;
        }

        public override bool WriteNewSamplingMethodDisplayName(string strDisplayName)
        {
            string strCommand = "M20";
            string strAddress = POINTER_PUMPTEST_NAME_CTD.ToString("X5") + ":";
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
            string strPointer = POINTER_PUMPTEST_NAME_CTD.ToString("X5");
            cmd.Construct("M20", strPointer);
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out byte[] byteLoggerData);

            int nPureDataLength = cmd.PureDataLength;
            byte[] byteDisplayName = new byte[nPureDataLength];
            Array.Copy(byteLoggerData, cmd.PureDataOffset, byteDisplayName, 0, nPureDataLength);
            strDisplayName = System.Text.Encoding.UTF8.GetString(byteDisplayName);

            strDisplayName = strDisplayName.Replace("\0", "");

            return true;
        }

        public override string WriteSpecialLocation(string strLocation)
        {
            return Write2ByteCharacterLocation(strLocation, POINTER_TWO_BYTE_LOCATION_NAME_CTD);
        }


        public override string ReadSpecialLocation()
        {
            return Read2BytesCharacterLocation(POINTER_TWO_BYTE_LOCATION_NAME_CTD);
        }



        /// <summary>
        /// Special Location for datfile head --
        /// Regular Download -- Read the location which is set by the user while deploying the CTD. -> Read the location
        /// already set by the user
        /// Partial Download -- Read the location which is set by the user while deploying the CTD. --> Copied and Not edited
        /// Backup -- Read the location which is copied earlier from the user region while deploying the CTD.   --> Copied and Not edited
        /// </summary>
        public override string ReadSpecialLocationForDATHead(DataDownloadMethod dataDownloadMethod)
        {
            // Backup , Partial & Regular: read the copied location from Logger Program region 
            return Read2BytesCharacterLocation(480512);
        }


        /// <summary>
        /// Copy Location, when deploying logger
        /// -- Copy the location written by the user to Logger program region.
        /// </summary>
        /// <returns></returns>
        public override bool CopySpecialLocationWhenStartingLogger()
        {
            string strUserLocationCTD = Read2BytesCharacterLocation(POINTER_TWO_BYTE_LOCATION_NAME_CTD);

            string strBackUpLocationInLoggerProgram = Write2ByteCharacterLocation(strUserLocationCTD, 480512);

            return strUserLocationCTD.Equals(strBackUpLocationInLoggerProgram);

        }



        /// <summary>
        /// Reads the partial download configuration (the start date of the new data)
        /// </summary>
        public override bool ReadPartialDownloadSettings(out byte[] startTimeOfNewData)
        {
            return ReadStartTimeNewData(out startTimeOfNewData, POINTER_NEXT_SAMPLE_CTD);
        }



        /// <summary>
        /// Clear start time and position of new data in the Diver after a download, regardless of it's partial or not.
        /// </summary>
        public override bool ResetPartialDownloadSettings()
        {
            return ClearStartTimeAndPositionOfNewData(POINTER_NEXT_SAMPLE_CTD);
        }


        /// <summary>
        /// Sets the time from when the new data should be downloaded next time (partial download)
        /// by this information the logger can save time an will only send the newer data
        /// </summary>
        /// <param name="newDataStartTime">set this information to the newest timestamp you have from downloaded samples</param>
        public override bool UpdatePartialDownloadSettings(DateTime newDataStartTime)
        {
            return WriteNewDataStartTimeAsBytes(newDataStartTime, POINTER_NEXT_SAMPLE_CTD);
        }

        /// <summary>
        /// reads the sampling method data of series 5 that identifies what the diver is logging
        /// </summary>
        /// <returns>string of sampling method and rate</returns>
        public override string ReadSampleMethodAndRateDataSeries()
        {
            //A0 = 10.240
            //0x120 = 288
            //LOGGER - INTERNAL CONSTANT INFORMATION
            string _strPointer = 288.ToString("X5");

            cmd.Construct("M40", _strPointer);

            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out string strDataLoggerDataReceived);
            return strDataLoggerDataReceived.Substring(cmd.PureDataOffset + 23, 17);
        }
    }
        #endregion
}
