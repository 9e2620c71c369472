using System;

namespace DiverOffice.BL
{
    /// <summary>
    /// DXT (Diver-Gate) helpers: the kind of Diver a DXT frame addresses and the 2-byte network id.
    /// </summary>
    public class DxtController
    {
        /// <summary>
        /// Diver behind a Diver-Gate; the value is the Diver type byte of a DXT frame.
        /// </summary>
        public enum DiverType
        {
            Baro = 0,
            Diver = 1
        }

        /// <summary>
        /// Network id as written in the Diver: 2 bytes, low byte first.
        /// </summary>
        public static byte[] NetworkIdIntToBytes(int networkId)
        {
            return new[] { (byte)(networkId & 0xFF), (byte)((networkId >> 8) & 0xFF) };
        }

        public static int NetworkIdByteToInt(byte[] networkId)
        {
            return networkId[0] | (networkId[1] << 8);
        }

        public static string NetworkIdByteToString(byte[] networkId)
        {
            return NetworkIdByteToInt(networkId).ToString("X4");
        }
    }
}
