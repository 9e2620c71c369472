using System;

namespace DiverOffice.BL
{
    public class LoggerImp18 : LoggerImp
    {
        public LoggerImp18(ILoggerConnection connection)
            : base(connection)
        {

            this.typeID = 18;
            this.capacity = 24000;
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
            string _strValueReceived;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out _strValueReceived);
            string strActualValue = _strValueReceived.Substring(cmd.PureDataOffset, cmd.PureDataLength);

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


        public override string ReadLocation()
        {
            //Pointer to location (DIVE Info)
            int nLocationPointer = 0;

            string _strPointerLocation = nLocationPointer.ToString("X5");

            cmd.Construct("M40", _strPointerLocation);

            string _strValueReceived;
            conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out _strValueReceived);

            return _strValueReceived.Substring(8, 20);
        }


        //CTD - not implemented. Normally not used.
        public override string ReadSampleRate()
        {
            return "H01";
        }
        //CTD - not implemented. Normally not used.
        public override string ReadSampleMethod()
        {
            return "T   ";
        }
        //CTD - not implemented. Normally not used.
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

        //Not used by the CTD. And this command doesn't work by the CTD.
        public override string ReadAltitude()
        {
            return "".PadRight(16, ' ');
        }
        //Not used by the CTD. And this command doesn't work by the CTD.
        public override string WriteAltitude(string strAltitude)
        {
            return "".PadRight(16, ' ');
        }

        //CTD - not implemented. Normally not used.
        public override string ReadSampleMethodAndRateDataSeries()
        {
            return "00 01:00:00 0 T   ";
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
    }
}
