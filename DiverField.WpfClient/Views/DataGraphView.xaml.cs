/*
 * Code-behind that builds the controls declared in its XAML.
 */
namespace DiverField.WpfClient.Views
{
    public partial class DataGraphView
    {
        public DataGraphView()
        {
            InitializeComponent();
        }
    }
}
