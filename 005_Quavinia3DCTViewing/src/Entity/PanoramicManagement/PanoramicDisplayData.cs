/*
 * A request for one panoramic or cross-section image of a curve (frame, MIP, rotation, slab,
 * cross-section size) and, once built, its pixels; PanoramicManager caches these.
 */
using Quavinia.Common.Logic.Entity.Drawing;

namespace Quavinia._3DCT.Viewing.Entity.PanoramicManagement
{
    public class PanoramicDisplayData
    {
        public FrameDescriptor Desc;
        public bool Mip;
        public bool IsOriginalRotationMatrix;
        public double[] RotationMatrix;
        public int CentralFrameNumber;
        public float CrossSectionWidth;
        public float CrossSectionHeight;
        public int AxialFrameNumber;
        public int SliceThicknessStep;
        public ushort[,] PanoramicData;
    }
}
