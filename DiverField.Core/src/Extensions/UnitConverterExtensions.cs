/*
 * Converts nullable and plain floating values between unit names through UnitConvertWrapper. The
 * value is returned untouched when fromUnit is null, when the two unit names match ignoring case,
 * or when the value is null or exactly zero. For example 1.5 from "m" to "M" comes back as 1.5
 * without a call.
 */
using DiverOffice.BL;

namespace DiverField.Core.Extensions
{
    public static class UnitConverterExtensions
    {
        public static float? GetConvertedUnit(this float? valueToconvert, string fromUnit, string toUnit, ParameterType parameterType)
        {
            if (fromUnit == null)
            {
                return valueToconvert;
            }

            // Once fromUnit is not null, toUnit must not be null either, because ToLower is called
            // on it.
            if (!valueToconvert.HasValue || fromUnit.ToLower().Equals(toUnit.ToLower()) || valueToconvert.Equals(0f))
            {
                return valueToconvert;
            }

            // The float is widened for the conversion and the result is cast back to float, so
            // precision beyond float is lost.
            return (float?)UnitConvertWrapper.ConvertValueFromSourceToDestination(valueToconvert.Value, fromUnit, toUnit, parameterType);
        }

        public static double? GetConvertedUnit(this double? valueToconvert, string fromUnit, string toUnit, ParameterType parameterType)
        {
            if (fromUnit == null)
            {
                return valueToconvert;
            }

            if (!valueToconvert.HasValue || fromUnit.ToLower().Equals(toUnit.ToLower()) || valueToconvert.Equals(0d))
            {
                return valueToconvert;
            }

            return UnitConvertWrapper.ConvertValueFromSourceToDestination(valueToconvert.Value, fromUnit, toUnit, parameterType);
        }

        public static double GetConvertedUnit(this double valueToconvert, string fromUnit, string toUnit, ParameterType parameterType)
        {
            if (fromUnit == null)
            {
                return valueToconvert;
            }

            if (fromUnit.ToLower().Equals(toUnit.ToLower()) || valueToconvert.Equals(0d))
            {
                return valueToconvert;
            }

            return UnitConvertWrapper.ConvertValueFromSourceToDestination(valueToconvert, fromUnit, toUnit, parameterType);
        }
    }
}
