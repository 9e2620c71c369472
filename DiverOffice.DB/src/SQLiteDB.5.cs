/*
 * Stores and reads the logger settings tied to a location, the user interface language, and
 * project records in the SQLite database. Most write methods follow one pattern.
 * OpenSqliteConnection hands back a command, its parameters are cleared, the SQL and typed
 * parameters are declared, the command is prepared, values are bound, it runs, and
 * CloseSqliteConnection is called in a finally block. SQLiteException is caught and passed to
 * ShowErrors rather than thrown, so callers get a default result (-1, null or true) instead of an
 * exception. The two logger-settings readers share one private query builder, while the language
 * and project calls delegate to SelectQueryDataTable, SelectQueryInt32 and SqlQuery.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;

namespace DiverOffice.DB
{
    public partial class SQLiteDB : IDataDB
    {
        /// <summary>
        /// Rewrites every stored column except date_time_last_data_download, for all
        /// LocationLoggerSettings rows whose location_id matches. If the location has no row,
        /// nothing changes, and the void return gives the caller no sign of that.
        /// </summary>
        public void UpdateLocationLoggerSettings(int locationId, int loggerId, DateTime startTime, string sampleMode,
                                         string sampleRate, int altitudeValue, string altitudeUnit, double pressureRange,
                                         string pressureRangeUnit, double conductivityRange, string conductivityUnit,
                                         string conductivityType, string firmwareVersion, DateTime dateTimeLastUpdate,
                                         int capacity, string status, int samplesTaken, int batteryLeft)
        {
            try
            {
                SQLiteCommand sqliteCmd = OpenSqliteConnection();
                // Clearing first means the command holds only the parameters declared below,
                // whatever state OpenSqliteConnection returns it in.
                sqliteCmd.Parameters.Clear();

                sqliteCmd.CommandText = "UPDATE LocationLoggerSettings SET logger_Id=@logger_id, start_time=@start_time, " +
                                        "sample_mode=@sample_mode, sample_rate=@sample_rate, altitude=@altitude, altitude_unit=@altitude_unit, " +
                                        "pressure_range_value=@pressure_range, pressure_range_unit=@pressure_range_unit, " +
                                        "conductivity_range_value=@conductivity_range, conductivity_range_unit=@conductivity_range_unit, " +
                                        "conductivity_type=@conductivity_type, firmware_version=@firmware_version, date_time_last_update=@date_time_last_update," +
                                        " capacity=@capacity, status=@status, samples_taken=@samples_taken, battery_left=@battery_left " +
                                        " WHERE location_id=@location_id";

                // Parameters are matched to the placeholders by name, so the order they are added
                // in need not follow the SET clause, as @location_id being added last shows.
                sqliteCmd.Parameters.Add(new SQLiteParameter("@logger_id", DbType.Int32));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@start_time", DbType.DateTime));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@sample_mode", DbType.StringFixedLength, 4));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@sample_rate", DbType.StringFixedLength, 4));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@altitude", DbType.Int32));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@altitude_unit", DbType.StringFixedLength, 6));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@pressure_range", DbType.Decimal));
                sqliteCmd.Parameters["@pressure_range"].Precision = 10;
                sqliteCmd.Parameters["@pressure_range"].Scale = 4;
                sqliteCmd.Parameters.Add(new SQLiteParameter("@pressure_range_unit", DbType.StringFixedLength, 6));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@conductivity_range", DbType.Decimal));
                sqliteCmd.Parameters["@conductivity_range"].Precision = 10;
                sqliteCmd.Parameters["@conductivity_range"].Scale = 4;
                sqliteCmd.Parameters.Add(new SQLiteParameter("@conductivity_range_unit", DbType.StringFixedLength, 6));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@conductivity_type", DbType.StringFixedLength, 1));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@firmware_version", DbType.StringFixedLength, 6));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@date_time_last_update", DbType.DateTime));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@capacity", DbType.Int32));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@status", DbType.StringFixedLength, 16));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@samples_taken", DbType.Int32));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@battery_left", DbType.Int32));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@location_id", DbType.Int32));

                // Prepare runs before any value is set; the values bound afterwards are the ones
                // read when ExecuteNonQuery runs.
                sqliteCmd.Prepare();
                sqliteCmd.Parameters["@logger_id"].Value = loggerId;
                // DateTime.MinValue, which is also default(DateTime), is stored as NULL, so an
                // unset start time leaves the column empty instead of holding year 1.
                // dateTimeLastUpdate below gets no such mapping and is always written as given.
                if (startTime != DateTime.MinValue)
                    sqliteCmd.Parameters["@start_time"].Value = startTime;
                else
                    sqliteCmd.Parameters["@start_time"].Value = DBNull.Value;
                sqliteCmd.Parameters["@sample_mode"].Value = sampleMode;
                sqliteCmd.Parameters["@sample_rate"].Value = sampleRate;
                sqliteCmd.Parameters["@altitude"].Value = altitudeValue;
                sqliteCmd.Parameters["@altitude_unit"].Value = altitudeUnit;
                sqliteCmd.Parameters["@pressure_range"].Value = pressureRange;
                sqliteCmd.Parameters["@pressure_range_unit"].Value = pressureRangeUnit;
                sqliteCmd.Parameters["@conductivity_range"].Value = conductivityRange;
                sqliteCmd.Parameters["@conductivity_range_unit"].Value = conductivityUnit;
                sqliteCmd.Parameters["@conductivity_type"].Value = conductivityType;
                sqliteCmd.Parameters["@firmware_version"].Value = firmwareVersion;
                sqliteCmd.Parameters["@date_time_last_update"].Value = dateTimeLastUpdate;
                sqliteCmd.Parameters["@capacity"].Value = capacity;
                sqliteCmd.Parameters["@status"].Value = status;
                sqliteCmd.Parameters["@samples_taken"].Value = samplesTaken;
                sqliteCmd.Parameters["@battery_left"].Value = batteryLeft;
                sqliteCmd.Parameters["@location_id"].Value = locationId;
                sqliteCmd.ExecuteNonQuery();
                // Clearing after execution leaves the command with no parameters for whatever uses
                // it next.
                sqliteCmd.Parameters.Clear();
            }
            catch (SQLiteException ex)
            {
                // Only SQLite errors are handled here; they are reported through ShowErrors and
                // swallowed, so the method returns normally. Any other exception type propagates,
                // while the finally block still closes the connection.
                ShowErrors(ex);
            }
            finally
            {
                CloseSqliteConnection();
            }
        }


        /// <summary>
        /// Inserts one settings row linking a location to a logger and returns the identity
        /// GetNewIdentity reports, or -1 when a SQLite error stops the insert or the lookup.
        /// date_time_last_data_download is not in the column list, so the insert does not set it;
        /// UpdateDateTimeLastDataDownload writes it later.
        /// </summary>
        public int CreateLocationLoggerSettings(int locationId, int loggerId, DateTime startTime, string sampleMode,
                                        string sampleRate, int altitudeValue, string altitudeUnit, double pressureRange,
                                        string pressureRangeUnit, double conductivityRange, string conductivityUnit,
                                        string conductivityType, string firmwareVersion, DateTime dateTimeLastUpdate,
                                        int capacity, string status, int samplesTaken, int batteryLeft)
        {
            // Starts at -1 so every error path returns that value; it is replaced only once both
            // the insert and GetNewIdentity have completed.
            int newRowIdentity = -1;
            try
            {
                SQLiteCommand sqliteCmd = OpenSqliteConnection();
                sqliteCmd.Parameters.Clear();

                // The column list and VALUES list must stay in the same order. Unlike the update,
                // location_id is written as a column here rather than used as a filter.
                sqliteCmd.CommandText = "INSERT INTO LocationLoggerSettings (location_id, logger_id, start_time, sample_mode, sample_rate, " +
                                        "altitude, altitude_unit, pressure_range_value, pressure_range_unit, conductivity_range_value, " +
                                        "conductivity_range_unit, conductivity_type, firmware_version , " +
                                        "date_time_last_update, capacity, status, samples_taken, battery_left) " +
                                        "VALUES (@location_id, @logger_id, @start_time, @sample_mode, @sample_rate, @altitude, @altitude_unit, @pressure_range, " +
                                        "@pressure_range_unit, @conductivity_range, @conductivity_range_unit, @conductivity_type, @firmware_version, " +
                                        "@date_time_last_update, @capacity, @status, @samples_taken, @battery_left)";

                sqliteCmd.Parameters.Add(new SQLiteParameter("@location_id", DbType.Int32));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@logger_id", DbType.Int32));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@start_time", DbType.DateTime));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@sample_mode", DbType.StringFixedLength, 4));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@sample_rate", DbType.StringFixedLength, 4));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@altitude", DbType.Int32));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@altitude_unit", DbType.StringFixedLength, 6));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@pressure_range", DbType.Decimal));
                sqliteCmd.Parameters["@pressure_range"].Precision = 10;
                sqliteCmd.Parameters["@pressure_range"].Scale = 4;
                sqliteCmd.Parameters.Add(new SQLiteParameter("@pressure_range_unit", DbType.StringFixedLength, 6));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@conductivity_range", DbType.Decimal));
                sqliteCmd.Parameters["@conductivity_range"].Precision = 10;
                sqliteCmd.Parameters["@conductivity_range"].Scale = 4;
                sqliteCmd.Parameters.Add(new SQLiteParameter("@conductivity_range_unit", DbType.StringFixedLength, 6));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@conductivity_type", DbType.StringFixedLength, 1));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@firmware_version", DbType.StringFixedLength, 6));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@date_time_last_update", DbType.DateTime));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@capacity", DbType.Int32));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@status", DbType.StringFixedLength, 6));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@samples_taken", DbType.Int32));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@battery_left", DbType.Int32));
                sqliteCmd.Prepare();
                sqliteCmd.Parameters["@location_id"].Value = locationId;
                sqliteCmd.Parameters["@logger_id"].Value = loggerId;
                // Same mapping as in the update: DateTime.MinValue becomes NULL in start_time, and
                // any other time is stored unchanged.
                if (startTime != DateTime.MinValue)
                    sqliteCmd.Parameters["@start_time"].Value = startTime;
                else
                    sqliteCmd.Parameters["@start_time"].Value = DBNull.Value;
                sqliteCmd.Parameters["@sample_mode"].Value = sampleMode;
                sqliteCmd.Parameters["@sample_rate"].Value = sampleRate;
                sqliteCmd.Parameters["@altitude"].Value = altitudeValue;
                sqliteCmd.Parameters["@altitude_unit"].Value = altitudeUnit;
                sqliteCmd.Parameters["@pressure_range"].Value = pressureRange;
                sqliteCmd.Parameters["@pressure_range_unit"].Value = pressureRangeUnit;
                sqliteCmd.Parameters["@conductivity_range"].Value = conductivityRange;
                sqliteCmd.Parameters["@conductivity_range_unit"].Value = conductivityUnit;
                sqliteCmd.Parameters["@conductivity_type"].Value = conductivityType;
                sqliteCmd.Parameters["@firmware_version"].Value = firmwareVersion;
                sqliteCmd.Parameters["@date_time_last_update"].Value = dateTimeLastUpdate;
                sqliteCmd.Parameters["@capacity"].Value = capacity;
                sqliteCmd.Parameters["@status"].Value = status;
                sqliteCmd.Parameters["@samples_taken"].Value = samplesTaken;
                sqliteCmd.Parameters["@battery_left"].Value = batteryLeft;
                sqliteCmd.ExecuteNonQuery();
                // The identity is read here, before the finally block closes the connection that
                // ran the insert. Clearing the parameters first hands GetNewIdentity the command
                // without the insert's values attached.
                sqliteCmd.Parameters.Clear();

                newRowIdentity = GetNewIdentity(sqliteCmd);
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                CloseSqliteConnection();
            }
            return newRowIdentity;
        }

        /// <summary>
        /// Sets only the last download time, for every settings row of the location, leaving all
        /// other columns as they are. Unlike start_time, the value gets no DateTime.MinValue check,
        /// so MinValue is stored as a date rather than NULL.
        /// </summary>
        public void UpdateDateTimeLastDataDownload(int locationId, DateTime dateTimeLastDataDownload)
        {
            try
            {
                SQLiteCommand sqliteCmd = OpenSqliteConnection();
                sqliteCmd.Parameters.Clear();

                sqliteCmd.CommandText = "UPDATE LocationLoggerSettings SET date_time_last_data_download=@date_time_last_data_download " +
                                        "WHERE location_id=@location_id";

                sqliteCmd.Parameters.Add(new SQLiteParameter("@location_id", DbType.Int32));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@date_time_last_data_download", DbType.DateTime));
                sqliteCmd.Prepare();
                sqliteCmd.Parameters["@location_id"].Value = locationId;
                sqliteCmd.Parameters["@date_time_last_data_download"].Value = dateTimeLastDataDownload;
                sqliteCmd.ExecuteNonQuery();
                sqliteCmd.Parameters.Clear();
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                CloseSqliteConnection();
            }
        }

        /// <summary>
        /// Both public readers build a WHERE fragment from an integer and pass it to the shared
        /// query. For example, id 12 yields " LocationLoggerSettings.location_logger_settings_id =
        /// 12", whose leading space keeps it apart from the AND it is appended to. Since only an
        /// int is formatted, the fragment can only hold a number.
        /// </summary>
        public DataTable GetLocationLoggerSettingsById(int locationSettingsId)
        {
            string parameter = String.Format(" LocationLoggerSettings.location_logger_settings_id = {0}", locationSettingsId);

            return GetLocationLoggerSettings(parameter);
        }

        /// <summary>
        /// Filters by location instead of by settings id, so the returned table holds one row per
        /// settings record that location has.
        /// </summary>
        public DataTable GetLocationLoggerSettingsByLocation(int locationId)
        {
            string parameter = String.Format(" LocationLoggerSettings.location_id = {0}", locationId);

            return GetLocationLoggerSettings(parameter);
        }

        /// <summary>
        /// Returns the settings columns joined with the logger's serial_number and logger_type_id,
        /// or null after a SQLite error. Unlike the write methods, it manages the connection itself
        /// through m_transactionInProgress. While a transaction runs, the connection is neither
        /// opened nor closed here, so the read sees that transaction's own uncommitted changes.
        /// Otherwise the connection is created on first use by ConnectToDB, opened, and closed in
        /// finally.
        /// </summary>
        private DataTable GetLocationLoggerSettings(string parameter)
        {
            DataTable dataTable = new DataTable();

            try
            {
                if (!m_transactionInProgress)
                {
                    if (m_sqliteConnection == null)
                    {
                        ConnectToDB();
                    }
                    m_sqliteConnection.Open();
                }
                SQLiteCommand sqliteCommand = m_sqliteConnection.CreateCommand();
                sqliteCommand.Parameters.Clear();
                // The comma join with its condition in WHERE acts as an inner join, so a settings
                // row whose logger_id has no matching Loggers row is left out. The caller's
                // fragment is appended after AND as plain text, not as a parameter.
                sqliteCommand.CommandText = "SELECT LocationLoggerSettings.location_logger_settings_id, LocationLoggerSettings.location_id, LocationLoggerSettings.logger_id, LocationLoggerSettings.start_time," +
                                            " LocationLoggerSettings.sample_mode, LocationLoggerSettings.sample_rate, LocationLoggerSettings.altitude, LocationLoggerSettings.altitude_unit, LocationLoggerSettings.pressure_range_value," +
                                            " LocationLoggerSettings.pressure_range_unit, LocationLoggerSettings.conductivity_range_value, LocationLoggerSettings.conductivity_range_unit, LocationLoggerSettings.conductivity_type, LocationLoggerSettings.firmware_version," +
                                            " LocationLoggerSettings.date_time_last_update, LocationLoggerSettings.date_time_last_data_download, LocationLoggerSettings.capacity, LocationLoggerSettings.samples_taken, LocationLoggerSettings.battery_left," +
                                            " LocationLoggerSettings.status, Loggers.serial_number, Loggers.logger_type_id FROM LocationLoggerSettings, Loggers" +
                                            " WHERE Loggers.Logger_id = LocationLoggerSettings.Logger_id AND " + parameter;
                SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter(sqliteCommand);
                dataTable.Clear();
                // Fill builds the table's columns from this SELECT list. No match gives a table
                // with columns and no rows, which differs from the null returned on error.
                dataAdapter.Fill(dataTable);
                dataAdapter.Dispose();
            }
            catch (SQLiteException ex)
            {
                // Null, not an empty table, signals failure, so callers must check for null before
                // reading rows or columns.
                dataTable = null;
                ShowErrors(ex);
            }
            finally
            {
                // Mirrors the opening step: a connection opened for this call is closed, and one
                // belonging to a running transaction is left open for it.
                if (!m_transactionInProgress)
                {
                    m_sqliteConnection.Close();
                }
            }
            return dataTable;
        }

        /// <summary>
        /// Fills the caller's table with every language except language_id 0, ordered by name; the
        /// table is passed in and filled rather than returned.
        /// </summary>
        public void GetLanguageList(DataTable languageList)
        {
            SelectQueryDataTable("SELECT language_id, name, extension FROM Language WHERE language_id <> 0 ORDER BY name", languageList);
        }

        /// <summary>
        /// The selected language is kept in the single Application row with application_id 1; -1 is
        /// passed to SelectQueryInt32 together with the query.
        /// </summary>
        public int GetCurrentLanguage()
        {
            return SelectQueryInt32("SELECT language_id FROM Application WHERE application_id=1", -1);
        }

        /// <summary>
        /// The id is formatted straight into the SQL text. Because it is an int, the text is a
        /// plain number: 3 gives "UPDATE Application SET language_id=3 WHERE application_id=1".
        /// Returns whatever SqlQuery reports.
        /// </summary>
        public bool UpdateCurrentLanguage(int languageID)
        {
            return SqlQuery(String.Format("UPDATE Application SET language_id={0} WHERE application_id=1", languageID));
        }

        /// <summary>
        /// Fills the given table with the id and name of every project, sorted by name.
        /// </summary>
        public void GetProjectList(DataTable iDT)
        {
            SelectQueryDataTable("SELECT project_id, project_name FROM Projects ORDER BY project_name", iDT);
        }

        /// <summary>
        /// Order matters here: the last project id is set to -1 first, then the Projects row is
        /// deleted, then the file is compacted. The SqlQuery results are not checked, so the
        /// compaction runs even if the delete failed.
        /// </summary>
        public void DeleteProject(int nProjectID)
        {
            UpdateLastProjectID(-1);
            SqlQuery(string.Format("DELETE FROM Projects WHERE project_id = {0} ", nProjectID));
            // VACUUM rebuilds the file to return the space freed by the delete. Synchronous writes
            // and the rollback journal are turned off only for the rebuild, then set back to FULL
            // and DELETE so later statements run with normal durability.
            SqlQuery("PRAGMA SYNCHRONOUS=OFF; PRAGMA JOURNAL_MODE=OFF; VACUUM; PRAGMA SYNCHRONOUS=FULL; PRAGMA JOURNAL_MODE=DELETE;");
        }

        #region PROJECTS
        /// <summary>
        /// Loads one project's settings into the caller's table and returns SelectQueryDataTable's
        /// result. The list includes the diver_hub_* columns, which neither save method below
        /// writes, so saving a project leaves those values as they were.
        /// </summary>
        public bool GetProject(int nProjectID, DataTable dtCurrentProject)
        {
            string query =
                "SELECT project_name, file_name_format_id1, file_name_format_id2, file_name_format_id3, project_folder, export_on_download, export_MON, export_CSV, export_NITG, export_XLSX, xlsx_columns, export_DAT, vertical_reference_datum_id, project_time_type, diver_hub_uid, diver_hub_project_name, diver_hub_username, diver_hub_password, diver_hub_ftp_username, diver_hub_ftp_password, merge_time_series " +
                String.Format("FROM Projects WHERE project_id = {0}", nProjectID);

            return SelectQueryDataTable(query, dtCurrentProject);
        }

        /// <summary>
        /// Inserts a project and reports its identity through projectID, which stays -1 if a SQLite
        /// error occurs before GetNewIdentity returns. The method returns true on every path that
        /// returns, errors included, so only projectID shows whether the row was created.
        /// </summary>
        public bool SaveNewProject(out int projectID,
            string projectName, string projectFolder, int fileNameFormatID1, int fileNameFormatID2, int fileNameFormatID3, bool exportOnDownload, bool exportDAT, bool exportMON, bool exportCSV, bool exportNITG, bool exportXLSX, List<String> xlsxColumns, int verticalReferenceDatumID, int projectTimeType, string mergeTimeSeriesOption)
        {
            projectID = -1;
            try
            {
                SQLiteCommand sqliteCmd = OpenSqliteConnection();
                sqliteCmd.Parameters.Clear();

                sqliteCmd.CommandText = "INSERT INTO Projects(project_name, file_name_format_id1, file_name_format_id2, file_name_format_id3, project_folder, export_on_download, export_MON, export_CSV, export_NITG, export_XLSX, xlsx_columns, export_DAT, vertical_reference_datum_id, project_time_type, merge_time_series) " +
                                        "VALUES(@project_name, @file_name_format_id1, @file_name_format_id2, @file_name_format_id3, @project_folder, @export_on_download, @export_MON, @export_CSV, @export_NITG, @export_XLSX, @xlsx_columns, @export_DAT, @vertical_reference_datum_id, @project_time_type, @merge_time_series)";

                sqliteCmd.Parameters.Add(new SQLiteParameter("@project_name", DbType.StringFixedLength, 100));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@file_name_format_id1", DbType.Int32));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@file_name_format_id2", DbType.Int32));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@file_name_format_id3", DbType.Int32));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@project_folder", DbType.StringFixedLength, 250));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@export_on_download", DbType.Boolean));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@export_MON", DbType.Boolean));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@export_CSV", DbType.Boolean));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@export_NITG", DbType.Boolean));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@export_XLSX", DbType.Boolean));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@xlsx_columns", DbType.StringFixedLength, 250));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@export_DAT", DbType.Boolean));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@vertical_reference_datum_id", DbType.Int32));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@project_time_type", DbType.Int32));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@merge_time_series", DbType.StringFixedLength, 8));
                sqliteCmd.Prepare();
                sqliteCmd.Parameters["@project_name"].Value = projectName;
                sqliteCmd.Parameters["@file_name_format_id1"].Value = fileNameFormatID1;
                sqliteCmd.Parameters["@file_name_format_id2"].Value = fileNameFormatID2;
                sqliteCmd.Parameters["@file_name_format_id3"].Value = fileNameFormatID3;
                sqliteCmd.Parameters["@project_folder"].Value = projectFolder;
                sqliteCmd.Parameters["@export_on_download"].Value = exportOnDownload;
                sqliteCmd.Parameters["@export_MON"].Value = exportMON;
                sqliteCmd.Parameters["@export_CSV"].Value = exportCSV;
                sqliteCmd.Parameters["@export_NITG"].Value = exportNITG;
                sqliteCmd.Parameters["@export_XLSX"].Value = exportXLSX;
                // The list is stored as one semicolon-separated string: ["Date", "Pressure"]
                // becomes "Date;Pressure", and an empty list becomes an empty string. A null list
                // throws here, outside the SQLiteException handler, so that exception reaches the
                // caller after finally closes the connection.
                sqliteCmd.Parameters["@xlsx_columns"].Value = String.Join(";", xlsxColumns.ToArray());
                sqliteCmd.Parameters["@export_DAT"].Value = exportDAT;
                sqliteCmd.Parameters["@vertical_reference_datum_id"].Value = verticalReferenceDatumID;
                sqliteCmd.Parameters["@project_time_type"].Value = projectTimeType;
                sqliteCmd.Parameters["@merge_time_series"].Value = mergeTimeSeriesOption;

                sqliteCmd.ExecuteNonQuery();
                sqliteCmd.Parameters.Clear();

                // Read before the finally block closes the connection; the parameters were cleared
                // just above, so the command reaches GetNewIdentity without the insert's values.
                projectID = GetNewIdentity(sqliteCmd);
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                CloseSqliteConnection();
            }
            return true;
        }

        /// <summary>
        /// Rewrites every editable field of the project with the given id, while the diver_hub_*
        /// columns keep their values. As with SaveNewProject, the method returns true on every path
        /// that returns, errors included.
        /// </summary>
        public bool SaveExistingProject(int projectID,
            string projectName, string projectFolder, int fileNameFormatID1, int fileNameFormatID2, int fileNameFormatID3, bool exportOnDownload, bool exportDAT, bool exportMON, bool exportCSV, bool exportNITG, bool exportXLSX, List<String> xlsxColumns, int verticalReferenceDatumID, int ProjectTimeType, string mergeTimeSeriesOption)
        {
            try
            {
                SQLiteCommand sqliteCmd = OpenSqliteConnection();
                sqliteCmd.Parameters.Clear();

                sqliteCmd.CommandText = "UPDATE Projects SET project_name=@project_name, file_name_format_id1=@file_name_format_id1, " +
                                        "file_name_format_id2=@file_name_format_id2, file_name_format_id3=@file_name_format_id3, project_folder=@project_folder, " +
                                        "export_on_download=@export_on_download, export_MON=@export_MON, export_CSV=@export_CSV, export_NITG=@export_NITG, " +
                                        "export_XLSX=@export_XLSX, xlsx_columns=@xlsx_columns, export_DAT=@export_DAT, vertical_reference_datum_id=@vertical_reference_datum_id, " +
                                        "project_time_type=@project_time_type, merge_time_series=@merge_time_series WHERE project_id=@project_id";

                sqliteCmd.Parameters.Add(new SQLiteParameter("@project_name", DbType.StringFixedLength, 250));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@file_name_format_id1", DbType.Int32));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@file_name_format_id2", DbType.Int32));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@file_name_format_id3", DbType.Int32));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@project_folder", DbType.StringFixedLength, 250));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@export_on_download", DbType.Boolean));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@export_MON", DbType.Boolean));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@export_CSV", DbType.Boolean));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@export_NITG", DbType.Boolean));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@export_XLSX", DbType.Boolean));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@xlsx_columns", DbType.StringFixedLength, 250));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@export_DAT", DbType.Boolean));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@vertical_reference_datum_id", DbType.Int32));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@project_time_type", DbType.Int32));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@project_id", DbType.Int32));
                sqliteCmd.Parameters.Add(new SQLiteParameter("@merge_time_series", DbType.StringFixedLength, 8));
                sqliteCmd.Prepare();
                sqliteCmd.Parameters["@project_name"].Value = projectName;
                sqliteCmd.Parameters["@file_name_format_id1"].Value = fileNameFormatID1;
                sqliteCmd.Parameters["@file_name_format_id2"].Value = fileNameFormatID2;
                sqliteCmd.Parameters["@file_name_format_id3"].Value = fileNameFormatID3;
                sqliteCmd.Parameters["@project_folder"].Value = projectFolder;
                sqliteCmd.Parameters["@export_on_download"].Value = exportOnDownload;
                sqliteCmd.Parameters["@export_MON"].Value = exportMON;
                sqliteCmd.Parameters["@export_CSV"].Value = exportCSV;
                sqliteCmd.Parameters["@export_NITG"].Value = exportNITG;
                sqliteCmd.Parameters["@export_XLSX"].Value = exportXLSX;
                // Same semicolon join as in SaveNewProject, so both paths store the column list in
                // one format.
                sqliteCmd.Parameters["@xlsx_columns"].Value = String.Join(";", xlsxColumns.ToArray());
                sqliteCmd.Parameters["@export_DAT"].Value = exportDAT;
                sqliteCmd.Parameters["@vertical_reference_datum_id"].Value = verticalReferenceDatumID;
                sqliteCmd.Parameters["@project_time_type"].Value = ProjectTimeType;
                sqliteCmd.Parameters["@project_id"].Value = projectID;
                sqliteCmd.Parameters["@merge_time_series"].Value = mergeTimeSeriesOption;


                // The count of affected rows is not kept, so an id that matches no project looks
                // the same to the caller as a successful update.
                sqliteCmd.ExecuteNonQuery();
                sqliteCmd.Parameters.Clear();
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                CloseSqliteConnection();
            }
            return true;
        }

        #endregion PROJECTS
    }
}
