/*
 * Loads and saves monitoring locations in a SQLite database, together with each location's open
 * manual measurement, data series, logger and logger settings. The read methods run several
 * queries and attach the results to Location objects in memory. When a location has no open
 * measurement, they attach an empty placeholder instead. Save and SaveAfterReprogram each run in
 * one transaction whose busy timeout comes from the DatabaseSaveTimeoutInSeconds app setting. They
 * write the location first so its id can be copied onto the measurement, logger settings, data
 * series, parameters and data points. GetLoggerId is used by both save paths to reuse a logger
 * with the same serial number or insert a new one.
 */
using DiverField.Core.Domain;
using DiverOffice.BL;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using SQLite.Net;
using SQLiteNetExtensions.Extensions;
using SQLiteNetExtensionsAsync.Extensions;
using DataSeries = DiverField.Core.Domain.DataSeries;
using Location = DiverField.Core.Domain.Location;
using LocationLoggerSettings = DiverField.Core.Domain.LocationLoggerSettings;
using Logger = DiverField.Core.Domain.Logger;
using ManualMeasurement = DiverField.Core.Domain.ManualMeasurement;
using Parameter = DiverField.Core.Domain.Parameter;
using Project = DiverField.Core.Domain.Project;

namespace DiverField.Core.Repositories
{
    /// <summary>
    /// Every method works through ConnectionAsync from the Repository base class, or through the
    /// connection that its transaction hands to the lambda.
    /// </summary>
    public class LocationRepository : Repository<Location, int>, ILocationRepository
    {
        /// <summary>
        /// Fetches the project's locations, then batch-loads at most one open manual measurement
        /// and one open data series per location, then the RealTimeTime rows of those measurements,
        /// and joins them in memory. Open means fieldWorkIsDone = 0, so rows where it is NULL are
        /// left out.
        /// </summary>
        public async Task<IList<Location>> GetByProjectId(int projectId)
        {
            // Only these columns are read, so any other Location property stays at its default in
            // the returned objects.
            var locationColumns =
                "location_id,location,use_calculated_cable_length,calculated_cable_length,cable_length,diver_manualmeasurement_difference,field_sample_rate,field_action_diver,field_action_diver_completed,field_max_project_time_and_diver_time_difference,field_compare_diver_to_barometric_pressure,field_instructions,field_notes,field_sequence_number,field_action_diver_status";
            var manualMeasurementColumns = "measurement_id,location_id,date_time";
            var dataSeriesColumns = "location_id,fieldWorkIsDone";
            var realTimeTimeColumns = "manual_measurement_id,processing_error,is_processed,project_time";

            var locations = await ConnectionAsync.QueryAsync<Location>(
                string.Format("SELECT {0} FROM Locations l WHERE l.project_id={1}", locationColumns, projectId));
            // Location ids are joined into the text used by the IN clauses below; ids 3 and 7 give
            // "3,7".
            var locationIds = string.Join(",", locations.Select(l => l.Id));

            // GROUP BY location_id keeps one row per location, so SingleOrDefault below matches at
            // most one measurement per location.
            var manualMeasurements = await ConnectionAsync.QueryAsync<ManualMeasurement>(
                "SELECT " + manualMeasurementColumns + " FROM ManualMeasurements m WHERE m.fieldWorkIsDone IS NOT NULL AND m.fieldWorkIsDone=0 AND m.location_id IN (" + locationIds + ") GROUP BY m.location_id");

            var dataSeries =
                await ConnectionAsync.QueryAsync<DataSeries>("SELECT " + dataSeriesColumns + " FROM DataSeries ds WHERE ds.fieldWorkIsDone IS NOT NULL AND ds.fieldWorkIsDone=0 AND ds.location_id IN (" + locationIds + ") GROUP BY ds.location_id");
            // Ids of the measurements just loaded, used to fetch only their RealTimeTime rows.
            var ms = string.Join(",", manualMeasurements.Select(m => m.Id));
            var realTimeTime = await ConnectionAsync.QueryAsync<RealTimeTime>("SELECT " + realTimeTimeColumns + " FROM RealTimeTime rt WHERE rt.manual_measurement_id IN (" + ms + ")");

            foreach (var location in locations)
            {
                // A location with no open measurement gets null here and is given a placeholder in
                // the else branch.
                location.LastManualMeasurement =
                    manualMeasurements.SingleOrDefault(m => m.LocationId.Equals(location.Id));
                location.LastDataSeries = dataSeries.SingleOrDefault(ds => ds.LocationId.Equals(location.Id));
                if (location.LastManualMeasurement != null)
                {
                    location.LastManualMeasurement.RealTimeTime = realTimeTime.SingleOrDefault(rt => rt.ManualMeasurementId.Equals(location.LastManualMeasurement.Id));
                    // Data points are not loaded here. Save deletes whatever this list holds
                    // before swapping in NewRealTimeDataPoints, so an empty list means nothing is
                    // deleted.
                    location.LastManualMeasurement.RealTimeDataPoints = new List<RealTimeDataPoint>();
                }
                else
                {
                    // The placeholder carries an empty RealTimeTime so callers can read it without
                    // null checks. If its LocationId is still 0 when it is saved, Save fills in
                    // the location id.
                    location.LastManualMeasurement = new ManualMeasurement { RealTimeTime = new RealTimeTime(), };
                }
            }
            return locations;
        }

