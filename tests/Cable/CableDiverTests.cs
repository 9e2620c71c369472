/*
 * Drives the LoggerImpNN classes, and the Logger, DiverProgrammer and controller layers above
 * them, against a CableDiver object that holds the type, firmware, settings, channels, records,
 * memory and calibration table the commands read and write. Most tests build a CableDiver, either
 * wrap it in a LoggerImp directly or put it into a Logger through OnCable, issue writes or reads,
 * and compare the replies with the CableDiver's own fields. The controller tests first drop the
 * shared LoggerController instance so GetInstance builds a new Logger, reroute that Logger's
 * private fields to the CableDiver, and dispose the shared controller instances in finally blocks
 * so later tests start clean.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DiverField.WpfClient.Services;
using DiverOffice.BL;
using DiverOffice.BL.CtdUserCalibration;
using StandIn.Cable;
using Xunit;

namespace Tests.Cable
{
    // The Diver jobs over the cable, through the LoggerImpNN classes the program picks by type (starting and CTD-24
    // calibration through Logger, DiverProgrammer and the controllers), with the stand-in Diver in SerialConnection's
    // place (the real cable needs Windows' serial port).
    public class CableDiverTests
    {
        /// <summary>
        /// A three-channel logger of the given type. Its channel order (pressure, temperature,
        /// conductivity) becomes the parameter order in downloads and live values.
        /// </summary>
        private static CableDiver Ctd(int typeId)
        {
            var diver = new CableDiver
            {
                TypeId = typeId, Firmware = "V1.05", SerialNumber = "CD417", BatteryUsed = 12, Location = "Well 7",
                SampleMethod = "T", SampleRate = "M10", ConductivityType = "Conductivity", Clock = new DateTime(2026, 3, 2, 9, 30, 0)
            };
            diver.Channels.Add(new CableDiverChannel { Name = "PRESSURE", Unit = "cmH2O", Reference = 0, Range = 2000, Value = 1012.4 });
            diver.Channels.Add(new CableDiverChannel { Name = "TEMPERATURE", Unit = "°C", Reference = -20, Range = 100, Value = 11.25 });
            diver.Channels.Add(new CableDiverChannel { Name = "CONDUCTIVITY", Unit = "mS/cm", Reference = 0, Range = 30, Value = 0.845 });
            return diver;
        }

        /// <summary>
        /// Used with reflection to reach the private fields of Logger and LoggerController.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        // The Diver in SerialConnection's place under a Logger (its constructor joins a SerialConnection).
        private static Logger OnCable(Logger logger, CableDiver diver)
        {
            // Both fields are replaced, so calls through the Logger reach the CableDiver. If
            // either private field is renamed, GetField returns null and this line throws.
            typeof(Logger).GetField("m_conn", Private).SetValue(logger, diver);
            typeof(Logger).GetField("m_loggerImp", Private).SetValue(logger, new LoggerImpDefault(diver));
            return logger;
        }

        /// <summary>
        /// Clocks keep running during a test, so times read back are accepted within five seconds
        /// either way.
        /// </summary>
        private static void AssertNear(DateTime expected, DateTime actual)
        {
            Assert.InRange(actual, expected.AddSeconds(-5), expected.AddSeconds(5));
        }

        [Fact]
        public void IdentifiesTheDiverAndPicksItsImplementation()
        {
            var diver = new CableDiver { TypeId = 21, Firmware = "V1.23" };
            var imp = new LoggerImpDefault(diver);

            // ReadType sets imp.TypeID and tells the diver which type asked, as TypeIdOfCaller
            // shows. The firmware sits at characters 15–19 of the reply.
            string typeAndFirmware = imp.ReadType();

            Assert.Equal(21, imp.TypeID);
            Assert.Equal(21, diver.TypeIdOfCaller);
            Assert.Equal("V1.23", typeAndFirmware.Substring(15, 5));
            var logger = new Logger();
            Assert.IsType<LoggerImp21>(logger.CreateLoggerImp(imp.TypeID));
            diver.TypeId = 52;
            imp.ReadType();
            // Type 52 has no class of its own, so CreateLoggerImp falls back to LoggerImpDefault.
            Assert.IsType<LoggerImpDefault>(logger.CreateLoggerImp(imp.TypeID));
        }

        [Fact]
        public void ReadsTheSettingsTheDiverHolds()
        {
            var diver = Ctd(17);
            diver.Status = "STARTED";
            diver.Records.Add(new[] { 1000.0, 10.0, 0.8 });
            var imp = new LoggerImp17(diver);
            var logger = new Logger { TypeID = 17 };

            Assert.Equal("Well 7", imp.ReadLocation().Trim());
            Assert.Equal("T", imp.ReadSampleMethod().Trim());
            Assert.Equal("M10", imp.ReadSampleRate());
            // The M10 rate comes back as days, then hh:mm:ss, then the method: "00 00:10:00"
            // followed by "0T".
            Assert.Equal("00 00:10:00 0T   ", imp.ReadSampleMethodAndRateDataSeries());
            // A ten-character value field followed by a six-character unit field.
            Assert.Equal("2000.0    cmH2O ", imp.ReadPressureRange());
            // Splits the range reply into the logger's ConductivityRangeValue and
            // ConductivityRangeUnit.
            logger.GetConductivityRangeValueAndUnit(imp.ReadConductivityRange());
            Assert.Equal(30, logger.ConductivityRangeValue);
            Assert.Equal("mS/cm", logger.ConductivityRangeUnit);
            Assert.Equal("Conductivity", imp.ReadConductivityType().Trim());
            string statusAndMemory = imp.ReadStatusAndMemory();
            Assert.StartsWith("START", statusAndMemory);
            // With one record stored, the memory figure in characters 14–19 equals Capacity − 1.
            Assert.Equal(imp.Capacity - 1, Convert.ToInt32(statusAndMemory.Substring(14, 6).Trim()));
            AssertNear(diver.Clock, Utility.GetDateTimeFromString(imp.GetClock()));
            // The first 16 characters give the serial number, the type and the parameter count,
            // which is 3 for the three channels.
            var serial = new LoggerUnchangeableInformation(imp.ReadSerialNumberAndBatteryAndInstrumentNumber().Substring(0, 16));
            Assert.Equal("CD417", serial.SerialNumber);
            Assert.Equal(17, serial.TypeID);
            Assert.Equal(3, serial.NumberOfParameters);
            Assert.Equal("V1.05", imp.ReadType().Substring(15, 5));
        }

        [Fact]
        public void ProgramsTheDiverAndReadsItBack()
        {
            var diver = Ctd(12);
            var imp = new LoggerImp12(diver);

            Assert.Equal("Pumping well 3", imp.WriteLocation("Pumping well 3").Trim());
            imp.WriteSampleMethod("T");
            // A one-hour rate built here reads back as "H01".
            imp.WriteSampleRate(SamplingMethod.GenerateSampleRateCommandString("1", LoggerSampleRateUnit.Hour));
            imp.WriteAltitude("250       m     ");
            // Called after WriteAltitude; the read-back below then expects 250.
            imp.MakeWrittenAltitudeWork();
            Assert.Equal("120.0     mS/cm ", imp.WriteConductivityRange("120.0     mS/cm "));
            // A CTD keeps the pressure range of its sensor: the write answers with the range it has.
            Assert.Equal("2000.0    cmH2O ", imp.WritePressureRange("5000.0    cmH2O "));
            var now = new DateTime(2026, 4, 1, 8, 0, 0);
            // After the sync, the clock is read back near the synced time, and the UTC offset
            // shows from character 26 of the serial reply.
            imp.SyncClock(now);
            imp.WriteUtcTimeZone(1);

            Assert.Equal("Pumping well 3", imp.ReadLocation().Trim());
            Assert.Equal("T", imp.ReadSampleMethod().Trim());
            Assert.Equal("H01", imp.ReadSampleRate());
            Assert.Equal("250", imp.ReadAltitude().Substring(0, 10).Trim());
            Assert.Equal("120.0     mS/cm ", imp.ReadConductivityRange());
            // The rejected pressure range write leaves the channel at its original 2000.
            Assert.Equal(2000, diver.Channels[0].Range);
            AssertNear(now, Utility.GetDateTimeFromString(imp.GetClock()));
            Assert.Equal("UTC+1", imp.ReadSerialNumberAndBatteryAndInstrumentNumber().Substring(26).Trim());
        }

        [Fact]
        public void ReadsBackAPumpingTestNameThatFillsItsField()
        {
            // The name is 32 characters long and fills its whole field, so it must come back
            // exactly, with nothing cut off or padded.
            const string name = "Pumping test well 3, 12 h / 30 s";
            foreach (int typeId in new[] { 15, 16, 17, 19, 24 })
            {
                // OnCable puts the CableDiver into the Logger, so the type-specific implementation
                // that CreateLoggerImp picks talks to it.
                LoggerImp imp = OnCable(new Logger(), Ctd(typeId)).CreateLoggerImp(typeId);

                Assert.True(imp.WriteNewSamplingMethodDisplayName(name));
                Assert.True(imp.ReadNewSamplingMethodDisplayName(out string readBack));
                Assert.Equal(name, readBack);
            }
        }

        [Fact]
        public async Task StartsNowStartsInTheFutureAndStops()
        {
            var diver = Ctd(21);
            // Removing conductivity leaves type 21 with pressure and temperature only.
            diver.Channels.RemoveAt(2);
            Logger logger = OnCable(new Logger(), diver);
            var programmer = new DiverProgrammer();
            Assert.True(logger.ReadSettings());
            var downloaded = new DateTime(2026, 3, 1, 12, 0, 0);
            // The stored start of new data reads back as ASCII in "ss:mm:HH dd/MM/yy" form.
            logger.UpdateNewDataDownloadSettings(downloaded);
            Assert.True(logger.ReadPartialDownloadSettings(out byte[] newDataStart));
            Assert.Equal(downloaded.ToString("ss:mm:HH dd/MM/yy", CultureInfo.InvariantCulture), Encoding.ASCII.GetString(newDataStart));

            await programmer.StartLoggerAsync(logger);
            Assert.Equal(LoggerStatus.Started, logger.Status);
            Assert.Equal("STARTED", diver.Status);
            AssertNear(diver.Clock, diver.StartTime);
            // After a start, no start of new data remains, so a partial download is refused.
            Assert.False(logger.ReadPartialDownloadSettings(out _));

            // Two days after the diver's date at 06:00; the diver must keep this exact start time.
            DateTime future = diver.Clock.Date.AddDays(2).AddHours(6);
            await programmer.StartLoggerInFutureAsync(future, logger);
            Assert.Equal(LoggerStatus.FutureStart, logger.Status);
            Assert.Equal("FUTURE START", diver.Status);
            Assert.Equal(future, diver.StartTime);

            await programmer.StopLoggerAsync(logger);
            Assert.Equal(LoggerStatus.Stopped, logger.Status);
            Assert.Equal("STOPPED", diver.Status);
        }

        [Fact]
        public void DownloadsTheMemoryToADatFileAndTurnsItIntoASeries()
        {
            var diver = Ctd(17);
            diver.StartTime = new DateTime(2026, 3, 1, 0, 0, 0);
            var recorded = new List<double[]>
            {
                new[] { 1012.4, 11.25, 0.845 }, new[] { 1013.0, 11.3, 0.85 }, new[] { 1014.2, 11.4, 0.86 },
                new[] { 1015.0, 11.5, 0.87 }, new[] { 1016.6, 11.6, 0.0 }
            };
            diver.Records.AddRange(recorded);
            var imp = new LoggerImp17(diver);

            var memory = new List<byte>();
            bool dataEnd;
            // Reads 128-byte blocks and appends each one whole, until ReadDataM80 reports the data
            // end.
            for (int offset = 0; ; offset += 128)
            {
                imp.ReadDataM80(out byte[] block, offset, out _, out dataEnd);
                memory.AddRange(block);
                if (dataEnd)
                {
                    break;
                }
            }

            // A unique file name in the temp folder; the file is deleted in finally even if an
            // assert fails.
            string datFile = Path.Combine(Path.GetTempPath(), "cable-" + Guid.NewGuid().ToString("N") + ".DAT");
            File.WriteAllBytes(datFile, memory.ToArray());
            try
            {
                var file = new LoggerDataFile(datFile);
                Assert.True(file.ValidateDatFileHeader(out _));
                Assert.False(file.IsLoggerDataFileEmpty(out int headerSize));
                // 112 + 84 × 3 = 364 bytes for the three channels.
                Assert.Equal(112 + 84 * 3, headerSize);
                DataSeriesSettings settings = file.ReadDataSeriesSettingInDatFile();
                Assert.Equal("Well 7", settings.Location);
                Assert.Equal(5, settings.NumberOfDataPoints);
                Assert.Equal(diver.StartTime, settings.StartTime);
                // Five records at M10 span 4 × 10 = 40 minutes.
                Assert.Equal(diver.StartTime.AddMinutes(40), settings.EndTime);

                var basic = new LoggerUnchangeableInformation(settings.SerialInformation);
                LoggerParameter[] parameters = Enumerable.Range(0, basic.NumberOfParameters).Select(i =>
                {
                    LoggerParameter parameter = file.ReadLoggerParameterSettingsInDatFile(basic.TypeID, i);
                    // Each parameter's ParameterID is set to its index before ReadRecords runs.
                    parameter.ParameterID = i;
                    return parameter;
                }).ToArray();
                bool[] qaqc = file.ReadRecords(settings, basic, parameters);

                Assert.Equal(new[] { ParameterType.DiverPressure, ParameterType.Temperature, ParameterType.Conductivity }, parameters.Select(p => p.ParameterType).ToArray());
                for (int i = 0; i < 3; i++)
                {
                    Assert.Equal(recorded.Select(r => r[i]), parameters[i].Records.Records.Values.Select(r => Math.Round(r.CurrentValue, 3)));
                }

                Assert.Equal(diver.StartTime.AddMinutes(10), parameters[0].Records.Keys[1]);
                // Seven flags with only index 5 set; QAQCFilter turns that flag into the
                // appQAQCMinCond message, and the last record is the only one with a conductivity
                // of 0.0.
                Assert.Equal(new[] { false, false, false, false, false, true, false }, qaqc);
                Assert.Contains(AppStrings.appQAQCMinCond, file.QAQCFilter(qaqc));
            }
            finally
            {
                File.Delete(datFile);
            }
        }

        [Fact]
        public void ReadsTheLiveValues()
        {
            var diver = Ctd(17);
            DateTime before = diver.Clock;
            // One value per channel, in channel order; the measurement time falls between the
            // clock just before the call and the diver clock after it.
            ActualValueCollection values = new LoggerImp17(diver).DownloadActualData();

            Assert.Equal(3, values.Count);
            Assert.Equal(new[] { 1012.4, 11.25, 0.845 }, Enumerable.Range(0, 3).Select(i => values[i].ParameterValueUnit.Value));
            Assert.Equal("cmH2O", values[0].ParameterValueUnit.ExportUnit);
            Assert.Equal("Conductivity", values[2].Parameter);
            Assert.Equal(ParameterType.Conductivity, values[2].ParameterType);
            Assert.InRange(values[0].MeasurementDateTime, before.AddSeconds(-1), diver.Clock);
        }

        [Fact]
        public void CalibratesTheConductivityAndRestoresTheFactoryTable()
        {
            var diver = Ctd(17);
            // Row 1 holds the factory table and row 2 the user table. Row 2 starts 7 higher in
            // every cell, so the restore below visibly changes it.
            int[] factory = { 0, 0, 1413, 5000, 12880, 80000 };
            for (int column = 0; column < 6; column++)
            {
                diver.CalibrationTable[1, column] = factory[column];
                diver.CalibrationTable[2, column] = factory[column] + 7;
            }

            // These are the temperature and calibration value the diver reports during a
            // calibration.
            diver.Temperature = 20.5;
            diver.CalibrationValue = 1398;
            var imp = new LoggerImp17(diver);

            // The 1.413 mS/cm solution: column 2, factory row 1, user row 2.
            imp.ReadCellInCalibrationReferenceTable(out string reference, 1, 2);
            Assert.Equal("1413", reference);
            // The start string holds a ten-character value and then "2+T   "; the diver keeps it
            // as CalibrationStart.
            imp.StartCalibration("1.423     2+T   ");
            Assert.Equal("1.423     2+T   ", diver.CalibrationStart);
            imp.ReadTemperature(out double temperature, out string unit);
            Assert.Equal(20.5, temperature);
            Assert.Equal("°C", unit);
            imp.ReadCalibrationValue(out string value);
            // The value read, 1398, goes into user row 2 at column 2, the column of the 1.413
            // mS/cm solution.
            imp.WriteCellInCalibrationReferenceTable(value, 2, 2);
            Assert.Equal(1398, diver.CalibrationTable[2, 2]);

            // Restoring copies factory row 1 over row 2, clears CalibrationStart and stops the
            // diver.
            Assert.True(imp.RestoreFactorySettings());
            Assert.Equal(factory, Enumerable.Range(0, 6).Select(c => diver.CalibrationTable[2, c]));
            Assert.Equal("", diver.CalibrationStart);
            Assert.Equal("STOPPED", diver.Status);

            // Through the controllers: the 1.413 mS/cm solution is announced with its own value, and the history
            // (factory row 0 with sequence number 1, then one user calibration at 1.1 times it) shows that ratio.
            diver.WriteMemory(LoggerImp.POINTER_CALIBRATION_HISTORY_CTD_17, HistoryRow17("00:00:12 01/06/25", 1, 1000));
            // History rows lie 64 bytes apart; each HistoryRow17 fills 17 + 2 + 12 = 31 of those
            // bytes.
            diver.WriteMemory(LoggerImp.POINTER_CALIBRATION_HISTORY_CTD_17 + 64, HistoryRow17("00:00:12 01/07/25", 2, 1100));
            // Dropping the shared instance makes GetInstance build a new Logger, whose private
            // m_logger is then put on the CableDiver.
            LoggerController.DisposeInstanceIfExists();
            OnCable((Logger)typeof(LoggerController).GetField("m_logger", Private).GetValue(LoggerController.GetInstance()), diver);
            try
            {
                CalibrationController calibration = CalibrationController.GetInstance(17);
                Assert.True(calibration.InitCalibration());
                Assert.True(calibration.Calibrate(CalibrationSolution.Solution1Point413));
                Assert.Equal("1.413     2+T   ", diver.CalibrationStart);

                var history = new System.Data.DataTable();
                history.Columns.Add("Value", typeof(double));
                history.Columns.Add("DateAndTime", typeof(DateTime));
                Assert.True(CalibrationHistoryController.GetInstance(17).GetCalibrationHistory(history));
                // Of the two stored rows, one value comes back: 1100 / 1000 = 1.1 at column 2,
                // compared to six decimals.
                Assert.Equal(1.1, (double)history.Rows.Cast<System.Data.DataRow>().Single()["Value"], 6);
            }
            finally
            {
                CalibrationController.DisposeInstanceIfExists();
                LoggerController.DisposeInstanceIfExists();
            }
        }

        // A CTD-Diver 12/17 history row: "ss:mm:HH dd/MM/yy", sequence number, R0..R5 as 16-bit values.
        private static byte[] HistoryRow17(string time, short sequenceNumber, short value)
        {
            // Seventeen ASCII time bytes, a 2-byte sequence number, then six 16-bit values: R0 and
            // R1 are 0, and R2 to R5 are value × 1 to × 4. BitConverter writes them in the
            // machine's byte order.
            return Encoding.ASCII.GetBytes(time).Concat(BitConverter.GetBytes(sequenceNumber))
                .Concat(new short[] { 0, 0, value, (short)(2 * value), (short)(3 * value), (short)(4 * value) }.SelectMany(BitConverter.GetBytes)).ToArray();
        }

        [Fact]
        public void CalibratesACtd24AndRestoresItsFactoryTable()
        {
            var diver = Ctd(24);
            for (int column = 0; column < 32; column++)
            {
                // Type 24 tables have 32 columns; factory row 1 holds 10000 × column.
                diver.CalibrationTable[0, column] = 5000 * column;
                diver.CalibrationTable[1, column] = 10000 * column;
            }

            // ReadHistoryData returns this date, at noon, as the time of history row 0.
            diver.WriteMemory(LoggerImp.POINTER_CONDUCTIVITY_CALIBRATION_DATA_CTD_24 + 7, Encoding.ASCII.GetBytes("2025-06-01"));
            diver.Temperature = 20;
            diver.CalibrationValue = 9400;
            LoggerController.DisposeInstanceIfExists();
            OnCable((Logger)typeof(LoggerController).GetField("m_logger", Private).GetValue(LoggerController.GetInstance()), diver);
            try
            {
                CalibrationController calibration = CalibrationController.GetInstance(24);
                Assert.True(calibration.InitCalibration());
                // 5 mS/cm reads 10000 in the factory table; at 20 °C the solution has 4523 µS/cm, read as 9400.
                Assert.True(calibration.Calibrate(CalibrationSolution.Solution5Point000));
                Assert.True(calibration.WriteResult());
                // Every cell of row 2 becomes the factory value × 1.0391, rounded; column 3, for
                // example, gives 30000 × 1.0391 = 31173.
                Assert.Equal(Enumerable.Range(0, 32).Select(c => (int)Math.Round(10000 * c * 1.0391)), Enumerable.Range(0, 32).Select(c => diver.CalibrationTable[2, c]));
                CalibrationHistoryController.GetInstance(24).ReadHistoryData(out List<CalibrationHistoryRow> history);
                // Row 0 is the factory row and row 1 the new calibration; its R[2] is 20000 ×
                // 1.0391 / 2 = 10391, that is, the factory value 10000 at column 1 of that scale
                // stored as R[2].
                Assert.Equal(new[] { 0, 1 }, history.Select(r => r.SequenceNumber));
                Assert.Equal(new DateTime(2025, 6, 1, 12, 0, 0), history[0].CalibrationTime);
                Assert.Equal(10391, history[1].R[2]);

                Assert.True(calibration.RestoreFactorySettings());
                // Row 2 is back to the factory values of row 1.
                Assert.Equal(Enumerable.Range(0, 32).Select(c => 10000 * c), Enumerable.Range(0, 32).Select(c => diver.CalibrationTable[2, c]));
            }
            finally
            {
                CalibrationController.DisposeInstanceIfExists();
                LoggerController.DisposeInstanceIfExists();
            }
        }

        [Fact]
        public void ReadsTheLifetimeDiagnosticData()
        {
            var diver = new CableDiver { TypeId = 21 };
            // Three days of daily maxima and minima: battery, temperature, humidity.
            byte[][] days = { new byte[] { 210, 208, 205 }, new byte[] { 200, 199, 190 }, new byte[] { 80, 82, 84 },
                              new byte[] { 70, 72, 74 }, new byte[] { 100, 110, 120 }, new byte[] { 50, 55, 60 } };
            for (int i = 0; i < days.Length; i++)
            {
                diver.WriteMemory(LoggerImp.POINTER_DIAGNOSTIC_LIFETIME_DATA_TD_19_21 + i * 8192, days[i]);
            }

            // ReadCalibrationDate returns this text, and the day series count from it: the third
            // point of temperature_max lies two days after it.
            diver.WriteMemory(0x1C1007, "2025-06-01".Select(c => (byte)c).ToArray());
            var imp = new LoggerImp21(diver);

            DateTime calibrationDate = DateTime.Parse(imp.ReadCalibrationDate());
            var data = new byte[6 * 8192];
            // Reads all six regions in 256-byte blocks, copying only the size bytes each block
            // reports.
            for (int offset = 0; offset < data.Length; offset += 256)
            {
                imp.GetDiagnosticLifetimeData(256, out byte[] block, offset, out int size, out _);
                Array.Copy(block, 0, data, offset, size);
            }

            Dictionary<string, List<DiagnosticDataController.DataPoint>> series =
                DiagnosticDataController.GetInstance().ParseDiagnosticDataToList(data, calibrationDate);

            Assert.Equal(new[] { 3.6, 3.58, 3.55 }, series["battery_voltage_max"].Select(p => Math.Round(p.Value, 2)));
            Assert.Equal(new[] { 5.0, 6.0, 7.0 }, series["temperature_min"].Select(p => p.Value));
            Assert.Equal(new[] { 20.0, 22.0, 24.0 }, series["relative_humidity_min"].Select(p => p.Value));
            Assert.Equal(new DateTime(2025, 6, 3), series["temperature_max"][2].Timestamp);

            // A block without the end marker: every day of it is read.
            Assert.Equal(8192, DiagnosticDataController.GetInstance().ParseDiagnosticDataToList(new byte[6 * 8192], calibrationDate)["temperature_min"].Count);
        }

        [Fact]
        public void LoggerRulesHoldForEveryDiver()
        {
            // A status set as unknown (or invalid memory) stays unknown.
            var logger = new Logger { Status = LoggerStatus.Unknown };
            Assert.Equal(LoggerStatus.Unknown, logger.Status);

            // A Diver without a stored start of new data (DXT 22, picked by type) has no partial download.
            var dxt = new Logger { TypeID = 22 };
            // InitBLE is called before the partial download read on this type 22 logger.
            dxt.InitBLE();
            Assert.False(dxt.ReadPartialDownloadSettings(out _));

            // Firmware 1.23 and up downloads at 19200 baud, whatever the number format of the culture.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // fr-FR uses a comma as decimal separator, so a culture-bound parse of the
                // firmware "V1.23" would go wrong; 19200 baud must still be chosen.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
                var diver = new CableDiver { TypeId = 21, Firmware = "V1.23" };
                Assert.Equal(Baudrate.baud19k2, new LoggerImp21(diver).SetBaudRate(Baudrate.baud19k2, diver.Firmware));
            }
            finally
            {
                // Restored in finally so the culture change cannot leak into other tests on this
                // thread.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
