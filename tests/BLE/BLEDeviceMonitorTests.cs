// The Bluetooth jobs of DiverField.BLECommunicator (BLEDeviceWatcher, BLEDeviceMonitor) against the stand-in
// Diver Link of stubs/Windows.Devices, which answers from the Diver data set up here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DiverField.BLEAdapter.Events;
using DiverField.BLEAdapter.Schema;
using DiverField.BLECommunicator;
using DiverOffice.BL;
using DiverOffice.BLEAdapter.Schema;
using Windows.Devices.Bluetooth;
using Windows.Devices.StandIn;
using Xunit;

namespace Tests.BLE
{
    /// <summary>
    /// Each test method runs on a new instance, so the constructor puts one DiverLink on
    /// StandInRadio and Dispose takes it off again; Dispose also turns the radio back on, because
    /// the watcher test switches it off.
    /// </summary>
    public class BLEDeviceMonitorTests : IDisposable
    {
        /// <summary>
        /// A fixed start time lets the settings, end time and record times be asserted exactly
        /// rather than within a window.
        /// </summary>
        private static readonly DateTime StartTime = new DateTime(2026, 3, 1, 12, 0, 0);

        /// <summary>
        /// Its live pressure of 1010.25 is what ActualData must show, and its serial number is what
        /// DiverSettings must hold while the Diver logger is selected.
        /// </summary>
        private readonly Diver _diver = NewDiver("19: TD-Diver : V1.24", "  05 AB123  219 TD-Diver            ", "MP-01", 1010.25);
        /// <summary>
        /// Its live pressure of 1013.5 is what ActualBaroData must show, and its serial number is
        /// what DiverSettings must hold after SelectBaroLogger.
        /// </summary>
        private readonly Diver _barometer = NewDiver("23: Diver    : V1.24", "  02 54321  223 Baro                ", "LINK", 1013.5);
        private readonly DiverLink _link;
        private readonly BLEDeviceMonitor _monitor = new BLEDeviceMonitor();

        public BLEDeviceMonitorTests()
        {
            // The link carries both loggers; tests set Diver to null later to take the Diver off
            // the cable while the link stays reachable.
            _link = new DiverLink("Diver Link 54321", "c0:4b:b2:2a:11:4c") { Diver = _diver, Barometer = _barometer };
            StandInRadio.Add(_link);
        }

        public void Dispose()
        {
            // Dispose is synchronous, so the disconnect is waited on before the link leaves the
            // radio.
            _monitor.DisconnectAsync().Wait();
            StandInRadio.Remove(_link);
            StandInRadio.IsOn = true;
        }

        /// <summary>
        /// Builds a logger that is already started, whose clock runs one hour past its start, with
        /// two channels and three records.
        /// </summary>
        private static Diver NewDiver(string typeAndFirmware, string serialNumber, string location, double pressure)
        {
            var diver = new Diver
            {
                TypeAndFirmware = typeAndFirmware,
                SerialNumber = serialNumber,
                Location = location,
                Status = "STARTED",
                StartTime = StartTime,
                Clock = StartTime.AddHours(1),
            };
            // Channel order sets the order of the values: pressure comes first in ActualData and
            // as parameters[0] after a download, and temperature comes second.
            diver.Channels.Add(new DiverChannel { Name = "PRESSURE", Unit = "cmH2O", Range = 1500, Value = pressure });
            diver.Channels.Add(new DiverChannel { Name = "TEMPERATURE", Unit = "°C", Reference = -20, Range = 100, Value = 9.5 });
            // Each record holds a pressure and a temperature. Three records at the link's M15
            // sample rate span 2 × 15 = 30 minutes, which is the EndTime the download test
            // expects.
            diver.Records.AddRange(new[] { new[] { 1012.5, 9.9 }, new[] { 1011.0, 10.1 }, new[] { 1009.75, 10.3 } });
            return diver;
        }

        private async Task Connect()
        {
            // The result is asserted here, so a test whose connection fails stops at the connect
            // and not at a later read.
            Assert.True((await _monitor.ConnectAsync(_link.Id)).IsSuccess);
        }

        /// <summary>
        /// Writes the memory offset as five hex digits, so 0 gives "00000" and 128 gives "00080".
        /// ExpectedDataLength tells the monitor how many reply bytes belong to the command.
        /// </summary>
        private void SendM80(int offset)
        {
            var command = new LoggerCommand();
            command.Construct("M80", $"{offset:X5}");
            _monitor.SendValueToCharacteristic(command.ConstructedCommand, command.ExpectedDataLength);
        }

