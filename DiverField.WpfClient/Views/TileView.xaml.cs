/*
 * Code-behind whose constructor loads the XAML-defined view.
 */
namespace DiverField.WpfClient.Views
{
    public partial class TileView
    {
        public TileView()
        {
            InitializeComponent();
        }
    }
}
