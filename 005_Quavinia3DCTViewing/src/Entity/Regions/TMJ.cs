/*
 * Keeps two line segments on an image, one per side, each with its own panoramic and cross-section
 * settings, current cross-section distance and cached interpolated points. Which stored pair is
 * the left side is worked out on every call from the X positions of the points: the pair lying
 * further right is Left. Painting, hit testing, moving and the cross-section geometry all turn a
 * side into its pair of points, interpolate that pair through base-class helpers and read that
 * side's cross-section view state. The region starts with two points and gets four when it is
 * finalized, which mirrors the first pair across the picture width; most of the geometry works
 * only once four points exist. Settings are written to XML attributes and read back from them,
 * with step counts stored as distances and converted by the pixel width.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Viewing;
using Quavinia.Common.Resources;
using static Quavinia._3DCT.Viewing.ViewParams;

namespace Quavinia._3DCT.Viewing.Entity.Regions {
   // class for saving left and right TMJ CS cross section parameters
   // drawing TMJ lines and cross section position mark lines
   public class TMJ : PanoramicRegion {
       public event PanoramicRegionCSDisplayDelegate CSCurrentLeftChanged;
       public event PanoramicRegionCSDisplayDelegate CSCurrentRightChanged;

       /// <summary>
       /// Per-side flags that GetRegionInterpolatedPoints sets when the last interpolation for that
       /// side succeeded; CustomSaveRegionPointsState clears both of them.
       /// </summary>
       protected bool _regionInterpolatedPointsLeftOK;
       protected bool _regionInterpolatedPointsRightOK;
       /// <summary>
       /// Per-side settings, created empty by the constructor, replaced whole by XML loading and
       /// filled by SetPanoramicDefaultSettings; GetPanoramicSettings hands out these same
       /// references, so callers share and can change them.
       /// </summary>
       private PanoramicSettingsDescriptor _panoramicSettingsLeft;
       private PanoramicSettingsDescriptor _panoramicSettingsRight;
       /// <summary>
       /// Current cross-section position along each side's line, as a distance in the units of
       /// PixelSize.Width; SetCentralCS derives it as a point count times the pixel width, and
       /// PaintCrossSectionMarks draws the dashed mark at it.
       /// </summary>
       private float _crossSectionCurrentLeft;
       private float _crossSectionCurrentRight;
       /// <summary>
       /// Last successful interpolation of each side's two points; a later failed interpolation
       /// keeps the old array and clears only the matching OK flag.
       /// </summary>
       protected float[,] _regionInterpolatedPoinsLeft;
       protected float[,] _regionInterpolatedPoinsRight;

       // return cs image numbers for selected TMJPoint
       public List<int> GetCSDisplay(TMJPoints tmjPoints) {
          // The point count comes from GetNumberOfInterpolatedPoints, which runs the interpolation
          // again and refreshes the side's cache before the base overload gets the settings and
          // the current distance.
          return GetCSDisplay(GetPanoramicSettings(tmjPoints), GetCrossSectionCurrent(tmjPoints), GetNumberOfInterpolatedPoints(tmjPoints));
       }

       // save DefaultRegionPointsState for left and right TMJ CS region
       private void SaveRegionPointsState(bool isOK) {
          _regionInterpolatedPointsLeftOK = isOK;
          _regionInterpolatedPointsRightOK = isOK;
       }

       // save DefaultRegionPointsState
       protected override void CustomSaveRegionPointsState() {
          // Saving the point state marks both sides' cached interpolation as stale; the next
          // GetRegionInterpolatedPoints call for a side recomputes it and sets that side's flag
          // again.
          SaveRegionPointsState(false);
       }

       // get PanoramicSettings for selected TMJPoints
       public PanoramicSettingsDescriptor GetPanoramicSettings(TMJPoints tmjPoints) {
          // Any side other than Left or Right gets null, so callers that dereference the result
          // must pass a real side.
          switch (tmjPoints) {
             case TMJPoints.Left:
                return _panoramicSettingsLeft;
             case TMJPoints.Right:
                return _panoramicSettingsRight;

             default:
                return null;
          }
       }

       // save PanoramicSettings for TMJ
       public void SetPanoramicSettings(PanoramicSettingsDescriptor panoramicSettings, TMJPoints tmjPoints) {
          // Stores the caller's descriptor itself, not a new one, and notifies through
          // FirePanoramicSettingsChanged; an unknown side is ignored and nothing is raised.
          switch (tmjPoints) {
             case TMJPoints.Left:
                _panoramicSettingsLeft = panoramicSettings;
                FirePanoramicSettingsChanged();
                break;
             case TMJPoints.Right:
                _panoramicSettingsRight = panoramicSettings;
                FirePanoramicSettingsChanged();
                break;
             default:
                break;
          }
       }

       // get CrossSectionCurrent value for selected TMJPoints
       public float GetCrossSectionCurrent(TMJPoints tmjPoints) {
          // An unknown side reads as distance 0.
          switch (tmjPoints) {
             case TMJPoints.Left:
                return _crossSectionCurrentLeft;
             case TMJPoints.Right:
                return _crossSectionCurrentRight;

             default:
                return 0;
          }
       }

       // save CrossSectionCurrent for selected TMJPoints
       public void SetCrossSectionCurrent(float currentCS, TMJPoints tmjPoints) {
          // The stored value changes only when the new one differs; an unknown side changes
          // nothing.
          switch (tmjPoints) {
             case TMJPoints.Left:
                if (currentCS != _crossSectionCurrentLeft) {
                   _crossSectionCurrentLeft = currentCS;
                }
                break;
             case TMJPoints.Right:
                if (currentCS != _crossSectionCurrentRight) {
                   _crossSectionCurrentRight = currentCS;
                }
                break;

             default:
                break;
          }
       }

       // set central cross section for left and right TMJ CS region
       protected override void SetCentralCrossSection() {
          // The two sides are centred one after the other and independently; a side whose view
          // state is missing or whose pitch step is zero keeps its current distance.
          SetCentralCS(TMJPoints.Left);
          SetCentralCS(TMJPoints.Right);
       }


       // set central cross section for selected TMJ CS region
       private void SetCentralCS(TMJPoints tmjPoints) {
          // width stays 0 for any side other than Left or Right, so the check below returns early
          // for such a side.
          float width = 0;
          switch (tmjPoints) {
             case TMJPoints.Left:
                if (_panoramicSettingsLeft.PanoramicStateDescriptor == null || _panoramicSettingsLeft.PanoramicStateDescriptor.csViewState == null) {
                   return;
                }

                // The product is only tested against zero: a zero pitch step or zero pixel width
                // means there is no stepping to centre on, and the method returns without touching
                // the distance.
                width = _panoramicSettingsLeft.PanoramicStateDescriptor.csViewState.PitchStep * PixelSize.Width;
                break;
             case TMJPoints.Right:
                if (_panoramicSettingsRight.PanoramicStateDescriptor == null || _panoramicSettingsRight.PanoramicStateDescriptor.csViewState == null) {
                   return;
                }
                width = _panoramicSettingsRight.PanoramicStateDescriptor.csViewState.PitchStep * PixelSize.Width;
                break;
          }


          if (width == 0) {
             return;
          }

          float[,] regPts;
          // Interpolation also refreshes the side's cache; with only the two initial points it
          // fails and the current distance is left unchanged.
          bool ok = GetRegionInterpolatedPoints(out regPts, tmjPoints);
          if (ok) {
             int numPts = regPts.GetLength(0);
             // numPts / 2 is integer division done before the float multiply, so the centre falls
             // on a whole point index: 41 points at pixel width 0.25 give 20 * 0.25 = 5.0, and 40
             // points also give 5.0.
             float csCurrent = numPts / 2 * _pixelSize.Width;
             SetCrossSectionCurrent(csCurrent, tmjPoints);
          }

       }

       // implementation of IRegion - performs paint of TMJ region
       public override void CustomPaint2D(Graphics gr, Rectangle clientRectangle, Point pan, double zoom) {
          // Nothing is painted until the region has points.
          if (_points == null) {
             return;
          }

          // paint left and right TMJ lines
          PaintTMJ(gr, clientRectangle, pan, zoom, TMJPoints.Left);
          PaintTMJ(gr, clientRectangle, pan, zoom, TMJPoints.Right);

          // paint hash marks - if needed
          if(ShowHashMarks)
             PaintHashMarks(gr, clientRectangle, pan, zoom);

          // The dashed cross-section marks are drawn last, after the lines and the optional hash
          // marks, so they sit on top of them.
          PaintCrossSectionMarks(gr, clientRectangle, pan, zoom);
          
       }

       // paint sigle TMJ lines
       private void PaintTMJ(Graphics gr, Rectangle clientRectangle, Point pan, double zoom, TMJPoints tmjPoints) {
          // Before finalization there is only one pair, so both sides resolve to index 0 and the
          // same segment is drawn twice.
          int startIndex = GetTMJPointsStartIndex(tmjPoints);
          if (startIndex >= 0) {
             PointF pt1 = GetClient(new Point(_points[startIndex].X, _points[startIndex].Y), clientRectangle, pan, zoom);
             PointF pt2 = GetClient(new Point(_points[startIndex + 1].X, _points[startIndex + 1].Y), clientRectangle, pan, zoom);
             gr.DrawLine(_pen, pt1, pt2);

             // The medial marker is placed from the client-space endpoints, so it follows pan and
             // zoom.
             DrawMedialSign(gr, zoom, pt1, pt2, tmjPoints); 
          }
       }

       // draw Medial sign
       private void DrawMedialSign(Graphics gr, double zoom, PointF pt1, PointF pt2, TMJPoints tmjPoints) {
          // With only the initial two points (upper bound 1) no marker is drawn; it appears once
          // the region has been finalized to four points.
          if (_points.GetUpperBound(0) < 2)
             return;
          // The font size scales with zoom, 9 points at zoom 1 and 18 at zoom 2; the font and
          // brush made here are disposed at the end of the method.
          Font drawFont = new Font("Arial", (float)(9 * zoom), FontStyle.Bold);
          SolidBrush drawBrush = new SolidBrush(ForeColor);
          PointF ptMin;
          PointF ptMax;
          // Orders the endpoints by screen X, so ptMin is the leftmost end and ptMax the
          // rightmost; with equal X, pt2 becomes ptMin.
          if (pt1.X < pt2.X) {
             ptMin = pt1;
             ptMax = pt2;
          } else {
             ptMin = pt2;
             ptMax = pt1;
          }
          // The text height is used to lift the marker above an endpoint, because DrawString
          // places the top-left corner of the text at the given point.
          SizeF sizeOfMarker = gr.MeasureString("M", drawFont);
          switch (tmjPoints) {
             case TMJPoints.Left:
                // The left side marks its leftmost end: when that end is lower on screen than the
                // other (greater Y, as screen Y grows downward) the text hangs below the point,
                // otherwise it is lifted to sit above it.
                if (ptMin.Y > ptMax.Y)
                   gr.DrawString("M", drawFont, drawBrush, ptMin);
                else
                   gr.DrawString("M", drawFont, drawBrush, new PointF(ptMin.X, ptMin.Y - sizeOfMarker.Height));
                break;
             case TMJPoints.Right:
                // The right side marks its rightmost end by the same rule: below the point when
                // that end is the lower one, lifted above it otherwise.
                if (ptMax.Y > ptMin.Y)
                   gr.DrawString("M", drawFont, drawBrush, ptMax);
                else
                   gr.DrawString("M", drawFont, drawBrush, new PointF(ptMax.X, ptMax.Y - sizeOfMarker.Height));
                break;
          }

          drawFont.Dispose();
          drawBrush.Dispose();
       }

       // paint hash marks for ObliqueThickness
       private void PaintHashMarks(Graphics gr, Rectangle clientRectangle, Point pan, double zoom) {
          // Hash marks are drawn for each side separately, each from that side's own cross-section
          // view state.
          PaintHM(gr, clientRectangle, pan, zoom, TMJPoints.Left);
          PaintHM(gr, clientRectangle, pan, zoom, TMJPoints.Right);
       }

       /// <summary>
       /// Draws a cross line over a side's segment at every 5 units of distance along it, using the
       /// cross-section geometry at each of those distances.
       /// </summary>
       private void PaintHM(Graphics gr, Rectangle clientRectangle, Point pan, double zoom, TMJPoints tmjPoints) {

          float width;

          // Any side other than Left takes the right settings; the view-state chain is read
          // without null checks, so both sides need a PanoramicStateDescriptor with a csViewState
          // before hash marks are shown.
          if (tmjPoints == TMJPoints.Left)
             width = _panoramicSettingsLeft.PanoramicStateDescriptor.csViewState.Width;
          else
             width = _panoramicSettingsRight.PanoramicStateDescriptor.csViewState.Width;

          float len;

          float[,] regPtsPanoramic;
          bool ok = GetRegionInterpolatedPoints(out regPtsPanoramic, tmjPoints);
          if (ok) {
             float oldPenWidthPanoramic = _pen.Width;
             // The shared pen is thinned to a fifth of its width for the hash lines and set back
             // to the saved width after the loop.
             _pen.Width = _pen.Width / 5.0f;
             int numPtsPanoramic = regPtsPanoramic.GetLength(0);
             // The loop bound is the line length as a distance, interpolated points times pixel
             // width: 100 points at pixel width 0.25 give a bound of 25, so marks are drawn at
             // distances 0, 5, 10, 15 and 20.
             for (int i = 0; i < numPtsPanoramic * _pixelSize.Width; i += 5) {
                if (i == 0)
                   len = 7;
                else if (i % 25 == 0)
                   len = width;
                else
                   len = width / 2.0f;
                float[,] offsetCurvePoints1;
                // Each distance gets its own cross-section line from GetRegionCrossSectionPoints,
                // which repeats the interpolation and offset-curve work for every mark.
                ok = GetRegionCrossSectionPoints(out offsetCurvePoints1, i, tmjPoints);
                if (ok) {
                   int num = offsetCurvePoints1.GetUpperBound(0);
                   // The line runs from row 1 to the last row of the cross-section points, as in
                   // PaintCrossSectionMarks; coordinates are truncated to ints before conversion
                   // to client space.
                   PointF ptFirst = GetClient(new Point((int)offsetCurvePoints1[1, 0], (int)offsetCurvePoints1[1, 1]), clientRectangle, pan, zoom);
                   PointF ptSecond = GetClient(new Point((int)offsetCurvePoints1[num, 0], (int)offsetCurvePoints1[num, 1]), clientRectangle, pan, zoom);
                   gr.DrawLine(_pen, ptFirst, ptSecond);
                  
                   // draw text if needed
                   PrintHashmarksText(gr, clientRectangle, pan, zoom, i, ptFirst, ptSecond);
                }
             }
             _pen.Width = oldPenWidthPanoramic;
          }
       }

       // paint cross section marking lines  - dashed line
       private void PaintCrossSectionMarks(Graphics gr, Rectangle clientRectangle, Point pan, double zoom) {
          float[,] offsetCurvePoints1;
          // A separate dashed pen at half the region pen's width, using the same brush, marks the
          // current cross section; it is disposed at the end of the method.
          Pen CPpen = new Pen(_pen.Brush, _pen.Width / 2.0f);
          // Dash pattern values are in multiples of the pen width, so {2, 2} gives dashes and gaps
          // each twice the pen width long.
          float[] dashValues = { 2, 2 };
          CPpen.DashPattern = dashValues;
          // Each side's mark sits at that side's current distance; a side whose settings lack a
          // view state, or whose interpolation fails, is skipped.
          bool ok = GetRegionCrossSectionPoints(out offsetCurvePoints1, GetCrossSectionCurrent(TMJPoints.Left), TMJPoints.Left);
          if (ok) {
             int num = offsetCurvePoints1.GetUpperBound(0);
             PointF pt1 = GetClient(new Point((int)offsetCurvePoints1[1, 0], (int)offsetCurvePoints1[1, 1]), clientRectangle, pan, zoom);
             PointF pt2 = GetClient(new Point((int)offsetCurvePoints1[num, 0], (int)offsetCurvePoints1[num, 1]), clientRectangle, pan, zoom);
             gr.DrawLine(CPpen, pt1, pt2);
          }

          // The right side repeats the same steps at its own current distance.
          ok = GetRegionCrossSectionPoints(out offsetCurvePoints1, GetCrossSectionCurrent(TMJPoints.Right), TMJPoints.Right);
          if (ok) {
             int num = offsetCurvePoints1.GetUpperBound(0);
             PointF pt1 = GetClient(new Point((int)offsetCurvePoints1[1, 0], (int)offsetCurvePoints1[1, 1]), clientRectangle, pan, zoom);
             PointF pt2 = GetClient(new Point((int)offsetCurvePoints1[num, 0], (int)offsetCurvePoints1[num, 1]), clientRectangle, pan, zoom);
             gr.DrawLine(CPpen, pt1, pt2);
          }
          CPpen.Dispose();
       }

       #region Constructor

       // which TMJ line was chosen with mouse click
       private TMJPoints _overTMJLine = TMJPoints.None;

       // standard costructor for TMJ class
       public TMJ(Point firstPoint, Point secondPoint) {
          // Places the region on frame 0 of the axial view and passes on the PixelSize value the
          // object holds at that moment.
          FrameDescriptor desc = new FrameDescriptor {FrameNumber = 0, View = DICOMLib.SliceType.Axial};
          TMJConstructor(firstPoint, secondPoint, desc, PixelSize);
       }

       // costructor for TMJ class
       public TMJ(Point firstPoint, Point secondPoint, FrameDescriptor desc, SizeF pixelSize) {
          TMJConstructor(firstPoint, secondPoint, desc, pixelSize);
       }

       // constructor body
       private void TMJConstructor(Point firstPoint, Point secondPoint, FrameDescriptor desc, SizeF pixelSize) {
          int pict_width = 0;
          FirePictureWidthNeeded(ref pict_width);

          _type = "TMJ";
          // The region starts as a single two-point line; the second pair is added only by
          // CustomFinalizePanoramicRegion, and until then the side-based methods all work on this
          // one pair.
          Points = new Point[2];
          _points[0] = new Point(firstPoint.X, firstPoint.Y);
          _points[1] = new Point(secondPoint.X, secondPoint.Y);

          // Each side gets its own fresh settings object and an empty interpolation cache, so
          // nothing is shared between sides.
          _panoramicSettingsLeft = new PanoramicSettingsDescriptor();
          _panoramicSettingsRight = new PanoramicSettingsDescriptor();

          _regionInterpolatedPointsLeftOK = false;
          _regionInterpolatedPoinsLeft = null;
          _regionInterpolatedPointsRightOK = false;
          _regionInterpolatedPoinsRight = null;
          FrameDesc = desc;
          ForeColor = GetRegionDefaultColor(_type);
          PixelSize = pixelSize;
          _showHashMarks = false;
          // Each region gets a new GUID string as its ID.
          RegionID = System.Guid.NewGuid().ToString();
       }

       #endregion


       #region IRegion Members

       // perform check for selcting a point within a region - implemenation of IRegion interface
       public override bool IsOver(Point pt) {
          // get a rectangle - construct GraphicsPath
          bool result = IsOverPoint(pt, TMJPoints.Left);
          // The left line is tested first, so where both selection frames overlap the left side
          // wins; the side hit is kept in _overTMJLine for Move, and None is stored when neither
          // is hit.
          if (result) _overTMJLine = TMJPoints.Left;
          else {
             result = IsOverPoint(pt, TMJPoints.Right);
             _overTMJLine = result ? TMJPoints.Right : TMJPoints.None;
          }

          return result;
       }

       // reset TMJ mouse selection
       protected override void SetCustomActionCompletedRegionState() {
          // Clearing the chosen side when an action completes makes Move do nothing until IsOver
          // picks a side again.
          _overTMJLine = TMJPoints.None;
       }
 
       // draw points
       protected override void CustomDrawPoints2D(Graphics gr, Rectangle clientRectangle, Point pan, double zoom) {
          // draw points with cross if necessary
          DrawCrossPoints(gr, clientRectangle, pan, zoom);
       }
        
       // method for moving TMJ region
       public  void Move(Point toMove) {
          // Move needs a side chosen by IsOver; with none chosen the points stay put and FireMoved
          // is not called.
          if (_overTMJLine == TMJPoints.None) return;
          int overLineStartIndex = GetTMJPointsStartIndex(_overTMJLine);
          Point[] pts;
          GetOriginalRegionPoints(out pts);
          // Only the two points of the chosen side move; the other line keeps its place.
          for (int reg = overLineStartIndex; reg <= overLineStartIndex + 1; reg++) {
             _points[reg].X = pts[reg].X + toMove.X;
             _points[reg].Y = pts[reg].Y + toMove.Y;
          }
          FireMoved();
       }


       #endregion

       // move last point
       protected override void CustomSetLastPoint(Point pt) {
          // While the region is being drawn the second point follows the given position; when four
          // points exist, the fourth is placed 100 units to the right of it.
          _points[1] = new Point(pt.X, pt.Y);
          if (_points.GetUpperBound(0) == 3)
             _points[3] = new Point(pt.X + 100, pt.Y);
       }

       // is left or right TMJ line was chosen with mouse click
       private bool IsOverPoint(Point pt, TMJPoints tmjPoints) {
          // Hit testing builds a four-corner polygon around the side's segment and asks a GDI+
          // Region whether the point lies inside it; the using blocks dispose the path and the
          // region.
          Point[] offsetPoints = new Point[4];
          // For a zero-length segment GetRegOffsetPoints returns early and all four corners stay
          // at (0, 0).
          GetRegOffsetPoints(offsetPoints, tmjPoints);
          byte[] types = { 1, 1, 1, 1 };
          using (GraphicsPath gp = new GraphicsPath()) {
             gp.AddPolygon(offsetPoints);
             using (System.Drawing.Region rg = new System.Drawing.Region(gp)) {
                if (rg.IsVisible(pt)) return true;
             }
          }
          return false;
       }

       // get frame around TMJ line -> for selecion with mouse
       private void GetRegOffsetPoints(Point[] offsetPts, TMJPoints tmjPoints) {
          // A and B are the unit direction components of the segment, dy and dx over its length,
          // so (-A, B) is a unit normal and each corner sits 2 units to one side of an endpoint,
          // giving a frame 4 units wide.
          int tmjStartIndex = GetTMJPointsStartIndex(tmjPoints);
          Point pt1 = _points[tmjStartIndex];
          Point pt2 = _points[tmjStartIndex + 1];

          double len = System.Convert.ToDouble(System.Math.Sqrt((double)((pt1.X - pt2.X) * (pt1.X - pt2.X) + (pt1.Y - pt2.Y) * (pt1.Y - pt2.Y))));
          if (len == 0.0) return;
          double A = (pt2.Y - pt1.Y) / len;
          double B = (pt2.X - pt1.X) / len;
          // Example: pt1 (0, 0) and pt2 (10, 0) give len 10, A 0 and B 1, so the corners are (0,
          // 2), (0, -2), (10, -2) and (10, 2), in order around the segment.
          offsetPts[0].X = System.Convert.ToInt32(System.Math.Round(-A * 2.0 + pt1.X));
          offsetPts[0].Y = System.Convert.ToInt32(System.Math.Round(B * 2.0 + pt1.Y));
          offsetPts[1].X = System.Convert.ToInt32(System.Math.Round(A * 2.0 + pt1.X));
          offsetPts[1].Y = System.Convert.ToInt32(System.Math.Round(-B * 2.0 + pt1.Y));
          offsetPts[2].X = System.Convert.ToInt32(System.Math.Round(A * 2.0 + pt2.X));
          offsetPts[2].Y = System.Convert.ToInt32(System.Math.Round(-B * 2.0 + pt2.Y));
          offsetPts[3].X = System.Convert.ToInt32(System.Math.Round(-A * 2.0 + pt2.X));
          offsetPts[3].Y = System.Convert.ToInt32(System.Math.Round(B * 2.0 + pt2.Y));
       }

       // method for determining region visibility
       public override bool IsVisible(FrameDescriptor desc) {
          // The region shows only on frames whose view type equals that of its own frame
          // descriptor, and only while Visible is set; the frame number is not compared.
          if (desc.View == FrameDesc.View && Visible) return true;

          return false;
       }

       #region Additional methods and properties

       // get start point for left or right TMJ line
       private int GetTMJPointsStartIndex(TMJPoints tmjPoints) {
          // With fewer than four points there is one pair, and every side maps to index 0.
          if (_points.GetUpperBound(0) > 1) {
             switch (tmjPoints) {
                case TMJPoints.Left:
                   // The pair whose X values add up to more, the one further right in the image,
                   // is the Left side: pairs at X 300/320 and 100/120 give sums 620 and 220, so
                   // Left starts at 0 and Right at 2; on a tie, Left maps to 2 and Right to 0.
                   if (_points[0].X + _points[1].X > _points[2].X + _points[3].X)
                      return 0;
                   return 2;

                case TMJPoints.Right:
                   if (_points[0].X + _points[1].X > _points[2].X + _points[3].X)
                      return 2;
                   return 0;
                // Unknown sides map to the first pair.
                default:
                   return 0;
             }
          }
          return 0;
       }

       // get regions interpolated points
       public bool GetRegionInterpolatedPoints(out float[,] regionInterpolatedPoints, TMJPoints tmjPoints) {
          bool result = false;
          // Interpolation needs the finalized four-point region; with two points the output is
          // null and the side is marked not OK.
          if (_points.GetUpperBound(0) == 3) {
             int tmjStartIndex = GetTMJPointsStartIndex(tmjPoints);
             // The side's two endpoints are packed into a 2x2 array of (x, y) rows for the base
             // GetInterpolatedPoints; the rows of its result are what the rest of the class counts
             // as points along the line.
             float[,] pts = new float[2,2];
             for (int i = 0; i < 2; i++) {
                pts[i, 0] = _points[i + tmjStartIndex].X;
                pts[i, 1] = _points[i + tmjStartIndex].Y;
             }

             result = GetInterpolatedPoints(pts, out regionInterpolatedPoints);
          }
          else {
             regionInterpolatedPoints = null;
          }

          // On success the side's cache and flag are refreshed; on failure only the flag is
          // cleared and the old array stays. Sides other than Left or Right change no cache.
          if (tmjPoints == TMJPoints.Left) {
             if (result) {
                _regionInterpolatedPoinsLeft = regionInterpolatedPoints;
                _regionInterpolatedPointsLeftOK = true;
             }
             else {
                _regionInterpolatedPointsLeftOK = false;
             }
          }
          else if (tmjPoints == TMJPoints.Right) {
             if (result) {
                _regionInterpolatedPoinsRight = regionInterpolatedPoints;
                _regionInterpolatedPointsRightOK = true;
             }
             else {
                _regionInterpolatedPointsRightOK = false;
             }
          }

          return result;
       }

       // get OffsetCurves for regions interpolated points for left or right TMJ
       public bool GetPanoramicOffsetCurves(out float[,] offsetCurvePoints1, out float[,] offsetCurvePoints2, int halfThickness, TMJPoints tmjPoints) {
          float[,] dummy;
          return GetPanoramicOffsetCurves(out dummy, out offsetCurvePoints1, out offsetCurvePoints2, halfThickness, tmjPoints);
       }

       // get OffsetCurves for regions interpolated points for left or right TMJ
       public bool GetPanoramicOffsetCurves(out float[,] panoramicCurvePoints, out float[,] offsetCurvePoints1, out float[,] offsetCurvePoints2, int halfThickness, TMJPoints tmjPoints) {
          // Both offset curves stay null unless interpolation and GetOffsetCurves both succeed;
          // the interpolated points are still handed out when only the offset step fails.
          offsetCurvePoints1 = null;
          offsetCurvePoints2 = null;
          float[,] regInterPoints;
          bool result = GetRegionInterpolatedPoints(out regInterPoints, tmjPoints);
          if (result) {
             // halfThickness goes straight to GetOffsetCurves; GetRegionCrossSectionPoints derives
             // it in pixels from the cross-section width.
             result = GetOffsetCurves(regInterPoints, out offsetCurvePoints1, out offsetCurvePoints2, halfThickness);
          }

          panoramicCurvePoints = regInterPoints;
          return result;
       }

       // get CrossSectionPoints
       public bool GetRegionCrossSectionPoints(out float[,] crossSectionPoints, float crossSectionDistance, TMJPoints tmjPoints) {
          float[,] dummy1;
          float[,] dummy2;
          return GetRegionCrossSectionPoints(out crossSectionPoints, crossSectionDistance, out dummy1, out dummy2, tmjPoints);
       }

       // get CrossSectionPoints
       public bool GetRegionCrossSectionPoints(out float[,] crossSectionPoints, float crossSectionDistance, out float[,] offsetCurvePoints1, out float[,] offsetCurvePoints2, TMJPoints tmjPoints) {
          // All outputs start as null, so callers can rely on them after a false return.
          crossSectionPoints = null;
          offsetCurvePoints1 = null;
          offsetCurvePoints2 = null;
          // The side's settings are dereferenced directly, so the side must be Left or Right; a
          // missing view state or cross-section state makes the call return false.
          PanoramicSettingsDescriptor panoramicSettings = GetPanoramicSettings(tmjPoints);
          if (panoramicSettings.PanoramicStateDescriptor == null || panoramicSettings.PanoramicStateDescriptor.csViewState == null)
             return false;

          // calculate halfThickness needed for offset curves
          int halfThickness = (int)(panoramicSettings.PanoramicStateDescriptor.csViewState.Width / _pixelSize.Width / 2);


          // halfThickness above turns the cross-section width into pixels and halves it: width 10
          // at pixel width 0.25 is 40 pixels, so 20 on each side of the line.
          float[,] curvePoints;
          bool result = GetPanoramicOffsetCurves(out curvePoints, out offsetCurvePoints1, out offsetCurvePoints2, halfThickness,tmjPoints);


          if (result) {
             // numPtsBeforeStep is half the slice thickness step by integer division, so a step of
             // 5 gives 2; the offset curves are passed by ref and may be changed by
             // GetCrossSectionPoints.
             int numPtsBeforeStep = panoramicSettings.PanoramicStateDescriptor.csViewState.SliceThicknessStep / 2;
             result = GetCrossSectionPoints(out crossSectionPoints, ref offsetCurvePoints1, ref offsetCurvePoints2, crossSectionDistance, numPtsBeforeStep, _pixelSize.Width);

          }

          return result;
       }

       // reverse TMJ points if litle bit wrong
       protected override void ReverseRegionPointsIfNecessary() {
          // Each side is put in a fixed order: the point with smaller X comes first, and when the
          // two X values are within 3 units of each other, the point with smaller Y comes first.
          int tmjIndex = GetTMJPointsStartIndex(TMJPoints.Left);
          Point tmpPoint1 = _points[tmjIndex];
          Point tmpPoint2 = _points[tmjIndex + 1];
          // Examples: (105, 50) then (100, 20) differ by 5 in X, so they swap; (101, 50) then
          // (100, 20) are within 3 in X and the second has smaller Y, so they also swap; (100, 20)
          // then (105, 50) stay.
          if ((tmpPoint1.X - tmpPoint2.X) > 3 || ((System.Math.Abs(tmpPoint1.X - tmpPoint2.X) <= 3) && (tmpPoint2.Y < tmpPoint1.Y))) {
             _points[tmjIndex] = tmpPoint2;
             _points[tmjIndex + 1] = tmpPoint1;
          }
          // Swapping inside a pair leaves its X sum unchanged, so this lookup still agrees with
          // the one above. Before finalization both sides resolve to the same pair, and this
          // second check never swaps it back, because the first check already ordered it.
          tmjIndex = GetTMJPointsStartIndex(TMJPoints.Right);
          tmpPoint1 = _points[tmjIndex];
          tmpPoint2 = _points[tmjIndex + 1];
          if ((tmpPoint1.X - tmpPoint2.X) > 3 || ((System.Math.Abs(tmpPoint1.X - tmpPoint2.X) <= 3) && (tmpPoint2.Y < tmpPoint1.Y))) {
             _points[tmjIndex] = tmpPoint2;
             _points[tmjIndex + 1] = tmpPoint1;
          }
       }

       // get number of interpolated points for left or right TMJ region
       public int GetNumberOfInterpolatedPoints(TMJPoints tmjPoints) {
          float[,] regInterPoints;
          // Each call runs the interpolation again and updates the side's cache; 0 means it failed
          // or the region still has only two points.
          bool result = GetRegionInterpolatedPoints(out regInterPoints, tmjPoints);
          if (result)
             return regInterPoints.GetLength(0);
          return 0;
       }
       #endregion

       // set last point region default state after resizing new screenshot
       protected override void CustomFinalizePanoramicRegion() {
          // The picture width comes from whoever handles FirePictureWidthNeeded; a width of 0 or
          // less falls back to repeating the first pair.
          int width = 0;
          FirePictureWidthNeeded(ref width);
          if (width > 0) {
             Point[] pts = new Point[4];
             pts[0] = _points[0];
             pts[1] = _points[1];
             Point ptMin, ptMax;
             // ptMin is the endpoint with smaller X; with equal X it is _points[0].
             if (_points[0].X > _points[1].X) {
                ptMin = _points[1];
                ptMax = _points[0];
             }
             else {
                ptMin = _points[0];
                ptMax = _points[1];
             }
             // The second pair mirrors the first across the picture's vertical centre and keeps Y:
             // width 512 with points (100, 200) and (150, 220) gives (412, 200) and (362, 220),
             // stored in the min-then-max order of the original X.
             pts[2] = new Point(width - ptMin.X, ptMin.Y);
             pts[3] = new Point(width - ptMax.X, ptMax.Y);
             _points = pts;
          }
          else {
             // Without a width both pairs are the same points, so the two lines overlap until one
             // of them is moved.
             Point[] pts = new Point[4];
             pts[0] = _points[0];
             pts[1] = _points[1];
             pts[2] = _points[0];
             pts[3] = _points[1];
             _points = pts;
          }

          // FirstDisplay is set here, and XML loading clears it.
          FirstDisplay = true;
       }

       // set region specific menu item
       protected override void SetCustomMenuItems(List<RegionMenuItem> items, Point pt, double zoom) {
         // Appends a separator and a checkable show-hashmarks item; its check state reflects
         // ShowHashMarks when the menu is built, and its caption comes from the language
         // resources.
         RegionMenuItem item = new RegionMenuItem { ItemName = RegionManagingItem.Separator };
         items.Add(item);
         RegionMenuItem item2 = new RegionMenuItem {
            ItemName = RegionManagingItem.ShowHashmarks,
            ItemCaption = LanguageManager.GetString("ShowHashmarks"),
            Enabled = true,
            SubItems = null,
            CheckOnClick = true,
            Checked = ShowHashMarks
         };
         items.Add(item2);
       }
      
       // acts when XML file for 3DCT project is loaded
       protected override void CustomLoadPanoramicSettingsFromXML(XmlNode node) {
          // Stored current distances go through SetCrossSectionCurrent; a missing attribute keeps
          // the value already held.
          XmlAttribute xmlAttr = node.Attributes["TMJCrossSectionCurrentLeft"];
          if (xmlAttr != null)
             SetCrossSectionCurrent(USDataParser.GetSingle(xmlAttr.Value), TMJPoints.Left);

          xmlAttr = node.Attributes["TMJCrossSectionCurrentRight"];
          if (xmlAttr != null)
             SetCrossSectionCurrent(USDataParser.GetSingle(xmlAttr.Value), TMJPoints.Right);

          // Each side is rebuilt from a new settings object with its own view state and
          // cross-section state, so nothing from the earlier settings of that side survives
          // loading.
          PanoramicSettingsDescriptor tmjPanoramicSettings = new PanoramicSettingsDescriptor {
             PanoramicStateDescriptor = new ViewState {
                csViewState = new CSViewState()
             }
          };
          xmlAttr = node.Attributes["TMJCrossSectionColumnsNumberLeft"];
          if (xmlAttr != null)
             tmjPanoramicSettings.PanoramicStateDescriptor.csViewState.NumberOfColumns = System.Convert.ToInt16(xmlAttr.Value);
          xmlAttr = node.Attributes["TMJCrossSectionRowsNumberLeft"];
          if (xmlAttr != null)
             tmjPanoramicSettings.PanoramicStateDescriptor.csViewState.NumberOfRows = System.Convert.ToInt16(xmlAttr.Value);
          xmlAttr = node.Attributes["TMJCrossSectionThicknessLeft"];
          if (xmlAttr != null) {
             // Thickness and step attributes hold distances and are turned into whole steps by
             // dividing by the pixel width; Convert.ToInt16 rounds to nearest with halves to even,
             // so 1.0 at pixel width 0.25 gives 4 and 0.3 gives 1.2, which becomes 1.
             tmjPanoramicSettings.PanoramicStateDescriptor.csViewState.SliceThicknessStep = System.Convert.ToInt16((USDataParser.GetSingle(xmlAttr.Value) / PixelSize.Width));
             tmjPanoramicSettings.PanoramicStateDescriptor.csViewState.SliceThickness = USDataParser.GetSingle(xmlAttr.Value);
          }
          xmlAttr = node.Attributes["TMJCrossSectionWidthLeft"];
          if (xmlAttr != null)
             tmjPanoramicSettings.PanoramicStateDescriptor.csViewState.Width = USDataParser.GetSingle(xmlAttr.Value);
          xmlAttr = node.Attributes["TMJCrossSectionHeightLeft"];
          if (xmlAttr != null)
             tmjPanoramicSettings.PanoramicStateDescriptor.csViewState.Height = USDataParser.GetSingle(xmlAttr.Value);
          xmlAttr = node.Attributes["TMJCrossSectionStepLeft"];
          if (xmlAttr != null)
             tmjPanoramicSettings.PanoramicStateDescriptor.csViewState.PitchStep = System.Convert.ToInt16((USDataParser.GetSingle(xmlAttr.Value) / PixelSize.Width));
          xmlAttr = node.Attributes["TMJCrossSectionPitchLeft"];
          if (xmlAttr != null)
             tmjPanoramicSettings.PanoramicStateDescriptor.csViewState.Pitch = USDataParser.GetSingle(xmlAttr.Value);
          xmlAttr = node.Attributes["TMJObliqueThicknessLeft"];
          if (xmlAttr != null) {
             // Oblique thickness is kept at no less than one pixel width; without the attribute it
             // keeps the new descriptor's own value.
             tmjPanoramicSettings.ObliqueThickness = System.Math.Max(PixelSize.Width, USDataParser.GetSingle(xmlAttr.Value));
          }
          // Window, level and MIP use one attribute name shared by both sides, so both sides load
          // the same values.
          xmlAttr = node.Attributes["TMJWindow"];
          if (xmlAttr != null) {
             if (tmjPanoramicSettings.PanoramicStateDescriptor == null)
                tmjPanoramicSettings.PanoramicStateDescriptor = new ViewState();
             tmjPanoramicSettings.PanoramicStateDescriptor.Window = System.Convert.ToInt16(xmlAttr.Value);
          }
          xmlAttr = node.Attributes["TMJLevel"];
          if (xmlAttr != null) {
             if (tmjPanoramicSettings.PanoramicStateDescriptor == null)
                tmjPanoramicSettings.PanoramicStateDescriptor = new ViewState();
             tmjPanoramicSettings.PanoramicStateDescriptor.Level = System.Convert.ToInt16(xmlAttr.Value);
          }
          xmlAttr = node.Attributes["TMJMip"];
          if (xmlAttr != null) {
             if (tmjPanoramicSettings.PanoramicStateDescriptor == null)
                tmjPanoramicSettings.PanoramicStateDescriptor = new ViewState();
             tmjPanoramicSettings.PanoramicStateDescriptor.Mip = System.Convert.ToBoolean(xmlAttr.Value);
          }
          // Pan defaults to (0, 0) for a missing coordinate; pan and zoom are parsed with Convert,
          // which follows the current culture, as does the plain ToString used when saving them.
          PointF pt1 = new PointF(0, 0);
          xmlAttr = node.Attributes["PanXLeft"];
          if (xmlAttr != null) {
             pt1.X = System.Convert.ToSingle(xmlAttr.Value);
          }
          xmlAttr = node.Attributes["PanYLeft"];
          if (xmlAttr != null) {
             pt1.Y = System.Convert.ToSingle(xmlAttr.Value);
          }
          if (tmjPanoramicSettings.PanoramicStateDescriptor == null)
             tmjPanoramicSettings.PanoramicStateDescriptor = new ViewState();
          tmjPanoramicSettings.PanoramicStateDescriptor.Pan = pt1;
          xmlAttr = node.Attributes["ZoomLeft"];
          if (xmlAttr != null) {
             if (tmjPanoramicSettings.PanoramicStateDescriptor == null)
                tmjPanoramicSettings.PanoramicStateDescriptor = new ViewState();
             tmjPanoramicSettings.PanoramicStateDescriptor.Zoom = System.Convert.ToDouble(xmlAttr.Value);
          }
          // Loading marks the region as not being in its first display.
          FirstDisplay = false;
          // The view state's slice thickness step is the oblique thickness in pixels: 1.0 at pixel
          // width 0.25 gives 4, with Convert.ToInt32 rounding halves to even.
          tmjPanoramicSettings.PanoramicStateDescriptor.SliceThicknessStep = System.Convert.ToInt32(tmjPanoramicSettings.ObliqueThickness / PixelSize.Width);

          // The selection is a comma-separated list of indices, each parsed with Convert.ToInt16,
          // so a non-numeric entry throws FormatException; an empty string leaves the selection as
          // the new descriptor had it.
          xmlAttr = node.Attributes["TMJCrossSectionSelectionLeft"];
          if (xmlAttr != null) {
             string str = System.Convert.ToString(xmlAttr.Value);
             if (str != "") {
                string[] pts = str.Split(',');
                List<int> selection = new List<int>();
                for (int i = 0; i <= pts.GetUpperBound(0); i++) {
                   int index = System.Convert.ToInt16(pts[i]);
                   selection.Add(index);
                }
                tmjPanoramicSettings.CrossSectionSelection = selection;
             }
          }
          // The new descriptor replaces the left reference; anyone holding the old one keeps that
          // old object.
          _panoramicSettingsLeft = tmjPanoramicSettings;

          // The right side repeats the left steps with the Right attribute names, reading the same
          // shared window, level and MIP attributes.
          PanoramicSettingsDescriptor tmjPanoramicSettings2 = new PanoramicSettingsDescriptor {
             PanoramicStateDescriptor = new ViewState {
                csViewState = new CSViewState()
             }
          };
          xmlAttr = node.Attributes["TMJCrossSectionColumnsNumberRight"];
          if (xmlAttr != null)
             tmjPanoramicSettings2.PanoramicStateDescriptor.csViewState.NumberOfColumns = System.Convert.ToInt16(xmlAttr.Value);
          xmlAttr = node.Attributes["TMJCrossSectionRowsNumberRight"];
          if (xmlAttr != null)
             tmjPanoramicSettings2.PanoramicStateDescriptor.csViewState.NumberOfRows = System.Convert.ToInt16(xmlAttr.Value);
          xmlAttr = node.Attributes["TMJCrossSectionThicknessRight"];
          if (xmlAttr != null) {
             tmjPanoramicSettings2.PanoramicStateDescriptor.csViewState.SliceThicknessStep = System.Convert.ToInt16((USDataParser.GetSingle(xmlAttr.Value) / PixelSize.Width));
             tmjPanoramicSettings2.PanoramicStateDescriptor.csViewState.SliceThickness = USDataParser.GetSingle(xmlAttr.Value);
          }
          xmlAttr = node.Attributes["TMJCrossSectionWidthRight"];
          if (xmlAttr != null)
             tmjPanoramicSettings2.PanoramicStateDescriptor.csViewState.Width = USDataParser.GetSingle(xmlAttr.Value);
          xmlAttr = node.Attributes["TMJCrossSectionHeightRight"];
          if (xmlAttr != null)
             tmjPanoramicSettings2.PanoramicStateDescriptor.csViewState.Height = USDataParser.GetSingle(xmlAttr.Value);
          xmlAttr = node.Attributes["TMJCrossSectionStepRight"];
          if (xmlAttr != null)
             tmjPanoramicSettings2.PanoramicStateDescriptor.csViewState.PitchStep = System.Convert.ToInt16((USDataParser.GetSingle(xmlAttr.Value) / PixelSize.Width));
          xmlAttr = node.Attributes["TMJCrossSectionPitchRight"];
          if (xmlAttr != null)
             tmjPanoramicSettings2.PanoramicStateDescriptor.csViewState.Pitch = USDataParser.GetSingle(xmlAttr.Value);
          xmlAttr = node.Attributes["TMJObliqueThicknessRight"];
          if (xmlAttr != null)
             tmjPanoramicSettings2.ObliqueThickness = System.Math.Max(PixelSize.Width, USDataParser.GetSingle(xmlAttr.Value));
          xmlAttr = node.Attributes["TMJWindow"];
          if (xmlAttr != null) {
             if (tmjPanoramicSettings2.PanoramicStateDescriptor == null)
                tmjPanoramicSettings2.PanoramicStateDescriptor = new ViewState();
             tmjPanoramicSettings2.PanoramicStateDescriptor.Window = System.Convert.ToInt16(xmlAttr.Value);
          }
          xmlAttr = node.Attributes["TMJLevel"];
          if (xmlAttr != null) {
             if (tmjPanoramicSettings2.PanoramicStateDescriptor == null)
                tmjPanoramicSettings2.PanoramicStateDescriptor = new ViewState();
             tmjPanoramicSettings2.PanoramicStateDescriptor.Level = System.Convert.ToInt16(xmlAttr.Value);
          }
          xmlAttr = node.Attributes["TMJMip"];
          if (xmlAttr != null) {
             if (tmjPanoramicSettings2.PanoramicStateDescriptor == null)
                tmjPanoramicSettings2.PanoramicStateDescriptor = new ViewState();
             tmjPanoramicSettings2.PanoramicStateDescriptor.Mip = System.Convert.ToBoolean(xmlAttr.Value);
          }
          // pt1 is reset to the origin, so a missing right pan coordinate does not take over the
          // left pan.
          pt1 = new Point(0, 0);
          xmlAttr = node.Attributes["PanXRight"];
          if (xmlAttr != null) {
             pt1.X = System.Convert.ToSingle(xmlAttr.Value);
          }
          xmlAttr = node.Attributes["PanYRight"];
          if (xmlAttr != null) {
             pt1.Y = System.Convert.ToSingle(xmlAttr.Value);
          }
          if (tmjPanoramicSettings2.PanoramicStateDescriptor == null)
             tmjPanoramicSettings2.PanoramicStateDescriptor = new ViewState();
          tmjPanoramicSettings2.PanoramicStateDescriptor.Pan = pt1;
          xmlAttr = node.Attributes["ZoomRight"];
          if (xmlAttr != null) {
             if (tmjPanoramicSettings2.PanoramicStateDescriptor == null)
                tmjPanoramicSettings2.PanoramicStateDescriptor = new ViewState();
             tmjPanoramicSettings2.PanoramicStateDescriptor.Zoom = System.Convert.ToDouble(xmlAttr.Value);
          }
          tmjPanoramicSettings2.PanoramicStateDescriptor.SliceThicknessStep = System.Convert.ToInt32(tmjPanoramicSettings2.ObliqueThickness / PixelSize.Width);

          xmlAttr = node.Attributes["TMJCrossSectionSelectionRight"];
          if (xmlAttr != null) {
             string str = System.Convert.ToString(xmlAttr.Value);
             if (str != "") {
                string[] pts = str.Split(',');
                List<int> selection = new List<int>();
                for (int i = 0; i <= pts.GetUpperBound(0); i++) {
                   int index = System.Convert.ToInt16(pts[i]);
                   selection.Add(index);
                }
                tmjPanoramicSettings2.CrossSectionSelection = selection;
             }
          }
          _panoramicSettingsRight = tmjPanoramicSettings2;
       }

       // acts when wrk file for 3DCT project is savedf
       protected override void CustomSavePanoramicSettingsToXml(XmlDocument doc, XmlNode node) {
          // The current distance of each side is always written, in the invariant culture,
          // whatever the state of the settings.
          XmlAttribute xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJCrossSectionCurrentLeft", null);
          xmlAttr.Value = GetCrossSectionCurrent(TMJPoints.Left).ToString(Invariant);
          node.Attributes.Append(xmlAttr);

          if (_panoramicSettingsLeft != null) {
             xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJObliqueThicknessLeft", null);
             xmlAttr.Value = _panoramicSettingsLeft.ObliqueThickness.ToString(Invariant);
             node.Attributes.Append(xmlAttr);

             // The selection is written as comma-joined indices with the trailing comma removed,
             // so [3, 7] becomes "3,7"; an empty list writes an empty attribute and a null list
             // writes none, and loading leaves both at the new descriptor's default.
             string selString = "";
             List<int> sel = _panoramicSettingsLeft.CrossSectionSelection;
             if (sel != null) {
                xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJCrossSectionSelectionLeft", null);
                if (sel.Count > 0) {
                   foreach (int i in sel)
                      selString += (i + ",");
                   selString = selString.Remove(selString.Length - 1, 1);
                }
                xmlAttr.Value = selString;
                node.Attributes.Append(xmlAttr);
             }

             if (_panoramicSettingsLeft.PanoramicStateDescriptor != null) {
                // TMJWindow, TMJLevel and TMJMip are appended for the left side and again for the
                // right; XmlAttributeCollection.Append removes an existing attribute of the same
                // name, so the right side's values are the ones saved when both sides have a view
                // state.
                xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJWindow", null);
                xmlAttr.Value = _panoramicSettingsLeft.PanoramicStateDescriptor.Window.ToString();
                node.Attributes.Append(xmlAttr);
                xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJLevel", null);
                xmlAttr.Value = _panoramicSettingsLeft.PanoramicStateDescriptor.Level.ToString();
                node.Attributes.Append(xmlAttr);
                xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJMip", null);
                xmlAttr.Value = _panoramicSettingsLeft.PanoramicStateDescriptor.Mip.ToString();
                node.Attributes.Append(xmlAttr);
                // Zoom and pan are written with the current-culture ToString, matching the Convert
                // parsing used when loading.
                xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "ZoomLeft", null);
                xmlAttr.Value = _panoramicSettingsLeft.PanoramicStateDescriptor.Zoom.ToString();
                node.Attributes.Append(xmlAttr);
                PointF pt1 = _panoramicSettingsLeft.PanoramicStateDescriptor.Pan;
                xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "PanXLeft", null);
                xmlAttr.Value = _panoramicSettingsLeft.PanoramicStateDescriptor.Pan.X.ToString();
                node.Attributes.Append(xmlAttr);
                xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "PanYLeft", null);
                xmlAttr.Value = _panoramicSettingsLeft.PanoramicStateDescriptor.Pan.Y.ToString();
                node.Attributes.Append(xmlAttr);
                // Saving also sets the left view state's slice thickness step from the oblique
                // thickness in pixels; the right side gets no such update here.
                _panoramicSettingsLeft.PanoramicStateDescriptor.SliceThicknessStep = System.Convert.ToInt32(_panoramicSettingsLeft.ObliqueThickness / PixelSize.Width);
                if (_panoramicSettingsLeft.PanoramicStateDescriptor.csViewState != null) {
                   xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJCrossSectionColumnsNumberLeft", null);
                   xmlAttr.Value = _panoramicSettingsLeft.PanoramicStateDescriptor.csViewState.NumberOfColumns.ToString();
                   node.Attributes.Append(xmlAttr);
                   xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJCrossSectionRowsNumberLeft", null);
                   xmlAttr.Value = _panoramicSettingsLeft.PanoramicStateDescriptor.csViewState.NumberOfRows.ToString();
                   node.Attributes.Append(xmlAttr);
                   xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJCrossSectionThicknessLeft", null);
                   // Steps are written back as distances by multiplying by the pixel width, so a
                   // step of 4 at 0.25 is saved as 1; a loaded 0.3 that rounded to 1 step comes
                   // back as 0.25.
                   float val = _panoramicSettingsLeft.PanoramicStateDescriptor.csViewState.SliceThicknessStep * PixelSize.Width;
                   xmlAttr.Value = val.ToString(Invariant);
                   node.Attributes.Append(xmlAttr);
                   xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJCrossSectionWidthLeft", null);
                   xmlAttr.Value = _panoramicSettingsLeft.PanoramicStateDescriptor.csViewState.Width.ToString(Invariant);
                   node.Attributes.Append(xmlAttr);
                   xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJCrossSectionHeightLeft", null);
                   xmlAttr.Value = _panoramicSettingsLeft.PanoramicStateDescriptor.csViewState.Height.ToString(Invariant);
                   node.Attributes.Append(xmlAttr);
                   xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJCrossSectionStepLeft", null);
                   val = _panoramicSettingsLeft.PanoramicStateDescriptor.csViewState.PitchStep * PixelSize.Width;
                   xmlAttr.Value = val.ToString(Invariant);
                   node.Attributes.Append(xmlAttr);
                   xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJCrossSectionPitchLeft", null);
                   val = _panoramicSettingsLeft.PanoramicStateDescriptor.csViewState.Pitch;
                   xmlAttr.Value = val.ToString(Invariant);
                   node.Attributes.Append(xmlAttr);
                }
             }
          }

          // The right side writes the same attributes under the Right names, with the shared
          // window, level and MIP names noted above.
          xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJCrossSectionCurrentRight", null);
          xmlAttr.Value = GetCrossSectionCurrent(TMJPoints.Right).ToString(Invariant);
          node.Attributes.Append(xmlAttr);

          if (_panoramicSettingsRight != null) {
             xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJObliqueThicknessRight", null);
             xmlAttr.Value = _panoramicSettingsRight.ObliqueThickness.ToString(Invariant);
             node.Attributes.Append(xmlAttr);

             string selString = "";
             List<int> sel = _panoramicSettingsRight.CrossSectionSelection;
             if (sel != null) {
                xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJCrossSectionSelectionRight", null);
                if (sel.Count > 0) {
                   foreach (int i in sel)
                      selString += (i + ",");
                   selString = selString.Remove(selString.Length - 1, 1);
                }
                xmlAttr.Value = selString;
                node.Attributes.Append(xmlAttr);
             }

             if (_panoramicSettingsRight.PanoramicStateDescriptor != null) {
                xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJWindow", null);
                xmlAttr.Value = _panoramicSettingsRight.PanoramicStateDescriptor.Window.ToString();
                node.Attributes.Append(xmlAttr);
                xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJLevel", null);
                xmlAttr.Value = _panoramicSettingsRight.PanoramicStateDescriptor.Level.ToString();
                node.Attributes.Append(xmlAttr);
                xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJMip", null);
                xmlAttr.Value = _panoramicSettingsRight.PanoramicStateDescriptor.Mip.ToString();
                node.Attributes.Append(xmlAttr);
                xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "ZoomRight", null);
                xmlAttr.Value = _panoramicSettingsRight.PanoramicStateDescriptor.Zoom.ToString();
                node.Attributes.Append(xmlAttr);
                PointF pt1 = _panoramicSettingsRight.PanoramicStateDescriptor.Pan;
                xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "PanXRight", null);
                xmlAttr.Value = _panoramicSettingsRight.PanoramicStateDescriptor.Pan.X.ToString();
                node.Attributes.Append(xmlAttr);
                xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "PanYRight", null);
                xmlAttr.Value = _panoramicSettingsRight.PanoramicStateDescriptor.Pan.Y.ToString();
                node.Attributes.Append(xmlAttr);
                if (_panoramicSettingsRight.PanoramicStateDescriptor.csViewState != null) {
                   xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJCrossSectionColumnsNumberRight", null);
                   xmlAttr.Value = _panoramicSettingsRight.PanoramicStateDescriptor.csViewState.NumberOfColumns.ToString();
                   node.Attributes.Append(xmlAttr);
                   xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJCrossSectionRowsNumberRight", null);
                   xmlAttr.Value = _panoramicSettingsRight.PanoramicStateDescriptor.csViewState.NumberOfRows.ToString();
                   node.Attributes.Append(xmlAttr);
                   xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJCrossSectionThicknessRight", null);
                   float val = _panoramicSettingsRight.PanoramicStateDescriptor.csViewState.SliceThicknessStep * PixelSize.Width;
                   xmlAttr.Value = val.ToString(Invariant);
                   node.Attributes.Append(xmlAttr);
                   xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJCrossSectionWidthRight", null);
                   xmlAttr.Value = _panoramicSettingsRight.PanoramicStateDescriptor.csViewState.Width.ToString(Invariant);
                   node.Attributes.Append(xmlAttr);
                   xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJCrossSectionHeightRight", null);
                   xmlAttr.Value = _panoramicSettingsRight.PanoramicStateDescriptor.csViewState.Height.ToString(Invariant);
                   node.Attributes.Append(xmlAttr);
                   xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJCrossSectionStepRight", null);
                   val = _panoramicSettingsRight.PanoramicStateDescriptor.csViewState.PitchStep * PixelSize.Width;
                   xmlAttr.Value = val.ToString(Invariant);
                   node.Attributes.Append(xmlAttr);
                   xmlAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "TMJCrossSectionPitchRight", null);
                   val = _panoramicSettingsRight.PanoramicStateDescriptor.csViewState.Pitch;
                   xmlAttr.Value = val.ToString(Invariant);
                   node.Attributes.Append(xmlAttr);
                }
             }
          }
       }

       // set default TMJ panoramic settings
       public void SetPanoramicDefaultSettings(ViewState panState) {
          // A null state changes nothing; otherwise the caller's state gets a cross-section state
          // if it has none, so this call can change the object passed in.
          if (panState == null)
             return;

          // prepare CS viewState
          if (panState.csViewState == null)
             panState.csViewState = new CSViewState();

          // Missing settings or view states are created, and only MIP, window, level, slice
          // thickness step and the cross-section state are taken from panState, so each side keeps
          // its own pan and zoom.
          if (_panoramicSettingsLeft == null)
             _panoramicSettingsLeft = new PanoramicSettingsDescriptor();

          if (_panoramicSettingsLeft.PanoramicStateDescriptor == null) {
             _panoramicSettingsLeft.PanoramicStateDescriptor = new ViewState();
             _panoramicSettingsLeft.PanoramicStateDescriptor.csViewState = new CSViewState();
          }
          _panoramicSettingsLeft.PanoramicStateDescriptor.Mip = panState.Mip;
          _panoramicSettingsLeft.PanoramicStateDescriptor.Window = panState.Window;
          _panoramicSettingsLeft.PanoramicStateDescriptor.Level = panState.Level;
          _panoramicSettingsLeft.PanoramicStateDescriptor.SliceThicknessStep = panState.SliceThicknessStep;
          // The side's existing cross-section state receives panState's through Copy; a view state
          // created just above always has one to receive it.
          _panoramicSettingsLeft.PanoramicStateDescriptor.csViewState.Copy(panState.csViewState);

          // The right side gets the same values as the left.
          if (_panoramicSettingsRight == null)
             _panoramicSettingsRight = new PanoramicSettingsDescriptor();

          if (_panoramicSettingsRight.PanoramicStateDescriptor == null) {
             _panoramicSettingsRight.PanoramicStateDescriptor = new ViewState();
             _panoramicSettingsRight.PanoramicStateDescriptor.csViewState = new CSViewState();
          }
          _panoramicSettingsRight.PanoramicStateDescriptor.Mip = panState.Mip;
          _panoramicSettingsRight.PanoramicStateDescriptor.Window = panState.Window;
          _panoramicSettingsRight.PanoramicStateDescriptor.Level = panState.Level;
          _panoramicSettingsRight.PanoramicStateDescriptor.SliceThicknessStep = panState.SliceThicknessStep;
          _panoramicSettingsRight.PanoramicStateDescriptor.csViewState.Copy(panState.csViewState);

          return;
       }
   }
}
