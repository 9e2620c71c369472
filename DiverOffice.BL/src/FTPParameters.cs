namespace DiverOffice.BL
{
	/// <summary>
	/// Summary description for FTPParameters.
	/// </summary>
	public class FtpParameters
	{
		#region Properties
		/// <summary>
		/// Host
		/// </summary>
		public string Host { get; set; }

		/// <summary>
		/// Path
		/// </summary>
		public string Path { get; set; }
		#endregion
	}
}
