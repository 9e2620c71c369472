/*
 * Wraps an already open IConnection to a radio gateway and drives it between command mode and data
 * mode. The constructor forces command mode with a guarded escape frame, then reads the serial
 * number and the session settings, and each step runs only if the one before it succeeded. Every
 * Write pauses first and empties the shared receiveBuffer. ReadCommandModeResponse and
 * ReadDataModeResponse then fill that buffer and cut complete replies out of it. Dxt objects call
 * back into Write, ReadDataModeResponse, SetMode and ScanForDxts. Disconnect releases the
 * connected Dxt before sending deep sleep with retries and closing the link.
 */
using log4net;
using ALTALIX.Diver.Communication;
using ALTALIX.Diver.Communication.GateSMessages;
using ALTALIX.Diver.Interfaces;
using ALTALIX.Diver.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Collections.ObjectModel;

namespace ALTALIX.Diver.Devices
{
    /// <summary>
    ///     Provides access to a Diver Gate
    /// </summary>
    public class DiverGate : IDisposable
    {
        //
        // Class static members
        //
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Logging is on only when this holds a directory path equal to its own full path. Every
        /// byte that any gateway instance writes or reads is then appended as hex under a
        /// year-month subfolder. Null or a relative path leaves logging off.
        /// </summary>
        public static string CommunicationLogDirectory = null;

        // Constants
        private const int DEEP_SLEEP_RETRIES = 5;
        /// <summary>
        /// Sent as its bytes in two ways: on its own by SetMode to leave data mode, and wrapped
        /// between the boot guard bytes by ForceIntoCommandMode.
        /// </summary>
        private const string DATA_MODE_ESCAPE_SEQUENCE = "+++";
        private const int BUFFER_SIZE = 512;
        /// <summary>
        /// Used by Read and ReadDataModeResponse only when no connection object exists; otherwise
        /// the connection's own default timeout is taken.
        /// </summary>
        private const int DEFAULT_RECEIVE_TIMEOUT_IN_SECONDS = 30;
        /// <summary>
        /// DetermineSRSettings assigns these two values before running GetSRParameters, and they
        /// remain in place if that command does not succeed.
        /// </summary>
        private const int DEFAULT_SCAN_TIMEOUT_IN_SECONDS = 120;
        private const int DEFAULT_SCAN_DURATION_IN_SECONDS = 29;
        /// <summary>
        /// Milliseconds that Write sleeps before every send, so each write costs at least 80 ms.
        /// </summary>
        private const int DIVERGATE_SEND_DELAY = 80;

        /// <summary>
        /// Bytes that were read but not yet consumed as a frame, shared by both framed readers.
        /// Every Write empties it, so a reply must be read after the write that caused it, and
        /// leftovers from an earlier exchange are dropped.
        /// </summary>
        private List<byte> receiveBuffer = new List<byte>();
        /// <summary>
        /// MAC strings from the most recent scan, kept free of duplicates. The list is cleared at
        /// the start of every scan, even one that then fails.
        /// </summary>
        private List<string> scannedDxts = new List<string>();
        private IConnection connection;
        private bool disposed;
        /// <summary>
        /// Both values are fixed when the object is constructed, so one instance writes all its
        /// traffic to a single file in the month folder of its creation, even if it lives past the
        /// end of that month.
        /// </summary>
        private readonly string communicationMonthDirectoryName = DateTime.Now.ToString("yyyy-MM");
        private readonly string communicationFilename = string.Format("Communication_{0}.log", DateTime.Now.ToString("dd HHmmss fffff"));

        //
        // Properties
        //

        /// <summary>
        ///     The mode the gateway is in (Command or Data)
        /// </summary>
        public DiverGateMode Mode { get; private set; }

        /// <summary>
        ///     If identification was succesful
        /// </summary>
        public bool Identified
        {
            get
            {
                // True only after ForceIntoCommandMode and Identify both succeeded. Initialize
                // stops at the first step that fails, which leaves this false.
                return Mode != DiverGateMode.Unkown && !string.IsNullOrEmpty(SerialNumber);
            }
        }

        /// <summary>
        ///     The serial number of this Gateway
        /// </summary>
        public string SerialNumber { get; private set; }

        /// <summary>
        ///     The SecurePoint Radio Transmitter session duration (SR command 'P1')
        /// </summary>
        public byte? CommSessionDuration { get; internal set; }

