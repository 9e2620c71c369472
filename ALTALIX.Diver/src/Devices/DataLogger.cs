/*
 * Drives one data logger reached through a Dxt: it identifies the logger by its serial number,
 * sends commands to it and pulls its stored data sections. Identify runs first in both Send and
 * RequestData. It settles whether the logger is a baro or a diver and records whether the serial
 * number matched, and later calls reuse IsBaro and Identified. Commands are wrapped in a DxtFrame
 * and go through Dxt.Send with up to four attempts. Data requests switch the gateway into data
 * mode and read UART frames until the comm slot ends or no frame arrives.
 */
using System;
using log4net;
using ALTALIX.Diver.Communication;
using ALTALIX.Diver.Communication.DataLoggerCommands;
using ALTALIX.Diver.DataFormats;
using ALTALIX.Diver.Interfaces;
using ALTALIX.Diver.Utilities;

namespace ALTALIX.Diver.Devices
{
	public class DataLogger
	{
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Total number of attempts PrivateSend makes before it throws; attempts that only read a
		/// further frame after a rejected one count toward this limit too.
		/// </summary>
		public const byte MAX_COMMAND_RETRIES = 4;

		public Dxt Dxt { get; private set; }
		public string SerialNumber { get; private set; }

		/// <summary>
		/// Null until Identify probes the logger or the caller supplies it; PrivateSend and
		/// RequestData both need a value here.
		/// </summary>
		public bool? IsBaro { get; private set; }
		/// <summary>
		/// Null means not yet checked and true means the reported serial number matched. False
		/// means a failed identification, after which every Identify call throws at once.
		/// </summary>
		public bool? Identified { get; private set; }
		/// <summary>
		/// Starts at 5256 and is replaced by SetMaxBlocksBasedOnType once the logger's series type
		/// has been read.
		/// </summary>
		public UInt16 MaxBlockNumber { get; private set; }

		public DataLogger(Dxt dxt, string serialNumber,bool? isBaro=default(bool?))
		{
			if (dxt == null) { throw new ArgumentException("", "Dxt"); }
			if (String.IsNullOrEmpty(serialNumber)) { throw new ArgumentException("", "SerialNumber"); }

			Dxt = dxt;
			SerialNumber = serialNumber;
			IsBaro = isBaro;
			MaxBlockNumber = 5256;
		}

		/// <summary>
		/// Identifies the logger on first use, or throws if an earlier identification failed, then
		/// returns the command's parsed response data.
		/// </summary>
		public object Send(IDataLoggerCommand command, object parameter=null)
		{
			Identify();
			return PrivateSend(command,parameter);
		}

		/// <summary>
		/// Needs IsBaro set and a command that supports the logger type. A null response, or a
		/// payload that fails to parse, leads to a fresh send. A reply for the other logger type,
		/// or a reply with a different command when the request is not "F", is logged, and the next
		/// attempt only reads another frame. For an "F" request a different reply command is just
		/// logged and is still returned.
		/// </summary>
		private object PrivateSend(IDataLoggerCommand command, object parameter = null)
		{
			if (!IsBaro.HasValue)
			{
				throw new Exception("Before able to send the datalogger should be defined as baro or diver");
			}

			var dataLoggerType = (IsBaro.Value) ? DataLoggerType.Baro : DataLoggerType.Diver;

			if (!command.SupportedDataLoggerType.HasFlag(dataLoggerType))
			{
				throw new Exception(String.Format("The DataLogger command \"{0}\" is not supported by {1}", command.Name, dataLoggerType));
			}

			var diverFrame = command.CreateRequest(parameter);
			var dataFrame = new DxtFrame(DxtFrameType.Command, dataLoggerType, diverFrame.Serialize());

			// True means the last frame was rejected but the request may still be answered, so the
			// next attempt reads from the Dxt instead of sending again.
			var resent = false;
			for (var retries = 0; retries < MAX_COMMAND_RETRIES; retries++)
			{
				LogInfo(String.Format("Sending command {0}", diverFrame.DiverCommand));
				DxtFrame responseFrame = null;
				
				if (!resent)
				{
					responseFrame = Dxt.Send(dataFrame);
				}
				else
				{
					responseFrame = Dxt.ReadDxtFrame();
				}

				resent = false;
				if (responseFrame != null)
				{
					if (responseFrame.DataLoggerType != dataLoggerType)
					{
						LogWarning("The DataloggerType in the response does not match the request");
						resent = true;
						continue;
					}

					DiverFrame diverResponse = null;

					try
					{
						diverResponse = new DiverFrame(responseFrame.Payload);

						if (diverResponse.DiverCommand != diverFrame.DiverCommand)
						{
							if (diverFrame.DiverCommand != "F")
							{
								LogWarning("The response was an \"Error\"");
								resent = true;
								continue;
							}
							else
							{
								LogWarning(String.Format("The response {0} does not match the request {1}", diverResponse.DiverCommand, diverFrame.DiverCommand));
							}
						}
					}
					catch (Exception exc)
					{
						LogWarning("Error in deserializing the response", exc);
					}

					if (diverResponse != null && !resent)
					{
						return command.GetResponseData(diverResponse);
					}
				}
			}

