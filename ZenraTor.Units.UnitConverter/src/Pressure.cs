/*
 * Pressure unit names given as text are turned into UnitMatrix.Pressure.UnitName values, and the
 * numeric work is left to UnitMatrix.Pressure.GetConvert. GetPressureeNumUnitName is the single
 * lookup. It compares names without regard to case, lets several aliases share one enum value, and
 * returns 0 for an unrecognized name. IsValidUnit, IsSameUnit and both Convert overloads all rest
 * on that lookup. The static string properties give one canonical spelling per unit for callers to
 * pass in.
 */
namespace ZenraTor.Units.UnitConverter
{
    /// <summary>
    /// Handles all the Pressure unit conversions
    /// </summary>
    public class Pressure
    {
        /// <summary>
        /// The lookup compares against this property, so any casing of "CMH2O" (for example
        /// "cmH2O") resolves to the same unit.
        /// </summary>
        public static string CMH2O
        {
            get
            {
               return "CMH2O";
            }
        }

        /// <summary>
        /// The lookup checks the literal "mH2O" rather than this property; both spell the same
        /// text.
        /// </summary>
        public static string MH2O
        {
            get
            {
                return "mH2O";
            }
        }

        public static string DMH2O
        {
            get
            {
                return "dmH2O";
            }
        }

        public static string MMH2O
        {
            get
            {
                return "mmH2O";
            }
        }

        public static string INCHH2O
        {
            get
            {
                return "inH2O";
            }
        }

        public static string FEET_H2O
        {
            get
            {
                return "ftH2O";
            }
        }

        public static string BAR
        {
            get
            {
                return "bar";
            }
        }

        public static string MILLIBAR
        {
            get
            {
                return "mbar";
            }
        }

        /// <summary>
        /// Lowercase "pa" still matches the "Pa" entry in the lookup, because matching ignores
        /// case.
        /// </summary>
        public static string PASCAL
        {
            get
            {
                return "pa";
            }
        }

        public static string KILO_PASCAL
        {
            get
            {
                return "kpa";
            }
        }

        public static string HECTO_PASCAL
        {
            get
            {
                return "hPa";
            }
        }

        public static string POUND_PER_SQUARE_INCH
        {
            get
            {
                return "psi";
            }
        }

        public static string POUND_PER_SQUARE_FEET
        {
            get
            {
                return "psf";
            }
        }

        public static string TON_PER_SQUARE_FEET
        {
            get
            {
                return "tsf";
            }
        }

        /// <summary>
        /// Only the full word is accepted; the lookup has no short "atm" alias.
        /// </summary>
        public static string ATMOSPHERE
        {
            get
            {
                return "atmosphere";
            }
        }

        public static string INCH_HG
        {
            get
            {
                return "inHg";
            }
        }

        public static string MILLIMETER_HG
        {
            get
            {
                return "mmHg";
            }
        }

        /// <summary>
        /// Converts a value from one pressure unit to another pressure unit
        /// </summary>
        /// <param name="nValue">Value that needs to be converted</param>
        /// <param name="sUnitNameFrom">Unit to convert from</param>
        /// <param name="sUnitNameTo">Unit to convert to</param>
        /// <returns>Converted number</returns>
        public static double Convert(double nValue, string sUnitNameFrom, string sUnitNameTo)
        {
            // Every exception inside this block ends in the catch below, including the "not found"
            // one thrown at the end, so callers only ever see the "is not supported" message.
            try
            {
                // A null unit on either side returns the value unchanged, even if the other unit
                // is valid.
                if (sUnitNameFrom == null || sUnitNameTo == null)
                {
                    return nValue;
                }

                // Whitespace-only names are treated like null: no conversion, value returned as
                // is.
                if (sUnitNameFrom.Trim().Equals(string.Empty) || sUnitNameTo.Trim().Equals(string.Empty))
                {
                    return nValue;
                }

                // Both names must resolve to a non-zero enum. Each name is looked up once here and
                // again in the call below.
                if (IsValidUnit(sUnitNameFrom) && IsValidUnit(sUnitNameTo))
                {
                    return UnitMatrix.Pressure.GetConvert(
                        nValue,
                        GetPressureeNumUnitName(sUnitNameFrom),
                        GetPressureeNumUnitName(sUnitNameTo));                    
                }

                // If we are here, there is error
                throw new UnitConvertException("Pressure unit [" + sUnitNameFrom + "] not found!");
            }
            catch
            {
                // The message names only the source unit, even when the target unit was the one
                // not recognized.
                throw new UnitConvertException("Pressure unit [" + sUnitNameFrom + "] is not supported!");
            }
        }

