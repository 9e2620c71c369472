/*
 * Exercises the business layer against a test database through four paths: unit conversion under
 * chosen application units, saving and reading back a data series, importing a Diver DAT file, and
 * barometric compensation. Except for the unit test, each test first creates a fresh project with
 * TestDatabase.NewProject and loads it through ProjectController.Instance, and its export formats
 * come from that project. The controllers are shared singletons, so the unit test puts the
 * application units back in a finally block. Series are built in memory with hourly records, saved
 * with SaveNewDataSeriesToDB and read back with GetDataSeries to compare values and timestamps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DiverOffice.BL;
using Xunit;

namespace Tests.BL
{
    public class BusinessLogicTests
    {
        // Unit ids of the seeded unit tables: length 4 = ft, pressure 3 = m(H2O), temperature 2 = °F,
        // conductivity 2 = µS/cm, altitude 1 = m.
        [Fact]
        public void UnitConvertWrapperConvertsBetweenTheApplicationUnits()
        {
            // The application units are global, so the five current ids are saved here in the same
            // order SaveApplicationUnits takes them: length, pressure, temperature, conductivity,
            // altitude.
            ApplicationUnitController units = ApplicationUnitController.GetInstance();
            ApplicationUnitSelections current = units.CurrentApplicationUnits;
            int[] saved = { current.LengthUnit.UnitID, current.DiverPressureUnit.UnitID, current.TemperatureUnit.UnitID,
                            current.ConductivityUnit.UnitID, current.AltitudeUnit.UnitID };
            try
            {
                units.SaveApplicationUnits(4, 3, 2, 2, 1);

                // 250 cmH2O at 100 cm per metre gives 2.5 m. Converting 2.5 back as
                // CompensatedPressure gives 250 again, so the same pressure unit covers
                // compensated pressure.
                ValueUnit pressure = UnitConvertWrapper.ConvertValueUnitToApplicationUnit(250, "cmH2O", ParameterType.DiverPressure);
                Assert.Equal("m", pressure.ExportUnit);
                Assert.Equal(2.5, pressure.Value, 6);
                Assert.Equal(250, UnitConvertWrapper.ConvertValueUnitFromApplicationUnit(2.5, "cmH2O", ParameterType.CompensatedPressure), 6);

                // 3.048 m at 0.3048 m per foot gives 10 ft, checked to four decimals.
                ValueUnit length = UnitConvertWrapper.ConvertValueUnitToApplicationUnit(new ValueUnit(3.048, "m"), ParameterType.Length);
                Assert.Equal("ft", length.ExportUnit);
                Assert.Equal(10.0, length.Value, 4);

                // 100 °C × 9/5 + 32 gives 212 °F. The ValueUnit overload then converts it back to
                // 100 °C.
                ValueUnit temperature = UnitConvertWrapper.ConvertValueUnitToApplicationUnit(100, "°C", ParameterType.Temperature);
                Assert.Equal("°F", temperature.ExportUnit);
                Assert.Equal(212.0, temperature.Value, 6);
                ValueUnit inCelsius = UnitConvertWrapper.ConvertValueUnitFromApplicationUnit(temperature, "°C", ParameterType.Temperature);
                Assert.Equal(100.0, inCelsius.Value, 6);

                // 1.5 mS/cm × 1000 gives 1500 µS/cm.
                ValueUnit conductivity = UnitConvertWrapper.ConvertValueUnitToApplicationUnit(1.5, "mS/cm", ParameterType.Conductivity);
                Assert.Equal("µS/cm", conductivity.ExportUnit);
                Assert.Equal(1500.0, conductivity.Value, 6);
            }
            finally
            {
                // Runs even when an assert fails, so later tests see the units as they were.
                units.SaveApplicationUnits(saved[0], saved[1], saved[2], saved[3], saved[4]);
            }
        }

        [Fact]
        public void DataControllerStoresAndReadsBackADataSeries()
        {
            int projectId = Tests.DB.TestDatabase.NewProject("BL series");
            Assert.True(ProjectController.Instance.LoadProject(projectId));

            DateTime start = new DateTime(2024, 3, 1, 12, 0, 0);
            // Reference 0 and range 1000 cmH2O, as the read-back asserts on OriginalReference and
            // OriginalRange. The negative ids are expected to be replaced on save, which the
            // HasValidParameterID check below asserts.
            LoggerParameter pressure = new LoggerParameter("PRESSURE", ParameterType.DiverPressure, 0.0, 1000.0, "cmH2O") { ParameterID = -100 };
            LoggerParameter temperature = new LoggerParameter("TEMPERATURE", ParameterType.Temperature, -20.0, 100.0, "°C") { ParameterID = -99 };
            for (int i = 0; i < 3; i++)
            {
                // Three hourly records from 12:00. Pressure is 1000.5, 1001.5 and 1002.5.
                // Temperature is 8.25, 9.25 and 10.25, so the last one is the 10.25 checked below.
                pressure.Records.Add(new LoggerRecord(start.AddHours(i), 1000.5 + i, "AB123", false));
                temperature.Records.Add(new LoggerRecord(start.AddHours(i), 8.25 + i, "AB123", false));
            }

            // The serial information string carries the serial AB123 that LoggerBasic.SerialNumber
            // must return. The sample rate of one hour matches the hourly records.
            DataSeries dataSeries = new DataSeries
            {
                LocationInformation = new Location("BL well", false),
                LoggerBasic = new LoggerUnchangeableInformation("0020 AB123 0219 "),
                ParameterList = new LoggerParameterCollection(new[] { pressure, temperature }),
                Settings = new DataSeriesSettings { SampleMode = "T", SampleRate = "00 01:00:00 0", SerialInformation = "0020 AB123 0219 ", InstrumentNumber = "" }
            };

            DataController dataController = DataController.GetInstance();
            // The series is passed by ref because saving writes its new DataSeriesID and parameter
            // ids back into it, as the next two asserts check.
            Assert.True(dataController.SaveNewDataSeriesToDB(ref dataSeries, new LocationLoggerSettings { Status = LoggerStatus.Unknown, FirmwareVersion = "" }));
            Assert.True(dataSeries.DataSeriesID > 0);
            Assert.True(dataSeries.ParameterList.All(p => p.HasValidParameterID));

            DataSeries readBack = dataController.GetDataSeries(dataSeries.DataSeriesID);

            Assert.Equal("BL well", readBack.LocationInformation.Name);
            Assert.Equal("AB123", readBack.LoggerBasic.SerialNumber);
            // No start or end time was set, so both come from the first and last record: 12:00 and
            // 14:00.
            Assert.Equal(start, readBack.Settings.StartTime);
            Assert.Equal(start.AddHours(2), readBack.Settings.EndTime);
            // A newly saved series is uncompensated.
            Assert.Equal(CompensationStatus.Uncompensated, readBack.Settings.CompensationStatusID);
            Assert.Equal(2, readBack.ParameterList.Count);

            LoggerParameter readPressure = readBack.ParameterList.GetParameterByType(ParameterType.DiverPressure);
            Assert.Equal("cmH2O", readPressure.OriginalReference.ExportUnit);
            Assert.Equal(1000.0, readPressure.OriginalRange.Value, 4);
            // Compared as sequences, so the record keys must come back in time order.
            Assert.Equal(new[] { 1000.5, 1001.5, 1002.5 }, readPressure.Records.Keys.Select(t => readPressure.Records[t].CurrentValue));
            Assert.Equal(new[] { start, start.AddHours(1), start.AddHours(2) }, readPressure.Records.Keys);
            LoggerParameter readTemperature = readBack.ParameterList.GetParameterByType(ParameterType.Temperature);
            Assert.Equal(10.25, readTemperature.Records[start.AddHours(2)].CurrentValue, 6);

            // The new project's location holds only this one series.
            Assert.Equal(new[] { dataSeries.DataSeriesID }, dataController.GetDataSeriesIdsOnLocation(readBack.LocationInformation.ID));

            // Exported as the project chooses (MON and CSV in TestDatabase.NewProject).
            string folder = Path.Combine(Path.GetTempPath(), "BL export " + Guid.NewGuid());
            dataController.ExportDataSeries(dataSeries.DataSeriesID, new ExportSettings(folder));
            string csv = File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "CSV")).Single());
            // The three hourly rows, 12:00, 13:00 and 14:00, all start with the same prefix. The
            // next assert checks the last timestamp's full format.
            Assert.Equal(3, csv.Split('\n').Count(line => line.StartsWith("2024/03/01 1")));
            Assert.Contains("2024/03/01 14:00:00", csv);
            // Each export format gets its own subfolder under the export folder.
            Assert.Single(Directory.GetFiles(Path.Combine(folder, "MON")));
            Directory.Delete(folder, true);
        }
        [Fact]
        public void ImportedDatFileIsStoredAsADataSeriesWithItsFile()
        {
            int projectId = Tests.DB.TestDatabase.NewProject("BL import");
            Assert.True(ProjectController.Instance.LoadProject(projectId));

            DateTime start = new DateTime(2024, 5, 2, 6, 0, 0);
            string path = Path.Combine(Path.GetTempPath(), "WELL-7_import.DAT");
            // Three hourly values from 06:00. Pressure is 1030.5, 1031.0 and 1029.8 cmH2O, and
            // temperature is 8.5, 8.6 and 8.7 °C.
            File.WriteAllBytes(path, DatFile("WELL-7", "CD456", start, new[] { 1030.5, 1031.0, 1029.8 }, new[] { 8.5, 8.6, 8.7 }));

            ImportingController importer = ImportingController.Instance;
            // Validation comes first and prepares the files. SaveDatAndMonFiles then stores them
            // and records the new id in LastDataSerieSaved.
            importer.ValidateDataFiles(new[] { path });
            importer.SaveDatAndMonFiles();

            int dataSeriesId = importer.LastDataSerieSaved;
            Assert.True(dataSeriesId > 0);
            DataSeries dataSeries = DataController.GetInstance().GetDataSeries(dataSeriesId);
            Assert.Equal("WELL-7", dataSeries.LocationInformation.Name);
            Assert.Equal("CD456", dataSeries.LoggerBasic.SerialNumber);
            // 19 is the type id written into the serial information by DatFile.
            Assert.Equal(19, dataSeries.LoggerBasic.TypeID);
            LoggerParameter pressure = dataSeries.ParameterList.GetParameterByType(ParameterType.DiverPressure);
            Assert.Equal(new[] { start, start.AddHours(1), start.AddHours(2) }, pressure.Records.Keys);
            // Values come back from 2-byte steps, so they are rounded to three decimals. For
            // example, 1029.8 gives step 894, which reads back as 1000 + 894 × 1000 / 30000 =
            // 1029.8.
            Assert.Equal(new[] { 1030.5, 1031.0, 1029.8 }, pressure.Records.Keys.Select(t => Math.Round(pressure.Records[t].CurrentValue, 3)));
            LoggerParameter temperature = dataSeries.ParameterList.GetParameterByType(ParameterType.Temperature);
            Assert.Equal(8.6, temperature.Records[start.AddHours(1)].CurrentValue, 3);
            // The imported file itself is kept in DataFiles, one row for this series.
            Assert.Equal(1L, Tests.DB.TestDatabase.Scalar("SELECT COUNT(*) FROM DataFiles WHERE data_series_id=" + dataSeriesId));
            File.Delete(path);

            // Without a licence that allows it, no DAT file is exported, though the project asks for one.
            ProjectController.Instance.CurrentProject.ExportDAT = true;
            string folder = Path.Combine(Path.GetTempPath(), "BL DAT export " + Guid.NewGuid());
            DataController.GetInstance().ExportDataSeries(dataSeriesId, new ExportSettings(folder));
            // The MON export is still written.
            Assert.True(Directory.Exists(Path.Combine(folder, "MON")));
            Assert.False(Directory.Exists(Path.Combine(folder, "DAT")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void BarometricCompensationStoresTheWaterColumnAboveTheDiver()
        {
            int projectId = Tests.DB.TestDatabase.NewProject("BL baro");
            Assert.True(ProjectController.Instance.LoadProject(projectId));
            DataController dataController = DataController.GetInstance();
            LocationController locations = LocationController.GetInstance();

            DateTime start = new DateTime(2024, 6, 1, 0, 0, 0);
            // Barometer readings are hourly from 00:00 at 1030 to 1033 cmH2O. The well starts half
            // an hour later, so each of its samples falls midway between two barometer values.
            DataSeries baro = PressureSeries("Baro B", true, "BA001", start, 1030.0, 1031.0, 1032.0, 1033.0);
            Assert.True(dataController.SaveNewDataSeriesToDB(ref baro, new LocationLoggerSettings { Status = LoggerStatus.Unknown, FirmwareVersion = "" }));
            DataSeries well = PressureSeries("Well C", false, "WE001", start.AddMinutes(30), 1130.5, 1151.5, 1082.5);
            Assert.True(dataController.SaveNewDataSeriesToDB(ref well, new LocationLoggerSettings { Status = LoggerStatus.Unknown, FirmwareVersion = "" }));
            Location wellLocation = locations.GetLocation(well.LocationInformation.ID);
            // The well is tied to the barometer location and saved before compensating, so the
            // compensation can find the barometer series.
            wellLocation.BaroLocationID = baro.LocationInformation.ID;
            locations.ModifyLocation(wellLocation);

            BarometerCompensationController compensation = new BarometerCompensationController
            {
                BaroCompensationMethod = BarometricCompensationMethod.WaterColumnAboveDiver
            };
            // The series goes in without its data points. The compensated values are read back
            // from the database afterwards.
            compensation.ValidateAndCompensateDataSeries(dataController.GetDataSeriesWithoutDataPoints(well.DataSeriesID), locations, dataController);
            Assert.Empty(compensation.InvalidDataSeriesList);

            // The barometer is interpolated between its hourly values: 1030.5, 1031.5, 1032.5 cmH2O.
            DataSeries compensated = dataController.GetDataSeries(well.DataSeriesID);
            Assert.Equal(CompensationStatus.Compensated, compensated.Settings.CompensationStatusID);
            Assert.Equal(BarometricCompensationMethod.WaterColumnAboveDiver, compensated.Settings.BarometricCompensationMethod);
            LoggerParameter waterColumn = compensated.ParameterList.GetParameterByType(ParameterType.CompensatedPressure);
            // Well minus interpolated barometer: 1130.5 − 1030.5 = 100, 1151.5 − 1031.5 = 120,
            // 1082.5 − 1032.5 = 50.
            Assert.Equal(new[] { 100.0, 120.0, 50.0 }, waterColumn.Records.Keys.Select(t => Math.Round(waterColumn.Records[t].CurrentValue, 3)));
            // The raw pressure is kept next to the compensated parameter.
            Assert.Equal(3, compensated.ParameterList.GetParameterByType(ParameterType.DiverPressure).Records.Count);
            Assert.True(dataController.AnyCompensatedDataSeries(new[] { well.DataSeriesID }));

            // A constant water density of 2000 kg/m3 at standard gravity halves the water column.
            ApplicationUnitSelections units = ApplicationUnitController.GetInstance().CurrentApplicationUnits;
            // Sets gravity and density options on the project's regular locations, with units
            // taken from the current application units.
            locations.ApplyBaroCompensationOptionsToAllRegularLocations(new BaroCompensationParameters(-1, projectId)
            {
                BaroLocationID = baro.LocationInformation.ID, GravityType = GravityType.USERDEFINED, GravityValue = 9.80665, GravityUnit = units.GravityUnit,
                LatitudeUnit = units.LatitudeUnit, AltitudeUnit = units.AltitudeUnit, DensityType = DensityType.CONSTANT, DensityValue = 2000, DensityUnit = units.DensityUnit
            });
            // Compensating again replaces the compensated values: 100, 120 and 50 become 50, 60
            // and 25 at double the density.
            compensation.ValidateAndCompensateDataSeries(dataController.GetDataSeriesWithoutDataPoints(well.DataSeriesID), locations, dataController);
            waterColumn = dataController.GetDataSeries(well.DataSeriesID).ParameterList.GetParameterByType(ParameterType.CompensatedPressure);
            Assert.Equal(new[] { 50.0, 60.0, 25.0 }, waterColumn.Records.Keys.Select(t => Math.Round(waterColumn.Records[t].CurrentValue, 3)));
        }

        /// <summary>
        /// Builds a one-channel pressure series with hourly records from start. Its serial
        /// information carries the given serial and type 19.
        /// </summary>
        private static DataSeries PressureSeries(string location, bool isBaro, string serial, DateTime start, params double[] pressures)
        {
            LoggerParameter pressure = new LoggerParameter("PRESSURE", ParameterType.DiverPressure, 0.0, 1000.0, "cmH2O") { ParameterID = -100 };
            for (int i = 0; i < pressures.Length; i++)
            {
                pressure.Records.Add(new LoggerRecord(start.AddHours(i), pressures[i], serial, false));
            }
            string serialInformation = "0010 " + serial + " 0119 ";
            return new DataSeries
            {
                LocationInformation = new Location(location, isBaro),
                LoggerBasic = new LoggerUnchangeableInformation(serialInformation),
                ParameterList = new LoggerParameterCollection(new[] { pressure }),
                Settings = new DataSeriesSettings { SampleMode = "T", SampleRate = "00 01:00:00 0", SerialInformation = serialInformation, InstrumentNumber = "" }
            };
        }

        /// <summary>
        /// A DAT file of a TD-Diver (type 19; pressure and temperature) sampling every hour: header, 2 bytes per value, end byte 0xFD.
        /// </summary>
        private static byte[] DatFile(string location, string serial, DateTime start, double[] pressures, double[] temperatures)
        {
            // Each channel is (name, reference, unit, range). Pressure from 1000 over a range of
            // 1000 cmH2O maps 1000–2000 cmH2O onto steps 0–30000.
            var channels = new[] { ("PRESSURE", 1000.0, "cmH2O", 1000.0), ("TEMPERATURE", -20.0, "°C", 100.0) };
            var bytes = new List<byte> { 0xFF, 0xFF, 0xFF };
            bytes.AddRange(Field(location, 20));
            // A 16-character serial block: the serial, then 02 channels and type 19. The 20 blanks
            // that follow fill the block out to 36 characters.
            bytes.AddRange(Field("00" + "10" + " " + serial + " " + "02" + "19" + " ", 16));
            bytes.AddRange(Field("", 20));
            foreach (var (name, reference, unit, range) in channels)
            {
                bytes.AddRange(Field(name, 20));
                bytes.AddRange(Field(reference.ToString("0.0##", CultureInfo.InvariantCulture), 10));
                bytes.AddRange(Field(unit, 6));
                bytes.AddRange(Field(range.ToString("0.0##", CultureInfo.InvariantCulture), 10));
                bytes.AddRange(Field("", 38));
            }
            // The rate field is days, hours, minutes, seconds and tenths, so 01 in the hours place
            // means hourly, matching AddHours below.
            bytes.AddRange(Field("00 01 00 00 0", 13));
            bytes.AddRange(Field("T", 4));
            // Times are written seconds first and year last. The 17-character text is padded to 19
            // here and fills the end-time field exactly.
            bytes.AddRange(Field(start.ToString("ss:mm:HH dd/MM/yy", CultureInfo.InvariantCulture), 19));
            // The end time is the last sample: three values end two hours after start.
            bytes.AddRange(Field(start.AddHours(pressures.Length - 1).ToString("ss:mm:HH dd/MM/yy", CultureInfo.InvariantCulture), 17));
            for (int i = 0; i < pressures.Length; i++)
            {
                foreach (var (value, channel) in new[] { (pressures[i], channels[0]), (temperatures[i], channels[1]) })
                {
                    // Values are stored in base 250, low byte first. For example, 1031.0 cmH2O
                    // gives step (31 × 30000 / 1000) = 930, stored as 180 then 3.
                    int step = (int)Math.Round((value - channel.Item2) * 30000 / channel.Item4);
                    bytes.Add((byte)(step % 250));
                    bytes.Add((byte)(step / 250));
                }
            }
            // The end byte after the last record.
            bytes.Add(0xFD);
            return bytes.ToArray();
        }

        private static IEnumerable<byte> Field(string text, int length)
        {
            // Pads or cuts the text to length. Each char becomes its low byte, so ° is written as
            // 0xB0.
            return text.PadRight(length).Substring(0, length).Select(c => (byte)c);
        }
    }
}
