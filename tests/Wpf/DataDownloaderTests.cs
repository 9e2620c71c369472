// DataDownloader's Bluetooth download (DownloadBLE) against the stand-in Diver Link of stubs/Windows.Devices,
// through DiverField.BLECommunicator's BLEDeviceMonitor, as MonitoringPointViewModel drives it; and its cable
// download (Download) from the stand-in Diver of stubs/CableDiver in SerialConnection's place.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DiverField.BLECommunicator;
using DiverField.Core.Domain;
using DiverField.WpfClient.Services;
using StandIn.Cable;
using Windows.Devices.StandIn;
using Xunit;
using Logger = DiverOffice.BL.Logger;

namespace Tests.Wpf
{
    /// <summary>
    /// A new instance is built for each test, so every test gets its own Diver, Diver Link, monitor
    /// and project folder, and Dispose undoes the link's registration.
    /// </summary>
    public class DataDownloaderTests : IDisposable
    {
        /// <summary>
        /// A fixed start time, so the sample times that the downloader derives can be compared
        /// exactly.
        /// </summary>
        private static readonly DateTime StartTime = new DateTime(2026, 3, 1, 12, 0, 0);

        /// <summary>
        /// The serial-number string carries padding and other fields around "AB123", and that value
        /// is cut out at a fixed position in Download.
        /// </summary>
        private readonly Diver _diver = new Diver
        {
            TypeAndFirmware = "19: TD-Diver : V1.24",
            SerialNumber = "  05 AB123  219 TD-Diver            ",
            Location = "MP-01",
            Status = "STARTED",
            StartTime = StartTime,
            Clock = StartTime.AddHours(1),
        };
        /// <summary>
        /// Static, so it keeps counting across the instances of all tests; it gives each link a
        /// different last address byte.
        /// </summary>
        private static int _links;
        private readonly DiverLink _link;
        private readonly BLEDeviceMonitor _monitor = new BLEDeviceMonitor();
        /// <summary>
        /// A fresh folder per instance, so DAT files written by one test are never read by another.
        /// </summary>
        private readonly string _projectFolder = Path.Combine(Path.GetTempPath(), "DataDownloaderTests-" + Guid.NewGuid().ToString("N"));

        public DataDownloaderTests()
        {
            // Two channels, in the order in which the series' Parameters[0] and Parameters[1] are
            // checked.
            _diver.Channels.Add(new DiverChannel { Name = "PRESSURE", Unit = "cmH2O", Range = 1500, Value = 1010.25 });
            _diver.Channels.Add(new DiverChannel { Name = "TEMPERATURE", Unit = "°C", Reference = -20, Range = 100, Value = 9.5 });
            // The counter's value in two hex digits finishes the link's address, so no two
            // instances register the same Id.
            _link = new DiverLink("Diver Link 54322", "c0:4b:b2:2a:12:" + Interlocked.Increment(ref _links).ToString("x2")) { Diver = _diver };
            // The link must be registered before ConnectAsync looks it up by Id.
            StandInRadio.Add(_link);
        }

        public void Dispose()
        {
            // try/finally removes the link even when disconnecting throws, so a failed test leaves
            // no link in StandInRadio for later tests.
            try
            {
                // Dispose is synchronous, so it blocks on the disconnect.
                _monitor.DisconnectAsync().Wait();
            }
            finally
            {
                StandInRadio.Remove(_link);
            }
        }

