/*
 * Code-behind whose constructor loads the content declared in XAML.
 */
namespace DiverField.WpfClient.Views
{
    public partial class MainView
    {
        public MainView()
        {
            InitializeComponent();
        }
    }
}
