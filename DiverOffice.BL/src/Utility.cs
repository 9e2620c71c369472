/*
 * Static helpers shared across the business layer: byte comparison, conversion of relative to
 * absolute pressure, FTP and HTTP probing, text and number formatting, parsing of logger and user
 * date strings, basic statistics, choosing "F" format strings per measurement unit, resolving and
 * creating data folders from configuration, disposing controller singletons, Latin-1 character
 * checks, scanning raw logger buffers for their end byte, and clamp and search helpers for sorted
 * arrays. The class holds no mutable state, only constants, so the methods can be called in any
 * order. A few build on each other. GetDateTimeFromStringReverse reorders its fields and hands
 * them to GetDateTimeFromString. ParseTimestamp falls back to ListOfDateTimeFormats, and both
 * pressure digit selectors finish in FormatNumberOfDigitsToString. GetCommonProductDataFilePath
 * relies on GetFolder, which resolves a path with GetFolderFromConfigFile and creates it with
 * CreateFolder.
 */
using DiverOffice.DB;
using System;
using System.Net;
using System.Linq;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Configuration;
using System.Reflection;
using System.IO;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Text;
using System.Management;
using Microsoft.Win32;
using System.Threading.Tasks;
using DiverOffice.BL.CtdUserCalibration;
using System.Runtime.CompilerServices;
#pragma warning disable CC0091 // Use static method
#pragma warning disable CC0022 // Should dispose object

namespace DiverOffice.BL
{
    /// <summary>
    /// Static and non-generic, which is what lets Clamp and SearchArray below be declared as
    /// extension methods.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Number of ticks in a second
        /// http://msdn.microsoft.com/de-de/library/system.timespan.aspx
        /// </summary>
        private const double TICKSFOR1_SECOND = 10000000;

        #region Crypto

        /// <summary>
        /// Returns true only when both arrays have the same length and every position holds the
        /// same byte; two empty arrays compare equal, and a null argument throws when its Length is
        /// read.
        /// </summary>
        public static bool CompareArray(byte[] bytesFirst, byte[] bytesSecond)
        {
            // The length test must come first, because the lambda below indexes bytesSecond with
            // positions taken from bytesFirst.
            if (bytesFirst.Length != bytesSecond.Length)
            {
                return false;
            }
            // Where with an index yields only the mismatching positions, and Any stops at the
            // first one, so the scan ends early on a difference.
            return !bytesFirst.Where((t, i) => t != bytesSecond[i]).Any();
        }

        public static string GetStringFromBytes(byte[] byteString)
        {
            // Each byte is cast straight to a char, so byte values 0–255 become characters
            // U+0000–U+00FF with no Encoding involved; for example { 0x41, 0x42 } gives "AB", and
            // an empty array gives "".
            return byteString.Aggregate("", (current, t) => current + ((char)t).ToString());
        }

        #endregion

        #region Conversions

        /// <summary>
        /// Added to a relative reading to turn it into an absolute one, expressed in cmH2O and
        /// converted into the caller's unit before use.
        /// </summary>
        private const double PRESSURE_DIFFERENCE_BETWEEN_ABSOLUTE_AND_RELATIVE_IN_CMH2_O = 950.0;
        /// <summary>
        /// Every 1000 cm of sensor altitude lowers the offset by 1 cmH2O.
        /// </summary>
        private const int ALTITUDE_VALUE_IN_CM_CAUSE_PRESSURE_CHANGE_ONE_CMH2_O = 1000;

        /// <summary>
        /// This function calculates the absolute pressure value out of a relative pressure value.
        /// This means to add the 950 cmh2o and to subtract the value
        /// which is caused by the altitude of the local ambient pressure sensor.
        /// </summary>
        /// <param name="nRelativePressure">The pressure value to convert.</param>
        /// <param name="strPressureUnit">The unit of the pressure value to convert.</param>
        /// <param name="nAltitudeValue">The altitude value.</param>
        /// <param name="strAltitudeUnit">The altitude unit.</param>
        /// <returns>Returns the converted absolute pressure value.</returns>
        public static double ConvertPressureFromRelativeToAbsolute(double nRelativePressure, string strPressureUnit, double nAltitudeValue, string strAltitudeUnit)
        {
            // The result is in strPressureUnit, because both correction terms are converted from
            // cmH2O into that unit, and the altitude is first brought to cm whatever its unit. For
            // example, in cmH2O with an altitude of 200 m: 20000 cm / 1000 = 20 cmH2O, so a
            // relative 10 becomes 10 + 950 − 20 = 940.
            return nRelativePressure + UnitConvertWrapper.ConvertPressureFromCMH2O(PRESSURE_DIFFERENCE_BETWEEN_ABSOLUTE_AND_RELATIVE_IN_CMH2_O, strPressureUnit) - UnitConvertWrapper.ConvertPressureFromCMH2O(UnitConvertWrapper.ConvertLengthToCM(nAltitudeValue, strAltitudeUnit) / ALTITUDE_VALUE_IN_CM_CAUSE_PRESSURE_CHANGE_ONE_CMH2_O, strPressureUnit);
        }

        #endregion

        #region FTP

