/*
 * Drives one connected data logger through a shared Logger object held in m_logger. It reads and
 * writes the logger's settings, clock, location, ranges, firmware and calibration tables, and
 * downloads its memory into an export DAT file that SaveFileToDB then stores in the database. Most
 * device operations follow one pattern: Connect on m_logger, send one or a few commands, and
 * Disconnect, usually in a finally block. Settings read by ReadSettings stay cached on m_logger,
 * and later calls rely on them, such as type checks, memory block size, range validation and
 * partial-download decisions. Downloads read fixed-size memory blocks, append them to the export
 * file, report progress through the Downloading event and stop when CancelReadData is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using UnitConverter = ZenraTor.Units.UnitConverter;

namespace DiverOffice.BL
{
	/// <summary>
	/// The protected constructor makes callers use GetInstance, so one instance is shared. Every
	/// instance member works on the one Logger in m_logger, and its cached state carries from one
	/// call to the next.
	/// </summary>
	public class LoggerController : IDisposable
	{
		private static readonly NLog.Logger nLogger = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Size in bytes of one diagnostic section. ReadDiagnosticLifetimeData steps through its
		/// 49152-byte area in sections of this same size.
		/// </summary>
		private const int BYTESPERDIAGNOSTICDATAPARAMETER = 8192;

		/// <summary>
		/// Conductivity range values as sent to the device, always with a dot as decimal separator.
		/// The same literals appear in GetConductivityRangeList and
		/// GetConductivityRangeValueWithDotAsDelimiter.
		/// </summary>
		private const string CONDUCTIVITYWITHDOTASDELIMITEREIGHTY = "80.00";

		private const string CONDUCTIVITYWITHDOTASDELIMITERHUNDREDTWENTY = "120.00";

		private const string CONDUCTIVITYWITHDOTASDELIMITERTHIRTY = "30.000";

		private const string CONDUCTIVITYWITHDOTASDELIMITERTHREEHUNDRED = "300.00";

		private const int INVALIDID = -1;

		private const int MINIMUMSAMPLERATE4SMARTFUTURESTART = 15;

		private const string MINUS_SYMBOL = "-";

		private const int SECONDSFOR1DAY = 86400;

		/// <summary>
		/// 90 × 86400. ReadSettings counts a full-memory time up to this many seconds as a small
		/// sample interval.
		/// </summary>
		private const int SECONDSFOR90DAYS = 7776000;

		/// <summary>
		/// Shared instance created by GetInstance and cleared by Dispose. Several methods call
		/// through this field instead of this, which is the same object while the singleton is in
		/// use.
		/// </summary>
		private static LoggerController m_loggerController;

		private ApplicationUnitController m_applicationUnitController;

		/// <summary>
		/// ReadDataFileHeaderOnly sets this when the byte right after the header equals 253, and
		/// ReadSettings reads it to show a stopped 18 DXT baro as a future start. It reflects the
		/// most recent header read.
		/// </summary>
		private bool m_firstDataByteFD;

		private Logger m_logger;

		/// <summary>
		/// Database-side logger registry, used to look up, add and delete logger records and type
		/// information.
		/// </summary>
		private LoggerCollection m_loggerCollection;

		public bool CancelReadData { get; set; }

		/// <summary>
		/// Error code read from a smart interface cable with baro sensor during ReadSettings. A
		/// CommunicationException in that method is rethrown as a cable-defect exception for "1"
		/// and as a diver-not-connected exception for "2".
		/// </summary>
		public string ErrorCodeSmartInterfaceCable { get; private set; } = "0";


		/// <summary>
		/// Leakage current text read from the same cable during ReadSettings and logged in
		/// microamperes. It stays empty until then.
		/// </summary>
		public string LeakageCurrentSmartInterfaceCable { get; private set; } = "";


		/// <summary>
		/// These pass-through properties read and write the shared m_logger directly, so a value
		/// set here stays in effect for every later connect on it.
		/// </summary>
		public bool CommunicateToDiver
		{
			get
			{
				return m_logger.CommunicateToDiver;
			}
			set
			{
				m_logger.CommunicateToDiver = value;
			}
		}

		public int ComportTimeout
		{
			get
			{
				return m_logger.ComportTimeout;
			}
			set
			{
				m_logger.ComportTimeout = value;
			}
		}

		public TypeOfConnectedDevice ConnectedDevice
		{
			get
			{
				return m_logger.ConnectedDevice;
			}
			set
			{
				m_logger.ConnectedDevice = value;
			}
		}

		/// <summary>
		/// Identifier of the data series stored by SaveFileToDB. -1 means none, which HasDataSeries
		/// reports as false.
		/// </summary>
		public int DataSeriesID { get; private set; }

		/// <summary>
		/// Days until memory is full. ReadSettings sets it for fixed or averaging methods on a
		/// stopped logger when that time is at most 90 days, and sets 0 otherwise.
		/// </summary>
		public double DaysForSampleMethodTimeRange { get; private set; }

		public int DefaultReadingUnitTimeOut
		{
			get
			{
				return m_logger.DefaultReadingUnitSerialPortTimeOut;
			}
		}

		public int DiverGateTimeOut
		{
			get
			{
				return m_logger.DiverGateSerialPortTimeOut;
			}
		}

		public byte[] DxtAddress
		{
			get
			{
				return m_logger.DxtAddress;
			}
			set
			{
				m_logger.DxtAddress = value;
			}
		}

		public DxtController.DiverType DxtDiverType
		{
			get
			{
				return m_logger.DxtDiverType;
			}
			set
			{
				m_logger.DxtDiverType = value;
			}
		}

		/// <summary>
		/// True exactly when the last ReadSettings set DaysForSampleMethodTimeRange to a non-zero
		/// value.
		/// </summary>
		public bool IsSmallSampleMethodInterval { get; private set; }

		public int TypeID
		{
			get
			{
				return m_logger.TypeID;
			}
		}

		public UsbReadingUnit UsbReadingUnit
		{
			get
			{
				return m_logger.UsbReadingUnit;
			}
		}

		/// <summary>
		/// Protected so the shared instance comes from GetInstance. The Logger starts empty and is
		/// filled by the read methods.
		/// </summary>
		protected LoggerController()
		{
			m_loggerCollection = new LoggerCollection();
			m_logger = new Logger();
			DataSeriesID = -1;
		}

		/// <summary>
		/// Progress event raised by the download, calibration, diagnostic and firmware loops with a
		/// percentage and, for data downloads, a sample count. It is invoked directly, so a handler
		/// must be attached before those methods run.
		/// </summary>
		public event ProcessingEventHandler Downloading;

		/// <summary>
		/// Shuts down connected DataLogger objects, if they exist.
		/// Then deallocates its memory.
		/// </summary>
		public static void DisposeInstanceIfExists()
		{
			if (m_loggerController != null)
			{
				m_loggerController.Dispose();
				m_loggerController = null;
			}
		}

		/// <summary>
		/// Parses the leading character of a stored type string such as "2:..." as a decimal digit
		/// and casts it to ConductivityType. An empty string gives Normal; a non-digit first
		/// character makes Convert.ToInt32 throw FormatException.
		/// </summary>
		public static ConductivityType GetConductivityType(string conductivityTypeString)
		{
			ConductivityType conductivityType = ConductivityType.Normal;
			if (conductivityTypeString.Length >= 1)
			{
				conductivityType = (ConductivityType)Convert.ToInt32(conductivityTypeString.Substring(0, 1), 10);
			}
			return conductivityType;
		}

		/// <summary>
		/// Builds the display form: digit, colon and localized name. The digit prefix is the same
		/// one GetConductivityType reads back, and values other than Normal and Special throw.
		/// </summary>
		public static string GetConductivityTypeString(ConductivityType conductivityType)
		{
			string result;
			switch (conductivityType)
			{
				case ConductivityType.Normal:
					result = "1:" + AppStrings.appParameterConductivityName;
					break;
				case ConductivityType.Special:
					result = "2:" + AppStrings.appParameterSpecificConductivityName;
					break;
				default:
					throw new Exception();
			}
			return result;
		}

		/// <summary>
		/// Creates the shared instance on first use. After Dispose or DisposeInstanceIfExists, the
		/// next call builds a new controller with an empty Logger.
		/// </summary>
		public static LoggerController GetInstance()
		{
			if (m_loggerController == null)
			{
				m_loggerController = new LoggerController();
			}
			return m_loggerController;
		}

		/// <summary>
		/// Uses the location name cached on m_logger and does not connect. An existing name only
		/// has its letter case updated in the database, reported through updatedLocationName, and
		/// the result is false. A new name registers the logger if needed and adds a location,
		/// flagged as barometric for 18 or 22 DXT baros and baros; the result is true when the add
		/// returns a location.
		/// </summary>
		public bool AddLoggerLocation(out string updatedLocationName)
		{
			bool result = false;
			updatedLocationName = string.Empty;
			Logger logger = m_logger;
			LocationController locationController = LocationController.GetInstance();
			if (locationController.DoesLocationNameExist(logger.Location))
			{
				if (locationController.UpdateLocationNameFontCase(logger.Location))
				{
					updatedLocationName = logger.Location;
				}
			}
			else
			{
				if (!DoesLoggerExist())
				{
					AddLogger();
				}
				Location location = new Location(logger.Location, Is18DxtBaro() || Is22DxtBaro() || IsBaro());
				if (locationController.AddNewLocation(location) != null)
				{
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Decides whether the last data series may be downloaded partially. Only divers with
		/// absolute pressure and a sample method starting with "T" qualify, and only when the
		/// sample interval exceeds 4. A method string shorter than four characters returns false.
		/// </summary>
		public bool AllowPartialDataDownload()
		{
			bool result = false;
			if (m_loggerController.IsDiverWithAbsPressure())
			{
				double convertedValue = 0.0;
				m_loggerController.GetDataSeriesSampleMethodAndRate(out var sampleMethod, out var sampleRate);
				if (sampleMethod.Length < 4)
				{
					return false;
				}
				if (sampleMethod.Substring(0, 1) == "T")
				{
					if (sampleMethod.Substring(1, 3) == "   " || sampleMethod.Substring(0, 2) == "TR")
					{
						// Time-based method with no embedded rate: the data-series rate is split
						// on non-word characters and each part is weighted as days, hours,
						// minutes, seconds and tenths. For example, parts 00,00,10,00,0 give 600
						// seconds, which passes the above-4 test.
						string[] sampleRateParts = Regex.Split(sampleRate, "\\W+");
						double[] secondsPerUnit = new double[5] { 86400.0, 3600.0, 60.0, 1.0, 0.1 };
						int unitIndex = 0;
						foreach (string source in sampleRateParts)
						{
							convertedValue += int.Parse(source) * secondsPerUnit[unitIndex++];
						}
						result = convertedValue > 4.0;
					}
					else
					{
						// Otherwise characters 1 to 3 of the method hold the rate. They are parsed
						// into a unit and a value, and the value is compared with 4.0 as is,
						// without converting to seconds.
						string text = sampleMethod.Substring(1, 1);
						sampleRate = sampleMethod.Substring(1, 3);
						SamplingMethod.GetUnitAndValueFromSampleRate(sampleRate, ref text, ref convertedValue);
						result = convertedValue > 4.0;
					}
				}
			}
			return result;
		}

		public bool BackupMemoryAvailable()
		{
			return m_logger.BackupMemoryAvailable;
		}

		public bool DeleteLogger(int loggerId)
		{
			return m_loggerCollection.DeleteLogger(loggerId);
		}

		/// <summary>
		/// Releases the unit controller and logger collection, drops the Logger and clears the
		/// static instance, so the next GetInstance creates a new controller.
		/// </summary>
		public void Dispose()
		{
			if (m_applicationUnitController != null)
			{
				m_applicationUnitController.Dispose();
				m_applicationUnitController = null;
			}
			if (m_loggerCollection != null)
			{
				m_loggerCollection.Dispose();
				m_loggerCollection = null;
			}
			m_logger = null;
			m_loggerController = null;
		}

		/// <summary>
		/// Real-time data is offered for divers with absolute pressure, except the 18 and 22 DXT
		/// baros.
		/// </summary>
		public bool DiverSupportRealTimeData()
		{
			bool result = false;
			if (m_loggerController.IsDiverWithAbsPressure() && !m_loggerController.Is18DxtBaro() && !m_loggerController.Is22DxtBaro())
			{
				result = true;
			}
			return result;
		}

		public bool DoesDiverSupportAveragingSampleMethod()
		{
			return m_logger.DoesDiverSupportAveragingSampleMethod();
		}

		public bool DoesLoggerSupport2BytesLocationName()
		{
			return m_logger.LoggerSupports2BytesCharacter();
		}

		/// <summary>
		/// Reads current values in one connection. With a smart interface cable that has a baro
		/// sensor, the cable's baro values are appended after the diver's values in a new
		/// collection sized for both. Otherwise the diver's collection is returned unchanged.
		/// </summary>
		public ActualValueCollection DownloadActualData()
		{
			try
			{
				m_logger.Connect();
				ActualValueCollection actualData = m_logger.DownloadActualData();
				if (m_logger.GetUsbReadingUnit()?.Type == TypeOfReadingUnit.InterfaceCableWithBaroSensor)
				{
					int valueIndex = 0;
					ActualValueCollection actualValueCollection = m_logger.GetBaroPressureInterfaceCable();
					ActualValueCollection actualValueCollection2 = new ActualValueCollection(actualData.Count + actualValueCollection.Count);
					foreach (ParameterActualValue item in actualData)
					{
						actualValueCollection2[valueIndex++] = item;
					}
					foreach (ParameterActualValue item2 in actualValueCollection)
					{
						actualValueCollection2[valueIndex++] = item2;
					}
					return actualValueCollection2;
				}
				return actualData;
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		/// <summary>
		/// Downloads logger memory into an export DAT file and can resume through
		/// lastSuccesfullBlock and paramFileName. A value of 0 starts a new file with the header;
		/// any other value appends to the named file from the block after lastSuccesfullBlock. The
		/// header is read first in short connections, then the port is reopened at the negotiated
		/// baud rate for block reads. Returns false when the header is shorter than 22 bytes,
		/// otherwise true unless CancelReadData was set; paramEOF reports whether the logger
		/// signalled end of data.
		/// </summary>
		public bool DownloadData(DataDownloadMethod downloadDataMethod, TypeOfConnectedDevice typeOfConnectedDevice, DateTime maxEndTimeDataSeries, ref int lastSuccesfullBlock, ref string paramFileName, bool paramDxtworkaroundNeeded, ref bool paramEOF, Baudrate baudRate)
		{
			ProjectController instance = ProjectController.Instance;
			string exportFolderName = instance.GetExportFolderName();
			ExportDatFile exportDatFile = new ExportDatFile();
			paramEOF = false;
			bool result;
			int blockAddress = 0;
			int dxtAddressOffset = 0;
			int actualSize = 0;
			int firstBlockDataSize = 0;
			bool endOfFile = false;
			// Single byte written as the whole data part when nothing was recorded.
			byte[] dataBlockBytes = new byte[1] { 253 };
			int memoryBlockSize = GetMemoryBlockSize();
			DataSeriesSettings dataSeriesSettingInDatFile;
			bool readSucceeded = false;
			try
			{
				SetDataDownloadMethod(downloadDataMethod);
				// Reads only the header blocks, which also refreshes m_firstDataByteFD. An empty
				// logger leaves bytesHeader empty, so the length check below returns false.
				ReadDataFileHeaderOnly(out var bytesHeader, out var bytesAllData, memoryBlockSize, out var _, out var _);
				if (bytesHeader.Length < 22)
				{
					return false;
				}
				LoggerDataFile loggerDataFile = new LoggerDataFile(bytesHeader);
				dataSeriesSettingInDatFile = loggerDataFile.ReadDataSeriesSettingInDatFile();
				// A location equal to the fixed marker string is replaced by the special location
				// read from the device. hasSpecialLocationName then makes the method append that
				// name to the file at the end.
				dataSeriesSettingInDatFile.Location = GetSpecialLocationName(out var hasSpecialLocationName, dataSeriesSettingInDatFile.Location, downloadDataMethod);
				// A fresh start generates a new file name; a resumed download keeps the caller's
				// name.
				if (string.IsNullOrEmpty(paramFileName) || lastSuccesfullBlock == 0)
				{
					paramFileName = instance.GetExportFileName(dataSeriesSettingInDatFile.Location, m_logger.SerialNumber, CompStatus: false);
				}
				dataSeriesSettingInDatFile.CheckTypeIdInSerialInformation(m_logger.TypeID);
				LoggerUnchangeableInformation loggerUnchangeableInformation = new LoggerUnchangeableInformation(dataSeriesSettingInDatFile.SerialInformation);
				// Data starts right after the header, so the header length is also the first data
				// address unless DownloadNewData moves it.
				int headerLength = (blockAddress = bytesHeader.Length);
				int bytesPerSample;
				// Without a gap, each sample holds two bytes per parameter; with a gap, one extra
				// byte per sample is counted. Only a gap-free series in New mode can have its
				// start moved past already-downloaded data.
				if (!dataSeriesSettingInDatFile.HasGap())
				{
					bytesPerSample = loggerUnchangeableInformation.NumberOfParameters * 2;
					if (downloadDataMethod == DataDownloadMethod.New)
					{
						DownloadNewData(ref bytesHeader, ref blockAddress, maxEndTimeDataSeries, loggerUnchangeableInformation);
					}
				}
				else
				{
					bytesPerSample = loggerUnchangeableInformation.NumberOfParameters * 2 + 1;
				}
				// The expected size only drives the progress percentage. Recorded samples are
				// capacity minus free memory: capacity 24000 with 23900 left and 4 bytes per
				// sample gives 400 bytes.
				int capacity = m_logger.Capacity;
				int samplesRecorded = capacity - m_logger.MemoryLeft;
				int expectedDataSize = bytesPerSample * samplesRecorded;
				double sampleIntervalSeconds = 0.0;
				// For backup downloads, the size comes from the header's start and end times
				// instead: a one-hour span at 600 seconds is 6 + 1 = 7 samples. A zero interval
				// sets the size to 1, which avoids dividing by zero and keeps the empty-data
				// shortcut below from running.
				if (downloadDataMethod == DataDownloadMethod.Backup)
				{
					string[] sampleRateParts = Regex.Split(dataSeriesSettingInDatFile.SampleRate, "\\W+");
					double[] secondsPerUnit = new double[5] { 86400.0, 3600.0, 60.0, 1.0, 0.1 };
					int unitIndex = 0;
					string[] sampleRatePartsCopy = sampleRateParts;
					foreach (string source in sampleRatePartsCopy)
					{
						sampleIntervalSeconds += int.Parse(source) * secondsPerUnit[unitIndex++];
					}
					if (sampleIntervalSeconds == 0.0)
					{
						expectedDataSize = 1;
					}
					else
					{
						expectedDataSize = bytesPerSample * (int)((dataSeriesSettingInDatFile.EndTime - dataSeriesSettingInDatFile.StartTime).TotalSeconds / sampleIntervalSeconds + 1.0);
					}
				}
				// Upper bound for block addresses: the header plus a full memory of samples. The
				// block loop stops once the address passes it.
				int maxOffset = bytesHeader.Length + bytesPerSample * capacity;
				// Only a fresh download with no existing file creates the file and writes the
				// header. Otherwise the existing file is opened for appending and the header is
				// not written again.
				if (lastSuccesfullBlock == 0 && !File.Exists(paramFileName))
				{
					paramFileName = exportDatFile.ExportFileBegin(exportFolderName, paramFileName);
					exportDatFile.ExportDatWriteData(bytesHeader, bytesHeader.Length);
				}
				else
				{
					exportDatFile.ExportFileAppend(paramFileName);
				}
				// Opens the data connection, possibly at 19200 baud. The header reads above used
				// their own short connections.
				ConnectToDiverForDataDownload(baudRate, typeOfConnectedDevice);
				// When nothing was recorded and NonCorrupt was not requested, the data part is
				// just the byte 253 and the download ends without reading blocks. NonCorrupt
				// instead reads up to a full memory.
				if (expectedDataSize == 0 && downloadDataMethod != DataDownloadMethod.NonCorrupt)
				{
					exportDatFile.ExportDatWriteData(dataBlockBytes, 1);
					endOfFile = (paramEOF = true);
				}
				else
				{
					ProcessEventArgs processEvent = new ProcessEventArgs();
					if (expectedDataSize == 0 && downloadDataMethod == DataDownloadMethod.NonCorrupt)
					{
						expectedDataSize = bytesPerSample * m_logger.Capacity;
					}
					// On a fresh start the header usually ends inside a block, so the block
					// holding the end of the header is read and only the bytes after the header
					// are written. Example: a 300-byte header with 128-byte blocks gives first
					// block 256; 44 bytes are skipped, actualSize minus 44 bytes are written, and
					// reading continues at 384.
					if (lastSuccesfullBlock == 0)
					{
						int firstBlockAddress = blockAddress / memoryBlockSize * memoryBlockSize;
						// With the DXT workaround, addresses from 32768 to 65535 are requested
						// with 65536 added. The address kept for resuming and for progress stays
						// unshifted.
						if (paramDxtworkaroundNeeded && blockAddress >= 32768 && blockAddress <= 65535)
						{
							dxtAddressOffset = 65536;
						}
						else
						{
							dxtAddressOffset = 0;
						}
						m_logger.GetLoggerData(memoryBlockSize, out var logData, firstBlockAddress + dxtAddressOffset, out actualSize, out endOfFile);
						firstBlockDataSize = actualSize - (blockAddress - firstBlockAddress);
						byte[] firstBlockData = new byte[firstBlockDataSize];
						Buffer.BlockCopy(logData, blockAddress - firstBlockAddress, firstBlockData, 0, firstBlockDataSize);
						exportDatFile.ExportDatWriteData(firstBlockData, firstBlockDataSize);
						blockAddress = firstBlockAddress + memoryBlockSize;
						paramEOF = endOfFile;
						if (endOfFile)
						{
							lastSuccesfullBlock = blockAddress;
						}
					}
					else
					{
						// A resumed download continues with the block after the last one written.
						blockAddress = lastSuccesfullBlock + memoryBlockSize;
					}
					// The loop ends on end of data, on cancellation or once the address passes
					// maxOffset. Each pass reads one block, writes it unless cancelled, records it
					// as the last successful block and may raise progress.
					while (!endOfFile && !CancelReadData && blockAddress <= maxOffset)
					{
						if (paramDxtworkaroundNeeded && blockAddress >= 32768 && blockAddress <= 65535)
						{
							dxtAddressOffset = 65536;
						}
						else
						{
							dxtAddressOffset = 0;
						}
						readSucceeded = false;
						readSucceeded = m_logger.GetLoggerData(memoryBlockSize, out var logData, blockAddress + dxtAddressOffset, out actualSize, out endOfFile);
						// In NonCorrupt mode, a failed read keeps data only up to the first 0xFF
						// byte, trimmed back to a whole sample, then marks the end. Example:
						// header 300, 4 bytes per sample, block at 384, first 0xFF at index 50.
						// The data offset is 384 + 50 - 300 = 134, and 134 % 4 = 2, so 48 bytes
						// are kept, the end byte goes at index 48 and 49 bytes are written.
						if (!readSucceeded && downloadDataMethod == DataDownloadMethod.NonCorrupt)
						{
							int firstEmptyByteIndex = Array.IndexOf(logData, (byte)byte.MaxValue);
							actualSize = firstEmptyByteIndex - (blockAddress + dxtAddressOffset + firstEmptyByteIndex - bytesHeader.Length) % bytesPerSample;
							logData[actualSize] = LoggerCommand.DataEndByte;
							logData = logData.SubArray(0, ++actualSize);
							endOfFile = true;
						}
						paramEOF = endOfFile;
						// Recorded before the write. A resumed call starts at this address plus
						// one block.
						lastSuccesfullBlock = blockAddress;
						blockAddress += memoryBlockSize;
						if (!CancelReadData)
						{
							exportDatFile.ExportDatWriteData(logData, actualSize);
						}
						// Percent is the next address against header plus expected data, capped at
						// 100. The event fires when the percent changes or more than 66 samples
						// have passed since the last report.
						int percent = blockAddress * 100 / (expectedDataSize + bytesHeader.Length);
						int samplesTaken = (lastSuccesfullBlock - bytesHeader.Length) / bytesPerSample;
						if (percent > 100)
						{
							percent = 100;
						}
						if (processEvent.Percent != percent || samplesTaken > processEvent.SamplesTaken + 66)
						{
							processEvent.Percent = percent;
							processEvent.SamplesTaken = samplesTaken;
							Downloading(this, processEvent);
						}
					}
					// Final 100% report. The sample count adds the size of the last block read to
					// its address.
					if (!CancelReadData)
					{
						processEvent.Percent = 100;
						processEvent.SamplesTaken = (lastSuccesfullBlock + actualSize - bytesHeader.Length) / bytesPerSample;
						Downloading(this, processEvent);
					}
				}
				// A special location name is appended after the data as UTF-8 bytes.
				if (hasSpecialLocationName)
				{
					byte[] locationBytes = new byte[dataSeriesSettingInDatFile.Location.Length * 2];
					locationBytes = Encoding.UTF8.GetBytes(dataSeriesSettingInDatFile.Location);
					exportDatFile.ExportDatWriteData(locationBytes, locationBytes.Length);
				}
				result = !CancelReadData;
			}
			catch (ArgumentException)
			{
				throw;
			}
			finally
			{
				// The file is only finished when not cancelled. If the last loop read reported
				// success, the baud rate is set back to 9600 before disconnecting; otherwise only
				// the port is closed.
				if (!CancelReadData)
				{
					exportDatFile.ExportFileEnd();
				}
				if (readSucceeded)
				{
					DisconnectFromDiverForDataDownload();
				}
				else
				{
					m_logger.Disconnect();
				}
			}
			// A second short connection records where the next partial download should begin. This
			// happens only for series that allow it, have no gap, were not cancelled and had more
			// than one data byte in the first block. The position passed is the address of the
			// last block read plus its size.
			try
			{
				m_logger.Connect();
				if (AllowPartialDataDownload() && !dataSeriesSettingInDatFile.HasGap() && !CancelReadData && firstBlockDataSize > 1)
				{
					UpdateNewDataDownloadSettings(blockAddress - memoryBlockSize + actualSize, dataSeriesSettingInDatFile);
				}
			}
			finally
			{
				m_logger.Disconnect();
			}
			return result;
		}

		/// <summary>
		/// Resumable download through a reading unit. The caller keeps headerRead,
		/// lastSuccessfulBlock, exportDatFile and dataSeriesSettings between calls and passes the
		/// bytes already held in allDataHeader. The first call parses or reads the header, creates
		/// the DAT file and writes the header; every call then reads blocks from the one after
		/// lastSuccessfulBlock. Cancelling deletes the file, reaching end of data finishes it, and
		/// stopping at maxOffset does not call ExportFileEnd.
		/// </summary>
		public bool DownloadDataSimple(DateTime maxEndTimeDataSeries, ref int lastSuccessfulBlock, ref ExportDatFile exportDatFile, ref bool datEndOfFile, Baudrate baudRate, ref bool headerRead, ref DataSeriesSettings dataSeriesSettings, byte[] allDataHeader)
		{
			ProjectController instance = ProjectController.Instance;
			ProcessEventArgs processEvent = new ProcessEventArgs();
			datEndOfFile = false;
			bool result;
			int blockAddress = 0;
			int actualSize = 0;
			int dataBytesAfterHeader = 0;
			int memoryBlockSize = GetMemoryBlockSize();
			bool readSucceeded = false;
			try
			{
				if (!headerRead)
				{
					LoggerDataFile loggerDataFile = new LoggerDataFile(allDataHeader);
					ReadDataHeader(out lastSuccessfulBlock, out headerRead, ref allDataHeader, ref actualSize, memoryBlockSize, out var dataHeader, ref loggerDataFile);
					dataSeriesSettings = loggerDataFile.ReadDataSeriesSettingInDatFile();
					dataSeriesSettings.Location = GetSpecialLocationName(out var hasSpecialLocationName, dataSeriesSettings.Location, DataDownloadMethod.All);
					dataSeriesSettings.HasSpecialLocationName = hasSpecialLocationName;
					CreateDatFile(exportDatFile, dataSeriesSettings, instance);
					exportDatFile.ExportDatWriteData(allDataHeader, allDataHeader.Length);
					dataSeriesSettings.CheckTypeIdInSerialInformation(m_logger.TypeID);
					// End of data is already known when byte 253 occurs anywhere in the bytes read
					// so far. In that case no block is read.
					datEndOfFile = Array.IndexOf(allDataHeader, (byte)253) > -1;
				}
				// Sizes come from the channel count and free memory cached on m_logger, not from
				// the file header.
				GetLoggerMemoryConfig(dataSeriesSettings, out var maxOffset, out var totalBytes, out dataBytesAfterHeader);
				UpdateProgressBar(lastSuccessfulBlock, totalBytes, processEvent);
				blockAddress = lastSuccessfulBlock + memoryBlockSize;
				if (!datEndOfFile)
				{
					ConnectToDiverForDataDownload(baudRate, TypeOfConnectedDevice.ReadingUnit);
					while (!datEndOfFile && !CancelReadData && blockAddress <= maxOffset)
					{
						readSucceeded = m_logger.GetLoggerData(memoryBlockSize, out var logData, blockAddress, out actualSize, out datEndOfFile);
						lastSuccessfulBlock = blockAddress;
						blockAddress += memoryBlockSize;
						exportDatFile.ExportDatWriteData(logData, actualSize);
						UpdateProgressBar(lastSuccessfulBlock, totalBytes, processEvent);
					}
					if (!CancelReadData)
					{
						// Setting lastSuccessfulBlock to totalBytes shows 100% at the end, and the
						// caller gets that value back through the ref parameter.
						lastSuccessfulBlock = totalBytes;
						UpdateProgressBar(lastSuccessfulBlock, totalBytes, processEvent);
					}
				}
				if (dataSeriesSettings.HasSpecialLocationName)
				{
					byte[] locationBytes = new byte[dataSeriesSettings.Location.Length * 2];
					locationBytes = Encoding.UTF8.GetBytes(dataSeriesSettings.Location);
					exportDatFile.ExportDatWriteData(locationBytes, locationBytes.Length);
				}
				result = !CancelReadData;
			}
			catch (ArgumentException ex)
			{
				nLogger.Error(ex, "DownloadDataSimple(...)");
				throw;
			}
			finally
			{
				if (CancelReadData)
				{
					nLogger.Info("Download cancelled. Delete DAT file: " + exportDatFile.Filename);
					exportDatFile.DeleteFile();
				}
				else if (datEndOfFile)
				{
					exportDatFile.ExportFileEnd();
				}
				if (readSucceeded)
				{
					DisconnectFromDiverForDataDownload();
				}
				else
				{
					m_logger.Disconnect();
				}
			}
			// Same partial-download update as in DownloadData, here gated on the recorded data
			// size from GetLoggerMemoryConfig being more than one byte.
			try
			{
				m_logger.Connect();
				if (AllowPartialDataDownload() && !dataSeriesSettings.HasGap() && !CancelReadData && dataBytesAfterHeader > 1)
				{
					UpdateNewDataDownloadSettings(blockAddress - memoryBlockSize + actualSize, dataSeriesSettings);
				}
			}
			finally
			{
				m_logger.Disconnect();
			}
			return result;
		}

		/// <summary>
		/// If allDataHeader holds no header yet, the header blocks are read from the device, and
		/// allDataHeader and lastSuccessfulBlock are replaced with what was read. Otherwise the
		/// existing bytes are reused: the header is copied out and lastSuccessfulBlock becomes the
		/// start of the last block held. For example, 384 bytes held in 128-byte blocks gives 256.
		/// </summary>
		private void ReadDataHeader(out int lastSuccessfulBlock, out bool headerRead, ref byte[] allDataHeader, ref int actualSize, int memoryBlockSize, out byte[] dataHeader, ref LoggerDataFile loggerDataFile)
		{
			int headerSize;
			if (loggerDataFile.IsLoggerDataFileEmpty(out headerSize))
			{
				nLogger.Info("No header yet. Read it.");
				headerRead = ReadDataFileHeaderOnly(out dataHeader, out allDataHeader, memoryBlockSize, out lastSuccessfulBlock, out actualSize);
				loggerDataFile = new LoggerDataFile(dataHeader);
			}
			else
			{
				nLogger.Info($"Header (size: {headerSize}) already read with settings.");
				int dataHeaderSize = headerSize;
				lastSuccessfulBlock = allDataHeader.Length - memoryBlockSize;
				dataHeader = new byte[dataHeaderSize];
				Array.Copy(allDataHeader, 0, dataHeader, 0, dataHeaderSize);
				headerRead = true;
			}
		}

		/// <summary>
		/// Only acts when the export object has no file name yet. A name is derived from location
		/// and serial number, and the file is begun only if no file with that name exists.
		/// </summary>
		private void CreateDatFile(ExportDatFile exportDatFile, DataSeriesSettings dataSeriesSettings, ProjectController projectController)
		{
			if (string.IsNullOrEmpty(exportDatFile.Filename))
			{
				string exportFileName = projectController.GetExportFileName(dataSeriesSettings.Location, m_logger.SerialNumber, CompStatus: false);
				if (!File.Exists(exportFileName))
				{
					exportFileName = exportDatFile.ExportFileBegin(projectController.GetExportFolderName(), exportFileName);
					nLogger.Info("Created file for data download: " + exportFileName);
				}
			}
		}

		/// <summary>
		/// Reads each calibration area listed in PointerCalibrationData block by block, using
		/// 7-byte addresses, and joins them into a buffer of MaxSizeCalibrationData bytes. The
		/// buffer is returned at full size even when fewer bytes were read. Reading an area stops
		/// at its end marker, on cancellation or once the offset passes the maximum size.
		/// </summary>
		public byte[] DownloadFactoryCalibrationData(ref bool cancelled, ref bool dataEnd)
		{
			List<int> list = new List<int>(m_logger.PointerCalibrationData);
			int maxSizeCalibrationData = m_logger.MaxSizeCalibrationData;
			int memoryBlockSize = GetMemoryBlockSize();
			int blockOffset = 0;
			int bytesCopied = 0;
			int actualSize = 0;
			dataEnd = false;
			byte[] calibrationData = new byte[maxSizeCalibrationData];
			try
			{
				m_logger.Connect();
				ProcessEventArgs processEvent = new ProcessEventArgs();
				foreach (int item in list)
				{
					blockOffset = 0;
					dataEnd = false;
					while (!dataEnd && !CancelReadData && blockOffset <= maxSizeCalibrationData)
					{
						if (!m_logger.GetLoggerDataFrom7ByteAddress(memoryBlockSize, out var logData, item + blockOffset, out actualSize, out dataEnd))
						{
							int firstEmptyByteIndex = Array.IndexOf(logData, (byte)255);
							logData = logData.SubArray(0, firstEmptyByteIndex);
							dataEnd = true;
						}
						logData.CopyTo(calibrationData, bytesCopied);
						bytesCopied += logData.Count();
						blockOffset += memoryBlockSize;
						// Progress is the bytes copied over all areas against the maximum size,
						// raised only when the percent changes.
						int percent = bytesCopied * 100 / maxSizeCalibrationData;
						if (percent > 100)
						{
							percent = 100;
						}
						if (processEvent.Percent != percent)
						{
							processEvent.Percent = percent;
							Downloading(this, processEvent);
						}
					}
				}
				if (!CancelReadData)
				{
					processEvent.Percent = 100;
					Downloading(this, processEvent);
				}
			}
			finally
			{
				// cancelled is set even when an exception leaves the method.
				cancelled = CancelReadData;
				m_logger.Disconnect();
			}
			return calibrationData;
		}

		/// <summary>
		/// Forces the DXT diver type to Baro before connecting and sends the radio-off command with
		/// diver communication turned on. A CommunicationException from that command is ignored,
		/// and the method returns true.
		/// </summary>
		public bool DxtSwtichOffRadio()
		{
			DxtDiverType = DxtController.DiverType.Baro;
			m_logger.Connect();
			CommunicateToDiver = true;
			try
			{
				m_logger.DxtSwitchOffRadio();
			}
			catch (CommunicationException)
			{
			}
			m_logger.Disconnect();
			return true;
		}

		public string ExecuteFirmwareUpdate()
		{
			string result = string.Empty;
			try
			{
				m_logger.Connect();
				result = m_logger.ExecuteFirmwareUpdate();
			}
			finally
			{
				m_logger.Disconnect();
			}
			return result;
		}

		/// <summary>
		/// Parses the device clock string with Utility.GetDateTimeFromString. The port is closed
		/// even if parsing fails.
		/// </summary>
		public DateTime GetClock()
		{
			try
			{
				m_logger.Connect();
				return Utility.GetDateTimeFromString(m_logger.GetClock());
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		/// <summary>
		/// Runs each dot-delimited range value through CultureManager so it matches the current
		/// culture.
		/// </summary>
		public ArrayList GetConductivityRangeListWithCultureSeperator()
		{
			ArrayList conductivityRangeList = GetConductivityRangeList();
			for (int i = 0; i < conductivityRangeList.Count; i++)
			{
				string text = conductivityRangeList[i] as string;
				text = CultureManager.ConvertDoubleWithDotSeperatorToCurrentCultureValue(text);
				conductivityRangeList[i] = text;
			}
			return conductivityRangeList;
		}

		/// <summary>
		/// Returns the data-series rate and method cached on m_logger; nothing is read from the
		/// device.
		/// </summary>
		public void GetDataSeriesSampleMethodAndRate(out string strSampleMethod, out string strSampleRate)
		{
			strSampleRate = m_logger.SampleRateDataSeries;
			strSampleMethod = m_logger.SampleMethodDataSeries;
		}

		/// <summary>
		/// Reads firmware, type, capacity, monitoring-point name and free memory over a DiverGate
		/// with its serial timeout. readStep tracks progress: if communication fails during the
		/// status and memory read, the values read so far are returned with samplesLeft equal to
		/// capacity, and the result is true. If Init fails, false is returned with capacity 24000
		/// and empty strings, and typeId stays -1. Failures at other steps raise a new
		/// CommunicationException, and unit conversion errors become CustomBLException.
		/// </summary>
		public bool GetDxtLocationCapacitySamplesLeft(out string locationName, out int capacity, out int samplesLeft, out string firmwareVersion, out int typeId)
		{
			int readStep = 0;
			typeId = -1;
			int readCapacity = 0;
			string readFirmwareVersion = string.Empty;
			string readLocationName = string.Empty;
			try
			{
				m_logger.CommunicateToDiver = true;
				m_logger.ComportTimeout = m_logger.DiverGateSerialPortTimeOut;
				m_logger.Connect();
				if (m_logger.Init())
				{
					firmwareVersion = (readFirmwareVersion = m_logger.FirmwareVersion);
					nLogger.Info("Firmware version: " + m_logger.FirmwareVersion);
					typeId = m_logger.TypeID;
					// Capacity comes from the type table for this type ID, not from the device.
					capacity = (readCapacity = Logger.GetDiverCapacity(typeId));
					nLogger.Info($"Capacity: {capacity}");
					readStep = 1;
					locationName = (readLocationName = m_logger.GetDxtLocation());
					nLogger.Info("Monitoring Point: " + locationName);
					readStep = 2;
					m_logger.ReadStatusAndMemory(capacity);
					readStep = 3;
					samplesLeft = m_logger.MemoryLeft;
					nLogger.Info($"Samples left: {samplesLeft}");
					return true;
				}
				locationName = (firmwareVersion = string.Empty);
				samplesLeft = 0;
				capacity = 24000;
				return false;
			}
			catch (UnitConverter.UnitConvertException ex)
			{
				nLogger.Error(ex);
				throw new CustomBLException(ex.Message);
			}
			catch (CommunicationException ex2)
			{
				nLogger.Info("Unable to connect to Diver/Baro on DXT");
				nLogger.Error(ex2);
				if (readStep == 2)
				{
					samplesLeft = readCapacity;
					capacity = readCapacity;
					firmwareVersion = readFirmwareVersion;
					locationName = readLocationName;
					return true;
				}
				throw new CommunicationException();
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		public string GetLoggerNameByType(int loggerTypeId)
		{
			return m_loggerCollection.GetLoggerNameByType(loggerTypeId, AppStrings.appMsgQAQCUnknown);
		}

		public int GetLoggerNumberOfChannels()
		{
			return m_logger.NumberOfChannels;
		}

		public string GetLoggerProductIdByTypeAndRange(int loggerTypeId, double pressureRange)
		{
			return m_loggerCollection.GetLoggerProductIdByTypeAndRange(loggerTypeId, pressureRange);
		}

		/// <summary>
		/// Block size per read depends on the path to the device. A DiverGate always gets 64; a
		/// reading unit gets 128 and any other device 64, both raised to 256 for type IDs 19 and
		/// above. Example: a reading unit with type 21 gets 256.
		/// </summary>
		public int GetMemoryBlockSize()
		{
			int result = 64;
			switch (m_logger.ConnectedDevice)
			{
				case TypeOfConnectedDevice.ReadingUnit:
					result = 128;
					break;
				case TypeOfConnectedDevice.DiverGate:
					result = 64;
					return result;
			}
			if (m_logger.TypeID >= 19)
			{
				result = 256;
			}
			return result;
		}

		/// <summary>
		/// Checks run in this order and the first match wins, so a diver matching several tests
		/// gets the earlier category.
		/// </summary>
		public MethodListCategory GetMethodCategory()
		{
			if (Is19TDDiver())
			{
				return MethodListCategory.TD19;
			}
			if (Is21TDDiver())
			{
				return MethodListCategory.TD21;
			}
			if (IsMicroOrCeraDiver())
			{
				return MethodListCategory.Micro15_Cera16;
			}
			if (Is17CTDDiver())
			{
				return MethodListCategory.CTD17;
			}
			if (Is24CTDDiver())
			{
				return MethodListCategory.CTD24;
			}
			if (IsOldTDDiver())
			{
				return MethodListCategory.OldTD;
			}
			if (IsMiniDiver() || IsFlowmanOrRainman())
			{
				return MethodListCategory.Fixed;
			}
			return MethodListCategory.NotTD;
		}

		/// <summary>
		/// Reads all settings with bypassGetClock set to true, so no clock reads or future-start
		/// adjustments run. Only status, firmware version and serial information are kept, and the
		/// returned flag is ReadSettings' result.
		/// </summary>
		public (bool HasNewFirmware, LocationLoggerSettings LoggerSettings) GetObjectLogger(DxtController.DiverType diverType)
		{
			DxtDiverType = diverType;
			bool hasNewFirmware = true;
			bool result = ReadSettings(hasNewFirmware, out var typeName, out var serialNumber, out var locationName, out var sampleRateUnitIndex, out var sampleRateValue, out var sampleMethod, out var thresholdValue, out var loggerStatus, out var memoryLeft, out var memoryCapacity, out var altitudeValue, out var altitudeUnit, out var pressureRange, out var pressureRangeUnit, out var conductivityRange, out var conductivityRangeUnit, out var conductivityType, out var batteryAvailable, out var lowBattery, out var firmwareVersion, out var fastSampleRateUnitIndex, out var fastSampleRateValue, out var startDiverTime, out var stopDiverTime, out var totalisation, out var backupMemoryAvailable, out var instrumentNumber, out var serialInformation, out var _);
			LocationLoggerSettings loggerSettings = new LocationLoggerSettings
			{
				Status = loggerStatus,
				FirmwareVersion = firmwareVersion,
				SerialInformation = serialInformation
			};
			return (result, loggerSettings);
		}

		public string GetSerialNumber()
		{
			try
			{
				m_logger.Connect();
				string serialNumber = m_logger.GetSerialNumber();
				m_logger.Disconnect();
				return serialNumber;
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		/// <summary>
		/// Derives the smart future start time from the header's series settings and the number of
		/// recorded samples. When the header cannot be read, it returns the current time.
		/// </summary>
		public DateTime GetSmartFutureStartTime()
		{
			if (!ReadDataFileHeaderOnly(out var bytesHeader, out var _, GetMemoryBlockSize(), out var _, out var _))
			{
				return DateTime.Now;
			}
			LoggerDataFile loggerDataFile = new LoggerDataFile(bytesHeader);
			DataSeriesSettings dataSeriesSettingInDatFile = loggerDataFile.ReadDataSeriesSettingInDatFile();
			return dataSeriesSettingInDatFile.GetSmartFutureStartTime(m_logger.Capacity - m_logger.MemoryLeft);
		}

		/// <summary>
		/// Checks the connected logger and registers it in the database if it is unknown. Returns
		/// true or throws.
		/// </summary>
		public bool GetTypeIDLoggerUnchangableInfoAndInitialLoggerConnection()
		{
			try
			{
				m_logger.Connect();
				m_logger.CheckLogger();
				if (!DoesLoggerExist())
				{
					AddLogger();
				}
				return true;
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		/// <summary>
		/// Checks if fetched diver (logger) unit is a pressure value,
		/// sets unit symbol to logger range measurement if so.
		/// </summary>
		public string GetValidRangeUnitForActualData(string strUnit, ParameterType parameterType)
		{
			// A pressure unit is replaced only when the given unit is invalid and the logger's
			// range unit is valid; conductivity follows the same rule below.
			if (parameterType == ParameterType.DiverPressure && !UnitConverter.Pressure.IsValidUnit(strUnit) && UnitConverter.Pressure.IsValidUnit(m_logger.PressureRangeUnit))
			{
				strUnit = m_logger.PressureRangeUnit;
			}
			if (parameterType == ParameterType.Conductivity && !UnitConverter.Conductivity.IsValidUnit(strUnit) && UnitConverter.Conductivity.IsValidUnit(m_logger.ConductivityRangeUnit))
			{
				strUnit = m_logger.ConductivityRangeUnit;
			}
			return strUnit;
		}

		public bool HasAltitude()
		{
			return Logger.HasAltitude(m_logger.TypeID);
		}

		public bool HasDataSeries()
		{
			if (DataSeriesID == -1)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Event-based and pumping-test methods never qualify. Rates in half seconds or seconds are
		/// rejected, minutes only from 15 upward, and any other unit qualifies, including a rate
		/// that leaves the unit at its Hour default. Example: 10 minutes gives false, 15 minutes
		/// gives true.
		/// </summary>
		public bool HasSmartFutureStart()
		{
			if (SamplingMethodCollection.IsEventBase(m_logger.SampleMethod) || SamplingMethodCollection.IsPumpingTest(m_logger.SampleMethod))
			{
				return false;
			}
			LoggerSampleRateUnit loggerSampleRateUnit = LoggerSampleRateUnit.Hour;
			string convertedValue = string.Empty;
			SamplingMethod.GetUnitAndValueFromSampleRate(m_logger.SampleRate, ref loggerSampleRateUnit, ref convertedValue);
			if (loggerSampleRateUnit == LoggerSampleRateUnit.HalfSecond)
			{
				return false;
			}
			if (loggerSampleRateUnit == LoggerSampleRateUnit.Second)
			{
				return false;
			}
			if (loggerSampleRateUnit == LoggerSampleRateUnit.Minute && Convert.ToInt32(convertedValue, 10) < 15)
			{
				return false;
			}
			return true;
		}

		public bool Is12CTDDiver()
		{
			return m_logger.Is12CTD();
		}

		public bool Is17CTDDiver()
		{
			return m_logger.Is17CTD();
		}

		public bool Is18DxtBaro()
		{
			return m_logger.Is18DxtBaro();
		}

		public bool Is19TDDiver()
		{
			return m_logger.Is19TD();
		}

		/// <summary>
		/// Takes characters 1 to 4 of the firmware version, removes dots and parses the rest, so
		/// "1.07" becomes 107, which is above 106. A mini diver with such a version returns true. A
		/// version shorter than five characters makes Substring throw.
		/// </summary>
		public bool Is19WithTypeID14()
		{
			string text = m_logger.FirmwareVersion.Substring(1, 4);
			foreach (string separator in new string[1] { "." })
			{
				text = text.Replace(separator, string.Empty);
			}
			double result;
			return double.TryParse(text, out result) && result > 106.0 && m_logger.IsMiniDiver();
		}

		public bool Is20DxtBaro()
		{
			return m_logger.Is20DxtBaro();
		}

		public bool Is21TDDiver()
		{
			return m_logger.Is21TD();
		}

		public bool Is22DxtBaro()
		{
			return m_logger.Is22DxtBaro();
		}

		public bool Is24CTDDiver()
		{
			return m_logger.Is24CTD();
		}

		public bool IsCTDDiver()
		{
			return m_logger.IsCTDDiver();
		}

		public bool IsDiverWithAbsPressure()
		{
			return m_logger.IsDiverWithAbsPressure();
		}

		public bool IsFirstParameterPressure()
		{
			return Logger.GetParameterType(m_logger.TypeID, 0) == ParameterType.DiverPressure;
		}

		public bool IsFlowmanOrRainman()
		{
			return m_logger.IsFlowmanOrRainman();
		}

		public bool IsLoggerStopped()
		{
			if (m_logger.Status == LoggerStatus.Stopped)
			{
				return true;
			}
			return false;
		}

		public bool IsLoggerTypeSupported(int loggerTypeId)
		{
			return m_loggerCollection.IsLoggerTypeSupported(loggerTypeId);
		}

		public bool IsMicroOrCeraDiver()
		{
			return m_logger.IsMicroOrCeraDiver();
		}

		/// <summary>
		/// Types without altitude accept any text. Limits follow the application altitude unit:
		/// -300 to 3000 for meters, -984 to 9842 for feet, and any other unit fails. The text must
		/// be 1 to 5 characters, start with a minus or a digit, continue with digits only and not
		/// be a lone minus. Example: "-301" in meters fails, "2999" passes.
		/// </summary>
		public bool IsValidAltitude(string strAltitudeValue)
		{
			if (!Logger.HasAltitude(m_logger.TypeID))
			{
				return true;
			}

			int maxAltitude, minAltitude;
			if (ApplicationUnitController.GetInstance().CurrentApplicationUnits.AltitudeUnit.ResourceName == "appUnitsLengthMeter")
			{
				maxAltitude = 3000;
				minAltitude = -300;
			}
			else
			{
				if (ApplicationUnitController.GetInstance().CurrentApplicationUnits.AltitudeUnit.ResourceName != "appUnitsLengthFeet")
				{
					return false;
				}
				maxAltitude = 9842;
				minAltitude = -984;
			}

			if (strAltitudeValue.Length <= 5 && strAltitudeValue.Length >= 1)
			{
				if (strAltitudeValue.Substring(0, 1) != "-" && !char.IsNumber(strAltitudeValue, 0))
				{
					return false;
				}
				if (strAltitudeValue.Trim().Equals("-"))
				{
					return false;
				}
				for (int i = 1; i < strAltitudeValue.Length; i++)
				{
					if (!char.IsNumber(strAltitudeValue, i))
					{
						return false;
					}
				}
				int altitude = Convert.ToInt32(strAltitudeValue);
				if (altitude >= minAltitude && altitude <= maxAltitude)
				{
					return true;
				}
				return false;
			}
			return false;
		}

		public string IsValidFastSampleRate(string strLoggerFastRateValue, LoggerSampleRateUnit enumLoggerFastRateUnit, string strLoggerRateValue, LoggerSampleRateUnit enumLoggerRateUnit)
		{
			return SamplingMethod.IsValidFastSampleRate(strLoggerFastRateValue, enumLoggerFastRateUnit, strLoggerRateValue, enumLoggerRateUnit);
		}

		public bool IsValidSampleRate(string strLoggerRateValue, LoggerSampleRateUnit enumLoggerRateUnit)
		{
			return SamplingMethod.IsValidSampleRate(strLoggerRateValue, enumLoggerRateUnit, true);
		}

		/// <summary>
		/// Uses the given serial timeout only for this call and always restores the DiverGate
		/// timeout afterwards. Returns true or throws.
		/// </summary>
		public bool KeepDxtAlive(int timeout)
		{
			bool result = false;
			try
			{
				m_logger.ComportTimeout = timeout;
				m_logger.Connect();
				m_logger.KeepDxtAlive();
				result = true;
			}
			finally
			{
				m_logger.Disconnect();
				m_logger.ComportTimeout = m_logger.DiverGateSerialPortTimeOut;
			}
			return result;
		}

		public string ReadConductivityFactoryCalibrationDate()
		{
			try
			{
				m_logger.Connect();
				string result = m_logger.ReadConductivityFactoryCalibrationDate();
				m_logger.Disconnect();
				return result;
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		public string ReadLocation()
		{
			try
			{
				m_logger.Connect();
				m_logger.ReadLocation();
			}
			finally
			{
				m_logger.Disconnect();
			}
			return m_logger.Location;
		}

		/// <summary>
		/// Any exception is caught and reported as false, with range 0 and an empty unit.
		/// </summary>
		public bool ReadPressureRange(out double pressureRange, out string pressureRangeUnit)
		{
			bool result = true;
			pressureRange = 0.0;
			pressureRangeUnit = string.Empty;
			try
			{
				m_logger.Connect();
				m_logger.ReadPressureRange();
				pressureRange = m_logger.PressureRangeValue;
				pressureRangeUnit = m_logger.PressureRangeUnit;
				return result;
			}
			catch
			{
				result = false;
				return result;
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		/// <summary>
		/// Also registers the logger in the database if it is unknown. The outputs are set from the
		/// settings just read.
		/// </summary>
		public bool ReadSampleMethodAndRate(out string strSampleMethod, out string strSampleRate)
		{
			bool result = false;
			try
			{
				m_logger.Connect();
				m_logger.ReadSettings();
				strSampleRate = m_logger.SampleRate;
				strSampleMethod = m_logger.SampleMethod;
				if (!DoesLoggerExist())
				{
					AddLogger();
				}
				result = true;
				return result;
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		/// <summary>
		/// Returns the cached status, which this read may update.
		/// </summary>
		public LoggerStatus ReadSampleRate()
		{
			try
			{
				m_logger.Connect();
				m_logger.ReadSampleRate();
			}
			finally
			{
				m_logger.Disconnect();
			}
			return m_logger.Status;
		}

		/// <summary>
		/// Reads every setting in one connection, caches them on m_logger and converts them for
		/// display; the header is then read in a separate connection for start and stop times.
		/// bypassGetClock skips the device clock reads and the future-start adjustments that depend
		/// on them. When the device reports that settings could not be read, every output gets a
		/// default and false is returned. Side effects include registering the logger, storing
		/// unknown sampling methods, updating the sample-interval properties and, when ranges
		/// validate, saving location settings.
		/// </summary>
		public bool ReadSettings(bool bypassGetClock, out string typeName, out string serialNumber, out string locationName, out int sampleRateUnitIndex, out string sampleRateValue, out string sampleMethod, out string thresholdValue, out LoggerStatus loggerStatus, out int memoryLeft, out int memoryCapacity, out int altitudeValue, out string altitudeUnit, out double pressureRangeValue, out string pressureRangeUnit, out double conductivityRangeValue, out string conductivityRangeUnit, out ConductivityType conductivityType, out int batteryAvailable, out bool lowBattery, out string firmwareVersion, out int fastSampleRateUnitIndex, out string fastSampleRateValue, out DateTime startDiverTime, out string stopDiverTime, out int totalisation, out bool backupMemoryAvailable, out string instrumentNumber, out string serialInformation, out byte[] datFileHeader)
		{
			try
			{
				// Hands the logger object to IncompleteDataController before the read. Its
				// OldLoggerData serial number is compared with the newly read one further down.
				IncompleteDataController.GetInstance().SetOldLoggerData(m_logger);
				m_logger.Connect();
				m_logger.CommunicateToDiver = true;
				// The cable's error code is read before the settings so that a later
				// CommunicationException can be mapped to a more specific exception in the catch
				// below.
				if (MachineInformation.GetInstance().GetUsbReadingUnit?.Type == TypeOfReadingUnit.InterfaceCableWithBaroSensor)
				{
					ErrorCodeSmartInterfaceCable = m_logger.GetCommunicationErrorCodeSmartInterfaceCable();
					LeakageCurrentSmartInterfaceCable = m_logger.GetLeakageCurrentSmartInterfaceCable();
					nLogger.Info("Smart Interface Cable leakage current: " + LeakageCurrentSmartInterfaceCable + " uA");
				}
				if (!m_logger.ReadSettings())
				{
					typeName = serialNumber = locationName = sampleRateValue = sampleMethod = thresholdValue = string.Empty;
					altitudeUnit = pressureRangeUnit = instrumentNumber = serialInformation = string.Empty;
					conductivityRangeUnit = firmwareVersion = fastSampleRateValue = stopDiverTime = string.Empty;
					startDiverTime = new DateTime(2000, 1, 1);
					sampleRateUnitIndex = memoryLeft = memoryCapacity = altitudeValue = batteryAvailable = 0;
					fastSampleRateUnitIndex = totalisation = 0;
					pressureRangeValue = conductivityRangeValue = 0.0;
					conductivityType = ConductivityType.Normal;
					loggerStatus = LoggerStatus.Stopped;
					backupMemoryAvailable = true;
					lowBattery = true;
					datFileHeader = new byte[0];
					return false;
				}
				// Over a DiverGate, the DXT network ID is read and saved when it is not already
				// stored.
				if (ConnectedDevice == TypeOfConnectedDevice.DiverGate)
				{
					m_logger.ReadDxtNetworkIdAndSaveIfNetworkIdDoesNotExist(m_logger.SerialNumber);
				}
				// Cleared so that a start time from an earlier read does not survive; it is set
				// again from the header below.
				m_logger.StartDateTime = DateTime.MinValue;
				if (!IsLoggerSupported())
				{
					// Type 21 gets its own exception when unsupported; every other unsupported
					// type gets DiverNotSupportedException.
					if (m_logger.TypeID == 21)
					{
						throw new DiverNotUnlockedException();
					}
					throw new DiverNotSupportedException();
				}
				if (!DoesLoggerExist())
				{
					AddLogger();
				}
				bool settingsRead = true;
				lowBattery = m_logger.LowBattery;
				// A GUI pressure range of exactly 150.0 is shown with the fixed name "Baro-Diver".
				// The product ID is appended in parentheses either way.
				if (m_logger.PressureRangeValueGUI == 150.0)
				{
					typeName = "Baro-Diver";
				}
				else
				{
					typeName = m_logger.LoggerTypeName;
				}
				typeName = typeName + " (" + m_logger.LoggerProductID + ")";
				serialNumber = m_logger.SerialNumber;
				locationName = m_logger.Location;
				sampleRateValue = "";
				LoggerSampleRateUnit unit = LoggerSampleRateUnit.Minute;
				SamplingMethod.GetUnitAndValueFromSampleRate(m_logger.SampleRate, ref unit, ref sampleRateValue);
				sampleRateUnitIndex = (int)unit;
				sampleMethod = m_logger.SampleMethod;
				// For averaging methods, the characters after the first letter of the method hold
				// the fast rate. It is split into value and unit, and the method is replaced by
				// the averaging short name. Other methods report unit index 1 and an empty fast
				// rate.
				if (SamplingMethodController.GetInstance().IsAveragingSampleMethod(sampleMethod))
				{
					string strSampleRate = sampleMethod.Substring(1);
					fastSampleRateValue = "";
					LoggerSampleRateUnit unit2 = LoggerSampleRateUnit.Minute;
					SamplingMethod.GetUnitAndValueFromSampleRate(strSampleRate, ref unit2, ref fastSampleRateValue);
					fastSampleRateUnitIndex = (int)unit2;
					sampleMethod = SamplingMethodController.GetAveragingShortName();
				}
				else
				{
					fastSampleRateUnitIndex = 1;
					fastSampleRateValue = "";
				}
				// Runs while still connected because it may read the method's display name and
				// clusters from the device.
				InsertMethodIfNotInDatabase(sampleMethod);
				// The event-based test uses the raw method from m_logger, while the percentage and
				// short name are taken from sampleMethod.
				if (SamplingMethodController.IsEventBase(m_logger.SampleMethod))
				{
					thresholdValue = SamplingMethodController.GetEventBasedPercent(sampleMethod);
					sampleMethod = SamplingMethodController.GetEventBaseShortName();
				}
				else
				{
					thresholdValue = "";
				}
				loggerStatus = m_logger.Status;
				memoryLeft = m_logger.MemoryLeft;
				memoryCapacity = m_logger.Capacity;
				// The full-memory time in seconds becomes days only when it is positive and at
				// most 7776000 seconds. For example, 432000 seconds gives 5.0 days and sets
				// IsSmallSampleMethodInterval.
				if ((SamplingMethodController.GetInstance().IsFixedSampleMethod(sampleMethod) || SamplingMethodController.GetInstance().IsAveragingSampleMethod(sampleMethod)) && loggerStatus == LoggerStatus.Stopped)
				{
    					int secondsForFullMemory = SamplingMethod.HowLongForFullMemory(sampleRateValue, unit, memoryCapacity);
    					if (secondsForFullMemory <= 7776000 && secondsForFullMemory > 0)
    					{
    						DaysForSampleMethodTimeRange = (double)secondsForFullMemory / 86400.0;
    						IsSmallSampleMethodInterval = true;
    					}
    					else
    					{
    						IsSmallSampleMethodInterval = false;
    						DaysForSampleMethodTimeRange = 0.0;
    					}
				}
				else
				{
					IsSmallSampleMethodInterval = false;
					DaysForSampleMethodTimeRange = 0.0;
				}
				altitudeValue = 0;
				altitudeUnit = "";
				// Altitude is converted to the application unit and rounded to whole units.
				if (Logger.HasAltitude(m_logger.TypeID))
				{
					ValueUnit valueUnit = UnitConvertWrapper.ConvertValueUnitToApplicationUnit(m_logger.AltitudeValue, m_logger.AltitudeUnit, ParameterType.Altitude);
					altitudeValue = (int)Math.Round(valueUnit.Value);
					altitudeUnit = valueUnit.GuiUnit;
				}
				bool rightPressureUnit = true;
				bool rightConductivityUnit = true;
				bool rightPressureValue = true;
				bool rightConductivityValue = true;
				try
				{
					// differentSerialNumber stays true unless both serial numbers exist and match
					// after trimming.
					bool differentSerialNumber = true;
					string text = IncompleteDataController.GetInstance().OldLoggerData.SerialNumber;
					if (m_logger.SerialNumber != null && text != null && m_logger.SerialNumber.Trim().Equals(text.Trim()))
					{
						differentSerialNumber = false;
					}
					// ValidatePressureAndConductivityRange returns true whenever it returns
					// normally. When it throws, the catch below excludes the memory data.
					if (ValidatePressureAndConductivityRange(m_logger.PressureRangeValue, m_logger.PressureRangeUnit, m_logger.ConductivityRangeValue, m_logger.ConductivityRangeUnit, out rightPressureUnit, out rightConductivityUnit, out rightPressureValue, out rightConductivityValue, m_logger.SerialNumber, differentSerialNumber))
					{
						IncompleteDataController.GetInstance().SetOldLoggerData(m_logger);
						IncompleteDataController.GetInstance().IncludeRightMemoryLoggerData = true;
					}
					else
					{
						IncompleteDataController.GetInstance().IncludeRightMemoryLoggerData = false;
					}

				}
				catch
				{
					IncompleteDataController.GetInstance().IncludeRightMemoryLoggerData = false;
				}
				if (!rightPressureUnit || !rightPressureValue)
				{
					pressureRangeValue = m_logger.PressureRangeValue;
					pressureRangeUnit = m_logger.PressureRangeUnit;
				}

				if (!rightConductivityUnit || !rightConductivityValue)
				{
					conductivityRangeValue = m_logger.ConductivityRangeValue;
					conductivityRangeUnit = m_logger.ConductivityRangeUnit;
				}

				// These assignments decide the final range outputs. When the first parameter is
				// pressure, the GUI range is converted to the application unit; otherwise the GUI
				// value is passed with the logger's unit.
				if (IsFirstParameterPressure())
				{
					ValueUnit valueUnit2 = UnitConvertWrapper.ConvertValueUnitToApplicationUnit(m_logger.PressureRangeValueGUI, m_logger.PressureRangeUnit, ParameterType.DiverPressure);
					pressureRangeValue = valueUnit2.Value;
					pressureRangeUnit = valueUnit2.ExportUnit;
				}
				else
				{
					pressureRangeValue = m_logger.PressureRangeValueGUI;
					pressureRangeUnit = m_logger.PressureRangeUnit;
				}

				conductivityRangeUnit = m_logger.ConductivityRangeUnit;
				conductivityRangeValue = m_logger.ConductivityRangeValue;
				conductivityType = GetConductivityType(m_logger.ConductivityType);
				// Battery is reported as the percentage remaining: 100 minus the percentage used.
				batteryAvailable = 100 - m_logger.BatteryUsed;
				firmwareVersion = m_logger.FirmwareVersion;
				instrumentNumber = m_logger.InstrumentNumber;
				serialInformation = m_logger.SerialInformation;
				// Disconnected before the header read because GetHeaderAndStartStopTime opens its
				// own connection. That read also refreshes m_firstDataByteFD, which is used below.
				m_logger.Disconnect();
				datFileHeader = GetHeaderAndStartStopTime(GetMemoryBlockSize(), out var dxtBaroHasFutureStart, out var startTime, out var stopTime);
				// These adjustments run only when clock reads are allowed, and each GetClock opens
				// its own connection. A 22 DXT baro in future start begins at the next whole hour
				// after the device clock. A stopped 18 DXT baro whose first data byte is 253 is
				// shown as future start with memory fully free. A stopped averaging logger whose
				// header start lies after the device clock is shown as future start.
				if (!bypassGetClock)
				{
					if (Is22DxtBaro() && loggerStatus == LoggerStatus.FutureStart)
					{
						startTime = GetNextExactHour(GetClock());
					}
					else if (Is18DxtBaro() && m_firstDataByteFD && loggerStatus == LoggerStatus.Stopped)
					{
						loggerStatus = LoggerStatus.FutureStart;
						startTime = GetNextExactHour(GetClock());
						m_logger.MemoryLeft = m_logger.Capacity;
						memoryLeft = m_logger.Capacity;
					}
					else if (SamplingMethodController.GetInstance().IsAveragingSampleMethod(m_logger.SampleMethod) && m_logger.Status == LoggerStatus.Stopped && startTime > GetClock())
					{
						loggerStatus = LoggerStatus.FutureStart;
					}
				}
				// The possibly adjusted status and start time are written back to the cached
				// logger.
				m_logger.Status = loggerStatus;
				m_logger.StartDateTime = startTime;
				startDiverTime = startTime;
				stopDiverTime = "-";
				// Stop time text stays "-" unless computed. For stopped 18 or 22 DXT baros, each
				// recorded sample counts one hour from the start, so 10 samples end 9 hours after
				// start. Stopped fixed or averaging methods compute the end from rate and recorded
				// samples; others use the header's stop time. Running fixed or averaging loggers
				// show when full memory would be reached, and fixed-ring methods show, in
				// parentheses, the text after the last dash of their resource string.
				if (loggerStatus == LoggerStatus.Stopped)
				{
					if (Is18DxtBaro() || Is22DxtBaro())
					{
						stopDiverTime = startDiverTime.AddHours(memoryCapacity - memoryLeft - 1).ToString(Thread.CurrentThread.CurrentCulture);
					}
					else if (SamplingMethodController.GetInstance().IsFixedSampleMethod(sampleMethod) || SamplingMethodController.GetInstance().IsAveragingSampleMethod(sampleMethod))
					{
						stopDiverTime = Utility.CalculateStopTime(startTime, m_logger.SampleRate, memoryCapacity - memoryLeft).ToString(Thread.CurrentThread.CurrentCulture);
					}
					else
					{
						stopDiverTime = stopTime.ToString(Thread.CurrentThread.CurrentCulture);
					}
				}
				else if (SamplingMethodController.GetInstance().IsFixedSampleMethod(sampleMethod) || SamplingMethodController.GetInstance().IsAveragingSampleMethod(sampleMethod))
				{
					stopDiverTime = Utility.CalculateStopTime(startTime, m_logger.SampleRate, m_logger.Capacity).ToString(Thread.CurrentThread.CurrentCulture);
				}
				else if (SamplingMethodController.GetInstance().IsFixedSampleMethodRing(sampleMethod))
				{
					stopDiverTime = "(" + AppStrings.appSamplingMethodFixedRing.Split(new char[1] { '-' }).Last().Trim() + ")";
				}
				totalisation = m_logger.Totalistion;
				// Location settings are only written when the range validation succeeded.
				if (IncompleteDataController.GetInstance().IncludeRightMemoryLoggerData)
				{
					UpdateLoggerSettings(m_logger);
				}
				backupMemoryAvailable = m_logger.BackupMemoryAvailable;
				return settingsRead;
			}
			catch (IndexOutOfRangeException ex)
			{
				throw new CustomBLException(ex.Message);
			}
			catch (UnitConverter.UnitConvertException ex2)
			{
				throw new CustomBLException(ex2.Message);
			}
			catch (CommunicationException innerException)
			{
				// Uses the cable error code read earlier in this call. Codes other than "1" and
				// "2" rethrow the original exception.
				switch (ErrorCodeSmartInterfaceCable)
				{
					case "1":
						throw new CommunicationExceptionCableDefect(innerException.Message, innerException);
					case "2":
						throw new CommunicationExceptionDiverNotConnected(innerException.Message, innerException);
				}
				throw innerException;
			}
			catch (CommunicationExceptionUnlockDataRead ex3)
			{
				throw new CommunicationExceptionUnlockDataRead(ex3.Message, ex3);
			}
			catch (CommunicationExceptionInvalidPort ex4)
			{
				throw ex4;
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		/// <summary>
		/// Reads status and free memory, passing a fixed capacity of 24000 to the logger.
		/// </summary>
		public LoggerStatus ReadStatusAndMemory()
		{
			try
			{
				m_logger.Connect();
				m_logger.ReadStatusAndMemory(24000);
			}
			finally
			{
				m_logger.Disconnect();
			}
			return m_logger.Status;
		}

		/// <summary>
		/// Parses the DAT file into a data series and saves it. On success it stores the raw file
		/// bytes under the new series ID, updates the location's last-download time and returns the
		/// warning text; otherwise it returns the error text. DataSeriesID is reset first, so a
		/// failed import leaves -1.
		/// </summary>
		public string SaveFileToDB(string strFileName, DataDownloadMethod dataDownloadMethod, LocationLoggerSettings locationLoggerSettings)
		{
			DataSeriesID = -1;
			DataController dataController = DataController.GetInstance();
			DATFile value = new DATFile();
			DataSeries dataSeries = dataController.ReadDataSeriesInDatFileAndSave(strFileName, out var strResultError, out var strResultWarning, value, locationLoggerSettings);
			if (dataSeries != null)
			{
				DataSeriesID = dataSeries.DataSeriesID;
			}
			if (strResultError == string.Empty)
			{
				FileInfo fileInfo = new FileInfo(strFileName);
				LoggerDataFile datFileBytes = new LoggerDataFile(strFileName, fileInfo.Length);
				dataController.StoreDatFileBytes(datFileBytes, DataSeriesID);
				dataController.UpdateDateTimeLastDataDownload(dataSeries.LocationInformation.ID);
				return strResultWarning;
			}
			return strResultError;
		}

		/// <summary>
		/// Connects in every case but only sends the clock offset over a DiverGate.
		/// </summary>
		public void SetClockOffset()
		{
			try
			{
				m_logger.Connect();
				if (m_logger.ConnectedDevice == TypeOfConnectedDevice.DiverGate)
				{
					m_logger.SetClockOffset();
				}
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		/// <summary>
		/// 18 and 22 DXT baros get a 5000 ms timeout for the start command and 1000 ms afterwards,
		/// even when the start fails.
		/// </summary>
		public bool StartLogger()
		{
			try
			{
				if (m_loggerController.Is18DxtBaro() || m_loggerController.Is22DxtBaro())
				{
					m_logger.ComportTimeout = 5000;
				}
				m_logger.Connect();
				m_logger.Start();
			}
			finally
			{
				m_logger.Disconnect();
				if (m_loggerController.Is18DxtBaro() || m_loggerController.Is22DxtBaro())
				{
					m_logger.ComportTimeout = 1000;
				}
			}
			return true;
		}

		public bool StartLoggerInFuture(DateTime dtFutureDateTime)
		{
			try
			{
				m_logger.Connect();
				m_logger.StartInFuture(dtFutureDateTime);
			}
			finally
			{
				m_logger.Disconnect();
			}
			return true;
		}

		public bool StopLogger()
		{
			try
			{
				m_logger.Connect();
				m_logger.Stop();
			}
			finally
			{
				m_logger.Disconnect();
			}
			return true;
		}

		public bool SyncClock(DateTime dateTime, double utcOffset)
		{
			try
			{
				m_logger.Connect();
				m_logger.SyncClock(dateTime, utcOffset);
			}
			finally
			{
				m_logger.Disconnect();
			}
			return true;
		}

		/// <summary>
		/// Writes the image in 256-byte blocks and skips blocks that are entirely 0xFF. Each
		/// written block goes out as two 128-byte halves at offsets j and j+128, and a second half
		/// that is all 0xFF is not sent. Bytes after the last full 256-byte block are not written.
		/// Any exception gives false, and cancellation stops the loop and also gives false.
		/// </summary>
		public bool UploadFirmware(byte[] firmwareInBytes)
		{
			bool result = true;
			try
			{
				m_logger.Connect();
				ProcessEventArgs processEvent = new ProcessEventArgs();
				int firmwareBlockSize = 256;
				byte[] emptyBlock = new byte[firmwareBlockSize];
				byte[] emptyHalfBlock = new byte[firmwareBlockSize / 2];
				for (int i = 0; i < emptyBlock.Length; i++)
				{
					emptyBlock[i] = byte.MaxValue;
				}
				Buffer.BlockCopy(emptyBlock, 0, emptyHalfBlock, 0, firmwareBlockSize / 2);
				// A first pass counts non-empty blocks so progress steps are even. For example, a
				// 1024-byte image with one empty block has 3 blocks of about 33.3% each.
				int blocksToWrite = 0;
				int j = 0;
				for (; j <= firmwareInBytes.Length - firmwareBlockSize; j += firmwareBlockSize)
				{
					byte[] firmwareBlock = new byte[firmwareBlockSize];
					Buffer.BlockCopy(firmwareInBytes, j, firmwareBlock, 0, firmwareBlockSize);
					if (!firmwareBlock.SequenceEqual(emptyBlock))
					{
						blocksToWrite++;
					}
				}
				j = 0;
				double progressPercent = 0.0;
				double percentPerBlock = 100.0 / (double)blocksToWrite;
				while (!CancelReadData && j <= firmwareInBytes.Length - firmwareBlockSize)
				{
					byte[] firmwareBlock = new byte[firmwareBlockSize];
					Buffer.BlockCopy(firmwareInBytes, j, firmwareBlock, 0, firmwareBlockSize);
					if (!firmwareBlock.SequenceEqual(emptyBlock))
					{
						byte[] firstHalfBlock = new byte[firmwareBlockSize / 2];
						Buffer.BlockCopy(firmwareBlock, 0, firstHalfBlock, 0, firmwareBlockSize / 2);
						m_logger.WriteFirmwareData(firstHalfBlock, j);
						byte[] secondHalfBlock = new byte[firmwareBlockSize / 2];
						Buffer.BlockCopy(firmwareBlock, firmwareBlockSize / 2, secondHalfBlock, 0, firmwareBlockSize / 2);
						if (!secondHalfBlock.SequenceEqual(emptyHalfBlock))
						{
							m_logger.WriteFirmwareData(secondHalfBlock, j + firmwareBlockSize / 2);
						}
						progressPercent += percentPerBlock;
					}
					j += firmwareBlockSize;
					if (progressPercent > 100.0)
					{
						progressPercent = 100.0;
					}
					if (processEvent.Percent != (int)progressPercent)
					{
						processEvent.Percent = (int)progressPercent;
						Downloading(this, processEvent);
					}
				}
				if (!CancelReadData)
				{
					processEvent.Percent = 100;
					Downloading(this, processEvent);
				}
				result = !CancelReadData;
				return result;
			}
			catch
			{
				result = false;
				return result;
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		/// <summary>
		/// Writes only when the logger has altitude and either the value differs from the logger's
		/// value in feet or the application unit differs from the logger's unit. The new value is
		/// always sent in feet, converted from the application unit and rounded. strAltitudeValue
		/// must be a decimal integer, or Convert.ToInt32 throws.
		/// </summary>
		public void WriteAltitude(string strAltitudeValue, string strAltitudeUnit)
		{
			if (!Logger.HasAltitude(m_logger.TypeID))
			{
				return;
			}
			int loggerAltitude = (int)Math.Round(UnitConvertWrapper.ConvertLengthToFT(m_logger.AltitudeValue, m_logger.AltitudeUnit));
			int newAltitude = Convert.ToInt32(strAltitudeValue, 10);
			if (newAltitude != loggerAltitude || !ApplicationUnitController.GetInstance().CurrentApplicationUnits.AltitudeUnit.ExportName.Equals(m_logger.AltitudeUnit))
			{
				string altitudeValue = ((int)Math.Round(UnitConvertWrapper.ConvertLengthToFT(newAltitude, ApplicationUnitController.GetInstance().CurrentApplicationUnits.AltitudeUnit.ExportName))).ToString().Trim();
				try
				{
					m_logger.Connect();
					m_logger.WriteAltitude(altitudeValue, UnitConvertWrapper.Feet);
				}
				finally
				{
					m_logger.Disconnect();
				}
			}
		}

		/// <summary>
		/// Only 12, 17 and 24 CTD divers get the range, sent as the dot-delimited text for the enum
		/// value together with the trimmed unit.
		/// </summary>
		public void WriteConductivityRange(ConductivityRange conductivityRange, string conductivityRangeUnit)
		{
			if (Is12CTDDiver() || Is17CTDDiver() || Is24CTDDiver())
			{
				string text = GetConductivityRangeValueWithDotAsDelimiter(conductivityRange);
				text = text.Trim();
				conductivityRangeUnit = conductivityRangeUnit.Trim();
				try
				{
					m_logger.Connect();
					m_logger.WriteConductivityRange(text, conductivityRangeUnit);
				}
				finally
				{
					m_logger.Disconnect();
				}
			}
		}

		/// <summary>
		/// Writes only to CTD divers, and only when the type differs from the one cached on
		/// m_logger.
		/// </summary>
		public void WriteConductivityType(ConductivityType conductivityType)
		{
			if (IsCTDDiver() && conductivityType != GetConductivityType(m_logger.ConductivityType))
			{
				try
				{
					m_logger.Connect();
					m_logger.WriteConductivityType(GetConductivityTypeStringForWrite(conductivityType));
				}
				finally
				{
					m_logger.Disconnect();
				}
			}
		}

		public void WriteDiverHubUid(string diverHubUid)
		{
			try
			{
				m_logger.Connect();
				m_logger.WriteDiverHubUid(diverHubUid);
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		/// <summary>
		/// A network ID of 4660 is not written. Other IDs are converted to bytes and sent with the
		/// DiverGate timeout, and a CommunicationException is swallowed.
		/// </summary>
		public void WriteDxtNetworkIdInLogger(int networkId)
		{
			if (networkId != 4660)
			{
				try
				{
					m_logger.CommunicateToDiver = true;
					m_logger.ComportTimeout = m_logger.DiverGateSerialPortTimeOut;
					m_logger.Connect();
					m_logger.WriteDxtNetworkId(DxtController.NetworkIdIntToBytes(networkId));
				}
				catch (CommunicationException)
				{
				}
				finally
				{
					m_logger.Disconnect();
				}
			}
		}

		/// <summary>
		/// Trims first and compares with the cached location, so an unchanged name causes no device
		/// write.
		/// </summary>
		public void WriteLocation(string strLocation)
		{
			strLocation = strLocation.Trim();
			if (!(strLocation == m_logger.Location))
			{
				try
				{
					m_logger.Connect();
					m_logger.WriteLocation(strLocation);
				}
				finally
				{
					m_logger.Disconnect();
				}
			}
		}

		public void WriteNewSamplingMethodClusters(byte[] byteValues)
		{
			try
			{
				m_logger.Connect();
				m_logger.WriteNewSamplingMethodClusters(byteValues);
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		public void WriteNewSamplingMethodDisplayName(string strDisplayName)
		{
			try
			{
				m_logger.Connect();
				m_logger.WriteNewSamplingMethodDisplayName(strDisplayName);
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		public void WritePressureRange(string pressureRangeValue)
		{
			try
			{
				m_logger.Connect();
				m_logger.WritePressureRange(pressureRangeValue);
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		public void WriteSampleMethod(string strSampleMethod)
		{
			try
			{
				m_logger.Connect();
				m_logger.WriteSampleMethod(strSampleMethod);
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		/// <summary>
		/// Builds the command from the first character of the method plus the fast-rate command
		/// string.
		/// </summary>
		public void WriteSampleMethod(string strLoggerMethod, string strLoggerFastRateValue, LoggerSampleRateUnit enumLoggerFastSampleRateUnit)
		{
			string strSampleMethod = strLoggerMethod.Substring(0, 1) + SamplingMethod.GenerateSampleRateCommandString(strLoggerFastRateValue, enumLoggerFastSampleRateUnit);
			WriteSampleMethod(strSampleMethod);
		}

		/// <summary>
		/// Sends only when the generated command differs from the cached method.
		/// </summary>
		public void WriteSampleMethod(string strLoggerMethod, string strLoggerPercent)
		{
			string text = SamplingMethodController.CreateSampleMethodCommand(strLoggerMethod, strLoggerPercent);
			if (!(text == m_logger.SampleMethod))
			{
				WriteSampleMethod(text);
			}
		}

		public void WriteSampleRate(string strSampleRate)
		{
			try
			{
				m_logger.Connect();
				m_logger.WriteSampleRate(strSampleRate);
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		/// <summary>
		/// Sends only when the generated command differs from the cached rate.
		/// </summary>
		public void WriteSampleRate(string strLoggerRateValue, LoggerSampleRateUnit enumLoggerSampleRateUnit)
		{
			string text = SamplingMethod.GenerateSampleRateCommandString(strLoggerRateValue, enumLoggerSampleRateUnit);
			if (!(m_logger.SampleRate == text))
			{
				WriteSampleRate(text);
			}
		}

		public void WriteTotalisation(string totalisation)
		{
			try
			{
				m_logger.Connect();
				m_logger.WriteTotalisation(totalisation);
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		/// <summary>
		/// Device form of the conductivity type: digit, colon and the enum's string value.
		/// GetConductivityType reads the digit back.
		/// </summary>
		private static string GetConductivityTypeStringForWrite(ConductivityType conductivityType)
		{
			return conductivityType switch
			{
				ConductivityType.Normal => "1:" + StringEnum.GetStringValue(conductivityType), 
				ConductivityType.Special => "2:" + StringEnum.GetStringValue(conductivityType), 
				_ => throw new Exception(), 
			};
		}

		/// <summary>
		/// Registers the current logger's type, serial number and channel count in the collection,
		/// then returns true.
		/// </summary>
		private bool AddLogger()
		{
			LoggerUnchangeableInformation loggerUnchangeableInformation = new LoggerUnchangeableInformation(m_logger.TypeID, m_logger.SerialNumber, m_logger.NumberOfChannels);
			m_loggerCollection.AddLogger(loggerUnchangeableInformation, out var loggerID);
			loggerUnchangeableInformation.ID = loggerID;
			return true;
		}

		/// <summary>
		/// DiverGate connections always use 9600 baud. The logger is asked for the requested rate
		/// and reports the rate it settled on. At 19200, the port is reopened at that rate with the
		/// minimum timeout and tested; any other result keeps the first connection.
		/// </summary>
		private void ConnectToDiverForDataDownload(Baudrate baudRate, TypeOfConnectedDevice typeOfConnectedDevice)
		{
			if (typeOfConnectedDevice == TypeOfConnectedDevice.DiverGate)
			{
				baudRate = Baudrate.baud9k6;
			}
			m_logger.ComportTimeout = m_logger.DefaultReadingUnitSerialPortTimeOut;
			m_logger.Connect();
			baudRate = m_logger.SetBaudRate(baudRate, m_logger.FirmwareVersion);
			if (baudRate == Baudrate.baud19k2)
			{
				m_logger.Disconnect();
				m_logger.ComportTimeout = m_logger.MinimumReadingUnitSerialPortTimeout;
				m_logger.ConnectForDataDownload(baudRate);
				// Falls back to 9600 baud with the default timeout if reading the serial number at
				// 19200 fails.
				Test19k2BaudRate();
			}
		}

		/// <summary>
		/// Returns the logger to 9600 baud and the default timeout before closing, undoing the
		/// settings made by ConnectToDiverForDataDownload.
		/// </summary>
		private void DisconnectFromDiverForDataDownload()
		{
			m_logger.SetBaudRate(Baudrate.baud9k6, m_logger.FirmwareVersion);
			m_logger.ComportTimeout = m_logger.DefaultReadingUnitSerialPortTimeOut;
			m_logger.Disconnect();
		}

		/// <summary>
		/// Side effects: stamps the current project ID on m_logger and stores the found logger ID
		/// there, which UpdateLoggerSettings later passes on.
		/// </summary>
		private bool DoesLoggerExist()
		{
			ProjectController instance = ProjectController.Instance;
			m_logger.ProjectID = instance.GetCurrentProjectID();
			bool result = m_loggerCollection.DoesLoggerExist(m_logger.SerialNumber, out var loggerID);
			m_logger.LoggerID = loggerID;
			return result;
		}

		/// <summary>
		/// Types 18 and 20 use the DXT calculation based on maxEndTimeDataSeries; every other type
		/// asks the diver for its stored partial-download start.
		/// </summary>
		private void DownloadNewData(ref byte[] dataHeader, ref int startPositionNewData, DateTime maxEndTimeDataSeries, LoggerUnchangeableInformation loggerBasic)
		{
			if (loggerBasic.TypeID == 18 || loggerBasic.TypeID == 20)
			{
				DownloadNewDataDXT(ref dataHeader, ref startPositionNewData, maxEndTimeDataSeries, loggerBasic);
			}
			else
			{
				DownloadNewDataDiver(ref dataHeader, ref startPositionNewData, loggerBasic);
			}
		}

		/// <summary>
		/// Reads the stored start of the next partial download as 17 date-time characters, and the
		/// sample offset from the header's start time gives the first new byte. Example: a 60000 ms
		/// interval, 600000 ms elapsed, 2 channels and a 300-byte header give 10 × 4 + 300 = 340.
		/// If the position lies inside memory and is not before the start, the 17 bytes are also
		/// copied into the header's start-time field; otherwise the download starts right after the
		/// header. If no settings are returned, the position is left unchanged.
		/// </summary>
		private void DownloadNewDataDiver(ref byte[] dataHeader, ref int startPositionNewData, LoggerUnchangeableInformation loggerBasic)
		{
			StringBuilder stringBuilder = new StringBuilder("");
			// Offset of the 17-byte start-time field in the header: 76 plus 84 bytes per channel.
			int startTimeOffset = 76 + m_logger.NumberOfChannels * 84;
			DateTime dataSeriesStartTimeFromHeader = GetDataSeriesStartTimeFromHeader(dataHeader, loggerBasic);
			int sampleIntervalInMillisecondsFromHeader = GetSampleIntervalInMillisecondsFromHeader(dataHeader, loggerBasic);
			try
			{
				m_logger.Connect();
				if (m_logger.ReadPartialDownloadSettings(out var bytes))
				{
					for (int i = 0; i < 17; i++)
					{
						stringBuilder.Append((char)bytes[i]);
					}
					TimeSpan timeSpan = Utility.GetDateTimeFromStringReverse(stringBuilder.ToString()) - dataSeriesStartTimeFromHeader;
					startPositionNewData = (int)(timeSpan.TotalMilliseconds / (double)sampleIntervalInMillisecondsFromHeader) * m_logger.NumberOfChannels * 2 + dataHeader.Length;
					if (startPositionNewData < m_logger.NumberOfChannels * 2 * m_logger.Capacity + dataHeader.Length && timeSpan.TotalMilliseconds >= 0.0)
					{
						Buffer.BlockCopy(bytes, 0, dataHeader, startTimeOffset, 17);
					}
					else
					{
						startPositionNewData = dataHeader.Length;
					}
				}
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		/// <summary>
		/// Computes the next sample after maxEndTimeDataSeries from the series rate, read at fixed
		/// positions as days, hours, minutes, seconds and tenths. Example: with a 3600 s interval
		/// and the last stored sample 5 h after the logger start, the next time is 6 h after start,
		/// or 6 samples; with 2 bytes per sample and a 300-byte header the position is 312. Only
		/// counts from 1 to capacity whose position lies past the header's block start move the
		/// download, and the header's start field then gets that time in 17-character "ss:mm:HH
		/// dd:MM:yy" form.
		/// </summary>
		private void DownloadNewDataDXT(ref byte[] dataHeader, ref int startPositionNewData, DateTime maxEndTimeDataSeries, LoggerUnchangeableInformation loggerBasic)
		{
			int bytesPerSample = loggerBasic.NumberOfParameters * 2;
			int memoryBlockSize = GetMemoryBlockSize();
			int headerLength = dataHeader.Length;
			double sampleIntervalSeconds = (double)(Convert.ToInt16(m_logger.SampleRateDataSeries.Substring(0, 2)) * 86400 + Convert.ToInt16(m_logger.SampleRateDataSeries.Substring(3, 2)) * 3600 + Convert.ToInt16(m_logger.SampleRateDataSeries.Substring(6, 2)) * 60 + Convert.ToInt16(m_logger.SampleRateDataSeries.Substring(9, 2)) + 0.1 * (double)Convert.ToInt16(m_logger.SampleRateDataSeries.Substring(12, 1)));
			DateTime dateTime = maxEndTimeDataSeries.AddSeconds(sampleIntervalSeconds);
			TimeSpan timeSpan = dateTime.Subtract(m_logger.StartDateTime);
			double totalSeconds = timeSpan.TotalSeconds;
			if (totalSeconds >= 0.0)
			{
				int sampleCount = (int)(totalSeconds / sampleIntervalSeconds);
				if (sampleCount <= m_logger.Capacity && sampleCount > 0)
				{
					int newDataPosition = headerLength + bytesPerSample * sampleCount;
					int headerBlockAddress = headerLength / memoryBlockSize * memoryBlockSize;
					if (newDataPosition > headerBlockAddress)
					{
						Buffer.BlockCopy(Encoding.Default.GetBytes(dateTime.ToString("ss:mm:HH dd:MM:yy", System.Globalization.CultureInfo.InvariantCulture)), 0, dataHeader, 76 + 84 * loggerBasic.NumberOfParameters, 17);
						startPositionNewData = newDataPosition;
					}
				}
			}
		}

		/// <summary>
		/// 17 and 24 CTD divers offer 30, 120 and 300; all other loggers offer 30 and 80, always
		/// dot-delimited.
		/// </summary>
		private ArrayList GetConductivityRangeList()
		{
			ArrayList arrayList = new ArrayList();
			if (m_logger.Is17CTD() || m_logger.Is24CTD())
			{
				arrayList.Add("30.000");
				arrayList.Add("120.00");
				arrayList.Add("300.00");
				return arrayList;
			}
			arrayList.Add("30.000");
			arrayList.Add("80.00");
			return arrayList;
		}

		private string GetConductivityRangeValueWithDotAsDelimiter(ConductivityRange conductivityRange)
		{
			return conductivityRange switch
			{
				ConductivityRange.Thirty => "30.000", 
				ConductivityRange.Eighty => "80.00", 
				ConductivityRange.HundredTwenty => "120.00", 
				ConductivityRange.ThreeHundred => "300.00", 
				_ => throw new Exception(), 
			};
		}

		/// <summary>
		/// Reads the 17-character start time at 76 + 84 per parameter. Any failure yields 1 January
		/// 2000.
		/// </summary>
		private DateTime GetDataSeriesStartTimeFromHeader(byte[] dataHeader, LoggerUnchangeableInformation loggerBasic)
		{
			StringBuilder stringBuilder = new StringBuilder("");
			DateTime result = new DateTime(2000, 1, 1);
			try
			{
				for (int i = 0; i < 17; i++)
				{
					stringBuilder.Append((char)dataHeader[76 + loggerBasic.NumberOfParameters * 84 + i]);
				}
				result = Utility.GetDateTimeFromStringReverse(stringBuilder.ToString());
			}
			catch
			{
			}
			return result;
		}

		/// <summary>
		/// Sizes come from the cached logger, with a header length of 95 + 84 per channel + 17.
		/// Example with 2 channels: header 280, 4 bytes per sample and capacity 24000 give
		/// maxOffset 280 + 96000 + 1 = 96281. 100 recorded samples give 400 data bytes and
		/// totalBytes 680. totalBytes is at least 112, so the progress division never sees zero.
		/// </summary>
		private void GetLoggerMemoryConfig(DataSeriesSettings dataSeriesSettings, out int maxOffset, out int totalBytes, out int numOfDataBytesAfterHeader)
		{
			int bytesPerSample = m_logger.NumberOfChannels * 2;
			if (dataSeriesSettings.HasGap())
			{
				bytesPerSample++;
			}
			int headerLength = 95 + m_logger.NumberOfChannels * 84 + 17;
			maxOffset = headerLength + bytesPerSample * m_logger.Capacity + 1;
			int samplesRecorded = m_logger.Capacity - m_logger.MemoryLeft;
			numOfDataBytesAfterHeader = bytesPerSample * samplesRecorded;
			totalBytes = numOfDataBytesAfterHeader + headerLength;
		}

		/// <summary>
		/// Adds one hour and truncates to the whole hour, so 10:37:12 becomes 11:00:00. If building
		/// the date fails, the result is one hour from now on the local clock.
		/// </summary>
		private DateTime GetNextExactHour(DateTime dtIn)
		{
			try
			{
				DateTime dateTime = dtIn.AddHours(1.0);
				return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0);
			}
			catch
			{
				return DateTime.Now.AddHours(1.0);
			}
		}

		/// <summary>
		/// Reads the 13-character interval at 59 + 84 per parameter as days, hours, minutes and
		/// seconds at positions 0, 3, 6 and 9; tenths are ignored. Example: 00:01:30:15 gives 5415
		/// s, returned as 5415000 ms. Any failure returns 0.
		/// </summary>
		private int GetSampleIntervalInMillisecondsFromHeader(byte[] dataHeader, LoggerUnchangeableInformation loggerBasic)
		{
			StringBuilder stringBuilder = new StringBuilder("");
			int result = 0;
			try
			{
				for (int i = 0; i < 13; i++)
				{
					stringBuilder.Append((char)dataHeader[59 + loggerBasic.NumberOfParameters * 84 + i]);
				}
				int days = Convert.ToInt32(stringBuilder.ToString(0, 2), 10);
				int hours = Convert.ToInt32(stringBuilder.ToString(3, 2), 10);
				int minutes = Convert.ToInt32(stringBuilder.ToString(6, 2), 10);
				int seconds = Convert.ToInt32(stringBuilder.ToString(9, 2), 10);
				result = 1000 * (60 * (60 * (days * 24 + hours) + minutes) + seconds);
			}
			catch
			{
			}
			return result;
		}

		/// <summary>
		/// Only a location equal to the fixed marker string triggers a device read of the special
		/// location for the given download method.
		/// </summary>
		private string GetSpecialLocationName(out bool hasSpecialLocationName, string location, DataDownloadMethod dataDownloadMethod)
		{
			hasSpecialLocationName = false;
			if (location.Trim().Equals("þþþþþþþþþþþþþþþþþþþþ"))
			{
				hasSpecialLocationName = true;
				try
				{
					m_logger.Connect();
					location = m_logger.ReadSpecialLocationForDATHead(dataDownloadMethod);
				}
				finally
				{
					m_logger.Disconnect();
				}
			}
			return location;
		}

		/// <summary>
		/// Reads the header blocks and returns every byte read, plus start and end times from the
		/// header. Without a header, both times are now and an empty array is returned.
		/// dxtBaroHasFutureStart is set for 18 or 22 DXT baros when the byte at 84 per channel plus
		/// 112, the first byte after the header, equals 253.
		/// </summary>
		public byte[] GetHeaderAndStartStopTime(int memoryBlockSize, out bool dxtBaroHasFutureStart, out DateTime startTime, out DateTime stopTime)
		{
			dxtBaroHasFutureStart = false;
			if (!ReadDataFileHeaderOnly(out var bytesHeader, out var bytesAllData, memoryBlockSize, out var _, out var _))
			{
				startTime = DateTime.Now;
				stopTime = startTime;
				return bytesAllData;
			}
			if (bytesHeader.Length > m_logger.NumberOfChannels * 84 + 112 && ((Is18DxtBaro() || m_loggerController.Is22DxtBaro()) && bytesHeader[m_logger.NumberOfChannels * 84 + 112] == 253))
			{
				dxtBaroHasFutureStart = true;
			}
			LoggerDataFile loggerDataFile = new LoggerDataFile(bytesHeader);
			DataSeriesSettings dataSeriesSettingInDatFile = loggerDataFile.ReadDataSeriesSettingInDatFile();
			startTime = dataSeriesSettingInDatFile.StartTime;
			stopTime = dataSeriesSettingInDatFile.EndTime;
			return bytesAllData;
		}

		/// <summary>
		/// Reads the display name and clusters from the device and saves a new method with the
		/// device's base rate and an empty description. It needs an open connection.
		/// </summary>
		private void InsertMethodIfNotInDatabase(string strMethodName)
		{
			SamplingMethodController instance = SamplingMethodController.GetInstance();
			if (!instance.DoesMethodExist(strMethodName))
			{
				m_logger.ReadNewSamplingMethodDisplayName(out var strDisplayName);
				m_logger.ReadNewSamplingMethodClusters(out var byteValues);
				SamplingMethod samplingMethod = new SamplingMethod
				{
					DisplayName = strDisplayName.Trim(),
					ShortName = strMethodName,
					BaseSampleRate = m_logger.SampleRate
				};
				samplingMethod.MethodClusters.Values = byteValues;
				samplingMethod.Description = "";
				instance.SaveNewMethod(samplingMethod);
			}
		}

		private bool IsBaro()
		{
			return m_logger.IsBaro();
		}

		private bool IsLoggerSupported()
		{
			return m_loggerCollection.IsLoggerTypeSupported(m_logger.TypeID);
		}

		private bool IsMiniDiver()
		{
			return m_logger.IsMiniDiver();
		}

		private bool IsOldTDDiver()
		{
			return m_logger.IsOldTDDiver();
		}

		/// <summary>
		/// This method and the calibration table reads and writes below each open their own
		/// connection and turn any failure into a new CommunicationException, with empty outputs
		/// for reads. ReadTemperature, StartCalibration, ReadTypeId and ReadCalibrationDate handle
		/// failures in their own way.
		/// </summary>
		public bool ReadCalibrationValue(out string strCalibrationValue)
		{
			try
			{
				m_logger.Connect();
				m_logger.ReadCalibrationValue(out strCalibrationValue);
				return true;
			}
			catch
			{
				strCalibrationValue = "";
				throw new CommunicationException();
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		public bool ReadCellInCalibrationReferenceTable(out string strCalibrationCell, int nRow, int nColumn)
		{
			try
			{
				m_logger.Connect();
				m_logger.ReadCellInCalibrationReferenceTable(out strCalibrationCell, nRow, nColumn);
				return true;
			}
			catch
			{
				strCalibrationCell = "";
				throw new CommunicationException();
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		public bool ReadRowInCalibrationHistoryTable(out byte[] byteCalibrationRow, int nOffset)
		{
			try
			{
				m_logger.Connect();
				m_logger.ReadRowInCalibrationHistoryTable(out byteCalibrationRow, nOffset);
				return true;
			}
			catch
			{
				byteCalibrationRow = new byte[0];
				throw new CommunicationException();
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		public bool ReadRowInCalibrationReferenceTable(out byte[] byteCalibrationRow, int row)
		{
			try
			{
				m_logger.Connect();
				m_logger.ReadRowInCalibrationReferenceTable(out byteCalibrationRow, row);
				return true;
			}
			catch
			{
				byteCalibrationRow = new byte[0];
				throw new CommunicationException();
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		/// <summary>
		/// Unlike the calibration table reads, a failure here returns false with 0 and an empty
		/// unit.
		/// </summary>
		public bool ReadTemperature(out double temperatureValue, out string temperatureUnit)
		{
			try
			{
				m_logger.Connect();
				m_logger.ReadTemperature(out temperatureValue, out temperatureUnit);
				return true;
			}
			catch
			{
				temperatureValue = 0.0;
				temperatureUnit = "";
				return false;
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		public bool ReadTypeId(out string typeId)
		{
			try
			{
				m_logger.Connect();
				typeId = m_logger.ReadTypeId();
				return true;
			}
			catch (Exception ex)
			{
				typeId = "";
				throw ex;
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		public bool RestoreFactorySettings()
		{
			try
			{
				m_logger.Connect();
				m_logger.RestoreFactorySettings();
				return true;
			}
			catch
			{
				throw new CommunicationException();
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		/// <summary>
		/// A failure is reported as false rather than thrown.
		/// </summary>
		public bool StartCalibration(string strCalibrationStart)
		{
			try
			{
				m_logger.Connect();
				m_logger.StartCalibration(strCalibrationStart);
				return true;
			}
			catch
			{
				return false;
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		public bool WriteCalibrationHistory(byte[] historyRow, int row)
		{
			try
			{
				m_logger.Connect();
				m_logger.WriteCalibrationHistory(historyRow, row);
				return true;
			}
			catch
			{
				throw new CommunicationException();
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		public bool WriteCellInCalibrationReferenceTable(string strCalibrationCell, int nRow, int nColumn)
		{
			try
			{
				m_logger.Connect();
				m_logger.WriteCellInCalibrationReferenceTable(strCalibrationCell, nRow, nColumn);
				return true;
			}
			catch
			{
				throw new CommunicationException();
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		/// <summary>
		/// An unreadable or unparsable date returns today's date at midnight instead of failing.
		/// </summary>
		public DateTime ReadCalibrationDate()
		{
			try
			{
				m_logger.Connect();
				return DateTime.Parse(m_logger.ReadCalibrationDate());
			}
			catch
			{
				return DateTime.Now.Date;
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		/// <summary>
		/// Reads 49152 bytes, six 8192-byte sections, into an array 17 bytes longer whose last 17
		/// bytes stay zero. A block starting with 0xFF marks the rest of its section as empty:
		/// those bytes are filled with 0xFF and reading resumes at the next section. Example with
		/// 256-byte blocks: 0xFF at 8448 fills up to 16383, and the next read is at 16384. Any
		/// failure returns false with an empty array.
		/// </summary>
		public bool ReadDiagnosticLifetimeData(int memoryBlockSize, out byte[] byteDiagnosticData, int numRetries)
		{
			try
			{
				ProcessEventArgs processEvent = new ProcessEventArgs();
				int percent = 0;
				int samplesTaken = 0;
				int sectionNumber = 0;
				byte[] array = new byte[17];
				byte[] fillByte = new byte[1] { 255 };
				int diagnosticDataSize = 49152;
				byteDiagnosticData = new byte[diagnosticDataSize + array.Length];
				byte[] diagnosticBlock = new byte[memoryBlockSize];
				int blockAddress = 0;
				int actualSize = 0;
				m_logger.Connect();
				while (blockAddress < diagnosticDataSize)
				{
					m_logger.GetDiagnosticLifetimeData(memoryBlockSize, out diagnosticBlock, blockAddress, out actualSize, out var _);
					sectionNumber = blockAddress / 8192 + 1;
					if (diagnosticBlock[0] == byte.MaxValue && blockAddress < sectionNumber * 8192)
					{
						for (; blockAddress < sectionNumber * 8192; blockAddress++)
						{
							Array.Copy(fillByte, 0, byteDiagnosticData, blockAddress, 1);
						}
					}
					else
					{
						Array.Copy(diagnosticBlock, 0, byteDiagnosticData, blockAddress, actualSize);
						blockAddress += memoryBlockSize;
					}
					// samplesTaken counts bytes here. Events fire on a percent change or after
					// more than 66 bytes of progress.
					percent = blockAddress * 100 / diagnosticDataSize;
					samplesTaken = blockAddress;
					if (percent > 100)
					{
						percent = 100;
					}
					if (processEvent.Percent != percent || samplesTaken > processEvent.SamplesTaken + 66)
					{
						processEvent.Percent = percent;
						processEvent.SamplesTaken = samplesTaken;
						Downloading(this, processEvent);
					}
				}
				return true;
			}
			catch
			{
				byteDiagnosticData = new byte[0];
				return false;
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		/// <summary>
		/// Reads block 0, takes the header size from it and reads further blocks up to the header
		/// size rounded up to whole blocks; for example, 300 bytes with 128-byte blocks needs 384.
		/// Reading stops early after a short block. An empty logger returns false with empty
		/// arrays. bytesHeader is exactly the header, while bytesAllData is every byte read,
		/// including data bytes in the last header block, and lastSuccessfulBlock ends at the
		/// address of the last block read.
		/// </summary>
		private bool ReadDataFileHeaderOnly(out byte[] bytesHeader, out byte[] bytesAllData, int memoryBlockSize, out int lastSuccessfulBlock, out int actualSize)
		{
			bytesHeader = new byte[0];
			bytesAllData = new byte[0];
			int blockAddress = 0;
			actualSize = 0;
			try
			{
				m_logger.Connect();
				m_logger.GetLoggerData(memoryBlockSize, out var logData, blockAddress, out actualSize, out var _);
				lastSuccessfulBlock = blockAddress;
				LoggerDataFile loggerDataFile = new LoggerDataFile(logData);
				if (loggerDataFile.IsLoggerDataFileEmpty(out var headerSize))
				{
					return false;
				}
				int headerBlocksSize = headerSize / memoryBlockSize * memoryBlockSize;
				if (headerBlocksSize != headerSize)
				{
					headerBlocksSize += memoryBlockSize;
				}
				byte[] headerBlocksData = new byte[headerBlocksSize];
				Array.Copy(logData, 0, headerBlocksData, blockAddress, memoryBlockSize);
				blockAddress += memoryBlockSize;
				while (blockAddress < headerBlocksSize && actualSize == memoryBlockSize)
				{
					m_logger.GetLoggerData(memoryBlockSize, out logData, blockAddress, out actualSize, out var _);
					Array.Copy(logData, 0, headerBlocksData, blockAddress, actualSize);
					blockAddress += actualSize;
					lastSuccessfulBlock += memoryBlockSize;
				}
				// Records whether the first byte after the header equals 253. It stays false when
				// no byte after the header was read.
				m_firstDataByteFD = false;
				if (headerBlocksData.Length > headerSize)
				{
					m_firstDataByteFD = headerBlocksData[headerSize] == 253;
				}
				bytesHeader = new byte[headerSize];
				bytesAllData = new byte[blockAddress];
				Buffer.BlockCopy(headerBlocksData, 0, bytesHeader, 0, headerSize);
				Buffer.BlockCopy(headerBlocksData, 0, bytesAllData, 0, blockAddress);
				return true;
			}
			catch (DiverHeaderCorrupted)
			{
				throw;
			}
			finally
			{
				m_logger.Disconnect();
			}
		}

		/// <summary>
		/// Sends the download method to the logger in its own connection before the header and
		/// block reads.
		/// </summary>
		private bool SetDataDownloadMethod(DataDownloadMethod dataDownloadMethod)
		{
			try
			{
				m_logger.Connect();
				m_logger.SetDataDownloadMethod(dataDownloadMethod);
			}
			finally
			{
				m_logger.Disconnect();
			}
			return true;
		}

		private void Test19k2BaudRate()
		{
			try
			{
				m_logger.GetSerialNumber();
			}
			catch (Exception)
			{
				m_logger.Disconnect();
				m_logger.ComportTimeout = m_logger.DefaultReadingUnitSerialPortTimeOut;
				m_logger.ConnectForDataDownload(Baudrate.baud9k6);
			}
		}

		/// <summary>
		/// Only acts when the logger's location already exists. The timestamp is the diver's clock
		/// time for a stopped logger and the start time otherwise. Recorded samples and remaining
		/// battery are derived from capacity and usage, and the settings are saved with the project
		/// time.
		/// </summary>
		private void UpdateLoggerSettings(Logger logger)
		{
			LocationController locationController = LocationController.GetInstance();
			if (locationController.DoesLocationNameExist(logger.Location))
			{
				if (!DoesLoggerExist())
				{
					AddLogger();
				}
				Location existingLocation = locationController.GetExistingLocation(logger.Location);
				DateTime dateTime;
				if (logger.Status == LoggerStatus.Stopped)
				{
					dateTime = logger.DiverDateTime;
				}
				else
				{
					dateTime = logger.StartDateTime;
				}
				LocationLoggerSettings locationLoggerSettings = new LocationLoggerSettings(logger.SerialNumber, logger.TypeID, existingLocation.ID, logger.LoggerID, logger.StartDateTime, logger.SampleRate, logger.SampleMethod, logger.AltitudeValue, logger.AltitudeUnit, logger.PressureRangeValue, logger.PressureRangeUnit, logger.ConductivityRangeValue, logger.ConductivityRangeUnit, logger.ConductivityType, logger.FirmwareVersion, dateTime, new DateTime(1900, 1, 1), logger.Capacity, logger.Status, logger.Capacity - logger.MemoryLeft, 100 - logger.BatteryUsed, logger.SerialInformation, new byte[0]);
				locationController.UpdateLocationLoggerSettings(locationLoggerSettings, ProjectController.Instance.GetProjectTime());
			}
		}

		/// <summary>
		/// Sets the logger's next partial-download start one interval after the series end, first
		/// subtracting one second when the span is not a whole number of intervals in the rate's
		/// unit. Example with a 10-minute rate: a 60-minute span gives end plus 10 minutes, and a
		/// 65-minute span gives end minus 1 s plus 10 minutes. Units other than H, M and S leave
		/// the end time unchanged.
		/// </summary>
		private void UpdateNewDataDownloadSettings(int startPosOfNextDownload, DataSeriesSettings dataSeriesSettings)
		{
			DateTime endTime = dataSeriesSettings.EndTime;
			int sampleRateValue = dataSeriesSettings.SampleRateValue;
			TimeSpan timeSpan = dataSeriesSettings.EndTime - dataSeriesSettings.StartTime;
			switch (dataSeriesSettings.SampleRateUnit)
			{
				case "H":
					if (timeSpan.TotalHours % (double)sampleRateValue != 0.0)
					{
						endTime = endTime.AddSeconds(-1.0);
					}
					break;
				case "M":
					if (timeSpan.TotalMinutes % (double)sampleRateValue != 0.0)
					{
						endTime = endTime.AddSeconds(-1.0);
					}
					break;
				case "S":
					if (timeSpan.TotalSeconds % (double)sampleRateValue != 0.0)
					{
						endTime = endTime.AddSeconds(-1.0);
					}
					break;
			}
			switch (dataSeriesSettings.SampleRateUnit)
			{
				case "H":
					endTime = endTime.AddHours(sampleRateValue);
					break;
				case "M":
					endTime = endTime.AddMinutes(sampleRateValue);
					break;
				case "S":
					endTime = endTime.AddSeconds(sampleRateValue);
					break;
			}
			m_logger.UpdateNewDataDownloadSettings(endTime);
		}

		/// <summary>
		/// Clamps the percent to 0–100 and raises Downloading only when it changes. totalBytes must
		/// be non-zero.
		/// </summary>
		private void UpdateProgressBar(int lastSuccessfulBlock, int totalBytes, ProcessEventArgs processEvent)
		{
			int value = lastSuccessfulBlock * 100 / totalBytes;
			value = Math.Max(0, Math.Min(100, value));
			if (processEvent.Percent != value)
			{
				processEvent.Percent = value;
				Downloading(this, processEvent);
			}
		}

		/// <summary>
		/// Checks the pressure range unit and value for loggers whose first parameter is pressure,
		/// and the conductivity range for CTD divers. Failures are collected in
		/// IncompleteDataController's settings list, which is cleared first. If any check failed,
		/// CheckRangeReference resolves them and the returned original ranges are copied back onto
		/// m_logger. Returns true whenever it returns; exceptions propagate to the caller.
		/// </summary>
		private bool ValidatePressureAndConductivityRange(double pressureRangeValue, string pressureRangeUnit, double conductivityRangeValue, string conductivityRangeUnit, out bool rightPressureUnit, out bool rightConductivityUnit, out bool rightPressureValue, out bool rightConductivityValue, string serialNumber, bool differentSerialNumber)
		{
			bool result = true;
			try
			{
				rightPressureUnit = true;
				rightConductivityUnit = true;
				rightPressureValue = true;
				rightConductivityValue = true;
				if (IsFirstParameterPressure() && !UnitConverter.Pressure.IsValidUnit(pressureRangeUnit))
				{
					rightPressureUnit = false;
				}

				// An invalid conductivity unit is replaced by MScm on m_logger instead of being
				// flagged, so rightConductivityUnit stays true.
				if (IsCTDDiver() && !UnitConverter.Conductivity.IsValidUnit(conductivityRangeUnit))
				{
					conductivityRangeUnit = UnitConverter.Conductivity.MScm;
					m_logger.ConductivityRangeUnit = conductivityRangeUnit;
				}
				IncompleteDataController.GetInstance().SettingsLoggerParameters.Clear();
				if (IsFirstParameterPressure())
				{
					if (!rightPressureUnit)
					{
						LoggerParameter item = new LoggerParameter("", ParameterType.DiverPressure, "0.0", m_logger.PressureRangeValue.ToString(), m_logger.PressureRangeUnit);
						IncompleteDataController.GetInstance().SettingsLoggerParameters.Add(item);
					}
					else
					{
						ValueUnit valueUnit = new ValueUnit(pressureRangeValue, pressureRangeUnit);
						if (!IncompleteDataController.GetInstance().ValidateReferenceRange(valueUnit, m_logger.TypeID, 1, "range"))
						{
							LoggerParameter item2 = new LoggerParameter("", ParameterType.DiverPressure, "0.0", m_logger.PressureRangeValue.ToString(), m_logger.PressureRangeUnit);
							IncompleteDataController.GetInstance().SettingsLoggerParameters.Add(item2);
							rightPressureValue = false;
						}
					}
				}
				if (IsCTDDiver())
				{
					if (!rightConductivityUnit)
					{
						LoggerParameter item3 = new LoggerParameter("", ParameterType.Conductivity, "0.0", m_logger.ConductivityRangeValue.ToString(), m_logger.ConductivityRangeUnit);
						IncompleteDataController.GetInstance().SettingsLoggerParameters.Add(item3);
					}
					else
					{
						ValueUnit valueUnit2 = new ValueUnit(conductivityRangeValue, conductivityRangeUnit);
						if (!IncompleteDataController.GetInstance().ValidateReferenceRange(valueUnit2, m_logger.TypeID, 3, "range"))
						{
							LoggerParameter item4 = new LoggerParameter("", ParameterType.Conductivity, "0.0", m_logger.ConductivityRangeValue.ToString(), m_logger.ConductivityRangeUnit);
							IncompleteDataController.GetInstance().SettingsLoggerParameters.Add(item4);
							rightConductivityValue = false;
						}
					}
				}
				if (!rightPressureUnit || !rightConductivityUnit || !rightPressureValue || !rightConductivityValue)
				{
					string result2 = string.Empty;
					DATFile datFile = new DATFile();
					LoggerParameter[] array = IncompleteDataController.GetInstance().MakeSettingLoggerParameters();
					IncompleteDataController.GetInstance().Location = m_logger.Location;
					IncompleteDataController.GetInstance().CheckRangeReference(array, m_logger.TypeID, out result2, datFile, serialNumber, differentSerialNumber);
					if (IsFirstParameterPressure() && (!rightPressureUnit || !rightPressureValue))
					{
						for (int i = 0; i < array.Length; i++)
						{
							if (array[i].ParameterType == ParameterType.DiverPressure)
							{
								m_logger.PressureRangeValue = array[i].OriginalRange.Value;
								m_logger.PressureRangeValueGUI = array[i].OriginalRange.Value;
								m_logger.PressureRangeUnit = array[i].OriginalRange.ExportUnit;
							}
						}
					}

					if (IsCTDDiver() && (!rightConductivityUnit || !rightConductivityValue))
					{
						for (int j = 0; j < array.Length; j++)
						{
							if (array[j].ParameterType == ParameterType.Conductivity)
							{
								m_logger.ConductivityRangeValue = array[j].OriginalRange.Value;
								m_logger.ConductivityRangeValue = array[j].OriginalRange.Value;
								m_logger.ConductivityRangeUnit = array[j].OriginalRange.ExportUnit;
							}
						}
					}
				}
				return result;
			}
			catch (FileContentErrorException ex)
			{
				result = false;
				throw ex;
			}
			catch (Exception ex2)
			{
				throw ex2;
			}
		}
	}
}
