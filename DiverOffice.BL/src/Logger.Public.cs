/*
 * Wraps one logger device behind a single ILoggerConnection and a LoggerImp. The LoggerImp is
 * replaced by a type-specific implementation once the type is known, and every implementation put
 * into m_loggerImp is built on that same connection, so settings pushed through the property
 * setters outlast the swap. Callers normally run Init or ReadSettings first, because
 * CreateLoggerImp chooses the implementation from TypeID and the default implementation answers
 * until then. Read methods pull fixed-width text fields from the device and parse them into the
 * public properties. Write methods pad values to those widths, send them, and re-parse the
 * device's echoed reply, so the properties show what the device stored. Static helpers sort raw
 * type IDs into feature groups and parameter types without touching a device.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Draretor.DiverOffice.License;

namespace DiverOffice.BL
{
    public partial class Logger
    {
        /// <summary>
        /// The one connection behind every implementation held in m_loggerImp; it is readonly, so
        /// replacing the implementation never changes the transport.
        /// </summary>
        private readonly ILoggerConnection m_conn;
        /// <summary>
        /// Holds the rate returned by the last SetBaudRate call; it keeps its default value until
        /// that method runs.
        /// </summary>
        private Baudrate m_baudRate;
        /// <summary>
        /// These fields cache values whose setters also push them to m_conn, so the getters report
        /// the last value set on this object and never read the connection back.
        /// </summary>
        private bool m_CommunicateToDiver;
        private int m_ComportTimeout;
        private TypeOfConnectedDevice m_ConnectedDevice;
        private byte[] m_DxtAddress = null;
        private DxtController.DiverType m_DxtDiverType;
        /// <summary>
        /// The type-specific protocol implementation that nearly every device call is delegated to;
        /// it starts as LoggerImpDefault and is replaced by Init, InitBLE and DxtSwitchOffRadio.
        /// </summary>
        private LoggerImp m_loggerImp;
        /// <summary>
        /// Raw status text, taken from the first 13 characters of the status reply or from the
        /// replies of Start, StartInFuture and Stop, or written by the Status setter; the Status
        /// getter interprets it by prefix.
        /// </summary>
        private string m_status;

        public Logger()
        {
            // The default implementation lets the type be read before the real type is known; Init
            // then swaps in the matching implementation on the same connection.
            m_conn = new SerialConnection();
            m_loggerImp = new LoggerImpDefault(m_conn);
        }

        /// <summary>
        /// Altitude unit of the diver
        /// </summary>
        public string AltitudeUnit { get; private set; }

        /// <summary>
        /// Altitude value of the diver
        /// </summary>
        public int AltitudeValue { get; private set; }

        public bool BackupMemoryAvailable { get; private set; }

        public int BatteryUsed { get; set; }

        public int Capacity
        {
            get
            {
                // The value comes from whichever implementation is current, so it reflects the
                // logger type only after Init has swapped the implementation in.
                var capacity = m_loggerImp.Capacity;

                //M070036, Modify M7 Capacity, 16k * 4Byte -> 16k * 8bit
                if (TypeID == (int)LoggerType.M7 && SampleMethod.Trim() != "T")
                {
                    // For M7, any sample method other than "T" after trimming overrides the
                    // implementation's value with 16000. Because SampleMethod is trimmed here, it
                    // must already be set (ReadSettings does this) before this getter runs on an
                    // M7.
                    capacity = 16000;
                }

                return capacity;
            }
        }

        public string Clock { get; set; }

        public bool CommunicateToDiver
        {
            get { return m_CommunicateToDiver; }
            set
            {
                m_CommunicateToDiver = value;
                // Forwarded to the shared connection so the setting survives later implementation
                // swaps; the other connection-backed setters below follow the same pattern.
                m_conn.SetCommunicateToDiver(value);
            }
        }

        public int ComportTimeout
        {
            get { return m_ComportTimeout; }
            set
            {
                m_ComportTimeout = value;
                m_conn.SetComportTimeout(value);
            }
        }

        public string ConductivityRangeUnit { get; set; }

        public double ConductivityRangeValue { get; set; }

        //Cable Type
        public string ConductivityType { get; set; }

        public TypeOfConnectedDevice ConnectedDevice
        {
            get { return m_ConnectedDevice; }
            set
            {
                m_ConnectedDevice = value;
                m_conn.SetConnectedDevice(value);
            }
        }

        public int DefaultReadingUnitSerialPortTimeOut
        {
            get { return m_loggerImp.DefaultReadingUnitSerialPortTimeOut; }
        }

        public DateTime DiverDateTime { get; set; }

        public int DiverGateSerialPortTimeOut
        {
            get { return m_loggerImp.DiverGateSerialPortTimeout; }
        }

        public byte[] DxtAddress
        {
            get { return m_DxtAddress; }
            set
            {
                m_DxtAddress = value;
                // Unlike the SetDxtAddress method, which only forwards the address to the
                // connection, this setter also updates the m_DxtAddress field that the getter
                // returns.
                m_conn.SetDxtAddress(value);
            }
        }

        public DxtController.DiverType DxtDiverType
        {
            get { return m_DxtDiverType; }
            set
            {
                m_DxtDiverType = value;
                m_conn.SetDxtDiverType(value);
            }
        }

        public string FirmwareVersion { get; set; }

        public string InstrumentNumber { get; set; }

        public string SerialInformation { get; set; }

        public string Location { get; set; }

        public bool LocationHasSpecialChars { get; set; }

        public int LoggerID { get; set; }

        public string LoggerProductID
        {
            // The lookup uses PressureRangeValue, so the result only means something after
            // ReadPressureRange or WritePressureRange has filled the range.
            get { return LoggerController.GetInstance().GetLoggerProductIdByTypeAndRange(m_loggerImp.TypeID, PressureRangeValue); }
        }

        public string LoggerTypeName
        {
            get { return LoggerController.GetInstance().GetLoggerNameByType(m_loggerImp.TypeID); }
        }

        public bool LowBattery { get; set; }

        public virtual int MaxSizeCalibrationData
        {
            get { return m_loggerImp.MaxSizeTempPressureCalibrationData; }
        }

        /// <summary>
        /// Set from characters 14-19 of the status reply by ReadStatusAndMemory; for the DXT baro
        /// types it can be replaced by 24000 there.
        /// </summary>
        public int MemoryLeft { get; set; }

        public int MinimumReadingUnitSerialPortTimeout
        {
            get { return m_loggerImp.MinimumReadingUnitSerialPortTimeout; }
        }

        public int NumberOfChannels { get; set; }

        public virtual List<int> PointerCalibrationData
        {
            get { return m_loggerImp.PointerTempPresssureCalibrationData; }
        }

        public string PressureRangeUnit { get; set; }

        /// <summary>
        /// PressureRangeValue holds the range as the device stores it. PressureRangeValueGUI holds
        /// the same range after AdjustPressureRangeOnGUIForDiverWithAbsolutePressure.
        /// ReadPressureRange and WritePressureRange always refresh both together.
        /// </summary>
        public double PressureRangeValue { get; set; }
        public double PressureRangeValueGUI { get; set; }

        public int ProjectID { get; set; }

        //Absolute-Averaging Series
        public string SampleMethod { get; set; }

        /// <summary>
        /// Both data-series fields are left empty when ReadSampleMethodAndRateDataSeries receives a
        /// reply too short to contain them.
        /// </summary>
        public string SampleMethodDataSeries { get; set; }

        public string SampleRate { get; set; }

        public string SampleRateDataSeries { get; set; }

        /// <summary>
        /// Filled by Read_SerialNumber_BatteryUsed_NumberOfChannels from characters 5-9 of the
        /// serial reply, so it is five characters long; the data unlock token is built from it.
        /// </summary>
        public string SerialNumber { get; set; }

        public DateTime StartDateTime { get; set; }

        public LoggerStatus Status
        {
            get
            {
                // Prefix test: "STARTED" and any text beginning with "START" map to Started, and
                // text beginning with "STOP" maps to Stopped. Only exactly "UNKNOWN" maps to
                // Unknown. Everything else, including "FUTURE START" and a null m_status, falls
                // through to FutureStart.
                if (m_status?.Substring(0, 5) == "START")
                {
                    return LoggerStatus.Started;
                }

                if (m_status?.Substring(0, 4) == "STOP")
                {
                    return LoggerStatus.Stopped;
                }

                if (m_status == "UNKNOWN")
                {
                    return LoggerStatus.Unknown;
                }

                return LoggerStatus.FutureStart;
            }
            set
            {
                // Stores the same words the getter tests for, so setting a value and reading
                // Status back returns that value; any value outside the four named cases is stored
                // as "UNKNOWN".
                switch (value)
                {
                    case LoggerStatus.Started:
                        m_status = "STARTED";
                        break;
                    case LoggerStatus.Stopped:
                        m_status = "STOPPED";
                        break;
                    case LoggerStatus.FutureStart:
                        m_status = "FUTURE START";
                        break;
                    case LoggerStatus.Unknown:
                    default:
                        m_status = "UNKNOWN";
                        break;
                }
            }
        }

        /// <summary>
        /// Integer part of the totalisation reply as extracted by GetTotalisation; it is set by
        /// both ReadTotalisation and WriteTotalisation.
        /// </summary>
        public int Totalistion { get; private set; }

        public int TypeID
        {
            // Reads and writes go to whichever implementation m_loggerImp holds at that moment;
            // Logger does not copy the value across when m_loggerImp is replaced.
            get { return m_loggerImp.TypeID; }
            set { m_loggerImp.TypeID = value; }
        }

        public UsbReadingUnit UsbReadingUnit { get; private set; }

        /// <summary>
        /// Set from the '$' flag in the serial-number reply; when it is true, data reading is
        /// unlocked right away.
        /// </summary>
        private bool DataReadLockOn { get; set; }

        private byte[] CreateDataUnlockToken(string serialNo, DateTime diverTime, string timeOut)
        {
            // Seconds into the current hour plus one, which gives a value from 1 to 3600. For
            // example, a clock at 14:02:05 gives 60*2+5+1 = 126, and that number drives all three
            // scrambling steps below.
            int seconds = 60 * diverTime.Minute + diverTime.Second + 1;

            System.Text.StringBuilder key = new System.Text.StringBuilder();
            foreach (char ch in serialNo.ToCharArray())
            {
                // Each serial character is repeated four times. A five-character serial, as
                // Read_SerialNumber_BatteryUsed_NumberOfChannels produces, therefore gives exactly
                // the 20 key bytes the XOR loop indexes.
                key.Append(new string(ch, 4));
            }

            string strTokens = key.ToString();
            // The seed is the serial, a colon, then timeOut right-aligned in 14 characters, which
            // is 5+1+14 = 20 characters for a five-character serial. Both strings must yield at
            // least 20 ASCII bytes, or the loop below runs past their ends.
            string strTokenSeed = String.Format("{0}:{1,14}", serialNo, timeOut);

            byte[] tokens = System.Text.Encoding.ASCII.GetBytes(strTokens);
            byte[] tokenSeeds = System.Text.Encoding.ASCII.GetBytes(strTokenSeed);
            var encoded = new byte[20];

            // Combines seed and key byte by byte into the 20-byte working buffer that the three
            // scrambling steps then reorder.
            for (int nIndex = 0; nIndex < 20; nIndex++)
            {
                encoded[nIndex] = (byte)(tokenSeeds[nIndex] ^ tokens[nIndex]);
            }

            //shift right token array (Remainder) bits
            int remainder = seconds % 8;
            // With r = seconds % 8, this step and the loop treat the 20 bytes as one 160-bit value
            // and rotate it right by r bits. Each byte keeps its own bits shifted right plus the
            // low r bits of the byte before it, and the bits dropped from byte 19 wrap into byte
            // 0. For 126 seconds, r = 6. When r is 0, the shifts by 8 leave nothing after the byte
            // cast, so the buffer is unchanged.
            int lostbit = encoded[19] << (8 - remainder);
            for (int nIndex = 19; nIndex > 0; nIndex--)
            {
                encoded[nIndex] = (byte)((encoded[nIndex] >> remainder)
                     | (encoded[nIndex - 1] << (8 - remainder)));
            }

            encoded[0] = (byte)((encoded[0] >> remainder) | lostbit);

            //rotate token array ((seconds / 8) % 20) bytes
            remainder = seconds / 8;
            // Next, whole bytes are rotated one slot toward the end, with byte 19 wrapping to
            // index 0, repeated (seconds / 8) % 20 times; 126 seconds gives 126 / 8 = 15, and 15 %
            // 20 = 15 single-byte rotations.
            remainder = remainder % 20;
            for (int iCount = remainder; iCount > 0; iCount--)
            {
                lostbit = encoded[19]; // save to lost bit
                for (int nIndex = 19; nIndex > 0; nIndex--)
                {
                    encoded[nIndex] = encoded[nIndex - 1];
                }

                encoded[0] = (byte)lostbit;
            }

            //rotate each byte left (seconds % 8) bits
            int nLeftRemainder = seconds % 8;
            // Finally each byte is rotated left on its own by seconds % 8 bits (6 for 126
            // seconds); at 0, the right shift by 8 adds nothing, so the bytes stay as they are.
            for (int nIndex = 0; nIndex < 20; nIndex++)
            {
                encoded[nIndex] = (byte)((encoded[nIndex] << nLeftRemainder) |
                    (encoded[nIndex] >> (8 - nLeftRemainder)));
            }

            return encoded;
        }

        public static double AdjustPressureRangeOnGUIForDiverWithAbsolutePressure(bool isDiverWithAbsPressure, double nLoggerPressureRangeValue)
        {
            if (isDiverWithAbsPressure)
            {
                const int c_nSTANDARD_ATMOSPHERIC_PRESSURE = 750;
                const int c_nDEPTH1400ATMOSPHERIC_PRESSURE = 600;

                const int nDepth3000ATMOSPHERIC_PRESSURE = 750;

                double nAdjustedLoggerPressureRangeValue = nLoggerPressureRangeValue;
                // The comparison truncates to int first. A range of exactly 750 is reduced by 600,
                // so 750.4 becomes 150.4; any other range is reduced by 750, so 1000 becomes 250.
                // Types without absolute pressure get the value back unchanged.
                if ((int)nAdjustedLoggerPressureRangeValue == nDepth3000ATMOSPHERIC_PRESSURE)
                {
                    nAdjustedLoggerPressureRangeValue -= c_nDEPTH1400ATMOSPHERIC_PRESSURE;
                }
                else
                {
                    nAdjustedLoggerPressureRangeValue -= c_nSTANDARD_ATMOSPHERIC_PRESSURE;
                }
                return nAdjustedLoggerPressureRangeValue;
            }
            else
            {
                return nLoggerPressureRangeValue;
            }
        }

        /// <summary>
        /// Check if a diver supports half second option (Sampling method)
        /// </summary>
        /// <param name="nTypeID">Logger ID</param>
        /// <returns>
        /// True  - The diver supports half second option (Sampling method)
        /// False - The diver doesn't support half second option (Sampling method)
        /// </returns>
        public static bool DoesDiverSupportHalfSecond(int nTypeID)
        {
            List<int> arrSupportHalfSecondDiverType = new List<int>(new int[] { (int)LoggerType.M12, (int)LoggerType.M17, (int)LoggerType.M24 });

            return !arrSupportHalfSecondDiverType.Contains(nTypeID);
        }

        public static int GetDiverCapacity(int typeId)
        {
            // Type IDs without a case below keep 16000. Listed types build a throwaway
            // implementation on a new SerialConnection only to read its Capacity, so the logger's
            // own connection and implementation are untouched.
            int capacity = 16 * 1000;

            switch (typeId)
            {
                case (int)LoggerType.M6:
                    capacity = new LoggerImp06(new SerialConnection()).Capacity;
                    break;

                case (int)LoggerType.M7:
                    capacity = new LoggerImp07(new SerialConnection()).Capacity;
                    break;

                case (int)LoggerType.M9:
                    capacity = new LoggerImp09(new SerialConnection()).Capacity;
                    break;

                case (int)LoggerType.M10:
                    capacity = new LoggerImp10(new SerialConnection()).Capacity;
                    break;

                case (int)LoggerType.M12:
                    capacity = new LoggerImp12(new SerialConnection()).Capacity;
                    break;

                case (int)LoggerType.M13:
                    capacity = new LoggerImp13(new SerialConnection()).Capacity;
                    break;

                case (int)LoggerType.M14:
                    capacity = new LoggerImp14(new SerialConnection()).Capacity;
                    break;

                case (int)LoggerType.M15:
                    capacity = new LoggerImp15(new SerialConnection()).Capacity;
                    break;

                case (int)LoggerType.M16:
                    capacity = new LoggerImp16(new SerialConnection()).Capacity;
                    break;

                case (int)LoggerType.M17:
                    capacity = new LoggerImp17(new SerialConnection()).Capacity;
                    break;

                case (int)LoggerType.M18:
                    capacity = new LoggerImp18(new SerialConnection()).Capacity;
                    break;

                case (int)LoggerType.M19:
                    capacity = new LoggerImp19(new SerialConnection()).Capacity;
                    break;

                case (int)LoggerType.M20:
                    capacity = new LoggerImp20(new SerialConnection()).Capacity;
                    break;

                case (int)LoggerType.M21:
                    capacity = new LoggerImp21(new SerialConnection()).Capacity;
                    break;

                case (int)LoggerType.M22:
                    capacity = new LoggerImp22(new SerialConnection()).Capacity;
                    break;

                case (int)LoggerType.M24:
                    capacity = new LoggerImp24(new SerialConnection()).Capacity;
                    break;

            }
            return capacity;
        }

        public static ParameterType GetParameterType(int nLoggerTypeID, int nNthParameter)
        {
            // Uses the non-rain channel layout; only the eBARO case looks at the rain flag.
            return GetParameterType(nLoggerTypeID, nNthParameter, false);
        }

        public static ParameterType GetParameterType(int nLoggerTypeID, int nNthParameter, bool eSenseRain)
        {
            // Maps a type and a zero-based channel index to the quantity measured on that channel.
            // Any type or index not handled below stays Unknown, so M5, M7, M13 and M99 only know
            // index 0, and the large pressure-temperature group only knows 0 and 1.
            ParameterType eParameterType = ParameterType.Unknown;

            switch (nLoggerTypeID)
            {
                case (int)LoggerType.M5:
                    if (nNthParameter == 0)
                    {
                        // M5
                        eParameterType = ParameterType.DiverPressure;
                    }
                    break;

                case (int)LoggerType.M7:
                    if (nNthParameter == 0)
                    {
                        // M7
                        eParameterType = ParameterType.DiverPressure;
                    }
                    else
                    {
                        eParameterType = ParameterType.Unknown;
                    }
                    break;

                case (int)LoggerType.M6:
                    eParameterType = ParameterType.Unknown;
                    break;

                case (int)LoggerType.M9:
                case (int)LoggerType.M12:
                case (int)LoggerType.M17:
                case (int)LoggerType.M24:
                    // M9
                    switch (nNthParameter)
                    {
                        case 0:
                            eParameterType = ParameterType.DiverPressure;
                            break;

                        case 1:
                            eParameterType = ParameterType.Temperature;
                            break;

                        case 2:
                            eParameterType = ParameterType.Conductivity;
                            break;

                        default:
                            eParameterType = ParameterType.Unknown;
                            break;
                    }
                    break;

                case (int)LoggerType.M13:
                    if (nNthParameter == 0)
                    {
                        eParameterType = ParameterType.Flowman;
                    }
                    else
                    {
                        eParameterType = ParameterType.Unknown;
                    }
                    break;

                case (int)LoggerType.M10:
                case (int)LoggerType.M14:
                case (int)LoggerType.M15:
                case (int)LoggerType.M16:
                case (int)LoggerType.M18:
                case (int)LoggerType.M19:
                case (int)LoggerType.M20:
                case (int)LoggerType.M21:
                case (int)LoggerType.M22:
                case (int)LoggerType.M23:
                case (int)LoggerType.M98:
                    // Old M10, M14,M15, M16, M18, M19, M20, M21, M22, M23, M98
                    // DIVER-BARO and MICRO-DIVER-BARO
                    // DxT
                    switch (nNthParameter)
                    {
                        case 0:
                            eParameterType = ParameterType.DiverPressure;
                            break;

                        case 1:
                            eParameterType = ParameterType.Temperature;
                            break;

                        default:
                            eParameterType = ParameterType.Unknown;
                            break;
                    }
                    break;

                case (int)LoggerType.M99:
                    if (nNthParameter == 0)
                    {
                        eParameterType = ParameterType.DiverPressure;
                    }
                    break;

                case (int)LoggerType.eBARO:
                    // For eBARO the flag switches the channel layout: normally pressure,
                    // temperature and compensated pressure sit at 0-2, while in rain mode rain is
                    // at 0 and temperature at 1.
                    if (!eSenseRain)
                    {
                        switch (nNthParameter)
                        {
                            case 0:
                                eParameterType = ParameterType.DiverPressure;
                                break;

                            case 1:
                                eParameterType = ParameterType.Temperature;
                                break;

                            case 2:
                                eParameterType = ParameterType.CompensatedPressure;
                                break;

                        }
                    }
                    else
                    {
                        switch (nNthParameter)
                        {
                            case 0:
                                eParameterType = ParameterType.Rain;
                                break;

                            case 1:
                                eParameterType = ParameterType.Temperature;
                                break;

                        }
                    }
                    break;

                case (int)LoggerType.eMOISTURE:

                    // The order differs from the CTD group: moisture comes first, then
                    // conductivity at 1 and temperature at 2.
                    switch (nNthParameter)
                    {
                        case 0:
                            eParameterType = ParameterType.Moisture;
                            break;

                        case 1:
                            eParameterType = ParameterType.Conductivity;
                            break;

                        case 2:
                            eParameterType = ParameterType.Temperature;
                            break;

                    }
                    break;

                default:
                    eParameterType = ParameterType.Unknown;
                    break;
            }

            return eParameterType;
        }

        public static bool HasAltitude(int nTypeID)
        {
            List<int> arrNotHaveAltitude = new List<int>(new int[] { (int)LoggerType.M7, (int)LoggerType.M9, (int)LoggerType.M10, (int)LoggerType.M12 });

            return arrNotHaveAltitude.Contains(nTypeID);
        }

        public static bool IsCTDDiver(int nTypeID)
        {
            List<int> arrCTDDiver = new List<int>(new int[] { (int)LoggerType.M9, (int)LoggerType.M12, (int)LoggerType.M17, (int)LoggerType.M24 });

            return arrCTDDiver.Contains(nTypeID);
        }

        public static bool IsDiverWithAbsPressure(int nTypeID)
        {
            List<int> arrLogNotDivingWithAbsPressure = new List<int>(new int[] { (int)LoggerType.M1, (int)LoggerType.M2, (int)LoggerType.M3, (int)LoggerType.M4,
                                                                                 (int)LoggerType.M5, (int)LoggerType.M6, (int)LoggerType.M7, (int)LoggerType.M8,
                                                                                 (int)LoggerType.M9, (int)LoggerType.M10, (int)LoggerType.M11, (int)LoggerType.M12,
                                                                                 (int)LoggerType.M13, (int)LoggerType.eBARO, (int)LoggerType.eMOISTURE  });

            // This is an opt-out list, so any ID not named here counts as having absolute
            // pressure, including an ID with no matching LoggerType member.
            return !(arrLogNotDivingWithAbsPressure.Contains(nTypeID));
        }

        /// <summary>
        /// Besides the two eSENSE types, M5 also counts as one here.
        /// </summary>
        public static bool IsESENSEDiver(int loggerTypeID)
        {
            //M52 - ESENSE BARO / #52,  M53 - ESENSE MOISTURE /#53, M05 - M5 / M05
            if (loggerTypeID == (int)LoggerType.eBARO || loggerTypeID == (int)LoggerType.eMOISTURE || loggerTypeID == (int)LoggerType.M5
                )
                return true;
            else
                return false;
        }

        public bool IsFlowmanOrRainman()
        {
            // Uses the current TypeID; the static IsFlowMan covers M13 only.
            return TypeID == (int)LoggerType.M13 || TypeID == (int)LoggerType.M6;
        }

        public static bool IsFlowMan(int nTypeID)
        {
            return (nTypeID == (int)LoggerType.M13);
        }

        public static bool IsSupportedDiverByNITG(int loggerTypeID)
        {
            return loggerTypeID == (int)LoggerType.M9 ||
                    loggerTypeID == (int)LoggerType.M10 ||
                    loggerTypeID == (int)LoggerType.M12 ||
                    loggerTypeID == (int)LoggerType.M14 ||
                    loggerTypeID == (int)LoggerType.M15 ||
                    loggerTypeID == (int)LoggerType.M16 ||
                    loggerTypeID == (int)LoggerType.M7 ||
                    loggerTypeID == (int)LoggerType.M17 ||
                    loggerTypeID == (int)LoggerType.M19 ||
                    loggerTypeID == (int)LoggerType.M21 ||
                    loggerTypeID == (int)LoggerType.M22 ||
                    loggerTypeID == (int)LoggerType.M24;
        }

        public void CheckLogger()
        {
            // Init runs first so that, when the type reply is valid, the serial read goes through
            // the type-specific implementation.
            Init();
            Read_SerialNumber_BatteryUsed_NumberOfChannels();
        }

        public bool Connect()
        {
            m_conn.Connect();

            // True is returned whenever the connection call returns; a failure can reach the
            // caller only as an exception from m_conn. ConnectForDataDownload and Disconnect
            // behave the same way.
            return true;
        }

        public bool ConnectForDataDownload(Baudrate baudRate)
        {
            m_conn.ConnectForDataDownload(baudRate);

            return true;
        }

        public bool CopySpecialLocationWhenStartingLogger()
        {
            return m_loggerImp.CopySpecialLocationWhenStartingLogger();
        }

        public LoggerImp CreateLoggerImp(int nTypeID)
        {
            // Every implementation is built on the shared m_conn. Type IDs without a case, such as
            // M5, M98, M99 or the eSENSE types, fall back to LoggerImpDefault.
            switch (nTypeID)
            {
                case (int)LoggerType.M6:
                    return new LoggerImp06(m_conn);

                case (int)LoggerType.M7:
                    return new LoggerImp07(m_conn);

                case (int)LoggerType.M9:
                    return new LoggerImp09(m_conn);

                case (int)LoggerType.M10:
                    return new LoggerImp10(m_conn);

                case (int)LoggerType.M12:
                    return new LoggerImp12(m_conn);

                case (int)LoggerType.M13:
                    return new LoggerImp13(m_conn);

                case (int)LoggerType.M14:
                    return new LoggerImp14(m_conn);

                case (int)LoggerType.M15:
                    return new LoggerImp15(m_conn);

                case (int)LoggerType.M16:
                    return new LoggerImp16(m_conn);

                case (int)LoggerType.M17:
                    return new LoggerImp17(m_conn);

                case (int)LoggerType.M18:
                    return new LoggerImp18(m_conn);

                case (int)LoggerType.M19:
                    return new LoggerImp19(m_conn);

                case (int)LoggerType.M20:
                    return new LoggerImp20(m_conn);

                case (int)LoggerType.M21:
                    return new LoggerImp21(m_conn);

                case (int)LoggerType.M22:
                    return new LoggerImp22(m_conn);

                case (int)LoggerType.M23:
                    return new LoggerImp23(m_conn);

                case (int)LoggerType.M24:
                    return new LoggerImp24(m_conn);

                default:
                    return new LoggerImpDefault(m_conn);
            }
        }

        public bool Disconnect()
        {
            m_conn.Disconnect();

            return true;
        }

        public bool DoesDiverSupportAveragingSampleMethod()
        {
            return DoesDiverSupportAveragingSampleMethodInternal(TypeID);
        }

        public bool DoesLocationInclude2BytesCharacter()
        {
            // The location is read fresh from the device. It matches only when the trimmed
            // location equals the twenty-þ marker that WriteLocation stores when the real text
            // goes to the special location.
            return m_loggerImp.ReadLocation().Trim().Equals("þþþþþþþþþþþþþþþþþþþþ");
        }

        public ActualValueCollection DownloadActualData()
        {
            return m_loggerImp.DownloadActualData();
        }

        public bool DxtSwitchOffRadio()
        {
            // m_loggerImp is replaced for good: M18 gets LoggerImp18 and every other type gets
            // LoggerImp20. That implementation stays active for later calls until Init or InitBLE
            // runs again.
            if (TypeID == (int)LoggerType.M18)
            {
                m_loggerImp = new LoggerImp18(m_conn);
            }
            else
            {
                m_loggerImp = new LoggerImp20(m_conn);
            }

            return m_loggerImp.DxtSwitchOffRadio();
        }

        public string ExecuteFirmwareUpdate()
        {
            return m_loggerImp.ExecuteFirmwareUpdate();
        }

        public ActualValueCollection GetBaroPressureInterfaceCable()
        {
            return m_loggerImp.GetBaroPressureSmartInterfaceCable();
        }

        public Baudrate GetBaudRate()
        {
            return m_baudRate;
        }

        public string GetClock()
        {
            return m_loggerImp.GetClock();
        }

        public string GetCommunicationErrorCodeSmartInterfaceCable()
        {
            return m_loggerImp.GetCommunicationErrorCodeSmartInterfaceCable();
        }

        //M070007 - Flash memory diagnostic
        public bool GetDiagnosticLifetimeData(int memoryBlockSize, out byte[] diagnosticData, int nOffset, out int nActualSize, out bool bDataEnd)
        {
            return m_loggerImp.GetDiagnosticLifetimeData(memoryBlockSize, out diagnosticData, nOffset, out nActualSize, out bDataEnd);
        }

        public string GetDxtLocation()
        {
            // Baro DXT devices go through the baro path, which reads a dedicated baro location
            // only for M18; everything else reads the normal diver location.
            if (DxtDiverType.Equals(DxtController.DiverType.Baro))
            {
                return GetDxtBaroLocation();
            }

            return GetDxtDiverLocation();
        }

        public string GetLeakageCurrentSmartInterfaceCable()
        {
            // Only the first ten characters of the reply are kept, trimmed, so the reply must be
            // at least ten characters long.
            return m_loggerImp.GetLeakageCurrentSmartInterfaceCable().Substring(0, 10).Trim();
        }

        public bool GetLoggerData(int memoryBlockSize, out byte[] byteLoggerData, int nOffset, out int nActualSize, out bool bDataEnd)
        {
            // The block size picks the read command: 64 uses ReadDataM40, 256 uses ReadDataM00,
            // and 128 or any other size uses ReadDataM80.
            switch (memoryBlockSize)
            {
                case 64:
                    return m_loggerImp.ReadDataM40(out byteLoggerData, nOffset, out nActualSize, out bDataEnd);

                case 256:
                    return m_loggerImp.ReadDataM00(out byteLoggerData, nOffset, out nActualSize, out bDataEnd);

                //M070037
                case 128:
                default:
                    return m_loggerImp.ReadDataM80(out byteLoggerData, nOffset, out nActualSize, out bDataEnd);
            }
        }

        public bool GetLoggerDataFrom7ByteAddress(int memoryBlockSize, out byte[] byteLoggerData, int nOffset, out int nActualSize, out bool bDataEnd)
        {
            // For the 7-byte address reads only 64 is special; every other size, not just 256,
            // goes to ReadDatam00.
            switch (memoryBlockSize)
            {
                case 64:
                    return m_loggerImp.ReadDatam40(out byteLoggerData, nOffset, out nActualSize, out bDataEnd);

                case 256:
                default:
                    return m_loggerImp.ReadDatam00(out byteLoggerData, nOffset, out nActualSize, out bDataEnd);
            }
        }

        public string GetSerialNumber()
        {
            // Reads from the device again instead of returning the cached value. This also
            // refreshes battery, channel count and instrument number, and can trigger the data
            // unlock.
            Read_SerialNumber_BatteryUsed_NumberOfChannels();
            return SerialNumber;
        }

        public UsbReadingUnit GetUsbReadingUnit()
        {
            return m_conn.GetUsbReadingUnit();
        }

        public bool Init()
        {
            // The implementation is replaced only when the type reply has at least 20 characters,
            // and it is chosen from TypeID as the current implementation reports it; on failure
            // the previous implementation stays active.
            if (ReadTypeIdAndFirmwareVersion())
            {
                m_loggerImp = CreateLoggerImp(TypeID);
                return true;
            }
            else
            {
                return false;
            }
        }

        public void InitBLE()
        {
            // The type read is skipped, so TypeID must already be set, for example through the
            // TypeID setter, before this call.
            m_loggerImp = CreateLoggerImp(TypeID);
        }

        public bool Is12CTD()
        {
            return TypeID == (int)LoggerType.M12;
        }

        public bool Is17CTD()
        {
            return TypeID == (int)LoggerType.M17;
        }

        public bool Is18DxtBaro()
        {
            return TypeID == (int)LoggerType.M18;
        }

        public bool Is19TD()
        {
            return TypeID == (int)LoggerType.M19;
        }

        public bool Is20DxtBaro()
        {
            return TypeID == (int)LoggerType.M20;
        }

        public bool Is21TD()
        {
            return TypeID == (int)LoggerType.M21;
        }

        public bool Is22DxtBaro()
        {
            return TypeID == (int)LoggerType.M22;
        }

        public bool Is24CTD()
        {
            return TypeID == (int)LoggerType.M24;
        }

        public bool IsBaro()
        {
            // Needs both a qualifying type and a pressure range of exactly 150 or 750, so
            // PressureRangeValue has to be read first.
            return (TypeID == (int)LoggerType.M14 ||
                    TypeID == (int)LoggerType.M19 ||
                    TypeID == (int)LoggerType.M23) &&
                   (PressureRangeValue == 150 || PressureRangeValue == 750);
        }

        public bool IsCTDDiver()
        {
            return IsCTDDiver(TypeID);
        }

        public bool IsDiverWithAbsPressure()
        {
            return IsDiverWithAbsPressure(TypeID);
        }

        public bool IsMicroOrCeraDiver()
        {
            return (TypeID == (int)LoggerType.M15 || TypeID == (int)LoggerType.M16);
        }

        public bool IsMiniDiver()
        {
            return TypeID == (int)LoggerType.M14;
        }

        public bool IsOldTDDiver()
        {
            return TypeID == (int)LoggerType.M10;
        }

        public bool KeepDxtAlive()
        {
            // The type reply is discarded and true is returned whenever the read returns.
            m_loggerImp.ReadType();
            return true;
        }

        public bool LoggerHasBackupMemory()
        {
            // These types also get their plain location written to the special location and copied
            // on every start; see WriteLocation and ResetLoggerWhenStarting.
            return TypeID == (int)LoggerType.M19 || TypeID == (int)LoggerType.M21 || TypeID == (int)LoggerType.M24;
        }

        public bool LoggerSupports2BytesCharacter()
        {
            // Gates ResetLoggerWhenStarting: for types outside this list the special location is
            // never copied on start.
            return (TypeID == (int)LoggerType.M14 ||
                    TypeID == (int)LoggerType.M15 || TypeID == (int)LoggerType.M16 ||
                    TypeID == (int)LoggerType.M17 ||
                    TypeID == (int)LoggerType.M19 || TypeID == (int)LoggerType.M20 ||
                    TypeID == (int)LoggerType.M21 ||
                    TypeID == (int)LoggerType.M24);
        }

        public string ReadCalibrationDate()
        {
            return m_loggerImp.ReadCalibrationDate();
        }

        public string ReadConductivityFactoryCalibrationDate()
        {
            return m_loggerImp.ReadConductivityFactoryCalibrationDate();
        }

        public bool ReadCalibrationValue(out string strCalibrationValue)
        {
            return m_loggerImp.ReadCalibrationValue(out strCalibrationValue);
        }

        public bool ReadCellInCalibrationReferenceTable(out string strCalibrationCell, int nRow, int nColumn)
        {
            return m_loggerImp.ReadCellInCalibrationReferenceTable(out strCalibrationCell, nRow, nColumn);
        }

        public void ReadDxtNetworkIdAndSaveIfNetworkIdDoesNotExist(string serialNumber)
        {
            byte[] networkIds;
            m_loggerImp.ReadDxtNetworkIds(out networkIds);

            // The reply is walked as two-byte IDs. A 0xFF 0xFF pair ends the list, and each ID
            // before it is registered under the name "Diver-" followed by the serial number.
            for (int i = 0; i < networkIds.Length; i += 2)
            {
                byte[] networkId = new byte[2];
                networkId[0] = networkIds[i];
                networkId[1] = networkIds[i + 1];

                if (networkId[0] == 0xFF && networkId[1] == 0xFF)
                {
                    break;
                }

                DxtNetworkController.GetInstance().CheckNetworkIdAndSaveIfNetworkIdDoesNotExist("Diver-" + serialNumber, networkId);
            }
        }

        public virtual void ReadLocation()
        {
            Location = m_loggerImp.ReadLocation().Trim();
            LocationHasSpecialChars = false;
            // The twenty-þ marker means the real text lives in the special location, which is read
            // separately and kept untrimmed. LocationHasSpecialChars records which source Location
            // came from.
            if (Location.Trim().Equals("þþþþþþþþþþþþþþþþþþþþ"))
            {
                Location = m_loggerImp.ReadSpecialLocation();
                LocationHasSpecialChars = true;
            }
        }

        public bool ReadNewSamplingMethodClusters(out byte[] byteClusters)
        {
            return m_loggerImp.ReadNewSamplingMethodClusters(out byteClusters);
        }

        public bool ReadNewSamplingMethodDisplayName(out string strDisplayName)
        {
            return m_loggerImp.ReadNewSamplingMethodDisplayName(out strDisplayName);
        }

        public bool ReadPartialDownloadSettings(out byte[] startTimeNewData)
        {
            m_loggerImp.ReadPartialDownloadSettings(out startTimeNewData);

            // New data exists only when at least four bytes came back and they are not all 0xFF,
            // since that pattern reads as Int32 -1. The out array has to be non-null for the
            // length test.
            return startTimeNewData.Length >= 4 && BitConverter.ToInt32(startTimeNewData, 0) != -1;
        }

        public void ReadPressureRange()
        {
            var pressureRange = m_loggerImp.ReadPressureRange();

            // The reply is a 16-character field: characters 0-9 hold the value, parsed with a dot
            // as decimal separator whatever the current culture, and characters 10-15 hold the
            // unit. For example, "   1000.0 cm    " gives 1000.0 and "cm".
            PressureRangeValue =
                Convert.ToDouble(pressureRange.Substring(0, 10).Trim(), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter);

            PressureRangeUnit = pressureRange.Substring(10, 6).Trim();

            // The display value depends on IsDiverWithAbsPressure for the current TypeID.
            PressureRangeValueGUI = AdjustPressureRangeOnGUIForDiverWithAbsolutePressure(PressureRangeValue);
        }

        public bool ReadRowInCalibrationHistoryTable(out byte[] byteLoggerDataM40, int nOffset)
        {
            return m_loggerImp.ReadRowInCalibrationHistoryTable(out byteLoggerDataM40, nOffset);
        }

        public bool ReadRowInCalibrationReferenceTable(out byte[] byteLoggerDataM80, int row)
        {
            return m_loggerImp.ReadRowInCalibrationReferenceTable(out byteLoggerDataM80, row);
        }

        public void ReadSampleRate()
        {
            SampleRate = m_loggerImp.ReadSampleRate();
        }

        public bool ReadSettings()
        {
            // Init must succeed so the settings below go through the type-specific implementation;
            // a type reply shorter than 20 characters returns false before anything else is read.
            if (Init())
            {
                Read_SerialNumber_BatteryUsed_NumberOfChannels();

                // To block reading settings from locked Diver 29/08/2012
                // For all not serial number diver, return false;
                if (NumberOfChannels == 0)
                {
                    // By this point the serial read has already updated SerialNumber, battery and
                    // instrument fields, even though false is returned.
                    return false;
                }

                //Set Location first!!
                ReadLocation();

                ReadSampleRate();
                ReadSampleMethod();
                // Fills m_status and MemoryLeft, including the DXT baro check for an empty memory
                // count.
                ReadStatusAndMemory(24 * 1000);
                ReadAltitude();
                ReadPressureRange();
                ReadConductivityRange();
                // An empty string is stored first, so a short reply cannot leave series values
                // from an earlier logger in place.
                ReadSampleMethodAndRateDataSeries();
                ReadConductivityType();
                // Reads the clock through GetClock and parses it into DiverDateTime.
                ReadDiverDateTime();
                ReadTotalisation();
                ReadBackupMemoryAvailable();

                return true;
            }

            return false;
        }

        public string ReadSpecialLocationForDATHead(DataDownloadMethod dataDownloadMethod)
        {
            return m_loggerImp.ReadSpecialLocationForDATHead(dataDownloadMethod);
        }

        public void ReadStatusAndMemory(int inCapacity = 24000)
        {
            var statusAndMemory = m_loggerImp.ReadStatusAndMemory();

            // The reply has a fixed layout: status text in characters 0-12 and remaining memory in
            // characters 14-19, parsed as an integer. The reply must be at least 20 characters
            // long.
            m_status = statusAndMemory.Substring(0, 13);

            var remainingCapacity = statusAndMemory.Substring(14, 6);

            MemoryLeft = Convert.ToInt32(remainingCapacity.Trim());

            // For the two DXT baro types a zero memory count is checked against stored data. A
            // 64-byte block is read at offset 256, and when its byte 24 is 253, MemoryLeft becomes
            // 24000 instead.
            if (MemoryLeft == 0 && (Is18DxtBaro()
                                             || Is22DxtBaro()))
            {
                GetLoggerData(64, out var data, 256, out var readDataSize, out _);
                const int indexOfData = 24;
                if (readDataSize >= indexOfData)
                {
                    var dataReceived = data[24];
                    if (dataReceived == 253)
                    {
                        MemoryLeft = 24000;
                    }
                }
            }
        }

        public bool ReadTemperature(out double temperatureValue, out string temperatureUnit)
        {
            return m_loggerImp.ReadTemperature(out temperatureValue, out temperatureUnit);
        }

        public bool ReadTotalisation()
        {
            m_loggerImp.ReadTotalisationValue(out var totalisationValue);

            // The property takes the integer part, or 1 when the reply has no point. The return
            // value separately reports whether the whole reply parses as a double.
            Totalistion = GetTotalisation(totalisationValue);

            return double.TryParse(totalisationValue, out _);
        }

        public string ReadTypeId()
        {
            // Only the first two characters of the type reply are returned, so the reply must have
            // at least two.
            return m_loggerImp.ReadType().Substring(0, 2);
        }

        public void ResetPartialDownloadSettings()
        {
            m_loggerImp.ResetPartialDownloadSettings();
        }

        public bool RestoreFactorySettings()
        {
            return m_loggerImp.RestoreFactorySettings();
        }

        public Baudrate SetBaudRate(Baudrate baudRate, string firmwareVersion)
        {
            // The rate the implementation returns, not the requested one, is stored and is what
            // GetBaudRate reports afterwards.
            m_baudRate = m_loggerImp.SetBaudRate(baudRate, firmwareVersion);
            return m_baudRate;
        }

        public void SetClockOffset()
        {
            string strTclo = m_loggerImp.ReadClockOffsetFromProductionLog();

            // The offset from the production log is written back negated, so "15" becomes "-15".
            // Nothing is written when the implementation reports no update is needed, when the
            // text is not an integer, or when it is 0.
            if (m_loggerImp.NeedToUpdateClockOffset(strTclo))
            {
                if (int.TryParse(strTclo, out var nTclo))
                {
                    if (nTclo != 0)
                    {
                        m_loggerImp.WriteClockOffset((-nTclo).ToString());
                    }
                }
            }
        }

        public bool SetDataDownloadMethod(DataDownloadMethod dataDownloadMethod)
        {
            return m_loggerImp.SetDataDownloadMethod(dataDownloadMethod);
        }

        public bool SetDxtAddress(byte[] address)
        {
            // Only the connection receives the address; m_DxtAddress, and with it the DxtAddress
            // getter, keeps its previous value.
            m_conn.SetDxtAddress(address);

            return true;
        }

        public bool Start()
        {
            // The special-location copy and the partial download reset happen before the start
            // command. m_status then takes the reply text, so Status reflects the new state
            // without another read; StartInFuture does the same.
            ResetLoggerWhenStarting();
            m_status = m_loggerImp.Start();

            return true;
        }

        public bool StartCalibration(string strCalibrationStart)
        {
            return m_loggerImp.StartCalibration(strCalibrationStart);
        }

        public bool StartInFuture(DateTime dtFutureDateTime)
        {
            ResetLoggerWhenStarting();
            m_status = m_loggerImp.StartInFuture(dtFutureDateTime);

            return true;
        }

        public bool Stop()
        {
            // m_status takes the stop reply, so Status reflects it without another device read.
            m_status = m_loggerImp.Stop();

            return true;
        }

        public bool SyncClock(DateTime dateTime, double utcOffset)
        {
            // The clock is set first, then the UTC offset; true is returned whenever both calls
            // return.
            m_loggerImp.SyncClock(dateTime);
            m_loggerImp.WriteUtcTimeZone(utcOffset);

            return true;
        }

        public void UpdateNewDataDownloadSettings(DateTime NewDataStartTime)
        {
            m_loggerImp.UpdatePartialDownloadSettings(NewDataStartTime);
        }

        public void WriteAltitude(string altitudeValue, string altitudeUnit)
        {
            // Value and unit are padded to the 10+6 character layout the parser expects. PadRight
            // never truncates, so a longer value shifts the unit field. The device's echo, not the
            // input, fills AltitudeValue and AltitudeUnit.
            altitudeValue = altitudeValue.PadRight(10, ' ');
            altitudeUnit = altitudeUnit.PadRight(6, ' ');

            var altitude = m_loggerImp.WriteAltitude(altitudeValue + altitudeUnit);

            GetAltitudeValueAndAltitudeUnit(altitude);

            // Runs last, after the echo has been parsed; if parsing throws, this call does not
            // happen.
            m_loggerImp.MakeWrittenAltitudeWork();
        }

        public bool WriteCellInCalibrationReferenceTable(string strCalibrationCell, int nRow, int nColumn)
        {
            return m_loggerImp.WriteCellInCalibrationReferenceTable(strCalibrationCell, nRow, nColumn);
        }

        public bool WriteCalibrationHistory(byte[] historyRow, int row)
        {
            return m_loggerImp.WriteCalibrationHistory(historyRow, row);
        }

        public void WriteConductivityRange(string conductivityRangeValue, string conductivityRangeUnit)
        {
            conductivityRangeValue = conductivityRangeValue.PadRight(10, ' ');
            conductivityRangeUnit = conductivityRangeUnit.PadRight(6, ' ');

            // The echo is parsed only for CTD types; for every other type the conductivity
            // properties are cleared.
            var conductivityRange = m_loggerImp.WriteConductivityRange(conductivityRangeValue + conductivityRangeUnit);

            GetConductivityRangeValueAndUnit(conductivityRange);
        }

        public void WriteConductivityType(string conductivityType)
        {
            // Padded to 20 characters; ConductivityType takes the device's echo rather than the
            // input.
            ConductivityType =
                m_loggerImp.WriteConductivityType(conductivityType.PadRight(20, ' '));
        }

        public void WriteDiverHubUid(string diverHubUid)
        {
            m_loggerImp.WriteDiverHubUid(diverHubUid);
        }

        public void WriteDxtNetworkId(byte[] bNetworkId)
        {
            // The list holds up to 16 two-byte IDs. Nothing is written when the read fails, or
            // when the first two bytes of bNetworkId are already in the list before the 0xFF 0xFF
            // terminator.
            byte[] networkIds = new byte[32];

            if (m_loggerImp.ReadDxtNetworkIds(out var readnetworkIds))
            {
                // A null reply is handled as 32 zero bytes.
                byte[] existingNetworkIds = readnetworkIds ?? new byte[32];
                bool isSameNetworkId = false;

                for (int i = 0; i + 1 < existingNetworkIds.Length; i += 2)
                {
                    if (existingNetworkIds[i] == 0xFF && existingNetworkIds[i + 1] == 0xFF)
                    {
                        break;
                    }

                    if (existingNetworkIds[i] == bNetworkId[0] && existingNetworkIds[i + 1] == bNetworkId[1])
                    {
                        isSameNetworkId = true;
                        break;
                    }
                }

                //if not same, write network id
                if (!isSameNetworkId)
                {
                    //In case of BY, backup time, next time get data from  it
                    Array.Copy(existingNetworkIds, 0, networkIds, 2, Math.Min(30, existingNetworkIds.Length));

                    // The new ID goes into bytes 0-1 and the existing list moves up one slot,
                    // keeping at most its first 30 bytes. With 16 stored IDs the last one drops
                    // off; bytes not covered by a shorter reply stay zero.
                    Array.Copy(bNetworkId, 0, networkIds, 0, 2);

                    m_loggerImp.WriteDxtNetworkIds(networkIds);
                }
            }
        }

        public bool WriteFirmwareData(byte[] firmwareBlock, int offset)
        {
            return m_loggerImp.WriteFirmwareData(firmwareBlock, offset);
        }

        public void WriteLocation(string strLocation)
        {
            //Check 2-Bytes Character
            if (Utility.DoesInclude2BytesCharacter(strLocation))
            {
                // For text with two-byte characters, the normal location gets the twenty-þ marker
                // that ReadLocation and GetDxtDiverLocation look for. The text itself goes to the
                // special location, and its return value becomes Location.
                m_loggerImp.WriteLocation("þþþþþþþþþþþþþþþþþþþþ");
                Location = m_loggerImp.WriteSpecialLocation(strLocation);
            }
            else
            {
                Location = m_loggerImp.WriteLocation(strLocation).Trim();
                // Types with backup memory also get the plain text in the special location.
                // Location then takes that return value instead of the trimmed normal echo.
                if (LoggerHasBackupMemory())
                {
                    Location = m_loggerImp.WriteSpecialLocation(strLocation);
                }
            }
        }

        public void WriteNewSamplingMethodClusters(byte[] byteValues)
        {
            m_loggerImp.WriteNewSamplingMethodClusters(byteValues);
        }

        public void WriteNewSamplingMethodDisplayName(string strDisplayName)
        {
            m_loggerImp.WriteNewSamplingMethodDisplayName(strDisplayName);
        }

        public void WritePressureRange(string pressureRangeValue)
        {
            pressureRangeValue = pressureRangeValue.PadRight(10, ' ');
            // The unit is not a parameter: the current PressureRangeUnit, normally set by
            // ReadPressureRange, is padded and sent with the new value, so it must be non-null.
            PressureRangeUnit = PressureRangeUnit.PadRight(6, ' ');

            var pressureRange = m_loggerImp.WritePressureRange(pressureRangeValue + PressureRangeUnit);

            // The properties are refreshed from the echo using the same 10+6 layout and dot
            // decimal separator as ReadPressureRange.
            PressureRangeValue =
                Convert.ToDouble(pressureRange.Substring(0, 10).Trim(),
                    CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter);

            PressureRangeUnit = pressureRange.Substring(10, 6).Trim();

            PressureRangeValueGUI = AdjustPressureRangeOnGUIForDiverWithAbsolutePressure(PressureRangeValue);
        }

        public void WriteSampleMethod(string strSampleMethod)
        {
            SampleMethod = m_loggerImp.WriteSampleMethod(strSampleMethod);
        }

        public void WriteSampleRate(string strSampleRate)
        {
            SampleRate = m_loggerImp.WriteSampleRate(strSampleRate);
        }

        public bool WriteTotalisation(string totalisationValue)
        {
            // The integer text gets ".0" appended and is padded into the 10-character value field,
            // followed by an empty 6-character unit field; "5" is sent as "5.0", then 7 spaces,
            // then 6 spaces.
            totalisationValue += ".0";
            totalisationValue = totalisationValue.PadRight(10, ' ');
            var totalisation = m_loggerImp.WriteTotalisation(totalisationValue + string.Empty.PadRight(6, ' '));
            Totalistion = GetTotalisation(totalisation);

            // True when the device's echo parses as a double under the current culture;
            // Totalistion has already been updated either way.
            return double.TryParse(totalisation, out _);
        }
    }
}
