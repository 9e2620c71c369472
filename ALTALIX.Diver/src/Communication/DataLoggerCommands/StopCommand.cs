/*
 * Defines the Diver stop command, code 'E', as a system request with no data field. Its request
 * takes no parameter, and its response yields no data beyond the base handling.
 */
using ALTALIX.Diver.Communication;
using System;

namespace ALTALIX.Diver.Communication.DataLoggerCommands
{
    /// <summary>
    /// Represents the Stop Command for a Diver
    /// </summary>
    public class StopCommand : DataLoggerCommandBase
    {
        #region IDataLoggerCommand Members

        public override string Name
        {
            get { return "Stop"; }
        }

        public override Char CommandCode
        {
            get { return 'E'; }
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
        /// A non-null parameter throws a plain Exception, unlike StartCommand's ArgumentException,
        /// so a caller catching ArgumentException will not catch this one.
        /// </summary>
        public override DiverFrame CreateRequest(object parameter)
        {
            if (parameter != null)
                throw new Exception("Parameter should be null");

            return new DiverFrame(this.DiverCommand, null);
        }

        /// <summary>
        /// The base handling is applied first, and null is returned because a stop response carries
        /// no data.
        /// </summary>
        public override object GetResponseData(DiverFrame diverFrame)
        {
            base.GetResponseData(diverFrame);

            return null;
        }
        #endregion
    }
}
