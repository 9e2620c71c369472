/*
 * Code-behind whose constructor builds the XAML-declared controls.
 */
namespace DiverField.WpfClient.Views
{
    public partial class ProgramDiverView
    {
        public ProgramDiverView()
        {
            InitializeComponent();
        }
    }
}
