/*
 * Checks and reads logger files of two kinds, told apart by the extension of FilePath: MON text
 * files and DAT files. For a MON file, ValidateDatOrMonFile first splits the file into sections
 * headed by '[' and stores them in Sections. While doing so it records the creator, location,
 * diver type and compensation method. It then compares that method with data already stored at the
 * same location and checks the creator and version in the Head section. ParseFileToDataSeries
 * later builds a DataSeries for MON files from those stored Sections, so validation must run first
 * on the same instance. DAT files are checked by LoggerDataFile and parsed by DataController.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ZenraTor.Units.UnitConverter;

namespace DiverOffice.BL
{
    /// <summary>
    /// Holds the state of one file between validation and parsing. No method clears Sections or
    /// flags such as IsEsense, so reusing an instance carries earlier results over.
    /// </summary>
    internal class DataFile
    {
        /// <summary>
        /// Compared with FileType ignoring case, so 'mon' or 'Mon' also counts as MON.
        /// </summary>
        private const string MON = "MON";
        private const string DAT = "DAT";

        /// <summary>Gets or sets the file type ("MON" or "DAT")</summary>
        public string FileType { get; private set; } = string.Empty;

        /// <summary>Gets or sets the name of the file</summary>
        public string FileName { get; private set; } = string.Empty;

        private string m_filePath = string.Empty;
        /// <summary>Gets or sets the path to the file</summary>
        public string FilePath
        {
            get { return m_filePath; }
            set
            {
                // Setting the path is the only way FileName and FileType change. FileType is the
                // extension without its dot, so 'site.MON' gives 'MON'. A path without an
                // extension gives an empty FileType, which ValidateDatOrMonFile rejects.
                m_filePath = value; FileName = Path.GetFileName(value);
                FileType = Path.GetExtension(value).Replace(".", "");
            }
        }

        /// <summary>Gets or sets the name of the location</summary>
        public string LocationName { get; set; }

        /// <summary>Gets or sets the identify of the file imported</summary>
        public bool IsDatOrMonFile { get; set; } = true;

        /// <summary>Gets or sets the data header identify of the file imported</summary>
        public bool IsDataHeaderOk { get; set; } = true;

        /// <summary>Gets or sets the job identify of the file imported</summary>
        public bool IsImported { get; set; }

        /// <summary>Gets or sets the baro comp status identify of the file imported</summary>
        public CompensationStatus BaroCompStatus { get; set; } = CompensationStatus.Uncompensated;

        /// <summary>Gets the baro comp method of the file </summary>
        public BarometricCompensationMethod BarometricCompensationMethod { get; private set; } = BarometricCompensationMethod.Unknown;

        /// <summary>Gets the section list of the file</summary>
        public ArrayList Sections { get; }

        /// <summary>
        /// IsRightMONCreator compares these names, ignoring case, with the first space-separated
        /// word of the Head section's 'Created by' value. A creator not in this list clears
        /// IsRightCreator.
        /// </summary>
        private readonly string[] m_supportedCreatorOfMON = new string[] { "LDM", "PocketDiver", "ALTALIX", "ALTALIX Diver-Pocket", "EnviroMon", "DiverMate", "e-SENSE", "Diver-Office", "Diver-Pocket", "Diver-Field" };
        /// <summary> Gets the identify whether creator of MON file is supported</summary>
        public bool IsRightCreator { get; private set; } = true;

        /// <summary>Gets the identify whether version of LDM MON file is supported by DiverOffice</summary>
        public bool IsRightVersion { get; private set; } = true;

        /// <summary>
        /// Channel count read from the Logger settings section during the scan. It fixes how many
        /// Channel and data-header Channel sections ValidateMonFile expects before the Data
        /// section.
        /// </summary>
        private int m_numberOfParameters;
        /// <summary>
        /// Set when a creator passes the decimal version check. It makes
        /// GetLoggerRecordCollectionFromMonFile convert the first channel from relative to absolute
        /// pressure.
        /// </summary>
        private bool m_isDiverMateMON;
        /// <summary>
        /// Position of the next section in the MON scan and the channel it belongs to. Both keep
        /// their values across loop passes and return to zero only when a section after Data is
        /// met.
        /// </summary>
        private int currentSectionNumber;
        private int currentChannelNumber;

        /// <summary> Gets the created by information</summary>
        private string m_createdBy = string.Empty;

        /// <summary> Gets the identify whether the mon file is LDM file from version 4.0 or 3.39</summary>
        public bool IsLdmMonFile { get; private set; }

        /// <summary> Gets the identify whether the mon file is e-sense diver</summary>
        public bool IsEsense { get; private set; }

        /// <summary> Gets the LDM MON file version</summary>
        public double Version { get; private set; }

        /// <summary> Gets the identify whether supported diver type </summary>
        public bool IsSupportedDiverType { get; private set; } = true;

        /// <summary> Gets the identify whether cleanlist True,pretest is false</summary>
        public bool IsLoseData { get; set; } = false;

        /// <summary> Gets the identify whether flowman </summary>
        public bool IsFlowman { get; private set; } = false;

        /// <summary>
        /// Cleared only by CheckBaroCompMethodEqual, which runs only on the MON path.
        /// ValidateDatOrMonFile needs it to be true to succeed.
        /// </summary>
        public bool IsBaroCompMethodEqual { get; private set; } = true;

        /// <summary> Gets the identify whether file content is error </summary>
        public bool FileContentError { get; set; }

        /// <summary> Gets the part of error</summary>
        public string PartOfError { get; set; } = string.Empty;

        public string BadValuesError { get; set; } = string.Empty;

        /// <summary> Gets the name of corrupted message</summary>
        private string m_corruptedMessage = string.Empty;

        /// <summary> Gets the name of corrupted error</summary>
        public string CorruptedError
        {
            // Filled only by ValidateDatFileHeader, through the out argument of
            // LoggerDataFile.ValidateDatFileHeader.
            get { return m_corruptedMessage; }
        }

        /// <summary>Gets barometric method</summary>
        public bool IsBarometricData { get; private set; } = false;

        /// <summary>
        /// Gets the data series ID.
        /// </summary>
        public int DataSeriesId { get; private set; } = -1;

        public DataFile()
        {
            // Holds MonFileSection objects in file order. It is filled only for MON files and
            // searched by name through GetMonFileSection.
            Sections = new ArrayList();
        }

        /// <summary>
        /// Validate the  file
        /// </summary>
        /// <returns></returns>
        public bool ValidateDatOrMonFile()
        {
            // Anything other than MON or DAT fails at once, leaving IsDataHeaderOk false.
            bool isMonFile = string.Compare(FileType, MON, true) == 0;
            bool isDATFile = string.Compare(FileType, DAT, true) == 0;

            IsDatOrMonFile = isMonFile || isDATFile;

            // Reset before parsing, so an exception in either branch leaves the header marked as
            // not OK and the method returns false.
            IsDataHeaderOk = false;

            if (!IsDatOrMonFile) return false;
            // Only IOException and FileContentErrorException are caught; they set FileContentError
            // and PartOfError. Any other exception, such as a parse failure during the scan,
            // reaches the caller.
            try
            {
                if (isMonFile)
                {
                    // Order matters. The scan sets LocationName and BarometricCompensationMethod,
                    // which the merge check reads. It also fills Sections, which the header check
                    // searches.
                    ValidateMonFile();
                    CheckBaroCompMethodEqual();
                    IsDataHeaderOk = ValidateMonFileHeader();
                }
                else if (isDATFile)
                {
                    ValidateDatFile();
                    IsDataHeaderOk = ValidateDatFileHeader();
                }
            }
            catch (IOException ex)
            {
                // Neither MON- nor DAT-file has been found.
                FileContentError = true;
                PartOfError = ex.Message;
            }
            catch (FileContentErrorException ex)
            { FileContentError = true; PartOfError = ex.PartOfError; }
            // Success needs a MON or DAT extension, a valid header and, for MON, a compensation
            // method that can merge with stored data.
            return IsDatOrMonFile && IsDataHeaderOk && IsBaroCompMethodEqual;
        }

        /// <summary>
        /// Validate the  DAT file.
        /// </summary>
        private void ValidateDatFile()
        {
            LoggerDataFile logger = new LoggerDataFile(m_filePath);
            // Any failure to read the type or location is turned into FileContentErrorException
            // with the corrupted-header message, which ValidateDatOrMonFile records.
            try
            {
                int typeId = logger.GetDiverTypeId();

                // An unsupported diver type only clears IsSupportedDiverType; it does not stop
                // validation.
                if (!LoggerController.GetInstance().IsLoggerTypeSupported(typeId))
                    IsSupportedDiverType = false;

                // Only the first item of the returned tuple is used as the location name.
                LocationName = logger.GetLocationName().Item1;
            }
            catch
            { throw new FileContentErrorException() { PartOfError = AppStrings.appMsgDiverHeaderDataIsCorrupted }; }
        }

        /// <summary>
        /// Validate the  MON file.
        /// </summary>
        private void ValidateMonFile()
        {
            // Reads the file as Windows-1252 text. Each outer pass collects trimmed, non-empty
            // lines until the next line starts with '[' or the end-marker line is read. It then
            // builds the section whose kind follows from currentSectionNumber.
            StreamReader monFileReader = new StreamReader(m_filePath, Encoding.GetEncoding(1252));

            monFileReader.BaseStream.Position = 0;
            StringBuilder builder = new StringBuilder();
            bool hasFinished = false;
            // hasFinished stops the outer loop after the end marker; reaching the end of the
            // stream also ends it.
            while (!monFileReader.EndOfStream && !hasFinished)
            {

                const char sectionEndFlag = '[';
                int length = builder.Length;
                // Clears the previous section's text so each buffer holds exactly one section.
                builder.Remove(0, length);

                while (monFileReader.Peek() > -1)
                {
                    if (monFileReader.EndOfStream)
                    {
                        hasFinished = true;
                        break;
                    }

                    string mmm = monFileReader.ReadLine().Trim();

                    // The marker line ends the whole scan; any lines after it are never read.
                    if (mmm.Equals("END OF DATA FILE OF DATALOGGER FOR WINDOWS"))  //It is the normal end, or hang the application.
                    {
                        hasFinished = true;
                        break;
                    }

                    if (!mmm.Equals(string.Empty)) builder.AppendLine(mmm);
                    // Peeking before the next read leaves the '[' header line for the next
                    // section's buffer.
                    if ((byte)monFileReader.Peek() == (byte)sectionEndFlag) break;
                }

                // The collected text is encoded again as UTF-8 and wrapped in a MemoryStream for
                // MonFileSection.ParseSection.
                byte[] buffer = Encoding.UTF8.GetBytes(builder.ToString());
                MonFileSection currentSection;
                // With N channels, currentSectionNumber maps to sections as follows: 0 Head, 1
                // Logger settings, 2 to N+1 Channel 1..N, N+2 Series settings, N+3 to 2N+2 Channel
                // 1..N from data header, 2N+3 Data. For N = 2, the data-header channels are passes
                // 5 and 6 and Data is pass 7. A further pass resets the counters and stops.
                if (currentSectionNumber == 0)
                {
                    currentSection = ConstructSection(SectionType.Head, currentChannelNumber);
                    currentSectionNumber++;
                }
                else if (currentSectionNumber > 0 && currentSectionNumber <= 1 && currentChannelNumber == 0)
                {
                    currentSection = ConstructSection(SectionType.Loggersettings, currentChannelNumber);
                    currentSectionNumber++;
                }
                else if (currentSectionNumber > 1 && currentSectionNumber < m_numberOfParameters + 2)
                {
                    currentChannelNumber++;
                    currentSection = ConstructSection(SectionType.Channel, currentChannelNumber);
                    currentSectionNumber++;
                }
                else if (currentSectionNumber == m_numberOfParameters + 2)
                {
                    // currentChannelNumber restarts at zero so the data-header channels are
                    // numbered from 1 again.
                    currentSection = ConstructSection(SectionType.Seriessettings, currentChannelNumber);
                    currentSectionNumber++;
                    currentChannelNumber = 0;
                }
                else if (currentSectionNumber > m_numberOfParameters + 2 && currentSectionNumber < m_numberOfParameters * 2 + 3)
                {
                    currentChannelNumber++;
                    currentSection = ConstructSection(SectionType.ChannelFromDataHead, currentChannelNumber);
                    currentSectionNumber++;
                }
                else if (currentSectionNumber == m_numberOfParameters * 2 + 3)
                {
                    currentSection = ConstructSection(SectionType.Data, currentChannelNumber);
                    currentSectionNumber++;
                }
                else
                {
                    // A section past Data resets both counters and leaves the loop without adding
                    // the collected text to Sections.
                    currentSectionNumber = 0;
                    currentChannelNumber = 0;
                    break;
                }

                // m_createdBy is empty for the Head section itself and holds the Head's 'Created
                // by' value for every later section.
                currentSection.CreatedBy = m_createdBy;
                currentSection.NumberOfParameters = m_numberOfParameters;
                currentSection.SectionStream = new MemoryStream(buffer);
                currentSection.ParseSection();

                if (String.Compare(currentSection.Name, "Head", true) == 0)
                    m_createdBy = currentSection.GetField("Created by").Value;

                if (String.Compare(currentSection.Name, "Logger settings", true) == 0)
                    m_numberOfParameters = Int32.Parse(currentSection.GetField("Number of channels").Value);

                if (String.Compare(currentSection.Name, "Data", true) == 0)
                    IsLoseData = currentSection.LoseData;

                if (String.Compare(currentSection.Name, "Series settings", true) == 0)
                {
                    try
                    {
                        string serialNumber = currentSection.GetField("Serial number").Value;
                        var info = new LoggerUnchangeableInformation(currentSection.GetField("Serial number").Value);
                        // When the serial number yields no diver type (TypeID 0 or less),
                        // IncompleteDataController is asked for a completed serial, using the
                        // location from Logger settings. The section's serial is replaced only if
                        // the completed serial yields a positive type.
                        if (info.TypeID <= 0)
                        {
                            string complete = string.Empty;
                            IncompleteDataController.GetInstance().Location = GetMonFileSection("Logger settings").GetField("Location").Value;
                            IncompleteDataController.GetInstance().CheckTypeID(serialNumber, out complete);
                            info = new LoggerUnchangeableInformation(complete);
                            IncompleteDataController.GetInstance().Clear();
                            if (info.TypeID > 0)
                                currentSection.SetField("Serial number", complete);
                        }

                        // Support is judged from info, which holds the completed serial when
                        // completion gave a positive type.
                        if (!LoggerController.GetInstance().IsLoggerTypeSupported(info.TypeID))
                            IsSupportedDiverType = false;

                        // The serial field is read again here, so a serial replaced above decides
                        // IsFlowman.
                        IsFlowman = Logger.IsFlowMan(new LoggerUnchangeableInformation(currentSection.GetField("Serial number").Value).TypeID);

                        // The first two characters of the serial, 'BB' or '.B' in any case, set
                        // IsBarometricData.
                        string sno = currentSection.GetField("Serial number").Value.Substring(0, 2);
                        if (String.Compare(sno, "BB", true) == 0 || String.Compare(sno, ".B", true) == 0)
                            IsBarometricData = true;
                        LocationName = currentSection.GetField("Location").Value;
                    }
                    catch (FileContentErrorException ex)
                    { throw ex; }
                }

                if (String.Compare(currentSection.Name, "Channel 1 from data header", true) == 0)
                {
                    // The compensation method comes from the first data-header channel's
                    // Identification. CheckBaroCompMethodEqual reads it right after the scan.
                    string identification = currentSection.GetField("Identification").Value;
                    BarometricCompensationMethod = BarometricCompensationHelper.GetCompensationMethod(identification);
                }

                // Every constructed section is stored in scan order, including Head and Data.
                Sections.Add(currentSection);
            }
        } //ValidateMonFile() END

        /// <summary>
        /// Validate the  MON file header.
        /// </summary>
        /// <returns>True if header is ok else return false.</returns>
        private bool ValidateMonFileHeader()
        {
            // Any failure, such as a missing Head section or field, or a version text without a
            // dot, marks the header invalid instead of throwing.
            try
            {
                string createdBy = GetMonFileSection("Head").GetField("Created by").Value;
                return IsRightMONCreator(createdBy);
            }
            catch
            { return false; }
        }

        /// <summary>
        /// Validate the  DAT file header.
        /// </summary>
        /// <returns>True if header is ok else return false.</returns>
        private bool ValidateDatFileHeader()
        {
            try
            {
                // The DAT header check and its corrupted message come from LoggerDataFile; any
                // exception yields false.
                LoggerDataFile logger = new LoggerDataFile(m_filePath);
                return logger.ValidateDatFileHeader(out m_corruptedMessage);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether the creator of MONfile is supported.
        /// </summary>
        /// <param name="createdBy">The created by.</param>
        /// <returns></returns>
        private bool IsRightMONCreator(string createdBy)
        {
            // The untrimmed original is kept because the second word and the version text are read
            // from it.
            string oldString = createdBy;
            createdBy = createdBy.Trim();
            if (createdBy.Trim().Equals(string.Empty)) return false;
            if (createdBy.Length <= 0) return false;

            // Only the first word is compared with the supported list, so 'Name version 4.1' is
            // compared as 'Name'.
            int index = createdBy.IndexOf(" ");
            if (index > 0)
                createdBy = createdBy.Substring(0, index);

            int length = m_supportedCreatorOfMON.Length;
            for (int i = 0; i < length; i++)
            {
                if (string.Compare(createdBy, m_supportedCreatorOfMON[i], true) == 0)
                {
                    if (string.Compare(createdBy, "e-SENSE", true) == 0)
                        IsEsense = true;

                    string sub = string.Empty;
                    // For this creator, the second word of the original text is also checked. If
                    // that word is e-SENSE, IsEsense is set.
                    if (string.Compare(createdBy, "altalix", true) == 0)
                    {
                        string cc = oldString.Substring(index, oldString.Length - index).Trim();
                        int aa = cc.IndexOf(" ");
                        if (aa > 0)
                            sub = cc.Substring(0, aa);//Diver-Pocket.1.1 Beta3 9/25/2009 or  ALTALIX Diver-Pocket.1.0.1 04/16/2009
                        if (string.Compare(sub, "e-SENSE", true) == 0)
                            IsEsense = true;
                    }

                    // 'Channel1' finds the 'Channel 1' section because GetMonFileSection ignores
                    // spaces. A first channel named rain sets the flag that changes parameter
                    // types later.
                    if (IsEsense && string.Compare(GetMonFileSection("Channel1").GetField("Identification").Value, "rain", true) == 0)
                        m_isEsenseRain = true;

                    // For the two versioned creators, the version is the text after the first
                    // space following 'version', and its integer part before the first dot becomes
                    // Version. For example, 'version 4.02' gives '4.02' and Version 4, which the
                    // first creator accepts; '3.39' gives 3 and clears IsRightVersion. The second
                    // creator needs the full decimal value to lie between 1.5 and 1.9.
                    if (string.Compare(createdBy, "LDM", true) == 0 || string.Compare(createdBy, "EnviroMon", true) == 0)
                    {
                        int versionIndex = oldString.IndexOf("version");
                        oldString = oldString.Substring(versionIndex, oldString.Length - versionIndex).Trim();
                        int spaceIndex = oldString.IndexOf(" ");
                        string version = oldString.Substring(spaceIndex + 1, oldString.Length - spaceIndex - 1).Trim();
                        double dVersion = 0;
                        if (string.Compare(createdBy, "EnviroMon", true) == 0)
                            dVersion = Convert.ToDouble(version, CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter);

                        int dotIndex = version.IndexOf(".");
                        // A version text without a dot makes IndexOf return -1 and Substring
                        // throw; ValidateMonFileHeader then reports the header as invalid.
                        int versionInt = int.Parse(version.Substring(0, dotIndex));
                        Version = versionInt;
                        if (string.Compare(createdBy, "LDM", true) == 0)
                        {
                            IsLdmMonFile = true;
                            if (versionInt >= 4)
                                return true;
                            else
                            {
                                IsRightVersion = false;
                                return false;
                            }
                        }
                        else if (string.Compare(createdBy, "EnviroMon", true) == 0)
                        {
                            m_isDiverMateMON = true;
                            if (dVersion >= 1.5d && dVersion <= 1.9d)
                                return true;
                            else
                            {
                                IsRightVersion = false;
                                return false;
                            }
                        }
                    }
                    else
                        return true;
                }
            }
            // Reached only when no supported name matches the first word.
            IsRightCreator = false;
            return false;
        }

        private void CheckBaroCompMethodEqual()
        {
            // Runs only when merging is automatic and the file's location already exists. Only the
            // first data series at that location is compared, and an incompatible pair clears
            // IsBaroCompMethodEqual.
            if (ProjectController.Instance.GetMergeTimeSeriesOption() == MergeTimeSeries.Auto &&
                LocationController.GetInstance().DoesLocationNameExist(LocationName))
            {
                DataController dataController = DataController.GetInstance();
                Location location = LocationController.GetInstance().GetExistingLocation(LocationName);
                List<int> dataSeriesIds = dataController.GetDataSeriesIdsOnLocation(location.ID);
                if (dataSeriesIds.Count > 0)
                {
                    BarometricCompensationMethod productBaroCompMethod = dataController
                        .GetDataSeriesWithoutDataPoints(dataSeriesIds[0]).Settings.BarometricCompensationMethod;
                    BarometricCompensationMethod fileBaroCompMethod = BarometricCompensationMethod;
                    if (!BarometricCompensationHelper.BaroCompMethodsCompatibleForMerging(productBaroCompMethod, fileBaroCompMethod))
                        IsBaroCompMethodEqual = false;
                }
            }
        }

        #region Parse file.

        /// <summary>
        /// MON files go to the section-based parser and every other type goes to the DAT parser;
        /// badValues stays empty for MON.
        /// </summary>
        public DataSeries ParseFileToDataSeries(out string corruptedMessage, out string badValues)
        {
            corruptedMessage = string.Empty;
            badValues = string.Empty;
            if (string.Compare(FileType, MON, true) == 0)
                return ParseMonFileToDataSeries(out corruptedMessage);
            else
                return ParseDatFileToDataSeries(out corruptedMessage, out badValues);
        }

        /// <summary>
        /// Parses the DAT file to data series.
        /// </summary>
        /// <param name="corruptedMessage"></param>
        /// <param name="badValues">If bad data values in DAT file</param>
        /// <returns></returns>
        private DataSeries ParseDatFileToDataSeries(out string corruptedMessage, out string badValues)
        {
            // Parsing is handed to DataController together with a new DATFile.
            DATFile dat = new DATFile();
            return DataController.GetInstance().ParseDatFileToDataSeries(FilePath, out corruptedMessage, out badValues, dat);
        }

        public DataSeries ParseMonFileToDataSeries(out string corruptedMessage)
        {
            corruptedMessage = string.Empty;
            // Builds the series from the Sections gathered by ValidateMonFile; without that scan,
            // the section lookups find nothing.
            try
            {
                DataSeries dataSeries = new DataSeries();
                dataSeries.LocationInformation = GetLocationFromMonFile();
                dataSeries.LoggerBasic = new LoggerUnchangeableInformation(GetMonFileSection("Series settings").GetField("Serial number").Value);
                if (dataSeries.LoggerBasic.TypeID == 14)  //VType special for altalix and ems, and need convert to id
                {
                    // The type id is taken from the text after the last '=' in Instrument type, so
                    // a value ending in '=7' yields 7. A non-numeric tail keeps the original id.
                    string[] vTypeAndID = GetMonFileSection("Logger settings").GetField("Instrument type").Value.Split(new char[] { '=' });
                    int iDiverTypeID;
                    if (int.TryParse(vTypeAndID[vTypeAndID.Length - 1], out iDiverTypeID))
                    {
                        dataSeries.LoggerBasic.TypeID = iDiverTypeID;
                    }
                }

                if (Logger.IsFlowMan(dataSeries.LoggerBasic.TypeID))
                    IsFlowman = true;

                // Settings are read before the parameters because GetDataSettingsFromMonFile sets
                // BaroCompStatus, which decides whether pressure channels become
                // CompensatedPressure.
                dataSeries.Settings = GetDataSettingsFromMonFile();
                LoggerParameter[] loggerParameters = GetLoggerParameterCollectionFromMonFile();
                // This first count is overwritten once the records have been read below.
                dataSeries.Settings.NumberOfDataPoints = loggerParameters[0].Records.Count;

                if (!LoggerController.GetInstance().IsLoggerTypeSupported(dataSeries.LoggerBasic.TypeID))
                {
                    // Type 21 gets its own exception; every other unsupported type gets
                    // DiverNotSupportedException.
                    if (dataSeries.LoggerBasic.TypeID == 21)
                        throw new DiverNotUnlockedException(dataSeries.LoggerBasic.TypeID.ToString());
                    else
                        throw new DiverNotSupportedException(dataSeries.LoggerBasic.TypeID.ToString());
                }

                string requesType = string.Empty;
                DATFile file = new DATFile();
                // Runs only when FileType is DAT; ParseFileToDataSeries sends only MON files here,
                // and those use the range check below.
                if (String.Compare(FileType, DAT, true) == 0)// DAT: Create ranges to part.
                {
                    IncompleteDataController.GetInstance().Location = dataSeries.LocationInformation.Name;
                    IncompleteDataController.GetInstance().CheckRangeReference(loggerParameters, dataSeries.LoggerBasic.TypeID, out requesType, file, dataSeries.LoggerBasic.SerialNumber, false);
                }

                // If IncompleteDataController reports that user input is needed and the diver is
                // not e-sense, the pressure and conductivity range messages are joined and thrown
                // as FileContentErrorException.
                if (String.Compare(FileType, MON, true) == 0 && IncompleteDataController.GetInstance().NeedAskUser(loggerParameters, dataSeries.LoggerBasic.TypeID, out requesType)
                    && !Logger.IsESENSEDiver(dataSeries.LoggerBasic.TypeID))
                {
                    string exceptionMessage = string.Empty;

                    if (IncompleteDataController.GetInstance().IsRequestTypeGiven(RequestType.PressureRange))
                        exceptionMessage += AppStrings.appParameterPressureName + " " + AppStrings.appMsgInvalidRange;

                    if (IncompleteDataController.GetInstance().IsRequestTypeGiven(RequestType.ConductivityRange))
                        exceptionMessage += AppStrings.appParameterConductivityName + " " + AppStrings.appMsgInvalidRange;

                    throw new FileContentErrorException() { PartOfError = exceptionMessage };
                }

                GetLoggerRecordCollectionFromMonFile(loggerParameters);
                dataSeries.ParameterList = new LoggerParameterCollection(loggerParameters);

                // Recalculates the new number of data points.
                dataSeries.Settings.NumberOfDataPoints = loggerParameters[0].Records.Count;
                // An empty Data section is not an error: the series is returned with the
                // empty-diver message in corruptedMessage.
                if (dataSeries.Settings.NumberOfDataPoints == 0)
                {
                    corruptedMessage += AppStrings.appMsgDiverEmpty;
                    return dataSeries;
                }

                if (loggerParameters[0].ParameterType == ParameterType.DiverPressure)
                {
                    // The first channel's range is converted to cm H2O and rounded down; a result
                    // of 750 or 150 marks the location as barometric.
                    var doubleValue = Math.Floor(UnitConvertWrapper
                        .ConvertPressureToCMH2O(loggerParameters[0].OriginalRange.Value,
                        loggerParameters[0].OriginalRange.ExportUnit));
                    if (doubleValue == 750 ||
                        doubleValue == 150)
                        dataSeries.LocationInformation.IsBaro = true;
                }

                return dataSeries;
            }
            catch (FileContentErrorException ex)
            { throw ex; }
        }

        private DataSeriesSettings GetDataSettingsFromMonFile()
        {
            // One exception object is shared; each step sets PartOfError to the field that failed
            // before throwing it.
            FileContentErrorException exception = new FileContentErrorException();
            DataSeriesSettings settings = new DataSeriesSettings();
            MonFileSection section = GetMonFileSection("Head");
            try
            {
                // ParseHeadDateTime falls back to the current time instead of throwing.
                settings.DownloadTime = ParseHeadDateTime();
            }
            catch
            {
                exception.PartOfError = AppStrings.fileContentErrorDownloadDateTime;
                throw exception;
            }

            section = GetMonFileSection("Series settings");

            try
            {
                // Start and end times use DateTime.Parse with the current culture, unlike the Head
                // date.
                settings.StartTime = DateTime.Parse(section.GetField("Start date / time").Value);
            }
            catch
            {
                exception.PartOfError = AppStrings.fileContentErrorStartDateTime;
                throw exception;
            }

            try { settings.EndTime = DateTime.Parse(section.GetField("End   date / time").Value); }
            catch
            {
                exception.PartOfError = AppStrings.fileContentErrorEndDateTime;
                throw exception;
            }
            try { settings.SampleMode = section.GetField("Sample method").Value; }
            catch
            {
                exception.PartOfError = AppStrings.fileContentErrorSampleMethod;
                throw exception;
            }
            try { settings.SampleRate = section.GetField("Sample period").Value; }
            catch
            {
                exception.PartOfError = AppStrings.fileContentErrorSampleRate;
                throw exception;
            }
            try { settings.InstrumentNumber = section.GetField("Instrument number").Value; }
            catch
            {
                exception.PartOfError = AppStrings.fileContentErrorInstrumentNumber;
                throw exception;
            }
            try { settings.SerialInformation = section.GetField("Serial number").Value; }
            catch
            {
                exception.PartOfError = AppStrings.fileContentErrorSerialInformation;
                throw exception;
            }

            int batteryUsed;

            // Characters 2 and 3 of the serial are read as the percentage used. If they are '15',
            // BatteryLeft is 85; a non-numeric pair leaves 0 and BatteryLeft 100. A serial shorter
            // than four characters makes Substring throw.
            int.TryParse((settings.SerialInformation).Substring(2, 2), out batteryUsed);
            settings.BatteryLeft = 100 - batteryUsed;

            // Flowman series skip the master level and altitude.
            if (!IsFlowman)
            {
                MonFileSection channel1 = GetMonFileSection("Channel 1 from data header");
                MonFileField masterField = channel1.GetField("Master level");
                MonFileField altitudeField = channel1.GetField("Altitude");
                try
                {
                    settings.Master = new ValueUnit(
                        double.Parse(masterField.Value, CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter),
                        masterField.Unit);
                }
                catch
                {
                    exception.PartOfError = AppStrings.fileContentErrorMasterUnit;
                    throw exception;
                }

                try
                {
                    // A non-empty altitude unit that the unit library rejects is cut to its first
                    // letter. 'f' becomes 'ft', 'm' stays 'm', and any other letter is kept as it
                    // is, so 'Feet' becomes 'ft'.
                    if (altitudeField.Unit.Trim().Length > 0 && !(ZenraTor.Units.UnitConverter.Length.IsValidUnit(altitudeField.Unit)))
                    {
                        string dUnit = altitudeField.Unit.Substring(0, 1);
                        switch (dUnit.ToLower())
                        {
                            case "f":
                                dUnit = "ft";
                                break;

                            case "m":
                                dUnit = "m";
                                break;
                        }
                        altitudeField.Unit = dUnit;
                    }
                    LoggerUnchangeableInformation info = new LoggerUnchangeableInformation(settings.SerialInformation);
                    // An invalid unit is still accepted for divers with absolute pressure and for
                    // e-sense divers. Otherwise, the thrown exception is reported as an altitude
                    // unit error.
                    if (!(ZenraTor.Units.UnitConverter.Length.IsValidUnit(altitudeField.Unit)) && !Logger.IsDiverWithAbsPressure(info.TypeID) && !Logger.IsESENSEDiver(info.TypeID))
                    {
                        throw new Exception();
                    }

                    // e-sense divers get no Altitude at all.
                    if (!Logger.IsESENSEDiver(info.TypeID)) //e-sense no altitude and no D type
                        settings.Altitude = new ValueUnit(
                            double.Parse(altitudeField.Value, CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter),
                            altitudeField.Unit);
                }
                catch
                {
                    exception.PartOfError = AppStrings.fileContentErrorAltitudeUnit;
                    throw exception;
                }
            }

            // The Head status is used only when the field exists and the file is neither an
            // IsLdmMonFile nor e-sense file. Otherwise BaroCompStatus keeps its value, which is
            // Uncompensated by default.
            MonFileField compStatusField = GetMonFileSection("Head").GetField("COMP.STATUS");
            if (compStatusField != null && !IsLdmMonFile && !IsEsense)
                BaroCompStatus = GetBaroCompStatusFromMonFile(compStatusField.Value);
            settings.CompensationStatusID = BaroCompStatus;

            string sectionName = "Channel 1 from data header";
            // The same Identification read during the scan decides the compensation method stored
            // with the settings.
            string barometricIdentification =
                GetMonFileSection(sectionName).GetField("Identification").Value;
            settings.BarometricCompensationMethod =
                BarometricCompensationHelper.GetCompensationMethod(barometricIdentification);

            return settings;
        }

        private DateTime ParseHeadDateTime()
        {
            try
            {
                MonFileSection section = GetMonFileSection("Head");
                MonFileField rawDateField = section.GetField("DATE");
                MonFileField rawTimeField = section.GetField("TIME");
                // Dashes in the date become slashes so one set of patterns covers both separators.
                string headTimeValue = rawDateField.Value.Replace("-", "/") + " " + rawTimeField.Value;

                // The patterns are tried in order with en-US rules: month-first, day-first and
                // year-first with 24-hour time, then the same three with 12-hour time. A first
                // number above 12 fails month-first and is taken by day-first, while an ambiguous
                // pair is read month-first. The empty last row means a plain DateTime.Parse with
                // the current culture.
                string[,] errorTimeFormat = new string[,] {
                    { "en-US", "%M/%d/yyyy %H:mm:ss" }, { "en-US", "%d/%M/yyyy %H:mm:ss" }, { "en-US", "yyyy/%M/%d %H:mm:ss" },
                    { "en-US", "%M/%d/yyyy %h:mm:ss tt" }, { "en-US", "%d/%M/yyyy %h:mm:ss tt" }, { "en-US", "yyyy/%M/%d %h:mm:ss tt" },
                    { "", "" }
                };
                // Length counts every cell, so halving it gives the seven rows.
                int rowNumber = errorTimeFormat.Length / 2;
                for (int i = 0; i < rowNumber; i++)
                {
                    try
                    {
                        if (errorTimeFormat[i, 1].Equals(string.Empty))
                            return DateTime.Parse(headTimeValue);

                        IFormatProvider formatInformation = new System.Globalization.CultureInfo(errorTimeFormat[i, 0], true);
                        return DateTime.ParseExact(headTimeValue, errorTimeFormat[i, 1], formatInformation, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
                    }
                    catch { }
                }
                throw new Exception(AppStrings.appMsgImportMONDateTimeFormatError);
            }
            catch (Exception)
            {
                // If every pattern fails, or the Head section or its DATE or TIME field is
                // missing, the current time is returned.
                return DateTime.Now;
            }
        }

        private LoggerParameter[] GetLoggerParameterCollectionFromMonFile()
        {
            try
            {
                // The channel count comes from Logger settings and the types from the serial
                // number. Channel i is read from the 'Channel i+1 from data header' section.
                int numberOfChannels = Int32.Parse(GetMonFileSection("Logger settings").GetField("Number of channels").Value);
                var info = new LoggerUnchangeableInformation(GetMonFileSection("Series settings").GetField("Serial number").Value);
                int typeID = info.TypeID;

                LoggerParameter[] loggerParameters = new LoggerParameter[numberOfChannels];
                for (int i = 0; i < numberOfChannels; i++)
                {
                    // Get the section.
                    string sectionName = "Channel " + (i + 1).ToString() + " from data header";

                    // Gets the properties from the mon file.
                    string parameterName = GetMonFileSection(sectionName).GetField("Identification").Value;
                    ParameterType parameterType = Logger.GetParameterType(typeID, i);//Parameters 
                    // e-sense channels that the index alone does not resolve are resolved again
                    // using the rain flag set in IsRightMONCreator.
                    if (parameterType == ParameterType.None && Logger.IsESENSEDiver(info.TypeID)) //For Esense diver
                        parameterType = Logger.GetParameterType(typeID, i, m_isEsenseRain);

                    // Pressure becomes CompensatedPressure when the file is partly or fully
                    // compensated, so BaroCompStatus must be set before this runs.
                    if (parameterType == ParameterType.DiverPressure)
                    {
                        if (BaroCompStatus == CompensationStatus.PartiallyCompensated ||
                            BaroCompStatus == CompensationStatus.Compensated)
                            parameterType = ParameterType.CompensatedPressure;
                    }
                    string referenceLevel = GetMonFileSection(sectionName).GetField("Reference level").Value;
                    string range = GetMonFileSection(sectionName).GetField("Range").Value;
                    string rangeUnit = GetMonFileSection(sectionName).GetField("Range").Unit;

                    // The first channel gets -100, the second -99, and so on.
                    loggerParameters[i] = new LoggerParameter(parameterName, parameterType, referenceLevel, range, rangeUnit)
                    {
                        ParameterID = -100 + i // Starts temporarly negative value for parameter identifier.
                    };
                }
                return loggerParameters;
            }
            catch (FileContentErrorException ex)
            { throw ex; }
        }

        private void GetLoggerRecordCollectionFromMonFile(LoggerParameter[] loggerParameters)
        {
            // Any exception ends the fill without being reported; records added before it stay in
            // the parameters.
            try
            {
                // The Data values form one flat list in which each record is a date, a time and
                // one value per channel, so the stride is channels + 2. With 2 channels and 12
                // values there are 3 records; a partial record at the end is dropped by the
                // integer division.
                int numberOfParameters = loggerParameters.GetLength(0);
                ArrayList dataSequence = GetMonFileSection("Data").Values;
                int numberOfData = dataSequence.Count; //Value Alarm and Date
                int numberOfAllData = numberOfParameters + 2;
                int numberOfRecords = numberOfData / (numberOfAllData);

                DateTime recordTime;
                bool isDiverNotCompensatedBaro = false;

                // Relative-to-absolute conversion applies to uncompensated IsLdmMonFile files
                // below version 5 and to m_isDiverMateMON files, never to Flowman.
                if (!IsFlowman)
                {
                    if ((IsLdmMonFile && Version < 5 && BaroCompStatus == CompensationStatus.Uncompensated) || m_isDiverMateMON)
                        isDiverNotCompensatedBaro = true;
                }

                string pressUnit = string.Empty;
                double altitude = 0.0;
                string altUnit = string.Empty;
                var info = new LoggerUnchangeableInformation(GetMonFileSection("Series settings").GetField("Serial number").Value);
                string serialNumber = info.SerialNumber;

                if (isDiverNotCompensatedBaro)
                {
                    // The conversion inputs come from the first Channel section of the logger
                    // part, not from the data header.
                    MonFileSection channel1 = GetMonFileSection("Channel 1");
                    for (int i = 0; i < numberOfParameters; i++)
                    {
                        if (loggerParameters[i].ParameterType == ParameterType.DiverPressure ||
                            loggerParameters[i].ParameterType == ParameterType.CompensatedPressure)
                            pressUnit = loggerParameters[i].OriginalRange.ExportUnit;

                        // If the unit found so far is not a valid pressure unit, that section's
                        // Reference level unit is used instead.
                        if (!ZenraTor.Units.UnitConverter.Pressure.IsValidUnit(pressUnit))
                            pressUnit = channel1.GetField("Reference level").Unit;
                    }

                    try
                    {
                        // Altitude is parsed with the current culture. A failure counts as 0, and
                        // 0 with no unit is given metres.
                        altitude = Double.Parse(channel1.GetField("Altitude").Value);
                    }
                    catch
                    { altitude = 0.0; }
                    altUnit = channel1.GetField("Altitude").Unit;
                    if (altUnit.Equals(string.Empty) && altitude == 0.0)
                        altUnit = "m";
                }

                for (int i = 0; i < numberOfRecords; i++)
                {
                    int offset = i * (numberOfAllData);

                    string day = dataSequence[offset++] as string;
                    string time = dataSequence[offset++] as string;
                    if (day.IndexOf('-') > 0)// e-sense mon files may use '-' as date separator.
                        day = day.Replace('-', '/');
                    recordTime = DateTime.Parse(day + " " + time);

                    for (int j = 0; j < numberOfParameters; j++)
                    {
                        double value;
                        string tryToConvert = dataSequence[offset + j] as string;
                        // Blank cells are skipped, so a channel can end up with fewer records than
                        // there are rows; only the first channel's count sets NumberOfDataPoints.
                        if (!tryToConvert.Trim().Equals(string.Empty))
                        {
                            value = Convert.ToDouble(tryToConvert, CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter);
                            // Only the first channel is converted to absolute pressure.
                            if (isDiverNotCompensatedBaro && j == 0)
                            {
                                value = Utility.ConvertPressureFromRelativeToAbsolute(value, pressUnit, altitude, altUnit);
                            }
                            loggerParameters[j].Records.Add(
                                new LoggerRecord(recordTime, value, serialNumber, false));
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private Location GetLocationFromMonFile()
        {
            try
            {
                Location location = new Location();
                // Returns a Location holding only the name, or null if Series settings or its
                // Location field is missing.
                location.Name = GetMonFileSection("Series settings").GetField("Location").Value;
                return location;
            }
            catch
            {
                return null;
            }
        }

        private MonFileSection GetMonFileSection(string sectionName)
        {
            try
            {
                int collectionCount = Sections.Count;
                for (int i = 0; i < collectionCount; i++)
                {
                    MonFileSection section = Sections[i] as MonFileSection;
                    // Names are compared ignoring spaces and case, so 'Channel1' finds 'Channel
                    // 1'. The first match wins, and null means no section has that name.
                    if (String.Compare(section.Name.Replace(" ", ""), sectionName.Replace(" ", ""), true) == 0)
                    {
                        return section;
                    }
                }
                return null;
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        #endregion

        #region Baro Comp Method

        private CompensationStatus GetBaroCompStatusFromMonFile(string compensationStatus)
        {
            // Only 'Incompl.' and 'Done' count as compensated, partly and fully. 'Not appl.', 'Do'
            // and any other text give Uncompensated; case is ignored.
            if (string.Compare(compensationStatus, "Incompl.", true) == 0)
                return CompensationStatus.PartiallyCompensated;
            else if (string.Compare(compensationStatus, "Done", true) == 0)
                return CompensationStatus.Compensated;
            else if (string.Compare(compensationStatus, "Not appl.", true) == 0)
            {
                return CompensationStatus.Uncompensated;
            }
            else if (string.Compare(compensationStatus, "Do", true) == 0)
            {
                return CompensationStatus.Uncompensated;
            }

            return CompensationStatus.Uncompensated;
        }
        #endregion

        /// <summary>
        /// Set by IsRightMONCreator when an e-sense file's first channel is named rain, and read in
        /// GetLoggerParameterCollectionFromMonFile.
        /// </summary>
        private bool m_isEsenseRain = false;

        #region Utility functions
        /// <summary>
        /// Gets the section.
        /// </summary>
        /// <param name="sectionType">Type of the section.</param>
        /// <param name="channelNumber">The channel number.</param>
        /// <returns></returns>
        private MonFileSection ConstructSection(SectionType sectionType, int channelNumber)
        {
            // Creates a section whose fields have only names from GetFieldNameOfMonFile; values
            // are not set here. CountOfLines equals that number of fields, which is zero for Data.
            MonFileSection monFileSection = new MonFileSection();
            monFileSection.Name = GetSectionNameOfMonFile(sectionType, channelNumber);
            string[] fields = GetFieldNameOfMonFile(sectionType);
            int numberOfFields = fields.Length;
            monFileSection.CountOfLines = numberOfFields;
            monFileSection.SectionType = sectionType;
            for (int i = 0; i < numberOfFields; i++)
            {
                MonFileField monFileField = new MonFileField();
                monFileField.Name = fields[i];
                monFileSection.Fields.Add(monFileField);
            }
            return monFileSection;
        }

        /// <summary>
        /// Gets the field name of mon file.
        /// </summary>
        /// <param name="sectionType">Type of the section.</param>
        /// <returns></returns>
        private string[] GetFieldNameOfMonFile(SectionType sectionType)
        {
            string[] monFileHead = { "COMPANY", "COMP.STATUS", "DATE", "TIME", "FILENAME", "CREATED BY" };
            string[] monFileLoggersettings = {
                                                 "Instrument type", "Status", "Serial number", "Instrument number",
                                                 "", "Location", "Sample period", "Sample method", "Number of channels",
                                                 "Outputcoefficient", "Threshold width", "Threshold height"
                                             };
            string[] monFileChannel = { "Identification", "Reference level", "Range", "Master level", "Altitude", "Alarm Low", "Hysteresis Low", "Hysteresis High", "Alarm High" };
            string[] monFileData = new string[] { };
            string[] monFileSeriesSettings = { "Serial number", "Instrument number", "Location",
                                                 "Sample period", "Sample method", "Start date / time" , 
                                                 "End date / time"
                                             };

            string[] monFileChannelOfESense = { "Identification", "Reference level", "Range", "Master level", "Altitude", "Alarm Low", "Hysteresis Low", "Hysteresis High", "Alarm High" };
            // Channel and ChannelFromDataHead share one list, and ChannelOfESense has its own list
            // with the same names. Unknown types get the empty Data list.
            switch (sectionType)
            {
                case SectionType.Head:
                    return monFileHead;
                case SectionType.Loggersettings:
                    return monFileLoggersettings;
                case SectionType.Channel:
                    return monFileChannel;
                case SectionType.Seriessettings:
                    return monFileSeriesSettings;
                case SectionType.ChannelFromDataHead:
                    return monFileChannel;
                case SectionType.Data:
                    return monFileData;
                case SectionType.ChannelOfESense:
                    return monFileChannelOfESense;
                default:
                    return monFileData;
            }
        }

        /// <summary>
        /// Gets the name of the section of mon file.
        /// </summary>
        /// <param name="sectionType">Type of the section.</param>
        /// <param name="channelNumber">The channel number.</param>
        /// <returns></returns>
        private string GetSectionNameOfMonFile(SectionType sectionType, int channelNumber)
        {
            // Callers of GetMonFileSection search for these names. ChannelOfESense falls to the
            // default and gets an empty name.
            switch (sectionType)
            {
                case SectionType.Head:
                    return "Head";
                case SectionType.Loggersettings:
                    return "Logger settings";
                case SectionType.Channel:
                    return String.Format("Channel {0}", channelNumber);
                case SectionType.Seriessettings:
                    return "Series settings";
                case SectionType.ChannelFromDataHead:
                    return String.Format("Channel {0} from data header", channelNumber);
                case SectionType.Data:
                    return "Data";
                default:
                    return String.Empty;
            }
        }
        #endregion
    }
}
