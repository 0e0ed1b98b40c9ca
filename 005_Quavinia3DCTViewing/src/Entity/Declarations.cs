/*
 * Declares callback signatures only. Each hands its result back through out or ref parameters
 * instead of a return value. The caller supplies descriptors, view states or geometry, and gets
 * back view states, pictures, frame descriptor lists, info strings or grids of unsigned 16-bit
 * pixel values.
 */
using System.Collections.Generic;
using DICOMLib;
using Quavinia.Common.Logic.Entity;
using Quavinia.Common.Logic.Entity.Viewing;
using Quavinia.Common.Logic.Entity.Drawing;

namespace Quavinia._3DCT.Viewing.Entity
{
    public class Declarations
    {
        public delegate void SelectedPicFrameDescAndViewStateNeeded(int ordinalNumber, out FrameDescriptor desc, out ViewState vs);
        public delegate void VTypeViewStateNeededDelegate(ViewType vt, ref ViewState vs);
        public delegate void CSViewStateDelegate(CSViewState csViewDesc);
        public delegate void ViewStateNeededDelegate(FrameDescriptor desc, out ViewState vs);
        public delegate void PictureNeededDelegate(FrameDescriptor desc, ViewState vs, out Picture pictrue);
        /// <summary>
        /// Rows and columns are passed by ref, so the target starts from the caller's current
        /// counts and may leave them as they are.
        /// </summary>
        public delegate void CSRowsAndColumnsNumNeededDelegate(FrameDescriptor desc, ref int rows, ref int cols);
        public delegate void FrameDescriptorListNeededDelegate(out List<FrameDescriptor> selectedImages);
        public delegate void FrameDescriptorListByFrameDescriptorNeededDelegate(FrameDescriptor desc, out List<FrameDescriptor> selectedImages);        
        public delegate void PictureInfoStringByFrameDescriptorNeededDelegate(FrameDescriptor desc, out string[] pictureInfo);
        public delegate void RemoteFrameNeededDelegate(FrameDescriptor desc, ViewState vs, double[] rotationMatrix, out ushort[,] frameData);
        
        /// <summary>
        /// The panoramic variants take a curve and two offset curves as float matrices, a slab
        /// thickness, a rotation matrix flagged as original or not, and a mip flag.
        /// </summary>
        public delegate void RemotePanoramicFrameNeededDelegate(float[,] panoramicPoints, float[,] offsetCurvePoints1,
            float[,] offsetCurvePoints2, float thickness, double[] rotationMatrix, bool isOriginalRotMatrix, bool mip,
            out ushort[,] frameData);

        public delegate void RemoteCrossSectionFrameNeededDelegate(float[,] panoramicPoints, float[,] offsetCurvePoints1,
            float[,] offsetCurvePoints2, float thickness, int axFrameNumber, int height, double[] rotationMatrix, bool isOriginalRotMatrix, bool mip, 
            out ushort[,] frameData);
    }
}
