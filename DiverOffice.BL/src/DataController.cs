/*
 * Turns DAT files into data series, stores them in the database, reads them back and merges them,
 * always through one shared IDataDB taken from DataDBController. ParseDatFileToDataSeries only
 * builds a series in memory; SaveNewDataSeriesToDB then resolves the location and Diver, writes
 * the settings row, saves each parameter to get its id, and writes all records in one batch.
 * Reading runs the other way: GetDataSeriesWithoutDataPoints rebuilds settings, location, Diver
 * and parameters, and GetDataPointsFromDataSeries fills the records. MergeTwoDataSeries is applied
 * one series at a time to build a location's full history, which the barometric export and
 * GUI-unit conversion then use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DiverOffice.DB;

namespace DiverOffice.BL
{
    /// <summary>
    /// Data series of the project: reads DAT files into data series, stores data series with their parameters
    /// and data points in the database, reads them back, merges them and keeps their plot settings.
    /// </summary>
    public class DataController : IDisposable
    {
        /// <summary>
        /// Lazily created single instance returned by GetInstance; Dispose sets it back to null, so
        /// the next GetInstance builds a new controller.
        /// </summary>
        private static DataController m_dataController;
        /// <summary>
        /// Taken once in the constructor; every database call of this class goes through it.
        /// </summary>
        private readonly IDataDB m_db;

        private DataController()
        {
            // DataDBController must be usable before the first GetInstance call, because the
            // constructor asks it for the database.
            m_db = DataDBController.GetInstance().IDataDB;
        }

        public static DataController GetInstance()
        {
            // The instance is built on first use; nothing here guards against two threads creating
            // it at the same time.
            if (m_dataController == null)
            {
                m_dataController = new DataController();
            }
            return m_dataController;
        }

        /// <summary>
        /// Does nothing when no instance exists, so it can be called during shutdown whether or not
        /// the controller was ever used.
        /// </summary>
        public static void DisposeInstanceIfExists()
        {
            if (m_dataController != null)
            {
                m_dataController.Dispose();
            }
        }

        /// <summary>
        /// Releases the instance; the shared database connection stays with DataDBController,
        /// so a caller that still holds this instance can go on using it.
        /// </summary>
        public void Dispose()
        {
            // Clears only the static reference; no resource is released here.
            m_dataController = null;
        }

        #region Read DAT files

        /// <summary>
        /// Parses a DAT file into a data series (not stored).
        /// </summary>
        /// <param name="fileName">Path of the DAT file.</param>
        /// <param name="corruptedMessage">Why the file can't be used; empty when it can.</param>
        /// <param name="badValues">Warnings about the values (QA/QC) and the ranges.</param>
        /// <param name="datFile">Ranges and references known from the field device, if any.</param>
        public DataSeries ParseDatFileToDataSeries(string fileName, out string corruptedMessage, out string badValues, DATFile datFile)
        {
            // Both outputs start empty; callers such as ReadDataSeriesInDatFileAndSave treat an
            // empty corruptedMessage as success.
            corruptedMessage = string.Empty;
            badValues = string.Empty;

            LoggerDataFile loggerDataFile = new LoggerDataFile(fileName);
            // A file that LoggerDataFile reports as empty gives null, unlike a file with settings
            // but no records, which still gives a series further down.
            if (loggerDataFile.IsLoggerDataFileEmpty(out _))
            {
                corruptedMessage = AppStrings.appMsgDiverEmpty;
                return null;
            }

            // The settings header must be read before the parameters, since its serial information
            // decides how many parameters follow.
            DataSeriesSettings settings = loggerDataFile.ReadDataSeriesSettingInDatFile();

            IncompleteDataController incompleteDataController = IncompleteDataController.GetInstance();
            // CheckTypeID may rewrite the serial information using the conductivity range and
            // altitude unit, so the corrected value replaces the one from the file before anything
            // is derived from it.
            incompleteDataController.CheckTypeID(settings.SerialInformation, loggerDataFile.GetConductivityRange(),
                loggerDataFile.GetAltitudeUnit(), out string serialInformation);
            settings.SerialInformation = serialInformation;

            // The number of parameters and the TypeID used below come from this object, which is
            // built from the corrected serial information.
            LoggerUnchangeableInformation loggerBasic = new LoggerUnchangeableInformation(settings.SerialInformation);
            LoggerParameter[] loggerParameters = new LoggerParameter[loggerBasic.NumberOfParameters];
            for (int i = 0; i < loggerParameters.Length; i++)
            {
                loggerParameters[i] = loggerDataFile.ReadLoggerParameterSettingsInDatFile(loggerBasic.TypeID, i);
                // For example, the third parameter (i = 2) gets -98 until SaveNewDataSeriesToDB
                // replaces it with the id returned by the database.
                loggerParameters[i].ParameterID = -100 + i; // Temporary identifier until the parameter is stored.
            }

            (string locationName, bool hasLocationName) = loggerDataFile.GetLocationName();
            // The location is set on IncompleteDataController before CheckRangeReference runs, so
            // the range check sees the location of this file.
            incompleteDataController.Location = locationName;
            // Range and reference problems come back as text, not an exception; they are appended
            // to the QA/QC warnings below.
            incompleteDataController.CheckRangeReference(loggerParameters, loggerBasic.TypeID, out string rangeWarning,
                datFile, loggerBasic.SerialNumber, false);

            // ReadRecords fills the Records of each parameter and returns flags that QAQCFilter
            // turns into warning text.
            bool[] qaqcErrors = loggerDataFile.ReadRecords(settings, loggerBasic, loggerParameters);
            badValues = loggerDataFile.QAQCFilter(qaqcErrors);
            if (!string.IsNullOrEmpty(rangeWarning))
            {
                // The range warning goes on a new line indented by five spaces, after the QA/QC
                // text.
                badValues += Environment.NewLine + "     " + rangeWarning;
            }

            settings.Location = locationName;
            settings.HasSpecialLocationName = hasLocationName;
            // The count comes from the first parameter only; with no parameters at all it is 0 and
            // the file is reported as empty below.
            settings.NumberOfDataPoints = loggerParameters.Length > 0 ? loggerParameters[0].Records.Count : 0;

            DataSeries dataSeries = new DataSeries
            {
                LocationInformation = new Location(locationName, false),
                ParameterList = new LoggerParameterCollection(loggerParameters),
                LoggerBasic = loggerBasic,
                Settings = settings
            };

            // An empty series is still returned, together with the empty message, so the caller
            // can show its settings; ReadDataSeriesInDatFileAndSave skips storing it because the
            // message is set.
            if (settings.NumberOfDataPoints == 0)
            {
                corruptedMessage = AppStrings.appMsgDiverEmpty;
                return dataSeries;
            }

            // Only a first parameter of type DiverPressure can mark the location as a barometer.
            if (loggerParameters[0].ParameterType == ParameterType.DiverPressure)
            {
                // The range is converted to cmH2O and floored before the comparison, so for
                // instance a range whose conversion gives 750.4 counts as 750.
                double rangeInCmH2O = Math.Floor(UnitConvertWrapper.ConvertPressureToCMH2O(
                    loggerParameters[0].OriginalRange.Value, loggerParameters[0].OriginalRange.ExportUnit));
                // A floored range of exactly 750 or 150 cmH2O sets IsBaro on the new location; any
                // other range leaves it false as constructed above.
                if (rangeInCmH2O == 750 || rangeInCmH2O == 150)
                {
                    dataSeries.LocationInformation.IsBaro = true;
                }
            }

            return dataSeries;
        }

        /// <summary>
        /// Parses a DAT file and stores it as a new data series.
        /// </summary>
        /// <returns>The stored data series; null when the file has no data.</returns>
        public DataSeries ReadDataSeriesInDatFileAndSave(string fileName, out string error, out string warning, DATFile datFile,
            LocationLoggerSettings locationLoggerSettings)
        {
            DataSeries dataSeries = ParseDatFileToDataSeries(fileName, out error, out warning, datFile);
            // A series with no data points is returned unsaved, because its error message is not
            // empty, and keeps its temporary parameter ids.
            if (dataSeries != null && error == string.Empty)
            {
                SaveNewDataSeriesToDB(ref dataSeries, locationLoggerSettings);
            }
            return dataSeries;
        }

        #endregion

        #region Store

        /// <summary>
        /// Stores a data series with its parameters and data points, on the location of its name
        /// (added when new) and for its Diver (added when new).
        /// </summary>
        /// <param name="dataSeries">The data series; gets its DataSeriesID, location, logger and parameter ids.</param>
        /// <param name="locationLoggerSettings">Diver settings to keep for the location; what is not set is taken from the data series.</param>
        public bool SaveNewDataSeriesToDB(ref DataSeries dataSeries, LocationLoggerSettings locationLoggerSettings)
        {
            // Set to -1 first so that a series whose settings row is refused still reads as
            // unsaved when false is returned.
            dataSeries.DataSeriesID = -1;

            LocationController locationController = LocationController.GetInstance();
            // A location with the same name is reused; otherwise the series' own location is
            // added, and either way the stored location with its ID replaces the in-memory one.
            Location location = locationController.DoesLocationNameExist(dataSeries.LocationInformation.Name)
                ? locationController.GetExistingLocation(dataSeries.LocationInformation.Name)
                : locationController.AddNewLocation(dataSeries.LocationInformation);
            dataSeries.LocationInformation = location;

            // The Diver is looked up and added when it is not stored yet, giving the logger ID
            // used for the settings row.
            dataSeries.LoggerBasic = new LoggerCollection().GetLoggerIfExistOtherwiseAddAndGet(dataSeries.LoggerBasic);

            DataSeriesSettings settings = dataSeries.Settings;
            // Start and end time are recomputed from the records before storing, so values read
            // from the file are overridden by the actual first and last record times.
            SetStartAndEndTime(dataSeries);
            if (settings.DownloadTime == DateTime.MinValue)
            {
                // A missing download time (DateTime.MinValue) is replaced by the current local
                // time.
                settings.DownloadTime = DateTime.Now;
            }

            // The altitude value is cast to int here, so 12.7 is stored as 12.
            m_db.AddDataSeriesSettings(out int dataSeriesId, dataSeries.LoggerBasic.ID, location.ID, (int)settings.CompensationStatusID,
                (int)settings.BarometricCompensationMethod, settings.DownloadTime, settings.StartTime, settings.EndTime,
                settings.SampleMode, settings.SampleRate, settings.SampleRateValue, settings.SampleRateUnit, settings.SerialInformation,
                settings.InstrumentNumber, settings.Master.Value, settings.Master.ExportUnit, (int)settings.Altitude.Value, settings.Altitude.ExportUnit,
                settings.ShowIn3D, settings.ShowLegend, (int)settings.ChartTitleID1, (int)settings.ChartTitleID2, (int)settings.ChartTitleID3);
            // A negative id from the database means the settings row was not created; no
            // parameters or data points are written then.
            if (dataSeriesId < 0)
            {
                return false;
            }
            dataSeries.DataSeriesID = dataSeriesId;

            // A new collection is built because each parameter's id changes from its temporary
            // value, so the old collection's keys would no longer match.
            LoggerParameterCollection savedParameters = new LoggerParameterCollection();
            DataTable dataPoints = CreateDataPointsTable();
            foreach (LoggerParameter loggerParameter in dataSeries.ParameterList)
            {
                // Passing null makes SaveParameter add a new parameter row and return its id; the
                // records collected next use this new id.
                loggerParameter.ParameterID = SaveParameter(null, dataSeriesId, loggerParameter);
                savedParameters.Add(loggerParameter);
                AddDataPoints(dataPoints, loggerParameter);
            }
            dataSeries.ParameterList = savedParameters;

            // All records of all parameters are written in one call; the row count is passed as
            // the series length.
            m_db.UpdateDataSeriesInDataPoints(dataSeriesId, dataPoints, dataPoints.Rows.Count, (int)settings.CompensationStatusID,
                (int)settings.BarometricCompensationMethod, settings.BaroLocationID);

            // Location logger settings are filled only after the ids of the location, Diver and
            // series exist, since FillLocationLoggerSettings copies them.
            if (locationLoggerSettings != null)
            {
                FillLocationLoggerSettings(locationLoggerSettings, dataSeries);
                location.LoggerSettings = locationController.UpdateLocationLoggerSettings(locationLoggerSettings, settings.EndTime);
            }

            return true;
        }

        /// <summary>
        /// Stores the compensated pressure of a data series and its compensation status.
        /// </summary>
        /// <param name="dataSeries">The compensated data series.</param>
        /// <param name="numberOfDataPoints">Number of data points of the other parameters.</param>
        public void UpdateCompensatedDataSeries(DataSeries dataSeries, int numberOfDataPoints)
        {
            // The series is expected to already contain a CompensatedPressure parameter.
            LoggerParameter compensatedParameter = dataSeries.ParameterList.GetParameterByType(ParameterType.CompensatedPressure);
            DataTable dataPoints = CreateDataPointsTable();

            // A valid id updates the existing parameter row; otherwise null makes SaveParameter
            // add a new one.
            int? existingParameterId = compensatedParameter.HasValidParameterID ? compensatedParameter.ParameterID : (int?)null;
            int parameterId = SaveParameter(existingParameterId, dataSeries.DataSeriesID, compensatedParameter);
            // The parameter list is keyed by parameter id, so a newly assigned id requires
            // removing the entry under the old id and adding it again under the new one.
            if (parameterId != compensatedParameter.ParameterID)
            {
                dataSeries.ParameterList.Remove(compensatedParameter.ParameterID);
                compensatedParameter.ParameterID = parameterId;
                dataSeries.ParameterList.Add(compensatedParameter);
            }
            // Only the compensated records go into the batch; the other parameters' data points
            // are not rewritten.
            AddDataPoints(dataPoints, compensatedParameter);

            // The stored length is the caller's count of the other parameters' points plus the
            // compensated rows, e.g. 1000 + 500 = 1500; a missing barometer location is passed as
            // -1.
            m_db.UpdateDataSeriesInDataPoints(dataSeries.DataSeriesID, dataPoints, numberOfDataPoints + dataPoints.Rows.Count,
                (int)dataSeries.Settings.CompensationStatusID, (int)dataSeries.Settings.BarometricCompensationMethod,
                dataSeries.LocationInformation.BaroLocationID ?? -1);
        }

        public void StoreDatFileBytes(LoggerDataFile loggerDataFile, int dataSeriesId)
        {
            // Keeps the raw file bytes and name with the series, which is what ExportDataSeries
            // later reads back for DAT export.
            m_db.AddDatFileBytes(out _, loggerDataFile.Buffer, loggerDataFile.FileName, dataSeriesId);
        }

        public void UpdateDateTimeLastDataDownload(int locationId)
        {
            // Uses the local current time as the moment of the last download.
            m_db.UpdateDateTimeLastDataDownload(locationId, DateTime.Now);
        }

        #endregion

        #region Read

        public bool AnyCompensatedDataSeries(IList<int> dataSeriesIds)
        {
            // An empty list returns false without querying the database.
            return dataSeriesIds.Count > 0 && m_db.AnyCompensatedDataSeries(dataSeriesIds);
        }

        public List<int> GetDataSeriesIdsOnLocation(int locationId)
        {
            // The ids are returned in the order the database supplies the rows.
            DataTable dataSeriesList = new DataTable();
            m_db.GetDataSeriesListOnLocation(locationId, dataSeriesList);

            List<int> dataSeriesIds = new List<int>();
            foreach (DataRow row in dataSeriesList.Rows)
            {
                dataSeriesIds.Add(Convert.ToInt32(row["data_series_id"]));
            }
            return dataSeriesIds;
        }

        /// <summary>
        /// Reads a data series with its settings, location, Diver and parameters, without data points.
        /// </summary>
        public DataSeries GetDataSeriesWithoutDataPoints(int dataSeriesId)
        {
            DataTable settingsTable = new DataTable();
            m_db.GetDataSeriesSettings(dataSeriesId, settingsTable);
            // An unknown id throws instead of returning null, so callers can rely on the result.
            if (settingsTable.Rows.Count == 0)
            {
                throw new ArgumentException(AppStrings.appMsgValueNotFound, nameof(dataSeriesId));
            }
            DataRow row = settingsTable.Rows[0];

            DataSeriesSettings settings = new DataSeriesSettings
            {
                CompensationStatusID = (CompensationStatus)Convert.ToInt32(row["compensation_status_id"]),
                BarometricCompensationMethod = row["compensation_type"] == DBNull.Value
                    ? BarometricCompensationMethod.None
                    : (BarometricCompensationMethod)Convert.ToInt32(row["compensation_type"]),
                BaroLocationID = row["baro_location_id"] == DBNull.Value ? -1 : Convert.ToInt32(row["baro_location_id"]),
                NumberOfDataPoints = Convert.ToInt32(row["data_length"]),
                DownloadTime = Convert.ToDateTime(row["download_time"]),
                StartTime = Convert.ToDateTime(row["start_time"]),
                EndTime = Convert.ToDateTime(row["end_time"]),
                SampleMode = row["sample_mode"].ToString(),
                SampleRate = row["sample_rate"].ToString(),
                ShowIn3D = Convert.ToBoolean(row["show_three_dimension"]),
                ShowLegend = Convert.ToBoolean(row["show_legend"]),
                ChartTitleID1 = (ChartTitleOrder)Convert.ToInt32(row["chart_title_id1"]),
                ChartTitleID2 = (ChartTitleOrder)Convert.ToInt32(row["chart_title_id2"]),
                ChartTitleID3 = (ChartTitleOrder)Convert.ToInt32(row["chart_title_id3"]),
                SerialInformation = row["serial_information"].ToString(),
                InstrumentNumber = row["instrument_number"].ToString(),
                Master = new ValueUnit(Convert.ToDouble(row["master_level"]), row["master_unit"].ToString().Trim()),
                Altitude = new ValueUnit(Convert.ToDouble(row["altitude"]), row["altitude_unit"].ToString().Trim())
            };
            // Characters 3 and 4 of the serial information are parsed as a number; for example
            // "0135..." gives 35 and BatteryLeft 65. Shorter or non-numeric text leaves
            // BatteryLeft unchanged.
            if (int.TryParse(settings.SerialInformation.Length >= 4 ? settings.SerialInformation.Substring(2, 2) : "", out int batteryUsed))
            {
                settings.BatteryLeft = 100 - batteryUsed;
            }

            // The location is loaded in full so the series carries its stored settings, and its
            // name is copied into the settings.
            Location location = LocationController.GetInstance().GetLocation(Convert.ToInt32(row["location_id"]));
            settings.Location = location.Name;

            LoggerUnchangeableInformation loggerBasic = new LoggerUnchangeableInformation(settings.SerialInformation)
            {
                ID = Convert.ToInt32(row["logger_id"])
            };

            // Parameters are read without records; GetDataPointsFromDataSeries fills them
            // separately, which keeps this call cheap for lists and dialogs.
            DataTable parameterTable = new DataTable();
            m_db.GetParameterList(dataSeriesId, parameterTable);

            return new DataSeries
            {
                DataSeriesID = dataSeriesId,
                Settings = settings,
                LocationInformation = location,
                LoggerBasic = loggerBasic,
                ParameterList = new LoggerParameterCollection(parameterTable, settings.BarometricCompensationMethod)
            };
        }

        /// <summary>
        /// Reads a data series with its parameters and data points.
        /// </summary>
        public DataSeries GetDataSeries(int dataSeriesId)
        {
            DataSeries dataSeries = GetDataSeriesWithoutDataPoints(dataSeriesId);
            // The parameter list just read is already filled, so the records are loaded onto those
            // same parameter objects.
            GetDataPointsFromDataSeries(dataSeries);
            return dataSeries;
        }

        /// <summary>
        /// Fills the records of the parameters of a stored data series (reads the parameters again when they were released).
        /// </summary>
        public void GetDataPointsFromDataSeries(DataSeries dataSeries)
        {
            // A series whose parameters were released or never read gets them again from the
            // database before records are added.
            if (dataSeries.ParameterList == null || dataSeries.ParameterList.Count == 0)
            {
                DataTable parameterTable = new DataTable();
                m_db.GetParameterList(dataSeries.DataSeriesID, parameterTable);
                dataSeries.ParameterList = new LoggerParameterCollection(parameterTable, dataSeries.Settings.BarometricCompensationMethod);
            }

            // Existing records are cleared first, so calling this twice does not add each data
            // point twice.
            foreach (LoggerParameter loggerParameter in dataSeries.ParameterList)
            {
                loggerParameter.Records.Clear();
            }

            // int.MaxValue is passed so that the whole series is requested.
            DataTable dataPoints = m_db.GetTimeSeriesData(dataSeries.DataSeriesID, int.MaxValue);
            foreach (DataRow row in dataPoints.Rows)
            {
                int parameterId = Convert.ToInt32(row["parameter_id"]);
                // Rows for a parameter id not in the list are skipped instead of failing.
                if (!dataSeries.ParameterList.LoggerParameters.TryGetValue(parameterId, out LoggerParameter loggerParameter))
                {
                    continue;
                }

                // Missing serial numbers become empty text and missing deleted or resampled flags
                // become false; QA/QC state and comments are not read back and start empty.
                loggerParameter.Records.Add(new LoggerRecord(
                    Convert.ToInt64(row["ts_data_point_id"]),
                    Convert.ToDateTime(row["parameter_time"]),
                    Convert.ToDouble(row["parameter_value"]),
                    row["serialnumber"] == DBNull.Value ? string.Empty : row["serialnumber"].ToString(),
                    row["is_deleted"] != DBNull.Value && Convert.ToBoolean(row["is_deleted"]),
                    row["is_resampled"] != DBNull.Value && Convert.ToBoolean(row["is_resampled"]),
                    false, string.Empty, string.Empty));
            }
        }

        /// <summary>
        /// All data series of a location merged into one (in the order of their start time).
        /// </summary>
        public DataSeries GetMergedDataSeriesOnLocation(int locationId)
        {
            DataSeries mergedDataSeries = new DataSeries();
            // The first merge returns the first stored series itself, because the empty start
            // value has no parameters; later series are merged into it.
            foreach (int dataSeriesId in GetDataSeriesIdsOnLocation(locationId))
            {
                mergedDataSeries = MergeTwoDataSeries(mergedDataSeries, GetDataSeries(dataSeriesId));
            }

            // When no series had any parameters, the location is loaded so the result still names
            // the location.
            if (mergedDataSeries.ParameterList.Count == 0)
            {
                mergedDataSeries.LocationInformation = LocationController.GetInstance().GetLocation(locationId);
            }
            return mergedDataSeries;
        }

        /// <summary>
        /// The barometric pressure of all data series of a barometer location, in cmH2O.
        /// </summary>
        /// <exception cref="ArgumentException">The location has no barometric pressure.</exception>
        public LoggerRecordCollection MergeDataSeriesByLocationInCmH2O(int baroLocationId)
        {
            DataSeries mergedDataSeries = GetMergedDataSeriesOnLocation(baroLocationId);
            // DiverPressure is preferred and BaroPressure is used only when there is none.
            LoggerParameter pressureParameter = mergedDataSeries.ParameterList.GetParameterByType(ParameterType.DiverPressure)
                ?? mergedDataSeries.ParameterList.GetParameterByType(ParameterType.BaroPressure);
            if (pressureParameter == null || pressureParameter.Records.Count == 0)
            {
                // A location without pressure records cannot serve as a barometer, so the caller
                // gets an exception instead of an empty collection.
                throw new ArgumentException(AppStrings.appMsgSerieHasNoBaroLocationAssociated);
            }

            LoggerRecordCollection recordsInCmH2O = new LoggerRecordCollection();
            // All records are treated as being in the unit of the parameter's reference.
            string unit = pressureParameter.OriginalReference.ExportUnit;
            foreach (LoggerRecord record in pressureParameter.Records)
            {
                // The new records keep time, serial number and deleted flag only; the data point
                // id and other flags are left out.
                recordsInCmH2O.Add(new LoggerRecord(record.DateTime, UnitConvertWrapper.ConvertPressureToCMH2O(record.CurrentValue, unit),
                    record.SerialNumber, record.Deleted));
            }
            return recordsInCmH2O;
        }

        /// <summary>
        /// Adds the records of a data series to another one; parameters are matched by type, values are converted
        /// into the unit of the first series, records at a time already present are kept.
        /// </summary>
        /// <returns>The merged data series; the second one when the first has no parameters.</returns>
        public DataSeries MergeTwoDataSeries(DataSeries dataSeries, DataSeries nextDataSeries)
        {
            // With nothing to merge into, the second series is returned as is, which is what lets
            // GetMergedDataSeriesOnLocation start from an empty series.
            if (dataSeries.ParameterList == null || dataSeries.ParameterList.Count == 0)
            {
                return nextDataSeries;
            }

            foreach (LoggerParameter nextParameter in nextDataSeries.ParameterList)
            {
                // Parameters are matched by type, not by id, because ids differ between stored
                // series.
                LoggerParameter parameter = dataSeries.ParameterList.GetParameterByType(nextParameter.ParameterType);
                if (parameter == null)
                {
                    // A parameter type not yet present is added whole; its id is changed only when
                    // it clashes with an existing key, to one below the first key, e.g. first key
                    // 12 gives 11.
                    if (dataSeries.ParameterList.LoggerParameters.ContainsKey(nextParameter.ParameterID))
                    {
                        nextParameter.ParameterID = dataSeries.ParameterList.LoggerParameters.Keys[0] - 1;
                    }
                    dataSeries.ParameterList.Add(nextParameter);
                    continue;
                }

                foreach (LoggerRecord record in nextParameter.Records)
                {
                    // A record whose time already exists is dropped, so the series merged in first
                    // wins at equal times.
                    if (parameter.Records.Contains(record.DateTime))
                    {
                        continue;
                    }
                    LoggerRecord mergedRecord = new LoggerRecord(record)
                    {
                        PK_DataPoint = null,
                        CurrentValue = UnitConvertWrapper.ConvertValueFromSourceToDestination(record.CurrentValue,
                            nextParameter.OriginalReference.ExportUnit, parameter.OriginalReference.ExportUnit, parameter.ParameterType)
                    };
                    parameter.Records.Add(mergedRecord);
                }
            }

            // Times and the point count are recomputed after the merge; the count comes from the
            // first parameter only.
            SetStartAndEndTime(dataSeries);
            dataSeries.Settings.NumberOfDataPoints = dataSeries.ParameterList.GetFirstParameter().Records.Count;
            return dataSeries;
        }

        /// <summary>
        /// A copy of the data series with references, ranges, chart limits and values in the application units.
        /// </summary>
        public DataSeries ConvertDataSeriesIntoGuiUnits(DataSeries dataSeries)
        {
            LoggerParameterCollection guiParameters = new LoggerParameterCollection();
            foreach (LoggerParameter loggerParameter in dataSeries.ParameterList)
            {
                // The application unit comes from the parameter's reference as shown in the GUI;
                // the records are converted from the reference's own unit into it.
                ValueUnit reference = loggerParameter.ReferenceOnGUIUnit;
                string unit = loggerParameter.OriginalReference.ExportUnit;

                // Reference, range and axis limits stay in the parameter's own unit, into which PlotController converts
                // the limits it saves; the records are converted to the application unit.
                LoggerParameter guiParameter = new LoggerParameter(loggerParameter.ParameterID, loggerParameter.ParameterName,
                    loggerParameter.ParameterType, loggerParameter.OriginalReference.Value, loggerParameter.OriginalRange.Value, unit,
                    loggerParameter.ChartAxisID, loggerParameter.ChartTypeID,
                    loggerParameter.ChartMaxValueRaw?.Value ?? double.MaxValue, loggerParameter.ChartMinValueRaw?.Value ?? double.MinValue,
                    loggerParameter.AxisInverted, loggerParameter.AxisAutoscale, loggerParameter.ChartSeriesColor,
                    dataSeries.Settings.BarometricCompensationMethod);

                foreach (LoggerRecord record in loggerParameter.Records)
                {
                    guiParameter.Records.Add(new LoggerRecord(record)
                    {
                        CurrentValue = UnitConvertWrapper.ConvertValueFromSourceToDestination(record.CurrentValue, unit,
                            reference.ExportUnit, loggerParameter.ParameterType)
                    });
                }
                guiParameters.Add(guiParameter);
            }

            // Only the parameter list is newly built; settings, location and Diver are assigned
            // from the source series.
            return new DataSeries
            {
                DataSeriesID = dataSeries.DataSeriesID,
                Settings = dataSeries.Settings,
                LocationInformation = dataSeries.LocationInformation,
                LoggerBasic = dataSeries.LoggerBasic,
                ParameterList = guiParameters
            };
        }

        #endregion

        #region Export

        /// <summary>
        /// Exports a stored data series into the file types chosen in the current project.
        /// </summary>
        public void ExportDataSeries(int dataSeriesId, ExportSettings exportSettings)
        {
            Project project = ProjectController.Instance.CurrentProject;
            DataSeries dataSeries = GetDataSeries(dataSeriesId);
            // The export name tells compensated from uncompensated series; any status other than
            // Uncompensated counts as compensated.
            string fileName = ProjectController.Instance.GetExportFileName(dataSeries.LocationInformation.Name,
                dataSeries.LoggerBasic.SerialNumber, dataSeries.Settings.CompensationStatusID != CompensationStatus.Uncompensated);
            // The report writers take their values in the application units, as their headers show them.
            DataSeries guiDataSeries = ConvertDataSeriesIntoGuiUnits(dataSeries);

            // Each file type is exported independently according to the project's flags, so any
            // combination of files can be written.
            if (project.ExportMON)
            {
                new MONReport().Export(exportSettings.ExportFolder, fileName, guiDataSeries, exportSettings);
            }
            if (project.ExportCSV)
            {
                new CSVReport().Export(exportSettings.ExportFolder, fileName, guiDataSeries, exportSettings);
            }
            if (project.ExportNITG)
            {
                ExportNitgFileController.GetInstance().CreateNITGFile(guiDataSeries, exportSettings, fileName);
            }
            if (project.ExportXLSX)
            {
                new ExportXlsxFile().Export(exportSettings.ExportFolder, fileName, guiDataSeries,
                    exportSettings, project.XlsxColumns);
            }
            // DAT export needs both the project flag and a license that enables it; with no
            // license loaded it is skipped.
            if (project.ExportDAT && (ApplicationController.License?.EnableDatFileExport ?? false))
            {
                // Every stored DAT file of the series is written back byte for byte under its
                // stored file name, not in the converted units.
                foreach (DataRow row in m_db.GetDatFiles(dataSeriesId).Rows)
                {
                    new ExportDatFile().Export(exportSettings.ExportFolder, row["dat_filename"].ToString(), (byte[])row["dat"]);
                }
            }
        }

        #endregion

        #region Plot settings

        public void UpdatePlotSettingsInDataSeries(DataSeries dataSeries, bool setAsDefault, bool applyToAll)
        {
            DataSeriesSettings settings = dataSeries.Settings;
            // The two flags decide whether the settings also become the default and whether they
            // are applied to other series; the database handles both.
            m_db.UpdateDataSeriesPlotSettings(dataSeries.DataSeriesID, settings.ShowIn3D, settings.ShowLegend,
                (int)settings.ChartTitleID1, (int)settings.ChartTitleID2, (int)settings.ChartTitleID3, setAsDefault, applyToAll);
        }

        public void UpdatePlotSettings4ParameterInDataSeries(DataSeries dataSeries, int parameterId, bool setAsDefault, bool applyToAll)
        {
            // The parameter is looked up by id in the series, so its axis, color and chart type
            // must already hold the new values.
            LoggerParameter loggerParameter = dataSeries.ParameterList[parameterId];
            m_db.UpdateParameterAxis(parameterId, (int)loggerParameter.ChartAxisID, loggerParameter.AxisInverted, loggerParameter.AxisAutoscale,
                loggerParameter.ChartSeriesColor, applyToAll, setAsDefault);
            m_db.UpdateParameterChartType(parameterId, (int)loggerParameter.ChartTypeID, applyToAll, setAsDefault);
        }

        public void SavePlotSettingsMinMax4CurrentDataSeriesParameter(DataSeries dataSeries, int parameterId)
        {
            LoggerParameter loggerParameter = dataSeries.ParameterList[parameterId];
            // ChartMaxValue and ChartMinValue must both have a value here; they are stored only
            // for this parameter of this series.
            m_db.UpdateParameterMaxMin4CurrentDataSeriesParameter(parameterId, loggerParameter.ChartMaxValue.Value, loggerParameter.ChartMinValue.Value);
        }

        public bool GetParameterMaxMin(int parameterType, DataTable maxMinTable)
        {
            return m_db.GetParameterMaxMin(parameterType, maxMinTable);
        }

        public bool UpdateParametersMaxMinForExisted(DataTable maxMinTable)
        {
            return m_db.UpdateParametersMaxMinForExisted(maxMinTable);
        }

        public bool UpdateDefaultMinMax4PlotSettingsByParameterType(double max, double min, ParameterType parameterType)
        {
            return m_db.UpdateDefaultMinMax4PlotSettingsByParameterType(max, min, (int)parameterType);
        }

        #endregion

        #region Private methods

        private int SaveParameter(int? parameterId, int dataSeriesId, LoggerParameter loggerParameter)
        {
            // A null parameterId adds a parameter row, otherwise that row is updated; the id
            // returned is the one to use afterwards. Missing chart limits are stored as 0.
            return m_db.SaveParameter(parameterId, dataSeriesId, (int)loggerParameter.ParameterType, loggerParameter.ParameterName,
                loggerParameter.OriginalReference.ExportUnit, (decimal)loggerParameter.OriginalReference.Value, (decimal)loggerParameter.OriginalRange.Value,
                (int)loggerParameter.ChartAxisID, (int)loggerParameter.ChartTypeID, loggerParameter.AxisInverted, loggerParameter.AxisAutoscale,
                loggerParameter.ChartSeriesColor, (decimal)(loggerParameter.ChartMaxValueRaw?.Value ?? 0), (decimal)(loggerParameter.ChartMinValueRaw?.Value ?? 0));
        }

        /// <summary>
        /// Rows for IDataDB.UpdateDataSeriesInDataPoints.
        /// </summary>
        private static DataTable CreateDataPointsTable()
        {
            // The column order must match the order of values in AddDataPoints, since rows are
            // added by position.
            DataTable dataPoints = new DataTable();
            dataPoints.Columns.Add("TSDataPoint_id", typeof(long));
            dataPoints.Columns.Add("parameterID", typeof(int));
            dataPoints.Columns.Add("recordValue", typeof(double));
            dataPoints.Columns.Add("recordTime", typeof(DateTime));
            dataPoints.Columns.Add("isDeleted", typeof(bool));
            dataPoints.Columns.Add("isResampled", typeof(bool));
            dataPoints.Columns.Add("isQAQCd", typeof(bool));
            dataPoints.Columns.Add("comments", typeof(string));
            dataPoints.Columns.Add("commentsForApprove", typeof(string));
            dataPoints.Columns.Add("correctionFactor", typeof(double));
            dataPoints.Columns.Add("serialNumber", typeof(string));
            return dataPoints;
        }

        private static void AddDataPoints(DataTable dataPoints, LoggerParameter loggerParameter)
        {
            foreach (LoggerRecord record in loggerParameter.Records)
            {
                // Records never stored have no data point id and get DBNull, which lets the
                // database tell new rows from existing ones.
                dataPoints.Rows.Add(record.PK_DataPoint.HasValue ? (object)record.PK_DataPoint.Value : DBNull.Value,
                    loggerParameter.ParameterID, record.CurrentValue, record.DateTime, record.Deleted, record.Resampled, record.QAQCd,
                    record.Comments, record.CommentsForApprove, record.CorrectionFactor, record.SerialNumber);
            }
        }

        private static void SetStartAndEndTime(DataSeries dataSeries)
        {
            // The first parameter with records sets both times outright, whatever they held
            // before; later parameters only widen them.
            bool first = true;
            foreach (LoggerParameter loggerParameter in dataSeries.ParameterList)
            {
                // Parameters without records are skipped; when all are empty, start and end time
                // keep their earlier values.
                if (loggerParameter.Records.Count == 0)
                {
                    continue;
                }
                // For example, records from 10:00 to 12:00 in one parameter and 09:00 to 11:00 in
                // another give 09:00 to 12:00.
                if (first || loggerParameter.Records.FirstKey < dataSeries.Settings.StartTime)
                {
                    dataSeries.Settings.StartTime = loggerParameter.Records.FirstKey;
                }
                if (first || loggerParameter.Records.LastKey > dataSeries.Settings.EndTime)
                {
                    dataSeries.Settings.EndTime = loggerParameter.Records.LastKey;
                }
                first = false;
            }
        }

        private static void FillLocationLoggerSettings(LocationLoggerSettings loggerSettings, DataSeries dataSeries)
        {
            DataSeriesSettings settings = dataSeries.Settings;
            // Location, Diver and type are always taken from the stored series; the fields below
            // are filled only when the caller left them unset.
            loggerSettings.LocationId = dataSeries.LocationInformation.ID;
            loggerSettings.LoggerId = dataSeries.LoggerBasic.ID;
            loggerSettings.LoggerType = dataSeries.LoggerBasic.TypeID;
            loggerSettings.SerialNumber = loggerSettings.SerialNumber ?? dataSeries.LoggerBasic.SerialNumber;
            loggerSettings.SerialInformation = loggerSettings.SerialInformation ?? settings.SerialInformation;
            loggerSettings.InstrumentNumber = loggerSettings.InstrumentNumber ?? settings.InstrumentNumber;
            if (loggerSettings.StartTime == DateTime.MinValue)
            {
                loggerSettings.StartTime = settings.StartTime;
            }
            loggerSettings.SampleMethod = loggerSettings.SampleMethod ?? settings.SampleMode;
            loggerSettings.SampleRate = loggerSettings.SampleRate ?? settings.SampleRate;
            // The altitude unit being null marks the whole altitude as unset, so value and unit
            // are copied together.
            if (loggerSettings.AltitudeUnit == null)
            {
                loggerSettings.AltitudeValue = (int)settings.Altitude.Value;
                loggerSettings.AltitudeUnit = settings.Altitude.ExportUnit;
            }
            LoggerParameter pressure = dataSeries.ParameterList.GetParameterByType(ParameterType.DiverPressure);
            if (loggerSettings.PressureRangeUnit == null)
            {
                // Without a pressure parameter the range becomes 0 with an empty unit, which is no
                // longer null, so the check is not repeated.
                loggerSettings.PressureRangeValue = pressure?.OriginalRange.Value ?? 0;
                loggerSettings.PressureRangeUnit = pressure?.OriginalRange.ExportUnit ?? string.Empty;
            }
            LoggerParameter conductivity = dataSeries.ParameterList.GetParameterByType(ParameterType.Conductivity);
            // Without a conductivity parameter the conductivity range stays unset.
            if (loggerSettings.ConductivityRangeUnit == null && conductivity != null)
            {
                loggerSettings.ConductivityRangeValue = conductivity.OriginalRange.Value;
                loggerSettings.ConductivityRangeUnit = conductivity.OriginalRange.ExportUnit;
            }
            // DateTime.MinValue counts as unset and is replaced by the end time of the series.
            if (loggerSettings.DateTimeLastUpdate == DateTime.MinValue)
            {
                loggerSettings.DateTimeLastUpdate = settings.EndTime;
            }
            if (loggerSettings.SamplesTaken == 0)
            {
                loggerSettings.SamplesTaken = settings.NumberOfDataPoints;
            }
            // A BatteryLeft of 0 is treated as unset, so it is replaced by the value parsed from
            // the serial information, even when 0 was meant.
            if (loggerSettings.BatteryLeft == 0)
            {
                loggerSettings.BatteryLeft = settings.BatteryLeft;
            }
        }

        #endregion
    }
}
