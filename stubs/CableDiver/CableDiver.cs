// Stand-in for a Diver (groundwater data logger) on the serial reading cable: the device that DiverOffice.BL's
// SerialConnection reaches over a COM port, which Mono cannot open. CableDiver takes SerialConnection's place as the
// ILoggerConnection under the LoggerImpNN classes. A request is a frame SOH text STX [parameter] [value bytes] ETX BCC
// (BCC = byte sum from SOH through ETX); a frame with a wrong checksum or a command the Diver does not know gets no
// answer, which the caller sees as SerialConnection reports a silent Diver (CommunicationExceptionTimeOut). The reply
// is SOH text [address:] STX data ETX BCC with as many data bytes as the command letter's hex digits say ("%rc": 5,
// 8 on a CTD-Diver 24, which is sent "$rc"; one-letter commands: none); it must be as long as the caller expects. The data come from what the Diver holds
// (settings, clock, channels and records, new-data start, live values, calibration table, memory set by its user); programming
// commands change them. Memory commands ("M" with a 5-digit, "m" with a 7-digit hex address; ':' and bytes write)
// read the data memory as the Diver lays it out (header, two bytes per value, end byte 0xFD) and, past it, the
// memory its user or a write set, 0xFF where nothing was written.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DiverOffice.BL;

namespace StandIn.Cable
{
    /// <summary>One channel (parameter) of a Diver: how its values are stored, and its live value.</summary>
    public class CableDiverChannel
    {
        public string Name { get; set; } = "";

        public string Unit { get; set; } = "";

        /// <summary>Lowest storable value.</summary>
        public double Reference { get; set; }

        /// <summary>Span above Reference ("T10" for the first channel, "t10" for the third); values are stored in 30000 steps over it.</summary>
        public double Range { get; set; }

        /// <summary>The live value ("G28"/"G32"), in Unit.</summary>
        public double Value { get; set; }
    }

    /// <summary>A Diver on the cable: its settings, clock, channels, records and memory.</summary>
    public class CableDiver : ILoggerConnection
    {
        private const char SOH = (char)0x01;
        private const char STX = (char)0x02;
        private const char ETX = (char)0x03;
        private const string TimeFormat = "yy/MM/dd HH:mm:ss";
        private const string ReverseTimeFormat = "ss:mm:HH dd/MM/yy";

        private readonly Dictionary<int, byte> _memory = new Dictionary<int, byte>();
        private string _newDataStart = new string((char)0xFF, 17);
        private TimeSpan _clockOffset;
        private TypeOfConnectedDevice _connectedDevice;
        private DxtController.DiverType _dxtDiverType;
        private UsbReadingUnit _usbReadingUnit;

        /// <summary>"C14": the type id (two digits).</summary>
        public int TypeId { get; set; }

        /// <summary>"C14" characters 15-19, e.g. "V1.23".</summary>
        public string Firmware { get; set; } = "V1.00";

        /// <summary>The type id the caller told the connection (SetLoggerTypeId).</summary>
        public int TypeIdOfCaller { get; private set; } = -1;

        public string SerialNumber { get; set; } = "";

        public int BatteryUsed { get; set; }

        /// <summary>"N24" characters 16-35.</summary>
        public string InstrumentNumber { get; set; } = "";

        public string Location { get; set; } = "";

        /// <summary>"P4": e.g. "T" (fixed rate; a method starting with "L" stores a gap count before each record).</summary>
        public string SampleMethod { get; set; } = "T";

        /// <summary>"S3": unit (H, M, S; T = tenths of a second) and two digits, e.g. "M10".</summary>
        public string SampleRate { get; set; } = "M10";

        /// <summary>"Q10": altitude (whole number) and unit.</summary>
        public int Altitude { get; set; }

        public string AltitudeUnit { get; set; } = "m";

        /// <summary>"i14".</summary>
        public string ConductivityType { get; set; } = "";

        /// <summary>"#14": "STARTED", "STOPPED" or "FUTURE START".</summary>
        public string Status { get; set; } = "STOPPED";

        /// <summary>Number of records the memory can hold.</summary>
        public int Capacity { get; set; } = 48000;

        /// <summary>Start time of the series in memory (set by "B" and "B11").</summary>
        public DateTime StartTime { get; set; }

        public List<CableDiverChannel> Channels { get; } = new List<CableDiverChannel>();

