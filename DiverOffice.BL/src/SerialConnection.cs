/*
 * Drives one serial port to exchange commands with a Diver logger, either directly or through a
 * Diver-Gate, blocking each exchange until a reply is judged or a timer fires. A caller first sets
 * the device type, reading-unit flags, timeout, logger type and Diver-Gate address through the
 * setters, then calls Connect or ConnectForDataDownload. Those build a fresh SerialPort and hook
 * one of two DataReceived handlers according to the device settings. Each SendAndReceive overload
 * resets the shared read state, wraps and writes the command, and waits on one AutoResetEvent.
 * That event is set by the timeout timer, the port error handler or the data-checking code, and
 * they share m_ReadBuffer, its byte count and the allDataReady flag under lock(this). A failed
 * attempt closes and reopens the port before the command is resent.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace DiverOffice.BL
{
	/// <summary>
	/// Implements ILoggerConnection over System.IO.Ports.SerialPort; an instance holds one port at
	/// a time, and InitSettings disposes the previous port before creating the next one.
	/// </summary>
	public class SerialConnection : ILoggerConnection
	{
		#region Data
		 
		/// <summary>
		/// Logger type number from SetLoggerTypeId; for a direct Diver, WrapAndSendCommand
		/// considers sending a wake-up byte when this is 11 or below, or when the command's second
		/// byte is 0x43.
		/// </summary>
		int loggerTypeId;
		
		private static readonly NLog.Logger nLogger = NLog.LogManager.GetCurrentClassLogger();

        //Number of bytes in response to a command

        private int m_NumBytesInDiverResponse;
		/// <summary>
		/// Length a reply must reach before it is judged; PrepareRead sets it from the caller's
		/// count, or from the expected-pattern length, which is 0 when no pattern is given.
		/// </summary>
		private int m_ExpectedDataLength = 0;

        /// <summary>
        /// Checked first by ThrowException to choose the timeout exception type; PrepareRead resets
        /// it to false before each send.
        /// </summary>
        private bool timeOutRead = false;
        /// <summary>
        /// Cleared by Disconnect, InitSettings and Port_ErrorReceived, and set after a successful
        /// open and by PrepareRead; while false, CheckDiverResponse wakes the waiter without
        /// accepting data, and ThrowException reports a lost connection.
        /// </summary>
        private bool connected = false;
        /// <summary>
        /// Set only by checks that accept the buffer; each waiting receive method reads it after
        /// WaitOne to tell a complete reply from a timeout, a port error or a rejected reply.
        /// </summary>
        private bool allDataReady = false;
        private string errorMessage;

        /// <summary>
        /// Number of valid bytes at the front of m_ReadBuffer; PrepareRead resets it to 0 before
        /// every send, so each reply is appended from offset 0.
        /// </summary>
        private int m_BytesInReadBuffer = 0;

		/// <summary>
		/// Retry limits; SetConnectedDevice copies the smaller Diver-Gate value or the direct-Diver
		/// value into m_NumberOfRetries.
		/// </summary>
		private const int TIMESOFRETRY = 5;
		private const int TIMESOFRETRYDIVERGATE = 2;

		private int m_NumberOfRetries = TIMESOFRETRY;
		/// <summary>
		/// Milliseconds used both as the SerialPort read/write timeout and as the due time of
		/// timerTimeout; the port takes the value present when InitSettings runs, so
		/// SetComportTimeout has to come before Connect.
		/// </summary>
		private int m_ComportTimeout = 0;

        /// <summary>
        /// Created disabled by the constructor; each wait arms it, and its callback sets autoEvent,
        /// so a port that stays silent ends the wait after m_ComportTimeout ms.
        /// </summary>
        System.Threading.Timer timerTimeout;

		/// <summary>
		/// The single event that the receive methods block on; being auto-reset, one Set releases
		/// one waiting call and the event returns to non-signalled.
		/// </summary>
		System.Threading.AutoResetEvent autoEvent = new System.Threading.AutoResetEvent(false);

		private SerialPort port;

		// constant
		
		private TypeOfConnectedDevice m_ConnectedDevice;
		private UsbReadingUnit m_UsbReadingUnit;
		/// <summary>
		/// Address whose first 8 bytes are copied into bytes 1..8 of a wrapped Diver-Gate frame;
		/// CheckDiverResponse searches replies for the whole array to locate the Diver's answer.
		/// </summary>
		private byte[] m_DxtAddress = null;
		/// <summary>
		/// With a Diver-Gate, true wraps each command in a frame addressed to a Diver and routes
		/// replies through Port_DataReadDiver; false writes the bytes to the gate unchanged and
		/// routes replies through Port_DataReadDiverGate.
		/// </summary>
		private bool m_CommunicateToDiver;
        const int ReadBufferSIZE = 2048;
        /// <summary>
        /// Fixed receive buffer; reads are limited to the space left after m_BytesInReadBuffer, so
        /// bytes beyond 2048 are not stored until PrepareRead resets the count.
        /// </summary>
        private readonly byte[] m_ReadBuffer = new byte[ReadBufferSIZE];
		/// <summary>
		/// Offset of the Diver's answer inside m_ReadBuffer: 13 for a Diver-Gate and 0 for a direct
		/// Diver, and CheckDiverResponse recomputes it from the position of the address in each
		/// reply.
		/// </summary>
		private int m_StartOfDiverResponseInReadBuffer = 13;
        /// <summary>
        /// When true, the readbuffer will be flushed for each received data.
        /// </summary>
		private bool m_DiverGateInScanningMode;
        /// <summary>
        /// Serializes writes to the port and the drain in EmptyComport; it is separate from
        /// lock(this), which guards the receive state.
        /// </summary>
        private readonly object lockerOfPortWrite = new object();
        /// <summary>
        /// Stamped with the current time after each read in ReadComportBuffer.
        /// </summary>
        private DateTime m_lastResponseRead = DateTime.Now;

        /// <summary>
        /// Pattern Port_DataReadDiverGate searches for; when null, that handler reads whatever is
        /// waiting into the start of the buffer without advancing m_BytesInReadBuffer.
        /// </summary>
        private byte[] m_expectedData = null;
        #endregion


		/// <summary>
		/// Initialize the timer
		/// </summary>
		public SerialConnection()
		{
            //Comport read timeout

            timerTimeout = new System.Threading.Timer(TimeoutHappening, null, -1, m_ComportTimeout);
		}

		/// <summary>
        /// UsbReadingUnit = Diver-Office or Divelink
		/// </summary>
		public UsbReadingUnit GetUsbReadingUnit()
		{
			return m_UsbReadingUnit;
		}

		/// <summary>
		/// Must run before Connect, because InitSettings picks port name, baud rate and handler
		/// from m_ConnectedDevice; every device type other than DiverGate gets offset 0 and the
		/// larger retry count.
		/// </summary>
		public void SetConnectedDevice(TypeOfConnectedDevice device)
		{
			m_ConnectedDevice = device;
			if (device == TypeOfConnectedDevice.DiverGate)
			{
                m_StartOfDiverResponseInReadBuffer = 13;
                m_NumberOfRetries = TIMESOFRETRYDIVERGATE;
			}
			else
			{
                m_StartOfDiverResponseInReadBuffer = 0;
                m_NumberOfRetries = TIMESOFRETRY;
			}
		}

		public void SetUsbReadingUnit(UsbReadingUnit usbReadingUnit)
		{
			m_UsbReadingUnit = usbReadingUnit;
		}

		public void SetComportTimeout(int comportTimeout)
		{
			m_ComportTimeout = comportTimeout;
		}

		public void SetCommunicateToDiver(bool communicateToDiver)
		{
			m_CommunicateToDiver = communicateToDiver;
		}

		public TypeOfConnectedDevice GetConnectedDevice()
		{
			return m_ConnectedDevice;
		}

		public void SetLoggerTypeId(int typId)
		{
			loggerTypeId = typId;
		}

		public void SetDxtAddress(byte[] address)
		{
			m_DxtAddress = address;
		}


		public void SetDxtDiverType(DxtController.DiverType diverType)
		{
			DxtDiverType = diverType;
		}
		
		public DxtController.DiverType GetDxtDiverType()
		{
            return DxtDiverType;
		}

        /// <summary>
        /// Written into byte 12 of each wrapped Diver-Gate frame by WrapAndSendCommand.
        /// </summary>
        public DxtController.DiverType DxtDiverType { get; set; }

        /// <summary>
        /// Makes Port_DataReadDiverGate accept a reply as soon as the expected pattern appears
        /// anywhere in a buffer at least as long as the pattern, instead of requiring an exact
        /// length.
        /// </summary>
        public void SetDiverGateInScanningMode(bool scanOn)
		{
			m_DiverGateInScanningMode = scanOn;
		}

		/// <summary>
        /// Open the comport 
		/// </summary>
		public bool Connect()
		{
			// Opens with the baud9k6 rate; for a DiverGate the rate is ignored and InitSettings
			// uses 115200. Failures come out as exceptions from InitSettings, so the result is
			// true whenever the method returns.
			InitSettings(Baudrate.baud9k6);
			return true;
		}

		/// <summary>
        /// Used for Argos and Ecomapper
        /// Diveroffice is using Baud 9600 or 115200.
		/// </summary>
		/// <param name="baudRate"></param>
		public bool ConnectForDataDownload(Baudrate baudRate)
		{
			// Same as Connect but with the caller's rate, which a direct Diver uses and a
			// DiverGate ignores.
			InitSettings(baudRate);
			return true;
		}

		/// <summary>
		/// Disarms the timeout timer, then closes and disposes the port; connected is cleared even
		/// when no port exists, and the field keeps the disposed object until InitSettings assigns
		/// a new one.
		/// </summary>
		public void Disconnect()
		{
			connected = false;
			
			if (port != null)
			{
                timerTimeout.Change(Timeout.Infinite, m_ComportTimeout);
				port.Close();
				port.Dispose();
			}
		}

		public void TerminateScanningProcess()
		{
		}

		/// <summary>
		/// Timer Hit
		/// A timer has been created at every send to keep track of the response lenght.
		/// </summary>
		private void TimeoutHappening(Object state)
		{
			// autoEvent resume.
			autoEvent.Set();
		}

		#region Error handling

		/// <summary>
		/// Always throws: a timeout flag wins first, then a cleared connected flag gives a
		/// lost-connection exception, otherwise a plain CommunicationException, each carrying
		/// errorMessage and ex.
		/// </summary>
		private void ThrowException(string errorMessage, Exception ex)
		{

			if (timeOutRead)
			{
				throw new CommunicationExceptionTimeOut(errorMessage, ex);
			}
			else
			{
				if (!connected)
				{
					throw new CommunicationExceptionLostConnection(errorMessage, ex);
				}
				else
				{
					throw new CommunicationException(errorMessage, ex);
				}
			}
		}

		#endregion

        /// <summary>
        /// With null expectedData the command is written once and true is returned without waiting
        /// for data. Otherwise each attempt waits in ReceiveDiverGateResponse and, on success,
        /// returns the whole filled buffer from offset 0. The do-while runs m_NumberOfRetries + 1
        /// attempts, for example 3 for a DiverGate where the limit is 2, and then returns false;
        /// any exception passes through ThrowException.
        /// </summary>
        public bool SendAndReceive(byte[] bytesCommand, byte[] expectedData, out byte[] obytesReceived)
        {
            bool receiveResponse = false;
            obytesReceived = null;

            m_expectedData = expectedData;

            try
            {
                int i = 0;
                do
                {
                    SendCommand(bytesCommand, expectedData);

                    if (expectedData != null)
                    {
                        if (ReceiveDiverGateResponse())
                        {
                            obytesReceived = new byte[m_BytesInReadBuffer];
                            Buffer.BlockCopy(m_ReadBuffer, 0, obytesReceived, 0, m_BytesInReadBuffer);

                            return true;
                        }
                        else
                        {
                            // After a timeout or a rejected reply, the bytes that did arrive are
                            // copied out, so even a false result hands the caller the latest
                            // non-empty partial reply.
                            if (m_BytesInReadBuffer > 0)
                            {
                                obytesReceived = new byte[m_BytesInReadBuffer];
                                Buffer.BlockCopy(m_ReadBuffer, 0, obytesReceived, 0, m_BytesInReadBuffer);
                                if (expectedData == null)
                                    return true;
                                receiveResponse = false;
                            }
							else if (expectedData == null)
							{
								return true;
							}
                        }

                        // Cycles the port before the resend; the next SendCommand calls
                        // PrepareRead, which resets the buffer count and flags.
                        port.Close();
                        port.Open();
                    }
                    else
                    {
                        return true;
                    }
                } while (i++ < m_NumberOfRetries);

                return receiveResponse;
            }
            catch (Exception ex)
            {
                ThrowException("(001)::SendAndReceive(byte[] bytesCommand, byte[] expectedData, out byte[] obytesReceived)\n",
                               ex);
            }
            return receiveResponse;
        }

        /// <summary>
        ///  Will halt the code execution until data is received and all data is ready.
        /// </summary>
        /// <returns>true if the response is complete. If timeout occur then false is returned</returns>
        private bool ReceiveDiverGateResponse()
        {
            // Arms the timer and resets the event under the same lock the data handlers take,
            // blocks until any Set, then reports allDataReady and disarms the timer before
            // returning.
            bool response;

            lock (this)
            {
                response = false;
                //Restart timer. Check if timeout occurs.
                timerTimeout.Change(m_ComportTimeout, m_ComportTimeout);
                autoEvent.Reset();
            }

            autoEvent.WaitOne();

            lock (this)
            {
                if (allDataReady)
                {
                    response = true;
                }
                timerTimeout.Change(Timeout.Infinite, m_ComportTimeout);
                return response;
            }
        }

	    #region Send & Receive commands
        
        /// <summary>
        /// Runs exactly m_NumberOfRetries attempts, one fewer than the byte[] overload, and returns
        /// the answer slice from ReceiveResponseByte. Running out of attempts throws
        /// CommunicationException, which the first catch turns into ThrowException with a
        /// lost-connection inner exception. SendCommand wraps its own failures as
        /// CommunicationException, so they land in that same catch; only other exception types
        /// reach the second catch.
        /// </summary>
        public void SendAndReceive(string strCommand, int nExpectedDataLength, out byte[] obytesReceived)
		{
			obytesReceived = new byte[0];
			try
			{
				int i = 0;
				do
				{
					SendCommand(strCommand, nExpectedDataLength);

					if (ReceiveResponseByte(out obytesReceived))
					{
						return;
					}
					else
					{
						port.Close();
						port.Open();
					}

					i++;
				} while (i < m_NumberOfRetries);
				throw new CommunicationException();
			}
			catch (CommunicationException)
			{
				ThrowException(
					"(002)::SendAndReceive(string strCommand, int nExpectedDataLength, out string ostrReceived)\n",
					new CommunicationExceptionLostConnection());
			}
			catch
			{
				ThrowException(
					"(003)::SendAndReceive(string strCommand, int nExpectedDataLength, out byte[] obytesReceived)\n",
					new CommunicationException());
			}
		}

		/// <summary>
		/// Same retry pattern as the byte overload, but an nExpectedDataLength of 0 returns right
		/// after the send with an empty string, and an accepted reply is converted to a string one
		/// char per byte.
		/// </summary>
		public void SendAndReceive(string strCommand, int nExpectedDataLength, out string ostrReceived)
		{
			ostrReceived = "";
			
			try
			{
				int i = 0;
				do
				{
					SendCommand(strCommand, nExpectedDataLength);

					if (nExpectedDataLength == 0)
						return;
					if (ReceiveResponse(out ostrReceived))
					{
						return;
					}
					else
					{
						port.Close();
						port.Open();
					}
					i++;
				} while (i < m_NumberOfRetries);
				throw new CommunicationException();
			}
			catch (CommunicationException)
			{
				ThrowException("(004)::SendAndReceive(string strCommand, int nExpectedDataLength, out string ostrReceived)\n",
				               new CommunicationExceptionLostConnection());
			}
            catch (Exception ex)
			{
                ThrowException("(005)::SendAndReceive(string strCommand, int nExpectedDataLength, out string ostrReceived)\n",ex);
			}	
		}

		#endregion

		/// <summary>
        /// used by Simple data reader only
		/// </summary>
		/// <param name="nExpectedDataLength"></param>
		private void PrepareRead(int nExpectedDataLength)
		{
            // Only this overload reasserts RTS off and DTR on before each send.
            RTSDTR();

			m_BytesInReadBuffer = 0;
            timeOutRead = false;
            connected = true;
            allDataReady = false;
		    m_ExpectedDataLength = nExpectedDataLength;
		}

        /// <summary>
        /// Pattern-based reset used by the byte[] SendAndReceive: the expected length becomes the
        /// pattern length, 0 for null, and unlike the int overload it leaves RTS and DTR untouched.
        /// </summary>
        private void PrepareRead(byte[] expectedData)
        {
            m_BytesInReadBuffer = 0;
            timeOutRead = false;
            connected = true;
            allDataReady = false;
            if (expectedData != null)
                m_ExpectedDataLength = expectedData.Length;
            else
                m_ExpectedDataLength = 0;

            m_expectedData = expectedData;
        }

	    #region Send Command
        /// <summary>
        /// Passes the same array as both arguments, so a direct Diver or a Diver-Gate addressed
        /// itself receives the bytes exactly as given; any failure is rewrapped with the tag text
        /// and the inner message.
        /// </summary>
        private bool SendCommand(byte[] bytesCommand, byte[] expectedData)
        {
            try
            {
                PrepareRead(expectedData);

                //Wake up command is included
                WrapAndSendCommand(bytesCommand, bytesCommand);
            }
            catch (Exception e)
            {
                throw new CommunicationException("(006)::SendCommand(byte[] bytesCommand, byte[] expectedData)\n" + e.Message, e);
            }
            return true;
        }

		/// <summary>
		/// Length-based counterpart of the overload above, using the RTS/DTR-setting PrepareRead.
		/// </summary>
		private bool SendCommand(byte[] bytesCommand, int nm_ExpectedDataLength)
		{
			try
			{
				PrepareRead(nm_ExpectedDataLength);
				//Wake up command is included
				WrapAndSendCommand(bytesCommand, bytesCommand);
			}
			catch (Exception e)
			{
				throw new CommunicationException("(007)::SendCommand(byte[] bytesCommand, int nm_ExpectedDataLength)\n" + e.Message, e);
			}
			return true;
		}

		/// <summary>
		/// Each char is cast to a byte, keeping only its low 8 bits, and the frame is allocated 13
		/// bytes longer than the command to leave room for the Diver-Gate header. For example, a
		/// 4-char command gives a 17-byte frame whose byte 10 becomes 17 - 9 = 8 when wrapped.
		/// </summary>
		private bool SendCommand(string strDiverCommand, int nExpectedDataLength)
		{
			var strCommandInBytes = new byte[strDiverCommand.Length];
            byte[] strDxtCommandInBytes = new byte[13 + strCommandInBytes.Length];
			//convert to byte format
			for (var i = 0; i < strDiverCommand.Length; i++)
			{
				strCommandInBytes[i] = (byte) strDiverCommand[i];
			}
			try
			{
				PrepareRead(nExpectedDataLength);
				WrapAndSendCommand(strCommandInBytes, strDxtCommandInBytes);
			}
			catch (Exception e)
			{
				throw new CommunicationException("(008)::SendCommand(string strDiverCommand, int nExpectedDataLength)\n" + strDiverCommand + e.Message, e);
			}
			return true; //send command
		}
		#endregion

        /// <summary>
        /// Empty comport buffer and discard it.
        /// </summary>
		public byte[] EmptyComportBuffer()
        {
            byte[] response = null;

            try
            {
                // Connect rebuilds the port with the current device settings, so whatever is
                // waiting on the new port is read and dropped before Disconnect closes it again.
                Connect();
                EmptyComport();
                Disconnect();
            }
            catch (Exception e)
            {
                throw new CommunicationException("(009)::EmptyComportBuffer()\n" + e.Message, e);
            }

            return response;
        }

        /// <summary>
        /// Read and discard data from the comport.
        /// </summary>
        /// <exception cref="InvalidOperationException">If port not open</exception>
        /// <exception cref="ArgumentOutOfRangeException">offset or count&lt;0</exception>
        /// <exception cref="ArgumentException">If offset or count not valid for allocated buffer</exception>
        /// <exception cref="TimeoutException">If comport timeout</exception>
        private byte[] EmptyComport()
        {
            // Reads exactly the BytesToRead count sampled under the write lock and returns those
            // bytes, or null when nothing is waiting.
            byte[] received = null;
            int bytesToRead = 0;

            lock (lockerOfPortWrite)
            {
                bytesToRead = port.BytesToRead;
                if (bytesToRead > 0)
                {
                    received = new byte[bytesToRead];
                    port.Read(received, 0, bytesToRead);
                }
            }

            return received;
        }
		
        /// <summary>
        /// Wake Up, BCC & send
        /// </summary>
        /// <param name="dxtCommandInBytes"></param>
        /// <param name="diverCommandInBytes"></param>
        private void WrapAndSendCommand(byte[] diverCommandInBytes, byte[] dxtCommandInBytes)
        {
            // A direct Diver gets the plain command, optionally preceded by a wake-up byte; every
            // other device type goes to the Diver-Gate branch.
            switch (m_ConnectedDevice)
            {
                case TypeOfConnectedDevice.Diver:

                    #region DOT & DL

                    // A wake-up is considered when the second command byte is 0x43 or loggerTypeId
                    // is 11 or less, then skipped when that byte is 0x65 or 0x6C; for example,
                    // loggerTypeId 12 with second byte 0x43 still gets one. The command must hold
                    // at least two bytes.
                    if ((diverCommandInBytes[1] == 0x43) || loggerTypeId < 11 || loggerTypeId == 11)
                    {
                        if ((diverCommandInBytes[1] != 0x65) && diverCommandInBytes[1] != 0x6C)
                        {
                            byte[] wup = new byte[1];
                            //Wake up commaand
                            wup[0] = (byte) LoggerCommand.WakeupCommand[0];
                            // The single wake-up byte is written first, then the thread sleeps
                            // LoggerCommand.WaitTimeAfterWakeup milliseconds before the command
                            // goes out.
                            port.Write(wup, 0, 1);
                            System.Threading.Thread.Sleep(LoggerCommand.WaitTimeAfterWakeup);
                        }
                    }

                    lock (lockerOfPortWrite)
                    {
                        port.Write(diverCommandInBytes, 0, diverCommandInBytes.Length);
                    }

                    break;

                    #endregion
                default:
                    #region diver-gate reading

                    // When the gate itself is addressed the frame is written untouched; otherwise
                    // it is filled in place before writing.
                    if (m_ConnectedDevice == TypeOfConnectedDevice.DiverGate && !m_CommunicateToDiver)
                    {
                        lock (lockerOfPortWrite)
                        {
                            port.Write(dxtCommandInBytes, 0, dxtCommandInBytes.Length);
                        }
                    }
                    else
                    {
                        // Frame layout: byte 0 is 0x01, bytes 1..8 the address, byte 9 0xAB, byte
                        // 10 the frame length minus 9 cast to a byte, byte 11 zero, byte 12 the
                        // Diver type, and the command from byte 13; m_DxtAddress needs at least 8
                        // bytes.
                        dxtCommandInBytes[0] = 0x01;
                        dxtCommandInBytes[9] = 0xAB;
                        dxtCommandInBytes[10] = (byte) (dxtCommandInBytes.Length - 9);
                        dxtCommandInBytes[11] = 0x00;
                        dxtCommandInBytes[12] = (byte) DxtDiverType;
                        Buffer.BlockCopy(diverCommandInBytes, 0, dxtCommandInBytes, 13, diverCommandInBytes.Length);
                    
                        //Diver address
                        Buffer.BlockCopy(m_DxtAddress, 0, dxtCommandInBytes, 1, 8);

                        lock (lockerOfPortWrite)
                        {
                            port.Write(dxtCommandInBytes, 0, dxtCommandInBytes.Length);
                        }
                    }

                    break;

                #endregion
            }

        }

        #region receive command

        /// <summary>
        /// Waits the same way as ReceiveResponseByte, then on success builds the string from
        /// m_NumBytesInDiverResponse bytes starting at m_StartOfDiverResponseInReadBuffer, both set
        /// by CheckDiverResponse while judging the reply.
        /// </summary>
        private bool ReceiveResponse(out string ostrReceived)
        {
            bool response;

            lock (this)
            {
                ostrReceived = "";

                response = false;

                //Restart timer. Check if timeout occurs.
                timerTimeout.Change(m_ComportTimeout, m_ComportTimeout);
                autoEvent.Reset();
            }

            //Suspend thread until 
            //* Timeout Timer expired -> will return false
            //* Port_Data Processing finished -> Will return depending on RX data.
            autoEvent.WaitOne();

            lock (this)
            {
                if (allDataReady)
                {
                    // For a wrapped reply whose address sits at index 1, this reads from index 13;
                    // for a direct Diver it reads the whole buffer from 0.
                    for (var i = m_StartOfDiverResponseInReadBuffer;
                         i < (m_StartOfDiverResponseInReadBuffer + m_NumBytesInDiverResponse);
                         i++)
                    {
                        ostrReceived = ostrReceived + ((char) (m_ReadBuffer[i])).ToString();
                    }
                    response = true;
                }

                //Stop timeout timer. If timeout you will always get false.
                timerTimeout.Change(Timeout.Infinite, m_ComportTimeout);
                return response;
            }
        }

        /// <summary>
        /// Returns a copy of the answer slice CheckDiverResponse located, or null when the wait
        /// ended on a timeout, a port error or a rejected reply.
        /// </summary>
        private bool ReceiveResponseByte(out byte[] obytesReceived)
        {
            var responseb = false;

            lock (this)
            {
                //Restart timer. Check if timeout occurs.
                timerTimeout.Change(m_ComportTimeout, m_ComportTimeout);
                autoEvent.Reset();
            }

            //Suspend thread until 
            //* Timeout Timer expired -> will return false
            //* Port_Data Processing finished -> Will return depending on RX data.
            autoEvent.WaitOne();

            lock (this)
            {
                if (allDataReady)
                {
                    obytesReceived = new byte[m_NumBytesInDiverResponse];
                    Buffer.BlockCopy(m_ReadBuffer, m_StartOfDiverResponseInReadBuffer, obytesReceived, 0,
                                     m_NumBytesInDiverResponse);
                    responseb = true;
                }
                else
                {
                    obytesReceived = null;
                }

                //Stop timeout timer. If timeout you will always get false.
                timerTimeout.Change(Timeout.Infinite, m_ComportTimeout);

                return responseb;
            }
        }

	    #endregion

		/// <summary>
		/// Is data ready to add to the buffer.
		/// </summary>
		/// <param name="e"></param>
		private static bool IsSerialDataChars(SerialDataReceivedEventArgs e)
		{
			// Lets Eof notifications pass without reading, so only character arrivals touch the
			// buffer.
			return e.EventType == SerialData.Chars;
		}

		/// <summary>
        /// Diver-office or USB Reading Unit communication.
		/// </summary>
		private void Port_DataReadDiver(object sender, SerialDataReceivedEventArgs e)
		{
			// Runs on the SerialPort event thread; lock(this) keeps it from interleaving with a
			// waiter arming the timer or reading results. Each chunk pushes the timer back by a
			// full timeout, so a long reply times out only after m_ComportTimeout ms of silence.
			lock (this)
			{
				if (!IsSerialDataChars(e))
				{
					return;
				}

				//Restart timer to make sure it wont expire while retrieving
				timerTimeout.Change(m_ComportTimeout, m_ComportTimeout);
                // Appends the new bytes, then re-judges the whole accumulated buffer, which may
                // wake the waiter with or without accepting the reply.
                ReadComportBuffer();
                CheckDiverResponse();
			}
		}

		/// <summary>
		/// Handles replies from the Diver-Gate itself when commands are not wrapped for a Diver; it
		/// restarts the timer on each chunk like Port_DataReadDiver, but judges by pattern and
		/// length instead of BCC.
		/// </summary>
		private void Port_DataReadDiverGate(object sender, SerialDataReceivedEventArgs e)
		{
            lock (this)
            {
                if (!IsSerialDataChars(e))
                {
                    return;
                }

                timerTimeout.Change(m_ComportTimeout, m_ComportTimeout);

                int bytesRead;

                // With no pattern, the waiting bytes overwrite the start of the buffer and the
                // count is not advanced; with a pattern, bytes are appended after the current
                // count.
                if (m_expectedData == null)
                {
                    bytesRead = port.BytesToRead;
                    port.Read(m_ReadBuffer, 0, bytesRead);
                }
                else
                {
                    bytesRead = port.Read(m_ReadBuffer, m_BytesInReadBuffer,ReadBufferSIZE - m_BytesInReadBuffer);
                    m_BytesInReadBuffer += bytesRead;
                }

                if (m_DiverGateInScanningMode)
                {
                    /*When set the Diver-Gate Read buffer will be flushed before receiving first byte
                     for each scan. We need to complet the scan in progress and discard buffer with its data.*/

                    if (m_expectedData != null && m_BytesInReadBuffer >= m_ExpectedDataLength)
                    {
                        var buffer = new byte[m_BytesInReadBuffer];
                        var found = new byte[m_ExpectedDataLength];

                        Buffer.BlockCopy(m_ReadBuffer, 0, buffer, 0, m_BytesInReadBuffer);
                        nLogger.Info("Diver-Gate buffer: " + BitConverter.ToString(buffer));
                        // Wildcard 255 lets any 0xFF byte in the expected pattern match any
                        // received byte.
                        if (ByteSearch(buffer, m_expectedData, 0, 255, out found) != -1)
                        {
                            allDataReady = true;
                            autoEvent.Set();
                        }
                    }
                }
                else
                {
                    // Outside scanning mode a buffer longer than expected wakes the waiter
                    // unaccepted, and an exact-length buffer wakes it, accepted only if the
                    // pattern is found. For example, a 4-byte pattern with 5 bytes received ends
                    // the wait and ReceiveDiverGateResponse returns false.
                    if (m_BytesInReadBuffer >= m_ExpectedDataLength)
                    {
                        if (m_BytesInReadBuffer != m_ExpectedDataLength)
                        {
                            autoEvent.Set();
                        }
                        else
                        {
                            var buffer = new byte[m_BytesInReadBuffer];
                            var found = new byte[m_ExpectedDataLength];

                            Buffer.BlockCopy(m_ReadBuffer, 0, buffer, 0, m_BytesInReadBuffer);
                            if (m_expectedData != null)
                            {
                                if (ByteSearch(buffer, m_expectedData, 0, 255, out found) != -1)
                                {
                                    allDataReady = true;
                                    autoEvent.Set();
                                }
                                else
                                {
                                    autoEvent.Set();
                                }
                            }
                        }
                    }
                }
            }
		}

		/// <summary>
		/// Read data from comport buffer
		/// </summary>
		private void ReadComportBuffer()
		{
			// Appends into the free tail of m_ReadBuffer and advances the count by what Read
			// actually returned, overwriting the earlier BytesToRead sample. The listed exceptions
			// are swallowed, leaving the count unchanged and letting the timer decide.
			try
			{
                if (port.IsOpen)
                {
                    int bytesToRead = port.BytesToRead;
                    bytesToRead = port.Read(m_ReadBuffer, m_BytesInReadBuffer, ReadBufferSIZE - m_BytesInReadBuffer);
                    m_BytesInReadBuffer += bytesToRead; //new bytessss
                    m_lastResponseRead = DateTime.Now;
                }
                
			}
            catch (ArgumentNullException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (TimeoutException)
            {
            }
		}

        /// <summary>
        /// Check if the diver response is OK and read out data
        /// </summary>
        private void CheckDiverResponse()
        {
            // Diver-Gate communication protocol Response: 0x10* 02 Address Command_UUII_02020202 0x10* 15
            // Diver-Gate communication protocol Command:	0x10* 02 Address Response_UUII_02020202 0x10* 15
            // Divelink communication protocol is 1 byte for command and data to transfer in return.

            byte[] tmpReadBuffer;

            if (m_ConnectedDevice == TypeOfConnectedDevice.DiverGate)
            {
                // This need to be read-out wit BCC check.
                if (m_BytesInReadBuffer > 15)
                {
                    // For a wrapped reply, waits for more than 15 bytes, then locates the Diver
                    // address anywhere in m_ReadBuffer, with 255 in the address acting as a
                    // wildcard.
                    byte[] diverAddress = new byte[m_DxtAddress.Length];

                    //Diver address is Start in data
                    int address_Location = ByteSearch(m_ReadBuffer, m_DxtAddress, 0, (byte) 255, out diverAddress);
                    if (address_Location >= 0 && address_Location <= (m_BytesInReadBuffer - 8)) //Include BBC(8 bytes) to prevent Index outside boundary
                    {
                        // The answer starts 12 bytes after the address and ends 2 bytes before the
                        // end of the data. For example, 30 bytes with the address at index 1 give
                        // offset 13 and length 30 - 1 - 14 = 15.
                        m_StartOfDiverResponseInReadBuffer = address_Location + 12;
                        m_NumBytesInDiverResponse = m_BytesInReadBuffer - address_Location - 14;

                        tmpReadBuffer = new byte[m_NumBytesInDiverResponse];

                        Buffer.BlockCopy(m_ReadBuffer, m_StartOfDiverResponseInReadBuffer, tmpReadBuffer, 0,
                                         m_NumBytesInDiverResponse);
                    }
                    else
                    {
                        // No usable address yet, so return without signalling; the waiter keeps
                        // waiting for more bytes or the timer.
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            else //Direct communication with diver
            {
                // A direct Diver's answer is the whole buffer from offset 0.
                tmpReadBuffer = new byte[m_BytesInReadBuffer];
                Buffer.BlockCopy(m_ReadBuffer, 0, tmpReadBuffer, 0, m_BytesInReadBuffer);

                m_NumBytesInDiverResponse = m_BytesInReadBuffer;
            }

            // Check for "Action not allowed" response from diver-gate.
            if (tmpReadBuffer.Length >= LoggerCommand.ErrorResponse.Length)
            {
                // A reply matched by Utility.CompareArray against LoggerCommand.ErrorResponse
                // wakes the waiter without accepting it, so the caller retries or fails.
                if (Utility.CompareArray(tmpReadBuffer, LoggerCommand.ErrorResponse))
                {
                    autoEvent.Set();
                    return;
                }
            }

            // Logger is disconnected.
            if (!connected)
            {
                // A port error cleared connected; waking the waiter now makes the attempt fail at
                // once instead of after the timer.
                autoEvent.Set();
                return;
            }

            // Short replies skip to the Diver-Gate check at the end. Longer ones are rejected
            // unless a direct Diver returned exactly 6 extra bytes; for example, expected 10 and
            // received 16 goes on to the checksum.
            if (tmpReadBuffer.Length >= m_ExpectedDataLength)
            {
                if (tmpReadBuffer.Length != m_ExpectedDataLength)
                {
                    //Communication with Diver-Office extra bytes are added by protocol 
                    if (!(m_ConnectedDevice == TypeOfConnectedDevice.Diver &&
                        tmpReadBuffer.Length == (m_ExpectedDataLength + 6)))
                    {
                        autoEvent.Set();
                        return;
                    }
                }

                // The BCC computed over all bytes except the last must equal the value derived
                // from the final byte for the reply to be accepted.
                UInt16 bcc_3 = LoggerCommand.CalculateBCC(tmpReadBuffer, tmpReadBuffer.Length - 1);
                UInt16 bcc_buffer = LoggerCommand.CalculateBCC(tmpReadBuffer[tmpReadBuffer.Length - 1]);

                if (bcc_buffer == bcc_3)
                {
                    allDataReady = true;
                    autoEvent.Set();
                    return;
                }

                //Workaround for sending invalid BCC when reading unit memory

                UInt16 bcc_WA;
                int index;
                // Second checksum attempt: CalculateWorkAroundBCC reports an index, and the byte
                // right after it is taken as the checksum; this step is skipped when the index is
                // the last byte or beyond.
                bcc_WA = LoggerCommand.CalculateWorkAroundBCC(tmpReadBuffer, out index);

                if (index < tmpReadBuffer.Length - 1)
                {
                    bcc_buffer = LoggerCommand.CalculateBCC(tmpReadBuffer[index + 1]);
                    if (bcc_WA == bcc_buffer)
                    {
                        allDataReady = true;
                        autoEvent.Set();
                        return;
                    }
                }

                // A 39-byte reply starting 01 4D 32 30 is accepted even though both checksum tests
                // failed.
                if (tmpReadBuffer[0] == 0x01 && tmpReadBuffer[1] == 0x4D && tmpReadBuffer[2] == 0x32 &&
                    tmpReadBuffer[3] == 0x30 && tmpReadBuffer.Length == 39)
                {
                    allDataReady = true;
                    autoEvent.Set();
                    return;
                }

                // Any other reply of sufficient length wakes the waiter without accepting it, so
                // the sender closes the port and retries.
                autoEvent.Set();
                return;
            }

            // Diver not found, address byte is not valid as Response is 1M20
            // Address byte depend on diver type, for 1W diver the Response data is 1N24
            // Trap this to prevent long time out.
            if (m_ConnectedDevice == TypeOfConnectedDevice.DiverGate && (tmpReadBuffer.Length == 39))
            {
                // Check response data 1M20
                if ((tmpReadBuffer[0] == 0x01 && tmpReadBuffer[1] == 0x4D && tmpReadBuffer[2] == 0x32 && tmpReadBuffer[3] == 0x30) ||
                    (tmpReadBuffer[0] == 0x01 && tmpReadBuffer[1] == 0x4E && tmpReadBuffer[2] == 0x32 && tmpReadBuffer[3] == 0x34))
                {
                    // Reached only when the reply is shorter than m_ExpectedDataLength; a short
                    // reply that matches neither prefix returns without signalling, so the wait
                    // goes on.
                    allDataReady = true;
                    autoEvent.Set();
                    return;
                }
            }
        }


        /// <summary>
        /// Accepts the current buffer and wakes the waiter once EndOfScan finds the end-of-scan
        /// marker in it.
        /// </summary>
        private void FinishedScanning()
        {
            var tmpReadBuffer = new byte[m_BytesInReadBuffer];
            Buffer.BlockCopy(m_ReadBuffer, 0, tmpReadBuffer, 0, m_BytesInReadBuffer);
            if (EndOfScan(tmpReadBuffer))
            {
                allDataReady = true;
                autoEvent.Set();
                return;
            }
        }

		/// <summary>
		/// Rebuilds the port on every connect: any previous port is disconnected, a new SerialPort
		/// is created so the old handlers stay on the old object, and name, rate and handler come
		/// from m_ConnectedDevice. For a device type other than Diver or DiverGate no name, rate or
		/// data handler is set.
		/// </summary>
		private void InitSettings(Baudrate baudRate)
		{
			connected = false;

			try
			{
				if (port != null)
					Disconnect();

			    port = new SerialPort();
				port.ErrorReceived += Port_ErrorReceived;
				
				var mi = MachineInformation.GetInstance();
                                
				switch (m_ConnectedDevice)
				{
					case TypeOfConnectedDevice.Diver :
						port.DataReceived += Port_DataReadDiver;
						port.PortName = mi.GetUSBReadingUnitComPort();
						port.BaudRate = (int)baudRate;
						SetUsbReadingUnit(mi.GetUsbReadingUnit);

						break;
					case TypeOfConnectedDevice.DiverGate:
                        if (m_CommunicateToDiver)
                        {
                            port.DataReceived+= Port_DataReadDiver;
                        }
						else
						{
                            port.DataReceived+= Port_DataReadDiverGate;
						}

						port.PortName = mi.GetDiverGateComPort();
						// A Diver-Gate always runs at 115200, whatever rate the caller requested.
						port.BaudRate = 115200;
						SetUsbReadingUnit(mi.GetUsbReadingUnit);

						break;

					default:
						break;
				}

                RTSDTR();

				port.Parity = Parity.None;
				port.DataBits = 8;
				port.StopBits = StopBits.One;

                //Set serial Timeout
                //else you will have infinite timeout for read and writes
                port.ReadTimeout = m_ComportTimeout;
                port.WriteTimeout = m_ComportTimeout;

			    // A newly created SerialPort reports IsOpen false, so Open runs here.
			    if (port.IsOpen)
			    {
                    port.DiscardInBuffer();
                    port.DiscardOutBuffer();
			    }
			    else
			    {
			        port.Open();
				}

                // Set only after the port opened, so a failed open leaves connected false for
                // ThrowException.
                connected = true;
			}
			catch (IOException ex)
			{
			    // An IOException from opening becomes CommunicationExceptionInvalidPort; the next
			    // two clauses rethrow those specific types, so the general clause below wraps only
			    // other failures.
			    throw new CommunicationExceptionInvalidPort(
			        "(001)::InitSettings(Devices.Baudrate baudRate)\n" + ex.Message, ex);
			}
		    catch (DiverOffice.BL.CommunicationExceptionInvalidPort ex)
		    {
		        throw ex;
			}
			catch (DiverOffice.BL.CommunicationExceptionDiverLinkIsConnected ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
                throw new CommunicationException("(002)::InitSettings(Devices.Baudrate baudRate)\n" +
				                                 ex.Message, ex);
			}
		}

		
		/// <summary>
		/// Appends a fixed text to errorMessage, marks the connection lost and wakes any waiter,
		/// which then finds allDataReady false and treats the attempt as failed.
		/// </summary>
		private void Port_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
		{
			lock (this)
			{
				errorMessage = errorMessage + "port_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)\n";
				connected = false;

				autoEvent.Set();
			}
		}

        /// <summary>
        /// Switch RTS off and DTR on.
        /// </summary>
        private void RTSDTR()
        {
            // Touches each line only when its state differs, ending with RTS off and DTR on.
            if (port.RtsEnable)
                port.RtsEnable = false;
            if (!port.DtrEnable)
                port.DtrEnable = true;
        }

		/// <summary>
        /// Analyse the buffer if the last package in buffer match end of scan. 0x6 00 00 00 00 00 00 00 00
		/// </summary>
        /// <returns>returns true if it match end of scan</returns>
		public bool EndOfScan(byte[] buffer)
		{
			// Looks for the nine-byte marker 0x06 followed by eight zeros at any position in
			// buffer, not only in the last package; the preset found array is replaced by
			// ByteSearch.
			bool result = false;
			byte wildcard = 255;
			byte[] found = new byte[11];

			var searchBytes = new byte[9]{ 0x06, 0x00, 0x00, 0x00, 0x00,0x00, 0x00, 0x00, 0x00};

			if (ByteSearch(buffer,searchBytes, 0 , wildcard, out found) != -1)
			{
				result = true;
			}
			
			return result;
		}

        /// <summary>
        /// Returns the first index at or after start where searchBytes matches, treating any
        /// pattern byte equal to wildcard as matching anything, and copies the matched bytes into
        /// foundBytes. It returns -1, with foundBytes all zero, when either array is empty, start
        /// is past the last possible position or nothing matches. Example: buffer 05 06 00 07 and
        /// pattern 06 FF 07 with wildcard 255 match at index 1. A one-byte buffer match returns 0
        /// without filling foundBytes.
        /// </summary>
        public static int ByteSearch(byte[] buffer, byte[] searchBytes, int start, byte wildcard, out byte[] foundBytes)
        {
            int foundIndex = -1;
            bool Found = false;

            foundBytes = new byte[searchBytes.Length];

            for (int i = 0; i < searchBytes.Length; i++)
            {
                foundBytes[i] = 0x00;
            }

            if (buffer.Length != 0 && searchBytes.Length != 0) 
            {
                if ((start <= buffer.Length - searchBytes.Length) && (buffer.Length >= searchBytes.Length))
                {
                    for (int i = start; i <= buffer.Length - searchBytes.Length; i++)
                    {
                        //If first number we are looking for machtes the buffer number look more
                        if (((buffer[i] == searchBytes[0])) || (searchBytes[0] == wildcard))
                        {
                            if (buffer.Length > 1)
                            {
                                Found = true;

                                for (int j = 1; j <= searchBytes.Length - 1; j++)
                                {
                                    if ((buffer[i + j] != searchBytes[j]) && (searchBytes[j] != wildcard))
                                    {
                                        Found = false;
                                        break;
                                    }
                                }

                                if (Found == true)
                                {
                                    // Data match found
                                    foundIndex = i;

                                    for (int j = 0; j < searchBytes.Length; j++)
                                    {
                                        foundBytes[j] = buffer[foundIndex + j];
                                    }

                                    break;
                                }
                            }
                            else
                            {
                                //Buffer length is 1.
                                foundIndex = i;
                                break;
                            }
                        }
                    }
                }
            }

            return foundIndex;
        }
    }
   
}
