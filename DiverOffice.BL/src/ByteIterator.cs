using System;
using System.Linq;

namespace DiverOffice.BL
{
    /// <summary>Provides optimized access to a byte[]</summary>
    public class ByteIterator
    {
        /// <summary>Reads the next item in the stream</summary>
        public byte ReadByte()
        {
            if (curIB >= _aBytes.Length)
                throw new IndexOutOfRangeException(AppStrings.msgReadBeyondPayload);
            return _aBytes[curIB++];
        }

        /// <summary>Read the next 2 items in the stream</summary>
        public ushort ReadShort()
        {
            if (curIB + 2 > _aBytes.Length)
                throw new IndexOutOfRangeException(AppStrings.msgReadBeyondPayload);
            return (ushort)(_aBytes[curIB++] | (_aBytes[curIB++] << 8));
        }

        /// <summary>Read the next 4 items in the stream</summary>
        public uint ReadInt()
        {
            if (curIB + 4 > _aBytes.Length)
                throw new IndexOutOfRangeException(AppStrings.msgReadBeyondPayload);
            return (uint)(_aBytes[curIB++] | (_aBytes[curIB++] << 8) | (_aBytes[curIB++] << 16) | (_aBytes[curIB++] << 24));
        }

        /// <summary>Read limit are in the stream specified by length</summary>
        public byte[] GetBufferReference(int length)
        {
            if (curIB + length > _aBytes.Length)
                throw new IndexOutOfRangeException(AppStrings.msgReadBeyondPayload);
            byte[] result = _aBytes.Skip(curIB).Take(length).ToArray();
            curIB += length;
            return result;
        }

        /// <summary>Constructor, initialize the class with a byte[] and the starting position in the byte[] to read</summary>
        public ByteIterator(byte[] aBytes, int startIndex)
        {
            curIB = startIndex;
            _aBytes = aBytes;
        }

        /// <summary>Constructor</summary>
        public ByteIterator(byte[] aBytes)
            : this(aBytes, 0)
        {
        }
        // #### Private

        /// <summary>Current byte index to read from aBytes byte[]</summary>
        int curIB;

        /// <summary>Buffer to read from</summary>
        byte[] _aBytes;
    }

    

}