        /// <summary>
        ///     The SecurePoint Radio Transmitter scan/wakeup session timeout (SR command 'S2')
        /// </summary>
        public byte? WakeupSessionDuration { get; internal set; }
        
        /// <summary>
        ///     The timestamp of the last scan
        /// </summary>
        public DateTime? LastScan { get; private set; }

        /// <summary>
        ///     The Dxt that is recently connected to
        /// </summary>
        public Dxt LastConnectedDxt { get; internal set; }

        /// <summary>
        ///     If a scan is required
        /// </summary>
        public bool ScanRequired
        {
            get
            {
                // With no successful scan yet, a scan is always required. After one, it is
                // required again once the elapsed seconds reach CommSessionDuration, e.g. with 120
                // a scan taken 119 s ago is still valid but one taken 120 s ago is not. If
                // CommSessionDuration is null the lifted comparison yields false.
                if (LastScan.HasValue)
                    return (DateTime.Now - LastScan.Value).TotalSeconds >= CommSessionDuration;
                else
                    return true;
            }
        }

        /// <summary>
        ///     List of available Dxt mac addresses after scanning
        /// </summary>
        public ReadOnlyCollection<string> ScannedDxts
        {
            get
            {
                // Returns a read-only view over the live list, so a later scan changes what
                // callers already hold.
                return scannedDxts.AsReadOnly();
            }
        }

        /// <summary>
        ///     Connection status to the device
        /// </summary>
        public bool IsConnected { get { return ((connection != null) && (connection.IsOpen)); } }

        /// <summary>
        ///     Get the default timeout in seconds of the connection to the gateway
        /// </summary>
        public int? DefaultTimeoutInSeconds
        {
            get
            {
                if (connection != null)
                    return connection.DefaultTimeoutInSeconds;
                else
                    return null;
            }
        }

        /// <summary>
        ///     Create diver gate object
        /// </summary>
        /// <param name="connection">Connection object</param>
        public DiverGate(IConnection connection)
        {
            // check new connection
            if (connection == null)
                throw new ArgumentNullException("Connection");

            // Initialize talks to the gateway at once, so a closed connection is rejected before
            // any state is set.
            if (!connection.IsOpen)
                throw new ArgumentException("The connection is not connected");

            // use the connection object
            this.connection = connection;

            // Runs the handshake inside the constructor. Identify and DetermineSRSettings catch
            // their own errors, so callers inspect Identified rather than catching exceptions.
            Initialize();
        }

        private void Initialize()
        {
            // force gateway to enter command mode
            ForceIntoCommandMode();

            // Without a confirmed command mode no command reply can be read, because
            // ReadCommandModeResponse returns null in any other mode.
            if (Mode == DiverGateMode.Unkown)
                return;

            // identify the gateway
            Identify();

            // The SR settings are queried only once a serial number was obtained; otherwise both
            // durations stay null.
            if (string.IsNullOrEmpty(this.SerialNumber))
                return;

            DetermineSRSettings();

        }

        ~DiverGate()
        {
            // Passes false, so the finalizer never disposes the connection and only marks the
            // object as disposed.
            Dispose(false);
        }

