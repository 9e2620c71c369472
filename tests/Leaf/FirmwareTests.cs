/*
 * Checks the firmware hash, which binds the text up to its end marker to a logger type and a file
 * name. The hash is appended after the text, and ValidateHashFromFirmware tells OK, InvalidHash or
 * NoHash apart.
 */
using Utils;
using Xunit;

namespace Tests.Leaf
{
    public class FirmwareTests
    {
        /// <summary>
        /// Two record lines and the end-of-firmware line q.
        /// </summary>
        private const string Text = ":1000000012345678\r\n:00000001FF\r\nq\r\n";

        [Fact]
        public void SignedFirmwareValidates()
        {
            // Signing is appending the hash of the text for the same type and file name.
            string signed = Text + Firmware.GetHashFromFirmwareAsString(Text, 19, "DI801.hex");

            Assert.Equal(Firmware.FirmwareHashStatus.OK, Firmware.ValidateHashFromFirmware(signed, 19, "DI801.hex"));
        }

        [Fact]
        public void HashBindsTextTypeAndFileName()
        {
            string hash = Firmware.GetHashFromFirmwareAsString(Text, 19, "DI801.hex");

            // The hash is 64 uppercase hex digits.
            Assert.Matches("^[0-9A-F]{64}$", hash);
            // Text after the end marker does not change the hash.
            Assert.Equal(hash, Firmware.GetHashFromFirmwareAsString(Text + "ignored", 19, "DI801.hex"));
            // Another type, another file name or a changed record each make the appended hash
            // invalid.
            Assert.Equal(Firmware.FirmwareHashStatus.InvalidHash, Firmware.ValidateHashFromFirmware(Text + hash, 24, "DI801.hex"));
            Assert.Equal(Firmware.FirmwareHashStatus.InvalidHash, Firmware.ValidateHashFromFirmware(Text + hash, 19, "DI802.hex"));
            Assert.Equal(Firmware.FirmwareHashStatus.InvalidHash, Firmware.ValidateHashFromFirmware(Text.Replace("5678", "5679") + hash, 19, "DI801.hex"));
            // Nothing after the end marker means NoHash.
            Assert.Equal(Firmware.FirmwareHashStatus.NoHash, Firmware.ValidateHashFromFirmware(Text, 19, "DI801.hex"));

            // A text without the end-of-firmware line carries no hash, and its whole text is signed.
            string unmarked = Text.Replace("q\r\n", "");
            Assert.Equal(Firmware.FirmwareHashStatus.NoHash, Firmware.ValidateHashFromFirmware(unmarked, 19, "DI801.hex"));
            Assert.NotEqual(Firmware.GetHashFromFirmwareAsString(unmarked, 19, "DI801.hex"), Firmware.GetHashFromFirmwareAsString(unmarked.Replace("5678", "5679"), 19, "DI801.hex"));
        }
    }
}
