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
// AB [length][type][logger type][payload]: type 0 a Diver frame 01 [command] 02 [data] 03 [byte sum] that the Diver
// answers (F24 serial information, D11 clock, any other or a bad sum: the error frame "F"), type 1/2 asks for the
// Diver's memory, sent as 64-byte blocks [serial, 10 chars][block number BE][data] up to the block with the end byte.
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
    /// <summary>A DXT in range of the gateway and the Diver (or Baro) behind it, with the Diver's memory (a DAT image).</summary>
    public class Transmitter
    {
        public string Mac { get; set; }
        public bool IsBaro { get; set; }
        public byte[] Memory { get; set; }
    }

    public class StandInGateway : IDisposable
    {
        private const byte Start = 0xAB, Stop = 0xCD, Stuff = 0xEF, EndOfData = 253;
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

        /// <summary>The Diver behind the DXT answers one DXT frame.</summary>
        private void Diver(Transmitter transmitter, byte[] macBytes, byte[] dxtFrame)
        {
            byte type = dxtFrame[2], loggerType = dxtFrame[3];
            string serial = Encoding.ASCII.GetString(transmitter.Memory, 23, 16);
            if (type == 1 || type == 2)
            {
                // All data and last data alike: the stand-in keeps no record of earlier downloads.
                for (int block = 0; block * 64 < transmitter.Memory.Length; block++)
                {
                    byte[] data = transmitter.Memory.Skip(block * 64).Take(64).ToArray();
                    var section = Encoding.ASCII.GetBytes(serial.Substring(5, 5).PadRight(10))
                        .Concat(new[] { (byte)(block >> 8), (byte)block })
                        .Concat(data).Concat(Enumerable.Repeat((byte)0xFF, 64 - data.Length));
                    SendData(macBytes, new byte[] { Start, 80, type, loggerType }.Concat(section).ToArray());
                    if (data.Contains(EndOfData))
                    {
                        break;
                    }
                }

                return;
            }

            byte[] request = dxtFrame.Skip(4).Take(dxtFrame[1] - 4).ToArray();
            int stx = Array.IndexOf(request, (byte)2);
            string command = stx > 1 ? Encoding.ASCII.GetString(request, 1, stx - 1) : "";
            bool valid = request.Length >= 5 && request[0] == 1 && request[request.Length - 2] == 3
                && (byte)request.Take(request.Length - 1).Sum(b => b) == request[request.Length - 1]
                && loggerType == (transmitter.IsBaro ? 0 : 1);
            string text;
            if (valid && command == "F24")
            {
                text = serial.PadRight(36);
            }
            else if (valid && command == "D11")
            {
                text = DateTime.Now.ToString("yy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            else
            {
                command = "F";
                text = "";
            }

            var reply = new List<byte> { 1 };
            reply.AddRange(Encoding.ASCII.GetBytes(command));
            reply.Add(2);
            reply.AddRange(Encoding.ASCII.GetBytes(text));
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
