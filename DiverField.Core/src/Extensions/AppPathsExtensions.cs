/*
 * Expands %NAME% tokens in a configured path into special folder paths.
 */
using System;
using System.Text.RegularExpressions;

namespace DiverField.Core.Extensions
{
    public static class AppPathsExtensions
    {
        public static string DatabaseFolderPath(this string configPath)
        {
            var regex = new Regex(@"([%][^%]+[%])");

            if (regex.IsMatch(configPath))
            {
                return regex.Replace(configPath, match =>
                {
                    // The percent signs are cut off and the name is lowercased. For example
                    // "%ProgramData%" becomes "programdata", which maps to CommonApplicationData.
                    // Enum.Parse ignores case, so "%AppData%" resolves to ApplicationData, and a
                    // name that is not a SpecialFolder makes it throw.
                    var folder = match.Value.Substring(1, match.Value.Length - 2).ToLower();
                    folder = folder.Equals("programdata") ? "CommonApplicationData" : folder;
                    return Environment.GetFolderPath((Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), folder, true));
                });
            }

            return configPath;
        }
    }
}
