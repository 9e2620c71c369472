/*
 * Reads the battery level with opcode 9; the single reply byte at offset 8 becomes Level.
 */
using System;
using System.Collections.Generic;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class GetBatteryLevel : CommandModeMessage
    {
        #region Constants
        public new const ushort OPCODE = 9; 
        #endregion

        #region Properties
        /// <summary>
        /// Get the batter presentage
        /// </summary>
        public byte Level
        {
            // Throws until Execute has deserialized a reply, because ReceivedParameters is still
            // null before that.
            get { return (byte)ReceivedParameters[0]; }
        } 
        #endregion

        #region Constructors
        public GetBatteryLevel() : base(OPCODE,
            new List<ParameterDefinition> { 
                new ParameterDefinition{ Type = typeof(byte), Size = 1 } })
        { } 
        # endregion
    }
}
