/*
 * Drives DiverGate over TCP against a StandInGateway on loopback, in the same order a real session
 * takes. The gateway is identified when the link is opened, then scanned for DXTs, and then a Dxt
 * for one MAC carries a DataLogger's requests to the Diver or Baro Instrument held in a
 * Transmitter. The first test downloads a memory image built by DatImage, lets it grow, and reads
 * only the new part. The second programs the logger with commands and reads the results back.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ALTALIX.Diver.Communication.DataLoggerCommands;
using ALTALIX.Diver.Devices;
using ALTALIX.Diver.IO;
using DiverGateway;
using Xunit;

namespace Tests.Gateway
{
    public class GatewaySessionTests
    {
        [Fact]
        public void SessionReadsTheDiverBehindADxtAndDownloadsItsData()
        {
            const string mac = "00154FABCDEF00EF"; // AB, CD and EF are stuffed in the scan reply
            // Eight rows of two values; DatImage turns them into the memory image that the
            // download further down must reproduce byte for byte.
            int[][] rows = { new[] { 15015, 10500 }, new[] { 0, 3000 }, new[] { 30000, 6000 },
                new[] { 100, 200 }, new[] { 200, 300 }, new[] { 300, 400 }, new[] { 400, 500 }, new[] { 500, 600 } };
            // The Baro image is written with no rows.
            byte[] memory = DatImage.Write('T', rows), baro = DatImage.Write('T');
            Encoding.ASCII.GetBytes("54321").CopyTo(baro, 28);
            var transmitter = new Transmitter { Mac = mac, Diver = new Instrument(memory), Baro = new Instrument(baro) };
            using (var standIn = new StandInGateway("DG-S 00042", transmitter))
            {
                standIn.WakeupSessionDuration = 15;
                standIn.CommSessionDuration = 90;
                var client = new TcpClient();
                client.Connect(IPAddress.Loopback, standIn.Port);

                // Identification happens inside the constructor, since no other call is made
                // before Identified is checked.
                var gate = new DiverGate(new TcpConnection(client));
                Assert.True(gate.Identified);
                Assert.Equal("DG-S 00042", gate.SerialNumber);
                Assert.Equal((byte?)15, gate.WakeupSessionDuration);
                Assert.Equal((byte?)90, gate.CommSessionDuration);

                gate.ScanForDxts();
                Assert.Equal(new[] { mac }, gate.ScannedDxts);

                var dxt = new Dxt(gate, mac);
                dxt.Connect();
                Assert.Equal(mac, standIn.OpenSlot);
                var diver = new DataLogger(dxt, "12345"); // the DXT's Baro port answers another serial
                var sections = diver.RequestAllData();
                Assert.False(diver.IsBaro);
                // These rows fill blocks 0 to 4, so a full download returns five sections.
                Assert.True(sections.WasChanged);
                Assert.Equal(new[] { 0, 1, 2, 3, 4 }, sections.Select(s => (int)s.BlockNumber));
                // CreateDatFile rebuilds the file from the sections, and it matches the image the
                // Diver holds.
                Assert.Equal(memory, sections.CreateDatFile().RawData);

                // Swapping in a longer image simulates the logger recording 20 more rows between
                // downloads.
                transmitter.Diver.Memory = DatImage.Write('T', rows.Concat(Enumerable.Repeat(new[] { 600, 700 }, 20)).ToArray());
                // RequestLastData returns block 4 again with the new blocks 5 and 6, so the last
                // block already read is fetched once more in case it has filled since.
                Assert.Equal(new[] { 4, 5, 6 }, diver.RequestLastData().Select(s => (int)s.BlockNumber));

                gate.Disconnect();
                Assert.Null(standIn.OpenSlot);
                Assert.True(standIn.Asleep);
                Assert.False(gate.IsConnected);
            }
        }

        [Fact]
        public void DiverBehindADxtIsProgrammedAndReadBack()
        {
            const string mac = "00154F0000000001";
            // The time the logger's clock is set to, and the base for the start-time checks below.
            var clock = new DateTime(2027, 5, 6, 7, 8, 9);
            using (var standIn = new StandInGateway("DG-S 00042", new Transmitter { Mac = mac, Diver = new Instrument(DatImage.Write('T', new[] { 0, 0 })) }))
            {
                var client = new TcpClient();
                client.Connect(IPAddress.Loopback, standIn.Port);
                // No identification, scan or Connect call comes first here, yet the first Send
                // gets through the gate and DXT.
                var diver = new DataLogger(new Dxt(new DiverGate(new TcpConnection(client)), mac), "12345", false);

                diver.Send(new SetDateTimeCommand(), clock);
                // The clock read back may have run on since it was set, so up to one minute later
                // is accepted.
                Assert.InRange((DateTime)diver.Send(new GetDateTimeCommand()), clock, clock.AddMinutes(1));
                Assert.Equal("BORE-12", diver.Send(new SetLocationCodeCommand(), "BORE-12"));
                // A sample rate below one second and one in whole seconds both survive a set and a
                // get.
                diver.Send(new SetSampleRateCommand(), TimeSpan.FromMilliseconds(800));
                Assert.Equal(TimeSpan.FromMilliseconds(800), diver.Send(new GetSampleRateCommand()));
                diver.Send(new SetSampleRateCommand(), TimeSpan.FromSeconds(30));
                Assert.Equal(TimeSpan.FromSeconds(30), diver.Send(new GetSampleRateCommand()));
                Assert.Equal(16, ((ProductIdentification)diver.Send(new GetProductIdentification())).Type);
                // Start, Stop and FutureStart each change the first word of the status text, while
                // its tail stays the same.
                diver.Send(new StartCommand());
                Assert.Equal("STARTED        48000", diver.Send(new GetStatusCommand()));

                // The downloaded file carries the location code, interval and start time set
                // above, and no measurements, since logging has only just started.
                var dat = diver.RequestAllData().CreateDatFile();
                Assert.Equal("BORE-12", dat.LocationCode);
                Assert.Equal(TimeSpan.FromSeconds(30), dat.SampleInterval);
                Assert.InRange(dat.StartTime, clock, clock.AddMinutes(1));
                Assert.Empty(dat.Measurements);
                // Memory block 0, read on its own, is the first 64 bytes of the downloaded data.
                Assert.Equal(dat.RawData.Take(64), (byte[])diver.Send(new GetMemoryBlockCommand(), (ushort)0));

                diver.Send(new StopCommand());
                Assert.Equal("STOPPED        48000", diver.Send(new GetStatusCommand()));
                // FutureStart returns the start time it was given.
                Assert.Equal(clock.AddDays(1), diver.Send(new FutureStartCommand(), clock.AddDays(1)));
                Assert.Equal("FUTURE START   48000", diver.Send(new GetStatusCommand()));
            }
        }
    }
}
