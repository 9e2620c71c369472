/*
 * Declares fixed calibration limits: a 5 to 30 degree Celsius temperature window, 10 elements for
 * a standard deviation, 60 allowed attempts, and maximum deviation and difference values.
 */
namespace DiverOffice.BL.CtdUserCalibration
{
    #region Namespaces

    #endregion

    public static class Constants
    {
        public const double LOWESTTEMPERATUREINCELCIUS = 5.0;   // Degrees
        public const double HIGHESTTEMPERATUREINCELCIUS = 30.0; // Degrees

        public const int NUMBEROFELEMENTS4STANDARDDEVIATION = 10;
        public const int TIMESOFCALIBRATIONALLOWED = 60;
        public const double MAXIMUMSTADARDDEVIATIONALLOWED = 0.03;
        public const double MAXIMUMDIFFERENCEALLOWED = 0.15;

    }

}
