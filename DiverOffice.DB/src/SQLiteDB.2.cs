/*
 * Reads and updates rows of the Locations, DataSeries and DataPoints tables in a SQLite database,
 * and clears baro links in DefaultBaroCompensationOption. Most methods repeat one sequence:
 * OpenSqliteConnection hands back a command, leftover parameters are cleared, the SQL and its
 * parameters are set and the statement runs. A SQLiteException goes to ShowErrors, and
 * CloseSqliteConnection runs in finally. Shorter statements go through the SqlQuery,
 * SelectQueryDataTable and SelectQueryInt32 helpers instead. Errors are reported through
 * ShowErrors rather than rethrown, so void methods return normally after a failed statement;
 * DeleteLocation throws on purpose. Of these methods, only UpdateDataPointsTable begins a
 * transaction.
 */
using NLog;
using System;
using System.Data;
using System.Data.SQLite;
using System.Data.SqlServerCe;

namespace DiverOffice.DB
{
    public partial class SQLiteDB : IDataDB
    {
        #region Parameters and Casing and CasingAttachment

        /// <summary>
        /// Rewrites every setting column of one location at once, so callers must pass the current
        /// values of fields they do not mean to change; each null argument is stored as SQL NULL.
        /// The id is appended to the SQL text rather than bound as a parameter.
        /// </summary>
        public void UpdateLocationProperty(int locatonID, bool isBaro, int? baroLocationID, int? lengthUnitID, decimal? topOfCasing,
            decimal? cableLength, decimal? calculatedCableLength, bool useCalculatedCableLength, decimal? diverManualmeasurementDifference)
        {
            try
            {
                // Open connection.
                SQLiteCommand sqliteCommand = OpenSqliteConnection();

                // Clear any parameters added previously.
                sqliteCommand.Parameters.Clear();

                // Create command for updating location's is_baro, baro_location_id, length_unit_id and top_of_casing properties.
                // Note that the ID of the location must be postfixed to the end of the CommandText string below.
                sqliteCommand.CommandText = "UPDATE Locations SET is_baro=@is_baro, baro_location_id=@baro_location_id, length_unit_id=@length_unit_id, " +
                                            "top_of_casing=@top_of_casing, cable_length=@cable_length, calculated_cable_length=@calculated_cable_length, " +
                                            "use_calculated_cable_length=@use_calculated_cable_length, Diver_manualmeasurement_difference=@Diver_manualmeasurement_difference, " +
                                            "is_reference=@is_reference, water_level_reference_control_limit=@water_level_reference_control_limit " +
                                            "WHERE location_id=" + locatonID.ToString();

                // Create [TRANSACTION] here if multiple locations are going to be updated.
                // Transaction is omitted for now because there's only one location that's going to be updated here.

                // Prepare parameters for the update command.
                sqliteCommand.Parameters.Add(new SQLiteParameter("@is_baro", DbType.Boolean));
                // All ten parameters named in CommandText are declared before Prepare, and each
                // receives its value only afterwards.
                sqliteCommand.Parameters.Add(new SQLiteParameter("@baro_location_id", DbType.Int32));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@length_unit_id", DbType.Int32));

                sqliteCommand.Parameters.Add(new SQLiteParameter("@top_of_casing", DbType.Decimal));
                // Precision 10 and scale 4 declare up to ten digits with four after the point, for
                // example 123456.7890. Every Decimal parameter in this file uses the same pair.
                sqliteCommand.Parameters["@top_of_casing"].Precision = 10;
                sqliteCommand.Parameters["@top_of_casing"].Scale = 4;

                sqliteCommand.Parameters.Add(new SQLiteParameter("@cable_length", DbType.Decimal));
                sqliteCommand.Parameters["@cable_length"].Precision = 10;
                sqliteCommand.Parameters["@cable_length"].Scale = 4;

                sqliteCommand.Parameters.Add(new SQLiteParameter("@calculated_cable_length", DbType.Decimal));
                sqliteCommand.Parameters["@calculated_cable_length"].Precision = 10;
                sqliteCommand.Parameters["@calculated_cable_length"].Scale = 4;

                sqliteCommand.Parameters.Add(new SQLiteParameter("@use_calculated_cable_length", DbType.Boolean));

                sqliteCommand.Parameters.Add(new SQLiteParameter("@Diver_manualmeasurement_difference", DbType.Decimal));
                sqliteCommand.Parameters["@Diver_manualmeasurement_difference"].Precision = 10;
                sqliteCommand.Parameters["@Diver_manualmeasurement_difference"].Scale = 4;
                sqliteCommand.Parameters.Add(new SQLiteParameter("@is_reference", DbType.Boolean));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@water_level_reference_control_limit", DbType.Int32));

                // Optimize the command before executing.
                sqliteCommand.Prepare();

                sqliteCommand.Parameters["@is_baro"].Value = isBaro;

                if (baroLocationID != null)
                {
                    sqliteCommand.Parameters["@baro_location_id"].Value = baroLocationID.Value;
                }
                else
                {
                    //not a baro location
                    sqliteCommand.Parameters["@baro_location_id"].Value = DBNull.Value;
                }

                // If lengthUnitID is set, assign it, otherwise set the value to DBNull.
                if (lengthUnitID != null)
                {
                    sqliteCommand.Parameters["@length_unit_id"].Value = lengthUnitID;
                }
                else
                {
                    // Explicitly nulled.
                    sqliteCommand.Parameters["@length_unit_id"].Value = DBNull.Value;
                }

                // Top of Casing and cable_length are null while creating a new Location.
                if (topOfCasing != null)
                {
                    sqliteCommand.Parameters["@top_of_casing"].Value = topOfCasing;
                }
                else
                {
                    sqliteCommand.Parameters["@top_of_casing"].Value = DBNull.Value;
                }

                // cable_length follows the same rule as top_of_casing: a missing value is stored
                // as SQL NULL, never as 0.
                if (cableLength != null)
                {
                    sqliteCommand.Parameters["@cable_length"].Value = cableLength;
                }
                else
                {
                    sqliteCommand.Parameters["@cable_length"].Value = DBNull.Value;
                }

                // The flag is set from the argument first so that the else branch below can
                // override it. Reversing these steps would let a true flag survive with no
                // calculated length.
                sqliteCommand.Parameters["@use_calculated_cable_length"].Value = useCalculatedCableLength;
                if (calculatedCableLength != null)
                {
                    sqliteCommand.Parameters["@calculated_cable_length"].Value = calculatedCableLength;
                }
                else
                {
                    sqliteCommand.Parameters["@calculated_cable_length"].Value = DBNull.Value;
                    // Example: useCalculatedCableLength true with calculatedCableLength null
                    // stores NULL and false, so a row never asks for a calculated cable length it
                    // does not have.
                    sqliteCommand.Parameters["@use_calculated_cable_length"].Value = false;
                }

                if (diverManualmeasurementDifference != null)
                {
                    // This fills the same column that UpdateLocationDiverFieldProperty writes as
                    // diver_manualmeasurement_difference. SQLite column names ignore case, so
                    // whichever method runs later sets the stored value.
                    sqliteCommand.Parameters["@Diver_manualmeasurement_difference"].Value = diverManualmeasurementDifference;
                }
                else
                {
                    sqliteCommand.Parameters["@Diver_manualmeasurement_difference"].Value = DBNull.Value;
                }

                // Reference settings are always reset here.
                sqliteCommand.Parameters["@is_reference"].Value = false;
                // Both reference columns are overwritten on every call, so saving a reference
                // location through this method turns is_reference off and sets the limit to 0.
                sqliteCommand.Parameters["@water_level_reference_control_limit"].Value = 0;

                // Execute UPDATE command.
                sqliteCommand.ExecuteNonQuery();

                // Clear any parameters used.
                sqliteCommand.Parameters.Clear();
            }
            catch (SQLiteException ex)
            {
                // Only SQLiteException is caught, and after ShowErrors the method returns
                // normally. Any other exception still passes through finally to the caller.
                ShowErrors(ex);
            }
            finally
            {
                // Close the Connection.
                CloseSqliteConnection();
            }
        }

