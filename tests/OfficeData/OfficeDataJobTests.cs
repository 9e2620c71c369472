/*
 * Drives the time-series jobs through the business layer: file import with its log, barometric
 * compensation, and export to MON, CSV, NITG and XLSX. It also holds helpers that the other test
 * classes call. LoadProject stores a new, uniquely named project and loads it. SaveSeries builds
 * an hourly series in memory and saves it, which gives the tests their locations and data. MonFile
 * and DatFile produce input files for the importer, and all files go under the temporary Folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DiverOffice.BL;
using Xunit;

namespace Tests.OfficeData
{
    /// <summary>Import, barometric compensation and export of time series, from the business layer's own entry points.</summary>
    public class OfficeDataJobTests
    {
        /// <summary>
        /// This is the shared root for input, project and export folders, and LoadProject puts each
        /// project's folder under it.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "OfficeData");

        [Fact]
        public void DatAndMonFilesAreImportedWithTheirLog()
        {
            LoadProject("Import files", "Manual", false);
            Directory.CreateDirectory(Folder);
            string mon = Path.Combine(Folder, "MON-1.MON");
            // The MON file carries the serial CD789 and three hourly pressures, and it is the file
            // expected to import.
            File.WriteAllText(mon, MonFile("MON well", new DateTime(2024, 6, 1, 8, 0, 0), 1020.5, 1021.25, 1019.75));
            // A DAT file that ends before its last record is complete (no end byte).
            string dat = Path.Combine(Folder, "DAT-1.DAT");
            byte[] bytes = DatFile("DAT well", "CD456", new DateTime(2024, 6, 1, 8, 0, 0), new[] { 1030.5, 1031.0 }, new[] { 8.5, 8.6 });
            // Cutting the last 2 bytes removes the end of the final record, so the log must list
            // the file as incomplete, and no DAT well location may exist.
            File.WriteAllBytes(dat, bytes.Take(bytes.Length - 2).ToArray());
            string text = Path.Combine(Folder, "notes.txt");
            // This is a text file with no data, and it appears in the log as the second file not
            // imported.
            File.WriteAllText(text, "no data");

            ImportingController importer = ImportingController.Instance;
            // The calls run in this order: validation, removal of the rejected files, saving of
            // the rest, and the log last, so the log reflects each file's outcome.
            importer.ValidateDataFiles(new[] { mon, dat, text });
            importer.RemoveWrongDataFiles();
            importer.SaveDatAndMonFiles();
            string log = importer.BuildImportLog(2).ToString();

            DataSeries series = DataController.GetInstance().GetDataSeries(importer.LastDataSerieSaved);
            Assert.Equal("MON well", series.LocationInformation.Name);
            // CD789 comes from the serial line written by MonFile.
            Assert.Equal("CD789", series.LoggerBasic.SerialNumber);
            LoggerParameter pressure = series.ParameterList.GetParameterByType(ParameterType.DiverPressure);
            Assert.Equal(new[] { 1020.5, 1021.25, 1019.75 }, pressure.Records.Keys.Select(t => pressure.Records[t].CurrentValue));
            Assert.False(LocationController.GetInstance().DoesLocationNameExist("DAT well"));

            // Only the part of the log before the last not-imported heading is searched, so
            // MON-1.MON must be listed there as imported.
            Assert.Matches(@"1\.\s+MON-1\.MON", log.Substring(0, log.LastIndexOf(AppStrings.appImportManualMeasurementLogNotImported)));
            // In the not-imported part the DAT file is listed first, followed by the
            // incomplete-data message.
            Assert.Matches(@"1\. DAT-1\.DAT\s+- " + Regex.Escape(AppStrings.appMsgDataIncomplete), log);
            Assert.Contains(AppStrings.appMsgImportCorrupted, log);
            Assert.Contains("2. notes.txt", log);
        }

        [Fact]
        public void SeriesIsCompensatedWithTheBarometerOfItsMonitoringPoint()
        {
            LoadProject("Compensation", "Auto", false);
            DateTime start = new DateTime(2024, 7, 1, 0, 0, 0);
            // Both series start at the same hour, so each well reading has a barometer reading at
            // its timestamp.
            DataSeries baro = SaveSeries("Baro point", true, start, 1000.0, 1002.0, 1004.0);
            DataSeries well = SaveSeries("Comp well", false, start, 1500.0, 1510.0, 1520.0);
            LocationController locations = LocationController.GetInstance();
            // Links the barometer to every regular location of the project, Comp well included.
            locations.ApplyBaroToAllRegularLocations(baro.LocationInformation.ID);

            DataController data = DataController.GetInstance();
            DataSeries stored = data.GetDataSeriesWithoutDataPoints(well.DataSeriesID);
            var compensation = new BarometerCompensationController { BaroCompensationMethod = BarometricCompensationMethod.WaterColumnAboveDiver };
            // The compensation receives the series without data points, together with the location
            // and data controllers.
            compensation.ValidateAndCompensateDataSeries(stored, locations, data);
            string log = compensation.BuildBaroCompLog().ToString();

            Assert.Empty(compensation.InvalidDataSeriesList);
            DataSeries readBack = data.GetDataSeries(well.DataSeriesID);
            Assert.Equal(CompensationStatus.Compensated, readBack.Settings.CompensationStatusID);
            LoggerParameter compensated = readBack.ParameterList.GetParameterByType(ParameterType.CompensatedPressure);
            // The water column above the diver is the well reading minus the barometer reading for
            // each hour: 1500-1000=500, 1510-1002=508 and 1520-1004=516.
            Assert.Equal(new[] { 500.0, 508.0, 516.0 }, compensated.Records.Keys.Select(t => Math.Round(compensated.Records[t].CurrentValue, 4)));
            Assert.Contains(AppStrings.appWaterColumnAboveDiver, log);
            Assert.Contains("Comp well", log);
        }

        [Fact]
        public void SeriesIsExportedToMonCsvNitgAndXlsx()
        {
            // allExports is passed to LoadProject for both export flags of the new project.
            LoadProject("Export files", "Auto", true);
            DataSeries series = SaveSeries("Export well", false, new DateTime(2024, 8, 1, 6, 0, 0), 1200.0, 1210.0);
            // The series id makes the folder name distinct, and any leftover folder is removed so
            // that Single() below finds only this export's files.
            string folder = Path.Combine(Folder, "Export " + series.DataSeriesID);
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            ApplicationUnitController units = ApplicationUnitController.GetInstance();
            ApplicationUnitSelections current = units.CurrentApplicationUnits;
            int[] saved = { current.LengthUnit.UnitID, current.DiverPressureUnit.UnitID, current.TemperatureUnit.UnitID,
                            current.ConductivityUnit.UnitID, current.AltitudeUnit.UnitID };
            try
            {
                units.SaveApplicationUnits(1, 3, 1, 1, 1); // m, m(H2O), °C
                // The export runs while these units apply, and the finally block restores the
                // saved ids even if the export throws.
                DataController.GetInstance().ExportDataSeries(series.DataSeriesID, new ExportSettings(folder));
            }
            finally
            {
                units.SaveApplicationUnits(saved[0], saved[1], saved[2], saved[3], saved[4]);
            }

            string[] monLines = File.ReadAllLines(Directory.GetFiles(Path.Combine(folder, "MON")).Single());
            // The second record, 1210 at 07:00, is written as 12.10000 in the pressure unit chosen
            // above.
            Assert.Contains(monLines, l => l.Contains("2024/08/01 07:00:00.0") && l.Contains("12.10000"));
            string[] csvLines = File.ReadAllLines(Directory.GetFiles(Path.Combine(folder, "CSV")).Single());
            Assert.Contains("Date/time,Pressure[MH2O],Temperature[°C]", csvLines);
            // The first record, 1200 at 06:00, appears as 12.00000.
            Assert.Contains(csvLines, l => l.StartsWith("2024/08/01 06:00:00") && l.Contains("12.00000"));
            string[] nitg = File.ReadAllLines(Directory.GetFiles(Path.Combine(folder, "NITG")).Single());
            Assert.Contains(nitg, l => l.Contains("2024/08/01") && l.Contains("07:00:00"));
            using (var workbook = new ClosedXML.Excel.XLWorkbook(Directory.GetFiles(Path.Combine(folder, "XLSX")).Single()))
            {
                var sheet = workbook.Worksheet(1);
                // A2 holds the location name, and D3 holds the pressure of the second record,
                // 12.1.
                Assert.Equal("Export well", sheet.Cell("A2").GetString());
                Assert.Equal(12.1, sheet.Cell("D3").GetDouble(), 6);
            }
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Stores a project whose name is made unique by six hex digits of a new GUID, with its
        /// folder under Folder and the five xlsx columns listed; merge is passed on as given
        /// ("Auto" or "Manual" in these tests).
        /// </summary>
        internal static void LoadProject(string name, string merge, bool allExports)
        {
            Tests.DB.TestDatabase.Db.SaveNewProject(out int projectId, name + " " + Guid.NewGuid().ToString("N").Substring(0, 6), Path.Combine(Folder, name),
                0, 1, 2, false, false, true, true, allExports, allExports,
                new List<string> { "MonitoringPoint", "SerialNumber", "TimeStamp", "Pressure", "Temperature" }, 5100, 0, merge);
            // Loading the project makes it the current one for the controllers used afterwards.
            Assert.True(ProjectController.Instance.LoadProject(projectId));
        }

        /// <summary>A series of a TD-Diver (pressure in cmH2O, temperature in °C) sampled hourly, stored in the project.</summary>
        internal static DataSeries SaveSeries(string location, bool baro, DateTime start, params double[] pressures)
        {
            // With zero temperature-only hours, every hour has both a pressure and a temperature.
            return SaveSeries(location, baro, start, 0, pressures);
        }

        /// <param name="temperatureOnly">Number of hours after the last pressure that have a temperature only.</param>
        internal static DataSeries SaveSeries(string location, bool baro, DateTime start, int temperatureOnly, params double[] pressures)
        {
            // The serial differs between barometer and well series, and the exported settings are
            // checked for AB123.
            string serial = baro ? "BA321" : "AB123";
            LoggerParameter pressure = new LoggerParameter("PRESSURE", ParameterType.DiverPressure, 0.0, 1000.0, "cmH2O") { ParameterID = -100 };
            LoggerParameter temperature = new LoggerParameter("TEMPERATURE", ParameterType.Temperature, -20.0, 100.0, "°C") { ParameterID = -99 };
            // Record i is at start plus i hours with a temperature of 10.0, so three pressures
            // from 00:00 give records at 00:00, 01:00 and 02:00.
            for (int i = 0; i < pressures.Length; i++)
            {
                pressure.Records.Add(new LoggerRecord(start.AddHours(i), pressures[i], serial, false));
                temperature.Records.Add(new LoggerRecord(start.AddHours(i), 10.0, serial, false));
            }
            // Temperature-only hours follow the last pressure hour with a value of 11.0, so with 3
            // pressures and 2 such hours they fall at hours 3 and 4.
            for (int i = 0; i < temperatureOnly; i++)
            {
                temperature.Records.Add(new LoggerRecord(start.AddHours(pressures.Length + i), 11.0, serial, false));
            }
            // The location is new and named as given, and the serial goes into both the
            // unchangeable logger information and the settings.
            DataSeries series = new DataSeries
            {
                LocationInformation = new Location(location, baro),
                LoggerBasic = new LoggerUnchangeableInformation("0020 " + serial + " 0219 "),
                ParameterList = new LoggerParameterCollection(new[] { pressure, temperature }),
                Settings = new DataSeriesSettings { SampleMode = "T", SampleRate = "00 01:00:00 0", SerialInformation = "0020 " + serial + " 0219 ", InstrumentNumber = "" }
            };
            // The series is passed by ref, and callers then read DataSeriesID and
            // LocationInformation.ID from the returned series.
            Assert.True(DataController.GetInstance().SaveNewDataSeriesToDB(ref series, new LocationLoggerSettings { Status = LoggerStatus.Unknown, FirmwareVersion = "" }));
            return series;
        }

        internal static byte[] DatFile(string location, string serial, DateTime start, double[] pressures, double[] temperatures)
        {
            // The private static DatFile of BusinessLogicTests is looked up by name with NonPublic
            // and Static, and if that method is renamed, GetMethod returns null and the Invoke
            // call throws.
            return (byte[])typeof(Tests.BL.BusinessLogicTests).GetMethod("DatFile", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .Invoke(null, new object[] { location, serial, start, pressures, temperatures });
        }

        /// <summary>A MON file of a TD-Diver (type 19) as the program writes it, pressure in cm and temperature in °C, hourly.</summary>
        internal static string MonFile(string location, DateTime start, params double[] pressures)
        {
            // The channel block is used twice: once in the logger settings, and once after the
            // series settings with each ] replaced by " from data header]".
            string channels = "[Channel 1]\r\n  Identification          =PRESSURE\r\n  Reference level         =0.000     cm\r\n  Range                   =1000.000  cm\r\n"
                + "  Master level            =0         m\r\n  Altitude                =0         m\r\n"
                + "[Channel 2]\r\n  Identification          =TEMPERATURE\r\n  Reference level         =-20.000   °C\r\n  Range                   =120.000   °C\r\n\r\n\r\n";
            // The serial CD789 line appears in both settings sections.
            string series = "  Serial number           =0020 CD789 0219 \r\n  Instrument number       =\r\n";
            // Start and end are written as ss:mm:HH dd/MM/yy, with the end one hour less than the
            // pressure count after the start, so 3 pressures from 08:00 end at 10:00, and the
            // [Data] section opens with the record count.
            var text = new System.Text.StringBuilder("Data file for DataLogger.\r\n" + new string('=', 78) + "\r\nCOMPANY    : x\r\nCOMP.STATUS: \r\n"
                + "DATE       : 01/06/2024\r\nTIME       : 12:00:00\r\nFILENAME   : MON-1.MON\r\nCREATED BY : Diver-Office 1.0.0.0\r\n"
                + "==========================    BEGINNING OF DATA     ==========================\r\n[Logger settings]\r\n"
                + "  Instrument type         =TD-Diver=19\r\n  Status                  =Started =0\r\n" + series + "                          =0\r\n"
                + "  Location                =" + location + "\r\n  Sample period           =H01\r\n  Sample method           =T\r\n"
                + "  Number of channels      =2\r\n" + channels + "[Series settings]\r\n" + series
                + "  Location                =" + location + "\r\n  Sample period           =00 01:00:00 0\r\n  Sample method           =T\r\n"
                + "  Start date / time       =" + start.ToString("ss:mm:HH dd/MM/yy") + "\r\n  End date / time         =" + start.AddHours(pressures.Length - 1).ToString("ss:mm:HH dd/MM/yy") + "\r\n"
                + channels.Replace("]", " from data header]") + "[Data]\r\n" + pressures.Length + "\r\n");
            for (int i = 0; i < pressures.Length; i++)
            {
                // The invariant culture keeps '.' as the decimal point, and each line holds the
                // timestamp with .0, the pressure to 5 decimals (1020.5 becomes 1020.50000) and a
                // fixed temperature of 9.5.
                text.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0:yyyy/MM/dd HH:mm:ss}.0   {1:0.00000}   {2:0.000}\r\n", start.AddHours(i), pressures[i], 9.5);
            }
            return text.Append("END OF DATA FILE OF DATALOGGER FOR WINDOWS\r\n").ToString();
        }
    }
}
