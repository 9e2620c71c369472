/*
 * Keeps one process-wide business-layer object over the database interface that DataDBController
 * hands out, and defines this layer's exception types. GetInstance builds that object on first use
 * and reconnects the database whenever it finds it disconnected. Transaction calls forward to the
 * same interface. Dispose and DisposeInstanceIfExists release the database and clear the shared
 * reference, so the next GetInstance builds a new object.
 */
using System;
using DiverOffice.DB;

namespace DiverOffice.BL
{
    public class BLTransaction : IDisposable
    {
        /// <summary>
        /// Shared instance; null before the first GetInstance call and after any Dispose.
        /// </summary>
        private static BLTransaction m_dbTransaction;
        private IDataDB                     m_db;

        protected BLTransaction()
        {
            m_db = DataDBController.GetInstance().IDataDB;
        }

        public static void DisposeInstanceIfExists()
        {
            if (m_dbTransaction != null)
            {
                m_dbTransaction.Dispose();

                m_dbTransaction = null;
            }
        }

        /// <summary>
        /// Also clears the shared reference, so a disposed object is not handed out again.
        /// </summary>
        public void Dispose()
        {
            m_db.Dispose();

            m_dbTransaction = null;
        }

        /// <summary>
        /// Callers need no separate connect step, because each call checks the connection first.
        /// </summary>
        public static BLTransaction GetInstance()
        {
            // Get the single instance of this BusinessLayer object
            if (m_dbTransaction == null)
            {
                m_dbTransaction = new BLTransaction();
            }

            // Get the connection to the database
            if (m_dbTransaction.m_db.IsConnectedToDB() == false)
            {
                m_dbTransaction.m_db.ConnectToDB();
            }

            return m_dbTransaction;
        }

        public void StartTransaction()
        {
            m_db.BeginTransaction();
        }

        public void Commit()
        {
            m_db.Commit();
        }

        public void RollBack()
        {
            m_db.RollBack();
        }
    }

    #region Custom Exceptions
    public class DataBLException : ApplicationException
    {
        public DataBLException() : base()
        {
        }

        public DataBLException(string strMessage) : base(strMessage)
        {
        }

        /// <summary>
        /// The location and the message are joined with no separator.
        /// </summary>
        public DataBLException(string strSourceCodeLocation, string strMessage) : base(strSourceCodeLocation + strMessage)
        {
        }

        public DataBLException(string strMessage, Exception inner) : base(strMessage, inner)
        {
        }
    }

    public class CustomBLException : System.ApplicationException
    {
        public CustomBLException() : base()
        {
        }

        public CustomBLException(string strMessage) : base(strMessage)
        {
        }

        /// <summary>
        /// Only the user message becomes Message; the developer message is not kept.
        /// </summary>
        public CustomBLException(string mesageToUser, string strMessageToDeveloper) : base(mesageToUser)
        {
        }

        public CustomBLException(string strMessage, System.Exception inner) : base(strMessage, inner)
        {
        }
    }
    #endregion  Custom Exceptions
}