        #endregion

        #region Parameters and LocationsSettings

        /// <summary>
        /// Writes the field settings of one location, binding the id as a parameter and mapping
        /// each null numeric argument to SQL NULL. Values are assigned as each parameter is added,
        /// with no Prepare step. The parameters stay on the command until the next call's Clear
        /// removes them.
        /// </summary>
        public void UpdateLocationDiverFieldProperty(int locationID, int? diverFieldLengthUnitID, decimal? max_manual_measurement_and_diver_difference, double? max_project_time_and_diver_time_difference,
                                          string sample_rate, string sample_mode, int? sequence_number)
        {
            try
            {
                // Open connection.
                SQLiteCommand sqliteCommand = OpenSqliteConnection();

                // Clear any parameters added previously.
                sqliteCommand.Parameters.Clear();

                // Create command for updating location's field properties.
                sqliteCommand.CommandText = "UPDATE Locations SET field_length_unit_id=@field_length_unit_id, " +
                                            "diver_manualmeasurement_difference=@max_manual_measurement_and_diver_difference, " +
                                            "field_max_project_time_and_diver_time_difference=@max_project_time_and_diver_time_difference, " +
                                            "field_sample_rate=@sample_rate, field_sample_mode=@sample_mode, " +
                                            "field_sequence_number=@sequence_number " +
                                            "WHERE location_id=@location_id";

                // Create [TRANSACTION] here if multiple locations are going to be updated.
                // Transaction is omitted for now because there's only one location that's going to be updated here.

                // Prepare parameters for the update command.
                sqliteCommand.Parameters.Add(new SQLiteParameter("@location_id", DbType.Int32));
                sqliteCommand.Parameters["@location_id"].Value = locationID;

                sqliteCommand.Parameters.Add(new SQLiteParameter("@field_length_unit_id", DbType.Int32));
                if (diverFieldLengthUnitID != null)
                {
                    sqliteCommand.Parameters["@field_length_unit_id"].Value = diverFieldLengthUnitID;
                }
                else
                {
                    // Explicitly nulled.
                    sqliteCommand.Parameters["@field_length_unit_id"].Value = DBNull.Value;
                }

                // This value is stored in diver_manualmeasurement_difference, not in a field_
                // column.
                sqliteCommand.Parameters.Add(new SQLiteParameter("@max_manual_measurement_and_diver_difference", DbType.Decimal));
                sqliteCommand.Parameters["@max_manual_measurement_and_diver_difference"].Precision = 10;
                sqliteCommand.Parameters["@max_manual_measurement_and_diver_difference"].Scale = 4;
                if (max_manual_measurement_and_diver_difference != null)
                {
                    sqliteCommand.Parameters["@max_manual_measurement_and_diver_difference"].Value = max_manual_measurement_and_diver_difference;
                }
                else
                {
                    // Explicitly nulled.
                    sqliteCommand.Parameters["@max_manual_measurement_and_diver_difference"].Value = DBNull.Value;
                }

                // The double argument is sent through a parameter declared as Decimal, with the
                // same precision and scale as the length columns.
                sqliteCommand.Parameters.Add(new SQLiteParameter("@max_project_time_and_diver_time_difference", DbType.Decimal));
                sqliteCommand.Parameters["@max_project_time_and_diver_time_difference"].Precision = 10;
                sqliteCommand.Parameters["@max_project_time_and_diver_time_difference"].Scale = 4;
                if (max_project_time_and_diver_time_difference != null)
                {
                    sqliteCommand.Parameters["@max_project_time_and_diver_time_difference"].Value = max_project_time_and_diver_time_difference;
                }
                else
                {
                    // Explicitly nulled.
                    sqliteCommand.Parameters["@max_project_time_and_diver_time_difference"].Value = DBNull.Value;
                }
                
                // Sample rate and mode are declared as fixed-length strings of 3 and 4 characters.
                // Unlike the numeric fields, they are assigned as given, with no null-to-DBNull
                // mapping.
                sqliteCommand.Parameters.Add(new SQLiteParameter("@sample_rate", DbType.StringFixedLength, 3));
                sqliteCommand.Parameters["@sample_rate"].Value = sample_rate;

                sqliteCommand.Parameters.Add(new SQLiteParameter("@sample_mode", DbType.StringFixedLength, 4));
                sqliteCommand.Parameters["@sample_mode"].Value = sample_mode;

                sqliteCommand.Parameters.Add(new SQLiteParameter("@sequence_number", DbType.Int32));
                if (sequence_number != null)
                {
                    sqliteCommand.Parameters["@sequence_number"].Value = sequence_number;
                }
                else
                {
                    // Explicitly nulled.
                    sqliteCommand.Parameters["@sequence_number"].Value = DBNull.Value;
                }

                // Execute UPDATE command.
                sqliteCommand.ExecuteNonQuery();
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                // Close the Connection.
                CloseSqliteConnection();
            }
        }