        /// <summary>Connects, reads the Diver's settings into a logger and downloads as MonitoringPointViewModel does.</summary>
        private async Task<DownloadResult> Download(Func<int, bool> progressNotify, CancellationTokenSource cancellation)
        {
            // Every later step reads from a connected monitor, so a failed connect stops the test
            // here.
            Assert.True((await _monitor.ConnectAsync(_link.Id)).IsSuccess);
            _monitor.SendCommandsToReadSettings();
            var settings = _monitor.DiverSettings;
            // For a type string such as "19: TD-Diver : V1.24", the first two characters read in
            // base 10 give type 19.
            var logger = new Logger { TypeID = Convert.ToInt32(settings.TypeAndFirmwareVersion.Substring(0, 2), 10) };
            logger.InitBLE();
            // Five characters from index 5 take "AB123" out of a serial string laid out like the
            // Diver's "  05 AB123  219 ...".
            logger.SerialNumber = settings.SerialNumber.Substring(5, 5);
            logger.Location = settings.Location.Trim();
            // The free-memory count is read as six characters from index 14 of the
            // status-and-memory string, trimmed.
            logger.MemoryLeft = Convert.ToInt32(settings.StatusAndMemory.Substring(14, 6).Trim(), 10);
            _monitor.SelectDiverLogger();

            var downloader = new DataDownloader();
            // DownloadBLE reports its end only through BluetoothDownloadCompleted, so the event's
            // result is passed into a task that can be awaited; TrySetResult ignores any later
            // raising.
            var completed = new TaskCompletionSource<DownloadResult>();
            downloader.BluetoothDownloadCompleted += (sender, e) => completed.TrySetResult(e.DownloadResult);
            downloader.DownloadBLE(logger, new DownloadContext
            {
                DataSeries = new DataSeries { FieldWorkIsDone = false },
                ProgressNotify = progressNotify,
                Settings = new ApplicationSettings(),
                CurrentProjectFolder = _projectFolder
            }, cancellation.Token, _monitor);

            // A 30-second bound turns a download that never raises its event into a failure
            // instead of a hung test.
            Assert.Same(completed.Task, await Task.WhenAny(completed.Task, Task.Delay(TimeSpan.FromSeconds(30))));
            return completed.Task.Result;
        }

        [Fact]
        public async Task BluetoothDownloadGivesTheDiversSeriesItsChartAndDatFile()
        {
            _diver.Records.AddRange(new[] { new[] { 1012.5, 9.9 }, new[] { 1011.0, 10.1 }, new[] { 1009.75, 10.3 } });
            int lastProgress = 0;

            // The progress callback returns false, so it never asks the download to stop; it only
            // keeps the last value it was given.
            DownloadResult result = await Download(p => { lastProgress = p; return false; }, new CancellationTokenSource());

            Assert.True(result.IsCompleted);
            Assert.True(result.IsSuccess);
            Assert.Equal(100, lastProgress);
            Assert.Equal(StartTime, result.DataSeries.StartTime);
            Assert.Equal(new[] { 1012.5, 1011.0, 1009.75 },
                result.DataSeries.Parameters[0].DataPoints.Select(p => Math.Round((double)p.ParameterValue, 2)));
            Assert.Equal(new[] { 9.9, 10.1, 10.3 },
                result.DataSeries.Parameters[1].DataPoints.Select(p => Math.Round((double)p.ParameterValue, 2)));
            // The third record is expected 30 minutes after the start, which puts the records 15
            // minutes apart.
            Assert.Equal(StartTime.AddMinutes(30), result.DataSeries.Parameters[0].DataPoints.Last().ParameterTime);
            Assert.Equal(3, result.Graph.Parameters[0].DataPoints.Count);
            Assert.StartsWith("MP-01_", result.DatFileName);
            // The DAT name starts with the point's location and ends with the serial number cut
            // out in Download.
            Assert.EndsWith("_AB123.DAT", result.DatFileName);
            // The file written under the project folder's DAT subfolder must hold exactly the
            // bytes that the result reports as raw.
            Assert.Equal(result.RawData, File.ReadAllBytes(Path.Combine(_projectFolder, "DAT", result.DatFileName)));
        }

