/*
 * Memory helpers of the viewer: ReleaseMemory collects what a closed study left behind;
 * GetAvailableVirtualMemory answers the bytes the process may still take.
 */
using System;
using System.Diagnostics;

namespace Quavinia.Common.Data
{
    public static class MemoryManager
    {
        public static void ReleaseMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        public static long GetAvailableVirtualMemory()
        {
            long limit = Environment.Is64BitProcess ? 1L << 40 : int.MaxValue;
            return limit - Process.GetCurrentProcess().VirtualMemorySize64;
        }
    }
}
