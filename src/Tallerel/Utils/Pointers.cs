using System;
using System.Runtime.InteropServices;

namespace Tallerel.Utils
{
    /// <summary>
    /// Copies structures to and from unmanaged memory.
    /// </summary>
    public static class Pointers
    {
        /// <summary>
        /// Copies the value into newly allocated global memory; the caller frees it with
        /// <see cref="Marshal.FreeHGlobal"/>.
        /// </summary>
        public static IntPtr ToIntPtr<T>(T value)
        {
            var pointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
            Marshal.StructureToPtr(value, pointer, false);
            return pointer;
        }

        /// <summary>
        /// Reads a <typeparamref name="T"/> from the memory at <paramref name="pointer"/>; with
        /// <paramref name="free"/> the memory, which must come from
        /// <see cref="Marshal.AllocHGlobal(int)"/>, is freed afterwards.
        /// </summary>
        public static T FromIntPtr<T>(IntPtr pointer, bool free)
        {
            var value = (T)Marshal.PtrToStructure(pointer, typeof(T));
            if (free)
            {
                Marshal.FreeHGlobal(pointer);
            }
            return value;
        }
    }
}
