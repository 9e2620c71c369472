/*
 * Runs the delimited-file jobs on a freshly loaded project. Monitoring-point settings go through
 * ImportLocationSettings, and manual measurements go through ImportManualMeasurement. Each
 * importer follows the same chain: ReadAndParseFile produces a raw DataTable, a map call turns it
 * into the table the save call takes, and the save call stores the rows and returns a log. The
 * point, its Diver settings and its measurements are then written out as CSV. The application
 * units are changed for the test, and the finally block restores them and deletes the temporary
 * folder.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using DiverOffice.BL;
using Xunit;

namespace Tests.OfficeData
{
    /// <summary>Monitoring-point settings and manual measurements from delimited files, and the lists written back as CSV.</summary>
    public class DelimitedFileTests
    {
        [Fact]
        public void PointSettingsAndManualMeasurementsAreImportedAndTheListsExported()
        {
            OfficeDataJobTests.LoadProject("Delimited", "Auto", false);
            ApplicationUnitController units = ApplicationUnitController.GetInstance();
            ApplicationUnitSelections current = units.CurrentApplicationUnits;
            // The current unit ids are kept so that the finally block can restore them.
            int[] saved = { current.LengthUnit.UnitID, current.DiverPressureUnit.UnitID, current.TemperatureUnit.UnitID,
                            current.ConductivityUnit.UnitID, current.AltitudeUnit.UnitID };
            string folder = Path.Combine(Path.GetTempPath(), "OfficeData", "Delimited");
            Directory.CreateDirectory(folder);
            var worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            // Map entries equal to this text mark columns that are not imported.
            string skip = AppStrings.appDoNotImport;
            try
            {
                units.SaveApplicationUnits(1, 1, 1, 1, 1); // lengths in m
                string points = Path.Combine(folder, "points.txt");
                // The second data line has an empty point name, and it is the one mapping error
                // counted below.
                File.WriteAllText(points, "Point;Sequence;Cable;TOC\nDL-1;3;12.5;1.25\n;1;1;1\n");
                var settings = new ImportLocationSettings();
                DataTable raw = settings.ReadAndParseFile(worker, points, true, 1, new[] { ";" }, false, 4);
                // The map has 9 entries although the file has 4 columns, and the last 5 are marked
                // as not imported.
                string[] map = { "Point", "Sequence", "Cable", "TOC", skip, skip, skip, skip, skip };
                DataTable mapped = settings.MapImportDataToLocationSettings(worker, raw, map, true);
                // SaveLocationSettings returns the log, which is then checked for the
                // missing-location message.
                string pointLog = settings.SaveLocationSettings(worker, mapped, Enumerable.Repeat("m", 8).ToArray(), true, map).ToString();

                LocationController locations = LocationController.GetInstance();
                Location point = locations.GetExistingLocation("DL-1");
                Assert.Equal(3, point.DiverFieldSequenceNumber);
                Assert.Equal(12.5, point.CableLength.Value, 6);
                Assert.Equal(1.25, point.TopOfCasing.Value, 6);
                Assert.Equal(1, settings.NumErrorsAfterMapping);
                Assert.Contains(AppStrings.appMsgErrLocationMissing, pointLog);

                // A point with a name not allowed is not created; a malformed line (quotes on) is one error.
                File.WriteAllText(points, "Point;Sequence;Cable;TOC\n\"x\"y;1;1;1\nMP/1;2;1;1\n");
                raw = settings.ReadAndParseFile(worker, points, true, 1, new[] { ";" }, true, 4);
                // The malformed first line counts as a single parse error.
                Assert.Equal(1, settings.NumErrorsAfterParsing);
                settings.SaveLocationSettings(worker, settings.MapImportDataToLocationSettings(worker, raw, map, true), Enumerable.Repeat("m", 8).ToArray(), true, map);
                // MP/1 contains a slash, which the name rules reject, so no point is created.
                Assert.Null(locations.GetExistingLocation("MP/1"));

                string measurements = Path.Combine(folder, "measurements.txt");
                // There is no header line; the 3.25 line is stored, so the single mapping error
                // counted below falls on the line dated 2099.
                File.WriteAllText(measurements, "DL-1,2024/05/01 10:00:00,3.25\nDL-1,2099/01/01 10:00:00,1\n");
                var manual = new ImportManualMeasurement();
                raw = manual.ReadAndParseFile(worker, measurements, false, 1, new[] { "," }, false, 3);
                // Without a header, the parsed columns whose names start with Col serve as the
                // map.
                string[] columns = raw.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(n => n.StartsWith("Col")).ToArray();
                // Dates are read as year, month, day to match 2024/05/01.
                mapped = manual.MapImportDataToManualMeasurements(worker, raw, columns, false, DateFormat.YMD);
                string measurementLog = manual.SaveManualMeasurements(mapped, 1, "m", false).ToString();
                Assert.Equal(1, manual.numErrorsAfterMapping);
                Assert.True(ManualMeasurementController.GetInstance().HasManualMeasurement(point.ID));
                Assert.Contains("DL-1", measurementLog);

                // Malformed lines before the start row or as the start row are counted once and end no read.
                File.WriteAllText(measurements, "\"x\"y,1,2\nDL-1,2024/05/02 10:00:00,3.5\n");
                // Start row 2 leaves the malformed line before the read and yields one row.
                Assert.Equal(1, manual.ReadAndParseFile(worker, measurements, false, 2, new[] { "," }, true, 3).Rows.Count);
                Assert.Equal(1, manual.numErrorsAfterParsing);
                // With start row 1 the malformed line is the start row; two rows still come back
                // and the parse count reads 2.
                Assert.Equal(2, manual.ReadAndParseFile(worker, measurements, false, 1, new[] { "," }, true, 3).Rows.Count);
                Assert.Equal(2, manual.numErrorsAfterParsing);

                string pointCsv = Path.Combine(folder, "points.csv"), settingsCsv = Path.Combine(folder, "settings.csv"), manualCsv = Path.Combine(folder, "manual.csv");
                // SaveSeries uses the serial AB123 for a non-barometer series, and the settings
                // CSV below must show it.
                OfficeDataJobTests.SaveSeries("DL-1", false, new DateTime(2024, 5, 1, 9, 0, 0), 1100.0); // gives the point its Diver settings
                point = locations.GetExistingLocation("DL-1");
                Assert.True(ExportLocationData.WriteLocationDataToCsvFileForDiverField(new[] { point }, pointCsv));
                Assert.True(ExportLoggerSettings.WriteDiverSettingsPerLocation(new[] { point }.ToList(), new[] { locations.GetLocationLoggerSettings(point.ID) }.ToList(), settingsCsv));
                Assert.True(ExportManualMeasurement.WriteManualMeasurementsToCsvFile(new[] { point }, manualCsv));
                // The expected lines are built with the current culture's list separator, because
                // the writers separate fields with it.
                string sep = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
                // Files are read as UTF-16 (Encoding.Unicode), and index 1 is the first line after
                // the header.
                Assert.StartsWith("DL-1" + sep + "3" + sep + "12.5" + sep + "1.25" + sep, File.ReadAllLines(pointCsv, Encoding.Unicode)[1]);
                Assert.StartsWith("DL-1" + sep + "AB123" + sep, File.ReadAllLines(settingsCsv, Encoding.Unicode)[1]);
                Assert.Contains(File.ReadAllLines(manualCsv, Encoding.Unicode), l => l.StartsWith("DL-1") && l.Contains("3.25"));
            }
            finally
            {
                // Saving the measurements disposed the unit controller: take the one in use now.
                ApplicationUnitController.GetInstance().SaveApplicationUnits(saved[0], saved[1], saved[2], saved[3], saved[4]);
                // Deletes the whole temporary folder, including both input files and the three
                // CSVs.
                Directory.Delete(folder, true);
            }
        }
    }
}