        /// <summary>
        /// Converts a value from one pressure unit to another pressure unit
        /// </summary>
        /// <param name="nValue">Value that needs to be converted</param>
        /// <param name="sUnitNameFrom">Unit to convert from</param>
        /// <param name="sUnitNameTo">Unit to convert to</param>
        /// <returns>Converted number</returns>
        public static double[] Convert(double[] nValue, string sUnitNameFrom, string sUnitNameTo)
        {
            try
            {
                // The same null and blank rules as the scalar overload apply, and they return the
                // caller's own array instance.
                if (sUnitNameFrom == null || sUnitNameTo == null)
                {
                    return nValue;
                }

                if (sUnitNameFrom.Trim().Equals(string.Empty) || sUnitNameTo.Trim().Equals(string.Empty))
                {
                    return nValue;
                }

                // Units are checked before the array, so a null array with an unknown unit throws,
                // while a null array with valid units returns null.
                if (IsValidUnit(sUnitNameFrom) && IsValidUnit(sUnitNameTo))
                {
                    if (nValue != null)
                    {
                        int count = nValue.Length;
                        // Results go into a new array of the same length and the input is left
                        // untouched; an empty input gives an empty result.
                        double[] result = new double[count];
                        // Both names are resolved once here rather than on every pass of the loop.
                        UnitMatrix.Pressure.UnitName unitNameFrom = GetPressureeNumUnitName(sUnitNameFrom);
                        UnitMatrix.Pressure.UnitName unitNameTo = GetPressureeNumUnitName(sUnitNameTo);
                        for (int i = 0; i < count; i++)
                        {
                            result[i] = UnitMatrix.Pressure.GetConvert(nValue[i], unitNameFrom, unitNameTo);
                        }

                        return result;
                    }

                    return null;
                }

                // If we are here, then there is a problem
                throw new UnitConvertException("Pressure unit [" + sUnitNameFrom + "] is not found!");
            }
            catch
            {
                // This catch also covers errors from GetConvert on any single element, so one
                // failing element fails the whole array.
                throw new UnitConvertException("Pressure unit [" + sUnitNameFrom + "] is not supported!");
            }
        }

