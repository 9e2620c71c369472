/*
 * Lets the user pick a Bluetooth LE device whose name contains "Diver Link", connect to it and
 * hand the connection on. A watcher started in the constructor reports every device; its add,
 * update and remove events are moved onto the WPF dispatcher, where each device is recorded once
 * per Id and connectable Diver Link devices are placed in UnpairedCollection. OkButton stops the
 * scan, connects through the shared BLEDeviceMonitor, sends two logger commands and reads the
 * settings. It then raises OnDeviceSelected or OnDeviceConnectionError. GoBack stops the scan,
 * returns to the main screen and drops any open connection.
 */
namespace DiverField.WpfClient.ViewModels
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;

    using Caliburn.Micro;

    using DiverOffice.BL;

    using DiverField.BLECommunicator;
    using DiverField.BLEAdapter;

    using System.Diagnostics;
    using DiverField.BLEAdapter.Events;
    using System.Windows;
    using System.Windows.Input;
    using DiverOffice.BLEAdapter.Schema;

    #endregion

    /// <summary>
    /// Caliburn.Micro screen; the public action methods and the CanGoBack guard follow Caliburn's
    /// naming convention for view actions.
    /// </summary>
    public class BluetoothDevicePickerViewModel : Screen
    {
        #region Private Members

        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        private readonly IEventAggregator _eventAggregator;
        private readonly IShell _shell;

        /// <summary>
        /// Backing field for UnpairedCollection; only devices passing the Diver Link filter in
        /// UpdateScannedDiverLinkList are put here.
        /// </summary>
        private ObservableCollection<WatcherDevice> _unpairedCollection;
        private ObservableCollection<WatcherDevice> _pairedCollection;
        private BLEDeviceWatcher _unpairedWatcher;
        private WatcherDevice _selectedDevice;
        /// <summary>
        /// One monitor is kept for the screen's lifetime and reused for each connection attempt, so
        /// a previous connection must be closed before reconnecting.
        /// </summary>
        private BLEDeviceMonitor _bleDeviceMonitor;
        /// <summary>
        /// Every device the watcher reports, whatever its name, with at most one entry per Id; it
        /// is kept even after removal events so an earlier name can be carried forward.
        /// </summary>
        private List<WatcherDevice> _scannedDiverLinkDevices;

        private bool _isBusy;
        private bool _isConnecting;

        #endregion

        #region Public Events

        /// <summary>
        /// Raised with the connected monitor once connection and settings reading have both
        /// succeeded.
        /// </summary>
        public event EventHandler<BLEDeviceMonitor> OnDeviceSelected;
        /// <summary>
        /// Raised with the monitor's connection status when connecting or reading settings fails.
        /// </summary>
        public event EventHandler<DiverConnectedEventArgs> OnDeviceConnectionError;

        #endregion

        #region Constructor

        public BluetoothDevicePickerViewModel(
            IEventAggregator eventAggregator,
            IShell shell)
        {
            _eventAggregator = eventAggregator;
            _shell = shell;

            // Stays busy until the first watcher report has been processed, which sets it back to
            // false.
            IsBusy = true;

            _unpairedCollection = new ObservableCollection<WatcherDevice>();
            _pairedCollection = new ObservableCollection<WatcherDevice>();

            // The watcher is not filtered here; filtering by name, Id and connectability happens
            // in UpdateScannedDiverLinkList.
            _unpairedWatcher = new BLEDeviceWatcher(DeviceSelector.All);
            _unpairedWatcher.DeviceAdded += OnDeviceAdded;
            _unpairedWatcher.DeviceUpdated += OnDeviceUpdated;
            _unpairedWatcher.DeviceRemoved += OnDeviceRemoved;

            SelectedDiverLinkId = String.Empty;
            SelectedDiverLinkName = String.Empty;

            _bleDeviceMonitor = new BLEDeviceMonitor();
            _scannedDiverLinkDevices = new List<WatcherDevice>();
            // Started last, after the handlers, collections and monitor exist, so early events
            // find no null fields.
            _unpairedWatcher.Start();
        }

        #endregion

        #region Events responses

        private async void OnDeviceAdded(object sender, BLEAdapter.Events.DeviceAddedEventArgs e)
        {
            await UpdateScannedDiverLinkList(e.Device);
        }

        private async void OnDeviceUpdated(object sender, BLEAdapter.Events.DeviceUpdatedEventArgs e)
        {
            await UpdateScannedDiverLinkList(e.Device);
        }

        /// <summary>
        /// Runs on the UI thread because the list and the observable collection are touched here.
        /// For example, if a device was first seen as "Diver Link 7" and an update arrives for the
        /// same Id, the new object takes the stored name "Diver Link 7" and replaces the old entry.
        /// </summary>
        private async Task UpdateScannedDiverLinkList(WatcherDevice watcherDevice)
        {
            // Checking if Diver Link is already in scanned list of Diver Links and removing old one.
            await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                // Set on every reported device before any filtering.
                watcherDevice.HasDiverConnected = true;
                IsBusy = true;

                // Removing old Diver Link device if it is already in the list of Diver Link devices.
                var indexOfDevice = _scannedDiverLinkDevices.FindIndex(device => device.Id.Equals(watcherDevice.Id));
                if (indexOfDevice > -1)
                {
                    // Keeps the previously recorded name, so a later report cannot rename an
                    // already known device.
                    watcherDevice.Name = _scannedDiverLinkDevices[indexOfDevice].Name;
                    _scannedDiverLinkDevices.RemoveAt(indexOfDevice);
                }

                // Adding new Diver Link device to the scanned ones.
                _scannedDiverLinkDevices.Add(watcherDevice);

                // Because the list holds one entry per Id and the Id must match the current
                // device, this loop runs at most once, and only for a connectable device named
                // with "Diver Link".
                foreach (var t in _scannedDiverLinkDevices.Where(t => t.Name.Contains("Diver Link") && t.Id == watcherDevice.Id && (bool)watcherDevice.Properties["System.Devices.Aep.Bluetooth.Le.IsConnectable"]))
                {
                    // The old entry is matched by Name, not Id; if none matches, Remove gets null
                    // and leaves the collection unchanged. Re-adding moves the device to the end
                    // of the list.
                    var oldItem = UnpairedCollection.Where(device => device.Name == t.Name).FirstOrDefault();
                    UnpairedCollection.Remove(oldItem);
                    UnpairedCollection.Add(t);
                }
                IsBusy = false;
            });
        }

        private async void OnDeviceRemoved(object sender, DeviceRemovedEventArgs e)
        {
            await RemoveDiverLinkFromScannedList(e);
        }

        /// <summary>
        /// Removes the device by Id from the visible list only; _scannedDiverLinkDevices keeps it,
        /// so its name survives a later re-add.
        /// </summary>
        private async Task RemoveDiverLinkFromScannedList(DeviceRemovedEventArgs e)
        {
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                var oldItem = UnpairedCollection.FirstOrDefault(a => a.Id == e.Device.Id);
                if (oldItem != null)
                {
                    UnpairedCollection.Remove(oldItem);
                }
            });
        }

        /// <summary>
        /// Any open connection is closed first, so ConnectAsync always starts from a disconnected
        /// monitor. Each command is built with Construct and sent together with the reply length it
        /// expects. Exceptions are not caught here; OkButton handles them.
        /// </summary>
        private async Task CheckForDiverConnected()
        {
            if (_bleDeviceMonitor.IsConnected)
            {
                await _bleDeviceMonitor.DisconnectAsync();
            }

            await _bleDeviceMonitor.ConnectAsync(SelectedDiverLinkId);
            var commandToZeroBarometerAbsolute = new LoggerCommand();
            commandToZeroBarometerAbsolute.Construct("b1", "0");
            _bleDeviceMonitor.SendValueToCharacteristic(commandToZeroBarometerAbsolute.ConstructedCommand,
                                                       commandToZeroBarometerAbsolute.ExpectedDataLength);
            var commandToPeriodicallyReadConnectedDevice = new LoggerCommand();
            commandToPeriodicallyReadConnectedDevice.Construct("e1");
            _bleDeviceMonitor.SendValueToCharacteristic(commandToPeriodicallyReadConnectedDevice.ConstructedCommand,
                                                       commandToPeriodicallyReadConnectedDevice.ExpectedDataLength);
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets or sets the paired watcher collection.
        /// </summary>
        /// <value>The paired watcher collection.</value>
        public ObservableCollection<WatcherDevice> PairedCollection
        {
            get { return _pairedCollection; }

            set
            {
                _pairedCollection = value;
                NotifyOfPropertyChange(() => PairedCollection);
            }
        }

        /// <summary>
        ///     Gets or sets the unpaired device watcher collection.
        /// </summary>
        /// <value>The unpaired device watcher collection.</value>
        public ObservableCollection<WatcherDevice> UnpairedCollection
        {
            get { return _unpairedCollection; }

            set
            {
                _unpairedCollection = value;
                NotifyOfPropertyChange(() => UnpairedCollection);
            }
        }

        public WatcherDevice SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                _selectedDevice = value;
                NotifyOfPropertyChange(() => SelectedDevice);
            }
        }

        /// <summary>
        /// Plain properties without change notification; set in OkButton before connecting and
        /// cleared in GoBack.
        /// </summary>
        public string SelectedDiverLinkId { get; set; }
        public string SelectedDiverLinkName { get; set; }

        /// <summary>
        /// Also notifies CanGoBack so the view re-evaluates the guard, even though CanGoBack reads
        /// only IsConnecting.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
                NotifyOfPropertyChange(() => CanGoBack);
            }
        }

        public bool IsConnecting
        {
            get => _isConnecting;
            set
            {
                _isConnecting = value;
                NotifyOfPropertyChange(() => IsConnecting);

                NotifyOfPropertyChange(() => CanGoBack);
            }
        }

        #endregion

        #region User actions

        /// <summary>
        ///     Switch to the MainView and stops scanning for devices.
        /// </summary>
        public async Task GoBack()
        {
            Log.Info("Going back from Bluetooth Device Picker View to Main View");
            // Scanning stops before leaving, and the disconnect comes last, after the screen has
            // already been closed.
            _unpairedWatcher.Stop();
            SelectedDiverLinkId = String.Empty;
            SelectedDiverLinkName = String.Empty;
            _shell.ActivateScreen<MainViewModel>();
            TryClose();
            if (_bleDeviceMonitor.IsConnected)
            {
                await _bleDeviceMonitor.DisconnectAsync();
            }
        }

        /// <summary>
        /// Going back is blocked while a connection attempt is in progress.
        /// </summary>
        public bool CanGoBack => !IsConnecting;

        /// <summary>
        ///     Selects device in unpaired watcher list and raises event to switch view to LoggerSettingsView.
        /// </summary>
        public async Task OkButton()
        {
            // Local copy so the device used stays fixed across the awaits below even if
            // SelectedDevice changes.
            var selectedDevice = SelectedDevice;

            if (selectedDevice != null)
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // Stop scanning for devices before connecting to the selected device.
                _unpairedWatcher.Stop();
                // IsConnecting disables GoBack during the connection attempt.
                IsBusy = true;
                IsConnecting = true;

                // Save Id and name in case it was connected but settings were not read.
                SelectedDiverLinkId = selectedDevice.Id;
                SelectedDiverLinkName = selectedDevice.Name;

                // Connect to Diver Link and check if it really has connected.
                try
                {
                    // Connects and sends the initial commands; a failure in any step is treated as
                    // not connected.
                    await CheckForDiverConnected();
                }
                catch
                {
                    // Forces the status to disconnected so the failure branch below runs.
                    _bleDeviceMonitor.DiverConnectionStatus.IsConnected = false;
                }

                if (_bleDeviceMonitor.DiverConnectionStatus.IsConnected)
                {
                    // Device connected.
                    TryClose(); // Closes dialog.

                    // Read current settings from Diver and update settings to be displayed.
                    if (GetLoggerSettings())
                    {
                        // Settings were read, so the caller receives the live monitor.
                        OnDeviceSelected(this, _bleDeviceMonitor);
                    }
                    else
                    {
                        // Disconnects before reporting so no half-initialised connection is left
                        // open.
                        await _bleDeviceMonitor.DisconnectAsync();
                        OnDeviceConnectionError(this, _bleDeviceMonitor.DiverConnectionStatus);
                    }
                    Mouse.OverrideCursor = null;
                }
                else
                {
                    // Device did not connect. Calls event to alert user.
                    TryClose();
                    // The monitor may have opened a link before the failure, so it is disconnected
                    // before the error is raised.
                    await _bleDeviceMonitor.DisconnectAsync();
                    Mouse.OverrideCursor = null;
                    OnDeviceConnectionError(this, _bleDeviceMonitor.DiverConnectionStatus);
                }
            }
            else
            {
                // No device has been selected from the list.
                MessageBox.Show(DiverField.WpfClient.Properties.Resources.BluetoothLEDeviceNotSelectedErrorMessage,
                    DiverField.WpfClient.Properties.Resources.Bluetooth_Title,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Runs the three monitor calls in order and returns true only if none throws. Any
        /// exception is logged and turned into false, with a separate message for
        /// CommunicationException, so OkButton can choose between the success and error events.
        /// </summary>
        private bool GetLoggerSettings()
        {
            try
            {
                _bleDeviceMonitor.SendCommandsToReadSettings();
                _bleDeviceMonitor.SendCommandsToReadActualData();
                _bleDeviceMonitor.SetBaroLinkSettings();
                return true;
            }
            catch (CommunicationException e)
            {
                Log.Error(e, "Read settings BLE from Diver communication exception");
                return false;
            }
            catch (System.Exception e)
            {
                Log.Error(e, "Read settings BLE from Diver general exception");
                return false;
            }
        }
        #endregion
    }
}
