/*
 * Draws and measures a rectangular region given by two opposite corner points in image pixels,
 * which may come in any order because every use takes min, max or absolute differences.
 * Construction stores the corners and then computes mean and standard deviation through the
 * inherited CalculateRegionStatistics, which lists pixels with this class's PointsWithinRegion.
 * Each paint refreshes those statistics when needed and writes mean, deviation and area at the
 * rectangle's centre.
 */
using System;
using System.Drawing;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Viewing;
using Quavinia.Common.Resources;
using Quavinia.Common.Logic;
using Quavinia.Common.Declarations;
using Quavinia.Common.DICOMLib;
using System.Runtime.InteropServices;
using Quavinia.Common.Logic.Entity;

namespace Quavinia._3DCT.Viewing.Entity.Regions
{
	#region [...rectangle region...]
	/// <summary>
	/// provides the concept of Rectangle on the standard region
	/// </summary>
	public class RectangleRegion : ShapeRegion
	{
        public override void CustomPaint2D(Graphics gr, System.Drawing.Rectangle clientRectangle, Point pan, double zoom)
        {

            // Only the top-left corner is mapped to client space; the size is scaled by zoom and
            // the voxel size ratio. For corners (10,20) and (4,30) at zoom 2, drawing starts at
            // image (4,20) with size 12 by 20 times that ratio.
            int left = System.Math.Min(this._points[0].X, this._points[1].X);
            int top = System.Math.Min(this._points[0].Y, this._points[1].Y);
            PointF Pt1 = GetClient(new Point(left, top), clientRectangle, pan, zoom);

            float width = (float)(System.Math.Abs(this._points[0].X - this._points[1].X) * zoom * _voxelSizeRatio.Width);
            float height = (float)(System.Math.Abs(this._points[0].Y - this._points[1].Y) * zoom * _voxelSizeRatio.Height);

            RectangleF rect = new RectangleF(Pt1.X, Pt1.Y, width, height);

            // A transparent back color leaves only the outline.
            if (this.BackColor != Color.Transparent)
            {
                SolidBrush fillColor = new SolidBrush(this.BackColor);
                gr.FillRectangle(fillColor, rect);
                fillColor.Dispose();
            }

            gr.DrawRectangle(this._pen, rect.X, rect.Y, rect.Width, rect.Height);

            // The opposite corner is mapped as well so the caption can be centred between both
            // client corners.
            int right = System.Math.Max(this._points[0].X, this._points[1].X);
            int bottom = System.Math.Max(this._points[0].Y, this._points[1].Y);
            PointF Pt2 = GetClient(new Point(right, bottom), clientRectangle, pan, zoom);

            PrintRegionText(gr, Pt1, Pt2, zoom);
        }

		/// <summary>
		/// signifies the constructor of Rectangle
		/// </summary>
		/// <param name="firstPoint">starting point</param>
		/// <param name="secondPoint">ending point</param>
		public RectangleRegion(Point firstPoint, Point secondPoint)
		{
			// Places the region on frame 0 of the axial view with no parent and passes in the
			// pixel size the base already holds.
			string parentRegionID = "";
			FrameDescriptor desc = new FrameDescriptor();
			desc.FrameNumber = 0;
			desc.View = DICOMLib.SliceType.Axial;
			RectangleConstructor(firstPoint, secondPoint, desc, parentRegionID, base.PixelSize);
		}

		/// <summary>
		/// signifies the constructor of Rectangle
		/// </summary>
		/// <param name="firstPoint">starting point</param>
		/// <param name="secondPoint">ending point</param>
		public RectangleRegion(Point firstPoint, Point secondPoint, FrameDescriptor desc, string parentRegionID, SizeF pixelSize)
		{
			RectangleConstructor(firstPoint, secondPoint, desc, parentRegionID, pixelSize);
		}

