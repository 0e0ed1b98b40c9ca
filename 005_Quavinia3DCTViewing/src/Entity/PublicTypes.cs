/*
 * Declares the shared enums and delegate signatures used across the 3D CT viewing code, grouped by
 * namespace for nerve, panoramic, region-of-interest, region and UI layer code. The delegates are
 * callback contracts: most hand results back through out or ref parameters, so a caller invokes
 * the delegate and reads the filled values instead of a return value. No logic lives here;
 * behavior depends entirely on whatever methods are attached to these delegates.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Quavinia._3DCT.Viewing.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Declarations;
using DICOMLib;


namespace Quavinia._3DCT.Viewing.Entity
{
    #region Main delegates definition

    /// <summary>
    /// Structures and enumerators
    /// </summary>
    /// 
    public enum ExtendedSelectionParams
    {
        /// <summary>
        /// None is 0 and the selection modes take 1, 2 and 3 in declaration order.
        /// </summary>
        None = 0,
        CrossSectionSelection,
        CrossSectionTMJLeftSelection,
        CrossSectionTMJRightSelection,
    }

    public delegate void MousePositionDelegate(
        SliceType vt, int x, int y, int value);

    /// <summary>
    /// The handler must assign frameData before returning, as C# requires for out parameters; with
    /// several handlers attached, the caller sees the array from the last one invoked.
    /// </summary>
    public delegate void RemoteCrossSectionFrameNeededDelegate(
        float[,] panoramicPoints, float[,] offsetCurvePoints1,
        float[,] offsetCurvePoints2, float thickness, int axFrameNumber,
        int height, double[] rotationMatrix, bool isOriginalRotMatrix,
        bool mip, out ushort[,] frameData);

    /// <summary>
    /// Takes the same inputs as RemoteCrossSectionFrameNeededDelegate without axFrameNumber and
    /// height.
    /// </summary>
    public delegate void RemotePanoramicFrameNeededDelegate(
        float[,] panoramicPoints, float[,] offsetCurvePoints1,
        float[,] offsetCurvePoints2, float thickness, double[] rotationMatrix,
        bool isOriginalRotMatrix, bool mip, out ushort[,] frameData);

    /// <summary>
    /// Shares its name with the parameterless SelectionDelegate in UI.Layers, so code importing
    /// both namespaces has to qualify which one it means.
    /// </summary>
    public delegate void SelectionDelegate(int index,
        FrameDescriptor desc, bool selected);
    #endregion
}

namespace Quavinia._3DCT.Viewing.Entity.Drawing
{
    /// <summary>
    /// Cursor position while mouse is moving.
    /// </summary>
    public enum CursorPosition
    {
        /// <summary>
        /// Default is 0 and None is 1, so the two are distinct values; later members count up to
        /// NoAction at 13.
        /// </summary>
        Default = 0,
        None, OverRegion,
        OverRegionPoint, RegionEditProgress, RegionMovingProgress,
        RegionPrepareToCreate, OverSelection,
        OverHorizontalHairline, OverVerticalHairline, WindowLevel, Rotation,
        BothHairlines, NoAction
    }
}

namespace Quavinia._3DCT.Viewing.Entity.NerveManagement
{
    /// <summary>
    /// The NCTManager delegates let nerve code pull study data on demand: each result comes back
    /// through out parameters that the handler must set.
    /// </summary>
    public delegate void NCTManagerCrossSectionPointsDelegate(
        SliceType view, string panoramicID, float crossSectionDistance,
        out float[,] crossSectionPoints);

    public delegate void NCTManagerCurrentAxialFrameNumberDelegate(
        out int frameNumber);

    /// <summary>
    /// Returns several results together; every out value, including pixelSize, has to be assigned
    /// on each normal return of the handler.
    /// </summary>
    public delegate void NCTManagerNervePointsAndRadiusDelegate(
        string nerveID, out float[,] pts, out bool[] plasticPointsDefinition, 
        out float[,] curveReducedPts, out float radius, out SizeF pixelSize);

    public delegate void NCTManagerPanoramicPointsDelegate(
        SliceType view, string panoramicID, out float[,] curveReducedPts);

    public delegate void NCTManagerPanoramicSettingsDelegate(
        SliceType view, string panoramicID, out Regions.PanoramicSettingsDescriptor panSettings);

    public delegate void NCTManagerPixelSizeDelegate(out SizeF pixelSize);

    /// <summary>
    /// Unlike the others, the out parameter comes first, before the dimension string.
    /// </summary>
    public delegate void NCTManagerStudyDimenstionsDelegate(
        out int numFrames, string dimension);
}

namespace Quavinia._3DCT.Viewing.Entity.ORView
{
    public delegate void OrPicRegionLayerDeleate(UI.Layers.RegionsLayer regLayer,
        Quavinia.Common.Logic.Entity.Drawing.Region reg);
    public delegate void OrPicRegionPointDelegate(UI.Layers.RegionsLayer regLayer,
        Quavinia.Common.Logic.Entity.Drawing.Region reg, Point pt);
}

namespace Quavinia._3DCT.Viewing.Entity.PanoramicManagement
{
    /// <summary>
    /// Mirrors RemoteCrossSectionFrameNeededDelegate but puts frameData first and adds loadResult,
    /// so the handler can report a LoadFrameStatus alongside the frame.
    /// </summary>
    public delegate void PanoramicFrameCSDelegate(
        out ushort[,] frameData, float[,] panoramicPoints,
        float[,] offsetCurvePoints1, float[,] offsetCurvePoints2, float thickness,
        int axFrameNumber, int height, double[] rotationMatrix, bool isOriginalRotMatrix,
        bool mip, out LoadFrameStatus loadResult);

    /// <summary>
    /// Same as PanoramicFrameCSDelegate without axFrameNumber and height.
    /// </summary>
    public delegate void PanoramicFrameDelegate(
        out ushort[,] frameData, float[,] panoramicPoints,
        float[,] offsetCurvePoints1, float[,] offsetCurvePoints2, float thickness, 
        double[] rotationMatrix, bool isOriginalRotMatrix, bool mip,
        out LoadFrameStatus loadResult);

}
namespace Quavinia._3DCT.Viewing.Entity.RegionOfInterest
{
    public enum Params3D
    {
        None,
        Window,
        Level
    }

    public delegate void ROIFeatureEnabledDelegate(
        out bool enabled);

    public delegate void ROIPixelSizeDelegate(
        out SizeF pixelSize);

    /// <summary>
    /// Members after None take implicit values in declaration order, so inserting one renumbers
    /// everything below it, and any code keeping these as integers would then read different keys.
    /// </summary>
    public enum RoiParams
    {
        None = 0,
        CurrentView,
        CurrentRegionID,
        MIP,
        ShowOverlay,
        ShowRuler,
        MPRAxialFrame,
        MPRSagittalFrame,
        MPRCoronalFrame,
        MPRAxialZoom,
        MPRAxialPanX,
        MPRAxialPanY,
        MPRCoronalZoom,
        MPRCoronalPanX,
        MPRCoronalPanY,
        MPRSagittalZoom,
        MPRSagittalPanX,
        MPRSagittalPanY,
        MPRWindow,
        MPRLevel,
        MPRRotationMatrix,
        MPRVerticalSplit,
        MPRHorizontalSplit,
        CurrentFilter,
        MPRMIP,
        MPRAxSliceThickness,
        MPRCorSliceThickness,
        MPRSagSliceThickness,
        AxialWindow,
        AxialLevel,
        AxialPitch,
        AxialST,
        AxialColumns,
        AxialMIP,
        CoronalWindow,
        CoronalLevel,
        CoronalPitch,
        CoronalST,
        CoronalColumns,
        CoronalMIP,
        SagittalWindow,
        SagittalLevel,
        SagittalPitch,
        SagittalST,
        SagittalColumns,
        SagittalMIP,
        SelectedWindow,
        SelectedLevel,
        SelectedColumns,
        PanoramicPanX,
        PanoramicPanY,
        PanoramicZoom,
        PanoramicVerticalSplit,
        PanoramicHorizontalSplit,
        PanoramicAxialPanX,
        PanoramicAxialPanY,
        PanoramicAxialZoom,
        TMJLeftPanX,
        TMJLeftPanY,
        TMJLeftZoom,
        TMJLeftVerticalSplit,
        TMJRightPanX,
        TMJRightPanY,
        TMJRightZoom,
        TMJRightVerticalSplit,
        TMJHorizontalSplit,
        TMJAxialPanX,
        TMJAxialPanY,
        TMJAxialZoom,
        FrameViewFrame, FrameViewPanX,
        FrameViewPanY, FrameViewZoom,
        FrameViewWindow, FrameViewLevel,
        RawFrameColumns, RawFrameWindow, RawFrameLevel,
        AxialPicDescs, AxialAllPicsDesc, AxialCurrentFrame,
        CoronalPicDescs, CoronalAllPicsDesc, CoronalCurrentFrame,
        SagittalPicDescs, SagittalAllPicsDesc, SagittalCurrentFrame
    }
}

namespace Quavinia._3DCT.Viewing.Entity.Regions
{
    public enum AngleUnit
    {
        Degrees = 0,
        Radians,
        Grads
    }

    public delegate void PanoramicRegionCSDisplayDelegate(
        float CrossSectionCurrent);

    public delegate void PanoramicRegionViewStateDelegate(
        Quavinia.Common.Logic.Entity.Drawing.Region reg, out Quavinia.Common.Logic.Entity.Viewing.ViewState vs);

    /// <summary>
    /// Lets region code obtain the NCTDisplayData object that carries a nerve's mask bitmap for the
    /// given frame descriptor and color.
    /// </summary>
    public delegate void RegionNCTDisplayDataDelegate(string nerveID, 
        FrameDescriptor desc, Color foreColor,
        out NerveManagement.NCTDisplayData nctDisplayData);

    public delegate void RegionPanoramicSettingsDelegate(out List<PanoramicSettingsDescriptor>
        panoramicSettingsList);

    /// <summary>
    /// PictureData is passed by ref, so the handler may fill the caller's array or replace it with
    /// a new one.
    /// </summary>
    public delegate void RegionPictureDataDelegate(
        Quavinia.Common.Logic.Entity.Drawing.Region reg, ref ushort[,] PictureData);

    public delegate void RegionStudyTypeDelegate(out bool isReconstructed);

    public delegate void RegionsConvertPointTo3DDelegate(PointF pt, FrameDescriptor desc,
        out float[] pt3D);

    /// <summary>
    /// Left and Right are fixed at 0 and 1; None and All follow as 2 and 3.
    /// </summary>
    public enum TMJPoints
    {
        Left = 0,
        Right = 1,
        None,
        All
    }
}

namespace Quavinia._3DCT.Viewing.UI.Layers
{
    /// <summary>
    /// /Delegates
    /// </summary>
    public delegate void AngleDelegate(double changed, ref bool isValid);

    /// <summary>
    /// Both Pts and BBSize are ref, so the handler can swap the point array and update the size the
    /// caller reads back.
    /// </summary>
    public delegate void BBInfoDelegate(ref COORD_SINGLE[] Pts, ref int BBSize, int FrameNumber);

    /// <summary>
    /// The handler works on the caller's string through ref, so text passed in may come back
    /// extended or replaced.
    /// </summary>
    public delegate void InfoDelegate(ref string info);

    public delegate void RegionsDelegate(List<Quavinia.Common.Logic.Entity.Drawing.Region> regionsList);

    /// <summary>
    /// Asks a handler whether something is selected; the answer arrives in sel.
    /// </summary>
    public delegate void SelectedDelegate(out bool sel);

    /// <summary>
    /// Selection marks can be Horizontal or Vertical.
    /// </summary>
    public enum SelectionMark
    {
        Horizontal, Vertical
    }

    /// <summary>
    /// Type of callback delegate that is used for selection.
    /// </summary>
    public delegate void SelectionDelegate();
}

namespace Quavinia._3DCT.Viewing.UI.Panels
{
    /// <summary>
    /// These two take a single value and return nothing, pushing an edited float or int to
    /// listeners.
    /// </summary>
    public delegate void CSEditFloatValue(float value);

    public delegate void CSEditIntValue(int value);

    /// <summary>
    /// Tool Toolbar delegate type.
    /// </summary>
    public delegate void ToolDelegate(Quavinia.Common.Logic.Entity.Viewing.Tool tool);

    /// <summary>
    /// View Toolbar delegate type.
    /// </summary>
    public delegate void ViewDelegate(Quavinia.Common.Logic.Entity.Viewing.ViewType view);
}
