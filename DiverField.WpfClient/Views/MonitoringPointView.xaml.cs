/*
 * Code-behind that loads the view defined in the matching XAML.
 */
namespace DiverField.WpfClient.Views
{
    public partial class MonitoringPointView
    {
        public MonitoringPointView()
        {
            InitializeComponent();
        }
    }
}
