namespace DiverOffice.BL
{
	/// <summary>
	/// Summary description for LoggerImp23.
	/// </summary>
	public class LoggerImp23 : LoggerImp
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="connection">ILoggerConnection to use</param>
		public LoggerImp23(ILoggerConnection connection) : base(connection)
		{
			typeID = 23;
			capacity = 72000;
		}
	}
}
