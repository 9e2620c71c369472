namespace DiverOffice.BL.CtdUserCalibration
{
    #region Namespaces

    #endregion

    public enum CalibrationSolution
    // This enumerarion defines the calibration values used by CTD to calibrate
    // conductivity.
    {
        Solution1Point413 = 1413,
        Solution5Point000 = 5000,
        Solution12Point88 = 12880,
        Solution80Point00 = 80000,
        Solution111Point80 = 111800
    }
}
