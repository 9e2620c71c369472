/*
 * Copies length elements from index into a new array; Array.Copy throws on out-of-range bounds.
 */
using System;

namespace DiverOffice.BL
{
    public static class Extensions
    {
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }
}