        /// <summary>
        /// The IS NOT test compares NULL as a value, so the row changes only when the action really
        /// differs. Example: a stored action A with argument A matches nothing and keeps status and
        /// completion. Argument B, or A over a NULL action, sets the action, clears
        /// field_action_diver_status and sets field_action_diver_completed to '0'.
        /// </summary>
        public void UpdateLocationDiverFieldAction(string diverAction, int location_id)
        {
            try
            {
                // Open connection.
                SQLiteCommand sqliteCommand = OpenSqliteConnection();

                // Clear any parameters added previously.
                sqliteCommand.Parameters.Clear();

                // Create command for updating location's field action and resetting its status.
                sqliteCommand.CommandText = "UPDATE Locations SET field_action_diver=@field_action_diver, field_action_diver_status=NULL, " +
                                            "field_action_diver_completed='0' WHERE location_id=@location_id AND field_action_diver IS NOT @field_action_diver";

                // Prepare parameters for the update command.
                sqliteCommand.Parameters.Add(new SQLiteParameter("@field_action_diver", DbType.String));
                // One parameter supplies both the new value and the comparison in the WHERE
                // clause.
                sqliteCommand.Parameters["@field_action_diver"].Value = diverAction;

                sqliteCommand.Parameters.Add(new SQLiteParameter("@location_id", DbType.Int32));
                sqliteCommand.Parameters["@location_id"].Value = location_id;

                // Execute UPDATE command.
                sqliteCommand.ExecuteNonQuery();
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                // Close the Connection.
                CloseSqliteConnection();
            }
        }