        /// <summary>Recorded values, one per channel, one record per sample from StartTime on.</summary>
        public List<double[]> Records { get; } = new List<double[]>();

        /// <summary>"%rc": conductivity reference table (row 0 conductivities in µS/cm, row 1 factory values, row 2 user
        /// calibration), columns 0-5; a CTD-Diver 24 has columns 0-9, A-V, cells of 8 characters, and keeps the table in
        /// memory at LoggerImp.POINTER_CONDUCTIVITY_TABLE_CTD_24 (one row of 32 four-byte numbers every 128 bytes).</summary>
        public int[,] CalibrationTable { get; } = new int[3, 32];

        /// <summary>"U10" and "g32": water temperature in degrees Celsius.</summary>
        public double Temperature { get; set; }

        /// <summary>"y10" and "g32": the conductivity reading while calibrating.</summary>
        public int CalibrationValue { get; set; }

        /// <summary>"k10": the solution a calibration was started for; empty when none runs.</summary>
        public string CalibrationStart { get; set; } = "";

        /// <summary>The Diver's clock; it runs from the time it is set.</summary>
        public DateTime Clock
        {
            get => DateTime.Now + _clockOffset;
            set => _clockOffset = value - DateTime.Now;
        }

        public void WriteMemory(int address, byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
            {
                _memory[address + i] = bytes[i];
            }
        }

        public void SetLoggerTypeId(int typeID) => TypeIdOfCaller = typeID;

        public DxtController.DiverType GetDxtDiverType() => _dxtDiverType;

        public TypeOfConnectedDevice GetConnectedDevice() => _connectedDevice;

        public UsbReadingUnit GetUsbReadingUnit() => _usbReadingUnit;

        public void SetDxtDiverType(DxtController.DiverType diverType) => _dxtDiverType = diverType;

        public void SetConnectedDevice(TypeOfConnectedDevice connectedDevice) => _connectedDevice = connectedDevice;

        public void SetUsbReadingUnit(UsbReadingUnit usbReadingUnit) => _usbReadingUnit = usbReadingUnit;

        public void SetComportTimeout(int comportTimeout)
        {
        }

        public void SetCommunicateToDiver(bool communicateToDiver)
        {
        }

        public void SetDxtAddress(byte[] dxtAddress)
        {
        }

        public bool Connect() => true;

        public void Disconnect()
        {
        }

        public bool ConnectForDataDownload(Baudrate baudRate) => true;

        public void TerminateScanningProcess()
        {
        }

        public void SetDiverGateInScanningMode(bool scanOn)
        {
        }

        public byte[] EmptyComportBuffer() => new byte[0];

        public bool SendAndReceive(byte[] bytesCommand, byte[] expectedData, out byte[] obytesReceived)
        {
            obytesReceived = Bytes(Reply(new string(bytesCommand.Select(b => (char)b).ToArray())));
            return true;
        }

        public void SendAndReceive(string strCommand, int nExpectedDataLength, out byte[] obytesReceived)
        {
            SendAndReceive(strCommand, nExpectedDataLength, out string received);
            obytesReceived = Bytes(received);
        }

        public void SendAndReceive(string strCommand, int nExpectedDataLength, out string ostrReceived)
        {
            string reply = Reply(strCommand);
            if (nExpectedDataLength != 0 && reply.Length != nExpectedDataLength)
            {
                throw new CommunicationExceptionTimeOut("No reply of " + nExpectedDataLength + " bytes to " + strCommand.Substring(1, strCommand.IndexOf(STX) - 1));
            }

            ostrReceived = nExpectedDataLength == 0 ? "" : reply;
        }

        private string Reply(string frame)
        {
            int stx = frame.IndexOf(STX);
            if (frame.Length < 5 || frame[0] != SOH || stx < 0 || frame[frame.Length - 2] != ETX
                || frame[frame.Length - 1] != frame.Take(frame.Length - 1).Sum(c => c) % 256)
            {
                throw new CommunicationExceptionTimeOut("No reply to a broken frame");
            }

            string text = frame.Substring(1, stx - 1);
            string body = frame.Substring(stx + 1, frame.Length - stx - 3);
            string echo = "";
            string data = Answer(text, body, ref echo)
                ?? throw new CommunicationExceptionTimeOut("No reply to " + text);

            string reply = SOH + text + echo + STX + data + ETX;
            return reply + (char)(reply.Sum(c => c) % 256);
        }

