/*
 * Static culture helpers: a shared NumberFormatInfo that is created on first use, date-time
 * patterns taken from the current culture, and conversion of dot-decimal number strings to the
 * current culture's decimal separator.
 */
using System.Globalization;

namespace DiverOffice.BL
{
    public class CultureManager
    {
        private static NumberFormatInfo numberFormatInfo;

        public static NumberFormatInfo NumberFormatInfoWithDotAsDecimalDelimiter
        {
            get
            {
                // The instance is created once, on first read, and then reused. A new
                // NumberFormatInfo starts from invariant settings, so its number decimal separator
                // is already a dot.
                if (CultureManager.numberFormatInfo == null)
                {
                    CultureManager.numberFormatInfo = new NumberFormatInfo()
                    {
                        CurrencyDecimalSeparator = "."
                    };
                }
                return CultureManager.numberFormatInfo;
            }
        }

        public static string FullDateTimePattern
        {
            get
            {
                return CultureInfo.CurrentCulture.DateTimeFormat.FullDateTimePattern;
            }
        }

        /// <summary>
        /// Adds a tenths-of-a-second field to the culture's full pattern. When the pattern ends in
        /// the AM/PM designator "tt", ".f" is inserted before it, so "h:mm:ss tt" becomes
        /// "h:mm:ss.f tt". Otherwise " .f" is appended with a leading space, so "HH:mm:ss" becomes
        /// "HH:mm:ss .f".
        /// </summary>
        public static string FullDateTimePatternWithF
        {
            get
            {
                string fullDateTimePattern = CultureInfo.CurrentCulture.DateTimeFormat.FullDateTimePattern;
                int designatorIndex = fullDateTimePattern.IndexOf("tt");
                if (designatorIndex >= 0 && fullDateTimePattern.Substring(designatorIndex + 2).Trim().Length == 0)
                {
                    fullDateTimePattern = string.Concat(fullDateTimePattern.Substring(0, designatorIndex).Trim(), ".f tt");
                }
                else
                {
                    fullDateTimePattern = string.Concat(fullDateTimePattern, " .f");
                }
                return fullDateTimePattern;
            }
        }

        /// <summary>
        /// Replaces dots only when the culture separator is not a dot, the value has a dot after
        /// position 0, and the separator is either absent or at position 0. Example in a comma
        /// culture: "12.5" becomes "12,5", but "1,234.5" is left unchanged. Empty or whitespace
        /// input is returned as given.
        /// </summary>
        public static string ConvertDoubleWithDotSeperatorToCurrentCultureValue(string value)
        {
            if (value.Trim().Length > 0)
            {
                string numberDecimalSeparator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
                if (!numberDecimalSeparator.Equals("."))
                {
                    int dotIndex = value.IndexOf(".");
                    if (value.IndexOf(numberDecimalSeparator) <= 0 && dotIndex > 0)
                    {
                        value = value.Replace(".", numberDecimalSeparator);
                    }
                }
            }
            return value;
        }
    }
}