        /// <summary>
        /// Stores the instructions text as given for one location and leaves every other column of
        /// the row alone.
        /// </summary>
        public void UpdateLocationDiverFieldInstructions(string instructions, int location_id)
        {
            try
            {
                // Open connection.
                SQLiteCommand sqliteCommand = OpenSqliteConnection();

                // Clear any parameters added previously.
                sqliteCommand.Parameters.Clear();

                // Create command for updating location's field instructions.
                sqliteCommand.CommandText = "UPDATE Locations SET field_instructions=@instructions WHERE location_id=@location_id";

                // Prepare parameters for the update command.
                sqliteCommand.Parameters.Add(new SQLiteParameter("@instructions", DbType.String));
                sqliteCommand.Parameters["@instructions"].Value = instructions;

                sqliteCommand.Parameters.Add(new SQLiteParameter("@location_id", DbType.Int32));
                sqliteCommand.Parameters["@location_id"].Value = location_id;

                // Execute UPDATE command.
                sqliteCommand.ExecuteNonQuery();
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                // Close the Connection.
                CloseSqliteConnection();
            }
        }

        /// <summary>
        /// Fills the caller's DataTable with location_id and field_sequence_number for one project,
        /// ordered by sequence number. SQLite sorts NULL before any number in ascending order, so
        /// locations without a sequence come first.
        /// </summary>
        public void GetListOfLocationSequenceNumbers(int projectID, DataTable locationsSequenceNumbers)
        {
            try
            {
                // Open connection.
                SQLiteCommand sqliteCommand = OpenSqliteConnection();

                // Clear any parameters added previously.
                sqliteCommand.Parameters.Clear();

                // Create command for selecting the sequence numbers of the project's locations.
                sqliteCommand.CommandText = "SELECT location_id, field_sequence_number " +
                                            string.Format("FROM Locations WHERE project_id = {0} ORDER BY field_sequence_number", projectID);

                // The adapter wraps the command just built, so Fill runs that SELECT. Because the
                // table is cleared before Fill, a failing Fill leaves the caller an empty table
                // rather than the old rows.
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqliteCommand);

                // First clear the DataTable for blank values.
                locationsSequenceNumbers.Clear();

                // Fill the DataTable with location sequence numbers.
                adapter.Fill(locationsSequenceNumbers);

                // Dispose adapter.
                adapter.Dispose();
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                // Close the Connection.
                CloseSqliteConnection();
            }
        }

        /// <summary>
        /// A null sequence_number is handed to the parameter as null itself, not as DBNull.Value as
        /// in UpdateLocationDiverFieldProperty.
        /// </summary>
        public void UpdateDiverFieldSequenceNumber(int? sequence_number, int location_id)
        {
            try
            {
                // Open connection.
                SQLiteCommand sqliteCommand = OpenSqliteConnection();

                // Clear any parameters added previously.
                sqliteCommand.Parameters.Clear();

                // Create command for updating location's field sequence number.
                sqliteCommand.CommandText = "UPDATE Locations SET field_sequence_number=@sequence_number WHERE location_id=@location_id";

                // Prepare parameters for the update command.
                sqliteCommand.Parameters.Add(new SQLiteParameter("@sequence_number", DbType.Int32));
                sqliteCommand.Parameters["@sequence_number"].Value = sequence_number;

                sqliteCommand.Parameters.Add(new SQLiteParameter("@location_id", DbType.Int32));
                sqliteCommand.Parameters["@location_id"].Value = location_id;

                // Execute UPDATE command.
                sqliteCommand.ExecuteNonQuery();
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                // Close the Connection.
                CloseSqliteConnection();
            }
        }
        #endregion

        #region Update Locations

        /// <summary>
        /// Marks the location as a baro and clears its baro_location_id in one statement; the
        /// result is whatever SqlQuery reports for that statement.
        /// </summary>
        public bool UpdateLocationToBaro(int locationID)
        {
            return SqlQuery(string.Format("UPDATE Locations SET is_baro='1', baro_location_id=NULL WHERE location_id={0}", locationID));
        }

        /// <summary>
        /// Removes every reference to locationID as a baro, first from other locations and then
        /// from the default baro compensation option. Both statements always run, because their
        /// results are stored before the &amp;&amp; is evaluated. They run separately, so if the
        /// second fails the first change stays and false is returned.
        /// </summary>
        public bool UpdateLocationBaroLocationIDToNull(int locationID)
        {
            // Table names are written in lower case here. SQLite matches table names without
            // regard to case, so these are the same tables used elsewhere.
            bool result1 = SqlQuery(string.Format("UPDATE locations SET baro_location_id=NULL WHERE baro_location_id={0}", locationID));

            bool result2 = SqlQuery(string.Format("UPDATE defaultbarocompensationoption SET barolocation_id=NULL WHERE barolocation_id={0}", locationID));

            return result1 && result2;
        }

