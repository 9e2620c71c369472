/*
 * A screen exposing a localized display name and the executing assembly's version as a string for
 * binding.
 */
using System.Reflection;
using DiverField.WpfClient.Properties;

namespace DiverField.WpfClient.ViewModels
{
    public class AboutViewModel : Screen
    {
        public AboutViewModel()
        {
            DisplayName = Resources.AboutTitle;
        }

        public string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }
}