        private string Answer(string text, string body, ref string echo)
        {
            int length = text.Length == 1 ? 0 : text[0] == '%' ? (TypeId == 24 ? 8 : 5) : int.Parse(text.Substring(1), NumberStyles.HexNumber);
            if (text[0] == 'M' || text[0] == 'm')
            {
                return AnswerMemory(text[0] == 'M' ? 5 : 7, length == 0 ? 256 : length, body, ref echo);
            }

            if (text[0] == '%')
            {
                int row = text[1] - '0', column = char.IsDigit(text[2]) ? text[2] - '0' : text[2] - 'A' + 10;
                if (body.Length > 0)
                {
                    CalibrationTable[row, column] = int.Parse(body.Trim(), CultureInfo.InvariantCulture);
                }

                return CalibrationTable[row, column].ToString(CultureInfo.InvariantCulture).PadLeft(length);
            }

            switch (text)
            {
                case "C14":
                    return Field(TypeId.ToString("00"), 15) + Field(Firmware, 5);
                case "N24":
                    if (body.Length == 36)
                    {
                        InstrumentNumber = body.Substring(16);
                    }

                    return $"  {BatteryUsed:00} {Field(SerialNumber, 5)}  {Channels.Count}{TypeId:00} " + Field(InstrumentNumber, 20);
                case "L14":
                    Location = body.Length > 0 ? body.TrimEnd() : Location;
                    return Field(Location, 20);
                case "S3":
                    SampleRate = body.Length > 0 ? body : SampleRate;
                    return Field(SampleRate, 3);
                case "P4":
                    SampleMethod = body.Length > 0 ? body.TrimEnd() : SampleMethod;
                    return Field(SampleMethod, 4);
                case "#14":
                    return $"{Field(Status, 13)} {Capacity - Records.Count,6}";
                case "T10":
                    return Range(Channels[0], body);
                case "t10":
                    return Range(Channels[2], body);
                case "i14":
                    ConductivityType = body.Length > 0 ? body.TrimEnd() : ConductivityType;
                    return Field(ConductivityType, 20);
                case "Q10":
                    if (body.Length > 0)
                    {
                        Altitude = int.Parse(body.Substring(0, 10).Trim(), CultureInfo.InvariantCulture);
                        AltitudeUnit = body.Substring(10).Trim();
                    }

                    return Field(Altitude.ToString(CultureInfo.InvariantCulture), 10) + Field(AltitudeUnit, 6);
                case "O10":
                    return Field(Altitude.ToString(CultureInfo.InvariantCulture), 10) + Field(AltitudeUnit, 6);
                case "D11":
                    if (body.Length > 0)
                    {
                        Clock = DateTime.ParseExact(body, TimeFormat, CultureInfo.InvariantCulture);
                    }

                    return Clock.ToString(TimeFormat, CultureInfo.InvariantCulture);
                case "B":
                    Begin("STARTED", Clock);
                    return "";
                case "B11":
                    Begin("FUTURE START", DateTime.ParseExact(body, TimeFormat, CultureInfo.InvariantCulture));
                    return body;
                case "E":
                    Status = "STOPPED";
                    return "";
                case "G28":
                case "G32":
                    return string.Concat(Channels.Take((length - 20) / 10).Select(c => Number(c.Value)))
                           + Clock.ToString("yy/MM/dd HH:mm:ss.ff", CultureInfo.InvariantCulture);
                case "g32":
                    // While calibrating (CTD-Diver 24): pressure, water temperature, conductivity reading, clock.
                    return Number(Channels[0].Value) + Number(Temperature) + Field(CalibrationValue.ToString(CultureInfo.InvariantCulture), 10)
                           + Clock.ToString("yy/MM/dd HH:mm:ss.ff", CultureInfo.InvariantCulture);
                case "d11":
                    // Start of the data not yet downloaded ("ss:mm:HH dd/MM/yy"; all 0xFF when reset).
                    _newDataStart = body.Length > 0 ? body : _newDataStart;
                    return _newDataStart;
                case "k10":
                    CalibrationStart = body;
                    return Field(body, 16);
                case "U10":
                    return Number(Temperature) + Field("°C", 6);
                case "y10":
                    return Field(CalibrationValue.ToString(CultureInfo.InvariantCulture), 16);
                case "b1":
                case "*1":
                    return body;
                default:
                    return null;
            }
        }

