using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using DICOMLib;
using Quavinia.Common.Resources;
using Quavinia.Common.Logic;
using Quavinia.Common.Logic.Entity.Drawing;

namespace Quavinia._3DCT.Viewing.Entity.Regions
{
    /// <summary>
    /// A simple ruler representation as a line with indicated length in millimeters
    /// </summary>
    public class Distance : Region2D
	{
        /// <summary>
        /// Custom painting of the Ruler
        /// </summary>
        /// <param name="gr">The graphics surface for the ruler to be painted on</param>
        /// <param name="clientRectangle">The client region</param>
        /// <param name="pan">The 2D panning coordinates</param>
        /// <param name="zoom">The 2D zooming coefficient</param>
        public override void CustomPaint2D(Graphics gr, Rectangle clientRectangle, Point pan, double zoom)
        {
            // Both end points go through the same pan and zoom mapping, so the drawn line always
            // matches the stored image-space points.
            PointF p1, p2;
            p1 = GetClient(new Point(_points[0].X, _points[0].Y), clientRectangle, pan, zoom);
            p2 = GetClient(new Point(_points[1].X, _points[1].Y), clientRectangle, pan, zoom);
            gr.DrawLine(_pen, p1, p2); 
            DrawRegionText(gr, clientRectangle, pan, zoom);
        }

        /// <summary>
        /// Creates a new Distance tool between the specified points
        /// </summary>
        /// <param name="firstPoint">The start point coordinates</param>
        /// <param name="secondPoint">The end point coordinates</param>
        public Distance(Point firstPoint, Point secondPoint)
        {
            string parentRegionID = ""; // because we create the region by the user and this is the parent 
            FrameDescriptor desc = new FrameDescriptor() { FrameNumber = 0, View = SliceType.None }; // because we create the region by the user and this is the parent 
            // A region created by the user has no parent, so it gets an empty parent ID and a
            // frame descriptor of frame 0 with an unknown view.
            DistanceConstructor(firstPoint, secondPoint, desc, parentRegionID, base.PixelSize);
        }

        /// <summary>
        /// Creates a new Distance tool with the specified parameters
        /// </summary>
        /// <param name="firstPoint">The start point coordinates</param>
        /// <param name="secondPoint">The end point coordinates</param>
        /// <param name="desc">The currently displayed frame's description</param>
        /// <param name="parentRegionID">The parent region ID</param>
        /// <param name="pixelSize">The current pixel size of the RegionTool (parent)</param>
        public Distance(Point firstPoint, Point secondPoint, FrameDescriptor desc, string parentRegionID, SizeF pixelSize)
        {
            DistanceConstructor(firstPoint, secondPoint, desc, parentRegionID, pixelSize);
        }


        private void DistanceConstructor(Point firstPoint, Point secondPoint, FrameDescriptor desc, string parentRegionID, SizeF pixelSize)
        {
            _type = "Distance";
            // Setting Points first provides the two-element _points array that the next lines
            // fill; writing into _points before this would fail.
            Points = new Point[2];

            // The end points are copied field by field, so later changes to the caller's points do
            // not move the ruler.
            _points[0] = new Point(firstPoint.X, firstPoint.Y);
            _points[1] = new Point(secondPoint.X, secondPoint.Y);
            // The colour comes from the region type, so _type has to be set before this line.
            ForeColor = Quavinia.Common.Logic.Entity.Drawing.Region.GetRegionDefaultColor(_type);
            FrameDesc = desc;
            // Each ruler gets a new GUID as its ID, so two rulers built from the same points still
            // count as separate regions.
            RegionID = Guid.NewGuid().ToString();
            ParentRegionID = parentRegionID;
            PixelSize = pixelSize;
        }

        /// <summary>
        /// Checks whether a specific position is over the displayed shape of the ruler
        /// </summary>
        /// <param name="pt">Screen position of interest</param>
        /// <returns>True if a part of the ruler line lies under the specified screen point</returns>
        public override bool IsOver(Point pt)
        {
            Point[] Pts = new Point[4];
            // Hit testing uses the polygon from GetLineOffsetPoints around the stored end points
            // rather than the one-pixel line, so a click near the line also counts.
            GetLineOffsetPoints(Pts, _points[0], _points[1]);
            byte[] bt = new byte[4];

            // The byte array is filled but never passed on; AddPolygon closes the four points by
            // itself.
            bt[0] = 1; // moveto
            bt[1] = 1; // lineto
            bt[2] = 1; // lineto
            bt[3] = 1; // lineto	  

            using (GraphicsPath gP = new GraphicsPath())
            {
                gP.AddPolygon(Pts);

                using (System.Drawing.Region rgion = new System.Drawing.Region(gP))
                {
                    if (rgion.IsVisible(pt))
                        return true;
                    else
                        return false;
                }
            }
        }


        /// <summary>
        /// Custom drawing of the tool's end points
        /// </summary>
        /// <param name="gr">The graphics surface to draw onto</param>
        /// <param name="clientRectangle">The editor panel client rectangle</param>
        /// <param name="pan">Panning coordinates</param>
        /// <param name="zoom">Current zoom coefficient</param> 
        protected override void CustomDrawPoints2D(Graphics gr, Rectangle clientRectangle, Point pan, double zoom)
        {
            base.DrawCrossPoints(gr, clientRectangle, pan, zoom);
        }

