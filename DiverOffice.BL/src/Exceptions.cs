/*
 * Exception types the business layer uses for particular failures: a corrupted database, a failed
 * OleDb connection, and a diver that is unsupported, unsupported in this version, not unlocked, or
 * has a corrupted header. Each derives from ApplicationException and offers constructors with no
 * arguments, with a message, and with a message plus an inner exception. The four diver types add
 * a two-string constructor that joins a source location and a message into one message.
 */
using System;

namespace DiverOffice.BL
{
    /// <summary>
    /// Exception for a corrupted database.
    /// </summary>
    public class CorruptedDBException : ApplicationException
    {
        public CorruptedDBException()
        {
        }

        public CorruptedDBException(string strMessage) : base(strMessage)
        {
        }

        /// <summary>
        /// The inner exception is kept as InnerException, so the original error stays reachable.
        /// </summary>
        public CorruptedDBException(string strMessage, Exception inner) : base(strMessage, inner)
        {
        }
    }

    /// <summary>
    /// Exception for a failed OleDb connection.
    /// </summary>
    public class ConnectOleDbException : ApplicationException
    {
        public ConnectOleDbException()
        {
        }

        public ConnectOleDbException(string strMessage) : base(strMessage)
        {
        }

        public ConnectOleDbException(string strMessage, Exception inner) : base(strMessage, inner)
        {
        }
    }

    /// <summary>
    /// Exception for a diver that is not supported.
    /// </summary>
    public class DiverNotSupportedException : ApplicationException
    {
        public DiverNotSupportedException()
        {
        }

        public DiverNotSupportedException(string strMessage) : base(strMessage)
        {
        }

        /// <summary>
        /// The two strings are joined with no separator: a location "Read()" and a message "bad
        /// data" give the message "Read()bad data". Any space must be in one of the inputs.
        /// </summary>
        public DiverNotSupportedException(string strSourceCodeLocation, string strMessage) : base(strSourceCodeLocation + strMessage)
        {
        }

        public DiverNotSupportedException(string strMessage, Exception inner) : base(strMessage, inner)
        {
        }
    }

    /// <summary>
    /// Exception for a diver that is not supported in this version.
    /// </summary>
    public class DiverNotSupportedInThisVersionException : ApplicationException
    {
        public DiverNotSupportedInThisVersionException()
        {
        }

        public DiverNotSupportedInThisVersionException(string strMessage) : base(strMessage)
        {
        }

        /// <summary>
        /// Joins location and message directly, as in DiverNotSupportedException.
        /// </summary>
        public DiverNotSupportedInThisVersionException(string strSourceCodeLocation, string strMessage) : base(strSourceCodeLocation + strMessage)
        {
        }

        public DiverNotSupportedInThisVersionException(string strMessage, Exception inner) : base(strMessage, inner)
        {
        }
    }

    /// <summary>
    /// Exception for a diver that is not unlocked.
    /// </summary>
    public class DiverNotUnlockedException : ApplicationException
    {
        public DiverNotUnlockedException()
        {
        }

        public DiverNotUnlockedException(string strMessage) : base(strMessage)
        {
        }

        /// <summary>
        /// Joins location and message directly, as in DiverNotSupportedException.
        /// </summary>
        public DiverNotUnlockedException(string strSourceCodeLocation, string strMessage) : base(strSourceCodeLocation + strMessage)
        {
        }

        public DiverNotUnlockedException(string strMessage, Exception inner) : base(strMessage, inner)
        {
        }
    }

    /// <summary>
    /// Exception for a corrupted diver header.
    /// </summary>
    public class DiverHeaderCorrupted : ApplicationException
    {
        public DiverHeaderCorrupted()
        {
        }

        public DiverHeaderCorrupted(string strMessage) : base(strMessage)
        {
        }

        /// <summary>
        /// Joins location and message directly, as in DiverNotSupportedException.
        /// </summary>
        public DiverHeaderCorrupted(string strSourceCodeLocation, string strMessage) : base(strSourceCodeLocation + strMessage)
        {
        }

        public DiverHeaderCorrupted(string strMessage, Exception inner) : base(strMessage, inner)
        {
        }
    }
}
