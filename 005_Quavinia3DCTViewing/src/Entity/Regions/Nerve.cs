/*
 * Keeps a nerve canal as control points, one row of x, y and z per point, and draws it over CT
 * slice views. Painting, visibility and 2D hit tests ask a host through NerveDisplayDataNeeded for
 * per-frame display data: a mask bitmap and cross-section points. The axial outline comes instead
 * from a curve traced natively through the control points. Traced curves are cached, and
 * SaveRegionPointsState(false) marks them stale after a point is deleted or inserted, or when the
 * base class asks. Diameter and ShowControlPoints are written to and read from XML attributes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Xml;
using Quavinia.Common.Declarations;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Resources;

using Quavinia._3DCT.Viewing.Entity.NerveManagement;


using DICOMLib;

namespace Quavinia._3DCT.Viewing.Entity.Regions
{

	/// <summary>
	/// Control points live in the base field _points, one row of three floats per point, and they
	/// are kept in order along the nerve.
	/// </summary>
	public class Nerve : Region3D
	{
		public static bool DefaultShowControlPoints = true;
		/// <summary>
		/// CallRDPaintNCTTube divides the mask dimensions by this value. At 1.0 the mask keeps its
		/// pixel size.
		/// </summary>
		private const float IntersectAreaScale = 1.0f;
		/// <summary>
		/// Passed with TraceCurveStep to both native tracing calls, TraceCurve3D and TraceCurve.
		/// </summary>
		public const double HermiteAlpha = 0.1;
		public const double TraceCurveStep = 1.0; // parameter for TraceCurve function

		/// <summary>
		/// Whole value checked against the menu entries 1 to 5 captioned in mm. Hit tests and
		/// drawing divide it by PixelSize.Width to get a size in pixels.
		/// </summary>
		private int _diameter;
		/// <summary>
		/// A cached curve is reused only when its flag is true and its array is non-null.
		/// </summary>
		private bool _regionInterpolatedPointsOK;
		private bool _regionInterpolatedPointsAxialOK;
		private float[,] _regionInterpolatedPoins;
		private float[,] _regionInterpolatedPoinsAxial;
		private bool _regionProjectionOK;
		private int[] _regionProjectionPoints;
		private int[] _regionProjectionPointsAxial;

        /// <summary>
        /// With no subscriber, painting, visibility and 2D hit tests get no display data and find
        /// nothing.
        /// </summary>
        public event RegionNCTDisplayDataDelegate NerveDisplayDataNeeded;
        public event RegionPictureWidthDelegate PictureWidthNeeded;
        public event RegionsConvertPointTo3DDelegate ConverPtTo3D;

		/// <summary>
		/// The host fills the display data for this frame first. Only the axial projection is drawn
		/// without that data. Axial_Reversed and views missing from the switch draw no projection.
		/// </summary>
		public override void CustomPaint3D(Graphics gr, Rectangle clientRectangle, Point pan, double zoom, FrameDescriptor desc)
		{
            NCTDisplayData nctDisplay = null;
		    if (NerveDisplayDataNeeded != null)
                NerveDisplayDataNeeded(RegionID, desc, ForeColor, out nctDisplay);

			switch (desc.View)
			{
				case SliceType.Axial:
					DrawNerveProjectionAxial(gr, clientRectangle, pan, zoom);
					break;
				case SliceType.Panoramic:
					DrawNerveProjectionPanoramic(gr, clientRectangle, pan, zoom);
					break;
				case SliceType.Axial_Reversed:
					break;
			}

			if (nctDisplay != null)
			{
				byte[,] mask = nctDisplay.NCTMask;
				Point offset = nctDisplay.NCTMaskOffset;
				float top = nctDisplay.NCTTop;
				float bottom = nctDisplay.NCTBottom;
				float height = nctDisplay.CrossSectionHeight;

				// The mask only decides whether to paint. The bitmap painted is NCTBitmap, and
				// RDPaintNCTTube skips it when it is null.
				if (mask != null)
				{
					CallRDPaintNCTTube(ref gr, clientRectangle, pan, zoom, nctDisplay);
				}

				PointF[] nctPoints = nctDisplay.NCTPoints;
				if (nctPoints != null)
					DrawNervePoints(gr, clientRectangle, pan, zoom, nctPoints, nctDisplay.FrameDesc);
			}
		}
		private void DrawNerveProjectionPanoramic(Graphics gr, Rectangle clientRectangle, Point pan, double zoom)
		{
		}

		/// <summary>
		/// Row 0 of the traced axial curve is dropped, because GetUpperBound returns count minus
		/// one. Five rows give count1 = 4, and p4 holds rows 1 to 4.
		/// </summary>
		private void DrawNerveProjectionAxial(Graphics gr, Rectangle clientRectangle, Point pan, double zoom)
		{
			float[,] diskInterpolatedPoints;
			GetRegionInterpolatedPointsAxial(out diskInterpolatedPoints);
			if (diskInterpolatedPoints == null)
				return;
			int count1 = diskInterpolatedPoints.GetUpperBound(0);
			if (count1 == 0)
				return;

			float[,] p4 = new float[count1, 2];
			for (int j = 0; j < count1; j++)
			{
				p4[j, 0] = diskInterpolatedPoints[j + 1, 0];
				p4[j, 1] = diskInterpolatedPoints[j + 1, 1];
			}
			float[,] offsetCurve1;
			float[,] offsetCurve2;
			// The offset distance is the radius in pixels, rounded to the nearest whole number.
			// Diameter 3 and pixel width 0.4 give 3 / 2 / 0.4 = 3.75, then 3.75 + 0.5 = 4.25,
			// which gives 4.
			PanoramicRegion.GetOffsetCurves(p4, out offsetCurve1, out offsetCurve2, (int)((float)_diameter / 2.0f / PixelSize.Width + 0.5));
			int[] projection;
			GetRegionProjectionPointsAxial(out projection);
			if (projection == null)
				return;
			int n = projection.GetLength(0);
			PointF[] points1 = new PointF[n];
			PointF[] points2 = new PointF[n];
			float width = _pen.Width;
			_pen.Width = 0.5f;
			for (int j = 0; j < n; j++)
			{
				// Projection entries index the full traced curve, but p4 and the offset curves
				// start at its row 1. Subtracting 1 maps an entry onto them.
				int start = projection[j] - 1;
				points1[j] = GetClient(new PointF(offsetCurve1[start, 0], offsetCurve1[start, 1]), clientRectangle, pan, zoom);
				points2[j] = GetClient(new PointF(offsetCurve2[start, 0], offsetCurve2[start, 1]), clientRectangle, pan, zoom);		
			}
			// Each side of the canal is drawn as a cardinal spline through one offset point per
			// control point. The pen width is restored afterwards because _pen is shared.
			gr.DrawCurve(_pen, points1);
			gr.DrawCurve(_pen, points2);
			_pen.Width = width;
		}

		/// <summary>
		/// Index i is used in both nctPoints and _points, so the host must return one display point
		/// per control point, in the same order.
		/// </summary>
		private void DrawNervePoints(Graphics gr, Rectangle clientRectangle, Point pan, double zoom, PointF[] nctPoints, FrameDescriptor desc)
		{
			if (ShowControlPoints || Selected || RegState != RegionState.Completed)
			{
				Color c = Color.GreenYellow;
				for (int i = 0; i < nctPoints.Length; i++)
				{
					// Draw NCT points
					if (nctPoints[i].X > -1000.0f && nctPoints[i].Y > -1000.0f)
					{
						PointF p = GetClient(nctPoints[i], clientRectangle, pan, zoom);
						// Diameter 3, zoom 2, voxel ratio 1 and pixel width 0.5 give a half size
						// of 3 * 2 * 1 / 2 / 0.5 = 6 screen pixels.
						float halfsize = (float)((double)_diameter * zoom * (double)_voxelSizeRatio.Width / 2.0 / (double)PixelSize.Width);
						RectangleF rect = new RectangleF(p.X - halfsize, p.Y - halfsize, 2.0f * halfsize, 2.0f * halfsize);
						// In the axial view, points from other slices are drawn as hollow circles.
						// Points on this slice, and points in every other view, are drawn filled.
						if (_points[i, 2] != desc.FrameNumber && desc.View == SliceType.Axial)
						{
							Pen pen = new Pen(c);
							gr.DrawEllipse(pen, rect);
							pen.Dispose();
						}
						else
						{
							SolidBrush brush = new SolidBrush(c);
							gr.FillEllipse(brush, rect);
							brush.Dispose();
						}
					}
				}
			}
		}

		/// <summary>
		/// Mask columns give the width and rows give the height.
		/// </summary>
		private void CallRDPaintNCTTube(ref Graphics gr, Rectangle clientRectangle, Point pan, double zoom, NCTDisplayData nctDisplay)
		{
			int retValue;
			byte[,] mask = nctDisplay.NCTMask;
			Point maskOffset = nctDisplay.NCTMaskOffset;
			Point offset = clientRectangle.Location;

			SliceType view = nctDisplay.FrameDesc.View;

			int maskSizeX = (int)(mask.GetLength(1) / IntersectAreaScale);
			int maskSizeY = (int)(mask.GetLength(0) / IntersectAreaScale);
			double sizeX = 0;
			int flip = 0, transpose = 0;
			int temp;

			switch (view)
			{
				// In coronal view the mask position is mirrored across the picture width, which
				// the host supplies. With no subscriber that width stays 0.
				case SliceType.Coronal:
					temp = 0;
					if (PictureWidthNeeded != null)
						PictureWidthNeeded(this, ref temp);
					sizeX = Convert.ToDouble(temp);
					flip = 1;
					break;
				// The reversed axial view swaps the pan and client offset axes here. transpose = 1
				// then makes RDPaintNCTTube swap the computed x and y and the width and height.
				case SliceType.Axial_Reversed:
					transpose = 1;

					temp = pan.Y;
					pan.Y = pan.X;
					pan.X = temp;

					temp = offset.X;
					offset.X = offset.Y;
					offset.Y = temp;

					break;
			}

			retValue = RDPaintNCTTube(gr, pan.X, pan.Y, zoom,
				nctDisplay.NCTBitmap, maskSizeX, maskSizeY, maskOffset.X, maskOffset.Y, flip, transpose,
				sizeX, _voxelSizeRatio.Width, _voxelSizeRatio.Height, offset);
		}

        private static int Color2Int(Color color)
        {
            // Packs the colour as 0x00BBGGRR. Pure red (255, 0, 0) gives 255.
            return (int)(color.B * 0x00010000 + color.G * 0x00000100 + color.R);
        }

        private static int GetFillColor(Color color)
        {
            // Adds 75 to each channel before packing and does not clamp the result. Black becomes
            // 0x004B4B4B.
            return (int)(((int)color.B + 75) * 0x00010000 + ((int)color.G + 75) * 0x00000100 + ((int)color.R + 75));
        }

		#region public

		public int Diameter
		{
			get { return _diameter; }
			// The setter raises FireEdited. The XML loader writes the field directly, so loading
			// raises no event.
			set
			{
				_diameter = value;
				FireEdited();
			}
		}

		public Nerve(float[] firstPoint, float[] secondPoint, FrameDescriptor desc, string parentRegionID,SizeF pixelSize)
		{
			NerveConstructor(firstPoint, secondPoint, desc, parentRegionID, pixelSize);
		}
		/// <summary>
		/// Uses a default FrameDescriptor, an empty parent id and the PixelSize the base class
		/// already holds.
		/// </summary>
		public Nerve(float[] firstPoint, float[] secondPoint)
		{
			FrameDescriptor desc = new FrameDescriptor();
			NerveConstructor(firstPoint, secondPoint, desc, "", PixelSize);
		}
		/// <summary>
		/// Copies only the first three elements of each array, so each input needs at least x, y
		/// and z. Each new nerve gets a fresh GUID as its RegionID, a diameter of 3 and room for
		/// 100 points.
		/// </summary>
		void NerveConstructor(float[] firstPoint, float[] secondPoint, FrameDescriptor desc, string parentRegionID, SizeF pixelSize)
		{
			_type = "Nerve";
			float[,] newPoints = new float[2, 3];
			newPoints[0, 0] = firstPoint[0];
			newPoints[0, 1] = firstPoint[1];
			newPoints[0, 2] = firstPoint[2];
			newPoints[1, 0] = secondPoint[0];
			newPoints[1, 1] = secondPoint[1];
			newPoints[1, 2] = secondPoint[2];
			Points = newPoints;
			ForeColor = GetRegionDefaultColor(_type);

			this.RegionID = Guid.NewGuid().ToString();
			base.PixelSize = pixelSize;

			ShowControlPoints = DefaultShowControlPoints;

			// Interpolated region
			_regionInterpolatedPointsOK = false;
			_regionInterpolatedPoins = null;

			// Region's projection on panoramic envelope
			_regionProjectionPoints = null;

			_diameter = 3;			

			_maxPoints = 100;
		}

		/// <summary>
		/// Passing false makes the next Get call trace both curves again. Passing true would mark
		/// them as valid whatever the arrays hold.
		/// </summary>
		void SaveRegionPointsState(bool isOK)
		{
			_regionInterpolatedPointsOK = isOK;
			_regionInterpolatedPointsAxialOK = isOK;
		}

		/// <summary>
		/// After a failed trace, the flag stays false and the old array is never returned. The next
		/// call tries the trace again.
		/// </summary>
		public bool GetRegionInterpolatedPoints(out float[,] regionInterpolatedPoints)
		{
			if (_points == null)
			{
				regionInterpolatedPoints = null;
				return false;
			}

			if (_regionInterpolatedPoins != null && _regionInterpolatedPointsOK)
			{
				regionInterpolatedPoints = _regionInterpolatedPoins;
				return true;
			}

			bool result = GetInterpolatedPoints(_points, out regionInterpolatedPoints, false);
			if (result)
			{
				_regionInterpolatedPoins = regionInterpolatedPoints;
				_regionInterpolatedPointsOK = true;
			}
			else
			{
				_regionInterpolatedPointsOK = false;
			}

			return result;
		}

		public bool GetRegionInterpolatedPointsAxial(out float[,] regionInterpolatedPointsAxial)
		{
			if (_points == null)
			{
				regionInterpolatedPointsAxial = null;
				return false;
			}

			if (_regionInterpolatedPoinsAxial != null && _regionInterpolatedPointsAxialOK)
			{
				regionInterpolatedPointsAxial = _regionInterpolatedPoinsAxial;
				return true;
			}

			bool result = GetInterpolatedPointsAxial(_points, out regionInterpolatedPointsAxial, false);
			if (result)
			{
				_regionInterpolatedPoinsAxial = regionInterpolatedPointsAxial;
				_regionInterpolatedPointsAxialOK = true;
			}
			else
			{
				_regionInterpolatedPointsAxialOK = false;
			}

			return result;
		}

        /// <summary>
        /// Takes every step-th row of the traced curve and truncates the values to whole numbers.
        /// With 11 rows (size 10), step 3 and includeLast, newSize = (10 - 1 + 2) / 3 + 1 = 4: rows
        /// 0, 3 and 6, then row 10. The result is null if tracing fails.
        /// </summary>
        private void GetRegionReducedInterpolatedPoints(out float[,] reducedPoints, int step, bool includeLast)
        {
            float[,] pts;
            float[,] rp = null;

            bool result = GetRegionInterpolatedPoints(out pts);
            if (result)
            {
                int size = pts.GetUpperBound(0);
                int nn = includeLast ? 1 : 0;
                int newSize;

                if (size == 0)
                    newSize = 0;
                else if (size == 1)
                    newSize = 1;
                else
                    newSize = (size - nn + step - 1) / step + nn;

                int p = 0;
                rp = new float[newSize, 3];
                for (int i = 0; i < size - nn; i += step)
                {
                    rp[p, 0] = (int)pts[i, 0];
                    rp[p, 1] = (int)pts[i, 1];
                    rp[p, 2] = (int)pts[i, 2];
                    p++;
                }

                if (includeLast)
                {
                    rp[newSize - 1, 0] = (int)pts[size, 0];
                    rp[newSize - 1, 1] = (int)pts[size, 1];
                    rp[newSize - 1, 2] = (int)pts[size, 2];
                }
            }

            reducedPoints = rp;
        }

		/// <summary>
		/// Pins both arrays so the garbage collector cannot move them while the native code writes
		/// through raw pointers. The handles are freed right after the call. The native side may
		/// write up to 10000 rows and reports how many it used in outPointsSize.
		/// </summary>
		protected static bool GetInterpolatedPoints(float[,] regionPoints, out float[,] regionInterpolatedPoints, bool ignoreLastPoint)
		{
			regionInterpolatedPoints = null;

			int pointsSize = regionPoints.GetLength(0);
			if (pointsSize == 0)
				return false;
			int status, outPointsSize = 0;
				if (ignoreLastPoint)
					pointsSize--;
				Array inPoints1 = regionPoints;
				int max_size = 10000;
				float[,] tmpArray = new float[max_size, 3];
				Array outPoints1 = tmpArray;
				GCHandle hInPoints1 = GCHandle.Alloc(inPoints1, GCHandleType.Pinned);
				IntPtr inPoints = Marshal.UnsafeAddrOfPinnedArrayElement(inPoints1, 0);
				GCHandle hOutPoints1 = GCHandle.Alloc(outPoints1, GCHandleType.Pinned);
				IntPtr outPoints = Marshal.UnsafeAddrOfPinnedArrayElement(outPoints1, 0);
				status = (int)QuaviniaDeclarations.TraceCurve3D(pointsSize, inPoints, ref outPointsSize, outPoints, HermiteAlpha, TraceCurveStep);
				hInPoints1.Free();
				hOutPoints1.Free();

			bool result;
			if (status > 0)
			{
				// trim
				float[,] interPolatedPoints = new float[outPointsSize, 3];
                // Array.Copy on multidimensional arrays copies in flat row-major order, so
                // outPointsSize * 3 elements are exactly the first outPointsSize rows.
                Array.Copy(outPoints1, interPolatedPoints, outPointsSize * 3);
				outPoints1 = new float[outPointsSize, 3];
                Array.Copy(interPolatedPoints, outPoints1, outPointsSize * 3);
                result = true;
			}
			else
			{
				// If tracing fails on exactly two points, the first point alone is returned as
				// success. Its upper bound of 0 makes drawing code return early. Failure with any
				// other count returns null and false.
				if (pointsSize == 2)
				{
					outPointsSize = 1;
					outPoints1 = new float[outPointsSize, 3];
					((float[,])outPoints1)[0, 0] = regionPoints[0, 0];
					((float[,])outPoints1)[0, 1] = regionPoints[0, 1];
					((float[,])outPoints1)[0, 2] = regionPoints[0, 2];
					result = true;
				}
				else
				{
					outPoints1 = null;
					result = false;
				}
			}
			regionInterpolatedPoints = (float[,])outPoints1;
			return result;
		}

		protected static bool GetInterpolatedPointsAxial(float[,] regionPoints, out float[,] regionInterpolatedPoints, bool ignoreLastPoint)
		{
			regionInterpolatedPoints = null;

			int pointsSize = regionPoints.GetLength(0);
			if (pointsSize == 0)
				return false;
			int status, outPointsSize = 0;
				// Only x and y are passed, so the native TraceCurve traces the curve as seen from
				// above, in the axial plane.
				float[,] p1 = new float[pointsSize, 2];
				for (int i = 0; i < pointsSize; i++)
				{
					p1[i, 0] = regionPoints[i, 0];
					p1[i, 1] = regionPoints[i, 1];
				}

				Array inPoints1 = p1;
				int max_size = 10000;
				float[,] tmpArray = new float[max_size, 2];
				Array outPoints1 = tmpArray;
				GCHandle hInPoints1 = GCHandle.Alloc(inPoints1, GCHandleType.Pinned);
				IntPtr inPoints = Marshal.UnsafeAddrOfPinnedArrayElement((Array)p1, 0);
				GCHandle hOutPoints1 = GCHandle.Alloc(outPoints1, GCHandleType.Pinned);
				IntPtr outPoints = Marshal.UnsafeAddrOfPinnedArrayElement(outPoints1, 0);
				status = (int)QuaviniaDeclarations.TraceCurve(pointsSize, inPoints, ref outPointsSize, outPoints, HermiteAlpha, TraceCurveStep);
				hInPoints1.Free();
				hOutPoints1.Free();
			bool result;
			if (status > 0)
			{
				// trim
				float[,] interPolatedPoints = new float[outPointsSize, 2];
				Array.Copy(outPoints1, interPolatedPoints, outPointsSize * 2);
				outPoints1 = new float[outPointsSize, 2];
				Array.Copy(interPolatedPoints, outPoints1, outPointsSize * 2);
				result = true;
			}
			else
			{
				// The two-point fallback allocates three columns but fills only x and y, while the
				// traced result has two columns.
				if (pointsSize == 2)
				{
					outPointsSize = 1;
					outPoints1 = new float[outPointsSize, 3];
					((float[,])outPoints1)[0, 0] = regionPoints[0, 0];
					((float[,])outPoints1)[0, 1] = regionPoints[0, 1];
					result = true;
				}
				else
				{
					outPoints1 = null;
					result = false;
				}
			}
			regionInterpolatedPoints = (float[,])outPoints1;
			return result;
		}

		/// <summary>
		/// Maps each control point to a row of the traced 3D curve. The first gets 1 and the last
		/// gets the upper bound. Each interior point takes the nearest row from 1 to upper bound
		/// minus 1, if its squared distance is under 1000, and stores that row minus 1. If no row
		/// is near enough, it stores -1. If the curve is null or has one row, every entry stays 0.
		/// </summary>
		public void GetRegionProjectionPoints(out int[] projection)
		{
			bool needUpdate = false;
			int size = this._points.GetLength(0);
			if (size > 1 && this._points[size - 1, 0] == this._points[size - 2, 0] && this._points[size - 1, 1] == this._points[size - 2, 1])
			{
			}

			projection = new int[size];
			float[,] interpolatedPoints;
			GetRegionInterpolatedPoints(out interpolatedPoints);
			if (interpolatedPoints == null || interpolatedPoints.GetLength(0) == 1)
				return;

			int numberOfInterPoints = interpolatedPoints.GetUpperBound(0);
			projection[0] = 1;
			for (int i = 1; i < size - 1; i++)
			{
				double minDistance = 1000.0;
				int start = 0;
				for (int j = 1; j < numberOfInterPoints; j++)
				{
					float a = interpolatedPoints[j, 0] - _points[i, 0];
					float b = interpolatedPoints[j, 1] - _points[i, 1];
					float c = interpolatedPoints[j, 2] - _points[i, 2];
					double distance = Math.Pow((double)a, 2.0) + Math.Pow((double)b, 2.0) + Math.Pow((double)c, 2.0);
					if (distance < minDistance)
					{
						minDistance = distance;
						start = j;
					}
				}
				projection[i] = start - 1;
			}
			projection[size - 1] = numberOfInterPoints;
			_regionProjectionPoints = projection;
		}

		/// <summary>
		/// Works like the 3D version but uses the axial curve, a 2D distance and a limit of 100000.
		/// The search only looks at rows at or after the previous point's match, so the entries
		/// never decrease. The raw row index is stored, and DrawNerveProjectionAxial subtracts 1
		/// from it.
		/// </summary>
		public void GetRegionProjectionPointsAxial(out int[] projection)
		{
			bool needUpdate = false;
			int size = this._points.GetLength(0);
			if (size > 1 && this._points[size - 1, 0] == this._points[size - 2, 0] && this._points[size - 1, 1] == this._points[size - 2, 1])
			{
			}

			projection = new int[size];
			float[,] interpolatedPoints;
			GetRegionInterpolatedPointsAxial(out interpolatedPoints);
			if (interpolatedPoints == null || interpolatedPoints.GetLength(0) == 1)
				return;

			int numberOfInterPoints = interpolatedPoints.GetUpperBound(0);
			projection[0] = 1;
			for (int i = 1; i < size - 1; i++)
			{
				double minDistance = 100000.0;
				int start = 1;
				for (int j = 1; j < numberOfInterPoints; j++)
				{
					float a = interpolatedPoints[j, 0] - _points[i, 0];
					float b = interpolatedPoints[j, 1] - _points[i, 1];
					double distance = Math.Pow((double)a, 2.0) + Math.Pow((double)b, 2.0);
					if (distance < minDistance && j >= projection[i - 1])
					{
						minDistance = distance;
						start = j;
					}
				}
				projection[i] = start;
			}
			projection[size - 1] = numberOfInterPoints;
			_regionProjectionPointsAxial = projection;
		}

        /// <summary>
        /// Hit test in display coordinates against the points the host supplies. ptIndex stays -1
        /// when there is no data.
        /// </summary>
        public override bool IsOver2DPoint(Point mousePosition, double zoom, out int ptIndex, FrameDescriptor desc)
        {
            ptIndex = -1;
            bool result = false;

            NCTDisplayData nctDisplay = null;
            if (NerveDisplayDataNeeded != null)
                NerveDisplayDataNeeded(RegionID, desc, ForeColor, out nctDisplay);

            if (nctDisplay != null)
            {
                result = IsOver2DNCTPoint(mousePosition, zoom, out ptIndex, nctDisplay.NCTPoints);
            }

            return result;
        }

        private bool IsOver2DNCTPoint(Point mousePosition, double zoom, out int ptIndex, PointF[] nctPoints)
        {
            ptIndex = -1;

            if (nctPoints == null)
                return false;

            // The hit box is twice the point width for this zoom, centred on each point. The first
            // point that contains the mouse wins.
            float pointWidth = GetPointWidth(zoom) * 2.0f;
            for (int i = 0; i < nctPoints.GetLength(0); i++)
            {
                RectangleF rect = new RectangleF(nctPoints[i].X - pointWidth / 2.0f, nctPoints[i].Y - pointWidth / 2.0f, pointWidth, pointWidth);
                if (rect.Contains(mousePosition))
                {
                    ptIndex = i;
                    return true;
                }
            }

            return false;
        }

        public override bool IsOver3DPoint(float[] mousePosition, double zoom, out int ptIndex)
        {
            return IsOver3dNCTPoint(mousePosition, zoom, out ptIndex);
        }

        /// <summary>
        /// Compares squared distances, so no square root is taken. Diameter 3 and pixel width 0.5
        /// give a radius of 3 and a limit of 9.
        /// </summary>
        private bool IsOver3dNCTPoint(float[] mousePosition, double zoom, out int ptIndex)
        {
            ptIndex = -1;

            int numberOfPoints = this._points.GetLength(0);

            float x0 = mousePosition[0];
            float y0 = mousePosition[1];
            float z0 = mousePosition[2];
            for (int i = 0; i < numberOfPoints; i++)
            {
                float x1 = _points[i, 0];
                float y1 = _points[i, 1];
                float z1 = _points[i, 2];
                double distance = Math.Pow((double)(x1 - x0), 2.0) + Math.Pow((double)(y1 - y0), 2.0) + Math.Pow((double)(z1 - z0), 2.0);
                if (distance <= Math.Pow((double)(_diameter / 2.0f / PixelSize.Width), 2.0))
                {
                    ptIndex = i;
                    return true;
                }
            }

            return false;
        }

		/// <summary>
		/// Refreshes the cached 3D curve, then pins pt and _points for the native TubeDistance
		/// call. A return of exactly -1 means no hit. ptIndex stays -1.
		/// </summary>
		public override bool IsOver(float[] pt, FrameDescriptor desc, out int ptIndex)
		{
			ptIndex = -1;

			float[,] regionInterpolatedPoints;
			bool success = GetRegionInterpolatedPoints(out regionInterpolatedPoints);

			GCHandle hPointFrom1 = GCHandle.Alloc(pt, GCHandleType.Pinned);
			IntPtr pointFrom = Marshal.UnsafeAddrOfPinnedArrayElement((Array)pt, 0);
			GCHandle hPointTo1 = GCHandle.Alloc(_points, GCHandleType.Pinned);
			IntPtr points = Marshal.UnsafeAddrOfPinnedArrayElement(_points, 0);
			float distance = QuaviniaDeclarations.TubeDistance(ptIndex, points, 0.0f, pointFrom);
			hPointFrom1.Free();
			hPointTo1.Free();

			bool result = distance == -1.0f ? false : true;
			return result;
		}


        public override bool IsOver(Point pt, FrameDescriptor desc)
        {
            int j;
            bool result = IsOver(pt, out j, desc);
            return result;
        }


        /// <summary>
        /// pointIndex stays 0 when the host supplies no display data.
        /// </summary>
        public override bool IsOver(Point pt, out int pointIndex, FrameDescriptor desc)
        {
            pointIndex = 0;
            bool result = false;

            NCTDisplayData nctDisplay = null;
            if (NerveDisplayDataNeeded != null)
                NerveDisplayDataNeeded(RegionID, desc, ForeColor, out nctDisplay);

            if (nctDisplay != null)
            {
                result = IsOverNCTRegion(pt, out pointIndex, nctDisplay.NCTMask, nctDisplay.NCTMaskOffset, nctDisplay.NCTInterpolatedPoints);
            }

            return result;
		}

        /// <summary>
        /// Tests a square with sides of one diameter in pixels around each traced display point.
        /// The loop does not stop at a hit, so the last matching index is reported.
        /// </summary>
        private bool IsOverNCTRegion(Point mousePosition, out int ptIndex, byte[,] nctMask, Point maskOffset, PointF[] nctInterpolatedPoints)
        {
            ptIndex = -1;
            bool result = false;

            if (nctMask == null)
                return false;

            int w = nctMask.GetLength(1);
            int h = nctMask.GetLength(0);
            double halfDiameter = _diameter / 2.0f / PixelSize.Width;

            if (nctInterpolatedPoints != null)
            {
                for (int i = 0; i <= nctInterpolatedPoints.GetUpperBound(0); i++)
                {
                    if (nctInterpolatedPoints[i].X - halfDiameter <= mousePosition.X && mousePosition.X <= nctInterpolatedPoints[i].X + halfDiameter &&
                        nctInterpolatedPoints[i].Y - halfDiameter <= mousePosition.Y && mousePosition.Y <= nctInterpolatedPoints[i].Y + halfDiameter)
                    {
                        ptIndex = i;
                        result = true;
                    }
                }
            }
            return result;
        }

		/// <summary>
		/// Visible only when the host supplies data for this frame that has a mask or points.
		/// </summary>
		protected override bool CustomIsVisible(FrameDescriptor desc)
		{
            NCTDisplayData nctDisplay = null;
		    if (NerveDisplayDataNeeded != null)
                NerveDisplayDataNeeded(RegionID, desc, ForeColor, out nctDisplay);

			if (nctDisplay != null)
			{
				return (nctDisplay.NCTMask != null || nctDisplay.NCTPoints != null);
			}
			return false;

		}

        protected override void SetCustomMenuItems(List<RegionMenuItem> items, Point pt, double zoom, FrameDescriptor desc)
        {
            RegionMenuItem r = new RegionMenuItem(), submenu;
            List<RegionMenuItem> submenus;

            r.ItemName = RegionManagingItem.Separator;
            items.Add(r);

            r.ItemName = RegionManagingItem.ShowControlPoints;
            r.ItemCaption = LanguageManager.GetString("ShowContolPoints");
            r.Enabled = true;
            r.SubItems = null;
            r.CheckOnClick = true;
            r.Checked = this.ShowControlPoints;
            items.Add(r);

            r.ItemName = RegionManagingItem.InsertControlPoint;
            r.ItemCaption = LanguageManager.GetString("InsertPoint");
            r.Enabled = IsOver(pt, desc);
            r.SubItems = null;
            r.CheckOnClick = false;
            r.Checked = false;
            items.Add(r);

            r = new RegionMenuItem();
            r.ItemName = RegionManagingItem.DeleteControlPoint;
            r.ItemCaption = LanguageManager.GetString("DeletePoint");
            // Delete is offered only over a control point while there are at least three points,
            // so the line keeps at least two.
            r.Enabled = IsOver2DPoint(pt, zoom, desc) && _points.GetUpperBound(0) > 1;
            r.SubItems = null;
            r.CheckOnClick = false;
            r.Checked = false;
            submenu = r;
            items.Add(submenu);

            r.ItemName = RegionManagingItem.Separator;
            items.Add(r);

            submenus = new List<RegionMenuItem>();
            // The diameter choices are 1 to 5. The entry equal to _diameter is checked.
            for (int i = 1; i <= 5; i++)
            {
                r = new RegionMenuItem();
                r.ItemName = RegionManagingItem.ToolDiameter;
                r.ItemCaption = i.ToString() + " mm";
                r.Enabled = true;
                r.SubItems = null;
                r.CheckOnClick = true;
                r.Checked = this._diameter == i;
                submenu = r;
                submenus.Add(submenu);
            }
            r = new RegionMenuItem();
            r.ItemName = RegionManagingItem.CrossSectionDiameter;
            r.ItemCaption = LanguageManager.GetString("NerveDiameter");
            r.Enabled = true;
            r.SubItems = submenus;
            r.CheckOnClick = false;
            r.Checked = false;
            submenu = r;
            items.Add(submenu);
        }

		/// <summary>
		/// Removes the row by two flat copies. With 4 points and index 1, row 0 (3 floats) is
		/// copied, then 6 floats from offset 6 go to offset 3. The cached curves are then marked
		/// stale and edit and finish events are raised.
		/// </summary>
		public void DeletePoint(Point pt, double zoom, FrameDescriptor desc)
		{
			int ptIndex;
			bool deleted = IsOver2DPoint(pt, zoom, out ptIndex, desc);
			if (deleted)
			{
				// delete 
				int count = _points.GetUpperBound(0) + 1;
				float[,] newPoints = new float[count - 1, 3];
				if (ptIndex > 0)
				{
					Array.Copy(_points, newPoints, ptIndex * 3);
				}
				Array.Copy(_points, ((ptIndex + 1) * 3), newPoints, (ptIndex) * 3, (count - ptIndex - 1) * 3);

				_points = newPoints;

				SaveRegionPointsState(false);
				FireEdited();
				FireActionFinished(RegionState.Completed);
			}
		}

		/// <summary>
		/// IsOver gives the index of the traced display point under the cursor. The new point goes
		/// before the first control point whose projection entry is greater than that index. With
		/// projection [1, 7, 20] and index 10, it goes at position 2. Over a point with no greater
		/// entry, nothing is inserted.
		/// </summary>
		bool InsertPt(Point pt, FrameDescriptor desc)
		{
			int i;
			bool over = IsOver(pt, out i, desc);
			if (over)
			{
				int[] projectionIndexes;
				GetRegionProjectionPoints(out projectionIndexes);
				if (projectionIndexes != null)
				{
					int s1 = projectionIndexes.GetLength(0);
					int index1 = 0, index2 = 0;
					bool pointInserted = false;
					while (index1 < s1 && !pointInserted)
					{
						if (i < projectionIndexes[index1])
						{
							index2 = index1;
							pointInserted = true;
						}
						index1++;
					}
						if (pointInserted)
						{
							float[] newPoint = new float[3];
							newPoint[0] = 0.0f; newPoint[1] = 0.0f; newPoint[2] = 0.0f;
							// Without a converter subscriber, the inserted point is placed at (0,
							// 0, 0).
							if (ConverPtTo3D != null)
								ConverPtTo3D(pt, desc, out newPoint);

							int len = _points.GetLength(0);
							float[,] newPoints = new float[len + 1, 3];
							Array.Copy(_points, newPoints, index2 * 3);
							newPoints[index2, 0] = newPoint[0]; newPoints[index2, 1] = newPoint[1]; newPoints[index2, 2] = newPoint[2];
							Array.Copy(_points, index2 * 3, newPoints, (index2 + 1) * 3, (len - index2) * 3);
							_points = newPoints;
							FireEdited();
							FireActionFinished(RegionState.Completed);
							return true;
						}
				}
			}
			return false;
		}


		/// <summary>
		/// InsertPt leaves the caches alone, so they are marked stale here after a successful
		/// insert.
		/// </summary>
		public void InsertPoint(Point pt, FrameDescriptor desc)
		{
			bool inserted = InsertPt(pt, desc);
			if (inserted)
			{
				SaveRegionPointsState(false);
			}
		}

		/// <summary>
		/// A missing attribute keeps the current value. A non-numeric Diameter makes
		/// Convert.ToInt16 throw.
		/// </summary>
		protected override void CustomLoad3DFromXML(XmlNode node)
		{
			XmlAttribute attr;

			attr = node.Attributes["Diameter"];
			if (attr != null)
				_diameter = Convert.ToInt16(attr.Value);

			attr = node.Attributes["ShowControlPoints"];
			if (attr != null)
				ShowControlPoints = Convert.ToBoolean(attr.Value);
		}

		protected override void CustomSaveRegionPointsState()
		{
			SaveRegionPointsState(false);
		}

		protected override void CustomSave3DToXml(XmlDocument doc, XmlNode node)
		{
			XmlAttribute attr;

			attr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "Diameter", null);
			attr.Value = _diameter.ToString();
			node.Attributes.Append(attr);

			attr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "ShowControlPoints", null);
			// bool.ToString writes True or False, which Convert.ToBoolean reads back on load.
			attr.Value = ShowControlPoints.ToString();
			node.Attributes.Append(attr);
		}

		#endregion

		#region native methods

		/// <summary>
		/// Computes the screen rectangle and draws the bitmap into it. Pan 10, mask offset 20, zoom
		/// 2, ratio 1 and client offset 5 give x = (10 + 20 * 2) * 1 + 5 = 55. When flipped with
		/// sizeX 300 and a mask 40 wide, x = (10 + (300 - 20 + 1 - 40) * 2) + 5 = 497.
		/// </summary>
		private static int RDPaintNCTTube(Graphics gr, int panX, int panY, double zoom,
		  Bitmap mask, int maskSizeX, int maskSizeY, float nctOffsetX, float nctOffsetY, int flip, int transpose,
		  double sizeX, float voxelSizeRatioW, float voxelSizeRatioH, Point offset)
		{
			if (mask == null)
				return 1;

			double x, y, width, height;
			if (flip == 1)
			{
				x = ((double)panX + (sizeX - (double)nctOffsetX + 1.0 - maskSizeX) * zoom) * voxelSizeRatioW + offset.X;
				y = ((double)panY + (double)nctOffsetY * zoom) * voxelSizeRatioH + offset.Y;
				width = maskSizeX * zoom * voxelSizeRatioW;
				height = maskSizeY * zoom * voxelSizeRatioH;
			}
			else
			{
				x = ((double)panX + (double)nctOffsetX * zoom) * voxelSizeRatioW + offset.X;
				y = ((double)panY + (double)nctOffsetY * zoom) * voxelSizeRatioH + offset.Y;
				width = maskSizeX * zoom * voxelSizeRatioW;
				height = maskSizeY * zoom * voxelSizeRatioH;
			}
			if (transpose == 1)
			{
				double tmp = x;
				x = y;
				y = tmp;
				tmp = width;
				width = height;
				height = tmp;
			}

			// The caller's smoothing mode is saved and restored, so the shared Graphics leaves
			// this call unchanged.
			SmoothingMode savedSmoothingMode = gr.SmoothingMode;
			gr.SmoothingMode = SmoothingMode.HighQuality;
			
			gr.DrawImage(mask, (int)x, (int)y, (int)width, (int)height);
			
			gr.SmoothingMode = savedSmoothingMode;

			// Returns 1 in every case, including when there is no bitmap to draw.
			return 1;
		}


		#endregion
	}
}
