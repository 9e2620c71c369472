/*
 * Reads and writes settings rows in a SQLite database: plot minimum and maximum per parameter
 * type, barometric compensation options per location and as per-project defaults, quick program
 * settings per project, DXT networks and MAC address filters, and session values kept in the
 * Application row whose id is 1. Each method that builds its own command gets it from
 * OpenSqliteConnection, binds values, executes it and calls CloseSqliteConnection in a finally
 * block, so the connection is closed whether the statement succeeded or threw. In those methods a
 * SQLiteException goes to ShowErrors instead of reaching the caller. Simpler reads and deletes go
 * through SelectQueryDataTable, SelectQueryInt32, SelectQueryString and SqlQuery with text built
 * by string.Format, and every string put into such text goes through EscapeSqlLiteral first.
 * Dispose releases the connection and transaction fields unless a transaction is in progress.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace DiverOffice.DB
{
    public partial class SQLiteDB : IDataDB
    {
        #region install
        /// <summary>
        /// Parameterless delegate with no result, so any method taking no arguments and returning
        /// void can be assigned to it.
        /// </summary>
        public delegate void DoMigratingDbCeToLite();
        #endregion

        /// <summary>
        /// Makes a string usable inside a single-quoted SQL literal by doubling each quote, so the
        /// quote ends up in the stored value instead of ending the literal; for example a'b becomes
        /// a''b, which SQLite reads back as a'b. A null input stays null because of the
        /// null-conditional call.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Returns false only when a SQLiteException is caught and true otherwise; the parameter
        /// type is placed into the statement text as a number, while min and max are bound as
        /// parameters.
        /// </summary>
        public bool UpdateDefaultMinMax4PlotSettingsByParameterType(double max, double min, int parameterType)
        {
            try
            { 
                // The WHERE clause can match several rows, and every row with this
                // parameter_type_id gets the same chart_min and chart_max.
                string updateQuery = string.Format("UPDATE ParametersPlotSettings SET chart_min=@min, chart_max=@max WHERE parameter_type_id = {0}", parameterType);
                SQLiteCommand sqlCmd = OpenSqliteConnection();
                sqlCmd.CommandText = updateQuery;
                sqlCmd.Parameters.Add(new SQLiteParameter("@min", System.Data.DbType.Double));
                sqlCmd.Parameters.Add(new SQLiteParameter("@max", System.Data.DbType.Double));
                // Prepare runs before the values are set, so the typed parameters added above must
                // already exist; the values are assigned to them afterwards and read when the
                // command executes.
                sqlCmd.Prepare();

                ((IDataParameter)sqlCmd.Parameters["@min"]).Value = (float)min;
                ((IDataParameter)sqlCmd.Parameters["@max"]).Value = (float)max;

                sqlCmd.ExecuteNonQuery();
                // Clearing the parameters after execution keeps @min and @max from staying on the
                // command if the same command object is handed out again later.
                sqlCmd.Parameters.Clear();

            }
            catch (SQLiteException e)
            {
                ShowErrors(e);
                return false;
            }
            finally
            {
                CloseSqliteConnection();
            }
            return true;
        }

        #region Vertical Reference Datum

        public DataTable LoadAllVerticalReferenceDatum()
        {
            // Sorted by datum_name, so callers receive the datums in alphabetical order of their
            // full names, not in id order.
            string cmdText = "SELECT vertical_reference_datum_id, datum_name, short_datum_name FROM VerticalReferenceDatum ORDER BY datum_name";
            return SelectQueryDataTable(cmdText);
        }

        #endregion Vertical Reference Datum

        #region BarometricCompensation
        /// <summary>
        /// Fills the caller's DataTable with the compensation row or rows for one location and
        /// returns the helper's boolean result. An unknown location can leave the table with no
        /// rows.
        /// </summary>
        public bool GetBaroCompensationParameters(int locationID, DataTable dataTable)
        {
            var cmdText = "SELECT baroCompensationOption_id, location_id, gravitytype, gravity_unit_id, gravity_value, latitude_value, latitude_unit_id, altitude_value, altitude_unit_id, altitude_use_toc, densitytype, density_value, tds_unit_id, tds_value, use_diver_hub_barocomp " +
                          string.Format("FROM barocompensationoption WHERE location_id = {0}", locationID);

            return SelectQueryDataTable(cmdText, dataTable);
        }

        /// <summary>
        /// Saves one compensation row per location. It first looks for the location's existing id
        /// so that the later INSERT OR REPLACE writes over that row; otherwise it picks a new id
        /// one above the current maximum.
        /// </summary>
        public bool SaveBaroCompensationParameters(int locationId, int gravityType, int gravity_unit_id, double gravity_value, int latitude_unit_id, double latitude_value, int altitude_unit_id, double altitude_value, bool altitudeUseToc, int densityType, double densityValue, bool useDiverHubBaroComp)
        {
            try
            {
                //Check if compensation options already exist, update instead of insert
                var sqlCommands = string.Format("SELECT baroCompensationOption_id FROM barocompensationoption WHERE location_id={0}", locationId);
                // -1 is the fallback passed to the helper, and it is the value the next check
                // treats as "no row for this location".
                var nBaroCompensationOptionId = SelectQueryInt32(sqlCommands, -1);
                
                if (nBaroCompensationOptionId == -1)
                {
                    sqlCommands = "SELECT MAX(baroCompensationOption_id) FROM barocompensationoption;";
                    // A new id is one above the table's highest id; for example with a maximum of
                    // 7 the new row gets 8. If the MAX query also yields the fallback -1, the new
                    // id is -1 + 1 = 0.
                    nBaroCompensationOptionId = SelectQueryInt32(sqlCommands, -1) + 1;
                }
                var sqlCmd = OpenSqliteConnection();
                // If the returned command still carries parameters from an earlier call, clearing
                // them here keeps them from mixing with the ones added below.
                sqlCmd.Parameters.Clear();
                // tds_unit_id and tds_value are not in the column list. When INSERT OR REPLACE
                // replaces an existing row, SQLite deletes the old row and inserts a new one, so
                // those two columns receive their column defaults instead of keeping their earlier
                // values.
                sqlCmd.CommandText = "INSERT OR REPLACE INTO barocompensationoption(baroCompensationOption_id, location_id, gravitytype, gravity_unit_id, gravity_value, latitude_unit_id, latitude_value, altitude_unit_id, altitude_value, altitude_use_toc, densitytype, density_value, use_diver_hub_barocomp) " +
                    "VALUES(@baroCompensationOption_id, @location_id, @gravitytype, @gravity_unit_id, @gravity_value, @latitude_unit_id, @latitude_value, @altitude_unit_id, @altitude_value, @altitude_use_toc, @densitytype, @density_value, @use_diver_hub_barocomp) ";

                sqlCmd.Parameters.Add(new SQLiteParameter("@baroCompensationOption_id", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@location_id", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@gravitytype", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@gravity_unit_id", DbType.Int32));
                // The decimal parameters carry precision and scale metadata; gravity is declared
                // with scale 5, one digit more than the latitude, altitude and density values
                // below.
                sqlCmd.Parameters.Add(new SQLiteParameter("@gravity_value", DbType.Decimal));
                sqlCmd.Parameters["@gravity_value"].Precision = 18;
                sqlCmd.Parameters["@gravity_value"].Scale = 5;
                sqlCmd.Parameters.Add(new SQLiteParameter("@latitude_unit_id", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@latitude_value", DbType.Decimal));
                sqlCmd.Parameters["@latitude_value"].Precision = 18;
                sqlCmd.Parameters["@latitude_value"].Scale = 4;
                sqlCmd.Parameters.Add(new SQLiteParameter("@altitude_unit_id", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@altitude_value", DbType.Decimal));
                sqlCmd.Parameters["@altitude_value"].Precision = 18;
                sqlCmd.Parameters["@altitude_value"].Scale = 4;
                sqlCmd.Parameters.Add(new SQLiteParameter("@altitude_use_toc", DbType.Boolean));
                sqlCmd.Parameters.Add(new SQLiteParameter("@densitytype", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@density_value", DbType.Decimal));
                sqlCmd.Parameters["@density_value"].Precision = 18;
                sqlCmd.Parameters["@density_value"].Scale = 4;
                sqlCmd.Parameters.Add(new SQLiteParameter("@use_diver_hub_barocomp", DbType.Boolean));
                sqlCmd.Prepare();

                // The values are assigned after Prepare. Each double is bound to a parameter
                // declared as Decimal, and each bool to a parameter declared as Boolean.
                sqlCmd.Parameters["@location_id"].Value = locationId;
                sqlCmd.Parameters["@baroCompensationOption_id"].Value = nBaroCompensationOptionId;
                sqlCmd.Parameters["@gravitytype"].Value = gravityType;
                sqlCmd.Parameters["@gravity_unit_id"].Value = gravity_unit_id;
                sqlCmd.Parameters["@gravity_value"].Value = gravity_value;
                sqlCmd.Parameters["@latitude_unit_id"].Value = latitude_unit_id;
                sqlCmd.Parameters["@latitude_value"].Value = latitude_value;
                sqlCmd.Parameters["@altitude_unit_id"].Value = altitude_unit_id;
                sqlCmd.Parameters["@altitude_value"].Value = altitude_value;
                sqlCmd.Parameters["@altitude_use_toc"].Value = altitudeUseToc;
                sqlCmd.Parameters["@densitytype"].Value = densityType;
                sqlCmd.Parameters["@density_value"].Value = densityValue;
                sqlCmd.Parameters["@use_diver_hub_barocomp"].Value = useDiverHubBaroComp;

                // Insert record
                sqlCmd.ExecuteNonQuery();
                // Cleared after execution for the same reason as the clear before the parameters
                // were added: the next user of the command starts with no bound names.
                sqlCmd.Parameters.Clear();
            }
            catch (SQLiteException e)
            {
                ShowErrors(e);
            }
            finally
            {
                CloseSqliteConnection();
            }
            return true;
        }

        /// <summary> Stores the altitude (top of casing) and the gravity computed from it in the location's compensation options </summary>
        public bool UpdateAltitudeAndGravityBaroCompensation(int locationId, double altitude, int lengthUnitId, double gravity)
        {
            try
            {
                var sqlCmd = OpenSqliteConnection();
                sqlCmd.Parameters.Clear();
                // Only existing rows are touched: if the location has no compensation row yet, the
                // statement affects nothing and no row is created. Call
                // SaveBaroCompensationParameters first to create one.
                sqlCmd.CommandText = "UPDATE barocompensationoption SET altitude_value=@altitude_value, altitude_unit_id=@altitude_unit_id, gravity_value=@gravity_value WHERE location_id=@location_id";
                // These parameters are built from the values themselves instead of from a declared
                // DbType, so their types come from the argument types (two doubles and two ints),
                // and no Prepare step is used.
                sqlCmd.Parameters.Add(new SQLiteParameter("@altitude_value", altitude));
                sqlCmd.Parameters.Add(new SQLiteParameter("@altitude_unit_id", lengthUnitId));
                sqlCmd.Parameters.Add(new SQLiteParameter("@gravity_value", gravity));
                sqlCmd.Parameters.Add(new SQLiteParameter("@location_id", locationId));
                sqlCmd.ExecuteNonQuery();
                sqlCmd.Parameters.Clear();
            }
            catch (SQLiteException e)
            {
                ShowErrors(e);
            }
            finally
            {
                CloseSqliteConnection();
            }
            return true;
        }

        /// <summary>
        /// Same read as GetBaroCompensationParameters but keyed by project, and it also returns
        /// barolocation_id, which SaveDefaultBaroCompensationParameters stores as NULL when it is
        /// given -1.
        /// </summary>
        public bool GetDefaultBaroCompensationParameters(int projectID, DataTable dataTable)
        {

            string cmdText = "SELECT baroCompensationOption_id, project_id, barolocation_id, gravitytype, gravity_unit_id, gravity_value, latitude_value, latitude_unit_id, altitude_value, altitude_unit_id, altitude_use_toc, densitytype, density_value, tds_unit_id, tds_value, use_diver_hub_barocomp " +
                             string.Format("FROM Defaultbarocompensationoption WHERE project_id={0}", projectID);
            return SelectQueryDataTable(cmdText, dataTable);
        }

        /// <summary>
        /// Per-project counterpart of SaveBaroCompensationParameters. It reuses the project's
        /// existing id, or takes the maximum id plus one, and writes the row with INSERT OR
        /// REPLACE, so a project normally keeps a single default row.
        /// </summary>
        public bool SaveDefaultBaroCompensationParameters(int projectId, int barolocation_id, int gravityType, int gravity_unit_id, double gravity_value, int latitude_unit_id, double latitude_value, int altitude_unit_id, double altitude_value, bool altitudeUseToc, int densityType, double densityValue, bool useDiverHubBaroComp)
        {
            try
            {
                //Check if compensation options already exist, update instead of insert
                var sqlCommands = string.Format("SELECT baroCompensationOption_id FROM DefaultBaroCompensationOption WHERE project_id={0}", projectId);
                // A project with an existing default row keeps its id here, for example id 3, so
                // the INSERT OR REPLACE below targets that row.
                var nBaroCompensationOptionId = SelectQueryInt32(sqlCommands, -1);
                if (nBaroCompensationOptionId == -1)
                {
                    sqlCommands = "SELECT MAX(baroCompensationOption_id) FROM DefaultBaroCompensationOption";
                    // With no row for the project, the id is one above the current maximum, or 0
                    // if the query yields the -1 fallback.
                    nBaroCompensationOptionId = SelectQueryInt32(sqlCommands, -1) + 1;
                }

                var sqlCmd = OpenSqliteConnection();
                sqlCmd.Parameters.Clear();
                // As in the per-location save, tds_unit_id and tds_value are not written, so a
                // replaced row gets the column defaults for them.
                sqlCmd.CommandText = "INSERT OR REPLACE INTO DefaultBaroCompensationOption(baroCompensationOption_id, project_id, barolocation_id, gravitytype, gravity_unit_id, gravity_value, latitude_unit_id, latitude_value, altitude_unit_id, altitude_value, altitude_use_toc, densitytype, density_value, use_diver_hub_barocomp) " +
                    "VALUES(@baroCompensationOption_id, @project_id, @barolocation_id, @gravitytype, @gravity_unit_id, @gravity_value, @latitude_unit_id, @latitude_value, @altitude_unit_id, @altitude_value, @altitude_use_toc, @densitytype, @density_value, @use_diver_hub_barocomp)";

                sqlCmd.Parameters.Add(new SQLiteParameter("@baroCompensationOption_id", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@project_id", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@barolocation_id", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@gravitytype", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@gravity_unit_id", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@gravity_value", DbType.Decimal));
                sqlCmd.Parameters["@gravity_value"].Precision = 18;
                sqlCmd.Parameters["@gravity_value"].Scale = 5;
                sqlCmd.Parameters.Add(new SQLiteParameter("@latitude_unit_id", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@latitude_value", DbType.Decimal));
                sqlCmd.Parameters["@latitude_value"].Precision = 18;
                sqlCmd.Parameters["@latitude_value"].Scale = 4;
                sqlCmd.Parameters.Add(new SQLiteParameter("@altitude_unit_id", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@altitude_value", DbType.Decimal));
                sqlCmd.Parameters["@altitude_value"].Precision = 18;
                sqlCmd.Parameters["@altitude_value"].Scale = 4;
                sqlCmd.Parameters.Add(new SQLiteParameter("@altitude_use_toc", DbType.Boolean));
                sqlCmd.Parameters.Add(new SQLiteParameter("@densitytype", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@density_value", DbType.Decimal));
                sqlCmd.Parameters["@density_value"].Precision = 18;
                sqlCmd.Parameters["@density_value"].Scale = 4;
                sqlCmd.Parameters.Add(new SQLiteParameter("@use_diver_hub_barocomp", DbType.Boolean));

                sqlCmd.Prepare();

                sqlCmd.Parameters["@baroCompensationOption_id"].Value = nBaroCompensationOptionId;
                sqlCmd.Parameters["@project_id"].Value = projectId;
                // -1 stands for "no barometer location": it is written as SQL NULL, not as the
                // number -1, and GetDefaultBaroCompensationParameters then returns NULL in
                // barolocation_id.
                if(barolocation_id == -1)
                    sqlCmd.Parameters["@barolocation_id"].Value = DBNull.Value;
                else
                    sqlCmd.Parameters["@barolocation_id"].Value = barolocation_id;
                sqlCmd.Parameters["@gravitytype"].Value = gravityType;
                sqlCmd.Parameters["@gravity_unit_id"].Value = gravity_unit_id;
                sqlCmd.Parameters["@gravity_value"].Value = gravity_value;
                sqlCmd.Parameters["@latitude_unit_id"].Value = latitude_unit_id;
                sqlCmd.Parameters["@latitude_value"].Value = latitude_value;
                sqlCmd.Parameters["@altitude_unit_id"].Value = altitude_unit_id;
                sqlCmd.Parameters["@altitude_value"].Value = altitude_value;
                sqlCmd.Parameters["@altitude_use_toc"].Value = altitudeUseToc;
                sqlCmd.Parameters["@densitytype"].Value = densityType;
                sqlCmd.Parameters["@density_value"].Value = densityValue;
                sqlCmd.Parameters["@use_diver_hub_barocomp"].Value = useDiverHubBaroComp;

                sqlCmd.ExecuteNonQuery();
                sqlCmd.Parameters.Clear();
            }
            catch (SQLiteException e)
            {
                ShowErrors(e);
            }
            finally
            {
                CloseSqliteConnection();
            }
            return true;
        }
        /// <summary>
        /// Removes every default compensation row for the project and returns SqlQuery's result.
        /// </summary>
        public bool DeleteDefaultBaroCompensationParameters(int nProjectID)
        {
            var sqlCommand = string.Format("DELETE FROM defaultbarocompensationoption WHERE project_id = {0}", nProjectID);
            return SqlQuery(sqlCommand);
        }

        /// <summary>
        /// Reads compensation_type for one data series, with -1 given to the helper as the value to
        /// return when no value is read.
        /// </summary>
        public int GetBarometricCompensationMethod(int dataSeriesId)
        {
            string cmdText = string.Format("SELECT compensation_type FROM DataSeries WHERE data_series_id={0}", dataSeriesId);
            return SelectQueryInt32(cmdText, -1);
        }

        #endregion BarometricCompensation

        #region QuickProgram

        /// <summary>
        /// Fills the caller's table with the quick program settings for the project.
        /// </summary>
        public bool GetQuickProgramSettings(int projectID, DataTable dataTable)
        {
            var cmdText = "SELECT QuickProgramSettings_id, project_id, samplemethodrate, samplemethodrateunit, fastsamplemethodrate, fastsamplemethodrateunit, samplemethodvalue, syncdivertime, inputmpnametype, barometricpressure, barometricpressureunit, latestcsv " +
                             string.Format("FROM QuickProgramSettings WHERE project_id = {0}", projectID);

            return SelectQueryDataTable(cmdText, dataTable);
        }

        /// <summary>
        /// Always inserts a new row and never checks for one already present. Use
        /// UpdateQuickProgramSettings when the project already has settings, or a second row for
        /// the project may be created.
        /// </summary>
        public bool SaveQuickProgramSettings(int projectId, int samplemethodrate, int samplemethodrateunit, int fastsamplemethodrate, int fastsamplemethodrateunit, string samplemethodvalue, bool syncdivertime, int inputmpnametype, double barometricpressure, int barometricpressureunit, string latestcsv)
        {
            try
            {
                var sqlCmd = OpenSqliteConnection();
                sqlCmd.Parameters.Clear();

                sqlCmd.CommandText = "INSERT INTO QuickProgramSettings(project_id,  samplemethodrate, samplemethodrateunit, fastsamplemethodrate, fastsamplemethodrateunit, samplemethodvalue, syncdivertime, inputmpnametype, barometricpressure, barometricpressureunit, latestcsv) "
                                   + "VALUES(@project_id,  @samplemethodrate, @samplemethodrateunit, @fastsamplemethodrate, @fastsamplemethodrateunit, @samplemethodvalue, @syncdivertime, @inputmpnametype, @barometricpressure, @barometricpressureunit, @latestcsv)";

                sqlCmd.Parameters.Add(new SQLiteParameter("@project_id", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@samplemethodrate", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@samplemethodrateunit", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@fastsamplemethodrate", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@fastsamplemethodrateunit", DbType.Int32));
                // samplemethodvalue is declared as a fixed-length string of size 20, and latestcsv
                // below with size 250.
                sqlCmd.Parameters.Add(new SQLiteParameter("@samplemethodvalue", DbType.StringFixedLength, 20));
                sqlCmd.Parameters.Add(new SQLiteParameter("@syncdivertime", DbType.Boolean));
                sqlCmd.Parameters.Add(new SQLiteParameter("@inputmpnametype", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@barometricpressure", DbType.Decimal));
                sqlCmd.Parameters["@barometricpressure"].Precision = 18;
                sqlCmd.Parameters["@barometricpressure"].Scale = 5;
                sqlCmd.Parameters.Add(new SQLiteParameter("@barometricpressureunit", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@latestcsv", DbType.StringFixedLength, 250));

                sqlCmd.Prepare();

                sqlCmd.Parameters["@project_id"].Value = projectId;
                sqlCmd.Parameters["@samplemethodrate"].Value = samplemethodrate;
                sqlCmd.Parameters["@samplemethodrateunit"].Value = samplemethodrateunit;
                sqlCmd.Parameters["@fastsamplemethodrate"].Value = fastsamplemethodrate;
                sqlCmd.Parameters["@fastsamplemethodrateunit"].Value = fastsamplemethodrateunit;
                sqlCmd.Parameters["@samplemethodvalue"].Value = samplemethodvalue;
                sqlCmd.Parameters["@syncdivertime"].Value = syncdivertime;
                sqlCmd.Parameters["@inputmpnametype"].Value = inputmpnametype;
                sqlCmd.Parameters["@barometricpressure"].Value = barometricpressure;
                sqlCmd.Parameters["@barometricpressureunit"].Value = barometricpressureunit;
                sqlCmd.Parameters["@latestcsv"].Value = latestcsv;

                sqlCmd.ExecuteNonQuery();
                sqlCmd.Parameters.Clear();
            }
            catch (SQLiteException e)
            {
                ShowErrors(e);
            }
            finally
            {
                CloseSqliteConnection();
            }
            return true;
        }

        /// <summary>
        /// Changes the existing settings of a project and never inserts. If the project has no row,
        /// the statement affects nothing and the method still returns true.
        /// </summary>
        public bool UpdateQuickProgramSettings(int projectId, int samplemethodrate, int samplemethodrateunit, int fastsamplemethodrate, int fastsamplemethodrateunit, string samplemethodvalue, bool syncdivertime, int inputmpnametype, double barometricpressure, int barometricpressureunit, string latestcsv)
        {
            try
            {
                var sqlCmd = OpenSqliteConnection();
                sqlCmd.Parameters.Clear();

                sqlCmd.CommandText = "UPDATE QuickProgramSettings SET samplemethodrate=@samplemethodrate, samplemethodrateunit=@samplemethodrateunit, fastsamplemethodrate=@fastsamplemethodrate, fastsamplemethodrateunit=@fastsamplemethodrateunit, samplemethodvalue=@samplemethodvalue, syncdivertime=@syncdivertime,inputmpnametype=@inputmpnametype, barometricpressure=@barometricpressure, barometricpressureunit=@barometricpressureunit, latestcsv=@latestcsv "
                                    + "WHERE project_id=@project_id";

                sqlCmd.Parameters.Add(new SQLiteParameter("@samplemethodrate", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@samplemethodrateunit", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@fastsamplemethodrate", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@fastsamplemethodrateunit", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@samplemethodvalue", DbType.StringFixedLength, 20));
                sqlCmd.Parameters.Add(new SQLiteParameter("@syncdivertime", DbType.Boolean));
                sqlCmd.Parameters.Add(new SQLiteParameter("@inputmpnametype", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@barometricpressure", DbType.Decimal));
                sqlCmd.Parameters["@barometricpressure"].Precision = 18;
                sqlCmd.Parameters["@barometricpressure"].Scale = 5;
                sqlCmd.Parameters.Add(new SQLiteParameter("@barometricpressureunit", DbType.Int32));
                sqlCmd.Parameters.Add(new SQLiteParameter("@latestcsv", DbType.StringFixedLength, 250));
                // @project_id is added last because it appears only in the WHERE clause; every
                // other parameter feeds a SET column.
                sqlCmd.Parameters.Add(new SQLiteParameter("@project_id", DbType.Int32));

                sqlCmd.Prepare();


                sqlCmd.Parameters["@samplemethodrate"].Value = samplemethodrate;
                sqlCmd.Parameters["@samplemethodrateunit"].Value = samplemethodrateunit;
                sqlCmd.Parameters["@fastsamplemethodrate"].Value = fastsamplemethodrate;
                sqlCmd.Parameters["@fastsamplemethodrateunit"].Value = fastsamplemethodrateunit;
                sqlCmd.Parameters["@samplemethodvalue"].Value = samplemethodvalue;
                sqlCmd.Parameters["@syncdivertime"].Value = syncdivertime;
                sqlCmd.Parameters["@inputmpnametype"].Value = inputmpnametype;
                sqlCmd.Parameters["@barometricpressure"].Value = barometricpressure;
                sqlCmd.Parameters["@barometricpressureunit"].Value = barometricpressureunit;
                sqlCmd.Parameters["@latestcsv"].Value = latestcsv;
                sqlCmd.Parameters["@project_id"].Value = projectId;

                sqlCmd.ExecuteNonQuery();
                sqlCmd.Parameters.Clear();
            }
            catch (SQLiteException e)
            {
                ShowErrors(e);
            }
            finally
            {
                CloseSqliteConnection();
            }
            return true;
        }

        /// <summary>
        /// Deletes all quick program rows for the project, so a later SaveQuickProgramSettings
        /// starts from a clean state.
        /// </summary>
        public bool DeleteQuickProgramSettings(int nProjectID)
        {
            var sqlCommand = string.Format("DELETE FROM QuickProgramSettings WHERE project_id = {0}", nProjectID);
            return SqlQuery(sqlCommand);
        }

        #endregion

        #region DXT
        /// <summary>
        /// Fills the caller's table with the networks sorted by name; the SqlQuery result is not
        /// returned, so the caller gets no success flag.
        /// </summary>
        public void GetDxtNetworkList(DataTable dxtNetworkList)
        {
            var cmdText = "SELECT network_id, network_string_id, network_name FROM DxtNetworks ORDER BY network_name";
            SelectQueryDataTable(cmdText, dxtNetworkList);
        }

        /// <summary>
        /// Reads the MAC addresses kept in DxtFilter, sorted alphabetically.
        /// </summary>
        public void GetDxtInclusionList(DataTable dxtInclusionList)
        {
            var cmdText = "SELECT mac_address FROM DxtFilter ORDER BY mac_address";
            SelectQueryDataTable(cmdText, dxtInclusionList);
        }

        /// <summary>
        /// The default network id is stored in the Application row whose application_id is 1; -1 is
        /// passed as the fallback value.
        /// </summary>
        public int GetDefaultDxtNetwork()
        {
            var cmdText = "SELECT dxt_network_id FROM Application WHERE application_id=1";
            return SelectQueryInt32(cmdText, -1);
        }

         public string GetDefaultDxtNetworkName()
        {
            // Joins the two tables with a subquery: the network whose id equals
            // Application.dxt_network_id gives its name. If no network has that id, the empty
            // string fallback is passed back.
            var cmdText = "SELECT network_name FROM DxtNetworks WHERE network_id IN (SELECT dxt_network_id FROM Application WHERE application_id=1)";
            return SelectQueryString(cmdText, "network_name", "");
        }

        /// <summary>
        /// Only stores the id in Application; the value is not checked against DxtNetworks, and
        /// GetDefaultDxtNetworkName returns an empty string when it matches no network.
        /// </summary>
        public bool SetNetworkAsDefault(int SelectedNetworkId)
        {
            var cmdText = string.Format("UPDATE Application SET dxt_network_id = {0} WHERE application_id = 1", SelectedNetworkId);
            return SqlQuery(cmdText);
        }

        public string GetNetworkNameById(int NetworkId)
        {
            var cmdText = string.Format("SELECT network_name FROM DxtNetworks WHERE network_id = {0}", NetworkId);
            return SelectQueryString(cmdText, "network_name", "");
        }

        /// <summary>
        /// Deletes the network row only; the Application.dxt_network_id value is left unchanged by
        /// this method.
        /// </summary>
        public bool DeleteNetwork(int SelectedNetworkId)
        {
            string cmdText;
            cmdText = string.Format("DELETE FROM DxtNetworks WHERE network_id = {0}", SelectedNetworkId);
            return SqlQuery(cmdText);
        }

        public bool AddNetwork(string NetworkName, int NetworkId, string NetworkStringId)
        {
            string cmdText;
            // The VALUES list has no column names, so it relies on the table's column order being
            // id, string id, then name, the same order that GetDxtNetworkList selects. Both
            // strings are escaped because they sit inside quotes.
            cmdText = string.Format("INSERT INTO DxtNetworks VALUES ({0}, '{1}', '{2}')", NetworkId, EscapeSqlLiteral(NetworkStringId), EscapeSqlLiteral(NetworkName));
            return SqlQuery(cmdText);
        }

        public bool AddDxtFilter(string dxtFilterMacAddress)
        {
            string cmdText;
            // The single-column insert puts the escaped MAC address into the table's only expected
            // column.
            cmdText = "INSERT INTO DxtFilter VALUES ('" + EscapeSqlLiteral(dxtFilterMacAddress) + "')";
            return SqlQuery(cmdText);
        }

        public bool CreateDxtFilterIfNotExist(string dxtFilter)
        {
            string cmdText;
            var escapedFilter = EscapeSqlLiteral(dxtFilter);
            // INSERT ... SELECT ... WHERE NOT EXISTS inserts one row when the address is absent
            // and zero rows when it is present, so calling it twice with the same address leaves
            // one row. The same escaped value is used in both places so that the comparison
            // matches what is stored.
            cmdText = "INSERT INTO DxtFilter (mac_address) SELECT '" + escapedFilter + "' WHERE NOT EXISTS (SELECT mac_address FROM DxtFilter WHERE mac_address = '" + escapedFilter + "')";
            return SqlQuery(cmdText);
        }

        public bool UpdateDxtFilter(string dxtFilterOldMacAddress, string dxtFilterNewMacAddress)
        {
            string cmdText;
            // Every row whose address equals the old value is renamed; if none match, nothing
            // changes.
            cmdText = "UPDATE DxtFilter SET mac_address='" + EscapeSqlLiteral(dxtFilterNewMacAddress) + "' WHERE mac_address='" + EscapeSqlLiteral(dxtFilterOldMacAddress) + "'";
            return SqlQuery(cmdText);
        }

        public bool RemoveDxtFilter(string dxtFilterMacAddress)
        {
            string cmdText;
            // Removes every row with exactly this address; the comparison uses the same escaping
            // as the insert.
            cmdText = "DELETE FROM DxtFilter WHERE mac_address = '" + EscapeSqlLiteral(dxtFilterMacAddress) + "'";
            return SqlQuery(cmdText);
        }
        #endregion


        /// <summary>
        /// The wake-up session value lives in the Application row with id 1; 30 is the fallback
        /// handed to the helper.
        /// </summary>
        public int GetDgsWakeUpSession()
        {
            return SelectQueryInt32("SELECT dgs_WakeUpSession FROM Application WHERE application_id=1", 30);
        }

        public void SetDgsWakeUpSession(int dgsWakeUpSession)
        {
            // The SqlQuery result is discarded, so the caller cannot tell whether the update
            // succeeded.
            SqlQuery(string.Format("UPDATE Application SET dgs_WakeUpSession = {0} WHERE application_id=1", dgsWakeUpSession));
        }

        public int GetDgsCommunicationSession()
        {
            // Same pattern as GetDgsWakeUpSession, with 60 as the fallback.
            return SelectQueryInt32("SELECT dgs_CommunicationSession FROM Application WHERE application_id=1", 60);
        }

        public void SetDgsCommunicationSession(int dgsCommunicationSession)
        {
            SqlQuery(string.Format("UPDATE Application SET dgs_CommunicationSession = {0} WHERE application_id=1", dgsCommunicationSession));
        }

        /// <summary>
        /// Does nothing while m_transactionInProgress is set, so the connection and transaction
        /// stay usable until the transaction ends; Dispose must be called again after that to
        /// release them.
        /// </summary>
        public void Dispose()
        {
            if (!m_transactionInProgress)
            {
                try
                {
                    if (m_sqliteConnection != null)
                    {
                        // The connection is closed only if it is not already Closed, then disposed
                        // and the field cleared, so a later call sees null and skips this block.
                        if (m_sqliteConnection.State != ConnectionState.Closed)
                        {
                            m_sqliteConnection.Close();
                        }
                        m_sqliteConnection.Dispose();
                        m_sqliteConnection = null;
                    }
                    if (m_transaction != null)
                    {
                        // The transaction object is released after the connection has been closed.
                        m_transaction.Dispose();
                        m_transaction = null;
                    }
                    // Clearing dataDB here and again in finally means the reference is gone on
                    // every path out of the try block.
                    dataDB = null;
                    return;
                }
                catch (Exception)
                {
                    // Any exception during cleanup is swallowed; the finally block below still
                    // clears dataDB and the connection field, though m_transaction may remain set
                    // if the failure came before it was disposed.
                    return;
                }
                finally
                {
                    dataDB = null;
                    m_sqliteConnection = null;
                }
            }
        }
    }
}
