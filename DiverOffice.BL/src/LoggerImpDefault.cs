namespace DiverOffice.BL
{
	/// <summary>
	/// Summary description for LoggerImp.
	/// </summary>
	public class LoggerImpDefault : LoggerImp
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="connection">ILoggerConnection to use</param>
		public LoggerImpDefault(ILoggerConnection connection) : base(connection)
		{
		}
	}
}
