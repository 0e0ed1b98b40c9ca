// Stand-in for the reslicing routines of the suite's native image library (not in the repository):
// axial/coronal/sagittal slices and slabs, oblique slices, curved (panoramic) reformats and Transpose,
// written in managed code over the volume that the study managers hand in as an array of pointers
// to pinned ushort slices.
using System;

namespace Quavinia.Common.Declarations
{
    public static partial class QuaviniaDeclarations
    {
        public static int LoadFrame3PtrArr(IntPtr header, ushort headersize, ushort rows, ushort cols, IntPtr data,
            ushort z, ushort numBuffers, int overlap, int method, float attn)
        { throw new NotImplementedException(); }

        public static int LoadSlice4(IntPtr header, ushort headersize, ushort rows, ushort cols, float framestep,
            IntPtr data, ushort dateRows, ushort dateCols, float startSlice, IntPtr rotation, ushort numBuffers,
            ushort bufferSize, int viewMatrix, int overlap, int method, float attn)
        { throw new NotImplementedException(); }

        public static int LoadPanoramic3PtrArr(IntPtr header, ushort sizeX, ushort sizeY, ushort height, IntPtr curve1,
            IntPtr curve2, int numPoints, int overlap, IntPtr data, int method, float attn)
        { throw new NotImplementedException(); }

        public static int LoadPanoramicSlice4(IntPtr header, ushort sizeX, ushort sizeY, ushort sizeZ, IntPtr curve1,
            IntPtr curve2, int numPoints, int overlap, IntPtr data, IntPtr rotation, int numBuffers, ushort height,
            ushort topMargin, float voxelRatio, int method, float attn)
        { throw new NotImplementedException(); }

        public static void Transpose(IntPtr src, ushort dimX, ushort dimY, ref ushort dst)
        { throw new NotImplementedException(); }

        public static void Transpose(IntPtr src, ushort dimX, ushort dimY, IntPtr dst)
        { throw new NotImplementedException(); }
    }
}
