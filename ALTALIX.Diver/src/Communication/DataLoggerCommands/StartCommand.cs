/*
 * Defines the Diver start command, code 'B', as a system request with no data field. Its request
 * takes no parameter, and its response yields no data beyond the base handling.
 */
using ALTALIX.Diver.Communication;
using System;

namespace ALTALIX.Diver.Communication.DataLoggerCommands
{
    /// <summary>
    /// Represents the Start command for a Diver
    /// </summary>
    public class StartCommand : DataLoggerCommandBase
    {
        #region IDataLoggerCommand Members

        public override string Name
        {
            get { return "Start"; }
        }

        public override Char CommandCode
        {
            get { return 'B'; }
        }

        public override byte DataFieldSize
        {
            get { return 0; }
        }

        public override DataLoggerType SupportedDataLoggerType
        {
            get { return DataLoggerType.Diver; }
        }

        public override RequestType RequestType
        {
            get { return RequestType.System; }
        }

        /// <summary>
        /// Callers must pass null; any other value throws an ArgumentException before a frame is
        /// built.
        /// </summary>
        public override DiverFrame CreateRequest(object parameter)
        {
            if (parameter != null)
                throw new ArgumentException("Parameter should be null");

            return new DiverFrame(this.DiverCommand, null);
        }

        /// <summary>
        /// The base handling is still applied to the frame, but nothing is returned to the caller.
        /// </summary>
        public override object GetResponseData(DiverFrame diverFrame)
        {
            base.GetResponseData(diverFrame);
            return null;
        }
        #endregion
    }
}