        /// <summary>
        /// Runs only the second statement of UpdateLocationBaroLocationIDToNull and leaves
        /// Locations rows untouched.
        /// </summary>
        public bool RemoveBaroLocationIdFromDefaultBaroCompOption(int locationID)
        {
            return SqlQuery(string.Format("UPDATE DefaultBaroCompensationOption SET barolocation_id=NULL WHERE barolocation_id={0}", locationID));
        }

        public void GetLocationList(int projectID, DataTable locationList)
        {
            // This column list is what callers of GetLocationList receive; rows are sorted by
            // location name. The project id is formatted into the text before the query and table
            // go to SelectQueryDataTable.
            string queryCommand = "SELECT location_id, location, baro_location_id, length_unit_id, is_baro, top_of_casing, cable_length, " +
                                  "calculated_cable_length, use_calculated_cable_length, Diver_manualmeasurement_difference, field_sequence_number, field_sample_rate, " +
                                  "field_sample_mode, field_action_diver, field_length_unit_id, field_max_project_time_and_diver_time_difference, " +
                                  "field_instructions, field_notes " +
            string.Format("FROM Locations WHERE project_id = {0} ORDER BY location", projectID);

            SelectQueryDataTable(queryCommand, locationList);
        }

        #region DeleteLocation

        /// <summary>
        /// Check whether the selected Location is used by the Casing Table.
        /// </summary>
        /// <param name="locationId">Location-id.</param>
        /// <returns>True or False.</returns>
        private bool CheckLocationConstrainWithCasing(int locationId)
        {
            // Starts as true and turns false only when a Casing table exists and holds at least
            // one row for this location, so a database without that table always allows the
            // delete.
            bool proceedFurther = true;

            // First check whether the casing table exists. The query returns 1 if the casing table exists, otherwise it returns 0.
            if (SelectQueryInt32("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = 'Casing'", -999) > 0)
            {
                if (SelectQueryInt32(string.Format("SELECT COUNT(*) FROM Casing WHERE Location_id = {0}", locationId), -999) > 0)
                    proceedFurther = false;
            }

            return proceedFurther;
        }


        public bool DeleteLocation(int locationID)
        {
            // The constraint check runs before anything is deleted. A ConstraintException from
            // System.Data reaches the caller instead of a false result.
            if (!CheckLocationConstrainWithCasing(locationID))
                throw new ConstraintException();

            // The text holds three statements: journaling is switched off for the delete, then set
            // to DELETE mode, whatever mode the database used before the call.
            return SqlQuery(string.Format("PRAGMA JOURNAL_MODE=OFF; DELETE FROM Locations WHERE location_id={0}; PRAGMA JOURNAL_MODE=DELETE;", locationID));
        }
        #endregion

        /// <summary>
        /// Rewrites only the location name of one row. A null name is stored as an empty string, so
        /// this method never writes NULL to the column.
        /// </summary>
        public void UpdateLocationNameFontCase(int locationId, string loggerLocationName)
        {
            try
            {
                // Open connection.
                SQLiteCommand sqliteCommand = OpenSqliteConnection();

                // Clear any parameters added previously.
                sqliteCommand.Parameters.Clear();

                // Create location name update query.
                sqliteCommand.CommandText = "UPDATE Locations SET location=@location WHERE location_id=@location_id";

                sqliteCommand.Parameters.Add(new SQLiteParameter("@location", DbType.String));
                sqliteCommand.Parameters["@location"].Value = loggerLocationName ?? string.Empty;

                sqliteCommand.Parameters.Add(new SQLiteParameter("@location_id", DbType.Int32));
                sqliteCommand.Parameters["@location_id"].Value = locationId;

                // Execute UPDATE command.
                sqliteCommand.ExecuteNonQuery();

                // Clear parameters added.
                sqliteCommand.Parameters.Clear();
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                // Close the Connection.
                CloseSqliteConnection();
            }
        }

