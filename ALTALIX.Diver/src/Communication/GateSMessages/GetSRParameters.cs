using ALTALIX.Diver.Devices;

namespace ALTALIX.Diver.Communication.GateSMessages
{
    public class GetSRParameters : CommandModeMessage
    {
        #region Constants
        public new const ushort OPCODE = 12;
        #endregion

        #region Properties
        /// <summary>
        /// Get the channel
        /// </summary>
        public byte Channel
        {
            get { return (byte)ReceivedParameters[0]; }
        }

        /// <summary>
        /// Get the networkid
        /// </summary>
        public ushort NetworkId
        {
            get { return (ushort)ReceivedParameters[1]; }
        }

        /// <summary>
        /// Get the wakeup session duration parameter
        /// </summary>
        public byte WakupSessionDuration
        {
            get { return (byte)ReceivedParameters[2]; }
        }

        /// <summary>
        /// Get the comm session duration
        /// </summary>
        public byte CommSessionDuration
        {
            get { return (byte)ReceivedParameters[3]; }
        }

        /// <summary>
        /// Get the comm slot duration
        /// </summary>
        public byte CommSlotDuration
        {
            get { return (byte)ReceivedParameters[4]; }
        } 
        #endregion

        #region Constructor
        /// <summary>
        /// Get short range parameters
        /// </summary>
        public GetSRParameters() 
            : base( OPCODE,
            new System.Collections.Generic.List<ParameterDefinition> 
            {
                new ParameterDefinition{ Type = typeof(byte), Size = 1 },
                new ParameterDefinition{ Type = typeof(ushort), Size = 2 },
                new ParameterDefinition{ Type = typeof(byte), Size = 1 },
                new ParameterDefinition{ Type = typeof(byte), Size = 1 },
                new ParameterDefinition{ Type = typeof(byte), Size = 1 }
            }
            ) { } 
        #endregion

        #region Methods
        /// <summary>
        /// Executes the content of the message on the given dxt gateway.
        /// </summary>
        /// <param name="gateway"></param>
        public override void Execute(DiverGate gateway)
        {
            base.Execute(gateway);

            if (this.ResponseStatus == ResponseStatus.Succes)
            {
                //When information read is correct, cache the information
                try
                {
                    gateway.CommSessionDuration = this.CommSessionDuration;
                    gateway.WakeupSessionDuration = this.WakupSessionDuration;
                }
                catch { }
            }
        } 
        #endregion
    }
}
