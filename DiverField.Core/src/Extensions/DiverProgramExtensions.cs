/*
 * Parses short device text codes into types from DiverOffice.BL. Blank input gives null instead of
 * a value.
 */
using DiverOffice.BL;
using System;

namespace DiverField.Core.Extensions
{
    public static class DiverProgramExtensions
    {
        public static ConductivityType? ToConductivityType(this string conductivityTypeString)
        {
            if (string.IsNullOrWhiteSpace(conductivityTypeString))
            {
                return null;
            }

            var conductivityType = ConductivityType.K1;
            if (conductivityTypeString.Length >= 1)
            {
                // Only the first character is read as an integer and cast to the enum. For example
                // "2xyz" gives (ConductivityType)2, and a non-digit makes Convert.ToInt32 throw.
                conductivityType = (ConductivityType)Convert.ToInt32(conductivityTypeString.Substring(0, 1));
            }

            return conductivityType;
        }

        public static LoggerSampleRateUnit? ToSampleRateUnit(this string sampleRate)
        {
            if (string.IsNullOrWhiteSpace(sampleRate))
            {
                return null;
            }

            // Only the first character is passed on to SamplingMethod to pick the unit.
            return SamplingMethod.GetSampleRateUnitEnum(sampleRate.Substring(0, 1));
        }

        public static int? ToSampleRateValue(this string sampleRateWithUnit)
        {
            if (string.IsNullOrWhiteSpace(sampleRateWithUnit))
            {
                return null;
            }

            // Characters 1 and 2 are read as the value, so "S05" gives 5. The input needs at least
            // three characters, and these two are parsed even when the input starts with T, which
            // then overrides the value to 1.
            var sampleRateValue = Convert.ToInt32(sampleRateWithUnit.Substring(1, 2));
            if (sampleRateWithUnit.StartsWith("T"))
            {
                sampleRateValue = 1;
            }

            return sampleRateValue;
        }
    }
}
