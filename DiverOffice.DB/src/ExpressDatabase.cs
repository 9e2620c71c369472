/*
 * Manages a SQL Server Express database named DIVEROFFICE, either on a named instance of the local
 * machine or on a server taken from a config file in the Network edition. A static singleton
 * builds the connection strings when it is created. The master-database strings drive creation,
 * attaching, file checks, deletion and the instance probe, each on a short-lived connection. The
 * database string backs one shared connection and command, opened by
 * CreateExpressDataBaseConnection; ImportDataTable and IsPatchNeeded need that pair open. The
 * static DOVersion must be set before the first GetInstance, since it fixes the size cap and
 * whether the config file is read.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Runtime.InteropServices;
using System.Text;
using DiverOffice.DB.Properties;

namespace DiverOffice.DB
{
    /// <summary>
    /// This class guarantees all the necessary connections, objects
    /// and methods to access the SQL Server Express database.
    /// </summary>
    public class ExpressDatabase : IDisposable
    {
        #region CLASS Attributes

        /// <summary>
        /// Dispose clears this field, so the next GetInstance builds a new object with freshly
        /// computed connection strings.
        /// </summary>
        private static ExpressDatabase m_expressDatabase;
        /// <summary>
        /// Forms the instance part of Server=&lt;machine&gt;\DIVEROFFICE in the default connection
        /// strings.
        /// </summary>
        private const string INSTANCENAME = "DIVEROFFICE";
        private const string DATABASENAME = "DIVEROFFICE";
        /// <summary>
        /// Logical name of the log file, also used as its file name with the .ldf extension.
        /// </summary>
        private const string LOGDATABASENAME = "DIVEROFFICELOG";
        /// <summary>
        /// Static so it can be set before any instance exists; read by the constructor,
        /// GetDBMaxSize and GetServerData.
        /// </summary>
        private static DO_VERSION DOversion;
        /// <summary>
        /// Shared connection opened by CreateExpressDataBaseConnection; cmd below is created on it
        /// and reused by IsPatchNeeded.
        /// </summary>
        private SqlConnection conn;
        private SqlCommand cmd;
        /// <summary>
        /// Written as the MAXSIZE in megabytes of the data file; GetDBMaxSize uses this value for
        /// every edition except Free, which gets DBMAXSIZE_FREE.
        /// </summary>
        private const double DBMAXSIZE_NETWORK = 4096;
        private const double DBMAXSIZE_FREE = 2032;
        private string m_connString = string.Empty;
        private string m_connStringMaster = string.Empty;
        private string m_fullExpressDBFileName = string.Empty;
        private string m_fullExpressDBLogFileName = string.Empty;
        /// <summary>
        /// The master string with a 2-second connect timeout, used only to probe whether the
        /// instance answers.
        /// </summary>
        private string m_connStringMasterShortTimeOut = string.Empty;
        #endregion

        /// <summary>
        /// Determines the version of Diveroffice (Diveroffice or DHO)
        /// </summary>
        public enum DO_VERSION
        {
            /// <summary>
            /// Free always uses the local default instance and the smaller size cap; Network is the
            /// only edition that reads DiverOffice.config; DHO is reported as having the database
            /// without any query.
            /// </summary>
            Free,
            Network,
            DHO,
            Plus
        }
        
        /// <summary>
        /// DirectoryInspector uses this to read what a drive letter maps to.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint QueryDosDevice(string lpDeviceName, StringBuilder lpTargetPath, int ucchMax);
        /// <summary>
        /// Disposes the current database instance if exists
        /// </summary>
        public static void DisposeInstanceIfExists()
        {
            // Does nothing when no instance exists; otherwise closes the shared connection and
            // clears the singleton.
            if (m_expressDatabase != null)
            {
                m_expressDatabase.Dispose();
                m_expressDatabase = null;
            }
        }

       
        /// <summary>
        /// Clear all used resources from this class
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Errors from closing are swallowed so disposal always completes and the finally
                // block still clears the fields.
                CloseConnection();
            }
            catch (Exception ex)
            {
                //this class is going down
            }
            finally
            {
                conn = null;
                // Clearing the static reference makes GetInstance construct a new instance, even
                // when Dispose was called on an object obtained earlier.
                m_expressDatabase = null;
            }
        }

        #region Constructors

        /// <summary>
        /// Only computes paths and connection strings; no connection is opened until
        /// CreateExpressDataBaseConnection is called.
        /// </summary>
        protected ExpressDatabase()
        {
            AssemblyPreDefinedConnectionString();
        }

        /// <summary>
        /// Takes connStr as the database connection and opens it at once; the master strings and
        /// file paths are not set on this path.
        /// </summary>
        protected ExpressDatabase(string connStr)
        {
            m_connString = connStr;
            CreateExpressDataBaseConnection();
        }

        public static ExpressDatabase GetInstance()
        {
            if (m_expressDatabase == null)
            {
                m_expressDatabase = new ExpressDatabase();
            }
            return m_expressDatabase;

        }

        /// <summary>
        /// If an instance already exists, connStr is ignored and the existing instance and its
        /// connection are returned.
        /// </summary>
        public static ExpressDatabase GetInstance(string connStr)
        {
            if (m_expressDatabase == null)
            {
                m_expressDatabase = new ExpressDatabase(connStr);
            }
            return m_expressDatabase;
        }
        #endregion

        /// <summary>
        /// Assembly only predefined connection string. This connection string is only used to
        /// create a new database or delete an existing database
        /// </summary>
        public void AssemblyPreDefinedConnectionString()
        {
           
            string ComputerName = Environment.MachineName;
            string ApplicationLocalDBFolder = GetAppDBPath();
            if (!Directory.Exists(ApplicationLocalDBFolder))
            {
                CreateApplicationFolder(ApplicationLocalDBFolder);
            }

            // Example: with CommonApplicationData at C:\ProgramData and entry assembly App, the
            // files are C:\ProgramData\App\DIVEROFFICE.mdf and
            // C:\ProgramData\App\DIVEROFFICELOG.ldf.
            m_fullExpressDBFileName = ApplicationLocalDBFolder + "\\" + DATABASENAME + ".mdf";
            m_fullExpressDBLogFileName = ApplicationLocalDBFolder + "\\" + LOGDATABASENAME + ".ldf";

            //get the default connection strings
            m_connString = GetServerData("ConnectionStringDatabase");
            // Falls back to Windows authentication on <machine>\DIVEROFFICE whenever no configured
            // string is available; GetServerData only yields one for the Network edition with a
            // config file present.
            if (m_connString == string.Empty || DOVersion == DO_VERSION.Free)
            {
                m_connString = "Server=" + ComputerName + "\\" + INSTANCENAME + ";Integrated security=SSPI;" +
                    "database=" + DATABASENAME;
            }

            m_connStringMaster = GetServerData("ConnectionStringMaster");
            if (m_connStringMaster == string.Empty || DOVersion == DO_VERSION.Free)
            {
                m_connStringMaster = "Server=" + ComputerName + "\\" + INSTANCENAME + ";Integrated security=SSPI;" +
                    "database=master";
            }
            // Lets DoesDiverOfficeInstanceOk give up after about 2 seconds instead of waiting for
            // the default connect timeout.
            m_connStringMasterShortTimeOut = m_connStringMaster + "; Connection Timeout=2";
        }

        private String GetAppPath()
        {
            // CodeBase is a file URI, so after GetDirectoryName it looks like file:\C:\App; the
            // six-character file:\ prefix is cut off to leave C:\App, and the length test guards
            // Substring(0, 6) on shorter strings.
            string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);

            if (appPath.Length > 5)
            {
                if (appPath.Substring(0, 6) == "file:\\")
                {
                    appPath = appPath.Substring(6);
                }
            }

            appPath = DirectoryInspector(appPath);
            return appPath;
        }

        public string GetAppDBPath()
        {
            // A folder named after the entry assembly under the machine-wide application data
            // directory, created on demand.
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string appName = Assembly.GetEntryAssembly().GetName().Name;
            string applicationFolderPath = appDataPath + "\\" + appName;
            if (!Directory.Exists(applicationFolderPath))
            {
                CreateApplicationFolder(applicationFolderPath);
            }

            return applicationFolderPath;
        }

        private void CreateApplicationFolder(String ApplicationFolderPath)
        {
            // Grants the built-in Users group Modify rights; InheritOnly with container and object
            // inheritance applies the rule to subfolders and files inside the folder, not to the
            // folder itself.
            SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            DirectoryInfo dInfo = Directory.CreateDirectory(ApplicationFolderPath);
            DirectorySecurity dSecurity = dInfo.GetAccessControl();

            AccessRule rule = new FileSystemAccessRule(sid,
                FileSystemRights.Modify,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.InheritOnly,
                AccessControlType.Allow);
            bool accessRequired = false;
            dSecurity.ModifyAccessRule(AccessControlModification.Add, rule, out accessRequired);
            dInfo.SetAccessControl(dSecurity);
        }

        private String DirectoryInspector(String fullAppPath)
        {
            string appPath = fullAppPath;
            // GetPathRoot of C:\App\Bin gives C:\, and removing the backslash leaves C:, the
            // device-name form QueryDosDevice takes.
            string deviceName = System.IO.Path.GetPathRoot(fullAppPath).Replace("\\", "");
            StringBuilder networkPath = new StringBuilder(250);
            QueryDosDevice(deviceName, networkPath, 250);
            // A drive created with subst maps to a target such as \??\D:\Work, while a regular
            // disk maps to a \Device path; only the first kind is rewritten by dropping the
            // four-character \??\ prefix and appending the rest of the path, so S:\App with S:
            // mapped to \??\D:\Work becomes D:\Work\App.
            if (networkPath.ToString().Contains(@"\??\"))
            {
                appPath = System.IO.Path.Combine(networkPath.ToString().Remove(0, 4),
                    fullAppPath.Replace(System.IO.Path.GetPathRoot(fullAppPath), ""));
            }
           return appPath;
        }
        #region Attribs Properties

        public static DO_VERSION DOVersion
        {
            get { return DOversion; }
            set { DOversion = value; }
        }

        public SqlConnection ExpressDatabaseConnection
        {
            get { return conn; }
        }

        public SqlCommand ExpressDatabaseCommand
        {
            get { return cmd; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Example: Free gives 2032, while Network, DHO and Plus give 4096;
        /// CreateExpressDiverOfficeDB writes the value in megabytes.
        /// </summary>
        public static double GetDBMaxSize()
        {
            double maxSize = DBMAXSIZE_FREE;
            if (DOversion != DO_VERSION.Free)
            {
                maxSize = DBMAXSIZE_NETWORK;
            }
            return maxSize;
        }

        /// <summary>
        /// This method creates a new Database for DO, using "m_connStringMaster" connection.
        /// </summary>
        
        
        public bool CreateExpressDiverOfficeDB()
        {
            bool bolResult = true;
            // Runs against master because the target database does not exist yet; the connection
            // lives only for this statement and is closed in finally.
            SqlConnection tmpConn = new SqlConnection(m_connStringMaster);
            double diverOfficeDBMaxSize = GetDBMaxSize();
                                                  
            // Example for Free: the data file starts at 10 MB, grows by 10% and stops at 2032 MB,
            // and the log starts at 5 MB and stops at 50 MB; both paths are embedded as quoted
            // literals with single quotes doubled.
            string str = "CREATE DATABASE " + DATABASENAME + " ON PRIMARY " +
                "(NAME = " + DATABASENAME + ", " + "FILENAME = '" + EscapeSqlLiteral(m_fullExpressDBFileName) + "', " +
                "SIZE = 10MB, MAXSIZE = " + diverOfficeDBMaxSize + "MB, FILEGROWTH = 10%) " +
                "LOG ON (NAME =" + LOGDATABASENAME + ", " + "FILENAME = '" + EscapeSqlLiteral(m_fullExpressDBLogFileName) + "', " +
                "SIZE = 5MB, MAXSIZE = 50MB, FILEGROWTH = 10%)";
            try
            {
                SqlCommand cmd = new SqlCommand(str, tmpConn);
                tmpConn.Open();
                cmd.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                bolResult = false;
                // A failure reaches the caller only as this thrown exception, which also logs it;
                // a returned value is always true.
                throw new DataDBConnectionException(ex.Message, ex);
            }
            finally
            {
                if (tmpConn.State == ConnectionState.Open)
                {
                    tmpConn.Close();
                }
            }
            return bolResult;
        }

        /// <summary>
        /// Deletes the DO Database from the SQL Server, using the master connection.
        /// </summary>
        /// <returns>Boolean value representing whether the operation was successful or not</returns>
        public bool DeleteExpressDB()
        {
            bool bolResult = true;
            SqlConnection tmpConn = new SqlConnection(m_connStringMaster);
            // The shared connection to DIVEROFFICE is closed first so this process holds no
            // session on the database it is about to drop.
            if ((conn != null) && (conn.State == ConnectionState.Open))
            {
                conn.Close();
            }

            // SINGLE_USER WITH ROLLBACK IMMEDIATE rolls back and disconnects every other session,
            // which DROP DATABASE needs because it fails while the database is in use; one command
            // object runs both statements in order on a single master connection.
            string str = "ALTER DATABASE " + DATABASENAME + " SET SINGLE_USER WITH ROLLBACK IMMEDIATE";
            string str1 = "DROP DATABASE " + DATABASENAME;
            try
            {
                SqlCommand tmpCmd = new SqlCommand(str, tmpConn);
                tmpConn.Open();
                tmpCmd.ExecuteNonQuery();
                tmpCmd.CommandText = str1;
                tmpCmd.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                bolResult = false;
                throw ex;
            }
            finally
            {
                if (tmpConn != null)
                {
                    if (tmpConn.State == ConnectionState.Open)
                    {
                        tmpConn.Close();
                    }
                }
            }
            return bolResult;
        }

        public int ExistsDOExpressDatabase()
        {
            try
            {
                // GetServerData only returns values for the Network edition, so NetworkUser can be
                // "True" only there; in that case and for DHO the method returns 1 without
                // querying the server.
                string NetVer = GetServerData("NetworkUser");
                if (DOVersion == DO_VERSION.DHO || NetVer == "True")
                {
                    return 1;
                }
                using (SqlConnection tmpConn = new SqlConnection())
                {
                tmpConn.ConnectionString = m_connStringMaster;
                tmpConn.Open();

                SqlCommand tmpCmd = new SqlCommand();
                tmpCmd.Connection = tmpConn;
                // count(*) returns one row, so the result is 1 when DIVEROFFICE exists and 0 when
                // it does not; -1 remains only if no row comes back.
                tmpCmd.CommandText = "select count(*) from sys.databases where [name]='DIVEROFFICE'";

                DataTable tmpDataTable = new DataTable();
                int result = -1;
                SqlDataAdapter tmpDataAdapter;
                tmpDataAdapter = new SqlDataAdapter(tmpCmd);

                tmpDataTable.Clear();
                tmpDataAdapter.Fill(tmpDataTable);
                //count the number of rows
                if (tmpDataTable.Rows.Count > 0)
                {
                    result = int.Parse(tmpDataTable.Rows[0][0].ToString());
                }
                tmpConn.Close();
                return result;
                }
            }
            catch (SqlException ex)
            {
                // Wrapping the error in DataDBConnectionException logs it before it reaches the
                // caller.
                throw new DataDBConnectionException(ex.Message, ex);
            }

        }

        /// <summary>
        /// Connects to the DIVEROFFICE database itself and looks for the user table
        /// dbo.Application, which IsPatchNeeded reads; returns 1 when it exists and 0 when it does
        /// not, and throws DataDBConnectionException if the database cannot be opened.
        /// </summary>
        public int ExistsDHOExpressDatabase()
        {
            try
            {
                using (SqlConnection tmpConn = new SqlConnection())
                {
                tmpConn.ConnectionString = m_connString;
                tmpConn.Open();

                SqlCommand tmpCmd = new SqlCommand();
                tmpCmd.Connection = tmpConn;
                tmpCmd.CommandText = "SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[Application]') AND type in (N'U')";

                DataTable tmpDataTable = new DataTable();
                SqlDataAdapter tmpDataAdapter;
                tmpDataAdapter = new SqlDataAdapter(tmpCmd);

                tmpDataTable.Clear();
                tmpDataAdapter.Fill(tmpDataTable);
                int result = tmpDataTable.Rows.Count;
                tmpConn.Close();
                return result;
                }
            }
            catch (SqlException ex)
            {
                throw new DataDBConnectionException(ex.Message, ex);
            }
        }
        public bool CreateExpressDataBaseConnection()
        {
            bool bolResult = true;

            try
            {
                conn = new SqlConnection(m_connString);
                // ClearPool discards pooled physical connections for this string, so Open creates
                // a new one instead of reusing one opened earlier, for example before the database
                // was dropped and recreated.
                SqlConnection.ClearPool(conn);
                conn.Open();
                // The command is tied to the shared connection and is reused by IsPatchNeeded.
                cmd = conn.CreateCommand();


            }
            catch (SqlException ex)
            {
                bolResult = false;
                throw new DataDBConnectionException(ex.Message, ex);
            }
            return bolResult;
        }

        /// <summary>
        /// Copies every row from the reader into tableName over the shared connection, which must
        /// already be open. KeepIdentity writes the source identity values instead of having the
        /// server generate new ones. With no column mappings, columns are matched by position. Rows
        /// are sent in batches of 500, and a timeout of int.MaxValue seconds leaves the copy
        /// effectively unlimited. NotifyAfter only matters to a SqlRowsCopied handler, and none is
        /// attached here.
        /// </summary>
        public void ImportDataTable(IDataReader dataTable, string tableName)
        {
            const SqlBulkCopyOptions bulkCopyOptions = SqlBulkCopyOptions.KeepIdentity;
            using (var bulkCopy = new SqlBulkCopy(conn, bulkCopyOptions, null))
            {
                bulkCopy.BatchSize = 500;
                bulkCopy.NotifyAfter = 1000;
                bulkCopy.BulkCopyTimeout = int.MaxValue;
                bulkCopy.DestinationTableName = tableName;
                bulkCopy.WriteToServer(dataTable);
            }
        }

        /// <summary>
        /// This methods checks if a patch is needed
        /// </summary>
        /// <param name="strSQLPatchFileName">the name for the patch file</param>
        /// <returns>"true" is a patcj is needed</returns>
        public bool IsPatchNeeded(out string strSQLPatchFileName)
        {
            // Stays false; the method returns true only from one of the version branches below.
            bool bolResult = false;
            SqlDataReader tmpDR = null;
            string currentVersion = "";
            strSQLPatchFileName = "";

            try
            {
                cmd.Parameters.Clear();
                // Uses the shared command, so CreateExpressDataBaseConnection must have opened it;
                // parameters are cleared because the command is reused. If several rows come back
                // the last version wins, and with no row currentVersion stays empty.
                cmd.CommandText = "SELECT database_version  FROM Application WHERE application_id=1";
                tmpDR = cmd.ExecuteReader();
                while (tmpDR.Read())
                {
                    currentVersion = tmpDR.GetString(0).Trim();
                }
                tmpDR.Close();

                // Each known version maps to the resource of the next patch, one step per call;
                // for example 3.4 yields SQL_PATCH4_0. Reaching the newest schema from 3.4
                // therefore takes repeated calls as the stored version advances. The method
                // returns false for 6.5, an empty version or any value not listed.
                if (currentVersion == "1.0")
                {
                    strSQLPatchFileName = Resources.SQL_Patch2_0;
                    return true;
                }
                else if (currentVersion == "2.0")
                {
                    strSQLPatchFileName = Resources.SQL_PATCH_2_1;
                    return true;
                }
                else if (currentVersion == "2.1")
                {
                    strSQLPatchFileName = Resources.SQL_PATCH3_0;
                    return true;
                }
                else if (currentVersion == "3.0")
                {
                    strSQLPatchFileName = Resources.SQL_PATCH3_1;
                    return true;
                }
                else if (currentVersion == "3.1")
                {
                    strSQLPatchFileName = Resources.SQL_PATCH3_2;
                    return true;
                }
                else if (currentVersion == "3.2")
                {
                    strSQLPatchFileName = Resources.SQL_PATCH3_3;
                    return true;
                }
                else if (currentVersion == "3.3")
                {
                    strSQLPatchFileName = Resources.SQL_PATCH3_4;
                    return true;
                }
                else if (currentVersion == "3.4")
                {
                    strSQLPatchFileName = Resources.SQL_PATCH4_0;
                    return true;
                }
                else if (currentVersion == "4.0")
                {
                    strSQLPatchFileName = Resources.SQL_PATCH4_1;
                    return true;
                }
                else if (currentVersion == "4.1")
                {
                    strSQLPatchFileName = Resources.SQL_PATCH4_2;
                    return true;
                }
                else if (currentVersion == "4.2")
                {
                    strSQLPatchFileName = Resources.SQL_PATCH4_3;
                    return true;
                }
                else if (currentVersion == "4.3")
                {
                    strSQLPatchFileName = Resources.SQL_PATCH5_0;
                    return true;
                }
                else if (currentVersion == "5.0")
                {
                    strSQLPatchFileName = Resources.SQL_PATCH5_1;
                    return true;
                }
                else if (currentVersion == "5.1")
                {
                    strSQLPatchFileName = Resources.SQL_PATCH5_2;
                    return true;
                }
                else if (currentVersion == "5.2")
                {
                    strSQLPatchFileName = Resources.SQL_PATCH5_3;
                    return true;
                }
                else if (currentVersion == "5.3")
                {
                    strSQLPatchFileName = Resources.SQL_PATCH5_4;
                    return true;
                }
                else if (currentVersion == "5.4")
                {
                    strSQLPatchFileName = Resources.SQL_PATCH6_0;
                    return true;
                }
                else if (currentVersion == "6.0")
                {
                    strSQLPatchFileName = Resources.SQL_PATCH6_1;
                    return true;
                }
                else if (currentVersion == "6.1")
                {
                    strSQLPatchFileName = Resources.SQL_PATCH6_2;
                    return true;
                }
                else if (currentVersion == "6.2")
                {
                    strSQLPatchFileName = Resources.SQL_PATCH6_3;
                    return true;
                }
                else if (currentVersion == "6.3")
                {
                    strSQLPatchFileName = Resources.SQL_PATCH6_4;
                    return true;
                }
                else if (currentVersion == "6.4")
                {
                    strSQLPatchFileName = Resources.SQL_PATCH6_5;
                    return true;
                }
            }
            catch (SqlException ex2)
            {
                throw ex2;
            }
            return bolResult;
        }

        /// <summary>
        /// Closes connections and releases resources associated with
        /// this instance of DiverOfficeDatabase.
        /// </summary>
        public void CloseConnection()
        {
            // The connection is disposed only when it is open, but cmd and both references are
            // cleared in either case, after which DoesConnectionStillExits returns false.
            if (conn != null)
            {
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                conn = null;
                cmd = null;
            }
        }



        /// <summary>
        /// Checks whether the connection exists, is open and valid.
        /// </summary>
        /// <returns>True if and only if the connection exists, is open and valid.
        /// False otherwise.</returns>
        public bool DoesConnectionStillExits()
        {
            // Any state other than Broken or Closed, such as Open, Connecting or Executing, counts
            // as alive.
            bool bolResult = true;
            if (conn != null)
            {
                if ((conn.State == ConnectionState.Broken) || (conn.State == ConnectionState.Closed))
                {
                    bolResult = false;
                }
            }
            else
            {
                bolResult = false;
            }
            return bolResult;
        }

        private String GetServerData(string attribute)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Reads DiverOffice.config from the assembly folder resolved by GetAppPath,
                // including any subst drive mapping.
                string ConfigFilePath = GetAppPath() + "\\DiverOffice.config";

                // For every edition except Network the file is ignored and an empty string is
                // returned.
                if (!File.Exists(ConfigFilePath) || (DOVersion != DO_VERSION.Network))
                {
                    return string.Empty;
                }

                xmlDoc.Load(ConfigFilePath);
                // Expects a DiverOfficeServerConfig element directly under the root and returns
                // the named attribute; a missing attribute yields an empty string, and a missing
                // element or unreadable file ends in the catch, which also returns empty.
                XmlElement urlRoot = (XmlElement)xmlDoc.DocumentElement.SelectSingleNode("DiverOfficeServerConfig");

                return urlRoot.GetAttribute(attribute);
            }
            catch
            {
                return "";
            }
        }

        public bool AttachExistedDatabase()
        {
            bool bolResult = true;
            SqlConnection tmpConn = new SqlConnection(m_connStringMaster);
            // Attaches DIVEROFFICE from the existing data file at m_fullExpressDBFileName; only
            // the data file is named in the statement.
            String createScript = @"CREATE DATABASE " + DATABASENAME + Environment.NewLine +
                                @" ON  PRIMARY (FILENAME = '" + EscapeSqlLiteral(m_fullExpressDBFileName) + "')" + Environment.NewLine +
                                @" FOR ATTACH";

            try
            {
                SqlCommand tmpCmd = new SqlCommand(createScript, tmpConn);
                tmpConn.Open();
                tmpCmd.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                bolResult = false;
                // AttachingError lets the caller tell this failure apart from a file-check
                // failure.
                throw new DataDBAttachException(ex.Message, ex) { AttachingError = true };
            }
            finally
            {
                if (tmpConn.State == ConnectionState.Open)
                {
                    tmpConn.Close();
                }
            }
            return bolResult;
        }

        public bool DoesExistDetachedDatabase(out int result)
        {
            bool bolResult = true;
            SqlConnection tmpConn = new SqlConnection(m_connStringMaster);
            SqlDataReader tmpResult = null;
            result = 0;

            // The server, not this process, checks whether the data and log files exist, and the
            // script returns one code: 1 for both present, 2 for only the data file, 3 for only
            // the log file, 0 for neither. An .mdf without its .ldf gives 2.
            String createScript = @"declare @i int" + Environment.NewLine +
                @"declare @j int" + Environment.NewLine +
                @"declare	@DBFile varchar(1000)" + Environment.NewLine +
                @"select @DBFile ='" + EscapeSqlLiteral(m_fullExpressDBFileName) + "'" + Environment.NewLine +
                @"declare	@DBLogFile varchar(1000)" + Environment.NewLine +
                @"select @DBLogFile ='" + EscapeSqlLiteral(m_fullExpressDBLogFileName) + "'" + Environment.NewLine +
                @"exec master..xp_fileexist @DBFile, @i out" + Environment.NewLine +
                @"exec master..xp_fileexist @DBLogFile, @j out" + Environment.NewLine +
                "declare @result int" + Environment.NewLine +
                @"if @i = 1" + Environment.NewLine +
                "if @j = 1" + Environment.NewLine +
                "select @result=1" + Environment.NewLine +
                "else" + Environment.NewLine +
                "select @result=2" + Environment.NewLine +
                "else" + Environment.NewLine +
                "if @j=1" + Environment.NewLine +
                "select @result=3" + Environment.NewLine +
                "else" + Environment.NewLine +
                "select @result=0" + Environment.NewLine +
                "select @result";

            try
            {
                SqlCommand tmpCmd = new SqlCommand(createScript, tmpConn);
                tmpConn.Open();
                tmpResult = tmpCmd.ExecuteReader();

                while (tmpResult.Read())
                {
                    // The script selects a single row; result keeps the last value read, or 0 if
                    // nothing came back, while the return value is true unless an exception is
                    // thrown.
                    result = tmpResult.GetInt32(0);
                }
            }
            catch (SqlException ex)
            {
                bolResult = false;
                throw new DataDBAttachException(ex.Message, ex) { CheckingFileDBError = true };
            }
            finally
            {
                if (tmpResult != null)
                {
                    tmpResult.Close();
                }
                tmpConn.Close();
            }
            return bolResult;
        }

        public bool DoesDiverOfficeInstanceOk()
        {
            bool instanceOk = false;
            try
            {
                // Succeeds only if the instance accepts a connection to master within the 2-second
                // timeout; any exception, including an unknown server name, yields false.
                SqlConnection tmpConn = new SqlConnection(m_connStringMasterShortTimeOut);
                tmpConn.Open();
                tmpConn.Close();
                instanceOk = true;
            }
            catch
            {

            }
            return instanceOk;
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Doubles single quotes so a path can sit inside a T-SQL string literal, so C:\Dive's
            // Data becomes C:\Dive''s Data; null stays null.
            return value?.Replace("'", "''");
        }

        #endregion
    }
}
