/*
 * Reads and writes the Parameters table, which holds one row per measured quantity of a data
 * series with its chart settings, and answers a few count and lookup questions about DataSeries
 * and Locations. Methods that run several statements or bind typed parameters take the command
 * from OpenSqliteConnection, reuse that one command for each statement, clear its parameters
 * before each new statement, pass any SQLiteException to ShowErrors and close the connection in a
 * finally block. Only SQLiteException is caught, so any other exception leaves the method after
 * the connection is closed. Single-statement reads go through the SelectQueryDataTable,
 * SelectQueryInt32 and SelectQueryString helpers instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data;
using NLog;

namespace DiverOffice.DB
{
    /// <summary>
    /// A class for SQLite database access.
    /// </summary>
    public partial class SQLiteDB : IDataDB
    {
        /// <summary> Updates a loggers chart type from memory </summary>
        public void UpdateParameterChartType(int nParameterID, int nChartTypeID, bool applySettingsToAllSeries, bool setAsDefault)
        {
            // Stays -1 when no row matches nParameterID or the matching column is null, so both
            // later type-based updates would then target parameter_type_id -1.
            Int32 parameterType = -1;
            try
            {
                SQLiteCommand sqlCommand = OpenSqliteConnection();
                sqlCommand.Parameters.Clear();
                // The type of the parameter is looked up first because the default setting and the
                // all-series update both select rows by type rather than by parameter id.
                sqlCommand.CommandText = String.Format("SELECT parameter_type_id FROM parameters WHERE parameter_id={0}", nParameterID);

                SQLiteDataReader sqlDataReader = sqlCommand.ExecuteReader();
                while (sqlDataReader.Read())
                {
                    // Every returned row is read, so if several rows came back the last non-null
                    // value would win.
                    if (!sqlDataReader.IsDBNull(0))
                    {
                        parameterType = sqlDataReader.GetInt32(0);
                    }
                }
                // The reader has to be closed before the same command is given new text and
                // executed again below.
                sqlDataReader.Close();

                // if we want the settings to be used as default then update setting in parameterType table
                if (setAsDefault)
                {
                    // Parameters from any earlier use of the shared command are removed so that
                    // only the two placeholders of this statement are bound.
                    sqlCommand.Parameters.Clear();
                    sqlCommand.CommandText = "UPDATE ParametersPlotSettings SET chart_type_id=@chart_type_id WHERE parameter_type_id=@parameter_type_id";

                    sqlCommand.Parameters.Add(new SQLiteParameter("@chart_type_id", DbType.Int32));
                    sqlCommand.Parameters.Add(new SQLiteParameter("@parameter_type_id", DbType.Int32));
                    sqlCommand.Prepare();

                    sqlCommand.Parameters["@chart_type_id"].Value = nChartTypeID;
                    // parameterType is the value read above, so this changes the stored default
                    // for every parameter of that type, not just nParameterID.
                    sqlCommand.Parameters["@parameter_type_id"].Value = parameterType;

                    sqlCommand.ExecuteNonQuery();
                }

                // update the logger parameters with the new chart type
                sqlCommand.Parameters.Clear();

                // Only the WHERE clause differs between the two cases, so the SET part is built
                // once and the condition is appended to it.
                String update = "UPDATE Parameters SET chart_type_id=@chart_type_id ";
                if (applySettingsToAllSeries)
                {
                    // Applies the chart type to every Parameters row of this type across all data
                    // series; for example, if parameter 12 has type 3, every row with
                    // parameter_type_id 3 gets nChartTypeID.
                    update += String.Format("WHERE parameter_type_id={0} ", parameterType);
                }
                else
                {
                    // Limits the change to the single row of the parameter that was passed in.
                    update += String.Format("WHERE parameter_id={0} ", nParameterID);
                }

                sqlCommand.CommandText = update;

                sqlCommand.Parameters.Add(new SQLiteParameter("@chart_type_id", DbType.Int32));
                // The placeholder is added and the command prepared before the value is assigned,
                // the same order used by every write in this class.
                sqlCommand.Prepare();

                sqlCommand.Parameters["@chart_type_id"].Value = nChartTypeID;

                sqlCommand.ExecuteNonQuery();

                sqlCommand.Parameters.Clear();
            }
            catch (SQLiteException se)
            {
                ShowErrors(se);
            }
            finally
            {
                // Runs whether the statements succeed, fail with a SQLiteException, or fail with
                // any other exception.
                CloseSqliteConnection();
            }
            return;
        }

        /// <summary> Get Max and Min Values from Parameters table from DB</summary>
        public bool GetParameterMaxMin(int parameterType, DataTable dt)
        {
            // Returns the id, type, unit and chart limits of every parameter of the given type
            // across all data series, so dt can hold many rows.
            string query = "SELECT parameter_id, parameter_type_id, parameter_unit, chart_max_value, chart_min_value " +
                            String.Format("FROM Parameters WHERE parameter_type_id ={0}", parameterType);

            return SelectQueryDataTable(query, dt);
        }

        /// <summary> Update Max and Min Values from Parameters table from DB</summary>
        public bool UpdateParametersMaxMinForExisted(DataTable dt)
        {
            // Set to true only after every row in dt has been written, so a SQLiteException
            // partway through returns false; rows already updated before the failure stay updated,
            // because no transaction is opened here. An empty table writes nothing and returns
            // true.
            bool result = false;
            try
            {
                SQLiteCommand sqlCommand = OpenSqliteConnection();
                String sqlString = String.Empty;

                // Issues one UPDATE for each row of dt, matched by parameter_id, and writes only
                // the two chart limits.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // The limits pass through float before being bound as Double, so they keep
                    // only single precision; for example, 12.3456789 is stored as about 12.345679.
                    // A DBNull cell makes Convert throw InvalidCastException, which this catch
                    // block does not handle.
                    float nMax = Convert.ToSingle(dt.Rows[i]["chart_max_value"]);
                    float nMin = Convert.ToSingle(dt.Rows[i]["chart_min_value"]);
                    int parameterID = Convert.ToInt32(dt.Rows[i]["parameter_id"]);
                    sqlString = "UPDATE Parameters SET chart_max_value=@max, chart_min_value=@min WHERE parameter_id=@parameterId";
                    // The statement text and parameters are rebuilt and prepared again on every
                    // pass, because the command is cleared at the end of each pass.
                    sqlCommand.Parameters.Clear();
                    sqlCommand.CommandText = sqlString;
                    sqlCommand.Parameters.Add(new SQLiteParameter("@max", DbType.Double));
                    sqlCommand.Parameters.Add(new SQLiteParameter("@min", DbType.Double));
                    sqlCommand.Parameters.Add(new SQLiteParameter("@parameterId", DbType.Int32));

                    sqlCommand.Prepare();

                    sqlCommand.Parameters["@max"].Value = nMax;
                    sqlCommand.Parameters["@min"].Value = nMin;
                    sqlCommand.Parameters["@parameterId"].Value = parameterID;

                    sqlCommand.ExecuteNonQuery();

                    sqlCommand.Parameters.Clear();
                }
                result = true;
            }
            catch (SQLiteException se)
            {
                ShowErrors(se);
            }
            finally
            {
                CloseSqliteConnection();
            }

            return result;
        }

        /// <summary> Updates a loggers chart max and min from memory </summary>
        public void UpdateParameterMaxMin4CurrentDataSeriesParameter(int nParameterID, Double max, Double min)
        {
            try
            {
                // Uses the same statement shape as the per-row update above, but for one parameter
                // and with no return value.
                SQLiteCommand sqlCommand = OpenSqliteConnection();

                String updateSqlString = "UPDATE Parameters SET chart_max_value=@max, chart_min_value=@min WHERE parameter_id=@parameter_id";
                sqlCommand.Parameters.Clear();
                sqlCommand.CommandText = updateSqlString;
                sqlCommand.Parameters.Add(new SQLiteParameter("@max", DbType.Double));
                sqlCommand.Parameters.Add(new SQLiteParameter("@min", DbType.Double));
                sqlCommand.Parameters.Add(new SQLiteParameter("@parameter_id", DbType.Int32));

                sqlCommand.Prepare();

                // Both limits are narrowed to float before binding, just as in the batch update,
                // so, for example, 1.1 is stored as about 1.10000002.
                sqlCommand.Parameters["@max"].Value = (float)max;
                sqlCommand.Parameters["@min"].Value = (float)min;
                sqlCommand.Parameters["@parameter_id"].Value = nParameterID;

                // Execute the query
                sqlCommand.ExecuteNonQuery();

                sqlCommand.Parameters.Clear();
            }
            catch (SQLiteException se)
            {
                ShowErrors(se);
            }
            finally
            {
                CloseSqliteConnection();
            }
        }

        /// <summary>
        /// Deletes the data points and parameter of the chosen type. These will not be deletable if they have children (pressure).
        /// Only checking one child, no need to check all three, because when one of them exists, then other two either 
        ///  1) are compensated pressure data series, or
        ///  2) were not used for compensation of the dataSeries provided.
        /// </summary>
        public bool DeleteCompensatedDataPontsAndParameter(int dataSeriesID, int compensatedPressureId)
        {
            // The data points go first because their subquery finds parameter ids in the
            // parameters table; if the parameter rows were deleted first, the subquery would match
            // nothing and the points would remain.
            bool deleteSuccessful = SqlQuery(String.Format("DELETE FROM DataPoints WHERE data_series_id = {0} AND parameter_id IN (SELECT parameter_id FROM parameters WHERE data_series_id = {0} AND parameter_type_id = {1})", dataSeriesID, compensatedPressureId));
            // SqlQuery is placed before && so the parameter delete runs even when the point delete
            // reported failure; the result is true only if both report success.
            deleteSuccessful = SqlQuery(String.Format("DELETE FROM parameters WHERE data_series_id = {0} AND parameter_type_id  = {1}", dataSeriesID, compensatedPressureId)) && deleteSuccessful;

            return deleteSuccessful;
        }

        /// <summary> Save a parameter in a DataSeries.
        /// if parameterID is null a new parameter is inserted. 
        /// else the old parameter is updated
        /// Returns the parameterID </summary>        
        public int SaveParameter(int? loggerParameterID, int dataSeriesID, int parameterType, string parameterName, string unit, decimal reference, decimal range,
            int chartAxisID, int chartTypeID, bool chartAxisInverted, bool chartAxisAutoscale, int chartSeriesColor, decimal chartMax, decimal chartMin)
        {
            try
            {
                SQLiteCommand sqlCommand = OpenSqliteConnection();
                sqlCommand.Parameters.Clear();
                // INSERT OR REPLACE keys on the supplied parameter_id, so the same call both
                // creates and overwrites rows, and all fourteen columns are written either way.
                sqlCommand.CommandText = "INSERT OR REPLACE INTO Parameters(parameter_id, data_series_id, parameter_type_id, parameter_name, parameter_unit, " +
                                                 "reference, range, axis_id, chart_type_id, chart_axis_inverted, chart_axis_autoscale, chart_series_color, " +
                                                 "chart_max_value, chart_min_value) " +
                                           "VALUES(@parameter_id, " +
                                                  "@data_series_id, " +
                                                  "@parameter_type_id, " +
                                                  "@parameter_name, " +
                                                  "@parameter_unit, " +
                                                  "@reference, " +
                                                  "@range, " +
                                                  "@axis_id, " +
                                                  "@chart_type_id, " +
                                                  "@chart_axis_inverted, " +
                                                  "@chart_axis_autoscale, " +
                                                  "@chart_series_color, " +
                                                  "@chart_max_value, " +
                                                  "@chart_min_value)";

                // Only this method binds parameter_id, taking the nullable loggerParameterID as it
                // is; AddParameters leaves the column out entirely.
                sqlCommand.Parameters.Add(new SQLiteParameter("@parameter_id", DbType.Int32));

                sqlCommand.Parameters.Add(new SQLiteParameter("@data_series_id", DbType.Int32));
                sqlCommand.Parameters.Add(new SQLiteParameter("@parameter_type_id", DbType.Int32));
                sqlCommand.Parameters.Add(new SQLiteParameter("@parameter_name", DbType.StringFixedLength, 20));
                sqlCommand.Parameters.Add(new SQLiteParameter("@parameter_unit", DbType.StringFixedLength, 6));

                sqlCommand.Parameters.Add(new SQLiteParameter("@reference", DbType.Decimal));
                // Each decimal placeholder gets a precision of 10 and a scale of 4, and the same
                // settings are repeated in UpdateParameter and AddParameters.
                sqlCommand.Parameters["@reference"].Precision = 10;
                sqlCommand.Parameters["@reference"].Scale = 4;

                sqlCommand.Parameters.Add(new SQLiteParameter("@range", DbType.Decimal));
                sqlCommand.Parameters["@range"].Precision = 10;
                sqlCommand.Parameters["@range"].Scale = 4;

                sqlCommand.Parameters.Add(new SQLiteParameter("@axis_id", DbType.Int32));
                sqlCommand.Parameters.Add(new SQLiteParameter("@chart_type_id", DbType.Int32));
                sqlCommand.Parameters.Add(new SQLiteParameter("@chart_axis_inverted", DbType.Boolean));
                sqlCommand.Parameters.Add(new SQLiteParameter("@chart_axis_autoscale", DbType.Boolean));
                sqlCommand.Parameters.Add(new SQLiteParameter("@chart_series_color", DbType.Int32));

                sqlCommand.Parameters.Add(new SQLiteParameter("@chart_max_value", DbType.Decimal));
                sqlCommand.Parameters["@chart_max_value"].Precision = 10;
                sqlCommand.Parameters["@chart_max_value"].Scale = 4;

                sqlCommand.Parameters.Add(new SQLiteParameter("@chart_min_value", DbType.Decimal));
                sqlCommand.Parameters["@chart_min_value"].Precision = 10;
                sqlCommand.Parameters["@chart_min_value"].Scale = 4;

                sqlCommand.Prepare();

                sqlCommand.Parameters["@parameter_id"].Value = loggerParameterID;

                sqlCommand.Parameters["@data_series_id"].Value = dataSeriesID;
                sqlCommand.Parameters["@parameter_type_id"].Value = parameterType;
                sqlCommand.Parameters["@parameter_name"].Value = parameterName;
                sqlCommand.Parameters["@parameter_unit"].Value = unit;
                sqlCommand.Parameters["@reference"].Value = reference;
                sqlCommand.Parameters["@range"].Value = range;
                sqlCommand.Parameters["@axis_id"].Value = chartAxisID;
                sqlCommand.Parameters["@chart_type_id"].Value = chartTypeID;
                sqlCommand.Parameters["@chart_axis_inverted"].Value = chartAxisInverted;
                sqlCommand.Parameters["@chart_axis_autoscale"].Value = chartAxisAutoscale;
                sqlCommand.Parameters["@chart_series_color"].Value = chartSeriesColor;
                sqlCommand.Parameters["@chart_max_value"].Value = chartMax;
                sqlCommand.Parameters["@chart_min_value"].Value = chartMin;

                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();
                // The id is overwritten with whatever GetNewIdentity returns after the write, both
                // when a row was inserted and when one was replaced.
                loggerParameterID = GetNewIdentity(sqlCommand);
            }
            catch (SQLiteException se)
            {
                ShowErrors(se);
            }
            finally
            {
                CloseSqliteConnection();
            }
            // If a SQLiteException stops the method before the line above, the caller's id is
            // returned unchanged, and if that id was null the cast throws
            // InvalidOperationException.
            return (int)loggerParameterID;
        }

        /// <summary> 
        /// Checks to see if there is a parameter with the provided data series Id and the parameter-type Id.
        /// Returns true if found and otherwise returns false 
        /// </summary>
        /// <param name="dataSeriesID">The data series Id.</param>
        /// <param name="parameterTypeID">the provided parameter-type Id.</param>
        /// <returns>true if parameter exists, otherwise false.</returns>
        public bool DoesParameterExist(int dataSeriesID, int parameterTypeID)
        {
            // EXISTS gives 1 when at least one row matches the series and type pair and 0
            // otherwise, so the count of matches does not matter.
            string sqlCommand = $"SELECT EXISTS(SELECT 1 FROM Parameters WHERE data_series_id = {dataSeriesID} " +
                $"AND parameter_type_id = {parameterTypeID});";
            int nExists = SelectQueryInt32(sqlCommand, 0);
            return nExists != 0;
        }

        /// <summary> 
        /// Update a parameter in a DataSeries.
        /// returns the parameterID and true
        /// </summary>
        /// <param name="loggerParameterID">[out] The output logger parameter identifier.</param>
        /// <param name="dataSeriesID">The data series Id.</param>
        /// <param name="parameterTypeID">the provided parameter-type Id.</param>
        /// <param name="unit">One of the ([/«mmH₂O»],[/«mbar»],[/«Pa»],[/«ftH₂O»],[/«psi»]).</param>
        /// <param name="reference">A decimal value that represents the value at the min point on the range (calibration lower limit)</param>
        /// <param name="range">A decimal value that represents the value at the max point on the range (calibration span).</param>
        /// <param name="chartAxisID">The chart axis Id.</param>
        /// <param name="chartTypeID">Id of the chart type.</param>
        /// <param name="chartAxisInverted">True to enable the chart axis inverted, otherwise false.</param>
        /// <param name="chartAxisAutoscale">True to enable the chart axis autoscale, otherwise false.</param>
        /// <param name="chartSeriesColor">The chart series colour.</param>
        /// <param name="chartMax">A decimal value that represents chart maximum value.</param>
        /// <param name="chartMin">A decimal value that represents chart minimum value.</param>
        /// <returns>true.</returns>
        public bool UpdateParameter(out int loggerParameterID, int dataSeriesID, int parameterTypeID, string parameterName, string unit, decimal reference, decimal range,
            int chartAxisID, int chartTypeID, bool chartAxisInverted, bool chartAxisAutoscale, int chartSeriesColor, decimal chartMax, decimal chartMin)
        {
            // Stays 0 if the lookup below finds no row or a SQLiteException stops the method
            // first, which makes 0 the only sign of failure, since the method returns true either
            // way.
            loggerParameterID = 0;
            try
            {
                SQLiteCommand sqlCommand = OpenSqliteConnection();
                sqlCommand.Parameters.Clear();
                // Rows are matched by data series and parameter type, and those two columns are
                // set back to the same values, so only the remaining twelve columns change. Every
                // row with that pair is updated.
                sqlCommand.CommandText = "UPDATE Parameters SET " +
                                                 "data_series_id = @data_series_id, " +
                                                 "parameter_type_id = @parameter_type_id, " +
                                                 "parameter_name = @parameter_name, " +
                                                 "parameter_unit = @parameter_unit, " +
                                                 "reference = @reference, " +
                                                 "range = @range, " +
                                                 "axis_id = @axis_id, " +
                                                 "chart_type_id = @chart_type_id, " +
                                                 "chart_axis_inverted = @chart_axis_inverted, " +
                                                 "chart_axis_autoscale = @chart_axis_autoscale, " +
                                                 "chart_series_color = @chart_series_color, " +
                                                 "chart_max_value = @chart_max_value, " +
                                                 "chart_min_value = @chart_min_value " +
                                          "WHERE data_series_id = @data_series_id " +
                                          "AND parameter_type_id = @parameter_type_id";

                sqlCommand.Parameters.Add(new SQLiteParameter("@data_series_id", DbType.Int32));
                sqlCommand.Parameters.Add(new SQLiteParameter("@parameter_type_id", DbType.Int32));
                sqlCommand.Parameters.Add(new SQLiteParameter("@parameter_name", DbType.StringFixedLength, 20));
                sqlCommand.Parameters.Add(new SQLiteParameter("@parameter_unit", DbType.StringFixedLength, 6));

                sqlCommand.Parameters.Add(new SQLiteParameter("@reference", DbType.Decimal));
                sqlCommand.Parameters["@reference"].Precision = 10;
                sqlCommand.Parameters["@reference"].Scale = 4;

                sqlCommand.Parameters.Add(new SQLiteParameter("@range", DbType.Decimal));
                sqlCommand.Parameters["@range"].Precision = 10;
                sqlCommand.Parameters["@range"].Scale = 4;

                sqlCommand.Parameters.Add(new SQLiteParameter("@axis_id", DbType.Int32));
                sqlCommand.Parameters.Add(new SQLiteParameter("@chart_type_id", DbType.Int32));
                sqlCommand.Parameters.Add(new SQLiteParameter("@chart_axis_inverted", DbType.Boolean));
                sqlCommand.Parameters.Add(new SQLiteParameter("@chart_axis_autoscale", DbType.Boolean));
                sqlCommand.Parameters.Add(new SQLiteParameter("@chart_series_color", DbType.Int32));

                sqlCommand.Parameters.Add(new SQLiteParameter("@chart_max_value", DbType.Decimal));
                sqlCommand.Parameters["@chart_max_value"].Precision = 10;
                sqlCommand.Parameters["@chart_max_value"].Scale = 4;

                sqlCommand.Parameters.Add(new SQLiteParameter("@chart_min_value", DbType.Decimal));
                sqlCommand.Parameters["@chart_min_value"].Precision = 10;
                sqlCommand.Parameters["@chart_min_value"].Scale = 4;

                sqlCommand.Prepare();

                sqlCommand.Parameters["@data_series_id"].Value = dataSeriesID;
                sqlCommand.Parameters["@parameter_type_id"].Value = parameterTypeID;
                sqlCommand.Parameters["@parameter_name"].Value = parameterName;
                sqlCommand.Parameters["@parameter_unit"].Value = unit;
                sqlCommand.Parameters["@reference"].Value = reference;
                sqlCommand.Parameters["@range"].Value = range;
                sqlCommand.Parameters["@axis_id"].Value = chartAxisID;
                sqlCommand.Parameters["@chart_type_id"].Value = chartTypeID;
                sqlCommand.Parameters["@chart_axis_inverted"].Value = chartAxisInverted;
                sqlCommand.Parameters["@chart_axis_autoscale"].Value = chartAxisAutoscale;
                sqlCommand.Parameters["@chart_series_color"].Value = chartSeriesColor;
                sqlCommand.Parameters["@chart_max_value"].Value = chartMax;
                sqlCommand.Parameters["@chart_min_value"].Value = chartMin;

                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();

                // The parameter_id is not known from the arguments, so it is read back with a
                // second query on the same pair after the update.
                SQLiteDataReader sqlDataReader = null;
                sqlCommand.Parameters.Clear();
                sqlCommand.CommandText = "SELECT parameter_id FROM Parameters WHERE data_series_id = @data_series_id AND parameter_type_id = @parameter_type_id";
                sqlCommand.Parameters.Add(new SQLiteParameter("@data_series_id", DbType.Int32));
                sqlCommand.Parameters.Add(new SQLiteParameter("@parameter_type_id", DbType.Int32));
                sqlCommand.Prepare();
                sqlCommand.Parameters["@data_series_id"].Value = dataSeriesID;
                sqlCommand.Parameters["@parameter_type_id"].Value = parameterTypeID;

                sqlDataReader = sqlCommand.ExecuteReader();
                // If several rows share the pair, the id of the last row read is the one returned.
                while (sqlDataReader.Read())
                {
                    if (!sqlDataReader.IsDBNull(0))
                    {
                        loggerParameterID = sqlDataReader.GetInt32(0);
                    }
                }
                sqlDataReader.Close();
                sqlCommand.Parameters.Clear();
            }
            catch (SQLiteException se)
            {
                ShowErrors(se);
            }
            finally
            {
                CloseSqliteConnection();
            }
            // True is returned whether or not a row was updated or a SQLiteException was handled.
            return true;
        }

        /// <summary> Save a parameter in a DataSeries.
        /// returns a parameterID and true </summary>
        public bool AddParameters(out int loggerParameterID, int dataSeriesID, int parameterType, string parameterName, string unit, decimal reference, decimal range,
            int chartAxisID, int chartTypeID, bool chartAxisInverted, bool chartAxisAutoscale, int chartSeriesColor, decimal chartMax, decimal chartMin)
        {
            // Stays -1 if a SQLiteException stops the insert or the identity lookup.
            loggerParameterID = -1;
            try
            {
                SQLiteCommand sqlCommand = OpenSqliteConnection();
                sqlCommand.Parameters.Clear();
                // parameter_id is left out of the column list, so the database supplies the key
                // and it is read back after the insert.
                sqlCommand.CommandText = "INSERT INTO Parameters(data_series_id, parameter_type_id, parameter_name, parameter_unit, " +
                                                 "reference, range, axis_id, chart_type_id, chart_axis_inverted, chart_axis_autoscale, chart_series_color,chart_max_value,chart_min_value) " +
                                           "VALUES(@data_series_id, " +
                                                  "@parameter_type_id, " +
                                                  "@parameter_name, " +
                                                  "@parameter_unit, " +
                                                  "@reference, " +
                                                  "@range, " +
                                                  "@axis_id, " +
                                                  "@chart_type_id, " +
                                                  "@chart_axis_inverted, " +
                                                  "@chart_axis_autoscale, " +
                                                  "@chart_series_color, " +
                                                  "@chart_max_value," +
                                                  "@chart_min_value) ";

                sqlCommand.Parameters.Add(new SQLiteParameter("@data_series_id", DbType.Int32));
                sqlCommand.Parameters.Add(new SQLiteParameter("@parameter_type_id", DbType.Int32));
                sqlCommand.Parameters.Add(new SQLiteParameter("@parameter_name", DbType.StringFixedLength, 20));
                sqlCommand.Parameters.Add(new SQLiteParameter("@parameter_unit", DbType.StringFixedLength, 6));

                sqlCommand.Parameters.Add(new SQLiteParameter("@reference", DbType.Decimal));
                sqlCommand.Parameters["@reference"].Precision = 10;
                sqlCommand.Parameters["@reference"].Scale = 4;

                sqlCommand.Parameters.Add(new SQLiteParameter("@range", DbType.Decimal));
                sqlCommand.Parameters["@range"].Precision = 10;
                sqlCommand.Parameters["@range"].Scale = 4;

                sqlCommand.Parameters.Add(new SQLiteParameter("@axis_id", DbType.Int32));
                sqlCommand.Parameters.Add(new SQLiteParameter("@chart_type_id", DbType.Int32));
                sqlCommand.Parameters.Add(new SQLiteParameter("@chart_axis_inverted", DbType.Boolean));
                sqlCommand.Parameters.Add(new SQLiteParameter("@chart_axis_autoscale", DbType.Boolean));
                sqlCommand.Parameters.Add(new SQLiteParameter("@chart_series_color", DbType.Int32));

                sqlCommand.Parameters.Add(new SQLiteParameter("@chart_max_value", DbType.Decimal));
                sqlCommand.Parameters["@chart_max_value"].Precision = 10;
                sqlCommand.Parameters["@chart_max_value"].Scale = 4;

                sqlCommand.Parameters.Add(new SQLiteParameter("@chart_min_value", DbType.Decimal));
                sqlCommand.Parameters["@chart_min_value"].Precision = 10;
                sqlCommand.Parameters["@chart_min_value"].Scale = 4;

                sqlCommand.Prepare();

                sqlCommand.Parameters["@data_series_id"].Value = dataSeriesID;
                sqlCommand.Parameters["@parameter_type_id"].Value = parameterType;
                sqlCommand.Parameters["@parameter_name"].Value = parameterName;
                sqlCommand.Parameters["@parameter_unit"].Value = unit;
                sqlCommand.Parameters["@reference"].Value = reference;
                sqlCommand.Parameters["@range"].Value = range;
                sqlCommand.Parameters["@axis_id"].Value = chartAxisID;
                sqlCommand.Parameters["@chart_type_id"].Value = chartTypeID;
                sqlCommand.Parameters["@chart_axis_inverted"].Value = chartAxisInverted;
                sqlCommand.Parameters["@chart_axis_autoscale"].Value = chartAxisAutoscale;
                sqlCommand.Parameters["@chart_series_color"].Value = chartSeriesColor;
                sqlCommand.Parameters["@chart_max_value"].Value = chartMax;
                sqlCommand.Parameters["@chart_min_value"].Value = chartMin;
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Parameters.Clear();
                // The parameters are cleared before GetNewIdentity receives the same command, so
                // the insert's placeholders are not carried over into it.
                loggerParameterID = GetNewIdentity(sqlCommand);
            }
            catch (SQLiteException se)
            {
                ShowErrors(se);
            }
            finally
            {
                CloseSqliteConnection();
            }
            // True is returned on every path that does not throw, so callers check for -1 in
            // loggerParameterID to detect a failed insert.
            return true;
        }

        /// <summary>
        /// Gets all the parameters from a DataSeries.
        /// Returns true if dataseries parameters list contains any records. DataTable dtParameters will contain the records. 
        /// Returns false if no records were found.
        /// </summary>
        /// <param name="nDataSeriesID">The unique identifier of the data series whose parameters should be retrieved.</param>
        /// <param name="dtParameters">The output data table containing the measurement parameters.</param>
        /// <returns>true if parameters list is populated.</returns>
        public bool GetParameterList(int nDataSeriesID, DataTable dtParameters)
        {
            // Reads all the columns written by SaveParameter and AddParameters except
            // data_series_id, which is fixed by the filter.
            string query = "SELECT parameter_id, parameter_type_id, parameter_name, parameter_unit, reference, range, axis_id, chart_type_id, chart_max_value, chart_min_value, chart_series_color, chart_axis_inverted, chart_axis_autoscale " +
                           $"FROM Parameters WHERE data_series_id = {nDataSeriesID}";

            return SelectQueryDataTable(query, dtParameters);
        }

        // Returns True if any of the data series from the provided list has a compensation status greater than 1
        public bool AnyCompensatedDataSeries(IList<int> nDataSeriesIds)
        {
            // The ids are joined into a comma-separated list; for example, [4, 7, 9] becomes "4,
            // 7, 9". The list must hold at least one id, because an empty list makes the index 0
            // access throw ArgumentOutOfRangeException.
            string ids = nDataSeriesIds[0].ToString();
            for (Int32 i = 1; i < nDataSeriesIds.Count; i++)
            {
                ids += $", {nDataSeriesIds[i]}";
            }

            // One COUNT query covers the whole list, counting series whose compensation_status_id
            // is above 1.
            var query = "SELECT COUNT(*) FROM DataSeries WHERE data_series_id IN (" + ids + ") AND compensation_status_id > 1";

            // A count above zero gives true, and zero or any negative result gives false.
            return (SelectQueryInt32(query, -1) > 0);
        }

        /// <summary>
        /// Gets the location identifier and name from data series.
        /// </summary>
        /// <param name="nDataSeriesId">The ID of the data series.</param>
        /// <returns>A Tuple containing the location identifier and its human readable name.</returns>
        public ValueTuple<int, string> GetLocationIdAndNameFromDataSeries(int nDataSeriesId)
        {
            // The location id found here is passed straight into the second query, so the name is
            // looked up for whatever value this call produces.
            string query = $"SELECT location_id FROM DataSeries WHERE data_series_id = {nDataSeriesId}";
            int locationId = SelectQueryInt32(query, -1);

            query = $"SELECT location FROM Locations WHERE location_id = {locationId}";
            // The name is read from the location column of that row.
            string locationName = SelectQueryString(query, "location", "");

            return (locationId, locationName);
        }

        /// <summary>
        /// Gets the number of data series for a Location given by an ID.
        /// </summary>
        /// <param name="locationId">The location identifier.</param>
        /// <returns><c>int</c> value being the number of data series for the Location.</returns>
        public int CountDataSeriesForLocation(int locationId)
        {
            // Every DataSeries row with this location_id is counted, whatever its compensation
            // state.
            string query = $"SELECT COUNT(*) FROM DataSeries WHERE location_id = {locationId}";
            return SelectQueryInt32(query, -1);
        }

        /// <summary>
        /// Counts barometric compensation types at a location given by an ID.
        /// </summary>
        /// <param name="locationId">The location identifier.</param>
        /// <returns><c>int</c> value being the number of barometric compensation types used at the given location.</returns>
        public int CountBaroCompTypesForLocation(int locationId)
        {
            // DISTINCT counts each compensation type once, and the > 0 filter leaves out types 0
            // and below; for example, series at the location with types 0, 2, 2 and 3 give a count
            // of 2.
            string query = $"SELECT COUNT(DISTINCT compensation_type) FROM DataSeries WHERE location_id = {locationId} AND compensation_type > 0";
            return SelectQueryInt32(query, -1);
        }
    }
}
