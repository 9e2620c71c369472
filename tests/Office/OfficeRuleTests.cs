/*
 * Checks business-layer rules and their error paths against the test database. The rules covered
 * are input checks for monitoring points, sampling rates, thresholds and clusters, unique project
 * names and saved project settings, and the guards on manual measurements. Tests that need data
 * create a project with the shared helpers and load it into ProjectController.Instance before
 * calling the location, measurement and unit controllers. Each result is read back either through
 * a controller or straight from the tables with SQL through Int and Scalar, so both the objects
 * and the stored rows are checked.
 */
using System;
using System.Data;
using System.Linq;
using DiverOffice.BL;
using Xunit;
using static Tests.DB.TestDatabase;
using static Tests.Office.OfficeJobTests;

namespace Tests.Office
{
    /// <summary>The rules and error paths the office jobs rest on.</summary>
    public class OfficeRuleTests
    {
        [Fact]
        public void MonitoringPointInputIsValidated()
        {
            // IsValidLocationName returns a pair of validity and message, and a valid name pairs
            // true with an empty string rather than null.
            Assert.Equal((false, AppStrings.appMsgLocationCannotBeEmpty), LocationController.IsValidLocationName(""));
            Assert.Equal((false, AppStrings.appMsgLocationMustBe20CharsOrLess), LocationController.IsValidLocationName(new string('x', 21)));
            // The invalid-character message is formatted with the offending character in single
            // quotes, here '/'.
            Assert.Equal((false, string.Format(AppStrings.appMsgLocationInvalidCharacter, "'/'")), LocationController.IsValidLocationName("MP/1"));
            // A space inside the name is accepted.
            Assert.Equal((true, ""), LocationController.IsValidLocationName("MP 1"));

            LocationController locations = LocationController.GetInstance();
            // With the first argument true, two non-numeric texts are accepted, so that flag skips
            // the numeric checks made in the lines below.
            Assert.True(locations.ValidateLocationData(true, "x", "y"));
            Assert.False(locations.ValidateLocationData(false, "12.5", "abc"));
            Assert.False(locations.ValidateLocationData(false, "abc", ""));
            // A whitespace-only first value passes next to a number, while non-numeric text in
            // either position fails, as the two lines above show.
            Assert.True(locations.ValidateLocationData(false, " ", "30"));
            // Text carrying a unit such as "1 cm" fails, but an empty value passes.
            Assert.False(locations.ValidateDiverFieldData("1 cm"));
            Assert.True(locations.ValidateDiverFieldData(""));
        }

        [Fact]
        public void OptionsAppliedToAllPointsTakeEachPointsTopOfCasingForTheGravity()
        {
            int projectId = NewProject(Unique("Apply"));
            Assert.True(ProjectController.Instance.LoadProject(projectId));
            LocationController locations = LocationController.GetInstance();
            // The top of casing of 1000 m differs from the AltitudeValue of 0 in the options,
            // which lets the gravity check below tell which height was used.
            Location high = locations.AddNewLocation(new Location("High", false) { TopOfCasing = new ValueUnit(1000, "m") });
            Location baro = locations.AddNewLocation(new Location("Baro", true));
            ApplicationUnitSelections units = ApplicationUnitController.GetInstance().CurrentApplicationUnits;
            var options = new BaroCompensationParameters(-1, projectId)
            {
                BaroLocationID = baro.ID, GravityType = GravityType.CALCULATED, GravityUnit = units.GravityUnit, LatitudeUnit = units.LatitudeUnit,
                LatitudeValue = 52, AltitudeUnit = units.AltitudeUnit, AltitudeValue = 0, AltitudeUseToc = true,
                DensityType = DensityType.STANDARD, DensityUnit = units.DensityUnit
            };
            locations.ApplyBaroCompensationOptionsToAllRegularLocations(options);
            Assert.Equal(baro.ID, Int("SELECT baro_location_id FROM Locations WHERE location_id=" + high.ID));
            // The expected value is GetGravity(52, 1000), which is latitude 52 with the High
            // point's top of casing instead of altitude 0, compared to 5 decimal places.
            Assert.Equal(Formulas.GetGravity(52, 1000), Convert.ToDouble(Scalar("SELECT gravity_value FROM BaroCompensationOption WHERE location_id=" + high.ID)), 5);

            // Options without a barometer (-1) leave the loaded points without one, as the database does.
            options.BaroLocationID = -1;
            // The second call must clear the barometer link that the first call set.
            locations.ApplyBaroCompensationOptionsToAllRegularLocations(options);
            // The loaded Location reports null, not -1, for a point without a barometer.
            Assert.Null(locations.GetLocation(high.ID).BaroLocationID);
        }

