/*
 * A point of two single-precision coordinates, laid out as the native routines pass it.
 */
using System.Runtime.InteropServices;

namespace Quavinia.Common.Declarations
{
    [StructLayout(LayoutKind.Sequential)]
    public struct COORD_SINGLE
    {
        public float x;
        public float y;
    }
}
