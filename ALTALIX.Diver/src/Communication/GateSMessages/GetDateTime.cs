/*
 * Reads the gateway clock with opcode 2 as five reply bytes: day, month, two-digit year, hour and
 * minute, in the same order SetDateTime writes them.
 */
using System;
using System.Collections.Generic;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class GetDateTime : CommandModeMessage
    {
        #region Constanst
        public new const ushort OPCODE = 2;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the DateTime
        /// </summary>
        public DateTime DateTime
        {
            // The year byte is an offset from 2000 and no seconds are sent, so bytes 15, 6, 24,
            // 13, 45 give 2024-06-15 13:45:00; an out-of-range byte makes the DateTime constructor
            // throw.
            get { return new DateTime(2000 + (byte)ReceivedParameters[2], (byte)ReceivedParameters[1], (byte)ReceivedParameters[0], (byte)ReceivedParameters[3], (byte)ReceivedParameters[4], 0); }
        } 
        #endregion

        #region Constructor
        public GetDateTime() :
            base(OPCODE,
            new List<ParameterDefinition>
            {
                new ParameterDefinition { Type = typeof(byte), Size = 1 },
                new ParameterDefinition { Type = typeof(byte), Size = 1 },
                new ParameterDefinition { Type = typeof(byte), Size = 1 },
                new ParameterDefinition { Type = typeof(byte), Size = 1 },
                new ParameterDefinition { Type = typeof(byte), Size = 1 }
            }) { } 
        #endregion
    }
}
