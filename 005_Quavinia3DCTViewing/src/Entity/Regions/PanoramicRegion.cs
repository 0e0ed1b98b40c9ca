/*
 * Holds the shared behaviour for panoramic regions drawn on a 2D view: the hash-mark setting, XML
 * load and save of that setting, the order of finalization hooks, and the geometry used to place
 * labels and cross-sections. Subclasses fill in the empty virtual hooks, which
 * FinalizePanoramicRegion and the XML overrides call in a fixed order. The static helpers form a
 * pipeline: GetInterpolatedPoints turns clicked points into a traced curve, GetOffsetCurves builds
 * two parallel curves around it, and GetCrossSectionPoints samples a line between those curves
 * with GetLinePoints. GetOffsetCurves and GetInterpolatedPoints pin managed arrays and pass them
 * to native routines that write into them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Declarations;
using Quavinia.Common.Resources;
using System.Resources;


namespace Quavinia._3DCT.Viewing.Entity.Regions
{
    /// <summary>
    /// Base panoramic region; the protected virtual methods with empty bodies are extension points
    /// for derived regions and do nothing here.
    /// </summary>
    public class PanoramicRegion : Region2D
    {
        /// <summary>
        /// Starts true; this class only stores and returns it through FirstDisplay.
        /// </summary>
        private bool _firstDisplay = true;

        /// <summary>
        /// Backing delegate for the explicit PanoramicSettingsChanged accessors; it is raised only
        /// through FirePanoramicSettingsChanged.
        /// </summary>
        private RegionDelegate _panoramicSettingsChanged;
        protected bool _showHashMarks;
        public const double HermiteAlpha = 0.1;
        public const double TraceCurveStep = 1.0;
        public const int DeltaPanoramic = 3;

        public event RegionDelegate PanoramicSettingsChanged
        {
            add
            {
                _panoramicSettingsChanged += value;
            }

            remove
            {
                _panoramicSettingsChanged -= value;
            }
        }

        public bool ShowHashMarks
        {
            get
            {
                return this._showHashMarks;
            }

            set
            {
                // Edited is fired only on a real change, so assigning the current value again does
                // not trigger listeners.
                bool changed = this._showHashMarks != value;
                this._showHashMarks = value;
                if (changed)
                {
                    base.FireEdited();
                }
            }
        }
        public bool FirstDisplay
        {
            get
            {
                return _firstDisplay;
            }
            set
            {
                _firstDisplay = value;
            }
        }
        /// <summary>
        /// Enables the first GoToCentral entry it finds and leaves all other entries as they are.
        /// </summary>
        protected override void SetCustomGoToMenuItem(List<RegionMenuItem> items, Point Pt, double zoom, FrameDescriptor desc)
        {
            int index = 0;
            foreach (RegionMenuItem item in items)
            {
                if (item.ItemName == RegionManagingItem.GoToCentral)
                {
                    // The element is read into a local, changed and written back, so the change
                    // reaches the list even when the element type is a value type.
                    RegionMenuItem myItem = items[index];
                    myItem.Enabled = true;
                    items[index] = myItem;
                    break;
                }
                index++;
            }
        }

        protected virtual void SetCentralCrossSection()
        {
        }
        protected virtual void ReverseRegionPointsIfNecessary()
        {
        }
        /// <summary>
        /// Visible only on the view the region's frame belongs to, and only while the Visible flag
        /// is set.
        /// </summary>
        public override bool IsVisible(FrameDescriptor desc)
        {
            return (base.FrameDesc.View == desc.View && base.Visible);
        }
        /// <summary>
        /// The subclass hook runs first, then point orientation is settled, so
        /// SetCentralCrossSection works on points in their final order.
        /// </summary>
        public void FinalizePanoramicRegion()
        {
            CustomFinalizePanoramicRegion();
            this.ReverseRegionPointsIfNecessary();
            this.SetCentralCrossSection();
        }
        protected virtual void CustomFinalizePanoramicRegion()
        {
        }
        protected virtual void CustomLoadPanoramicSettingsFromXML(XmlNode node)
        {
        }
        protected override void CustomLoad2DFromXML(XmlNode node)
        {
            // A missing attribute keeps the current value; the field is set directly, so loading
            // does not fire Edited.
            XmlAttribute attr = node.Attributes["ShowHashMarks"];
            if (attr != null)
                this._showHashMarks = Convert.ToBoolean(attr.Value);
            CustomLoadPanoramicSettingsFromXML(node);
        }
        protected virtual void CustomSavePanoramicSettingsToXml(XmlDocument doc, XmlNode node)
        {
        }
        /// <summary>
        /// bool.ToString writes "True" or "False", which Convert.ToBoolean in CustomLoad2DFromXML
        /// reads back.
        /// </summary>
        protected override void CustomSave2DToXml(XmlDocument doc, XmlNode node)
        {
            XmlAttribute attr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "ShowHashMarks", null);
            attr.Value = this._showHashMarks.ToString();
            node.Attributes.Append(attr);
            CustomSavePanoramicSettingsToXml(doc, node);
        }

        /// <summary>
        /// Draws the index as a label at every 25th hash mark, placed just past whichever end of
        /// the mark lies nearer to the centre of the visible area.
        /// </summary>
        protected void PrintHashmarksText(Graphics gr, Rectangle clientRectangle, Point pan, double zoom,
                                                   int index, PointF Point1, PointF Point2)
        {
            if (index % 25 == 0)
            {
                // Setting the hashmarks text.
                string indexStr = index.ToString();
                // The font size grows with zoom, e.g. zoom 2 gives a 16-point font; font and brush
                // are disposed after drawing.
                Font drawFont = new Font("Arial", (float)(8.0 * zoom));

                SolidBrush drawBrush = new SolidBrush(this.ForeColor);

                SizeF size = gr.MeasureString(indexStr, drawFont);

                //Find out the center of the client rectangle.
                float centerPointx = (float)(pan.X + (clientRectangle.Width / 2) / zoom);
                float centerPointy = (float)(pan.Y + (clientRectangle.Height / 2) / zoom);

                // The centre is pan plus half the client size divided by zoom; the width and
                // height are halved with integer division first.
                double distance1 = PanoramicRegion.GetDistance(Point1, new PointF(centerPointx, centerPointy));
                double distance2 = PanoramicRegion.GetDistance(Point2, new PointF(centerPointx, centerPointy));

                PointF textLocation;
                float x_offset, y_offset;

                // Point2 is nearer the centre here, so the label is pushed 10 units past Point2
                // along the Point1-to-Point2 direction and then centred on that spot by half its
                // measured size.
                if (distance1 > distance2)
                {
                    if (Point1.X != Point2.X)
                    {
                        // GetAngle in mode false measures with the y axis flipped, which is why
                        // the sine is subtracted from Y.
                        x_offset = ((float)(Point2.X + 10 * Math.Cos(PanoramicRegion.GetAngle(Point1, Point2, false))) - size.Width / 2);
                        y_offset = ((float)(Point2.Y - 10 * Math.Sin(PanoramicRegion.GetAngle(Point1, Point2, false))) - size.Height / 2);
                        textLocation = new PointF(x_offset, y_offset);
                    }
                    //Special case when the line is vertical.
                    else
                    {
                        // For a vertical mark the angle path is skipped and the label is placed
                        // one full text size up and to the left.
                        x_offset = (float)(Point2.X - size.Width);
                        y_offset = (float)(Point2.Y - size.Height);
                        textLocation = new PointF(x_offset, y_offset);
                    }
                }
                else
                {
                    if (Point1.X != Point2.X)
                    {
                        x_offset = (((float)(Point1.X + 10 * Math.Cos(PanoramicRegion.GetAngle(Point2, Point1, false)))) - size.Width / 2);
                        y_offset = (((float)(Point1.Y - 10 * Math.Sin(PanoramicRegion.GetAngle(Point2, Point1, false)))) - size.Height / 2);
                        textLocation = new PointF(x_offset, y_offset);
                    }
                    //Special case when the line is vertical.
                    else
                    {
                        x_offset = (float)(Point2.X - size.Width);
                        y_offset = (float)(Point2.Y - size.Height);
                        textLocation = new PointF(x_offset, y_offset);
                    }
                }
                gr.DrawString(indexStr, drawFont, drawBrush, textLocation.X, textLocation.Y);
                drawFont.Dispose();
                drawBrush.Dispose();
            }
        }

        protected void FirePanoramicSettingsChanged()
        {
            if (_panoramicSettingsChanged != null)
                _panoramicSettingsChanged(this);
        }

        protected override void CustomHandleStudyRotation()
        {
            this.FireActionFinished(RegionState.Editing);
        }

        /// <summary>
        /// Returns the cross-section indices shown in the grid of cross-section windows, with the
        /// current one placed in the middle cell; returns null when no settings are given.
        /// </summary>
        protected List<int> GetCSDisplay(PanoramicSettingsDescriptor panSettings, float csCurrent, int numInterpolatedPoints)
        {
            if (panSettings == null)
                return null;

            int csWindowCount = panSettings.PanoramicStateDescriptor.csViewState.NumberOfColumns *
                                     panSettings.PanoramicStateDescriptor.csViewState.NumberOfRows;
            int csSplitingDelta = panSettings.PanoramicStateDescriptor.csViewState.PitchStep;

            // Converts the current position from distance to an index; Convert.ToInt16 rounds to
            // the nearest value and throws if it does not fit in a short.
            int csCurrentIndex = (Convert.ToInt16(csCurrent / base.PixelSize.Width));

            int w = Convert.ToInt16(Math.Ceiling((float)(panSettings.PanoramicStateDescriptor.csViewState.NumberOfColumns / 2f)));
            int h = Convert.ToInt16(Math.Ceiling((float)(panSettings.PanoramicStateDescriptor.csViewState.NumberOfRows / 2f)));

            int index = 0;
            // One-based position of the middle cell, counted row by row. Example: 3 columns, 2
            // rows gives w=2, h=1, index=2.
            index = ((h - 1) * panSettings.PanoramicStateDescriptor.csViewState.NumberOfColumns) + w;


            // Continuing that example with current index 20 and PitchStep 2: bottom bound 18, top
            // bound 18+6*2-1=29, so the loop yields 18, 20, 22, 24, 26, 28 with 20 in the second
            // cell.
            int csCurrentIndexBoundBot = csCurrentIndex - (index - 1) * csSplitingDelta;
            int csCurrentIndexBoundTop = csCurrentIndexBoundBot + csWindowCount * csSplitingDelta - 1;

            List<int> csDisplay = new List<int>();
            for (int i = csCurrentIndexBoundBot; i <= csCurrentIndexBoundTop; i += csSplitingDelta)
            {
                // Indices at or below zero or past the interpolated curve are dropped, so near the
                // ends the list has fewer entries than there are windows.
                if ((i > 0) && (i <= numInterpolatedPoints))
                    csDisplay.Add(i);
            }

            return csDisplay;
        }

        /// <summary>
        /// Returns true when the native routine reports a nonzero result; both output arrays are
        /// allocated with the input's row count even when it fails.
        /// </summary>
        public static bool GetOffsetCurves(float[,] panoramicRegionPoints, out float[,] offsetCurvePoints1,
                                            out float[,] offsetCurvePoints2, int halfThickness)
        {
            offsetCurvePoints1 = null;
            offsetCurvePoints2 = null;

            int numberOfInterpolatedPoints = panoramicRegionPoints.GetLength(0);

            // Pinning stops the garbage collector from moving the arrays while native code reads
            // and writes them through raw pointers.
            GCHandle tmpHandle = GCHandle.Alloc(panoramicRegionPoints, GCHandleType.Pinned);
            IntPtr tmpPtr = Marshal.UnsafeAddrOfPinnedArrayElement(panoramicRegionPoints, 0);

            offsetCurvePoints1 = new float[numberOfInterpolatedPoints, 2];
            GCHandle tmpHandle1 = GCHandle.Alloc(offsetCurvePoints1, GCHandleType.Pinned);
            IntPtr tmpPtr1 = Marshal.UnsafeAddrOfPinnedArrayElement(offsetCurvePoints1, 0);

            offsetCurvePoints2 = new float[numberOfInterpolatedPoints, 2];
            GCHandle tmpHandle2 = GCHandle.Alloc(offsetCurvePoints2, GCHandleType.Pinned);
            IntPtr tmpPtr2 = Marshal.UnsafeAddrOfPinnedArrayElement(offsetCurvePoints2, 0);

            // The pixel size is fixed at 1, so halfThickness is taken in the same units as the
            // point coordinates.
            float pixelSize = 1;
            ushort retVal = QuaviniaDeclarations.OffsetCurves(numberOfInterpolatedPoints, tmpPtr, pixelSize, halfThickness, tmpPtr1, tmpPtr2);


            tmpHandle.Free();
            tmpHandle1.Free();
            tmpHandle2.Free();

            if (retVal != 0)
                return true;
            return false;
        }

        /// <summary>
        /// Mode false gives the angle from pt1 to pt2 with y pointing down, in [0, 2π); mode true
        /// uses the plain slope and returns values from -π/2 up to below 3π/2.
        /// </summary>
        protected static double GetAngle(PointF pt1, PointF pt2, bool mode)
        {
            double pointsDiffAngle = 0;
            if (!mode)
            {
                // Equal X values go to the last branch, so these divisions never divide by zero.
                // Example (mode false): pt1=(0,0), pt2=(1,-1) gives atan(1)=π/4.
                if (pt1.X > pt2.X)
                    pointsDiffAngle = Math.Atan((pt1.Y - pt2.Y) / (pt2.X - pt1.X)) + Math.PI;
                else if (pt1.X < pt2.X)
                {
                    pointsDiffAngle = Math.Atan((pt1.Y - pt2.Y) / (pt2.X - pt1.X));
                    if (pointsDiffAngle < 0)
                        pointsDiffAngle += 2 * Math.PI;
                }
                else
                {
                    if (pt1.Y > pt2.Y)
                        pointsDiffAngle = Math.PI / 2;
                    else
                        pointsDiffAngle = (3 * (Math.PI)) / 2;
                }
            }
            else
            {
                // In mode true the ratio is the ordinary slope, so a point to the right and below
                // (y larger) gives a positive angle.
                if (pt1.X > pt2.X)
                    pointsDiffAngle = Math.Atan((pt1.Y - pt2.Y) / (pt1.X - pt2.X)) + Math.PI;
                else if (pt1.X < pt2.X)
                    pointsDiffAngle = Math.Atan((pt1.Y - pt2.Y) / (pt1.X - pt2.X));
                else
                {
                    if (pt1.Y > pt2.Y)
                        return (Math.PI / 2);
                    else
                        return -(Math.PI / 2);
                }
            }
            return pointsDiffAngle;
        }
        protected static double GetDistance(PointF point1, PointF point2)
        {
            double dX = point2.X - point1.X;
            double dY = point2.Y - point1.Y;
            return Math.Sqrt(dX * dX + dY * dY);
        }


        /// <summary>
        /// Returns slope k and intercept n of y = kx + n; n is the average of the intercepts
        /// computed from both points.
        /// </summary>
        protected static void GetLineParameters(PointF Pt1, PointF Pt2, out double k, out double n)
        {
            if (Pt1.X == Pt2.X)
            {
                // A vertical line has no slope, so fixed large values stand in for k and n;
                // callers in this class never reach this case from GetLinePoints.
                k = (double)UInt16.MaxValue;
                n = -((double)UInt16.MaxValue + 1);

            }
            else
            {
                k = (Pt1.Y - Pt2.Y) / (Pt1.X - Pt2.X);
                n = (Pt1.Y - k * Pt1.X + (Pt2.Y - k * Pt2.X)) / 2;
            }
        }
        /// <summary>
        /// Samples the segment between Pts[0] and Pts[1] at roughly one-unit spacing into an array
        /// of d rows, d being the length truncated to an integer.
        /// </summary>
        protected static void GetLinePoints(PointF[] Pts, out float[,] CSPoints)
        {
            double dl1 = Pts[1].X - Pts[0].X;
            double dl2 = Pts[1].Y - Pts[0].Y;
            dl1 = Math.Pow(dl1, 2);
            dl2 = Math.Pow(dl2, 2);

            double dl = Convert.ToDouble(dl1 + dl2);
            dl = Math.Sqrt(dl);
            int d = (int)(dl); // distance between points.
            int num = 0;
            int count = 0;
            // A segment shorter than one unit yields a single row holding Pts[0].
            if (d == 0)
            {

                CSPoints = new float[num + 1, 2];
                CSPoints[num, 0] = Pts[0].X;
                CSPoints[num, 1] = Pts[0].Y;
            }
            else
            {
                // Differences under 0.001 in X count as vertical, so the line equation is not used
                // with a huge slope.
                if (((Pts[0].X == Pts[1].X)) || (Math.Abs(Pts[0].X - Pts[1].X) < 0.001))
                {
                    CSPoints = new float[num + d, 2];
                    //descend or ascend
                    float v_min = Math.Min(Pts[0].Y, Pts[1].Y);
                    float v_max = Math.Max(Pts[0].Y, Pts[1].Y);
                    float h = (v_max - v_min) / d;
                    // Samples run from the smaller to the larger Y whatever the order of the two
                    // points; the count check keeps extra samples out of the d-row array.
                    for (float i = v_min; i <= v_max; i += h)
                    {
                        if (count < (num + d))
                        {
                            CSPoints[count, 0] = Pts[0].X;
                            CSPoints[count, 1] = (float)i;
                        }
                        count++;
                    }
                }
                else
                {
                    float h_min = Math.Min(Pts[0].X, Pts[1].X);
                    float h_max = Math.Max(Pts[0].X, Pts[1].X);
                    // Step in X so that d samples cover the width. Example: (0,0) to (3,4) gives
                    // d=5, step 0.6, k=4/3, n=0, and rows (0,0), (0.6,0.8), … up to (2.4,3.2).
                    double hor = System.Math.Abs(((double)(Pts[1].X - Pts[0].X)) / ((double)d));

                    double k, n;
                    GetLineParameters(Pts[0], Pts[1], out k, out n);

                    if (Pts[0].Y == Pts[1].Y)
                        Pts[1].X = Pts[1].X - (float)hor;

                    CSPoints = new float[num + d, 2];
                    for (double i = h_min; i <= h_max; i += hor)
                    {
                        if (count < (num + d))
                        {
                            dl = k * (float)i + n;
                            CSPoints[count, 0] = (float)i;
                            CSPoints[count, 1] = (float)dl;
                        }
                        count++;
                    }
                }
            }
        }
        /// <summary>
        /// Builds the cross-section line at a given distance along the curve and replaces both
        /// offset arrays with offset curves around that line; -1 means no cross-section and returns
        /// false.
        /// </summary>
        protected static bool GetCrossSectionPoints(out float[,] crossSectionPoints, ref float[,] offsetCurvePoints1, ref float[,] offsetCurvePoints2,
                                                            float crossSectionDistance, int halfThickness, float pixelSize)
        {
            crossSectionPoints = null;
            if (crossSectionDistance == -1)
                return false;

            // GetUpperBound is the last row index, and clamping CsIndex one below it keeps CsIndex
            // + 1 inside the arrays.
            int numberOfInterpolatedPoints = offsetCurvePoints1.GetUpperBound(0);
            // Distance is converted to an index with rounding. Example: 12.3 with pixel size 0.5
            // gives 24.6 + 0.5, truncated to 25.
            int CsIndex = (int)((crossSectionDistance / pixelSize) + 0.5);

            if (CsIndex >= numberOfInterpolatedPoints)
            {
                CsIndex = numberOfInterpolatedPoints - 1;
            }
            // With delta 1 the blend takes row CsIndex + 1 entirely and row CsIndex contributes
            // nothing.
            float delta = 1;
            PointF[] crossSectionLinePoints = new PointF[2];

            // Calculating the cross section lines from the offset curves.
            crossSectionLinePoints[0].X = (offsetCurvePoints1[CsIndex, 0] * (1 - delta) + offsetCurvePoints1[CsIndex + 1, 0] * delta);
            crossSectionLinePoints[0].Y = (offsetCurvePoints1[CsIndex, 1] * (1 - delta) + offsetCurvePoints1[CsIndex + 1, 1] * delta);
            crossSectionLinePoints[1].X = (offsetCurvePoints2[CsIndex, 0] * (1 - delta) + offsetCurvePoints2[CsIndex + 1, 0] * delta);
            crossSectionLinePoints[1].Y = (offsetCurvePoints2[CsIndex, 1] * (1 - delta) + offsetCurvePoints2[CsIndex + 1, 1] * delta);

            GetLinePoints(crossSectionLinePoints, out crossSectionPoints);
            // Because the offset arrays are passed by ref and reused as outputs, the caller's
            // arrays now hold the cross-section's offsets, not the curve's.
            bool csReslt = PanoramicRegion.GetOffsetCurves(crossSectionPoints, out offsetCurvePoints1, out offsetCurvePoints2, halfThickness);
            return csReslt;
        }
        /// <summary>
        /// Traces a curve through the region points with the native TraceCurve routine using
        /// HermiteAlpha and TraceCurveStep; on failure the output is null.
        /// </summary>
        protected static bool GetInterpolatedPoints(float[,] regionPoints, out float[,] regionInterpolatedPoints)
        {
            bool isSucceed;

            int regionPointsNum = regionPoints.GetLength(0);
            Array srcPoints = regionPoints;
            // Fixed 10000-row buffer that the native routine writes into; it reports the rows
            // written through regionPointsLenghth.
            float[,] destPoints = new float[10000, 2];
            Array destPointsArr = destPoints;

            GCHandle srcPointsHandle = GCHandle.Alloc(srcPoints, GCHandleType.Pinned);
            IntPtr srcPointsPtr = Marshal.UnsafeAddrOfPinnedArrayElement(srcPoints, 0);

            GCHandle destPointsHandle = GCHandle.Alloc(destPointsArr, GCHandleType.Pinned);
            IntPtr destPointsPtr = Marshal.UnsafeAddrOfPinnedArrayElement(destPointsArr, 0);

            int regionPointsLenghth = 0;
            ushort retVal = QuaviniaDeclarations.TraceCurve(regionPointsNum, srcPointsPtr, ref regionPointsLenghth, destPointsPtr, HermiteAlpha, TraceCurveStep);

            if (retVal != 0)
            {
                regionInterpolatedPoints = new float[regionPointsLenghth, 2];
                // Array.Copy treats the 2D arrays as flat row-major data, so source index 2 is the
                // start of the second row and regionPointsLenghth*2 values fill
                // regionPointsLenghth rows.
                Array.Copy(destPoints, 2, regionInterpolatedPoints, 0, regionPointsLenghth*2);
                isSucceed = true;
            }
            else
            {
                regionInterpolatedPoints = null;
                isSucceed = false;
            }

            srcPointsHandle.Free();
            destPointsHandle.Free();

            return isSucceed;
        }
    }
}
