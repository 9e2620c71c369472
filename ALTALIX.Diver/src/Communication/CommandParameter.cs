/*
 * Sixteen single-bit flags, one for each bit of the 16-bit underlying value, so parameters combine
 * with bitwise OR; All (65535) sets every bit and None clears them.
 */
using System;

namespace ALTALIX.Diver.Communication
{
    /// <summary>
    /// Command parameter for config
    /// </summary>
    [Flags]
    public enum CommandParameter : ushort
    {
        None = 0,
        First = 1,
        Second = 2,
        Third = 4,
        Fourth = 8,
        Fifth = 16,
        Sixth = 32,
        Seventh = 64,
        Eighth = 128,
        Ninth = 256,
        Tenth = 512,
        Eleventh = 1024,
        Twelfth = 2048,
        Thirteenth = 4096,
        Fourteenth = 8192,
        Fifteenth = 16384,
        Sixteenth = 32768,
        All = 65535,
    }

}
