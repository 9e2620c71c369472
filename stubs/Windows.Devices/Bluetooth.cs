// Stand-in for the Windows Runtime types of Windows.Devices.Bluetooth and Windows.Devices.Bluetooth.GenericAttributeProfile
// (Windows 10): a Bluetooth LE device found on the stand-in radio (StandInRadio), its GATT services and characteristics.
// A Diver Link has one service, the transparent UART; its characteristic passes each written frame to the link
// (DiverLink.Receive) and sends the reply back as one notification, one connection interval later on a thread of its own,
// while notifications are on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.StandIn;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothConnectionStatus
    {
        Disconnected,
        Connected
    }

    public sealed class BluetoothLEDevice : IDisposable
    {
        private readonly DiverLink _link;
        private readonly List<GattDeviceService> _services;
        private bool _disposed;

        private BluetoothLEDevice(DiverLink link)
        {
            _link = link;
            _services = new List<GattDeviceService> { new GattDeviceService(this, DiverLink.UartService) };
        }

        public string DeviceId => _link.Id;

        public string Name => _link.Name;

        public BluetoothConnectionStatus ConnectionStatus =>
            !_disposed && _link.IsConnected ? BluetoothConnectionStatus.Connected : BluetoothConnectionStatus.Disconnected;

        internal DiverLink Link => _link;

        /// <summary>Connects to a device in range of the radio; null when there is none with that id.</summary>
        public static IAsyncOperation<BluetoothLEDevice> FromIdAsync(string deviceId)
        {
            DiverLink link = StandInRadio.Find(deviceId);
            if (link == null || !link.IsConnectable)
            {
                return AsyncOperation<BluetoothLEDevice>.FromResult(null);
            }

            link.IsConnected = true;
            return AsyncOperation<BluetoothLEDevice>.FromResult(new BluetoothLEDevice(link));
        }

        public IAsyncOperation<GattDeviceServicesResult> GetGattServicesAsync()
        {
            return AsyncOperation<GattDeviceServicesResult>.FromResult(new GattDeviceServicesResult(ConnectionStatus, _services));
        }

        public IAsyncOperation<GattDeviceServicesResult> GetGattServicesForUuidAsync(Guid serviceUuid)
        {
            return AsyncOperation<GattDeviceServicesResult>.FromResult(
                new GattDeviceServicesResult(ConnectionStatus, _services.Where(s => s.Uuid == serviceUuid).ToList()));
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                _link.IsConnected = false;
            }
        }
    }
}

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus
    {
        Success,
        Unreachable
    }

    public enum GattClientCharacteristicConfigurationDescriptorValue
    {
        None = 0,
        Notify = 1
    }

    [Flags]
    public enum GattCharacteristicProperties : uint
    {
        None = 0,
        Write = 8,
        Notify = 16
    }

    public sealed class GattDescriptor
    {
    }

    public sealed class GattDeviceServicesResult
    {
        internal GattDeviceServicesResult(BluetoothConnectionStatus connection, IReadOnlyList<GattDeviceService> services)
        {
            Status = connection == BluetoothConnectionStatus.Connected ? GattCommunicationStatus.Success : GattCommunicationStatus.Unreachable;
            Services = Status == GattCommunicationStatus.Success ? services : new List<GattDeviceService>();
        }

        public GattCommunicationStatus Status { get; }

        public IReadOnlyList<GattDeviceService> Services { get; }
    }

    public sealed class GattDeviceService : IDisposable
    {
        private readonly List<GattCharacteristic> _characteristics;

        internal GattDeviceService(BluetoothLEDevice device, Guid uuid)
        {
            Device = device;
            Uuid = uuid;
            _characteristics = new List<GattCharacteristic> { new GattCharacteristic(this) };
        }

        public Guid Uuid { get; }

        internal BluetoothLEDevice Device { get; }

        public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsForUuidAsync(Guid characteristicUuid)
        {
            var status = Device.ConnectionStatus == BluetoothConnectionStatus.Connected ? GattCommunicationStatus.Success : GattCommunicationStatus.Unreachable;
            return AsyncOperation<GattCharacteristicsResult>.FromResult(
                new GattCharacteristicsResult(status, _characteristics.Where(c => c.Uuid == characteristicUuid).ToList()));
        }

        /// <summary>
        /// Empty in this stub: disposing a service here leaves the device and link untouched,
        /// whereas in Windows it closes the service.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class GattCharacteristicsResult
    {
        internal GattCharacteristicsResult(GattCommunicationStatus status, IReadOnlyList<GattCharacteristic> characteristics)
        {
            Status = status;
            Characteristics = characteristics;
        }

        public GattCommunicationStatus Status { get; }

        public IReadOnlyList<GattCharacteristic> Characteristics { get; }
    }

    public sealed class GattCharacteristic
    {
        /// <summary>The notification with the reply goes out at the next connection event (7.5 ms, the shortest Bluetooth LE allows).</summary>
        private static readonly TimeSpan ConnectionInterval = TimeSpan.FromMilliseconds(7.5);

        private GattClientCharacteristicConfigurationDescriptorValue _configuration;

        internal GattCharacteristic(GattDeviceService service)
        {
            Service = service;
        }

        public Guid Uuid => DiverLink.UartCharacteristic;

        public ushort AttributeHandle => DiverLink.UartCharacteristicHandle;

        public GattCharacteristicProperties CharacteristicProperties => GattCharacteristicProperties.Write | GattCharacteristicProperties.Notify;

        public GattDeviceService Service { get; }

        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        private bool IsReachable => Service.Device.ConnectionStatus == BluetoothConnectionStatus.Connected;

        public IAsyncOperation<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(
            GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue)
        {
            if (!IsReachable)
            {
                return AsyncOperation<GattCommunicationStatus>.FromResult(GattCommunicationStatus.Unreachable);
            }

            _configuration = clientCharacteristicConfigurationDescriptorValue;
            return AsyncOperation<GattCommunicationStatus>.FromResult(GattCommunicationStatus.Success);
        }

        public IAsyncOperation<GattCommunicationStatus> WriteValueAsync(IBuffer value)
        {
            if (!IsReachable)
            {
                return AsyncOperation<GattCommunicationStatus>.FromResult(GattCommunicationStatus.Unreachable);
            }

            // Only a ByteBuffer is accepted here; any other IBuffer implementation throws
            // InvalidCastException, where Windows takes any IBuffer.
            byte[] reply = Service.Device.Link.Receive(((ByteBuffer)value).Bytes);
            if (reply != null && _configuration == GattClientCharacteristicConfigurationDescriptorValue.Notify)
            {
                Task.Delay(ConnectionInterval).ContinueWith(t => ValueChanged?.Invoke(this, new GattValueChangedEventArgs(new ByteBuffer(reply))));
            }

            return AsyncOperation<GattCommunicationStatus>.FromResult(GattCommunicationStatus.Success);
        }
    }

    public sealed class GattValueChangedEventArgs
    {
        internal GattValueChangedEventArgs(IBuffer characteristicValue)
        {
            CharacteristicValue = characteristicValue;
        }

        public IBuffer CharacteristicValue { get; }
    }
}
