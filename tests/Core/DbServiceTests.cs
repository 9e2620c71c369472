/*
 * Runs the field client's data service end to end against the test database. Each test first makes
 * a project and its points through the office business logic, using the CoreDatabase helpers. It
 * then opens a new IDbService, runs the client's jobs through it and checks the results both
 * through the service and with raw SQL via Scalar. Every SaveDownload reloads the point, adds
 * field work with a 120.5 measurement and saves it together with the series, so each download also
 * rewrites the point's open manual measurement. Tests that change the shared Application row save
 * the old values first and put them back in finally blocks, because other tests read that row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using DiverField.Core.Domain;
using DiverField.Core.Services;
using DiverOffice.BL;
using Xunit;
using static Tests.Core.CoreDatabase;
using DataSeries = DiverField.Core.Domain.DataSeries;
using Location = DiverField.Core.Domain.Location;
using LocationLoggerSettings = DiverField.Core.Domain.LocationLoggerSettings;
using Logger = DiverField.Core.Domain.Logger;
using ParameterType = DiverOffice.BL.ParameterType;
using Project = DiverField.Core.Domain.Project;

namespace Tests.Core
{
    /// <summary>The field client's data jobs through DbService, as its view models call them.</summary>
    public class DbServiceTests
    {
        /// <summary>
        /// Every time in these tests is an offset in minutes from this one start, so the assertions
        /// can compare exact DateTime values.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2024, 5, 6, 8, 0, 0);

        /// <summary>
        /// NewProject makes each project the last used one, so the project made second should be
        /// the selected one.
        /// </summary>
        [Fact]
        public async Task ProjectsMarkTheLastUsedOneAndSettingsFollowTheApplicationRow()
        {
            int first = NewProject("Core first");
            int last = NewProject("Core last");
            // The service is opened after the projects are made, so its repositories find the
            // database file the data layer has already written.
            IDbService db = NewDbService();

            IList<Project> projects = await db.GetAllProjects();
            Assert.False(projects.Single(p => p.Id == first).IsSelectedProject);
            Assert.True(projects.Single(p => p.Id == last).IsSelectedProject);

            // Units and language chosen in the office program: not the first rows of their tables.
            string language = Scalar("SELECT language_id FROM Application");
            // The ids come in the order length, pressure, temperature, conductivity, altitude. The
            // export names asserted below are the ones these ids carry in the test database; the
            // ids replaced here are kept for the finally block.
            int[] saved = SetApplicationUnits(2, 3, 2, 2, 1);
            try
            {
                // The language is changed through the business logic as well, and the Language
                // assertion expects the code that id 2 carries.
                LanguageController.GetInstance().UpdateCurrentLanguage(2);

                ApplicationSettings settings = await db.GetApplicationSettings();

                Assert.Equal("cm", settings.LengthUnitExportName);
                Assert.Equal("m", settings.PressureUnitExportName);
                Assert.Equal("°F", settings.TemperatureUnitExportName);
                Assert.Equal("µS/cm", settings.ConductivityUnitExportName);
                Assert.Equal("nl", settings.Language);
                // The parameter types should come back with both their ids and their names, not
                // ids alone.
                Assert.Contains(settings.ParameterTypes, t => t.Id == (int)ParameterType.BaroPressure && t.ParameterTypeName == "BaroPressure");
                Assert.NotEmpty(settings.ParametersPlotSettings);
            }
            finally
            {
                // The units are restored even when an assertion fails, because other tests depend
                // on the application units.
                SetApplicationUnits(saved);
                // Scalar turns a NULL column into an empty string, so an empty result is written
                // back as NULL instead of an empty value.
                Tests.DB.TestDatabase.Scalar("UPDATE Application SET language_id=" + (language == "" ? "NULL" : language));
            }
        }

        [Fact]
        public async Task PointsOfAProjectAndOnePointLoadedInFull()
        {
            int projectId = NewProject("Core points");
            int wellId = NewLocation("WELL-A");
            int otherId = NewLocation("WELL-B");
            IDbService db = NewDbService();
            // Only WELL-A gets a download, so the list below can compare a point with an open
            // measurement and series against one that has neither.
            await SaveDownload(db, wellId, Download(Start, 10, "AB123"), "AB123");

            IList<Location> points = await db.GetAllLocationsByProjectId(projectId);
            Assert.Equal(new[] { "WELL-A", "WELL-B" }, points.Select(p => p.Name).OrderBy(n => n));
            Location well = points.Single(p => p.Id == wellId);
            // Saving gives the open measurement a database id, and its real-time clock record
            // should point back to that id.
            Assert.True(well.LastManualMeasurement.Id > 0);
            Assert.Equal(well.LastManualMeasurement.Id, well.LastManualMeasurement.RealTimeTime.ManualMeasurementId);
            Assert.NotNull(well.LastDataSeries);
            Location other = points.Single(p => p.Id == otherId);
            // A point with no open measurement still comes back with a measurement object, but its
            // id is 0; its series is null instead.
            Assert.Equal(0, other.LastManualMeasurement.Id);
            Assert.Null(other.LastDataSeries);

            Location full = await db.GetLocationDetails(wellId);

            Assert.Equal("AB123", full.Logger.SerialNumber);
            // The point's logger settings should refer to the logger row that was saved from the
            // download's serial number.
            Assert.Equal(full.Logger.Id, full.LocationLoggerSettings.LoggerId);
            Assert.Equal(120.5, full.LastManualMeasurement.MeasurementValue);
            // These are the barometric and pressure values that WithFieldWork sets; they are
            // sorted because the test does not fix the order in which they load.
            Assert.Equal(new[] { 1000f, 1500f }, full.LastManualMeasurement.RealTimeDataPoints.Select(p => p.ParameterValue.Value).OrderBy(v => v));
            Assert.Equal("AB123", full.LastManualMeasurement.RealTimeTime.Serialnumber);
            Assert.Equal(Start, full.LastDataSeries.StartTime);
            Assert.Equal("AB123.DAT", full.LastDataSeries.DataFile.DatFilename);
            // The pressure unit is checked only for its ending, so it holds whichever H2O unit the
            // application is set to.
            Assert.EndsWith("H2O", full.PressureUnit);
        }

        [Fact]
        public async Task FieldWorkAndDownloadsAreSavedAndASecondDownloadReplacesTheSeriesInManualMode()
        {
            NewProject("Core manual");
            int wellId = NewLocation("WELL-M");
            IDbService db = NewDbService();

            // Field work without a download, twice: the open measurement, its real-time values, logger settings and logger.
            await db.SaveLocation(WithFieldWork(await db.GetLocationDetails(wellId), 98.25, Start, "AB111"), false);
            // The second save overwrites the open measurement instead of adding one. That leaves
            // one measurement holding 97.75 and 2 real-time points, not 4.
            await db.SaveLocation(WithFieldWork(await db.GetLocationDetails(wellId), 97.75, Start.AddMinutes(5), "AB111"), false);

            Assert.Equal("97.75", Scalar($"SELECT measurement_value FROM ManualMeasurements WHERE location_id={wellId}"));
            // Saved field work should mark the measurement as the one to reference.
            Assert.Equal("True", Scalar($"SELECT use_to_reference FROM ManualMeasurements WHERE location_id={wellId}"));
            Assert.Equal("2", Scalar($"SELECT COUNT(*) FROM RealTimeDataPoint r JOIN ManualMeasurements m ON r.manual_measurement_id=m.measurement_id WHERE m.location_id={wellId}"));
            // This joins the settings to the logger to check the serial number and the logger type
            // 21 that WithFieldWork sets.
            Assert.Equal("AB111 21", Scalar($"SELECT l.serial_number || ' ' || l.logger_type_id FROM LocationLoggerSettings s JOIN Loggers l ON s.logger_id=l.logger_id WHERE s.location_id={wellId}"));

            // Two downloads of the open series: the second replaces the first one's parameters, points and DAT file.
            await SaveDownload(db, wellId, Download(Start, 5, "AB111"), "AB111");
            // In Manual mode the second download (8 minutes) takes the open series' id and
            // replaces its content, rather than adding to it.
            await SaveDownload(db, wellId, Download(Start, 8, "AB111"), "AB111");

            Assert.Equal("1", Scalar($"SELECT COUNT(*) FROM DataSeries WHERE location_id={wellId}"));
            Assert.Equal("2", Scalar($"SELECT COUNT(*) FROM Parameters p JOIN DataSeries s ON p.data_series_id=s.data_series_id WHERE s.location_id={wellId}"));
            // 8 minutes times 2 parameters gives 16 points; none of the first download's 10 points
            // remain.
            Assert.Equal("16", Scalar($"SELECT COUNT(*) FROM DataPoints p JOIN DataSeries s ON p.data_series_id=s.data_series_id WHERE s.location_id={wellId}"));
            Assert.Equal("1", Scalar($"SELECT COUNT(*) FROM DataFiles f JOIN DataSeries s ON f.data_series_id=s.data_series_id WHERE s.location_id={wellId}"));
            // Both downloads rewrote the same open measurement, so the point still has only one.
            Assert.Equal("1", Scalar($"SELECT COUNT(*) FROM ManualMeasurements WHERE location_id={wellId}"));
        }

        [Fact]
        public async Task DownloadsAreMergedIntoTheSeriesInAutoMode()
        {
            NewProject("Core merge", MergeTimeSeries.Auto);
            int wellId = NewLocation("WELL-X");
            IDbService db = NewDbService();
            // The first download has 5 minutes, which is 10 points over the two parameters.
            await SaveDownload(db, wellId, Download(Start, 5, "AB222"), "AB222");
            // In between the office program compensated the series and keeps its logger data.
            Tests.DB.TestDatabase.Scalar($"UPDATE DataSeries SET compensation_status_id=2, logger_data=x'0102' WHERE location_id={wellId}");

            // The second download covers minutes 0 to 7 from the same start, so minutes 0 to 4
            // overlap the stored points and only 5 to 7 are new.
            await SaveDownload(db, wellId, Download(Start, 8, "AB222"), "AB222");

            // Only the three new minutes are added to each parameter; a compensated series needs compensation again.
            Assert.Equal("1", Scalar($"SELECT COUNT(*) FROM DataSeries WHERE location_id={wellId}"));
            Assert.Equal("2", Scalar($"SELECT COUNT(*) FROM Parameters p JOIN DataSeries s ON p.data_series_id=s.data_series_id WHERE s.location_id={wellId}"));
            // That gives 10 stored points plus 3 new minutes times 2 parameters, which is 16.
            Assert.Equal("16", Scalar($"SELECT COUNT(*) FROM DataPoints p JOIN DataSeries s ON p.data_series_id=s.data_series_id WHERE s.location_id={wellId}"));
            // The count of 8 distinct times (minutes 0 to 7) shows that the overlapping minutes
            // were not stored twice.
            Assert.Equal("8", Scalar($"SELECT COUNT(DISTINCT parameter_time) FROM DataPoints p JOIN DataSeries s ON p.data_series_id=s.data_series_id WHERE s.location_id={wellId}"));
            // The status moves from the compensated value 2 to 3, and data_length counts all 16
            // merged points, not only the 8 that were sent.
            Assert.Equal("3 16", Scalar($"SELECT compensation_status_id || ' ' || data_length FROM DataSeries WHERE location_id={wellId}"));
        }

        [Fact]
        public async Task ReprogrammingSavesThePointsLoggerAndTheStatusUpdatesLand()
        {
            NewProject("Core program");
            int wellId = NewLocation("WELL-P");
            IDbService db = NewDbService();

            // As ProgramDiverViewModel: the point loaded in full with the programmed Diver's settings and serial number.
            Location location = await db.GetLocationDetails(wellId);
            // The sample rate is set both on the point and in the new logger settings, as
            // programming would set it.
            location.FieldSampleRate = "M15";
            location.LocationLoggerSettings = new LocationLoggerSettings
            {
                SampleMode = "T", SampleRate = "M15", FirmwareVersion = "1.05", Status = LoggerStatus.Started.ToString(),
                Altitude = 0, AltitudeUnit = "m", PressureRangeValue = 1000, PressureRangeUnit = "cmH2O",
                DateTimeLastUpdate = Start, DateTimeLastDataDownload = new DateTime(1904, 1, 1)
            };
            // A new logger with its own serial number, so the assertions below can tell it apart
            // from any earlier logger.
            location.Logger = new Logger { LoggerTypeId = 21, SerialNumber = "PR001" };
            // A reprogram save returns the point's own id.
            Assert.Equal(wellId, await db.SaveLocationAfterReprogram(location));

            // This should replace the Started status given above with ProgrammedNotCommunicated,
            // as the assertions below check.
            await db.UpdateDiverStatusAfterReprogram(wellId);
            await db.UpdateActionDiverCompleted(wellId, true);
            await db.UpdateActionDiverStatus(wellId, "Programmed");
            // Appended notes are added after a CRLF; only the ending is checked, because the
            // point's earlier notes are not fixed by this test.
            await db.AppendToFieldNotes(wellId, "new Diver");

            Location saved = await db.GetLocationDetails(wellId);
            Assert.Equal("PR001", saved.Logger.SerialNumber);
            Assert.Equal("M15", saved.LocationLoggerSettings.SampleRate);
            Assert.Equal(LoggerStatus.ProgrammedNotCommunicated.ToString(), saved.LocationLoggerSettings.Status);
            Assert.True(saved.ActionDiverCompleted);
            Assert.Equal("Programmed", saved.FieldActionDiverStatus);
            Assert.EndsWith("\r\nnew Diver", saved.Notes);

            // The processing error of the measurement's real-time clock check.
            await db.SaveLocation(WithFieldWork(saved, 50, Start, "PR001"), false);
            // The real-time clock record gets its id only on save, so it is read back from a fresh
            // load before the error is set on it.
            int realTimeTimeId = (await db.GetLocationDetails(wellId)).LastManualMeasurement.RealTimeTime.Id;
            await db.UpdateProcessingError(realTimeTimeId, "appDiverTimeDifference");
            Assert.Equal("appDiverTimeDifference", (await db.GetLocationDetails(wellId)).LastManualMeasurement.RealTimeTime.ProcessingError);
        }

        [Fact]
        public async Task ChartShowsTheOpenSeriesSinceItsLastDownloadThinnedPerParameter()
        {
            NewProject("Core chart");
            int wellId = NewLocation("WELL-C");
            IDbService db = NewDbService();
            ApplicationSettings settings = await db.GetApplicationSettings();
            // Before any download the point has no series: it does not count as downloaded, and
            // there is no graph for it.
            Assert.False(await db.IsLastDataSeriesDownloaded(wellId));
            Assert.Null(await db.GetDataSeriesGraphByLocationId(wellId, settings));

            DataSeries download = Download(Start, 150, "AB333");
            // The last download is marked to start at minute 30, so the graph should start there
            // and not at the series start.
            download.TimeFirstSampleLastDownload = Start.AddMinutes(30);
            await SaveDownload(db, wellId, download, "AB333");

            Assert.True(await db.IsLastDataSeriesDownloaded(wellId));
            DataSeriesGraph graph = await db.GetDataSeriesGraphByLocationId(wellId, settings);
            Assert.Equal(Start.AddMinutes(30), graph.StartTime);
            // Both parameters get a graph; they are sorted because their order is not fixed.
            Assert.Equal(new[] { (int)ParameterType.Pressure, (int)ParameterType.Temperature }, graph.Parameters.Select(p => p.ParameterTypeId).OrderBy(t => t));
            foreach (ParameterGraph parameter in graph.Parameters)
            {
                // 120 points since minute 30, thinned to MaxGraphDataPointCount (tests/App.config) with the first and last kept.
                Assert.Equal(100, parameter.DataPoints.Count);
                // Thinning must keep the first point at minute 30 and the last at minute 149.
                Assert.Equal(Start.AddMinutes(30), parameter.DataPoints.First().ParameterTime);
                Assert.Equal(Start.AddMinutes(149), parameter.DataPoints.Last().ParameterTime);
            }
        }

        [Fact]
        public async Task FinishingFieldWorkExportsTheProjectToXmlAndClosesTheOpenWork()
        {
            // All five application units are set to id 1 so the exported values and units below
            // are predictable; the old ids are restored in finally.
            int[] units = SetApplicationUnits(1, 1, 1, 1, 1);
            try
            {
                int projectId = NewProject("Core finish");
                int wellId = NewLocation("WELL-F");
                IDbService db = NewDbService();
                await SaveDownload(db, wellId, Download(Start, 5, "AB444"), "AB444");

                // As MainViewModel: the selected project with its points loaded in full, exported in m and cm(H2O).
                Project project = (await db.GetAllProjects()).Single(p => p.Id == projectId);
                // The serializer writes the points it finds in project.Locations, so the one point
                // is loaded in full and set there.
                project.Locations = new List<Location> { await db.GetLocationDetails(wellId) };
                // The cable length of 122 is part of the delta that is checked later.
                project.Locations[0].CableLength = 122;
                // The XML files go into the project's scratch folder that NewProject set.
                string file = Path.Combine(project.ProjectFolder, "finish.xml");
                await new XmlSerializationService().Serialize(project, file, await db.GetApplicationSettings());
                // With the barometer check the delta is the diver's water column above the barometer's, also worked in m.
                project.Locations[0].CompareDiverToBarometricPressure = true;
                string baroCheck = Path.Combine(project.ProjectFolder, "baro-check.xml");
                await new XmlSerializationService().Serialize(project, baroCheck, await db.GetApplicationSettings());
                XElement delta = XDocument.Load(baroCheck).Root.Element("monitoring-point").Element("difference-between-diver-and-manual-measurement");
                // The diver pressure of 1500 minus the barometric 1000 gives 500 cmH2O, written as
                // 5.000 in mH2O.
                Assert.Equal("5.000 mH2O", delta.Element("value-delta").Value + " " + delta.Element("unit-delta").Value);
                // Field work is closed only after both exports, because closing it clears the open
                // measurement and the notes that the exports read.
                await db.SetFieldWorkIsDone(project);
                await db.ResetLocationProperties(project.Locations);

                // The first file was written before the barometer flag was set, so it holds the
                // delta without the barometer check.
                XElement point = XDocument.Load(file).Root.Element("monitoring-point");
                Assert.Equal("WELL-F", point.Element("name").Value);
                Assert.Equal("120.500", point.Element("manual-measurement").Element("value-mm").Value);
                Assert.Equal("1500.000", point.Element("diver-pressure").Element("value-dp").Value);
                // 120.5 m - (122 m - (1500 - 1000 cmH2O)): the water column is worked in m.
                Assert.Equal("3.500", point.Element("difference-between-diver-and-manual-measurement").Element("value-delta").Value);
                Assert.Equal("m", point.Element("difference-between-diver-and-manual-measurement").Element("unit-delta").Value);
                Assert.Equal("AB444.DAT", point.Element("dat-file-location").Element("filename").Value);
                Assert.Equal("checked", point.Element("field-notes").Value);

                // Closing field work should flag both the measurement and the series rather than
                // delete them.
                Assert.Equal("True", Scalar($"SELECT fieldWorkIsDone FROM ManualMeasurements WHERE location_id={wellId}"));
                Assert.Equal("True", Scalar($"SELECT fieldWorkIsDone FROM DataSeries WHERE location_id={wellId}"));
                // The reset puts the field action back to None and empties the notes, but the
                // point stays in its project.
                Assert.Equal($"None||{projectId}", Scalar($"SELECT field_action_diver || '|' || field_notes || '|' || project_id FROM Locations WHERE location_id={wellId}"));
                // With field work closed the point has no open measurement any more, so its id
                // reads as 0.
                Assert.Equal(0, (await db.GetAllLocationsByProjectId(projectId)).Single().LastManualMeasurement.Id);
                Assert.False(await db.IsLastDataSeriesDownloaded(wellId));
            }
            finally
            {
                // The units changed at the start are restored even when an assertion fails.
                SetApplicationUnits(units);
            }
        }
    }
}
