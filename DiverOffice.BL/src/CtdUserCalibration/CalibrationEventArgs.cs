/*
 * Carries the failure reason, and the values behind it, for the Calibrating event; a nested type
 * carries only a percentage.
 */
using System;

namespace DiverOffice.BL.CtdUserCalibration
{
    public class CalibrationEventArgs : EventArgs
    {
        public CalibrationEventArgs()
        {
            // A new instance reports an unstable measurement unless the sender sets another
            // reason.
            Reason = CalibrationError.MeasurementNotStable;
        }

        public enum CalibrationError
        {
            TemperatureOutOfRange,
            WrongSolution,
            MeasurementNotStable
        }

        public CalibrationError Reason { get; set; }
        public double CalibrationValue { get; set; }
        public double CalibrationRefValue { get; set; }

        public class ProcessingEventArgs : EventArgs
        {
            public ProcessingEventArgs()
            {
                Percentage = 0;
            }
            public uint Percentage { get; set; }
        }
    }
}
