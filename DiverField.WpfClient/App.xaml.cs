using System.Windows;

namespace DiverField.WpfClient
{
    /// <summary>
    ///     The program's start: App.xaml loads the styles and the Caliburn bootstrapper (AppBootstrapper), which shows the shell.
    /// </summary>
    public partial class App : Application
    {
    }
}
