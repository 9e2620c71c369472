/*
 * Holds the state of one calibration solution: its reference value, the measured result, selection
 * and calculation flags, the result-to-reference ratio, and a 32-entry table.
 * CalibrationElementCollection fills the table, sets the reference and result values, and derives
 * Ratio from them.
 */
namespace DiverOffice.BL.CtdUserCalibration
{
    class CalibrationElement
    {
        private CalibrationSolution calibrationSolution;
        private int referenceTableValue;
        private int calibrationResultValue;

        private bool selected;
        private bool calculated;
        private double ratio;

        // row of CTD reference table, length of 32
        private int[] calibrationSolutionVsTemperature;

        /// <summary>
        /// Reference and result start at -1 and Ratio at 1. The table starts as 32 zeros until the
        /// collection assigns its own array.
        /// </summary>
        public CalibrationElement()
        {
            calibrationSolution = CalibrationSolution.Solution1Point413;
            referenceTableValue = -1;
            calibrationResultValue = -1;

            selected = false;
            calculated = false;
            ratio = 1f;

            calibrationSolutionVsTemperature = new int[32];
        }
        public CalibrationSolution Solution
        {
            get { return calibrationSolution; }
            set { calibrationSolution = value; }
        }
        public int ReferenceTableValue
        {
            get { return referenceTableValue; }
            set { referenceTableValue = value; }
        }
        public int CalibrationResultValue
        {
            get { return calibrationResultValue; }
            set { calibrationResultValue = value; }
        }
        public bool Selected
        {
            get { return selected; }
            set { selected = value; }
        }

        public bool Calculated
        {
            get { return calculated; }
            set { calculated = value; }
        }

        public double Ratio
        {
            get { return ratio; }
            set { ratio = value; }
        }

        /// <summary>
        /// The setter stores the given array as is, with no length check.
        /// </summary>
        public int[] CalibrationSolutionVsTemperature
        {
            get { return calibrationSolutionVsTemperature; }
            set { calibrationSolutionVsTemperature = value; }
        }
    }
}
