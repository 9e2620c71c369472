/*
 * Guards the resource strings: every public static string property of AppStrings must return a
 * value, and Utility's write-access check must name a missing folder in its exception message.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DiverOffice.BL;
using Xunit;

namespace Tests.Strings
{
    public class AppStringsTests
    {
        [Fact]
        public void EveryDesignerStringResolves()
        {
            var missing = typeof(AppStrings).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string) && p.GetValue(null) == null)
                .Select(p => p.Name).ToList();

            Assert.Empty(missing);
        }

        [Fact]
        public void MissingFolderMessageNamesTheFolder()
        {
            // A fresh GUID name gives a folder that does not exist.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

            var ex = Assert.Throws<CustomBLException>(() => Utility.WriteAccessRightCheck(path));

            Assert.Contains(path, ex.Message);
        }
    }
}
