/*
 * Defines an application exception for calibration data that cannot be used, with empty, message,
 * and message-plus-inner-exception constructors.
 */
using System;

namespace Draretor.CalibrationCertificate
{
    public class CalibrationDataCorruptException : ApplicationException
    {
        public CalibrationDataCorruptException() : base() { }

        public CalibrationDataCorruptException(string strMessage)
            : base(strMessage)
        {
        }

        public CalibrationDataCorruptException(string strMessage, Exception inner)
            : base(strMessage, inner)
        {
        }
    }
}
