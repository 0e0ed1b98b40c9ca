/*
 * Models an editable panoramic curve over a 2D slice. The user's control points are interpolated
 * into a dense sample curve, and cross sections are placed at distances along that curve.
 * GetRegionInterpolatedPoints caches those samples. Hash marks, the cross-section mark,
 * hit-testing, point insertion, projection and offset curves all read that cache, and it is reused
 * until SaveRegionPointsState(false) clears the flags. Cross-section geometry goes from the
 * samples to two offset curves spaced by the cross-section width, then to a cut at a given
 * distance. One PanoramicSettingsDescriptor holds the settings, and the XML routines convert its
 * integer steps to and from lengths scaled by the pixel width.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DICOMLib;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Viewing;
using Quavinia.Common.Resources;

namespace Quavinia._3DCT.Viewing.Entity.Regions
{
    /// <summary>
    /// Panoramic curve region built on PanoramicRegion. It is drawn from its control points in
    /// _points, but hit-tested and measured along the interpolated sample curve derived from them.
    /// </summary>
    public class Panoramic:PanoramicRegion
    {
        /// <summary>
        /// Determines whether a new Panoramic will be constructed with the settings to allow control points or not
        /// </summary>
        public static bool DefaultShowControlPoints = true;        
        
        #region events
        /// <summary>
        /// Backing delegate for CSCurrentChanged. The Synchronized attribute on the accessors makes
        /// the runtime lock the instance, so concurrent subscribe and unsubscribe calls cannot lose
        /// a handler.
        /// </summary>
        private PanoramicRegionCSDisplayDelegate _csCurrentChanged;
        public event PanoramicRegionCSDisplayDelegate CSCurrentChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _csCurrentChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _csCurrentChanged -= value;
            }
        }
        #endregion events

        #region members
        /// <summary>
        /// Cache validity flag for _regionInterpolatedPoins. When true, GetRegionInterpolatedPoints
        /// returns the stored array without recomputing it.
        /// </summary>
        protected bool		_regionInterpolatedPointsOK;
        /// <summary>
        /// Cache validity flag for _regionProjectionPoints. It is set by
        /// GetPanoramicProjectionPoints and cleared together with the interpolation flag by
        /// SaveRegionPointsState.
        /// </summary>
        protected bool		_regionPanoramicProjectionOK;
        private PanoramicSettingsDescriptor	_panoramicSettings;	// Settings for the Panoramic and Cross Sections
        private float		_crossSectionCurrent;
        protected float[,]	_regionInterpolatedPoins;				// Internal buffer which is never xmlized
        /// <summary>
        /// For each control point, the index on the interpolated curve where it was located. The
        /// first entry is 1 and the last is the sample count.
        /// </summary>
        protected int[]		_regionProjectionPoints;
        /// <summary>
        /// Last offset curves and half thickness computed by GetRegionOffsetCurves. They are
        /// overwritten on every cross-section or offset query, including each hash mark drawn.
        /// </summary>
        private float[,]	_offsetCurvePoints1;
        private float[,]	_offsetCurvePoints2;
        private int			_halfThickness;
        #endregion members
        
        #region properties

        /// <summary>
        /// Every assignment raises the settings-changed notification, even when the same object is
        /// assigned again.
        /// </summary>
        public PanoramicSettingsDescriptor PanoramicSettings
        {
            set
            {
                _panoramicSettings = value;
                FirePanoramicSettingsChanged();
            }
            get { return _panoramicSettings; }
        }
        
        /// <summary>
        /// Recomputed on each read from the current settings, the current cross-section distance
        /// and the sample count. It may trigger interpolation if the cache is stale.
        /// </summary>
        public List<int> DisplayedCrossSections
        {
            get
            {
                return GetCSDisplay(PanoramicSettings, CrossSectionCurrent, GetNumberOfInterpolatedPoints());
            }
        }

        /// <summary>
        /// Sets both cache flags together. Passing false forces the next query to rebuild the
        /// interpolated points and projection indices from _points.
        /// </summary>
        private void SaveRegionPointsState(bool isOK)
        {
            _regionInterpolatedPointsOK = isOK;
            _regionPanoramicProjectionOK = isOK;
        }
        protected override void CustomSaveRegionPointsState()
        {
            SaveRegionPointsState(false);
        }
        
        /// <summary>
        /// A distance along the interpolated curve, in the units of _pixelSize.Width per sample. It
        /// is not clamped and raises no event when changed.
        /// </summary>
        public float CrossSectionCurrent
        {
            set
            {
                if (value != _crossSectionCurrent)
                    _crossSectionCurrent = value;
            }
            get { return _crossSectionCurrent; }
        }
        
        protected override void SetCentralCrossSection()
        {
            // Leaves the current cross section untouched when no cross-section view state exists
            // or its pitch step is zero.
            if (PanoramicSettings.PanoramicStateDescriptor == null || PanoramicSettings.PanoramicStateDescriptor.csViewState == null) return;
            if (PanoramicSettings.PanoramicStateDescriptor.csViewState.PitchStep == 0) return;
            float[,] regionPoints;
            bool ok = GetRegionInterpolatedPoints(out regionPoints);
            if (ok)
            {
                int n = regionPoints.GetLength(0);
                // Places the cut at the middle sample using integer division. For example, 101
                // samples with pixel width 0.25 gives 50 * 0.25 = 12.5.
                CrossSectionCurrent = (n / 2) * _pixelSize.Width;
            }
        }
        #endregion properties

        #region renderization routines
        public override void CustomPaint2D(Graphics gr, Rectangle clientRectangle, Point pan, double zoom)
        {
            // A curve needs at least two control points, so a smaller region draws nothing,
            // including hash marks and the cross-section mark.
            if (_points==null) return;
            if (2 > _points.Length) return;
            int n = _points.Length;
            PointF[] clientPoints = new PointF[n];
            for (int i=0;i<n;i++)
            {
                clientPoints[i]=GetClient(_points[i], clientRectangle, pan, zoom);
            }
            // GDI+ DrawCurve draws a cardinal spline through the converted control points. The
            // hash marks and cross-section mark that follow are drawn on top of it.
            gr.DrawCurve(_pen, clientPoints);
            if (ShowHashMarks) PaintHashMarks(gr, clientRectangle, pan, zoom);
            PaintCrossSectionMark(gr, clientRectangle, pan, zoom);
        }

        /// <summary>
        /// Draws a tick every 5 distance units along the curve, each one a cross-section segment
        /// with its label. The tick at 0 is 7 units wide, multiples of 25 use the full
        /// cross-section width, and other ticks use half of it. So i = 0, 5, 10, 15, 20, 25 gives
        /// widths 7, half, half, half, half, full.
        /// </summary>
        protected void PaintHashMarks(Graphics gr, Rectangle clientRectangle, Point pan, double zoom)
        {
            float[,] regionPoints;
            bool ok = GetRegionInterpolatedPoints(out regionPoints);
            if (!ok) return;
            float csWidth = PanoramicSettings.PanoramicStateDescriptor.csViewState.Width;
            float oldPenWidth = _pen.Width;
            // The shared pen is thinned to a fifth for the ticks and restored after the loop, so
            // later drawing with _pen keeps its width.
            _pen.Width = _pen.Width / 5;
			// Safe to read the field directly here, because a successful
			// GetRegionInterpolatedPoints has just stored the samples in it.
			int count = _regionInterpolatedPoins.GetLength(0);
            // The bound is a distance, not an index. For example, 200 samples at pixel width 0.5
            // gives ticks at i = 0, 5, …, 95.
            for (int i = 0; i < count * _pixelSize.Width; i += 5)
            {
                if (i==0) csWidth = 7;
                else if (i % 25 == 0) csWidth = PanoramicSettings.PanoramicStateDescriptor.csViewState.Width;
                else csWidth = PanoramicSettings.PanoramicStateDescriptor.csViewState.Width / 2;

                float[,] csPoints;
                ok = GetRegionCrossSectionPoints(out csPoints, i, csWidth);
                if (ok)
                {
                    int csPointsLength=csPoints.GetLength(0);
                    // Cross-section coordinates are truncated to integer points before conversion
                    // to client space. Only the first and last rows of the segment are drawn.
                    PointF fp = GetClient(new Point((int) csPoints[0, 0], (int) csPoints[0, 1]), clientRectangle, pan, zoom);
                    PointF sp = GetClient(new Point((int) csPoints[csPointsLength - 1, 0], (int) csPoints[csPointsLength - 1, 1]),clientRectangle,pan,zoom);
                    gr.DrawLine(_pen, fp, sp);
                    PrintHashmarksText(gr, clientRectangle, pan, zoom, i, sp, fp);
                }
                
            }
            _pen.Width = oldPenWidth;
        }
        
        /// <summary>
        /// Draws the cut at CrossSectionCurrent as a dashed line at half the pen width. The line
        /// runs from row 1 to the last row of the cross-section points.
        /// </summary>
        protected void PaintCrossSectionMark(Graphics gr, Rectangle clientRectangle, Point pan, double zoom)
        {
            if (PanoramicSettings.PanoramicStateDescriptor == null || PanoramicSettings.PanoramicStateDescriptor.csViewState == null) return;
            float[,] csPoints;
            bool ok = GetRegionCrossSectionPoints(out csPoints, CrossSectionCurrent, PanoramicSettings.PanoramicStateDescriptor.csViewState.Width);
            if (ok)
            {
                // A new pen is created per call and disposed after drawing, so the shared _pen's
                // dash style stays unchanged.
                Pen penDashed = new Pen(_pen.Brush, _pen.Width / 2);
                float[] dp = { 2, 2 };
                penDashed.DashPattern = dp;
                int N = csPoints.GetUpperBound(0);
                PointF fp = GetClient(new Point((int) csPoints[1, 0], (int) csPoints[1, 1]), clientRectangle, pan, zoom);
                PointF sp = GetClient(new Point((int) csPoints[N, 0], (int) csPoints[N, 1]),clientRectangle,pan,zoom);
                gr.DrawLine(penDashed, fp, sp);
                penDashed.Dispose();
            }
        }
        #endregion renderization routines
        
        #region constructors
        /// <summary>
        /// Skips PanoramicConstructor, so points, settings, colour and RegionID stay unset until
        /// assigned elsewhere.
        /// </summary>
        public Panoramic()
        {
        }
        public Panoramic(Point firstPoint, Point secondPoint)
        {
            // Defaults to frame 0 of the axial view and uses the PixelSize already held by the
            // region.
            FrameDescriptor desc = new FrameDescriptor { FrameNumber = 0, View = SliceType.Axial };
            PanoramicConstructor(firstPoint, secondPoint, desc, PixelSize);
        }
        
        public Panoramic(Point firstPoint, Point secondPoint, FrameDescriptor desc, SizeF pixelSize)
        {
            PanoramicConstructor(firstPoint, secondPoint, desc, pixelSize);
        }

        /// <summary>
        /// Common initialisation. It stores the two endpoints, creates empty settings, invalidates
        /// both caches, takes ShowControlPoints from the static default, turns hash marks off and
        /// gives the region a fresh GUID as RegionID.
        /// </summary>
        private void PanoramicConstructor(Point firstPoint, Point secondPoint, FrameDescriptor desc, SizeF pixelSize)
        {
            _type = "Panoramic";
            // Upper limit on control points held by the base region.
            _maxPoints = 100;
            Points = new Point[2];

            _points[0] = new Point(firstPoint.X, firstPoint.Y);
            _points[1] = new Point(secondPoint.X, secondPoint.Y);
			PanoramicSettings = new PanoramicSettingsDescriptor();
            ForeColor = GetRegionDefaultColor(_type);
			PixelSize = pixelSize;
            _regionInterpolatedPointsOK = false;
            _regionPanoramicProjectionOK = false;
			_regionInterpolatedPoins = null;
			_regionProjectionPoints = null;
            ShowControlPoints = DefaultShowControlPoints;
            FrameDesc = desc;
            ShowHashMarks = false;
			RegionID = Guid.NewGuid().ToString();
        }
        #endregion constructors
        
        #region mouseActions
        /// <summary>
        /// Convenience overload that discards the matched sample index.
        /// </summary>
        public override bool IsOver(Point pt)
        {
            int n;
            return IsOver(pt, out n);
        }
        /// <summary>
        /// Hit-tests against the interpolated samples, not the control points. It uses a square box
        /// of ±3 in image coordinates and stops at the first match. For example, a sample at
        /// (100,50) matches pt (102,47). When nothing matches, pointIndex stays 0, so callers must
        /// check the return value.
        /// </summary>
        public override bool IsOver(Point pt, out int pointIndex)
        {
            int EPS = 3;
            pointIndex = 0;
            bool res = false;
            float[,] regionPoints;
            bool ok = GetRegionInterpolatedPoints(out regionPoints);
            if (ok)
            {
                int n = regionPoints.GetLength(0);
                int i = 0;
                while (i < n && !res)
                {
                    if ((regionPoints[i, 0] - EPS <= pt.X && pt.X <= regionPoints[i, 0] + EPS) && (regionPoints[i, 1] - EPS <= pt.Y && pt.Y <= regionPoints[i, 1] + EPS))
                    {
                        res = true;
                        pointIndex = i;
                    }
                    i++;
                }
            }
            return res;
        }
        
        /// <summary>
        /// Adds the region's own entries to the context menu. The hash-mark and control-point
        /// toggles reflect the current flags.
        /// </summary>
        protected override void SetCustomMenuItems(List<RegionMenuItem> items, Point Pt, double zoom)
        {
            RegionMenuItem item=new RegionMenuItem {ItemName = RegionManagingItem.Spacer};
            items.Add(item);

            item = new RegionMenuItem();
            item.ItemName=RegionManagingItem.ShowHashmarks;
            item.ItemCaption = LanguageManager.GetString("ShowHashmarks");
            item.Enabled=true;
            item.SubItems = null;
            item.CheckOnClick = true;
            item.Checked=ShowHashMarks;
            items.Add(item);

            item = new RegionMenuItem { ItemName = RegionManagingItem.Spacer };
            items.Add(item);

            item.ItemName=RegionManagingItem.ShowControlPoints;
            item.ItemCaption = LanguageManager.GetString("ShowContolPoints");
            item.Enabled=true;
            item.SubItems = null;
            item.CheckOnClick = true;
            item.Checked = ShowControlPoints;
            items.Add(item);

            item.ItemName=RegionManagingItem.InsertPoint;
            item.ItemCaption = LanguageManager.GetString("InsertPoint");
            // Inserting is offered only when the click lies on the interpolated curve, which is
            // the same test InsertPoint uses.
            item.Enabled = IsOver(Pt);
            item.SubItems = null;
            item.CheckOnClick = false;
            item.Checked = false;
            items.Add(item);
        
            item = new RegionMenuItem();
            item.ItemName=RegionManagingItem.DeletePoint;
            item.ItemCaption = LanguageManager.GetString("DeletePoint");
            // Deleting needs the click to lie on a control point, tested at the given zoom.
            item.Enabled = IsOverPoint(Pt, zoom) && _points.GetLength(0)>0;
            item.SubItems = null;
            item.CheckOnClick = false;
            item.Checked = false;
            items.Add(item);
        }
        
        /// <summary>
        /// Inserts pt as a new control point before the first control point whose projection index
        /// is greater than the hovered sample index. For example, projections [1, 40, 90] and
        /// hovered index 55 give j = 2, so the point goes between the second and third control
        /// points. With two or more control points the last projection equals the sample count,
        /// which always exceeds any index, so a position is always found.
        /// </summary>
        public void InsertPoint(Point pt)
        {
            int n;
            bool ok = IsOver(pt, out n);
            if (ok)
            {
                int[] projPt;
                GetPanoramicProjectionPoints(out projPt);
                if (projPt!=null)
                {
                    int l = projPt.GetLength(0);
                    int i = 0;
                    int j = 0;
                    bool found = false;
                    while (i < l && !found)
                    {
                        if (n < projPt[i])
                        {
                            j = i;
                            found = true;
                        }
                        i++;
                    }
                    if (found)
                    {
                        int m = _points.GetLength(0);
                        Point[] newPoint = new Point[m + 1];
                        // Copies the j points before the slot, places pt at j, then shifts the
                        // remaining m - j points up by one.
                        Array.Copy(_points, newPoint, j);
                        newPoint[j] = pt;
                        Array.Copy(_points, j, newPoint, j + 1, m - j);
                        _points = newPoint;
                        // Listeners are told about the edit first, then that the action completed.
                        FireEdited();
                        FireActionFinished(RegionState.Completed);
                    }
                }
            }
        }
        /// <summary>
        /// Removes the control point under pt. It copies the points before index, then the length -
        /// index - 1 points after it. For example, with 4 points and index 1, one point is copied
        /// before and two after.
        /// </summary>
        public void DeletePoint(Point pt, double zoom)
        {
            int index;
            bool pointFound = IsOverPoint(pt, zoom, out index);
			if (pointFound)
            {
                int length = _points.GetLength(0);
                Point[] newPoint = new Point[length - 1];
                if (index > 0)
                {
                    Array.Copy(_points, newPoint, index);
                }
                Array.Copy(_points, index + 1, newPoint, index, length - index - 1);
                _points = newPoint;
    			// After removal the remaining points may be reordered so the curve runs left to
    			// right. The caches are then invalidated so the next query rebuilds from the new
    			// points.
    			ReverseRegionPointsIfNecessary();
                SaveRegionPointsState(false);
                FireEdited();
                FireActionFinished(RegionState.Completed);
            }           
        }
        #endregion mouseActions
        
        #region aux methods
        
        /// <summary>
        /// Returns 0 when interpolation fails, so callers cannot tell failure from an empty curve.
        /// </summary>
        public int GetNumberOfInterpolatedPoints()
        {
            float[,] interpolatedPoints;
            bool ok = GetRegionInterpolatedPoints(out interpolatedPoints);
            if (ok)
            {
                int length = interpolatedPoints.GetLength(0);
                return length;
            }
            else return 0;
        }

        public int NumInterpolatedPoints
        {
            get
            {
                int n = 0;
                float[,] interpolatedPoints;
                bool ok = GetRegionInterpolatedPoints(out interpolatedPoints);
                if (ok) n = interpolatedPoints.GetLength(0);
                return n;
            }
        }

        /// <summary>
        /// Returns the cached array itself on a hit, so callers share it and must not modify it. On
        /// a miss it copies _points into an n×2 float array, runs the base interpolation, and
        /// caches the result only on success. On failure the flag is cleared but the old array is
        /// kept.
        /// </summary>
        public bool GetRegionInterpolatedPoints(out float[,] regionInterpolatedPoints)
        {
            if (_regionInterpolatedPointsOK)
            {
                regionInterpolatedPoints = _regionInterpolatedPoins;
                return true;
            }
            int n = _points.GetLength(0);
            float[,] curvePoints = new float[n,2];
            int i=0;
            while (i<n)
            {
                curvePoints[i,0]=_points[i].X;
                curvePoints[i,1]=_points[i].Y;
                i++;
            }
            
            bool ok=GetInterpolatedPoints(curvePoints,out regionInterpolatedPoints);
			if (ok)
            {
                _regionInterpolatedPoins = regionInterpolatedPoints;
                _regionInterpolatedPointsOK = true;
            }
            else
            {
                _regionInterpolatedPointsOK = false;
            }
            return ok;
        }

        /// <summary>
        /// Samples every step-th interpolated point, optionally forcing the last sample in as the
        /// final entry. The length is ceil((n - dif) / step) + dif. For example, n = 10, step = 3
        /// with includeLast gives l = 4, filled from samples 0, 3, 6 and then 9. The result is null
        /// when interpolation fails.
        /// </summary>
        private void GetRegionReducedInterpolatedPoints(out Point[] reducedPoints, int step, bool includeLast)
        {
            float[,] regionInterpolatedPoints;
            Point[] rp = null;
			bool ok = GetRegionInterpolatedPoints(out regionInterpolatedPoints);
            if (ok)
            {
                int n = regionInterpolatedPoints.GetLength(0);
                int dif = (includeLast) ? 1 : 0;
                int l;
                // One sample yields a single entry. With includeLast the loop then runs zero times
                // and the final assignment fills it.
                if (n == 0) l = 0;
                else if (n == 1) l = 1;
                else l = (n - dif + step - 1) / step + dif;
                int j = 0;
                rp = new Point[l];
                for (int i = 0; i < n - dif; i += step)
                {
                    rp[j].X = (int) regionInterpolatedPoints[i, 0];
                    rp[j].Y = (int) regionInterpolatedPoints[i, 1];
					j++;
                }

				if (includeLast)
                {
                    rp[l-1].X = (int) regionInterpolatedPoints[n-1, 0];
                    rp[l - 1].Y = (int)regionInterpolatedPoints[n - 1, 1];
                }
            }
            reducedPoints = rp;
        }
        /// <summary>
        /// Convenience overload that discards the two offset curves.
        /// </summary>
        public bool GetRegionCrossSectionPoints(out float[,] crossSectionPoints, float crossSectionDistance, float crossSectionWidth)
        {
            float[,] offsetCurvePoints1;
            float[,] offsetCurvePoints2;
            bool ok = GetRegionCrossSectionPoints(out crossSectionPoints, crossSectionDistance, crossSectionWidth, out offsetCurvePoints1, out offsetCurvePoints2);
            return ok;
        }

        public bool GetRegionCrossSectionPoints(out float[,] crossSectionPoints, float crossSectionDistance, float crossSectionWidth, out float[,] offsetCurvePoints1, out float[,] offsetCurvePoints2)
        {
            crossSectionPoints = null;
            float[,] panoramicCurvePoints;
            // Converts the cross-section width into a half width in samples, truncated. For
            // example, width 20 at pixel width 0.25 gives 80 / 2 = 40.
            int halfWidth = (int)(crossSectionWidth / _pixelSize.Width / 2);
            bool ok = GetPanoramicOffsetCurves(out panoramicCurvePoints, out offsetCurvePoints1, out offsetCurvePoints2, halfWidth);
            if (ok)
            {
                // Half the slice-thickness step with integer division, so a step of 5 gives 2. The
                // cross-section view state must exist whenever the offset curves succeed.
                int halfThickness = PanoramicSettings.PanoramicStateDescriptor.csViewState.SliceThicknessStep / 2;
                ok = GetCrossSectionPoints(out crossSectionPoints, ref offsetCurvePoints1, ref offsetCurvePoints2, crossSectionDistance, halfThickness, _pixelSize.Width);
            }
            return ok;
        }
        
        /// <summary>
        /// Maps each control point to a sample index by walking forward along the interpolated
        /// curve. It stops where the squared distance first grows after being non-zero. For
        /// example, distances 25, 9, 1, 4 at j = 1..4 stop at j = 4, one past the closest sample.
        /// The walk resumes from there for the next point, so the indices never decrease.
        /// </summary>
        public void GetPanoramicProjectionPoints(out int[] projectionPts)
        {
            if (_regionPanoramicProjectionOK)
            {
                projectionPts = _regionProjectionPoints;
                _regionPanoramicProjectionOK = true;
                return;
            }
            int n = _points.GetLength(0);
            projectionPts = new int[n];
            float[,] regionPoints;
            bool ok = GetRegionInterpolatedPoints(out regionPoints);
            if (ok)
            {
                int m = regionPoints.GetLength(0);
                if (n > 1)
                {
                    int j = 1;
                    for (int i = 1; i <= n - 1; i++)
                    {
                        bool continueFlag = false;
                        // Reset for each control point. A zero distance counts as not started, so
                        // an exact hit keeps the walk going to the next sample.
                        int prevProjectionDist = 0;
                        while (!continueFlag && j < m)
                        {
                            int projectionDist = (int)(Math.Pow((regionPoints[j, 0] - _points[i].X), 2) + Math.Pow((regionPoints[j, 1] - _points[i].Y), 2));
                            if (projectionDist > prevProjectionDist && prevProjectionDist != 0)
                            {
                                continueFlag = true;
                            }
                            prevProjectionDist = projectionDist;
                            j++;
                        }
                        // If the walk reached the end without the distance rising, the entry stays
                        // 0.
                        if (continueFlag)
                        {
                            projectionPts[i] = j - 1;
                        }
                    }
                    // The endpoints are fixed rather than searched: the first is 1 and the last is
                    // the sample count, one past the final index.
                    projectionPts[0] = 1;
                    projectionPts[n - 1] = m;
                }
                else
                {
                    projectionPts[0] = 1;
                }
                _regionProjectionPoints = projectionPts;
                _regionPanoramicProjectionOK = true;
            }
            else
            {
                // On interpolation failure the cache and the output are both null, which
                // InsertPoint checks before using them.
                _regionPanoramicProjectionOK = false;
                projectionPts = null;
                _regionProjectionPoints = projectionPts;
            }
        }
        
        /// <summary>
        /// Convenience overload that discards the interpolated curve.
        /// </summary>
        public bool GetPanoramicOffsetCurves(out float[,] offsetCurvePoints1, out float[,] offsetCurvePoints2, int halfThickness)
        {
            float[,] panoramicCurvePoints;
            bool ok = GetPanoramicOffsetCurves(out panoramicCurvePoints, out offsetCurvePoints1, out offsetCurvePoints2, halfThickness);
            return ok;
        }

        public bool GetPanoramicOffsetCurves(out float[,] panoramicCurvePoints, out float[,] offsetCurvePoints1, out float[,] offsetCurvePoints2, int halfThickness)
        {
            offsetCurvePoints1=null;
            offsetCurvePoints2=null;
            float[,] regionPoints;
            bool ok = GetRegionInterpolatedPoints(out regionPoints);
            if (ok)
            {
                ok = GetRegionOffsetCurves(regionPoints, out offsetCurvePoints1, out offsetCurvePoints2, halfThickness);
            }
            // The interpolated curve is returned even when the offset computation fails. The
            // offset outputs stay null if interpolation itself failed.
            panoramicCurvePoints = regionPoints;
            return ok;
        }
        
        /// <summary>
        /// Stores the offset curves and the half thickness in fields whatever the result, so the
        /// fields always hold the outcome of the latest call.
        /// </summary>
        public bool GetRegionOffsetCurves(float[,] regionCurvePoints, out float[,] offsetCurvePoints1, out float[,] offsetCurvePoints2, int halfThickness)
        {
            bool ok=GetOffsetCurves(regionCurvePoints, out offsetCurvePoints1, out offsetCurvePoints2, halfThickness);
            _offsetCurvePoints1 = offsetCurvePoints1;
            _offsetCurvePoints2 = offsetCurvePoints2;
            _halfThickness = halfThickness;
            return ok;
        }
        
        protected override void ReverseRegionPointsIfNecessary()
        {
            if (_points == null) return;
            if (_points.Length == 0) return;
            int n = _points.Length - 1;
            Point p1 = _points[0];
            Point p2 = _points[n];
            // Reverses the control points when the first one lies more than 3 units to the right
            // of the last, so the curve runs left to right. For example, first X 200 and last X 50
            // triggers a reversal.
            if (p1.X - p2.X > 3)
            {
                // Swaps mirrored pairs up to the middle. With 5 points (n = 4) it swaps 0↔4 and
                // 1↔3, then swaps 2 with itself. With 4 points (n = 3) it swaps 0↔3 and 1↔2.
                for (int i = 0; i <= n / 2; i++)
                {
                    p1 = _points[i];
                    p2 = _points[n-i];
                    _points[i] = p2;
                    _points[n-i] = p1;
                }
            }
        }
        protected override void CustomFinalizePanoramicRegion()
        {
            // Turns the slice-thickness step back into a length. For example, step 4 at pixel
            // width 0.25 gives 1.0.
            PanoramicSettings.ObliqueThickness = PanoramicSettings.PanoramicStateDescriptor.SliceThicknessStep * PixelSize.Width;
            FirstDisplay = true;
        }
        protected override void CustomDrawPoints2D(Graphics gr, Rectangle clientRectangle, Point pan, double zoom)
        {
            // Control points are drawn when enabled, and also whenever the region is selected or
            // being edited.
            if (ShowControlPoints || Selected || RegState == RegionState.Editing) DrawEllipticPoints(gr, clientRectangle, pan, zoom);
        }
        #endregion aux methods
        
        #region serialization
			// Load: CustomLoadPanoramicSettingsFromXML
			// Save: CustomSavePanoramicSettingsToXml
			#region auxiliaria
				protected override void CustomLoadPanoramicSettingsFromXML(XmlNode node)
				{
				    // Builds a fresh descriptor with its view state and cross-section state. Any
				    // attribute missing from the node keeps the default of these new objects, not
				    // the region's previous settings.
				    XmlAttribute attr;
				    PanoramicSettingsDescriptor panState = new PanoramicSettingsDescriptor();             
					panState.PanoramicStateDescriptor = new ViewState();
					panState.PanoramicStateDescriptor.csViewState = new CSViewState();
					
					attr = node.Attributes["ShowControlPoints"];
					if (attr!=null)
					{
						ShowControlPoints = Convert.ToBoolean(attr.Value);
					}
					
					attr = node.Attributes["PanoramicCrossSectionCurrent"];
					// Most lengths are parsed with ViewParams.USDataParser. Pan and Zoom use
					// Convert, which follows the current culture.
					if (attr != null) CrossSectionCurrent = ViewParams.USDataParser.GetSingle(attr.Value);
				    
					attr = node.Attributes["CrossSectionColumnsNumber"];
	                if (attr!=null) panState.PanoramicStateDescriptor.csViewState.NumberOfColumns = Convert.ToInt16(attr.Value);

					attr = node.Attributes["CrossSectionRowsNumber"];
	                if (attr != null) panState.PanoramicStateDescriptor.csViewState.NumberOfRows = Convert.ToInt16(attr.Value);

					attr = node.Attributes["CrossSectionThickness"];
	                if (attr!=null)
					{
						// Thickness is stored as a length and converted back to an integer step by
						// dividing by the pixel width. For example, 1.0 / 0.25 = 4.
						// Convert.ToInt16 rounds to the nearest integer, with halves going to the
						// even value.
						panState.PanoramicStateDescriptor.csViewState.SliceThicknessStep = Convert.ToInt16(ViewParams.USDataParser.GetSingle(attr.Value) / PixelSize.Width);
						panState.PanoramicStateDescriptor.csViewState.SliceThickness = ViewParams.USDataParser.GetSingle(attr.Value);
					}
	
					attr = node.Attributes["CrossSectionWidth"];
	                if (attr != null) panState.PanoramicStateDescriptor.csViewState.Width = ViewParams.USDataParser.GetSingle(attr.Value);
	
					attr = node.Attributes["CrossSectionHeight"];
	                if (attr != null) panState.PanoramicStateDescriptor.csViewState.Height = ViewParams.USDataParser.GetSingle(attr.Value);
	                
					attr = node.Attributes["CrossSectionStep"];
	                // The pitch step is rebuilt from its length in the same way as the thickness
	                // step.
	                if (attr != null) panState.PanoramicStateDescriptor.csViewState.PitchStep = Convert.ToInt16(ViewParams.USDataParser.GetSingle(attr.Value) / PixelSize.Width);

					attr = node.Attributes["CrossSectionPitch"];
	                if (attr != null) panState.PanoramicStateDescriptor.csViewState.Pitch = ViewParams.USDataParser.GetSingle(attr.Value);
	                
					attr = node.Attributes["ObliqueThickness"];
	                if (attr != null)
					{
						// Oblique thickness is kept to at least one pixel width.
						panState.ObliqueThickness = Math.Max(PixelSize.Width, ViewParams.USDataParser.GetSingle(attr.Value));
					}
	            
	                attr = node.Attributes["Window"];
	                if(attr != null)
	                {
	                    if(panState.PanoramicStateDescriptor == null) panState.PanoramicStateDescriptor = new ViewState();
	                    panState.PanoramicStateDescriptor.Window = Convert.ToInt16(attr.Value);
	                }
	                
	                attr = node.Attributes["Level"];
	                if(attr != null)
	                {
	                    if(panState.PanoramicStateDescriptor == null) panState.PanoramicStateDescriptor = new ViewState();
	                    panState.PanoramicStateDescriptor.Level = Convert.ToInt16(attr.Value);
	                }
	                
	                attr = node.Attributes["Mip"];
	                if(attr != null)
	                {
	                    if(panState.PanoramicStateDescriptor == null) panState.PanoramicStateDescriptor = new ViewState();
	                    panState.PanoramicStateDescriptor.Mip = Convert.ToBoolean(attr.Value);
	                }
	
	                PointF pointf = new PointF(0, 0);
	                attr = node.Attributes["PanX"];
	                if(attr != null)
	                {
	                    pointf.X = Convert.ToSingle(attr.Value);
	                }
	                attr = node.Attributes["PanY"];
	                if(attr!=null)
	                {
	                    pointf.Y = Convert.ToSingle(attr.Value);
	                }
	                if(panState.PanoramicStateDescriptor == null) panState.PanoramicStateDescriptor = new ViewState();
	                // Pan is always assigned, and becomes (0,0) when both attributes are absent.
	                panState.PanoramicStateDescriptor.Pan = pointf;
	                
	                attr = node.Attributes["Zoom"];
	                if (attr != null)
	                {
	                    if(panState.PanoramicStateDescriptor == null) panState.PanoramicStateDescriptor = new ViewState();
	                    panState.PanoramicStateDescriptor.Zoom = Convert.ToDouble(attr.Value);
	                }
	            
	                FirstDisplay = false;
					
					// The panoramic slice step is derived from ObliqueThickness, either as loaded
					// or as the new descriptor's default, and rounded to an integer.
					panState.PanoramicStateDescriptor.SliceThicknessStep = Convert.ToInt32(panState.ObliqueThickness / PixelSize.Width);
	            
	                attr = node.Attributes["CrossSectionSelection"];
	                string strCS;
	                string[] strArray;
	                List<int> csToDisplay;
	                int csID;
	                if (attr != null)
	                {
	                    strCS = Convert.ToString(attr.Value);
	                    if (strCS!="")
	                    {
	                        // Parses a comma-separated list of cross-section IDs, so "3,7,12"
	                        // gives [3, 7, 12]. An empty string leaves the descriptor's default
	                        // selection.
	                        strArray = strCS.Split(',');
	                        csToDisplay = new List<int>();
	                        for (int one = 0; one <= strArray.GetUpperBound(0); one++)
	                        {
	                            csID = Convert.ToInt16(strArray[one]);
	                            csToDisplay.Add(csID);
	                        }
	                        panState.CrossSectionSelection = csToDisplay;
	                    }
	                }
					// Assigned through the property only after every field is filled, so the
					// settings-changed notification sees a complete descriptor.
					PanoramicSettings = panState;
				}
	            
				/// <summary>
				/// Writes settings as attributes on node. Nested values are written only when their
				/// descriptor level is non-null, and integer steps are written as step times pixel
				/// width so the loader can divide them back.
				/// </summary>
				protected override void CustomSavePanoramicSettingsToXml(XmlDocument doc, XmlNode node)
				{
				    XmlAttribute attr;
				
				    List<int> csList;
				    float valorPixelesMilimetros;
	
					attr = (XmlAttribute) doc.CreateNode(XmlNodeType.Attribute, "ShowControlPoints", null);
					attr.Value = ShowControlPoints.ToString();
					node.Attributes.Append(attr);
	
	                attr = (XmlAttribute) doc.CreateNode(XmlNodeType.Attribute, "PanoramicCrossSectionCurrent", null);
	                // The current distance is written with the invariant culture, matching the
	                // parser used when loading.
	                attr.Value = CrossSectionCurrent.ToString(Invariant);
	                node.Attributes.Append(attr);
	                if (PanoramicSettings != null)
					{
						attr = (XmlAttribute) doc.CreateNode(XmlNodeType.Attribute, "ObliqueThickness", null);
						attr.Value = PanoramicSettings.ObliqueThickness.ToString(Invariant);
						node.Attributes.Append(attr);
	                    attr = (XmlAttribute) doc.CreateNode(XmlNodeType.Attribute, "CrossSectionSelection", null);
	                    csList = PanoramicSettings.CrossSectionSelection;
	                    string csSelection="";
	                    if (csList!=null)
	                        if (csList.Count > 0)
	                        {
	                            foreach(int el in csList)
	                            {
	                                // Joins IDs with trailing commas, then removes the final
	                                // comma. So [3, 7, 12] gives "3,7,12", and a null or empty
	                                // list writes "".
	                                csSelection += el + ",";
	                            }
	                            csSelection = csSelection.Remove(csSelection.Length - 1, 1);
	                        }
	                    attr.Value = csSelection;
	                    node.Attributes.Append(attr);
						if (PanoramicSettings.PanoramicStateDescriptor != null)
						{
							attr = (XmlAttribute) doc.CreateNode(XmlNodeType.Attribute, "Window", null);
							attr.Value = PanoramicSettings.PanoramicStateDescriptor.Window.ToString();
							node.Attributes.Append(attr);

							attr = (XmlAttribute) doc.CreateNode(XmlNodeType.Attribute, "Level", null);
							attr.Value = PanoramicSettings.PanoramicStateDescriptor.Level.ToString();
							node.Attributes.Append(attr);
						
							attr = (XmlAttribute) doc.CreateNode(XmlNodeType.Attribute, "Mip", null);
							attr.Value = PanoramicSettings.PanoramicStateDescriptor.Mip.ToString();
							node.Attributes.Append(attr);
						
							attr = (XmlAttribute) doc.CreateNode(XmlNodeType.Attribute, "Zoom", null);
							attr.Value = PanoramicSettings.PanoramicStateDescriptor.Zoom.ToString();
							node.Attributes.Append(attr);
							
							attr = (XmlAttribute) doc.CreateNode(XmlNodeType.Attribute, "PanX", null);
							attr.Value = PanoramicSettings.PanoramicStateDescriptor.Pan.X.ToString();
							node.Attributes.Append(attr);
							attr = (XmlAttribute) doc.CreateNode(XmlNodeType.Attribute, "PanY", null);
							attr.Value = PanoramicSettings.PanoramicStateDescriptor.Pan.Y.ToString();
							node.Attributes.Append(attr);
							
							if (PanoramicSettings.PanoramicStateDescriptor.csViewState != null)
							{
								attr = (XmlAttribute) doc.CreateNode(XmlNodeType.Attribute, "CrossSectionColumnsNumber", null);
								attr.Value = PanoramicSettings.PanoramicStateDescriptor.csViewState.NumberOfColumns.ToString();
								node.Attributes.Append(attr);
							
								attr = (XmlAttribute) doc.CreateNode(XmlNodeType.Attribute, "CrossSectionRowsNumber", null);
								attr.Value = PanoramicSettings.PanoramicStateDescriptor.csViewState.NumberOfRows.ToString();
								node.Attributes.Append(attr);
							
								attr = (XmlAttribute) doc.CreateNode(XmlNodeType.Attribute, "CrossSectionThickness", null);
								// Written as a length. For example, step 4 at pixel width 0.25
								// writes "1", which the loader turns back into 4.
								valorPixelesMilimetros = PanoramicSettings.PanoramicStateDescriptor.csViewState.SliceThicknessStep * PixelSize.Width;
								attr.Value = valorPixelesMilimetros.ToString(Invariant);
								node.Attributes.Append(attr);
							
								attr = (XmlAttribute) doc.CreateNode(XmlNodeType.Attribute, "CrossSectionWidth", null);
								attr.Value = PanoramicSettings.PanoramicStateDescriptor.csViewState.Width.ToString(Invariant);
								node.Attributes.Append(attr);
							
								attr = (XmlAttribute) doc.CreateNode(XmlNodeType.Attribute, "CrossSectionHeight", null);
								attr.Value = PanoramicSettings.PanoramicStateDescriptor.csViewState.Height.ToString(Invariant);
								node.Attributes.Append(attr);
							
								attr = (XmlAttribute) doc.CreateNode(XmlNodeType.Attribute, "CrossSectionStep", null);
								valorPixelesMilimetros = PanoramicSettings.PanoramicStateDescriptor.csViewState.PitchStep * PixelSize.Width;
								attr.Value = valorPixelesMilimetros.ToString(Invariant);
								node.Attributes.Append(attr);
							
								attr = (XmlAttribute) doc.CreateNode(XmlNodeType.Attribute, "CrossSectionPitch", null);
								// Pitch is already a length and is written unscaled.
								valorPixelesMilimetros = PanoramicSettings.PanoramicStateDescriptor.csViewState.Pitch;
								attr.Value = valorPixelesMilimetros.ToString(Invariant);
								node.Attributes.Append(attr);
							}
						}	                
					}
				}
			#endregion auxiliaria

			/// <summary>
			/// Copies view defaults from panState into this region's settings, creating missing
			/// descriptors first. The csViewState is created on the passed-in panState itself when
			/// absent. Creating the settings through the property raises the settings-changed
			/// notification.
			/// </summary>
			public void SetPanoramicDefaultSettings(ViewState panState)
			{
				if (panState == null) return;
	            if (panState.csViewState == null) panState.csViewState = new CSViewState();
				if (PanoramicSettings==null) PanoramicSettings = new PanoramicSettingsDescriptor();
				
	            if (PanoramicSettings.PanoramicStateDescriptor == null)
	            {
	                PanoramicSettings.PanoramicStateDescriptor = new ViewState();
	                PanoramicSettings.PanoramicStateDescriptor.csViewState = new CSViewState();
	            }
	            PanoramicSettings.PanoramicStateDescriptor.Mip = panState.Mip;
				PanoramicSettings.PanoramicStateDescriptor.Window = panState.Window;
				PanoramicSettings.PanoramicStateDescriptor.Level = panState.Level;
				PanoramicSettings.PanoramicStateDescriptor.SliceThicknessStep = panState.SliceThicknessStep;
				// Oblique thickness is recomputed from the copied step, so it stays consistent
				// with SliceThicknessStep.
				PanoramicSettings.ObliqueThickness = panState.SliceThicknessStep * _pixelSize.Width;
				PanoramicSettings.PanoramicStateDescriptor.csViewState.Copy(panState.csViewState);
			}
        #endregion serialization
    }
}
