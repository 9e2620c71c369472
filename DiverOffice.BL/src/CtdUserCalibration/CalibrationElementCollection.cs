/*
 * Holds one CalibrationElement per standard solution in a fixed five-slot array, in ascending
 * solution order from 1413 to 111800, each with its own 32-value table. Callers mark solutions
 * with Select and fill in reference and result values. CalculateAllResult turns the selected
 * elements into ratios and spreads them over every element by interpolating against the solution
 * value. Dispose drops the array, after which the indexer and the lookups throw
 * NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DiverOffice.BL.CtdUserCalibration
{
    /// <summary>
    /// The responsibility of the collection is to hold five calibration elements, each containing one calibration solution,
    /// and to proceed to calculate the calibration conversion factors (all referred to the factory calibration)        
    /// </summary>
    class CalibrationElementCollection : IDisposable
    {
        private CalibrationElement[] calibrationElements = null;

        /// <summary>
        /// The loops use this constant rather than the array length, so it must match the number of
        /// elements the constructor stores.
        /// </summary>
        private const int NUMBEROFALLSOLUTIONS = 5;


        /// <summary>
        /// Initializes all the five solutions
        /// </summary>
        public CalibrationElementCollection()
        {
            calibrationElements = new CalibrationElement[NUMBEROFALLSOLUTIONS];

            var element = new CalibrationElement()
            {
                Solution = CalibrationSolution.Solution1Point413,
                CalibrationSolutionVsTemperature = new Int32[32] { 776, 800, 824, 848, 872, 896, 921, 946, 970, 995, 1020, 1045, 1071, 1096, 1122, 1147, 1173, 1199, 1225, 1251, 1278, 1305, 1332, 1359, 1386, 1413, 1440, 1467, 1494, 1521, 1548, 1575 }
            };

            calibrationElements[0] = element;

            element = new CalibrationElement()
            {
                Solution = CalibrationSolution.Solution5Point000,
                CalibrationSolutionVsTemperature = new Int32[32] { 2760, 2844, 2928, 3012, 3096, 3180, 3267, 3354, 3441, 3528, 3615, 3705, 3794, 3884, 3973, 4063, 4155, 4245, 4337, 4429, 4523, 4617, 4711, 4805, 4902, 5000, 5096, 5190, 5286, 5383, 5479, 5575 }
            };

            calibrationElements[1] = element;

            element = new CalibrationElement()
            {
                Solution = CalibrationSolution.Solution12Point88,
                CalibrationSolutionVsTemperature = new Int32[32] { 7150, 7364, 7578, 7792, 8006, 8220, 8442, 8664, 8886, 9108, 9330, 9560, 9790, 10020, 10250, 10480, 10720, 10950, 11190, 11430, 11670, 11910, 12150, 12390, 12640, 12880, 13130, 13370, 13620, 13870, 14120, 14370 }
            };

            calibrationElements[2] = element;

            element = new CalibrationElement()
            {
                Solution = CalibrationSolution.Solution80Point00,
                CalibrationSolutionVsTemperature = new Int32[32] { 48300, 49340, 50380, 51420, 52460, 53500, 54720, 55940, 57160, 58380, 59600, 60760, 61920, 63080, 64240, 65400, 67200, 68500, 69800, 71300, 72400, 74000, 75200, 76500, 78300, 80000, 81300, 83000, 84900, 86300, 88200, 90000 }
            };

            calibrationElements[3] = element;

            element = new CalibrationElement()
            {
                Solution = CalibrationSolution.Solution111Point80,
                CalibrationSolutionVsTemperature = new Int32[32] { 65400, 67140, 68880, 70620, 72360, 74100, 75920, 77740, 79560, 81380, 83200, 85060, 86920, 88780, 90640, 92500, 94400, 96300, 98200, 100200, 102100, 104000, 105900, 107900, 109800, 111800, 113800, 115700, 117700, 119700, 121800, 123900 }
            };

            calibrationElements[4] = element;
        }

        public void Dispose()
        {
            calibrationElements = null;
        }

        /// <summary>
        /// Read-only access; indexes 0 to 4 are valid and any other index throws
        /// IndexOutOfRangeException.
        /// </summary>
        public CalibrationElement this[int nIndex]
        {
            get
            {
                return calibrationElements[nIndex];
            }
        }

        /// <summary>
        /// Linear search that returns null when no element holds the solution, for example an int
        /// cast to CalibrationSolution outside the five values.
        /// </summary>
        public CalibrationElement GetElementBySolution(CalibrationSolution calibrationSolution)
        {
            for (int i = 0; i < NUMBEROFALLSOLUTIONS; i++)
            {
                if (calibrationElements[i].Solution == calibrationSolution)
                    return calibrationElements[i];
            }
            return null;
        }

        /// <summary>
        /// Only sets Selected and nothing here clears it, so selections build up across calls.
        /// Returns false when the solution is not held.
        /// </summary>
        public bool Select(CalibrationSolution calibrationSolution)
        {
            for (var i = 0; i < NUMBEROFALLSOLUTIONS; i++)
            {
                if (calibrationElements[i].Solution == calibrationSolution)
                {
                    calibrationElements[i].Selected = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stays five even after Dispose.
        /// </summary>
        public int Count  // property
        {
            get { return NUMBEROFALLSOLUTIONS; }   // get method
        }

        /// <summary>
        /// At least one element must be selected, or ratios.Last throws InvalidOperationException.
        /// The lists returned are the padded ones, with 0 and 350000 at the ends of the solution
        /// list.
        /// </summary>
        public (List<Int32> solutions, List<double> ratios) CalculateAllResult()
        {
            var calsolution = new List<Int32>();
            var ratios = new List<double>();
            for (int i = 0; i < Count; i++)
            {
                if (calibrationElements[i].Selected == true)
                {
                    // Dividing as double keeps the fraction, so 5100 / 5000 gives 1.02. A zero
                    // reference gives infinity or NaN instead of an exception.
                    double ratio = (double)calibrationElements[i].CalibrationResultValue / calibrationElements[i].ReferenceTableValue;
                    calsolution.Add((int)calibrationElements[i].Solution);
                    ratios.Add((double)ratio);
                }
            }

            double lastRatio = ratios.Last(); 
            double firstRatio = ratios.First();

            // Repeating the end ratios at solutions 0 and 350000 gives every solution a pair of
            // neighbours. Outside the selected range, both points of that pair carry the same
            // ratio. Example: with 5000 at 1.02 and 12880 at 0.98 selected, the lists become [0,
            // 5000, 12880, 350000] and [1.02, 1.02, 0.98, 0.98].
            ratios.Insert(0, firstRatio);
            ratios.Add(lastRatio);

            calsolution.Insert(0, 0);
            calsolution.Add(350000); 			// 350000 uS is an impossible calibration solution value, part of our calculation algorithm

            // Every element, selected or not, is overwritten. Its Ratio becomes the interpolated
            // value, and its result becomes the reference scaled by that value and truncated
            // toward zero. For example, reference 4999 at 1.02 gives 5098.98, stored as 5098.
            for (int i = 0; i < Count; i++)
            {
                calibrationElements[i].Calculated = true;

                // The returned index and index + 1 pick the two padded points used for the
                // interpolation.
                int index = Utility.SearchArray((int)calibrationElements[i].Solution, calsolution.ToArray(), -1);

                double lresult = Utility.LinearInterpolation((int)calibrationElements[i].Solution, calsolution[index], calsolution[index + 1], ratios[index], ratios[index + 1]);

                calibrationElements[i].CalibrationResultValue = (int)(calibrationElements[i].ReferenceTableValue * lresult);
                calibrationElements[i].Ratio = lresult;
            }
            return (calsolution, ratios);
        }
    }
}
