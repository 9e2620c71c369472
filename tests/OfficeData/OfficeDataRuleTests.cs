/*
 * Exercises the rules of barometric compensation, the NITG, XLSX and MON exports, and the DAT and
 * MON import. Each test loads its own project through the OfficeDataJobTests helpers. It then
 * builds series with SaveSeries, or raw files with DatFile and MonFile, and drives the singleton
 * controllers. It reads back either the database or the files written to a temp folder. Export
 * tests clear their folder before exporting, so each format subfolder holds one file that Single
 * can pick, and they delete it again at the end.
 */
using System;
using System.IO;
using System.Linq;
using DiverOffice.BL;
using Xunit;

namespace Tests.OfficeData
{
    /// <summary>Rules and error paths of the compensation and the reports.</summary>
    public class OfficeDataRuleTests
    {
        [Fact]
        public void CompensationRefusesWhatItCannotCompensateAndRunsAgainAfterDispose()
        {
            // Each test starts by loading its own named project; the ids, locations and refusal
            // lists checked below belong to that project.
            OfficeDataJobTests.LoadProject("Compensation rules", "Auto", false);
            DateTime start = new DateTime(2024, 9, 1, 0, 0, 0);
            // The true flag gives the barometer series; its two values sit at start and start plus
            // one hour, the hour read back at the end of this test.
            DataSeries baro = OfficeDataJobTests.SaveSeries("Rule baro", true, start, 1000.0, 1000.0);
            DataSeries lonely = OfficeDataJobTests.SaveSeries("Rule no baro", false, start, 1100.0, 1100.0);
            DataController data = DataController.GetInstance();
            LocationController locations = LocationController.GetInstance();

            var compensation = new BarometerCompensationController { BaroCompensationMethod = BarometricCompensationMethod.WaterColumnAboveDiver };
            compensation.ValidateAndCompensateDataSeries(data.GetDataSeriesWithoutDataPoints(baro.DataSeriesID), locations, data);
            compensation.ValidateAndCompensateDataSeries(data.GetDataSeriesWithoutDataPoints(lonely.DataSeriesID), locations, data);
            // Values are compared in order: the barometer series is refused as a baro, and the
            // regular series is refused because no barometer location is tied to it yet;
            // ApplyBaroToAllRegularLocations runs only later.
            Assert.Equal(new[] { AppStrings.appMsgItsABaroSerie, AppStrings.appMsgSerieHasNoBaroLocationAssociated }, compensation.InvalidDataSeriesList.Values);
            Assert.Contains(AppStrings.appMsgSerieHasNoBaroLocationAssociated, compensation.BuildBaroCompLog().ToString());
            // A refused series must stay uncompensated.
            Assert.False(data.AnyCompensatedDataSeries(new[] { lonely.DataSeriesID }));
            compensation.Dispose();

            // A series outside the barometer's time is refused; one inside is compensated, with the disposed controllers built anew.
            DataSeries late = OfficeDataJobTests.SaveSeries("Rule late", false, start.AddDays(2), 1100.0, 1100.0);
            // Against the barometer's 1000 and 1000, the values 1100 and 1150 give a compensated
            // 150 at the second hour with WaterColumnAboveDiver.
            DataSeries inTime = OfficeDataJobTests.SaveSeries("Rule in time", false, start, 1100.0, 1150.0);
            // Ties the barometer's location to the regular locations, so the only reason left to
            // refuse late is its start two days after the barometer's last record.
            locations.ApplyBaroToAllRegularLocations(baro.LocationInformation.ID);
            // A new controller is built, so the refusal list checked below holds only this round's
            // entries.
            compensation = new BarometerCompensationController { BaroCompensationMethod = BarometricCompensationMethod.WaterColumnAboveDiver };
            compensation.ValidateAndCompensateDataSeries(data.GetDataSeriesWithoutDataPoints(late.DataSeriesID), locations, data);
            compensation.ValidateAndCompensateDataSeries(data.GetDataSeriesWithoutDataPoints(inTime.DataSeriesID), locations, data);
            Assert.Equal(new[] { AppStrings.appMsgSeriesDoesNotOverlap }, compensation.InvalidDataSeriesList.Values);
            Assert.True(data.AnyCompensatedDataSeries(new[] { inTime.DataSeriesID }));
            LoggerParameter compensated = data.GetDataSeries(inTime.DataSeriesID).ParameterList.GetParameterByType(ParameterType.CompensatedPressure);
            // 1150 minus 1000 gives 150 at start plus one hour, compared to four decimals.
            Assert.Equal(150.0, compensated.Records[start.AddHours(1)].CurrentValue, 4);
        }

