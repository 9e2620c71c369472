using System;
using System.Net;
using System.Net.Sockets;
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
            byte[] memory = DatImage.Write('T', new[] { 15015, 10500 }, new[] { 0, 3000 }, new[] { 30000, 6000 },
                new[] { 100, 200 }, new[] { 200, 300 }, new[] { 300, 400 }, new[] { 400, 500 }, new[] { 500, 600 });
            using (var standIn = new StandInGateway("DG-S 00042", new Transmitter { Mac = mac, Diver = new Instrument(memory) }))
            {
                standIn.WakeupSessionDuration = 15;
                standIn.CommSessionDuration = 90;
                var client = new TcpClient();
                client.Connect(IPAddress.Loopback, standIn.Port);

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
                var diver = new DataLogger(dxt, "12345", false);
                var clock = (DateTime)diver.Send(new GetDateTimeCommand());
                Assert.InRange(clock, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

                var sections = diver.RequestAllData();
                Assert.Equal(new[] { 0, 1, 2, 3, 4 }, System.Linq.Enumerable.Select(sections, s => (int)s.BlockNumber));
                Assert.Equal(memory, sections.CreateDatFile().RawData);

                gate.Disconnect();
                Assert.Null(standIn.OpenSlot);
                Assert.True(standIn.Asleep);
                Assert.False(gate.IsConnected);
            }
        }
    }
}
