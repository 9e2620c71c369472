/*
 * Holds the application's single open project and sends every project change through
 * ProjectCollection. It keeps two Project objects: CurrentProject mirrors what is stored, and
 * TempProject gathers edits and new-project values until Save copies them across and writes them.
 * The IDs -2 and -1 mark an empty project and an unsaved one; Save, DeleteProject and
 * IsValidProjectID branch on them. The class also builds export file and folder names, turns the
 * project's time setting into a clock reading or a UTC offset, and protects DiverHub credentials
 * with the Windows data protection API.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using DiverOffice.BL;
using DiverOffice.DB;
using System.Windows.Forms;

using Draretor.DiverOffice.License;
using System.Security.Cryptography;
using System.Net.Http;

namespace DiverOffice.BL
{
    public class ProjectController : IDisposable
    { 
        /// <summary>
        /// Sentinel IDs: -2 means no project is open and -1 means a project not yet written to the
        /// database; real IDs are positive, as IsValidProjectID checks.
        /// </summary>
        const int EMPTYPROJECT = -2;
        const int NEWPROJECT = -1;
        private static ProjectController m_projectController = null;
        private ProjectCollection m_projectCollection; 
        /// <summary>
        /// Set to the application data path here, then replaced in the constructor by the
        /// configured project folder.
        /// </summary>
        private readonly String defaultFolder = ApplicationController.GetApplicationDataPath();
        /// <summary>
        /// Extra entropy passed to every Protect and Unprotect call; both calls must use the same
        /// bytes or Unprotect fails.
        /// </summary>
        private readonly byte[] m_entropy = Encoding.ASCII.GetBytes("<ENTROPY_PLACEHOLDER>");
        

        /// <summary>
        /// Order matters: InitEmptyProject runs before defaultFolder is replaced, so the first
        /// empty project gets the application data path, while later resets get the configured
        /// folder.
        /// </summary>
        protected ProjectController()
        {
            m_projectCollection = ProjectCollection.GetInstance();
            CurrentProject = new Project();
            TempProject = new Project();
            InitEmptyProject(CurrentProject);
            TempProject.CopyValueFrom(CurrentProject);
            defaultFolder = Utility.GetFolder("ProjectFolder");
        }

        /// <summary>
        /// Created on first access; Dispose and DisposeInstanceIfExists clear it, so the next
        /// access builds a new one.
        /// </summary>
        public static ProjectController Instance => m_projectController ?? (m_projectController = new ProjectController());

        public Project CurrentProject { get; }
        public Project TempProject { get; }

        public static void DisposeInstanceIfExists()
        {
            if (m_projectController != null)
            {
                m_projectController.Dispose();
                m_projectController = null;
            }
        }

        public bool AtLeastOneExportFileTypeSelected()
        {
            return TempProject.ExportMON || TempProject.ExportCSV || TempProject.ExportNITG || TempProject.ExportXLSX || TempProject.ExportDAT;
        }

        /// <summary>
        /// If the path's root drive doesn't exist, the application data path is used instead; the
        /// folder is created if needed and stored in CurrentProject. Any exception is swallowed and
        /// reported as false, with ProjectFolder left as it was.
        /// </summary>
        public bool CheckAndCreateFolderByFolderName(string strFolder)
        {
            bool bReturn = false;

            try
            {
                if (!Directory.Exists(Directory.GetDirectoryRoot(strFolder)))
                {
                    strFolder = ApplicationController.GetApplicationDataPath();
                }

                if (!Directory.Exists(strFolder))
                {
                    Directory.CreateDirectory(strFolder);
                }

                CurrentProject.ProjectFolder = strFolder;
                bReturn = true;
            }
            catch (Exception)
            {
            }

            return bReturn;
        }

        /// <summary>
        /// A name with a slash or backslash can't form one folder under defaultFolder, so the user
        /// picks a folder instead; any exception while creating the folder also leads to the
        /// picker. The desktop.ini check gives the default folder its icon only once.
        /// </summary>
        public bool CreateFolderByProjectName(string strProjectName)
        {
            string folder = Path.Combine(defaultFolder, strProjectName);
            bool bResult;
            try
            {
                if ((strProjectName.IndexOf('\\') != -1) || (strProjectName.IndexOf('/') != -1))
                {
                    bResult = SelectProjectFolderByUser();
                } 
                else
                {
                    if (!Directory.Exists(folder))
                    {
                        Utility.CreateFolder(folder);
                    }
                    CurrentProject.ProjectFolder = folder;
                    bResult = true;
                }
                
                if (!File.Exists(Path.Combine(defaultFolder, "desktop.ini")))
                {
                    FolderIcon fi = new FolderIcon(defaultFolder);
                    fi.CreateFolderIcon(AppDomain.CurrentDomain.BaseDirectory + "DiverOffice.exe", "DiverOffice project folder");
                }
            }
            catch (Exception)
            {
                bResult = SelectProjectFolderByUser();
            }
            return bResult;
        }

        /// <summary>
        /// Sets CurrentProject's ID to -1 so that Save takes its new-project branch, after
        /// TempProject is filled with defaults. On any failure the previous ID is restored and the
        /// exception is rethrown. The new project takes whatever folder CurrentProject holds at
        /// this point.
        /// </summary>
        public bool CreateProject(string strProjectName)
        {
            int projectID = CurrentProject.ProjectID;

            try
            {

                if (ProjectNameUsed(strProjectName))
                {
                    throw new CustomBLException(AppStrings.appMsgProjectNameUsed);
                }

                this.CurrentProject.ProjectID = NEWPROJECT;

                InitNewProject(TempProject, strProjectName);

                if (!this.Save())
                {
                    throw new CustomBLException(AppStrings.appProjectNotSaved);
                }
            }
            catch
            {
                CurrentProject.ProjectID = projectID;
                throw;
            }

            return true;
        }

        /// <summary>
        /// The sentinel IDs have nothing stored, so they return at once. Locations are deleted one
        /// by one before the project rows so progress can be shown, and the locations are those
        /// LocationController lists for the current project. Dividing by total+1 keeps the loop
        /// below 100: with 3 locations it reports 25, 50 and 75, then 100 for the clean-up.
        /// Afterwards the controller holds an empty project.
        /// </summary>
        public void DeleteProject(int projectID, BackgroundWorker bw)
        {
            if (IsEmptyProject(projectID) || IsNewProject(projectID))
            {
                return;
            }

            LocationController lc = LocationController.GetInstance(); 
            int total = lc.AllLocationsInCurrentProject.Length;

            int i = 0;

            foreach (Location location in lc.AllLocationsInCurrentProject)
            {
                i++;
                int progressPercentage = 100*i/(total+1);
                bw.ReportProgress(progressPercentage, string.Format(AppStrings.appDeletingMonitoringPoints, i, total));

                lc.DeleteLocation(location.ID);
            }

            bw.ReportProgress(100, AppStrings.appCleaningUp);
            m_projectCollection.DeleteProject(projectID);

            InitEmptyProject(CurrentProject);
            TempProject.CopyValueFrom(CurrentProject);

        }

        /// <summary>
        /// Disposing the collection also closes its database handle; the shared controller is then
        /// cleared.
        /// </summary>
        public void Dispose()
        {
            if (m_projectCollection != null)
            {
                m_projectCollection.Dispose();
                m_projectCollection = null;
            }

            m_projectController = null;
        }

        public int GetCurrentProjectID()
        {
            return CurrentProject.ProjectID;
        }

        public string GetCurrentProjectName()
        {
            return CurrentProject.ProjectName;
        }

        public string GetCurrentProjectTimeTypeString()
        {
            switch (CurrentProject.ProjectTimeType)
            {
                case ProjectTimeType.SystemTime:
                    return AppStrings.appProjectTimeComputerTime;

                case ProjectTimeType.WinterTime:
                    return AppStrings.appProjectTimeWinterTime;

                case ProjectTimeType.SummerTime:
                    return AppStrings.appProjectTimeDaylightTime;

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// An array of length one or less counts as no password and gives an empty string.
        /// Otherwise DPAPI decrypts with the same entropy and CurrentUser scope that
        /// SaveDiverHubUsernamePassword used, so only the same Windows user can read it back, and
        /// the bytes are decoded as UTF-8.
        /// </summary>
        public String GetDiverHubPassword()
        {
            if (CurrentProject.DiverHubPassword.Length > 1)
            {
                byte[] dec = ProtectedData.Unprotect(CurrentProject.DiverHubPassword, m_entropy, DataProtectionScope.CurrentUser);

                string password = Encoding.UTF8.GetString(dec);
                return password;
            }

            return "";
        }

        public String GetDiverHubProjectName()
        {
            return CurrentProject.DiverHubProject;
        }

        public String GetDiverHubUid()
        {
            return CurrentProject.DiverHubUid;
        }

        public String GetDiverHubUsername()
        {
            return CurrentProject.DiverHubUsername;
        }

        public MergeTimeSeries GetMergeTimeSeriesOption()
        {
            return CurrentProject.MergeTimeSeriesOption;
        }

        /// <summary>
        /// Joins up to three parts chosen by the project's format IDs, each followed by '_'.
        /// Example: IDs 0, 1 and 2 with location 'Well 1' and serial 'X12' give 'Well
        /// 1_yyMMddHHmmss_X12' with the current time filled in. If no ID is recognised, the
        /// location name alone is used.
        /// </summary>
        public string GetExportFileName(string locationName, string serialNumber, bool CompStatus)
        {
            string fileName = string.Empty;

            fileName = AppendFileName(fileName, CurrentProject.FileNameFormatID1, locationName, serialNumber, CompStatus);
            fileName = AppendFileName(fileName, CurrentProject.FileNameFormatID2, locationName, serialNumber, CompStatus);
            fileName = AppendFileName(fileName, CurrentProject.FileNameFormatID3, locationName, serialNumber, CompStatus);

            if (fileName == string.Empty)
            {
                fileName = AppendFileName(fileName, 0, locationName, serialNumber, CompStatus);
            }

            // Drops the separator left by the last part.
            if (fileName.Substring(fileName.Length - 1, 1) == "_")
            {
                fileName = fileName.Substring(0, fileName.Length - 1);
            }

            // Reserved path characters become '-', so 'A/B' becomes 'A-B'; any other character
            // invalid in a file name is then removed by splitting on it and joining the pieces
            // again.
            String[] substrings = { "\\", "/", ":", "*", "?", "<", ">", "|", "\"" };
            if (substrings.Any(fileName.Contains))
            {
                var regexSearch = new Regex("[" + Regex.Escape(string.Join(string.Empty, substrings)) + "]");
                fileName = regexSearch.Replace(fileName, "-");
            }

            fileName = string.Concat(fileName.Split(Path.GetInvalidFileNameChars()));

            return fileName;
        }

        public string GetExportFolderName()
        {
            // Making sure the folder exists can switch ProjectFolder to the application data path;
            // the trailing separator then lets callers append a file name directly.
            CheckAndCreateFolderByFolderName(CurrentProject.ProjectFolder);

            string exportFolder = CurrentProject.ProjectFolder;
            if (exportFolder.Substring(exportFolder.Length - 1, 1) != Path.DirectorySeparatorChar.ToString())
            {
                exportFolder = exportFolder + Path.DirectorySeparatorChar;
            }

            return exportFolder;
        }

        public DataTable GetProjectList()
        {
            return m_projectCollection.ProjectList;
        }

        /// <summary>
        /// System time and UTC read the clock directly; winter and summer time come from local time
        /// and the zone's daylight delta. A type not in the switch keeps DateTime.Now.
        /// </summary>
        public DateTime GetProjectTime()
        {
            DateTime projectTime = DateTime.Now;

            switch(CurrentProject.ProjectTimeType)
            {
                case ProjectTimeType.SystemTime:
                    projectTime = DateTime.Now;
                    break;
                case ProjectTimeType.UTC:
                    projectTime = DateTime.UtcNow;
                    break;
                case ProjectTimeType.WinterTime:
                    projectTime = GetWinterTime();
                    break;
                case ProjectTimeType.SummerTime:
                    projectTime = GetSummerTime();
                    break;
            }
            return projectTime;
        }

        /// <summary>
        /// Same mapping as the instance method, for callers that pass the time type themselves.
        /// </summary>
        public static DateTime GetProjectTime(ProjectTimeType projectTimeType)
        {
            DateTime projectTime = DateTime.Now;

            switch (projectTimeType)
            {
                case ProjectTimeType.SystemTime:
                    projectTime = DateTime.Now;
                    break;
                case ProjectTimeType.UTC:
                    projectTime = DateTime.UtcNow;
                    break;
                case ProjectTimeType.WinterTime:
                    projectTime = GetWinterTime();
                    break;
                case ProjectTimeType.SummerTime:
                    projectTime = GetSummerTime();
                    break;
            }
            return projectTime;
        }

        /// <summary>
        /// Offsets are in hours, found by subtracting the UTC reading from the local clock. In a
        /// UTC+1 zone outside daylight saving, the system and winter offsets are 1 and the summer
        /// offset is 2; during daylight saving, the system and summer offsets are 2 and the winter
        /// offset is 1.
        /// </summary>
        public double GetUtcOffsetFromProjectTime()
        {
            double utcOffset;
            DateTime winterTime, summerTime, systemTime;

            GetSummerAndWinterTime(out winterTime, out summerTime, out systemTime);
            DateTime utc = systemTime.ToUniversalTime();

            switch (CurrentProject.ProjectTimeType)
            {
                case ProjectTimeType.SystemTime:
                    utcOffset = systemTime.Subtract(utc).TotalHours;
                    break;
                case ProjectTimeType.UTC:
                    utcOffset = 0;
                    break;
                case ProjectTimeType.WinterTime:
                    utcOffset = winterTime.Subtract(utc).TotalHours;
                    break;
                case ProjectTimeType.SummerTime:
                    utcOffset = summerTime.Subtract(utc).TotalHours;
                    break;
                default:
                   utcOffset = 0;
                    break; ;
            }

            return utcOffset;
        }

        public bool IsNoProjectInDB()
        {
            return m_projectCollection.IsProjectListEmpty();
        }

        public bool IsValidProjectID(int projectID)
        {
            // Only positive IDs pass, which excludes both sentinels and zero.
            return (projectID > 0);
        }

        public bool LoadProject(string projectName)
        {
            // Find the ID of the project name
            DataRow[] foundRows;
            // Looks the name up in the cached list through the shared instance; single quotes are
            // doubled for the filter syntax, so Well 'A' becomes Well ''A''.
            foundRows = m_projectController.GetProjectList().Select("project_name = '" + projectName.Replace("'", "''") + "'");
            
            // Only load the project if it exists
            if(foundRows.Length > 0)
            {
                int projIdToLoad = 0; 
                // If the ID can't be parsed, 0 is passed on.
                int.TryParse(foundRows[0].ItemArray[0].ToString(), out projIdToLoad);
                return LoadProject(projIdToLoad);
            }

            return false;
        }

        /// <summary>
        /// Loads into CurrentProject, mirrors it into TempProject and then loads its locations;
        /// only positive IDs are remembered as the last project. Returns false with nothing else
        /// changed when the database has no such project.
        /// </summary>
        public bool LoadProject(int projectID)
        {
            if (!m_projectCollection.LoadProject(this.CurrentProject, projectID))
            {
                return false;
            }
            
            TempProject.CopyValueFrom(this.CurrentProject);

            LocationController.GetInstance().LoadLocationList(projectID);

            if (IsValidProjectID(projectID))
            {
                ApplicationController.GetInstance().UpdateLastProjectID(projectID);
            }

            return true;
        }

        
        public bool ProjectNameUsed(string strProjectName)
        {
            return m_projectCollection.ProjectNameUsed(strProjectName);
        }

        /// <summary>
        /// The name check runs before anything changes, so a taken name raises CustomBLException
        /// and nothing is saved; otherwise the database is written before the cached list.
        /// </summary>
        public bool RenameProject(string strProjectName)
        {
            try
            {
                if (ProjectNameUsed(strProjectName))
                {
                    throw new CustomBLException(AppStrings.appMsgProjectNameUsed);
                }

                if (this.CurrentProject.ProjectName != strProjectName)
                {
                    this.CurrentProject.ProjectName = strProjectName;
                    m_projectCollection.SaveExistingProject(this.CurrentProject);
                    m_projectCollection.RenameProjectInProjectList(this.CurrentProject);
                }

                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Branches on CurrentProject's ID. Empty (-2) saves nothing and returns false. New (-1)
        /// writes TempProject, which receives its database ID, puts it at the top of the list and
        /// reloads it so both objects hold the stored values. Otherwise TempProject's folder is
        /// checked or created, and its values are copied into CurrentProject and written; a folder
        /// that can't be created returns false without saving.
        /// </summary>
        public bool Save()
        {
            if (this.IsEmptyProject(this.CurrentProject.ProjectID))
            {
                return false;
            }
            else if (this.IsNewProject(this.CurrentProject.ProjectID))
            {
                m_projectCollection.SaveNewProject(TempProject);
                m_projectCollection.AddNewProject(TempProject);
                this.CurrentProject.CopyValueFrom(TempProject);
                // Reloading also loads the locations and records the new ID as the last project.
                this.LoadProject(this.CurrentProject.ProjectID);
                this.TempProject.CopyValueFrom(CurrentProject);

            }
            else
            {
                if (CurrentProject != TempProject)
                {
                    if (!CheckAndCreateFolderByFolderName(TempProject.ProjectFolder))
                    {
                        return false;
                    }

                    this.CurrentProject.CopyValueFrom(TempProject);
                    m_projectCollection.SaveExistingProject(this.CurrentProject);
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a semicolon-joined list in the order DAT, MON, CSV, NITG, XLSX; DAT appears only
        /// when a license exists and enables it. Example: DAT, MON and XLSX selected without that
        /// license give 'MON;XLSX'.
        /// </summary>
        public string SelectedExportFileTypes()
        {
            string fileName = string.Empty;

           
            if (TempProject.ExportDAT)
            {
                if (ApplicationController.License?.EnableDatFileExport ?? false)
                {
                    fileName += "DAT;";
                }
                
            }
            
            if (TempProject.ExportMON)
            {
                fileName += "MON;";
            }

            if (TempProject.ExportCSV)
            {
                fileName += "CSV;";
            }

            if (TempProject.ExportNITG)
            {
                fileName += "NITG;";
            }

            if (TempProject.ExportXLSX)
            {
                fileName += "XLSX;";
            }
            

            // Removes the final separator; an empty result stays empty.
            if (fileName.Length > 0 && fileName.Substring(fileName.Length - 1, 1).Equals(";"))
            {
                fileName = fileName.Substring(0, fileName.Length - 1);
            }

            return fileName;

        }
        
        public bool SelectProjectFolderByUser()
        {
            bool bReturn = false;

            // Opens a modal folder picker at the default folder; only OK changes
            // CurrentProject.ProjectFolder.
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog { ShowNewFolderButton = true, SelectedPath = defaultFolder })
            {
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    CurrentProject.ProjectFolder = folderBrowserDialog.SelectedPath;
                    bReturn = true;
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Format IDs: 0 adds the location name, 1 the current local time as yyMMddHHmmss, 2 the
        /// serial number and 3 the compensation status text; any other ID adds nothing.
        /// </summary>
        private string AppendFileName(string fileName, int fileNameFormatID, string locationName, string serialNumber, bool CompStatus)
        { 
            switch (fileNameFormatID)
            {
                case 0:
                    fileName = fileName + locationName;
                    fileName = fileName + "_";
                    break;
                case 1:
                    fileName = fileName + DateTime.Now.ToString("yyMMddHHmmss");
                    fileName = fileName + "_";
                    break;
                case 2:
                    fileName = fileName + serialNumber;
                    fileName = fileName + "_";
                    break;
                case 3:
                    if(CompStatus)
                        fileName = fileName + CompStatusForFilename(AppStrings.appBuildLogCompensated);
                    else
                        fileName = fileName + CompStatusForFilename(AppStrings.appBuildLogUncompensated);
                    fileName = fileName + "_";
                    break;
            }

            return fileName;
        }

        /// <summary>
        /// Strips '*' and ':', trims, then turns spaces into underscores, so ' Not compensated: '
        /// becomes 'Not_compensated'.
        /// </summary>
        private string CompStatusForFilename(string CompStat)
        {
            CompStat = CompStat.Replace("*", "");
            CompStat = CompStat.Replace(":", "");
            CompStat = CompStat.Trim();
            CompStat = CompStat.Replace(" ", "_");

            return CompStat;
        }

        /// <summary>
        /// Uses the zone's daylight rules for the current year. While daylight saving is active,
        /// summer time is the local clock and winter time is the clock minus the delta; otherwise
        /// winter time is the local clock and summer time adds the delta. With a one-hour delta at
        /// 14:00 outside daylight saving, winter is 14:00 and summer 15:00.
        /// </summary>
        private static void GetSummerAndWinterTime(out DateTime winterTime, out DateTime summerTime, out DateTime systemTime)
        {
            TimeZone localZone = TimeZone.CurrentTimeZone;
            systemTime = DateTime.Now;
            int year = systemTime.Year;
            System.Globalization.DaylightTime daylight = localZone.GetDaylightChanges(year);
            if (localZone.IsDaylightSavingTime(systemTime))
            {
                winterTime = systemTime - daylight.Delta;
                summerTime = systemTime;
                return;
            }

            winterTime = systemTime;
            summerTime = systemTime + daylight.Delta;
            return;
        }

        private static DateTime GetSummerTime()
        {
            DateTime winterTime, summerTime, systemTime;
            GetSummerAndWinterTime(out winterTime, out summerTime, out systemTime);
            return summerTime;
        }

        private static DateTime GetWinterTime()
        {
            DateTime winterTime, summerTime, systemTime;
            GetSummerAndWinterTime(out winterTime, out summerTime, out systemTime);

            return winterTime;
        }

        /// <summary>
        /// Same computation as the instance method, but takes the time type as an argument.
        /// </summary>
        public static double GetUtcOffsetFromProjectTime(ProjectTimeType projectTimeType)
        {
            double utcOffset;
            DateTime winterTime, summerTime, systemTime;

            GetSummerAndWinterTime(out winterTime, out summerTime, out systemTime);
            DateTime utc = systemTime.ToUniversalTime();

            switch (projectTimeType)
            {
                case ProjectTimeType.SystemTime:
                    utcOffset = systemTime.Subtract(utc).TotalHours;
                    break;
                case ProjectTimeType.UTC:
                    utcOffset = 0;
                    break;
                case ProjectTimeType.WinterTime:
                    utcOffset = winterTime.Subtract(utc).TotalHours;
                    break;
                case ProjectTimeType.SummerTime:
                    utcOffset = summerTime.Subtract(utc).TotalHours;
                    break;
                default:
                    utcOffset = 0;
                    break; ;
            }

            return utcOffset;
        }

        /// <summary>
        /// Puts the project back into the no-project state with the default folder and default
        /// settings.
        /// </summary>
        private bool InitEmptyProject(Project project)
        {
            project.ProjectID = EMPTYPROJECT;
            project.ProjectFolder = this.defaultFolder;
            InitilizeOtherPartOfValuesForProject(project);
            return true;
        }

        /// <summary>
        /// Defaults shared by empty and new projects: winter time, the default datum, file names
        /// built as location_timestamp_serial, DAT and MON export on, five XLSX columns and manual
        /// merging.
        /// </summary>
        private void InitilizeOtherPartOfValuesForProject(Project project)
        {
            project.ProjectTimeType = ProjectTimeType.WinterTime;
            project.VerticalReferenceDatum = new VerticalReferenceDatum(VerticalReferenceDatumController.GetInstance().AllVerticalReferenceDatum[Project.DefaultVerticalReferenceDatumID]);
            project.FileNameFormatID1 = 0;
            project.FileNameFormatID2 = 1;
            project.FileNameFormatID3 = 2;
            project.ExportOnDownload = false;
            project.ExportDAT = true;
            project.ExportMON = true;
            project.ExportNITG = false;
            project.ExportCSV = false;
            project.ExportXLSX = false;

            project.AddExportXlsxColumn(XlsxExportColumn.TimeStamp);
            project.AddExportXlsxColumn(XlsxExportColumn.Pressure);
            project.AddExportXlsxColumn(XlsxExportColumn.Temperature);
            project.AddExportXlsxColumn(XlsxExportColumn.Conductivity);
            project.AddExportXlsxColumn(XlsxExportColumn.WaterLevel);


            project.MergeTimeSeriesOption = MergeTimeSeries.Manual;
        }

        private bool InitNewProject(Project project, string strProjectName)
        {
            project.ProjectName = strProjectName;
            // The ID stays -1 until Save stores the project and receives the real one.
            project.ProjectID = NEWPROJECT;
            project.ProjectFolder = CurrentProject.ProjectFolder;
            InitilizeOtherPartOfValuesForProject(project);
            return true;
        }

        private bool IsEmptyProject(int nProjectID)
        {
            if (nProjectID == EMPTYPROJECT)
            {
                return true;
            }
            return false;
        }

        private bool IsNewProject(int nProjectID)
        {
            if (nProjectID == NEWPROJECT)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each DiverHub setter changes CurrentProject first and then writes only that field for
        /// its ID; TempProject isn't updated.
        /// </summary>
        public void SaveDiverHubProjectName(String projectName)
        {
            CurrentProject.DiverHubProject = projectName;
            m_projectCollection.SaveDiverHubProjectName(CurrentProject);
        }

        public void SaveDiverHubProjectUid(String diverHubUid)
        {
            CurrentProject.DiverHubUid = diverHubUid;
            m_projectCollection.SaveDiverHubProjectUid(CurrentProject);
        }

        /// <summary>
        /// The FTP password is stored as given, without the data protection used for the main
        /// password.
        /// </summary>
        public void SaveDiverHubFtpCredentials(String ftpUsername, String ftpPassword)
        {
            CurrentProject.DiverHubFtpUsername = ftpUsername;
            CurrentProject.DiverHubFtpPassword = ftpPassword;
            m_projectCollection.SaveDiverHubFtpCredentials(CurrentProject);
        }

        public void SaveDiverHubUsernamePassword(String username, String password)
        {
            // DPAPI ties the result to the current Windows user and the fixed entropy;
            // GetDiverHubPassword reverses it.
            byte[] enc = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), m_entropy, DataProtectionScope.CurrentUser);

            CurrentProject.DiverHubPassword = enc;
            CurrentProject.DiverHubUsername = username;
            m_projectCollection.SaveDiverHubUsernamePassword(CurrentProject);
        }

        /// <summary>
        /// Expects the first 20 characters to be the base64 salt, which decodes to at most 15
        /// bytes, and the rest to be base64 ciphertext. Spaces are turned back into '+', since form
        /// or URL decoding can turn '+' into a space. Null or empty input returns an empty string.
        /// </summary>
        public String Decrypt(String cipherText)
        {
            if (String.IsNullOrEmpty(cipherText))
            {
                return String.Empty;
            }

            byte[] cipherBytes = Convert.FromBase64String(cipherText.Substring(0, 20));
            cipherText = cipherText.Substring(20).Replace(" ", "+");
            byte[] fullCipher = Convert.FromBase64String(cipherText);

            String SSKey = "<DECRYPT_KEY_PLACEHOLDER>";

            using (Aes encryptor = Aes.Create())
            {

                // The 32-byte key and then the 16-byte IV are both drawn from one derivation over
                // the fixed passphrase and the salt, so whoever encrypts must derive them in the
                // same order.
                var pdb = new Rfc2898DeriveBytes(SSKey, cipherBytes);
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(fullCipher, 0, fullCipher.Length);
                        cs.Close();
                    }
                    // The plaintext is decoded as UTF-16.
                    cipherText = Encoding.Unicode.GetString(ms.ToArray());
                }
            }

            return cipherText;
        }
    }
}
