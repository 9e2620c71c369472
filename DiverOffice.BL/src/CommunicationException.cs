/*
 * Declares eight exception types that carry nothing beyond a message and an optional inner
 * exception, so callers can tell them apart only by the type they catch. Each one derives directly
 * from ApplicationException and offers the same three constructors: no arguments, a message, or a
 * message with an inner exception.
 */
using System;

namespace DiverOffice.BL
{
    /// <summary>
    /// The other seven types do not derive from this class, so a catch for CommunicationException
    /// misses them. Only a catch for ApplicationException or Exception covers all eight.
    /// </summary>
    public class CommunicationException : ApplicationException
    {
        public CommunicationException()
        { }
        public CommunicationException(string strMessage)
            : base(strMessage) 
		{ }
		/// <summary>
		/// Passing the original exception as inner keeps its message and stack trace reachable
		/// through InnerException.
		/// </summary>
		public CommunicationException(string strMessage, Exception inner)
			: base(strMessage, inner)
		{ }
    }

	/// <summary>
	/// The parameterless constructor leaves Message at the framework's default text.
	/// </summary>
	public class CommunicationExceptionTimeOut : ApplicationException
	{
		public CommunicationExceptionTimeOut()
		{ }
		public CommunicationExceptionTimeOut(string strMessage)
			: base(strMessage)
		{ }
		public CommunicationExceptionTimeOut(string strMessage, Exception inner)
			: base(strMessage, inner)
		{ }
	}

	public class CommunicationExceptionInvalidPort : ApplicationException
	{
		public CommunicationExceptionInvalidPort()
		{ }
		public CommunicationExceptionInvalidPort(string strMessage)
			: base(strMessage)
		{ }
		public CommunicationExceptionInvalidPort(string strMessage, Exception inner)
			: base(strMessage, inner)
		{ }
	}

	public class CommunicationExceptionLostConnection : ApplicationException
	{
		public CommunicationExceptionLostConnection()
		{ }
		public CommunicationExceptionLostConnection(string strMessage)
			: base(strMessage)
		{ }
		public CommunicationExceptionLostConnection(string strMessage, Exception inner)
			: base(strMessage, inner)
		{ }
	}	
	
	/// <summary>
	/// Like its siblings, this class adds no fields, so any detail must travel in the message
	/// string.
	/// </summary>
	public class CommunicationExceptionDiverNotConnected : ApplicationException
    {
		public CommunicationExceptionDiverNotConnected()
        { }
		public CommunicationExceptionDiverNotConnected(string strMessage)
            : base(strMessage)
		{ }
		public CommunicationExceptionDiverNotConnected(string strMessage, Exception inner)
            : base(strMessage, inner)
        { }
    }

    public class CommunicationExceptionCableDefect : ApplicationException
    {
        public CommunicationExceptionCableDefect()
        { }
        public CommunicationExceptionCableDefect(string strMessage)
            : base(strMessage)
        { }
        public CommunicationExceptionCableDefect(string strMessage, Exception inner)
            : base(strMessage, inner)
        { }
    }
	
	public class CommunicationExceptionDiverLinkIsConnected : ApplicationException
	{
		public CommunicationExceptionDiverLinkIsConnected()
		{ }
		public CommunicationExceptionDiverLinkIsConnected(string strMessage)
			: base(strMessage)
		{ }
		public CommunicationExceptionDiverLinkIsConnected(string strMessage, Exception inner)
			: base(strMessage, inner)
		{ }
	}

	/// <summary>
	/// Catch blocks that list several of these types must each name them separately, since they
	/// share no common base below ApplicationException.
	/// </summary>
	public class CommunicationExceptionUnlockDataRead : ApplicationException
	{
		public CommunicationExceptionUnlockDataRead()
		{ }
		public CommunicationExceptionUnlockDataRead(string strMessage)
			: base(strMessage)
		{ }
		public CommunicationExceptionUnlockDataRead(string strMessage, Exception inner)
			: base(strMessage, inner)
		{ }
	}

}
