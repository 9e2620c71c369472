namespace ZenraTor.Units.UnitConverter
{
    /// <summary>
    /// Handles all the Conductivity unit conversions
    /// </summary>
    public class Conductivity
    {
        public static string MScm
        {
            get
            {
                return "mS/cm";
            }
        }

        public static string UScm
        {
            get
            {
                return "µS/cm";
            }
        }

        public static string Sm
        {
            get
            {
                return "S/m";
            }
        }

        /// <summary>
        /// Converts a value from one Conductivity unit to another Conductivity unit
        /// </summary>
        /// <param name="nValue">Value that needs to be converted</param>
        /// <param name="sUnitNameFrom">Unit to convert from</param>
        /// <param name="sUnitNameTo">Unit to convert to</param>
        /// <returns>Converted number</returns>
        public static double Convert(double nValue, string sUnitNameFrom, string sUnitNameTo)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(sUnitNameFrom) || string.IsNullOrWhiteSpace(sUnitNameTo))
                {
                    return nValue;
                }

                if (IsValidUnit(sUnitNameFrom) && IsValidUnit(sUnitNameTo))
                {
                    return UnitMatrix.Conductivity.GetConvert(
                        nValue,
                        GetConductivityeNumUnitName(sUnitNameFrom),
                        GetConductivityeNumUnitName(sUnitNameTo));
                }

                // If we reach here, error!
                throw new UnitConvertException("Could not find unit!");
            }
            catch
            {
                throw new UnitConvertException("Conductivity unit [" + sUnitNameFrom + "] is not supported");
            }
        }

        /// <summary>
        /// Converts a value from one Conductivity unit to another Conductivity unit
        /// </summary>
        /// <param name="nValue">Value that needs to be converted</param>
        /// <param name="sUnitNameFrom">Unit to convert from</param>
        /// <param name="sUnitNameTo">Unit to convert to</param>
        /// <returns>Converted number</returns>
        public static double[] Convert(double[] nValue, string sUnitNameFrom, string sUnitNameTo)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(sUnitNameFrom) || string.IsNullOrWhiteSpace(sUnitNameTo))
                {
                    return nValue;
                }

                if (!IsValidUnit(sUnitNameFrom) || !IsValidUnit(sUnitNameTo))
                {
                    // If we reach here, error!
                    throw new UnitConvertException("Could not find unit!");
                }

                if (nValue == null)
                {
                    return null;
                }

                int count = nValue.Length;
                double[] result = new double[count];
                UnitMatrix.Conductivity.UnitName unitNameFrom = GetConductivityeNumUnitName(sUnitNameFrom);
                UnitMatrix.Conductivity.UnitName unitNameTo = GetConductivityeNumUnitName(sUnitNameTo);                
                for (int i = 0; i < count; i++)
                {
                    result[i] = UnitMatrix.Conductivity.GetConvert(nValue[i], unitNameFrom, unitNameTo);
                }

                return result;
            }
            catch
            {
                throw new UnitConvertException("Conductivity unit [" + sUnitNameFrom + "] is not supported!");
            }
        }

        /// <summary>
        /// Gets whether the unit is a valid Conductivity unit
        /// </summary>
        /// <param name="sUnitName">Unit name</param>
        /// <returns>True if Conductivity unit, else false</returns>
        public static bool IsValidUnit(string sUnitName)
        {
            return GetConductivityeNumUnitName(sUnitName) != 0;
        }

        /// <summary>
        /// Converts the unit name to UnitName enum
        /// </summary>
        /// <param name="sUnitName">Unit name</param>
        /// <returns>Unit name in enum or 0 if not an enum</returns>
        public static UnitMatrix.Conductivity.UnitName GetConductivityeNumUnitName(string sUnitName)
        {
            if (string.Compare(sUnitName, MScm, true) == 0)
            {
                return UnitMatrix.Conductivity.UnitName.mScm;
            }

            if (string.Compare(sUnitName, UScm, true) == 0)
            {
                return UnitMatrix.Conductivity.UnitName.µScm;                
            }

            if (string.Compare(sUnitName, Sm, true) == 0)
            {
                return UnitMatrix.Conductivity.UnitName.Sm;
            }

            return 0;
        }

        /// <summary>
        /// Compare if two units are same
        /// </summary>
        /// <param name="unitA">First unit</param>
        /// <param name="unitB">Second unit</param>
        /// <returns>True if units are same else false</returns>
        public static bool IsSameUnit(string unitA, string unitB)
        {
            return GetConductivityeNumUnitName(unitA) == GetConductivityeNumUnitName(unitB);
        }
    }
}
