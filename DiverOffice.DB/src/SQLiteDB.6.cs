/*
 * Reads and writes the program's SQLite database for project hub settings, the Application
 * settings row, unit lookup tables, sampling methods, manual measurements per location and default
 * plot settings. Methods use one of two patterns. Some are parameterised commands taken from
 * OpenSqliteConnection and run inside try/finally, so CloseSqliteConnection follows every open and
 * a SQLiteException goes to ShowErrors. The others pass literal SQL strings to SqlQuery,
 * SelectQueryInt32 or SelectQueryDataTable, with single quotes doubled in text values and integers
 * formatted in directly. Application settings are kept on the row with application_id 1, except
 * for the plot-flag and baud-rate statements, which have no WHERE clause. Manual measurements
 * carry a use_to_reference flag that AddManualMeasurement and SetDefaultManualMeasurement move
 * onto one chosen row per location.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace DiverOffice.DB
{
    public partial class SQLiteDB : IDataDB
    {
        #region Projects

        //----------------------------------
        // Projects
        //----------------------------------

        public bool SaveDiverHubUsernamePassword(int projectID, string diverHubUsername, byte[] diverHubPassword)
        {
            // Writes both hub credentials for one project row in a single parameterised UPDATE, so
            // the password bytes go into the column as a BLOB without any string conversion. An
            // unknown projectID updates no row. A SQLiteException is passed to ShowErrors and
            // swallowed, and the method then still returns true, so the result does not show
            // whether the row was written.
            try
            {
                SQLiteCommand command = this.OpenSqliteConnection();

                // Clears any parameters already on the command returned by OpenSqliteConnection,
                // so only the three added below are bound.
                command.Parameters.Clear();

                command.CommandText = "UPDATE Projects SET diver_hub_username=@diver_hub_username, diver_hub_password=@diver_hub_password WHERE project_id=@project_id";
                command.Parameters.Add(new SQLiteParameter("@diver_hub_username", System.Data.DbType.StringFixedLength, 256));
                // The BLOB parameter is sized from diverHubPassword.Length, so a null array throws
                // NullReferenceException here. That is not a SQLiteException, so it leaves the
                // method, though the finally block still closes the connection.
                command.Parameters.Add(new SQLiteParameter("@diver_hub_password", System.Data.DbType.Binary, diverHubPassword.Length));
                command.Parameters.Add(new SQLiteParameter("@project_id", System.Data.DbType.Int32));
                // Prepare runs after all parameters are declared and before their values are
                // assigned; the values set on the next lines are bound when ExecuteNonQuery runs.
                command.Prepare();
                command.Parameters["@diver_hub_username"].Value = diverHubUsername;
                command.Parameters["@diver_hub_password"].Value = diverHubPassword;
                command.Parameters["@project_id"].Value = projectID;

                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                // The finally block closes the connection on success, after a reported
                // SQLiteException and when any other exception escapes, so each
                // OpenSqliteConnection call is paired with one CloseSqliteConnection.
                this.CloseSqliteConnection();
            }

            return true;
        }

        public bool SaveDiverHubProjectName(int projectID, string diverHubProjectName)
        {
            // Builds the UPDATE as literal SQL for SqlQuery. A null name becomes an empty string,
            // and each single quote is doubled so the value stays one SQL string literal: North's
            // Well becomes 'North''s Well'. projectID is an int, so it is formatted in without
            // quoting.
            string sqlQuery = string.Format("UPDATE Projects SET diver_hub_project_name='{0}' WHERE project_id={1}", (diverHubProjectName ?? string.Empty).Replace("'", "''"), projectID);
            return this.SqlQuery(sqlQuery);
        }

        public bool SaveDiverHubProjectUid(int projectID, string diverHubUid)
        {
            // Uses the same quoting as SaveDiverHubProjectName, applied to the hub UID; the return
            // value is whatever SqlQuery reports.
            string sqlQuery = string.Format("UPDATE Projects SET diver_hub_uid='{0}' WHERE project_id={1}", (diverHubUid ?? string.Empty).Replace("'", "''"), projectID);
            return this.SqlQuery(sqlQuery);
        }

        public bool SaveDiverHubFtpCredentials(int projectID, string ftpUsername, string ftpPassword)
        {
            // Stores the FTP credentials in the same way as SaveDiverHubUsernamePassword, except
            // that the password is text rather than bytes. It likewise returns true unless an
            // exception other than SQLiteException escapes.
            try
            {
                SQLiteCommand command = this.OpenSqliteConnection();

                command.Parameters.Clear();

                command.CommandText = "UPDATE Projects SET diver_hub_ftp_username=@diver_hub_ftp_username, diver_hub_ftp_password=@diver_hub_ftp_password WHERE project_id=@project_id";
                command.Parameters.Add(new SQLiteParameter("@diver_hub_ftp_username", System.Data.DbType.StringFixedLength, 256));
                // The password parameter's size is ftpPassword.Length, so ftpPassword must not be
                // null; a null throws here, before Prepare, and the SQLiteException handler does
                // not catch it.
                command.Parameters.Add(new SQLiteParameter("@diver_hub_ftp_password", System.Data.DbType.String, ftpPassword.Length));
                command.Parameters.Add(new SQLiteParameter("@project_id", System.Data.DbType.Int32));
                command.Prepare();
                command.Parameters["@diver_hub_ftp_username"].Value = ftpUsername;
                command.Parameters["@diver_hub_ftp_password"].Value = ftpPassword;
                command.Parameters["@project_id"].Value = projectID;

                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                this.CloseSqliteConnection();
            }

            return true;
        }
        #endregion

        #region Application

        //-------------------------------
        // Application
        //-------------------------------

        public int GetLastProjectID()
        {
            // Application settings live in the row with application_id 1. The -1 passed to
            // SelectQueryInt32 as the fallback matches the negative value that UpdateLastProjectID
            // turns into NULL.
            return this.SelectQueryInt32("SELECT last_project_id FROM Application WHERE application_id=1", -1);
        }

        public void UpdateLastProjectID(int nLastProjectID)
        {
            // Any negative ID, not only -1, sets last_project_id to NULL instead of storing the
            // number.
            if (nLastProjectID < 0)
            {
                this.SqlQuery("UPDATE Application SET last_project_id = NULL WHERE application_id = 1");
            }
            else
            {
                string str = string.Format("UPDATE Application SET last_project_id={0} WHERE application_id=1", nLastProjectID);
                this.SqlQuery(str);
            }
        }

        public void UpdateApplicationVersion(string appVersion)
        {
            // The version text is embedded as a literal with single quotes doubled; a null version
            // is stored as an empty string rather than NULL.
            this.SqlQuery("UPDATE Application SET application_version = '" + (appVersion ?? string.Empty).Replace("'", "''") + "' WHERE application_id = 1");
        }

        public void ActivateTDDiver21Special(bool enabled)
        {
            // Sets diver_supported to 1 or 0 only on the loggertypes row with logger_type_id 21;
            // other logger types are unchanged, and the SqlQuery result is discarded.
            if (enabled)
            {
                this.SqlQuery("UPDATE loggertypes SET diver_supported = 1 WHERE logger_type_id = 21");
            }
            else
            {
                this.SqlQuery("UPDATE loggertypes SET diver_supported = 0 WHERE logger_type_id = 21");
            }
        }

        public void SaveApplicationUnits(int nLengthUnit, int nDiverPressureUnit, int nTemperatureUnit, int nConductivityUnit, int nFlowmanUnit, int nAltitudeUnit)
        {
            // Writes six unit ids into the Application row in one parameterised UPDATE. The
            // latitude, gravity, density and TDS units that GetApplicationUnits reads are not
            // written here. Errors go to ShowErrors, and nothing reports them to the caller.
            try
            {
                SQLiteCommand command = this.OpenSqliteConnection();

                command.Parameters.Clear();

                command.CommandText = "UPDATE Application SET length_unit_id=@length_unit_id, pressure_unit_id=@pressure_unit_id, " +
                " temperature_unit_id=@temperature_unit_id, conductivity_unit_id=@conductivity_unit_id, " +
                " flowman_unit_id=@flowman_unit_id , altitude_unit_id=@altitude_unit_id " +
                " WHERE application_id=1";
                command.Parameters.Add(new SQLiteParameter("@length_unit_id", DbType.Int32));
                command.Parameters.Add(new SQLiteParameter("@pressure_unit_id", DbType.Int32));
                command.Parameters.Add(new SQLiteParameter("@temperature_unit_id", DbType.Int32));
                command.Parameters.Add(new SQLiteParameter("@conductivity_unit_id", DbType.Int32));
                command.Parameters.Add(new SQLiteParameter("@flowman_unit_id", DbType.Int32));
                command.Parameters.Add(new SQLiteParameter("@altitude_unit_id", DbType.Int32));
                command.Prepare();
                command.Parameters["@length_unit_id"].Value = nLengthUnit;
                command.Parameters["@pressure_unit_id"].Value = nDiverPressureUnit;
                command.Parameters["@temperature_unit_id"].Value = nTemperatureUnit;
                command.Parameters["@conductivity_unit_id"].Value = nConductivityUnit;
                command.Parameters["@flowman_unit_id"].Value = nFlowmanUnit;
                command.Parameters["@altitude_unit_id"].Value = nAltitudeUnit;
                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
            catch (SQLiteException ex)
            {
               ShowErrors(ex);
            }
            finally
            {
                this.CloseSqliteConnection();
            }
        }

        public bool GetApplicationUnits(ref int nLengthUnit, ref int nDiverPressureUnit, ref int nTemperatureUnit, ref int nConductivityUnit, ref int nFlowmanUnit, ref int nAltitudeUnit,
            ref int nLatitudeUnit, ref int nGravityUnit, ref int nDensityUnit, ref int nTDSUnit)
        {
            // Reads ten unit ids from the Application row into the ref arguments, in column order
            // 0 to 9. bErrorFree becomes true once the reader has closed without a
            // SQLiteException, even when no row matched; in that case every ref argument keeps the
            // value the caller passed in.
            bool bErrorFree = false;

            try
            {
                SQLiteCommand command = this.OpenSqliteConnection();

                command.Parameters.Clear();

                command.CommandText = "SELECT length_unit_id, pressure_unit_id, temperature_unit_id, conductivity_unit_id, " +
                                        "flowman_unit_id, altitude_unit_id, latitude_unit_id, gravity_unit_id, density_unit_id, tds_unit_id " +
                                        "FROM Application WHERE application_id = 1";
                SQLiteDataReader subReader = command.ExecuteReader();
                // The loop is written for one row. If more than one row matched, the last row read
                // would supply the values.
                while (subReader.Read())
                {
                    nLengthUnit = subReader.GetInt32(0);
                    nDiverPressureUnit = subReader.GetInt32(1);
                    nTemperatureUnit = subReader.GetInt32(2);
                    nConductivityUnit = subReader.GetInt32(3);
                    nFlowmanUnit = subReader.GetInt32(4);
                    nAltitudeUnit = subReader.GetInt32(5);
                    nLatitudeUnit = subReader.GetInt32(6);
                    nGravityUnit = subReader.GetInt32(7);
                    nDensityUnit = subReader.GetInt32(8);
                    nTDSUnit = subReader.GetInt32(9);
                }

                subReader.Close();
                bErrorFree = true;
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                this.CloseSqliteConnection();
            }

            return bErrorFree;
        }
        #endregion

        #region Units
        //-------------------------------
        // Units
        //-------------------------------

        public bool GetAllLengthUnits(DataTable dtLengthUnits)
        {
            // Each unit lookup fills the caller's DataTable with the same four columns (unit_id,
            // resource_name, export_name and display_order) through SelectQueryDataTable and
            // returns its result. Without an ORDER BY, rows come back in whatever order SQLite
            // yields, so a caller that wants display_order must sort them itself.
            string sqlQuery = "SELECT unit_id, resource_name, export_name, display_order FROM LengthUnits";
            return this.SelectQueryDataTable(sqlQuery, dtLengthUnits);
        }

        public bool GetAllAltitudeUnits(DataTable dtAltitudeUnits)
        {
            string sqlQuery = "SELECT unit_id, resource_name, export_name, display_order FROM AltitudeUnits";
            return this.SelectQueryDataTable(sqlQuery, dtAltitudeUnits);
        }

        public bool GetAllDiverPressureUnits(DataTable dtPressureUnits)
        {
            // This is the only unit query with an ORDER BY: rows arrive sorted by display_order,
            // ascending.
            string sqlQuery = "SELECT unit_id, resource_name, export_name, display_order FROM PressureUnits ORDER By display_order ASC";
            return this.SelectQueryDataTable(sqlQuery, dtPressureUnits);
        }

        public bool GetAllBarometricPressureUnits(DataTable dtPressureUnits)
        {
            // Barometric units come from a different table than the diver pressure units above,
            // even though the parameter here is also named dtPressureUnits.
            string sqlQuery = "SELECT unit_id, resource_name, export_name, display_order FROM BarometricPressureUnits";
            return this.SelectQueryDataTable(sqlQuery, dtPressureUnits);
        }

        public bool GetAllTemperatureUnits(DataTable dtTemperatureUnits)
        {
            string sqlQuery = "SELECT unit_id, resource_name, export_name, display_order FROM TemperatureUnits";
            return this.SelectQueryDataTable(sqlQuery, dtTemperatureUnits);
        }

        public bool GetAllConductivityUnits(DataTable dtConductivityUnits)
        {
            string sqlQuery = "SELECT unit_id, resource_name, export_name, display_order FROM ConductivityUnits";
            return this.SelectQueryDataTable(sqlQuery, dtConductivityUnits);
        }

        public bool GetAllFlowmanUnits(DataTable dtFlowmanUnits)
        {
            string sqlQuery = "SELECT unit_id, resource_name, export_name, display_order FROM FlowmanUnits";
            return this.SelectQueryDataTable(sqlQuery, dtFlowmanUnits);
        }

        public bool GetAllLatitudeUnits(DataTable dtLatitudeUnits)
        {
            // The lower-case table names resolve to the same tables as mixed-case ones, because
            // SQLite matches table names case-insensitively.
            string sqlQuery = "SELECT unit_id, resource_name, export_name, display_order FROM latitudeunits";
            return this.SelectQueryDataTable(sqlQuery, dtLatitudeUnits);
        }

        public bool GetAllGravityUnits(DataTable dtGravityUnits)
        {
            string sqlQuery = "SELECT unit_id, resource_name, export_name, display_order FROM gravityunits";
            return this.SelectQueryDataTable(sqlQuery, dtGravityUnits);
        }

        public bool GetAllDensityUnits(DataTable dtDensityUnits)
        {
            string sqlQuery = "SELECT unit_id, resource_name, export_name, display_order FROM densityunits";
            return this.SelectQueryDataTable(sqlQuery, dtDensityUnits);
        }

        #endregion



        #region SamplingMethods
        //-----------------------------------
        //  Sampling methods
        //-----------------------------------

        public bool LoadMethodList(DataTable dtMethodList)
        {
            // Loads every sampling method, including the clusters BLOB, into the caller's table,
            // sorted by display_name.
            string sqlQuery = "SELECT short_name, display_name, base_sample_rate, clusters, description FROM SamplingMethods ORDER BY display_name";
            return this.SelectQueryDataTable(sqlQuery, dtMethodList);
        }

        public bool SaveNewSamplingMethod(string strShortName, string strDisplayName, string strBaseSampleRate, byte[] byteClusters, string strDescription)
        {
            // Inserts a new sampling method keyed by its short name. The declared parameter sizes
            // are 4 for short name, 32 for display name, 3 for base sample rate, 32 for clusters
            // and 128 for description. Any SQLiteException is only shown through ShowErrors, and
            // the method returns true either way.
            try
            {
                SQLiteCommand command = this.OpenSqliteConnection();

                command.Parameters.Clear();

                command.CommandText = "INSERT INTO SamplingMethods(short_name, display_name, base_sample_rate, clusters, description) VALUES(@short_name, @display_name, @base_sample_rate, @clusters, @description)";
                command.Parameters.Add(new SQLiteParameter("@short_name", System.Data.DbType.StringFixedLength, 4));
                command.Parameters.Add(new SQLiteParameter("@display_name", System.Data.DbType.StringFixedLength, 32));
                command.Parameters.Add(new SQLiteParameter("@base_sample_rate", System.Data.DbType.StringFixedLength, 3));
                command.Parameters.Add(new SQLiteParameter("@clusters", System.Data.DbType.Binary, 32));
                command.Parameters.Add(new SQLiteParameter("@description", System.Data.DbType.StringFixedLength, 128));
                command.Prepare();
                command.Parameters["@short_name"].Value = strShortName;
                command.Parameters["@display_name"].Value = strDisplayName;
                command.Parameters["@base_sample_rate"].Value = strBaseSampleRate;
                command.Parameters["@clusters"].Value = byteClusters;
                command.Parameters["@description"].Value = strDescription;
                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                this.CloseSqliteConnection();
            }

            return true;
        }

        public bool SaveExistingSamplingMethod(string strShortName, string strDisplayName, string strBaseSampleRate, byte[] byteClusters, string strDescription)
        {
            // Overwrites every column except short_name on the row whose short_name matches, so
            // this method cannot change a short name. A short name with no row updates nothing and
            // still returns true.
            try
            {
                SQLiteCommand command = this.OpenSqliteConnection();

                command.Parameters.Clear();

                command.CommandText = "UPDATE SamplingMethods SET display_name=@display_name, base_sample_rate=@base_sample_rate, clusters=@clusters, description=@description WHERE short_name=@short_name";
                command.Parameters.Add(new SQLiteParameter("@display_name", System.Data.DbType.StringFixedLength, 32));
                command.Parameters.Add(new SQLiteParameter("@base_sample_rate", System.Data.DbType.StringFixedLength, 3));
                command.Parameters.Add(new SQLiteParameter("@clusters", System.Data.DbType.Binary, 32));
                command.Parameters.Add(new SQLiteParameter("@description", System.Data.DbType.StringFixedLength, 128));
                // short_name is declared last because it is the WHERE key. Parameters are bound by
                // name, so this order only mirrors the statement text.
                command.Parameters.Add(new SQLiteParameter("@short_name", System.Data.DbType.StringFixedLength, 4));
                command.Prepare();
                command.Parameters["@display_name"].Value = strDisplayName;
                command.Parameters["@base_sample_rate"].Value = strBaseSampleRate;
                command.Parameters["@clusters"].Value = byteClusters;
                command.Parameters["@description"].Value = strDescription;
                command.Parameters["@short_name"].Value = strShortName;

                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                this.CloseSqliteConnection();
            }

            return true;
        }


        public bool DeleteSamplingMethod(string strShortName)
        {
            bool bSuccess = false;
            // Deletes by short name, with single quotes doubled in the literal. A null name
            // becomes an empty literal, which matches only a row whose short name is empty.
            string sqlQuery = "DELETE FROM SamplingMethods WHERE short_name='" + (strShortName ?? string.Empty).Replace("'", "''") + "'";
            bSuccess = this.SqlQuery(sqlQuery);

            return bSuccess;
        }

        #endregion


        #region Manual Measurements
        public bool AddManualMeasurement(int locationID, decimal measurementValue, DateTime measurementDateTime, int lengthUnitID)
        {
            // Inserts the measurement and then makes it the location's reference through
            // SetDefaultManualMeasurement, which first clears use_to_reference on the location's
            // other rows. As a result, every successful add replaces the previous reference. A -1
            // from the insert means no identity was obtained; the method then returns false and
            // leaves the flags untouched.
            int newMeasurementId = this.InsertManualMeasurement(locationID, measurementValue, measurementDateTime, lengthUnitID);
            if (newMeasurementId != -1)
            {
                this.SetDefaultManualMeasurement(newMeasurementId, locationID);
                return true;
            }
            return false;
        }

        private int InsertManualMeasurement(int locationID, decimal measurementValue, DateTime measurementDateTime, int lengthUnitID)
        {
            // -1 stays the result when a SQLiteException occurs before GetNewIdentity runs, and
            // AddManualMeasurement treats that as failure.
            int newIdentity = -1;
            try
            {
                SQLiteCommand command = this.OpenSqliteConnection();

                command.Parameters.Clear();

                command.CommandText = "INSERT INTO ManualMeasurements(location_id, measurement_value, date_time,length_unit_id) VALUES(@location_id, @measurement_value, @date_time,@length_unit_id)";
                command.Parameters.Add(new SQLiteParameter("@location_id", System.Data.DbType.Int32));
                command.Parameters.Add(new SQLiteParameter("@measurement_value", System.Data.DbType.Decimal));
                // Precision 11 and scale 4 describe a decimal with up to 11 digits, 4 of them
                // after the point, such as 1234567.1234.
                command.Parameters["@measurement_value"].Precision = 11;
                command.Parameters["@measurement_value"].Scale = 4;
                command.Parameters.Add(new SQLiteParameter("@date_time", System.Data.DbType.DateTime));
                command.Parameters.Add(new SQLiteParameter("@length_unit_id", System.Data.DbType.Int32));
                command.Prepare();
                command.Parameters["@location_id"].Value = locationID;
                command.Parameters["@measurement_value"].Value = measurementValue;
                command.Parameters["@date_time"].Value = measurementDateTime;
                command.Parameters["@length_unit_id"].Value = lengthUnitID;
                command.ExecuteNonQuery();
                command.Parameters.Clear();
                
                // GetNewIdentity receives the same command while its connection is still open. The
                // finally block closes the connection only afterwards, so the identity is read on
                // the connection that did the insert.
                newIdentity = this.GetNewIdentity(command);
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                this.CloseSqliteConnection();
            }

            return newIdentity;
        }

        public bool GetManualMeasurement(int locationID, DataTable dataTableManualMeasurements)
        {
            // Returns every measurement for the location that has a value, oldest first. Rows with
            // a NULL measurement_value are skipped here but still counted by
            // GetNumberOfManualMeasurements.
            string sqlQuery = "SELECT date_time, measurement_value, length_unit_id, measurement_id, use_to_reference, approved, location_id " +
                              string.Format("FROM manualmeasurements WHERE location_id={0} AND measurement_value NOT NULL ", locationID) +
                              "ORDER BY date_time";
            return this.SelectQueryDataTable(sqlQuery, dataTableManualMeasurements);
        }

        public bool GetManualMeasurement(int locationID, DateTime datetime, DataTable dataTableManualMeasurement)
        {
            // Matches the timestamp to the second. SQLite's datetime() normalises the stored value
            // to the yyyy-MM-dd HH:mm:ss form, which is compared with the argument formatted the
            // same way, so fractional seconds are ignored. Unlike the overload above, this one
            // also returns rows with a NULL value.
            string sqlQuery = "SELECT date_time, measurement_value, length_unit_id, measurement_id, use_to_reference, approved, location_id " +
                              string.Format("FROM ManualMeasurements WHERE location_id={0} ", locationID) +
                              "AND datetime(date_time) = '" + datetime.ToString("yyyy-MM-dd HH:mm:ss") + "' " ;
            return this.SelectQueryDataTable(sqlQuery, dataTableManualMeasurement);
        }

        public DataTable GetLastManualMeasurement(int locationId)
        {
            // Joins Locations to add the location name, keeps rows for the location that have a
            // value, and sorts newest first with LIMIT 1, so the table holds at most the latest
            // measurement. A location with no measurement that has a value, or one that is absent
            // from Locations, yields no row.
            string sqlQuery = "SELECT ManualMeasurements.date_time, ManualMeasurements.measurement_value, ManualMeasurements.length_unit_id, ManualMeasurements.measurement_id, ManualMeasurements.use_to_reference, ManualMeasurements.location_id, Locations.location, ManualMeasurements.approved FROM manualmeasurements, Locations " +
                                string.Format("WHERE manualmeasurements.location_id = {0} AND ManualMeasurements.measurement_value NOT NULL ", locationId) +
                                "AND Locations.Location_id = manualmeasurements.location_id ORDER BY ManualMeasurements.date_time DESC LIMIT 1";
            return this.SelectQueryDataTable(sqlQuery);
        }

        public DataTable GetDefaultManualMeasurement(int locationId)
        {
            // Uses the same join and columns as GetLastManualMeasurement but filters on
            // use_to_reference = 1 instead of sorting. SetDefaultManualMeasurement clears the flag
            // for the whole location before setting it, so usually at most one row returns, and
            // none if the flagged row has a NULL value.
            string sqlQuery = "SELECT ManualMeasurements.date_time, ManualMeasurements.measurement_value, ManualMeasurements.length_unit_id, ManualMeasurements.measurement_id, Manualmeasurements.use_to_reference, Manualmeasurements.location_id, Locations.location, ManualMeasurements.approved FROM manualmeasurements, Locations " +
                                string.Format("WHERE manualmeasurements.location_id = {0} AND ManualMeasurements.measurement_value NOT NULL ", locationId) +
                                "AND Locations.Location_id = manualmeasurements.location_id AND use_to_reference = 1";
            return this.SelectQueryDataTable(sqlQuery);
        }

        public int GetNumberOfManualMeasurements(int locationId)
        {
            // count(*) counts every row for the location, including rows whose measurement_value
            // is NULL; 0 is the fallback passed to SelectQueryInt32.
            string sqlQuery = string.Format("SELECT count(*) FROM ManualMeasurements WHERE location_id = {0}", locationId);
            int nNumOfManualMeasurements = this.SelectQueryInt32(sqlQuery, 0);
            return nNumOfManualMeasurements;
        }

        public bool UpdateManualMeasurement(int measurementID, decimal measurementValue, DateTime measurementDatetime, int lengthUnitID)
        {
            // Rewrites the value, time and unit of one measurement by its id. location_id and
            // use_to_reference are left unchanged, so an edited reference measurement stays the
            // reference. The method returns true on every path that does not throw.
            try
            {
                SQLiteCommand command = this.OpenSqliteConnection();

                command.Parameters.Clear();

                command.CommandText = "UPDATE ManualMeasurements SET measurement_value=@measurement_value, date_time= @date_time, length_unit_id=@length_unit_id WHERE measurement_id=@measurement_id";
                command.Parameters.Add(new SQLiteParameter("@measurement_value", System.Data.DbType.Decimal));
                command.Parameters["@measurement_value"].Precision = 11;
                command.Parameters["@measurement_value"].Scale = 4;
                command.Parameters.Add(new SQLiteParameter("@date_time", System.Data.DbType.DateTime));
                command.Parameters.Add(new SQLiteParameter("@length_unit_id", System.Data.DbType.Int32));
                command.Parameters.Add(new SQLiteParameter("@measurement_id", System.Data.DbType.Int32));
                command.Prepare();
                command.Parameters["@measurement_value"].Value = measurementValue;
                command.Parameters["@date_time"].Value = measurementDatetime;
                command.Parameters["@length_unit_id"].Value = lengthUnitID;
                command.Parameters["@measurement_id"].Value = measurementID;
                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                this.CloseSqliteConnection();
            }

            return true;
        }

        public bool DeleteManualMeasurement(int measurementID)
        {
           // Nothing here moves the reference flag to another row, so deleting the flagged
           // measurement leaves no flagged row until SetDefaultManualMeasurement is called again.
           return this.SqlQuery(string.Format("DELETE FROM ManualMeasurements WHERE measurement_id = {0}", measurementID));
        }

        public void SetDefaultManualMeasurement(int measurementID, int locationId)
        {
            // First clears the flag on every measurement of the location, then sets it on the
            // given id; the two statements run as separate SqlQuery calls. If measurementID
            // belongs to another location, that location ends up with a second flagged row. If the
            // id does not exist, this location is left with none.
            this.SqlQuery(string.Format("UPDATE ManualMeasurements SET use_to_reference = 0 WHERE location_id = {0}", locationId));
            this.SqlQuery(string.Format("UPDATE ManualMeasurements SET use_to_reference = 1 WHERE measurement_id= {0}", measurementID));
        }

        public int ExistsManualMeasurement(DateTime dateTime, int locationID)
        {
            SQLiteDataReader subReader = null;
            // -1 is returned when no row matches or when a SQLiteException occurs.
            int nMeasurementId = -1;
            try
            {
                SQLiteCommand command = this.OpenSqliteConnection();

                command.Parameters.Clear();

                // Compares date_time for equality with the bound DateTime, unlike the second
                // GetManualMeasurement overload, which compares to the second through datetime().
                // If several rows match, the id read last is returned.
                command.CommandText = "SELECT measurement_id FROM ManualMeasurements WHERE location_id = @location_id and date_time = @date_time";
                command.Parameters.Add(new SQLiteParameter("@location_id", System.Data.DbType.Int32));
                command.Parameters.Add(new SQLiteParameter("@date_time", System.Data.DbType.DateTime));
                command.Prepare();
                command.Parameters["@location_id"].Value = locationID;
                command.Parameters["@date_time"].Value = dateTime;
                subReader = command.ExecuteReader();
                while (subReader.Read())
                {
                    nMeasurementId = subReader.GetInt32(0);
                }

                command.Parameters.Clear();
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                // The reader is closed in the finally block rather than after the loop, so it is
                // released even when ExecuteReader or Read throws; it is closed before the
                // connection.
                if (subReader != null)
                {
                    subReader.Close();
                }
                this.CloseSqliteConnection();
            }

            return nMeasurementId;
        }
        #endregion

       
     

        #region DefaultPlotSettings
        //----------------------------------
        // DefaultPlotSettings
        //----------------------------------

        public bool GetShowThreeDimensionAndShowLegend(out bool show3D, out bool showLegend, out int chartTitleID1, out int chartTitleID2, out int chartTitleID3)
        {
            // These defaults stay in place when Application returns no row or a SQLiteException
            // occurs: 3D and legend on, and title ids 0, 1 and 2.
            show3D = true;
            showLegend = true;
            chartTitleID1 = 0;
            chartTitleID2 = 1;
            chartTitleID3 = 2;

            string strSqlQuery;
            SQLiteDataReader subReader = null;
            try
            {
                SQLiteCommand command = this.OpenSqliteConnection();

                // There is no WHERE clause, so the first row the reader returns supplies the
                // values.
                strSqlQuery = "SELECT show_three_dimension, show_legend, chart_title_id1, chart_title_id2, chart_title_id3 FROM Application";

                command.Parameters.Clear();

                command.CommandText = strSqlQuery;
                command.Prepare();
                subReader = command.ExecuteReader();
                while (subReader.Read())
                {
                    show3D = subReader.GetBoolean(0);
                    showLegend = subReader.GetBoolean(1);
                    chartTitleID1 = subReader.GetInt32(2);
                    chartTitleID2 = subReader.GetInt32(3);
                    chartTitleID3 = subReader.GetInt32(4);
                    // Returning inside the loop stops after the first row. The finally block still
                    // closes the reader and the connection before true is returned; false means
                    // the defaults were kept.
                    return true;
                }
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                if (subReader != null)
                {
                    subReader.Close();
                }
                this.CloseSqliteConnection();
            }
            return false;
        }


        public int GetMaxBaudRateForDataDownload()
        {
            // The read has no WHERE clause; 19200 is the fallback passed to SelectQueryInt32.
            return this.SelectQueryInt32("SELECT baud_rate FROM Application", 19200);
        }

        public bool SetMaxBaudRateForDataDownload(int baudRate)
        {
            // The UPDATE has no WHERE clause, so it writes baud_rate to every Application row.
            string s = string.Format("UPDATE Application SET baud_rate = {0}", baudRate);
            return this.SqlQuery(s);
        }

        public bool GetChartDefatultSettingsByParameterType(int parameterType, out int axisID, out int chartTypeID, out int chartMinMaxUnit,
                                                            out double max, out double min, out int color, out bool autoscale, out bool inverted)
        {
            // These defaults remain when no row has this parameter type or a SQLiteException
            // occurs; in that case the method returns false.
            axisID = 0;
            chartTypeID = 0;
            chartMinMaxUnit = -1;
            max = 0;
            min = 0;
            color = 0;
            autoscale = true;
            inverted = false;

            string strSqlQuery;
            SQLiteDataReader subReader = null;
            try
            {
                SQLiteCommand command = this.OpenSqliteConnection();
                strSqlQuery = "SELECT plot_settings_id, application_id, parameter_type_id, axis_id, chart_type_id, chart_min_max_unit, chart_max, chart_min, chart_series_color, chart_axis_autoscale, chart_axis_inverted FROM ParametersPlotSettings WHERE parameter_type_id=@parameter_type_id";

                command.Parameters.Clear();

                command.CommandText = strSqlQuery;
                command.Parameters.Add(new SQLiteParameter("@parameter_type_id", System.Data.DbType.Int32));
                command.Prepare();
                command.Parameters["@parameter_type_id"].Value = parameterType;
                subReader = command.ExecuteReader();
                while (subReader.Read())
                {
                    axisID = (int)subReader["axis_id"];
                    chartTypeID = (int)subReader["chart_type_id"];
                    chartMinMaxUnit = (int)subReader["chart_min_max_unit"];
                    max = Convert.ToDouble(subReader["chart_max"]);
                    min = Convert.ToDouble(subReader["chart_min"]);
                    color = (int)subReader["chart_series_color"];
                    autoscale = (bool)subReader["chart_axis_autoscale"];
                    inverted = (bool)subReader["chart_axis_inverted"];
                    // Only the first matching row is used; returning here still runs the finally
                    // block.
                    return true;
                }
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                if (subReader != null)
                {
                    subReader.Close();
                }
                this.CloseSqliteConnection();
            }

            return false;
        }
        

        public bool GetDefaultPlotSettings(DataTable dtParameterPlotSettings)
        {
            string strSqlQuery;

            // SELECT * copies every ParametersPlotSettings column, for all parameter types, into
            // the caller's table.
            strSqlQuery = "SELECT * FROM ParametersPlotSettings";
            return this.SelectQueryDataTable(strSqlQuery, dtParameterPlotSettings);
        }

        public bool GetUnitIdFromDefaultPlotSettingsByParameterType(int parameterTypeId, out int unitId)
        {
            // -1 is the fallback passed to SelectQueryInt32, so false covers both a missing row
            // and a stored chart_min_max_unit of -1; unitId is -1 in both cases.
            unitId = this.SelectQueryInt32(string.Format("SELECT chart_min_max_unit FROM ParametersPlotSettings WHERE parameter_type_id={0}", parameterTypeId), -1);
            if (unitId == -1)
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
