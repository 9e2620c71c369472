/*
 * Imports location settings from a delimited text file in three stages driven by a
 * BackgroundWorker. ReadAndParseFile reads raw lines into a table that starts with message and
 * status columns. MapImportDataToLocationSettings turns the chosen columns into typed setting
 * columns and flags each row with errors or warnings. SaveLocationSettings writes the accepted
 * rows through the LocationController and returns a text log. The column map array links the
 * stages: positions 0 to 8 select the source columns for location name, sequence number, cable
 * length, top of casing, action, sample rate, instructions, maximum manual difference and maximum
 * time difference, and an entry equal to AppStrings.appDoNotImport marks that setting as not
 * mapped.
 */
using CsvHelper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace DiverOffice.BL
{

    public class ImportLocationSettings
    {
        /// <summary>
        /// Assigned by the caller and copied into the status column of parsed and mapped rows.
        /// </summary>
        public Image ErrorSymbol;
        /// <summary>
        /// NumErrorsAfterMapping and NumWarningsAfterMapping are reset at the start of each mapping
        /// run, and NumErrorsAfterParsing at the start of each file read; a mapped row adds to at
        /// most one of the two mapping counters.
        /// </summary>
        public int NumErrorsAfterMapping = 0;
        public int NumErrorsAfterParsing = 0;
        public int NumWarningsAfterMapping = 0;
        public Image OkSymbol;
        public Image WarningSymbol;
        /// <summary>
        /// Shared controller instance, used to check whether a location name already exists while
        /// mapping.
        /// </summary>
        private LocationController locationController = LocationController.GetInstance();
        /// <summary>
        /// Per-row flags set by SetErrorLocationSettingsRow and cleared at the start of each mapped
        /// row, so that a row is counted once, as an error or otherwise as a warning.
        /// </summary>
        private bool m_atLeastOneError = false;
        private bool m_atLeastOneWarning = false;

        /// <summary>
        /// Create data table with all data that can be imported. Location name is required to import.
        /// </summary>
        /// <param name="bw">Backgroundworker.</param>
        /// <param name="dataTableImportData">Read all raw data in DataTable.</param>
        /// <param name="columnMap">Array with records with "-do not import" if column shouldn't be imported.</param>
        /// <param name="addMonitoringPoint">Missing monitoringpoint names will be added.</param>
        /// <returns>Datatable with mapped importdata.</returns>
        public DataTable MapImportDataToLocationSettings(BackgroundWorker bw, DataTable dataTableImportData, string[] columnMap, bool addMonitoringPoint)
        {
            // Output column order is fixed: status, message, location, then the typed settings at
            // indexes 3 to 10. SaveLocationSettingsToDatabase reads values by these indexes, so
            // reordering the columns here breaks saving.
            DataTable dataTableMapLocationSettings = new DataTable();

            dataTableMapLocationSettings.Columns.Add("status", typeof(Image));
            dataTableMapLocationSettings.Columns.Add("message", typeof(string));
            dataTableMapLocationSettings.Columns.Add(DestinationMap.location.ToString(), typeof(string));
            dataTableMapLocationSettings.Columns.Add(DestinationMap.field_sequence_number.ToString(), typeof(int));
            dataTableMapLocationSettings.Columns.Add(DestinationMap.cablelength.ToString(), typeof(decimal));
            dataTableMapLocationSettings.Columns.Add(DestinationMap.topofcasing.ToString(), typeof(decimal));
            dataTableMapLocationSettings.Columns.Add(DestinationMap.field_action_diver.ToString(), typeof(string));
            dataTableMapLocationSettings.Columns.Add(DestinationMap.field_sample_rate.ToString(), typeof(string));
            dataTableMapLocationSettings.Columns.Add(DestinationMap.field_instructions.ToString(), typeof(string));
            dataTableMapLocationSettings.Columns.Add(DestinationMap.maxdifferencemanualmeasurementdiver.ToString(), typeof(decimal));
            dataTableMapLocationSettings.Columns.Add(DestinationMap.field_max_project_time_and_diver_time_difference.ToString(), typeof(decimal));
            NumErrorsAfterMapping = 0;
            NumWarningsAfterMapping = 0;
            // i counts the processed rows for progress, and ProgressPercentOld keeps the same
            // percentage from being reported twice.
            int i = 0;
            int ProgressPercentOld = 0;

            foreach (DataRow dataRowOld in dataTableImportData.Rows)
            {
                DataRow dataRowNew = dataTableMapLocationSettings.NewRow();

                // The location column is read before the do-not-import check. This works because
                // CreateHeader adds a trailing column named AppStrings.appDoNotImport, so indexing
                // by that name does not throw.
                string locationName = dataRowOld[columnMap[0]].ToString();
                bool isLocationEmpty = string.IsNullOrEmpty(locationName);
                bool isLocationNew = false;
                if (!isLocationEmpty)
                {
                    // DoesLocationNameExist is only queried for non-empty names, and a new name is
                    // only an error when addMonitoringPoint is false.
                    isLocationNew = locationController.DoesLocationNameExist(locationName) == false;
                }
                // If no location column is mapped, every row is treated as having an empty name
                // and becomes an error row.
                if (columnMap[0].ToString().Equals(AppStrings.appDoNotImport))
                {
                    isLocationNew = false;
                    isLocationEmpty = true;
                }
                dataRowNew["message"] = string.Empty;
                dataRowNew["status"] = OkSymbol;
                // The per-row flags must be cleared before any SetErrorLocationSettingsRow call
                // for this row.
                m_atLeastOneError = false;
                m_atLeastOneWarning = false;

                // && binds tighter than ||, so the row is an error when the name is empty, or when
                // the name is new and adding is not allowed. Such rows keep only the location and
                // the message and skip every setting column.
                if (isLocationNew && !addMonitoringPoint || isLocationEmpty)
                {
                    dataRowNew["location"] = locationName;
                    dataRowNew["message"] = AppStrings.appMsgErrLocationMissing;
                    dataRowNew["status"] = ErrorSymbol;
                    NumErrorsAfterMapping++;
                }
                else if (!LocationController.IsValidLocationName(locationName).Item1)
                {
                    // Reached when the name fails LocationController.IsValidLocationName, of which
                    // only the Item1 flag is checked. The row becomes an error like a missing
                    // location, and no settings are parsed.
                    dataRowNew["location"] = locationName;
                    dataRowNew["message"] = AppStrings.appMsgInvalidLocationName;
                    dataRowNew["status"] = ErrorSymbol;
                    NumErrorsAfterMapping++;
                }
                else
                {
                    // With a valid name, each mapped setting below is parsed on its own. A failed
                    // parse stores DBNull and records a warning for an empty source cell or an
                    // error for a non-empty invalid one, so one bad value does not stop the
                    // others.
                    dataRowNew[DestinationMap.location.ToString()] = dataRowOld[columnMap[0]].ToString();
                    if (!columnMap[1].ToString().Equals(AppStrings.appDoNotImport))
                    {
                        int convertedInteger;
                        // Example: '12' stores 12; '12.5' or 'abc' fails int.TryParse and becomes
                        // an error, while an empty cell becomes a warning.
                        bool converted = int.TryParse(dataRowOld[columnMap[1]].ToString(), out convertedInteger);
                        if (converted)
                        {
                            dataRowNew[DestinationMap.field_sequence_number.ToString()] = convertedInteger;
                        }
                        else
                        {
                            dataRowNew[DestinationMap.field_sequence_number.ToString()] = DBNull.Value;
                            SetErrorLocationSettingsRow(dataRowNew, dataRowOld, columnMap[1]);
                        }
                    }
                    if (!columnMap[2].ToString().Equals(AppStrings.appDoNotImport))
                    {
                        decimal converted;
                        // Decimal settings use Utility.ParseDecimal; the same pattern repeats for
                        // top of casing and for the two maximum-difference columns.
                        bool hasValue = Utility.ParseDecimal(dataRowOld[columnMap[2]].ToString(), out converted);
                        if (hasValue)
                        {
                            dataRowNew[DestinationMap.cablelength.ToString()] = converted;
                        }
                        else
                        {
                            dataRowNew[DestinationMap.cablelength.ToString()] = DBNull.Value;
                            SetErrorLocationSettingsRow(dataRowNew, dataRowOld, columnMap[2]);
                        }
                    }
                    if (!columnMap[3].ToString().Equals(AppStrings.appDoNotImport))
                    {
                        decimal converted;
                        bool hasValue = Utility.ParseDecimal(dataRowOld[columnMap[3]].ToString(), out converted);
                        if (hasValue)
                        {
                            dataRowNew[DestinationMap.topofcasing.ToString()] = converted;
                        }
                        else
                        {
                            dataRowNew[DestinationMap.topofcasing.ToString()] = DBNull.Value;
                            SetErrorLocationSettingsRow(dataRowNew, dataRowOld, columnMap[3]);
                        }
                    }
                    if (!columnMap[4].ToString().Equals(AppStrings.appDoNotImport))
                    {
                        string actionDiver;
                        // On a match IsValidAction returns the short name as stored in the allowed
                        // list, and that name is what goes into the table.
                        bool validAction = IsValidAction(dataRowOld[columnMap[4]].ToString(), out actionDiver);
                        if (validAction)
                        {
                            dataRowNew[DestinationMap.field_action_diver.ToString()] = actionDiver;
                        }
                        else
                        {
                            dataRowNew[DestinationMap.field_action_diver.ToString()] = DBNull.Value;
                            SetErrorLocationSettingsRow(dataRowNew, dataRowOld, columnMap[4]);
                        }
                    }
                    if (!columnMap[5].ToString().Equals(AppStrings.appDoNotImport))
                    {
                        // The sample rate is stored as its original text once it passes the
                        // three-character format check.
                        bool validSampleRate = IsValidSampleRate(dataRowOld[columnMap[5]].ToString());
                        if (validSampleRate)
                        {
                            dataRowNew[DestinationMap.field_sample_rate.ToString()] = dataRowOld[columnMap[5]].ToString();
                        }
                        else
                        {
                            dataRowNew[DestinationMap.field_sample_rate.ToString()] = DBNull.Value;
                            SetErrorLocationSettingsRow(dataRowNew, dataRowOld, columnMap[5]);
                        }
                    }
                    if (!columnMap[6].ToString().Equals(AppStrings.appDoNotImport))
                    {
                        // Instructions are never rejected but are cut to at most 4000 characters;
                        // for example, a 4500-character text keeps its first 4000.
                        dataRowNew[DestinationMap.field_instructions.ToString()] = dataRowOld[columnMap[6]].ToString().Substring(0, Math.Min(dataRowOld[columnMap[6]].ToString().Length, 4000));
                    }
                    if (!columnMap[7].ToString().Equals(AppStrings.appDoNotImport))
                    {
                        decimal converted;
                        bool hasValue = Utility.ParseDecimal(dataRowOld[columnMap[7]].ToString(), out converted);
                        if (hasValue)
                        {
                            dataRowNew[DestinationMap.maxdifferencemanualmeasurementdiver.ToString()] = converted;
                        }
                        else
                        {
                            dataRowNew[DestinationMap.maxdifferencemanualmeasurementdiver.ToString()] = DBNull.Value;
                            SetErrorLocationSettingsRow(dataRowNew, dataRowOld, columnMap[7]);
                        }
                    }
                    if (!columnMap[8].ToString().Equals(AppStrings.appDoNotImport))
                    {
                        decimal converted;
                        bool hasValue = Utility.ParseDecimal(dataRowOld[columnMap[8]].ToString(), out converted);
                        if (hasValue)
                        {
                            dataRowNew[DestinationMap.field_max_project_time_and_diver_time_difference.ToString()] = converted;
                        }
                        else
                        {
                            dataRowNew[DestinationMap.field_max_project_time_and_diver_time_difference.ToString()] = DBNull.Value;
                            SetErrorLocationSettingsRow(dataRowNew, dataRowOld, columnMap[8]);
                        }
                    }
                    // A row with a valid name adds at most one to the counters, and an error takes
                    // precedence over a warning when the row has both.
                    if (m_atLeastOneError)
                    {
                        NumErrorsAfterMapping++;
                    }
                    else if (m_atLeastOneWarning)
                    {
                        NumWarningsAfterMapping++;
                    }

                }
                // The row is added before the cancellation check, so a cancelled run returns every
                // row handled so far, including the current one.
                dataTableMapLocationSettings.Rows.Add(dataRowNew);
                if (bw.CancellationPending)
                {
                    break;
                }
                // The pre-increment counts the current row, and integer division gives whole
                // percents; for example, 3 of 250 rows gives 300/250 = 1. Progress is only
                // reported when the percentage rises.
                int ProgressPercent = 100 * ++i / dataTableImportData.Rows.Count;
                if (ProgressPercent > ProgressPercentOld)
                {
                    bw.ReportProgress(ProgressPercent);
                    ProgressPercentOld = ProgressPercent;
                }
            }
            return dataTableMapLocationSettings;
        }

        /// <summary>
        /// Reads the delimited file line by line into a DataTable. Lines before startImportAtRow
        /// (counted from 1) are skipped, the line at startImportAtRow defines the columns, and
        /// lines with fewer than inMinimumColumns fields become error rows. Reading stops early
        /// when the worker is cancelled.
        /// </summary>
        public DataTable ReadAndParseFile(BackgroundWorker bw, string fileName, bool includesHeader, int startImportAtRow, string[] delimiters, bool dataEnclosedInQuotes, int inMinimumColumns)
        {
            DataTable dataTableImportData = new DataTable();
            // i is the 1-based number of the record being read. It is advanced in finally, so
            // malformed lines count too.
            int i = 1;
            FileInfo fileInfo = new FileInfo(fileName);
            // The total file size is the denominator for byte-based progress.
            long totalfilebytes = fileInfo.Length;
            Int64 readbytes = 0;
            Int64 linenumber = 0;
            using (Microsoft.VisualBasic.FileIO.TextFieldParser parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(fileName, Encoding.Default))
            {
                parser.HasFieldsEnclosedInQuotes = dataEnclosedInQuotes;
                parser.SetDelimiters(delimiters);
                NumErrorsAfterParsing = 0;

                while (!parser.EndOfData && !bw.CancellationPending)
                {
                    string[] fields;
                    try
                    {
                        // LineNumber is captured before ReadFields because reading advances it,
                        // and the captured value labels the line in a malformed-line error row.
                        linenumber = parser.LineNumber;
                        fields = parser.ReadFields();
                        foreach (var field in fields)
                        {
                            // Bytes read are estimated from the field texts plus one per field for
                            // a delimiter. Quotes and line breaks are not counted, so progress may
                            // not reach 100.
                            readbytes += Encoding.Default.GetByteCount(field);
                            readbytes += 1;
                        }
                        if (i >= startImportAtRow)
                        {
                            if (i == startImportAtRow)
                            {
                                // The first imported line builds the columns: with a header its
                                // values become column names, otherwise generated names are used.
                                // Without a header, that same line is also stored as the first
                                // data row.
                                dataTableImportData = CreateHeader(fields, includesHeader);
                                if (!includesHeader)
                                {
                                    dataTableImportData = ParseTextLine(dataTableImportData, fields, inMinimumColumns);
                                }
                            }
                            else
                            {
                                dataTableImportData = ParseTextLine(dataTableImportData, fields, inMinimumColumns);
                            }
                        }
                    }
                    catch (Microsoft.VisualBasic.FileIO.MalformedLineException ex)
                    {
                        // A malformed line is replaced by a three-field record: the line label, a
                        // message, and an empty field. A delimiter problem is reported with
                        // AppStrings.appMsgErrDelimiter instead of the parser's own text.
                        fields = new string[3];
                        fields[0] = "Line " + linenumber.ToString();
                        if (ex.Message.ToUpper().Contains("DELIMITER"))
                        {
                            fields[1] = AppStrings.appMsgErrDelimiter;
                        }
                        else
                        {
                            fields[1] = ex.Message;
                        }
                        fields[2] = string.Empty;
                        // If ParseTextLine did not already count this record as an error, the
                        // counter is raised here, so each malformed line adds exactly one error.
                        var errorsBefore = NumErrorsAfterParsing;
                        dataTableImportData = ParseTextLine(dataTableImportData, fields, inMinimumColumns);
                        if (NumErrorsAfterParsing == errorsBefore)
                        {
                            NumErrorsAfterParsing++;
                        }
                    }
                    finally
                    {
                        i++;
                        // Example: 512 of 2048 bytes read gives 25. Progress is reported after
                        // every line, including skipped and malformed ones, with 100 as the user
                        // state.
                        int progressPercent = (int)(readbytes / (double)totalfilebytes * 100);
                        bw.ReportProgress(progressPercent, 100);
                    }
                }
            }//using parser
            return dataTableImportData;
        }

        /// <summary>
        /// Saves each mapped row whose message holds neither the missing-location nor the
        /// invalid-name error. Each location is sorted into imported, updated or not imported, with
        /// any mapping message attached, and the log is built from these three lists.
        /// </summary>
        public StringBuilder SaveLocationSettings(BackgroundWorker bw, DataTable dataTableLocationSettings, string[] unitList, bool addLocationIfNotExists, string[] columnMap)
        {
            List<(string Name, string Message)> importedLocations = new List<(string Name, string Message)>();
            List<(string Name, string Message)> updatedLocations = new List<(string Name, string Message)>();
            List<(string Name, string Message)> notImportedLocations = new List<(string Name, string Message)>();

            int i = 1;
            int ProgressPercentOld = 0;
            foreach (DataRow row in dataTableLocationSettings.Rows)
            {
                // Progress is computed before the row is saved and starts from 1, so a single-row
                // table reports 100 before saving that row.
                int ProgressPercent = 100 * i++ / dataTableLocationSettings.Rows.Count;
                if (ProgressPercent > ProgressPercentOld)
                {
                    bw.ReportProgress(ProgressPercent);
                    ProgressPercentOld = ProgressPercent;
                }
                // Index 2 is the location column of the table built by
                // MapImportDataToLocationSettings.
                string locationName = row[2].ToString();
                string messageImportStatus = row["message"].ToString();

                // Rows with other mapping errors are still saved. SaveLocationSettingsToDatabase
                // parses each value again and reports failures as a with-errors status, and the
                // mapping message is then kept in the log.
                if (!messageImportStatus.Contains(AppStrings.appMsgErrLocationMissing) && !messageImportStatus.Contains(AppStrings.appMsgInvalidLocationName))
                {
                    var saveResult = SaveLocationSettingsToDatabase(row, unitList, addLocationIfNotExists, columnMap);
                    if (saveResult == LocationImportStatus.imported)
                    {
                        importedLocations.Add(new(locationName, ""));
                    }
                    else if (saveResult == LocationImportStatus.updated)
                    {
                        updatedLocations.Add(new(locationName, ""));
                    }
                    else if (saveResult == LocationImportStatus.importedwitherrors)
                    {
                        importedLocations.Add(new(locationName, messageImportStatus));
                    }
                    else if (saveResult == LocationImportStatus.updatedwitherrors)
                    {
                        updatedLocations.Add(new(locationName, messageImportStatus));
                    }
                    else
                    {
                        // The remaining status is notimported: the location did not exist and
                        // adding it was not allowed.
                        notImportedLocations.Add(new(locationName, ""));
                    }
                }
                else
                {
                    notImportedLocations.Add(new (locationName, messageImportStatus));
                }
            }
            return BuildLog(importedLocations, updatedLocations, notImportedLocations);
        }

        /// <summary>
        /// Writes a summary section with one count line per group. It then writes a details section
        /// that repeats each count line, followed by one entry per location with its message and a
        /// blank line after each group.
        /// </summary>
        private StringBuilder BuildLog(List<(string Name, string Message)> importedLocations,
            List<(string Name, string Message)> updatedLocations,
            List<(string Name, string Message)> notImportedLocations)
        {
            StringBuilder log = new StringBuilder();
            LogBuilder.AddSummarySectionTitleToLog(ref log);
            LogBuilder.AddTimeStampToLog(ref log);
            LogBuilder.AddSummaryLineToLog(AppStrings.appImportManualMeasurementLogImported, importedLocations.Count, AppStrings.appBuildLogMonitoringPoints, ref log);
            LogBuilder.AddSummaryLineToLog(AppStrings.appBuildLogUpdated, updatedLocations.Count, AppStrings.appBuildLogMonitoringPoints, ref log);
            LogBuilder.AddSummaryLineToLog(AppStrings.appImportManualMeasurementLogNotImported, notImportedLocations.Count, AppStrings.appBuildLogMonitoringPoints, ref log);

            LogBuilder.AddDetailsSectionTitleToLog(ref log);
            LogBuilder.AddSummaryLineToLog(AppStrings.appImportManualMeasurementLogImported, importedLocations.Count, AppStrings.appBuildLogMonitoringPoints, ref log);
            importedLocations.ForEach(x =>
            {
                LogBuilder.AddItemToLog(x.Name, x.Message, ref log);
            });
            log.AppendLine();

            LogBuilder.AddSummaryLineToLog(AppStrings.appBuildLogUpdated, updatedLocations.Count, AppStrings.appBuildLogMonitoringPoints, ref log);
            updatedLocations.ForEach(x =>
            {
                LogBuilder.AddItemToLog(x.Name, x.Message, ref log);
            });
            log.AppendLine();

            LogBuilder.AddSummaryLineToLog(AppStrings.appImportManualMeasurementLogNotImported, notImportedLocations.Count, AppStrings.appBuildLogMonitoringPoints, ref log);
            notImportedLocations.ForEach(x =>
            {
                LogBuilder.AddItemToLog(x.Name, x.Message, ref log); 
            });
            log.AppendLine();

            return log;
        }

        /// <summary>
        /// Create the header with names of the imported data set.
        /// </summary>
        /// <param name="fields">Array of strings with name of columns.</param>
        /// <param name="includesHeader">Generate template column names, when false.</param>
        /// <returns>Datatable with columnNames with template names "Col1", ...</returns>
        private DataTable CreateHeader(string[] fields, bool includesHeader)
        {
            // Columns 0 and 1 are message and status, and ParseTextLine writes field values from
            // index 2 onward.
            DataTable dataTableHeader = new DataTable();
            dataTableHeader.Columns.Add("message", typeof(string));
            dataTableHeader.Columns.Add("status", typeof(Image));
            int i = 1;
            foreach (string fieldName in fields)
            {
                if (includesHeader)
                {
                    dataTableHeader.Columns.Add(fieldName);
                    i++;
                }
                else
                {
                    // Without a header, each name combines the field's position and its value in
                    // the first line; for example, fields 'A1' and '3.5' give 'Col1 (A1)' and
                    // 'Col2 (3.5)'.
                    dataTableHeader.Columns.Add(string.Format("Col{0} ({1})", i++, fieldName));
                }
            }
            // This trailing column named AppStrings.appDoNotImport lets a column map entry with
            // that value be indexed like any real column.
            dataTableHeader.Columns.Add(AppStrings.appDoNotImport, typeof(string));
            return dataTableHeader;
        }

        private bool IsValidAction(string actionInput, out string actionDiver)
        {
            // The allowed actions come from the DiverFieldActionItems table of a newly constructed
            // Location.
            var items = new Location().DiverFieldActionItems;
            // Single quotes are doubled so that an input containing an apostrophe stays a literal
            // inside the DataTable.Select filter string.
            var actionItems = items.Select("short_name = '" + actionInput.Replace("'", "''") + "'");
            if (actionItems.Length != 0)
            {
                // On a match the first row's short_name is returned; otherwise the input is echoed
                // back with false.
                actionDiver = actionItems[0]["short_name"].ToString();
                return true;
            }
            else
            {
                actionDiver = actionInput;
                return false;
            }
        }

        private bool IsValidSampleRate(string sampleRate)
        {
            bool isValid;
            // The format is one unit letter followed by two digits: 'M15' and 's05' pass, since
            // the letter is upper-cased first, while 'H00', 'M5', 'X10' and 'M150' fail.
            if (sampleRate.Length == 3)
            {
                string secHrsMin = sampleRate.Substring(0, 1).ToUpper();
                bool isConverted = int.TryParse(sampleRate.Substring(1, 2), out int newSampleRate);

                isValid = isConverted
                    && newSampleRate >= 1
                    && newSampleRate <= 99
                    && (secHrsMin == "S"
                    || secHrsMin == "M"
                    || secHrsMin == "H");
            }
            else
            {
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// Add parsed text to the dataTable
        /// </summary>
        private DataTable ParseTextLine(DataTable dataTableImportData, string[] fields, int inMinimumColumns)
        {
            try
            {
                // A line is an error when it has fewer than inMinimumColumns fields, or when the
                // table has fewer than four columns, meaning the header has no field columns
                // besides message, status and the trailing do-not-import column.
                if (fields.Length < inMinimumColumns || dataTableImportData.Columns.Count < 4)
                {
                    // A line that arrives before any header exists gets an empty generated header
                    // of three columns; for example, a malformed first line keeps only its first
                    // field, the 'Line N' label.
                    if (dataTableImportData.Columns.Count == 0)
                    {
                        dataTableImportData = CreateHeader(new string[0], false);
                    }
                    DataRow dataRow = dataTableImportData.NewRow();
                    dataRow[0] = "Error";
                    dataRow[1] = ErrorSymbol;
                    // Error rows copy only as many fields as there are columns after message and
                    // status.
                    for (int i = 0; i < Math.Min(dataTableImportData.Columns.Count - 2, fields.Length); i++)
                    {
                        dataRow[i + 2] = fields[i];
                    }
                    dataTableImportData.Rows.Add(dataRow);
                    NumErrorsAfterParsing++;
                }
                else
                {
                    DataRow dataRow = dataTableImportData.NewRow();
                    dataRow[0] = "OK";
                    dataRow[1] = OkSymbol;
                    // OK rows copy fields by position: fields beyond the columns are dropped, and
                    // columns without a field stay empty.
                    for (int i = 0; i < dataTableImportData.Columns.Count - 2; i++)
                    {
                        if (i < fields.Length)
                        {
                            dataRow[i + 2] = fields[i];
                        }
                    }
                    dataTableImportData.Rows.Add(dataRow);
                }
            }
            catch (Microsoft.VisualBasic.FileIO.MalformedLineException ex)
            {
                var row = dataTableImportData.NewRow();
                row[1] = AppStrings.appMsgError + ex?.ToString();
                dataTableImportData.Rows.Add(row);
            }
            return dataTableImportData;
        }

        /// <summary>
        /// Save mapped data of one row to the database.
        /// </summary>
        private LocationImportStatus SaveLocationSettingsToDatabase(DataRow dataRowLocationSettings, string[] unitList, bool addLocationIfNotExists, string[] columnMap)
        {
            // The result starts as imported for a newly added location or as updated for an
            // existing one. Any setting that fails to parse downgrades it to a with-errors status.
            // A missing location with adding disabled returns notimported before anything is
            // written.
            LocationImportStatus result;
            LocationController locationController = LocationController.GetInstance();
            string locationName = dataRowLocationSettings[2].ToString();
            Location location = locationController.GetExistingLocation(locationName);
            if (location is null)
            {
                if (addLocationIfNotExists)
                {
                    location = locationController.AddNewLocation(new Location(locationName, false));
                    result = LocationImportStatus.imported;
                }
                else
                {
                    return LocationImportStatus.notimported;
                }
            }
            else
            {
                result = LocationImportStatus.updated;
            }
            try
            {
                // unitList holds unit names by column map position: [2] for cable length, [3] for
                // top of casing and [7] for the maximum manual difference.
                bool lengthUnitOfFileEqualsLocationLengthUnit = unitList[2] == unitList[3];
                bool hasUnit = location.LengthUnitID != null;
                // unit is only read when the location has its own length unit, and in that case it
                // is replaced by that unit first.
                var unit = ApplicationUnitController.GetInstance().CurrentApplicationUnits.LengthUnit;
                if (hasUnit)
                {
                    unit = ApplicationUnitController.GetInstance().GetUnitByUnitIdParameterType(location.LengthUnitID.Value, ParameterType.Length);
                }
              
                if (columnMap[2] != AppStrings.appDoNotImport)
                {
                    // Cable length is parsed again from column 4 of the mapped row. With a
                    // location unit it is converted from the file's cable unit into that unit;
                    // otherwise it is stored in the file's unit unchanged.
                    bool isConverted = double.TryParse(dataRowLocationSettings[4].ToString(), out double newCableLength);
                    if (isConverted)
                    {
                        ValueUnit newCableLengthValueUnit;
                        if (hasUnit)
                        {
                            newCableLength = UnitConvertWrapper.ConvertValueFromSourceToDestination(newCableLength, unitList[2], unit.ExportName, ParameterType.Length);
                            newCableLengthValueUnit = new ValueUnit(newCableLength, unit.ExportName);
                        }
                        else
                        {
                            newCableLengthValueUnit = new ValueUnit(newCableLength, unitList[2]);
                        }
                        location.CableLength = newCableLengthValueUnit;
                    }
                    else
                    {
                        UpdateStatusWithErrors(ref result);
                    }
                }
                if (columnMap[3] != AppStrings.appDoNotImport)
                {
                    bool isConverted = double.TryParse(dataRowLocationSettings[5].ToString(), out double newTopOfCasing);
                    if (isConverted)
                    {
                        ValueUnit newTopOfCasingValueUnit;
                        if (hasUnit)
                        {
                            newTopOfCasing = UnitConvertWrapper.ConvertValueFromSourceToDestination(newTopOfCasing, unitList[3], unit.ExportName, ParameterType.Length);
                            newTopOfCasingValueUnit = new ValueUnit(newTopOfCasing, unit.ExportName);
                        }
                        // Location doesn't have unit (for backwards-compatibility)
                        else if (!lengthUnitOfFileEqualsLocationLengthUnit)
                        {
                            // When the two file units differ, top of casing is converted into the
                            // file's cable length unit, so both lengths end up in one unit; for
                            // example, a top of casing in centimetres with cable length in metres
                            // is stored in metres.
                            newTopOfCasing = UnitConvertWrapper.ConvertValueFromSourceToDestination(newTopOfCasing, unitList[3], unitList[2], ParameterType.Length);
                            newTopOfCasingValueUnit = new ValueUnit(newTopOfCasing, unitList[2]);
                        }
                        else
                        {
                            newTopOfCasingValueUnit = new ValueUnit(newTopOfCasing, unitList[2]);
                        }
                        location.TopOfCasing = newTopOfCasingValueUnit;
                    }
                    else
                    {
                        UpdateStatusWithErrors(ref result);
                    }
                }
                if (columnMap[1] != AppStrings.appDoNotImport)
                {
                    // The sequence number comes from column 3 and must be a whole number.
                    bool isConverted = int.TryParse(dataRowLocationSettings[3].ToString(), out int intNumber);
                    if (isConverted)
                    {
                        location.DiverFieldSequenceNumber = intNumber;
                    }
                    else
                    {
                        UpdateStatusWithErrors(ref result);
                    }
                }
                if (columnMap[4] != AppStrings.appDoNotImport)
                {
                    bool validAction = IsValidAction(dataRowLocationSettings[6].ToString(), out string actionDiver);
                    if (validAction)
                    {
                        location.DiverFieldActionDiver = actionDiver;
                    }
                    else
                    {
                        UpdateStatusWithErrors(ref result);
                    }
                }
                if (columnMap[5] != AppStrings.appDoNotImport)
                {
                    bool validSampleRate = IsValidSampleRate(dataRowLocationSettings[7].ToString());
                    if (validSampleRate)
                    {
                        location.DiverFieldSampleRate = dataRowLocationSettings[7].ToString();
                    }
                    else
                    {
                        UpdateStatusWithErrors(ref result);
                    }
                }
                // The sample method is set to this fixed value whichever settings were mapped.
                location.DiverFieldSampleMethod = "T   ";
                if (columnMap[7] != AppStrings.appDoNotImport)
                {
                    bool isConverted = double.TryParse(dataRowLocationSettings[9].ToString(), out double floatNumberMaxDiff);
                    if (isConverted)
                    {
                        // The maximum manual difference keeps the file's unit from unitList[7]
                        // without conversion.
                        ValueUnit valueUnitMaxDiff = new ValueUnit(floatNumberMaxDiff, unitList[7]);
                        location.DiverFieldMaxManualMeasurementAndDiverDifference = valueUnitMaxDiff;
                    }
                    else
                    {
                        UpdateStatusWithErrors(ref result);
                    }
                }
                if (columnMap[8] != AppStrings.appDoNotImport)
                {
                    bool isConverted = double.TryParse(dataRowLocationSettings[10].ToString(), out double intseconds);
                    if (isConverted)
                    {
                        // The time difference is stored as a plain number with no unit.
                        location.DiverFieldMaxProjectTimeAndDiverTimeDifference = intseconds;
                    }
                    else
                    {
                        UpdateStatusWithErrors(ref result);
                    }
                }

                // The location is persisted through three controller calls. Instructions are
                // written only when mapped, using column 8 of the mapped row.
                locationController.ModifyLocation(location);
                locationController.ModifyDiverFieldSettingsLocation(location);
                locationController.ModifyDiverFieldAction(location.DiverFieldActionDiver, location.ID);
                if (columnMap[6] != AppStrings.appDoNotImport)
                {
                    locationController.ModifyDiverFieldInstructions(dataRowLocationSettings[8].ToString(), location.ID);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Appends a note to the row's message. An empty source cell gives a warning, which sets
        /// the warning symbol only while the row has no error; a non-empty invalid value gives an
        /// error, which always sets the error symbol. Example: an empty 'Rate' cell followed by
        /// 'abc' in 'Depth' gives the warning text, then the invalid-value text, and the error
        /// symbol.
        /// </summary>
        private void SetErrorLocationSettingsRow(DataRow dataRow, DataRow importRow, string columnName)
        {
            if (importRow[columnName].ToString() == string.Empty)
            {
                dataRow["message"] += AppStrings.appMsgValueNotFound + " '" + columnName + "'; ";
                m_atLeastOneWarning = true;
                if (m_atLeastOneError == false)
                {
                    dataRow["status"] = WarningSymbol;
                }
            }
            else
            {
                dataRow["message"] += AppStrings.appMsgInvalidValue + " '" + columnName + "': " + importRow[columnName].ToString() + "; ";
                dataRow["status"] = ErrorSymbol;
                m_atLeastOneError = true;
            }
        }

        /// <summary>
        /// Downgrades imported or updated to the matching with-errors status and leaves other
        /// values as they are, so repeated calls have the same effect as one.
        /// </summary>
        private void UpdateStatusWithErrors(ref LocationImportStatus status)
        {
            if (status == LocationImportStatus.imported)
            {
                status = LocationImportStatus.importedwitherrors;
            }
            else if (status == LocationImportStatus.updated)
            {
                status = LocationImportStatus.updatedwitherrors;
            }
        }
    }
}
