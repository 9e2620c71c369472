namespace ZenraTor.Units.UnitConverter
{
    /// <summary>
    /// Handles all the Length unit conversions
    /// </summary>
    public class Length
    {
        public static string CentiMeter
        {
            get
            {
               return "CM";
            }
        }

        public static string DeciMeter
        {
            get
            {
                return "dm";
            }
        }

        public static string Feet
        {
            get
            {
                return "ft";
            }
        }

        public static string Inch
        {
            get
            {
                return "in";
            }
        }

        public static string Meter
        {
            get
            {
                return "M";
            }
        }

        public static string MiliMeter
        {
            get
            {
                return "mm";
            }
        }

        /// <summary>
        /// Converts a value from one Length unit to another length unit
        /// </summary>
        /// <param name="nValue">Value that needs to be converted</param>
        /// <param name="sUnitNameFrom">Unit to convert from</param>
        /// <param name="sUnitNameTo">Unit to convert to</param>
        /// <returns>Converted number</returns>
        public static double Convert(double nValue, string sUnitNameFrom, string sUnitNameTo)
        {
            try
            {
                if (sUnitNameFrom == null || sUnitNameTo == null)
                {
                    return nValue;
                }

                if (sUnitNameFrom.Trim().Equals(string.Empty) || sUnitNameTo.Trim().Equals(string.Empty))
                {
                    return nValue;
                }

                if (IsValidUnit(sUnitNameFrom) && IsValidUnit(sUnitNameTo))
                {
                    return UnitMatrix.Length.GetConvert(
                        nValue,
                        GetLengtheNumUnitName(sUnitNameFrom),
                        GetLengtheNumUnitName(sUnitNameTo));
                }

                // If we reached here, there is an error in conversion
                throw new UnitConvertException("Could not find unit!");
            }
            catch
            {
                throw new UnitConvertException("Length unit [" + sUnitNameFrom + "] is not supported!");
            }
        }

        /// <summary>
        /// Converts a value from one Length unit to another length unit
        /// </summary>
        /// <param name="nValue">Value that needs to be converted</param>
        /// <param name="sUnitNameFrom">Unit to convert from</param>
        /// <param name="sUnitNameTo">Unit to convert to</param>
        /// <returns>Converted number</returns>
        public static double[] Convert(double[] nValue, string sUnitNameFrom, string sUnitNameTo)
        {
            try
            {
                if (sUnitNameFrom == null || sUnitNameTo == null)
                {
                    return nValue;
                }

                if (sUnitNameFrom.Trim().Equals(string.Empty) || sUnitNameTo.Trim().Equals(string.Empty))
                {
                    return nValue;
                }

                if (IsValidUnit(sUnitNameFrom) && IsValidUnit(sUnitNameTo))
                {
                    if (nValue != null)
                    {
                        int count = nValue.Length;
                        double[] result = new double[count];
                        UnitMatrix.Length.UnitName unitNameFrom = GetLengtheNumUnitName(sUnitNameFrom);
                        UnitMatrix.Length.UnitName unitNameTo = GetLengtheNumUnitName(sUnitNameTo);
                        for (int i  = 0; i < count; i++)
                        {
                            result[i] = UnitMatrix.Length.GetConvert(nValue[i], unitNameFrom, unitNameTo);
                        }

                        return result;
                    }

                    return null;
                }

                // If we are here, then there is a problem
                throw new UnitConvertException("Could not find unit!");
            }
            catch
            {
                throw new UnitConvertException("Length unit [" + sUnitNameFrom + "] is not supported!");            
            }
        }

        /// <summary>
        /// Converts the unit name to UnitName enum
        /// </summary>
        /// <param name="sUnitName">Unit name</param>
        /// <returns>Unit name in enum or 0 if not an enum</returns>
        public static UnitMatrix.Length.UnitName GetLengtheNumUnitName(string sUnitName)
        {
            if (string.Compare(sUnitName, Meter, true) == 0 ||
                string.Compare(sUnitName, "M SL", true) == 0 ||
                string.Compare(sUnitName, "meters", true) == 0 ||
                string.Compare(sUnitName, "meter", true) == 0)
            {
                return UnitMatrix.Length.UnitName.M;
            }

            if (string.Compare(sUnitName, CentiMeter, true) == 0)
            {
                return UnitMatrix.Length.UnitName.CM;
            }

            if (string.Compare(sUnitName, "mm", true) == 0)
            {
                return UnitMatrix.Length.UnitName.mm;
            }

            if (string.Compare(sUnitName, "dm", true) == 0)
            {
                return UnitMatrix.Length.UnitName.DM;
            }

            if (string.Compare(sUnitName, "km", true) == 0)
            {
                return UnitMatrix.Length.UnitName.km;
            }

            if (string.Compare(sUnitName, "mi", true) == 0)
            {
                return UnitMatrix.Length.UnitName.mi;
            }

            if (string.Compare(sUnitName, "ft", true) == 0)
            {
                return UnitMatrix.Length.UnitName.ft;
            }

            if (string.Compare(sUnitName, "in", true) == 0 ||
                string.Compare(sUnitName, "inch", true) == 0)
            {
                return UnitMatrix.Length.UnitName.In;
            }

            return 0;
        }

        /// <summary>
        /// Gets whether the unit is a valid length unit
        /// </summary>
        /// <param name="sUnitName">Unit name</param>
        /// <returns>True if length unit, else false</returns>
        public static bool IsValidUnit(string sUnitName)
        {
            return GetLengtheNumUnitName(sUnitName) != 0;
        }
   }
}
