/*
 * Translates between the text labels used for barometric compensation methods and the
 * BarometricCompensationMethod enum, and decides whether two methods may be merged.
 * GetCompensationMethod and GetParameterGuiName are inverse mappings for the five known labels.
 * Unknown input maps to Unknown in one direction and to a bare "WATER HEAD" label in the other.
 * The merge check reduces each method to a private, coarser category, so the cable-length and
 * manual-measurement variants that share a reference count as the same method.
 */
namespace DiverOffice.BL
{
    public static class BarometricCompensationHelper
    {
        /// <summary>
        /// Coarser grouping that ignores how the level was obtained, by cable length or by manual
        /// measurement, and keeps only the reference: water column, vertical datum or top of
        /// casing.
        /// </summary>
        private enum baroCompMethod
        {
            NoneOrUnkown,
            WaterColumnAboveDiver,
            VerticalReferenceDatum,
            TopOfCasing
        }

        /// <summary>
        /// The match is exact and case-sensitive; any other text, including null, falls to the
        /// default and returns Unknown.
        /// </summary>
        public static BarometricCompensationMethod GetCompensationMethod(string identification)
        {
            switch (identification)
            {
                case "WATER HEAD (WC)":
                    return BarometricCompensationMethod.WaterColumnAboveDiver;

                case "WATER HEAD (MSL-CL)":
                    return BarometricCompensationMethod.WaterLevelWithRespectToVerticalReferenceDatumBasedOnCableLength;

                case "WATER HEAD (MSL-MM)":
                    return BarometricCompensationMethod.WaterLevelWithRespectToVerticalReferenceDatumBasedOnManualMeasurement;

                case "WATER HEAD (TOC-CL)":
                    return BarometricCompensationMethod.WaterLevelWithRespectToTopOfCasingBasedOnCableLength;

                case "WATER HEAD (TOC-MM)":
                    return BarometricCompensationMethod.WaterLevelWithRespectToTopOfCasingBasedOnManualMeasurement;

                default:
                    return BarometricCompensationMethod.Unknown;
            }
        }

        /// <summary>
        /// These labels must stay identical to the cases in GetCompensationMethod, or a round trip
        /// through the two methods no longer returns the starting value. Unknown and any unlisted
        /// value give the bare label, which maps back to Unknown.
        /// </summary>
        public static string GetParameterGuiName(BarometricCompensationMethod barometricCompensationMethod)
        {
            switch (barometricCompensationMethod)
            {
                case BarometricCompensationMethod.WaterColumnAboveDiver:
                    return "WATER HEAD (WC)";

                case BarometricCompensationMethod.WaterLevelWithRespectToVerticalReferenceDatumBasedOnCableLength:
                    return "WATER HEAD (MSL-CL)";

                case BarometricCompensationMethod.WaterLevelWithRespectToVerticalReferenceDatumBasedOnManualMeasurement:
                    return "WATER HEAD (MSL-MM)";

                case BarometricCompensationMethod.WaterLevelWithRespectToTopOfCasingBasedOnCableLength:
                    return "WATER HEAD (TOC-CL)";

                case BarometricCompensationMethod.WaterLevelWithRespectToTopOfCasingBasedOnManualMeasurement:
                    return "WATER HEAD (TOC-MM)";

                default:
                    return "WATER HEAD";
            }
        }

        /// <summary>
        /// Returns true when both methods reduce to the same category, or when either has no known
        /// category. Examples: TOC-CL with TOC-MM gives true, WC with Unknown gives true, WC with
        /// TOC-CL gives false.
        /// </summary>
        public static bool BaroCompMethodsCompatibleForMerging(BarometricCompensationMethod barometricCompensationMethod1, BarometricCompensationMethod barometricCompensationMethod2)
        {
            BarometricCompensationHelper.baroCompMethod mainBaroCompMethod = BarometricCompensationHelper.GetMainBaroCompMethod(barometricCompensationMethod1);
            BarometricCompensationHelper.baroCompMethod mainBaroCompMethod1 = BarometricCompensationHelper.GetMainBaroCompMethod(barometricCompensationMethod2);
            if (mainBaroCompMethod == mainBaroCompMethod1)
            {
                return true;
            }
            if (mainBaroCompMethod == BarometricCompensationHelper.baroCompMethod.NoneOrUnkown)
            {
                return true;
            }
            if (mainBaroCompMethod1 == BarometricCompensationHelper.baroCompMethod.NoneOrUnkown)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both TOC variants map to TopOfCasing and both MSL variants map to
        /// VerticalReferenceDatum; Unknown and any unlisted value give NoneOrUnkown.
        /// </summary>
        private static BarometricCompensationHelper.baroCompMethod GetMainBaroCompMethod(BarometricCompensationMethod barometricCompensationMethod)
        {
            switch (barometricCompensationMethod)
            {
                case BarometricCompensationMethod.WaterColumnAboveDiver:
                    return BarometricCompensationHelper.baroCompMethod.WaterColumnAboveDiver;

                case BarometricCompensationMethod.WaterLevelWithRespectToTopOfCasingBasedOnCableLength:
                case BarometricCompensationMethod.WaterLevelWithRespectToTopOfCasingBasedOnManualMeasurement:
                    return BarometricCompensationHelper.baroCompMethod.TopOfCasing;

                case BarometricCompensationMethod.WaterLevelWithRespectToVerticalReferenceDatumBasedOnCableLength:
                case BarometricCompensationMethod.WaterLevelWithRespectToVerticalReferenceDatumBasedOnManualMeasurement:
                    return BarometricCompensationHelper.baroCompMethod.VerticalReferenceDatum;

                default:
                    return BarometricCompensationHelper.baroCompMethod.NoneOrUnkown;
            }
        }
    }
}
