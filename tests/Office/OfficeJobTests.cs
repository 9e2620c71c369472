/*
 * Runs the business-layer controllers (application, units, language, project, location, manual
 * measurement, sampling method) against the test database and checks the rows they write with SQL
 * through Scalar. Most controllers are single instances; DisposeInstanceIfExists forces the next
 * GetInstance or Instance to read its state from the database again, which proves a change was
 * saved. Settings shared by every test, such as application units and language, are saved first
 * and put back in finally blocks. Unique gives names that cannot match rows from other runs.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DiverOffice.BL;
using Xunit;
using static Tests.DB.TestDatabase;

namespace Tests.Office
{
    /// <summary>The office jobs of the business layer, each from its public entry point on the test database (tests/App.config).</summary>
    public class OfficeJobTests
    {
        /// <summary>
        /// Adds a space and six hex digits of a new GUID, for example "Office 3f9a1c"; the "N"
        /// format has no dashes.
        /// </summary>
        internal static string Unique(string name)
        {
            return name + " " + Guid.NewGuid().ToString("N").Substring(0, 6);
        }

        /// <summary>
        /// Convert.ToInt32 accepts whatever integer type the database returns; a DBNull result
        /// throws InvalidCastException.
        /// </summary>
        internal static int Int(string sql)
        {
            return Convert.ToInt32(Scalar(sql));
        }

        /// <summary>Runs a job with the given application units (ids of length, pressure, temperature, conductivity, altitude),
        /// then puts back the units the database held.</summary>
        internal static void WithApplicationUnits(Action job, params int[] ids)
        {
            // Dropping the instance first makes the saved units the ones in the database, not a
            // cached copy.
            ApplicationUnitController.DisposeInstanceIfExists();
            ApplicationUnitSelections held = ApplicationUnitController.GetInstance().CurrentApplicationUnits;
            // Kept in the parameter order of SaveApplicationUnits; ids needs at least five entries
            // for the same reason.
            int[] saved = { held.LengthUnit.UnitID, held.DiverPressureUnit.UnitID, held.TemperatureUnit.UnitID,
                            held.ConductivityUnit.UnitID, held.AltitudeUnit.UnitID };
            try
            {
                ApplicationUnitController.GetInstance().SaveApplicationUnits(ids[0], ids[1], ids[2], ids[3], ids[4]);
                job();
            }
            finally
            {
                // GetInstance is called again because the job may have disposed the instance it
                // started with.
                ApplicationUnitController.GetInstance().SaveApplicationUnits(saved[0], saved[1], saved[2], saved[3], saved[4]);
            }
        }

        [Fact]
        public async Task BusinessLayerStartsOnTheDatabaseAndReadsTheUpdateAndWelcomePages()
        {
            ApplicationController app = ApplicationController.GetInstance();
            // Writes the running version and a last project id, to be read back by a fresh
            // controller.
            app.UpdateApplicationVersionInDatabase();
            int projectId = NewProject(Unique("Start"));
            app.UpdateLastProjectID(projectId);

            // The controller closes the shared database when it goes; the next one opens it again.
            ApplicationController.DisposeInstanceIfExists();
            app = ApplicationController.GetInstance();
            Assert.Equal(projectId, app.GetLastProjectID());
            // The database holds the version string the controller reports.
            Assert.Equal(app.VersionNumber, (string)Scalar("SELECT application_version FROM Application"));
            Assert.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ApplicationController.GetApplicationDataPath());

            using (LocalPages pages = new LocalPages(
                "/update.xml", "<Updates><Update Version=\"9.1.2\" Url=\"http://127.0.0.1/setup.exe\" /></Updates>",
                "/welcome.xml", "<root xmlns=\"DiverOffice\"><date>2024-05-01</date><title>News</title><url>\thttp://127.0.0.1/news.html\r\n</url></root>"))
            {
                // The version and address come from the Update element's attributes.
                Assert.Equal(new Version(9, 1, 2), await ApplicationController.GetLatestVersion(pages.Url + "update.xml"));
                Assert.Equal(new Uri("http://127.0.0.1/setup.exe"), await ApplicationController.GetDownloadUrl(pages.Url + "update.xml"));

                (string url, DateTime date) = await new WelcomeTo().GetWelcomeToUrl(pages.Url + "welcome.xml");
                // The tab and line break around the url element's text are removed.
                Assert.Equal("http://127.0.0.1/news.html", url);
                Assert.Equal(new DateTime(2024, 5, 1), date);

                // No update information: the running version and no download address.
                Assert.Equal(Version.Parse(app.VersionNumber), await ApplicationController.GetLatestVersion(pages.Url + "none.xml"));
                Assert.Null(await ApplicationController.GetDownloadUrl(pages.Url + "none.xml"));
            }
        }

        [Fact]
        public void UnitsAndLanguageAreChosenAndSaved()
        {
            // All five units are set to id 1 for the run and restored afterwards.
            WithApplicationUnits(() =>
            {
                ApplicationUnitController units = ApplicationUnitController.GetInstance();
                DataTable lengths = units.LengthUnits.AllUnits;
                // Ids follow this order, so id 4 is ft and row 3 shows the feet display text.
                Assert.Equal(new[] { "m", "cm", "mm", "ft", "in" }, lengths.Rows.Cast<DataRow>().Select(r => (string)r["export_name"]));
                Assert.Equal(AppStrings.appUnitsLengthFeet, lengths.Rows[3][units.LengthUnits.DisplayMemberInDataTable]);
                Assert.Equal("µS/cm", units.GetUnitByUnitIdParameterType(2, ParameterType.Conductivity).ExportName);

                // The same five ids count as changed before the save and as unchanged after it.
                Assert.True(units.AreApplicationUnitsChanged(4, 3, 2, 2, 1));
                units.SaveApplicationUnits(4, 3, 2, 2, 1);
                Assert.False(units.AreApplicationUnitsChanged(4, 3, 2, 2, 1));
                Assert.Equal(4, Int("SELECT length_unit_id FROM Application"));
                Assert.Equal(2, Int("SELECT temperature_unit_id FROM Application"));

                // A new controller reads the choice back; the conversions follow it.
                ApplicationUnitController.DisposeInstanceIfExists();
                ApplicationUnitSelections current = ApplicationUnitController.GetInstance().CurrentApplicationUnits;
                // Ids 4, 3, 2, 2, 1 read back as ft, m, °F, µS/cm and m.
                Assert.Equal(new[] { "ft", "m", "°F", "µS/cm", "m" }, new[] { current.LengthUnit.ExportName, current.DiverPressureUnit.ExportName,
                    current.TemperatureUnit.ExportName, current.ConductivityUnit.ExportName, current.AltitudeUnit.ExportName });
                // 304.8 cm = 3.048 m = 10 ft, now that length is shown in feet.
                Assert.Equal(10.0, UnitConvertWrapper.ConvertValueUnitToApplicationUnit(304.8, "cm", ParameterType.Length).Value, 6);
            }, 1, 1, 1, 1, 1);

            // The language is saved here and put back in the finally block, as NULL if it was
            // unset.
            object language = Scalar("SELECT language_id FROM Application");
            LanguageController languages = LanguageController.GetInstance();
            languages.LoadLanguageList();
            Assert.Contains(languages.GetAllLanguages, l => l.Extension == "zh-CHS");
            try
            {
                // Choosing Deutsch stores id 3, and its extension is de.
                Assert.True(languages.UpdateCurrentLanguage(languages.GetLanguage("Deutsch").Id));
                Assert.Equal(3, Int("SELECT language_id FROM Application"));
                Assert.Equal("de", languages.GetCurrentLanguage().Extension);
            }
            finally
            {
                Scalar("UPDATE Application SET language_id=" + (language is DBNull ? "NULL" : language.ToString()));
            }
        }

        [Fact]
        public void ProjectIsCreatedRenamedSavedAndDeletedWithItsPointsAndSeries()
        {
            // This controller is reached through Instance, not GetInstance.
            ProjectController projects = ProjectController.Instance;
            string name = Unique("Office");
            Assert.True(projects.CreateProject(name));
            int projectId = projects.GetCurrentProjectID();
            Assert.True(projectId > 0);
            Assert.Equal(name, (string)Scalar("SELECT project_name FROM Projects WHERE project_id=" + projectId));

            string newName = Unique("Renamed");
            // Both the rename call and the edit of TempProject set the new name; Save writes
            // TempProject.
            Assert.True(projects.RenameProject(newName));
            projects.TempProject.ProjectName = newName;
            projects.TempProject.ProjectTimeType = ProjectTimeType.UTC;
            projects.TempProject.ExportCSV = true;
            projects.TempProject.FileNameFormatID2 = 2;
            projects.TempProject.FileNameFormatID3 = 3;
            Assert.True(projects.Save());
            Assert.Equal(newName, (string)Scalar("SELECT project_name FROM Projects WHERE project_id=" + projectId));
            // The export flag is stored as 1.
            Assert.Equal(1, Int("SELECT export_CSV FROM Projects WHERE project_id=" + projectId));

            // A new controller loads the project by name, so everything checked next comes from
            // the database.
            ProjectController.DisposeInstanceIfExists();
            projects = ProjectController.Instance;
            Assert.True(projects.LoadProject(newName));
            Assert.Equal(projectId, projects.GetCurrentProjectID());
            Assert.Equal(ProjectTimeType.UTC, projects.CurrentProject.ProjectTimeType);
            // In UTC project time the offset is 0, and project time is within five seconds of
            // UtcNow.
            Assert.Equal(0, projects.GetUtcOffsetFromProjectTime());
            Assert.True(Math.Abs((projects.GetProjectTime() - DateTime.UtcNow).TotalSeconds) < 5);
            // The slash in the point name becomes a dash; point, serial and the compensated suffix
            // are joined with underscores.
            Assert.Equal("MP-1_AB123_" + AppStrings.appBuildLogCompensated, projects.GetExportFileName("MP/1", "AB123", true));
            Assert.Equal(projects.CurrentProject.ProjectFolder + System.IO.Path.DirectorySeparatorChar, projects.GetExportFolderName());

            // A point, a logger and a data series are added so that the delete must remove rows in
            // three tables.
            int locationId = NewLocation(projectId, "MP1");
            Db.AddLogger(out int loggerId, 19, "PRJ02");
            Db.AddDataSeriesSettings(out int seriesId, loggerId, locationId, 1, 0, DateTime.Now, DateTime.Now, DateTime.Now,
                "T", "01S", 1, "S", "", "", 0, "cm", 0, "m", true, true, 0, 1, 2);
            Assert.True(projects.LoadProject(projectId));
            // The worker is never started, so DeleteProject runs on this thread and is done before
            // the counts are checked; progress reporting is on because
            // BackgroundWorker.ReportProgress throws without it.
            using (BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true })
            {
                projects.DeleteProject(projectId, worker);
            }

            Assert.Equal(0, Int("SELECT COUNT(*) FROM Projects WHERE project_id=" + projectId));
            Assert.Equal(0, Int("SELECT COUNT(*) FROM Locations WHERE location_id=" + locationId));
            Assert.Equal(0, Int("SELECT COUNT(*) FROM DataSeries WHERE data_series_id=" + seriesId));
            Assert.False(projects.ProjectNameUsed(newName));
        }

        [Fact]
        public void MonitoringPointsAndTheirBaroCompensationOptionsAreKept()
        {
            WithApplicationUnits(() =>
            {
                int projectId = NewProject(Unique("Points"));
                Assert.True(ProjectController.Instance.LoadProject(projectId));
                LocationController locations = LocationController.GetInstance();
                ApplicationUnitSelections units = ApplicationUnitController.GetInstance().CurrentApplicationUnits;

                // The second constructor argument marks a barometer point, as the is_baro checks
                // further down show.
                Location baro = locations.AddNewLocation(new Location("Baro 1", true));
                BaroCompensationParameters defaults = new BaroCompensationParameters(-1, projectId)
                {
                    BaroLocationID = baro.ID, GravityType = GravityType.CALCULATED, GravityUnit = units.GravityUnit, GravityValue = 9.81,
                    LatitudeUnit = units.LatitudeUnit, LatitudeValue = 52, AltitudeUnit = units.AltitudeUnit, AltitudeValue = 0, AltitudeUseToc = true,
                    DensityType = DensityType.CONSTANT, DensityUnit = units.DensityUnit, DensityValue = 1001
                };
                // The defaults are stored per project and read back with their barometer.
                Assert.True(locations.SaveDefaultBaroCompensationOptions(defaults));
                Assert.Equal(baro.ID, locations.GetDefaultBaroCompensationOptions(projectId).BaroLocationID);

                // A new regular point takes the project's default options and barometer.
                Location well = new Location("Well 1", false) { TopOfCasing = new ValueUnit(12.5, "m"), CableLength = new ValueUnit(30, "m") };
                well = locations.AddNewLocation(well);
                Assert.Equal(baro.ID, Int("SELECT baro_location_id FROM Locations WHERE location_id=" + well.ID));
                Assert.Equal(DensityType.CONSTANT, locations.GetBaroCompensationParameters(well.ID).DensityType);

                // The altitude follows the top of casing when the options say so.
                well.TopOfCasing = new ValueUnit(14, "m");
                locations.ModifyLocation(well);
                Assert.Equal(14.0, Convert.ToDouble(Scalar("SELECT top_of_casing FROM Locations WHERE location_id=" + well.ID)));
                // With AltitudeUseToc set, the new top of casing also becomes the altitude in the
                // compensation options.
                Assert.Equal(14.0, locations.GetBaroCompensationParameters(well.ID).AltitudeValue, 6);

                well.DiverFieldMaxManualMeasurementAndDiverDifference = new ValueUnit(0.05, "m");
                well.DiverFieldSampleRate = "01M";
                locations.ModifyDiverFieldSettingsLocation(well);
                locations.ModifyDiverFieldAction("InstallNewDiver", well.ID);
                locations.ModifyDiverFieldInstructions("check the cap", well.ID);
                DataTable sequence = new DataTable();
                // The controller fills the table with the project's points; the numbers are
                // rewritten in it and saved back.
                locations.GetListOfLocationSequenceNumbers(projectId, sequence);
                foreach (DataRow row in sequence.Rows)
                {
                    // Well 1 gets 1 and every other point gets 2.
                    row["field_sequence_number"] = Convert.ToInt32(row["location_id"]) == well.ID ? 1 : 2;
                }
                locations.UpdateDiverFieldSequenceNumber(sequence);
                // The four fields are joined with || in SQL so one query checks them all.
                Assert.Equal("01M|InstallNewDiver|check the cap|1", (string)Scalar("SELECT field_sample_rate || '|' || field_action_diver || '|' || " +
                    "field_instructions || '|' || field_sequence_number FROM Locations WHERE location_id=" + well.ID));

                Db.AddLogger(out int loggerId, 19, "LOC01");
                LocationLoggerSettings settings = new LocationLoggerSettings { LocationId = well.ID, LoggerId = loggerId, SampleMethod = "T", SampleRate = "01M",
                    PressureRangeValue = 1000, PressureRangeUnit = "cmH2O", FirmwareVersion = "1.23", Status = LoggerStatus.Started, Capacity = 72000 };
                // The saved settings come back with the sample rate they were given.
                Assert.Equal("01M", locations.UpdateLocationLoggerSettings(settings, DateTime.Now).SampleRate);
                Assert.Equal(LoggerStatus.Started, locations.GetLocation(well.ID).LoggerSettings.Status);

                baro = locations.GetLocation(baro.ID);
                baro.IsBaro = false;
                // Turning the barometer into a regular point clears the baro reference of the
                // wells that used it, to null in the object and DBNull in the row.
                locations.ModifyLocationFromBaroToRegular(baro);
                Assert.Equal(0, Int("SELECT is_baro FROM Locations WHERE location_id=" + baro.ID));
                Assert.Null(locations.GetLocation(well.ID).BaroLocationID);
                Assert.Equal(DBNull.Value, Scalar("SELECT baro_location_id FROM Locations WHERE location_id=" + well.ID));
                // The point can be turned back into a barometer.
                locations.ModifyLocationFromRegularToBaro(locations.GetLocation(baro.ID));
                Assert.Equal(1, Int("SELECT is_baro FROM Locations WHERE location_id=" + baro.ID));

                Assert.True(locations.DeleteLocation(well.ID));
                Assert.Equal(0, Int("SELECT COUNT(*) FROM Locations WHERE location_id=" + well.ID));
                // After the delete the name is free again.
                Assert.False(locations.DoesLocationNameExist("Well 1"));
            }, 1, 1, 1, 1, 1);
        }

        [Fact]
        public void ManualMeasurementsAreSavedChangedDefaultedAndDeleted()
        {
            WithApplicationUnits(() =>
            {
                int projectId = NewProject(Unique("Tape"));
                int locationId = NewLocation(projectId, "MP-T");
                ManualMeasurementController measurements = ManualMeasurementController.GetInstance();

                DateTime first = new DateTime(2024, 2, 1, 9, 30, 0);
                // Length unit 1 is m and 2 is cm, so these are 1.25 m and 2.5 cm on two days.
                Assert.True(measurements.SaveAndEditManualMeasurement(new ManualMeasurement { LocationID = locationId, Value = 1.25m, Date = first, Time = first, LengthUnitID = 1 }));
                Assert.True(measurements.SaveAndEditManualMeasurement(new ManualMeasurement { LocationID = locationId, Value = 2.5m, Date = first.AddDays(1), Time = first, LengthUnitID = 2 }));
                Assert.Equal(2, measurements.GetNumberOfManualMeasurements(locationId));

                // Without the licence the last measurement is the default.
                ManualMeasurement last = measurements.GetDefaultManualMeasurement(locationId);
                // The default is the later measurement, the 2.5 one.
                Assert.Equal(2.5m, last.Value);
                last.Value = 3.75m;
                // Saving an object that already has a MeasurementID updates its row rather than
                // adding one, so the id found by date stays the same.
                Assert.True(measurements.SaveAndEditManualMeasurement(last));
                // The stored value stays in its own unit, cm; only the table conversion below
                // changes it.
                Assert.Equal(3.75, Convert.ToDouble(Scalar("SELECT measurement_value FROM ManualMeasurements WHERE measurement_id=" + last.MeasurementID)));
                Assert.Equal(last.MeasurementID, measurements.ExistsManualMeasurement(first.AddDays(1), locationId));

                // Values in the application's length unit (m): 3.75 cm → 0.0375 m.
                DataTable table = measurements.GetManualMeasurement(locationId);
                measurements.ConvertValuesToApplicationUnits(table);
                // Sorted by date: 1.25 m stays 1.25, and 3.75 cm becomes 0.0375.
                Assert.Equal(new[] { 1.25, 0.0375 }, table.Rows.Cast<DataRow>().OrderBy(r => (DateTime)r["date_time"]).Select(r => Math.Round(Convert.ToDouble(r["measurement_value"]), 6)));

                int firstId = measurements.ExistsManualMeasurement(first, locationId);
                // After one of the two is deleted, the point still has a measurement.
                Assert.True(measurements.DeleteManualMeasurement(firstId, locationId));
                Assert.Equal(0, Int("SELECT COUNT(*) FROM ManualMeasurements WHERE measurement_id=" + firstId));
                Assert.True(measurements.HasManualMeasurement(locationId));
            }, 1, 1, 1, 1, 1);
        }

        [Fact]
        public void SamplingMethodsAreListedAndUserMethodsKept()
        {
            SamplingMethodController methods = SamplingMethodController.GetInstance();
            DataView all = methods.LoadMethodList(MethodListCategory.All);
            // There are at least 11 methods, whatever other runs have added.
            Assert.True(all.Count >= 11);
            // Short names are padded to four characters.
            Assert.Equal(AppStrings.appSamplingMethodFixed, methods.GetSamplingMethodDisplayName("T   "));
            // The licence is never granted: no averaging, event based or pumping test for this type.
            Assert.Equal(new[] { "T   ", "TR  " }, methods.LoadMethodList(MethodListCategory.TD21).Cast<DataRowView>().Select(r => (string)r["short_name"]).OrderBy(s => s));

            methods.SetTempMethodEmpty();
            methods.TempMethod.DisplayName = "Pumping test 1";
            // Five seconds is encoded as S05, as the stored row shows below.
            methods.TempMethod.BaseSampleRate = SamplingMethod.GenerateSampleRateCommandString("5", LoggerSampleRateUnit.Second);
            // One cluster of 48000 samples in 2 intervals.
            methods.TempMethod.MethodClusters[0].NumberOfSamples = 48000;
            methods.TempMethod.MethodClusters[0].NumberOfIntervals = 2;
            Assert.True(methods.IsValidClustersSummary(methods.TempMethod.MethodClusters));
            Assert.True(methods.CanCreateNewMethod());
            // SaveMethod gives the new method a short name starting with LD.
            methods.SaveMethod();
            string shortName = methods.TempMethod.ShortName;
            Assert.StartsWith("LD", shortName);
            Assert.Equal("Pumping test 1|S05", (string)Scalar("SELECT display_name || '|' || base_sample_rate FROM SamplingMethods WHERE short_name='" + shortName + "'"));
            // The cluster blob starts with 48000 as two bytes, high first (0xBB80), followed by
            // the interval count 2.
            Assert.Equal(new byte[] { 0xBB, 0x80, 2 }, ((byte[])Scalar("SELECT clusters FROM SamplingMethods WHERE short_name='" + shortName + "'")).Take(3));

            methods.SetTempMethodByShortName(shortName);
            Assert.Equal("Pumping test 1", methods.TempMethod.DisplayName);
            methods.TempMethod.Description = "step test";
            // Changing the description marks the method as modified, and the second SaveMethod
            // updates the same row.
            Assert.True(methods.IsTempMethodModified());
            methods.SaveMethod();
            Assert.Equal("step test", (string)Scalar("SELECT description FROM SamplingMethods WHERE short_name='" + shortName + "'"));
            // The saved method appears in the NewTDEditor list.
            Assert.Contains(methods.LoadMethodList(MethodListCategory.NewTDEditor).Cast<DataRowView>(), r => (string)r["short_name"] == shortName);

            // The delete removes the method's row.
            Assert.True(methods.DeleteSamplingMethod(shortName));
            Assert.Equal(0, Int("SELECT COUNT(*) FROM SamplingMethods WHERE short_name='" + shortName + "'"));
        }
    }
}
