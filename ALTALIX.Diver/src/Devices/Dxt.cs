/*
 * Represents one remote transmitter reached through a DiverGate and identified by its MAC string.
 * Connect rescans when a scan is due and checks that the MAC was found. It then switches the
 * gateway to data mode and sends a StartCommunication frame until the gateway echoes one for this
 * MAC. Send wraps a DxtFrame in a data UART frame, and ReadDxtFrame waits for the matching reply,
 * reconnecting whenever the communication slot has run out. The gateway's LastConnectedDxt points
 * at the connected transmitter, and connecting another one disconnects the previous one first.
 */
using log4net;
using ALTALIX.Diver.Communication;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

namespace ALTALIX.Diver.Devices
{
    /// <summary>
    ///     Representation of a Diver Transmitter device
    /// </summary>
    public class Dxt
    {
        //
        // Class static members
        //
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        //
        // Constants
        //
        public const byte INIFITE_SLOT_DURATION = 0;
        /// <summary>
        /// Seconds that an infinite slot stays open after the last received frame.
        /// </summary>
        public const byte INFINITE_ROLLING_TIMEOUT_IN_SECONDS = 10;
        /// <summary>
        /// Number of attempts made by Connect and by ReadDxtFrame.
        /// </summary>
        public const byte MAX_RETRIES = 4;

        //
        // Variables
        // 
        private bool connected;

        //
        // Propteries
        //

        /// <summary>
        ///     Timestamp of the last valid frame received from the Dxt
        /// </summary>
        public DateTime LastCommunication { get; private set; }
        /// <summary>
        /// Both values are set on each successful connect; a CommSlotDuration of 0 selects the
        /// rolling, infinite slot.
        /// </summary>
        public DateTime LastConnect { get; private set; }
        public byte CommSlotDuration { get; private set; }

        /// <summary>
        ///     MAC address of this device
        /// </summary>
        public string Mac { get; private set; }

        /// <summary>
        ///     Gateway through which this device is connected
        /// </summary>
        public DiverGate Gateway { get; private set; }

        /// <summary>
        /// List of series2 loggers within the DXT
        /// </summary>
        public List<DataLogger> Loggers { get; set; }        

        /// <summary>
        ///     Connection status of this device
        /// </summary>
        public bool Connected { get { return connected && InCommSlot; } }

