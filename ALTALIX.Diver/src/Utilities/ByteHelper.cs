/*
 * Turns two ASCII digit bytes into 0 to 99, tens first; a non-digit byte counts as 0, so '4','2'
 * gives 42.
 */
namespace ALTALIX.Diver.Utilities
{
    public static class ByteHelper
    {
        public static ushort BytesToDigit(byte b1, byte b2)
        {
            ushort tmp = (b1 >= 0x30 && b1 <= 0x39) ? (ushort)((b1 - 0x30) * 10) : (ushort)0;
            return (ushort)(tmp + ((b2 >= 0x30 && b2 <= 0x39) ? (ushort)(b2 - 0x30) : 0));
        }
    }
}
