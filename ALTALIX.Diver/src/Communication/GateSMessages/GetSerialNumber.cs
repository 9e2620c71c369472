/*
 * Reads the gateway serial number with opcode 3 as one 12-byte string at reply offset 8.
 */
using System;
using System.Collections.Generic;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class GetSerialNumber : CommandModeMessage
    {
        #region Constants
        public new const ushort OPCODE = 3; 
        #endregion

        #region Properties
        /// <summary>
        /// Gets the serialnumber of the diver gate
        /// </summary>
        public string SerialNumber
        {
            // Strips the space and NUL padding of the fixed 12-byte field; throws if called before
            // Execute, because ReceivedParameters is still null.
            get { return ((string)ReceivedParameters[0]).Trim(new char[]{' ', '\0'}); }
        } 
        #endregion

        #region Constructors
        public GetSerialNumber() : base(OPCODE,
            new List<ParameterDefinition> { new ParameterDefinition { Type = typeof(string), Size = 12 } })
        { }
        #endregion
    }
}
