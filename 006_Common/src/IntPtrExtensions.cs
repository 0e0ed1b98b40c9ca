/*
 * Pointer arithmetic for walking unmanaged arrays of structures, using Marshal.SizeOf as the
 * element stride.
 */
using System;
using System.Runtime.InteropServices;

public static class IntPtrExtensions
{

    public static IntPtr Increment(this IntPtr ptr, Int32 cbSize)
    {
        return new IntPtr(ptr.ToInt64() + (long)cbSize);
    }

    public static IntPtr Increment<T>(this IntPtr ptr)
    {
        return Increment(ptr, (Int32)Marshal.SizeOf(typeof(T)));
    }


    /// <summary>
    /// Copies out the structure at ptr plus index times its marshalled size; with a 12-byte
    /// structure, index 3 is read at offset 36.
    /// </summary>
    public static T ElementAt<T>(this IntPtr ptr, Int32 index)
    {
        Int32 cbSize = Marshal.SizeOf(typeof(T)) * index;
        IntPtr offsetPtr = IntPtrExtensions.Increment(ptr, cbSize);
        return (T)Marshal.PtrToStructure(offsetPtr, typeof(T));
    }

}
