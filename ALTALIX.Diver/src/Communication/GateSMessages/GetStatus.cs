using System;
using System.Collections.Generic;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class GetStatus : CommandModeMessage
    {
        #region Constants
        public new const ushort OPCODE = 16;
        #endregion

        #region Enumerations
        //NOTE: BT was also availible
        public enum BTStatus
        {
            Off = 0x00,
            Idle = 0x01,
            Discoverable = 0x02,
            Inquiry = 0x03,
            Paired = 0x04,
            RfComm = 0x05,
        }

        public enum GSMStatus
        {
            Off = 0x01,
            NotRegistered = 0x01,
            Registered = 0x02,
            StartingGprs = 0x03,
            Gprs = 0x04,
            PPPError = 0x05,
            Ftp = 06
        }

        public enum SRStatus
        {
            Off = 0x00,
            Idle = 0x01,
            Busy = 0x02,
            WakeUpSession = 0x03,
            CommSession = 0x04,
            CommSlot = 0x05,
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets the currently executing diver command
        /// </summary>
        public ushort CurrentCommand { get { return (ushort)ReceivedParameters[0]; } }

        /// <summary>
        /// Gets the status of the SR unit
        /// </summary>
        public SRStatus SrStatus { get { return (SRStatus)(byte)ReceivedParameters[1]; } }

        /// <summary>
        /// Gets the status of the BT unit
        /// </summary>
        public BTStatus BtStatus { get { return (BTStatus)(byte)ReceivedParameters[2]; } }

        /// <summary>
        /// Gets the status of the GSM unit
        /// </summary>
        public GSMStatus GsmStatus { get { return (GSMStatus)(byte)ReceivedParameters[2]; } }
        #endregion

        #region Constructors
        /// <summary>
        /// Create a new GetStatus message
        /// </summary>
        public GetStatus()
            : base(OPCODE,
            new List<ParameterDefinition>
            {
                new ParameterDefinition{ Type = typeof(ushort), Size = sizeof(ushort) },
                new ParameterDefinition{ Type = typeof(byte), Size = sizeof(byte) },
                new ParameterDefinition{ Type = typeof(byte), Size = sizeof(byte) },
            })
        { } 
        #endregion
    }
}