		private void RectangleConstructor(Point firstPoint, Point secondPoint, FrameDescriptor desc, string parentRegionID, SizeF pixelSize)
		{
			this._type = "Rectangle";

			base.Points = new Point[2];
			this._points[0] = new Point(firstPoint.X, firstPoint.Y);
			this._points[1] = new Point(secondPoint.X, secondPoint.Y);
			base.ForeColor = Quavinia.Common.Logic.Entity.Drawing.Region.GetRegionDefaultColor(this._type);
			base.FrameDesc = desc;
			base.RegionID = Guid.NewGuid().ToString();
			base.ParentRegionID = parentRegionID;
			base.PixelSize = pixelSize;

			// Runs last, once corners, frame and pixel size are set.
			CalculateRegionStatistics();
		}

		/// <summary>
		/// signifies the point inside the region or not
		/// </summary>
		public override float[,] PointsWithinRegion()
		{

			float[,] dataPoints = null;

			int minX = 0;
			int minY = 0;
			int maxX = 0;
			int maxY = 0;
			long pixelsCount = 0;

			RegionBoundingRectangle(out minX, out minY, out maxX, out maxY);

			// A box with zero width or height returns null, and CalculateRegionStatistics then
			// skips the region.
			if ((minX != maxX) & (minY != maxY))
			{
				// One (x, y) row per point of the inclusive box: minX 10, maxX 12, minY 5, maxY 6
				// gives 3 × 2 = 6 rows. Accepted points are packed from row 0, so pixelsCount can
				// end below that size.
				dataPoints = new float[(System.Math.Abs(minX - maxX) + 1) * (System.Math.Abs(minY - maxY) + 1), 2];

				IntPtr rgn = WindowsDeclarations.CreateRectRgn(minX, minY, maxX, maxY);

				for (int x = minX; x <= maxX; x++)
					for (int y = minY; y <= maxY; y++)
					{
						bool v = WindowsDeclarations.PtInRegion(rgn, x, y);
						if (v)
						{
							pixelsCount += 1;
							dataPoints[pixelsCount-1, 0] = x;
							dataPoints[pixelsCount-1, 1] = y;
						}
					}

				WindowsDeclarations.DeleteObject(rgn);

				// Array.Copy treats a 2D array as one row-major sequence, so pixelsCount × 2
				// elements are exactly the first pixelsCount rows.
				float[,] TruncatedPoints = new float[pixelsCount, 2];
				System.Array.Copy(dataPoints, TruncatedPoints, pixelsCount * 2);

				dataPoints = new float[pixelsCount, 2];
				System.Array.Copy(TruncatedPoints, dataPoints, pixelsCount * 2);

				TruncatedPoints = null;
			}

			return dataPoints;
		}

		private void PrintRegionText(Graphics gr, PointF Pt1, PointF Pt2, double Zoom)
		{
            // Statistics are recomputed after a state change or rotation, or while mean or
            // deviation is zero; saving the state lets later paints skip the work.
            Boolean isSameState = !this.RegionStateChanged();
            isSameState = isSameState && !studyRotated;
			if ((!isSameState || (RegionAverageValue==0) || (RegionStandardDeviation == 0)))
			{
				CalculateRegionStatistics();
                SaveCurrentRegionState();
			}

			// Area uses pixel size, not zoom: corners 100 by 50 pixels apart with 0.5 pixels give
			// 50 × 25 = 1250.
			float width = (float)(System.Math.Abs(this._points[0].X - this._points[1].X) * this._pixelSize.Width);
			float height = (float)(System.Math.Abs(this._points[0].Y - this._points[1].Y) * this._pixelSize.Height);
			float area = width * height; //произведение dx и dy уже мм2

			PrintRegionText(gr, Pt1, Pt2, Zoom, (float)RegionAverageValue, (float)RegionStandardDeviation, area);
            // Clearing the flag stops the PictureData getter from requesting new data on each
            // access after a rotation.
            studyRotated = false;
		}
	}
	#endregion

}
