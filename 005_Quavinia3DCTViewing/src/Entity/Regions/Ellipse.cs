/*
 * Defines an elliptical region from two opposite corners of its bounding box. It can draw itself
 * on a 2D view, list the pixels inside it, and print statistics and area beside the shape. Both
 * constructors go through one initializer, which stores the corners, assigns a new GUID as the ID
 * and computes statistics. Painting recomputes those statistics only when the region state changed
 * or the study was rotated.
 */
using System;
using System.Drawing;
using DICOMLib;
using Quavinia.Common.Logic;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Declarations;
using System.Runtime.InteropServices;

namespace Quavinia._3DCT.Viewing.Entity.Regions
{
    public class Ellipse : ShapeRegion
    {
        public override void CustomPaint2D(Graphics gr, Rectangle clientRectangle, Point pan, double zoom)
        {
            //
            // Get the client coordinates of the top-left corner of the rectangle 
            // and the client coordinates of the bottom-right corner of the rectangle.
            //
            int x1 = Math.Min(_points[0].X, _points[1].X);
            // Taking the min on each axis gives the top-left corner whichever way the two points
            // were dragged.
            int y1 = Math.Min(_points[0].Y, _points[1].Y);

            PointF pt1 = GetClient(new Point(x1, y1), clientRectangle, pan, zoom);

            // Size is the corner distance scaled by zoom and the voxel ratio. For example, corners
            // (10,20) and (30,25) at zoom 2 with ratio 1 give a 40 by 10 rectangle.
            float width = (float)(Math.Abs(_points[0].X - _points[1].X) * zoom * _voxelSizeRatio.Width);
            float height = (float)(Math.Abs(_points[0].Y - _points[1].Y) * zoom * _voxelSizeRatio.Height);

            RectangleF posRect = new RectangleF(pt1.X, pt1.Y, width, height);
            
            // The fill is drawn only for non-transparent backgrounds, and before the outline so
            // the outline stays visible. The brush is disposed right after use.
            if (this.BackColor != Color.Transparent)
            {
                SolidBrush b = new SolidBrush(BackColor);
                gr.FillEllipse(b, posRect);
                b.Dispose();
            }

            gr.DrawEllipse(_pen, posRect.X, posRect.Y, posRect.Width, posRect.Height);

            // The bottom-right corner is converted separately and is only used to place the text.
            int x2 = Math.Max(_points[0].X, _points[1].X);
            int y2 = Math.Max(_points[0].Y, _points[1].Y);

            PointF pt2 = GetClient(new Point(x2, y2), clientRectangle, pan, zoom);
            
            PrintRegionText(gr, pt1, pt2, zoom);
        }

        public Ellipse(Point firstPoint, Point secondPoint)
        {
            FrameDescriptor fd = new FrameDescriptor();
            fd.FrameNumber = 0;
            fd.View = SliceType.Axial;
            string parentRegionID = "";
            // Default placement is frame 0 of the axial view, with no parent region and the
            // instance's current PixelSize.
            EllipseConstructor(firstPoint, secondPoint, fd, parentRegionID, PixelSize);
        }

        public Ellipse(Point firstPoint, Point secondPoint, FrameDescriptor desc, string parentRegionID, SizeF pixelSize)
        {
            EllipseConstructor(firstPoint, secondPoint, desc, parentRegionID, pixelSize);
        }

        private void EllipseConstructor(Point firstPoint, Point secondPoint, FrameDescriptor desc, string parentRegionID, SizeF pixelSize)
        {
            _type = "Ellipse";
            Points = new Point[2];
            _points[0] = new Point(firstPoint.X, firstPoint.Y);
            _points[1] = new Point(secondPoint.X, secondPoint.Y);
            ForeColor = Quavinia.Common.Logic.Entity.Drawing.Region.GetRegionDefaultColor(_type);
            FrameDesc = desc;
            RegionID = Guid.NewGuid().ToString();
            ParentRegionID = parentRegionID;
            PixelSize = pixelSize;

            // Statistics are computed last, once corners, frame description and pixel size are
            // stored.
            CalculateRegionStatistics();
        }

        public override float[,] PointsWithinRegion()
        {
            float[,] points = null;
            int x1, y1, x2, y2;
            long pointCount = 0;

            RegionBoundingRectangle(out x1, out y1, out x2, out y2);

            // A box with zero width or zero height skips the scan and returns null.
            if ((x1 != x2) && (y1 != y2))
            {
                // The array is sized for every pixel of the box as a worst case, with one row
                // holding an X and a Y per pixel.
                points = new float[(Math.Abs(x2 - x1) + 1) * (Math.Abs(y2 - y1) + 1), 2];
                // Builds a GDI elliptic region from the box and tests each pixel against it,
                // column by column. The region handle is deleted after the scan.
                IntPtr rg = WindowsDeclarations.CreateEllipticRgn(x1, y1, x2, y2);
                
                for (int i = x1; i <= x2; i++)
                    for (int j = y1; j <= y2; j++)
                    {
                        bool ptIn = WindowsDeclarations.PtInRegion(rg, i, j);
                        if (ptIn)
                        {
                            pointCount++;
                            points[pointCount - 1, 0] = i;
                            points[pointCount - 1, 1] = j;
                        }
                    }

                WindowsDeclarations.DeleteObject(rg);

                // Keeps only the first pointCount rows, so the returned array has exactly one row
                // per inside pixel.
                float[,] pts = new float[pointCount, 2];
                Array.Copy(points, pts, pointCount * 2);
                points = new float[pointCount, 2];
                Array.Copy(pts, points, pointCount * 2);
            }

            return points;
        }

        private void PrintRegionText(Graphics gr, PointF Pt1, PointF Pt2, double Zoom)
        {
            bool regionInvariant = !RegionStateChanged(); // if something changed, calculate

            regionInvariant = regionInvariant && !studyRotated;

            // Recalculates when the region state differs from the saved one, after a study
            // rotation, or while either statistic is exactly zero. Saving the state afterwards
            // lets later paints skip the work.
            if (!regionInvariant || (this.RegionAverageValue == 0.0) || (this.RegionStandardDeviation == 0.0))
            {
                CalculateRegionStatistics();
                SaveCurrentRegionState();
            }

            // Full axes in physical units are the corner distance times the pixel size. Area is
            // π·a·b/4: 10 by 20 pixels at 0.4 gives 4 by 8, about 25.13.
            float width = Math.Abs(_points[0].X - _points[1].X) * _pixelSize.Width;
            float height = Math.Abs(_points[0].Y - _points[1].Y) * _pixelSize.Height;

            // Area of the ellipse
            float area = (float)(width * height * Math.PI / 4);

            PrintRegionText(gr, Pt1, Pt2, Zoom, (float)RegionAverageValue, (float)RegionStandardDeviation, area);

            // Clearing the flag means only the first paint after a rotation forces a
            // recalculation.
            studyRotated = false;
        }
    }
}