        [Fact]
        public void ProjectNamesStayUniqueAndXlsxColumnsAndHubPasswordAreSaved()
        {
            ProjectController projects = ProjectController.Instance;
            string name = Unique("Rules");
            // CreateProject makes the new project the current one, and GetCurrentProjectID then
            // returns its id.
            projects.CreateProject(name);
            int projectId = projects.GetCurrentProjectID();
            // A second project with the same name throws and leaves the current project unchanged.
            Assert.Throws<CustomBLException>(() => projects.CreateProject(name));
            Assert.Equal(projectId, projects.GetCurrentProjectID());
            // Renaming the current project to a name already in use throws too.
            Assert.Throws<CustomBLException>(() => projects.RenameProject(name));

            // Clearing first means the stored string holds only the two columns added below.
            projects.TempProject.ClearXlsxColumns();
            projects.TempProject.AddExportXlsxColumn(XlsxExportColumn.TimeStamp);
            projects.TempProject.AddExportXlsxColumn(XlsxExportColumn.Pressure);
            Assert.True(projects.Save());
            // Columns are stored joined with semicolons, in the order they were added.
            Assert.Equal("TimeStamp;Pressure", (string)Scalar("SELECT xlsx_columns FROM Projects WHERE project_id=" + projectId));

            // The Diver-HUB password is kept protected and read back, also with letters beyond ASCII.
            projects.SaveDiverHubUsernamePassword("hub user", "s3cret");
            Assert.Equal("hub user", (string)Scalar("SELECT diver_hub_username FROM Projects WHERE project_id=" + projectId));
            // The project is reloaded before the password is read, so the check goes through the
            // stored value rather than the one just set in memory.
            Assert.True(projects.LoadProject(projectId));
            Assert.Equal("s3cret", projects.GetDiverHubPassword());
            projects.SaveDiverHubUsernamePassword("hub user", "Grüße-2024");
            Assert.True(projects.LoadProject(projectId));
            Assert.Equal("Grüße-2024", projects.GetDiverHubPassword());

            // Without file name parts the location's name is the file name; characters a file name cannot hold become dashes.
            projects.CurrentProject.FileNameFormatID1 = projects.CurrentProject.FileNameFormatID2 = projects.CurrentProject.FileNameFormatID3 = -1;
            // The serial AB123 does not appear in the name while all three format parts are -1.
            Assert.Equal("Well 7", projects.GetExportFileName("Well 7", "AB123", false));
            // Backslash and slash both become dashes, so Well\7/North gives Well-7-North.
            Assert.Equal("Well-7-North", projects.GetExportFileName("Well\\7/North", "AB123", false));
        }

        [Fact]
        public void ApprovedAndLicensedManualMeasurementsAreGuardedAndTheDefaultMovesOnDelete()
        {
            int locationId = NewLocation(NewProject(Unique("Tape rules")), "MP-R");
            ManualMeasurementController measurements = ManualMeasurementController.GetInstance();
            DateTime day = new DateTime(2024, 4, 1);
            for (int i = 0; i < 3; i++)
            {
                // These are three measurements with values 1, 2 and 3 on consecutive days, all
                // with the time taken from midnight on the first day.
                measurements.SaveAndEditManualMeasurement(new ManualMeasurement { LocationID = locationId, Value = i + 1, Date = day.AddDays(i), Time = day, LengthUnitID = 1 });
            }
            // The default comes out as value 3, the measurement on the latest date.
            ManualMeasurement last = measurements.GetDefaultManualMeasurement(locationId);
            Assert.Equal(3m, last.Value);

            // Making the first-day measurement the default is refused with CustomBLException, and
            // ExistsManualMeasurement supplies the argument for that day.
            Assert.Throws<CustomBLException>(() => measurements.SetDefaultManualMeasurement(measurements.ExistsManualMeasurement(day, locationId), locationId));
            last.Approved = true;
            last.Value = 9;
            // Once a measurement is approved, an edit is refused by returning false rather than by
            // throwing.
            Assert.False(measurements.SaveAndEditManualMeasurement(last));

            // Deleting the default passes the role on: exactly one row keeps use_to_reference=1,
            // and it holds value 2, the latest date that remains.
            Assert.True(measurements.DeleteManualMeasurement(last.MeasurementID, locationId));
            Assert.Equal(1, Int("SELECT COUNT(*) FROM ManualMeasurements WHERE use_to_reference=1 AND location_id=" + locationId));
            Assert.Equal(2m, measurements.GetDefaultManualMeasurement(locationId).Value);
        }

