/*
 * Converts between byte arrays and structs through unmanaged marshalling and applies per-field
 * byte-order swaps declared with EndianAttribute. BytesToStruct reorders a copy of the input, then
 * marshals it into T. StructToBytes marshals T into a new array, then reorders that array. Both
 * directions therefore apply the same field swaps on the byte side of the marshalling step.
 */
using ALTALIX.Diver.IO;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace ALTALIX.Diver.Utilities
{
    public class SerializeHelper
    {
        /// <summary>
        /// rawData must hold at least Marshal.SizeOf(T) bytes, and bytes beyond that are ignored;
        /// working on a copy keeps the caller's array from being reordered.
        /// </summary>
        public static T BytesToStruct<T>(byte[] rawData)
            where T : struct
        {
            T result = default(T);

            byte[] rawDataCopy = new byte[rawData.Length];
            rawData.CopyTo(rawDataCopy, 0);

            SerializeHelper.RespectEndianness(typeof(T), rawDataCopy);

            IntPtr buffer = IntPtr.Zero;

            try
            {
                int size = Marshal.SizeOf(typeof(T));
                // PtrToStructure reads from a pointer, hence the unmanaged buffer; the finally
                // block frees it even when marshalling throws.
                buffer = Marshal.AllocHGlobal(size);
                Marshal.Copy(rawDataCopy, 0, buffer, size);
                result = (T)Marshal.PtrToStructure(buffer, typeof(T));
            }
            catch
            {
                Marshal.GetLastWin32Error();
                throw;
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            return result;
        }

        public static byte[] StructToBytes<T>(T @struct)
            where T : struct
        {
            byte[] result = new byte[Marshal.SizeOf(@struct)];
            // Pinning stops the array from moving while StructureToPtr writes through its address;
            // fDeleteOld is false because a fresh array holds nothing to release.
            GCHandle handle = GCHandle.Alloc(result, GCHandleType.Pinned);
            try
            {
                IntPtr pointer = handle.AddrOfPinnedObject();
                Marshal.StructureToPtr(@struct, pointer, false);
            }
            finally
            {
                handle.Free();
            }

            SerializeHelper.RespectEndianness(typeof(T), result);
            return result;
        }

        /// <summary>
        /// Reverses in place the bytes of each field marked with EndianAttribute whose setting
        /// calls for it, found at Marshal.OffsetOf with the field type's marshalled size as width;
        /// e.g. a qualifying int at offset 4 has bytes 4 to 7 reversed. Unmarked fields stay as
        /// marshalled.
        /// </summary>
        private static void RespectEndianness(Type type, byte[] data)
        {
            var fields = from f in type.GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
                         where f.IsDefined(typeof(EndianAttribute), false)
                         select new { Field = f, Attribute = (EndianAttribute)f.GetCustomAttributes(typeof(EndianAttribute), false)[0], Offset = Marshal.OffsetOf(type, f.Name).ToInt32() };

            foreach (var field in fields.ToList())
            {
                if ((field.Attribute.Endianness == Endianness.SystemDefault && BitConverter.IsLittleEndian)
                    || (field.Attribute.Endianness == Endianness.LittleEndian && !BitConverter.IsLittleEndian))
                {
                    Array.Reverse(data, field.Offset, Marshal.SizeOf(field.Field.FieldType));
                }
            }
        }
    }
}
