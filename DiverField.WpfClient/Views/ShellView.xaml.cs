/*
 * Code-behind that loads the content declared in its XAML.
 */
namespace DiverField.WpfClient.Views
{
    public partial class ShellView
    {
        public ShellView()
        {
            InitializeComponent();
        }
    }
}