        /// <summary>
        /// Loads one location with its unit names, logger settings and logger, its latest open
        /// manual measurement with children, and its latest data series.
        /// </summary>
        public async Task<Location> GetDetails(int locationId)
        {
            // The Application row supplies the default length and pressure units, so the table
            // must hold at least one row.
            var application =
                await ConnectionAsync.Table<Application>().FirstAsync();
            var lengthUnits = await ConnectionAsync.Table<LengthUnit>().ToListAsync();
            var pressureUnits = await ConnectionAsync.Table<PressureUnit>().ToListAsync();
            foreach (var pressureUnit in pressureUnits)
            {
                // Changes are made only in memory, so the suffix appears only in the unit names
                // returned here; an ExportName of cm becomes cmH2O.
                pressureUnit.ExportName = pressureUnit.ExportName + "H2O";
            }
            // GetAsync requires a row with this id.
            var location = await ConnectionAsync.GetAsync<Location>(locationId);
            // The project's MergeTimeSeries value decides which data series is picked and whether
            // its data file is loaded.
            var project = await ConnectionAsync.Table<Project>().Where(proj => proj.Id == location.ProjectId)
                .FirstOrDefaultAsync();

            location.LocationLoggerSettings = await ConnectionAsync.Table<LocationLoggerSettings>()
                .Where(ls => ls.LocationId.Equals(locationId)).FirstOrDefaultAsync();
            // The logger is looked up only through the settings' LoggerId, so without settings no
            // logger is attached.
            if (location.LocationLoggerSettings != null)
            {
                location.Logger = await ConnectionAsync.Table<Logger>()
                    .Where(l => l.Id.Equals(location.LocationLoggerSettings.LoggerId)).FirstOrDefaultAsync();
            }

            // The final true asks SQLiteNetExtensions to load the measurements' related rows
            // recursively.
            var manualMeasurements = await ConnectionAsync.GetAllWithChildrenAsync<ManualMeasurement>(m =>
            m.FieldWorkIsDone != null && !(bool)m.FieldWorkIsDone && m.LocationId.Equals(location.Id), true);

            // In Auto mode any series of the location qualifies, otherwise only open ones, and the
            // highest Id wins. With series 4 done and 9 open, both modes pick 9; if 9 were done
            // too, Auto picks 9 and other modes get null.
            var dataSeries = await ConnectionAsync.Table<DataSeries>()
                .Where(ds =>
                    (ds.FieldWorkIsDone != null && !(bool)ds.FieldWorkIsDone && ds.LocationId.Equals(location.Id))
                    || (project.MergeTimeSeries == "Auto" && ds.LocationId.Equals(location.Id)))
                .OrderByDescending(ds => ds.Id).FirstOrDefaultAsync();

            // Only dat_filename is read, so other DataFile properties keep their defaults.
            // SingleOrDefault requires at most one file row per series.
            if (dataSeries != null && project.MergeTimeSeries != "Auto")
            {
                dataSeries.DataFile = (await ConnectionAsync.QueryAsync<DataFile>(
                    $"SELECT dat_filename FROM DataFiles df WHERE df.data_series_id={dataSeries.Id}")).SingleOrDefault();
            }

            // Takes the last open measurement in the order the query returned them.
            location.LastManualMeasurement = manualMeasurements.LastOrDefault(m => m.LocationId.Equals(location.Id));
            if (location.LastManualMeasurement == null)
            {
                // This placeholder also carries an empty data-point list, so Save's delete step
                // has nothing to remove.
                location.LastManualMeasurement = new ManualMeasurement { RealTimeTime = new RealTimeTime(), RealTimeDataPoints = new List<RealTimeDataPoint>()};
            }

            // Missing unit ids fall back to the application defaults and are written onto the
            // location, so a later Save stores them.
            location.LengthUnitId = location.LengthUnitId ?? application.LengthUnitId;
            location.PressureUnitId = location.PressureUnitId ?? application.PressureUnitId;
            // First requires a unit with that id to exist; only its ExportName is kept.
            location.LengthUnit = lengthUnits.First(lu => lu.Id.Equals(location.LengthUnitId ?? application.LengthUnitId)).ExportName;
            location.PressureUnit = pressureUnits.First(pu => pu.Id.Equals(location.PressureUnitId ?? application.PressureUnitId)).ExportName;
            location.LastDataSeries = dataSeries;
            return location;
        }

