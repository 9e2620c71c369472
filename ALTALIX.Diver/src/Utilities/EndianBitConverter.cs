/*
 * Converts primitive values and strings to byte arrays and back with a chosen byte order, on top
 * of BitConverter and an Encoding. Each conversion first produces bytes in the machine's own order
 * through BitConverter or the Encoding. It then passes them through FixEndianness, which returns
 * them unchanged or as a reversed copy, depending on the instance's Endianness. Readers first copy
 * their value's width of bytes out of the source buffer, so no method reorders the caller's array
 * in place. Big and Little are shared ready-made instances, and every instance created here
 * encodes strings as ASCII.
 */
using System;
using System.Linq;
using System.Text;

namespace ALTALIX.Diver.Utilities
{
    public class EndianBitConverter
    {
        /// <summary>
        /// Shared converters; Endianness and Encoding have private setters assigned only in the
        /// constructor, so a shared instance never changes.
        /// </summary>
        public static readonly EndianBitConverter Big = new EndianBitConverter(Endianness.BigEndian);
        public static readonly EndianBitConverter Little = new EndianBitConverter(Endianness.LittleEndian);

        public Endianness Endianness { get; private set; }

        /// <summary>
        /// The public constructor always passes ASCII, so characters outside ASCII don't survive a
        /// string round trip.
        /// </summary>
        public Encoding Encoding { get; private set; }

        private EndianBitConverter(Endianness endianess, Encoding encoding)
        {
            this.Endianness = endianess;
            this.Encoding = encoding;
        }

        public EndianBitConverter(Endianness endianess) : this(endianess, Encoding.ASCII) { }

        /// <summary>
        /// Never modifies data: it returns the same array when no reversal applies, otherwise a new
        /// reversed array, e.g. 01 02 03 04 becomes 04 03 02 01.
        /// </summary>
        private byte[] FixEndianness(byte[] data)
        {
            if ((this.Endianness == Endianness.SystemDefault && BitConverter.IsLittleEndian)
                || (this.Endianness == Endianness.LittleEndian && !BitConverter.IsLittleEndian))
            {
                return data.Reverse().ToArray();
            }
            else
            {
                return data;
            }
        }

        /// <summary>
        /// Reorders a raw byte array as one block; when no reversal applies the caller gets its own
        /// array back, not a copy.
        /// </summary>
        public byte[] GetBytes(byte[] value)
        {
            return this.FixEndianness(value);
        }

        public byte[] GetBytes(bool value)
        {
            return this.FixEndianness(BitConverter.GetBytes(value));
        }

        public byte[] GetBytes(char value)
        {
            return this.FixEndianness(BitConverter.GetBytes(value));
        }

        public byte[] GetBytes(double value)
        {
            return this.FixEndianness(BitConverter.GetBytes(value));
        }

        public byte[] GetBytes(float value)
        {
            return this.FixEndianness(BitConverter.GetBytes(value));
        }

        public byte[] GetBytes(int value)
        {
            return this.FixEndianness(BitConverter.GetBytes(value));
        }

        public byte[] GetBytes(long value)
        {
            return this.FixEndianness(BitConverter.GetBytes(value));
        }

        public byte[] GetBytes(short value)
        {
            return this.FixEndianness(BitConverter.GetBytes(value));
        }

        public byte[] GetBytes(uint value)
        {
            return this.FixEndianness(BitConverter.GetBytes(value));
        }

        public byte[] GetBytes(ulong value)
        {
            return this.FixEndianness(BitConverter.GetBytes(value));
        }

        public byte[] GetBytes(ushort value)
        {
            return this.FixEndianness(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// The encoded string is reversed as a whole, so a reversed result holds the characters in
        /// backward order, e.g. "AB" gives the bytes of "BA".
        /// </summary>
        public byte[] GetBytes(string value)
        {
            return this.FixEndianness(this.Encoding.GetBytes(value));
        }

        /// <summary>
        /// Each To* reader copies exactly its type's width (1, 2, 4 or 8 bytes) from startIndex;
        /// Buffer.BlockCopy throws if value is shorter than startIndex plus that width.
        /// </summary>
        public bool ToBoolean(byte[] value, int startIndex)
        {
            byte[] data = new byte[1];
            Buffer.BlockCopy(value, startIndex, data, 0, data.Length);
            return BitConverter.ToBoolean(this.FixEndianness(data), 0);
        }

        public double ToDouble(byte[] value, int startIndex)
        {
            byte[] data = new byte[8];
            Buffer.BlockCopy(value, startIndex, data, 0, data.Length);
            return BitConverter.ToDouble(this.FixEndianness(data), 0);
        }

        public short ToInt16(byte[] value, int startIndex)
        {
            byte[] data = new byte[2];
            Buffer.BlockCopy(value, startIndex, data, 0, data.Length);
            return BitConverter.ToInt16(this.FixEndianness(data), 0);
        }

        public int ToInt32(byte[] value, int startIndex)
        {
            byte[] data = new byte[4];
            Buffer.BlockCopy(value, startIndex, data, 0, data.Length);
            return BitConverter.ToInt32(this.FixEndianness(data), 0);
        }

        public long ToInt64(byte[] value, int startIndex)
        {
            byte[] data = new byte[8];
            Buffer.BlockCopy(value, startIndex, data, 0, data.Length);
            return BitConverter.ToInt64(this.FixEndianness(data), 0);
        }

        public float ToSingle(byte[] value, int startIndex)
        {
            byte[] data = new byte[4];
            Buffer.BlockCopy(value, startIndex, data, 0, data.Length);
            return BitConverter.ToSingle(this.FixEndianness(data), 0);
        }

        public ushort ToUInt16(byte[] value, int startIndex)
        {
            byte[] data = new byte[2];
            Buffer.BlockCopy(value, startIndex, data, 0, data.Length);
            return BitConverter.ToUInt16(this.FixEndianness(data), 0);
        }

        public uint ToUInt32(byte[] value, int startIndex)
        {
            byte[] data = new byte[4];
            Buffer.BlockCopy(value, startIndex, data, 0, data.Length);
            return BitConverter.ToUInt32(this.FixEndianness(data), 0);
        }

        public ulong ToUInt64(byte[] value, int startIndex)
        {
            byte[] data = new byte[8];
            Buffer.BlockCopy(value, startIndex, data, 0, data.Length);
            return BitConverter.ToUInt64(this.FixEndianness(data), 0);
        }

        /// <summary>
        /// size counts bytes, which with ASCII equals characters; the slice is reordered before
        /// decoding, mirroring GetBytes(string).
        /// </summary>
        public string ToString(byte[] value, int startIndex, int size)
        {
            byte[] data = new byte[size];
            Buffer.BlockCopy(value, startIndex, data, 0, data.Length);
            return this.Encoding.GetString(this.FixEndianness(data));
        }
    }
}
