/*
 * Abstract base for CTD conductivity calibration controllers. GetInstance picks the concrete
 * controller by diver type id and keeps the last one in a static field, which
 * DisposeInstanceIfExists disposes and clears. Each instance gets the logger controller through
 * LoggerController.GetInstance and builds its own element collection, and Dispose releases both.
 * CalculateCalibrationProgress computes a growing percentage, and UpdateProgress passes it on
 * through the Processing event. Init, calibrate, write-result and restore steps are left to
 * derived classes.
 */
using System;
using System.Linq;

namespace DiverOffice.BL.CtdUserCalibration
{
    #region Namespaces

    #endregion

    public delegate void CalibrationEventHandler(object sender, CalibrationEventArgs e);
    public delegate void CalibrationProcessEventHandler(object sender, ProcessEventArgs e);

    public abstract class CalibrationController : IDisposable
    {

        #region Member variables

        //ref to singleton instance
        private LoggerController _loggerController = null;

        /// <summary>
        /// Holds only the controller built by the most recent GetInstance call.
        /// </summary>
        private static CalibrationController _calibrationController = null;
        private CalibrationElementCollection _calibrationElements;

        #endregion

        #region Events

        public abstract event CalibrationEventHandler Calibrating;
        public event CalibrationProcessEventHandler Processing;

        #endregion

        #region Properties

        /// <summary>
        /// Static, so the flag is shared by every controller instance and is kept after
        /// DisposeInstanceIfExists.
        /// </summary>
        public static bool CalibrationFailedMessageShown { get; set; }


        #endregion

        #region Construction/Destruction

        protected CalibrationController()
        {
            _calibrationElements = new CalibrationElementCollection();

            // Set/Get a ref to the logger controller instance.									
            _loggerController = LoggerController.GetInstance();

        }
        /// <summary>
        /// Disposes and clears the stored controller; when none is stored it does nothing, so a
        /// second call has no effect.
        /// </summary>
        public static void DisposeInstanceIfExists()
        {
            if (_calibrationController != null)
            {
                _calibrationController.Dispose();
                _calibrationController = null;
            }
        }

        /// <summary>
        /// Each field is nulled after disposal, so calling Dispose again skips both blocks.
        /// </summary>
        public void Dispose()
        {
            // Dispose memory which is not controlled by the garbage collector
            if (_loggerController != null)
            {
                _loggerController.Dispose();
                _loggerController = null;
            }

            if (_calibrationElements != null)
            {
                _calibrationElements.Dispose();
                _calibrationElements = null;
            }
        }
        #endregion

        #region Operation

        /// <summary>
        /// Only typeId 24 (TypeID.CTD24) yields the CTD24 controller; every other value, unknown
        /// ones included, yields the 12/17 controller. A new instance is built on each call and
        /// replaces the stored one.
        /// </summary>
        public static CalibrationController GetInstance(int typeId)
        {
            if (typeId == (int)TypeID.CTD24)
                _calibrationController = new CalibrationControllerCtd24();
            else
                 _calibrationController = new CalibrationControllerCtd12_17();

            return _calibrationController;
        }

        public (bool premium, bool _17ctd, bool ctd24) IsCeramicCtdDiver()
        {
            // The type and connection setup must run before the three type checks below. The tuple
            // holds them in order: premium gets Is12CTDDiver, _17ctd gets Is17CTDDiver, ctd24 gets
            // Is24CTDDiver.
            _loggerController.GetTypeIDLoggerUnchangableInfoAndInitialLoggerConnection();

            //and initialise the connection

            return (_loggerController.Is12CTDDiver(), _loggerController.Is17CTDDiver(), _loggerController.Is24CTDDiver());
        }

        /*
         * Function: CalculateCalibrationProgress
         * 
         * Purpose: to calculate the step by which the diver calibration status is updated
        */

        public static double CalculateCalibrationProgress(int timesOfCalibration, double progress)
        {
            // The step shrinks as the count grows: +5 below 11, +2 from 11 to 19, +1 from 20 to
            // 32, +0.5 from 33 on. Called with counts 0, 1, 2 and so on from progress 0, it
            // reaches 55 after 11 calls, 73 after 20 and 86 after 33. Negative counts take the +5
            // branch.
            if (timesOfCalibration < 11)
            {
                progress += 5;
            }
            else if (timesOfCalibration >= 11 && timesOfCalibration < 20)
            {
                progress += 2;
            }
            else if (timesOfCalibration >= 20 && timesOfCalibration < 33)
            {
                progress += 1.0F;
            }
            else if (timesOfCalibration >= 33)
            {
                progress += 0.5F;
            }
            return progress;
        }

        public void UpdateProgress(int percent, string message)
        {
            // Nothing is built or raised when no handler is attached.
            if (Processing != null)
            {
                // Percent is clamped to 2..100, so 0 is reported as 2 and 150 as 100; the message
                // passes through unchanged.
                ProcessEventArgs e = new ProcessEventArgs
                {
                    Percent = Math.Min(Math.Max(percent, 2), 100),
                    Message = message
                };

                Processing(this, e);
            }
        }

        public abstract bool InitCalibration();

        public abstract bool WriteResult();

        public abstract bool Calibrate(CalibrationSolution calibrationSolution);

        public abstract bool Calibrate(CalibrationSolution calibrationSolution, int nReferenceTableValue, ref int nCalibrationResultValue);

        public abstract bool RestoreFactorySettings();

        #endregion
    }
}
