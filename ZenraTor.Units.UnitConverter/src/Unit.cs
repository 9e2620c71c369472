/*
 * Routes a conversion request to whichever unit family recognises both unit names, trying
 * Pressure, Temperature, Length, Flowman and Conductivity in that fixed order. The scalar and
 * array Convert methods share the same checks: null or blank unit names, and pairs that no family
 * accepts, hand the input back unchanged rather than raising an error. IsConvertible uses the
 * scalar Convert as a trial run and then repeats the family checks. It therefore reports false
 * both when the chosen family throws and when no family matches.
 */
namespace ZenraTor.Units.UnitConverter
{
    using System;

    /// <summary>
    /// Handles all the Conversion
    /// </summary>
    public class Unit
    {
        /// <summary>
        /// Converts a value from one unit to another unit
        /// </summary>
        /// <param name="nValue">Value that needs to be converted</param>
        /// <param name="sUnitNameFrom">Unit to convert from</param>
        /// <param name="sUnitNameTo">Unit to convert to</param>
        /// <returns>Converted number</returns>
        [Obsolete]
        public static double Convert(double nValue, string sUnitNameFrom, string sUnitNameTo)
        {
            // Missing unit names mean no conversion is requested, so the value passes through;
            // null is tested before the Trim calls below because Trim on null would throw.
            if (sUnitNameFrom == null || sUnitNameTo == null)
            {
                return nValue;
            }

            // Whitespace-only names count as blank too, so "  " as either unit returns nValue
            // untouched.
            if (sUnitNameFrom.Trim().Equals(string.Empty) || sUnitNameTo.Trim().Equals(string.Empty))
            {
                return nValue;
            }

            // The first family that accepts both names wins, so a pair valid in more than one
            // family is always handled by the earlier block, and reordering these blocks can
            // change results. A pair whose names belong to different families matches no block.
            if (Pressure.IsValidUnit(sUnitNameFrom) && Pressure.IsValidUnit(sUnitNameTo))
            {
                return Pressure.Convert(nValue, sUnitNameFrom, sUnitNameTo);
            }

            // Temperature.Convert wraps any lookup or UnitMatrix failure in a
            // UnitConvertException, which is not caught here and reaches the caller.
            if (Temperature.IsValidUnit(sUnitNameFrom) && Temperature.IsValidUnit(sUnitNameTo))
            {
                return Temperature.Convert(nValue, sUnitNameFrom, sUnitNameTo);
            }

            if (Length.IsValidUnit(sUnitNameFrom) && Length.IsValidUnit(sUnitNameTo))
            {
                return Length.Convert(nValue, sUnitNameFrom, sUnitNameTo);
            }

            if (Flowman.IsValidUnit(sUnitNameFrom) && Flowman.IsValidUnit(sUnitNameTo))
            {
                return Flowman.Convert(nValue, sUnitNameFrom, sUnitNameTo);
            }

            if (Conductivity.IsValidUnit(sUnitNameFrom) && Conductivity.IsValidUnit(sUnitNameTo))
            {
                return Conductivity.Convert(nValue, sUnitNameFrom, sUnitNameTo);
            }

            // Unmatched pairs return the value unchanged instead of throwing, so the result alone
            // cannot tell a failed lookup from a real conversion.
            return nValue;
        }

        /// <summary>
        /// Converts a value from one unit to another unit
        /// </summary>
        /// <param name="nValues">Value that needs to be converted</param>
        /// <param name="sUnitNameFrom">Unit to convert from</param>
        /// <param name="sUnitNameTo">Unit to convert to</param>
        /// <returns>Converted number</returns>
        public static double[] Convert(double[] nValues, string sUnitNameFrom, string sUnitNameTo)
        {
            // The null check runs before any unit check, so a null array yields null even when the
            // unit names are invalid.
            if (nValues == null)
            {
                return null;
            }

            if (sUnitNameFrom == null || sUnitNameTo == null)
            {
                // The same array instance is returned, not a copy, so later writes to the result
                // also change the caller's input.
                return nValues;
            }

            if (sUnitNameFrom.Trim().Equals(string.Empty) || sUnitNameTo.Trim().Equals(string.Empty))
            {
                return nValues;
            }

            if (Pressure.IsValidUnit(sUnitNameFrom) && Pressure.IsValidUnit(sUnitNameTo))
            {
                return Pressure.Convert(nValues, sUnitNameFrom, sUnitNameTo);
            }

            if (Temperature.IsValidUnit(sUnitNameFrom) && Temperature.IsValidUnit(sUnitNameTo))
            {
                return Temperature.Convert(nValues, sUnitNameFrom, sUnitNameTo);
            }

            if (Length.IsValidUnit(sUnitNameFrom) && Length.IsValidUnit(sUnitNameTo))
            {
                return Length.Convert(nValues, sUnitNameFrom, sUnitNameTo);
            }

            if (Flowman.IsValidUnit(sUnitNameFrom) && Flowman.IsValidUnit(sUnitNameTo))
            {
                return Flowman.Convert(nValues, sUnitNameFrom, sUnitNameTo);
            }

            if (Conductivity.IsValidUnit(sUnitNameFrom) && Conductivity.IsValidUnit(sUnitNameTo))
            {
                return Conductivity.Convert(nValues, sUnitNameFrom, sUnitNameTo);
            }

            // As in the scalar overload, an unmatched pair returns the input array itself.
            return nValues;
        }

        /// <summary>
        /// Gets whether units are convertible or not
        /// </summary>
        /// <param name="sUnitNameFrom">Convert Unit From</param>
        /// <param name="sUnitNameTo">Convert Unit To</param>
        /// <returns>Yes if convertible</returns>
        public static bool IsConvertible(string sUnitNameFrom, string sUnitNameTo)
        {
            try
            {
                if (sUnitNameFrom == null || sUnitNameTo == null)
                {
                    return false;
                }

                if (sUnitNameFrom.Trim().Equals(string.Empty) || sUnitNameTo.Trim().Equals(string.Empty))
                {
                    return false;
                }

                try
                {
                    // The trial conversion of 0.0 runs only for its exceptions; its result is
                    // discarded.
                    Unit.Convert(0.0, sUnitNameFrom, sUnitNameTo);
                    // Convert succeeds even for unmatched pairs because it returns the value
                    // unchanged, so the family checks are repeated to require one family that
                    // accepts both names.
                    return (Pressure.IsValidUnit(sUnitNameFrom) && Pressure.IsValidUnit(sUnitNameTo))
                        || (Temperature.IsValidUnit(sUnitNameFrom) && Temperature.IsValidUnit(sUnitNameTo))
                        || (Length.IsValidUnit(sUnitNameFrom) && Length.IsValidUnit(sUnitNameTo))
                        || (Flowman.IsValidUnit(sUnitNameFrom) && Flowman.IsValidUnit(sUnitNameTo))
                        || (Conductivity.IsValidUnit(sUnitNameFrom) && Conductivity.IsValidUnit(sUnitNameTo));
                }
                catch
                {
                    // Any exception from the chosen family converter, such as
                    // UnitConvertException, marks the pair as not convertible.
                    return false;
                }
            }
            catch
            {
                // Anything thrown outside the trial conversion is also reported as false.
                return false;
            }
        }
    }
}