        /// <summary>
        /// Updates the LogLink location as a Baro for given LogLink regular Location.
        /// </summary>
        /// <param name="locationId">Logger Location ID.</param>
        /// <param name="baroLocationId">Selected Baro Location ID.</param>
        /// <returns>True or False.</returns>
        public bool UpdateBaroLocationForRegularLocation(int locationId, int? baroLocationId)
        {
            // Turns true only after ExecuteNonQuery returns, whether or not a row matched
            // locationId, and stays false when a SQLiteException is caught.
            bool result = false;

            try
            {
                // Open connection.
                SQLiteCommand sqliteCommand = OpenSqliteConnection();

                // Clear any parameters added previously.
                sqliteCommand.Parameters.Clear();

                // Create location update query.
                sqliteCommand.CommandText = "UPDATE Locations SET baro_location_id=@baro_location_id WHERE location_id=@location_id";

                // Prepare parameters.
                sqliteCommand.Parameters.Add(new SQLiteParameter("@baro_location_id", DbType.Int32));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@location_id", DbType.Int32));

                // Optimize the command before executing.
                sqliteCommand.Prepare();
                if (baroLocationId != null)
                {
                    // A value of -1 is stored as SQL NULL, and any other value is stored as the
                    // baro id. When baroLocationId is null, no value is assigned to
                    // @baro_location_id at all.
                    if (baroLocationId != -1)
                    {
                        sqliteCommand.Parameters["@baro_location_id"].Value = baroLocationId.Value;
                    }
                    else
                    {
                        sqliteCommand.Parameters["@baro_location_id"].Value = DBNull.Value;
                    }
                }

                sqliteCommand.Parameters["@location_id"].Value = locationId;

                sqliteCommand.ExecuteNonQuery();

                // Clear parameters used.
                sqliteCommand.Parameters.Clear();

                result = true;
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                // Close the Connection
                CloseSqliteConnection();
            }

            return result;
        }
        #endregion

        #region Update DataSeries

        /// <summary>
        /// Sets both time bounds of one data series in a single UPDATE. The id is formatted into
        /// the SQL, while the two DateTime values are bound as parameters.
        /// </summary>
        public void UpdateDataSeriesStartAndEndTime(int nDataSeriesID, DateTime startDateTime, DateTime endDateTime)
        {
            try
            {
                // Open connection.
                SQLiteCommand sqliteCommand = OpenSqliteConnection();

                // Clear any parameters added previously.
                sqliteCommand.Parameters.Clear();

                // Create DataSeries update query.
                sqliteCommand.CommandText = string.Format("UPDATE DataSeries SET start_time=@start_time, end_time=@end_time WHERE data_series_id={0}", nDataSeriesID);

                // Prepare parameters for the update statement.
                sqliteCommand.Parameters.Add(new SQLiteParameter("@start_time", DbType.DateTime));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@end_time", DbType.DateTime));

                // Optimize the command before executing.
                sqliteCommand.Prepare();

                sqliteCommand.Parameters["@start_time"].Value = startDateTime;
                sqliteCommand.Parameters["@end_time"].Value = endDateTime;

                sqliteCommand.ExecuteNonQuery();

                // Clear parameters used.
                sqliteCommand.Parameters.Clear();
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                // Close the Connection
                CloseSqliteConnection();
            }
        }

        /// <summary>
        /// Writes only compensation_status_id; the status code is stored as passed, with no lookup
        /// against other tables here.
        /// </summary>
        public void UpdateDataSeriesCompensationStatus(int nDataSeriesID, int compensationStatus)
        {
            try
            {
                // Open connection.
                SQLiteCommand sqliteCommand = OpenSqliteConnection();

                // Clear any parameters added previously.
                sqliteCommand.Parameters.Clear();

                // Create DataSeries update query.
                sqliteCommand.CommandText = string.Format("UPDATE DataSeries SET compensation_status_id=@compensation_status_id WHERE data_series_id={0}", nDataSeriesID);

                // Prepare parameters for the update statement.
                sqliteCommand.Parameters.Add(new SQLiteParameter("@compensation_status_id", DbType.Int32));

                // Optimize the command before executing.
                sqliteCommand.Prepare();

                sqliteCommand.Parameters["@compensation_status_id"].Value = compensationStatus;

                sqliteCommand.ExecuteNonQuery();

                // Clear parameters used.
                sqliteCommand.Parameters.Clear();
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                // Close the Connection
                CloseSqliteConnection();
            }
        }

        /// <summary>
        /// nBlobLength serves twice: as the declared size of the binary parameter and as the value
        /// stored in data_length. Callers must therefore pass the byte count that belongs with
        /// byteBlob.
        /// </summary>
        public void UpdateDataSeriesInBlob(int nDataSeriesID, byte[] byteBlob, int nBlobLength)
        {
            try
            {
                // Open connection.
                SQLiteCommand sqliteCommand = OpenSqliteConnection();

                // Clear any parameters added previously.
                sqliteCommand.Parameters.Clear();

                // Create DataSeries update query.
                sqliteCommand.CommandText = string.Format("UPDATE DataSeries SET logger_data=@logger_data, data_length=@data_length WHERE data_series_id={0}", nDataSeriesID);

                // Prepare parameters for the update statement.
                sqliteCommand.Parameters.Add(new SQLiteParameter("@logger_data", DbType.Binary, nBlobLength));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@data_length", DbType.Int32));

                // Optimize the command before executing.
                sqliteCommand.Prepare();

                sqliteCommand.Parameters["@logger_data"].Value = byteBlob;
                sqliteCommand.Parameters["@data_length"].Value = nBlobLength;

                sqliteCommand.ExecuteNonQuery();

                // Clear parameters used.
                sqliteCommand.Parameters.Clear();
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                // Close the Connection
                CloseSqliteConnection();
            }
        }

