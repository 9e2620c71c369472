/*
 * Reads GSM settings with opcode 11: a 30-byte address string, then two uint values that become
 * IPv4 addresses for the preferred and alternate DNS server.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class GetGSMParameters : CommandModeMessage
    {
        #region Constants
        public new const ushort OPCODE = 11;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the used address
        /// </summary>
        public string Address
        {
            // The fixed 30-byte field is padded, so spaces and NULs are stripped.
            get { return ((string)ReceivedParameters[0]).Trim(new char[] {' ', '\0'}); }
        }

        /// <summary>
        /// Get the preffered dns server
        /// </summary>
        public IPAddress Dns1
        {
            // The uint was read little-endian and BitConverter.GetBytes uses the machine's byte
            // order, so on a little-endian host the four wire bytes come back in their original
            // order as the IPv4 octets.
            get { return new IPAddress( BitConverter.GetBytes( (uint)ReceivedParameters[1] ) ); }
        }

        /// <summary>
        /// Get the alternate dns server
        /// </summary>
        public IPAddress Dns2
        {
            get { return new IPAddress( BitConverter.GetBytes( (uint)ReceivedParameters[2] ) ); }
        }
        #endregion

        #region  Constructor
        public GetGSMParameters()
            :base(OPCODE, new List<ParameterDefinition> 
            {
                new ParameterDefinition { Type = typeof(string), Size = 30 },
                new ParameterDefinition { Type = typeof(uint), Size = 4 },
                new ParameterDefinition { Type = typeof(uint), Size = 4 }
            }) { } 
        #endregion            
    }
}
