/*
 * Reads the GPRS host and port with opcode 39: a 30-byte string at reply offset 8 and a ushort at
 * offset 38.
 */
using System.Collections.Generic;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class GetGPRSParameters : CommandModeMessage
    {
        #region Constants
        public new const ushort OPCODE = 39;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the host name
        /// </summary>
        public string Host
        {
            // Trims the space and NUL padding from both ends of the fixed 30-byte field.
            get { return ((string)ReceivedParameters[0]).Trim(new char[] { ' ', '\0' }); }
        }

        public ushort Port
        {
            get { return (ushort) ReceivedParameters[1]; }
        }
        #endregion

        public GetGPRSParameters() : 
            base(OPCODE,
            new List<ParameterDefinition>
            {
                new ParameterDefinition { Type = typeof(string), Size = 30 },
                new ParameterDefinition { Type = typeof(ushort), Size = 2 },
            })
        {
        }
    }
}
