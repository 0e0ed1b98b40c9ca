/*
 * Stand-in for kernel32's RtlMoveMemory, declared by the code as WindowsDeclarations.CopyMem:
 * copies a block of memory (overlapping blocks allowed) in managed code.
 */
using System;

namespace Quavinia.Common.Declarations
{
    public static partial class WindowsDeclarations
    {
        public static unsafe void CopyMem(IntPtr dest, IntPtr src, int size)
        {
            Buffer.MemoryCopy((void*)src, (void*)dest, size, size);
        }

        public static unsafe void CopyMem(ref float dest, ref byte src, int size)
        {
            fixed (float* d = &dest)
            fixed (byte* s = &src)
                Buffer.MemoryCopy(s, d, size, size);
        }

        public static unsafe void CopyMem(ref float dest, ref float src, int size)
        {
            fixed (float* d = &dest)
            fixed (float* s = &src)
                Buffer.MemoryCopy(s, d, size, size);
        }
    }
}
