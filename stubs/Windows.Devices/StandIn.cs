// Stand-in only, with no Windows Runtime counterpart: the devices behind the stand-in Bluetooth radio, set up by
// its user (a test). StandInRadio holds the Diver Links in range; a DiverLink answers the Diver's BLE protocol
// (frames SOH text STX [parameter] ETX BCC, BCC = byte sum from SOH through ETX; the reply has the same frame with
// as many data characters as the hex digits after the command letter say): "e1" and "b1" itself, "p14" from its
// own barometer, every other command from the Diver it has selected ("b1" "0": the Diver on its cable, "2": its
// barometer). A Diver answers from the settings, live values and records it holds; "M" commands read its memory,
// laid out as the Diver keeps it (header, two bytes per value, end byte 0xFD).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Windows.Devices.StandIn
{
    /// <summary>The Bluetooth radio of this machine and the Diver Links in its range.</summary>
    public static class StandInRadio
    {
        private static readonly List<DiverLink> _links = new List<DiverLink>();

        public enum Change
        {
            Added,
            Updated,
            Removed
        }

        internal static event Action<DiverLink, Change> Changed;

        public static bool IsOn { get; set; } = true;

        public static IReadOnlyList<DiverLink> Links
        {
            get
            {
                lock (_links)
                {
                    return _links.ToList();
                }
            }
        }

        public static void Add(DiverLink link)
        {
            lock (_links)
            {
                _links.Add(link);
            }

            Changed?.Invoke(link, Change.Added);
        }

        public static void Remove(DiverLink link)
        {
            lock (_links)
            {
                _links.Remove(link);
            }

            link.IsConnected = false;
            Changed?.Invoke(link, Change.Removed);
        }

        internal static DiverLink Find(string id)
        {
            return IsOn ? Links.FirstOrDefault(l => l.Id == id) : null;
        }

        internal static void Update(DiverLink link)
        {
            if (Links.Contains(link))
            {
                Changed?.Invoke(link, Change.Updated);
            }
        }
    }

    /// <summary>A Diver Link: a Bluetooth LE adapter with a cable to a Diver and a barometer of its own.</summary>
    public class DiverLink
    {
        internal static readonly Guid UartService = new Guid("49535343-fe7d-4ae5-8fa9-9fafd205e455");
        internal static readonly Guid UartCharacteristic = new Guid("49535343-1e4d-4bd9-ba61-23c647249616");
        internal const ushort UartCharacteristicHandle = 81;

        private bool _isConnectable = true;
        private bool _isConnected;
        private string _channel = "0";

        /// <param name="name">Advertised name, e.g. "Diver Link 12345".</param>
        /// <param name="address">Bluetooth address, e.g. "c0:4b:b2:2a:11:4c".</param>
        public DiverLink(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; }

        public string Address { get; }

        public string Id => "BluetoothLE#BluetoothLE00:1a:7d:da:71:13-" + Address;

        /// <summary>The Diver on the link's cable; null when none is attached.</summary>
        public Diver Diver { get; set; }

        /// <summary>The link's own barometer, read as a logger after "b1" "2"; "p14" reads its first channel.</summary>
        public Diver Barometer { get; set; }

        public bool IsConnectable
        {
            get => _isConnectable;
            set
            {
                _isConnectable = value;
                StandInRadio.Update(this);
            }
        }

        public bool IsConnected
        {
            get => _isConnected;
            internal set
            {
                if (_isConnected != value)
                {
                    _isConnected = value;
                    StandInRadio.Update(this);
                }
            }
        }

        internal IEnumerable<KeyValuePair<string, object>> Properties => new Dictionary<string, object>
        {
            ["System.Devices.Aep.DeviceAddress"] = Address,
            ["System.Devices.Aep.IsConnected"] = IsConnected,
            ["System.Devices.Aep.Bluetooth.Le.IsConnectable"] = IsConnectable,
        };

        /// <summary>Takes one frame written to the UART characteristic; returns the reply frame, or null when none is due.</summary>
        internal byte[] Receive(byte[] frame)
        {
            int stx = Array.IndexOf(frame, (byte)0x02);
            int last = frame.Length - 1;
            if (frame.Length < 5 || frame[0] != 0x01 || stx < 0 || frame[last - 1] != 0x03 || Checksum(frame, last) != frame[last])
            {
                return null; // the 0x01 that opens the stream, or a damaged frame
            }

            string text = Encoding.ASCII.GetString(frame, 1, stx - 1);
            string parameter = Encoding.ASCII.GetString(frame, stx + 1, last - 1 - stx - 1);
            if (text.Length < 2 || !int.TryParse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int length))
            {
                return null;
            }

            byte[] data;
            switch (text)
            {
                case "e1":
                    data = Diver.Text(Diver != null ? "0" : "2");
                    break;
                case "b1":
                    _channel = parameter;
                    data = Diver.Text(parameter);
                    break;
                case "p14":
                    data = Barometer == null ? null : Diver.Text(Diver.Number(Barometer.Channels[0].Value));
                    break;
                default:
                    Diver selected = _channel == "0" ? Diver : _channel == "2" ? Barometer : null;
                    data = selected?.Answer(text[0], parameter, length);
                    break;
            }

            if (data == null)
            {
                return null;
            }

            var reply = new List<byte> { 0x01 };
            reply.AddRange(Diver.Text(text));
            reply.Add(0x02);
            reply.AddRange(data.Concat(Enumerable.Repeat((byte)' ', length)).Take(length));
            reply.Add(0x03);
            reply.Add(Checksum(reply, reply.Count));
            return reply.ToArray();
        }

        private static byte Checksum(IList<byte> frame, int end)
        {
            int sum = 0;
            for (int i = 0; i < end; i++)
            {
                sum += frame[i];
            }

            return (byte)(sum % 256);
        }
    }

    /// <summary>One channel (parameter) of a Diver: how its values are stored, and its live value.</summary>
    public class DiverChannel
    {
        public string Name { get; set; } = "";

        public string Unit { get; set; } = "";

        /// <summary>Lowest storable value.</summary>
        public double Reference { get; set; }

        /// <summary>Span above Reference; values are stored in 30000 steps over it.</summary>
        public double Range { get; set; }

        /// <summary>The live value ("G" commands), in Unit.</summary>
        public double Value { get; set; }
    }

    /// <summary>A Diver: its settings as it reports them, its channels, clock and recorded values.</summary>
    public class Diver
    {
        private TimeSpan _clockOffset;

        /// <summary>"C14": type id (2 digits), name, firmware (characters 15-19), e.g. "19: Diver    : V1.24".</summary>
        public string TypeAndFirmware { get; set; } = "";

        /// <summary>"N24": serial information (16: battery used 2-3, serial 5-9, channels 11-12, type id 13-14), then the instrument number (20).</summary>
        public string SerialNumber { get; set; } = "";

        public string LowBattery { get; set; } = "";

        public string Location { get; set; } = "";

        /// <summary>"S3": unit (T, S, M, H, D) and two digits, e.g. "M15".</summary>
        public string SampleRate { get; set; } = "M15";

        /// <summary>"P4": e.g. "T   " (fixed rate; a method starting with "L" stores a gap count before each record).</summary>
        public string SampleMethod { get; set; } = "T   ";

        /// <summary>"STARTED", "STOPPED" or "FUTURE START".</summary>
        public string Status { get; set; } = "STOPPED";

        public string ConductivityType { get; set; } = "";

        /// <summary>Number of records the memory can hold.</summary>
        public int Capacity { get; set; } = 1000;

        public DateTime StartTime { get; set; }

        public List<DiverChannel> Channels { get; } = new List<DiverChannel>();

        /// <summary>Recorded values, one per channel, one record per sample from StartTime on.</summary>
        public List<double[]> Records { get; } = new List<double[]>();

        /// <summary>The Diver's clock; it runs from the time it is set.</summary>
        public DateTime Clock
        {
            get => DateTime.Now + _clockOffset;
            set => _clockOffset = value - DateTime.Now;
        }

        internal byte[] Answer(char command, string parameter, int length)
        {
            switch (command)
            {
                case 'C': return Text(TypeAndFirmware);
                case 'N': return Text(SerialNumber);
                case '!': return Text(LowBattery);
                case 'L': return Text(Location);
                case 'S': return Text(SampleRate);
                case 'P': return Text(SampleMethod);
                case '#': return Text($"{Status,-14}{Capacity - Records.Count,6}");
                case 'T': return Text(Number(Channels[0].Range) + Channels[0].Unit);
                case 't': return Text(Channels.Count > 2 ? Number(Channels[2].Range) + Channels[2].Unit : "");
                case 'i': return Text(ConductivityType);
                case 'D': return Text(Clock.ToString("yy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
                case 'G': return Text(string.Concat(Channels.Select(c => Number(c.Value))) + Clock.ToString("yy/MM/dd HH:mm:ss.ff", CultureInfo.InvariantCulture));
                case 'M':
                    int address = int.Parse(parameter, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    byte[] memory = Memory();
                    return Enumerable.Range(address, length).Select(i => i < memory.Length ? memory[i] : (byte)0xFF).ToArray();
                default: return null;
            }
        }

        /// <summary>The memory: header (location, serial number, channels, sample rate and method, start and end time), records, end byte.</summary>
        private byte[] Memory()
        {
            var memory = new List<byte> { 0, 0, 0 };
            memory.AddRange(Field(Location, 20));
            memory.AddRange(Field(SerialNumber, 36));
            foreach (DiverChannel channel in Channels)
            {
                memory.AddRange(Field(channel.Name, 20));
                memory.AddRange(Field(Number(channel.Reference), 10));
                memory.AddRange(Field(channel.Unit, 6));
                memory.AddRange(Field(Number(channel.Range), 10));
                memory.AddRange(Field("", 38));
            }

            int rate = int.Parse(SampleRate.Substring(1), CultureInfo.InvariantCulture);
            int unit = "DHMST".IndexOf(SampleRate[0]);
            string rateField = "00 00 00 00 0".Remove(unit * 3, unit == 4 ? 1 : 2).Insert(unit * 3, rate.ToString(unit == 4 ? "0" : "00"));
            TimeSpan interval = new[] { TimeSpan.FromDays(rate), TimeSpan.FromHours(rate), TimeSpan.FromMinutes(rate), TimeSpan.FromSeconds(rate), TimeSpan.FromSeconds(rate / 10.0) }[unit];
            memory.AddRange(Field(rateField, 13));
            memory.AddRange(Field(SampleMethod, 4));
            memory.AddRange(Field(StartTime.ToString("ss:mm:HH dd/MM/yy", CultureInfo.InvariantCulture), 19));
            memory.AddRange(Field((StartTime + TimeSpan.FromTicks(interval.Ticks * Math.Max(Records.Count - 1, 0))).ToString("ss:mm:HH dd/MM/yy", CultureInfo.InvariantCulture), 17));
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

        internal static string Number(double value)
        {
            return value.ToString("0.0##", CultureInfo.InvariantCulture).PadLeft(10);
        }

        internal static byte[] Text(string text)
        {
            return text.Select(c => (byte)c).ToArray();
        }

        private static byte[] Field(string text, int length)
        {
            return Text(text.PadRight(length).Substring(0, length));
        }
    }
}