        /// <summary>
        /// Values in the replies sit in fields ten characters wide, so only the first ten
        /// characters are parsed. Invariant culture makes "1010.25" read with a dot whatever the
        /// current culture is.
        /// </summary>
        private static double Number(string text)
        {
            return double.Parse(text.Substring(0, 10), CultureInfo.InvariantCulture);
        }

        [Fact]
        public void WatcherFindsDiverLinksAndFollowsThem()
        {
            Assert.True(BLEDeviceWatcher.IsBluetoothEnabled());
            var watcher = new BLEDeviceWatcher(DeviceSelector.All);
            var added = new List<WatcherDevice>();
            var updated = new List<WatcherDevice>();
            var removed = new List<WatcherDevice>();
            watcher.DeviceAdded += (sender, e) => added.Add(e.Device);
            watcher.DeviceUpdated += (sender, e) => updated.Add(e.Device);
            watcher.DeviceRemoved += (sender, e) => removed.Add(e.Device);

            // The assertions follow Start without waiting, so the devices already on the radio
            // must be reported before Start returns.
            watcher.Start();
            WatcherDevice found = Assert.Single(added, d => d.Id == _link.Id);
            // The list view shows the name with a hyphen and the address in upper case.
            Assert.Equal("Diver-Link 54321", found.NameForListView);
            Assert.Equal("C0:4B:B2:2A:11:4C", found.IdForListView);
            Assert.True((bool)found.Properties["System.Devices.Aep.Bluetooth.Le.IsConnectable"]);

            // A single change of IsConnectable must raise exactly one DeviceUpdated, and that
            // event carries the new property value.
            _link.IsConnectable = false;
            Assert.False((bool)Assert.Single(updated).Properties["System.Devices.Aep.Bluetooth.Le.IsConnectable"]);
            StandInRadio.Remove(_link);
            Assert.Equal(_link.Id, Assert.Single(removed).Id);

            // Stop is called twice; the second call must not throw.
            watcher.Stop();
            watcher.Stop();
            // With the radio off, IsBluetoothEnabled reports false; Dispose turns the radio back
            // on for the next test.
            StandInRadio.IsOn = false;
            Assert.False(BLEDeviceWatcher.IsBluetoothEnabled());
        }

        [Fact]
        public async Task ConnectsChecksTheDiverBehindTheLinkDisconnectsAndReconnects()
        {
            // A separate monitor is used for the unknown id, so _monitor is left untouched.
            Assert.False((await new BLEDeviceMonitor().ConnectAsync("BluetoothLE#unknown")).IsSuccess);

            await Connect();
            Assert.True(_monitor.IsConnected);
            // The E1 status read is what fills DiverConnectionStatus; before the read, the status
            // is not asserted.
            _monitor.SendCommandToReadE1Status();
            Assert.True(_monitor.DiverConnectionStatus.IsConnected);

            await _monitor.DisconnectAsync();
            Assert.False(_monitor.IsConnected);
            // The link itself must also see the disconnect, not just the monitor's flag.
            Assert.False(_link.IsConnected);

            // The Diver is taken off the link's cable; the same monitor connects again and gets its replies.
            _link.Diver = null;
            await Connect();
            _monitor.SendCommandToReadE1Status();
            Assert.False(_monitor.DiverConnectionStatus.IsConnected);
            // With the cable present but no Diver on it, the status names that case rather than a
            // general error.
            Assert.Equal(E1StatusCodes.DXTCableConnectedDiverNotConnected, _monitor.DiverConnectionStatus.E1StatusCode);

            // Connecting again without a disconnect sets the link up anew, and the replies still come.
            await Connect();
            _monitor.SendCommandToReadE1Status();
            Assert.Equal(E1StatusCodes.DXTCableConnectedDiverNotConnected, _monitor.DiverConnectionStatus.E1StatusCode);
        }