        /// <summary>
        /// Set gateway in command mode
        /// Sends escape sequence to enter command mode
        /// (don't use 'ESCAPE' command to enter Command mode! Will result in flush of the DFIFO)
        /// </summary>
        private void ForceIntoCommandMode()
        {
            log.Info(string.Format("[{0}] : Force into command mode", connection.EndPoint));

            // only needed while the mode is still unknown
            if (Mode == DiverGateMode.Unkown)
            {
                // This byte sequence causes the gateways to go into command mode, don't change this byte sequence
                byte StartOfBootGuard = 0xAB;
                byte EndOfBootGuard = 0xCD;
                byte CommandResponse = 0x02;
                // The frame is the start guard, then the escape sequence bytes from
                // EndianBitConverter, then the end guard. The same frame may be sent a second time
                // below.
                var temp = new List<byte>();
                temp.Add(StartOfBootGuard);
                temp.AddRange(EndianBitConverter.Big.GetBytes(DATA_MODE_ESCAPE_SEQUENCE));
                temp.Add(EndOfBootGuard);

                var commandModeEscapeSequence = temp.ToArray();

                // Send escape sequence
                Write(commandModeEscapeSequence);

                // did we got respond the gateway was already in command mode
                byte[] response = Read();
                // Any reply to the first send ends the attempt. Only a reply of at least 5 bytes
                // that carries the guard bytes and the command response marker sets Command mode;
                // any other reply is logged and Mode stays unknown.
                if (response != null)
                {
                    // Checks the guard bytes at positions 0 and 4 and the response marker at
                    // position 3, matching the layout described in ReadCommandModeResponse.
                    if (response.Length >= 5)
                        if ((response[0] == StartOfBootGuard) &&
                            (response[4] == EndOfBootGuard) &&
                            (response[3] == CommandResponse))
                        {
                            // diver gate is now in command mode
                            Mode = DiverGateMode.Command;

                            log.Info(string.Format("[{0}] : Was in \"Command\" mode", connection.EndPoint));
                            return;
                        }

                    log.Info(string.Format("[{0}] : Unkown response:{1}", connection.EndPoint, string.Join(",", response.Select(b => b.ToString("X2")).ToArray())));
                    return;
                }

                // Silence after the first frame is read as the gateway having been in data mode.
                // The same frame is sent again and its reply decides the mode.
                Write(temp.ToArray());

                response = Read();

                if (response != null && response.Length >= 5)
                {
                    if (response[0] == StartOfBootGuard &&
                        response[4] == EndOfBootGuard &&
                        response[3] == CommandResponse)
                    {
                        // diver gate is now in command mode
                        Mode = DiverGateMode.Command;

                        log.Info(string.Format("[{0}] : Was in \"Data\" mode", connection.EndPoint));
                        return;
                    }
                }

                // Mode stays unknown here, so Initialize skips identification and the SR query.
                log.Info(string.Format("[{0}] : Did not get a confirmation response to confirm it is in command mode now", connection.EndPoint));
            }
        }

        /// <summary>
        ///     Identify the gateway
        /// </summary>
        private void Identify()
        {
            var command = new GetSerialNumber();

            log.Info(string.Format("[{0}] : Identifying the DiverGate", connection.EndPoint));

            try
            {
                command.Execute(this);

                // A status other than success is turned into an exception so the single catch
                // below logs it; SerialNumber then stays unset.
                if (command.ResponseStatus != ResponseStatus.Succes)
                    throw new Exception(string.Format("Failed to retrieve the Diver-Gate serial number: {0}", command.ResponseStatus.ToString()));

                SerialNumber = command.SerialNumber;
                log.Info(string.Format("[{0}] : Was identified as “{1}”", connection.EndPoint, this.SerialNumber));
            }
            catch (Exception ex)
            {
                log.Error(string.Format("[{0}] : Failed to identify", connection.EndPoint), ex);
            }
        }

        private void DetermineSRSettings()
        {
            var command = new GetSRParameters();
            LogInfo("Try to retrieve the SR settings");

            // the gateway defaults, according to the dxt documententation
            this.WakeupSessionDuration = DEFAULT_SCAN_DURATION_IN_SECONDS;
            this.CommSessionDuration = DEFAULT_SCAN_TIMEOUT_IN_SECONDS;

            try
            {
                // Exceptions are discarded. The ResponseStatus check below alone decides whether
                // the retrieval counts as successful.
                command.Execute(this);
            }
            catch { }

            if (command.ResponseStatus == ResponseStatus.Succes)
            {
                LogInfo(string.Format("SR settings retrieved WakupSessionDuration {0} & CommSessionDuration {1}", WakeupSessionDuration, CommSessionDuration));
                return;
            }
            else
            {
                LogWarning(string.Format("Failed to determin the SR setting, using the default WakupSessionDuration {0} & CommSessionDuration {1}", WakeupSessionDuration, CommSessionDuration));
                return;
            }
        }

        /// <summary>
        ///     Write bytes to the gateway
        /// </summary>
        /// <param name="data">Data to send to the gateway</param>
        public void Write(byte[] data)
        {
            // Unlike Read, which returns null on a closed connection, a write to a closed
            // connection throws.
            if (!connection.IsOpen)
                throw new IOException("The connection is not opened anymore");

            // sleep a little bit before writing to the gate
            // we experiance that the gate sometime loses the data when we don't do this
            Thread.Sleep(DIVERGATE_SEND_DELAY);

            // write the data to the gate
            connection.Write(data, 0, data.Length);
            
            // clear receive buffer
            receiveBuffer.Clear();

            // A failure while logging is caught inside LogCommunication, so it never interrupts a
            // send that has already happened.
            LogCommunication(data, false);
        }