        [Fact]
        public void SamplingRatesThresholdsAndClustersAreValidated()
        {
            SamplingMethodController methods = SamplingMethodController.GetInstance();
            Assert.True(methods.IsValidSampleRate("99", LoggerSampleRateUnit.Minute));
            Assert.False(methods.IsValidSampleRate("0", LoggerSampleRateUnit.Second));
            // At the half-second unit a rate of 1 fails while an empty rate passes.
            Assert.False(methods.IsValidSampleRate("1", LoggerSampleRateUnit.HalfSecond));
            Assert.True(methods.IsValidSampleRate("", LoggerSampleRateUnit.HalfSecond));
            Assert.False(methods.IsValidSamplingUnit(LoggerSampleRateUnit.HalfSecond, true));

            // For an L method, 25 passes while 25.1 and non-numeric text fail.
            Assert.True(methods.IsValidThreshold("L000", "25"));
            Assert.False(methods.IsValidThreshold("L000", "25.1"));
            Assert.False(methods.IsValidThreshold("L000", "x"));
            // A T method accepts any threshold text, even a non-number.
            Assert.True(methods.IsValidThreshold("T   ", "x"));
            // The command keeps the letter and writes the percent without its decimal point, so
            // L000 with 12.5 gives L125, and GetEventBasedPercent turns L125 back into 12.5.
            Assert.Equal("L125", SamplingMethodController.CreateSampleMethodCommand("L000", "12.5"));
            Assert.Equal("12.5", SamplingMethodController.GetEventBasedPercent("L125"));

            // Of ten cluster rows, rows 0 and 2 are filled and row 1 is left as constructed, which
            // leaves a gap between filled rows.
            SamplingMethodClusterCollection clusters = new SamplingMethodClusterCollection(10);
            clusters[0].NumberOfSamples = 40000;
            clusters[0].NumberOfIntervals = 1;
            clusters[2].NumberOfSamples = 8000;
            clusters[2].NumberOfIntervals = 1;
            Assert.True(methods.IsValidClustersSummary(clusters));
            Assert.True(methods.IsValidClustersEveryRow(clusters));
            // With the gap, the summary and per-row checks pass but the all-rows check fails.
            Assert.False(methods.IsValidClustersAllRows(clusters));
            // Giving row 1 one sample without setting its intervals makes both the per-row and the
            // summary checks fail.
            clusters[1].NumberOfSamples = 1;
            Assert.False(methods.IsValidClustersEveryRow(clusters));
            Assert.False(methods.IsValidClustersSummary(clusters));
            Assert.False(methods.DoesMethodExist("LD99"));
        }

        [Fact]
        public void ValuesFollowTheApplicationUnitsAndSurviveTheControllersBeingDisposed()
        {
            int projectId = NewProject(Unique("Units"));
            int locationId = NewLocation(projectId, "MP-U");
            // The measurement of 50 is stored with unit id 2, and the block below reads it back
            // under other application units.
            Db.AddManualMeasurement(locationId, 50m, new DateTime(2024, 5, 1), 2);
            Db.SaveBaroCompensationParameters(locationId, 1, 1, 9.81, 1, 52, 1, 30.48, false, 0, 1000, false);
            WithApplicationUnits(() =>
            {
                Assert.True(ProjectController.Instance.LoadProject(projectId));
                BaroCompensationParameters options = LocationController.GetInstance().GetBaroCompensationParameters(locationId);
                Assert.Equal("ft", options.AltitudeUnit.ExportName);
                // The altitude comes back as 100 with the unit ft, so the options are converted
                // into the application units when they are read.
                Assert.Equal(100.0, options.AltitudeValue, 4);

                // Closing the controllers closes the shared database; the next calls open it again.
                ManualMeasurementController.DisposeInstanceIfExists();
                SamplingMethodController.DisposeInstanceIfExists();
                LocationController.DisposeInstanceIfExists();
                DataTable table = ManualMeasurementController.GetInstance().GetManualMeasurement(locationId);
                // ConvertValuesToApplicationUnits changes the table in place, so the measurement
                // of 50 is expected as 50 / 30.48 afterwards.
                ManualMeasurementController.GetInstance().ConvertValuesToApplicationUnits(table);
                Assert.Equal(50 / 30.48, Convert.ToDouble(table.Rows[0]["measurement_value"]), 6);
                Assert.Equal("MP-U", LocationController.GetInstance().GetLocation(locationId).Name);
                // The fixed method list holds exactly one method in this database.
                Assert.True(SamplingMethodController.GetInstance().LoadMethodList(MethodListCategory.Fixed).Count == 1);

                // No velocity units in the catalogue: a rain parameter has no application unit.
                Assert.Null(ApplicationUnitController.GetInstance().GetUnitByUnitIdParameterType(1, ParameterType.Rain));
            }, 4, 1, 1, 1, 1);
        }
    }
}