        /// <summary>
        /// data_length becomes the number of rows in dataPoints, and then those rows are upserted.
        /// The two steps are separate calls, each bracketed by its own open and close, so a failure
        /// in the second leaves the new length in place.
        /// </summary>
        public void UpdateDataSeriesInDataPoints(int nDataSeriesID, DataTable dataPoints)
        {
            UpdateDataSeriesTable(nDataSeriesID, dataPoints.Rows.Count);
            UpdateDataPointsTable(nDataSeriesID, dataPoints);
        }

        /// <summary>
        /// Here data_length comes from totalNumberOfDataPoints rather than dataPoints.Rows.Count,
        /// so the table passed in may hold fewer rows than the length recorded for the series.
        /// </summary>
        public void UpdateDataSeriesInDataPoints(int nDataSeriesID, DataTable dataPoints, int totalNumberOfDataPoints, int compensationStatusID, int compensationType, int baroLocationID)
        {
            UpdateDataSeriesTable(nDataSeriesID, totalNumberOfDataPoints, compensationStatusID, compensationType, baroLocationID);
            UpdateDataPointsTable(nDataSeriesID, dataPoints);
        }

        /// <summary>
        /// Sets length, compensation status, compensation type and baro id of one series together.
        /// baroLocationID is an int written as given, so this overload cannot store SQL NULL in
        /// that column.
        /// </summary>
        private void UpdateDataSeriesTable(int nDataSeriesID, int numberOfDataPoints, int compensationStatusID, int compensationType, int baroLocationID)
        {
            try
            {
                // Open connection.
                SQLiteCommand sqliteCommand = OpenSqliteConnection();

                // Clear any parameters added previously.
                sqliteCommand.Parameters.Clear();

                // Create DataSeries update query.
                sqliteCommand.CommandText = "UPDATE DataSeries SET data_length=@data_length, compensation_status_id=@compensation_status_id, compensation_type=@compensation_type, baro_location_id=@baro_location_id " +
                                            string.Format("WHERE data_series_id={0}", nDataSeriesID);

                // Prepare parameters for the update statement.
                sqliteCommand.Parameters.Add(new SQLiteParameter("@compensation_status_id", DbType.Int32));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@compensation_type", DbType.Int32));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@data_length", DbType.Int32));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@baro_location_id", DbType.Int32));

                // Optimize the command before executing.
                sqliteCommand.Prepare();

                sqliteCommand.Parameters["@compensation_status_id"].Value = compensationStatusID;
                sqliteCommand.Parameters["@compensation_type"].Value = compensationType;
                // data_length takes the count passed in; it is not recounted from the DataPoints
                // rows in the database.
                sqliteCommand.Parameters["@data_length"].Value = numberOfDataPoints;
                sqliteCommand.Parameters["@baro_location_id"].Value = baroLocationID;

                sqliteCommand.ExecuteNonQuery();

