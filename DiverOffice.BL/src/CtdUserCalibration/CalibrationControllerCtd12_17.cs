/*
 * Drives user conductivity calibration of 12 and 17 type CTD-Divers through the shared
 * LoggerController instance. InitCalibration must run first: it checks the connected device type
 * and loads each solution's reference value from the device's calibration reference table into the
 * element collection. Calibrate measures one solution at a time. It stores a result on that
 * solution's element only when the readings stay in range and settle, and reports failures through
 * the Calibrating event. WriteResult writes every element's result back to the reference table,
 * and RestoreFactorySettings hands the reset to the logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Globalization;

namespace DiverOffice.BL.CtdUserCalibration
{
    class CalibrationControllerCtd12_17 : CalibrationController
    {
        public override event CalibrationEventHandler Calibrating;

        private readonly LoggerController _loggerController;
        private readonly CalibrationElementCollection _calibrationElements;
        public CalibrationControllerCtd12_17()
        {
            _calibrationElements = new CalibrationElementCollection();
            _loggerController = LoggerController.GetInstance();
        }
        public override bool InitCalibration()
        {
            // Refreshes the device identity so the type check below reflects the Diver now
            // connected; any other type makes initialisation fail without touching the elements.
            _loggerController.GetTypeIDLoggerUnchangableInfoAndInitialLoggerConnection();
            if (!_loggerController.Is12CTDDiver() && !_loggerController.Is17CTDDiver())
                return false;

            for (int i = 0; i < _calibrationElements.Count; i++)
            {
                // Progress rises by equal steps per element and reaches 100 on the last; with five
                // elements it reports 20, 40, 60, 80, 100.
                UpdateProgress(100 * (i + 1) / _calibrationElements.Count, AppStrings.appMsgCalibrationInitializing);

                _calibrationElements[i].Selected = false;
                _calibrationElements[i].Calculated = false;
                string sCalibration;
                _loggerController.ReadCellInCalibrationReferenceTable(out sCalibration,
                        Calibration.GetRowID4Reading(),
                        Calibration.GetColumnID(_calibrationElements[i].Solution));
                // The cell text is parsed as a base-10 integer; text that is not a whole number
                // makes Convert throw.
                _calibrationElements[i].ReferenceTableValue = Convert.ToInt32(sCalibration, 10);
            }
            return true;
        }
        public override bool WriteResult()
        {
            // Results are finalised for the whole collection before any cell is written.
            _calibrationElements.CalculateAllResult();
            for (int i = 0; i < _calibrationElements.Count; i++)
            {
                _loggerController.WriteCellInCalibrationReferenceTable(
                    _calibrationElements[i].CalibrationResultValue.ToString(),
                    Calibration.GetRowID4Writting(),
                    Calibration.GetColumnID(_calibrationElements[i].Solution));
            }
            _loggerController.StartLogger();
            _loggerController.StopLogger();
            return true;
        }
        public override bool Calibrate(CalibrationSolution calibrationSolution)
        {
            // The solution is marked selected before measuring, so the selection holds even if the
            // measurement fails.
            _calibrationElements.Select(calibrationSolution);
            bool success;
            int resultValue = 0;
            var element = _calibrationElements.GetElementBySolution(calibrationSolution);
            string sampleMethod;
            string sampleRate;
            // The measurement below switches the sample rate to one second, so the current method
            // and rate are saved here and written back afterwards whether or not calibration
            // succeeded.
            _loggerController.ReadSampleMethodAndRate(out sampleMethod, out sampleRate);
            // Only a successful measurement overwrites the element's stored result; on failure the
            // previous value stays.
            if (Calibrate(calibrationSolution, element.ReferenceTableValue, ref resultValue))
            {
                element.CalibrationResultValue = resultValue;
                success = true;
            }
            else
            {
                success = false;
            }
            _loggerController.WriteSampleMethod(sampleMethod);
            _loggerController.WriteSampleRate(sampleRate);
            return success;
        }
        public override bool Calibrate(CalibrationSolution calibrationSolution,
                                              int nReferenceTableValue,
                                              ref int nCalibrationResultValue)
        {
            var allCalibrationValues = new List<double>();
            double percentageWhenFirstDone = 0;
            string calibratingMessage = AppStrings.appMsgCalibrationCalibratingSolution;
            // The solution value is shown divided by 1000, with two decimals above 5000 and three
            // otherwise; 12880 is shown as 12.88 and 1413 as 1.413.
            string calibratingMessageWithSolution = string.Format(calibratingMessage, 
                    (((double)calibrationSolution) / 1000d).ToString((int)calibrationSolution > 5000 ? "F2" : "F3"), 
                    CultureInfo.CurrentCulture);
            _loggerController.WriteSampleRate("01", LoggerSampleRateUnit.Second);
            string calibrationStartString = Calibration.GetStartString(calibrationSolution);
            _loggerController.StartCalibration(calibrationStartString);
            int i = 0;
            // Takes up to 60 readings; each must pass the temperature and deviation checks, and
            // the loop ends early once the recent readings are stable.
            do
            {
                percentageWhenFirstDone = CalculateCalibrationProgress(i, percentageWhenFirstDone);
                UpdateProgress((int)percentageWhenFirstDone,
                    calibratingMessageWithSolution);
                double temperature;
                string tempUnit;
                _loggerController.ReadTemperature(out temperature, out tempUnit);
                // The reading is converted from its reported unit to the application unit and then
                // to Celsius, so the 5 to 30 °C limit applies whatever unit the device reports.
                double temperatureC = UnitConvertWrapper.ConvertValueUnitFromApplicationUnit(
                                           UnitConvertWrapper.ConvertValueUnitToApplicationUnit(temperature, tempUnit, ParameterType.Temperature).Value,
                                           UnitConvertWrapper.CELSIUS,
                                           ParameterType.Temperature);
                // Outside 5 to 30 °C the logger is stopped, the event carries the Celsius
                // temperature and calibration fails at once.
                if ((temperatureC < 5.0) || (temperatureC > 30.0))
                {
                    _loggerController.StopLogger();
                    Calibrating?.Invoke(this, new CalibrationEventArgs { Reason = CalibrationEventArgs.CalibrationError.TemperatureOutOfRange, CalibrationValue = temperatureC });
                    return false;
                }
                string calibrationValue;
                _loggerController.ReadCalibrationValue(out calibrationValue);
                var calibValue = Convert.ToInt32(calibrationValue, 10);
                // Rejects a reading that differs from the reference by more than 15 percent: with
                // reference 1000, a reading of 1140 passes and 1160 (0.16) fails as the wrong
                // solution.
                if (((double)Math.Abs(calibValue - nReferenceTableValue) / (double)nReferenceTableValue) > 0.15)
                {
                    _loggerController.StopLogger();
                    Calibrating?.Invoke(this, new CalibrationEventArgs { Reason = CalibrationEventArgs.CalibrationError.WrongSolution, CalibrationValue = calibValue, CalibrationRefValue = nReferenceTableValue });
                    return false;
                }
                allCalibrationValues.Add(calibValue);
                // Statistics use only the last 10 readings, so earlier readings taken while the
                // sensor settles drop out of the window.
                var  (mean, variance, stdDev) = Utility.MeanVarStdev(allCalibrationValues.Skip(Math.Max(0, allCalibrationValues.Count - 10)).ToList());
                var meanCalibrationValue = mean;
                // Stable means a standard deviation below 3 percent of the mean, and i > 10
                // demands at least 12 readings; the result is the mean truncated to an integer, so
                // a mean of 1002.7 returns 1002.
                if (stdDev < 0.03 * meanCalibrationValue && i > 10)
                {
                    _loggerController.StopLogger();
                    nCalibrationResultValue = (int)meanCalibrationValue;
                    UpdateProgress(100, calibratingMessageWithSolution);
                    return true;
                }
                i++;
            } while (i < (60));
            // All 60 readings passed the checks but never settled, which is reported as an
            // unstable measurement.
            _loggerController.StopLogger();
            UpdateProgress(100, string.Empty);
            Calibrating?.Invoke(this, new CalibrationEventArgs { Reason = CalibrationEventArgs.CalibrationError.MeasurementNotStable });
            return false;
        }
        public override bool RestoreFactorySettings()
        {
            // Progress is reported at 33 and 67 with a 100 ms pause before the device call, then
            // set to 100 with an empty message once it returns, whatever its result.
            UpdateProgress(33, AppStrings.appMsgCalibrationRestoringFactorySettings);
            Thread.Sleep(100);
            UpdateProgress(67, AppStrings.appMsgCalibrationRestoringFactorySettings);
            bool success = _loggerController.RestoreFactorySettings();
            UpdateProgress(100, string.Empty);
            return success;
        }
    }
}
