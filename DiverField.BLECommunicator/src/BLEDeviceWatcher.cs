/*
 * Wraps a Windows DeviceWatcher over association endpoints and republishes its added, updated and
 * removed notifications as DeviceAdded, DeviceUpdated and DeviceRemoved, carrying WatcherDevice
 * snapshots. The constructor fixes the filter and the requested properties, and the DeviceSelector
 * passed to it decides which found devices are kept. Kept devices live in a dictionary keyed by
 * device id that all three handlers share under a lock. Updates and removals for ids that are not
 * in the dictionary are dropped. Start empties the dictionary, while Stop leaves it as it is.
 */
namespace DiverField.BLECommunicator
{
    using DiverField.BLEAdapter.Events;
    using DiverOffice.BLEAdapter.Schema;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Windows.Devices.Enumeration;
    using Windows.Devices.Radios;

    /// <summary>
    /// Watches for Bluetooth LE devices (Diver Links) around this machine and reports them as <see cref="WatcherDevice"/> items.
    /// </summary>
    public class BLEDeviceWatcher
    {
        #region Variables
        private const string BluetoothLEDevicesSelector = "(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\")";

        /// <summary>
        /// Extra properties the watcher fetches; they end up in WatcherDevice.Properties, and
        /// SetIsConnected reads the IsConnected one back.
        /// </summary>
        private static readonly string[] RequestedProperties =
        {
            "System.Devices.Aep.DeviceAddress",
            "System.Devices.Aep.IsConnected",
            "System.Devices.Aep.Bluetooth.Le.IsConnectable",
        };

        private readonly DeviceSelector _deviceSelector;

        private readonly DeviceWatcher _deviceWatcher;

        /// <summary>
        /// Holds only devices that passed IsSelected; the lock is needed because the watcher raises
        /// its events on background threads.
        /// </summary>
        private readonly Dictionary<string, WatcherDevice> _devices = new Dictionary<string, WatcherDevice>();
        #endregion

        #region Constructor
        public BLEDeviceWatcher(DeviceSelector deviceSelector)
        {
            _deviceSelector = deviceSelector;
            // Handlers are attached before any Start, so no notification is missed, and the same
            // watcher is reused for every Start/Stop cycle.
            _deviceWatcher = DeviceInformation.CreateWatcher(BluetoothLEDevicesSelector, RequestedProperties, DeviceInformationKind.AssociationEndpoint);
            _deviceWatcher.Added += DeviceWatcher_Added;
            _deviceWatcher.Updated += DeviceWatcher_Updated;
            _deviceWatcher.Removed += DeviceWatcher_Removed;
        }
        #endregion

        #region Events
        /// <summary>
        /// Occurs when a device is found.
        /// </summary>
        public event EventHandler<DeviceAddedEventArgs> DeviceAdded;

        /// <summary>
        /// Occurs when properties of a found device change.
        /// </summary>
        public event EventHandler<DeviceUpdatedEventArgs> DeviceUpdated;

        /// <summary>
        /// Occurs when a found device is gone.
        /// </summary>
        public event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets whether this machine has a Bluetooth radio that is switched on.
        /// </summary>
        public static bool IsBluetoothEnabled()
        {
            // Blocks the calling thread until the radio list is ready; it returns false with no
            // radios, or when none of them is a Bluetooth radio that is on.
            IReadOnlyList<Radio> radios = Radio.GetRadiosAsync().AsTask().Result;
            return radios.Any(radio => radio.Kind == RadioKind.Bluetooth && radio.State == RadioState.On);
        }

        public void Start()
        {
            // A second start while already started or done enumerating is skipped; otherwise the
            // map is emptied first so every device is reported as added again.
            if (_deviceWatcher.Status != DeviceWatcherStatus.Started && _deviceWatcher.Status != DeviceWatcherStatus.EnumerationCompleted)
            {
                _devices.Clear();
                _deviceWatcher.Start();
            }
        }

        public void Stop()
        {
            // The watcher is stopped only from these two states; in any other state nothing
            // happens.
            if (_deviceWatcher.Status == DeviceWatcherStatus.Started || _deviceWatcher.Status == DeviceWatcherStatus.EnumerationCompleted)
            {
                _deviceWatcher.Stop();
            }
        }
        #endregion

        #region Private Methods
        private void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation deviceInformation)
        {
            WatcherDevice device = new WatcherDevice()
            {
                Id = deviceInformation.Id,
                Name = deviceInformation.Name,
                IsEnabled = deviceInformation.IsEnabled,
                IsDefault = deviceInformation.IsDefault,
                IsPaired = deviceInformation.Pairing.IsPaired,
                Kind = deviceInformation.Kind.ToString(),
                Properties = deviceInformation.Properties.ToDictionary(property => property.Key, property => property.Value),
            };
            // IsConnected is derived after the property snapshot is copied, because it reads that
            // copy.
            SetIsConnected(device);

            // Unselected devices are never stored, so later updates or removals for them end at
            // the TryGetValue checks.
            if (IsSelected(device))
            {
                lock (_devices)
                {
                    // The indexer replaces an entry with the same id instead of throwing.
                    _devices[device.Id] = device;
                }

                // Raised outside the lock, so subscribers do not run while it is held.
                DeviceAdded?.Invoke(this, new DeviceAddedEventArgs() { Device = device });
            }
        }

        private void DeviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate deviceInformationUpdate)
        {
            WatcherDevice device;
            lock (_devices)
            {
                if (!_devices.TryGetValue(deviceInformationUpdate.Id, out device))
                {
                    return;
                }

                foreach (KeyValuePair<string, object> property in deviceInformationUpdate.Properties)
                {
                    // Only the keys present in the update are overwritten, and the other
                    // properties keep their earlier values; the device is not checked against the
                    // selector again.
                    device.Properties[property.Key] = property.Value;
                }

                SetIsConnected(device);
            }

            DeviceUpdated?.Invoke(this, new DeviceUpdatedEventArgs() { Device = device });
        }

        private void DeviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate deviceInformationUpdate)
        {
            WatcherDevice device;
            lock (_devices)
            {
                if (!_devices.TryGetValue(deviceInformationUpdate.Id, out device))
                {
                    return;
                }

                _devices.Remove(deviceInformationUpdate.Id);
            }

            DeviceRemoved?.Invoke(this, new DeviceRemovedEventArgs() { Device = device });
        }

        private static void SetIsConnected(WatcherDevice device)
        {
            // True only when the property exists, is a bool and is true; a missing or null value
            // counts as not connected.
            device.IsConnected = device.Properties.TryGetValue("System.Devices.Aep.IsConnected", out object isConnected) && isConnected is bool connected && connected;
        }

        private bool IsSelected(WatcherDevice device)
        {
            switch (_deviceSelector)
            {
                case DeviceSelector.BluetoothLePairedOnly:
                    return device.IsPaired;
                case DeviceSelector.BluetoothLeUnpairedOnly:
                    return !device.IsPaired;
                case DeviceSelector.DiverLink:
                    // A case-sensitive substring match on the name; devices without a name are
                    // left out.
                    return device.Name != null && device.Name.Contains("Diver Link");
                default:
                    // Any other selector value keeps every device.
                    return true;
            }
        }
        #endregion
    }
}
