/*
 * Declares the enums, a marks struct and the delegate types that the viewing controls use for
 * their events. Many of the delegates carry out or ref parameters so that a handler can answer the
 * raiser. The handler must set an out parameter before it returns. A ref parameter arrives with
 * the raiser's value and may be replaced, as BBLayer's point list and size are.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Quavinia._3DCT.Viewing.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Declarations;
using DICOMLib;

namespace Quavinia._3DCT.Viewing.UI.Views
{
    /// <summary>
    /// Determines hairline label.
    /// </summary>
    public enum HairlineType
    {
        /// <summary>
        /// Starts at 0, so Coronal is 1 and Sagittal is 2.
        /// </summary>
        Axial = 0,
        Coronal,
        Sagittal
    }

    /// <summary>
    /// Enumeration of possible loading states.
    /// </summary>
    public enum LoadingState
    {
        /// <summary>
        /// Values count up from 0 in this order, from Downsampling at 1 through Displayed at 5.
        /// </summary>
        None = 0,
        Downsampling,
        StoppingDownsampling,
        DownsamplingStopped,
        Displaying,
        Displayed
    }

    /// <summary>
    /// Enumeration of possible OR data sets.
    /// </summary>
    public enum ORDataSet
    {
        Default = 0,
        Selection,
        All
    }

    /// <summary>
    /// Possible stop state while downsampling.
    /// </summary>
    public enum StopState
    {
        Downsampling = 0,
        Displaying,
        CancelingDataset
    }


    /// <summary>
    /// Delegates
    /// </summary>
    public delegate void CheckSelectedDelegate(PictureView sender,
        FrameDescriptor desc, out bool selected);

    /// <summary>
    /// The handler reports through enabled; with several handlers attached, the multicast call
    /// leaves the value set by the last handler.
    /// </summary>
    public delegate void FeatureEnabledDelegate(out bool enabled);

    public delegate void HairlineDelegate(HairlineType type, float value);

    /// <summary>
    /// isSelected arrives with the raiser's value, so a handler that makes no decision can leave it
    /// unchanged.
    /// </summary>
    public delegate void IsSelectedORDelegate(ORView sender,
        int ordinalNumber, ref bool isSelected);

    public delegate void MouseMoveDelegate(int button, int x, int y);

    /// <summary>
    /// Shaped like the call BBLayer makes on NeedBBInfo: Pts is replaced with the points and BBSize
    /// with the ellipse size in voxels, both for FrameNumber.
    /// </summary>
    public delegate void NeedBBInfoDelegate(ref COORD_SINGLE[] Pts, ref int BBSize, int FrameNumber);

    public delegate void PanoramicPictureDelegate(
        FrameDescriptor desc, Quavinia.Common.Logic.Entity.Viewing.ViewState vs,
        out Quavinia.Common.Logic.Entity.Drawing.Picture picture);

    public delegate void Pic3DDelegate(string id, out Bitmap bmp);

    public delegate void Pic3DSaveDelegate(string id, Bitmap bmp);

    public delegate void PicViewDelegate(PictureView sender);

    public delegate void PicViewFrameDescDelegate(PictureView sender,
        FrameDescriptor desc);

    public delegate void PicViewFrameDescOutBoolDelegate(PictureView sender,
        FrameDescriptor desc, out bool isSelected);

    public delegate void PictureViewFrameDelegate(PictureView sender,
        int frameNumber, SliceType vt, Quavinia.Common.Logic.Entity.Viewing.ViewState vs);

    public delegate void PictureViewStateDelegate(FrameDescriptor desc,
        Quavinia.Common.Logic.Entity.Drawing.Picture pic);

    public delegate void PresetDelegate(Quavinia._3DCT.Viewing.Entity._3D.Preset3D pr);

    /// <summary>
    /// Structure used for Marks.
    /// </summary>
    public struct RectID
    {
        /// <summary>
        /// Being a struct, each copy of an entry holds its own rec and id, so changing one copy
        /// does not change the others.
        /// </summary>
        public RectangleF rec;
        public int id;
    }

    public delegate void Sel3DDelegate(Quavinia._3DCT.Viewing.Entity._3D.Selection3DState state,
        bool selected);

    public delegate void SelectionDelegate(PictureView sender,
        Quavinia.Common.Logic.Entity.Drawing.FrameDescriptor frameDesc);

    /// <summary>
    /// marksList is passed by ref, so a handler may swap in another list rather than only fill the
    /// one it receives.
    /// </summary>
    public delegate void SelectionMarksViewDelegate(ref List<int> marksList,
        SliceType marksView);

    public delegate void ShapeRegDelegate(
        Quavinia._3DCT.Viewing.Entity.Regions.ShapeRegion reg);

    public delegate void SliceThicknessChangedDelegate(object sender, float val);

    public delegate void SliceThicknessChangedDelegate2(SliceType st, float val);

    public delegate void SliceThicknessDelegate(float sliceThickness);

    public delegate void SwitchOrSelectionDelegate(ORView sender,
        int ordinalNumber);

    public delegate void ThreeFloatDelegate(float x, float y, float z);

    public delegate void ViewAngleDelegate(PictureView sender,
        double deltaAngle, ref bool isValid);

    public delegate void ViewFrameDelegate(
        SliceType viewType, int frameNumber);

    /// <summary>
    /// vs may be changed in place by the handler; handled is an out value that every handler must
    /// set.
    /// </summary>
    public delegate void ViewStateDelegate(
        Quavinia.Common.Logic.Entity.Viewing.ViewType vt,
        ref Quavinia.Common.Logic.Entity.Viewing.ViewState vs, out bool handled);

    public delegate void ViewTypeWLDelegate(
        Quavinia.Common.Logic.Entity.Viewing.ViewType vt,
        out int window, out int level);

    /// <summary>
    /// Adds a handled flag to the window and level answer of ViewTypeWLDelegate.
    /// </summary>
    public delegate void ViewTypeWLDelegateConfirmation(
        Quavinia.Common.Logic.Entity.Viewing.ViewType vt,
        out int window, out int level, out bool handled);
}
