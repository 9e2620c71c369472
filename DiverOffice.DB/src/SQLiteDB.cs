/*
 * Provides the SQLite data store: it finds the database file from configuration, creates the file
 * from embedded scripts when it is missing, and upgrades it by running patch scripts one version
 * at a time. It also supplies query helpers and operations for loggers and locations. GetInstance
 * creates one instance on first use, and that instance shares a single SQLiteConnection. Most
 * operations open that connection through OpenSqliteConnection and close it through
 * CloseSqliteConnection, except while a transaction started by BeginTransaction keeps it open
 * until Commit or RollBack. Each SQLite failure goes through ShowErrors, which always throws
 * DataDBException. Schema scripts run on a separate connection in ExecuteSQLInStrings.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

namespace DiverOffice.DB
{
    public partial class SQLiteDB : IDataDB
    {
        /// <summary>
        /// Starts with a separator so that appending it to the folder from DBPath gives a full file
        /// path.
        /// </summary>
        static readonly string srcDBFileName = Path.DirectorySeparatorChar + "DRARETOR.db";
        readonly string m_fullDBFileName;

        /// <summary>
        /// Holds the single instance returned by GetInstance; it stays null until the first call.
        /// </summary>
        static SQLiteDB dataDB;

        /// <summary>
        /// While true, OpenSqliteConnection and CloseSqliteConnection leave the shared connection
        /// open and attach m_transaction to each command; Commit and RollBack reset it.
        /// </summary>
        bool m_transactionInProgress;
        SQLiteConnection m_sqliteConnection;
        /// <summary>
        /// Used only by ExecuteSQLInStrings, which opens its own connection; the constructor sets
        /// it before CreateInternalDB runs any script.
        /// </summary>
        string m_sqliteConnectionString;
        SQLiteTransaction m_transaction;
        public bool UpgradedDatabase { get; set; }
        /// <summary>
        /// BeginTransaction compares this value with the HResult of the innermost exception to turn
        /// the failure into an UnauthorizedAccessException.
        /// </summary>
        const int m_noWriteAccess = unchecked((int)0x80004005);
        /// <summary>
        /// Becomes the message of the UnauthorizedAccessException thrown by SqlQuery and
        /// BeginTransaction when the database cannot be written.
        /// </summary>
        const string m_messageUserDoesNotHaveWriteAccess = @"User does not have read/write access to the database." +
            "\r\n1. Click Close to exit Diver-Office." +
            "\r\n2. Open the database folder C:\\ProgramData\\DiverOffice. " +
            "\r\n    This is a hidden folder. " +
            "\r\n3. Right-click the database file DRARETOR.db and select Properties. " +
            "\r\n4. In the Security tab click the Edit... button and " +
            "\r\n    select the appropriate users or groups and " +
            "\r\n    grant them read and write access. ";


        #region IDataDB Members
        /// <summary>
        /// Static counterpart of the instance path: configured folder plus the database file name,
        /// with no check that the file exists.
        /// </summary>
        public static string SqliteFilePath()
        {
            return DBPath() + srcDBFileName;
        }
        /// <summary>
        /// Raised by RunMigratingDbCeToLite; nothing happens when no handler is subscribed.
        /// </summary>
        public static event DoMigratingDbCeToLite IsMigratingDBCeToLite;
        /// <summary>
        /// Read by the constructor, so it must be set before the first GetInstance call to affect
        /// whether patches run.
        /// </summary>
        public static bool WhiSdfDatabaseExists { get; set; }

        public void ConnectToDB()
        {
            this.CreateConnection();
        }

        public bool IsConnectedToDB()
        {
            // Only tells whether a connection object exists; the connection may still be closed.
            return m_sqliteConnection == null ? false : true;
        }
        #endregion

        /// <summary>
        /// Resolves the folder from the DatabaseFolder app setting: each placeholder, and an empty
        /// value, map to a special folder plus the entry assembly's name, and any other value is
        /// used as given.
        /// </summary>
        internal static string DBPath()
        {
            // Trimmed so that a setting padded with spaces still matches the placeholder cases.
            string path = ConfigurationManager.AppSettings["DatabaseFolder"].Trim();
            // The entry assembly may be null, for example when hosted by unmanaged code; the
            // folder is then the special folder followed by a separator only.
            string programName = Assembly.GetEntryAssembly()?.GetName().Name;
            string databaseFolder;

            switch (path)
            {
                case "%APPDATA%":
                    path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + programName;
                    break;
                case "%LOCALAPPDATA%":
                    path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + programName;
                    break;
                case "%PROGRAMDATA%":
                    path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + programName;
                    break;
                // An empty setting falls back to the same common application data folder as
                // %PROGRAMDATA%.
                case "":
                    path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + programName;
                    break;
                default:
                    databaseFolder = Path.DirectorySeparatorChar.ToString() + Path.DirectorySeparatorChar;
                    // A value starting with exactly two separators gets two more in front, e.g.
                    // \\server\share becomes \\\\server\share; a value already starting with four
                    // separators is left as it is.
                    if (path.StartsWith(databaseFolder) && !path.StartsWith(databaseFolder + databaseFolder))
                    {
                        path = databaseFolder + path;
                    }
                    break;
            }

            return path;
        }


        public string GetDBPath()
        {
            return DBPath();
        }
        /// <summary>
        /// Raises the static migration event so that subscribed code can run the migration.
        /// </summary>
        public static void RunMigratingDbCeToLite()
        {
            IsMigratingDBCeToLite?.Invoke();
        }
        /// <summary>
        /// Construction order matters: the connection string must exist before CreateInternalDB
        /// runs scripts, and the folder must exist before the file is created. The shared
        /// connection is built only after a new database has been scripted.
        /// </summary>
        protected SQLiteDB()
        {
            try
            {
                string path = GetDBPath();
                m_fullDBFileName = path + srcDBFileName;
                SetConnectionString(m_fullDBFileName);

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                // The repeated Directory.Exists check keeps CreateInternalDB from running if the
                // folder could not be created.
                if (!DoesDatabaseExist() && Directory.Exists(path))
                    CreateInternalDB();

                CreateConnection();

                // Patches run when no older database is flagged, or when migration from it is not
                // allowed; AllowToMigrateFromCeToSqlite is queried only when the flag is set,
                // because || stops at the first true operand.
                if (!WhiSdfDatabaseExists || !AllowToMigrateFromCeToSqlite())
                {
                    // Each pass reads the stored version and runs the one matching patch, so the
                    // loop ends only once the stored version matches none of the versions
                    // IsPatchNeeded checks.
                    while (IsPatchNeeded(out string strSQLPatchFileName))
                    {
                        //execute script
                        ExecuteSQLInStrings(strSQLPatchFileName);
                        UpgradedDatabase = true;
                    }
                }
            }
            catch (SQLiteException e)
            {
                // ShowErrors always throws DataDBException, so a SQLite failure still aborts
                // construction; that exception is not caught by the sibling catch clauses below.
                ShowErrors(e);
            }
            catch (IOException ex)
            {
                // IO failures, such as a folder that cannot be created, are rethrown as
                // IOException with the original as inner exception.
                throw new IOException(ex.Message, ex);
            }
            catch (Exception e)
            {
                throw new DataDBException(e.Message, e);
            }
        }

        /// <summary>
        /// Creates the instance on the first call and returns the same one afterwards, so the
        /// constructor's create-and-patch work runs once per process.
        /// </summary>
        public static SQLiteDB GetInstance()
        {
            if (dataDB == null)
                dataDB = new SQLiteDB();

            return dataDB;
        }

        /// <summary>
        /// Outside a transaction this creates the connection if needed and opens it. Inside a
        /// transaction it reuses the connection BeginTransaction left open and enlists the command
        /// in m_transaction.
        /// </summary>
        SQLiteCommand OpenSqliteConnection()
        {
            if (!m_transactionInProgress)
            {
                if (m_sqliteConnection == null)
                    ConnectToDB();

                m_sqliteConnection.Open();
            }

            SQLiteCommand cmd = m_sqliteConnection.CreateCommand();

            if (m_transactionInProgress)
                cmd.Transaction = m_transaction;

            return cmd;
        }

        /// <summary>
        /// Pairs with OpenSqliteConnection: the connection stays open during a transaction so that
        /// later commands share it until Commit or RollBack.
        /// </summary>
        void CloseSqliteConnection()
        {
            if (!m_transactionInProgress)
                m_sqliteConnection.Close();
        }

        /// <summary>
        /// Returns the filled table; because ShowErrors throws, an empty table here means the query
        /// matched no rows rather than that it failed.
        /// </summary>
        DataTable SelectQueryDataTable(string query)
        {
            DataTable dataTable = new DataTable();
            try
            {
                SQLiteCommand cmd = OpenSqliteConnection();
                cmd.CommandText = query;
                using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                {
                    da.Fill(dataTable);
                }
            }
            catch (SQLiteException e)
            {
                ShowErrors(e);
            }
            finally
            {
                CloseSqliteConnection();
            }

            return dataTable;
        }

        /// <summary>
        /// Clears the caller's rows first so the table holds only this query's result; the false
        /// result is only reached if Fill does not return, since a SQLite error propagates as
        /// DataDBException.
        /// </summary>
        bool SelectQueryDataTable(string query, DataTable dt)
        {
            bool datatableFilled = false;
            dt.Rows.Clear();
            try
            {
                SQLiteCommand cmd = OpenSqliteConnection();
                cmd.CommandText = query;

                using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                {
                    da.Fill(dt);
                    datatableFilled = true;
                }
            }
            catch (SQLiteException e)
            {
                ShowErrors(e);
            }
            finally
            {
                CloseSqliteConnection();
            }

            return datatableFilled;
        }

        /// <summary>
        /// Returns the first column of the last row read, or defaultValue when no row comes back or
        /// that column is NULL; DoesLoggerExist, for example, turns a missing serial number into
        /// -1.
        /// </summary>
        int SelectQueryInt32(string query, int defaultValue)
        {
            int i = defaultValue;
            try
            {
                SQLiteCommand cmd = OpenSqliteConnection();
                cmd.CommandText = query;

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (!reader.IsDBNull(0))
                            i = reader.GetInt32(0);
                    }
                }
            }
            catch (SQLiteException e)
            {
                ShowErrors(e);
            }
            finally
            {
                CloseSqliteConnection();
            }

            return i;
        }

        /// <summary>
        /// The NULL check uses column 0 while the value is read by columnName, so the named column
        /// is expected to be the first column selected, as in every caller here.
        /// </summary>
        string SelectQueryString(string query, string columnName, string defaultValue)
        {
            string text = defaultValue;
            try
            {
                SQLiteCommand cmd = OpenSqliteConnection();

                cmd.CommandText = query;

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (!reader.IsDBNull(0))
                            text = reader[columnName].ToString();
                    }
                }
            }
            catch (SQLiteException e)
            {
                ShowErrors(e);
            }
            finally
            {
                CloseSqliteConnection();
            }
            return text;
        }

        /// <summary>
        /// Runs a non-query statement and returns true once it completes. A read-only database
        /// raises UnauthorizedAccessException with user instructions, and any other SQLite error
        /// raises DataDBException.
        /// </summary>
        bool SqlQuery(string query)
        {
            bool isQueriedSQL = false;

            try
            {
                DbCommand sqlCommand = OpenSqliteConnection();
                sqlCommand.CommandText = query;
                sqlCommand.ExecuteNonQuery();
                isQueriedSQL = true;
            }

            catch (SQLiteException e) when (e.ResultCode == SQLiteErrorCode.ReadOnly)
            {
                throw new UnauthorizedAccessException(m_messageUserDoesNotHaveWriteAccess, e);
            }

            catch (SQLiteException e)
            {
                ShowErrors(e);
            }
            finally
            {
                CloseSqliteConnection();
            }

            return isQueriedSQL;
        }

        /// <summary>
        /// Opens the shared connection and keeps it open for the transaction; until Commit or
        /// RollBack, the helpers reuse it instead of opening and closing their own.
        /// </summary>
        public void BeginTransaction()
        {
            try
            {
                m_sqliteConnection.Open();
                m_transaction = m_sqliteConnection.BeginTransaction();
                m_transactionInProgress = true;
            }
            catch (SQLiteException e) when (e.GetBaseException().HResult == m_noWriteAccess)
            {
                throw new UnauthorizedAccessException(m_messageUserDoesNotHaveWriteAccess, e);
            }

            catch (SQLiteException e)
            {
                ShowErrors(e);
            }
            catch (Exception e) { throw new DataDBException(e.ToString()); }
            finally
            {
                // If BeginTransaction failed, the flag is still false, so the connection opened
                // above is closed again.
                if (!m_transactionInProgress)
                    m_sqliteConnection.Close();
            }
        }

        /// <summary>
        /// Closes the connection, disposes the transaction and clears the flag in finally, so the
        /// object leaves transaction mode even when the commit throws.
        /// </summary>
        public void Commit()
        {
            try
            {
                m_transaction.Commit();
            }
            catch (SQLiteException e)
            {
                ShowErrors(e);
            }
            catch (Exception e) { throw new DataDBException(e.ToString()); }
            finally
            {
                m_sqliteConnection.Close();
                m_transaction.Dispose();
                m_transactionInProgress = false;
            }
        }

        /// <summary>
        /// Like Commit, this closes the connection and clears the flag even when the rollback
        /// fails.
        /// </summary>
        public void RollBack()
        {
            try
            {
                m_transaction.Rollback();
            }
            catch (SQLiteException e)
            {
                ShowErrors(e);
            }
            catch (Exception e) { throw new DataDBException(e.ToString()); }
            finally
            {
                m_sqliteConnection.Close();
                m_transactionInProgress = false;
            }
        }

        /// <summary>
        /// Formats the error code in hex together with the message and source, then always throws,
        /// so callers never continue past a call to it.
        /// </summary>
        public static void ShowErrors(SQLiteException e)
        {
            StringBuilder str = new StringBuilder();
            str.Append("Diver-Office - SQLite");
            str.Append("\n Error Code: " + e.HResult.ToString("X"));
            str.Append("\n Message   : " + e.Message);
            str.Append("\n Source    : " + e.Source);

            throw new DataDBException(str.ToString(), e);
        }

        #region Create database
        /// <summary>
        /// Only checks that the file exists; an empty or damaged file still counts as existing.
        /// </summary>
        bool DoesDatabaseExist()
        {
            return File.Exists(m_fullDBFileName);
        }

        /// <summary>
        /// Reads the version stored in Application row 1 and returns the patch script that upgrades
        /// that version by one step; for other versions it returns false with an empty script.
        /// </summary>
        bool IsPatchNeeded(out string strSQLPatchFileName)
        {
            bool isSQLPatchNeeded = false;
            string strDatabaseVersion = "";
            strSQLPatchFileName = "";

            try
            {
                m_sqliteConnection.Open();
                SQLiteCommand cmd = m_sqliteConnection.CreateCommand();
                cmd.Parameters.Clear();
                cmd.CommandText = "SELECT database_version FROM Application WHERE application_id=1";
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                    strDatabaseVersion = reader.GetString(0).Trim();

                reader.Close();

                if (strDatabaseVersion == "7.0")
                {
                    strSQLPatchFileName = Properties.Resources.SQLite_PATCH7_1;
                    return true;
                }
                if (strDatabaseVersion == "7.1")
                {
                    strSQLPatchFileName = Properties.Resources.SQLite_PATCH7_2;
                    return true;
                }
                if (strDatabaseVersion == "7.2")
                {
                    strSQLPatchFileName = Properties.Resources.SQLite_PATCH7_3;
                    return true;
                }
                // Version 7.3 is followed by the 7.3.1 patch, and the stored version 7.31 then
                // leads to the 7.4 patch.
                if (strDatabaseVersion == "7.3")
                {
                    strSQLPatchFileName = Properties.Resources.SQLite_PATCH7_3_1;
                    return true;
                }
                if (strDatabaseVersion == "7.31")
                {
                    strSQLPatchFileName = Properties.Resources.SQLite_PATCH7_4;
                    return true;
                }
                if (strDatabaseVersion == "7.4")
                {
                    strSQLPatchFileName = Properties.Resources.SQLite_PATCH7_5;
                    return true;
                }
                if (strDatabaseVersion == "7.5")
                {
                    strSQLPatchFileName = Properties.Resources.SQLite_PATCH7_6;
                    return true;
                }
                if (strDatabaseVersion == "7.6")
                {
                    strSQLPatchFileName = Properties.Resources.SQLite_PATCH7_7;
                    return true;
                }
                if (strDatabaseVersion == "7.7")
                {
                    strSQLPatchFileName = Properties.Resources.SQLite_PATCH7_8;
                    return true;
                }
                if (strDatabaseVersion == "7.8")
                {
                    strSQLPatchFileName = Properties.Resources.SQLite_Patch7_9;
                    return true;
                }
            }
            catch (SQLiteException e)
            {
                ShowErrors(e);
            }
            finally { m_sqliteConnection.Close(); }

            return isSQLPatchNeeded;
        }

        /// <summary>
        /// Creates an empty file, gives the built-in Users group modify rights, then runs the base
        /// script followed by the 7.0 patch; later patches come from the constructor's loop.
        /// </summary>
        void CreateInternalDB()
        {
            try
            {
                SQLiteConnection.CreateFile(m_fullDBFileName);
                // The result is not checked, so creating the database goes on even when the rights
                // cannot be granted.
                AddBackupFilePermissions(m_fullDBFileName);
                //execute basic_db_script
                ExecuteSQLInStrings(Properties.Resources.SQLite_V6_5);
                ExecuteSQLInStrings(Properties.Resources.SQLite_PATCH7_0);
            }
            catch (SQLiteException e)
            {
                ShowErrors(e);
            }
        }

        /// <summary>
        /// Adds an allow rule for Modify rights for the built-in Users group to the file's ACL. It
        /// returns false instead of throwing when the caller lacks rights to change the ACL or the
        /// platform has no Windows ACLs.
        /// </summary>
        static bool AddBackupFilePermissions(string databaseFile)
        {
            try
            {
                FileSecurity fileSecurity = File.GetAccessControl(databaseFile);
                fileSecurity.AddAccessRule(new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                    FileSystemRights.Modify,
                    AccessControlType.Allow)
                );

                File.SetAccessControl(databaseFile, fileSecurity);

                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (PlatformNotSupportedException)
            {
                return false;
            }
        }
        #endregion

        void SetConnectionString(string databaseFilePath)
        {
            m_sqliteConnectionString = "Data Source=" + databaseFilePath + ";Version=3;foreign keys=true;";
        }

        /// <summary>
        /// Builds the shared connection without opening it and hooks StateChange so that foreign
        /// keys are switched on at every open.
        /// </summary>
        void CreateConnection()
        {
            bool wasSucessful = false;

            try
            {
                m_sqliteConnection = new SQLiteConnection
                {
                    ConnectionString = "Data Source=" + m_fullDBFileName + ";Version=3;foreign keys=true;"
                };
                m_sqliteConnection.StateChange += SwitchOnForeignKeys;
                wasSucessful = true;
            }
            catch (SQLiteException e)
            {
                ShowErrors(e);
            }
            finally
            {
                if (!wasSucessful && m_sqliteConnection != null)
                    m_sqliteConnection.Close();
            }
        }

        // System.Data.SQLite 2.0.4 ignores "foreign keys=true" in the connection string: switch the
        // cascades on each time the connection opens.
        static void SwitchOnForeignKeys(object sender, StateChangeEventArgs e)
        {
            if (e.CurrentState != ConnectionState.Open)
                return;

            using (SQLiteCommand cmd = ((SQLiteConnection)sender).CreateCommand())
            {
                cmd.CommandText = "PRAGMA foreign_keys=ON";
                cmd.ExecuteNonQuery();
            }
        }

        #region SQLITE special
        //SQLITE special function
        public bool AllowToMigrateFromCeToSqlite()
        {
            bool allowToMigrateFromCeToSqlite = false;
            SQLiteDataReader reader = null;
            try
            {
                m_sqliteConnection.Open();
                SQLiteCommand cmd = m_sqliteConnection.CreateCommand();
                cmd.Parameters.Clear();
                cmd.CommandText = "SELECT allowToMigrateFromCeToSqlite FROM Application";
                cmd.Prepare();
                reader = cmd.ExecuteReader();
                while (reader.Read())
                    allowToMigrateFromCeToSqlite = reader.GetBoolean(0);

            }
            catch (SQLiteException e)
            {
                ShowErrors(e);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                m_sqliteConnection.Close();
            }

            return allowToMigrateFromCeToSqlite;
        }

        //SQLITE special command
        public void SetDisallowUpgradeFromCeToSqlite()
        {
            SqlQuery("UPDATE Application SET allowToMigrateFromCeToSqlite='0' WHERE application_id=1");
        }
      #endregion


       
        void ExecuteSQLInStrings(string sqlStrings)
        {
            string newLine = "\r\n";
            using (SQLiteConnection cnn = new SQLiteConnection(m_sqliteConnectionString))
            {
                // Uses its own connection built from m_sqliteConnectionString, so scripts can run
                // before the shared connection exists.
                cnn.Open();
                using (SQLiteCommand mycommand = new SQLiteCommand(cnn))
                {
                    string currentLine,temp;
                    int position;
                    
                    while (sqlStrings.Length > 0)
                    {
                        position = sqlStrings.IndexOf(newLine);
                        currentLine = sqlStrings.Substring(0, position);
                        // Padding to 15 characters makes Substring(0, 2) safe for one-character
                        // lines.
                        temp=currentLine.PadRight(15,' ');
                        if ((currentLine.Length != 0) 
                            && (temp.Substring(0, 2) != "/*") 
                            && (temp.Substring(0,2).ToUpper()!= "GO"))
                        {
                            mycommand.CommandText += currentLine;
                        }
                        
                        // Example: the lines CREATE TABLE t ( and id INTEGER); build the buffer
                        // CREATE TABLE t (id INTEGER); which runs when the second line arrives.
                        if (mycommand.CommandText.Length > 0)
                        {
                            //sql instruction executed
                            if (mycommand.CommandText.Substring(mycommand.CommandText.Length - 1, 1) == ";")
                            {
                                mycommand.ExecuteNonQuery();
                                //Clear the buffer
                                mycommand.CommandText="";
                            }
                            else if (currentLine.ToUpper() == "GO")//is SQLServer instruction "GO"?
                            {
                                mycommand.CommandText += ";";
                                mycommand.ExecuteNonQuery();
                                //Clear the buffer
                                mycommand.CommandText = "";
                            }
                        }
                        
                        // Drops the processed line and its CRLF, so the loop ends when the script
                        // text has been used up.
                        sqlStrings = sqlStrings.Substring(position + newLine.Length);
                    }
                }
                cnn.Close();
            }
        }

        /// <summary>
        /// last_insert_rowid is tracked per connection, so this must run on the command's own
        /// connection right after the INSERT and before that connection closes.
        /// </summary>
        int GetNewIdentity(SQLiteCommand cmd)
        {
            int nNewIdenity = -1;
            cmd.Parameters.Clear();
            cmd.CommandText = "select last_insert_rowid()";
            SQLiteDataReader reader = cmd.ExecuteReader();
            try
            {
                while (reader.Read())
                    nNewIdenity = Convert.ToInt32(reader.GetDecimal(0));
            }
            catch (SQLiteException e)
            {
                ShowErrors(e);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return nNewIdenity;
        }

        /// <summary>
        /// Inserts a logger and returns its new id through loggerId. The id is read on the same
        /// open connection before the finally block closes it.
        /// </summary>
        public bool AddLogger(out int loggerId, int loggerTypeID, string loggerSerialNumber)
        {
            loggerId = -1;
            bool isAdded = false;

            try
            {
                SQLiteCommand cmd = OpenSqliteConnection();
                cmd.Parameters.Clear();
                cmd.CommandText = "INSERT INTO Loggers(logger_type_id, serial_number) VALUES(@logger_type_id, @serial_number)";
                cmd.Parameters.Add(new SQLiteParameter("@logger_type_id", DbType.Int32));
                // The serial number parameter is declared as a fixed-length string of 16.
                cmd.Parameters.Add(new SQLiteParameter("@serial_number", DbType.StringFixedLength, 16));
                cmd.Prepare();
                cmd.Parameters["@logger_type_id"].Value = loggerTypeID;
                cmd.Parameters["@serial_number"].Value = loggerSerialNumber;

                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                loggerId = GetNewIdentity(cmd);
                isAdded = true;
            }
            catch (SQLiteException e)
            {
                ShowErrors(e);
            }
            finally
            {
                CloseSqliteConnection();
            }
            return isAdded;
        }

        public bool DoesLoggerExist(string strLoggerSerialNo, out int nLoggerID)
        {
            // Single quotes in the serial number are doubled so that they stay inside the SQL
            // string literal, e.g. A'1 becomes 'A''1'.
            int loggerId = SelectQueryInt32(@"SELECT logger_id FROM loggers WHERE serial_number='" + strLoggerSerialNo?.Replace("'", "''") + @"'", -1);
            nLoggerID = loggerId;
            if (nLoggerID == -1)
                return false;

            return true;
        }

        public string GetLoggerNameByType(int nLoggerTypeId, string defaultValue)
        {
            return SelectQueryString(string.Format(@"SELECT logger_type_name FROM LoggerTypes WHERE logger_type_id={0}", nLoggerTypeId), "logger_type_name", defaultValue);
        }

        /// <summary>
        /// Finds one part number whose type matches and whose stored range text equals the pressure
        /// range; it returns an empty string if none is found.
        /// </summary>
        public string GetLoggerProductIdByTypeAndRange(int nLoggerTypeId, double pressureRange)
        {
            string strDefaultValue = "";

            // Formatted with the invariant culture so the decimal separator is always a point,
            // e.g. 10.5 becomes "10.5" and never "10,5", matching the text compared in SQL.
            string pressureRangeFormattedToInvariantCulture = pressureRange.ToString(System.Globalization.CultureInfo.InvariantCulture);
            string query = @"SELECT DISTINCT part_no FROM DiverTypePartNo "
                      + @"JOIN DiverParameterRange ON DiverParameterRange.divertypepartno_id = DiverTypePartNo.divertypepartno_id "
                      + string.Format(@"WHERE DiverTypePartNo.type_id = {0} ", nLoggerTypeId)
                      + @"AND DiverParameterRange.range = '" + pressureRangeFormattedToInvariantCulture + "' LIMIT 1";

            return SelectQueryString(query, "part_no", strDefaultValue);
        }

        /// <summary>
        /// Fills the caller's table with the logger's type, serial number and parameter count,
        /// joined from Loggers and LoggerTypes.
        /// </summary>
        public bool GetLogger(int nLoggerID, DataTable dtLogger)
        {
            string query = "SELECT l.logger_type_id, l.serial_number, lt.number_of_parameters "
                         + string.Format(@"FROM Loggers l, LoggerTypes lt WHERE l.logger_type_id = lt.logger_type_id AND logger_id= {0}", nLoggerID);

            return SelectQueryDataTable(query, dtLogger);

        }

        public bool DeleteLogger(int loggerID)
        {
            return SqlQuery("DELETE FROM loggers WHERE logger_id=" + loggerID.ToString());
        }

        public int GetLoggerTypeIdWithSerialNumber(string serialNumber)
        {
            return SelectQueryInt32(@"SELECT logger_type_id FROM loggers WHERE serial_number='" + serialNumber?.Replace("'", "''") + @"'", -1);
        }

        /// <summary>
        /// Lists each logger type with every part number and parameter range, using inner joins, so
        /// types with no part number or range do not appear.
        /// </summary>
        public DataTable GetAllLoggerTypes()
        {
            return SelectQueryDataTable(@"SELECT l.logger_type_id, d1.part_no, l.logger_type_name, d2.range, "
                                  + @"d2.parameter_type_id, d2.parameter_unit, d1.divertypepartno_id "
                                  + @"FROM loggertypes l, diverTypePartNo d1, diverParameterRange d2 "
                                  + @"WHERE l.logger_type_id=d1.type_id AND  d1.divertypepartno_id=d2.divertypepartno_id "
                                  + @"ORDER BY logger_type_id, range");

        }

        /// <summary>
        /// Same rows as the overload above, limited to one type and sorted by range.
        /// </summary>
        public DataTable GetAllLoggerTypes(int typeId)
        {
            return SelectQueryDataTable(@"SELECT l.logger_type_id, d1.part_no, l.logger_type_name, d2.range, "
                                  + @"d2.parameter_type_id, d2.parameter_unit, d1.divertypepartno_id "
                                  + @"FROM loggertypes l, diverTypePartNo d1, diverParameterRange d2 "
                                  + @"WHERE l.logger_type_id=d1.type_id AND d1.divertypepartno_id=d2.divertypepartno_id "
                                  + @"AND d1.type_id= " + typeId + " " + "ORDER BY range");

        }

        public DataTable GetReferenceWithTypdIdAndParameterType(int typeId, int parameterType)
        {
            return SelectQueryDataTable(@"SELECT DISTINCT d1.type_id, d2.reference, d2.parameter_unit "
                                + @"FROM DiverTypePartNo d1, DiverParameterRange d2 "
                                + string.Format(@"WHERE d1.divertypepartno_id = d2.divertypepartno_id AND d1.type_id = '{0}' ", typeId)
                                + string.Format(@"AND d2.parameter_type_id = '{0}'", parameterType));
        }

        public DataTable GetRangeWithTypeIdAndParameterType(int typeId, int parameterType)
        {
            return SelectQueryDataTable(@"SELECT DISTINCT d1.type_id, d2.parameter_unit, d2.range, d1.part_no, "
                                + @"d1.divertypepartno_id, d1.accuracy, d1.maxdifference "
                                + @"FROM DiverTypePartNo d1, DiverParameterRange d2 "
                                + string.Format(@"WHERE d1.divertypepartno_id=d2.divertypepartno_id AND d1.type_id='{0}' ", typeId)
                                + string.Format(@"AND d2.parameter_type_id='{0}'", parameterType));
        }

        /// <summary>
        /// Returns the stored pressure and conductivity range settings of the logger with the given
        /// serial number, together with its logger and type ids.
        /// </summary>
        public DataTable GetRangeFromDiverSettingsWithSerialNumber(string serialNumber)
        {
            return SelectQueryDataTable(@"SELECT l1.pressure_range_value, l1.pressure_range_unit, "
                                + @"l1.conductivity_range_value, l1.conductivity_range_unit, "
                                + @"l1.logger_id, l2.logger_type_id "
                                + @"FROM locationloggersettings l1, loggers l2 "
                                + @"WHERE l1.logger_id=l2.logger_id "
                                + @" and l2.serial_number='" + serialNumber?.Replace("'", "''") + @"'");
        }

        /// <summary>
        /// -999 stands for "no row", so the result is true only when the type exists and has
        /// diver_supported = 1.
        /// </summary>
        public bool IsLoggerTypeSupported(int loggerTypeId)
        {
            return !(SelectQueryInt32(@"SELECT logger_type_id FROM LoggerTypes "
                                    + string.Format(@"WHERE logger_type_id = {0} AND diver_supported = 1", loggerTypeId), -999) == -999);
        }

        public string GetLoggerSerialNumberById(int loggerId)
        {
            return SelectQueryString(@"SELECT serial_number FROM loggers "
                                   + string.Format(@"WHERE logger_id='{0}'", loggerId), "serial_number", string.Empty);
        }

        /// <summary>
        /// Inserts a location and returns its new id through locationID. It always returns true,
        /// because any SQLite failure is thrown by ShowErrors before the return is reached.
        /// </summary>
        public bool AddLocation(out int locationID, int project_id, string locationName, bool isBaro, int? baroLocationID,
            int? lengthUnitID, decimal? topOfCasing, decimal? cableLength, decimal? diverManualmeasurementDifference)
        {
            locationID = -1;
            try
            {
                SQLiteCommand cmd = OpenSqliteConnection();
                cmd.Parameters.Clear();
                cmd.CommandText = "INSERT INTO Locations(project_id, location, is_baro, baro_location_id, length_unit_id, top_of_casing, cable_length, diver_manualmeasurement_difference, is_reference, water_level_reference_control_limit) VALUES(@project_id, @location, @is_baro, @baro_location_id, @length_unit_id, @top_of_casing, @cable_length, @diver_manualmeasurement_difference, @is_reference, @water_level_reference_control_limit)";
                cmd.Parameters.Add(new SQLiteParameter("@project_id", DbType.Int32));
                cmd.Parameters.Add(new SQLiteParameter("@location", DbType.StringFixedLength, 20));
                cmd.Parameters.Add(new SQLiteParameter("@is_baro", DbType.Boolean));
                cmd.Parameters.Add(new SQLiteParameter("@baro_location_id", DbType.Int32));
                cmd.Parameters.Add(new SQLiteParameter("@length_unit_id", DbType.Int32));
                cmd.Parameters.Add(new SQLiteParameter("@top_of_casing", DbType.Decimal));
                // The three length values are declared as decimals with precision 10 and scale 4.
                cmd.Parameters["@top_of_casing"].Precision = 10;
                cmd.Parameters["@top_of_casing"].Scale = 4;
                cmd.Parameters.Add(new SQLiteParameter("@cable_length", DbType.Decimal));
                cmd.Parameters["@cable_length"].Precision = 10;
                cmd.Parameters["@cable_length"].Scale = 4;
                cmd.Parameters.Add(new SQLiteParameter("@diver_manualmeasurement_difference", DbType.Decimal));
                cmd.Parameters["@diver_manualmeasurement_difference"].Precision = 10;
                cmd.Parameters["@diver_manualmeasurement_difference"].Scale = 4;
                cmd.Parameters.Add(new SQLiteParameter("@is_reference", DbType.Boolean));
                cmd.Parameters.Add(new SQLiteParameter("@water_level_reference_control_limit", DbType.Int32));
                cmd.Prepare();
                cmd.Parameters["@project_id"].Value = project_id;
                cmd.Parameters["@location"].Value = locationName;
                cmd.Parameters["@is_baro"].Value = isBaro;
                // New locations always start as non-reference locations with a control limit of 0;
                // callers cannot set these two values here.
                cmd.Parameters["@is_reference"].Value = false;
                cmd.Parameters["@water_level_reference_control_limit"].Value = 0;

                // Each nullable argument is stored as NULL when it has no value.
                if (baroLocationID != null)
                    cmd.Parameters["@baro_location_id"].Value = baroLocationID.Value;
                else
                    cmd.Parameters["@baro_location_id"].Value = DBNull.Value;

                if (lengthUnitID != null)
                    cmd.Parameters["@length_unit_id"].Value = lengthUnitID.Value;
                else
                    cmd.Parameters["@length_unit_id"].Value = DBNull.Value;

                if (topOfCasing != null)
                    cmd.Parameters["@top_of_casing"].Value = topOfCasing;
                else
                    cmd.Parameters["@top_of_casing"].Value = DBNull.Value;

                if (cableLength != null)
                    cmd.Parameters["@cable_length"].Value = cableLength;
                else
                    cmd.Parameters["@cable_length"].Value = DBNull.Value;

                if (diverManualmeasurementDifference != null)
                    cmd.Parameters["@diver_manualmeasurement_difference"].Value = diverManualmeasurementDifference;
                else
                    cmd.Parameters["@diver_manualmeasurement_difference"].Value = DBNull.Value;

                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                locationID = GetNewIdentity(cmd);
            }

            catch (SQLiteException e)
            {
                ShowErrors(e);
            }
            finally
            {
                CloseSqliteConnection();
            }
            return true;
        }
    }
}
