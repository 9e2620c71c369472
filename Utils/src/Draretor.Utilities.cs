/*
 * Signs and checks firmware text with a SHA-256 hex digest. Signing hashes the firmware up to and
 * including the first end marker, followed by the diver type id and the filename. Validation
 * recomputes that digest and compares it with the text after the marker.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Utils
{
    public class Firmware
    {
        /// <summary>
        /// NoHash means there is no marker or nothing follows it; InvalidHash means the trailing
        /// text differs from the recomputed digest.
        /// </summary>
        public enum FirmwareHashStatus
        {
            OK = 0,
            NoHash = 1,
            InvalidHash = 2,
        };

        //Signing firmware
        public static string GetHashFromFirmwareAsString(string firmwareString, int diverTypeId, string filename)
        {
            //Don't include not used signatures
            int firmwareEnd = firmwareString.IndexOf(EndOfFirmware);
            // Text after the marker is dropped, so an appended signature never feeds its own hash.
            // For example, "abq\r\nSIG" with id 3 and "f.bin" hashes "abq\r\n3f.bin".
            string firmwareAndSignatureBase = (firmwareEnd < 0 ? firmwareString : firmwareString.Substring(0, firmwareEnd + EndOfFirmware.Length)) +
                                              diverTypeId + filename;
            StringBuilder sb = new StringBuilder();
            foreach (byte b in GetHash(firmwareAndSignatureBase))
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        public const string EndOfFirmware = "q\r\n";

        public static FirmwareHashStatus ValidateHashFromFirmware(string firmwareString, int diverTypeId, string firmwareFilename)
        {
            int firmwareEnd = firmwareString.IndexOf(EndOfFirmware);

            //Check if there actualy is a hash
            bool hasHash = firmwareEnd >= 0 && firmwareEnd + EndOfFirmware.Length < firmwareString.Length;

            string hash = GetHashFromFirmwareAsString(firmwareString, diverTypeId, firmwareFilename);

            if (hasHash)
            {
                // Everything after the first marker, including any trailing newline, must equal
                // the digest exactly.
                string firmwareHash = firmwareString.Substring(firmwareEnd + EndOfFirmware.Length, firmwareString.Length - firmwareEnd - EndOfFirmware.Length);
                if (firmwareHash == hash)
                {
                    return FirmwareHashStatus.OK;
                }
                return FirmwareHashStatus.InvalidHash;
            }
            return FirmwareHashStatus.NoHash;
        }

        private static byte[] GetHash(string inputString)
        {
            using (SHA256 sha256 = SHA256.Create())
                return sha256.ComputeHash(Encoding.UTF8.GetBytes(inputString));
        }
    }
}
