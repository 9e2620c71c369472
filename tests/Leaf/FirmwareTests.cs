using Utils;
using Xunit;

namespace Tests.Leaf
{
    public class FirmwareTests
    {
        private const string Text = ":1000000012345678\r\n:00000001FF\r\nq\r\n";

        [Fact]
        public void SignedFirmwareValidates()
        {
            string signed = Text + Firmware.GetHashFromFirmwareAsString(Text, 19, "DI801.hex");

            Assert.Equal(Firmware.FirmwareHashStatus.OK, Firmware.ValidateHashFromFirmware(signed, 19, "DI801.hex"));
        }

        [Fact]
        public void HashBindsTextTypeAndFileName()
        {
            string hash = Firmware.GetHashFromFirmwareAsString(Text, 19, "DI801.hex");

            Assert.Matches("^[0-9A-F]{64}$", hash);
            Assert.Equal(hash, Firmware.GetHashFromFirmwareAsString(Text + "ignored", 19, "DI801.hex"));
            Assert.Equal(Firmware.FirmwareHashStatus.InvalidHash, Firmware.ValidateHashFromFirmware(Text + hash, 24, "DI801.hex"));
            Assert.Equal(Firmware.FirmwareHashStatus.InvalidHash, Firmware.ValidateHashFromFirmware(Text + hash, 19, "DI802.hex"));
            Assert.Equal(Firmware.FirmwareHashStatus.InvalidHash, Firmware.ValidateHashFromFirmware(Text.Replace("5678", "5679") + hash, 19, "DI801.hex"));
            Assert.Equal(Firmware.FirmwareHashStatus.NoHash, Firmware.ValidateHashFromFirmware(Text, 19, "DI801.hex"));
        }
    }
}
