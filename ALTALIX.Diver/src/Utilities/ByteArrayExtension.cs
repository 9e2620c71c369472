/*
 * Byte-array helpers: IndexOf gives the first position of a byte (or -1), and DataEquals compares
 * two arrays byte by byte.
 */
using System;
using System.Collections.Generic;

namespace ALTALIX.Diver.Utilities
{
    public static class ByteArrayExtension
    {
        public static int IndexOf(this byte[] lhs, byte toFind)
        {
            return new List<byte>(lhs).IndexOf(toFind);
        }

        /// <summary>
        /// Arrays of different length are unequal without any scan; otherwise the first differing
        /// byte ends the loop.
        /// </summary>
        public static bool DataEquals(this byte[] lhs, byte[] rhs)
        {
            if (lhs.Length != rhs.Length)
            {
                return false;
            }

            for (int i = 0; i < lhs.Length; i++)
            {
                if (lhs[i] != rhs[i])
                {
                    return false;
                }
            }

            return true;
        }

    }
}