        /// <summary>
        /// Clears the field-work state of each location in memory, then writes all of them in one
        /// transaction.
        /// </summary>
        public async Task ResetLocationProperties(IList<Location> locations)
        {
            foreach (var location in locations)
            {
                location.Notes = string.Empty;
                // The action is stored as the enum name, here "None".
                location.FieldActionDiver = ActionsEnum.None.ToString();
                location.CompareDiverToBarometricPressure = false;
                location.ActionDiverCompleted = false;
                location.FieldActionDiverStatus = null;
            }

                await ConnectionAsync.RunInTransactionAsync((SQLiteConnection connection) =>
                {
                    // BusyTimeout sets how long SQLite waits on a locked database before failing.
                    // int.Parse throws if the setting is missing or not an integer.
                    connection.BusyTimeout = TimeSpan.FromSeconds(int.Parse(ConfigurationManager.AppSettings["DatabaseSaveTimeoutInSeconds"]));

                    connection.UpdateAll(locations, true);
                });
        }

        /// <summary>
        /// Saves the location, its current manual measurement and, depending on the flag and the
        /// data present, its logger settings or its full data series. All of it runs in one
        /// transaction, and the location id is returned after it ends.
        /// </summary>
        public async Task<int> Save(Location location, bool downloadDataDiverLink)
        {
            var locationId = 0;
            await ConnectionAsync.RunInTransactionAsync((SQLiteConnection connection) =>
            {
                connection.BusyTimeout = TimeSpan.FromSeconds(int.Parse(ConfigurationManager.AppSettings["DatabaseSaveTimeoutInSeconds"]));
                // Id 0 marks an unsaved location. It is inserted only when FieldSampleRate is set,
                // and last_insert_rowid on the same connection returns the new id.
                if (location.Id.Equals(0))
                {
                    if (location.FieldSampleRate != null)
                    {
                        connection.Insert(location);
                        location.Id = connection.ExecuteScalar<int>("SELECT last_insert_rowid()");
                    }
                }
                else
                {
                    connection.Update(location);
                }
                // Old data points are deleted before the list is swapped; after the swap,
                // InsertOrReplaceWithChildren writes the new points as children of the
                // measurement.
                if (location.LastManualMeasurement.RealTimeDataPoints != null)
                    connection.DeleteAll(location.LastManualMeasurement.RealTimeDataPoints, true);
                location.LastManualMeasurement.RealTimeDataPoints = location.LastManualMeasurement.NewRealTimeDataPoints;
                // A measurement with no flag is stored as open, which is the state both read
                // methods filter on.
                if (location.LastManualMeasurement.FieldWorkIsDone == null)
                {
                    location.LastManualMeasurement.FieldWorkIsDone = false;
                }

                if (location.LastManualMeasurement.LocationId.Equals(0))
                {
                    location.LastManualMeasurement.LocationId = location.Id;
                }
                // Counts this location's other measurements. The first measurement of a location
                // gets UseToReference true and every later one gets false.
                var existingManualMeasurementsForLocation = connection.Table<ManualMeasurement>().Count(m => m.LocationId.Equals(location.Id) && !m.Id.Equals(location.LastManualMeasurement.Id));
                location.LastManualMeasurement.UseToReference = existingManualMeasurementsForLocation.Equals(0);
                connection.InsertOrReplaceWithChildren(location.LastManualMeasurement, true);

            // Three outcomes follow: only logger settings are saved, nothing more is saved, or the
            // full data series is written.
            var ds = location.LastDataSeries;
            // When no data was downloaded and the series has no parameters but settings exist,
            // only the logger and the settings are stored.
            if (!downloadDataDiverLink && (ds == null || ds.Parameters == null) && location.LocationLoggerSettings != null)
            {
               // Logger type falls back to 0 when the location has no logger. GetLoggerId matches
               // on the serial number alone.
               var dbLogger = new Logger
                {
                    LoggerTypeId = location.Logger?.LoggerTypeId ?? 0,
                    SerialNumber = location.Logger?.SerialNumber
                };
                var loggerId = GetLoggerId(connection, dbLogger);
                location.LocationLoggerSettings.LoggerId = loggerId;
                if (location.LocationLoggerSettings.Id.Equals(0))
                {
                    location.LocationLoggerSettings.LocationId = location.Id;
                    connection.Insert(location.LocationLoggerSettings);
                }
                else
                {
                     connection.Update(location.LocationLoggerSettings);
                }

                return;
            }
            // No series data, so only the location id is reported.
            if (ds == null || ds.Parameters == null)
            {
                locationId = location.Id;
                return;
            }

            var parameters = ds.Parameters;
            // On this path location.LocationLoggerSettings must be set, because it receives the
            // logger id of the series.
            ds.LoggerId = GetLoggerId(connection, ds.Logger);
            location.LocationLoggerSettings.LoggerId = ds.LoggerId;

            if (location.LocationLoggerSettings.Id.Equals(0))
            {
                location.LocationLoggerSettings.LocationId = location.Id;
                connection.Insert(location.LocationLoggerSettings);
            }
            else
            {
                connection.Update(location.LocationLoggerSettings);
            }
            // Only merge_time_series is read. "Manual" replaces the series' parameters and points
            // outright; any other value merges into the stored series.
            var project = connection.Query<Project>($"SELECT merge_time_series FROM Projects WHERE project_id={location.ProjectId};").FirstOrDefault();
            if (project.MergeTimeSeries == "Manual")
            {
                if (ds.Id.Equals(0))
                {
                    ds.LocationId = location.Id;
                    connection.Insert(ds);
                    ds.Id = connection.ExecuteScalar<int>("SELECT last_insert_rowid()");
                }
                else
                {
                    connection.InsertOrReplace(ds);
                }
                // Only key columns are selected because DeleteAll removes rows by primary key.
                var existingParameters =
                    connection.Query<Parameter>(
                        $"SELECT parameter_id FROM Parameters WHERE data_series_id={ds.Id}");

                var existingDataPoints =
                    connection.Query<DataPoint>(
                        $"SELECT ts_data_point_id FROM DataPoints WHERE data_series_id={ds.Id}");

                // Data points are removed before their parameters, and false limits the delete to
                // these rows only.
                connection.DeleteAll(existingDataPoints, false);
                connection.DeleteAll(existingParameters, false);
                foreach (var parameter in parameters)
                {
                    parameter.DataSeriesId = ds.Id;
                }
                // Inserting the parameters gives them the ids that the loop below copies onto
                // their data points.
                connection.InsertAll(parameters, true);

                //PULL DATAPOINTS OUT OF PARAMETERS
                foreach (var parameter in parameters)
                {
                    foreach (var dataPoint in parameter.DataPoints)
                    {
                        dataPoint.ParameterId = parameter.Id;
                        dataPoint.DataSeriesId = ds.Id;
                        dataPoint.ParameterTypeId = parameter.ParameterTypeId;
                    }
                    connection.InsertAll(parameter.DataPoints, true);
                }

                // The single incoming data file replaces every stored file of the series.
                if (ds.DataFile != null)
                {
                    var existingDataFiles =
                        connection.Query<DataFile>(
                            $"SELECT data_files_id FROM DataFiles df WHERE df.data_series_id={ds.Id}");
                    connection.DeleteAll(existingDataFiles, false);
                    ds.DataFile.DataSeriesId = ds.Id;
                    connection.Insert(ds.DataFile);
                }
            }
            else
            {
                // Looks up the stored series by the incoming Id. If it exists, new samples are
                // appended to it; otherwise the series is created as new without touching old
                // rows.
                var existingDataSeries =
                    connection.Query<DataSeries>(
                            $"SELECT * FROM DataSeries WHERE data_series_id={ds.Id};")
                        .FirstOrDefault();
                if (existingDataSeries != null)
                {
                    // Stored values win over incoming ones for these fields, so a download does
                    // not reset setup or compensation choices.
                    ds.StartTime = existingDataSeries.StartTime;
                    ds.ChartTitleId1 = existingDataSeries.ChartTitleId1;
                    ds.ChartTitleId2 = existingDataSeries.ChartTitleId2;
                    ds.ChartTitleId3 = existingDataSeries.ChartTitleId3;
                    ds.BaroLocationId = existingDataSeries.BaroLocationId;
                    ds.CompensationType = existingDataSeries.CompensationType;
                    ds.DataLength = existingDataSeries.DataLength;
                    // Status 2 becomes 3 and any other status is kept; 1 stays 1.
                    ds.CompensationStatusId = existingDataSeries.CompensationStatusId == 2 ? 3 : existingDataSeries.CompensationStatusId;
                    //Validation: If data is downloaded after the DataSeries has already been compensated, set Diver compensation status to “requires compensation.”


                    var existingParameters =
                        connection.Query<Parameter>(
                            $"SELECT parameter_id, parameter_type_id FROM Parameters WHERE data_series_id={ds.Id}");

                    // parameters is ds.Parameters, so the index points at the same object as the
                    // loop variable.
                    var parameterIndex = 0;
                    foreach (var parameter in parameters)
                    {
                        parameter.DataSeriesId = ds.Id;
                        // Incoming parameters are matched to stored ones by ParameterTypeId, and
                        // -1 means no match. With stored types 1 and 2, an incoming type 3 gets -1
                        // and is inserted.
                        var parameterId = existingParameters.Where(p => p.ParameterTypeId == parameter.ParameterTypeId)
                            .Select(p => p.Id).DefaultIfEmpty(-1).First();
                        if (parameterId != -1)
                        {
                            parameter.Id = parameterId;
                        }
                        else
                        {
                            // With no stored parameter of this type, the incoming one is inserted
                            // as a new row.
                            parameter.Id = parameterId;
                            connection.Insert(ds.Parameters[parameterIndex]);
                        }
                        parameterIndex++;
                    }
                    
                    foreach (var parameter in parameters)
                    {
                        // Reads the newest stored sample time for this parameter. Incoming points
                        // at or before it are dropped, so with a stored last time of 10:00 and
                        // incoming 09:50, 10:00 and 10:10, only 10:10 is appended.
                        var dp =
                            connection.Query<DataPoint>(
                                $"SELECT parameter_time FROM DataPoints WHERE parameter_id={parameter.Id} AND data_series_id={ds.Id} ORDER BY parameter_time DESC LIMIT 1");
                        if (dp.Count ==1)
                        {
                            // Value requires the stored sample time to be non-null.
                            var timeLastSampleExistingDataPoints = dp[0].ParameterTime.Value;
                            parameter.DataPoints.RemoveAll(x => x.ParameterTime <= timeLastSampleExistingDataPoints);
                        }

                        foreach (var dataPoint in parameter.DataPoints)
                        {
                            dataPoint.ParameterId = parameter.Id;
                            dataPoint.DataSeriesId = ds.Id;
                            dataPoint.ParameterTypeId = parameter.ParameterTypeId;
                        }
                        connection.InsertAll(parameter.DataPoints, true);
                        // DataLength starts from the stored length copied above and grows by the
                        // number of points appended.
                        ds.DataLength += parameter.DataPoints.Count();
                    }
                }
                else
                {
                    // No stored series with this Id, so it is inserted or replaced and filled like
                    // a new one.
                    if (ds.Id.Equals(0))
                    {
                        ds.LocationId = location.Id;
                        connection.Insert(ds);
                        ds.Id = connection.ExecuteScalar<int>("SELECT last_insert_rowid()");
                    }
                    else
                    {
                        connection.InsertOrReplace(ds);
                    }
                    foreach (var parameter in parameters)
                    {
                        parameter.DataSeriesId = ds.Id;
                    }
                    connection.InsertAll(parameters, true);

                    //PULL DATAPOINTS OUT OF PARAMETERS
                    foreach (var parameter in parameters)
                    {
                        foreach (var dataPoint in parameter.DataPoints)
                        {
                            dataPoint.ParameterId = parameter.Id;
                            dataPoint.DataSeriesId = ds.Id;
                            dataPoint.ParameterTypeId = parameter.ParameterTypeId;
                        }
                        connection.InsertAll(parameter.DataPoints, true);
                    }
                    if (ds.DataFile != null)
                    {
                        ds.DataFile.DataSeriesId = ds.Id;
                        connection.Insert(ds.DataFile);
                    }
                }
                // Writes the merged status and DataLength back to the series row.
                connection.Update(ds);
            }
            // Set only at the end of the lambda, so Save returns the id only after the writes
            // above have run.
            locationId = location.Id;
            }, CancellationToken.None);

            return locationId;
        }

