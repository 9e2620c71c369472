/*
 * Wraps a GATT service or characteristic for display, with BluetoothAttributeType telling which
 * kind it holds; the enum sits in another namespace and reaches the class through the using
 * directive.
 */
using DiverField.BLEAdapter.Schema;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace DiverField.BLEAdapter.Schema
{
    public enum BluetoothAttributeType
    {
        Service,
        Characteristic,
        Descriptor
    }
}

namespace DiverOffice.BLEAdapter.Schema
{
    public class BluetoothAttribute
    {
        private GattCharacteristic _gattCharacteristic;

        public GattDescriptor gattDescriptor;
        public GattDeviceService gatDeviceService;
        public GattDeviceService service;

        /// <summary>
        /// Has only a getter, so the constructor that ran fixes the value for the object's
        /// lifetime.
        /// </summary>
        public BluetoothAttributeType AttributeDisplayType { get; }

        /// <summary>
        /// Stores the service in the public service field.
        /// </summary>
        public BluetoothAttribute(GattDeviceService service)
        {
            this.service = service;
            AttributeDisplayType = BluetoothAttributeType.Service;
        }

        /// <summary>
        /// Stores the characteristic in a private field, out of reach from outside.
        /// </summary>
        public BluetoothAttribute(GattCharacteristic characteristic)
        {
            _gattCharacteristic = characteristic;
            AttributeDisplayType = BluetoothAttributeType.Characteristic;
        }
    }
}
