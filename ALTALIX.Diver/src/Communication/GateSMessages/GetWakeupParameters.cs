/*
 * Reads the wake-up schedule with opcode 41: five bytes give the start day, month, two-digit year,
 * hour and minute, then a ushort at offset 13 gives the interval.
 */
using System;
using System.Collections.Generic;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class GetWakeupParameters : CommandModeMessage
    {
        #region Constants
        public new const ushort OPCODE = 41;  
        #endregion

        #region Properties
        /// <summary>
        /// Gets the start time
        /// </summary>
        public DateTime StartTime
        {
            // Same byte order as GetDateTime, and seconds are always zero.
            get { return new DateTime(2000 + (byte)ReceivedParameters[2], (byte)ReceivedParameters[1], (byte)ReceivedParameters[0], (byte)ReceivedParameters[3], (byte)ReceivedParameters[4], 0); }
        }

        /// <summary>
        /// Gets the interval
        /// </summary>
        public TimeSpan Interval
        {
            // The ushort is taken as minutes, so 90 gives 1 h 30 min; TimeSpan normalizes minute
            // values above 59.
            get { return new TimeSpan(0, (ushort)ReceivedParameters[5], 0); }
        }
        #endregion

        #region Constructors
        public GetWakeupParameters() : base(OPCODE,
            new List<ParameterDefinition>
            { 
                new ParameterDefinition { Type = typeof(byte), Size = 1 },
                new ParameterDefinition { Type = typeof(byte), Size = 1 },
                new ParameterDefinition { Type = typeof(byte), Size = 1 },
                new ParameterDefinition { Type = typeof(byte), Size = 1 },
                new ParameterDefinition { Type = typeof(byte), Size = 1 },
                new ParameterDefinition { Type = typeof(ushort), Size = 2 },
            }
        ) { } 
        #endregion
    }
}