        /// <summary>
        /// Finds the location by project id and name instead of by Id, then updates or inserts it
        /// and its logger settings in one transaction.
        /// </summary>
        public async Task<int> SaveAfterReprogram(Location location)
        {
            var locationId = 0;

          await  ConnectionAsync.RunInTransactionAsync((SQLiteConnection connection) =>
            {

                connection.BusyTimeout = TimeSpan.FromSeconds(int.Parse(ConfigurationManager.AppSettings["DatabaseSaveTimeoutInSeconds"]));
                // ExecuteScalar yields 0 when no row matches, which sends the location down the
                // insert branch.
                locationId =
                    connection.ExecuteScalar<int>(
                        "SELECT location_id FROM Locations WHERE project_id = ? AND location = ?", location.ProjectId, location.Name);
                if (locationId.Equals(0))
                {
                    if (location.FieldSampleRate != null)
                    {
                        connection.Insert(location);
                        location.Id = connection.ExecuteScalar<int>("SELECT last_insert_rowid()");
                    }
                }
                else
                {
                    location.Id = locationId;
                    connection.Update(location);
                }

                // location.Logger and location.LocationLoggerSettings must both be set here.
                location.LocationLoggerSettings.LoggerId = GetLoggerId(connection, location.Logger);
                location.LocationLoggerSettings.LocationId = location.Id;
                var count = 0;
                // count holds the id of the existing settings row, or 0 when the location has
                // none.
                count =
                    connection.ExecuteScalar<int>(
                        $"SELECT location_logger_settings_id FROM LocationLoggerSettings WHERE location_id = '{location.Id}'");
                if (count.Equals(0))
                    connection.Insert(location.LocationLoggerSettings);
                else
                {
                    location.LocationLoggerSettings.Id = count;
                    connection.Update(location.LocationLoggerSettings);
                }
                locationId = location.Id;
            }, CancellationToken.None);

            return locationId;
        }

