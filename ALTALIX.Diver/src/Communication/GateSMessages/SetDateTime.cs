using System;
using System.Collections.Generic;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class SetDateTime : CommandModeMessage
    {
        #region Constants
        public new const ushort OPCODE = 1; 
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new creation where the system time is used
        /// </summary>
        public SetDateTime(): this(DateTime.Now) { }

        /// <summary>
        /// Creates a new SetDateTime using a DateTime object but without the seconds
        /// </summary>
        /// <param name="dateTime"></param>
        public SetDateTime(DateTime dateTime) :
            base(OPCODE, new List<ParameterDefinition>())
        {
            if ( dateTime < new DateTime(2000,1,1))
                throw new ArgumentException("Minimum year is 2000", "Date Time");

            List<byte[]> parameters = new List<byte[]>();
            parameters.Add(new byte[] { (byte)dateTime.Day });
            parameters.Add(new byte[] { (byte)dateTime.Month });
            parameters.Add(new byte[] { (byte)(dateTime.Year - 2000)});
            parameters.Add(new byte[] { (byte)dateTime.Hour });
            parameters.Add(new byte[] { (byte)dateTime.Minute });

            SetParameters(parameters);

            BitMask = CommandParameter.First | CommandParameter.Second | CommandParameter.Third | CommandParameter.Fourth | CommandParameter.Fifth;
        }
        #endregion
    }
}
