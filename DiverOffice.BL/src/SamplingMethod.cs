/*
 * Defines a sampling method, made of names, a base sample rate command and a set of clusters.
 * Static helpers translate sample rates between unit-and-value pairs, seconds and short command
 * strings such as "M05" or "T50", and validate regular and fast rates. A command string is a unit
 * letter followed by a two-digit value; the generator produces that layout and the parsing helpers
 * depend on it. Fast-rate validation chains range, ordering and ratio checks, all measured in
 * seconds through ConvertSampleRateToSeconds. SamplingMethodCluster is a plain holder for sample
 * and interval counts.
 */
namespace DiverOffice.BL
{
    using System;
    using System.Linq;

    public class SamplingMethod
    {
        #region Constant

        /// <summary>
        /// With DEFAULTSAMPLERATEVALUE this gives a default base rate of one second, command "S01".
        /// </summary>
        private const LoggerSampleRateUnit DEFAULTSAMPLERATEUNIT = LoggerSampleRateUnit.Second;
        private const string DEFAULTSAMPLERATEVALUE = "01";
        /// <summary>
        /// Upper limit on the regular interval divided by the fast interval, both measured in
        /// seconds.
        /// </summary>
        private const double MAXFASTSAMPLERATERATIO = 65535;
        /// <summary>
        /// An empty short name marks a method that has not been named yet; IsNew checks for it.
        /// </summary>
        private const string NEWSHORTNAME = "";
        /// <summary>
        /// Passed as the size to the cluster collection in the constructor.
        /// </summary>
        private const int NUMBEROFCLUSTERS = 10;
        private const int SECONDSFOR1HOUR = 60 * 60; // Seconds for one hour.
        private const int SECONDSFOR1MINUTE = 60; // Seconds for one minute.

        #endregion

        #region Constructor

        public SamplingMethod()
        {
            this.ShortName = NEWSHORTNAME;
            this.Description = NEWSHORTNAME;
            this.DisplayName = NEWSHORTNAME;
            this.MethodClusters = new SamplingMethodClusterCollection(NUMBEROFCLUSTERS);
            this.BaseSampleRate = GenerateSampleRateCommandString(DEFAULTSAMPLERATEVALUE, DEFAULTSAMPLERATEUNIT);
        }

        #endregion

        #region Property

