/*
 * Asks the gateway to scan for DXT devices with opcode 14 and collects their MAC addresses. Unlike
 * the base Execute, it requires command mode to be active already and checks the acknowledge once
 * without retrying. It then keeps reading responses, each adding one ulong, until the status is no
 * longer Succes. A trailing zero entry is dropped, and DxtEnd or NoDxtFound is reported as Succes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALTALIX.Diver.Utilities;
using System.IO;
using ALTALIX.Diver.Devices;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class ScanForDXT : CommandModeMessage
    {
        #region Constants
        public new const ushort OPCODE = 14;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the mac addres of detected dxts
        /// </summary>
        public List<string> DXTs
        {
            get
            {
                // Each ulong becomes uppercase hex left-padded to 16 digits, so 0xABC becomes
                // 0000000000000ABC.
                return ReceivedParameters.Select(obj => ((ulong)obj).ToString("X2").PadLeft(16, '0')).ToList();
            }
        } 
        #endregion

        #region Constructor
        public ScanForDXT()
            : base(OPCODE, new System.Collections.Generic.List<ParameterDefinition> { 
                new ParameterDefinition { Type = typeof(ulong), Size = 8 } })
        { } 
        #endregion

        #region Executors

        public override void Execute(DiverGate gateWay)
        {
            // Throws here instead of switching modes as the base Execute does.
            if (gateWay.Mode != DiverGateMode.Command)
                throw new NotSupportedException("GateSMessages are only supported in Command mode");

            gateWay.Write(Serialize());
            byte[] reply = gateWay.ReadCommandModeResponse();

            //If no data was found, exit
            if ((reply == null) || (reply.Length < 5))
                return;

            // The acknowledge is a 5-byte frame: START, opcode low byte, opcode high byte, status,
            // STOP.
            if ((reply[0] != START) || (reply[4] != STOP))
                throw new InvalidDataException("Invalid protocol of the acknownledgement message");

            var opcode = EndianBitConverter.Little.ToUInt16(reply, 1);
            if (Opcode != opcode)
            {
                // 0xFF and 0x00 in the opcode position report a format error or a communication
                // error rather than a mismatch.
                if (opcode == 0xFF)
                    throw new Exception("Invalid command format");
                if (opcode == 0x00)
                    throw new Exception("Communication error");

                throw new Exception("The Opcode does not match with the sended Opcode. This might be due to multithreading ( not allowed )");
            }

            AcknownledgeStatus = (AcknownledgeStatus)reply[3];

            if (AcknownledgeStatus != AcknownledgeStatus.Ack)
                throw new InvalidDataException("The protocol or if its parameters are out of range");

            // Each read waits the cached wake-up session duration plus 20, or 40 when none is
            // cached. Deserialize appends to ReceivedParameters and does not clear it, so one
            // address per reply accumulates across the loop.
            do
            {
                //Poll for the replies
                Deserialize(gateWay.ReadCommandModeResponse(gateWay.WakeupSessionDuration != null ? gateWay.WakeupSessionDuration + 20 : 40));
            } while (ResponseStatus == ResponseStatus.Succes);

            //The dxttype is passed to marks end so remove it ??
            if ((ReceivedParameters.Count != 0) && ((ulong)ReceivedParameters[ReceivedParameters.Count - 1] == 0))
                ReceivedParameters.RemoveAt(ReceivedParameters.Count - 1);

            //Adjust the status
            if ((ResponseStatus == ResponseStatus.DxtEnd) || (ResponseStatus == ResponseStatus.NoDxtFound))
                ResponseStatus = ResponseStatus.Succes;
        } 
        #endregion
    }
}
