/*
 * Pins the byte-level rules of the links to the loggers. These are the escaping of guard bytes in
 * a frame, the byte-sum check of a DiverFrame, equal numbering of the instrument in two enums, and
 * big-endian MACs and block numbers in UARTFrame and DxtFileSection. Each rule is checked by
 * serializing and reading back.
 */
using System;
using System.Linq;
using System.Text;
using ALTALIX.Diver.Communication;
using ALTALIX.Diver.DataFormats;
using ALTALIX.Diver.Utilities;
using Xunit;

namespace Tests.Gateway
{
    public class ProtocolRuleTests
    {
        [Fact]
        public void GuardAndStuffBytesInsideAFrameAreEscaped()
        {
            byte[] plain = { 0xAB, 0x01, 0xAB, 0xCD, 0xEF, 0x02, 0xCD };
            // Every 0xAB, 0xCD or 0xEF between the frame's first and last byte becomes 0xEF plus a
            // second byte: AB to EF AC, CD to EF CE, EF to EF EF.
            byte[] stuffed = { 0xAB, 0x01, 0xEF, 0xAC, 0xEF, 0xCE, 0xEF, 0xEF, 0x02, 0xCD };

            Assert.Equal(stuffed, Stuffing.Stuff(plain));
            Assert.Equal(plain, Stuffing.Unstuff(stuffed));
            // Stuffing the two-byte input 0x01, 0xCD throws.
            Assert.ThrowsAny<Exception>(() => Stuffing.Stuff(new byte[] { 0x01, 0xCD }));
        }

        [Fact]
        public void DiverFrameEndsWithTheByteSumAndIsCheckedOnReading()
        {
            // The frame is 1, the command text, 2, 3 and a byte sum: 1 + 68 ('D') + 49 + 49 + 2 +
            // 3 = 172.
            Assert.Equal(new byte[] { 1, (byte)'D', (byte)'1', (byte)'1', 2, 3, 172 }, new DiverFrame("D11").Serialize());

            byte[] reply = new DiverFrame("S3", Encoding.ASCII.GetBytes("M10")).Serialize();
            var read = new DiverFrame(reply);
            Assert.Equal("S3", read.DiverCommand);
            Assert.Equal("M10", Encoding.ASCII.GetString(read.DataField));

            // Raising the last byte spoils the sum, and reading the frame then throws.
            reply[reply.Length - 1]++;
            Assert.ThrowsAny<Exception>(() => new DiverFrame(reply));
        }

        [Fact]
        public void CableAndGatewayNameTheInstrumentOfADxtFrameAlike()
        {
            // SerialConnection writes (byte)DxtController.DiverType where the gateway library reads DataLoggerType.
            Assert.Equal((byte)DataLoggerType.Baro, (byte)DiverOffice.BL.DxtController.DiverType.Baro);
            Assert.Equal((byte)DataLoggerType.Diver, (byte)DiverOffice.BL.DxtController.DiverType.Diver);
        }

        [Fact]
        public void MacsAndBlockNumbersAreBigEndianOnTheWire()
        {
            // The same ushort gives opposite byte orders from the Big and Little converters.
            Assert.Equal(new byte[] { 0x01, 0x02 }, EndianBitConverter.Big.GetBytes((ushort)0x0102));
            Assert.Equal(new byte[] { 0x02, 0x01 }, EndianBitConverter.Little.GetBytes((ushort)0x0102));

            byte[] connect = new UARTFrame(UartFrameType.StartCommunication, "00154FABCDEF0001", new byte[] { 240 }).Serialize();
            // After the type byte come the 16 hex digits of the MAC as eight bytes, high byte
            // first, and then the data byte.
            Assert.Equal(new byte[] { 6, 0x00, 0x15, 0x4F, 0xAB, 0xCD, 0xEF, 0x00, 0x01, 240 }, connect);
            Assert.Equal("00154FABCDEF0001", new UARTFrame(connect).MacAddress);

            var section = new DxtFileSection("00154FABCDEF0001", DxtFrameType.AllData, "12345", 0x0102, new byte[64]);
            byte[] bytes = SerializeHelper.StructToBytes(section);
            // The struct starts with the same eight MAC bytes as the UART frame.
            Assert.Equal(connect.Skip(1).Take(8), bytes.Take(8));
            Assert.Equal(new byte[] { 0x00, 0x00, 0x01, 0x00 }, bytes.Skip(8).Take(4));
            // The block number 0x0102 sits at bytes 22 and 23, high byte first.
            Assert.Equal(new byte[] { 0x01, 0x02 }, bytes.Skip(22).Take(2));
            // Raising only the low byte yields 0x0103, which shows that reading is big-endian as
            // well.
            bytes[23] = 0x03;
            var read = SerializeHelper.BytesToStruct<DxtFileSection>(bytes);
            Assert.Equal(0x0103, read.BlockNumber);
            Assert.Equal("00154FABCDEF0001", read.MAC);
            Assert.Equal(DxtFrameType.AllData, read.FrameType);
        }
    }
}