        [Fact]
        public async Task CancelledBluetoothDownloadEnds()
        {
            // 200 records give the download enough length for progress to be reported before it
            // ends.
            _diver.Records.AddRange(Enumerable.Range(0, 200).Select(i => new[] { 1000.0 + i, 10.0 }));
            var cancellation = new CancellationTokenSource();

            // The monitoring point's cancel sets its flag, which the next progress report returns, and cancels the token.
            DownloadResult result = await Download(p => { cancellation.Cancel(); return true; }, cancellation);

            Assert.True(result.IsCancelled);
            Assert.False(result.IsCompleted);
            // After a cancel the monitor is expected to drop its connection; SpinUntil polls for
            // up to 10 seconds.
            Assert.True(SpinWait.SpinUntil(() => !_monitor.IsConnected, TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public async Task BluetoothDownloadCancelledWhileTheHeaderIsReadEnds()
        {
            _diver.Records.Add(new[] { 1012.5, 9.9 });
            var cancellation = new CancellationTokenSource();
            // The cancel comes as the first header block arrives, before the downloader's handler of that block runs.
            _monitor.DiverHeaderDownloaded += (sender, e) => cancellation.Cancel();

            // Progress never asks for a stop here, so only the token cancelled by the header
            // handler can end the download.
            DownloadResult result = await Download(p => false, cancellation);

            Assert.True(result.IsCancelled);
            Assert.False(result.IsCompleted);
        }

        /// <summary>A Diver on the cable whose first read at one memory address gets no reply.</summary>
        private class DroppingCableDiver : CableDiver, DiverOffice.BL.ILoggerConnection
        {
            /// <summary>
            /// Cleared on the first match, so only one read fails and the retry gets through.
            /// </summary>
            public string DroppedAddress { get; set; }

            void DiverOffice.BL.ILoggerConnection.SendAndReceive(string strCommand, int nExpectedDataLength, out byte[] obytesReceived)
            {
                if (DroppedAddress != null && strCommand.Contains("\u0002" + DroppedAddress))
                {
                    DroppedAddress = null;
                    throw new DiverOffice.BL.CommunicationException("No reply");
                }

                // Any other command goes to CableDiver's own SendAndReceive, which answers as the
                // Diver would.
                SendAndReceive(strCommand, nExpectedDataLength, out obytesReceived);
            }
        }

        [Fact]
        public async Task CableDownloadRetriedBeforeItsFirstDataBlockWritesTheDatFileOnce()
        {
            var diver = new DroppingCableDiver { TypeId = 19, Firmware = "V1.24", SerialNumber = "AB123", Location = "MP-01", Status = "STARTED", StartTime = StartTime, DroppedAddress = "00200" };
            diver.Channels.Add(new CableDiverChannel { Name = "PRESSURE", Unit = "cmH2O", Range = 1500 });
            diver.Channels.Add(new CableDiverChannel { Name = "TEMPERATURE", Unit = "°C", Reference = -20, Range = 100 });
            diver.Records.AddRange(Enumerable.Range(0, 100).Select(i => new[] { 1000.0 + i, 10.0 }));
            var logger = new Logger();
            typeof(Logger).GetField("m_conn", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(logger, diver);
            typeof(Logger).GetField("m_loggerImp", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(logger, new DiverOffice.BL.LoggerImpDefault(diver));
            logger.ConnectedDevice = DiverOffice.BL.TypeOfConnectedDevice.Diver;
            // Settings must be read from the Diver before a download, and the first read must
            // succeed.
            Assert.True(logger.ReadSettings());

            // The header (280 bytes) and the rest of its last 256-byte block are written to the DAT file, then the first
            // whole data block (0x200) gets no reply and the download is tried again.
            DownloadResult result = await new DataDownloader().Download(logger, new DownloadContext
            {
                DataSeries = new DataSeries { FieldWorkIsDone = false },
                ProgressNotify = p => false,
                Settings = new ApplicationSettings(),
                CurrentProjectFolder = _projectFolder
            }, CancellationToken.None, DiverOffice.BL.Baudrate.Bd19200);

            Assert.True(result.IsCompleted);
            // Null shows that the drop really happened, so the retry path ran.
            Assert.Null(diver.DroppedAddress);
            // All 100 records arrive despite the failed first attempt.
            Assert.Equal(100, result.DataSeries.Parameters[0].DataPoints.Count);
            // The file matches the raw data byte for byte, which fails if the retry appended the
            // header to what the first attempt already wrote.
            Assert.Equal(result.RawData, File.ReadAllBytes(Path.Combine(_projectFolder, "DAT", result.DatFileName)));
        }
    }
}