			// Reached once all four attempts end without an accepted response.
			throw new Exception(String.Format("Unable to execute {0} succesfully", command.GetType().Name));
		}

		/// <summary>
		/// Returns at once when Identified is already set. When IsBaro is unknown it sends the same
		/// serial-number request addressed as Baro and then as Diver, and keeps the first type
		/// whose reply matches SerialNumber; when IsBaro is known it asks once through PrivateSend.
		/// A mismatch, or no match for either type, sets Identified to false and throws. A missing
		/// reply or an empty serial throws without setting Identified, so a later call tries again.
		/// </summary>
		public void Identify()
		{
			//Check if already identifed related to any earlier attempt
			if (Identified.HasValue)
			{
				if (!Identified.Value)
				{
					throw new Exception(String.Format("Data logger {0} got a false identification on dxt {1}", SerialNumber, Dxt.Mac));
				}
				return;
			}

			var getSerialNumberCommand = new GetSerialNumberInformationCommand();

			if (!IsBaro.HasValue)
			{
				//This datalogger is not defined yet as Baro or diver, so let's try to find out what we have if possible
				var diverFrame = getSerialNumberCommand.CreateRequest(null); //Identical frame for baro/diver
				// t == 0 addresses the logger as Baro and t == 1 as Diver; a match breaks out, so
				// the second type is not tried.
				for (byte t = 0; t < 2; t++) //Try baro & diver
				{
					var dataFrame = new DxtFrame(DxtFrameType.Command, (t == 0) ? DataLoggerType.Baro : DataLoggerType.Diver, diverFrame.Serialize());
					var responseFrame = Dxt.Send(dataFrame);
					if (responseFrame == null)
					{
						throw new Exception(String.Format("No response from datalogger {0}", SerialNumber));
					}

					var diverResponse = new DiverFrame(responseFrame.Payload);
					var response = getSerialNumberCommand.GetResponseData(diverResponse) as SerialNumberInformation;

					var serial = response.SerialNumber;
					if (String.IsNullOrEmpty(serial))
					{
						throw new Exception("Unable to read the serial number");
					}

					if (serial == SerialNumber) //We check the serial number is opposed to instrument number...
					{
						//Confirmed
						IsBaro = (t == 0);
						Identified = true;
						LogInfo(String.Format("Defined as {0}", (IsBaro.Value) ? "Baro" : "diver"));
						// Called only after IsBaro is set, because the block limit for the
						// MiniOrBaro series depends on it.
						SetMaxBlocksBasedOnType(response.Type);
						break;
					}
				}

				if (!IsBaro.HasValue)
				{
					//We were unable to find it.
					Identified = false;
					throw new Exception(String.Format("Was unable to identify data logger {0} connected to dxt {1}", SerialNumber, Dxt.Mac));
				}
			}

			//If we are here we are able to talk directly with te datalogger and we allready are sure, its either baro are diver
			if (!Identified.HasValue)
			{
				// Skipped when the probe loop above already set Identified; reached when the
				// caller passed isBaro to the constructor.
				var response = PrivateSend(getSerialNumberCommand, null) as SerialNumberInformation;
				var sn = response.SerialNumber;
				if (sn == SerialNumber)
				{
					Identified = true;
					SetMaxBlocksBasedOnType(response.Type);
					return;
				}
				else
				{
					Identified = false;
					throw new Exception(String.Format("Unable to identify the {0} {1} on dxt {2}. Found: {3}", (IsBaro.Value) ? "Baro" : "Diver", SerialNumber, Dxt.Mac, sn));
				}
			}
		}

		/// <summary>
		/// Maps the reported series type to a block limit. For example, a MiniOrBaro series gives
		/// 1505 when IsBaro is true and 1880 otherwise, and CTD or unlisted types give 5256.
		/// </summary>
		private void SetMaxBlocksBasedOnType(DataLoggerSerieType type)
		{
			UInt16 blocks = 0;
			switch (type)
			{
				case DataLoggerSerieType.MiniOrBaro:
					{
						blocks = ((IsBaro.HasValue && IsBaro.Value)) ? (UInt16)1505 : (UInt16)1880;
					}
					break;
				case DataLoggerSerieType.BaroV3:
					blocks = 3005;
					break;
				case DataLoggerSerieType.Micro:
				case DataLoggerSerieType.Cera:
					blocks = 3755;
					break;
				case DataLoggerSerieType.CTD:
					blocks = 5256;
					break;
				default:
					blocks = 5256;
					break;
			}
			MaxBlockNumber = blocks;
		}

		public DxtFileSectionCollection RequestAllData()
		{
			return RequestData(DxtFrameType.AllData);
		}

		public DxtFileSectionCollection RequestLastData()
		{
			return RequestData(DxtFrameType.LastData);
		}

