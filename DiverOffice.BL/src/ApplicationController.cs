/*
 * Holds the lazily created, process-wide controller that reads the product name and version from
 * the entry assembly, attaches to the data layer and forwards a database migration notice to its
 * own static event. The constructor subscribes to SQLiteDB's migration event before fetching the
 * IDataDB from DataDBController. It then turns each data-layer failure into a logged BL-level
 * exception with a message the user can read. Instance methods pass version and project data
 * straight to that IDataDB, while static helpers build the shared application-data folder and read
 * the first Update element of a remote XML file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using System.Reflection;

using DiverOffice.DB;

using NLog;
using Draretor.DiverOffice.License;
using Draretor.DiverOffice.License.Core;

namespace DiverOffice.BL
{
    public class ApplicationController
    {
        /// <summary>
        /// NLog Logger
        /// </summary>
        private static readonly NLog.Logger nLogger = LogManager.GetCurrentClassLogger();
        public delegate void DoMigratingDbCeToLite();
        /// <summary>
        /// Static, so handlers can be attached before GetInstance has built the controller;
        /// RunDBisMigratingCeToLite raises it whenever SQLiteDB fires its own migration event.
        /// </summary>
        public static event DoMigratingDbCeToLite MigratingDbCeToLite;

        /// <summary>
        /// Reference to the data access layer. It is obtained by DataDBController class.
        /// </summary>
        private readonly IDataDB m_db;
        /// <summary>
        /// Singleton slot: GetInstance fills it and DisposeInstanceIfExists resets it to null, so
        /// the next GetInstance builds a fresh controller and attaches to the database again.
        /// </summary>
        private static ApplicationController m_appController = null;

        private ApplicationController()
        {
            
            // GetEntryAssembly can return null when the process was not started from a managed
            // executable, so this library's own assembly is then used for both the version and the
            // product name.
            var a = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            VersionNumber = a.GetName().Version.ToString();

            var at = a.GetCustomAttribute<AssemblyProductAttribute>();
            ProductName = at.Product;

            try
            {
                // Passes SQLiteDB's static migration event through this instance to
                // MigratingDbCeToLite. It is attached before DataDBController is asked for the
                // data layer, so a migration event raised during that call is already forwarded.
                SQLiteDB.IsMigratingDBCeToLite += new SQLiteDB.DoMigratingDbCeToLite(RunDBisMigratingCeToLite);

                m_db = DataDBController.GetInstance().IDataDB;
            }
            catch (DllNotFoundException ex)
            {
                nLogger.Error(ex);
                throw new CustomBLException(AppStrings.AppMsgWithoutSQLCE, ex.Message); 

            }
            catch (DataDBAttachException ex)
            {
                nLogger.Error(ex);
                string strMsg = ex.Message;
                // The flags are checked in this order and each true flag overwrites the message,
                // so the last true one wins. For example, with both MissingDBFile and
                // AttachingError set, the user sees the attach-error text followed by the original
                // message.
                if (ex.MissingDBFile)
                {
                    strMsg = AppStrings.appMsgDBMissingDBFile;
                }
                if (ex.MissingDBLogFile)
                {
                    strMsg = AppStrings.appMsgDBMissingDBLogFile;
                }
                if (ex.AttachingError)
                {
                    strMsg = AppStrings.appMsgAttachDBError + Environment.NewLine + ex.Message;
                }
                if (ex.CheckingFileDBError)
                {
                    strMsg = AppStrings.appMsgAttachCheckDBFileError + Environment.NewLine + ex.Message;
                }
                throw new DataBLException(strMsg, ex);
            }
            catch (DataCEDBException ex)
            {
                nLogger.Error(ex);
                throw new DataBLException(AppStrings.appMsgSqlCeCommandsError, ex);
            }
            catch (DataDBConnectionException ex)
            {
                nLogger.Error(ex);
                throw new DataBLException(AppStrings.appMsgInitialDatabaseError, ex);
            }
            catch (DataDBException ex)
            {
                nLogger.Error(ex);
                // Any other DataDBException is reported as the database being opened by another
                // user; only the original message text is passed on, not the exception object.
                throw new DataBLException(AppStrings.appMsgDatabaseOpenedByOtherUser, ex.Message);
            }
            catch (IOException ex)
            {
                nLogger.Error(ex);
                // An IOException keeps its type; only the message is replaced, and the original
                // becomes the inner exception.
                throw new System.IO.IOException(AppStrings.appMsgDatabaseOpenedByOtherUser, ex);
            }
            catch (Exception ex)
            {
                nLogger.Error(ex);
                // Anything not matched above is logged and wrapped with its own message unchanged.
                throw new CustomBLException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Both are static and start as no license and Invalid; no code in this class assigns them.
        /// </summary>
        public static DraretorLicense License { get; set; } = null;
        public static LicenseStatus LicenseStatus { get; set; } = LicenseStatus.Invalid;

        /// <summary>
        /// Get the singleton instance of ApplicationController
        /// </summary>
        public static ApplicationController GetInstance()
        {
            
            // The first call runs the constructor, including the database attach. If that throws,
            // the slot stays null and a later call tries again.
            if (m_appController == null)
            {
                m_appController = new ApplicationController();
            }

            return m_appController;
        }
       
        /// <summary>
        /// Releases the data layer and clears the singleton slot; it is private, so only
        /// DisposeInstanceIfExists reaches it.
        /// </summary>
        private void Dispose()
        {
            if (m_db != null)
            {
                m_db.Dispose();
            }
            m_appController = null;
        }

        public static void DisposeInstanceIfExists()
        {
            if (m_appController != null)
            {
                m_appController.Dispose();
                m_appController = null;
            }
        }

        /// <summary>
        /// Handler for SQLiteDB's event; the null-conditional Invoke does nothing when no handler
        /// is attached to MigratingDbCeToLite.
        /// </summary>
        public void RunDBisMigratingCeToLite()
        {
            MigratingDbCeToLite?.Invoke();
        }
        

        public string ProductName { get; }
        public string VersionNumber { get; }


        public void UpdateApplicationVersionInDatabase()
        {
            m_db.UpdateApplicationVersion(VersionNumber);
        }

        

        public static string GetApplicationDataPath()
        {
            // Path is the machine-wide common application data folder joined with the assembly's
            // simple name; nothing here creates that folder.
            string erroll = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name;
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), erroll);
        }

        /// <summary>
        /// Reads the Version attribute of the first Update element in the XML at xmlUrl. If the
        /// file is absent, or the element or attribute is missing, or loading or parsing throws,
        /// the error is logged and the running version is returned, so the result then equals the
        /// current version.
        /// </summary>
        public static async Task<System.Version> GetLatestVersion(string xmlUrl)
        {
            try
            {
                if (await Utility.RemoteFileExists(xmlUrl))
                {
                    XmlReader reader = XmlReader.Create(xmlUrl);
                    XmlDocument updatebundle = new XmlDocument();
                    updatebundle.Load(reader);

                    XmlNodeList list = updatebundle.GetElementsByTagName("Update");
                    if (list.Count > 0)
                    {
                        XmlNode node = list[0];

                        if (node.Attributes != null)
                        {
                            XmlAttribute att = node.Attributes["Version"];
                            if (att != null)
                                return System.Version.Parse(att.Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                nLogger.Error(ex);
            }
            // Calls GetInstance, so this fallback can create the controller, and attach the
            // database, if nothing has done so yet.
            return System.Version.Parse(ApplicationController.GetInstance().VersionNumber);
        }

        /// <summary>
        /// Same lookup as GetLatestVersion but for the Url attribute; any failure or missing value
        /// gives null rather than a fallback, so callers must check for null.
        /// </summary>
        public static async Task<System.Uri> GetDownloadUrl(string xmlUrl)
        {
            try
            {
                if (await Utility.RemoteFileExists(xmlUrl))
                {
                    XmlReader reader = XmlReader.Create(xmlUrl);
                    XmlDocument updatebundle = new XmlDocument();
                    updatebundle.Load(reader);

                    XmlNodeList list = updatebundle.GetElementsByTagName("Update");
                    if (list.Count > 0)
                    {
                        XmlNode node = list[0];

                        if (node.Attributes != null)
                        {
                            XmlAttribute att = node.Attributes["Url"];
                            if (att != null)
                                return new System.Uri(att.Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                nLogger.Error(ex);
            }
            return null;
        }

        public int GetLastProjectID()
        {
            return m_db.GetLastProjectID();
        }

        public void UpdateLastProjectID(int nLastProjectID)
        {
            m_db.UpdateLastProjectID(nLastProjectID);
        }

        public void ActivateTDDiver21Special(bool enabled)
        {
            m_db.ActivateTDDiver21Special(enabled);
        }
    }
}