        private string AnswerMemory(int addressDigits, int length, string body, ref string echo)
        {
            int address = int.Parse(body.Substring(0, addressDigits), NumberStyles.HexNumber);
            if (body.Length > addressDigits && body[addressDigits] == ':')
            {
                echo = body.Substring(0, addressDigits + 1);
                WriteMemory(address, Bytes(body.Substring(addressDigits + 1)));
            }

            byte[] image = DataMemory();
            int table = TypeId == 24 ? LoggerImp.POINTER_CONDUCTIVITY_TABLE_CTD_24 : int.MaxValue;
            return new string(Enumerable.Range(address, length).Select(i => (char)(i < image.Length ? image[i]
                : i >= table && i < table + 3 * 128 ? BitConverter.GetBytes(CalibrationTable[(i - table) / 128, (i - table) % 128 / 4])[(i - table) % 4]
                : _memory.TryGetValue(i, out byte b) ? b : 0xFF)).ToArray());
        }

        private void Begin(string status, DateTime startTime)
        {
            Status = status;
            StartTime = startTime;
            Records.Clear();
        }

        private string Range(CableDiverChannel channel, string body)
        {
            if (body.Length > 0)
            {
                channel.Range = double.Parse(body.Substring(0, 10), CultureInfo.InvariantCulture);
                channel.Unit = body.Substring(10).Trim();
            }

            return Field(channel.Range.ToString("0.0##", CultureInfo.InvariantCulture), 10) + Field(channel.Unit, 6);
        }

        /// <summary>The data memory: header (location, serial information, channels, sample rate and method, start and end time), records, end byte.</summary>
        private byte[] DataMemory()
        {
            string header = "\xFF\xFF\xFF" + Field(Location, 20) + $"  {BatteryUsed:00} {Field(SerialNumber, 5)}  {Channels.Count}{TypeId:00} " + Field(InstrumentNumber, 20);
            for (int i = 0; i < Channels.Count; i++)
            {
                CableDiverChannel channel = Channels[i];
                string rest = i == 0 ? Field("", 6) + Field("0", 10) + Field("cm", 6) + Field(Altitude.ToString(CultureInfo.InvariantCulture), 10) + Field(AltitudeUnit, 6) : "";
                header += Field(channel.Name, 20) + Field(Number(channel.Reference), 10) + Field(channel.Unit, 6) + Field(Number(channel.Range), 10) + Field(rest, 38);
            }

            int rate = int.Parse(SampleRate.Substring(1), CultureInfo.InvariantCulture);
            int unit = "DHMST".IndexOf(SampleRate[0]);
            string rateField = "00 00:00:00 0".Remove(unit * 3, unit == 4 ? 1 : 2).Insert(unit * 3, unit == 4 ? (rate / 10).ToString() : rate.ToString("00"));
            TimeSpan interval = new[] { TimeSpan.FromDays(rate), TimeSpan.FromHours(rate), TimeSpan.FromMinutes(rate), TimeSpan.FromSeconds(rate), TimeSpan.FromSeconds(rate / 100.0) }[unit];
            DateTime endTime = StartTime + TimeSpan.FromTicks(interval.Ticks * Math.Max(Records.Count - 1, 0));
            header += rateField + Field(SampleMethod, 4) + Field(StartTime.ToString(ReverseTimeFormat, CultureInfo.InvariantCulture), 19)
                      + endTime.ToString(ReverseTimeFormat, CultureInfo.InvariantCulture);

            var memory = new List<byte>(Bytes(header));
            foreach (double[] record in Records)
            {
                if (SampleMethod.StartsWith("L"))
                {
                    memory.Add(1);
                }

                for (int i = 0; i < Channels.Count; i++)
                {
                    int step = (int)Math.Round((record[i] - Channels[i].Reference) * 30000 / Channels[i].Range);
                    memory.Add((byte)(step % 250));
                    memory.Add((byte)(step / 250));
                }
            }

            memory.Add(0xFD);
            return memory.ToArray();
        }

        private static string Number(double value)
        {
            return value.ToString("0.0##", CultureInfo.InvariantCulture).PadLeft(10);
        }

        private static string Field(string text, int length)
        {
            return text.PadRight(length).Substring(0, length);
        }

        private static byte[] Bytes(string text)
        {
            return text.Select(c => (byte)c).ToArray();
        }
    }
}