        public async Task UpdateDiverStatusAfterReprogram(int locationId)
        {
            // Sets every settings row of the location to LoggerStatus.ProgrammedNotCommunicated,
            // written as text.
            await ConnectionAsync.ExecuteAsync($"UPDATE LocationLoggerSettings SET status = '{LoggerStatus.ProgrammedNotCommunicated}' WHERE location_id = {locationId}");
        }

        public async Task UpdateActionDiverCompleted(int locationId, bool actionDiverCompleted)
        {
            // The flag is stored as the integer 1 or 0.
            var adc = actionDiverCompleted ? 1 : 0;
            await ConnectionAsync.ExecuteAsync($"UPDATE Locations SET field_action_diver_completed = {adc} WHERE location_id = {locationId}");
        }

        public async Task AppendToFieldNotes(int locationId, string fieldNotes)
        {
            // Appends a CR LF and then the text. In SQLite, || yields NULL if any operand is NULL,
            // so this relies on field_notes being non-NULL.
            await ConnectionAsync.ExecuteAsync("UPDATE Locations SET field_notes = field_notes || '\r\n' || ? WHERE location_id = ?", fieldNotes, locationId);
        }

        public async Task UpdateActionDiverStatus(int locationId, string actionDiverStatus)
        {
            await ConnectionAsync.ExecuteAsync("UPDATE Locations SET field_action_diver_status = ? WHERE location_id = ?", actionDiverStatus, locationId);
        }

        public async Task UpdateProcessingError(int realTimeTimeId, string processingErrorResourceKey)
        {
            // Stores a resource key rather than message text, so the text can be looked up later.
            await ConnectionAsync.ExecuteAsync("UPDATE RealTimeTime SET processing_error = ? WHERE rt_time_id = ?", processingErrorResourceKey, realTimeTimeId);
        }

        /// <summary>
        /// Returns the id of the stored logger with the same serial number, or inserts the given
        /// logger and returns its new rowid. SingleOrDefault requires serial numbers to be unique
        /// among stored loggers.
        /// </summary>
        private static int GetLoggerId(SQLiteConnection connection, Logger dsLogger)
        {
            var existingLogger = connection.Table<Logger>()
                .SingleOrDefault(l =>
                    l.SerialNumber.Equals(
                        dsLogger
                            .SerialNumber));
            if (existingLogger == null)
            {
                connection.Insert(dsLogger);
                return connection.ExecuteScalar<int>("SELECT last_insert_rowid()");
            }
            return existingLogger.Id;
        }
    }
}
