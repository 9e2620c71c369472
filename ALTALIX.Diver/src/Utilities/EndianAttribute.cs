/*
 * Marks a struct field with the byte order SerializeHelper applies to that field's bytes.
 */
using System;

namespace ALTALIX.Diver.Utilities
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EndianAttribute : Attribute
    {
        public Endianness Endianness { get; private set; }

        public EndianAttribute(Endianness endianness)
        {
            this.Endianness = endianness;
        }
    }
}
