// Stand-in for the Windows Runtime types of Windows.Devices.Enumeration, Windows.Devices.Enumeration.Pnp and
// Windows.Devices.Radios (Windows 10): watchers over the devices in range of the stand-in radio (StandInRadio),
// and the radio's on/off state. The radio sees Bluetooth LE devices only, so a watcher reports every device in
// range as a Bluetooth LE association endpoint, whatever its query string asks for.
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Devices.StandIn;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind
    {
        Unknown = 0,
        AssociationEndpoint = 5
    }

    public enum DeviceWatcherStatus
    {
        Created = 0,
        Started = 1,
        EnumerationCompleted = 2,
        Stopped = 4
    }

    public sealed class DeviceInformationPairing
    {
        public bool IsPaired { get; internal set; }
    }

    public sealed class DeviceInformation
    {
        public string Id { get; internal set; }

        public string Name { get; internal set; }

        public bool IsEnabled { get; internal set; }

        public bool IsDefault { get; internal set; }

        public DeviceInformationKind Kind { get; internal set; }

        public DeviceInformationPairing Pairing { get; } = new DeviceInformationPairing();

        public IReadOnlyDictionary<string, object> Properties { get; internal set; }

        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            // The AQS filter is ignored in this stub, so every link in range is reported. Windows
            // matches devices against the query.
            return new DeviceWatcher(additionalProperties.ToList(), kind);
        }
    }

    public sealed class DeviceInformationUpdate
    {
        public string Id { get; internal set; }

        public IReadOnlyDictionary<string, object> Properties { get; internal set; }
    }

    public sealed class DeviceWatcher
    {
        private readonly List<string> _properties;
        private readonly DeviceInformationKind _kind;

        internal DeviceWatcher(List<string> properties, DeviceInformationKind kind)
        {
            _properties = properties;
            _kind = kind;
        }

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;

        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;

        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;

        public DeviceWatcherStatus Status { get; private set; }

        public void Start()
        {
            // Added is raised on the calling thread before Start returns, and the status ends at
            // EnumerationCompleted without any event. Windows raises the events on its own threads
            // and has an EnumerationCompleted event.
            Status = DeviceWatcherStatus.Started;
            StandInRadio.Changed += OnRadioChanged;
            foreach (DiverLink link in StandInRadio.Links)
            {
                OnRadioChanged(link, StandInRadio.Change.Added);
            }

            Status = DeviceWatcherStatus.EnumerationCompleted;
        }

        public void Stop()
        {
            if (Status != DeviceWatcherStatus.Started && Status != DeviceWatcherStatus.EnumerationCompleted)
            {
                throw new InvalidOperationException("The watcher is not started.");
            }

            StandInRadio.Changed -= OnRadioChanged;
            // Stopped is set at once in this stub. Windows goes through Stopping and then raises a
            // Stopped event.
            Status = DeviceWatcherStatus.Stopped;
        }

        private void OnRadioChanged(DiverLink link, StandInRadio.Change change)
        {
            if (!StandInRadio.IsOn)
            {
                return;
            }

            var properties = link.Properties.Where(p => _properties.Contains(p.Key)).ToDictionary(p => p.Key, p => p.Value);
            if (change == StandInRadio.Change.Added)
            {
                Added?.Invoke(this, new DeviceInformation { Id = link.Id, Name = link.Name, IsEnabled = true, Kind = _kind, Properties = properties });
            }
            else
            {
                var update = new DeviceInformationUpdate { Id = link.Id, Properties = properties };
                (change == StandInRadio.Change.Updated ? Updated : Removed)?.Invoke(this, update);
            }
        }
    }
}

namespace Windows.Devices.Enumeration.Pnp
{
    public enum PnpObjectType
    {
        DeviceContainer = 2
    }

    public static class PnpObject
    {
        public static PnpObjectWatcher CreateWatcher(PnpObjectType type, IEnumerable<string> requestedProperties, string aqsFilter)
        {
            // The stub ignores the type, properties and filter. Its updates carry no Id, unlike
            // Windows, where PnpObjectUpdate has Id and Type.
            return new PnpObjectWatcher();
        }
    }

    public sealed class PnpObjectUpdate
    {
        public IReadOnlyDictionary<string, object> Properties { get; internal set; }
    }

    /// <summary>Reports the connection state of every device container (each Diver Link) when it changes.</summary>
    public sealed class PnpObjectWatcher
    {
        public event TypedEventHandler<PnpObjectWatcher, PnpObjectUpdate> Updated;

        public void Start()
        {
            StandInRadio.Changed += OnRadioChanged;
        }

        public void Stop()
        {
            StandInRadio.Changed -= OnRadioChanged;
        }

        private void OnRadioChanged(DiverLink link, StandInRadio.Change change)
        {
            if (change == StandInRadio.Change.Updated)
            {
                Updated?.Invoke(this, new PnpObjectUpdate
                {
                    Properties = new Dictionary<string, object> { ["System.Devices.Connected"] = link.IsConnected }
                });
            }
        }
    }
}

namespace Windows.Devices.Radios
{
    public enum RadioKind
    {
        Bluetooth = 3
    }

    public enum RadioState
    {
        On = 1,
        Off = 2
    }

    public sealed class Radio
    {
        public RadioKind Kind { get; private set; }

        public RadioState State { get; private set; }

        /// <summary>The machine's radios: the stand-in Bluetooth radio.</summary>
        public static IAsyncOperation<IReadOnlyList<Radio>> GetRadiosAsync()
        {
            IReadOnlyList<Radio> radios = new List<Radio> { new Radio { Kind = RadioKind.Bluetooth, State = StandInRadio.IsOn ? RadioState.On : RadioState.Off } };
            return AsyncOperation<IReadOnlyList<Radio>>.FromResult(radios);
        }
    }
}
