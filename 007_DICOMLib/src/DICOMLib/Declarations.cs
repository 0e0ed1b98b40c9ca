using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DICOMLib
{
    internal sealed class Declarations
    {
        // Returns the number of milliseconds that have elapsed since
        // the system was started.
        [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public extern static int GetTickCount();

        // Copies a block of memory from src to dest
        [System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public extern static void CopyMem(ref byte dest, ref byte src, int size);
    }
}
