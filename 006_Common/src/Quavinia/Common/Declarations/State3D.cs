/*
 * State of the 3-D view as the rendering engine exchanges it: slice positions, HU window/level,
 * pixel transfer scale and bias, the overlay flags (1 = shown) and the tilt of the volume (the MPR
 * rotation as angles in radians about x, y and z) and the face of the cube it is seen from (an index
 * into the cube's six orientation letters). cbCount is the structure's
 * byte count the engine expects.
 */
using System.Runtime.InteropServices;

namespace Quavinia.Common.Declarations
{
    [StructLayout(LayoutKind.Sequential)]
    public struct State3D
    {
        public int cbCount;
        public float SliceA;
        public float SliceC;
        public float SliceS;
        public int HUWindow;
        public int HULevel;
        public float PixelTransferScale;
        public float PixelTransferBias;
        public int bCube;
        public int bHidden;
        public int bLetters;
        public int bSlices;
        public float TiltX;
        public float TiltY;
        public float TiltZ;
        public int ViewFace;
    }
}
