/*
 * Performs conductivity calibration for the 24 type CTD-Diver by correcting a 32-point curve
 * rather than single table cells. InitCalibration checks the device type and reads the
 * microsiemens axis and the factory curve from the reference table. It then interpolates a
 * reference value for each solution from them. The other methods rely on these arrays, so it must
 * run first. Calibrate measures one solution with temperature compensation and stores a result on
 * its element. WriteResult turns the per-solution corrections into a user curve, writes it to row
 * 2 and records a calibration history entry; RestoreFactorySettings writes the factory curve back
 * the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Globalization;

namespace DiverOffice.BL.CtdUserCalibration
{
    class CalibrationControllerCtd24 : CalibrationController
    {
        public override event CalibrationEventHandler Calibrating;

        private readonly LoggerController _loggerController;
        private readonly CalibrationElementCollection _calibrationElements;
        // Microsiemens and factory calibration for the conductitvity curve
        private readonly int[] _calMicroSiemens = new int[32];
        /// <summary>
        /// Filled from reference table row 1 by ReadFactoryCalibrationData; index i pairs with
        /// _calMicroSiemens[i].
        /// </summary>
        private readonly int[] _calFactory = new int[32];
        // User calibration to calculate
        private readonly int[] _calUser = new int[32];
        private static readonly NLog.Logger nLogger = NLog.LogManager.GetCurrentClassLogger();

        public CalibrationControllerCtd24()
        {
            _calibrationElements = new CalibrationElementCollection();
            _loggerController = LoggerController.GetInstance();
        }
        public override bool InitCalibration()
        {
            _loggerController.GetTypeIDLoggerUnchangableInfoAndInitialLoggerConnection();
            if (!_loggerController.Is24CTDDiver())
                return false;
            nLogger.Info($"Init CTD-Diver (24) conductivity calibration");
            // Fills both curve arrays before the interpolation below needs them, using the whole 0
            // to 100 progress range.
            ReadFactoryCalibrationData(0, 100, AppStrings.appMsgCalibrationInitializing);
            // Interpolate reference values
            int lastIndex = -1;
            for (int i = 0; i < _calibrationElements.Count; i++)
            {
                CalibrationSolution solution = _calibrationElements[i].Solution;
                // Finds the curve segment holding the solution's conductivity; the interpolation
                // reads calIndex + 1, so the segment must lie inside the 32 points.
                int calIndex = Utility.SearchArray((int)solution, _calMicroSiemens, lastIndex);
                lastIndex = calIndex; // speed optimalization, since CalibrationSolutions are sorted.
                // Maps the solution's microsiemens value onto the factory curve: halfway between
                // two axis points gives the average of their factory values, which is rounded to
                // become the reference.
                double referenceValue = Utility.LinearInterpolation((int)solution,
                    _calMicroSiemens[calIndex], _calMicroSiemens[calIndex + 1],
                    _calFactory[calIndex], _calFactory[calIndex + 1]);
                _calibrationElements[i].Selected = false;
                _calibrationElements[i].Calculated = false;
                _calibrationElements[i].ReferenceTableValue = (int)Math.Round(referenceValue);
            }
            UpdateProgress(0, string.Empty);
            return true;
        }
        private void ReadFactoryCalibrationData(int startProgress,
            int totalPercentPointProgress,
            string progressMessage)
        {
            // Progress goes to the midpoint of the given span before row 0 and to its end before
            // row 1; start 0 and span 40 give 20, then 40.
            UpdateProgress(startProgress + totalPercentPointProgress / 2, progressMessage); 
            // EC calibration row
            _loggerController.ReadRowInCalibrationReferenceTable(out byte[] calRow, 0);
            for (int i = 0; i < 32; i++)
            {
                // Each row holds 32 Int32 values starting at byte 5, four bytes apart: value 31
                // sits at bytes 129 to 132, so the row needs at least 133 bytes.
                _calMicroSiemens[i] = BitConverter.ToInt32(calRow, i * 4 + 5);
            }
            UpdateProgress(startProgress + totalPercentPointProgress * 2 / 2, progressMessage);
            // Factory calibration row
            _loggerController.ReadRowInCalibrationReferenceTable(out calRow, 1);
            for (int i = 0; i < 32; i++)
            {
                _calFactory[i] = BitConverter.ToInt32(calRow, i * 4 + 5);
            }
        }
        public override bool WriteResult()
        {
            // Pairs each solution with its correction factor; the solutions serve below as the
            // axis for interpolating those factors.
            var (solutions, corrFactor) = _calibrationElements.CalculateAllResult();
            int[] reference = solutions.ToArray();
            int lastIndex = -1;
            for (int i = 0; i < 32; i++)
            {
                int calIndex = Utility.SearchArray(_calMicroSiemens[i], reference, lastIndex);
                // Each user point is the factory value times the correction factor interpolated at
                // that point's microsiemens; a factory value of 5000 with an interpolated factor
                // of 1.02 becomes 5100.
                _calUser[i] = (int)Math.Round(_calFactory[i] * Utility.LinearInterpolation(_calMicroSiemens[i],
                    reference[calIndex], reference[calIndex + 1], corrFactor[calIndex], corrFactor[calIndex + 1]));
                lastIndex = calIndex;
            }
            // Writes the 32 user values to row 2, column i, over the first half of the progress
            // range; history writing takes 50 to 100.
            for (int i = 0; i < 32; i++)
            {
                UpdateProgress(50 * (i + 1) / 32, AppStrings.appMsgCalibrationUpdatingCtdDiver);
                _loggerController.WriteCellInCalibrationReferenceTable(_calUser[i].ToString(),2, i);
            }
            return WriteCalibrationHistory(50, 50, AppStrings.appMsgCalibrationUpdatingCtdDiver);
        }

        private bool WriteCalibrationHistory(int startProgress, int totalPercentPointProgress, string progressMessage)
        {
            // Get the new value
            int calIndex = -1;
            // Reads each solution's result back off the new user curve, so the history stores
            // values from the curve as written rather than the measured results.
            for (int i = 0; i < _calibrationElements.Count; i++)
            {
                CalibrationSolution solution = _calibrationElements[i].Solution;
                int arrayIndex = Utility.SearchArray((int)solution, _calMicroSiemens, calIndex);
                calIndex = arrayIndex;
                double value = Utility.LinearInterpolation((int)solution,
                    _calMicroSiemens[arrayIndex], _calMicroSiemens[arrayIndex + 1],
                    _calUser[arrayIndex], _calUser[arrayIndex + 1]);
                _calibrationElements[i].Selected = false;
                _calibrationElements[i].Calculated = false;
                _calibrationElements[i].CalibrationResultValue = (int)Math.Round(value);
            }
       
            var calibrationHistoryController = CalibrationHistoryController.GetInstance(24);
            calibrationHistoryController.ReadHistoryData(out var calibrationHistoryList);
            // At 16 or more stored rows, the row with the smallest positive sequence number is
            // dropped; with 16 rows read, this plus the new row leaves 16. Rows with sequence 0 or
            // below are never chosen.
            if (calibrationHistoryList.Count >= 16)
            {
                nLogger.Info("More than 16 calibrations in CTD-Diver. Remove oldest calibration log.");
                var minSequenceNo = calibrationHistoryList.Where(x => x.SequenceNumber > 0).Min(x =>x.SequenceNumber);
                var rowToDelete = calibrationHistoryList.FirstOrDefault(x => x.SequenceNumber == minSequenceNo);
                calibrationHistoryList.Remove(rowToDelete);
            }
            // The new sequence number is one above the highest remaining, so numbering continues
            // after the oldest row is dropped.
            var maxSequenceNo = calibrationHistoryList.Max(x => x.SequenceNumber);
            nLogger.Info($"This is calibration no {maxSequenceNo+1}");
            // R[0] is written as 0 and R[1] to R[5] take the first five elements' results, so the
            // collection must hold at least five elements.
            var newRow = new CalibrationHistoryRow(DateTime.Now,
                                                    maxSequenceNo+1,
                                                    new int[]{0,
                                                        _calibrationElements[0].CalibrationResultValue,
                                                        _calibrationElements[1].CalibrationResultValue,
                                                        _calibrationElements[2].CalibrationResultValue,
                                                        _calibrationElements[3].CalibrationResultValue,
                                                        _calibrationElements[4].CalibrationResultValue});
            calibrationHistoryList.Add(newRow);
            // The rows must get new indexes.
            int index = 0;
            // Every row is rewritten in time order at index 0 upward, so slots follow calibration
            // time rather than the order rows were read.
            var newCalibrationHistoryList = calibrationHistoryList.OrderBy(x => x.CalibrationTime);
            
            foreach (var row in newCalibrationHistoryList)
            {
                // Progress steps through the given span per row; start 50, span 50 and 16 rows
                // give 53, 56 and so on up to 100.
                UpdateProgress(startProgress + totalPercentPointProgress * (index + 1) / (calibrationHistoryList.Count), progressMessage);
                // Stops at the first failed write and reports failure; rows already written stay
                // written.
                if (!calibrationHistoryController.WriteCalibrationRowToHistory(row, index++))
                    return false;
            }
            return true;
        }
        public override bool Calibrate(CalibrationSolution calibrationSolution)
        {
            _calibrationElements.Select(calibrationSolution);
            int resultValue = 0;
            var element = _calibrationElements.GetElementBySolution(calibrationSolution);
            if (Calibrate(calibrationSolution, element.ReferenceTableValue, ref resultValue))
            {
                element.CalibrationResultValue = resultValue;
                return true;
            }
            return false;
        }
        public override bool Calibrate(CalibrationSolution calibrationSolution, int nReferenceTableValue, ref int nCalibrationResultValue)
        {
            var allCalibrationValues = new List<double>();
            var allTemperatureValues = new List<double>();        
            int i = 0;
            double percentageWhenFirstDone = 0;

            string calibratingMessage = AppStrings.appMsgCalibrationCalibratingSolution;
            string calibratingMessageWithSolution = string.Format(calibratingMessage,
                    (((double)calibrationSolution)/1000d).ToString((int)calibrationSolution > 5000 ? "F2" : "F3"),
                                  CultureInfo.CurrentCulture);

            // Takes up to 60 readings 250 ms apart, so an unstable solution fails after roughly 15
            // seconds of readings.
            do
            {
                percentageWhenFirstDone = CalculateCalibrationProgress(i, percentageWhenFirstDone);
                UpdateProgress((int)percentageWhenFirstDone, 
                    calibratingMessageWithSolution);
                _loggerController.ReadCalibrationValue(out string calibrationValue);
                // The reading packs the temperature in characters 0 to 9 and the conductivity
                // count in characters 10 to 19, both parsed with invariant culture.
                var temperature = Convert.ToDouble(calibrationValue.Substring(0, 10), CultureInfo.InvariantCulture);
                var calibValue = Convert.ToInt32(calibrationValue.Substring(10, 10), CultureInfo.InvariantCulture);
                // The reference is adjusted by 1.91 percent per degree from 25 °C: reference 1413
                // at 20 °C gives 1413 × 0.9045 = 1278.06, rounded to 1278.
                int refValue = (int)Math.Round(nReferenceTableValue * (1.0 + (0.0191 * (temperature - 25.0))), 0);

                // The 5 to 30 °C limit is applied to the temperature as read, before the reading
                // is stored.
                if ((temperature < 5.0) || (temperature > 30.0))
                {
                    Calibrating?.Invoke(this, new CalibrationEventArgs { Reason = CalibrationEventArgs.CalibrationError.TemperatureOutOfRange, CalibrationValue = temperature});
                    return false;
                }
                // The 15 percent deviation test uses the compensated reference, while the event
                // reports the uncompensated table value.
                if (((double)Math.Abs(calibValue - refValue) / (double)refValue) > 0.15)
                {
                    Calibrating?.Invoke(this, new CalibrationEventArgs { Reason = CalibrationEventArgs.CalibrationError.WrongSolution, CalibrationValue = calibValue, CalibrationRefValue = nReferenceTableValue });
                    return false;
                }
                allCalibrationValues.Add(calibValue);
                allTemperatureValues.Add(temperature);
                var (mean, variance, stdDev) = Utility.MeanVarStdev(allCalibrationValues.Skip(Math.Max(0, allCalibrationValues.Count - 10)).ToList());
                var meanCalibrationValue = mean;
                if (stdDev < 0.03 * meanCalibrationValue && i > 10)
                {
                    // The mean temperature over the same last-10 window gives the solution's
                    // specific conductivity at that temperature, and the factory curve value there
                    // is the expected reading.
                    double meanTemperature = allTemperatureValues.Skip(Math.Max(0, allTemperatureValues.Count - 10)).ToList().Average();
                    double meanTemperatureDbl = ConvertSpecificConductivity(calibrationSolution, meanTemperature);
                    int calIndex = Utility.SearchArray((int)meanTemperatureDbl, _calMicroSiemens, -1);
                    double referenceFactor =   Utility.LinearInterpolation(meanTemperatureDbl,
                        _calMicroSiemens[calIndex], _calMicroSiemens[calIndex + 1],
                        _calFactory[calIndex], _calFactory[calIndex + 1]);
                    // The correction is the measured mean over the expected factory value, applied
                    // to the table reference: mean 1300 against 1250 gives 1.04, and reference
                    // 1413 becomes 1469.52, rounded to 1470.
                    var corrFactor = meanCalibrationValue / referenceFactor;
                    nCalibrationResultValue = (int)Math.Round(nReferenceTableValue * corrFactor);
                    UpdateProgress(100, calibratingMessageWithSolution);
                    return true;
                }
                System.Threading.Thread.Sleep(250);
                i++;
            } while (i < (60));
            Calibrating?.Invoke(this, new CalibrationEventArgs { Reason = CalibrationEventArgs.CalibrationError.MeasurementNotStable });
            return false;
        }

        private double ConvertSpecificConductivity(CalibrationSolution calibrationSolution, double temperatureC)
        {
            // Interpolates the solution's conductivity table between the whole degrees around the
            // temperature: 21.4 °C lies 40 percent of the way from entry 21 to entry 22. The table
            // needs an entry at floor + 1, which is index 31 at exactly 30 °C.
            var floorTemperature = (int)Math.Floor(temperatureC);
            var calibrationElement = _calibrationElements.GetElementBySolution(calibrationSolution);
            double microS = Utility.LinearInterpolation(temperatureC,
                    floorTemperature, floorTemperature +1,
                    calibrationElement.CalibrationSolutionVsTemperature[floorTemperature],
                    calibrationElement.CalibrationSolutionVsTemperature[floorTemperature+1]);
            return microS;
        }
        public override bool RestoreFactorySettings()
        {
            nLogger.Info($"Factory reset of conductivity calibration.");
            // Reloads the factory curve so the user curve can be reset from it, using 0 to 40 of
            // the progress range.
            ReadFactoryCalibrationData(0, 40, AppStrings.appMsgCalibrationRestoringFactorySettings);
            // The user curve becomes the factory curve, so WriteCalibrationHistory then derives
            // each solution's history value from factory values.
            Array.Copy(_calFactory, _calUser, 32);
            for (int i = 0; i < 32; i++)
            {
                // Progress runs from 41 at the first point to 80 at the last, then history writing
                // covers 80 to 100.
                UpdateProgress(40+(40 * (i + 1) / 32), AppStrings.appMsgCalibrationRestoringFactorySettings);
                _loggerController.WriteCellInCalibrationReferenceTable(_calFactory[i].ToString(), 2, i);
            }
            return WriteCalibrationHistory(80, 20, AppStrings.appMsgCalibrationRestoringFactorySettings);
        }
    }
}
