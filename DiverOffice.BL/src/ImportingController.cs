/*
 * Imports logger data files into the database and reports the outcome per file. ValidateDataFiles
 * fills m_dataFileList, asking the user through an event for the compensation status of some
 * files. RemoveWrongDataFiles moves failing files to m_invalidDataFileList. SaveDatAndMonFiles
 * then parses the remaining files, either one series per file or one merged series per location,
 * and flags each file as imported or failed. BuildImportLog sorts both lists into outcome lists
 * and writes the summary, so the steps share state through one instance and are expected to run in
 * that order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using UnitConverter = ZenraTor.Units.UnitConverter;
using NLog;

namespace DiverOffice.BL
{
    public class ImportingController
    {
        #region eventhandlers and delegates

        /// <summary>
        /// Handler for AskUserBaroCompStatus. The out parameter is how the subscriber (the user
        /// interface) hands the chosen compensation status back to the controller.
        /// </summary>
        public delegate void AskUserBaroCompStatusEvent(string fileName, out CompensationStatus compensationStatus);

        /// <summary>
        /// Progress callback. The callers below compute percentage with integer division, so it is
        /// truncated and normally lies between 0 and 100.
        /// </summary>
        public delegate void DoProgressEvent(int percentage, String filename);

        /// <summary>
        /// Raised while validating, importing and saving. Every raise uses the null-conditional
        /// call, so the import works with no subscriber.
        /// </summary>
        public event DoProgressEvent ShowProgressEvent;

        #endregion

        #region Public Methods

        /// <summary>
        /// Help me printing the import summary.
        /// </summary>
        /// <param name="duration"> How long the import was.</param>
        /// <returns> The summary Log to print</returns>
        public System.Text.StringBuilder BuildImportLog(int duration)
        {
            // Built fresh on each call. It is passed by ref to the LogBuilder helpers, which
            // append sections to it in call order.
            System.Text.StringBuilder logBuilder = new System.Text.StringBuilder();

            // Rebuilds every outcome list from the current file flags. The counts below are
            // therefore only meaningful after SaveDatAndMonFiles has set IsImported and the error
            // fields.
            BuildListImportLists();

            // Layout: title, timestamp and duration line, three summary counts, then a details
            // section that repeats each count followed by its file list.
            LogBuilder.AddSummarySectionTitleToLog(ref logBuilder);
            LogBuilder.AddTimeStampToLog(ref logBuilder);
            LogBuilder.AddSummaryLineToLog("*" + AppStrings.appDuration + ":", duration, " " + AppStrings.appSampleRateUnitSecond.ToLower(), ref logBuilder);

            int numberOfNotImportedFiles = m_noDataInFileList.Count + m_wrongFileFormatDataFileList.Count + m_creatorErrorDataFileList.Count + m_versionErrorDataFileList.Count
                                          + m_loggerTypeNotSupportedDataFileList.Count + m_corruptedValuesErrorDataFileList.Count + m_badValuesErrorDataFileList.Count + m_baroCompMethodsNotEqualDataFileList.Count
                                          + m_notMonOrDatFileDataFileList.Count;


            LogBuilder.AddSummaryLineToLog(AppStrings.appImportManualMeasurementLogImported, m_importedSuccessfullyDataFileList.Count, " " + AppStrings.appFiles, ref logBuilder);
            LogBuilder.AddSummaryLineToLog(AppStrings.appImportLogImportedWithWarnings, m_importedWithWarningsDataFileList.Count, " " + AppStrings.appFiles, ref logBuilder);
            LogBuilder.AddSummaryLineToLog(AppStrings.appImportManualMeasurementLogNotImported, numberOfNotImportedFiles, " " + AppStrings.appFiles, ref logBuilder);

            LogBuilder.AddDetailsSectionTitleToLog(ref logBuilder);


            // Successfully imported
            LogBuilder.AddSummaryLineToLog(AppStrings.appImportManualMeasurementLogImported, m_importedSuccessfullyDataFileList.Count, " " + AppStrings.appFiles, ref logBuilder);
            LogBuilder.AddDatafileListToLog(m_importedSuccessfullyDataFileList, ref logBuilder);

            // lineNumber is passed by ref, so the helper can advance it. Numbering runs on across
            // all the not-imported lists and restarts at 1 for that section.
            int lineNumber = 1;
            //Imported with warnings
            LogBuilder.AddSummaryLineToLog(AppStrings.appImportLogImportedWithWarnings, m_importedWithWarningsDataFileList.Count, " " + AppStrings.appFiles, ref logBuilder);
            LogBuilder.AddDatafileWithCommentListToLog(m_importedWithWarningsDataFileList, "", ref lineNumber, ref logBuilder);

            lineNumber = 1;

            //Not imported
            LogBuilder.AddSummaryLineToLog(AppStrings.appImportManualMeasurementLogNotImported, numberOfNotImportedFiles, " " + AppStrings.appFiles, ref logBuilder);
            // Each failure list gets its own fixed comment text. The wrong-format list gets an
            // empty comment, and both corrupted and bad-value files share the corrupted text.
            LogBuilder.AddDatafileWithCommentListToLog(m_wrongFileFormatDataFileList, "", ref lineNumber, ref logBuilder);
            LogBuilder.AddDatafileWithCommentListToLog(m_noDataInFileList, AppStrings.appMsgDiverEmpty, ref lineNumber, ref logBuilder);
            LogBuilder.AddDatafileWithCommentListToLog(m_creatorErrorDataFileList, AppStrings.appMsgImportFileCreatorError, ref lineNumber, ref logBuilder);
            LogBuilder.AddDatafileWithCommentListToLog(m_versionErrorDataFileList, AppStrings.appMsgImportFileVersionError, ref lineNumber, ref logBuilder);
            LogBuilder.AddDatafileWithCommentListToLog(m_loggerTypeNotSupportedDataFileList, AppStrings.appMsgDiverNotSupported, ref lineNumber, ref logBuilder);
            LogBuilder.AddDatafileWithCommentListToLog(m_corruptedValuesErrorDataFileList, AppStrings.appMsgImportCorrupted, ref lineNumber, ref logBuilder);
            LogBuilder.AddDatafileWithCommentListToLog(m_badValuesErrorDataFileList, AppStrings.appMsgImportCorrupted, ref lineNumber, ref logBuilder);
            LogBuilder.AddDatafileWithCommentListToLog(m_baroCompMethodsNotEqualDataFileList, AppStrings.appMsgImportBaroCompMethodsNotEqual, ref lineNumber, ref logBuilder);
            LogBuilder.AddDatafileWithCommentListToLog(m_notMonOrDatFileDataFileList, AppStrings.appMsgMatchFileRule, ref lineNumber, ref logBuilder);

            return logBuilder;
        }

        /// <summary>
        /// Help us to remove bad datafiles, that is wrongdatafiles(Count)
        /// </summary>
        public void RemoveWrongDataFiles()
        {
            // Cleared first so repeated validate and remove cycles don't keep files rejected in an
            // earlier round.
            m_invalidDataFileList.Clear();

            // Walks by index because items are removed in place. BuildListImportLists later sorts
            // m_invalidDataFileList by the exact reason.
            for (int i = 0; i < m_dataFileList.Count; i++)
            {
                DataFile df = m_dataFileList[i];
                // A file is rejected if any one check fails: not a DAT/MON file, bad data header,
                // or unequal barometric compensation methods.
                if (!df.IsDatOrMonFile || !df.IsDataHeaderOk || !df.IsBaroCompMethodEqual)//If bad data file
                {
                    m_invalidDataFileList.Add(df);
                    m_dataFileList.RemoveAt(i);
                    // RemoveAt shifts the following items down one slot, so i is stepped back to
                    // recheck the same index. Example: with files A, B, C and A bad, B moves to
                    // index 0 and is checked next instead of being skipped.
                    i--; //We start at the same place after removing (remember 0 based list -> List.Count = Last item + 1)
                }
            }
        }

        /// <summary>
        /// Help saving imported data.
        /// </summary>
        public void SaveDatAndMonFiles()
        {
            // The project-wide merge option picks between one saved series per valid file and one
            // series per monitoring point (location name).
            if (ProjectController.Instance.GetMergeTimeSeriesOption() == MergeTimeSeries.Auto)
            {
                nLogger.Info("Import DAT/MON files: Auto-merge ");
                SaveDatAndMonFilesAsMergedTimeSeries();
            }
            else
            {
                nLogger.Info("Import DAT/MON files: Regular");
                SaveDatAndMonFilesAsSeparateTimeSeries();
            }
        }

        private void SaveDatAndMonFilesAsSeparateTimeSeries()
        {
            // Reset so that, after the loop, it holds the ID of the last series saved with a real
            // ID, or -1 if none was.
            LastDataSerieSaved = -1;

            // Invalid files count as already processed. Example: 3 valid and 1 invalid file give
            // dataFileStartNr 4 and numberOfDataFiles 7, so progress goes 57, 71, 85 for i = 0, 1,
            // 2.
            int dataFileStartNr = m_dataFileList.Count + m_invalidDataFileList.Count;
            int numberOfDataFiles = m_dataFileList.Count + dataFileStartNr;

            for (int i = 0; i < m_dataFileList.Count; i++)
            {
                DataFile df = m_dataFileList[i];

                // Repeats the header and file-type checks, so this loop is also correct if
                // RemoveWrongDataFiles was not called.
                if (df.IsDataHeaderOk && df.IsDatOrMonFile)
                {
                    int progressValue = (i + dataFileStartNr) * 100 / numberOfDataFiles;

                    ShowProgressEvent?.Invoke(progressValue, AppStrings.appImporting + ": " + df.FileName);
                    try
                    {
                        string badValuesError;
                        string dataSeriesMessage;

                        // A non-empty dataSeriesMessage means the file was read but its content
                        // failed. The file is then marked with a content error instead of being
                        // saved.
                        DataSeries ds = df.ParseFileToDataSeries(out dataSeriesMessage, out badValuesError);

                        if (String.IsNullOrEmpty(dataSeriesMessage))
                        {
                            DataController dc = DataController.GetInstance();

                            // Each saved series gets new logger settings with unknown status and
                            // an empty firmware version.
                            LocationLoggerSettings newLocationLoggerSettings = new LocationLoggerSettings {Status = LoggerStatus.Unknown, FirmwareVersion = ""};

                            // ds is passed by ref, and its DataSeriesID is read afterwards. That
                            // ID is the key under which the raw DAT bytes are stored.
                            df.IsImported = dc.SaveNewDataSeriesToDB(ref ds, newLocationLoggerSettings);
                            nLogger.Info("DAT file imported in database: " + df.FileName);

                            // Only DAT files that were actually saved get their original file
                            // bytes stored; MON files are not.
                            if (df.IsImported && String.Compare(df.FileType, "DAT", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                LoggerDataFile ldf = new LoggerDataFile(df.FilePath);
                                dc.StoreDatFileBytes(ldf, ds.DataSeriesID);
                                nLogger.Info("DAT file imported in database: " + df.FileName);
                            }

                            // Set whether or not the save succeeded. BuildListImportLists uses a
                            // non-empty value on an imported file to list it under imported with
                            // warnings.
                            df.BadValuesError = badValuesError;

                            if (ds.DataSeriesID != -1)
                            {
                                LastDataSerieSaved = ds.DataSeriesID;
                            }
                        }
                        else
                        {
                            df.FileContentError = true;
                            df.PartOfError = dataSeriesMessage;
                        }
                    }
                    catch (FileContentErrorException ex)
                    {
                        df.FileContentError = true;
                        // A data-incomplete message is mapped to the text that
                        // BuildListImportLists looks for to class the file as corrupted. Otherwise
                        // the exception's PartOfError is kept.
                        df.PartOfError = ex.Message == AppStrings.appMsgErrorDataIncomplete ? AppStrings.appMsgDataIncomplete : df.PartOfError = ex.PartOfError;
                    }
                    catch (Exception ex)
                    {
                        // Other exceptions are only logged. The file keeps IsImported false, so
                        // the log classifies it by its remaining flags.
                        nLogger.Error(ex, "SaveDatAndMonFilesAsSeparateTimeSeries()");
                    }
                }
            }
        }

        /// <summary>
        /// Parses every valid file of one location and merges them into a single DataSeries, saved
        /// once per location. The raw DAT bytes are then stored under the merged series' ID.
        /// </summary>
        private void SaveDatAndMonFilesAsMergedTimeSeries()
        {
            LastDataSerieSaved = -1;

            var dataFileStartNr = m_dataFileList.Count + m_invalidDataFileList.Count;
            // The total adds one extra step per DAT file for the byte-saving pass after each
            // merged save. Example: 3 valid files (2 of them DAT) and 1 invalid file give a start
            // of 4 and a total of 3 + 4 + 2 = 9.
            var numberOfDataFiles = m_dataFileList.Count + dataFileStartNr + m_dataFileList.Where(d => String.Compare(d.FileType, "DAT", StringComparison.OrdinalIgnoreCase) == 0).Count();

            // Groups by LocationName in first-appearance order. Each group list is non-empty,
            // which makes the dataFiles[0] access below valid.
            var dataFileLocationGroups = m_dataFileList.Where(d => d.IsDataHeaderOk && d.IsDatOrMonFile).
                                         GroupBy(d => d.LocationName).Select(grp => grp.ToList()).ToList();

            var dc = DataController.GetInstance();

            foreach (var dataFiles in dataFileLocationGroups)
            {
                // The merge starts from an empty series built by the default constructor. Each
                // parsed file is folded into the result of the previous merge.
                var ds = new DataSeries();
                // Tracks whether any file in the group parsed cleanly. A group with no good file
                // is never saved.
                bool oneExists = false;

                nLogger.Info("Processing monitoring point: " + dataFiles[0].LocationName);

                foreach (DataFile df in dataFiles)
                {
                    try
                    {
                        string dataSeriesMessage;
                        string badValuesError;
                        nLogger.Info("    Start processing DAT file: " + df.FileName);

                        DataSeries dsF = df.ParseFileToDataSeries(out dataSeriesMessage, out badValuesError);
                        // Stored before the message check, so bad-value warnings are kept even for
                        // files later marked as content errors.
                        df.BadValuesError = badValuesError;

                        if (String.IsNullOrEmpty(dataSeriesMessage))
                        {
                            ds = dc.MergeTwoDataSeries(ds, dsF);
                            df.IsImported = true;
                            oneExists = true;
                        }
                        else
                        {
                            df.FileContentError = true;
                            df.PartOfError = dataSeriesMessage;
                        }

                        int progressValue = (dataFileStartNr++ + 1) * 100 / numberOfDataFiles;
                        ShowProgressEvent?.Invoke(progressValue, AppStrings.appImporting + ": " + df.FileName);
                        nLogger.Info("    DAT file imported in database: " + df.FileName);
                    }
                    catch (FileContentErrorException ex)
                    {
                        df.FileContentError = true;
                        // Unlike the separate-series path, the data-incomplete message is not
                        // remapped here. The file keeps only the exception's PartOfError.
                        df.PartOfError = ex.PartOfError;
                    }
                    catch (Exception ex)
                    {
                        // Logged only. The exception skips the progress report for this file, and
                        // the file stays not imported unless an earlier step marked it.
                        nLogger.Error(ex, "SaveDatAndMonFilesAsMergedTimeSeries()");
                    }
                }

                if (oneExists)
                {
                    nLogger.Info("    Start: Saving merged time series to database");
                    
                    LocationLoggerSettings newLocationLoggerSettings = new LocationLoggerSettings { Status = LoggerStatus.Unknown, FirmwareVersion = "" };

                    // One save per location. On failure, every file in the group is reset to not
                    // imported, so none is listed as imported in the log.
                    bool isSaved = dc.SaveNewDataSeriesToDB(ref ds, newLocationLoggerSettings);
                    if (!isSaved)
                    {
                        foreach (DataFile df in dataFiles)
                        {
                            df.IsImported = false;
                        }
                    }

                    //Last import: Save the dat files
                    nLogger.Info("    Finished: Saving merged time series to database");

                    // Runs even after a failed save, but the reset above leaves no file matching,
                    // so no bytes are stored against an unsaved series.
                    foreach (DataFile df in dataFiles.Where(d => d.IsImported && String.Compare(d.FileType, "DAT", StringComparison.OrdinalIgnoreCase) == 0))
                    {
                        // The counter already stands past the parse steps, so progress continues
                        // from where parsing ended. Example: 4 + 3 = 7 gives 77 for the first DAT
                        // file.
                        int progressValue = (dataFileStartNr++) * 100 / numberOfDataFiles;

                        ShowProgressEvent?.Invoke(progressValue, AppStrings.appSaving + ": " + df.FileName);
                        LoggerDataFile ldf = new LoggerDataFile(df.FilePath);
                        dc.StoreDatFileBytes(ldf, ds.DataSeriesID);
                        nLogger.Info("    DAT file saved to database: " + df.FileName);
                    }

                    // Only a successful save with a real ID updates the value. With several
                    // locations, the last location saved wins.
                    if (isSaved && ds.DataSeriesID != -1)
                    {
                        LastDataSerieSaved = ds.DataSeriesID;
                    }
                }
            }
        }

        /// <summary>
        /// Save external barodata to the database
        /// </summary>
        /// <param name="inDataTable">A datatable with external baro data loaded from file.</param>
        /// <param name="inNumberOfChannels">1-2 channels.</param>
        /// <param name="inLocationName">The name of the location.</param>
        /// <param name="importSetting">Pressure and temperature units</param>
        /// <returns>Returns the DataSeriesID in the database that the barometric data has been stored in. If error, -999 is returned</returns>
        public int SaveExternalBaroData(DataTable inDataTable, int inNumberOfChannels, string inLocationName, BaroImportSetting importSetting)
        {
            if (String.IsNullOrEmpty(inLocationName))
            {
                return -999;
            }

            string serialNumber = inNumberOfChannels == 1 ? "BB00-EXTB1  199" : "BB00-EXTB2  298";

            Location locationInformation = new Location { Name = inLocationName, IsBaro = true };

            DataSeries dataSeries = new DataSeries { LocationInformation = locationInformation };
            dataSeries.LoggerBasic = new LoggerUnchangeableInformation(serialNumber);

            DataTable dataTableSorted = inDataTable;

            DataView dataTableSortedView = dataTableSorted.DefaultView;
            // The filter is cleared first so ToTable copies all rows. The view sort orders them by
            // the timestamp column ascending.
            dataTableSorted.DefaultView.RowFilter = string.Empty;
            dataTableSortedView.Sort = "timestamp";
            // ToTable returns a new table in sorted order. Row 0 therefore holds the earliest
            // timestamp and the last row the latest.
            dataTableSorted = dataTableSortedView.ToTable();

            if (dataTableSorted.Rows.Count == 0)
            {
                return -999;
            }

            // settings
            DateTime minDate = (DateTime)dataTableSorted.Rows[0]["timestamp"];
            int numberOfRows = dataTableSorted.Rows.Count;
            DateTime maxDate = (DateTime)dataTableSorted.Rows[numberOfRows - 1]["timestamp"];

            // Start and end times come from the sorted first and last rows. The sample rate is
            // fixed at one hour regardless of the real spacing in the file.
            dataSeries.Settings = GetDataSeriesSettingsBaroData(minDate, maxDate, serialNumber);

            // parameterList
            LoggerParameter[] loggerParameters = GetLoggerParameterCollectionBaroData(inNumberOfChannels, serialNumber, importSetting);
            // The records are added afterwards to the same LoggerParameter objects held in
            // loggerParameters, the array handed to this collection.
            dataSeries.ParameterList = new LoggerParameterCollection(loggerParameters);

            // recordList
            GetLoggerRecordCollectionBaroData(dataTableSorted, inNumberOfChannels, serialNumber, loggerParameters);

            DataController dataController = DataController.GetInstance();
            LocationLoggerSettings newLocationLoggerSettings = new LocationLoggerSettings { Status = LoggerStatus.Unknown, FirmwareVersion = "" };

            // The bool result is not checked. The method returns whatever DataSeriesID the save
            // left on dataSeries.
            dataController.SaveNewDataSeriesToDB(ref dataSeries, newLocationLoggerSettings);

            return dataSeries.DataSeriesID;
        }

        /// <summary>
        /// Help us to validate the filenames in param.
        /// </summary>
        /// <param name="fileNames">Filenames to validate</param>
        public void ValidateDataFiles(String[] fileNames)
        {
            // Each call starts a new batch, replacing any files from a previous validation.
            m_dataFileList.Clear();
            int i = 0;

            foreach (string filePath in fileNames)
            {
                DataFile df = new DataFile { FilePath = filePath };

                // The denominator is three times the file count, so validation fills at most one
                // third of the bar. Example: 2 files report 16 and 33.
                int progressValue = (i++ + 1) * 100 / (3 * fileNames.Count());
                ShowProgressEvent?.Invoke(progressValue, AppStrings.appValidating + " " + df.FileName);
                df.ValidateDatOrMonFile();

                // Only LDM MON or eSense files that are neither Flowman nor barometric get a
                // user-chosen status. Other files keep the status set during validation.
                if (df.IsLdmMonFile || df.IsEsense)
                {
                    if (!df.IsFlowman && !df.IsBarometricData)
                    {
                        df.BaroCompStatus = CheckBaroCompStatusMonFileCreatedByLdmOrEnviroMon(df);
                    }
                }

                m_dataFileList.Add(df);
            }
        }
        #endregion

        #region PrivateMethods

        /// <summary>
        /// Every outcome list is cleared and refilled, so repeated calls give the same result for
        /// the same flags. Within each loop the first matching branch decides a file's list.
        /// </summary>
        private void BuildListImportLists()
        {
            //ImportedSuccessfully
            m_noDataInFileList.Clear();
            m_notMonOrDatFileDataFileList.Clear();
            m_importedWithWarningsDataFileList.Clear();
            m_importedSuccessfullyDataFileList.Clear();


            //CouldNotBeImported

            m_baroCompMethodsNotEqualDataFileList.Clear();
            m_creatorErrorDataFileList.Clear();
            m_notMonOrDatFileDataFileList.Clear();
            m_loggerTypeNotSupportedDataFileList.Clear();
            m_versionErrorDataFileList.Clear();
            m_corruptedValuesErrorDataFileList.Clear();
            m_badValuesErrorDataFileList.Clear();
            m_wrongFileFormatDataFileList.Clear();

            foreach (DataFile dataFile in m_dataFileList)
            {
                // Imported files are split only by whether BadValuesError is non-empty. Content
                // errors don't apply to them.
                if (dataFile.IsImported) //Imported
                {
                    if (!dataFile.BadValuesError.Equals(String.Empty)) //Bad values error
                    {
                        m_importedWithWarningsDataFileList.Add(dataFile);
                    }
                    else
                    {
                        m_importedSuccessfullyDataFileList.Add(dataFile);
                    }
                }
                else if (!dataFile.IsSupportedDiverType) //LoggerNotSupported
                {
                    m_loggerTypeNotSupportedDataFileList.Add(dataFile);
                }
                else if (dataFile.FileContentError && dataFile.PartOfError.Contains(AppStrings.appMsgDiverEmpty)) //Nodata
                {
                    dataFile.PartOfError = String.Empty;
                    m_noDataInFileList.Add(dataFile);
                }
                else if (dataFile.FileContentError && dataFile.PartOfError.Contains(AppStrings.appMsgDataIncomplete)) //Corrupted data
                {
                    m_corruptedValuesErrorDataFileList.Add(dataFile);
                }
                else if (!dataFile.CorruptedError.Equals(String.Empty)) //Corrupted part of file
                {
                    m_corruptedValuesErrorDataFileList.Add(dataFile);
                }
                else //Bad values
                {
                    m_badValuesErrorDataFileList.Add(dataFile);
                }
            }

            // These files were removed by RemoveWrongDataFiles. Unequal compensation methods take
            // priority over creator, file type, header and version reasons.
            foreach (DataFile dataFile in m_invalidDataFileList) //No dat or mon Validaded file
            {
                if (!dataFile.IsBaroCompMethodEqual)
                {
                    m_baroCompMethodsNotEqualDataFileList.Add(dataFile);
                }
                else if (!dataFile.IsRightCreator)
                {
                    m_creatorErrorDataFileList.Add(dataFile);
                }
                else if (!dataFile.IsDatOrMonFile)
                {
                    m_notMonOrDatFileDataFileList.Add(dataFile);
                }
                else if (!dataFile.IsDataHeaderOk)
                {
                    m_corruptedValuesErrorDataFileList.Add(dataFile);
                }
                else if (!dataFile.IsRightVersion)
                {
                    m_versionErrorDataFileList.Add(dataFile);
                }
                else
                {
                    m_wrongFileFormatDataFileList.Add(dataFile);
                }
            }
        }

        private CompensationStatus CheckBaroCompStatusMonFileCreatedByLdmOrEnviroMon(DataFile dataFile)
        {
            // Repeats the caller's condition, so the method can be called for any file. For other
            // files it returns their current BaroCompStatus unchanged.
            if (dataFile.IsLdmMonFile || dataFile.IsEsense)
            {
                if (!dataFile.IsFlowman && !dataFile.IsBarometricData)
                {
                    //ask user
                    {
                        CompensationStatus compensationStatus;
                        AskUserForBaroCompStatus(dataFile.FilePath, out compensationStatus);

                        // A file flagged IsLoseData can't be fully compensated. A Compensated
                        // answer is downgraded to PartiallyCompensated, while other answers pass
                        // through.
                        if (dataFile.IsLoseData && (compensationStatus == CompensationStatus.Compensated))
                        {
                            compensationStatus = CompensationStatus.PartiallyCompensated;
                        }

                        return compensationStatus;
                    }
                }
            }

            return dataFile.BaroCompStatus;
        }

        #endregion

        #region AskUser

        /// <summary>
        /// Raised once per qualifying file during validation. The handler's out value becomes that
        /// file's BaroCompStatus.
        /// </summary>
        public event AskUserBaroCompStatusEvent AskUserBaroCompStatus;

        /// <summary>
        /// Asks the user for the compensation status of the file.
        /// </summary>
        /// <param name="fileName">Path of the datafile</param>
        /// <param name="compensationStatus">The compensation status</param>
        public void AskUserForBaroCompStatus(String fileName, out CompensationStatus compensationStatus)
        {
            // Assigned before the event because the null-conditional call skips the handler when
            // there is no subscriber, leaving Uncompensated as the answer.
            compensationStatus = CompensationStatus.Uncompensated;

            AskUserBaroCompStatus?.Invoke(fileName, out compensationStatus);
        }

        #endregion

        #region BarometricCompensation

        private DataSeriesSettings GetDataSeriesSettingsBaroData(DateTime minDate, DateTime maxDate, string inSerialNumber)
        {
            // Uses the parameterless constructor, then overrides settings. The SampleRate setter
            // runs SetSampleRate on "00 01:00:00 0": days "00" is skipped and hours "01" gives
            // SampleRateValue 1 with unit "H".
            return new DataSeriesSettings { DownloadTime = DateTime.Now,
                StartTime = minDate, EndTime = maxDate,
                SampleMode  = "T   ", SampleRate = "00 01:00:00 0",
                InstrumentNumber = string.Empty, SerialInformation = inSerialNumber,
                Master = new ValueUnit(0,"cm"), CompensationStatusID = CompensationStatus.Uncompensated
            };
        }

        /// <summary>
        /// Slot 0 is always pressure, so at least one channel is required. Temperature fills slot 1
        /// only with two or more channels, and any further slots stay null.
        /// </summary>
        private LoggerParameter[] GetLoggerParameterCollectionBaroData(int inNumberOfChannels, String inSerialNumber, BaroImportSetting importSetting)
        {
            int numberOfChannels = inNumberOfChannels;
            LoggerUnchangeableInformation info = new LoggerUnchangeableInformation(inSerialNumber);

            int typeId = info.TypeID;

            LoggerParameter[] loggerParameters = new LoggerParameter[numberOfChannels];

            // Logger Pressure
            var parType = Logger.GetParameterType(typeId, 0);
            // The pressure limits of 400 and 750 cmH2O are converted into the unit chosen for
            // import, so the limits match the imported values.
            var minPressure = UnitConverter.Pressure.Convert(400, "cmH2O", importSetting.PressureValue);
            var maxPressure = UnitConverter.Pressure.Convert(750, "cmH2O", importSetting.PressureValue);
            loggerParameters[0] = new LoggerParameter(nameof(ParameterType.DiverPressure), parType, minPressure, maxPressure, importSetting.PressureValue) { ParameterID = -100 };

            // Logger Temperature
            if (inNumberOfChannels >= 2)
            {
                // The parameter type for each slot comes from the logger type ID and the channel
                // index (0 for pressure, 1 for temperature).
                parType = Logger.GetParameterType(typeId, 1);

                var minTemperature = UnitConverter.Temperature.Convert(-20, "°C", importSetting.TemperatureValue);
                var maxTemperature = UnitConverter.Temperature.Convert(80, "°C", importSetting.TemperatureValue);
                maxTemperature -= UnitConverter.Temperature.Convert(-20, "°C", importSetting.TemperatureValue); 

                loggerParameters[1] = new LoggerParameter(nameof(ParameterType.Temperature), parType, minTemperature, maxTemperature, importSetting.TemperatureValue) { ParameterID = -99 };
            }

            return loggerParameters;
        }

        /// <summary>
        /// Fills the records of each channel row by row. A value whose text does not parse as a
        /// double is skipped for that channel only; the row's other channel can still be added.
        /// </summary>
        private void GetLoggerRecordCollectionBaroData(DataTable dataTableRecords, int numberOfChannels, String serialNumber, LoggerParameter[] loggerParameters)
        {
            // Any exception, such as a timestamp cell that is not a DateTime, ends the loop at
            // that row. Records already added are kept.
            try
            { 
                foreach (DataRow dr in dataTableRecords.Rows)
                {
                    DateTime timestamp = (DateTime)dr["timestamp"];
                    
                    double pressureValue;
                    // The cell is turned into text and parsed with the current culture's number
                    // format. A value written with another decimal separator may parse differently
                    // or be skipped.
                    if (double.TryParse(dr["pressure"].ToString(), out pressureValue))
                    {
                        // pressure parameter
                        loggerParameters[0].Records.Add(new LoggerRecord(timestamp, pressureValue, serialNumber, false));
                    }

                    // if temp parameter is selected when importing
                    double tempValue;
                    // The temperature column is read only when two or more channels are imported,
                    // so a one-channel table needs no temperature column.
                    if ((numberOfChannels >= 2) && double.TryParse(dr["temperature"].ToString(), out tempValue))
                    {
                        // temperature parameter
                        loggerParameters[1].Records.Add(new LoggerRecord(timestamp, tempValue, serialNumber, false));
                    }
                }
            }
            catch
            {
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Created lazily on first access. Every caller shares this one instance and its file lists
        /// until DisposeInstanceIfExists drops it.
        /// </summary>
        public static ImportingController Instance => m_importController ?? (m_importController = new ImportingController());

        /// <summary>
        /// Only clears the static reference. The next access to Instance builds a new controller
        /// with empty lists and LastDataSerieSaved at 0.
        /// </summary>
        public static void DisposeInstanceIfExists()
        {
            if (m_importController != null)
            {
                m_importController = null;
            }
        }

        /// <summary>
        /// Protected, so outside code reaches the controller through Instance. Only m_dataFileList
        /// needs setting here; the outcome lists are built by their field initializers.
        /// </summary>
        protected ImportingController()
        {
            m_dataFileList = new List<DataFile>();
        }

        public bool IsImportingDATFile { get; set; }
        /// <summary>
        /// Set only by the two save paths. It holds -1 after a run in which no series was saved
        /// with a real ID.
        /// </summary>
        public int LastDataSerieSaved { get; private set; }

        #endregion


        #region Variables

        /// <summary>
        /// Backing field for Instance. Null until first access and again after
        /// DisposeInstanceIfExists.
        /// </summary>
        private static ImportingController m_importController;

        /// <summary>
        /// Outcome lists of the import log. They are rebuilt in BuildListImportLists, except
        /// m_invalidDataFileList, which RemoveWrongDataFiles fills.
        /// </summary>
        private readonly IList<DataFile> m_badValuesErrorDataFileList = new List<DataFile>();
        private readonly IList<DataFile> m_baroCompMethodsNotEqualDataFileList = new List<DataFile>();
        private readonly IList<DataFile> m_corruptedValuesErrorDataFileList = new List<DataFile>();
        private readonly IList<DataFile> m_creatorErrorDataFileList = new List<DataFile>();
        private readonly IList<DataFile> m_importedSuccessfullyDataFileList = new List<DataFile>();
        private readonly IList<DataFile> m_importedWithWarningsDataFileList = new List<DataFile>();
        private readonly IList<DataFile> m_invalidDataFileList = new List<DataFile>();
        private readonly IList<DataFile> m_loggerTypeNotSupportedDataFileList = new List<DataFile>();
        private readonly IList<DataFile> m_noDataInFileList = new List<DataFile>();
        private readonly IList<DataFile> m_notMonOrDatFileDataFileList = new List<DataFile>();
        private readonly IList<DataFile> m_versionErrorDataFileList = new List<DataFile>();
        private readonly IList<DataFile> m_wrongFileFormatDataFileList = new List<DataFile>();

        /// <summary>
        /// Working set of the current batch. It is filled by ValidateDataFiles, pruned by
        /// RemoveWrongDataFiles and read by the save methods and the log builder.
        /// </summary>
        private readonly List<DataFile> m_dataFileList;

        private static readonly NLog.Logger nLogger = LogManager.GetCurrentClassLogger();
        #endregion
    }
}