                // Clear parameters used.
                sqliteCommand.Parameters.Clear();
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                // Close the Connection
                CloseSqliteConnection();
            }
        }

        /// <summary>
        /// Changes only data_length and leaves the compensation and baro columns as they were.
        /// </summary>
        private void UpdateDataSeriesTable(int nDataSeriesID, int numberOfDataPoints)
        {
            try
            {
                // Open connection.
                SQLiteCommand sqliteCommand = OpenSqliteConnection();

                // Clear any parameters added previously.
                sqliteCommand.Parameters.Clear();

                // Create DataSeries update query.
                sqliteCommand.CommandText = string.Format("UPDATE DataSeries SET data_length=@data_length WHERE data_series_id={0}", nDataSeriesID);

                // Prepare parameters for the update statement.
                sqliteCommand.Parameters.Add(new SQLiteParameter("@data_length", DbType.Int32));

                // Optimize the command before executing.
                sqliteCommand.Prepare();

                sqliteCommand.Parameters["@data_length"].Value = numberOfDataPoints;

                sqliteCommand.ExecuteNonQuery();

                // Clear parameters used.
                sqliteCommand.Parameters.Clear();
            }
            catch (SQLiteException ex)
            {
                ShowErrors(ex);
            }
            finally
            {
                // Close the Connection
                CloseSqliteConnection();
            }
        }

        /// <summary>
        /// Upserts every row of dataPoints into DataPoints under nDataSeriesID. INSERT OR REPLACE
        /// deletes and reinserts any existing row that collides on a unique or primary key, so
        /// rerunning with the same rows rewrites them instead of failing.
        /// </summary>
        private void UpdateDataPointsTable(int nDataSeriesID, DataTable dataPoints)
        {
            try
            {
                // Open connection.
                SQLiteCommand sqliteCommand = OpenSqliteConnection();

                // The column list fixes which DataPoints fields are written. A replaced row is
                // inserted anew, so any column not listed here takes its default rather than
                // keeping its old value.
                sqliteCommand.CommandText = "INSERT OR REPLACE INTO DataPoints(ts_data_point_id, parameter_id, data_series_id, parameter_value, parameter_time, is_deleted, is_resampled, is_qaqcd,  comments, comments_for_approve, correction_value, serialnumber) " +
                                            "VALUES (@ts_data_point_id, @parameter_id, @data_series_id, @parameter_value, @parameter_time, @is_deleted, @is_resampled, @is_qaqcd, @comments, @comments_for_approve, @correction_value, @serialnumber);";

                // Prepare SQL Statements for Insert statements.
                sqliteCommand.Parameters.Add(new SQLiteParameter("@ts_data_point_id", SqlDbType.BigInt));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@parameter_id", SqlDbType.Int));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@data_series_id", SqlDbType.Int));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@parameter_value", DbType.Double));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@parameter_time", DbType.DateTime));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@is_deleted", SqlDbType.Bit));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@is_resampled", SqlDbType.Bit));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@is_qaqcd", SqlDbType.Bit));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@comments", DbType.StringFixedLength));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@comments_for_approve", DbType.StringFixedLength));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@correction_value", DbType.Double));
                sqliteCommand.Parameters.Add(new SQLiteParameter("@serialnumber", DbType.StringFixedLength));

                // Optimize the command before executing.
                sqliteCommand.Prepare();

                // Create a new SQLite transaction, if there wasn't one created already.
                SQLiteTransaction sqliteTransaction = null;
                // When m_transactionInProgress is false, all inserts of this call are grouped in a
                // local transaction on m_sqliteConnection. When it is true, no transaction is
                // started here, and the command keeps whatever Transaction it already has.
                if (m_transactionInProgress == false)
                {
                    sqliteTransaction = m_sqliteConnection.BeginTransaction();
                    sqliteCommand.Transaction = sqliteTransaction;
                }

                // Loop the rows and add them to the database.
                foreach (DataRow dataPointRow in dataPoints.Rows)
                {
                    // Each row must carry the columns TSDataPoint_id, parameterID, recordValue,
                    // recordTime, isDeleted, isResampled, isQAQCd, comments, commentsForApprove,
                    // correctionFactor and serialNumber. A missing column makes the DataRow
                    // indexer throw, which is not a SQLiteException and so leaves the method.
                    sqliteCommand.Parameters["@ts_data_point_id"].Value = dataPointRow["TSDataPoint_id"];
                    sqliteCommand.Parameters["@parameter_id"].Value = dataPointRow["parameterID"];
                    // The series id comes from the argument for every row, so all rows are saved
                    // under nDataSeriesID whatever series they came from.
                    sqliteCommand.Parameters["@data_series_id"].Value = nDataSeriesID;
                    sqliteCommand.Parameters["@parameter_value"].Value = dataPointRow["recordValue"];
                    sqliteCommand.Parameters["@parameter_time"].Value = dataPointRow["recordTime"];
                    sqliteCommand.Parameters["@is_deleted"].Value = dataPointRow["isDeleted"];
                    sqliteCommand.Parameters["@is_resampled"].Value = dataPointRow["isResampled"];
                    sqliteCommand.Parameters["@is_qaqcd"].Value = dataPointRow["isQAQCd"];
                    sqliteCommand.Parameters["@comments"].Value = dataPointRow["comments"];
                    sqliteCommand.Parameters["@comments_for_approve"].Value = dataPointRow["commentsForApprove"];
                    sqliteCommand.Parameters["@correction_value"].Value = dataPointRow["correctionFactor"];
                    sqliteCommand.Parameters["@serialnumber"].Value = dataPointRow["serialNumber"];

                    // Execute INSERT OR REPLACE INTO command.
                    sqliteCommand.ExecuteNonQuery();
                }

                // Only a transaction begun in this method is committed here. With an empty table,
                // it commits a transaction that holds no inserts.
                if (sqliteTransaction != null)
                {
                    // Commit the transaction containing save points.
                    // This should save all the data added with the
                    // INSERT OR REPLACE INTO commands.
                    sqliteTransaction.Commit();
                }
            }
            catch (SQLiteException ex)
            {
                // A SQLiteException thrown inside the loop skips the Commit above, so the rows of
                // a local transaction are not committed.
                ShowErrors(ex);
            }
            finally
            {
                // Close the Connection
                CloseSqliteConnection();
            }
        }
        #endregion
    }
}