        public string BaseSampleRate { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public SamplingMethodClusterCollection MethodClusters { get; set; }
        public string ShortName { get; set; }

        #endregion

        #region Public Function or Method

        /// <summary>
        /// Convert any SampleRate Value And Unit to seconds.(Return double in case of 0.5 second.)
        /// </summary>
        /// <param name="strLoggerRateValue"></param>
        /// <param name="enumLoggerRateUnit"></param>
        /// <returns></returns>
        public static double ConvertSampleRateToSeconds(string strLoggerRateValue, LoggerSampleRateUnit enumLoggerRateUnit)
        {
            double result;
            // An empty value counts as 1, and half second ignores the value entirely. For example,
            // "15" with Minute gives 900 and "2" with Hour gives 7200; an unknown unit gives -1.
            int intLoggerRateValue = (strLoggerRateValue == "") ? 1 : Int32.Parse(strLoggerRateValue);

            switch (enumLoggerRateUnit)
            {
                case LoggerSampleRateUnit.HalfSecond:
                    result = 0.5;
                    break;
                case LoggerSampleRateUnit.Second:
                    result = (double)intLoggerRateValue;
                    break;
                case LoggerSampleRateUnit.Minute:
                    result = (double)(intLoggerRateValue * SECONDSFOR1MINUTE);
                    break;
                case LoggerSampleRateUnit.Hour:
                    result = (double)(intLoggerRateValue * SECONDSFOR1HOUR);
                    break;
                default:
                    result = -1; //Can not be.
                    break;
            }

            return result;
        }

        /// <summary>
        /// Generates a Sample Rate command string from a value and unit input.
        /// </summary>
        /// <param name="strLoggerRateValue">Sample Rate Value.</param>
        /// <param name="enumLoggerSampleRateUnit">Sample Rate Unit.</param>
        /// <returns>Sample Rate command string.</returns>
        public static string GenerateSampleRateCommandString(string strLoggerRateValue, LoggerSampleRateUnit enumLoggerSampleRateUnit)
        {
            string strLoggerSampleRateUnitCommand;

            // Unknown units fall back to hour: ("5", Minute) gives "M05", while an unrecognised
            // unit with "5" gives "H05".
            switch (enumLoggerSampleRateUnit)
            {
                case LoggerSampleRateUnit.Hour:
                    strLoggerSampleRateUnitCommand = "H";
                    break;
                case LoggerSampleRateUnit.Minute:
                    strLoggerSampleRateUnitCommand = "M";
                    break;
                case LoggerSampleRateUnit.Second:
                    strLoggerSampleRateUnitCommand = "S";
                    break;
                case LoggerSampleRateUnit.HalfSecond:
                    strLoggerSampleRateUnitCommand = "T";
                    break;
                default:
                    strLoggerSampleRateUnitCommand = "H";
                    break;
            }

            // Half second ignores the value and always yields "T50", which keeps the same
            // three-character layout. Other values are padded to two digits, so values over 99
            // give longer strings, and an empty or non-numeric value makes Convert.ToInt32 throw.
            if (strLoggerSampleRateUnitCommand == "T")
            {
                strLoggerSampleRateUnitCommand = "T50";
            }
            else
            {
                strLoggerSampleRateUnitCommand += Convert.ToInt32(strLoggerRateValue, 10).ToString("D2");
            }

            return strLoggerSampleRateUnitCommand;
        }

        /// <summary>
        /// Maps a command letter back to its unit; any unrecognised letter gives Hour, matching the
        /// generator's fallback.
        /// </summary>
        public static LoggerSampleRateUnit GetSampleRateUnitEnum(string strSampleRateUnit)
        {
            LoggerSampleRateUnit result;
            switch (strSampleRateUnit)
            {
                case "T":
                    result = LoggerSampleRateUnit.HalfSecond;
                    break;
                case "S":
                    result = LoggerSampleRateUnit.Second;
                    break;
                case "M":
                    result = LoggerSampleRateUnit.Minute;
                    break;
                case "H":
                    result = LoggerSampleRateUnit.Hour;
                    break;
                default:
                    result = LoggerSampleRateUnit.Hour;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Splits a command into unit and value by position, so the string needs at least three
        /// characters. "M05" gives Minute and "05"; "T50" gives HalfSecond with an empty value, the
        /// form that ConvertSampleRateToSeconds and IsValidSampleRate expect for half second.
        /// </summary>
        public static void GetUnitAndValueFromSampleRate(string strSampleRate, ref LoggerSampleRateUnit enumSampleRateUnit, ref string strSampleRateValue)
        {
            enumSampleRateUnit = GetSampleRateUnitEnum(strSampleRate.Substring(0, 1));
            strSampleRateValue = strSampleRate.Substring(1, 2);
            if (enumSampleRateUnit == LoggerSampleRateUnit.HalfSecond)
            {
                strSampleRateValue = "";
            }
        }

        /// <summary>
        /// Same split, but returns a localized unit name and a numeric value; half second is
        /// reported as seconds with the value 0.5.
        /// </summary>
        public static void GetUnitAndValueFromSampleRate(string strSampleRate, ref string strSampleRateUnit, ref double nSampleRateValue)
        {
            LoggerSampleRateUnit tempUnit = GetSampleRateUnitEnum(strSampleRate.Substring(0, 1));
            switch (tempUnit)
            {
                case LoggerSampleRateUnit.Hour:
                    strSampleRateUnit = AppStrings.appSampleRateUnitHour;
                    break;
                case LoggerSampleRateUnit.Minute:
                    strSampleRateUnit = AppStrings.appSampleRateUnitMinute;
                    break;
                case LoggerSampleRateUnit.Second:
                    strSampleRateUnit = AppStrings.appSampleRateUnitSecond;
                    break;
                case LoggerSampleRateUnit.HalfSecond:
                    strSampleRateUnit = AppStrings.appSampleRateUnitSecond;
                    break;
                default:
                    strSampleRateUnit = AppStrings.appSampleRateUnitSecond;
                    break;
            }
            nSampleRateValue = Convert.ToDouble(strSampleRate.Substring(1, 2));
            if (tempUnit == LoggerSampleRateUnit.HalfSecond)
            {
                nSampleRateValue = 0.5;
            }
        }

        /// <summary>
        /// Returns the number of seconds for when memory will be full.
        /// </summary>
        /// <param name="sampleRateValue">Sample Rate Value.</param>
        /// <param name="enumSampleRateUnit">Sample Rate Unit.</param>
        /// <param name="memoryCapacity">Memory capacity in samples.</param>
        /// <returns>The number of seconds till the Logger memory will be full according to the Sample Rate and the used memory (number of samples).</returns>
        public static int HowLongForFullMemory(string sampleRateValue, LoggerSampleRateUnit enumSampleRateUnit, int memoryCapacity)
        {
            int result;

            // Multiplies the seconds per sample by the capacity; for example, "10" with Minute and
            // 1000 samples gives 600 * 1000 = 600000 seconds. Minute and hour products are
            // computed as long and capped at int.MaxValue.
            switch (enumSampleRateUnit)
            {
                case LoggerSampleRateUnit.HalfSecond:
                    result = (int)(0.5 * memoryCapacity);
                    break;
                case LoggerSampleRateUnit.Second:
                    result = (int.Parse(sampleRateValue) * memoryCapacity);
                    break;
                case LoggerSampleRateUnit.Minute:
                    result = (int)Math.Min(int.MaxValue, (long)SECONDSFOR1MINUTE * int.Parse(sampleRateValue) * memoryCapacity);
                    break;
                case LoggerSampleRateUnit.Hour:
                    result = (int)Math.Min(int.MaxValue, (long)SECONDSFOR1HOUR * int.Parse(sampleRateValue) * memoryCapacity);
                    break;
                default:
                    result = 0; //Can not be.
                    break;
            }

            return result;
        }

        /// <summary>
        /// Rejects empty or whitespace-only names; the argument must not be null.
        /// </summary>
        public static bool IsValidDisplayName(string strDisplayName)
        {
            return (strDisplayName.Trim() != "") ? true : false;
        }

        /// <summary>
        /// Returns an empty string when the fast rate is acceptable, otherwise the message for the
        /// first failed check. The checks run in this order: diver support, fast rate range
        /// (without the logger's half-second check), fast interval shorter than the regular one,
        /// then the ratio.
        /// </summary>
        public static string IsValidFastSampleRate(string strLoggerFastRateValue, LoggerSampleRateUnit enumLoggerFastRateUnit, string strLoggerRateValue, LoggerSampleRateUnit enumLoggerRateUnit)
        {
            if (!LoggerController.GetInstance().DoesDiverSupportAveragingSampleMethod())
            {
                return AppStrings.appMsgDiverDoesNotSupportAveragingSampleMethod;
            }

            if (!IsValidSampleRate(strLoggerFastRateValue, enumLoggerFastRateUnit, false))
            {
                return AppStrings.appMsgFastSampleRateRange;
            }
            else if (!IsFastSampleRateSmallerThenRegularSampleRate(strLoggerFastRateValue, enumLoggerFastRateUnit, strLoggerRateValue, enumLoggerRateUnit))
            {
                return AppStrings.appMsgFastSampleRateMustBeSmallerThenRegularSampleRate;
            }
            else if (!IsFastSampleRateRatioCompatible(strLoggerFastRateValue, enumLoggerFastRateUnit, strLoggerRateValue, enumLoggerRateUnit))
            {
                return AppStrings.appMsgFastSampleRateRatioNotCompatible;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// The ratio of the regular to the fast interval in seconds must not exceed 65535. One hour
        /// against half a second is 7200 and passes; 99 hours against 1 second is 356400 and fails.
        /// </summary>
        private static bool IsFastSampleRateRatioCompatible(string strLoggerFastRateValue, LoggerSampleRateUnit enumLoggerFastRateUnit, string strLoggerRateValue, LoggerSampleRateUnit enumLoggerRateUnit)
        {
            double ConvertedRegularSampleRate = ConvertSampleRateToSeconds(strLoggerRateValue, enumLoggerRateUnit);
            double ConvertedFastSampleRate = ConvertSampleRateToSeconds(strLoggerFastRateValue, enumLoggerFastRateUnit);

            if ((ConvertedRegularSampleRate / ConvertedFastSampleRate) > MAXFASTSAMPLERATERATIO)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Equal intervals fail, so the fast interval must be strictly shorter than the regular
        /// one.
        /// </summary>
        private static bool IsFastSampleRateSmallerThenRegularSampleRate(string strLoggerFastRateValue, LoggerSampleRateUnit enumLoggerFastRateUnit, string strLoggerRateValue, LoggerSampleRateUnit enumLoggerRateUnit)
        {
            double ConvertedRegularSampleRate = ConvertSampleRateToSeconds(strLoggerRateValue, enumLoggerRateUnit);
            double ConvertedFastSampleRate = ConvertSampleRateToSeconds(strLoggerFastRateValue, enumLoggerFastRateUnit);

            if (ConvertedRegularSampleRate <= ConvertedFastSampleRate)
                return false;
            else
                return true;
        }
        /// <summary>
        /// Half second is valid only with an empty value and, when checkConnectLogger is true, only
        /// if the connected logger type supports it. Every other unit needs an integer from 1 to
        /// 99, so "05" passes as 5, while "0", "100" and "" fail.
        /// </summary>
        public static bool IsValidSampleRate(string strLoggerRateValue, LoggerSampleRateUnit enumLoggerRateUnit, bool checkConnectLogger)
        {
            string strSampleRateValue = strLoggerRateValue;
            if (enumLoggerRateUnit == LoggerSampleRateUnit.HalfSecond)
            {
                if (checkConnectLogger)
                {
                    if (!Logger.DoesDiverSupportHalfSecond(LoggerController.GetInstance().TypeID))
                    {
                        return false;
                    }
                }
                if (strSampleRateValue.Length > 0)
                {
                    return false;
                }
            }
            else
            {
                int m_num;
                if (int.TryParse(strSampleRateValue, out m_num))
                {
                    strSampleRateValue = m_num.ToString();
                    if (m_num >= 1 && m_num <= 99)
                    {
                        for (int i = 0; i < strSampleRateValue.Length; i++)
                        {
                            if (!Char.IsNumber(strSampleRateValue, i))
                            {
                                return false;
                            }
                        }
                        int sampleRate = Convert.ToInt32(strSampleRateValue);
                        return (sampleRate < 1 || sampleRate > 99) ? false : true;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Compares field by field and gives false for null; the clusters are compared with the
        /// collection's own Equals.
        /// </summary>
        public bool Equals(SamplingMethod sm)
        {
            return (null != sm && sm.BaseSampleRate == this.BaseSampleRate && sm.Description == this.Description && sm.DisplayName == this.DisplayName && sm.MethodClusters.Equals(this.MethodClusters) && sm.ShortName == this.ShortName);
        }

        /// <summary>
        /// True until a short name has been set.
        /// </summary>
        public bool IsNew()
        {
            return (this.ShortName == NEWSHORTNAME);
        }


        #endregion
    }

    /// <summary>
    /// Plain holder for a cluster's id, sample count and interval count, all zero when created.
    /// </summary>
    public class SamplingMethodCluster
    {
        #region Data Members
        private int id;
        private int numberOfSamples;
        private int numberOfIntervals;
        #endregion


        public SamplingMethodCluster()
        {
            id = 0;
            numberOfSamples = 0;
            numberOfIntervals = 0;
        }

        # region Properties
        public int NumberOfSamples
        {
            get { return numberOfSamples; }
            set { numberOfSamples = value; }
        }

        public int NumberOfIntervals
        {
            get { return numberOfIntervals; }
            set { numberOfIntervals = value; }
        }

        public int ID
        {
            get { return id; }
            set { id = value; }
        }
        #endregion
    }
}