        /// <summary>
        ///     Check if the dxt is still within the active communication slot
        /// </summary>
        public bool InCommSlot
        {
            get
            {
                // With duration 0 the slot lasts 10 s past the last received frame, e.g. a frame 7
                // s ago keeps it open 3 s more. Otherwise it lasts CommSlotDuration seconds after
                // LastConnect, whatever the traffic. Before any connect it is closed.
                if (connected && LastConnect != DateTime.MinValue)
                {
                    var currentTime = DateTime.Now;

                    // Inifite comm slot
                    if (CommSlotDuration == INIFITE_SLOT_DURATION)
                    {
                        var secondsToTimeOut = (currentTime - LastCommunication).TotalSeconds;

                        // a infinite comm slot is still valid unitl the timeout occures
                        if (secondsToTimeOut < INFINITE_ROLLING_TIMEOUT_IN_SECONDS)
                            return true;
                    }
                    // refere to normal scan specification
                    else
                    {
                        var secondsToTimeOut = (currentTime - LastConnect).TotalSeconds;
                        if (secondsToTimeOut < CommSlotDuration)
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        ///     Instantiate Dxt object
        /// </summary>
        /// <param name="gateway">Gateway to which this device is currently connected</param>
        /// <param name="mac">MAC address of this device</param>
        public Dxt(DiverGate gateway, string mac)
        {
            // check gatway
            if (gateway == null)
                throw new ArgumentException("", "Gateway");

            // check mac address
            if (string.IsNullOrEmpty(mac))
                throw new ArgumentException("", "Mac");

            // store values
            Gateway = gateway;
            Mac = mac;

            Loggers = new List<DataLogger>();
        }

        /// <summary>
        ///     Connect to the Dxt through its gateway
        /// </summary>
        /// <param name="slotDuration">0x00 for infinite slot, to close manually use 0x02, 0x04, 0x08 or 0x12 seconds</param>
        public void Connect(byte slotDuration = 0x00)
        {
            // check if we didn't connect to another device
            if ((Gateway.LastConnectedDxt != null) && (Gateway.LastConnectedDxt != this))
                Gateway.LastConnectedDxt.Disconnect();

            // Returns at once while the slot is still open, so Connect may be called before every
            // exchange.
            if (Connected)
                // dxt is connected already
                return;

            // create the UART frame
            var connectionEstablishment = new UARTFrame(UartFrameType.StartCommunication, Mac, new byte[] { slotDuration });
            // Serialized once and resent unchanged on each of up to MAX_RETRIES attempts. A rescan
            // happens only when one is due and no slot is active, and a MAC missing from the scan
            // throws instead of retrying.
            var serializedConnectionEstablishment = connectionEstablishment.Serialize();

            // start connection request proces
            for (int iteration = 0; iteration < MAX_RETRIES; iteration++)
            {
                // make sure we are into a valid scan slot
                if ((Gateway.ScanRequired) && (!InCommSlot))
                    Gateway.ScanForDxts();

                // after rescanFrequency or no attempt to reacquire communciation to device
                // the device has to be within the scanned dxt pool to proceed
                if (!Gateway.ScannedDxts.Contains(Mac))
                    throw new Exception(string.Format("Gateway did not find Dxt {0} in scan", Mac));

                // make sure the gateway is in the correct mode
                if (Gateway.Mode != DiverGateMode.Data)
                    Gateway.SetMode(DiverGateMode.Data);

                LogInfo("Connecting");

                Gateway.Write(serializedConnectionEstablishment);

                // wait for connection
                var responce = Gateway.ReadDataModeResponse();
                // Success needs a StartCommunication frame that echoes this MAC. A null reply,
                // meaning a timeout, lets the loop try again.
                if ((responce != null) && (responce.FrameType == UartFrameType.StartCommunication) && (responce.MacAddress == Mac))
                {
                    // connection is validated
                    this.CommSlotDuration = slotDuration;
                    LastConnect = DateTime.Now;
                    LastCommunication = DateTime.Now;

                    connected = true;
                    // Recording this Dxt on the gateway lets Disconnect and the next Connect to
                    // another device release it first.
                    Gateway.LastConnectedDxt = this;

                    LogInfo("Connected");

                    break;
                }
                else if (responce != null)
                {
                    Gateway.LogWarning(String.Format("A different response return from connecting: {0} {1}", Mac, responce.MacAddress));
                    // Any other non-null reply aborts at once without further attempts.
                    throw new Exception(String.Format("response include mac {0}", responce.MacAddress));
                }
            }

            // unsuccesful connect after retries
            if (!Connected)
                throw new Exception(string.Format("Unable to connect to dxt {0}", Mac));
        }

        /// <summary>
        ///     Disconnect the Dxt from its gateway
        /// </summary>
        public void Disconnect()
        {
            if (Connected)
            {
                // The disconnect frame is sent only in data mode; in command mode only the local
                // state is cleared.
                if (Gateway.Mode == DiverGateMode.Data)
                {
                    // send the UART disconnect and let the gateway handle the 
                    // connection timeouts itself
                    UARTFrame disconnectionRequest = new UARTFrame(UartFrameType.DisconnectDevice, this.Mac);
                    Gateway.Write(disconnectionRequest.Serialize());
                }

                LogInfo("Disconnected");
            }

            // Cleared even when the slot had already expired, so the gateway stops pointing at
            // this device.
            if (this == Gateway.LastConnectedDxt)
                Gateway.LastConnectedDxt = null;

            connected = false;
        }

        /// <summary>
        ///     Send data to the connected Dxt
        /// </summary>
        /// <param name="frame">Dxt Communication frame</param>
        /// <returns>Frame return from the Dxt, may be null</returns>
        public DxtFrame Send(DxtFrame frame)
        {
            // Dxt send UART frames, so use this
            var uart = new UARTFrame(UartFrameType.Data, this.Mac, frame.Serialize());

            // Reconnecting may rescan and switch modes. The UART frame is built before this, so a
            // serialization failure happens before any traffic.
            if (!Connected)
                Connect();

            if (Gateway.Mode != DiverGateMode.Data)
                Gateway.SetMode(DiverGateMode.Data);

            var serializedUart = uart.Serialize();

            // Write empties the gateway's receive buffer, so only replies that arrive after this
            // send are parsed.
            Gateway.Write(serializedUart);

            return ReadDxtFrame();
        }

        public DxtFrame ReadDxtFrame()
        {
            // Frames of the wrong type or the wrong MAC are logged and skipped, each using one of
            // MAX_RETRIES attempts. A timeout or a payload that cannot be deserialized ends the
            // call with null.
            for (int iteration = 0; iteration < MAX_RETRIES; iteration++)
            {
                if (!Connected)
                    Connect();

                if (Gateway.Mode != DiverGateMode.Data)
                    Gateway.SetMode(DiverGateMode.Data);

                var responce = Gateway.ReadDataModeResponse();

                if (responce == null)
                    break;

                // Any received frame, even one skipped below, refreshes the rolling infinite slot.
                LastCommunication = DateTime.Now;

                if (responce.FrameType != UartFrameType.Data)
                    LogWarning(string.Format("Invalid frametype {0}", responce.FrameType));
                else if (responce.MacAddress != this.Mac)
                    LogWarning(string.Format("Invalid mac address {0}", responce.MacAddress));
                else
                {
                    DxtFrame frame = null;

                    try
                    {
                        frame = new DxtFrame(responce.Payload);
                    }
                    catch (Exception ex)
                    {
                        LogWarning("Error in deserializing dxt frame", ex);
                        break;
                    }

                    return frame;
                }
            }

            return null;
        }

        private void LogInfo(string message)
        {
            // Prefixes each line with the gateway serial number and this MAC so the log can be
            // grouped per device.
            log.Info(string.Format("[{0}][{1}] : {2}", Gateway.SerialNumber, this.Mac, message));
        }

        private void LogWarning(string message, Exception e = null)
        {
            log.Warn(string.Format("[{0}][{1}] : {2}", Gateway.SerialNumber, this.Mac, message), e);
        }

        private void LogError(string message, Exception e = null)
        {
            log.Error(string.Format("[{0}][{1}] : {2}", Gateway.SerialNumber, this.Mac, message), e);
        }
    }
}
