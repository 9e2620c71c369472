/*
 * Reads the FTP settings with opcode 40: a 30-byte host, a little-endian ushort port and a 60-byte
 * path, at reply offsets 8, 38 and 40.
 */
using System.Collections.Generic;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class GetFtpParameters : CommandModeMessage
    {
        #region Constants
        public new const ushort OPCODE = 40;  
        #endregion

        #region Properties
        /// <summary>
        /// Gets the host name
        /// </summary>
        public string Host
        {
            // Fixed-width strings come back padded, so spaces and NUL characters are trimmed from
            // both ends.
            get { return ((string)ReceivedParameters[0]).Trim(new char[] { ' ', '\0' }); }
        }

        /// <summary>
        /// Get the port
        /// </summary>
        public ushort Port
        {
            get { return (ushort)ReceivedParameters[1]; }
        }

        /// <summary>
        /// Gets the ftp path
        /// </summary>
        public string Path
        {
            get { return ((string)ReceivedParameters[2]).Trim(new char[] { ' ', '\0' }); }
        } 
        #endregion

        /// <summary>
        /// Sizes must match the device's layout, because each size moves the offset of every later
        /// field.
        /// </summary>
        public GetFtpParameters() : 
            base(OPCODE,
            new List<ParameterDefinition>
            {
                new ParameterDefinition { Type = typeof(string), Size = 30 },
                new ParameterDefinition { Type = typeof(ushort), Size = 2 },
                new ParameterDefinition { Type = typeof(string), Size = 60 }
            }) { }
    }
}
