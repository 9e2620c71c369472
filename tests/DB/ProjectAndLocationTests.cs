/*
 * Exercises projects, monitoring points and per-point logger settings through the shared Db. The
 * tests check which saved arguments come back in which columns of the returned DataTables. They
 * also check that deleting a project removes its points, manual measurements, series and quick
 * program settings. The values are read back through GetProject, GetLocationList and the
 * logger-settings lookups. The removals are confirmed by counting rows in the file with Scalar.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DiverOffice.DB;
using Xunit;
using static Tests.DB.TestDatabase;

namespace Tests.DB
{
    public class ProjectAndLocationTests
    {
        [Fact]
        public void ProjectIsSavedUpdatedAndDeletedWithEverythingBelowIt()
        {
            int projectId = NewProject("Project A");
            // Overwrites the name and options set by NewProject; the column checks below show
            // where several of these positional arguments end up.
            Db.SaveExistingProject(projectId, "Project B", "/tmp/b", 2, 1, 0, true, true, false, false, true, true,
                new List<string> { "Date", "Time" }, 5100, 1, "Manual");
            Db.SaveDiverHubUsernamePassword(projectId, "user", new byte[] { 1, 2 });

            DataTable list = new DataTable();
            Db.GetProjectList(list);
            // The list is matched by both id and the new name, so the rename must be visible in
            // GetProjectList as well.
            Assert.Contains(list.Rows.Cast<DataRow>(), r => Convert.ToInt32(r["project_id"]) == projectId && (string)r["project_name"] == "Project B");

            DataTable project = new DataTable();
            Db.GetProject(projectId, project);
            DataRow row = project.Rows[0];
            // The third argument of SaveExistingProject (2) is stored as file_name_format_id1.
            Assert.Equal(2, (int)row[DataDBConsts.strProjectTable_file_name_format_id1]);
            Assert.True((bool)row[DataDBConsts.strProjectTable_export_on_download]);
            Assert.Equal(1, (int)row[DataDBConsts.strProjectTable_export_XLSX]);
            // The column list is stored as one string, with the two entries joined by ";".
            Assert.Equal("Date;Time", (string)row[DataDBConsts.strProjectTable_xlsx_columns]);
            Assert.Equal(5100, (int)row[DataDBConsts.strProjectTable_vertical_reference_datum_id]);
            Assert.Equal("user", (string)row[DataDBConsts.strProjectTable_diver_hub_username]);
            // The hub uid was never set, and it is read back as an empty string rather than
            // DBNull; otherwise the cast to string would fail.
            Assert.Equal("", (string)row[DataDBConsts.strProjectTable_diver_hub_uid]);

            // A point with a logger, a manual measurement, a series and quick program settings
            // gives DeleteProject something to remove at every level below the project.
            int locationId = NewLocation(projectId, "MP1");
            Db.AddLogger(out int loggerId, 19, "PRJ01");
            Db.AddManualMeasurement(locationId, 1.5m, new DateTime(2024, 1, 1), 1);
            Db.AddDataSeriesSettings(out int seriesId, loggerId, locationId, 1, 0, DateTime.Now, DateTime.Now, DateTime.Now,
                "T", "01S", 1, "S", "", "", 0, "cm", 0, "m", true, true, 0, 1, 2);
            Db.SaveQuickProgramSettings(projectId, 1, 1, 1, 1, "T", true, 0, 1000, 1, "");

            Db.DeleteProject(projectId);

            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM Projects WHERE project_id=" + projectId));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM Locations WHERE project_id=" + projectId));
            // Manual measurements are counted by the point's id, since the location rows they
            // belonged to are gone.
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM ManualMeasurements WHERE location_id=" + locationId));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM DataSeries WHERE data_series_id=" + seriesId));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM QuickProgramSettings WHERE project_id=" + projectId));
        }

        [Fact]
        public void MonitoringPointIsAddedListedChangedAndDeleted()
        {
            int projectId = NewProject("Points");
            // The last argument, 0.02, is given here while NewLocation passes null.
            Assert.True(Db.AddLocation(out int locationId, projectId, "MP-A", false, null, 1, 12.5m, 30m, 0.02m));
            Db.UpdateLocationProperty(locationId, false, null, 1, 13m, 31m, 30.5m, true, 0.03m);
            Db.UpdateLocationDiverFieldProperty(locationId, 1, 0.05m, 60, "01M", "T", 2);
            Db.UpdateLocationDiverFieldInstructions("check the cap", locationId);
            // Clears field_action_diver directly in the file, so the next call writes into a NULL
            // column.
            Scalar("UPDATE Locations SET field_action_diver=NULL WHERE location_id=" + locationId);
            Db.UpdateLocationDiverFieldAction("RestartDiver", locationId);

            DataTable list = new DataTable();
            Db.GetLocationList(projectId, list);
            DataRow row = list.Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["location_id"]) == locationId);
            Assert.Equal("MP-A", (string)row["location"]);
            Assert.False((bool)row["is_baro"]);
            Assert.True((bool)row["use_calculated_cable_length"]);
            Assert.Equal(13m, (decimal)row["top_of_casing"]);
            // 0.05 is the value that UpdateLocationDiverFieldProperty passed for this column.
            Assert.Equal(0.05m, (decimal)row["diver_manualmeasurement_difference"]);
            // field_sequence_number is the last argument (2) of UpdateLocationDiverFieldProperty.
            Assert.Equal(2, (int)row["field_sequence_number"]);
            Assert.Equal("RestartDiver", row["field_action_diver"]);
            Assert.Equal("check the cap", row["field_instructions"]);

            // UpdateLocationToBaro sets is_baro, which the three calls above left false.
            Db.UpdateLocationToBaro(locationId);
            Db.GetLocationList(projectId, list);
            Assert.True((bool)list.Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["location_id"]) == locationId)["is_baro"]);

            Assert.True(Db.DeleteLocation(locationId));
            Db.GetLocationList(projectId, list);
            // The project holds only this one point, so after the delete the refilled list has no
            // rows.
            Assert.Empty(list.Rows);
        }

        [Fact]
        public void LoggerSettingsOfAMonitoringPointAreKeptPerLocation()
        {
            int locationId = NewLocation(NewProject("Settings"), "MP-S");
            Db.AddLogger(out int loggerId, 17, "SET01");
            DateTime start = new DateTime(2024, 3, 1, 12, 0, 0);
            // Returns the new settings row's id, which is used below to check that the update
            // changed the same row.
            int settingsId = Db.CreateLocationLoggerSettings(locationId, loggerId, start, "T", "01M", 10, "m", 1000, "cmH2O", 120, "mS/cm",
                "S", "1.02", start, 72000, "Started", 10, 90);
            // Keyed by point and logger: the sample rate becomes "05M" and the last argument
            // (battery left) becomes 80, with no new row added.
            Db.UpdateLocationLoggerSettings(locationId, loggerId, start, "T", "05M", 10, "m", 1000, "cmH2O", 120, "mS/cm",
                "S", "1.03", start, 72000, "Stopped", 20, 80);

            DataTable byLocation = Db.GetLocationLoggerSettingsByLocation(locationId);
            DataRow row = byLocation.Rows[0];
            Assert.Equal(settingsId, Convert.ToInt32(row["location_logger_settings_id"]));
            // The logger type (17) is not passed to the settings calls; it comes from the logger
            // registered by AddLogger.
            Assert.Equal(17, (int)row["logger_type_id"]);
            Assert.Equal("05M", row["sample_rate"]);
            Assert.Equal(1000m, (decimal)row["pressure_range_value"]);
            Assert.Equal(80, (int)row["battery_left"]);
            // Before any download is recorded, the last-download time reads as 1 January 1904.
            Assert.Equal(new DateTime(1904, 1, 1), (DateTime)row["date_time_last_data_download"]);

            Db.UpdateDateTimeLastDataDownload(locationId, start.AddDays(1));
            Assert.Equal(start.AddDays(1), (DateTime)Db.GetLocationLoggerSettingsById(settingsId).Rows[0]["date_time_last_data_download"]);
            // Looks the settings up by the logger's serial number instead of by the point or the
            // row id.
            Assert.Equal(1000m, (decimal)Db.GetRangeFromDiverSettingsWithSerialNumber("SET01").Rows[0]["pressure_range_value"]);
        }
    }
}