        /// <summary>
        /// Gets the euclidian distance (in milimeters) between the start and the end point
        /// </summary>
        private float GetDistanceLength()
        {
            double pointDistanceX = 0;
            double pointDistanceY = 0;

            // Each pixel offset is scaled by that axis's pixel size before squaring, so non-square
            // pixels give the correct length. Example: dx = 30, dy = 40 px at 0.5 x 0.5 mm gives
            // sqrt(15² + 20²) = 25 mm.
            pointDistanceX = (_points[1].X - _points[0].X) * _pixelSize.Width;
            pointDistanceY = (_points[1].Y - _points[0].Y) * _pixelSize.Height;
            pointDistanceX = Math.Pow(pointDistanceX, 2);
            pointDistanceY = Math.Pow(pointDistanceY, 2);

            double mm = Convert.ToDouble(pointDistanceX + pointDistanceY);
            return (float)Math.Sqrt(mm);
        }

        /// <summary>
        /// Calculates the position of the region's text display mark around its second end point
        /// </summary>
        /// <param name="gr">The graphics surface to be drawn on</param>
        /// <param name="clientRectangle">The editor panel client rectangle</param>
        /// <param name="pan">Panning coordinates</param>
        /// <param name="zoom">Current zoom coefficient</param>
        /// <param name="drawText">The text to be displayed</param>
        /// <param name="drawFont">The font in which the text is rendered</param>
        /// <returns>The text position around the Distance tool's end point</returns>
        private PointF GetLabelPoint(Graphics gr, Rectangle clientRectangle, Point pan, double zoom, string drawText, Font drawFont)
        {
            SizeF textSize = gr.MeasureString(drawText, drawFont);
            PointF ptBaseCorner = GetClient(new Point(_points[1].X, _points[1].Y), clientRectangle, pan, zoom);

            // By default the label ends at the second point. When the line runs left to right, the
            // width is added back, so the label starts at that point and sits away from the line.
            ptBaseCorner.X = (int)(ptBaseCorner.X - textSize.Width);
            if (_points[0].X < _points[1].X) ptBaseCorner.X = (int)(ptBaseCorner.X + textSize.Width);
            // When the line runs upward, the label is raised by its height so it sits above the
            // end point. The casts to int snap it to whole pixels.
            if (_points[0].Y > _points[1].Y) ptBaseCorner.Y = (int)(ptBaseCorner.Y - textSize.Height);

            return ptBaseCorner;
        }

        /// <summary>
        /// Draws the text around one end point of the Distance object
        /// </summary>
        /// <param name="gr">The graphics surface to be drawn on</param>
        /// <param name="clientRectangle">The editor panel client rectangle</param>
        /// <param name="pan">Panning coordinates</param>
        /// <param name="zoom">Current zoom coefficient</param>
        private void DrawRegionText(Graphics gr, Rectangle clientRectangle, Point pan, double zoom)
        {

            float mm = GetDistanceLength();
            // The length is formatted with two decimals through the current data parser, so the
            // decimal separator follows that parser.
            string drawText = ViewParams.CurrentDataParser.FormatSingle(mm, "0.00");

            // The font size follows zoom but stops at 1.4 times the base size, so 8 pt reaches at
            // most 11.2 pt however far the image is zoomed.
            Font _lenghtFont = new Font("Arial", (float)(8 * Math.Min(1.4, zoom)));
            SolidBrush _lengthTextBrush = new SolidBrush(ForeColor);

            SizeF textSize;
            PointF ptBaseCorner;

            textSize = gr.MeasureString(drawText, _lenghtFont);
            ptBaseCorner = GetLabelPoint(gr, clientRectangle, pan, zoom, drawText, _lenghtFont);

            Rectangle drawImageRectangle = new Rectangle();
            FirePictureRectangleNeeded(out drawImageRectangle);

            // The label is clamped only on cross-section views. On other views it is drawn where
            // GetLabelPoint puts it, even outside the image.
            if (StudyManager.IsCrossSection(this.FrameDesc.View))
            {
                // A zero-size picture rectangle counts as missing, so the whole client rectangle
                // is used as the bounds.
                if (drawImageRectangle.Width == 0 && drawImageRectangle.Height == 0)
                    drawImageRectangle = clientRectangle;

                ptBaseCorner.X = Math.Max(ptBaseCorner.X, (clientRectangle.Left + drawImageRectangle.Left * _voxelSizeRatio.Width + 1));
                // The right limit subtracts the text width, so the whole label stays inside the
                // image, not just its corner. The image margin is assumed to be the same on both
                // sides.
                ptBaseCorner.X = Math.Min(clientRectangle.Right - (drawImageRectangle.Left * _voxelSizeRatio.Width) - textSize.Width - 1, ptBaseCorner.X);
                ptBaseCorner.Y = Math.Max(ptBaseCorner.Y, clientRectangle.Top + 1);
                ptBaseCorner.Y = Math.Min(clientRectangle.Bottom - textSize.Height - 1, ptBaseCorner.Y);
            }
            // Draw the region's label by the second shape point
            gr.DrawString(drawText, _lenghtFont, _lengthTextBrush, ptBaseCorner);

            // The font and brush are built again on each paint and disposed here, so GDI handles
            // do not pile up.
            _lenghtFont.Dispose();
            _lengthTextBrush.Dispose();
        }
	}
}