        [Fact]
        public async Task AfterDisconnectAndConnectOneWatcherFollowsTheConnection()
        {
            // Disconnecting and then connecting twice must leave a single connection watcher
            // behind.
            await Connect();
            await _monitor.DisconnectAsync();
            await Connect();
            await Connect();
            int updates = 0;
            _monitor.DeviceConnectionUpdated += (sender, e) => updates++;

            // The link goes out of range and another Diver Link connects; the watcher hears every device container.
            StandInRadio.Remove(_link);
            var other = new DiverLink("Diver Link 12345", "c0:4b:b2:2a:11:4d");
            StandInRadio.Add(other);
            (await BluetoothLEDevice.FromIdAsync(other.Id)).Dispose();
            StandInRadio.Remove(other);
            // Only one DeviceConnectionUpdated arrives while _link leaves and the other link comes
            // and goes. A watcher left over from the repeated connects would raise this count.
            Assert.Equal(1, updates);

            // The link comes back and Windows connects it again: notifications are turned on again and the replies come.
            StandInRadio.Add(_link);
            // Reconnecting the same link raises the second update. The E1 read that follows only
            // succeeds if notifications were turned on again.
            await BluetoothLEDevice.FromIdAsync(_link.Id);
            Assert.Equal(2, updates);
            _monitor.SendCommandToReadE1Status();
            Assert.True(_monitor.DiverConnectionStatus.IsConnected);
        }

        [Fact]
        public async Task ReadsTheDiverSettings()
        {
            await Connect();
            // Fills DiverSettings from a series of reads; the asserts below pick fields out of the
            // reply strings.
            _monitor.SendCommandsToReadSettings();

            DiverSettingsResponse settings = _monitor.DiverSettings;
            Assert.Equal(_diver.TypeAndFirmware, settings.TypeAndFirmwareVersion);
            Assert.Equal(_diver.SerialNumber, settings.SerialNumber);
            // Two channels, as NewDiver adds pressure and temperature.
            Assert.Equal(2, settings.NumberOfChannels);
            Assert.Equal("MP-01", settings.Location.Trim());
            Assert.Equal("M15", settings.SampleRate);
            // StatusAndMemory keeps the status in characters 0–12 and the memory figure in
            // characters 14–19.
            Assert.Equal("STARTED", settings.StatusAndMemory.Substring(0, 13).Trim());
            Assert.Equal("997", settings.StatusAndMemory.Substring(14, 6).Trim());
            // PresureRange holds the value in its first ten characters and the unit in the next
            // six, for example 1500 followed by cmH2O.
            Assert.Equal(1500, Number(settings.PresureRange));
            Assert.Equal("cmH2O", settings.PresureRange.Substring(10, 6).Trim());
            // The Diver clock keeps running after NewDiver sets it, so the read value only has to
            // fall from one second before to thirty seconds after the one-hour mark.
            Assert.InRange(Utility.GetDateTimeFromString(settings.Clock), StartTime.AddHours(1).AddSeconds(-1), StartTime.AddHours(1).AddSeconds(30));
            // StartDateTime is in the reversed date format and so is parsed with the Reverse
            // helper.
            Assert.Equal(StartTime, Utility.GetDateTimeFromStringReverse(settings.StartDateTime));
        }

        [Fact]
        public async Task ReadsLiveValuesBuildsTheBaroLinkSettingsAndSwitchesChannel()
        {
            await Connect();
            _monitor.SendCommandsToReadSettings();
            // The live reads need the settings read first; they fill ActualData from the Diver and
            // ActualBaroData from the barometer.
            _monitor.SendCommandsToReadActualData();
            Assert.Equal(1010.25, Number(_monitor.DiverSettings.ActualData));
            Assert.Equal(9.5, Number(_monitor.DiverSettings.ActualData.Substring(10)));
            Assert.Equal(1013.5, Number(_monitor.DiverSettings.ActualBaroData));

            // The location gets "-B" appended. The serial number keeps "  05 " and " 219 " from
            // the Diver's serial and puts in the barometer's number 54321. ActualData is taken
            // over from ActualBaroData.
            _monitor.SetBaroLinkSettings();
            Assert.Equal("MP-01-B", _monitor.BaroLinkSettings.Location);
            Assert.Equal("  05 54321  219 ", _monitor.BaroLinkSettings.SerialNumber.Substring(0, 16));
            Assert.Equal(_monitor.DiverSettings.ActualBaroData, _monitor.BaroLinkSettings.ActualData);

            // Once a logger is selected, later settings reads go to it until the other one is
            // selected.
            _monitor.SelectBaroLogger();
            _monitor.SendCommandsToReadSettings();
            Assert.Equal(_barometer.SerialNumber, _monitor.DiverSettings.SerialNumber);
            _monitor.SelectDiverLogger();
            _monitor.SendCommandsToReadSettings();
            Assert.Equal(_diver.SerialNumber, _monitor.DiverSettings.SerialNumber);
        }

