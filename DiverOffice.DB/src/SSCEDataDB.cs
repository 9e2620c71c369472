/*
 * Locates the folder that holds the compact database file, builds the single shared instance that
 * opens it, and brings its schema up to the newest version. Construction runs in a fixed order:
 * ensure the folder exists, reuse the file or copy it from a previous install's folder named in
 * the registry, otherwise create it from the bundled DDL and DML scripts. It then calls the
 * version check, opens the shared connection and applies patch scripts until the stored version is
 * one the patch chain does not list. The connection and command fields are shared by every helper,
 * so they must be open before any script runs. SQL Server Compact errors become a DataDBException
 * that carries every error record.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;

using System.IO;
using System.Data.SqlServerCe;
using System.Configuration;
using System.Reflection;
using System.Security.Principal;

using NLog;

namespace DiverOffice.DB
{
    /// <summary>
    /// One instance per process, created lazily by GetInstance; its m_conn and m_cmd stay open
    /// after construction for the patch helpers and are released only by CloseDBConnection.
    /// </summary>
    public class SSCEDataDB
    {
        /// <summary>
        /// singleton instance of this class
        /// </summary>
        private static SSCEDataDB dataDB = null;
        /// <summary>
        /// Database file name, relative to the database folder
        /// </summary>
        private static readonly String srcDBFileName = Path.DirectorySeparatorChar + "WHI.sdf";

        /// <summary>
        /// SSCE database path
        /// </summary>
        private readonly String fullDBFileName;


        /// <summary>
        /// password of SSCE databasse
        /// </summary>
        private const String DBPassword = @"whsa";

        /// <summary>
        /// Maximum database size in MB
        /// </summary>
        private const int MAXDBSIZE35 = 4064;

        /// <summary>
        /// SqlCeConnection object for SSCE database connection
        /// </summary>
        private SqlCeConnection m_conn;

        /// <summary>
        /// SqlCeCommand object to execute SQL statement
        /// </summary>
        private SqlCeCommand m_cmd;

        /// <summary>
        /// Static so that the static helpers can resolve the same folder before any instance
        /// exists; the result never ends with a separator, which is why srcDBFileName starts with
        /// one.
        /// </summary>
        internal static string DbPath()
        {
            string strDbPath;
            // The DatabaseFolder key must be present, since Trim is called on the value directly;
            // surrounding spaces are removed, so " %APPDATA% " still matches its case.
            string dbpath = ConfigurationManager.AppSettings["DatabaseFolder"].Trim();
            // The folder is named after the entry assembly, e.g. an entry assembly named Foo with
            // "%LOCALAPPDATA%" gives the local application data folder plus "\Foo".
            string programname = Assembly.GetEntryAssembly()?.GetName().Name;

            switch (dbpath)
            {
                case "%APPDATA%":
                    strDbPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\" + programname;
                    break;
                case "%LOCALAPPDATA%":
                    strDbPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" + programname;
                    break;
                case "%PROGRAMDATA%":
                    strDbPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + programname;
                    break;
                // An empty setting behaves exactly like "%PROGRAMDATA%".
                case "":
                    strDbPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + programname;
                    break;
                default:
                    // Any other value is used as a literal folder path; environment-variable text
                    // inside it is not expanded.
                    strDbPath = dbpath;
                    break;
            }
            return strDbPath;
        }

        public string GetDBPath()
        {
            return DbPath();
        }

        public void CloseDBConnection()
        {
            // After this the instance keeps its null fields, and a later GetInstance returns the
            // same instance without reopening anything.
            if (m_conn != null)
            {
                if (m_conn.State == ConnectionState.Open)
                {
                    m_conn.Close();
                    m_conn.Dispose();
                }
                // m_cmd is disposed even when the connection was already closed, and both fields
                // are nulled so a second call does nothing.
                m_cmd.Dispose();
                m_conn = null;
                m_cmd = null;
            }
        }

        public static bool DoesWhiFileExist()
        {
            // Checks only the current folder; unlike DoesDatabaseExist, it never copies a file
            // from a previous install.
            return File.Exists(DbPath() + srcDBFileName);
        }

        public static string SqlCeConnectionString()
        {
            // Uses the same folder, file name, password and size limit as the instance, so
            // external callers open the same file; the size limit is in MB.
            return @"Data Source=" + DbPath() + @"\WHI.sdf; Password=" + DBPassword + @"; Max Database Size=" + MAXDBSIZE35.ToString();
        }

        public static bool RenameSqlCeDatabase()
        {
            DateTime now = DateTime.Now;
            try
            {
                // The backup stays in the same folder and gets a timestamp in yyyyMMdd-HHmmss
                // form, so two renames within the same second collide.
                File.Move(DbPath() + srcDBFileName, DbPath() + @"\WHI_backup_" + now.ToString("yyyyMMdd-HHmmss") + ".sdf");
                return true;
            }
            catch
            {
                // Any failure, such as a missing source file or an existing target name, is
                // reported only as false.
                return false;
            }




        }

        #region SSCEDataDB CONSTRUCTOR METHOD

        // constructor of class
        protected SSCEDataDB()
        {
            // The order matters: the file must exist before the version check and the connection,
            // and the connection must be open before IsPatchNeeded uses m_cmd.
            try
            {
                String strDBPath = GetDBPath();
                // fullDBFileName is read-only and fixed here, so the instance always works on the
                // file found at construction time.
                fullDBFileName = strDBPath + srcDBFileName;

                if (!Directory.Exists(strDBPath))
                {
                    Directory.CreateDirectory(strDBPath);
                }

                // DoesDatabaseExist may copy a file from a previous install; only when that also
                // fails is an empty database built.
                if (!DoesDatabaseExist())
                {
                    if (Directory.Exists(strDBPath))
                    {
                        // Create database
                        CreateInternalDB();
                    }
                }


                // Called with the same path, password and size limit as the connection, and before
                // CreateConnection opens the file.
                SqlCeUpgrade.EnsureVersion40(new SqlCeEngine("Data Source=" + fullDBFileName + "; Password=" + DBPassword + ";Max Database Size=" + MAXDBSIZE35.ToString()), fullDBFileName);

                // Create connection
                CreateConnection(fullDBFileName);


                try
                {
                    String sqlPatch;
                    // Each patch script has to write a newer database_version, otherwise IsPatchNeeded
                    // returns the same script again and this loop repeats it.
                    while (IsPatchNeeded(out sqlPatch))
                        // Do a database patch
                        ExecuteSQLInStrings(sqlPatch);
                }
                catch
                {
                    CloseDBConnection();
                    throw;
                }
            }
            catch (SqlCeException ex1)
            {
                nLogger.Error(ex1, "SSCEDataDB() SqlCeException");
                // ShowErrors always throws, so this handler ends the constructor with a
                // DataDBException.
                ShowErrors(ex1);
            }
            catch (IOException ex2)
            {
                nLogger.Error(ex2, "SSCEDataDB() IOException");
                // A new IOException with the same message is thrown, keeping the original as its
                // inner exception.
                throw new System.IO.IOException(ex2.Message, ex2);
            }
            catch (Exception ex3)
            {
                nLogger.Error(ex3, "SSCEDataDB() Exception");
                // A DataDBException raised by ShowErrors inside the try block, for example during
                // a patch, arrives here and is wrapped in another DataDBException.
                throw new DataDBException(ex3.Message, ex3);
            }
        }

        #endregion

        #region SSCEDataDB INSTANCE METHOD

        /// <summary>
        /// The first call runs the full create-and-upgrade sequence; if the constructor throws,
        /// dataDB stays null and the next call tries again.
        /// </summary>
        public static SSCEDataDB GetInstance()
        {
            if (dataDB is null)
            {
                dataDB = new SSCEDataDB();
            }
            return dataDB;
        }
        #endregion

        #region SSCEDataDB SHOW ERRORS METHOD

        /// <summary>
        /// Collect the error details and throw them as a DataDBException
        /// </summary>
        /// <param name="ex">sql data exception</param>
        public static void ShowErrors(SqlCeException ex)
        {
            // Never returns normally: every path ends in the DataDBException thrown at the end,
            // with the original exception as inner exception.
            SqlCeErrorCollection errorCollection = ex.Errors;
            StringBuilder bld = new StringBuilder();
            bld.Append("Diver-Office");
            foreach (SqlCeError err in errorCollection)
            {
                // HResult is written in hex, the native error in decimal.
                bld.Append("\n Error Code: " + err.HResult.ToString("X"));
                bld.Append("\n Message   : " + err.Message);
                bld.Append("\n Minor Err.: " + err.NativeError);
                bld.Append("\n Source    : " + err.Source);

                foreach (int numPar in err.NumericErrorParameters)
                {
                    // Zero parameters are skipped, so NumericErrorParameters of {0, 25, 0} adds
                    // only one line, "Num. Par. : 25".
                    if (0 != numPar) bld.Append("\n Num. Par. : " + numPar);
                }

                foreach (string errPar in err.ErrorParameters)
                {
                    // Empty string parameters are skipped in the same way.
                    if (string.Empty != errPar) bld.Append("\n Err. Par. : " + errPar);
                }
            }
            throw new DataDBException(bld.ToString(), ex);
        }
        #endregion

        #region HELPER METHODS
        private bool DoesDatabaseExist()
        {
            if (File.Exists(fullDBFileName))
            {
                return true;
            }
            else
            {
                try
                {

                    // An empty string means the registry value was missing or unreadable.
                    String strProgramPath = GetEnvironmentVarEx();
                    if (!(strProgramPath.Equals(string.Empty)))
                    {
                        DirectoryInfo di = new DirectoryInfo(strProgramPath);
                        if (di.Exists)
                        {
                            // if the last char is a "\", remove it before combining.
                            if ((di.FullName.Substring(di.FullName.Length - 1)).Equals(@"\"))
                            {
                                // A trailing backslash is removed because srcDBFileName begins
                                // with one; "C:\Old\" therefore becomes "C:\Old\WHI.sdf" and not
                                // "C:\Old\\WHI.sdf".
                                strProgramPath = di.FullName.Substring(0, di.FullName.Length - 1);
                            }
                            String strUpDB = strProgramPath + srcDBFileName;
                            if (File.Exists(strUpDB))
                            {
                                // Copy fails if the target exists, but that case was excluded by
                                // the File.Exists check above.
                                File.Copy(strUpDB, fullDBFileName);
                                if (File.Exists(fullDBFileName)) return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
                catch
                {

                }

                // Reached when there is no previous folder, the folder does not exist, or the copy
                // failed; any exception in the search is swallowed and also ends here.
                return false;

            }
        }

        private String GetEnvironmentVarEx()
        {
            String strPath = string.Empty;
            try
            {
                // Read from a fixed key under the local machine hive; any missing key makes
                // OpenSubKey return null, and the resulting exception is swallowed, leaving the
                // empty string.
                strPath = (Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE", false)
                    .OpenSubKey("Fennovik Water Services", false)
                    .OpenSubKey("Diver-Office", false)
                    .OpenSubKey("2011.1", false).GetValue("PreviousDBFolder")).ToString();
            }
            catch
            {
            }

            return strPath;

        }


        // Private part ----------------------------------------------

        private bool IsPatchNeeded(out String strSQLPatchFileName)
        {
            // Returns true with the script for the next step when the stored version is listed,
            // and false for an unlisted value such as "6.5" or when no row is found.
            bool result = false;
            //clear cmd params
            m_cmd.Parameters.Clear();

            //Set SELECT SQL to read application version from WHI database
            m_cmd.CommandText = "SELECT database_version FROM Application WHERE application_id=1";

            //Get SqlCeDataReader
            SqlCeDataReader reader;

            strSQLPatchFileName = "";
            String str = "";
            try
            {
                // If several rows match, the loop keeps the last value read; with no rows str
                // stays "" and no patch applies.
                reader = m_cmd.ExecuteReader();

                while (reader.Read())
                {
                    str = reader.GetString(0).Trim();
                }

                reader.Close();

                // Each version maps to exactly one script, forming a chain from 1.0 through 6.4;
                // the chain ends when the scripts leave a version that is not listed.
                if (str == "1.0")
                {
                    strSQLPatchFileName = Properties.Resources.SQL_Patch2_0_5;
                    return true;
                }

                if (str == "2.0")
                {
                    strSQLPatchFileName = Properties.Resources.SQL_PATCH_2_1_5;
                    return true;
                }

                if (str == "2.1")
                {
                    strSQLPatchFileName = Properties.Resources.SQL_PATCH3_0_5;
                    return true;
                }

                if (str == "3.0")
                {
                    strSQLPatchFileName = Properties.Resources.SQL_PATCH3_1_5;
                    return true;
                }

                if (str == "3.1")
                {
                    strSQLPatchFileName = Properties.Resources.SQL_PATCH3_2_5;
                    return true;
                }

                if (str == "3.2")
                {
                    strSQLPatchFileName = Properties.Resources.SQL_PATCH3_3_5;
                    return true;
                }

                if (str == "3.3")
                {
                    strSQLPatchFileName = Properties.Resources.SQL_PATCH3_4_5;
                    return true;
                }

                if (str == "3.4")
                {
                    strSQLPatchFileName = Properties.Resources.SQL_PATCH4_0_5;
                    return true;
                }
                if (str == "4.0")
                {
                    strSQLPatchFileName = Properties.Resources.SQL_PATCH4_1;
                    return true;
                }
                if (str == "4.1")
                {
                    strSQLPatchFileName = Properties.Resources.SQL_PATCH4_2;
                    return true;
                }
                if (str == "4.2")
                {
                    strSQLPatchFileName = Properties.Resources.SQL_PATCH4_3;
                    return true;
                }

                if (str == "4.3")
                {
                    strSQLPatchFileName = Properties.Resources.SQL_PATCH5_0;
                    return true;
                }

                if (str == "5.0")
                {
                    strSQLPatchFileName = Properties.Resources.SQL_PATCH5_1;
                    return true;
                }

                if (str == "5.1")
                {
                    strSQLPatchFileName = Properties.Resources.SQL_PATCH5_2;
                    return true;
                }

                if (str == "5.2")
                {
                    strSQLPatchFileName = Properties.Resources.SQL_PATCH5_3;
                    return true;
                }

                if (str == "5.3")
                {
                    strSQLPatchFileName = Properties.Resources.SQL_PATCH5_4;
                    return true;
                }
                if (str == "5.4")
                {
                    strSQLPatchFileName = Properties.Resources.SQL_PATCH6_0;
                    return true;
                }
                if (str == "6.0")
                {
                    strSQLPatchFileName = Properties.Resources.SQL_PATCH6_1;
                    return true;
                }
                if (str == "6.1")
                {
                    strSQLPatchFileName = Properties.Resources.SQL_PATCH6_2;
                    return true;
                }
                if (str == "6.2")
                {
                    strSQLPatchFileName = Properties.Resources.SQL_PATCH6_3;
                    return true;
                }
                if (str == "6.3")
                {
                    strSQLPatchFileName = Properties.Resources.SQL_PATCH6_4;
                    return true;
                }
                if (str == "6.4")
                {
                    strSQLPatchFileName = Properties.Resources.SQL_PATCH6_5;
                    return true;
                }

            }
            catch (SqlCeException ex)
            {
                // ShowErrors throws, so on a database error the method exits by exception and does
                // not return false.
                ShowErrors(ex);
            }
            return result;
        }

        //------------------------------------------------------

        /// <summary>
        /// create an SSCE database with password, tables and initial data
        /// </summary>
        private void CreateInternalDB()
        {
            // Leaves m_conn closed and m_cmd disposed; CreateConnection replaces both afterwards.
            try
            {
                // Create the database file if it does not exist.
                SqlCeEngine engine = new SqlCeEngine("Data Source=" + fullDBFileName + @"; Password=" + DBPassword + @";Max Database Size=" + MAXDBSIZE35.ToString());
                engine.CreateDatabase();
                // The engine is disposed before permissions are set and a connection opens on the
                // new file.
                engine.Dispose();
                // Gives the network account full control of the new file; a failure is ignored and
                // creation continues.
                AddBackupFilePermissions(fullDBFileName);
  

                // Create SQL Connection
                m_conn = new SqlCeConnection(@"Data Source=" + fullDBFileName + @"; Password=" + DBPassword);
                // This temporary connection has no Max Database Size setting, unlike the one
                // opened by CreateConnection.
                m_conn.Open();
                m_cmd = m_conn.CreateCommand();

                // Create tables
                ExecuteSQLInStrings(Properties.Resources.SQL_DDL);

                // Insert data
                ExecuteSQLInStrings(Properties.Resources.SQL_DML);

            }
            catch (SqlCeException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                // Runs on success and on failure, so the shared fields are never left open by this
                // method.
                if (m_cmd != null) m_cmd.Dispose();
                if (m_conn != null) m_conn.Close();

            }

        }



        #region ADD BACKUPFILE PERMISSIONS METHOD
        private static void AddBackupFilePermissions(String backupFile)
        {

            try
            {
                // The network well-known SID is translated to an account name so that it can be
                // added to the file's access rules as an allow rule with full control.
                System.Security.AccessControl.FileSecurity fSecurity =
                    File.GetAccessControl(backupFile);
                //grant the network group full access to the file
                SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.NetworkSid, null);
                fSecurity.AddAccessRule(
                    new System.Security.AccessControl.FileSystemAccessRule(
                    sid.Translate(typeof(System.Security.Principal.NTAccount))
                    , System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
                // Every failure here, including the translation, is swallowed, so this method
                // never throws.
                File.SetAccessControl(backupFile, fSecurity);

            }
            catch
            {
            }
        }
        #endregion

        private void CreateConnection(String databaseFilePath)
        {
            bool bIsConnectionSuccessed = false;

            try
            {
                // Create SqlCeConnection
                m_conn = new SqlCeConnection()
                {
                    ConnectionString = @"Persist Security Info = False; Data Source = " + databaseFilePath + @";Password = " + DBPassword + @"; File Mode = 'Read Write'; Max Database Size =" + MAXDBSIZE35.ToString()
                };

                // Open connection
                m_conn.Open();

                // Get SqlCeCommand
                m_cmd = m_conn.CreateCommand();

                // Set only after Open and CreateCommand both succeed; the finally block uses it to
                // close a half-opened connection.
                bIsConnectionSuccessed = true;
            }
            catch (SqlCeException sqlceex)
            {
                // The exception is thrown again after the finally block closes the connection;
                // other exception types pass through unchanged.
                throw sqlceex;
            }
            finally
            {
                if (!bIsConnectionSuccessed)
                {
                    if (m_conn != null) m_conn.Close();
                }
            }
        }



        /// <summary>
        /// Execute each queries which separated by "\r\n"
        /// </summary>
        /// <param name="sqlStrings">SQL strings</param>
        private void ExecuteSQLInStrings(string sqlStrings)
        {
            // Clear command
            m_cmd.CommandText = "";

            // Each statement ends at a line holding only GO, and every line, including the last,
            // must end with "\r\n": without one IndexOf returns -1, Substring throws, and the
            // error becomes a DataDBException.
            try
            {
                string lineofQry;
                string newline = "\r\n";
                string tmpline;

                int findpos;

                while (sqlStrings.Length > 0)
                {
                    // find end of line
                    findpos = sqlStrings.IndexOf(newline);

                    // get line
                    lineofQry = sqlStrings.Substring(0, findpos);

                    // Padding to 15 characters lets the prefix checks below call Substring on
                    // short lines, such as "GO", without going out of range.
                    tmpline = lineofQry.PadRight(15, ' ');

                    // if not comment statement or blank
                    if ((lineofQry.Length != 0)
                        && (tmpline.Substring(0, 2) != "/*")
                        && (tmpline.Substring(0, 3).ToUpper() != "USE")
                        && (tmpline.Substring(0, 2).ToUpper() != "GO")
                        && (tmpline.Substring(0, 3).ToUpper() != "SET")
                        && (tmpline.Substring(0, 15).ToUpper() != "CREATE DATABASE"))
                    {
                        // Lines are joined with no separator, so every line must carry its own
                        // spacing; for example "CREATE TABLE A (" and " x int)" become "CREATE
                        // TABLE A ( x int)".
                        m_cmd.CommandText = m_cmd.CommandText + lineofQry;
                    }

                    // Execute and go to next query
                    if (lineofQry.ToUpper() == "GO" && m_cmd.CommandText.Length != 0)
                    {
                        // A GO with nothing collected is skipped, and text after the last GO line
                        // is collected but never run.
                        m_cmd.ExecuteNonQuery();
                        m_cmd.CommandText = "";  // for secure
                    }

                    // remove the query from input
                    sqlStrings = sqlStrings.Substring(findpos + newline.Length);
                }
            }
            catch (SqlCeException ex)
            {
                ShowErrors(ex);
            }
            catch (Exception ex)
            {
                // Any error other than a database error, including a missing "\r\n" at the end,
                // arrives here as a DataDBException holding the full exception text.
                throw new DataDBException(ex.ToString());
            }
        }



        #endregion

        /// <summary>
        /// Used only by the constructor's handlers to log a failure before it is thrown again.
        /// </summary>
        private static readonly Logger nLogger = LogManager.GetCurrentClassLogger();

    }
}
