/*
 * Reads and writes data series records, their attached dat files and per-parameter chart axis
 * settings in a SQLite database. Methods that build parameterized statements get a command from
 * OpenSqliteConnection, clear its parameters, set CommandText, add typed parameters, call Prepare,
 * then assign values and execute. CloseSqliteConnection runs in a finally block, and a
 * SQLiteException goes to ShowErrors instead of propagating. Simpler lookups and deletes format
 * their ids straight into the SQL text and pass it to the shared helpers SqlQuery,
 * SelectQueryDataTable or SelectQueryInt32. Inserts read the new row id back through
 * GetNewIdentity on the same command, after the insert has run.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace DiverOffice.DB
{
    public partial class SQLiteDB : IDataDB
    {
        /// <summary>
        /// Writes the 3D, legend and three chart title settings to one data series, or to every
        /// series when applyToAll is true. When setAsDefault is true, the same values are also
        /// stored in the Application table first. A SQLiteException is shown and swallowed, and the
        /// method returns normally either way, so callers cannot tell from it whether the update
        /// happened.
        /// </summary>
        public void UpdateDataSeriesPlotSettings(int nDataSeriesID, bool bShowIn3D, bool bShowLegend,
            int chartTitleID1, int chartTitleID2, int chartTitleID3, bool setAsDefault, bool applyToAll)
        {
            try
            {
                SQLiteCommand command = OpenSqliteConnection();

                if (setAsDefault)
                {
                    // Clearing first leaves the collection holding only the five parameters added
                    // below for the Application statement.
                    command.Parameters.Clear();
                    // There is no WHERE clause, so every row in Application receives these values.
                    command.CommandText =
                    "Update Application SET show_three_dimension=@show_three_dimension, " +
                        "show_legend=@show_legend, chart_title_id1=@chart_title_id1, chart_title_id2=@chart_title_id2, chart_title_id3=@chart_title_id3";
                    command.Parameters.Add(new SQLiteParameter("@show_three_dimension", DbType.Boolean));
                    command.Parameters.Add(new SQLiteParameter("@show_legend", DbType.Boolean));
                    command.Parameters.Add(new SQLiteParameter("@chart_title_id1", DbType.Int32));
                    command.Parameters.Add(new SQLiteParameter("@chart_title_id2", DbType.Int32));
                    command.Parameters.Add(new SQLiteParameter("@chart_title_id3", DbType.Int32));
                    // Prepare is called after all parameters are added and before their values are
                    // set. ExecuteNonQuery binds the values assigned afterwards.
                    command.Prepare();
                    command.Parameters["@show_three_dimension"].Value = bShowIn3D;
                    command.Parameters["@show_legend"].Value = bShowLegend;
                    command.Parameters["@chart_title_id1"].Value = chartTitleID1;
                    command.Parameters["@chart_title_id2"].Value = chartTitleID2;
                    command.Parameters["@chart_title_id3"].Value = chartTitleID3;
                    command.ExecuteNonQuery();
                }

                // This removes the Application statement's parameters before the same five names
                // are added again for the DataSeries update. Without it, each name would appear
                // twice in the collection.
                command.Parameters.Clear();

                // The SET clause ends with a space, so the optional WHERE appended below stays
                // separated from chart_title_id3.
                command.CommandText =
                    "UPDATE DataSeries " +
                    "SET show_three_dimension=@show_three_dimension, " +
                        "show_legend=@show_legend, chart_title_id1=@chart_title_id1, chart_title_id2=@chart_title_id2, chart_title_id3=@chart_title_id3 ";

                // The series id is formatted into the text rather than bound. For example,
                // nDataSeriesID 7 appends WHERE data_series_id=7. With applyToAll, no WHERE is
                // added and every DataSeries row is updated.
                if (!applyToAll)
                {
                    command.CommandText +=
                        String.Format("WHERE data_series_id={0}", nDataSeriesID);
                }

                command.Parameters.Add(new SQLiteParameter("@show_three_dimension", DbType.Boolean));
                command.Parameters.Add(new SQLiteParameter("@show_legend", DbType.Boolean));
                command.Parameters.Add(new SQLiteParameter("@chart_title_id1", DbType.Int32));
                command.Parameters.Add(new SQLiteParameter("@chart_title_id2", DbType.Int32));
                command.Parameters.Add(new SQLiteParameter("@chart_title_id3", DbType.Int32));
                command.Prepare();
                command.Parameters["@show_three_dimension"].Value = bShowIn3D;
                command.Parameters["@show_legend"].Value = bShowLegend;
                command.Parameters["@chart_title_id1"].Value = chartTitleID1;
                command.Parameters["@chart_title_id2"].Value = chartTitleID2;
                command.Parameters["@chart_title_id3"].Value = chartTitleID3;
                command.ExecuteNonQuery();
                command.Parameters.Clear();
                return;
            }
            catch (SQLiteException ex)
            {
                // The error is reported and the method returns. The finally block still closes the
                // connection.
                ShowErrors(ex);
                return;
            }
            finally
            {
                CloseSqliteConnection();
            }

        }


        /// <summary>
        /// Inserts one DataSeries row built from download metadata and plot settings, and returns
        /// its new id through dataSeriesID. The returned bool is true on every path that returns
        /// normally, including after a SQLiteException handled by ShowErrors. In that case
        /// dataSeriesID keeps its initial -1, so -1 is what marks a failed insert.
        /// </summary>
        public bool AddDataSeriesSettings(out int dataSeriesID, int loggerID, int locationID, int compensationStatusID, int compensation_type,
            DateTime downloadTime, DateTime startTime, DateTime endTime, String sampleMode, String sampleRate, int sampleRateValue, String sampleRateUnit, String serialInformation,
            String instrumentNumber, double masterLevel, String masterUnit, int altitudeValue,
            String altitudeUnit, bool show3D, bool showLegend, int chartTitleID1, int chartTitleID2, int chartTitleID3)
        {
            // The out parameter must be set before any exit. The value -1 stands for no row
            // created.
            dataSeriesID = -1;

            try
            {
                SQLiteCommand command = OpenSqliteConnection();

                command.Parameters.Clear();
                // The column list and the VALUES list must keep the same order, because each
                // placeholder fills the column at its position. compensation_type sits after
                // show_legend in both lists. data_length and baro_location_id, which
                // GetDataSeriesSettings reads, are not written here.
                command.CommandText = "INSERT INTO DataSeries(logger_id, location_id, compensation_status_id, download_time, start_time, end_time, sample_mode, " +
          "sample_rate, sample_rate_value, sample_rate_unit, " +
          "serial_information, " +
          "instrument_number, master_level, master_unit, altitude, altitude_unit, show_three_dimension, show_legend, compensation_type, " +
          "chart_title_id1, chart_title_id2, chart_title_id3) " +
          "VALUES(@logger_id, @location_id, @compensation_status_id, @download_time, @start_time, @end_time, @sample_mode, " +
          "@sample_rate, @sample_rate_value, @sample_rate_unit, " +
          "@serial_information, " +
          "@instrument_number, @master_level, @master_unit, @altitude, @altitude_unit, @show_three_dimension, @show_legend, @compensation_type, " +
          "@chart_title_id1, @chart_title_id2, @chart_title_id3)";

                // Parameters are matched by name, so their order in the collection does not need
                // to follow the SQL text.
                command.Parameters.Add(new SQLiteParameter("@logger_id", DbType.Int32));
                command.Parameters.Add(new SQLiteParameter("@location_id", DbType.Int32));
                command.Parameters.Add(new SQLiteParameter("@compensation_status_id", DbType.Int32));
                command.Parameters.Add(new SQLiteParameter("@download_time", DbType.DateTime));
                command.Parameters.Add(new SQLiteParameter("@start_time", DbType.DateTime));
                command.Parameters.Add(new SQLiteParameter("@end_time", DbType.DateTime));

                command.Parameters.Add(new SQLiteParameter("@sample_mode", DbType.StringFixedLength, 4));
                command.Parameters.Add(new SQLiteParameter("@sample_rate", DbType.StringFixedLength, 13));
                command.Parameters.Add(new SQLiteParameter("@sample_rate_value", DbType.Int32));
                command.Parameters.Add(new SQLiteParameter("@sample_rate_unit", DbType.StringFixedLength, 1));

                command.Parameters.Add(new SQLiteParameter("@serial_information", DbType.StringFixedLength, 16));

                command.Parameters.Add(new SQLiteParameter("@instrument_number", DbType.StringFixedLength, 20));

                // Precision 10 and scale 4 declare up to ten digits with four after the point,
                // such as 123456.7890. The value assigned below is the caller's double.
                command.Parameters.Add(new SQLiteParameter("@master_level", DbType.Decimal));
                command.Parameters["@master_level"].Precision = 10;
                command.Parameters["@master_level"].Scale = 4;

                command.Parameters.Add(new SQLiteParameter("@master_unit", DbType.StringFixedLength, 6));
                command.Parameters.Add(new SQLiteParameter("@altitude", DbType.Int32));
                command.Parameters.Add(new SQLiteParameter("@altitude_unit", DbType.StringFixedLength, 6));

                command.Parameters.Add(new SQLiteParameter("@show_three_dimension", DbType.Boolean));
                command.Parameters.Add(new SQLiteParameter("@show_legend", DbType.Boolean));
                command.Parameters.Add(new SQLiteParameter("@compensation_type", DbType.Int32));

                command.Parameters.Add(new SQLiteParameter("@chart_title_id1", DbType.Int32));
                command.Parameters.Add(new SQLiteParameter("@chart_title_id2", DbType.Int32));
                command.Parameters.Add(new SQLiteParameter("@chart_title_id3", DbType.Int32));

                command.Prepare();

                command.Parameters["@logger_id"].Value = loggerID;
                command.Parameters["@location_id"].Value = locationID;
                command.Parameters["@compensation_status_id"].Value = compensationStatusID;
                command.Parameters["@download_time"].Value = downloadTime;
                command.Parameters["@start_time"].Value = startTime;
                command.Parameters["@end_time"].Value = endTime;

                command.Parameters["@sample_mode"].Value = sampleMode;
                command.Parameters["@sample_rate"].Value = sampleRate;
                command.Parameters["@sample_rate_value"].Value = sampleRateValue;
                command.Parameters["@sample_rate_unit"].Value = sampleRateUnit;

                command.Parameters["@serial_information"].Value = serialInformation;

                command.Parameters["@instrument_number"].Value = instrumentNumber;

                command.Parameters["@master_level"].Value = masterLevel;
                command.Parameters["@master_unit"].Value = masterUnit;
                command.Parameters["@altitude"].Value = altitudeValue;
                command.Parameters["@altitude_unit"].Value = altitudeUnit;

                command.Parameters["@show_three_dimension"].Value = show3D;
                command.Parameters["@show_legend"].Value = showLegend;
                command.Parameters["@compensation_type"].Value = compensation_type;

                command.Parameters["@chart_title_id1"].Value = chartTitleID1;
                command.Parameters["@chart_title_id2"].Value = chartTitleID2;

                command.Parameters["@chart_title_id3"].Value = chartTitleID3;

                command.ExecuteNonQuery();
                // The insert's parameters are removed before the same command is passed to
                // GetNewIdentity.
                command.Parameters.Clear();

                // The id is read on the same command right after the insert, before finally closes
                // the connection.
                dataSeriesID = GetNewIdentity(command);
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
        /// Update the dataseries with new location
        /// </summary>
        /// <param name="newLocationId"></param>
        /// <param name="dataSeriesId"></param>
        /// <returns></returns>
        public bool UpdateDataSeriesLocation(int newLocationId, int dataSeriesId)
        {
            // bResult becomes true only after ExecuteNonQuery returns; a SQLiteException leaves it
            // false. An id matching no row still counts as success, because the affected-row count
            // is not checked.
            bool bResult = false;

            try
            {
                SQLiteCommand command = OpenSqliteConnection();

                command.Parameters.Clear();
                // Location_id differs in case from location_id used elsewhere. SQLite column names
                // are case-insensitive, so both refer to the same column.
                command.CommandText = "UPDATE DataSeries Set Location_id = @newLocationId WHERE data_series_id = @dataSeriesId";

                command.Parameters.Add(new SQLiteParameter("@newLocationId", DbType.Int32));
                command.Parameters.Add(new SQLiteParameter("@dataSeriesId", DbType.Int32));
                command.Prepare();
                command.Parameters["@newLocationId"].Value = newLocationId;
                command.Parameters["@dataSeriesId"].Value = dataSeriesId;
                command.ExecuteNonQuery();
                command.Parameters.Clear();
                bResult = true;
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
                bResult = false;
            }
            finally
            {
                CloseSqliteConnection();
            }

            return bResult;
        }

        /// <summary>
        /// Deletes a data series
        /// </summary>
        /// <param name="dataSeriesID">ID of the data series</param>
        /// <returns>Successfully data series deleted</returns>
        public bool DeleteDataSeries(int dataSeriesID)
        {
            // The id is formatted into the statement, and SqlQuery's result is returned as is. For
            // example, 12 gives DELETE FROM DataSeries WHERE data_series_id =12. DataFiles rows
            // carrying that id are not touched by this statement.
            return SqlQuery(String.Format("DELETE FROM DataSeries WHERE data_series_id ={0}", dataSeriesID));
        }

        /// <summary>
        /// Set the new data series id in all records of dat file field
        /// </summary>
        /// <param name="newDataSeriesId"></param>
        /// <param name="dataSeriesId"></param>
        /// <returns></returns>
        public bool UpdateDataSeriesIdDataFiles(int newDataSeriesId, int dataSeriesId)
        {
            // This moves every dat file row from dataSeriesId to newDataSeriesId. The new id is
            // the first argument: (9, 4) yields UPDATE DataFiles SET data_series_id = 9 WHERE
            // data_series_id = 4.
            return SqlQuery(String.Format("UPDATE DataFiles SET data_series_id = {0} WHERE data_series_id = {1}", newDataSeriesId, dataSeriesId));
        }


        /// <summary>
        /// Gets data series list of selected location
        /// </summary>
        /// <param name="locationID">ID of the location</param>
        /// <param name="dataTableDataSeries">Container to get table fetched from database</param>
        /// <returns>Data series table</returns>
        public bool GetDataSeriesListOnLocation(int locationID, DataTable dataTableDataSeries)
        {
            // The comma join acts as an inner join, so a series appears only when both its logger
            // and its location rows exist. The location filter ends with a space, which keeps
            // ORDER BY separate. Rows are sorted by location name, then start time, then end time.
            string query = "SELECT d.data_series_id, Locations.location, Loggers.serial_number, d.start_time, d.end_time, d.compensation_status_id " +
                "FROM DataSeries d, Loggers, Locations " +
                "WHERE Loggers.logger_id=d.logger_id AND Locations.location_id = d.location_id " +
                String.Format("AND Locations.location_id={0} ", locationID) +
                "ORDER BY Locations.location, d.start_time, d.end_time";

            return SelectQueryDataTable(query, dataTableDataSeries);
        }

        /// <summary>
        /// This fills maxEndTime with the latest end_time for the location. When the location has
        /// no series, MAX yields NULL, so the single result cell is DBNull rather than the table
        /// being empty.
        /// </summary>
        public bool GetMaxEndTimeDataSeriesOnLocation(int locationID, DataTable maxEndTime)
        {
            string query = String.Format("SELECT MAX( d.end_time ) FROM DataSeries d WHERE location_id={0}", locationID);
            return SelectQueryDataTable(query, maxEndTime);
        }

        /// <summary>
        /// Sums data_length over the listed series. The ids are joined with commas into the IN
        /// list, so [3, 5, 8] gives IN(3,5,8). An empty list gives IN(), and a NULL sum arises when
        /// nothing matches; both outcomes are left to SelectQueryInt32.
        /// </summary>
        public int GetNumberOfRecordsFromListOfDataSeries(System.Collections.Generic.List<int> listWithDataSeriesIds)
        {
            string strDataSeriesIds = String.Join(",", listWithDataSeriesIds);
            string strSqlQuery = string.Format("SELECT SUM(data_length) FROM DataSeries WHERE data_series_id IN({0})", strDataSeriesIds);
            return SelectQueryInt32(strSqlQuery, 1);
        }

        /// <summary>
        /// Reads one series' stored settings into dtDataSeries, including data_length and
        /// baro_location_id. compensation_type sits between start_time and end_time in the column
        /// list, so code that reads columns by position must follow this order.
        /// </summary>
        public bool GetDataSeriesSettings(int nDataSeriesID, DataTable dtDataSeries)
        {
            string query = "SELECT logger_id, location_id, compensation_status_id, data_length, download_time, start_time, compensation_type, end_time, " +
                "sample_mode, sample_rate, show_three_dimension, show_legend, chart_title_id1, chart_title_id2, chart_title_id3, serial_information, " +
                "instrument_number, master_level, master_unit, altitude, altitude_unit, baro_location_id " +
                String.Format("FROM DataSeries WHERE data_series_id={0}", nDataSeriesID);

            return SelectQueryDataTable(query, dtDataSeries);
        }

        /// <summary>
        /// Get all locations with a newly uploaded dataseries today
        /// </summary>
        /// <param name="dtDataSeries"></param>
        /// <returns>bool if query was succesful</returns>
        public bool GetLocationsWithRecentDataSeries(DataTable dtDataSeries)
        {
            // date('now') is today's UTC date as text, and download_time is compared against that
            // value. There is no DISTINCT, so a location appears once for each matching series.
            return SelectQueryDataTable("SELECT location FROM DataSeries d, Locations l WHERE d.location_id = l.location_id AND d.download_time > date('now')", dtDataSeries);
        }

        /// <summary>
        /// Returns at most nDataPoints rows for the series. There is no ORDER BY, so when the limit
        /// cuts the set, SQLite decides which rows come back. In SQLite a negative LIMIT means no
        /// upper bound.
        /// </summary>
        public DataTable GetTimeSeriesData(int nDataSeriesID, int nDataPoints)
        {
            string query = "SELECT ts_data_point_id, parameter_time, parameter_value, parameter_id, serialnumber, is_deleted, is_resampled " +
                String.Format("FROM DataPoints WHERE data_series_id={0} LIMIT {1}", nDataSeriesID, nDataPoints);

            return SelectQueryDataTable(query);
        }


        /// <summary>
        /// Gets Data Series Details satisfying parameters from user and from HDS test
        /// </summary>
        /// <param name="projectID">projectID</param>
        /// <param name="compensationStatus">compensation status</param>
        /// <param name="baroLocation">if baro location selected</param>
        /// <param name="suitableForHub">if data series for test with HDS</param>
        /// <param name="startDateTime">start date time</param>
        /// <param name="endDateTime">end date time</param>
        /// <param name="dataTableResult">filled data table</param>
        /// <returns></returns>
        public bool SearchDataSeries(int projectID, string compensationStatus, bool baroLocation,
            bool suitableForHub, DateTime startDateTime, DateTime endDateTime, DataTable dataTableResult)
        {
            // Picks one of eight query texts from three switches: a non-empty compensationStatus,
            // baroLocation and suitableForHub. Every text joins locations to dataseries and
            // filters on project_id and on start_time >= startDateTime and end_time <=
            // endDateTime. A series must therefore lie wholly inside the window. suitableForHub
            // adds the condition that the series has at least one row in DataFiles.
            bool bResult = false;

            try
            {
                SQLiteCommand command = OpenSqliteConnection();

                command.Parameters.Clear();
                // An empty string skips the status filter. Equals is called on compensationStatus,
                // so it must not be null.
                if (!compensationStatus.Equals(string.Empty))
                {
                    // Each comma-separated piece is trimmed and kept only if int.TryParse accepts
                    // it, and the kept pieces are joined again with commas. For example, " 1, 2
                    // ,x" becomes "1,2". If no piece parses, the IN list inside the query is
                    // empty.
                    string compensationStatusList = String.Join(",", compensationStatus.Split(',')
                        .Select(s => s.Trim())
                        .Where(s => { int statusId; return int.TryParse(s, out statusId); }));

                    // With baroLocation and a status list, barometric locations (is_baro = 1) are
                    // returned whatever their status. Other locations must match one of the listed
                    // status ids.
                    if (baroLocation)
                    {
                        if (suitableForHub)
                        {
                            command.CommandText =
                               "SELECT data_series_id, locations.location_id, project_id, location, download_time, start_time, end_time " +
                    "FROM locations, dataseries " +
                    "WHERE (data_series_id IN (SELECT data_series_id FROM DataFiles)) " +
                    "AND ((locations.is_baro= 0 AND compensation_status_id in (" + compensationStatusList + ")) " +
                    "OR locations.is_baro= 1 ) " +
                    "AND locations.location_id=dataseries.location_id AND project_id=@project_id AND start_time>= @start_time AND end_time<= @end_time ";
                        }
                        else
                        {
                            command.CommandText = "SELECT data_series_id, locations.location_id, project_id, location, download_time, start_time, end_time " +
                                "FROM locations, dataseries " +
                                "WHERE ((locations.is_baro= 0 AND compensation_status_id in (" + compensationStatusList + ")) OR locations.is_baro= 1 ) " +
                                "AND locations.location_id=dataseries.location_id AND project_id=@project_id AND start_time>= @start_time AND end_time<= @end_time ";
                        }
                    }
                    else // Barolocation is false
                    {
                        // Without baroLocation, only is_baro = 0 locations are returned, and the
                        // status list applies to all of them.
                        if (suitableForHub)
                        {
                            command.CommandText =
                                "SELECT data_series_id, locations.location_id, project_id, location, download_time, start_time, end_time " +
                                "FROM locations, dataseries " +
                                "WHERE (data_series_id IN (SELECT data_series_id FROM DataFiles)) " +
                                "AND locations.is_baro= 0 " +
                                "AND locations.location_id=dataseries.location_id AND project_id=@project_id AND start_time>= @start_time AND end_time<= @end_time " +
                                "AND compensation_status_id in (" + compensationStatusList + ") ";
                        }
                        else
                        {
                            command.CommandText =
                                "SELECT data_series_id, locations.location_id, project_id, location, download_time, start_time, end_time " +
                                "FROM locations,dataseries " +
                                "WHERE locations.is_baro= 0 " +
                                "AND locations.location_id=dataseries.location_id AND project_id=@project_id AND start_time>= @start_time AND end_time<= @end_time " +
                                "AND compensation_status_id in (" + compensationStatusList + ") ";
                        }
                    }
                }
                else
                {
                    // With no status list, baroLocation true returns only is_baro = 1 locations.
                    // baroLocation false applies no is_baro condition, so both kinds are returned.
                    if (baroLocation)
                    {
                        if (suitableForHub)
                        {
                            command.CommandText =
                                "SELECT data_series_id, locations.location_id, project_id,location, download_time, start_time, end_time " +
                                "FROM locations, dataseries " +
                                "WHERE (data_series_id IN (SELECT data_series_id FROM DataFiles)) " +
                                "AND locations.is_baro= 1 " +
                                "AND locations.location_id=dataseries.location_id AND project_id=@project_id AND start_time>= @start_time AND end_time<= @end_time ";
                        }
                        else
                        {
                            command.CommandText = "SELECT data_series_id, locations.location_id, project_id, location, download_time, start_time, end_time " +
                                "FROM locations, dataseries " +
                                "WHERE locations.is_baro= 1 " +
                                "AND locations.location_id=dataseries.location_id AND project_id=@project_id AND start_time>= @start_time AND end_time<= @end_time ";
                        }
                    }
                    else
                    {
                        if (suitableForHub)
                        {
                            command.CommandText =
                                "SELECT data_series_id, locations.location_id, project_id, location, download_time, start_time, end_time " +
                                "FROM locations, dataseries " +
                                "WHERE (data_series_id IN (SELECT data_series_id FROM DataFiles)) " +
                                "AND locations.location_id=dataseries.location_id AND project_id=@project_id AND start_time>= @start_time AND end_time<= @end_time ";
                        }
                        else
                        {
                            command.CommandText =
                                "SELECT data_series_id, locations.location_id, project_id, location, download_time, start_time, end_time " +
                                "FROM locations,dataseries " +
                                "WHERE locations.location_id=dataseries.location_id AND project_id=@project_id AND start_time>= @start_time AND end_time<= @end_time ";
                        }
                    }
                }

                // Every branch's text ends with a space, so appending ORDER BY here yields valid
                // SQL. The parameters are added only after the text is final and before Prepare.
                command.CommandText += " ORDER BY locations.location, start_time, end_time ";
                command.Parameters.Add(new SQLiteParameter("@project_id", DbType.Int32));
                command.Parameters.Add(new SQLiteParameter("@start_time", DbType.DateTime));
                command.Parameters.Add(new SQLiteParameter("@end_time", DbType.DateTime));

                command.Prepare();
                command.Parameters["@project_id"].Value = projectID;
                command.Parameters["@start_time"].Value = startDateTime;
                command.Parameters["@end_time"].Value = endDateTime;

                SQLiteDataAdapter dataAdapterRes = new SQLiteDataAdapter(command);
                // Clearing removes rows left from an earlier search, so they are not mixed with
                // the new results. The adapter then runs the prepared command with the values
                // bound above.
                dataTableResult.Clear();
                dataAdapterRes.Fill(dataTableResult);
                dataAdapterRes.Dispose();

                // This is reached only after Fill succeeds, so a SQLiteException leaves the result
                // false.
                bResult = true;
            }
            catch (SQLiteException e)
            {
                ShowErrors(e);
            }
            finally
            {
                CloseSqliteConnection();
            }

            return bResult;
        }

        /// <summary>
        /// Query if the dataseries can be seen in the tree of the Datalogger tab
        /// and is therefore suitable for testing
        /// </summary>
        /// <param name="dataSerieID"></param>
        /// <returns></returns>
        public bool IsDataSerieSuitableForUpload(int dataSerieID)
        {
            // True when the series has at least one DataFiles row, which is the same condition the
            // suitableForHub branches of SearchDataSeries add. The series id is formatted into the
            // text, and any row returned counts as suitable.
            string query = "SELECT * FROM DataSeries "
                + String.Format("WHERE (data_series_id IN (SELECT data_series_id FROM DataFiles)) AND data_series_id={0}", dataSerieID);

            return SelectQueryDataTable(query).Rows.Count > 0;
        }

        /// <summary>
        /// Insert dat file in db
        /// </summary>
        /// <param name="data_files_id">pointer to put the ID of the inserted file</param>
        /// <param name="datBytes">dat file bytes</param>
        /// <param name="fileName">dat file name</param>
        /// <param name="dataSeriesID">data series ID where to add files</param>
        /// <returns></returns>
        public bool AddDatFileBytes(out int data_files_id, byte[] datBytes, String fileName, int dataSeriesID)
        {
            // Returns false only when identical bytes are already stored for the same series.
            // Otherwise it returns true, including after a SQLiteException handled by ShowErrors.
            // In both the duplicate and error cases data_files_id stays -1, so -1 marks that no
            // row was inserted.
            data_files_id = -1;
            bool bFileExists = false;

            try
            {
                SQLiteCommand command = OpenSqliteConnection();
                // The duplicate test compares the series id and the full blob, not the file name.
                // The same bytes under another name count as a duplicate; the same bytes in
                // another series do not. COUNT(*) yields one row, so the loop reads a single
                // value.
                command.CommandText = "SELECT COUNT(*) FROM DataFiles WHERE data_series_id = @data_series_id AND dat = @datBytes LIMIT 1";

                command.Parameters.Add(new SQLiteParameter("@data_series_id", DbType.Int32));
                command.Parameters.Add(new SQLiteParameter("@datBytes", DbType.Binary));
                command.Prepare();
                command.Parameters["@data_series_id"].Value = dataSeriesID;
                command.Parameters["@datBytes"].Value = datBytes;

                SQLiteDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    if (!reader.IsDBNull(0))
                    {
                        bFileExists = reader.GetInt32(0) > 0;
                    }
                }
                // The reader is closed before the same command gets new text and parameters for
                // the insert.
                reader.Close();

                // Returning here still runs the finally block, which closes the connection.
                if (bFileExists)
                {
                    return false;
                }

                // The check's parameters are removed, because the insert adds two of the same
                // names again.
                command.Parameters.Clear();

                command.CommandText = "INSERT INTO DataFiles(data_series_id, dat, dat_filename) " +
                    "VALUES (@data_series_id, @datBytes, @datFilename)";

                command.Parameters.Add(new SQLiteParameter("@data_series_id", DbType.Int32));
                command.Parameters.Add(new SQLiteParameter("@datBytes", DbType.Binary));
                command.Parameters.Add(new SQLiteParameter("@datFilename", DbType.StringFixedLength));

                command.Prepare();

                command.Parameters["@data_series_id"].Value = dataSeriesID;
                command.Parameters["@datBytes"].Value = datBytes;
                command.Parameters["@datFilename"].Value = fileName;

                command.ExecuteNonQuery();
                command.Parameters.Clear();


                // The new file id is read on the same command right after the insert. Its
                // parameters were cleared first, as in AddDataSeriesSettings.
                data_files_id = GetNewIdentity(command);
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
        /// Get dat files bytes for data series
        /// </summary>
        /// <param name="data_series_id">id of a data series for wich files we querry</param>
        /// <returns>data table with dat filed</returns>
        public DataTable GetDatFiles(int data_series_id)
        {
            // Returns every stored dat file for the series with its id, file name and bytes. A
            // series with no files gives a table with no rows.
            return SelectQueryDataTable(String.Format("SELECT data_files_id, dat_filename, dat FROM DataFiles WHERE data_series_id = {0}", data_series_id));
        }

        /// <summary>
        /// Delete Duplicated data dat files for data series ID BAP-202
        /// </summary>
        /// <param name="data_series_id"></param>
        /// <returns></returns>
        public bool DeleteDuplicatedDatFileForDataSeries(int data_series_id)
        {
            // Within the given series, this keeps the row with the lowest data_files_id in each
            // group sharing the same dat bytes and dat_filename, and deletes the rest. For each
            // row o, the correlated subquery returns a value only when o holds its group's minimum
            // data_files_id, so later copies get MinValue NULL and are chosen. For example, ids 4,
            // 9 and 15 with the same bytes and name in series 2 leave only 4.
            string query = "DELETE FROM DataFiles WHERE data_files_id IN (" +
                "SELECT a.data_files_id FROM DataFiles a, " +
                "(SELECT data_files_id, dat_filename, dat, (SELECT MIN(data_series_id) FROM DataFiles i WHERE o.data_series_id=i.data_series_id " +
                " AND o.dat = i.dat AND o.dat_filename = i.dat_filename GROUP BY data_series_id HAVING o.data_files_id=MIN(i.data_files_id)) AS MinValue " +
                 "FROM DataFiles o) b " +
                String.Format("WHERE a.data_files_id=b.data_files_id AND b.MinValue IS NULL AND data_series_id = {0})", data_series_id);

            return SqlQuery(query);
        }

        /// <summary>
        /// Updates axis, inversion, autoscale and colour for a chart parameter, and optionally for
        /// every parameter of its type and for the type's stored defaults. The parameter's type id
        /// is looked up first, because both the default update and the apply-to-all update are
        /// keyed by type.
        /// </summary>
        public void UpdateParameterAxis(int nParameterID, int nAxisID, bool inverted, bool autoscale, int color, bool applySettingsToAllSeries, bool setAsDefault)
        {
            // The connection is opened before the try block. The finally block below closes it
            // after the lookup and updates.
            SQLiteCommand command = OpenSqliteConnection();
            // If no row matches or the type is NULL, paramTypeId stays -1. The type-keyed updates
            // then match only rows whose parameter_type_id is -1.
            int paramTypeId = -1;
            try
            {

                command.Parameters.Clear();
                command.CommandText = String.Format("SELECT parameter_type_id FROM Parameters WHERE parameter_id={0}", nParameterID);
                SQLiteDataReader reader = command.ExecuteReader();
                // The loop keeps the last non-NULL type id it reads.
                while (reader.Read())
                {
                    if (!reader.IsDBNull(0))
                        paramTypeId = reader.GetInt32(0);
                }
                reader.Close();

                // With setAsDefault, ParametersPlotSettings for this type gets the new values, in
                // addition to the Parameters update below.
                if (setAsDefault)
                {
                    command.Parameters.Clear();
                    command.CommandText = "UPDATE ParametersPlotSettings SET axis_id=@axis_id, " +
                        "chart_axis_inverted=@inverted, chart_axis_autoscale=@autoscale, chart_series_color=@color " +
                        "WHERE parameter_type_id=@parameter_type_id";
                    command.Parameters.Add(new SQLiteParameter("@axis_id", DbType.Int32));
                    command.Parameters.Add(new SQLiteParameter("@inverted", DbType.Boolean));
                    command.Parameters.Add(new SQLiteParameter("@autoscale", DbType.Boolean));
                    command.Parameters.Add(new SQLiteParameter("@color", DbType.Int32));
                    command.Parameters.Add(new SQLiteParameter("@parameter_type_id", DbType.Int32));
                    command.Prepare();
                    command.Parameters["@axis_id"].Value = nAxisID;
                    command.Parameters["@inverted"].Value = inverted;
                    command.Parameters["@autoscale"].Value = autoscale;
                    command.Parameters["@color"].Value = color;
                    command.Parameters["@parameter_type_id"].Value = paramTypeId;
                    command.ExecuteNonQuery();
                    command.Parameters.Clear();
                }

                command.Parameters.Clear();

                string queryEnd = "UPDATE Parameters SET axis_id=@axis_id, chart_axis_inverted=@inverted, chart_axis_autoscale=@autoscale, chart_series_color=@color ";

                // applySettingsToAllSeries widens the update from one parameter to every parameter
                // of the same type. For example, nParameterID 31 of type 2 gives WHERE
                // parameter_type_id=2 instead of WHERE parameter_id=31.
                if (applySettingsToAllSeries)
                {
                    queryEnd += String.Format("WHERE parameter_type_id={0}", paramTypeId);
                }
                else
                {
                    queryEnd += String.Format("WHERE parameter_id={0}", nParameterID);
                }

                command.CommandText = queryEnd;

                // Only the four value parameters are added, because the WHERE value is already
                // part of the text.
                command.Parameters.Add(new SQLiteParameter("@axis_id", DbType.Int32));
                command.Parameters.Add(new SQLiteParameter("@inverted", DbType.Boolean));
                command.Parameters.Add(new SQLiteParameter("@autoscale", DbType.Boolean));
                command.Parameters.Add(new SQLiteParameter("@color", DbType.Int32));

                command.Prepare();

                command.Parameters["@axis_id"].Value = nAxisID;
                command.Parameters["@inverted"].Value = inverted;
                command.Parameters["@autoscale"].Value = autoscale;
                command.Parameters["@color"].Value = color;

                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
            catch (SQLiteException e)
            {
                // The error is shown and swallowed; the method is void, so callers get no result
                // to check.
                ShowErrors(e);
            }
            finally
            {
                CloseSqliteConnection();
            }
        }

    }
}
