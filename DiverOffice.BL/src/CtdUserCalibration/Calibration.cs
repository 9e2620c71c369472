/*
 * Maps each calibration solution to fixed values for a calibration table: a sixteen-character
 * start string, a column number, and constant row numbers for writing and reading. The digit
 * before "+T" in each start string equals the column GetColumnID returns for the same solution, so
 * the two switches must be edited together. Solution111Point80 appears in neither switch.
 */
namespace DiverOffice.BL.CtdUserCalibration
{
    #region Namespaces
    #endregion	

#pragma warning disable 1591

    internal class Calibration
    {
        /// <summary>
        /// Returns an empty string for any solution without a case, such as Solution111Point80.
        /// </summary>
        public static string GetStartString(CalibrationSolution calibrationSolution)
        {
            string startString = "";
            switch (calibrationSolution)
            {
                case CalibrationSolution.Solution1Point413:
                    startString = "1.413     2+T   ";
                    break;

                case CalibrationSolution.Solution5Point000:
                    startString = "5.000     3+T   ";
                    break;

                case CalibrationSolution.Solution12Point88:
                    startString = "12.88     4+T   ";
                    break;

                case CalibrationSolution.Solution80Point00:
                    startString = "80.00     5+T   ";
                    break;
            }

            return startString;
        }

        /// <summary>
        /// Writing uses row 2 and reading uses row 1. These are fixed constants that do not depend
        /// on the solution, which only picks the column.
        /// </summary>
        public static int GetRowID4Writting()
        {
            return 2;
        }

        public static int GetRowID4Reading()
        {
            return 1;
        }

        /// <summary>
        /// Columns 2 to 5 follow the four solutions in ascending order; 0 comes back for
        /// Solution111Point80 or any unlisted value.
        /// </summary>
        public static int GetColumnID(CalibrationSolution calibrationSolution)
        {
            int columnID = 0;
            switch (calibrationSolution)
            {
                case CalibrationSolution.Solution1Point413:
                    columnID = 2;
                    break;

                case CalibrationSolution.Solution5Point000:
                    columnID = 3;
                    break;

                case CalibrationSolution.Solution12Point88:
                    columnID = 4;
                    break;

                case CalibrationSolution.Solution80Point00:
                    columnID = 5;
                    break;

                default:
                    columnID = 0;
                    break;
            }

            return columnID;
        }
    }
    #pragma warning restore 1591

    #region Event Args

    #endregion
}
