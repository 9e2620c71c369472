/*
 * Requests logged DXT data for one device with opcode 19. It sends six parameters: the 8-byte MAC,
 * the file send mode, then the collection mode and block number for baro data and for diver data.
 * No reply parameters are defined, so only the response status is read back.
 */
using ALTALIX.Diver.Devices;
using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class GetDxtData : CommandModeMessage
    {
        #region Constants
        public new const ushort OPCODE = 19;
        #endregion

        #region Properties
        /// <summary>
        /// Passed to ReadCommandModeResponse as the response timeout, instead of the base default
        /// of null.
        /// </summary>
        public override int? TimeoutInSeconds { get { return -1; } }
        #endregion

        #region Constructor
        public GetDxtData(string macAddress, FileSendMode fileSendMode, DataCollectionMode dataCollectionModeBaro, ushort blockNumberBaro, DataCollectionMode dataCollectionModeDiver, ushort blockNumberDiver) :
            base(OPCODE, new System.Collections.Generic.List<ParameterDefinition>())
        {
            System.Collections.Generic.List<byte[]> parameters = new System.Collections.Generic.List<byte[]>();
            parameters.Add(EndianBitConverter.Little.GetBytes(MacExtension.GetMac(macAddress)));
            parameters.Add(new byte[] { (byte)fileSendMode });
            parameters.Add(new byte[] { (byte)dataCollectionModeBaro });
            parameters.Add(EndianBitConverter.Little.GetBytes(blockNumberBaro));
            parameters.Add(new byte[] { (byte)dataCollectionModeDiver});
            parameters.Add(EndianBitConverter.Little.GetBytes(blockNumberDiver));

            // SetParameters may be called only once per message, and all six bitmask flags mark
            // every parameter as present.
            SetParameters(parameters);
            BitMask = CommandParameter.First |
                CommandParameter.Second |
                CommandParameter.Third |
                CommandParameter.Fourth |
                CommandParameter.Fifth |
                CommandParameter.Sixth;
        }

        /// <summary>
        /// Defaults are FTP delivery, all baro samples from block 0, and no diver samples.
        /// </summary>
        public GetDxtData(string macAddress)
            : this(macAddress, FileSendMode.FTP, DataCollectionMode.AllSamples, 0, DataCollectionMode.NoSamples, 0)
        {
            
        }

        public GetDxtData() : this("00154FFFFFFFFFFF")
        {
            
        }
        #endregion
    }
}