        [Fact]
        public async Task DownloadsTheMemoryInM80BlocksIntoADataSeries()
        {
            await Connect();
            // RunContinuationsAsynchronously keeps the awaiting code from running inline on the
            // thread that raised the event.
            var header = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            _monitor.DiverHeaderDownloaded += (sender, e) => header.TrySetResult(e.HeaderData);
            SendM80(0);
            byte[] first = await header.Task;
            // A reply has a 5-byte prefix followed by 128 data bytes. The header length is 280
            // bytes and grows by 84 for each of the two channels.
            Assert.False(new LoggerDataFile(first.Skip(5).Take(128).ToArray()).IsLoggerDataFileEmpty(out int headerLength));
            Assert.Equal(95 + 84 * 2 + 17, headerLength);

            // As DataDownloader does, each block's handler asks for the next block until the data end.
            var memory = new List<byte>();
            var downloaded = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var handlers = new List<Task>();
            int offset = 0;
            // Each reply's work moves to Task.Run, so the next SendM80 is not sent from inside the
            // event raised for the previous reply. The tasks are kept so they can be awaited at
            // the end.
            _monitor.DiverDataDownloaded += (sender, e) => handlers.Add(Task.Run(() =>
            {
                // Finds how many of the 128 bytes after the prefix are data, and sets end at the
                // data end and ok when the block is valid. The last argument is true only for the
                // block at offset 0.
                int size = Utility.CheckActualSizeForPureData(e.DiverData, 5, 128, out bool end, out bool ok, offset == 0);
                memory.AddRange(e.DiverData.Skip(5).Take(size));
                try
                {
                    if (end || !ok)
                    {
                        downloaded.SetResult(ok);
                    }
                    else
                    {
                        // The offset is advanced before the send. Handlers run one after another,
                        // because only the previous handler asks for the next block.
                        SendM80(offset += 128);
                    }
                }
                catch (Exception ex)
                {
                    downloaded.TrySetException(ex);
                }
            }));
            // With IsDataDownload set, M80 replies arrive on DiverDataDownloaded; the earlier
            // SendM80(0) was answered on DiverHeaderDownloaded.
            _monitor.IsDataDownload = true;
            SendM80(0);
            Assert.True(await downloaded.Task);
            // Waits for every handler, so none is still sending when the Diver is removed.
            await Task.WhenAll(handlers.ToArray());

            // Every reply released its sender once: a command the Diver, now gone, leaves unanswered times out.
            _link.Diver = null;
            // With no Diver on the cable, the read gets no answer, throws CommunicationException,
            // and leaves the E1 status at ErrorResponse.
            Assert.Throws<CommunicationException>(() => _monitor.SendCommandsToReadActualData());
            Assert.Equal(E1StatusCodes.ErrorResponse, _monitor.DiverConnectionStatus.E1StatusCode);

            // Parsing order matters: first the series settings, then the fixed information with
            // the parameter count, then each parameter's settings, and last ReadRecords, which
            // fills each parameter's Records.
            var file = new LoggerDataFile(memory.ToArray());
            DataSeriesSettings settings = file.ReadDataSeriesSettingInDatFile();
            var basic = new LoggerUnchangeableInformation(settings.SerialInformation);
            var parameters = Enumerable.Range(0, basic.NumberOfParameters).Select(i => file.ReadLoggerParameterSettingsInDatFile(basic.TypeID, i)).ToArray();
            file.ReadRecords(settings, basic, parameters);
            Assert.Equal(("MP-01", true), file.GetLocationName());
            Assert.Equal(StartTime, settings.StartTime);
            Assert.Equal(StartTime.AddMinutes(30), settings.EndTime);
            Assert.Equal(new[] { 1012.5, 1011.0, 1009.75 }, parameters[0].Records.Records.Values.Select(r => Math.Round(r.CurrentValue, 2)));
            Assert.Equal(new[] { 9.9, 10.1, 10.3 }, parameters[1].Records.Records.Values.Select(r => Math.Round(r.CurrentValue, 2)));
            // The second record lies one 15-minute sample interval after the start.
            Assert.Equal(StartTime.AddMinutes(15), parameters[1].Records.Records.Values.ElementAt(1).DateTime);
        }
    }
}
