/*
 * Code-behind whose constructor loads the content declared in the matching XAML.
 */
namespace DiverField.WpfClient.Views
{
    public partial class AboutView
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
