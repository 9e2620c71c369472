/*
 * Converts device identifiers between 16-character hexadecimal text and a 64-bit number, so
 * "00000000000000FF" parses to 255 and 255 formats back to that text.
 */
using System.Globalization;
using System;

namespace ALTALIX.Diver.Utilities
{
    public static class MacExtension
    {
        public static ulong GetMac(this string mac)
        {
            if (mac.Length != 16)
            {
                throw new ArgumentException("Length of a mac address should be 16", "Mac");
            }

            ulong parsed;
            if (!ulong.TryParse(mac, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out parsed))
            {
                throw new Exception("Invalid serial number");
            }

            return parsed;
        }

        /// <summary>
        /// Returns false with ulong.MaxValue instead of throwing when the text is malformed or not
        /// 16 characters.
        /// </summary>
        public static bool TryGetMac(this string lhs, out ulong @ulong)
        {
            try
            {
                @ulong = lhs.GetMac();
                return true;
            }
            catch
            {
                @ulong = ulong.MaxValue;
                return false;
            }
        }

        /// <summary>
        /// X2 prints uppercase hex with no fixed width; PadLeft restores 16 characters.
        /// </summary>
        public static string GetMac(this ulong mac)
        {
            return mac.ToString("X2").PadLeft(16, '0');
        }
    }
}
