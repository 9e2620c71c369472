/*
 * Brings logger data files from two kinds of field device into the project: a handheld reached
 * over ActiveSync/RAPI, and removable drives labelled DIVER-MATE. The usual order of calls is
 * CopyFiles, then ImportDATFilesToDatabase, then BuildImportLog. CopyFiles stages the device files
 * in a SychData folder and records each one in m_fieldDeviceFiles. ImportDATFilesToDatabase reads
 * each staged file, moves it into the project's DAT folder and can delete the source.
 * BuildImportLog reports the outcome and clears the shared lists. For the handheld,
 * TimeSeriesSychController restores the device's project folder list from XML, which decides which
 * files to copy. For the drive, info.txt index files are rewritten afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using CsvHelper;
using Microsoft.Win32;
using NLog;
using OpenNETCF.Desktop.Communication;

namespace DiverOffice.BL
{
    /// <summary>
    /// Process-wide singleton reached through GetInstance; it holds the staged-file list and the
    /// import result lists between CopyFiles, ImportDATFilesToDatabase and BuildImportLog.
    /// </summary>
    public class SychronizeDataController : IDisposable
    {
        /// <summary>
        /// Created lazily by GetInstance and cleared by Dispose, so the next GetInstance after
        /// disposal builds a fresh controller and re-registers the ActiveSync handlers.
        /// </summary>
        private static SychronizeDataController
            m_sychronizeDataController = null;

        /// <summary>
        /// Registry key under HKLM whose absence sets NoActiveSync in the constructor.
        /// </summary>
        private const string ACTIVESYNCKEY =
            "Software\\microsoft\\windows\\currentversion\\app paths\\ceappmgr.exe";
        private const string DAT = "DAT";

        private const string DIVERMATE = "DIVER-MATE";
        private const string DPEXEFILENAME = "DiverPocket.exe";
        /// <summary>
        /// The leading backslash makes this a path at the root of the handheld; it has to be
        /// trimmed before it is combined with a PC folder.
        /// </summary>
        private const string ExtraFileName = "\\DPInstalledPath.txt";

        private static readonly NLog.Logger nLogger = LogManager.GetCurrentClassLogger();

        [DllImport("kernel32", EntryPoint = "LoadLibrary", SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// Stays null when NoActiveSync is true, so every handheld branch relies on ActiveSync
        /// having been found at construction.
        /// </summary>
        private readonly RAPI m_openRAPI;

        /// <summary>
        /// Default handheld install folder; CopyFiles resets it on each call and may replace it
        /// with the folder read from DPInstalledPath.txt.
        /// </summary>
        private string DPEXEFOLDERNAME = @"\Program Files\DiverPocket";

        /// <summary>
        /// Set by CopyFiles and read later by the import and DiverMate upkeep steps, so those steps
        /// act on the device type of the last copy.
        /// </summary>
        private FieldDeviceType m_currentConnectedDeviceType;
        /// <summary>
        /// Staged files from the last copy; its DestPath is SychData, and each entry keeps the
        /// source folder and the file name.
        /// </summary>
        private FieldFileCollection m_fieldDeviceFiles;
        protected SychronizeDataController()
        {
            try
            {
                // CheckLibrary returns true when rapi.dll cannot be loaded, so ActiveSync counts
                // as missing if the registry key is absent or the library fails to load.
                if (
                    (Registry.LocalMachine.OpenSubKey(ACTIVESYNCKEY) == null)
                    || CheckLibrary("rapi.dll"))
                {
                    NoActiveSync = true;
                }

                // All copied files land in the SychData subfolder of the project folder, which is
                // created here if needed.
                DestPath = Path.Combine(
                    Utility.GetFolder("ProjectFolder"), "SychData");
                Devices = new FieldDeviceCollection();
                m_fieldDeviceFiles = new FieldFileCollection
                {
                    DestPath = DestPath
                };

                if (!Directory.Exists(DestPath))
                {
                    Directory.CreateDirectory(DestPath);
                }

                // A handheld that is already connected is added now; later connects and
                // disconnects reach the device list through the two ActiveSync handlers.
                if (!NoActiveSync)
                {
                    m_openRAPI = new RAPI();
                    if (m_openRAPI.DevicePresent)
                    {
                        Devices.AddFieldDeviceForDiverPocket();
                    }

                    m_openRAPI.ActiveSync.Active += ActiveSync_Active;
                    m_openRAPI.ActiveSync.Disconnect += ActiveSync_Disconnect;
                }
            }
            catch (DataBLException ex)
            {

                throw ex;
            }

        }
        public string DestPath { get; } = string.Empty;

        public FieldDeviceCollection Devices { get; private set; }
        /// <summary>
        /// Set to false at the start of CopyFiles and recomputed in BuildImportLog before the
        /// per-import state is cleared.
        /// </summary>
        public bool HasDataImported { get; private set; }
        /// <summary>
        /// These three lists collect per-file results during ImportDATFilesToDatabase and feed
        /// BuildImportLog, which then empties them.
        /// </summary>
        private List<string> m_imported = new List<string>();
        private List<string> m_notImported = new List<string>();
        private List<string> m_deletedAfterImport = new List<string>();
        public bool InProcess { get; set; }

        /// <summary>
        /// Fixed at construction; true means no RAPI object exists, so handheld operations cannot
        /// run.
        /// </summary>
        public bool NoActiveSync { get; }
        public bool UserCancel { get; set; }
        public bool DeleteDeviceFiles { get; set; }

        /// <summary>
        /// Disposes the shared instance so that the next GetInstance call creates a new one.
        /// </summary>
        public static void DisposeInstanceIfExists()
        {
            if (m_sychronizeDataController != null)
            {
                m_sychronizeDataController.Dispose();
                m_sychronizeDataController = null;
            }
        }

        public static SychronizeDataController GetInstance()
        {
            if (m_sychronizeDataController == null)
            {
                m_sychronizeDataController = new SychronizeDataController();
            }

            return m_sychronizeDataController;
        }

        /// <summary>
        /// Returns the file's lines joined with no separators, or an empty string if the file does
        /// not exist; CopyFiles uses it to read a single-line folder path.
        /// </summary>
        public static string ReadFiles(string fileName)
        {
            {
                var content = string.Empty;
                if (File.Exists(fileName))
                {
                    var objReader = File.OpenText(fileName);
                    string strLine;
                    while ((strLine = objReader.ReadLine()) != null)
                    {
                        content += strLine;
                    }

                    objReader.Close();
                }

                return content;
            }
        }

        /// <summary>
        /// Copies data files from the selected device into SychData and rebuilds
        /// m_fieldDeviceFiles; the progress bar is reset before and after. Any failure is logged
        /// and rethrown as FieldDeviceException.
        /// </summary>
        public void CopyFiles()
        {
            try
            {
                var deviceIndex = 0;

                // The selected device's index comes back through the out parameter and is then
                // used to index Devices.
                Devices.GetSelectFieldDevice(out deviceIndex);
                m_fieldDeviceFiles.Clear();
                HasDataImported = false;

                OnFieldDeviceProgressBar(string.Empty, 0);

                var device = Devices[deviceIndex];
                m_currentConnectedDeviceType = device.Type;
                if (device.Type == FieldDeviceType.DiverPocket)
                {
                    nLogger.Info("Getting DAT files from Diver-Pocket");

                    // Check if Diver-Pocket is connected                               
                    m_openRAPI.Connect(true);

                    var deviceFileExists = false;

                    // Reset on every call so that a folder found on an earlier handheld does not
                    // carry over to the next one.
                    DPEXEFOLDERNAME = @"\Program Files\DiverPocket";

                    deviceFileExists = DoesFileExistOnDiverPocket(
                        Path.Combine(DPEXEFOLDERNAME, DPEXEFILENAME));

                    // If the program is not in the default folder, the device root may hold
                    // DPInstalledPath.txt naming the install folder. It is copied and read, and
                    // the folder is used only if the executable exists there.
                    if (!deviceFileExists && DoesFileExistOnDiverPocket(ExtraFileName))
                    {
                        // TrimStart is needed because Path.Combine returns the second argument
                        // unchanged when it starts with a backslash, which would drop DestPath.
                        m_openRAPI.CopyFileFromDevice(Path.Combine(DestPath, ExtraFileName.TrimStart('\\')), ExtraFileName, true);
                        var path = ReadFiles(Path.Combine(DestPath, ExtraFileName.TrimStart('\\')));
                        deviceFileExists = DoesFileExistOnDiverPocket(Path.Combine(path, DPEXEFILENAME));
                        if (deviceFileExists)
                        {
                            DPEXEFOLDERNAME = path;
                        }
                    }

                    // Files are copied only if the program folder and its ProjectSettings.xml are
                    // both found; otherwise nothing is staged and no error is raised.
                    if (deviceFileExists)
                    {
                        var fileName = TimeSeriesSychController.GetInstance().ProjectSettingsFileName;

                        // Check if ProjectSettings.xml exists in Diver-Pocket
                        if (DoesFileExistOnDiverPocket(Path.Combine(DPEXEFOLDERNAME, fileName)))
                        {
                            // Copy ProjectSettings.xml from Pocket-PC to PC's SychData
                            m_openRAPI.CopyFileFromDevice(
                                Path.Combine(DestPath, fileName),
                                Path.Combine(DPEXEFOLDERNAME, fileName), true);
                            // Points TimeSeriesSychController at the local copy before
                            // RestoreFromFile, so ProjectFoldersList comes from the device's
                            // settings file and CopyFileFromDiverPocket works from that list.
                            TimeSeriesSychController.GetInstance().FullFileName =
                                Path.Combine(DestPath, fileName);
                            TimeSeriesSychController.GetInstance().RestoreFromFile();

                            CopyFileFromDiverPocket();
                        }
                    }
                }
                else
                {
                    nLogger.Info("Getting DAT files from Diver-Mate");
                    // For a drive device, DriveName is the root folder that is searched for data
                    // files.
                    CopyFilesFromDiverMate(device.DriveName);
                }

                OnFieldDeviceProgressBar(string.Empty, 0);
            }
            catch (Exception ex)
            {
                nLogger.Error(ex, "CopyFiles()");
                throw new FieldDeviceException(ex.Message, ex);
            }
        }

        public event EventHandler ApplicationDoEvent;
        public event EventHandler FieldDeviceChanged;
        public event DelegateProgressBar FieldDeviceProgressBar;

        /// <summary>
        /// Unhooks the ActiveSync handlers before disposing RAPI, drops the collections and clears
        /// the static instance so that GetInstance will build a new controller.
        /// </summary>
        public void Dispose()
        {
            if (m_openRAPI != null)
            {
                m_openRAPI.ActiveSync.Active -= ActiveSync_Active;
                m_openRAPI.ActiveSync.Disconnect -= ActiveSync_Disconnect;
                m_openRAPI.Dispose();
            }

            Devices = null;
            m_fieldDeviceFiles = null;
            m_sychronizeDataController = null;

            m_imported.Clear();
            m_notImported.Clear();
            m_deletedAfterImport.Clear();
        }

        /// <summary>
        /// Maps a staged file name to its device source path through m_fieldDeviceFiles, then looks
        /// that path up among the DATFile entries restored from ProjectSettings.xml. Returns null
        /// if either lookup fails.
        /// </summary>
        public DATFile GetDATFileWithFileName(string fileName)
        {
            var fieldFile = m_fieldDeviceFiles.FindFieldFile(fileName);

            if (fieldFile == null)
            {
                return null;
            }

            var sourceName = fieldFile.FullNameOfSource;
            return TimeSeriesSychController.GetInstance().FindDATFile(sourceName);
        }

        /// <summary>
        /// Builds the summary counts and detailed lists for imported, not imported and deleted
        /// files. It then recomputes HasDataImported and clears all per-import state, so a second
        /// call without a new import gives an empty log.
        /// </summary>
        public StringBuilder BuildImportLog()
        {
            var importLog = new StringBuilder();

            //Summary section
            {
                LogBuilder.AddSummarySectionTitleToLog(ref importLog);

                LogBuilder.AddSummaryLineToLog(AppStrings.appImportManualMeasurementLogImported, m_imported.Count, " " + AppStrings.appFiles, ref importLog);
                LogBuilder.AddSummaryLineToLog(AppStrings.appImportManualMeasurementLogNotImported, m_notImported.Count, " " + AppStrings.appFiles, ref importLog);
                LogBuilder.AddSummaryLineToLog(AppStrings.appImportFieldDeviceLogDeleted, m_deletedAfterImport.Count, " " + AppStrings.appFiles, ref importLog);
            }

            LogBuilder.AddDetailsSectionTitleToLog(ref importLog);
            LogBuilder.AddSummaryLineToLog(AppStrings.appMsgSychSuccess, m_imported.Count, " " + AppStrings.appFiles, ref importLog);
            LogBuilder.AddItemsListToLog(m_imported, ref importLog);

            LogBuilder.AddSummaryLineToLog(AppStrings.appMsgSychUnSuccess, m_notImported.Count, " " + AppStrings.appFiles, ref importLog);
            LogBuilder.AddItemsListToLog(m_notImported, ref importLog);

            LogBuilder.AddSummaryLineToLog(AppStrings.appMsgDeviceFileDeleted, m_deletedAfterImport.Count, " " + AppStrings.appFiles, ref importLog);
            LogBuilder.AddItemsListToLog(m_deletedAfterImport, ref importLog);

            // Must run before ClearAfterReceive, because ExistsDataImported reads the flags of the
            // staged files that are about to be cleared.
            HasDataImported = ExistsDataImported();
            ClearAfterReceive();

            return importLog;
        }

        /// <summary>
        /// Imports each staged file in turn. One file's failure is logged and recorded without
        /// stopping the loop, and the DiverMate folders and info.txt files are updated at the end.
        /// </summary>
        public void ImportDATFilesToDatabase()
        {
            try
            {
                var length = m_fieldDeviceFiles.Length;

                OnFieldDeviceProgressBar(string.Empty, 0);
                OnApplicationDoEvent(new EventArgs());

                for (var i = 0; i < length; i++)
                {
                    var fieldFile = m_fieldDeviceFiles[i];

                    var fileName = Path.Combine(fieldFile.DestPath, fieldFile.DestName);

                    // On cancel, DiverMate upkeep still runs for the files handled so far, but the
                    // final 100% progress and DoEvent are skipped.
                    if (UserCancel)
                    {
                        UpdateFoldersAndInfoTxtOnDM421();
                        return;
                    }

                    try
                    {
                        // Integer percentage of files started; for three files it reports 33, 66
                        // and 100.
                        OnFieldDeviceProgressBar(fieldFile.SourceName, (i + 1) * 100 / length);
                        OnApplicationDoEvent(new EventArgs());

                        var rsFlightCorrupted = string.Empty;
                        var rsBadValue = string.Empty;
                        ImportDATFile(fileName, out rsFlightCorrupted, out rsBadValue);

                        fieldFile.CorruptedReport = rsFlightCorrupted;
                        fieldFile.QAQCReport = rsBadValue;

                        // A non-empty corruption report counts as a failed import. The staged file
                        // is still moved out of SychData, and the device source is kept.
                        if (!rsFlightCorrupted.Equals(string.Empty))
                        {
                            m_notImported.Add(fieldFile.SourceName + "\r\n     - " + fieldFile.CorruptedReport);

                            MoveDatFileFromSynchToProjectFolder(fieldFile);
                            continue;
                        }
                        else
                        {
                            // Set before the delete and move, so a later exception in this
                            // iteration does not also add the file to the not-imported list.
                            m_fieldDeviceFiles[i].IsImportedSuccessfully = true;

                            m_imported.Add(string.IsNullOrEmpty(fieldFile.QAQCReport)
                                ? fieldFile.SourceName : fieldFile.SourceName + fieldFile.QAQCReport);

                            // The source is removed from the drive directly, or through RAPI on
                            // the handheld, and recorded for the log.
                            if (DeleteDeviceFiles)
                            {
                                var fullNameOfSource = Path.Combine(fieldFile.SourcePath, fieldFile.DestName);

                                if (m_currentConnectedDeviceType == FieldDeviceType.DiverMate)
                                {
                                    File.Delete(fullNameOfSource);
                                }
                                else
                                {
                                    m_openRAPI.DeleteDeviceFile(fullNameOfSource);
                                }

                                m_fieldDeviceFiles[i].IsSourceDeleted = true;
                                m_deletedAfterImport.Add(Path.Combine(fieldFile.SourcePath, fieldFile.SourceName));
                            }

                            MoveDatFileFromSynchToProjectFolder(fieldFile);
                        }
                    }
                    catch (Exception ex)
                    {
                        nLogger.Error(ex, "Error importing DAT file from Field Device");
                        // Files that already imported stay out of the failure list even when the
                        // source delete or the move throws afterwards.
                        if (!fieldFile.IsImportedSuccessfully)
                            m_notImported.Add(fieldFile.SourceName + "\r\n     - " + ex.Message);
                    }
                }

                // DiverMate only: removes emptied dated folders when deletion is on, then rewrites
                // the info.txt index files.
                UpdateFoldersAndInfoTxtOnDM421();

                OnFieldDeviceProgressBar(string.Empty, 100);
                OnApplicationDoEvent(new EventArgs());
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Does nothing for the handheld; for a drive device it cleans folders first, so the
        /// rewritten root info.txt lists only the folders that remain.
        /// </summary>
        private void UpdateFoldersAndInfoTxtOnDM421()
        {
            if (m_currentConnectedDeviceType == FieldDeviceType.DiverMate)
            {
                if (DeleteDeviceFiles)
                {
                    DeleteFoldersOnDiverMate();
                }

                UpdateInfoTxtFilesOnDiverMate();
            }
        }

        /// <summary>
        /// Moves a staged file into the project export folder's DAT subfolder. The folder path is
        /// the export folder name with "DAT" appended directly, without a separator.
        /// </summary>
        private static void MoveDatFileFromSynchToProjectFolder(FieldFile fieldFile)
        {
            var source = Path.Combine(fieldFile.DestPath, fieldFile.DestName);

            var projectFolderDatPath = ProjectController.Instance.GetExportFolderName() + DAT;
            var target = Path.Combine(projectFolderDatPath, fieldFile.DestName);

            if (!Directory.Exists(projectFolderDatPath))
            {
                Directory.CreateDirectory(projectFolderDatPath);
            }

            // If a file with that name is already in the project, the existing one is kept and the
            // staged copy is deleted.
            if (File.Exists(target))
            {
                File.Delete(source);
            }
            else
            {
                File.Move(source, target);
            }
        }

        /// <summary>
        /// Lists ready removable drives whose volume label, in upper case, equals DIVER-MATE. The
        /// DiverMate entries in Devices are rebuilt, and FieldDeviceChanged is raised, only when
        /// the count changed.
        /// </summary>
        public List<DriveInfo> RefreshDriveInfo()
        {
            var drives = DriveInfo.GetDrives();
            var diverMateDrives = new List<DriveInfo>();
            foreach (var drive in drives)
            {
                if (drive.DriveType != DriveType.CDRom &&
                    (drive.DriveType == DriveType.Removable && drive.IsReady && drive.VolumeLabel.ToUpper() == DIVERMATE))
                {
                    diverMateDrives.Add(drive);
                }
            }

            // Only the counts are compared, so swapping one DiverMate drive for another with no
            // change in number leaves Devices as it is.
            if (DoesDiverMateListChanged(diverMateDrives))
            {
                GetInstance().Devices.RemoveAllFieldDeviceForDiverMate();
                AddDevicesForDM(diverMateDrives);
                OnFieldDeviceChanged(new EventArgs());
            }
            return diverMateDrives;
        }

        /// <summary>
        /// Rewrites the root info.txt and each dated folder's info.txt on the given drive, without
        /// needing a selected device.
        /// </summary>
        public void UpdateDiverMateInfo(string driveName)
        {
            IEnumerable<string> dataDirs_YyyyMmDd = GetDiverMateDataDirs(driveName);
            CreateAndWriteInfoTxtRoot(driveName, dataDirs_YyyyMmDd);
            CreateAndWriteInfoTxtDataFolders(dataDirs_YyyyMmDd);
        }

        protected void OnApplicationDoEvent(EventArgs e)
        {
            ApplicationDoEvent?.Invoke(this, e);
        }

        protected void OnFieldDeviceChanged(EventArgs e)
        {
            FieldDeviceChanged?.Invoke(this, e);
        }

        protected void OnFieldDeviceProgressBar(string message, int percentage)
        {
            if (FieldDeviceProgressBar != null)
            {
                var e = new EventArgsProgressBar(message, percentage);
                FieldDeviceProgressBar(e);
            }
        }

        /// <summary>
        /// Returns true when the library cannot be loaded, that is when LoadLibrary gives a null
        /// handle.
        /// </summary>
        private static bool CheckLibrary(string fileName)
        {
            return LoadLibrary(fileName) == IntPtr.Zero;
        }

        /// <summary>
        /// RAPI callbacks keep the handheld entry in Devices in step with the connection and notify
        /// listeners through FieldDeviceChanged.
        /// </summary>
        private void ActiveSync_Active()
        {
            Devices.AddFieldDeviceForDiverPocket();
            OnFieldDeviceChanged(new EventArgs());
        }
        private void ActiveSync_Disconnect()
        {
            Devices.RemoveFieldDeviceForDiverPocket();
            OnFieldDeviceChanged(new EventArgs());
        }
        /// <summary>
        /// Adds one DiverMate device per drive, using the drive root such as "E:\" as its
        /// DriveName.
        /// </summary>
        private void AddDevicesForDM(List<DriveInfo> diverMateDrives)
        {
            foreach (var drive in diverMateDrives)
            {
                var rootDirectory = drive.RootDirectory.ToString();
                var volumeLabel = drive.VolumeLabel;
                GetInstance().Devices.AddFieldDeviceForDiverMate(rootDirectory, volumeLabel);
            }
        }

        /// <summary>
        /// Also empties the shared TimeSeriesSychController folder list, so a later handheld lookup
        /// through FindDATFile finds nothing until ProjectSettings.xml is restored again.
        /// </summary>
        private void ClearAfterReceive()
        {
            m_fieldDeviceFiles.Clear();
            m_deletedAfterImport.Clear();
            m_imported.Clear();
            m_notImported.Clear();
            TimeSeriesSychController.GetInstance().ProjectFoldersList.Clear();
        }

        /// <summary>
        /// Copies every file listed in the restored ProjectFoldersList from the handheld into
        /// SychData. Files missing on the device are skipped, and cancel stops the copy at once.
        /// </summary>
        private void CopyFileFromDiverPocket()
        {
            var timeSeriesSychController = TimeSeriesSychController.GetInstance();
            var destPath = DestPath;
            var lengthFoldersList = timeSeriesSychController.ProjectFoldersList.Length;
            for (var c = 0; c < lengthFoldersList; c++)
            {
                var fileOnSourceDevice = timeSeriesSychController.ProjectFoldersList[c];
                var lengthFileNames = fileOnSourceDevice.Length;
                OnFieldDeviceProgressBar(string.Empty, 0);
                for (var f = 0; f < lengthFileNames; f++)
                {
                    if (UserCancel)
                    {
                        return;
                    }

                    OnApplicationDoEvent(new EventArgs());
                    var fileName = (fileOnSourceDevice.m_fileNames[f] as DATFile).m_fileName;

                    // Splits the device path at its last backslash; "\Program
                    // Files\DiverPocket\A.DAT" gives "A.DAT" and "\Program Files\DiverPocket". A
                    // name without a backslash makes Substring throw.
                    var pos = fileName.LastIndexOf(@"\");
                    var destFileName = fileName.Substring(pos + 1);
                    var srcPath = fileName.Substring(0, pos);

                    var des = destPath + @"\" + destFileName;
                    // Progress restarts at zero for each project folder and counts files within
                    // that folder.
                    OnFieldDeviceProgressBar(string.Empty, (f + 1) * 100 / lengthFileNames);

                    if (m_openRAPI.DeviceFileExists(fileName))
                    {
                        m_openRAPI.CopyFileFromDevice(des, fileName, true);
                        m_fieldDeviceFiles.AddSourceFile(destFileName, srcPath);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the data files in the drive root and in its eight-digit dated subfolders,
        /// copies each into SychData with overwrite, and records its source folder.
        /// </summary>
        private void CopyFilesFromDiverMate(string driveName)
        {
            if (Directory.Exists(driveName))
            {
                var files = Directory.GetFiles(driveName, "*.dat").ToList();

                // The dated folders come from the selected device's drive, not from the driveName
                // argument.
                var diverMate2DataDirectories = GetDiverMateVolumeAndDataDirs().dataDirs_YyyyMmDd;
                foreach (var directory in diverMate2DataDirectories)
                {
                    files.AddRange(Directory.GetFiles(directory, "*.dat").ToList());
                }

                // With no files the loop body never runs, so the percentage division by total is
                // not reached.
                var total = files.Count;
                var fileNo = 0;
                foreach (var sourceFile in files)
                {
                    if (UserCancel)
                    {
                        break;
                    }

                    OnApplicationDoEvent(new EventArgs());
                    var fileName = Path.GetFileName(sourceFile);

                    var desFile = Path.Combine(DestPath, fileName);
                    // fileNo counts files started, so after a cancel the log line shows how many
                    // were copied out of the total.
                    OnFieldDeviceProgressBar(string.Empty, (fileNo++ + 1) * 100 / total);

                    File.Copy(sourceFile, desFile, true);
                    m_fieldDeviceFiles.AddSourceFile(fileName, Path.GetDirectoryName(sourceFile));
                }

                nLogger.Info($"Copied {fileNo} of {total} DAT files");
            }
        }

        /// <summary>
        /// For each staged file whose source folder still exists and is not the drive root, the
        /// folder is removed once no data file is left. Its info.txt and .tmp files are deleted
        /// first, and the folder itself only if it is then empty.
        /// </summary>
        private void DeleteFoldersOnDiverMate()
        {
            for (var i = 0; i < m_fieldDeviceFiles.Length; i++)
            {
                var fieldFile = m_fieldDeviceFiles[i];
                // After the first file of a folder removes it, the remaining files from that
                // folder are skipped here.
                if (!Directory.Exists(fieldFile.SourcePath))
                {
                    continue;
                }

                int index;
                Devices.GetSelectFieldDevice(out index);
                var fieldDevice = Devices[index];
                if (fieldFile.SourcePath != fieldDevice.DriveName)
                {
                    // A folder that still holds data files, for example ones not imported, is left
                    // untouched.
                    bool existsDatFile = Directory.GetFiles(fieldFile.SourcePath, "*.dat").Count() >= 1;

                    if (existsDatFile == false)
                    {
                        // Don't delete drive
                        var info_txt_file = Path.Combine(fieldFile.SourcePath, "info.txt");
                        try
                        {
                            if (File.Exists(info_txt_file))
                            {
                                File.Delete(info_txt_file);
                            }

                            //remove all tmp files in the folder
                            foreach (var tmp_file in Directory.GetFiles(fieldFile.SourcePath, "*.tmp"))
                            {
                                File.Delete(tmp_file);
                            }

                            if (Directory.GetFiles(fieldFile.SourcePath).Count() == 0)
                            {
                                Directory.Delete(fieldFile.SourcePath);
                            }
                        }
                        catch (Exception ex)
                        {
                            nLogger.Error(ex, "Cannot delete folder on Diver-Mate");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as UpdateDiverMateInfo, but for the drive of the selected device.
        /// </summary>
        private void UpdateInfoTxtFilesOnDiverMate()
        {
            var (root, dataDirs_YyyyMmDd) = GetDiverMateVolumeAndDataDirs();
            CreateAndWriteInfoTxtRoot(root, dataDirs_YyyyMmDd);
            CreateAndWriteInfoTxtDataFolders(dataDirs_YyyyMmDd);
        }

        /// <summary>
        /// Returns the selected device's drive root together with its dated data folders.
        /// </summary>
        private (string root, IEnumerable<string> dataDirs_YyyyMmDd) GetDiverMateVolumeAndDataDirs()
        {
            int index;
            Devices.GetSelectFieldDevice(out index);
            var fieldDevice = Devices[index];

            var dataDirs_YyyyMmDd = GetDiverMateDataDirs(fieldDevice.DriveName);

            return (fieldDevice.DriveName, dataDirs_YyyyMmDd);
        }

        /// <summary>
        /// Returns the subfolders whose full path matches the drive path, a separator and eight
        /// digits. The Where is deferred, so each enumeration of the result re-applies the filter
        /// to the listed paths.
        /// </summary>
        private static IEnumerable<string> GetDiverMateDataDirs(string driveName)
        {
            var subdirs = new List<string>(Directory.EnumerateDirectories(driveName));
            // The path is built into the pattern unescaped; for "E:\" the pattern text becomes
            // E:\\ followed by \d eight times, which matches a backslash and then eight digits.
            // The pattern is not anchored.
            var reDataDirName = new Regex(driveName + Path.DirectorySeparatorChar + @"\d\d\d\d\d\d\d\d");
            var dataDirs_YyyyMmDd = subdirs.Where(value => reDataDirName.IsMatch(value));
            return dataDirs_YyyyMmDd;
        }

        /// <summary>
        /// For each dated folder with an info.txt, keeps only the rows whose key matches a data
        /// file still present. The file is rewritten only when the checksum of those names differs
        /// from the one stored in its header.
        /// </summary>
        private static void CreateAndWriteInfoTxtDataFolders(IEnumerable<string> dataDirs_YyyyMmDd)
        {
            foreach (var dataDirPath in dataDirs_YyyyMmDd)
            {
                var pathInfoTxt = Path.Combine(dataDirPath, "info.txt");
                if (File.Exists(pathInfoTxt))
                {
                    var new_crc = 0;
                    var dataDir = new DirectoryInfo(dataDirPath);
                    IDictionary<string, string[]> infoTxt = new Dictionary<string, string[]>();

                    // Fills infoTxt with the data rows and returns the checksum from the header
                    // line.
                    var old_crc = ParseInfoTxt(infoTxt, pathInfoTxt);

                    var updatedInfoTxt = new List<string[]>();

                    foreach (var f in dataDir.EnumerateFiles("*.dat"))
                    {
                        // The dictionary uses the default case-sensitive comparer, so the file
                        // name must match the built key exactly, including ".DAT".
                        if (!infoTxt.TryGetValue(f.Name, out var infoTxtRow))
                        {
                            continue;
                        }

                        updatedInfoTxt.Add(infoTxtRow);
                        // The checksum is the plain sum of ASCII byte values of the kept names,
                        // not a true CRC; "AB" adds 65 + 66 = 131.
                        var bytes = Encoding.ASCII.GetBytes(f.Name);
                        new_crc += bytes.Select(x => (int)x).Sum();
                    }

                    if (new_crc != old_crc)
                    {
                        // The header is folder name, checksum as seven hex digits and count as
                        // three digits; 131 and 5 files give "0000083" and "005". The count covers
                        // all data files, including any without a row.
                        var headerOfInfoTxt = new[] {
                                dataDir.Name,
                                $"{new_crc:X7}",
                                $"{dataDir.EnumerateFiles("*.dat").Count():000}"
                            };
                        WriteInfoTxtToFile(dataDirPath, updatedInfoTxt, headerOfInfoTxt);
                    }
                }
            }
        }

        private static int ParseInfoTxt(IDictionary<string, string[]> infoTxt, string pathInfoTxt)
        {
            int crcTotalVA = 0;

            // The UTF-8 reader still detects a byte order mark, so files written as UTF-16 by
            // WriteInfoTxtToFile read correctly.
            using (var infoTxtStream = File.OpenRead(pathInfoTxt))
            using (var sr = new StreamReader(infoTxtStream, Encoding.UTF8))
            {
                var lineNo = 0;
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    try
                    {
                        if (lineNo == 0)
                        {
                            // If the hex parse fails, TryParse leaves the checksum 0.
                            int.TryParse(line.Split(',')[1], NumberStyles.HexNumber, null, out crcTotalVA);
                        }
                        else
                        {
                            // Rows keep the fields from index 1 on; the field before index 1 is
                            // not stored, so a rewritten file does not contain it.
                            var infoTxtRow = line.Split(',').SubArray(1, 5);
                            // Fields "ABC", "12  " and "X" give the key "ABC_12_X.DAT".
                            var key = infoTxtRow[0] + "_" + infoTxtRow[1].TrimEnd() + "_" + infoTxtRow[2] + ".DAT";
                            infoTxt.Add(key, infoTxtRow);
                        }
                    }
                    catch (Exception ex)
                    {
                        nLogger.Error(ex, "Error parsing info.txt");
                    }
                    ++lineNo;
                }
            }

            return crcTotalVA;
        }

        /// <summary>
        /// Writes the root info.txt listing dated folders newest first, each numbered from "000",
        /// under a header holding the name checksum and the folder count.
        /// </summary>
        private static void CreateAndWriteInfoTxtRoot(string rootDiverMate, IEnumerable<string> dataDirs)
        {
            var updatedInfoTxt = new List<string[]>();
            var fileNo = 0;
            var crc_16 = 0;

            // Despite the variable's name this sorts descending, so the eight-digit folder names
            // run from newest to oldest; 20230102 is listed as "000" before 20230101 as "001".
            var dataDirsOrderByAsc = dataDirs.OrderByDescending(x => x);
            foreach (var dataDirPath in dataDirsOrderByAsc)
            {
                var dataDir = new DirectoryInfo(dataDirPath);
                var bytes = Encoding.ASCII.GetBytes(dataDir.Name);
                crc_16 += bytes.Select(x => (int)x).Sum();
                string[] updatedInfoTxtLine = { $"{fileNo:000}", dataDir.Name };
                updatedInfoTxt.Add(updatedInfoTxtLine);
                ++fileNo;
            }

            // Seven hex digits of the summed name bytes, then the folder count padded to three
            // digits.
            string[] headerOfInfoTxt = { $"{crc_16:X7}", $"{dataDirs.Count():000}" };
            WriteInfoTxtToFile(rootDiverMate, updatedInfoTxt, headerOfInfoTxt);
        }

        /// <summary>
        /// Overwrites info.txt in dir as UTF-16 comma-separated text: one header record followed by
        /// one record per row.
        /// </summary>
        private static void WriteInfoTxtToFile(
            string dir,
            List<string[]> updatedInfoTxt,
            string[] headerOfInfoTxt)
        {
            // The quoting predicate compares its argument object with false, which never matches,
            // so fields are written without quotes.
            var csvConfig = new CsvHelper.Configuration.CsvConfiguration(CultureInfo.InvariantCulture)
            { ShouldQuote = args => args.Equals(false) };
            using (var streamWriter = new StreamWriter(Path.Combine(dir, "info.txt"), false, Encoding.Unicode))
            using (var csvWriter = new CsvWriter(streamWriter, csvConfig))
            {
                foreach (var field in headerOfInfoTxt)
                {
                    csvWriter.WriteField(field);
                }
                csvWriter.NextRecord();

                var lineNo = 0;
                foreach (var outputilne in updatedInfoTxt)
                {
                    foreach (var field in outputilne)
                    {
                        csvWriter.WriteField(field);
                    }
                    csvWriter.NextRecord();
                    ++lineNo;
                }
            }
        }

        /// <summary>
        /// True when the number of DiverMate entries in Devices differs from the number of drives
        /// found.
        /// </summary>
        private bool DoesDiverMateListChanged(List<DriveInfo> diverDrives)
        {
            var devices = GetInstance().Devices;
            var diverMateCount = 0;
            for (var i = 0; i < devices.Length; i++)
            {
                if (devices[i].Type == FieldDeviceType.DiverMate)
                {
                    diverMateCount++;
                }
            }

            var diverDriveCount = diverDrives.Count;
            if (diverMateCount > diverDriveCount)
            {
                return true;
            }

            if (diverMateCount < diverDriveCount)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Any RAPI failure during the existence check is turned into a FieldDeviceException with a
        /// generic message.
        /// </summary>
        private bool DoesFileExistOnDiverPocket(string fullFileName)
        {
            try
            {
                var blnExist = false;
                if (m_openRAPI.DeviceFileExists(fullFileName))
                {
                    blnExist = true;
                }

                return blnExist;
            }
            catch
            {
                throw new FieldDeviceException(AppStrings.appMsgFieldDeviceError);
            }
        }

        /// <summary>
        /// True if at least one staged file was flagged as imported; false for an empty list.
        /// </summary>
        private bool ExistsDataImported()
        {
            var result = false;
            var count = m_fieldDeviceFiles.Length;
            for (var i = 0; i < count; i++)
            {
                if (m_fieldDeviceFiles[i].IsImportedSuccessfully)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads a staged file into the database through DataController. A drive device's
        /// uncorrupted file is also exported with default ExportSettings straight away.
        /// </summary>
        private void ImportDATFile(string fileName, out string corrupted, out string badValues)
        {
            var dataController = DataController.GetInstance();

            try
            {
                // When no DATFile entry is found, which happens whenever ProjectFoldersList holds
                // no matching path, an empty DATFile is passed instead.
                var datFile = GetDATFileWithFileName(fileName) ?? new DATFile();
                var locationLoggerSettings = new LocationLoggerSettings { Status = LoggerStatus.Unknown, FirmwareVersion = "" };
                var dataSeries = dataController.ReadDataSeriesInDatFileAndSave(fileName, out corrupted, out badValues, datFile, locationLoggerSettings);

                if (corrupted.Equals(string.Empty) && m_currentConnectedDeviceType == FieldDeviceType.DiverMate)
                {
                    var dataSeriesID = dataSeries.DataSeriesID;
                    var exportSettings = new ExportSettings();

                    dataController.ExportDataSeries(dataSeriesID, exportSettings);
                }
            }
            catch (FileContentErrorException fileError)
            {
                throw fileError;
            }

        }
    }
    /// <summary>
    /// Singleton holding the project folder list restored from ProjectSettings.xml.
    /// SychronizeDataController points FullFileName at the copy in SychData before calling
    /// RestoreFromFile.
    /// </summary>
    public class TimeSeriesSychController
    {
        private const string m_fileName = "ProjectSettings.xml";

        private static TimeSeriesSychController
            m_timeSeriesSychController = null;

        private static readonly NLog.Logger nLogger = LogManager.GetCurrentClassLogger();

        public string FullFileName { get; set; } = string.Empty;



        /// <summary>
        /// Replaced wholesale by RestoreFromFile; a missing, empty or non-matching file leaves it
        /// null.
        /// </summary>
        public ProjectFolderCollection ProjectFoldersList { get; private set; } = new ProjectFolderCollection();

        /// <summary>
        /// The default settings path is LocalApplicationData\&lt;entry assembly
        /// name&gt;\ProjectSettings.xml. Failures, such as having no entry assembly, are logged and
        /// leave FullFileName empty.
        /// </summary>
        protected TimeSeriesSychController()
        {
            try
            {
                var assName = System.Reflection.Assembly.GetEntryAssembly().GetName().Name;
                var localAppData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                FullFileName = Path.Combine(Path.Combine(localAppData, assName), m_fileName);
            }
            catch (Exception ex)
            {
                nLogger.Error(ex, "protected TimeSeriesSychController()");
            }
        }

        public string ProjectSettingsFileName => m_fileName;

        public static TimeSeriesSychController GetInstance()
        {
            if (m_timeSeriesSychController == null)
            {
                m_timeSeriesSychController = new TimeSeriesSychController();
            }

            return m_timeSeriesSychController;
        }

        /// <summary>
        /// Linear search across all folders for the first DATFile whose name equals the given full
        /// path, using case-sensitive ordinal equality; returns null if none matches.
        /// </summary>
        public DATFile FindDATFile(string fileName)
        {
            var count = ProjectFoldersList.Length;
            for (var i = 0; i < count; i++)
            {
                var projectFolder = ProjectFoldersList[i];
                var countDatFiles = projectFolder.m_fileNames.Count;
                for (var j = 0; j < countDatFiles; j++)
                {
                    var datFile = projectFolder.m_fileNames[j] as DATFile;
                    if (datFile.m_fileName.Equals(fileName))
                    {
                        return datFile;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reads FullFileName and replaces ProjectFoldersList with the deserialized result.
        /// </summary>
        public void RestoreFromFile()
        {
            var content = ReadFiles();
            RetoreProjectFoldersFromXMLString(content);
        }

        /// <summary>
        /// Joins the lines with no separators, which is harmless for XML between elements; a
        /// missing file gives an empty string.
        /// </summary>
        private string ReadFiles()
        {
            var fileContent = string.Empty;

            if (File.Exists(FullFileName))
            {
                var objReader = File.OpenText(FullFileName);

                string strLine;
                while ((strLine = objReader.ReadLine()) != null)
                {
                    fileContent += strLine;
                }

                objReader.Close();
            }

            return fileContent;
        }

        /// <summary>
        /// RestoreDataFromString leaves obj null for empty input, and the as cast gives null for a
        /// wrong type, so either case sets the list to null.
        /// </summary>
        private void RetoreProjectFoldersFromXMLString(string XMLString)
        {
            object obj;
            UtilXmlPersist.RestoreDataFromString(out obj, typeof(ProjectFolderCollection), XMLString);

            ProjectFoldersList = obj as ProjectFolderCollection;
        }
    }

    /// <summary>
    /// Deserializes XML text into an object of the given type with XmlSerializer; DTDs are ignored
    /// and no resolver is set.
    /// </summary>
    public class UtilXmlPersist
    {
        public static bool RestoreDataFromString(out object obj, Type type, string strData)
        {
            var ret = false;
            obj = null;

            // Null or empty input returns false without deserializing; malformed XML lets the
            // serializer's exception propagate.
            if (strData != null && strData.Length > 0)
            {
                using (var s = new MemoryStream(Encoding.UTF8.GetBytes(strData)))
                using (var reader = System.Xml.XmlReader.Create(s, new System.Xml.XmlReaderSettings
                {
                    DtdProcessing = System.Xml.DtdProcessing.Ignore,
                    XmlResolver = null
                }))
                {
                    var xs = new System.Xml.Serialization.XmlSerializer(type);
                    obj = xs.Deserialize(reader);

                    ret = obj != null;
                }
            }

            return ret;
        }
    }
    public class TaskProgressReport
    {
        public string Message { get; set; }
        public int Percentage { get; set; }
    }
}
