using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ALTALIX.Diver.Utilities;
using ALTALIX.Diver.Devices;
using System.IO;
using log4net;
using System.Reflection;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public abstract class CommandModeMessage
    {
        private readonly static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #region Constants
        //Start and stop frame delimiter
        public const byte START = 0xAB;
        public const byte STOP = 0xCD;
        public const byte OFFSET = 1;
        public const byte STUFF = 0xEF;
        public const byte RESERVED = 0xFF;
        #endregion

        #region Properties
        /// <summary>
        /// Get the opcode of the command
        /// </summary>
        public ushort Opcode { get; private set; }

        /// <summary>
        /// Gets/Sets the bitmask
        /// </summary>
        public CommandParameter BitMask { get; protected set; }

        /// <summary>
        /// Gets the status of the acknownledge
        /// </summary>
        public AcknownledgeStatus AcknownledgeStatus { get; protected set; }

        /// <summary>
        /// Gets the send parameters
        /// </summary>
        public List<byte[]> SendParameters { get; private set; }

        /// <summary>
        /// Gets the status of the response
        /// </summary>
        public ResponseStatus ResponseStatus { get; protected set; }

        /// <summary>
        /// Gets the reply definition
        /// </summary>
        public List<ParameterDefinition> ReceiveParameterDefinitions { get; private set; }

        /// <summary>
        /// Gets the reply
        /// </summary>
        public List<object> ReceivedParameters { get; private set; }

        public virtual int? TimeoutInSeconds
        {
            get
            {
                return null;
            }
        } 
        #endregion

        #region Constructors
        /// <summary>
        /// Create new command mode message bases don the opcode and the receive parameters
        /// </summary>
        /// <param name="opcode"></param>
        /// <param name="receiveParametersDefinitions"></param>
        protected CommandModeMessage(ushort opcode, List<ParameterDefinition> receiveParameterDefinitions)
        {
            this.Opcode = opcode;
            this.ReceiveParameterDefinitions = receiveParameterDefinitions;
        } 
        #endregion

        #region Methods

        /// <summary>
        /// Sets the parameters of the command
        /// </summary>
        /// <param name="parameters"></param>
        protected void SetParameters(List<byte[]> parameters)
        {
            if (SendParameters != null)
                throw new Exception("Cannot set the parameters more than once");

            SendParameters = parameters;
        }

        /// <summary>
        /// Executes the content of the message on the given dxt gateway.
        /// </summary>
        /// <param name="gateway"></param>
        public virtual void Execute(DiverGate gateway)
        {
            //Switch to command mode
            if (gateway.Mode != DiverGateMode.Command)
                gateway.SetMode(DiverGateMode.Command);

            //Serialize the message
            byte[] data = Serialize();

            //Write it to the diver gate
            gateway.Write(data);

            //Wait for the acknownledge
            int tries = 5;
            for (int i = 0; i < tries; i++)
            {
                //Read the acknownledge
                var reply = gateway.ReadCommandModeResponse();

                //If no data was found, exit
                if ((reply == null) || (reply.Length < 5))
                    return;

                if ((reply[0] != START) || (reply[4] != STOP))
                {
                    string msg = string.Format("Invalid protocol of the acknownledgement message. Try {0}", i);
                    //Sometimes the gate is in command mode and sometimes he's not ?
                    if (i < tries - 1)
                    {
                        log.Warn(msg);
                        continue;
                    }
                    else
                        throw new InvalidDataException(msg);
                }

                var opcode = EndianBitConverter.Little.ToUInt16(reply, 1);
                if (Opcode != opcode)
                {
                    if (opcode == 0xFF)
                        throw new Exception("Invalid command format");
                    if (opcode == 0x00)
                        throw new Exception("Communication error");

                    //i = 4, last try failed  
                    string msg = string.Format("The Opcode ({1}) does not match with the sended Opcode ({2}). Try {0}", i, opcode.ToString(), Opcode.ToString());
                    if (i < tries - 1)
                        log.Warn(msg);
                    else
                        throw new Exception(msg);
                }
                else
                {
                    //Save the acknownledge status
                    AcknownledgeStatus = (AcknownledgeStatus)reply[3];

                    if (AcknownledgeStatus != AcknownledgeStatus.Ack)
                        throw new InvalidDataException("The protocol or its parameters are out of range");

                    //Execution went correct
                    break;
                }
            }

            //Wait for the response
            var replyex = gateway.ReadCommandModeResponse(TimeoutInSeconds);

            //If no data was found, exit
            if (replyex == null)
                return;

            //Deserialize the message
            Deserialize(replyex);
        }

        /// <summary>
        /// Serialize the message according the DXT protocol
        /// </summary>
        /// <returns></returns>
        protected byte[] Serialize()
        {
            List<byte> data = new List<byte>();
            data.Add(START);
            data.AddRange(EndianBitConverter.Little.GetBytes(Opcode));
            data.AddRange(EndianBitConverter.Little.GetBytes((ushort)BitMask));
            data.Add(RESERVED);

            if (SendParameters != null)
                foreach (byte[] parameter in SendParameters)
                    data.AddRange(parameter);

            data.Add(STOP);

            return Stuffing.Stuff(data.ToArray());
        }

        /// <summary>
        /// Deserialize the message according to DXT protocol
        /// </summary>
        /// <param name="data"></param>
        protected void Deserialize(byte[] stuffedData)
        {
            //Verify the frame header & footer
            if ((stuffedData[0] != START) || (stuffedData[stuffedData.Length - 1] != STOP))
                throw new Exception("Unable to determin find the START and STOP at designated indices");

            //Get rid of the stuffing
            var data = Stuffing.Unstuff(stuffedData);

            //Check if the opcode is derived from the one send
            var opcode = EndianBitConverter.Little.ToUInt16(data, 1);
            if (Opcode != opcode)
                throw new Exception("The Opcode does not match with the sended Opcode. This might be due to multithreading ( not allowed )");

            //Retreive the response status
            ResponseStatus = (ResponseStatus)EndianBitConverter.Little.ToUInt16(data, 6);

            //Load the received parameters
            if (ReceivedParameters == null)
                ReceivedParameters = new List<object>();

            int offset = 8;
            for (int i = 0; i < ReceiveParameterDefinitions.Count; i++)
            {
                var paramdef = ReceiveParameterDefinitions[i];
                object param = null;

                //First deal with the byte case
                if (paramdef.Type == typeof(byte))
                    param = data[offset];

                //Get the parameter based the parameter size the order of the check is essential !
                if (paramdef.Type == typeof(string))
                    param = EndianBitConverter.Little.ToString(data, offset, paramdef.Size) as string;

                else if (paramdef.Type == typeof(ushort))
                    param = EndianBitConverter.Little.ToUInt16(data, offset);

                else if (paramdef.Type == typeof(uint))
                    param = EndianBitConverter.Little.ToUInt32(data, offset);

                else if (paramdef.Type == typeof(ulong))
                    param = EndianBitConverter.Little.ToUInt64(data, offset);

                else if (paramdef.Type == typeof(short))
                    param = EndianBitConverter.Little.ToInt16(data, offset);

                else if (paramdef.Type == typeof(int))
                    param = EndianBitConverter.Little.ToInt32(data, offset);

                else if (paramdef.Type == typeof(long))
                    param = EndianBitConverter.Little.ToInt64(data, offset);

                //Colect the sizes to calculate a new offset
                offset += paramdef.Size;

                //Add the parameter to the collection
                if (param != null)
                    ReceivedParameters.Add(param);
            }
        } 
        #endregion
    }
}