        /// <summary>
        ///     Read blocking from the gateway device under commandmode and dataMode
        /// </summary>
        /// <param name="timeoutInSeconds">Time to wait for data</param>
        public byte[] Read(int? timeoutInSeconds = null)
        {
            // check for live connection, otherwise quit
            if (!connection.IsOpen)
                return null;

            // define default timeout
            if (!timeoutInSeconds.HasValue)
            {
                if (connection != null)
                    timeoutInSeconds = connection.DefaultTimeoutInSeconds;
                else
                    timeoutInSeconds = DEFAULT_RECEIVE_TIMEOUT_IN_SECONDS;
            }

            // wait
            DateTime start = DateTime.Now;
            // Busy-polls DataAvailable without sleeping until the timeout runs out, e.g. up to 30
            // s when the connection default is 30. The first chunk that arrives is returned whole,
            // so a reply split across reads comes back as only its first part.
            while ((DateTime.Now - start).TotalSeconds <= timeoutInSeconds)
            {
                if (!IsConnected)
                    return null;

                // check for data
                if (connection.DataAvailable)
                {
                    byte[] byteArray = new byte[BUFFER_SIZE];
                    // At most BUFFER_SIZE (512) bytes are taken per call. Read bypasses
                    // receiveBuffer, so the framed readers never see these bytes.
                    int received = connection.Read(byteArray, 0, byteArray.Length);

                    // A read of zero bytes despite DataAvailable stops waiting and returns null.
                    if (received > 0)
                    {
                        // trim array
                        byte[] response = new byte[received];
                        System.Buffer.BlockCopy(byteArray, 0, response, 0, response.Length);

                        LogCommunication(response, true);
                        return response;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // no response
            return null;
        }

        /// <summary>
        /// Read gateway response during CommandMode. Will block Blocking and return when complete response is available or timeout
        /// </summary>
        /// <param name="timeoutInSeconds">Time to wait for the complete response</param>
        /// <returns></returns>
        public byte[] ReadCommandModeResponse(int? timeoutInSeconds = null)
        {
            // check for command mode
            if (Mode != DiverGateMode.Command)
                return null;

            // response structure
            // byte[0]      :   Start of boot guard
            // byte[1]      :   0xF0 if valid command OR 0xE0 if invalid command
            // byte[2]      :   Response status 0x00: succes; 0x01: failure
            // byte[3]      :   Command
            // byte[4]      :   End of boot guard

            // did we gather the responds before
            while (true)
            {
                // was there any response
                // scan respond for start bytes
                int startSequence = receiveBuffer.IndexOf((byte)0xAB);

                // is there start sequence and is offset not 0 then trim the messages
                if (startSequence > 0)
                {
                    // remove all bytes to prepare for new message
                    receiveBuffer.RemoveRange(0, startSequence);

                    // receal new start position
                    startSequence = receiveBuffer.IndexOf((byte)0xAB);
                }

                // scan respond for end bytes
                var endSequence = receiveBuffer.IndexOf((byte)0xCD);

                // the valid response must have the begin and the end flags
                if ((startSequence != -1) && (endSequence != -1))
                {
                    // engough bytes in buffer, extract respond
                    var response = new byte[(endSequence - startSequence) + 1];
                    // The buffer was trimmed so the start guard sits at index 0, which lets the
                    // frame be copied from the front. The frame runs through the first end guard
                    // after it, e.g. AB F0 00 05 CD AB yields 5 bytes and leaves AB for the next
                    // call. Any 0xCD byte ends the frame, whatever its position.
                    receiveBuffer.CopyTo(0, response, 0, response.Length);
                    receiveBuffer.RemoveRange(0, response.Length);

                    return response;
                }

                // check for live connection, otherwise quit
                if (!connection.IsOpen)
                {
                    // return the full buffer
                    var response = receiveBuffer.ToArray();
                    // Once the connection has closed, whatever is buffered is handed back, whether
                    // a partial frame or an empty array, and the buffer is emptied.
                    receiveBuffer.Clear();

                    return response;
                }

                // read bytes from the gateway
                var buffer = new byte[BUFFER_SIZE];
                int receivedBytes = -1;

                // With a timeout the connection's timed Read overload is used. Without one the
                // plain overload is used, and how long it waits is decided by the connection.
                if (timeoutInSeconds.HasValue)
                    receivedBytes = connection.Read(buffer, 0, buffer.Length, timeoutInSeconds.Value);
                else
                    receivedBytes = connection.Read(buffer, 0, buffer.Length);

                // A read of zero or fewer bytes returns null. The partial bytes stay in
                // receiveBuffer until the next Write clears them.
                if (receivedBytes > 0)
                {
                    // trim buffer
                    byte[] answer = new byte[receivedBytes];
                    System.Buffer.BlockCopy(buffer, 0, answer, 0, answer.Length);

                    // Each chunk is logged as it arrives, before any framing is done.
                    LogCommunication(answer, true);

                    // store response in buffer
                    receiveBuffer.AddRange(answer);
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Read response from divergate during data mode (Blocking)
        /// </summary>
        /// <param name="timeoutInSeconds">amount in seconds before timeout</param>
        public UARTFrame ReadDataModeResponse(int? timeoutInSeconds = null, bool checkForTelitMac = true)
        {
            // Returned as is on every early exit, so a caller that is not connected or not in data
            // mode gets null.
            UARTFrame uartFrame = null;

            // check for live connection, otherwise quit
            if (!IsConnected)
                return uartFrame;

            // set default timeout
            if (!timeoutInSeconds.HasValue)
            {
                if (connection != null)
                    timeoutInSeconds = connection.DefaultTimeoutInSeconds;
                else
                    timeoutInSeconds = DEFAULT_RECEIVE_TIMEOUT_IN_SECONDS;
            }

            /*
                UART Frame structure :
                    
                    data[0] -> Frame type
                    data[1] -> Mac Address [0]
                    data[2] -> Mac Address [1]
                    data[3] -> Mac Address [2]
                    data[...] -> data
                    data[last-1] -> UartFrameTrailer : 0x3F
                    data[last] -> CRC FrameType       
             */

            // check for valid divergate mode
            if (Mode == DiverGateMode.Data)
            {
                DateTime startTime = DateTime.Now;
                // Polls every 100 ms until a frame is complete or the timeout runs out. Unconsumed
                // bytes stay in receiveBuffer between calls as long as no Write happens in
                // between.
                while ((DateTime.Now - startTime).TotalSeconds <= timeoutInSeconds)
                {
                    if (!IsConnected)
                        return uartFrame;

                    if (connection.DataAvailable)
                    {
                        // read responsedata from device
                        byte[] byteArray = new byte[BUFFER_SIZE];
                        // Reads at most 512 bytes per chunk; a read of zero bytes ends the polling
                        // loop.
                        int byteRead = connection.Read(byteArray, 0, byteArray.Length);

                        if (byteRead > 0)
                        {
                            // remove garbage from the stream
                            // trim array to the correct length
                            byte[] response = new byte[byteRead];
                            System.Buffer.BlockCopy(byteArray, 0, response, 0, response.Length);

                            LogCommunication(response, true);
                            // Chunks accumulate here. The loop that follows drops leading bytes
                            // until the first byte is a defined UartFrameType and, when
                            // checkForTelitMac is set, bytes 1 to 3 equal a fixed three-byte
                            // prefix. It stops at a match or once 5 or fewer bytes remain, so
                            // noise before a frame is skipped.
                            receiveBuffer.AddRange(response);
                        }
                        else
                            break;
                    }

                    // fufill the minimal buffer size for parsing UartFrames
                    while (receiveBuffer.Count > 5)
                    {
                        // determin frame type when possible
                        var frametype = (UartFrameType)Enum.ToObject(typeof(UartFrameType), receiveBuffer[0]);

                        // validate frame type value, fwd at buffer if needed
                        if (Enum.IsDefined(typeof(UartFrameType), frametype) &&
                            (checkForTelitMac ? receiveBuffer[1] == 0x00 && receiveBuffer[2] == 0x15 && receiveBuffer[3] == 0x4F : true))
                            break;
                        else
                            receiveBuffer.RemoveAt(0);
                    }

                    // determin the amount of bytes iwthin the receive buffer
                    uint? rawBytesRequired = null;

                    // Ten bytes is the smallest buffer handed to the UARTFrame parser. Parsing
                    // always starts at index 0, which the resync loop has aligned to a candidate
                    // frame start.
                    if (receiveBuffer.Count >= 10)
                    {
                        // try to parse the frame
                        try
                        {
                            // determin rawBytesRequired as close as possible to the solution
                            uartFrame = new UARTFrame(receiveBuffer.ToArray());
                        }
                        catch (Exception ex)
                        {
                            // A parse failure ends the polling loop. The first byte is dropped
                            // so the next call resyncs, and the method returns without waiting
                            // any longer.
                            LogError("Error in creating the uart frame", ex);
                            receiveBuffer.RemoveAt(0);
                            break;
                        }

                        // we like to know if we received all the bytes need for this Uart frame type
                        if (uartFrame.FrameType == UartFrameType.Data)
                        {
                            DxtFrame dxtFrame = null;

                            // While the payload is still partial the DxtFrame may fail to
                            // deserialize. The size then stays unknown and the loop simply waits
                            // for more bytes.
                            try { dxtFrame = new DxtFrame(uartFrame.Payload); }
                            catch { }

                            // Size is 9 header bytes plus the DxtFrame length plus trailer and
                            // CRC, e.g. a length of 20 needs 31 buffered bytes before the frame is
                            // taken.
                            if (dxtFrame != null)
                            {
                                // frame header + cargo + uartFrameTrailer + CRC
                                rawBytesRequired = (uint)(9 + dxtFrame.Length + 2);
                            }

                            // else
                            // rawBytesRequired is not right yet,
                            // wait until a DXTFrame is successfully deserialirized
                        }
                        else if ((uartFrame.FrameType == UartFrameType.DxtIdentification) || (uartFrame.FrameType == UartFrameType.StartCommunication))
                        {
                            // mac address + stops trailer
                            rawBytesRequired = 11;
                        }
                        else if (uartFrame.FrameType == UartFrameType.HayesResponse)
                        {
                            // A Hayes response carries no length, so everything that is currently
                            // buffered is taken as its frame.
                            rawBytesRequired = (uint)receiveBuffer.Count;
                        }
                        else
                            throw new NotSupportedException();
                    }
                    // else
                    // expect more bytes into the receive buffer
                    // determines di rawBytesRequired

                    if ((rawBytesRequired != null) && (receiveBuffer.Count >= rawBytesRequired))
                    {
                        var frametype = (UartFrameType)Enum.ToObject(typeof(UartFrameType), receiveBuffer[(int)rawBytesRequired - 1]);
                        var validFrameType = Enum.IsDefined(typeof(UartFrameType), frametype);

                        // recevied enough bytes to form the command
                        receiveBuffer.RemoveRange(0, (int)rawBytesRequired);

                        // Only this frame's bytes were removed, so a following frame that already
                        // arrived is kept for the next call.
                        break;
                    }

                    // receive more bytes
                    uartFrame = null;
                    Thread.Sleep(100);
                }
            }

            // When Mode is not Data the polling is skipped entirely and null is returned.
            return uartFrame;
        }

        /// <summary>
        ///     Disconnect from the gateway
        /// </summary>
        /// <param name="goIntoDeepSleep">Enter deep sleep</param>
        public void Disconnect(bool goIntoDeepSleep = true)
        {
            // With the link already lost nothing can be sent, so neither the Dxt nor the gateway
            // is told, and nothing is closed.
            if (!IsConnected)
            {
                if (goIntoDeepSleep)
                    LogWarning("Sending Deep Sleep could not be completed because the connection was already lost");

                return;
            }

            if (goIntoDeepSleep)
            {
                try
                {
                    // LastConnectedDxt.Disconnect sends its disconnect frame only while data mode
                    // is still active, so it has to run before SetMode switches to command mode.
                    LogInfo("Disconnecting");

                    // disconnect the Dxt if known
                    if (LastConnectedDxt != null)
                        LastConnectedDxt.Disconnect();

                    // set the gateway to commandmode
                    SetMode(DiverGateMode.Command);

                    // enter deep sleep
                    for (int retry = 0; retry < DEEP_SLEEP_RETRIES; retry++)
                    {
                        // Up to DEEP_SLEEP_RETRIES (5) attempts, spaced 1 s apart. The loop stops
                        // at the first success or as soon as the link drops.
                        if (!IsConnected)
                        {
                            LogInfo("No need to send Deep Sleep since the connection was already lost");
                            break;
                        }

                        LogInfo("Sending Deep Sleep Command");

                        var command = new DeepSleep();
                        try
                        {
                            command.Execute(this);
                        }
                        catch (Exception ex)
                        {
                            // A thrown exception is treated like an unsuccessful status, and the
                            // retry loop continues.
                            LogError("Error in sending the deep sleep command", ex);
                        }

                        if (command.ResponseStatus == ResponseStatus.Succes)
                        {
                            LogInfo("Sended Deep Sleep Command");
                            break;
                        }
                        else
                            LogWarning("Sending Deep Sleep Command was unsuccesfull");

                        System.Threading.Thread.Sleep(1000);
                    }

                    LogInfo("Disconnected");
                }
                catch (Exception ex)
                {
                    // Any failure, e.g. SetMode throwing because Mode is unknown, is logged, and
                    // the connection is still closed below.
                    LogError("Error during disconnecting", ex);
                }
            }

            // Closing happens whether or not deep sleep succeeded. The connection object itself is
            // disposed only by Dispose.
            if (IsConnected)
                connection.Close();
        }

        /// <summary>
        ///     Set the gateway mode
        /// </summary>
        /// <param name="mode">The mode to set for use</param>
        public void SetMode(DiverGateMode mode)
        {
            // assert called to comply to requirement
            if (!IsConnected)
                throw new InvalidOperationException("Can't set the mode since the connection is disconnected");

            // The gateway's real mode is only known after ForceIntoCommandMode succeeded, so no
            // switch is attempted from or to an unknown mode.
            if (mode == DiverGateMode.Unkown)
                throw new Exception("Cannot set the mode to unkown");

            if (Mode == DiverGateMode.Unkown)
                throw new Exception("Current mode is unkown");

            // Returns at once when the gateway is already in the requested mode, so callers may
            // call this before every send.
            if (Mode == mode)
                return;

            var currentMode = this.Mode;
            LogInfo(string.Format("Changing from \"{0}\" to \"{1}\" mode", currentMode.ToString(), mode.ToString()));
            
            // change the mode

            // current mode is data and we want to be in command
            if (mode == DiverGateMode.Command)
            {
                // The escape sequence is sent without guard bytes and no reply is read. After the
                // 1 s pause Mode is set to Command without any confirmation.
                Write(EndianBitConverter.Big.GetBytes(DATA_MODE_ESCAPE_SEQUENCE));
                System.Threading.Thread.Sleep(1000);

                // update the mode
                this.Mode = DiverGateMode.Command;

                LogInfo(string.Format("Changed from \"{0}\" to \"{1}\" mode", currentMode.ToString(), this.Mode.ToString()));
            
            // current mode is command and we want to be in data
            }
            else if (mode == DiverGateMode.Data)
            {
                var command = new SetDataMode();
                // Runs while the gateway is still in command mode. If the status is not success
                // Mode stays Command and the exception below is thrown.
                command.Execute(this);

                // The Diver Gate sends a hayes response “@@@\x0d”. 
                System.Threading.Thread.Sleep(1000);

                if (command.ResponseStatus == ResponseStatus.Succes)
                {
                    // update the mode
                    this.Mode = DiverGateMode.Data;

                    LogInfo(string.Format("Changed from \"{0}\" to \"{1}\" mode", currentMode.ToString(), this.Mode.ToString()));
                }
                else
                    throw new Exception("Failed to switch GateS Mode");
            }
        }

        /// <summary>
        ///     Scan for available Dxt's in range
        /// </summary>
        public void ScanForDxts()
        {
            // only available in command mode
            if (!IsConnected)
                throw new InvalidOperationException("The scan cannot be completed since the connection is disconnected");

            // Callers must check ScanRequired first, because scanning again before
            // CommSessionDuration seconds have passed since the last successful scan throws.
            if (!ScanRequired)
                throw new Exception("No scan is required at this time");

            // The scan command is answered only in command mode, so a gateway left in data mode is
            // switched first.
            if (Mode != DiverGateMode.Command)
                SetMode(DiverGateMode.Command);

            LogInfo("Scanning for Dxt's");

            var command = new ScanForDXT();

            // clear the scanned list
            scannedDxts.Clear();

            // Execution errors are logged rather than rethrown, and the outcome is decided by
            // ResponseStatus below.
            try
            {
                // execute commend
                command.Execute(this);
            }
            catch (Exception ex)
            {
                LogError("Error during scanning of dxts", ex);
            }
            
            // LastScan is set only on success, so ScanRequired stays true after a failed scan and
            // the next Connect tries again.
            if(command.ResponseStatus == ResponseStatus.Succes)
            {
                // save timestamp
                LastScan = DateTime.Now;

                // MACs reported more than once in a scan are stored only once.
                if (command.DXTs.Count == 0)
                    LogInfo("No Dxt's found during scan");
                else
                    // store the results in the scannedDxts list
                    command.DXTs.ForEach(mac => {

                        // log find
                        LogInfo(string.Format("Found DXT {0} during scanning", mac));

                        // store mac in found list
                        if (!scannedDxts.Contains(mac))
                            scannedDxts.Add(mac);
                    });
            }
            else
            {
                LogWarning("Failed to scan for DXTs");
                throw new Exception(string.Format("The command to scan for DXTs returned {0}", command.ResponseStatus.ToString()));
            }
            
        }

        /// <summary>
        ///     Prefix string to be added to each log
        /// </summary>
        public string LogPrefix {
            get
            {
                // Before identification SerialNumber is unset and the second bracket pair stays
                // empty.
                return string.Format("[{0}][{1}]", connection.EndPoint, SerialNumber);
            }
        }

        /// <summary>
        ///     Log communication with the gateway to specific log
        /// </summary>
        private void LogCommunication(byte[] data, bool received)
        {
            // Everything runs inside the try, so a failure such as an unwritable directory
            // produces only a warning and never interrupts traffic.
            try
            {
                // check is configured to write communication log
                if (CommunicationLogDirectory == null || Path.GetFullPath(CommunicationLogDirectory) != CommunicationLogDirectory)
                    return;

                // bouw tranceive log file
                var monthDirectory = System.IO.Path.Combine(CommunicationLogDirectory, communicationMonthDirectoryName);

                // create the directory structure
                if (!System.IO.Directory.Exists(monthDirectory))
                    System.IO.Directory.CreateDirectory(monthDirectory);

                // The folder name comes from the creation month and the file name from the
                // creation day and time down to fractions of a second, so separate instances
                // normally get separate files.
                var filename = System.IO.Path.Combine(monthDirectory, communicationFilename);

                // The file is opened in append mode and closed again on each call, so every Write
                // or Read adds one block even if the process stops abruptly.
                using (var stream = System.IO.File.Open(filename, System.IO.FileMode.Append, System.IO.FileAccess.Write))
                using (var writer = new System.IO.StreamWriter(stream))
                {
                    // Each block starts with a line that holds the direction marker and a
                    // timestamp.
                    writer.WriteLine(string.Format((received ? "[IN]  {0}" : "[OUT] {0}"), DateTime.Now.ToString("HH:mm:ss:fff dd-MM-yyyy")));

                    // Bytes are written as 0xNN, 16 per line, e.g. 20 bytes give one line of 16
                    // and one of 4. An empty line then separates the blocks.
                    for (int index = 0; index < data.Length; index++)
                    {
                        // create new line each 16th byte
                        if ((index != 0) && ((index % 16) == 0))
                            writer.WriteLine();

                        writer.Write(string.Format("0x{0}, ", data[index].ToString("X2")));
                    }

                    writer.WriteLine();
                    writer.WriteLine();
                }
            }
            catch (Exception ex)
            {
                LogWarning(string.Format("Unabole to log the communication: `{0}`", ex.Message));
            }
        }

        /// <summary>
        ///     Log a message to the log file for this Diver Gate
        /// </summary>
        /// <param name="message">Message to add to lof file</param>
        public void LogInfo(string message)
        {
            log.Info(string.Format("{0} : {1}", LogPrefix, message));
        }

        /// <summary>
        ///     Log a message to the log file for this Diver Gate
        /// </summary>
        /// <param name="message">Message to add to lof file</param>
        public void LogWarning(string message)
        {
            log.Warn(string.Format("{0} : {1}", LogPrefix, message));
        }

        /// <summary>
        ///     Log a message to the log file for this Diver Gate
        /// </summary>
        /// <param name="message">Message to add to lof file</param>
        public void LogError(string message, Exception e)
        {
            log.Error(string.Format("{0} : {1}", LogPrefix, message), e);
        }

        /// <summary>
        ///     Executes disposion of the object
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            // Finalization is suppressed before disposing, so the finalizer never runs after an
            // explicit Dispose.
            Dispose(true);
        }

        /// <summary>
        ///     Provides object disposal
        /// </summary>
        /// <param name="disposing">Denotes whether to perform final resource releases</param>
        protected void Dispose(bool disposing)
        {
            // Repeated calls do nothing once the flag is set.
            if (!disposed)
            {
                // Beginne pending finalizer dispose activities
                if (disposing && connection != null)
                {
                    // dispose of the connection
                    connection.Dispose();
                    // Nulling the reference makes IsConnected false and DefaultTimeoutInSeconds
                    // null from then on.
                    connection = null;
                }

                // Merk resources as disposed
                disposed = true;
            }
        }
    }
}
