/*
 * Stores the GPRS host and port with opcode 36: the host NUL-padded to 30 bytes and the port as a
 * little-endian ushort, the same layout GetGPRSParameters reads back.
 */
using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class SetGPRSParameters : CommandModeMessage
    {
        #region Constants
        public new const ushort OPCODE = 36;
        #endregion

        #region Constructors
        /// <summary>
        /// Sets the GPRS parameters
        /// </summary>
        /// <param name="host">Ip address or host name</param>
        /// <param name="port">Port</param>
        public SetGPRSParameters(string host, ushort port) : base(OPCODE,
            new System.Collections.Generic.List<ParameterDefinition>())
        {
            SetParameters(
                new System.Collections.Generic.List<byte[]> { 
                    EndianBitConverter.Little.GetBytes(host.PadRight(30, '\0')),
                    EndianBitConverter.Little.GetBytes(port) });
            // Marks both parameters as present.
            BitMask = CommandParameter.First | CommandParameter.Second;
        }
        #endregion
    }
}
