/*
 * Writes one data series to a text export file, with subclasses choosing the separators, number
 * and timestamp formats and the file extension. The public Export stores the settings and calls
 * the private Export. That method creates a uniquely named file, picks the encoding, then writes
 * in a fixed order: file header, logger settings, channel block, series settings, a second channel
 * block and the data rows. The writers share m_textWriter, m_dataSeries and m_exportSettings,
 * which are set during Export, so the private helpers only work inside that call. The Downloading
 * event reports row progress as a whole-number percentage.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Collections;

namespace DiverOffice.BL
{
    internal class ExportMonCsvFile
    {
        /// <summary>
        /// Column width for numbers in the settings blocks: values are padded on the right to this
        /// width so the unit after them starts in the same column, and longer values are left
        /// unpadded.
        /// </summary>
        protected const int NUMBER_OF_SPACES_BEFORE_UNIT = 10;

        /// <summary>
        /// Opened by CreateFile, wrapped by m_textWriter, and closed by CloseFile after the text
        /// writer is closed.
        /// </summary>
        FileStream m_fileStream = null;
        protected TextWriter m_textWriter = null;
        protected DataSeries m_dataSeries = null;
        private ExportSettings m_exportSettings = null;

        /// <summary>
        /// Raised from WriteDataSection each time the integer percentage of written rows changes.
        /// </summary>
        public event ProcessingEventHandler Downloading;

        #region Constructor

        public ExportMonCsvFile()
        {
        }

        #endregion

        /// <summary>
        /// Decides the MON-only parts: the [Data] line with its count, the fixed timestamp layout
        /// in data rows, and the FixedFormatDateTime dates in the series settings.
        /// </summary>
        protected virtual ExportFileType FileType()
        {
            return ExportFileType.MON;
        }

        /// <summary>
        /// Returns a numeric format string from Utility, chosen by parameter type. Pressure and
        /// conductivity formats also depend on the range value and export unit, and any other type
        /// gets the unknown-parameter format.
        /// </summary>
        protected string GetScaleInReport(LoggerParameter loggerParameter)
        {
            if (loggerParameter.ParameterType == ParameterType.DiverPressure ||
                loggerParameter.ParameterType == ParameterType.CompensatedPressure)
            {
                return Utility.GetNumberOfDigitsForPressure(loggerParameter.RangeOnGUIUnit.ExportUnit, loggerParameter.RangeOnGUIUnit.Value);
            }
            else if (loggerParameter.ParameterType == ParameterType.Temperature)
            {
                return Utility.NumberOfDigitsForTemperature;
            }
            else if (loggerParameter.ParameterType == ParameterType.Conductivity)
            {
                return Utility.GetNumberOfDigitsForConductivity(loggerParameter.RangeOnGUIUnit.Value, loggerParameter.RangeOnGUIUnit.ExportUnit);
            }
            else
            {
                return Utility.NumberOfDigitsForUnknownParameter;
            }
        }

        /// <summary>
        /// Empty here and in MON, so values are then set apart only by their padding.
        /// </summary>
        protected virtual string DataSeparator
        {
            get { return ""; }
        }

        protected virtual string FileExtensionName
        {
            get { return ""; }
        }

        /// <summary>
        /// Only read for non-MON data rows; MON rows are stamped by FixedFormatDateTime.
        /// </summary>
        protected virtual string FormatForDateTime
        {
            get { return ""; }
        }

        /// <summary>
        /// Formats with the current culture; MON overrides this to use CultureManager's number
        /// format instead.
        /// </summary>
        protected virtual string ConvertMasterForSelectedExportType(double value)
        {
            return value.ToString().PadRight(NUMBER_OF_SPACES_BEFORE_UNIT, ' ');
        }

        protected virtual string ConvertReferenceOrRangeForSelectedExportType(LoggerParameter loggerParameter, double value)
        {
            return value.ToString(GetScaleInReport(loggerParameter)).PadRight(NUMBER_OF_SPACES_BEFORE_UNIT, ' ');
        }

        /// <summary>
        /// Used for data cells and, called with 0, to measure how wide an empty cell must be.
        /// </summary>
        protected virtual string ConvertRecordForSelectedExportType(LoggerParameter loggerParameter, double value)
        {
            return value.ToString(GetScaleInReport(loggerParameter));
        }

        /// <summary>
        /// Hook for a column header row written just before the data rows; it writes nothing here
        /// or in MON.
        /// </summary>
        protected virtual void WriteDataSecionHeader(bool exportUncompensatedPressure)
        {
        }

        private void WriteFileHeader(bool exportUncompensatedPressure, string fileName, string baroLocationInfo)
        {
            DateTime currentTime = DateTime.Now;

            // Built from numeric parts, so the header date is dd/MM/yyyy and the time HH:mm:ss
            // under every culture.
            string date = currentTime.Day.ToString("D2") + "/" + currentTime.Month.ToString("D2") + "/" + currentTime.Year.ToString("D4");
            string time = currentTime.Hour.ToString("D2") + ":" + currentTime.Minute.ToString("D2") + ":" + currentTime.Second.ToString("D2");

            m_textWriter.WriteLine("Data file for DataLogger.");
            m_textWriter.WriteLine("==============================================================================");
            m_textWriter.WriteLine("COMPANY    : <Company name>");
            // baroLocationInfo is empty unless a compensated CSV export names a barometer
            // location.
            m_textWriter.WriteLine("COMP.STATUS: " + GetCompensationStatus(exportUncompensatedPressure) +  baroLocationInfo);
            m_textWriter.WriteLine("DATE       : " + date);
            m_textWriter.WriteLine("TIME       : " + time);
            m_textWriter.WriteLine("FILENAME   : " + fileName);
            m_textWriter.WriteLine("CREATED BY : Diver-Office " + ApplicationController.GetInstance().VersionNumber);
            m_textWriter.WriteLine("==========================    BEGINNING OF DATA     ==========================");
        }

        /// <summary>
        /// Writes the [Logger settings] block as indented name=value lines; the status line and the
        /// blank-name line are fixed text.
        /// </summary>
        private void WriteLoggerSettings()
        {
            m_textWriter.WriteLine("[Logger settings]");
            WriteLineInExport("Instrument type", GetFileType4Export(m_dataSeries.LoggerBasic.TypeID));
            WriteLineInExport("Status", "Started =0");
            WriteLineInExport("Serial number", m_dataSeries.Settings.SerialInformation);
            WriteLineInExport("Instrument number", m_dataSeries.Settings.InstrumentNumber);
            WriteLineInExport("", "0");
            WriteLineInExport("Location", m_dataSeries.LocationInformation.Name);
            // Special case: unit T with value 5 is written as T50 rather than T05. Every other
            // value is padded to two digits after the unit, so a value of 1 becomes 01.
            if (m_dataSeries.Settings.SampleRateUnit == "T" && m_dataSeries.Settings.SampleRateValue == 5)
            {
                WriteLineInExport("Sample period", "T50");
            }
            else
                WriteLineInExport("Sample period", m_dataSeries.Settings.SampleRateUnit + (m_dataSeries.Settings.SampleRateValue).ToString("D2"));
            WriteLineInExport("Sample method", m_dataSeries.Settings.SampleMode);
            WriteLineInExport("Number of channels", m_dataSeries.LoggerBasic.NumberOfParameters.ToString());
        }

        /// <summary>
        /// Writes [Series settings]. Start and end are the first and last exported timestamps,
        /// which are the earliest and latest because the list is sorted. They fall back to the
        /// stored series start and end when nothing is exported.
        /// </summary>
        private void WriteSeriesSettings(SortedList<DateTime, object> allDatetime)
        {
            m_textWriter.WriteLine("[Series settings]");
            WriteLineInExport("Serial number", m_dataSeries.Settings.SerialInformation);
            WriteLineInExport("Instrument number", m_dataSeries.Settings.InstrumentNumber);
            WriteLineInExport("Location", m_dataSeries.LocationInformation.Name);
            WriteLineInExport("Sample period", m_dataSeries.Settings.SampleRate);
            WriteLineInExport("Sample method", m_dataSeries.Settings.SampleMode);

            if (allDatetime.Count > 0)
            {
                DateTime startTime = allDatetime.Keys[0];
                DateTime endTime = allDatetime.Keys[allDatetime.Count - 1];
                // MON goes through FixedFormatDateTime with literal separators; other types use
                // ToString, where ':' and '/' become the current culture's time and date
                // separators.
                if (FileType() == ExportFileType.MON)
                {
                    WriteLineInExport("Start date / time", FixedFormatDateTime(startTime, true));
                    WriteLineInExport("End date / time", FixedFormatDateTime(endTime, true));
                }
                else
                {
                    WriteLineInExport("Start date / time", startTime.ToString("ss:mm:HH dd/MM/yy"));
                    WriteLineInExport("End date / time", endTime.ToString("ss:mm:HH dd/MM/yy"));
                }
            }
            else
            {
                if (FileType() == ExportFileType.MON)
                {
                    WriteLineInExport("Start date / time", FixedFormatDateTime(m_dataSeries.Settings.StartTime, true));
                    WriteLineInExport("End date / time", FixedFormatDateTime(m_dataSeries.Settings.EndTime, true));
                }
                else
                {
                    WriteLineInExport("Start date / time", m_dataSeries.Settings.StartTime.ToString("ss:mm:HH dd/MM/yy"));
                    WriteLineInExport("End date / time", m_dataSeries.Settings.EndTime.ToString("ss:mm:HH dd/MM/yy"));

                }
            }
        }

        /// <summary>
        /// Collects the distinct timestamps of all parameters' records in ascending order, using
        /// the SortedList as a sorted set with null values. A time shared by several parameters is
        /// added once. With Advance set, only times inside the inclusive DateTimeFrom to DateTimeTo
        /// range are kept.
        /// </summary>
        private SortedList<DateTime, object> GetAllDateTimeForExportedDataPoint()
        {
            SortedList<DateTime, object> allDateTime = new SortedList<DateTime, object>();
            foreach (LoggerParameter lp in m_dataSeries.ParameterList)
            {
                foreach (LoggerRecord lr in lp.Records)
                {
                    if (!allDateTime.ContainsKey(lr.DateTime))
                    {
                        if (!m_exportSettings.Advance)
                        {
                            allDateTime.Add(lr.DateTime, null);
                        }
                        else
                        {
                            if (lr.DateTime <= m_exportSettings.DateTimeTo && lr.DateTime >= m_exportSettings.DateTimeFrom)
                            {
                                allDateTime.Add(lr.DateTime, null);
                            }
                        }
                    }
                }
            }
            return allDateTime;
        }

        /// <summary>
        /// Writes one row per collected timestamp and returns how many rows were skipped as
        /// deleted. A row is skipped when the pressure channel has a deleted record at that time:
        /// the channel 0 type for uncompensated export, otherwise CompensatedPressure. The deleted
        /// flags of other channels are not checked.
        /// </summary>
        private int WriteDataSection(bool exportUncompensatedPressure, SortedList<DateTime, object> allDateTime)
        {
            string format = FormatForDateTime;

            ParameterType parameterType = Logger.GetParameterType(m_dataSeries.LoggerBasic.TypeID, 0);
            //This code will be executed one time for Default Data Section Header. It is necessary due to having
            //differernt TypeId on Mon and CTD Diver
            int paraId = m_dataSeries.ParameterList.GetParameterIdByType(parameterType);

            int totalDataPoint = allDateTime.Count;
            int nbRecordDeletedTotal = 0;

            // For MON the count written here still includes rows that will be skipped; Export
            // patches it afterwards when any were deleted.
            if (FileType() == ExportFileType.MON)
            {
                m_textWriter.WriteLine("[Data]");
                m_textWriter.WriteLine(totalDataPoint.ToString());
            }

            string strRecord = "";

            // Written after the MON [Data] lines, so a CSV header row sits directly above the
            // values.
            WriteDataSecionHeader(exportUncompensatedPressure);
            DateTime dateTime = DateTime.Now;
            LoggerRecord lr;

            ProcessEventArgs e = new ProcessEventArgs();
            int currPercent;

            int i = 0;

            foreach (DateTime dt in allDateTime.Keys)
            {
                if (exportUncompensatedPressure)
                {
                    parameterType = Logger.GetParameterType(m_dataSeries.LoggerBasic.TypeID, 0);
                }
                else
                {
                    parameterType = ParameterType.CompensatedPressure;
                }

                if (m_dataSeries.ParameterList[parameterType] != null &&
                     m_dataSeries.ParameterList[parameterType].Records[dt] != null &&
                     m_dataSeries.ParameterList[parameterType].Records[dt].Deleted)
                {
                    ++nbRecordDeletedTotal;
                }
                else
                {

                    // Columns follow the logger type's channel order as given by
                    // Logger.GetParameterType, not the order of ParameterList.
                    for (int nParaIndex = 0; nParaIndex < m_dataSeries.LoggerBasic.NumberOfParameters; nParaIndex++)
                    {
                        // Get parameter defined const in LoggerTypeInfo for examples:
                        // C_PARAMETER_PRESSURE(DiverPressure), C_PARAMETER_TEMPERATURE(Temperature), C_PARAMETER_CONDUCTIVITY(Conductivity), C_PARAMETER_RAIN(Rain)...
                        // NO total rainfall
                        parameterType = Logger.GetParameterType(m_dataSeries.LoggerBasic.TypeID, nParaIndex);

                        // Except where Logger.IsFlowMan is true, the pressure channel shows
                        // compensated pressure unless uncompensated export was requested.
                        if (!Logger.IsFlowMan(m_dataSeries.LoggerBasic.TypeID))
                        {
                            if (parameterType == ParameterType.DiverPressure) //force to add compensated pressure for other types than Flow-MAN
                            {
                                if (!exportUncompensatedPressure)
                                {
                                    parameterType = ParameterType.CompensatedPressure;
                                }
                            }
                        }

                        //Get Parameter from parameter List index 
                        //C_PARAMETER_PRESSURE(DiverPressure), C_PARAMETER_TEMPERATURE(Temperature), C_PARAMETER_CONDUCTIVITY(Conductivity), C_PARAMETER_RAIN(Rain)...
                        paraId = m_dataSeries.ParameterList.GetParameterIdByType(parameterType);

                        LoggerParameter lp;
                        lp = m_dataSeries.ParameterList[paraId];
                        // A timestamp can exist for one parameter and not for another, because the
                        // row set is the union of all parameters' times.
                        if (lp.Records.Contains(dt))
                        {

                            lr = m_dataSeries.ParameterList[paraId].Records[dt];
                            strRecord += DataSeparator +
                                          ConvertRecordForSelectedExportType(lp, lr.CurrentValue);
                        }
                        else
                        {
                            // A missing value becomes spaces as wide as a formatted zero, so
                            // fixed-width columns stay aligned. For example, in MON a zero is
                            // padded to a 12-wide cell, so the blank is 12 spaces, still preceded
                            // by the separator.
                            int valueSize = ConvertRecordForSelectedExportType(lp, 0).Length;
                            string tmpstr = "";
                            tmpstr = tmpstr.PadRight(valueSize, ' ');
                            strRecord += DataSeparator + tmpstr;
                        }

                        dateTime = dt;
                    }

                    if (FileType() == ExportFileType.MON)
                    {
                        m_textWriter.WriteLine(FixedFormatDateTime(dateTime, false) + strRecord);
                    }
                    else
                    {
                        int parseSeconds;

                        if (FileType() == ExportFileType.CSV)
                        {
                            // Looks at the last character of the sample rate text: when it is the
                            // digit 0, the tenths are dropped and whole seconds are written. The
                            // changed format stays in force for the remaining rows.
                            if (int.TryParse(m_dataSeries.Settings.SampleRate.Substring(m_dataSeries.Settings.SampleRate.Length - 1, 1), out parseSeconds))
                            {
                                if (parseSeconds == 0)
                                {
                                    format = "yyyy\\/MM\\/dd HH\\:mm\\:ss";
                                }
                            }
                        }
                        
                        m_textWriter.WriteLine(dateTime.ToString(format) + strRecord);
                    }
                    // Cleared so the next row starts with no cells.
                    strRecord = "";

                    ++i;
                    // Integer percentage of written rows: with 400 timestamps, row 3 gives 300 /
                    // 400 = 0 and row 4 gives 1. The event fires only when the value changes, so
                    // at most once per percent, and skipped rows do not advance i.
                    currPercent = (int)(i * 100 / totalDataPoint);
                    if (currPercent != e.Percent)
                    {
                        e.Percent = currPercent;
                        Downloading?.Invoke(this, e);
                    }
                }
            }

            // Closing marker, written for every file type.
            m_textWriter.WriteLine("END OF DATA FILE OF DATALOGGER FOR WINDOWS");
            return nbRecordDeletedTotal;
        }

        /// <summary>
        /// Builds timestamps from separately formatted parts with literal separators, so the output
        /// does not depend on the culture. Settings lines get ss:mm:HH dd/MM/yy with the seconds
        /// first; data rows get yyyy/MM/dd HH:mm:ss.f followed by a space.
        /// </summary>
        private string FixedFormatDateTime(DateTime dateTime, bool isSettingSection)
        {
            string strDateTime = string.Empty;
            string yyYear = dateTime.ToString("yyyy");
            string yYear = dateTime.ToString("yy");
            string mMonth = dateTime.ToString("MM");
            string dDay = dateTime.ToString("dd");
            string hhminssms = dateTime.ToString("HH':'mm':'ss'.'f ");

            if (isSettingSection)
            {
                strDateTime = dateTime.ToString("ss':'mm':'HH") + " " + dDay + "/" + mMonth + "/" + yYear;
            }
            else
            {
                strDateTime = yyYear + "/" + mMonth + "/" + dDay + " " + hhminssms;
            }

            return strDateTime;
        }

        /// <summary>
        /// Entry point: stores the settings for GetAllDateTimeForExportedDataPoint and reads the
        /// uncompensated flag. Every FileType case calls the same private Export, so CSV and MON
        /// differ only through the virtual members.
        /// </summary>
        public void Export(string strFolderName, string strFileName, DataSeries dataSeries, ExportSettings exportSettings)
        {
            m_exportSettings = exportSettings;
            bool exportUncompensatedPressure = exportSettings.ExportUncompensated;

            switch (FileType())
            {
                case ExportFileType.MON:
                    Export(strFolderName, strFileName, dataSeries, exportUncompensatedPressure);
                    break;
                case ExportFileType.CSV:
                     Export(strFolderName, strFileName, dataSeries, exportUncompensatedPressure);
                    break;
                default:
                    Export(strFolderName, strFileName, dataSeries, exportUncompensatedPressure);
                    break;
            }
        }

        private void ExportCsv(string strFolderName, string strFileName, DataSeries dataSeries, bool exportUncompensatedPressure)
        {
            CreateFile(strFolderName, strFileName);

            if (Utility.DoesInclude2BytesCharacter(dataSeries.LocationInformation.Name) == true)
            {
                m_textWriter = new StreamWriter(m_fileStream, Encoding.UTF8);
            }
            else if (LanguageController.GetInstance().GetCurrentLanguage() != null)
            {
                m_textWriter = LanguageController.GetInstance().GetCurrentLanguage().Extension.Equals("zh-CHS")
                    ? new StreamWriter(m_fileStream, Encoding.UTF8)
                    : new StreamWriter(m_fileStream, Encoding.Default);
            }
            else
            {
                m_textWriter = new StreamWriter(m_fileStream, Encoding.Default);
            }
            m_dataSeries = dataSeries;
            m_textWriter.WriteLine("Location" + DataSeparator + m_dataSeries.LocationInformation.Name.ToLower());
            m_textWriter.WriteLine("Serial Number" + DataSeparator + m_dataSeries.Settings.SerialInformation.Substring(5, 5));
            m_textWriter.WriteLine("Comp. Status" + DataSeparator + GetCompensationStatus(exportUncompensatedPressure));
            m_textWriter.WriteLine("Start date / time" + DataSeparator + m_dataSeries.Settings.StartTime.ToString());
            m_textWriter.WriteLine("End date / time" + DataSeparator + m_dataSeries.Settings.EndTime.ToString());

            SortedList<DateTime, object> allDateTime = GetAllDateTimeForExportedDataPoint();
            m_textWriter.WriteLine("Data Points" + DataSeparator + allDateTime.Count.ToString());
            m_textWriter.WriteLine("");
            int nOfDeleted = WriteDataSection(exportUncompensatedPressure, allDateTime);

            m_textWriter.Close();
            CloseFile();
        }

        private void Export(string strFolderName, string strFileName, DataSeries dataSeries, bool exportUncompensatedPressure)
        {
            // CreateFile may add _1, _2 and so on to the name. The name it returns, not
            // strFileName, is the one shown in the header and reopened for the count patch.
            string fullFileName = CreateFile(strFolderName, strFileName);

            // UTF-8 is chosen when the location name has double-byte characters or the current
            // language's Extension is zh-CHS; otherwise Encoding.Default.
            if (Utility.DoesInclude2BytesCharacter(dataSeries.LocationInformation.Name))
            {
                m_textWriter = FileType() == ExportFileType.CSV 
                    ? new StreamWriter(m_fileStream, Encoding.UTF8) 
                    : new StreamWriter(m_fileStream, Encoding.UTF8);
            }
            else if (LanguageController.GetInstance().GetCurrentLanguage() != null)
            {
                m_textWriter = LanguageController.GetInstance().GetCurrentLanguage().Extension.Equals("zh-CHS")
                    ? new StreamWriter(m_fileStream, Encoding.UTF8) 
                    : new StreamWriter(m_fileStream, Encoding.Default);
            } 
            else
            {
                m_textWriter = new StreamWriter(m_fileStream, Encoding.Default);
            }
            
            string baroLocationInfo = string.Empty;

            if (FileType() == ExportFileType.CSV)
            {
                // Barometer details go into the status line only for compensated CSV exports; a
                // BaroLocationID of -1 skips them.
                if (!exportUncompensatedPressure && dataSeries.Settings.BaroLocationID != -1)
                {
                    Location baroLocation = LocationController.GetInstance().GetLocation(dataSeries.Settings.BaroLocationID);
                    LoggerSampleRateUnit baroLocationUnit = LoggerSampleRateUnit.Hour;
                    string baroLocationValue = string.Empty;
                    SamplingMethod.GetUnitAndValueFromSampleRate(baroLocation.LoggerSettings.SampleRate, ref baroLocationUnit, ref baroLocationValue);
                    baroLocationInfo = string.Format(" (Barometer: {0} | Serial number: {1} | Sample Interval: {2} {3})",
                        baroLocation.Name,
                        baroLocation.LoggerSettings.SerialNumber,
                        baroLocationValue,
                        baroLocationUnit);
                }
            }

            // Must be set before the header is written, since GetCompensationStatus and every
            // later writer read it.
            m_dataSeries = dataSeries;

            // The write order here fixes the section order of the file; WriteSeriesSettings needs
            // the timestamps collected just before it.
            WriteFileHeader(exportUncompensatedPressure, fullFileName, baroLocationInfo);
            WriteLoggerSettings();
            WriteParametersInExport(false, exportUncompensatedPressure);
            SortedList<DateTime, object> allDateTime = GetAllDateTimeForExportedDataPoint();
            WriteSeriesSettings(allDateTime);
            WriteParametersInExport(true, exportUncompensatedPressure);
            int nOfDeleted = WriteDataSection(exportUncompensatedPressure, allDateTime);

            m_textWriter.Close();
            CloseFile();

            // The [Data] count was written before the deleted rows were known, so the file is read
            // back and the count line is patched. For example, 100 timestamps with 3 deleted turn
            // [Data], newline, 100 into [Data], newline, 97. CSV files have no [Data] line, so
            // this path is only taken for them if rows were deleted, and then the text stays
            // unchanged.
            if (nOfDeleted > 0)
            {
                string fileContent = File.ReadAllText(fullFileName);
                fileContent = fileContent.Replace("[Data]" + Environment.NewLine + allDateTime.Count.ToString(), "[Data]" + Environment.NewLine + (allDateTime.Count - nOfDeleted).ToString());
                File.WriteAllText(fullFileName, fileContent);
            }
        }

        /// <summary>
        /// Each line is two spaces and the name padded to 26 characters, then '=' and the value.
        /// For example, "  Status" is padded so '=' is the 27th character, and the line ends
        /// =Started =0.
        /// </summary>
        private void WriteLineInExport(string strName, string strValue )
        {
            string firstLevelBlank = "  ";
            int numberOfSpaces = 26;

            string firstLevelValue = firstLevelBlank + strName;
            firstLevelValue = firstLevelValue.PadRight(numberOfSpaces, ' ');
            firstLevelValue += "=";
            firstLevelValue += strValue;
            m_textWriter.WriteLine(firstLevelValue);
        }

        /// <summary>
        /// Writes one [Channel n] block per logger channel. Export calls it twice, first with the
        /// plain title and then with the from-data-header title, and the contents are the same both
        /// times. Pressure is swapped to compensated unless uncompensated export was requested.
        /// </summary>
        private void WriteParametersInExport(bool writeSectionDataHeader, bool exportUncompensatedPressure)
        {
            int numberOfParameters = m_dataSeries.LoggerBasic.NumberOfParameters;
            string strValue;

            for (int index = 1; index <= numberOfParameters; index++)
            {
                ParameterType parameterType = Logger.GetParameterType(m_dataSeries.LoggerBasic.TypeID, (index - 1));                                             
                LoggerParameter loggerParameter;

                // For rain channels where Logger.IsESENSEDiver is true, the type is looked up
                // again with the 1-based index and a flag saying whether the first parameter's MON
                // name contains "rain".
                if (parameterType == ParameterType.Rain && Logger.IsESENSEDiver(m_dataSeries.LoggerBasic.TypeID))
                {
                    bool isTotalRainFall = m_dataSeries.ParameterList.GetFirstParameter().ParameterNameForMONFiles.ToLower().Trim().IndexOf("rain") >= 0;
                    parameterType = Logger.GetParameterType(m_dataSeries.LoggerBasic.TypeID, index, isTotalRainFall);
                }

                if (parameterType == ParameterType.DiverPressure && !exportUncompensatedPressure)
                {
                    parameterType = ParameterType.CompensatedPressure;
                }
                loggerParameter = m_dataSeries.ParameterList.GetParameterByType(parameterType);

                if (!writeSectionDataHeader)
                {
                    m_textWriter.WriteLine("[Channel " + index.ToString() + "]");
                }
                else
                {
                    m_textWriter.WriteLine("[Channel " + index.ToString() + " from data header]");
                }
                WriteLineInExport("Identification", loggerParameter.ParameterNameForMONFiles);
                // Reference level and Range are both followed by the reference's export unit.
                strValue = ConvertReferenceOrRangeForSelectedExportType(loggerParameter, loggerParameter.ReferenceOnGUIUnit.Value) + loggerParameter.ReferenceOnGUIUnit.ExportUnit;
                WriteLineInExport("Reference level", strValue);
                strValue = ConvertReferenceOrRangeForSelectedExportType(loggerParameter, loggerParameter.RangeOnGUIUnit.Value) + loggerParameter.ReferenceOnGUIUnit.ExportUnit;
                WriteLineInExport("Range", strValue);
                // Only channel 1 carries the master level and altitude lines, or the totalisation
                // factor where Logger.IsFlowMan is true; every other channel gets two blank lines
                // instead.
                if (index == 1)
                {
                    if (Logger.IsFlowMan(m_dataSeries.LoggerBasic.TypeID))
                    {
                        WriteLineInExport("Totalisation factor", "1");
                        m_textWriter.WriteLine();
                    }
                    else
                    {
                        strValue = ConvertMasterForSelectedExportType(m_dataSeries.Settings.Master.Value) + m_dataSeries.Settings.Master.ExportUnit;
                        WriteLineInExport("Master level", strValue);

                        // Altitude is cut toward zero to a whole number before padding, so 12.9 is
                        // written as 12.
                        strValue = ((int)m_dataSeries.Settings.Altitude.Value).ToString().PadRight(NUMBER_OF_SPACES_BEFORE_UNIT, ' ') + m_dataSeries.Settings.Altitude.ExportUnit;
                        WriteLineInExport("Altitude", strValue);

                        if (Logger.IsESENSEDiver(m_dataSeries.LoggerBasic.TypeID))
                        {
                            if (index > 1)
                            {
                                WriteLineInExport("", "");
                                WriteLineInExport("", "");
                            }
                            // Alarm and hysteresis lines are written with empty values.
                            WriteLineInExport("Alarm Low  ", "");
                            WriteLineInExport("Hysteresis Low ", "");
                            WriteLineInExport("Hysteresis High ", "");
                            WriteLineInExport("Alarm High", "");
                            if (index > 1)
                            {
                                WriteLineInExport("", "");
                                WriteLineInExport("", "");
                            }
                        }
                    }
                }
                else
                {
                    m_textWriter.WriteLine();
                    m_textWriter.WriteLine();
                }
            }
        }

        /// <summary>
        /// Maps the logger type id to the fixed instrument label written in the settings block; an
        /// id not listed gives UnKnown=-1.
        /// </summary>
        private string GetFileType4Export(int nLoggerTypeID)
        {
            string result;

            switch (nLoggerTypeID)
            {
                case 6:
                    result = "Rainman=9";
                    break;
                case 7:
                    result = "D-Diver Alt=2";
                    break;
                case 9:
                    result = "CTD-Diver=4";
                    break;
                case 10:
                    result = "TD-Diver=3";
                    break;
                case 12:
                    result = "CTD-Diver=13";
                    break;
                case 13:
                    result = "FlowMan=14";
                    break;
                case 14:
                    result = "Mini-Diver=14";
                    break;
                case 15:
                    result = "Micro-Diver=15";
                    break;
                case 16:
                    result = "Cera-Diver=16";
                    break;
                case 17:
                    result = "CTD-Diver=17";
                    break;
                case 18:
                    result = "DXT-Baro=18";
                    break;
                case 19:
                    result = "TD-Diver=19";
                    break;
                case 20:
                    result = "DXT-Baro=20";
                    break;
                case 21:
                    result = "TD-Diver=21";
                    break;
                case 22:
                    result = "DXT-Baro=22";
                    break;
                case 23:
                    result = "Link-Baro=23";
                    break;
                case 24:
                    result = "CTD-Diver=24";
                    break;
                case 98:
                    result = "EXT-Baro=98";
                    break;
                case 99:
                    result = "EXT-Baro=99";
                    break;
                default:
                    result = "UnKnown=-1";
                    break;
            }

            return result;
        }

        #region File Operations...

        private bool CloseFile()
        {
            if (m_fileStream != null)
            {
                m_fileStream.Close();
            }

            return true;
        }

        // strFolderName: Folder name to create file
        // strFileName	: FileName to create
        // Return: - Full FileName
        private string CreateFile(string strFolderName, string strFileName)
        {
            // Builds folder, extension, separator, then name.extension, so strFolderName needs a
            // trailing separator for the extension folder to sit inside it. Existing files are
            // never overwritten: name.ext is tried first, then name_1.ext, name_2.ext and so on.
            // The new stream is left open in m_fileStream for the caller to wrap.
            bool bResult = false;
            string extName = this.FileExtensionName;
            string folderName = strFolderName + extName + Path.DirectorySeparatorChar;
            string fullFileName = folderName + strFileName + "." + extName;

            try
            {
                if (!Directory.Exists(folderName))
                {
                    try
                    {
                        Directory.CreateDirectory(folderName);
                    }
                    catch (Exception ex)
                    {
                        // A failure to create the folder surfaces as a CustomBLException that
                        // names strFolderName.
                        throw new CustomBLException(string.Format(AppStrings.appNoWriteAccessToFolder, strFolderName), ex);
                    }
                }
                int index = 1;
                while (File.Exists(fullFileName))
                {
                    fullFileName = folderName + strFileName + "_" + index.ToString() + "." + extName;
                    index++;
                }
                m_fileStream = File.Create(fullFileName);
                bResult = true;
            }
            catch (Exception ex)
            {
                // Only CustomBLException is rethrown. Other failures are caught, and the path is
                // still returned without this call having opened a stream.
                string sex = ex.Message;
                if (ex is CustomBLException)
                    throw ex;
            }
            finally
            {
                if (!bResult)
                {
                    if (m_fileStream != null)
                        m_fileStream.Close();
                }
            }
            return fullFileName;
        }

        #endregion
        /// <summary>
        /// Status text for the header: Not Appl. for barometer locations and Do for uncompensated
        /// export. For compensated export it is Done, Incompl. or Do, depending on the series'
        /// compensation status.
        /// </summary>
        string GetCompensationStatus(bool exportUncompensatedPressure)
        {
            string compensationStatus = "Do";

            if (m_dataSeries.LocationInformation.IsBaro)
            {
                compensationStatus = "Not Appl.";
            }
            else if (exportUncompensatedPressure)
            {
                compensationStatus = "Do";
            }
            else
            {
                switch (m_dataSeries.Settings.CompensationStatusID)
                {
                    case CompensationStatus.Compensated:
                        compensationStatus = "Done";
                        break;
                    case CompensationStatus.PartiallyCompensated:
                        compensationStatus = "Incompl.";
                        break;
                    default:
                        break;
                }
            }

            return compensationStatus;
        }
    }
}
