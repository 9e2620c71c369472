/*
 * Gives the business layer access to stored loggers by forwarding each call to the IDataDB taken
 * from DataDBController at construction. The add, delete, exists and get calls turn
 * DataDBException into DataBLException. The lookup-or-add path searches by serial number, inserts
 * only when nothing matches, then builds the result from the found or new ID. The database object
 * is held for the collection's lifetime and is disposed with it.
 */
using DiverOffice.DB;
using System;
using System.Data;

namespace DiverOffice.BL
{
    public class LoggerCollection : IDisposable
    {
        private readonly IDataDB m_db;
        public LoggerCollection()
        {
            m_db = DataDBController.GetInstance().IDataDB;
        }
        /// <summary>
        /// The serial number is trimmed before insertion. A database-full failure is rethrown with
        /// the application's database-full message; any other DataDBException is rethrown with this
        /// method's signature and the inner message.
        /// </summary>
        public bool AddLogger(LoggerUnchangeableInformation logger, out int nLoggerID)
        {
            try
            {
                return m_db.AddLogger(out nLoggerID, logger.TypeID,
                   logger.SerialNumber.Trim());
            }
            catch (DataBaseFullDBException expdb)
            {
                throw new DataBLException(AppStrings.appMsgDatabaseFullMessage, expdb);
            }
            catch (DataDBException exp)
            {
                throw new DataBLException("LoggerCollection.AddLogger(Logger logger, out int nLoggerID)", exp.Message);
            }
        }
        public bool DeleteLogger(int nLoggerID)
        {
            try
            {
                return m_db.DeleteLogger(nLoggerID);
            }
            catch (DataDBException exp)
            {
                throw new DataBLException("LoggerCollection.DeleteLogger(int nLoggerID)",
                   exp.Message);
            }
        }
        /// <summary>
        /// Disposes the database object obtained in the constructor; any later call on this
        /// collection goes to that disposed object.
        /// </summary>
        public void Dispose()
        {
            m_db.Dispose();
        }
        public bool DoesLoggerExist(string strLoggerSerialNo, 
            out int nLoggerID)
        {
            try
            {
                return m_db.DoesLoggerExist(strLoggerSerialNo,
                   out nLoggerID);
            }
            catch (DataDBException exp)
            {
                throw new DataBLException("LoggerCollection.DoesLoggerExist(string strLoggerSerialNo, string strLoggerLocation, int nProjectID, out int nLoggerID)",
                   exp.Message);
            }
        }
        /// <summary>
        /// Reads columns 0, 1 and 2 as type ID, serial number and parameter count. Only the first
        /// row is used, and null is returned when the table has no rows. A column holding DBNull or
        /// another type makes the cast throw InvalidCastException, which the catch does not wrap.
        /// </summary>
        public LoggerUnchangeableInformation GetLogger(int loggerID)
        {
            try
            {
                int nLoggerTypeID;
                string strSerialNumber;
                int numberOfParameters;
                DataTable loggerTable = new DataTable();
                m_db.GetLogger(loggerID, loggerTable);
                foreach (DataRow dr in loggerTable.Rows)
                {
                    nLoggerTypeID = (int)dr[0];
                    strSerialNumber = (string)dr[1];
                    numberOfParameters = (int)dr[2];
                    return new LoggerUnchangeableInformation(loggerID,
                        nLoggerTypeID, strSerialNumber, numberOfParameters);
                }
            }
            catch (DataDBException exp)
            {
                throw new DataBLException("GetLoggerBasicInfoInDB(int nLoggerID, out int nTypeID, out string strSerialNumber, out string strLocation)",
                   exp.Message);
            }
            return null;
        }
        /// <summary>
        /// Matching is by serial number only, so an existing logger keeps its stored ID, while the
        /// returned type ID and parameter count come from the argument, not the database. If
        /// AddLogger returns false, a DataBLException carrying the serial number is thrown.
        /// </summary>
        public LoggerUnchangeableInformation GetLoggerIfExistOtherwiseAddAndGet(LoggerUnchangeableInformation loggerBasic)
        {
            if(!DoesLoggerExist(loggerBasic.SerialNumber, out var loggerID))
            {
                if (!AddLogger(loggerBasic, out loggerID))
                    throw new DataBLException("LoggerCollection.GetLoggerIfExistOtherwiseAddAndGet(LoggerUnchangeableInformation loggerBasic)", loggerBasic.SerialNumber);
            }
            return new LoggerUnchangeableInformation(loggerID, loggerBasic.TypeID, 
                loggerBasic.SerialNumber, loggerBasic.NumberOfParameters);
        }
        /// <summary>
        /// The raw string goes through the parsing constructor first, so it must be at least 15
        /// characters long.
        /// </summary>
        public LoggerUnchangeableInformation GetLoggerIfExistOtherwiseAddAndGet(string serialInformation)
        {
            LoggerUnchangeableInformation loggerBasic = new LoggerUnchangeableInformation(serialInformation);
            return GetLoggerIfExistOtherwiseAddAndGet(loggerBasic);
        }

        /// <summary>
        /// This and the three lookups below have no try block, so a DataDBException reaches the
        /// caller unconverted.
        /// </summary>
        public string GetLoggerNameByType(int loggerTypeId, string defaultValue)
        {
            return m_db.GetLoggerNameByType(loggerTypeId, defaultValue);
        }
        public string GetLoggerProductIdByTypeAndRange(int loggerTypeId, double pressureRange)
        {
            return m_db.GetLoggerProductIdByTypeAndRange(loggerTypeId, pressureRange);
        }
        public string GetLoggerSerialNumberById(int loggerId)
        {
            return m_db.GetLoggerSerialNumberById(loggerId);
        }
        public bool IsLoggerTypeSupported(int loggerTypeId)
        {
            return m_db.IsLoggerTypeSupported(loggerTypeId);
        }
    }
}
