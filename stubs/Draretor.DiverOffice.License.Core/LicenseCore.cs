// Stand-in for Draretor.DiverOffice.License.Core, the maker's licence library, which is not served.
// It holds only the members the project calls. It always refuses: it reads, verifies and makes no licence
// or key, and the UID it generates can never equal a UID that a licence file carries.
using System;

namespace Draretor.DiverOffice.License.Core
{
    public enum LicenseStatus
    {
        Invalid,
        LicenseVaild,
        WrongLicenseFile,
        TamperedOrWrongLicesneFile
    }

    public enum LicenseTypes
    {
        Commerical,
        TimeDemo
    }

    /// <summary>
    /// Base of a licence file's content (XML serialisable).
    /// </summary>
    public abstract class LicenseEntity
    {
        public string AppName { get; set; }

        public string UID { get; set; }

        public LicenseTypes Type { get; set; }

        public abstract LicenseStatus DoExtraValidation();
    }

    public static class LicenseHandler
    {
        /// <summary>
        /// The stand-in cannot make the maker's machine ID: it gives a new ID on each call that starts with
        /// a NUL character, which XML text cannot hold, so no licence file's UID ever matches it.
        /// </summary>
        public static string GenerateUID(string appName)
        {
            return "\0" + Guid.NewGuid().ToString("N");
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ShowInLicenseInfoAttribute : Attribute
    {
        public enum FormatType
        {
            Yes
        }

        public ShowInLicenseInfoAttribute(bool show, string text, FormatType format)
        {
            this.Show = show;
            this.Text = text;
            this.Format = format;
        }

        public bool Show { get; }

        public string Text { get; }

        public FormatType Format { get; }
    }
}