        [Fact]
        public void AnHourWithoutPressureIsReportedInNitgAndXlsx()
        {
            OfficeDataJobTests.LoadProject("Report rules", "Auto", true);
            DataSeries series = OfficeDataJobTests.SaveSeries("Rule report", false, new DateTime(2024, 10, 1, 0, 0, 0), 1, 1200.0);
            // The folder is named after the series id and emptied first, so each format subfolder
            // holds exactly the one exported file.
            string folder = Path.Combine(Path.GetTempPath(), "OfficeData", "Rules " + series.DataSeriesID);
            if (Directory.Exists(folder)) Directory.Delete(folder, true);

            DataController.GetInstance().ExportDataSeries(series.DataSeriesID, new ExportSettings(folder));

            // NITG: the hour with a temperature only has as many columns as one with a pressure.
            string[] nitg = File.ReadAllLines(Directory.GetFiles(Path.Combine(folder, "NITG")).Single());
            // Single demands exactly one line with that date and time; a duplicated or missing
            // hour fails here.
            string[] withValue = nitg.Single(l => l.Contains("2024/10/01") && l.Contains("00:00:00")).Split(';');
            string[] withoutValue = nitg.Single(l => l.Contains("2024/10/01") && l.Contains("01:00:00")).Split(';');
            // Splitting on ';' gives nine fields for the hour that has a pressure.
            Assert.Equal(9, withValue.Length);
            Assert.Equal(withValue.Length, withoutValue.Length);
            // The fifth field is kept as an empty string rather than dropped, which keeps the
            // column count of both hours equal.
            Assert.Equal("", withoutValue[4]);
            // XLSX: the row of that hour has its time and temperature, with no pressure and no serial number.
            using (var workbook = new ClosedXML.Excel.XLWorkbook(Directory.GetFiles(Path.Combine(folder, "XLSX")).Single()))
            {
                var sheet = workbook.Worksheet(1);
                Assert.True(sheet.Cell("B3").IsEmpty() && sheet.Cell("D3").IsEmpty());
                // The expected value is 11 °C converted to the application's current temperature
                // unit, so the check holds whatever unit the project uses; six decimals.
                Assert.Equal(UnitConvertWrapper.ConvertValueUnitToApplicationUnit(11.0, "°C", ParameterType.Temperature).Value, sheet.Cell("E3").GetDouble(), 6);
            }
            // Cleanup runs only when every assertion above has passed.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void DatFileWithoutTypeIdTakesTheTypeItsChannelsName()
        {
            OfficeDataJobTests.LoadProject("Type id rules", "Manual", false);
            byte[] bytes = OfficeDataJobTests.DatFile("No type well", "EF321", new DateTime(2024, 6, 2, 8, 0, 0), new[] { 1040.0, 1041.0 }, new[] { 7.5, 7.6 });
            bytes[3 + 20 + 13] = (byte)'0'; // serial information "0010 EF321 0200 ": no Diver type
            bytes[3 + 20 + 14] = (byte)'0';
            string dat = Path.Combine(Path.GetTempPath(), "OfficeData", "NOTYPE.DAT");
            Directory.CreateDirectory(Path.GetDirectoryName(dat));
            File.WriteAllBytes(dat, bytes);

            ImportingController importer = ImportingController.Instance;
            // Order matters: files are validated, rejected ones are removed, and only the rest are
            // saved; LastDataSerieSaved is read after the save.
            importer.ValidateDataFiles(new[] { dat });
            importer.RemoveWrongDataFiles();
            importer.SaveDatAndMonFiles();

            // Two channels and a serial number the project has not seen: a Micro-Diver TD (type 10).
            DataSeries series = DataController.GetInstance().GetDataSeries(importer.LastDataSerieSaved);
            Assert.Equal("No type well", series.LocationInformation.Name);
            Assert.Equal(10, series.LoggerBasic.TypeID);
            // Both pressure values, 1040 and 1041, are imported as records.
            Assert.Equal(2, series.ParameterList.GetParameterByType(ParameterType.DiverPressure).Records.Count);
        }

        [Fact]
        public void MonFileCountsTheRecordsLeftAfterDeletedOnes()
        {
            OfficeDataJobTests.LoadProject("Deleted rules", "Auto", false);
            DataSeries series = OfficeDataJobTests.SaveSeries("Rule deleted", false, new DateTime(2024, 10, 2, 0, 0, 0), 1200.0, 1201.0, 1202.0);
            // Raw SQL marks the data point with the lowest rowid of this series as deleted,
            // bypassing the controllers.
            Tests.DB.TestDatabase.Scalar("UPDATE DataPoints SET is_deleted = 1 WHERE rowid = (SELECT MIN(rowid) FROM DataPoints WHERE data_series_id = " + series.DataSeriesID + ")");
            string folder = Path.Combine(Path.GetTempPath(), "OfficeData", "Deleted " + series.DataSeriesID);
            if (Directory.Exists(folder)) Directory.Delete(folder, true);

            DataController.GetInstance().ExportDataSeries(series.DataSeriesID, new ExportSettings(folder));

            string[] mon = File.ReadAllLines(Directory.GetFiles(Path.Combine(folder, "MON")).Single());
            int data = Array.IndexOf(mon, "[Data]");
            // The line after "[Data]" holds the record count: three saved minus one deleted gives
            // 2.
            Assert.Equal("2", mon[data + 1]);
            // Exactly two dated lines may follow the count; the deleted record must not be
            // written.
            Assert.Equal(2, mon.Skip(data + 2).Count(l => l.StartsWith("2024/10/02")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void FilesOfOnePointAreMergedIntoOneSeriesWhenTheProjectMerges()
        {
            OfficeDataJobTests.LoadProject("Merge rules", "Auto", false);
            string folder = Path.Combine(Path.GetTempPath(), "OfficeData");
            Directory.CreateDirectory(folder);
            DateTime start = new DateTime(2024, 6, 3, 0, 0, 0);
            // Both files name the same location, and the second starts two hours after the first,
            // so their two hourly records each join into one unbroken run of four hours.
            string first = Path.Combine(folder, "MERGE-1.MON"), second = Path.Combine(folder, "MERGE-2.MON");
            File.WriteAllText(first, OfficeDataJobTests.MonFile("Merge well", start, 1010.0, 1011.0));
            File.WriteAllText(second, OfficeDataJobTests.MonFile("Merge well", start.AddHours(2), 1012.0, 1013.0));

            ImportingController importer = ImportingController.Instance;
            importer.ValidateDataFiles(new[] { first, second });
            importer.RemoveWrongDataFiles();
            importer.SaveDatAndMonFiles();

            Location point = LocationController.GetInstance().GetExistingLocation("Merge well");
            // Single fails if the import created more than one series on the location.
            DataSeries series = DataController.GetInstance().GetDataSeries(DataController.GetInstance().GetDataSeriesIdsOnLocation(point.ID).Single());
            LoggerParameter pressure = series.ParameterList.GetParameterByType(ParameterType.DiverPressure);
            // The keys must be the four hours in order, with no gap or duplicate where the files
            // meet.
            Assert.Equal(Enumerable.Range(0, 4).Select(h => start.AddHours(h)), pressure.Records.Keys);
            // The last hour keeps the second file's final value, 1013.
            Assert.Equal(1013.0, pressure.Records[start.AddHours(3)].CurrentValue, 6);
        }
    }
}
