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

        public static string FullDateTimePatternWithF
        {
            get
            {
                string fullDateTimePattern = CultureInfo.CurrentCulture.DateTimeFormat.FullDateTimePattern;
                int num = fullDateTimePattern.IndexOf("tt");
                if (num >= 0 && fullDateTimePattern.Substring(num + 2).Trim().Length == 0)
                {
                    fullDateTimePattern = string.Concat(fullDateTimePattern.Substring(0, num).Trim(), ".f tt");
                }
                else
                {
                    fullDateTimePattern = string.Concat(fullDateTimePattern, " .f");
                }
                return fullDateTimePattern;
            }
        }

        public static string ConvertDoubleWithDotSeperatorToCurrentCultureValue(string value)
        {
            if (value.Trim().Length > 0)
            {
                string numberDecimalSeparator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
                if (!numberDecimalSeparator.Equals("."))
                {
                    int num = value.IndexOf(".");
                    if (value.IndexOf(numberDecimalSeparator) <= 0 && num > 0)
                    {
                        value = value.Replace(".", numberDecimalSeparator);
                    }
                }
            }
            return value;
        }
    }
}
