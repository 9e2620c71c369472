/*
 * Byte-order values, where SystemDefault is an alias for BigEndian.
 */
namespace ALTALIX.Diver.Utilities
{
    /// <summary>
    /// Endianess enumeration
    /// </summary>
    public enum Endianness
    {
        BigEndian = 0,
        SystemDefault = BigEndian,
        LittleEndian = 1
    }
}
