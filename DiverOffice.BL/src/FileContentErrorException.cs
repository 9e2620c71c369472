using System;

namespace DiverOffice.BL
{
	/// <summary>
	/// Summary description for FileContentErrorException.
	/// </summary>
	public class FileContentErrorException : ApplicationException
	{
		#region Attributes
		private string m_partOfError = String.Empty;
		#endregion


		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		public FileContentErrorException()
		{
		}


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="strMessage">Message to pass in the exception, visible in logs.</param>
		public FileContentErrorException(string strMessage) : base(strMessage)
		{
		}


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="strMessage">Message to pass in the exception, visible in logs.</param>
		/// <param name="inner">Original exception to pass innerExceptions.</param>
		public FileContentErrorException(string strMessage, Exception inner) : base(strMessage, inner)
		{
		}
		#endregion


		#region Properties
		/// <summary>
		/// Part of error
		/// </summary>
		public string PartOfError
		{
			get { return this.m_partOfError; }
			set { this.m_partOfError = value; }
		}
		#endregion
	}
}
