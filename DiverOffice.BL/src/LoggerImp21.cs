using System;

namespace DiverOffice.BL
{
	/// <summary>
	/// Version info per logger type
	/// 21: v1.0.0, new logger type (with backup)
	/// </summary>
	public class LoggerImp21 : LoggerImp19
	{
		/// <summary>
		/// Constructor 
		/// </summary>
		/// <param name="connection">ILoggerConnection to use</param>
		public LoggerImp21(ILoggerConnection connection) : base(connection)
		{
			typeID = 21;
			capacity = 144000;
		}


		/// <summary>
		/// Read if the loggers backup has been used, T means "used"
		/// </summary>
		/// <returns>true/false logger has been used as backup</returns>
		public override bool ReadBackupMemoryAvailable()
		{
			cmd.Construct("b1", "1");
			string strReply_b1;
			conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strReply_b1);

			cmd.Construct("M01", "000F0");
			string strThisRead;
			conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strThisRead);
			strThisRead = strThisRead.Substring(cmd.PureDataOffset, cmd.PureDataLength);

			cmd.Construct("b1", "0");
			conn.SendAndReceive(cmd.ConstructedCommand, cmd.ExpectedDataLength, out strReply_b1);

			if(strThisRead == "T")
			{
				return true;
			}
			return false;
		}
	}
}
