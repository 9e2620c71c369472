/*
 * Finds the welcome page to show. When a remote XML file exists and parses, it supplies the page
 * URL and the latest news date. Otherwise a local WelcomeToDiverOffice.html in the application
 * folder is used with a default date.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;

namespace DiverOffice.BL
{
    public class WelcomeTo
    {
        private static readonly NLog.Logger nLogger = NLog.LogManager.GetCurrentClassLogger();

        public async Task<(string, DateTime)> GetWelcomeToUrl(string xmlUrlString)
        {
            string urlWelcomeToDiverOfficeHtml = Path.Combine(Utility.ApplicationFullPath, "WelcomeToDiverOffice.html");
            // Fallback date, returned whenever the remote file is missing or fails to parse.
            DateTime latestNewsDate = new DateTime(1990, 1, 1);
            if (await Utility.RemoteFileExists(xmlUrlString))
            {
                var (success, welcomeUrl, newsDate) = await ReadWelcomeToDiverOfficeXmlFile(xmlUrlString);
                if (success)
                {
                    urlWelcomeToDiverOfficeHtml = welcomeUrl;
                    latestNewsDate = newsDate;
                }
            }
            return (urlWelcomeToDiverOfficeHtml, latestNewsDate);
        }

        private async Task<(bool, string, DateTime)> ReadWelcomeToDiverOfficeXmlFile(string xmlUrlString)
        {
            bool success = false;
            string welcomeUrl = string.Empty;
            DateTime latestNewsDate = new DateTime(1900, 1, 1);
            try
            {
                if (await Utility.RemoteFileExists(xmlUrlString))
                {
                    using (XmlReader reader = XmlReader.Create(xmlUrlString))
                    {
                        // The XML must start with element root in namespace DiverOffice, followed
                        // by date, title and url in that order; the title is read and discarded.
                        reader.ReadStartElement("root", "DiverOffice");
                        string date = reader.ReadElementString("date");
                        // The date text is parsed with the current culture.
                        latestNewsDate = Convert.ToDateTime(date);
                        reader.ReadElementString("title");
                        string url = reader.ReadElementString("url");
                        // Tabs, newlines and carriage returns are removed from the URL.
                        welcomeUrl = Regex.Replace(url, "\\t|\\n|\\r", "");
                        success = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and success stays false, so the caller keeps its fallback
                // page.
                nLogger.Error(ex);
            }
            return (success, welcomeUrl, latestNewsDate);
        }
    }
}