        /// <summary>
        /// Gets whether the unit is a valid Pressure unit
        /// </summary>
        /// <param name="sUnitName">Unit name</param>
        /// <returns>True if pressure unit, else false</returns>
        public static bool IsValidUnit(string sUnitName)
        {
            // 0 is the lookup's "unrecognized" result. String.Compare treats null as unequal to
            // any text, so a null name also gives 0 and counts as invalid.
            if (GetPressureeNumUnitName(sUnitName) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts the unit name to UnitName enum
        /// </summary>
        /// <param name="sUnitName">Unit name</param>
        /// <returns>Unit name in enum or 0 if not an enum</returns>
        public static UnitMatrix.Pressure.UnitName GetPressureeNumUnitName(string sUnitName)
        {
            // The checks run in order and the first match wins. Bare length names share an enum
            // value with the water-column name, so "m" and "mH2O" both resolve to M.
            if (string.Compare(sUnitName, "m", true) == 0 ||
                string.Compare(sUnitName, "mH2O", true) == 0)
            {
                return UnitMatrix.Pressure.UnitName.M;
            }

            // "CM WC" and "CM WK" must match exactly, including the single inner space; only
            // letter case may differ.
            if (string.Compare(sUnitName, "cm", true) == 0 ||
                string.Compare(sUnitName, CMH2O, true) == 0 ||
                string.Compare(sUnitName, "CM WC", true) == 0 ||
                string.Compare(sUnitName, "CM WK", true) == 0)
            {
                return UnitMatrix.Pressure.UnitName.CM;
            }

            if (string.Compare(sUnitName, "mm", true) == 0 ||
                string.Compare(sUnitName, "mmH2O", true) == 0)
            {
                return UnitMatrix.Pressure.UnitName.MM;
            }

            if (string.Compare(sUnitName, "dm", true) == 0 ||
                string.Compare(sUnitName, DMH2O, true) == 0)
            {
                return UnitMatrix.Pressure.UnitName.DM;
            }

            // "ft", "ftH2O" and "FT WC" all resolve to FT; "ft wc" also matches because case is
            // ignored.
            if (string.Compare(sUnitName, "ft", true) == 0 ||
                string.Compare(sUnitName, "ftH2O", true) == 0 ||
                string.Compare(sUnitName, "FT WC", true) == 0)
            {
                return UnitMatrix.Pressure.UnitName.FT;
            }

            // "in", "inch" and "inH2O" all give In. "inHg" is a separate unit, handled further
            // down.
            if (string.Compare(sUnitName, "in", true) == 0 ||
                string.Compare(sUnitName, "inch", true) == 0 ||
                string.Compare(sUnitName, "inH2O", true) == 0)
            {
                return UnitMatrix.Pressure.UnitName.In;
            }

            if (string.Compare(sUnitName, "bar", true) == 0)
            {
                return UnitMatrix.Pressure.UnitName.bar;
            }

            if (string.Compare(sUnitName, "mbar", true) == 0)
            {
                return UnitMatrix.Pressure.UnitName.mbar;
            }

            if (string.Compare(sUnitName, "Pa", true) == 0)
            {
                return UnitMatrix.Pressure.UnitName.Pa;
            }

            if (string.Compare(sUnitName, "kPa", true) == 0)
            {
                return UnitMatrix.Pressure.UnitName.kPa;
            }

            if (string.Compare(sUnitName, "hPa", true) == 0)
            {
                return UnitMatrix.Pressure.UnitName.hPa;
            }

            if (string.Compare(sUnitName, "psi", true) == 0)
            {
                return UnitMatrix.Pressure.UnitName.psi;
            }

            // "lb/ft^2" is accepted as an alias for psf.
            if (string.Compare(sUnitName, "psf", true) == 0 ||
                string.Compare(sUnitName, "lb/ft^2", true) == 0)
            {
                return UnitMatrix.Pressure.UnitName.psf;
            }

            if (string.Compare(sUnitName, "tsf", true) == 0)
            {
                return UnitMatrix.Pressure.UnitName.tsf;
            }

            if (string.Compare(sUnitName, "inHg", true) == 0)
            {
                return UnitMatrix.Pressure.UnitName.inchHg;
            }

            if (string.Compare(sUnitName, "mmHg", true) == 0)
            {
                return UnitMatrix.Pressure.UnitName.mmHg;
            }

            if (string.Compare(sUnitName, "atmosphere", true) == 0)
            {
                return UnitMatrix.Pressure.UnitName.atm;
            }

            // 0 is cast to the enum to mean "no match"; callers test for it instead of catching an
            // error.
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
            // Aliases compare equal, for example "cm" and "CM WC" both give CM. Two unrecognized
            // names both give 0, so IsSameUnit("foo", "bar") returns true.
            return GetPressureeNumUnitName(unitA) == GetPressureeNumUnitName(unitB);
        }
    }
}
