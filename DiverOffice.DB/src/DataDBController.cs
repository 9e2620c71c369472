/*
 * Defines the logged exception types of the data layer and a lazily created controller that makes
 * SQLite the active database. The first call to DataDBController.GetInstance runs the constructor.
 * It obtains the SQLite singleton and exposes it through IDataDB. When an older compact database
 * file is present and migration is permitted, it closes that compact connection, migrates, then
 * requests the SQLite instance again. DBType is static, so the choice made there is visible to all
 * callers.
 */
using System;
using DiverOffice.DB;
using System.Data.SQLite;
namespace DiverOffice.DB
{
        /// <summary>
        /// Each constructor writes an Error entry to NLog as soon as the exception object is
        /// created, whether or not it is thrown; the next three classes behave the same way.
        /// </summary>
        public class DataDBConnectionException : System.ApplicationException
        {
            public DataDBConnectionException()
            {
                nLogger.Error("Error on DataDBConnectionException");
            }
      
            public DataDBConnectionException(string strMessage) : base(strMessage)
            {
                nLogger.Error("Error on DataDBConnectionException: " + strMessage);

            }

            public DataDBConnectionException(string strMessage, Exception inner) : base(strMessage, inner)
            {
                nLogger.Error(inner,"Error on DataDBConnectionException: " + strMessage);

            } 
            private static NLog.Logger nLogger = NLog.LogManager.GetCurrentClassLogger();
        }

        public class DataDBException : System.ApplicationException
        {
            public DataDBException()
            {
                nLogger.Error("Error on DataDBException");
            }

            public DataDBException(string strMessage) : base(strMessage)
            {
                nLogger.Error("Error on DataDBException: " + strMessage);

            }

            public DataDBException(string strMessage, Exception inner) : base(strMessage, inner)
            {
                nLogger.Error(inner,"Error on DataDBException: " + strMessage);

            } 
            private static NLog.Logger nLogger = NLog.LogManager.GetCurrentClassLogger();
        }

        public class DataBaseFullDBException : System.ApplicationException
        {
            public DataBaseFullDBException()
            {
                nLogger.Error("Error on DataBaseFullDBException");
            }

            public DataBaseFullDBException(string strMessage) : base(strMessage)
            {
                nLogger.Error("Error on DataBaseFullDBException: " + strMessage);

            }

            public DataBaseFullDBException(string strMessage, Exception inner) : base(strMessage, inner)
            {
                nLogger.Error(inner,"Error on DataBaseFullDBException: " + strMessage);

            } 
            private static NLog.Logger nLogger = NLog.LogManager.GetCurrentClassLogger();
        }

        public class DataDBAttachException : System.ApplicationException
        {
            public DataDBAttachException()
            {
                nLogger.Error("Error on DataDBAttachException");
            }

            public DataDBAttachException(string strMessage) : base(strMessage)
            {
                nLogger.Error("Error on DataDBAttachException: " + strMessage);

            }

            public DataDBAttachException(string strMessage, Exception inner) : base(strMessage, inner)
            {
                nLogger.Error(inner,"Error on DataDBAttachException: " + strMessage);
            }

            /// <summary>
            /// Flags let a caller tell attach problems apart; ExpressDatabase sets AttachingError
            /// when CREATE DATABASE ... FOR ATTACH fails and CheckingFileDBError when its
            /// file-existence script fails.
            /// </summary>
            public bool MissingDBFile { get; set; }

            public bool MissingDBLogFile { get; set; }

            public bool AttachingError { get; set; }

            public bool CheckingFileDBError { get; set; }
            
            private static NLog.Logger nLogger = NLog.LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// Unlike the other four exception types, this one writes nothing to the log.
        /// </summary>
        public class DataCEDBException : System.ApplicationException
        {
            public DataCEDBException()
            {
            }

            public DataCEDBException(string strMessage) : base(strMessage)
            {
            }

            public DataCEDBException(string strMessage, Exception inner) : base(strMessage, inner)
            {

            }
        }
    
    public class DataDBController
    {
        /// <summary>
        /// Same object as IDataDB, kept typed as SQLiteDB so the constructor can call its migration
        /// members.
        /// </summary>
        private SQLiteDB m_SqliteDB;

        public IDataDB IDataDB
        {
            get; 
        }

        /// <summary>
        /// Starts as NULL and becomes SQLITE once the constructor has run.
        /// </summary>
        public static DatabaseType DBType {get; set;} = DatabaseType.NULL;
        private static DataDBController m_dataDBController = null;

        protected DataDBController()
        {
            try
            {
                bool migratingComplete = false;
                
                // Stored on SQLiteDB before its instance is requested below, so the flag already
                // reflects the file on disk when that instance is built.
                SQLiteDB.WhiSdfDatabaseExists = SSCEDataDB.DoesWhiFileExist(); 

                m_SqliteDB = SQLiteDB.GetInstance();
                this.IDataDB = m_SqliteDB;
                DataDBController.DBType = DatabaseType.SQLITE;

                // Together with the file check below, this yields three outcomes: migrate, mark
                // the upgrade as disallowed, or leave both databases as they are.
                migratingComplete = m_SqliteDB.AllowToMigrateFromCeToSqlite();
                if ((SSCEDataDB.DoesWhiFileExist()) && migratingComplete)
                {
                    // The compact connection is closed before migrating so it does not hold the
                    // compact file while RunMigratingDbCeToLite works.
                    SSCEDataDB.GetInstance().CloseDBConnection();
                    SQLiteDB.RunMigratingDbCeToLite();
                    // The SQLite singleton is disposed and requested again so IDataDB and
                    // m_SqliteDB refer to an instance created after migration, not the one opened
                    // before it.
                    SQLiteDB.GetInstance().Dispose();
                    
                    m_SqliteDB = SQLiteDB.GetInstance();
                    this.IDataDB = m_SqliteDB;
                    DataDBController.DBType = DatabaseType.SQLITE;

                }
                else if (migratingComplete)
                {
                    // Reached when migration is allowed but no compact file exists, so there is
                    // nothing to migrate.
                    m_SqliteDB.SetDisallowUpgradeFromCeToSqlite();
                }

            }
            catch (DataDBConnectionException ex)
            {
                throw ex;
            }
            catch (DataDBAttachException ex)
            {
                throw ex;
            }
            catch (System.IO.IOException ex)
            {
                throw ex;
            }
            catch (System.Exception ex1)
            {
                throw ex1;
            }
        }

        /// <summary>
        /// Creates the controller on the first call only; later calls return the same object and
        /// never rerun the migration check.
        /// </summary>
        public static DataDBController GetInstance()
        {
            if (m_dataDBController == null)
            {
                m_dataDBController = new DataDBController();
            }
            return m_dataDBController;
        }
        }
}
