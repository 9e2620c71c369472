/*
 * Sets the automatic DXT data mode with opcode 15; only the collection mode, the second of five
 * fields, comes from the caller.
 */
using System.Collections.Generic;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class SetAutoDxtData : CommandModeMessage
    {
        #region Constants
        public new const ushort OPCODE = 15; 
        #endregion

        #region Constructors
        public SetAutoDxtData(DataCollectionMode collectionMode) : base(OPCODE, new List<ParameterDefinition>())
        {
            List<byte[]> args = new List<byte[]>();
            // The five fields match GetAutoDxtData's reply layout; the first byte, both block
            // numbers and the fourth byte are sent as zero.
            args.Add(new byte[] { 0x00 });
            args.Add(new byte[] { (byte) collectionMode });
            args.Add(new byte[] { 0x00, 0x00 });
            args.Add(new byte[] { 0x00 });
            args.Add(new byte[] { 0x00, 0x00 });

            SetParameters(args);

            // Flags all five parameters as present.
            BitMask = CommandParameter.First |
                CommandParameter.Second |
                CommandParameter.Third | 
                CommandParameter.Fourth |
                CommandParameter.Fifth;
        }
        #endregion 
    }
}
