/*
 * Code-behind whose constructor loads the view's XAML-declared content.
 */
namespace DiverField.WpfClient.Views
{
    public partial class BluetoothDevicePickerView
    {
        public BluetoothDevicePickerView()
        {
            InitializeComponent();
        }
    }
}