		/// <summary>
		/// Identifies the logger, reconnects the Dxt, puts the gateway in data mode and sends one
		/// data request. It then collects sections until the comm slot closes, no frame arrives or
		/// a diver end marker is seen. Any exception, including a mismatched MAC, frame type or
		/// logger type, is logged on the gateway, and the sections gathered so far are returned.
		/// </summary>
		private DxtFileSectionCollection RequestData(DxtFrameType frametype)
		{
			if (frametype != DxtFrameType.AllData && frametype != DxtFrameType.LastData)
			{
				throw new NotSupportedException(String.Format("Only All & LastData are supported not {0}", frametype));
			}

			//Identify will also make sure that Baro/Diver is defined
			Identify();
			LogInfo(String.Format("Requesting {0}", frametype));
			var result = new DxtFileSectionCollection();

			//Make sure we ae connected
			if (Dxt.Connected)
			{
				// An existing connection is dropped so the request always starts on a fresh
				// Connect.
				Dxt.Disconnect();
			}
			Dxt.Connect(240);

			if (Dxt.Gateway.Mode != DiverGateMode.Data)
			{
				Dxt.Gateway.SetMode(DiverGateMode.Data);
			}

			var dataLoggerType = (IsBaro.Value) ? DataLoggerType.Baro : DataLoggerType.Diver;

			var dxtFrame = new DxtFrame(frametype, dataLoggerType);

			var uartFrame = new UARTFrame(UartFrameType.DxtFrame, Dxt.Mac, dxtFrame.Serialize());
			Dxt.Gateway.Write(uartFrame.Serialize());
			try
			{
				while (Dxt.InCommSlot)
				{
					var response = Dxt.Gateway.ReadDataModeResponse(null, true);
					if (response == null) { break; }

					if (response.MacAddress != uartFrame.MacAddress) { throw new Exception(String.Format("Mac address {0} does not match the expected {1}", response.MacAddress, uartFrame.MacAddress)); }
					if (response.FrameType != uartFrame.FrameType) { throw new Exception(String.Format("Uart frameType {0} does not match the expected {1}", response.FrameType, uartFrame.FrameType)); }
					var responseFrame = new DxtFrame(response.Payload);
					if (responseFrame.FrameType != dxtFrame.FrameType) { throw new Exception(String.Format("Dxt frametype {0} does not match the expected {1}", responseFrame.FrameType, dxtFrame.FrameType)); }
					if (responseFrame.DataLoggerType != dxtFrame.DataLoggerType) { throw new Exception(String.Format("DataloggerType {0} does not match the expected {1}", responseFrame.DataLoggerType, dxtFrame.DataLoggerType)); }

					// The section record is the 88 bytes that follow the first byte of the
					// serialized UART response.
					var buf = new byte[88];
					Buffer.BlockCopy(response.Serialize(), 1, buf, 0, buf.Length);
					var section = SerializeHelper.BytesToStruct<DxtFileSection>(buf);

					// Sections whose serial number holds only spaces or NULs are skipped without
					// being added.
					if (!String.IsNullOrEmpty(section.SerialNumber.Trim(' ', '\0')))
					{
						LogInfo(String.Format("Received block #{0} for {1}", section.BlockNumber, section.SerialNumber));
						if (section.SerialNumber != SerialNumber)
						{
							// A foreign serial number aborts a diver read. For a baro the foreign
							// section is skipped, and a foreign section carrying the end marker
							// ends the read.
							if (dataLoggerType == DataLoggerType.Diver)
							{
								throw new Exception(String.Format("Serial number {0} does not match the expected {1}", section.SerialNumber, SerialNumber));
							}
							else
							{
								//When baro we exit when we find EOF. The Dxt might have exceess measurement from previous baro
								if (section.ContainsEOF) { break; }
								continue;
							}
						
						}
						result.Add(section);

						//if we are dealing with Diver we can end when ever a data section has EOF
						if (dataLoggerType == DataLoggerType.Diver)
						{
							// A baro read does not stop at its own end marker; it runs until the
							// slot closes or no frame comes back.
							if (section.ContainsEOF) { break; }
						}
					}
				}
			}
			catch (Exception exc)
			{
				Dxt.Gateway.LogError(String.Format("Error in requesting {0} for {1}", frametype, SerialNumber), exc);
			}
			return result;
		}


		/// <summary>
		/// Each log line is prefixed with the gateway serial number, the Dxt MAC and this logger's
		/// serial number.
		/// </summary>
		private void LogInfo(string message)
		{
			log.Info(String.Format("[{0}][{1}][{2}] : {3}", Dxt.Gateway.SerialNumber, Dxt.Mac, SerialNumber, message));
		}

		private void LogWarning(string message, Exception e = null)
		{
			log.Warn(String.Format("[{0}][{1}][{2}] : {3}", Dxt.Gateway.SerialNumber, Dxt.Mac, SerialNumber, message), e);
		}

		private void LogError(string message, Exception e = null)
		{
			log.Error(String.Format("[{0}][{1}][{2}] : {3}", Dxt.Gateway.SerialNumber, Dxt.Mac, SerialNumber, message), e);
		}
	}
}
