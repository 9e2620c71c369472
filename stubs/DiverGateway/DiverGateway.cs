// Stand-in for a Diver-Gate, the radio gateway that ALTALIX.Diver talks to (over a serial port or TCP), together
// with the DXT radio transmitters in its range and the Diver behind each DXT. It listens on a TCP port of 127.0.0.1
// chosen by the system (Port) and serves one host at a time.
// Command mode: the host's frames are AB [stuffed bytes] CD (stuffing: AB/CD -> EF, b+1; EF -> EF EF); the frame
// AB "+++" CD is answered AB F0 00 02 CD, a message AB [opcode LE][bitmask LE][FF][parameters] CD is acknowledged
// with AB [opcode LE] 01 CD and answered with the stuffed AB [opcode LE][bitmask LE][FF][status LE][parameters] CD
// (3 serial number, 12 radio settings, 14 scan: one reply per DXT and a closing DxtEnd, 17 data mode, 27 deep sleep;
// any other opcode gets the "invalid command" acknowledge AB FF 00 02 CD).
// Data mode: "+++" returns to command mode; the host's UART frames are [type][MAC, big-endian][payload] (6 connect,
// 7 disconnect, 1 data); frames to the host end with 3F and the frame type. A data frame carries a DXT frame
// AB [length][type][logger type][payload]. A DXT has a Baro port (logger type 0) and a Diver port (1), each answered
// by its own instrument (a port without one answers "F"). Type 0 is a Diver frame 01 [command] 02 [data] 03 [byte sum]
// that the instrument answers from its state (F24 serial information, D11 clock get/set, L14 location, S3 sample rate
// get/set, B start, B11 future start, E stop, C14 product identification "type:name:version", #14 status and free
// records, M40 64 bytes of memory at a hex address; any other or a bad sum: the error frame "F"). Type 1 (all data)
// and 2 (last data) ask for the memory, sent as 64-byte blocks [serial, 10 chars][block number BE][data] up to the
// block with the end byte; last data begins at the block holding the first record that no download has served yet.
// A start begins a new series: the memory keeps its header with the location, sample rate and start time then set,
// and no records.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DiverGateway
{
    /// <summary>A DXT in range of the gateway, with the instrument on its Diver port and the one on its Baro port (null: none).</summary>
    public class Transmitter
    {
        public string Mac { get; set; }
        public Instrument Diver { get; set; }
        public Instrument Baro { get; set; }
    }

    /// <summary>
    /// A Diver or Baro behind a DXT: its memory (a DAT image: header, records, end byte), its clock, the location and
    /// sample rate its next series takes (at first those of the series in memory), its status, and how far downloads
    /// have served its memory.
    /// </summary>
    public class Instrument
    {
        internal const byte EndOfData = 253;
        private const string TimeFormat = "yy/MM/dd HH:mm:ss", IntervalFormat = @"dd\ hh\:mm\:ss\ f", RateUnits = "TSMH", Firmware = "V1.00";
        private const int Capacity = 48000;
        private static readonly TimeSpan[] RateSteps = { TimeSpan.FromMilliseconds(10), TimeSpan.FromSeconds(1), TimeSpan.FromMinutes(1), TimeSpan.FromHours(1) };
        private TimeSpan clockOffset;
        private string location;
        private TimeSpan sampleRate;
        private string status = "STOPPED";

        public Instrument(byte[] memory)
        {
            Memory = memory;
            location = Text(3, 20).TrimEnd();
            sampleRate = TimeSpan.ParseExact(Text(HeaderSize - 53, 13), IntervalFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>The data memory: the series the instrument holds.</summary>
        public byte[] Memory { get; set; }

        /// <summary>Where in Memory the records that no download has served begin.</summary>
        internal int Served { get; set; }

        /// <summary>The serial information of the header (16 characters, the serial number at 5-9).</summary>
        internal string Serial
        {
            get { return Text(23, 16); }
        }

        private int Channels
        {
            get { return int.Parse(Text(34, 2)); }
        }

        private int HeaderSize
        {
            get { return 112 + 84 * Channels; }
        }

        private DateTime Clock
        {
            get { return DateTime.Now + clockOffset; }
        }

        /// <summary>The data field that answers command with the data field body; null for a command it does not know.</summary>
        internal string Answer(string command, string body)
        {
            switch (command)
            {
                case "F24":
                    return Serial.PadRight(36);
                case "D11":
                    if (body.Length > 0)
                    {
                        clockOffset = DateTime.ParseExact(body, TimeFormat, CultureInfo.InvariantCulture) - DateTime.Now;
                    }

                    return Clock.ToString(TimeFormat, CultureInfo.InvariantCulture);
                case "L14":
                    location = body.TrimEnd();
                    return location.PadRight(20);
                case "S3":
                    if (body.Length > 0)
                    {
                        sampleRate = TimeSpan.FromTicks(RateSteps[RateUnits.IndexOf(body[0])].Ticks * int.Parse(body.Substring(1)));
                    }

                    int unit = Enumerable.Range(0, RateUnits.Length).First(i => sampleRate.Ticks / RateSteps[i].Ticks <= 99);
                    return RateUnits[unit] + (sampleRate.Ticks / RateSteps[unit].Ticks).ToString("00");
                case "B":
                    Begin("STARTED", Clock);
                    return "";
                case "B11":
                    Begin("FUTURE START", DateTime.ParseExact(body, TimeFormat, CultureInfo.InvariantCulture));
                    return body;
                case "E":
                    status = "STOPPED";
                    return "";
                case "C14":
                    return string.Format("{0}:{1}:{2}", Text(36, 2), Text(39, 11).TrimEnd(), Firmware).PadRight(20);
                case "#14":
                    int records = (Array.IndexOf(Memory, EndOfData) - HeaderSize) / (2 * Channels + (Memory[HeaderSize - 40] == 'T' ? 0 : 1));
                    return string.Format("{0,-13} {1,6}", status, Capacity - records);
                case "M40":
                    int address = int.Parse(body, NumberStyles.HexNumber);
                    return new string(Enumerable.Range(address, 64).Select(i => (char)(i < Memory.Length ? Memory[i] : 0xFF)).ToArray());
                default:
                    return null;
            }
        }

        /// <summary>Begins a new series: the header with the location, sample rate and start time, and no records.</summary>
        private void Begin(string newStatus, DateTime startTime)
        {
            status = newStatus;
            var memory = Memory.Take(HeaderSize).Concat(new[] { EndOfData }).ToArray();
            Encoding.ASCII.GetBytes(location.PadRight(20)).CopyTo(memory, 3);
            Encoding.ASCII.GetBytes(sampleRate.ToString(IntervalFormat, CultureInfo.InvariantCulture)).CopyTo(memory, HeaderSize - 53);
            Encoding.ASCII.GetBytes(startTime.ToString("ss:mm:HH dd/MM/yy", CultureInfo.InvariantCulture)).CopyTo(memory, HeaderSize - 36);
            Memory = memory;
            Served = 0;
        }

        private string Text(int index, int count)
        {
            return Encoding.ASCII.GetString(Memory, index, count);
        }
    }

    public class StandInGateway : IDisposable
    {
        private const byte Start = 0xAB, Stop = 0xCD, Stuff = 0xEF;
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<Transmitter> transmitters;
        private TcpClient client;
        private bool dataMode;

        public StandInGateway(string serialNumber, params Transmitter[] transmitters)
        {
            SerialNumber = serialNumber;
            this.transmitters = transmitters.ToList();
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get; private set; }
        public string SerialNumber { get; private set; }
        public byte Channel { get; set; } = 11;
        public ushort NetworkId { get; set; } = 0xABCD;
        public byte WakeupSessionDuration { get; set; } = 29;
        public byte CommSessionDuration { get; set; } = 120;
        public byte CommSlotDuration { get; set; } = 10;

        /// <summary>MAC of the DXT whose communication slot is open, or null.</summary>
        public string OpenSlot { get; private set; }
        public bool Asleep { get; private set; }

        public void Dispose()
        {
            listener.Stop();
            client?.Close();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (client = listener.AcceptTcpClient())
                    {
                        dataMode = false;
                        var stream = client.GetStream();
                        var input = new List<byte>();
                        var chunk = new byte[512];
                        int read;
                        while ((read = stream.Read(chunk, 0, chunk.Length)) > 0)
                        {
                            input.AddRange(chunk.Take(read));
                            while (input.Count > 0 && (dataMode ? DataModeFrame(input) : CommandModeFrame(input)))
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped or the host dropped the link.
            }
        }

        private void Send(params byte[] data)
        {
            client.GetStream().Write(data, 0, data.Length);
        }

        /// <summary>Handles one command-mode frame from the front of input; false while it is incomplete.</summary>
        private bool CommandModeFrame(List<byte> input)
        {
            int start = input.IndexOf(Start);
            if (start < 0)
            {
                input.Clear();
                return false;
            }

            input.RemoveRange(0, start);
            int stop = input.IndexOf(Stop);
            if (stop < 0)
            {
                return false;
            }

            byte[] inner = Unstuffed(input.Skip(1).Take(stop - 1).ToArray());
            input.RemoveRange(0, stop + 1);
            if (Encoding.ASCII.GetString(inner) == "+++")
            {
                Send(Start, 0xF0, 0x00, 0x02, Stop);
                return true;
            }

            if (inner.Length < 5 || inner[4] != 0xFF)
            {
                Send(Start, 0xFF, 0x00, 0x02, Stop);
                return true;
            }

            ushort opcode = (ushort)(inner[0] | inner[1] << 8);
            var header = inner.Take(5).ToArray();
            switch (opcode)
            {
                case 3:
                    Reply(header, 1, Encoding.ASCII.GetBytes(SerialNumber.PadRight(12).Substring(0, 12)));
                    break;
                case 12:
                    Reply(header, 1, new[] { Channel, (byte)NetworkId, (byte)(NetworkId >> 8), WakeupSessionDuration, CommSessionDuration, CommSlotDuration });
                    break;
                case 14:
                    Send(Start, header[0], header[1], 0x01, Stop);
                    foreach (var transmitter in transmitters)
                    {
                        ulong mac = ulong.Parse(transmitter.Mac, NumberStyles.HexNumber);
                        Send(Response(header, 1, Enumerable.Range(0, 8).Select(i => (byte)(mac >> (8 * i))).ToArray()));
                    }

                    Send(Response(header, (ushort)(transmitters.Count > 0 ? 4 : 14), new byte[8]));
                    break;
                case 17:
                    Reply(header, 1, new byte[0]);
                    dataMode = true;
                    break;
                case 27:
                    Reply(header, 1, new byte[0]);
                    Asleep = true;
                    break;
                default:
                    Send(Start, 0xFF, 0x00, 0x02, Stop);
                    break;
            }

            return true;
        }

        private void Reply(byte[] header, ushort status, byte[] parameters)
        {
            var ack = new byte[] { Start, header[0], header[1], 0x01, Stop };
            Send(ack.Concat(Response(header, status, parameters)).ToArray());
        }

        private static byte[] Response(byte[] header, ushort status, byte[] parameters)
        {
            var inner = header.Concat(new[] { (byte)status, (byte)(status >> 8) }).Concat(parameters);
            var stuffed = new List<byte> { Start };
            foreach (byte b in inner)
            {
                if (b == Start || b == Stop)
                {
                    stuffed.Add(Stuff);
                    stuffed.Add((byte)(b + 1));
                }
                else if (b == Stuff)
                {
                    stuffed.Add(Stuff);
                    stuffed.Add(Stuff);
                }
                else
                {
                    stuffed.Add(b);
                }
            }

            stuffed.Add(Stop);
            return stuffed.ToArray();
        }

        private static byte[] Unstuffed(byte[] data)
        {
            var plain = new List<byte>();
            for (int i = 0; i < data.Length; i++)
            {
                plain.Add(data[i] == Stuff && i + 1 < data.Length ? (data[++i] == Stuff ? Stuff : (byte)(data[i] - 1)) : data[i]);
            }

            return plain.ToArray();
        }

        /// <summary>Handles one data-mode frame from the front of input; false while it is incomplete.</summary>
        private bool DataModeFrame(List<byte> input)
        {
            if (input.Count >= 3 && input[0] == '+' && input[1] == '+' && input[2] == '+')
            {
                input.RemoveRange(0, 3);
                dataMode = false;
                return true;
            }

            if (input.Count >= 5 && input[0] == Start && input[1] == '+' && input[2] == '+' && input[3] == '+' && input[4] == Stop)
            {
                input.RemoveRange(0, 5);
                dataMode = false;
                return true;
            }

            int length;
            switch (input[0])
            {
                case 6:
                    length = 10;
                    break;
                case 7:
                    length = 9;
                    break;
                case 1:
                    length = input.Count > 10 ? 9 + input[10] : int.MaxValue;
                    break;
                default:
                    if ((input[0] == '+' && input.Count < 3) || (input[0] == Start && input.Count < 5))
                    {
                        return false;
                    }

                    input.RemoveAt(0);
                    return true;
            }

            if (input.Count < length)
            {
                return false;
            }

            byte[] frame = input.Take(length).ToArray();
            input.RemoveRange(0, length);
            byte[] macBytes = frame.Skip(1).Take(8).ToArray();
            string mac = string.Concat(macBytes.Select(b => b.ToString("X2")));
            var transmitter = transmitters.FirstOrDefault(t => t.Mac == mac);
            if (frame[0] == 6 && transmitter != null)
            {
                OpenSlot = mac;
                Send(new byte[] { 6 }.Concat(macBytes).Concat(new byte[] { 0x3F, 6 }).ToArray());
            }
            else if (frame[0] == 7 && OpenSlot == mac)
            {
                OpenSlot = null;
            }
            else if (frame[0] == 1 && OpenSlot == mac && frame[9] == Start)
            {
                Diver(transmitter, macBytes, frame.Skip(9).ToArray());
            }

            return true;
        }

        /// <summary>The instrument on the DXT port that the frame names answers one DXT frame.</summary>
        private void Diver(Transmitter transmitter, byte[] macBytes, byte[] dxtFrame)
        {
            byte type = dxtFrame[2], loggerType = dxtFrame[3];
            var instrument = loggerType == 0 ? transmitter.Baro : loggerType == 1 ? transmitter.Diver : null;
            if ((type == 1 || type == 2) && instrument != null)
            {
                // All data from block 0, last data from the block holding the first record not served yet.
                for (int block = type == 2 ? instrument.Served / 64 : 0; block * 64 < instrument.Memory.Length; block++)
                {
                    byte[] data = instrument.Memory.Skip(block * 64).Take(64).ToArray();
                    var section = Encoding.ASCII.GetBytes(instrument.Serial.Substring(5, 5).PadRight(10))
                        .Concat(new[] { (byte)(block >> 8), (byte)block })
                        .Concat(data).Concat(Enumerable.Repeat((byte)0xFF, 64 - data.Length));
                    SendData(macBytes, new byte[] { Start, 80, type, loggerType }.Concat(section).ToArray());
                    if (data.Contains(Instrument.EndOfData))
                    {
                        break;
                    }
                }

                instrument.Served = Array.IndexOf(instrument.Memory, Instrument.EndOfData);
                return;
            }

            byte[] request = dxtFrame.Skip(4).Take(dxtFrame[1] - 4).ToArray();
            int stx = Array.IndexOf(request, (byte)2);
            string command = stx > 1 ? Encoding.ASCII.GetString(request, 1, stx - 1) : "";
            bool valid = instrument != null && request.Length >= 5 && request[0] == 1 && request[request.Length - 2] == 3
                && (byte)request.Take(request.Length - 1).Sum(b => b) == request[request.Length - 1];
            string text = valid ? instrument.Answer(command, Encoding.ASCII.GetString(request, stx + 1, request.Length - stx - 3)) : null;
            if (text == null)
            {
                command = "F";
                text = "";
            }

            var reply = new List<byte> { 1 };
            reply.AddRange(Encoding.ASCII.GetBytes(command));
            reply.Add(2);
            reply.AddRange(text.Select(c => (byte)c));
            reply.Add(3);
            reply.Add((byte)reply.Sum(b => b));
            SendData(macBytes, new byte[] { Start, (byte)(4 + reply.Count), 0, loggerType }.Concat(reply).ToArray());
        }

        private void SendData(byte[] macBytes, byte[] dxtFrame)
        {
            Send(new byte[] { 1 }.Concat(macBytes).Concat(dxtFrame).Concat(new byte[] { 0x3F, 1 }).ToArray());
        }
    }
}
