using System;

namespace DiverOffice.BL
{
	/// <summary>
	/// Summary description for LoggerImp22.
	/// </summary>
	public class LoggerImp22 : LoggerImp
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="connection">ILoggerConnection to use</param>
		public LoggerImp22(ILoggerConnection connection)  : base(connection)
		{
			typeID = 22;
			capacity = 24000;
		}


		/// <summary>
		/// Download pressure and temperature actual values from the logger
		/// </summary>
		/// <returns>Pressure and temperature values with dates, in a ActualValueCollection</returns>
		public override ActualValueCollection DownloadActualData()
		{
			string strHexData;
			string strReply_G28 = "G28";
			cmd.Construct(strReply_G28);
			string strHexAndUnit;
			conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strHexAndUnit);

			strHexData = strHexAndUnit.Substring(cmd.PureDataOffset, cmd.PureDataLength);

			DateTime actualDataDate = Utility.GetDateTimeFromString(strHexData.Substring(strHexData.Length - 20));

			//Build actual data
			ActualValueCollection actualValues = new ActualValueCollection(2);

			ParameterActualValue pressureParameter = new ParameterActualValue("PRESSURE"
				, Convert.ToDouble( strHexData.Substring(0, 10).Trim(), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter)
				, "cmH2O"
				, actualDataDate, ParameterType.DiverPressure);
			actualValues[0] = pressureParameter;


			ParameterActualValue temperatureParameter = new ParameterActualValue("TEMPERATURE"
				, Convert.ToDouble( strHexData.Substring(10, 10).Trim(), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter)
				, "ºC", actualDataDate, ParameterType.Temperature);
			actualValues[1] = temperatureParameter;

			return actualValues;
		}


		/// <summary>
		/// ReadLocation reads the location name
		/// </summary>
		/// <returns>location name</returns>
		public override string ReadLocation()
		{
			int startPos = 0;
			string address = startPos.ToString("X5");
			cmd.Construct("M40", address);
			string reply;
			conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out reply);
			return reply.Substring(8, 20);
		}


		/// <summary>
		/// ReadSampleRate gets SAMPLE-RATE
		/// Fixed sample rate in Hi30, so reply is a constant "H01"
		/// </summary>
		/// <returns>H01</returns>
		public override string ReadSampleRate()
		{
			return "H01";
		}


		/// <summary>
		/// ReadSampleMethod reads method, T = time.
		/// </summary>
		/// <returns>sample method</returns>
		public override string ReadSampleMethod()
		{
			return "T   ";
		}


		/// <summary>
		/// ReadPressureRange
		/// Fixed pressure range in Hi30, so reply is a constant "750.0     CMH2O "
		/// </summary>
		/// <returns>750.0 CMH2O</returns>
		public override string ReadPressureRange()
		{
			return "750.0     CMH2O ";
		}


		/// <summary>
		/// Get logger clock, format: 28ff587341620ff1ff5da4511^12.09.04 16:44^SUSSODSF
		/// </summary>
		/// <returns>Hexclock</returns>
		public override string GetClock()
		{
			cmd.Construct("G28");
			string reply;
			conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out reply);

			return reply.Substring(cmd.PureDataOffset + 20, 17);
		}


		/// <summary>
		/// ReadStatusAndMemory
		/// The following bytes are read from the logger:
		/// 4 byte status, 4 byte memory, 4 byte nr of samples, 10 bytes end address and 17 bytes
		/// end time, after that comes 0 terminating character. Read as a whole, result returned.
		/// </summary>
		/// <returns>Status and Memory</returns>
		public override string ReadStatusAndMemory()
		{
			cmd.Construct("#14");
			string reply;
			conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out reply);
			return reply.Substring(cmd.PureDataOffset, cmd.PureDataLength);
		}


		/// <summary>
		/// ReadAltitude
		/// N/A, but still in DataProvider, return 16 spaces 
		/// </summary>
		/// <returns>Nothing</returns>
		public override string ReadAltitude()
		{
			return "".PadRight(16, ' ');
		}


		/// <summary>
		/// WriteAltitude
		/// N/A, but needed
		/// </summary>
		/// <param name="strAltitude">Nothing</param>
		/// <returns>Emptyness</returns>
		public override string WriteAltitude(string strAltitude)
		{
			return ("").PadRight(16, ' ');
		}


		/// <summary>
		/// ReadSampleMethodAndRateDataSeries Read sample method and sample rate.
		/// Consists of 2 bytes type , 8 bytes sampling rate and 4 bytes sampling method and one space
		/// </summary>
		/// <returns>00 00:00:00 0 xxxx</returns>
		public override string ReadSampleMethodAndRateDataSeries()
		{
			return "00 01:00:00 0 T   ";
		}


		public override bool DxtSwitchOffRadio()
		{
			cmd.Construct("H");
			string strReply;
			conn.SendAndReceive(cmd.ConstructedCommand, 0, out strReply);
			return true;
		}
	}
}