        /// <summary>
        /// Check file existence on a remote web server
        /// </summary>
        /// <param name="url">url to file</param>
        /// <returns>True if file exists, False if not</returns>
        public static async Task<bool> RemoteFileExists(string url)
        {
            try
            {
                // The cast to HttpWebRequest needs an http or https URL; any other scheme throws
                // InvalidCastException, which the catch below turns into false. HTTP error
                // statuses such as 404 arrive as a WebException from GetResponseAsync, not as a
                // StatusCode here.
                using (var response = (HttpWebResponse)(await ((HttpWebRequest)WebRequest.Create(url)).GetResponseAsync()))
                {
                    // Only a final 200 OK counts as existing; any other success or informational
                    // status returns false.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return true;
                    }
                    return false;
                }
            }
            catch
            {
                // Every failure, from a malformed URL to an unreachable host, yields the same
                // false, so callers cannot tell "missing" from "not reachable".
                return false;
            }
        }

        /// <summary>
        /// Retrieving the files from a FTP Server directory
        /// </summary>
        public static IEnumerable<string> GetFilesInFtpDirectory(string url, string username, string password, out FtpWebResponse response)
        {
            var requestDir = (FtpWebRequest)WebRequest.Create(url);
            requestDir.Credentials = new NetworkCredential(username, password);
            requestDir.Method = "NLST";
            // The out parameter is assigned before the using block, so the caller receives the
            // response object even though it is closed by the time the method returns; only its
            // status fields remain useful.
            response = (FtpWebResponse)requestDir.GetResponse();
            using (response)
            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                var files = new List<string>();
                string file = streamReader.ReadLine();
                // Reading stops at the end of the stream (ReadLine returns null) or at the first
                // empty line, so an empty listing gives an empty list.
                while (!string.IsNullOrEmpty(file))
                {
                    files.Add(file);
                    file = streamReader.ReadLine();
                }
                streamReader.Close();
                response.Close();
                return files;
            }
        }

        /// <summary>
        /// Existence is tested by listing the folder itself; the trailing slash makes NLST target
        /// the directory. A successful reply means the folder exists.
        /// </summary>
        public static void FtpDirectoryExists(string ftpFolderUrl, string folderName, string username, string password, out bool exists)
        {
            exists = false;
            try
            {
                var request = (FtpWebRequest)WebRequest.Create(ftpFolderUrl + "/" + folderName + "/");
                request.Credentials = new NetworkCredential(username, password);
                request.Method = "NLST";
                var response = (FtpWebResponse)request.GetResponse();
                exists = true;
                response.Close();
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    // FTP reply 550 (ActionNotTakenFileUnavailable) is the one failure read as
                    // "does not exist"; every other FTP status is passed on to the caller as an
                    // exception.
                    if (((FtpWebResponse)ex.Response).StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                    {
                        exists = false;
                    }
                    else
                    {
                        throw ex;
                    }
                }
                else
                {
                    // Failures without an FTP response, such as a name resolution or connection
                    // error, propagate unchanged.
                    throw;
                }
            }
        }

        /// <summary>
        /// Sends MKD for ftpFolderUrl/folderName/; any refusal by the server reaches the caller as
        /// a WebException, so callers usually check FtpDirectoryExists first.
        /// </summary>
        public static void FtpCreateDirectory(string ftpFolderUrl, string folderName, string username, string password)
        {
            try
            {
                var request = WebRequest.Create(ftpFolderUrl + "/" + folderName + "/");
                request.Method = "MKD";
                request.Credentials = new NetworkCredential(username, password);

                var response = (FtpWebResponse)request.GetResponse();
                response.Close();
            }
            catch (WebException ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Format

        /// <summary>
        /// Test the entered number is Integer.
        /// </summary>
        /// <param name="strNumber">The string to test.</param>
        /// <returns>Return 'true' if the string is concistent only with digit character, otherwise 'false'.</returns>
        public static bool IsInteger(string strNumber)
        {
            // The empty string is rejected explicitly, because All returns true for an empty
            // sequence. Signs and separators fail, so "-5" and "1.0" give false. char.IsDigit
            // accepts any Unicode decimal digit, and a null argument throws from All.
            return strNumber != "" && strNumber.All(c => char.IsDigit(c));
        }

        /// <summary>
        /// Test the entered number is in range.
        /// </summary>
        /// <param name="strInteger">Number to test</param>
        /// <param name="nMinimum">The lower limit of the range.</param>
        /// <param name="nMaximum">The upper limit of the range.</param>
        /// <returns>Return 'true' if the string is in range, otherwise 'false'.</returns>
        public static bool IsInRange(int strInteger, int nMinimum, int nMaximum)
        {
            // Both bounds are inclusive: IsInRange(10, 1, 10) is true.
            return strInteger >= nMinimum && strInteger <= nMaximum;
        }

        /// <summary>
        /// Insert Dashes to MAC address in a Textbox while user input
        /// </summary>
        /// <param name="macAddress">Textbox Text</param>
        /// <returns>string with Dashes</returns>
        public static string InsertDashes(string macAddress)
        {
            // Expects the address without dashes. The loop re-reads Length after every insert, so
            // a dash lands after each pair of characters.
            var macAddressWithoutDash = new StringBuilder(macAddress);
            // Positions 2, 5, 8… work because every insert lengthens the builder by one: "AABBCC"
            // becomes "AA-BBCC" and then "AA-BB-CC", and the loop stops because 8 is not less than
            // 8. "AA" is returned unchanged, so no trailing dash is ever added.
            for (var i = 2; i < macAddressWithoutDash.Length; i += 3)
            {
                macAddressWithoutDash.Insert(i, "-");
            }
            return macAddressWithoutDash.ToString();
        }

        /// <summary>
        /// Convert string letters to uppercase
        /// </summary>
        /// <param name="s">String to convert</param>
        /// <returns>String with uppercase letters</returns>
        public static string StringToUpperCase(string s)
        {
            var strB = new StringBuilder();

            // Null and empty input both return an empty string rather than throwing.
            if (s == null || s == string.Empty)
            {
                return strB.ToString();
            }
            char ch;
            foreach (var t in s)
            {
                // Only lowercase letters change, each through char.ToUpper with the current
                // culture; digits, punctuation and uppercase letters are copied as they are.
                if (char.IsLetter(t) && char.IsLower(t))
                {
                    ch = char.ToUpper(t);
                    strB.Append(ch);
                }
                else
                {
                    strB.Append(t);
                }
            }

            return strB.ToString();
        }

        #endregion

        #region Date & Time

        /// <summary>
        /// Expects two-digit fields at offsets 0, 3, 6, 9, 12 and 15, in the order second, minute,
        /// hour, day, month, year, each followed by a one-character separator. The string must be
        /// at least 17 characters long, or Substring throws ArgumentOutOfRangeException.
        /// </summary>
        public static DateTime GetDateTimeFromStringReverse(string strDateTimeReverse)
        {
            string strYear, strMonth, strDay, strHour, strMin, strSecond;

            strSecond = strDateTimeReverse.Substring(0, 2);
            strMin = strDateTimeReverse.Substring(3, 2);
            strHour = strDateTimeReverse.Substring(6, 2);
            strDay = strDateTimeReverse.Substring(9, 2);
            strMonth = strDateTimeReverse.Substring(12, 2);
            strYear = strDateTimeReverse.Substring(15, 2);

            int nTest;

            // The parsed values are discarded; TryParse only checks that every field is numeric
            // before the fields are reassembled.
            if (int.TryParse(strSecond, out nTest) && int.TryParse(strMin, out nTest) && int.TryParse(strHour, out nTest) && int.TryParse(strDay, out nTest) && int.TryParse(strMonth, out nTest) && int.TryParse(strYear, out nTest))
            {
                // The rebuilt string is "yy/MM/dd HH:mm:ss" and 17 characters long, so
                // GetDateTimeFromString takes its two-digit-year path. For example, "45:30:12
                // 25/12/19" becomes "19/12/25 12:30:45", which is 25 Dec 2019 12:30:45.
                return GetDateTimeFromString(strYear + "/" + strMonth + "/" + strDay + " " + strHour + ":" + strMin + ":" + strSecond);
            }
            else
            {
                // A non-numeric field is reported as a file content error, because these strings
                // come from logger data.
                throw new FileContentErrorException();
            }
        }

        /// <summary>
        /// Retrieving date time converted from C595 memory format string.
        /// </summary>
        /// <param name="strDateTime">C595 memory format date time string.</param>
        /// <returns>Return the date time.</returns>
        public static DateTime GetDateTimeFromString(string strDateTime)
        {
            // Every field is two digits followed by one separator, so index advances by 3 after
            // each field; only a four-digit year advances it by 5.
            int index = 0;

            int nYear;
            // 19 characters means "yyyy/MM/dd HH:mm:ss". Any other length is read with a two-digit
            // year.
            if (strDateTime.Length == 19)
            {
                nYear = Convert.ToInt32(strDateTime.Substring(0, 4), 10);
                index += 5;
            }
            else
            {
                nYear = Convert.ToInt32(strDateTime.Substring(0, 2), 10);
                // Two-digit years pivot at 50: "49" gives 2049 and "50" gives 1950.
                nYear = nYear < 50 ? nYear + 2000 : nYear + 1900;
                index += 3;
            }
            int nMonth = Convert.ToInt32(strDateTime.Substring(index, 2), 10);
            index += 3;

            int nDay = strDateTime.Substring(index, 1)[0];
            // The tens digit is taken from its character code minus '0', so the day "25" becomes
            // 10 × 2 + 5 = 25.
            nDay = 10 * (nDay - '0') + Convert.ToInt32(strDateTime.Substring(index + 1, 1), 10);
            index += 3;

            int nHour = Convert.ToInt32(strDateTime.Substring(index, 2), 10);
            index += 3;
            int nMinute = Convert.ToInt32(strDateTime.Substring(index, 2), 10);
            index += 3;
            int nSecond = Convert.ToInt32(strDateTime.Substring(index, 2), 10);

            index += 3;

            int nHundred = 0;
            // A 20-character string carries a two-digit year plus a two-digit hundredths field at
            // offset 18, which is multiplied by 10 to give milliseconds: "37" gives 370 ms.
            if (strDateTime.Length == 20)
            {
                nHundred = Convert.ToInt32(strDateTime.Substring(index, 2), 10) * 10;
            }
            // A zero day or month is raised to 1 so that the DateTime constructor does not throw.
            if (nDay == 0)
            {
                nDay = 1;
            }

            if (nMonth == 0)
            {
                nMonth = 1;
            }

            // A day past the end of its month rolls into the following months, and past December
            // into the next year. For example, 2019/02/30 gives 30 − 28 = 2, which is 2 March. An
            // input month above 12 makes DaysInMonth throw before any rollover.
            while (nDay > DateTime.DaysInMonth(nYear, nMonth))
            {
                nDay = nDay - DateTime.DaysInMonth(nYear, nMonth);
                nMonth++;

                if (nMonth > 12)
                {
                    nMonth = nMonth - 12;
                    nYear++;
                }
            }

            // The seventh argument is milliseconds, taken from the hundredths field or left at 0.
            return new DateTime(nYear, nMonth, nDay, nHour, nMinute, nSecond, nHundred);
        }

        public static bool ParseTimestamp(string dateTimeString, out DateTime timestamp, DateFormat dateFormat, string DateSeparator)
        {
            // Trim runs before the emptiness check, so dateTimeString must not be null.
            dateTimeString = dateTimeString.Trim();
            var dateFormatStr = dateFormat.ToString();
            // Turns the DateFormat name into a .NET date pattern. If the enum name were "DMY" with
            // separator "/", the regex gives "D/M/Y/", Substring keeps "D/M/Y", and "D" becomes
            // "d" because "d" means day in .NET formats while "M" already means month. Only the
            // first three letters are kept, and a separator longer than one character would shift
            // the cut.
            dateFormatStr = Regex.Replace(dateFormatStr, ".{1}", "$0" + DateSeparator).Substring(0, 5).Replace("D", "d");
            var convertSuccessfully = false;
            timestamp = DateTime.MinValue;
            if (dateTimeString != null && dateTimeString != "")
            {
                // Both a two-digit and a four-digit year are accepted; "Y" becomes "yy" or "yyyy".
                string[] dateTimeFormats = new string[] { dateFormatStr.Replace("Y", "yy"), dateFormatStr.Replace("Y", "yyyy") };
                var onlyDateString = dateTimeString;
                // The date part is everything before the first space; a string without a space is
                // treated as a date only.
                if (dateTimeString.IndexOf(" ") > 0)
                {
                    onlyDateString = dateTimeString.Substring(0, dateTimeString.IndexOf(" "));
                }
                DateTime dateOnly;
                // Checking the format of only date part
                if (DateTime.TryParseExact(onlyDateString, dateTimeFormats, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out dateOnly))
                {
                    // Convert whole string to date time format
                    DateTime.TryParse(dateTimeString, out timestamp);
                    convertSuccessfully = timestamp.Date == dateOnly.Date;

                    if (!convertSuccessfully)
                    {
                        // Spaced forms "a. m." and "p. m." are rewritten to "am" and "pm" so that
                        // the invariant culture's "tt" designator can match them.
                        dateTimeString = dateTimeString.Replace("a. m.", "am").Replace("p. m.", "pm");
                        // The fallback tries the ten explicit patterns and overwrites whatever the
                        // culture parse left in timestamp.
                        convertSuccessfully = DateTime.TryParseExact(dateTimeString, ListOfDateTimeFormats(dateFormatStr),
                                                            CultureInfo.InvariantCulture, DateTimeStyles.None,
                                                            out timestamp);
                    }
                }
            }
            // On failure timestamp is DateTime.MinValue, either from its initial value or from the
            // failed TryParseExact.
            return convertSuccessfully;
        }

        public static string GetDateSeparator(string dateTimeString)
        {
            try
            {
                // The order matters: the first of "/", ".", "-", "," found in the date part wins.
                var dateSeparators = new[] { "/", ".", "-", "," };
                var onlyDateString = dateTimeString;
                if (dateTimeString.IndexOf(" ") > 0)
                {
                    onlyDateString = dateTimeString.Substring(0, dateTimeString.IndexOf(" "));
                }

                // Find the date Separator
                foreach (var dateSeparator in dateSeparators)
                {
                    // The test is > 0, not >= 0, so a separator in the very first position is not
                    // taken as the date separator.
                    if (onlyDateString.IndexOf(dateSeparator) > 0)
                    {
                        return dateSeparator;
                    }
                }
            }
            catch { }
            // Used when no candidate is found and also when the input is null, because that
            // exception is swallowed above.
            return CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator;
        }

        public static bool ParseDecimal(string stringValue, out decimal decimalValue)
        {
            var culture = CultureInfo.InvariantCulture;
            // Digits with optional comma groups before a dot, such as "1,234.56", "1.5" or a plain
            // "1234", are read with en-US rules (comma for thousands, dot for decimals).
            if (Regex.IsMatch(stringValue, @"^(:?[\d,]+\.)*\d+$"))
            {
                culture = new CultureInfo("en-US");
            }
            else if (Regex.IsMatch(stringValue, @"^(:?[\d.]+,)*\d+$"))
            {
                culture = new CultureInfo("nl-NL");
            }

            return decimal.TryParse(stringValue, NumberStyles.Number, culture, out decimalValue);
        }

        /// <summary>
        /// Single "H" and "h" accept one- or two-digit hours; "tt" pairs with the 12-hour "h" for
        /// am and pm. Short-year patterns come first, then long-year ones, each without a time and
        /// with minutes or seconds.
        /// </summary>
        private static string[] ListOfDateTimeFormats(string dateFormatString)
        {
            var shortYearFormat = dateFormatString.Replace("Y", "yy");
            var longYearFormat = dateFormatString.Replace("Y", "yyyy");
            return new string[] {
                shortYearFormat,
                shortYearFormat + " H:mm",
                shortYearFormat + " h:mm tt",
                shortYearFormat + " H:mm:ss",
                shortYearFormat + " h:mm:ss tt",
                longYearFormat,
                longYearFormat + " H:mm",
                longYearFormat + " h:mm tt",
                longYearFormat + " H:mm:ss",
                longYearFormat + " h:mm:ss tt"
               };
        }

        /// <summary>
        /// Converts UTC time to project time using the time shift of the current project.
        /// </summary>
        /// <param name="utcTimestamp">utc time stamp</param>
        public static DateTime ConvertUtcToProjectTime(DateTime utcTimestamp)
        {
            // The offset is the difference between the project clock and UtcNow, in hours rounded
            // to two decimals. The rounding absorbs the small gap between the two clock reads
            // while keeping offsets such as 5.75 h. For example, a project time of 14:00:05
            // against a UTC of 12:00:00 gives 2.0014, which rounds to 2.00 and shifts the
            // timestamp by two hours.
            var currentDate = System.DateTime.UtcNow;
            var localTime = System.Math.Round((ProjectController.Instance.GetProjectTime() - currentDate).TotalHours, 2);
            return utcTimestamp.AddHours(localTime);
        }

        #endregion

        #region Math

        /// <summary>
        /// Sample standard deviation with an n − 1 divisor, so at least two values are required;
        /// null or a single value throws MathException. For example, {2, 4, 6}: the mean is 4, the
        /// squared deviations sum to 8, 8 / 2 = 4, and the square root is 2.
        /// </summary>
        public static double CalculateStandardDeviation(int[] nValues)
        {
            if (nValues == null || nValues.GetLength(0) < 2)
            {
                throw (new MathException());
            }

            var dbAverage = CalculateAverage(nValues);
            double dbStandardDeviation = 0;

            for (var i = 0; i < nValues.GetLength(0); i++)
            {
                dbStandardDeviation += (nValues[i] - dbAverage) *
                                        (nValues[i] - dbAverage);
            }

            return System.Math.Sqrt(dbStandardDeviation / (nValues.GetLength(0) - 1));
        }

        /// <summary>
        /// Summing into a double avoids int overflow on large inputs; null or an empty array throws
        /// MathException.
        /// </summary>
        public static double CalculateAverage(int[] nValues)
        {
            if (nValues == null || nValues.GetLength(0) < 1)
            {
                throw (new MathException());
            }

            double dbSum = 0;

            for (var i = 0; i < nValues.GetLength(0); i++)
            {
                dbSum += nValues[i];
            }

            return dbSum / nValues.GetLength(0);
        }

        /// <summary>
        /// Returns mean, sample variance (n − 1) and standard deviation in one pass over the list.
        /// Unlike CalculateStandardDeviation, fewer than two values give (0, 0, 0) instead of an
        /// exception; only null throws. For example, {1, 3}: the mean is 2, the variance is 2, and
        /// the standard deviation is about 1.414.
        /// </summary>
        public static (double mean, double var, double stdDev) MeanVarStdev(List<double> values)
        {
            if (values == null)
            {
                throw new MathException();
            }

            if (values.Count < 2)
            {
                return (0.0, 0.0, 0.0);
            }

            var mean = values.Average();
            double sum2 = 0;
            foreach (var value in values)
            {
                sum2 += (value - mean) * (value - mean);
            }

            var varResult = sum2 / (values.Count - 1);

            return (mean, varResult, System.Math.Sqrt(varResult));
        }

        /// <summary>
        /// Evaluates at X the straight line through (X1, Y1) and (X2, Y2); note that the second
        /// point comes first in the parameter list.
        /// </summary>
        public static double LinearInterpolation(double X, double X2, double X1, double Y2, double Y1)
        {
            try
            {
                // Equivalent to Y2 + (X − X2) × slope. For example, X = 5, X2 = 10, X1 = 0, Y2 =
                // 100, Y1 = 0 gives a slope of 10 and 50 + 100 − 100 = 50. When X2 equals X1 the
                // double division gives infinity or NaN, not an exception.
                return X * ((Y2 - Y1) / (X2 - X1)) + Y2 - X2 * ((Y2 - Y1) / (X2 - X1));
            }
            catch (Exception ex)
            {
                throw new MathException(ex.Message, ex.InnerException);
            }
        }

        #endregion

        #region Calibration Common methods

        /// <summary>
        /// Picks the decimal places shown for a pressure value in the given unit. An unrecognised
        /// unit keeps −1, which FormatNumberOfDigitsToString turns into "F3".
        /// </summary>
        public static string GetNumberOfDigitsForPressure(string unitName, double pressureRange)
        {
            var numberOfDigits = -1;
            if (UnitConvertWrapper.UnitIsMeter(unitName))
            {
                numberOfDigits = 5;
            }
            else if (UnitConvertWrapper.UnitIsCentiMeter(unitName))
            {
                numberOfDigits = 3;
            }
            else if (UnitConvertWrapper.UnitIsDeciMeter(unitName))
            {
                numberOfDigits = 4;
            }
            else if (UnitConvertWrapper.UnitIsMiliMeter(unitName))
            {
                numberOfDigits = 2;
            }
            else if (UnitConvertWrapper.UnitIsInch(unitName))
            {
                numberOfDigits = 4;
            }
            else if (UnitConvertWrapper.UnitIsFeet(unitName))
            {
                numberOfDigits = 5;
            }
            else if (UnitConvertWrapper.UnitIsBar(unitName))
            {
                numberOfDigits = 6;
            }
            else if (UnitConvertWrapper.UnitIsMiliBar(unitName))
            {
                numberOfDigits = 1;
            }
            else if (UnitConvertWrapper.UnitIsPascal(unitName))
            {
                numberOfDigits = 0;
            }
            else if (UnitConvertWrapper.UnitIsKiloPascal(unitName))
            {
                numberOfDigits = 2;
            }
            else if (UnitConvertWrapper.UnitIsHectoPascal(unitName))
            {
                numberOfDigits = 1;
            }
            else if (UnitConvertWrapper.UnitIsPoundPerSquareInch(unitName))
            {
                numberOfDigits = 3;
            }
            else if (UnitConvertWrapper.UnitIsPoundPerSquareFeet(unitName))
            {
                numberOfDigits = 1;
            }
            else if (UnitConvertWrapper.UnitIsTonPerSquareFeet(unitName))
            {
                numberOfDigits = 4;
            }
            else if (UnitConvertWrapper.UnitIsAtmosphere(unitName))
            {
                numberOfDigits = 4;
            }
            else if (UnitConvertWrapper.UnitIsInch_HG(unitName))
            {
                numberOfDigits = 3;
            }
            else if (UnitConvertWrapper.UnitIsMilimeter_HG(unitName))
            {
                numberOfDigits = 1;
            }

            //For pressure ranges above 3750cm H2O one digit less is shown
            if (UnitConvertWrapper.ConvertPressureToCMH2O(pressureRange, unitName) > 3750 && numberOfDigits > 0)
            {
                numberOfDigits = numberOfDigits - 1;
            }

            return FormatNumberOfDigitsToString(numberOfDigits);
        }

        /// <summary>
        /// Range labels use no decimals, except feet, which always gets one, and a metre range that
        /// rounds to 1.5 (for example 1.49 or 1.54), which gets one so that it is not shown as "2".
        /// </summary>
        public static string GetNumberOfDigitsForPressureRange(double pressureRange, string unitName)
        {
            var numberOfDigits = "F0";
            if (UnitConvertWrapper.UnitIsFeet(unitName))
            {
                numberOfDigits = "F1";
            }
            else if (UnitConvertWrapper.UnitIsMeter(unitName) && System.Math.Round(pressureRange, 1) == 1.5)
            {
                numberOfDigits = "F1";
            }
            return numberOfDigits;
        }
        /// <summary>
        /// Maps the unit of a reading to the unit in which its pressure range is labelled. Metric
        /// and SI units map to MH2O, while inch, feet, psi, psf, tsf and both mercury units map to
        /// FEET_H2O. An unrecognised unit gives an empty string.
        /// </summary>
        public static string GetCorrespondingPressureRangeUnit(string unitName)
        {
            var result = "";
            if (UnitConvertWrapper.UnitIsMeter(unitName))
            {
                result = UnitConvertWrapper.MH2O.ToString();
            }
            else if (UnitConvertWrapper.UnitIsCentiMeter(unitName))
            {
                result = UnitConvertWrapper.MH2O.ToString();
            }
            else if (UnitConvertWrapper.UnitIsCentiMeter(unitName))
            {
                result = UnitConvertWrapper.MH2O.ToString();
            }
            else if (UnitConvertWrapper.UnitIsDeciMeter(unitName))
            {
                result = UnitConvertWrapper.MH2O.ToString();
            }
            else if (UnitConvertWrapper.UnitIsMiliMeter(unitName))
            {
                result = UnitConvertWrapper.MH2O.ToString();
            }
            else if (UnitConvertWrapper.UnitIsInch(unitName))
            {
                result = UnitConvertWrapper.FEET_H2O.ToString();
            }
            else if (UnitConvertWrapper.UnitIsFeet(unitName))
            {
                result = UnitConvertWrapper.FEET_H2O.ToString();
            }
            else if (UnitConvertWrapper.UnitIsBar(unitName))
            {
                result = UnitConvertWrapper.MH2O.ToString();
            }
            else if (UnitConvertWrapper.UnitIsMiliBar(unitName))
            {
                result = UnitConvertWrapper.MH2O.ToString();
            }
            else if (UnitConvertWrapper.UnitIsPascal(unitName))
            {
                result = UnitConvertWrapper.MH2O.ToString();
            }
            else if (UnitConvertWrapper.UnitIsKiloPascal(unitName))
            {
                result = UnitConvertWrapper.MH2O.ToString();
            }
            else if (UnitConvertWrapper.UnitIsHectoPascal(unitName))
            {
                result = UnitConvertWrapper.MH2O.ToString();
            }
            else if (UnitConvertWrapper.UnitIsPoundPerSquareInch(unitName))
            {
                result = UnitConvertWrapper.FEET_H2O.ToString();
            }
            else if (UnitConvertWrapper.UnitIsPoundPerSquareFeet(unitName))
            {
                result = UnitConvertWrapper.FEET_H2O.ToString();
            }
            else if (UnitConvertWrapper.UnitIsTonPerSquareFeet(unitName))
            {
                result = UnitConvertWrapper.FEET_H2O.ToString();
            }
            else if (UnitConvertWrapper.UnitIsAtmosphere(unitName))
            {
                result = UnitConvertWrapper.MH2O.ToString();
            }
            else if (UnitConvertWrapper.UnitIsInch_HG(unitName))
            {
                result = UnitConvertWrapper.FEET_H2O.ToString();
            }
            else if (UnitConvertWrapper.UnitIsMilimeter_HG(unitName))
            {
                result = UnitConvertWrapper.FEET_H2O.ToString();
            }

            return result;
        }

        /// <summary>
        /// Fixed three-decimal format for temperature values.
        /// </summary>
        public static string NumberOfDigitsForTemperature
        {
            get
            {
                return "F3";
            }
        }

        /// <summary>
        /// Also the fallback whenever a unit is not recognised.
        /// </summary>
        public static string NumberOfDigitsForUnknownParameter
        {
            get
            {
                return "F3";
            }
        }

        /// <summary>
        /// Returns an empty string for an empty, non-numeric, zero or negative range, and also when
        /// no decimals fit; range must not be null. Parsing uses the current culture.
        /// </summary>
        public static string GetNumberOfDigitsForFlowman(string range)
        {
            var numberOfDigitsAfterDecimalPoint = string.Empty;

            if (!range.Equals(string.Empty))
            {
                double flowmanMaxRange = 32768;
                if (double.TryParse(range, out double dRange))
                {
                    var decimalPointPosition = 0;
                    var powerOfTen = 10.0;

                    // Adds decimals while range × 10^(decimals + 1) stays below 32768. For
                    // example, "50": 500 passes, then 5000 passes, then 50000 fails, giving "F2".
                    // For "5000", 50000 fails at once, so the result is "".
                    while (dRange > 0 && dRange * powerOfTen < flowmanMaxRange)
                    {
                        powerOfTen *= 10;
                        decimalPointPosition++;
                    }

                    if (decimalPointPosition != 0)
                    {
                        numberOfDigitsAfterDecimalPoint = "F" + decimalPointPosition;
                    }
                }
            }
            return numberOfDigitsAfterDecimalPoint;
        }

        /// <summary>
        /// Each unit has a default number of decimals. The same two range values expressed in each
        /// unit (1.413 mS/cm = 1413 µS/cm = 0.1413 S/m, and 5 mS/cm = 5000 µS/cm = 0.5 S/m) get two
        /// extra decimals. The comparison is exact on doubles, so the range must equal these
        /// literals exactly; an unrecognised unit gives "F3".
        /// </summary>
        public static string GetNumberOfDigitsForConductivity(double conductivityRange, string unitName)
        {
            var numberOfDigits = -1;
            if (UnitConvertWrapper.UnitIsMilliSiemensPerCentimeter(unitName))
            {
                numberOfDigits = 3;
                if (conductivityRange == 1.413 || conductivityRange == 5)
                {
                    numberOfDigits = 5;
                }
            }
            else if (UnitConvertWrapper.UnitIsMicroSiemensPerCentimeter(unitName))
            {
                numberOfDigits = 0;
                if (conductivityRange == 1413 || conductivityRange == 5000)
                {
                    numberOfDigits = 2;
                }
            }
            else if (UnitConvertWrapper.UnitIsSiemensPerMeter(unitName))
            {
                numberOfDigits = 4;
                if (conductivityRange == 0.1413 || conductivityRange == 0.5)
                {
                    numberOfDigits = 6;
                }
            }

            return FormatNumberOfDigitsToString(numberOfDigits);
        }

        /// <summary>
        /// Shared by the pressure and conductivity selectors: a negative count means "unknown unit"
        /// and gives "F3"; otherwise 2 gives "F2".
        /// </summary>
        private static string FormatNumberOfDigitsToString(int numberOfDigits)
        {
            string numberOfDigitsAfterDecimalPoint;
            if (numberOfDigits < 0)
            {
                numberOfDigitsAfterDecimalPoint = NumberOfDigitsForUnknownParameter;
            }
            else
            {
                numberOfDigitsAfterDecimalPoint = "F" + numberOfDigits;
            }
            return numberOfDigitsAfterDecimalPoint;
        }

        #endregion

        #region Folders and Paths

        /// <summary>
        /// Get the application path.
        /// </summary>
        public static string ApplicationFullPath
        {
            get
            {
                // GetCallingAssembly is the assembly of the code reading this property. Its
                // Location goes through UriBuilder and UnescapeDataString so that escaped
                // characters such as spaces come back in plain form before the folder part is
                // taken.
                var uriPath = new UriBuilder(Assembly.GetCallingAssembly().Location);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uriPath.Path));
            }
        }

        /// <summary>
        /// Calculating the stop time based sample rate and memory capacity.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="sampleRate">The sample rate.</param>
        /// <param name="capacity">The memory capacity.</param>
        /// <returns>Returns the end time.</returns>
        public static DateTime CalculateStopTime(DateTime startTime, string sampleRate, int capacity)
        {
            var unit = LoggerSampleRateUnit.Hour;
            var value = "";

            // The sample rate text is split into a numeric value and a LoggerSampleRateUnit, both
            // written back through the ref arguments.
            SamplingMethod.GetUnitAndValueFromSampleRate(sampleRate, ref unit, ref value);

            double nSeconds = SamplingMethod.ConvertSampleRateToSeconds(value, unit);

            // The first sample is taken at startTime, so a memory of capacity samples ends after
            // capacity − 1 intervals, while capacity 0 adds no time. For example, a 60 s rate and
            // capacity 1000 give 999 × 60 s = 59940 s, which is 16 h 39 min. Seconds are scaled by
            // 10^7 to ticks, and the cast to long drops any fraction of a tick.
            return startTime.Add(new TimeSpan((long)(TICKSFOR1_SECOND * nSeconds * (capacity - (capacity == 0 ? 0 : 1)))));
        }

        public static bool IsNumeric(string value)
        {
            // Uses the current culture and double's default number styles, so a thousands
            // separator or exponent can pass; null gives false.
            return double.TryParse(value, out var d);
        }

        /// <summary>
        /// Checking to see if the user configuration file exists is corrupted.  If corrupted
        /// Then we delete the corrupt file.  This issue happens after Windows Update for some reason.
        /// </summary>
        public static bool UserConfigCorrupt()
        {
            var configCorrupt = false;

            try
            {
                // Opening the per-user configuration forces it to be read. A malformed user config
                // file raises ConfigurationErrorsException, whose Filename names the broken file.
                var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            }
            catch (ConfigurationErrorsException ex)
            {
                // The unreadable file is deleted so that the next load starts from defaults; true
                // tells the caller that settings were lost.
                File.Delete(ex.Filename);
                configCorrupt = true;
            }

            return configCorrupt;
        }

        /// <summary>
        /// Convert a array of bytes to a hex string.
        /// </summary>
        /// <param name="data">The data array.</param>
        /// <returns>The converted string.</returns>
        public static string ByteArrayToHexString(byte[] data)
        {
            // Create a sufficiently big string builder.  Each character will be
            // followed by a space character.
            var strb = new StringBuilder(data.Length * 3);

            foreach (var @byte in data)
            {
                // Each byte becomes two hex digits padded with a leading zero, followed by one
                // space, and everything is uppercased at the end. For example, { 0x0A, 0xFF }
                // gives "0A FF ", including the trailing space.
                strb.Append(Convert.ToString(@byte, 16).PadLeft(2, '0').PadRight(3, ' '));
            }
            return strb.ToString().ToUpper();
        }

        /// <summary>
        /// Returns the path of FileName inside the project data folder. On first use it copies the
        /// file there from the folder of the running business assembly. An existing destination
        /// copy is never overwritten, and when neither file exists the destination path is still
        /// returned, so callers must check that it exists.
        /// </summary>
        public static string GetCommonProductDataFilePath(string FileName)
        {
            var strApplicationFolder = ApplicationFullPath;
            //remove a trailing "\" from the applicationFolderPath if it exists.
            if (strApplicationFolder.Substring(strApplicationFolder.Length - 1).Equals("\\"))
            {
                strApplicationFolder = strApplicationFolder.Substring(0, strApplicationFolder.Length - 1);
            }

            var strCommonProductDataFile = strApplicationFolder + "\\" + FileName;

            // GetFolder creates the folder if it is missing, so the File.Copy below always has a
            // destination directory.
            var strApplicationDataFolder = GetFolder("ProjectFolder");
            //remove a trailing "\" from the applicationDataFolderPath if it exists.
            if (strApplicationDataFolder.Substring(strApplicationDataFolder.Length - 1).Equals("\\"))
            {
                strApplicationDataFolder = strApplicationDataFolder.Substring(0, strApplicationDataFolder.Length - 1);
            }

            var strDestCommonProductDataFile = strApplicationDataFolder + "\\" + FileName;

            if (File.Exists(strDestCommonProductDataFile))
            {
                return strDestCommonProductDataFile;
            }

            if (File.Exists(strCommonProductDataFile))
            {
                File.Copy(strCommonProductDataFile, strDestCommonProductDataFile);
            }

            return strDestCommonProductDataFile;
        }

        /// <summary>
        /// Resolves the configured folder and creates it if needed, so callers can write into the
        /// returned path at once.
        /// </summary>
        public static string GetFolder(string typeOfFolder)
        {
            var folderPath = GetFolderFromConfigFile(typeOfFolder);

            if (!Directory.Exists(folderPath))
            {
                CreateFolder(folderPath);
            }

            return folderPath;
        }

        /// <summary>
        /// Directory.CreateDirectory does nothing if the folder already exists and returns its
        /// DirectoryInfo either way.
        /// </summary>
        public static void CreateFolder(string ApplicationFolderPath)
        {
            //Create project folder

            var directoryInfo = Directory.CreateDirectory(ApplicationFolderPath);

            try
            {
                //Allow everyone to modify
                var securityIdentifier = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);

                // Retrieving the security settings for the directory.
                var directorySecurity = directoryInfo.GetAccessControl();
                //Creating access rule for Modify
                AccessRule rule = new FileSystemAccessRule(securityIdentifier, FileSystemRights.Modify, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);
                // Adding the current account to the access rule for the current directory.
                directorySecurity.ModifyAccessRule(AccessControlModification.Add, rule, out var objRes);

                // Setting the newly created security settings.
                directoryInfo.SetAccessControl(directorySecurity);
            }
            catch (PlatformNotSupportedException)
            {
                // No access control lists on this platform (Mono): the folder keeps the permissions it was created with.
            }
        }

        /// <summary>
        /// Looks the key up in appSettings. The exact placeholders %APPDATA% and %LOCALAPPDATA%
        /// become the per-user folders plus the application name, %PROGRAMDATA% and a missing key
        /// both use the application data path, and a literal path is used only if it already
        /// exists.
        /// </summary>
        public static string GetFolderFromConfigFile(string typeOfFolder)
        {
            string folderPath = ConfigurationManager.AppSettings[typeOfFolder];

            // GetEntryAssembly is null when the process was not started from a managed executable,
            // so the executing assembly supplies the name instead.
            var name = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name;

            if (folderPath != null)
            {
                switch (folderPath)
                {
                    case "%APPDATA%":
                        folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + name;
                        break;

                    case "%LOCALAPPDATA%":
                        folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + name;
                        break;

                    case "%PROGRAMDATA%":
                        folderPath = ApplicationController.GetApplicationDataPath();
                        break;

                    default:
                        // A configured path that does not exist is replaced, not created, so
                        // GetFolder only ever creates the placeholder folders or the application
                        // data path.
                        folderPath = !Directory.Exists(folderPath) ? ApplicationController.GetApplicationDataPath() : folderPath;
                        break;
                }
            }
            else
            {
                folderPath = ApplicationController.GetApplicationDataPath();
            }
            return folderPath;
        }

        #endregion

        #region Instance Managing

        /// <summary>
        /// Disposes all the existing Controllers and Instances before exiting the application
        /// </summary>
        public static void DisposeAll()
        {
            // Each controller is disposed through its own static DisposeInstanceIfExists, so a new
            // singleton controller needs its own line here to be released at exit.
            ApplicationUnitController.DisposeInstanceIfExists();
            BLTransaction.DisposeInstanceIfExists();
            CalibrationController.DisposeInstanceIfExists();
            DataController.DisposeInstanceIfExists();
            IncompleteDataController.DisposeInstanceIfExists();
            LanguageController.DisposeInstanceIfExists();
            LocationController.DisposeInstanceIfExists();
            PlotController.DisposeInstanceIfExists();
            ProjectController.DisposeInstanceIfExists();
            SychronizeDataController.DisposeInstanceIfExists();
            VerticalReferenceDatumController.DisposeInstanceIfExists();
            ApplicationController.DisposeInstanceIfExists();
            ManualMeasurementController.DisposeInstanceIfExists();
            ApplicationUnitController.DisposeInstanceIfExists();
            LoggerController.DisposeInstanceIfExists();
            ImportingController.DisposeInstanceIfExists();
        }

        #endregion

        /// <summary>
        /// Removes every character that does not survive a round trip through ISO-8859-1 and
        /// reports whether any was removed. For example, "aΩb" becomes (true, "ab"). Each half of a
        /// surrogate pair is tested on its own, so both halves are removed.
        /// </summary>
        public static (bool previouslySpecial, string changedWord) Remove2ByteCharacters(string strWord)
        {
            var bExistsSpecialChars = false;
            for (var i = 0; i < strWord.Length; i++)
            {
                if (IsSpecialCharacter(strWord.Substring(i, 1)))
                {
                    strWord = strWord.Remove(i, 1);
                    bExistsSpecialChars = true;
                    // After a removal the next character has moved into position i, so i is
                    // stepped back to examine it on the next pass.
                    i--;
                }
            }

            return (bExistsSpecialChars, strWord);
        }

        /// <summary>
        /// Uses the same per-character test as Remove2ByteCharacters but stops at the first hit,
        /// without building a new string.
        /// </summary>
        public static bool DoesInclude2BytesCharacter(string strWord)
        {
            for (var i = 0; i < strWord.Length; i++)
            {
                if (IsSpecialCharacter(strWord.Substring(i, 1)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The Latin-1 encoder replaces any character above U+00FF with '?', so the decoded text
        /// differs exactly for characters it cannot hold; a literal '?' round-trips unchanged and
        /// counts as ordinary.
        /// </summary>
        private static bool IsSpecialCharacter(string charToTest)
        {
            var enc = System.Text.Encoding.GetEncoding("iso-8859-1");
            var bytes = enc.GetBytes(charToTest);
            var strTempChar = enc.GetString(bytes);

            if (charToTest != strTempChar)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Probes write access by creating and then removing a subfolder named testdirectory. Any
        /// failure, including a non-empty existing subfolder of that name that Delete with
        /// recursive false cannot remove, becomes a CustomBLException carrying the path and the
        /// original exception.
        /// </summary>
        public static void WriteAccessRightCheck(string path)
        {
            if (Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path + "\\testdirectory");
                    Directory.Delete(path + "\\testdirectory", false);
                }
                catch (Exception ex)
                {
                    throw new CustomBLException(string.Format(path + "\n" + AppStrings.appNoWriteAccessToFolder, path), ex);
                }
            }
            else
            {
                // A missing folder is reported with its own message instead of being probed.
                throw new CustomBLException(string.Format(AppStrings.appFolderDoesNotExist, path));
            }
        }

        /// <summary>
        /// Returns true only if a probe subfolder can be created and deleted; a folder that does
        /// not exist gives false.
        /// </summary>
        public static bool HasWriteAccessToFolder(string foldername)
        {
            var hasReadAccess = false;
            try
            {
                if (Directory.Exists(foldername))
                {
                    // If a folder with the first probe name already exists, the second name is
                    // used so that the existing folder is not deleted.
                    var directoryPostfix = "\\DO_teztdirektorie";
                    if (Directory.Exists(foldername + directoryPostfix))
                    {
                        directoryPostfix = "\\Tezt46_32-1+DiverOffice";
                    }

                    Directory.CreateDirectory(foldername + directoryPostfix);
                    Directory.Delete(foldername + directoryPostfix, false);
                    hasReadAccess = true;
                }
            }
            catch (UnauthorizedAccessException)
            {
                // catching for permission error, not handling, leave hasReadAccess = false

            }

            return hasReadAccess;
        }

        /// <summary>
        /// Scans buffer from nOffsetOfPureData up to, but not including, the last two bytes.
        /// bDataOk turns false at the first 0xFF, and in the first memory block the first three
        /// bytes are exempt. The scan stops at the first DataEndByte and returns the byte count up
        /// to and including it; with no end byte, nLengthOfPureData comes back unchanged and
        /// bDataEnd stays false.
        /// </summary>
        public static int CheckActualSizeForPureData(byte[] buffer, int nOffsetOfPureData, int nLengthOfPureData, out bool bDataEnd, out bool bDataOk, bool isFirstMemoryDataBlock)
        {
            bDataOk = true;
            bDataEnd = false;

            var nActualSize = nLengthOfPureData;

            for (var i = nOffsetOfPureData; i < buffer.Length - 2; i++)
            {
                if (bDataOk)
                {
                    // Not caring on the first 3 bytes because the first byte contain the OperationStatus and the second & third contains the FirstLoggerLocation
                    if (!isFirstMemoryDataBlock || i >= nOffsetOfPureData + 3)
                    {
                        if (buffer[i] == 0xFF)
                        {
                            bDataOk = false;
                        }
                    }
                }

                if (buffer[i] == LoggerCommand.DataEndByte)
                {
                    bDataEnd = true;
                    // For example, with an offset of 4 and the end byte at index 10, the size is
                    // 10 − 4 + 1 = 7.
                    nActualSize = i - nOffsetOfPureData + 1; // Plus 1 for DataEndByte
                    break;
                }
            }
            return nActualSize;
        }
        /// <summary>
        /// Like the overload above, but it first locates the frame start and writes the real data
        /// offset back through nOffsetOfPureData, and it also checks the byte after the declared
        /// length; here the scan runs to the second-to-last byte.
        /// </summary>
        public static int CheckActualSizeForPureData(byte[] buffer, ref int nOffsetOfPureData, int nLengthOfPureData, out bool bDataEnd, out bool bDataOk, bool isFirstMemoryDataBlock)
        {
            bDataOk = true;
            bDataEnd = false;

            var nBufferLength = buffer.Length - 1;

            //Find data start index
            for (var i = 0; i < buffer.Length - nOffsetOfPureData - 1; i++)
            {
                // The frame start is a 0x01 whose matching 0x02 lies nOffsetOfPureData − 1 bytes
                // later, and the data begins right after the 0x02. For example, with an offset of
                // 3, 0x01 at index 5 and 0x02 at index 7, the data offset becomes 8. If no such
                // pair is found, the offset stays as passed.
                if (buffer[i] == 0x01 && buffer[i + nOffsetOfPureData - 1] == 0x02)
                {
                    nOffsetOfPureData = i + nOffsetOfPureData;
                    break;
                }
            }

            var nActualSize = nLengthOfPureData;

            //The byte following the pure data must be 03
            if (buffer[nOffsetOfPureData + nLengthOfPureData] != 0x03)
            {
                bDataOk = false;
            }

            for (var i = nOffsetOfPureData; i < nBufferLength; i++)
            {
                if (bDataOk)
                {
                    if (!isFirstMemoryDataBlock || i >= nOffsetOfPureData + 3)
                    {
                        if (buffer[i] == 0xFF)
                        {
                            bDataOk = false;
                        }
                    }
                }

                if (buffer[i] == LoggerCommand.DataEndByte)
                {
                    bDataEnd = true;
                    nActualSize = i - nOffsetOfPureData + 1; // Plus 1 for DataEndByte
                    break;
                }
            }

            return nActualSize;
        }

        /// <summary>
        /// Function to clamp a variable, so if it's outside of a specified range
        /// it will be set to the limit the range exceeds.</summary>
        /// <typeparam name="T">Type of the object being clamped.</typeparam>
        /// <param name="val">Object to be clamped.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <returns>Clamped values.</returns>
        public static T Clamp<T>(this T val, T min, T max)
            where T : IComparable<T>
        {
            if (val.CompareTo(min) < 0)
            {
                return min;
            }
            else if (val.CompareTo(max) > 0)
            {
                return max;
            }
            else
            {
                return val;
            }
        }

        /// <summary>
        /// Binary search
        /// </summary>
        /// <typeparam name="T">Type of the records on which search is performed.</typeparam>
        /// <param name="lookUpValue">The value we're looking for.</param>
        /// <param name="records">List of records having to be sorted</param>
        /// <param name="jsaved">called search again with returned value</param>
        /// <returns> returns required position of the val </returns>
        public static int SearchArray<T>(this T lookUpValue, T[] records, int jsaved)
            where T : IComparable<T>
        {
            var noOfItems = records.Count();
            var Lng_Lower_Index = jsaved != -1 ? jsaved : 0;
            var Lng_Upper_Index = noOfItems - 1;
            var i = (Lng_Upper_Index + Lng_Lower_Index) / 2;
            int z = 1, x = 0;
            T y;
            // With a saved index, the code first hunts outward from it, doubling the step (1, 2,
            // 4, …) until the value is bracketed or an end of the array is reached, and then
            // bisects only that bracket.
            if (jsaved != -1)
            {
                if (lookUpValue.CompareTo(records[Lng_Lower_Index]) >= 0)
                {
                    // Forward hunt example with records[k] = 10k for k from 0 to 99, jsaved = 10
                    // and value 275: the upper index steps 11, 13, 17, 25 and 41, and since 410 >
                    // 275 the bisection runs on 25–41. It ends at lower index 27, because 270 ≤
                    // 275 < 280.
                    while (i < noOfItems - 1)
                    {
                        x++;
                        Lng_Upper_Index = Lng_Lower_Index + z;
                        if (Lng_Upper_Index >= noOfItems - 1)
                        {
                            Lng_Upper_Index = noOfItems - 1;
                            break;
                        }
                        else
                        {
                            if (lookUpValue.CompareTo(records[Lng_Upper_Index]) < 0)
                            {
                                break;
                            }
                            else
                            {
                                Lng_Lower_Index = Lng_Upper_Index;
                                z += z;
                            }
                        }
                    }
                }
                else
                {
                    // The value lies below records[jsaved], so jsaved becomes the upper bound and
                    // the lower bound moves down by doubling steps, stopping at 0 at the latest.
                    Lng_Upper_Index = Lng_Lower_Index;
                    while (i > 0)
                    {
                        x++;
                        Lng_Lower_Index -= z;
                        if (Lng_Lower_Index <= 0)
                        {
                            Lng_Lower_Index = 0;
                            break;
                        }
                        else
                        {
                            if (lookUpValue.CompareTo(records[Lng_Lower_Index]) >= 0)
                            {
                                break;
                            }
                            else
                            {
                                Lng_Upper_Index = Lng_Lower_Index;
                                z += z;
                            }
                        }
                    }
                }
            }

            while (Lng_Upper_Index - Lng_Lower_Index > 1)
            {
                x++;
                i = (Lng_Upper_Index + Lng_Lower_Index) / 2;
                y = records[i];

                // Equal values move the upper bound, so an exact match ends with the lower index
                // one below it; this keeps the rule records[lower] < value.
                if (lookUpValue.CompareTo(y) > 0)
                {
                    Lng_Lower_Index = i;
                }
                else
                {
                    Lng_Upper_Index = i;
                }
            }

            return Lng_Lower_Index;
        }

        /// <summary>
        /// Member values are fixed explicitly, so reordering the members does not change their
        /// numbers.
        /// </summary>
        public enum VersionUpdate : int
        {
            IGNORE = 0,
            REMIND = 1
        }
    }

    /// <summary>
    /// Thrown by CalculateAverage, CalculateStandardDeviation and MeanVarStdev for null or
    /// too-short input, and used by LinearInterpolation to wrap any exception it catches.
    /// </summary>
    public class MathException : ApplicationException
    {
        public MathException()
            : base()
        {
        }

        public MathException(string strMessage)
            : base(strMessage)
        {
        }

        public MathException(string strMessage, Exception inner)
            : base(strMessage, inner)
        {
        }
    }
}
