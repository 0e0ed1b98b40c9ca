/*
 * Builds per-view overlays of a nerve's path through CT slices, caches them, and maps 2D view
 * points back to volume coordinates. The class holds no study data of its own: nerve points and
 * radius, the panoramic curve, cross-section lines, study dimensions, pixel size, panoramic
 * settings and the current axial frame are all pulled from the host by raising events. Handlers
 * should therefore be attached before any call, because a missing handler leaves outputs at their
 * defaults and most builders then stop early. GetNerveDisplay returns a cached NCTDisplayData that
 * matches all of its keys, or builds one through a per-view builder. Each builder turns nerve
 * points into 2D points and fills a byte mask through native routines on pinned arrays.
 * HandleNerveRegionChange and HandlePanoramicRegionChange drop cached entries so that the next
 * request rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

using Quavinia._3DCT.Viewing.Entity.Regions;
using Quavinia.Common.Declarations;
using Quavinia.Common.Logic.Entity.Drawing;
using DICOMLib;

namespace Quavinia._3DCT.Viewing.Entity.NerveManagement
{
    #region Custom Delegates

    /// <summary>
    /// Callback shape that returns one dimension through an out parameter and takes no axis
    /// argument.
    /// </summary>
    public delegate void NCTManagerDimensionDelegate(out int dimension);

    #endregion

    /// <summary>
    /// Owns the overlay cache and the per-view geometry. It is not synchronised, so the cache list
    /// must be used from one thread at a time.
    /// </summary>
    public class NCTManager
    {
        /// <summary>
        /// Multiplies every mask width and height computed below. At 1.0, a mask has one cell per
        /// panoramic sample, cross-section sample, frame or voxel.
        /// </summary>
        private const float IntersectAreaScale = 1.0f;

        #region Members

        /// <summary>
        /// The builders read columns 0, 1 and 2 of each nerve row as x, y and z. A null
        /// control-point or interpolated array makes a builder return without a mask.
        /// </summary>
        public event NCTManagerNervePointsAndRadiusDelegate NervePointsNeeded;
        /// <summary>
        /// Each row of the returned array is an (x, y) sample along the curve, and the row index
        /// becomes the column in the panoramic image.
        /// </summary>
        public event NCTManagerPanoramicPointsDelegate PanoramicPointsNeeded;
        /// <summary>
        /// The string argument chooses the axis ("y" or "z" here). With no handler attached, the
        /// dimension stays 0.
        /// </summary>
        public event NCTManagerStudyDimenstionsDelegate StudyDimensionNeeded;
        /// <summary>
        /// Takes a distance along the panoramic curve, computed as frame number times pixel width,
        /// and returns (x, y) samples of that cross-section line. The first and last rows are used
        /// as the line's endpoints.
        /// </summary>
        public event NCTManagerCrossSectionPointsDelegate CrossSectionPointsNeeded;
        /// <summary>
        /// GetCrossSectionMargins treats a returned value of 0 as "no current frame" and gives up.
        /// </summary>
        public event NCTManagerCurrentAxialFrameNumberDelegate CurrentAxialFrameNumberNeeded;
        public event NCTManagerPixelSizeDelegate StudyPixelSizeNeeded;
        /// <summary>
        /// ConvertPointTo3D needs these settings for cross-section views; without them it returns
        /// the zero point.
        /// </summary>
        public event NCTManagerPanoramicSettingsDelegate PanoramicSettingsNeeded;

        /// <summary>
        /// Cache of built overlays. It is searched linearly with List.Find, so the first matching
        /// entry wins.
        /// </summary>
        private readonly List<NCTDisplayData> _nctList;
        #endregion

        #region Public Methods

        /// <summary>
        /// Converts coordinates from image to 3D using the two/three dimensional points 
        /// and input frame desciptor
        /// </summary>
        /// <param name="pt">Input point which can be converted to 3D point.Could have depth coordinate or not</param>
        /// <param name="desc">The point belongs to this frame</param>
        /// <param name="pt3D">The out 3D point</param>
        public void ConvertPointTo3D(PointF pt, FrameDescriptor desc, out Single[] pt3D)
        {
            // Allocated up front, so every early exit (no settings, no curve, unknown view) yields
            // the point (0, 0, 0).
            pt3D = new Single[3];

            // Each view fixes a different volume axis to the frame number and places the image X
            // and Y on the remaining axes.
            switch (desc.View)
            {
                // In an axial slice the frame number is the z position, and image X and Y pass
                // through unchanged.
                case SliceType.Axial:
                    pt3D[0] = pt.X;
                    pt3D[1] = pt.Y;
                    pt3D[2] = desc.FrameNumber;
                    break;
                // Here the frame number lands on the second axis and image Y becomes z.
                case SliceType.Sagittal:
                    pt3D[0] = pt.X;
                    pt3D[1] = desc.FrameNumber;
                    pt3D[2] = pt.Y;
                    break;
                case SliceType.Coronal:
                    // If no handler answers, dim stays 0 and the result is simply the negated
                    // image X.
                    int dim = 0;
                    if (StudyDimensionNeeded != null)
                        StudyDimensionNeeded(out dim, "y");

                    // The frame number is used as the first volume coordinate for this view.
                    pt3D[0] = desc.FrameNumber;
                    // The coronal view is mirrored along Y, so the image X is counted back from
                    // the study's Y dimension. For example, with dim 400, image X 150 maps to
                    // volume Y 250.
                    pt3D[1] = dim - pt.X;
                    pt3D[2] = pt.Y;
                    break;

                case SliceType.Panoramic:
                case SliceType.TMJLeft:
                case SliceType.TMJRight:
                case SliceType.Oblique:
                    // Image X indexes a sample on the curve; the sample gives volume x and y, and
                    // image Y is used directly as z.
                    float[,] panArea = null;
                    if (PanoramicPointsNeeded != null)
                        PanoramicPointsNeeded(desc.View, string.Empty, out panArea);
                    if (panArea != null)
                    {
                        // X is truncated, then clamped to the valid row range. With 300 samples, X
                        // = -3 reads row 0 and X = 512.7 reads row 299.
                        int ptIdx = (int)pt.X;
                        int maxIdx = panArea.GetUpperBound(0);
                        ptIdx = Math.Max(0, ptIdx);
                        ptIdx = Math.Min(ptIdx, maxIdx);
                        pt3D[0] = panArea[ptIdx, 0];
                        pt3D[1] = panArea[ptIdx, 1];
                        pt3D[2] = pt.Y;
                    }
                    break;

                case SliceType.CrossSectionTMJRight:
                case SliceType.CrossSectionTMJLeft:
                case SliceType.CrossSectionOblique:
                case SliceType.CrossSection:

                    // Cross-section views follow the same scheme, but they use the sample line for
                    // this frame and shift Y by the top of the frame window.
                    float[,] csArea = null;


                    PanoramicSettingsDescriptor panSettings = null;
                    if (PanoramicSettingsNeeded != null)
                        PanoramicSettingsNeeded(desc.View, string.Empty, out panSettings);

                    // Leaves pt3D at zeros when the host supplies no panoramic settings.
                    if (panSettings == null)
                        return;

                    SizeF csPixelSize;
                    int startFrameNumber;
                    int centralFrameNumber;
                    int diameter;
                    int numAxialFrames;

                    // The out values arrive in the callee's order: the second one, stored here as
                    // startFrameNumber, is the top margin of the z window. If the margins cannot
                    // be computed, it and csPixelSize may stay zero.
                    bool ok = GetCrossSectionMargins(panSettings.PanoramicStateDescriptor.csViewState.Height, 
                                out numAxialFrames, out startFrameNumber, out centralFrameNumber, out diameter, out csPixelSize);

                    // The cross-section position along the curve is the frame number scaled by the
                    // pixel width. For example, frame 40 with width 0.25 asks for distance 10.
                    if (CrossSectionPointsNeeded != null)
                        CrossSectionPointsNeeded(desc.View, string.Empty, desc.FrameNumber * csPixelSize.Width, out csArea);
                    if (csArea != null)
                    {
                        int ptIdx = (int)pt.X;
                        int maxIdx = csArea.GetUpperBound(0);
                        ptIdx = Math.Max(0, ptIdx);
                        ptIdx = Math.Min(ptIdx, maxIdx);
                        pt3D[0] = csArea[ptIdx, 0];
                        pt3D[1] = csArea[ptIdx, 1];
                        // Image rows start at the window's top frame. With top 75, image Y 12 maps
                        // to z 87.
                        pt3D[2] = pt.Y + startFrameNumber;
                    }
                    break;
                // Any other view yields the origin.
                default:
                    pt3D[0] = 0;
                    pt3D[1] = 0;
                    pt3D[2] = 0;
                    break;
            }

        }

        #endregion

        #region Constructor

        /// <summary>
        /// Starts with an empty cache. Events stay unset until the host subscribes.
        /// </summary>
        public NCTManager()
        {
            _nctList = new List<NCTDisplayData>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reacts to an event where a nerve region changes 
        /// </summary>
        /// <param name="nerveID">The nerve region ID</param>
        public void HandleNerveRegionChange(string nerveID)
        {
            // Find returns only the first match, so the search is repeated until no entry with
            // this nerve ID remains. Every panoramic, view and frame variant of the nerve is
            // dropped.
            NCTDisplayData nctDisplayData = GetListItemByNerveID(nerveID);
            while (nctDisplayData != null)
            {
                _nctList.Remove(nctDisplayData);
                nctDisplayData = GetListItemByNerveID(nerveID);
            }
        }

        /// <summary>
        /// Reacts to an event where a panoramic region changes 
        /// </summary>
        /// <param name="panoramicID">The panoramic region ID</param>
        public void HandlePanoramicRegionChange(string panoramicID)
        {
            // Same loop as above, keyed on the panoramic ID, so all nerves drawn on that curve are
            // rebuilt on the next request.
            NCTDisplayData nctDisplayData = GetListItemByPanoramicID(panoramicID);
            while (nctDisplayData != null)
            {
                _nctList.Remove(nctDisplayData);
                nctDisplayData = GetListItemByPanoramicID(panoramicID);
            }
        }

        /// <summary>
        /// Returns the first cached entry for the nerve, or null when the list is missing or empty
        /// or nothing matches.
        /// </summary>
        private NCTDisplayData GetListItemByNerveID(string nerveID)
        {
            if (_nctList == null)
                return null;
            if (_nctList.Count == 0)
                return null;
            return _nctList.Find(
                delegate(NCTDisplayData nctDisplayData)
                {
                    return nctDisplayData.NerveID == nerveID;
                });
        }

        /// <summary>
        /// Returns the first cached entry built against the given panoramic ID, or null when none
        /// is found.
        /// </summary>
        private NCTDisplayData GetListItemByPanoramicID(string panoramicID)
        {
            if (_nctList == null)
                return null;
            if (_nctList.Count == 0)
                return null;
            return _nctList.Find(
                delegate(NCTDisplayData nctDisplayData)
                {
                    return nctDisplayData.PanoramicID == panoramicID;
                });
        }

        /// <summary>
        /// A hit needs all seven keys to be equal. The widths and heights are compared as exact
        /// floats, so a tiny change in cross-section size builds a new entry. CentralFrameNumber is
        /// set only by the cross-section builder, not by the initializer in GetNerveDisplay.
        /// </summary>
        private NCTDisplayData GetNerveDisplayData(string nerveID, FrameDescriptor desc, string panoramicID,
                                                       int centralFrameNumber, float crossSectionWidth, float crossSectionHeight)
        {
            if (_nctList == null)
                return null;

            if (_nctList.Count == 0)
                return null;

            return _nctList.Find(
                delegate(NCTDisplayData nctDisplayData)
                {
                    return nctDisplayData.NerveID == nerveID &&
                    nctDisplayData.FrameDesc.View == desc.View &&
                    nctDisplayData.FrameDesc.FrameNumber == desc.FrameNumber &&
                    nctDisplayData.PanoramicID == panoramicID &&
                    nctDisplayData.CentralFrameNumber == centralFrameNumber &&
                    nctDisplayData.CrossSectionWidth == crossSectionWidth &&
                    nctDisplayData.CrossSectionHeight == crossSectionHeight;
                });
        }

        /// <summary>
        /// Returns the cached overlay for these keys, or builds one, caches it and returns it. The
        /// colour is not a key: a hit only recolours the existing object.
        /// </summary>
        public void GetNerveDisplay(string nerveID, FrameDescriptor desc, string panID, int centralSliceFN,
                                        float crossSectionWidth, float crossSectionHeight, Color foreColor, out NCTDisplayData nctData)
        {
            nctData = GetNerveDisplayData(nerveID, desc, panID, centralSliceFN, crossSectionWidth, crossSectionHeight);
            if (nctData != null)
            {
                // The cached instance is shared with earlier callers, so the new colour reaches
                // them too.
                if (nctData.ForeColor != foreColor)
                    nctData.ForeColor = foreColor;
                return;
            }
            // On a miss the entry starts with only its keys and colour. The view builder then
            // fills in points, mask, offset and bounds.
            nctData = new NCTDisplayData
            {
                NerveID = nerveID,
                PanoramicID = panID,
                FrameDesc = desc,
                CrossSectionWidth = crossSectionWidth,
                CrossSectionHeight = crossSectionHeight,
                ForeColor = foreColor,
            };

            // Builder results are ignored. A builder that returns false still leaves a partly
            // filled entry, which is cached below.
            switch (desc.View)
            {
                case SliceType.Axial:
                    GetNerveDisplayForAxialView(ref nctData);
                    break;
                // A coronal slice keeps one x and runs along y mirrored, as the builder named for
                // sagittal draws it; a sagittal slice keeps one y.
                case SliceType.Sagittal:
                    GetNerveDisplayForCoronalView(ref nctData);
                    break;
                case SliceType.Coronal:
                    GetNerveDisplayForSagittalView(ref nctData);
                    break;
                case SliceType.Panoramic:
                case SliceType.Oblique:
                case SliceType.TMJLeft:
                case SliceType.TMJRight:
                    GetNerveDisplayForPanoramicView(ref nctData);
                    break;
                case SliceType.CrossSectionTMJRight:
                case SliceType.CrossSectionTMJLeft:
                case SliceType.CrossSectionOblique:
                case SliceType.CrossSection:
                    GetNerveDisplayForCrossSectionView(ref nctData);
                    break;
                // These views, and any view not listed, get no builder, so their entry carries
                // only keys and colour.
                case SliceType._3D:
                    break;
                case SliceType.ThreeH:
                    break;
                case SliceType.Fusion:
                    break;
                case SliceType.Overlay:
                    break;
            }
            // Cached whether or not building succeeded, so a repeat call returns the same entry
            // until one of the region-change handlers removes it.
            _nctList.Add(nctData);
        }

        /// <summary>
        /// Fills one column of the panoramic mask: native code projects the nerve points onto the
        /// vertical line through one curve sample, then the bytes are copied into mask column
        /// index, row by row.
        /// </summary>
        private static int CallPointArrayProjectionOnVerticalLine(float[,] panoramicPoints, ref byte[,] nctMask, int index, int maskHeight, float step, float[,] nervePoints, float radius)
        {
            int numNervePoints = nervePoints.GetLength(0);

            // The sample row is index times step, truncated. With step 1.0, column n uses curve
            // sample n.
            Single[] axPt = new Single[2] { panoramicPoints[(int)(index * step), 0],
                                      panoramicPoints[(int)(index * step), 1] };
            Byte[] countT = new Byte[maskHeight];
            // Pinning stops the garbage collector from moving the arrays while native code holds
            // raw pointers to them. The handles are released only after the native call returns.
            GCHandle pinnedAxPt = GCHandle.Alloc(axPt, GCHandleType.Pinned);
            IntPtr ptrAxPt = Marshal.UnsafeAddrOfPinnedArrayElement(axPt, 0);

            GCHandle pinnedCountT = GCHandle.Alloc(countT, GCHandleType.Pinned);
            IntPtr ptrCountT = Marshal.UnsafeAddrOfPinnedArrayElement(countT, 0);

            GCHandle pinnedNervePoints = GCHandle.Alloc(nervePoints, GCHandleType.Pinned);
            IntPtr ptrNervePts = Marshal.UnsafeAddrOfPinnedArrayElement(nervePoints, 0);

            // The native routine receives the sample point, an output buffer of maskHeight bytes,
            // the step, the flattened nerve rows, the point count, the radius and the radius less
            // one.
            int retA = QuaviniaDeclarations.PointArrayProjectionOnVerticalLine(ptrAxPt, ptrCountT, maskHeight, step, ptrNervePts, numNervePoints,
                                                                             radius, radius - 1);

            // The mask is indexed [row, column], so each buffer entry becomes one row of the
            // chosen column.
            for (int ii = 0; ii < maskHeight; ii++)
                nctMask[ii, index] = countT[ii];

            pinnedAxPt.Free();
            pinnedCountT.Free();
            pinnedNervePoints.Free();
            return retA;
        }

        /// <summary>
        /// Finds the z window of a cross-section around the current axial frame, so that its height
        /// in frames matches crossSectionHeight. top is the first frame of the window and bottom is
        /// the number of frames left below it. Returns false when the current frame, pixel height
        /// or z count is 0.
        /// </summary>
        private bool GetCrossSectionMargins(float crossSectionHeight, out int centralFrameNumber, out int top,
                                            out int bottom, out int numAxialFrames, out SizeF pixelSize)
        {
            top = 0;
            bottom = 0;
            numAxialFrames = 0;
            centralFrameNumber = 0;
            pixelSize = new SizeF();

            // Every out value is zeroed first, so a false return leaves zeros. The current frame,
            // pixel size and z count are each queried once, in that order.
            if (CurrentAxialFrameNumberNeeded != null)
                CurrentAxialFrameNumberNeeded(out centralFrameNumber);

            if (centralFrameNumber == 0)
                return false;

            pixelSize = new SizeF(0.0f, 0.0f);
            if (StudyPixelSizeNeeded != null)
                StudyPixelSizeNeeded(out pixelSize);

            if (pixelSize.Height == 0.0f)
                return false;

            numAxialFrames = 0;
            if (StudyDimensionNeeded != null)
                StudyDimensionNeeded(out numAxialFrames, "z");

            if (numAxialFrames == 0)
                return false;

            // The window height in frames is rounded. For example, height 20 with pixel height 0.4
            // gives 50 frames and ir 25. Centred on frame 100 of 400, top is 75 and bottom is 275.
            int diameter = (int)(crossSectionHeight / pixelSize.Height + 0.5);
            int ir = diameter / 2;
            top = centralFrameNumber - ir;
            bottom = numAxialFrames - centralFrameNumber - (diameter - ir);
            // Near an edge the window slides inward and keeps its height. With centre 10, top
            // becomes 0 and bottom 350. With centre 390, bottom becomes 0 and top 350.
            if (top < 0)
            {
                top = 0;
                bottom = numAxialFrames - diameter;
            }
            else
                if (bottom < 0)
                {
                    bottom = 0;
                    top = numAxialFrames - diameter;
                }
            // A window taller than the study covers all of it. Only the local diameter is capped;
            // top and bottom both become 0.
            if (diameter > numAxialFrames)
            {
                diameter = numAxialFrames;
                top = 0;
                bottom = 0;
            }

            return true;
        }

        /// <summary>
        /// Builds the cross-section overlay. Nerve points close to the section line and inside its
        /// z window become (distance along line, frame offset) points, and native code renders the
        /// nerve tube's cut through the section plane into a mask.
        /// </summary>
        private bool GetNerveDisplayForCrossSectionView(ref NCTDisplayData nctData)
        {
            int numAxialFrames;
            nctData.NCTMask = null;
            nctData.NCTMaskOffset = new Point();
            nctData.NCTInterpolatedPoints = null;
            nctData.NCTTop = 0;
            nctData.NCTBottom = 0;
            nctData.CentralFrameNumber = 0;

            SliceType sType = nctData.FrameDesc.View;

            int centralFrameNumber;
            int top;
            int bottom;
            SizeF pixelSize;

            // The margins come from the host's current axial frame, which is stored on the entry
            // even when the call fails.
            bool ok = GetCrossSectionMargins(nctData.CrossSectionHeight, out centralFrameNumber, out top, out bottom, out numAxialFrames, out pixelSize);
            // Despite its name, this value is the frame index at the window's lower edge: top plus
            // the window's span, which is at least 1. With top 75 and bottom 275 of 400, it is
            // 125.
            int diameter = top + Math.Max(1, numAxialFrames - top - bottom);
            nctData.CentralFrameNumber = centralFrameNumber;

            if (!ok)
                return false;

            nctData.NCTTop = top;
            nctData.NCTBottom = diameter;

            float[,] nerveArea = null;
            float[,] interpolatedNervePoints = null;
            Single nerveRadius = 0;
            bool[] selectedHandles;
            // The pixel size returned by the nerve query replaces the one from the margins. It is
            // the size used below for the line distance and the radius.
            if (NervePointsNeeded != null)
                NervePointsNeeded(nctData.NerveID, out nerveArea, out selectedHandles, out interpolatedNervePoints, out nerveRadius, out pixelSize);
            float[,] csArea = null;
            if (CrossSectionPointsNeeded != null)
                CrossSectionPointsNeeded(sType, nctData.PanoramicID, nctData.FrameDesc.FrameNumber * pixelSize.Width, out csArea);

            // Both the nerve rows and the section samples are needed to place anything, so the
            // entry is left without points.
            if (nerveArea == null || csArea == null)
            {
                nctData.NCTPoints = null;
                return false;
            }
            int nerveNumPoints = 0;
            int nerveInterpolatedNumPoints = 0;
            int walla_csNumPts = 0;

            if (nerveArea != null)
                nerveNumPoints = nerveArea.GetLength(0);
            if (interpolatedNervePoints != null)
                nerveInterpolatedNumPoints = interpolatedNervePoints.GetLength(0);
            if (csArea != null)
                walla_csNumPts = csArea.GetLength(0);

            nctData.NCTPoints = new PointF[nerveNumPoints];
            // The section is treated as the straight segment from its first sample to its last; d
            // is that segment's length and (centerX, centerY) its midpoint.
            float x1 = csArea[0, 0], y1 = csArea[0, 1];
            float x2 = csArea[walla_csNumPts - 1, 0], y2 = csArea[walla_csNumPts - 1, 1];
            float centerX = (x1 + x2) / 2, centerY = (y1 + y2) / 2;
            double d = Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
            // A segment of zero length has no direction, so the points allocated above stay at (0,
            // 0) and no mask is built.
            if (d == 0)
                return false;
            for (int ii = 0; ii < nerveNumPoints; ii++)
            {
                float nX = nerveArea[ii, 0], nY = nerveArea[ii, 1], z = nerveArea[ii, 2];
                // Perpendicular distance from the nerve point to the section line: the absolute
                // cross product divided by the segment length.
                double dist = Math.Abs(((x2 - x1) * (y1 - nY) - (x1 - nX) * (y2 - y1))) / d;
                PointF projectedPoint = ProjectPointToLine(new PointF(x1, y1), new PointF(x2, y2), new PointF(nX, nY));
                float pX = projectedPoint.X;
                float pY = projectedPoint.Y;

                // i_dist measures how far the foot lies from the segment midpoint, and pdist how
                // far it lies from the first sample, which becomes the image X.
                double i_dist = Math.Sqrt((pX - centerX) * (pX - centerX) + (pY - centerY) * (pY - centerY));
                double pdist = Math.Sqrt((pX - x1) * (pX - x1) + (pY - y1) * (pY - y1));
                // A point is kept when it lies within half a voxel of the line, within the segment
                // plus half a voxel, and between top and the lower edge. For example, with a line
                // from (0,0) to (10,0), point (3, 0.4, 80) and top 75, it lands at (3, 5).
                if (dist <= 0.5 && i_dist <= d / 2.0 + 0.5 && (z - top >= 0) && diameter - z >= 0)
                {
                    nctData.NCTPoints[ii].X = (Single)(pdist);
                    nctData.NCTPoints[ii].Y = (z - top);
                }
                else
                {
                    // The -1000 pair marks a point that does not lie on this section, and the
                    // index still matches the nerve row.
                    nctData.NCTPoints[ii].X = -1000;
                    nctData.NCTPoints[ii].Y = -1000;
                }
            }
            // Interpolated points go through the same test and mapping, so both arrays share one
            // coordinate system.
            nctData.NCTInterpolatedPoints = new PointF[nerveInterpolatedNumPoints];
            for (int i = 0; i < nerveInterpolatedNumPoints; i++)
            {
                float nX = interpolatedNervePoints[i, 0], nY = interpolatedNervePoints[i, 1], z = interpolatedNervePoints[i, 2];
                double dist = Math.Abs(((x2 - x1) * (y1 - nY) - (x1 - nX) * (y2 - y1))) / d;
                PointF projectedPoint = ProjectPointToLine(new PointF(x1, y1), new PointF(x2, y2), new PointF(nX, nY));
                float pX = projectedPoint.X;
                float pY = projectedPoint.Y;

                double i_dist = Math.Sqrt((pX - centerX) * (pX - centerX) + (pY - centerY) * (pY - centerY));
                double pdist = Math.Sqrt((pX - x1) * (pX - x1) + (pY - y1) * (pY - y1));
                if (dist <= 0.5 && i_dist <= d / 2.0 + 0.5 && (z - top >= 0) && diameter - z >= 0)
                {
                    nctData.NCTInterpolatedPoints[i].X = (Single)(pdist);
                    nctData.NCTInterpolatedPoints[i].Y = (z - top);
                }
                else
                {
                    nctData.NCTInterpolatedPoints[i].X = -1000;
                    nctData.NCTInterpolatedPoints[i].Y = -1000;
                }
            }

            // Without samples or a z count there is nothing to render, but the points found so far
            // are kept and the call counts as success.
            if (walla_csNumPts <= 0 || numAxialFrames <= 0)
                return true;
            // One mask column per section sample and one row per frame of the window. With the
            // example window, the height is 125 - 75 = 50.
            Int32 ncWidth = (Int32)(walla_csNumPts * IntersectAreaScale);
            Int32 ncHeight = (Int32)((diameter - top) * IntersectAreaScale);

            nctData.NCTMaskOffset = new Point(0, 0);
            
            byte[,] nctMask = new byte[ncHeight, ncWidth];

            int numZFrames = 0;
            if (StudyDimensionNeeded != null)
                StudyDimensionNeeded(out numZFrames, "z");
            // NCTBottom is overwritten with the full z count of the study.
            nctData.NCTBottom = numZFrames;

            // The plane is centred at the segment midpoint and at the middle frame of the window.
            Single[] panVector = new Single[3];
            panVector[2] = (diameter + top) / 2f;
            panVector[0] = (x1 + x2) / 2;
            panVector[1] = (y1 + y2) / 2;

            Single[] axVector = new Single[3];

            // The plane's first axis is the unit vector along the section, and its second axis is
            // volume z.
            axVector[0] = (Single)((x2 - x1) / d);
            axVector[1] = (Single)((y2 - y1) / d);
            axVector[2] = 0;
            Single[] ayVector = new Single[3];

            ayVector[0] = 0;
            ayVector[1] = 0;
            ayVector[2] = 1;

            // The radius is divided by twice the pixel width. For example, 2.4 with width 0.3
            // gives 4 mask cells.
            Single radius = ((Single)(nerveRadius) / (Single)(2 * pixelSize.Width));
            int ret = CallTubeSectionEx(nerveNumPoints, nerveArea, panVector, axVector, ayVector, ref nctMask, ncWidth, ncHeight, radius);

            // Only oblique cross-sections are stored transposed, and the Transpose flag records
            // that for the renderer.
            if (sType == SliceType.CrossSectionOblique)
            {
                nctData.Transpose = true;
                nctData.NCTMask = TransposeMatrix(nctMask);
            }
            else
                nctData.NCTMask = nctMask;
            nctMask = null;
            nerveArea = null;

            // Success follows the native tube routine's return value: non-zero counts as success.
            return (ret != 0);
        }

        /// <summary>
        /// Returns a new [columns, rows] array whose contents are produced by the native transpose,
        /// with both arrays pinned during the call.
        /// </summary>
        private static byte[,] TransposeMatrix(byte[,] matrixToTranspose)
        {
            GCHandle originalHandle = GCHandle.Alloc(matrixToTranspose, GCHandleType.Pinned);
            IntPtr originalPtr = Marshal.UnsafeAddrOfPinnedArrayElement(matrixToTranspose, 0);
            // Row and column counts are passed as 16-bit values, so each must be at most 65535.
            UInt16 rows = (UInt16)matrixToTranspose.GetLength(0);
            UInt16 columns = (UInt16)matrixToTranspose.GetLength(1);
            Byte[,] transpose = new Byte[columns, rows];
            GCHandle transposeHandle = GCHandle.Alloc(transpose, GCHandleType.Pinned);
            IntPtr transposePtr = Marshal.UnsafeAddrOfPinnedArrayElement(transpose, 0);
            QuaviniaDeclarations.TransposeByte(originalPtr, rows, columns, transposePtr);
            transposeHandle.Free();
            originalHandle.Free();
            return transpose;
        }

        /// <summary>
        /// Builds the panoramic overlay. Nerve points lying on the curve become (sample index, z)
        /// points, and the mask gets one column per curve sample, filled by projecting the
        /// interpolated nerve onto each sample's vertical line.
        /// </summary>
        private bool GetNerveDisplayForPanoramicView(ref NCTDisplayData nctData)
        {
            nctData.NCTMask = null;
            nctData.NCTMaskOffset = new Point();
            nctData.NCTPoints = null;
            nctData.NCTInterpolatedPoints = null;
            nctData.NCTProjectionPoints = null;
            nctData.NCTTop = 0;
            nctData.NCTBottom = 0;

            float[,] nervePoints = null;
            float[,] reducedInterpolatedPoints = null;
            Single radius = 0;
            bool[] dummyz;
            SizeF pixelSize = new SizeF(0.0f, 0.0f);

            SliceType view = nctData.FrameDesc.View;
            // The selection flags from this query are not used by this builder.
            if (NervePointsNeeded != null)
                NervePointsNeeded(nctData.NerveID, out nervePoints, out dummyz, out reducedInterpolatedPoints, out radius, out pixelSize);

            float[,] panoramicPts = null;
            if (PanoramicPointsNeeded != null)
                PanoramicPointsNeeded(view, nctData.PanoramicID, out panoramicPts);

            // The curve and both nerve arrays are all needed, so the entry keeps the nulls set
            // above.
            if (nervePoints == null || reducedInterpolatedPoints == null || panoramicPts == null)
                return false;

            int numNervePoints = nervePoints.GetLength(0);
            int numInterpPoints = reducedInterpolatedPoints.GetLength(0);
            int numPanoPoints = panoramicPts.GetLength(0);

            nctData.NCTPoints = new PointF[numNervePoints];
            // Each point starts at the -1000 marker and is replaced when some curve sample lies
            // within half a voxel of it in both x and y.
            for (int ii = 0; ii < numNervePoints; ii++)
            {
                nctData.NCTPoints[ii].X = -1000;
                nctData.NCTPoints[ii].Y = -1000;

                float nX = nervePoints[ii, 0];
                float nY = nervePoints[ii, 1];

                for (int jj = 0; jj < numPanoPoints; jj++)
                {
                    float pX = panoramicPts[jj, 0];
                    float pY = panoramicPts[jj, 1];

                    // continue only moves on to the next sample, so when several samples match,
                    // the last one in curve order decides the X.
                    if (Math.Abs(nX - pX) <= 0.5 && Math.Abs(nY - pY) <= 0.5)
                    {
                        nctData.NCTPoints[ii].X = jj;
                        nctData.NCTPoints[ii].Y = nervePoints[ii, 2];
                        continue;
                    }
                }
            }
            // Same matching for interpolated points, with found tracking whether any sample
            // matched.
            nctData.NCTInterpolatedPoints = new PointF[numInterpPoints];
            for (int ii = 0; ii < numInterpPoints; ii++)
            {
                bool found = false;

                for (int jj = 0; jj < numPanoPoints; jj++)
                {
                    if (Math.Abs(reducedInterpolatedPoints[ii, 0] - panoramicPts[jj, 0]) <= 0.5 &&
                        Math.Abs(reducedInterpolatedPoints[ii, 1] - panoramicPts[jj, 1]) <= 0.5)
                    {
                        nctData.NCTInterpolatedPoints[ii].X = jj;
                        nctData.NCTInterpolatedPoints[ii].Y = reducedInterpolatedPoints[ii, 2];
                        found = true;
                    }
                }
                if (!found)
                {
                    nctData.NCTInterpolatedPoints[ii].X = -1000;
                    nctData.NCTInterpolatedPoints[ii].Y = -1000;
                }
            }
            // An empty interpolated set yields no mask, although the point arrays are already
            // filled.
            if (numInterpPoints <= 0)
                return false;

            int numAxialFrames = 0;
            if (StudyDimensionNeeded != null)
                StudyDimensionNeeded(out numAxialFrames, "z");
            // The mask covers the whole z range, so its bottom is the study's z count.
            nctData.NCTBottom = Convert.ToSingle(numAxialFrames);

            // One column per curve sample and one row per z frame. With 300 samples and 400
            // frames, the mask is 400 by 300.
            int ncWidth = (int)(numPanoPoints * IntersectAreaScale);
            int ncHeight = (int)(numAxialFrames * IntersectAreaScale); // number of axial slices

            byte[,] nctMask = new byte[ncHeight, ncWidth];

            // Radius conversion as in the other builders: divided by twice the pixel width.
            Single newRadius = radius / (Single)(2.0 * pixelSize.Width);

            nctData.NCTMaskOffset = new Point(0, 0);

            // Columns are filled one at a time. Return codes are ignored, and the method reports
            // success once the loop ends.
            for (int ii = 0; ii < (Int32)(numPanoPoints * IntersectAreaScale); ii++)
            {
                int ret = CallPointArrayProjectionOnVerticalLine(panoramicPts, ref nctMask, ii, ncHeight, 1.0f, reducedInterpolatedPoints, newRadius);
            }
            nctData.NCTMask = nctMask;

            return true;
        }

        /// <summary>
        /// Builds the overlay for slices at a fixed x. The dispatch uses it for coronal frames, and
        /// it selects nerve points whose x lies within half a voxel of the frame number.
        /// </summary>
        private bool GetNerveDisplayForSagittalView(ref NCTDisplayData nctData)
        {
            nctData.NCTMask = null;
            nctData.NCTMaskOffset = new Point();
            nctData.NCTPoints = null;
            nctData.NCTInterpolatedPoints = null;
            nctData.NCTTop = 0;
            nctData.NCTBottom = 0;

            float[,] nervePoints = null;
            float[,] reducedInterpolatedPoints = null;
            Single radius = 0;
            bool[] dummyz;
            SizeF pixelSize = new SizeF(0.0f, 0.0f);
            if (NervePointsNeeded != null)
                NervePointsNeeded(nctData.NerveID, out nervePoints, out dummyz, out reducedInterpolatedPoints, out radius, out pixelSize);

            if (nervePoints == null || reducedInterpolatedPoints == null)
                return false;
            int numNervePoints = nervePoints.GetLength(0);
            int numInterpPoints = reducedInterpolatedPoints.GetLength(0);
            // dimY mirrors y for the 2D points. If it stays 0, X becomes -nY.
            int dimY = 0;
            if (StudyDimensionNeeded != null)
                StudyDimensionNeeded(out dimY, "y");

            nctData.NCTPoints = new PointF[numNervePoints];
            for (int ii = 0; ii < numNervePoints; ii++)
            {
                nctData.NCTPoints[ii].X = -1000;
                nctData.NCTPoints[ii].Y = -1000;

                float nX = nervePoints[ii, 0];
                float nY = nervePoints[ii, 1];
                float nN = nervePoints[ii, 2];

                // Points off this frame keep the -1000 marker set above.
                if (Math.Abs(nctData.FrameDesc.FrameNumber - nX) <= 0.5)
                {
                    // Y is mirrored to match the sagittal image orientation. For example, with
                    // dimY 400, volume Y 150 becomes column 250.
                    nctData.NCTPoints[ii].X = dimY - nY;
                    nctData.NCTPoints[ii].Y = nN;
                }
            }
            // Interpolated points off the frame are marked explicitly, since new PointF entries
            // start at (0, 0).
            nctData.NCTInterpolatedPoints = new PointF[numInterpPoints];
            for (int ii = 0; ii < numInterpPoints; ii++)
            {
                float nX = reducedInterpolatedPoints[ii, 0];
                float nY = reducedInterpolatedPoints[ii, 1];
                float nN = reducedInterpolatedPoints[ii, 2];
                if (Math.Abs(nctData.FrameDesc.FrameNumber - nX) <= 0.5)
                {
                    nctData.NCTInterpolatedPoints[ii].X = dimY - nY;
                    nctData.NCTInterpolatedPoints[ii].Y = nN;
                }
                else
                {
                    nctData.NCTInterpolatedPoints[ii].X = -1000;
                    nctData.NCTInterpolatedPoints[ii].Y = -1000;
                }
            }

            Single newRadius = radius / (Single)(2.0 * pixelSize.Width);
            Int32 ncMaskWidth;
            Int32 ncMaskHeight;
            float[] ncMaskMin;
            float[] ncMaskMax;
            // The mask axes are y (column 1) and z (column 2), and the frame test uses x (column
            // 0). The offset places the mask at the padded minimum y and z.
            GetNCTOffsetAndNCTMaskDimensions(nervePoints, reducedInterpolatedPoints, 1, 2, 0, newRadius, out ncMaskWidth, out ncMaskHeight, out ncMaskMin, out ncMaskMax);
            nctData.NCTMaskOffset = new Point((int)ncMaskMin[0], (int)ncMaskMin[1]);

            // Frames outside the interpolated x range have no crossing, so no mask is allocated
            // and the offset alone remains set.
            if (nctData.FrameDesc.FrameNumber > ncMaskMax[2] || nctData.FrameDesc.FrameNumber < ncMaskMin[2])
                return false;

            byte[,] nctMask = new byte[ncMaskHeight, ncMaskWidth];

            int numAxialFrames = 0;
            if (StudyDimensionNeeded != null)
                StudyDimensionNeeded(out numAxialFrames, "z");
            nctData.NCTBottom = Convert.ToSingle(numAxialFrames);
            // The plane sits at the frame's x and is centred on the padded y and z box.
            Single[] panVector = new Single[3];
            panVector[0] = (Single)(nctData.FrameDesc.FrameNumber);
            panVector[1] = (Single)((ncMaskMin[0] + ncMaskMax[0]) / 2);
            panVector[2] = (Single)((ncMaskMin[1] + ncMaskMax[1]) / 2);

            Single[] axVector = new Single[3];

            // The plane's first axis runs along volume y and its second along z.
            axVector[0] = 0;
            axVector[1] = 1;
            axVector[2] = 0;
            Single[] ayVector = new Single[3];

            ayVector[0] = 0;
            ayVector[1] = 0;
            ayVector[2] = 1;

            int ret = CallTubeSectionEx(numNervePoints, nervePoints, panVector, axVector, ayVector, ref nctMask, ncMaskWidth, ncMaskHeight, newRadius);

            // Flip is set only by this builder. The mask itself is built in unmirrored y, since
            // its offset comes from the raw minimum y.
            nctData.Flip = true;

            nctData.NCTMask = nctMask;
            nctMask = null;
            nervePoints = null;

            // Success follows the native tube routine's return value.
            return (ret != 0);
        }

        /// <summary>
        /// Builds the overlay for slices at a fixed y. The dispatch uses it for sagittal frames,
        /// and it selects nerve points whose y lies within half a voxel of the frame number. X is
        /// kept unmirrored.
        /// </summary>
        private bool GetNerveDisplayForCoronalView(ref NCTDisplayData nctData)
        {
            nctData.NCTMask = null;
            nctData.NCTMaskOffset = new Point();
            nctData.NCTInterpolatedPoints = null;
            nctData.NCTPoints = null;
            nctData.NCTTop = 0;
            nctData.NCTBottom = 0;

            float[,] nervePoints = null;
            float[,] reducedInterpolatedPoints = null;
            Single radius = 0;
            bool[] dummyz;
            SizeF pixelSize = new SizeF(0.0f, 0.0f);
            if (NervePointsNeeded != null)
                NervePointsNeeded(nctData.NerveID, out nervePoints, out dummyz, out reducedInterpolatedPoints, out radius, out pixelSize);

            if (nervePoints == null || reducedInterpolatedPoints == null)
                return false;

            int numNervePoints = nervePoints.GetLength(0);
            int numInterpPoints = reducedInterpolatedPoints.GetLength(0);
            nctData.NCTTop = 0;
            nctData.NCTBottom = 0;
            nctData.NCTPoints = new PointF[numNervePoints];
            for (int ii = 0; ii < numNervePoints; ii++)
            {
                nctData.NCTPoints[ii].X = -1000;
                nctData.NCTPoints[ii].Y = -1000;

                float nX = nervePoints[ii, 0];
                float nY = nervePoints[ii, 1];
                float nN = nervePoints[ii, 2];

                // Only points on this frame get their x and z; the rest keep the -1000 marker.
                if (Math.Abs(nctData.FrameDesc.FrameNumber - nY) <= 0.5)
                {
                    nctData.NCTPoints[ii].X = nX;
                    nctData.NCTPoints[ii].Y = nN;
                }
            }
            nctData.NCTInterpolatedPoints = new PointF[numInterpPoints];
            for (int ii = 0; ii < numInterpPoints; ii++)
            {
                float nX = reducedInterpolatedPoints[ii, 0];
                float nY = reducedInterpolatedPoints[ii, 1];
                float nN = reducedInterpolatedPoints[ii, 2];
                if (Math.Abs(nctData.FrameDesc.FrameNumber - nY) <= 0.5)
                {
                    nctData.NCTInterpolatedPoints[ii].X = nX;
                    nctData.NCTInterpolatedPoints[ii].Y = nN;
                }
                else
                {
                    nctData.NCTInterpolatedPoints[ii].X = -1000;
                    nctData.NCTInterpolatedPoints[ii].Y = -1000;
                }
            }

            // Same value as radius / (2 × width). For example, 1.5 with width 0.25 gives 3.
            Single newRadius = radius / pixelSize.Width / (Single)2.0;
            Int32 ncMaskWidth;
            Int32 ncMaskHeight;
            float[] ncMaskMin;
            float[] ncMaskMax;
            // The mask axes are x (column 0) and z (column 2), and the frame test uses y (column
            // 1).
            GetNCTOffsetAndNCTMaskDimensions(nervePoints, reducedInterpolatedPoints, 0, 2, 1, newRadius, out ncMaskWidth, out ncMaskHeight, out ncMaskMin, out ncMaskMax);
            nctData.NCTMaskOffset = new Point((int)ncMaskMin[0], (int)ncMaskMin[1]);
            // Frames outside the interpolated y range get no mask.
            if (nctData.FrameDesc.FrameNumber > ncMaskMax[2] || nctData.FrameDesc.FrameNumber < ncMaskMin[2])
                return false;

            byte[,] nctMask = new byte[ncMaskHeight, ncMaskWidth];
            int numAxialFrames = 0;
            if (StudyDimensionNeeded != null)
                StudyDimensionNeeded(out numAxialFrames, "z");
            nctData.NCTBottom = Convert.ToSingle(numAxialFrames);
            Single[] panVector = new Single[3];
            // The plane sits at the frame's y and is centred on the padded x and z box.
            panVector[0] = (ncMaskMin[0] + ncMaskMax[0]) / 2;
            panVector[1] = (Single)(nctData.FrameDesc.FrameNumber);
            panVector[2] = (ncMaskMin[1] + ncMaskMax[1]) / 2;

            Single[] axVector = new Single[3];

            // The plane's first axis runs along volume x and its second along z.
            axVector[0] = 1;
            axVector[1] = 0;
            axVector[2] = 0;
            Single[] ayVector = new Single[3];

            ayVector[0] = 0;
            ayVector[1] = 0;
            ayVector[2] = 1;

            int ret = CallTubeSectionEx(numNervePoints, nervePoints, panVector, axVector, ayVector, ref nctMask, ncMaskWidth, ncMaskHeight, newRadius);

            nctData.NCTMask = nctMask;
            nctMask = null;
            nervePoints = null;

            return (ret != 0);
        }

        /// <summary>
        /// Builds the axial overlay. Every nerve point is kept as (x, y) without any test against
        /// the frame, while the mask is only rendered when the frame lies within the interpolated z
        /// range.
        /// </summary>
        private bool GetNerveDisplayForAxialView(ref NCTDisplayData nctData)
        {
            // Guards the ref argument; GetNerveDisplay always passes a new entry here.
            if (nctData == null)
                return false;

            nctData.NCTMask = null;
            nctData.NCTMaskOffset = new Point();
            nctData.NCTPoints = null;
            nctData.NCTInterpolatedPoints = null;
            nctData.NCTTop = 0;
            nctData.NCTBottom = 0;

            float[,] nervePoints = null;
            float[,] reducedInterpolatedPoints = null;
            float radius = 0;
            bool[] dummyz;
            SizeF pixelSize = new SizeF(0.0f, 0.0f);
            if (NervePointsNeeded != null)
                NervePointsNeeded(nctData.NerveID, out nervePoints, out dummyz, out reducedInterpolatedPoints, out radius, out pixelSize);

            if (nervePoints == null || reducedInterpolatedPoints == null)
                return false;

            int numNervePoints = nervePoints.GetLength(0);
            int numInterpPoints = reducedInterpolatedPoints.GetLength(0);
            // Axial points need no marker, because x and y map directly onto the image.
            nctData.NCTPoints = new PointF[numNervePoints];
            for (int ii = 0; ii < numNervePoints; ii++)
            {
                nctData.NCTPoints[ii].X = nervePoints[ii, 0];
                nctData.NCTPoints[ii].Y = nervePoints[ii, 1];
            }
            nctData.NCTInterpolatedPoints = new PointF[numInterpPoints];
            for (int ii = 0; ii < numInterpPoints; ii++)
            {
                float nX = reducedInterpolatedPoints[ii, 0];
                float nY = reducedInterpolatedPoints[ii, 1];
                float nN = reducedInterpolatedPoints[ii, 2];
                nctData.NCTInterpolatedPoints[ii].X = nX;
                nctData.NCTInterpolatedPoints[ii].Y = nY;
            }

            // Same radius conversion as the coronal builder.
            Single newRadius = radius / pixelSize.Width / (Single)2.0;
            Int32 ncMaskWidth;
            Int32 ncMaskHeight;
            float[] ncMaskMin;
            float[] ncMaskMax;
            // The mask axes are x and y, and the frame test uses z.
            GetNCTOffsetAndNCTMaskDimensions(nervePoints, reducedInterpolatedPoints, 0, 1, 2, newRadius, out ncMaskWidth, out ncMaskHeight, out ncMaskMin, out ncMaskMax);
            nctData.NCTMaskOffset = new Point((int)ncMaskMin[0], (int)ncMaskMin[1]);

            // A frame above or below the nerve's interpolated z range gets no mask.
            if (nctData.FrameDesc.FrameNumber > ncMaskMax[2] || nctData.FrameDesc.FrameNumber < ncMaskMin[2])
                return false;

            byte[,] nctMask = new byte[ncMaskHeight, ncMaskWidth];

            // For this view NCTBottom is taken from the y dimension rather than z.
            int numSagittalFrames = 0;
            if (StudyDimensionNeeded != null)
                StudyDimensionNeeded(out numSagittalFrames, "y");
            nctData.NCTBottom = Convert.ToSingle(numSagittalFrames);
            // The plane lies at z = frame number, centred on the padded x and y box.
            Single[] panVector = new Single[3];
            panVector[0] = (ncMaskMin[0] + ncMaskMax[0]) / 2;
            panVector[1] = (ncMaskMin[1] + ncMaskMax[1]) / 2;
            panVector[2] = nctData.FrameDesc.FrameNumber;

            Single[] axVector = new Single[3];

            // The plane's axes are volume x and volume y.
            axVector[0] = 1;
            axVector[1] = 0;
            axVector[2] = 0;
            Single[] ayVector = new Single[3];

            ayVector[0] = 0;
            ayVector[1] = 1;
            ayVector[2] = 0;

            // Success follows the native tube routine's return value.
            int ret = CallTubeSectionEx(numNervePoints, nervePoints, panVector, axVector, ayVector, ref nctMask, ncMaskWidth, ncMaskHeight, newRadius);

            nctData.NCTMask = nctMask;
            nctMask = null;
            nervePoints = null;

            return (ret != 0);
        }

        /// <summary>
        /// Pins the nerve rows, the plane centre, both plane axes and the output mask, then has
        /// native code draw the tube's cut through the plane into the mask. Returns the native
        /// result, which the builders treat as success when it is non-zero.
        /// </summary>
        private static int CallTubeSectionEx(Int32 numNervePoints, float[,] nervePoints, float[] panVector, float[] axVector, float[] ayVector,
                                             ref Byte[,] nctMask, int maskWidth, int maskHeight, float radius)
        {
            GCHandle pinnedNervePoints = GCHandle.Alloc(nervePoints, GCHandleType.Pinned);
            IntPtr ptrNervePts = Marshal.UnsafeAddrOfPinnedArrayElement(nervePoints, 0);

            GCHandle pinnedPanVector = GCHandle.Alloc(panVector, GCHandleType.Pinned);
            IntPtr ptrPanVector = Marshal.UnsafeAddrOfPinnedArrayElement(panVector, 0);

            GCHandle pinnedAxVector = GCHandle.Alloc(axVector, GCHandleType.Pinned);
            IntPtr ptrAxVector = Marshal.UnsafeAddrOfPinnedArrayElement(axVector, 0);

            GCHandle pinnedAyVector = GCHandle.Alloc(ayVector, GCHandleType.Pinned);
            IntPtr ptrAyVector = Marshal.UnsafeAddrOfPinnedArrayElement(ayVector, 0);

            GCHandle pinnedNCTmask = GCHandle.Alloc(nctMask, GCHandleType.Pinned);
            IntPtr ptrNCTmask = Marshal.UnsafeAddrOfPinnedArrayElement(nctMask, 0);

            // The ring distance is the radius less 0.75. For example, a radius of 4 gives 3.25.
            float ringDistance = (radius - 0.75f);
            // The remaining arguments are 0.0, the radius, the ring distance, the plane vectors,
            // the mask and its size, and 1.0.
            int ret = QuaviniaDeclarations.TubeSectionEx(numNervePoints,
                ptrNervePts,
                0.0f,
                radius,
                ringDistance,
                ptrPanVector,
                ptrAxVector,
                ptrAyVector,
                ptrNCTmask,
                maskWidth,
                maskHeight,
                1.0f);

            // Handles are freed only after the native call has finished writing into the mask.
            pinnedNervePoints.Free();
            pinnedPanVector.Free();
            pinnedAxVector.Free();
            pinnedAyVector.Free();
            pinnedNCTmask.Free();
            return ret;
        }

        /// <summary>
        /// Computes a mask box for one view. The two drawn axes are bounded by the nerve control
        /// points, padded by four radii, and the third axis is bounded by the interpolated points
        /// without padding. Both arrays must have at least one row, since row 0 seeds the ranges.
        /// </summary>
        private static void GetNCTOffsetAndNCTMaskDimensions(float[,] nervePoints, float[,] nerveCurveReducedPts, int indexX, int indexY, int indexZ, float radius, out Int32 maskWidth, out Int32 maskHeight, out float[] min, out float[] max)
        {
            int nervePointsSize = nervePoints.GetLength(0);
            int reducedPointsSize = nerveCurveReducedPts.GetLength(0);

            // Seeding from row 0 makes the loop below include that row twice, which leaves the
            // minimum and maximum unchanged.
            float minX = nervePoints[0, indexX];
            float maxX = nervePoints[0, indexX];
            float minY = nervePoints[0, indexY];
            float maxY = nervePoints[0, indexY];

            for (int ii = 0; ii < nervePointsSize; ii++)
            {
                minX = Math.Min(minX, nervePoints[ii, indexX]);
                maxX = Math.Max(maxX, nervePoints[ii, indexX]);
                minY = Math.Min(minY, nervePoints[ii, indexY]);
                maxY = Math.Max(maxY, nervePoints[ii, indexY]);
            }
            // Padding example: x from 100 to 140 with radius 4 gives 84 to 156. A minimum of 10
            // would pad to -6 and is raised to 1, so the offset never falls below 1.
            minX = Math.Max(1.0f, minX - 4 * radius);
            minY = Math.Max(1.0f, minY - 4 * radius);
            maxX = maxX + 4 * radius;
            maxY = maxY + 4 * radius;

            // The third-axis range decides whether the current frame can cross the nerve at all.
            float minZ = nerveCurveReducedPts[0, indexZ];
            float maxZ = nerveCurveReducedPts[0, indexZ];
            for (int ii = 0; ii < reducedPointsSize; ii++)
            {
                minZ = Math.Min(minZ, nerveCurveReducedPts[ii, indexZ]);
                maxZ = Math.Max(maxZ, nerveCurveReducedPts[ii, indexZ]);
            }

            // Width and height are inclusive spans, truncated after scaling. From 84 to 156, the
            // width is 73.
            maskWidth = (Int32)((maxX - minX + 1) * IntersectAreaScale);
            maskHeight = (Int32)((maxY - minY + 1) * IntersectAreaScale);

            min = new float[3] { minX, minY, minZ };
            max = new float[3] { maxX, maxY, maxZ };
        }

        /// <summary>
        /// Returns the foot of the perpendicular from point to the infinite line through line1 and
        /// line2.
        /// </summary>
        private static PointF ProjectPointToLine(PointF line1, PointF line2, PointF point)
        {
            // A vertical line has no slope in this form, so the foot is taken straight across at
            // the line's X.
            if (line2.X - line1.X == 0)
                return new PointF(line1.X, point.Y);
            // The line is written in slope-intercept form y = m·x + b.
            float m = (line2.Y - line1.Y) / (line2.X - line1.X);
            float b = line1.Y - m * line1.X;

            // Closed form for the foot. For example, with the line through (0,0) and (2,2), m is 1
            // and b is 0, and the point (2,0) projects to (1,1). A horizontal line gives (point.X,
            // b).
            float x = (m * point.Y + point.X - m * b) / (m * m + 1);
            float y = (m * m * point.Y + m * point.X + b) / (m * m + 1);

            return new PointF(x, y);
        }
        #endregion


    }
}
