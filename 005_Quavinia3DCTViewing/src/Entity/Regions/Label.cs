using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using DICOMLib;
using Quavinia.Common.Resources;
using Quavinia.Common.Logic;
using Quavinia.Common.Logic.Entity.Drawing;

namespace Quavinia._3DCT.Viewing.Entity.Regions
{
	public class Label : TextualRegion
	{
		public Label(Point firstPoint, Point secondPoint,FrameDescriptor desc,string parentRegionID,SizeF pixelSize)
		{
			// This overload is given the parent, frame and pixel size directly, for a label that
			// belongs to an existing region.
			LabelConstructor(firstPoint, secondPoint, desc, parentRegionID, pixelSize);
		}

        /// <summary>
        /// Creates a new Label tool with the specified values 
        /// </summary>
        /// <param name="firstPoint">The start point's coordinates</param>
        /// <param name="secondPoint">The end point's coordinates</param>
		public Label(Point firstPoint, Point secondPoint)
		{
            // The creation of the Label is initiated by the user
            string parentRegionID = "";
            FrameDescriptor desc = new FrameDescriptor(){FrameNumber = 0,View = DICOMLib.SliceType.None};
			LabelConstructor(firstPoint, secondPoint, desc, parentRegionID, base.PixelSize);
		}

        /// <summary>
        /// Used to encapsulate the same operations for construction of all possible constructor overloaded methods 
        /// </summary>
        /// <param name="firstPoint">The start point coordinates</param>
        /// <param name="secondPoint">The end point coordinates</param>
        /// <param name="desc">The currently displayed slice's description</param>
        /// <param name="parentRegionID">The region's parent region</param>
        /// <param name="pixelSize">The pixel size of the parrent (ViewerForm)</param>
		private void LabelConstructor(Point firstPoint,Point secondPoint, FrameDescriptor desc, string parentRegionID, SizeF pixelSize)
		{
			_type = "Label";
			// Points must be set before the _points assignments, because it supplies the
			// two-element array they write into.
			Points = new Point[2];
			
			_points[0] = new Point(firstPoint.X,firstPoint.Y);
			_points[1] = new Point(secondPoint.X,secondPoint.Y);
			// Every new label starts with the shared default caption. DefaultLabelCaption is a
			// mutable static, so changing it changes the caption of labels created afterwards.
			this.Caption = DefaultLabelCaption;
			ForeColor = Quavinia.Common.Logic.Entity.Drawing.Region.GetRegionDefaultColor(_type);
			this.FrameDesc = desc;
			this.RegionID = Guid.NewGuid().ToString();
			ParentRegionID = parentRegionID;
			PixelSize = pixelSize;
		}

		public static string DefaultLabelCaption = "Label";

		/// <summary>
		/// Custom drawing of the Label
		/// </summary>
		/// <param name="gr">The graphics surface to be drawn on</param>
		/// <param name="clientRectangle">The editor panel client rectangle</param>
		/// <param name="pan">Panning coordinates</param>
		/// <param name="zoom">Current zoom coefficient</param>
		public override void CustomPaint2D(Graphics gr, Rectangle clientRectangle,Point pan, double zoom)
		{
			PointF p1, p2;
			p1 = GetClient(new Point(_points[0].X,_points[0].Y),clientRectangle,pan,zoom);
			p2 = GetClient(new Point(_points[1].X,_points[1].Y),clientRectangle,pan,zoom);
            this.DrawArrow(gr, p1, p2, zoom);	
			DrawRegionText(gr, clientRectangle, pan,zoom);
		}

		/// <summary>
		/// Draws the caption of the Label by its second end point, kept within the displayed image
		/// </summary>
		/// <param name="gr">The graphics surface to be drawn on</param>
		/// <param name="clientRectangle">The editor panel client rectangle</param>
		/// <param name="pan">Panning coordinates</param>
		/// <param name="zoom">Current zoom coefficient</param>
		private void DrawRegionText(Graphics gr, Rectangle clientRectangle, Point pan, double zoom)
		{
			// The caption font grows with zoom up to 1.4 times, so 10 pt reaches at most 14 pt.
			// A new font is made only when the zoom changes its size; the old one is not disposed,
			// as the caption editor may still hold it (PictureView.DisplayRegionText).
			float fontSize = (float)(10 * Math.Min(1.4, zoom));
			if (_textFont.Size != fontSize)
				_textFont = new Font("Arial", fontSize);
			SolidBrush textBrush = new SolidBrush(this.ForeColor);

			// This also refreshes _labelPoints, which IsOverLabel uses for hit testing. Hit
			// testing works only after at least one paint.
			GetLabelPoints(gr, clientRectangle, pan, zoom);
			PointF ptTopLeft = GetClient(new Point(_labelPoints[0].X, _labelPoints[0].Y), clientRectangle, pan, zoom);
			PointF ptBottomRight = GetClient(new Point(_labelPoints[1].X, _labelPoints[1].Y), clientRectangle, pan, zoom);

			Rectangle drawImageRectangle = new Rectangle();
			FirePictureRectangleNeeded(out drawImageRectangle);

			if (StudyManager.IsCrossSection(this.FrameDesc.View))
			{
				if (drawImageRectangle.Width == 0 && drawImageRectangle.Height == 0)
					drawImageRectangle = clientRectangle;

				SizeF textSize = gr.MeasureString(this.Caption, _textFont);
				// Clamping runs left, then right, then left again. A caption wider than the image
				// is pinned to the right edge. The floor of 1 keeps X off the panel's left edge.
				// Example: a right bound of 500 and a 120-px caption give X = 380.
				ptTopLeft.X = Math.Max(ptTopLeft.X, clientRectangle.Left + drawImageRectangle.Left * _voxelSizeRatio.Width);
				ptBottomRight.X = (int)(ptTopLeft.X + textSize.Width);
				ptBottomRight.X = Math.Min(ptBottomRight.X, clientRectangle.Left + (drawImageRectangle.Left + drawImageRectangle.Width) * _voxelSizeRatio.Width);
				ptTopLeft.X = Math.Max(1, (int)(ptBottomRight.X - textSize.Width));
				// Vertical clamping works the same way against the client rectangle: the top edge
				// first, then the bottom, then a floor of 1.
				ptTopLeft.Y = Math.Max(ptTopLeft.Y, clientRectangle.Top);
				ptBottomRight.Y = (int)(ptTopLeft.Y + textSize.Height);
				ptBottomRight.Y = Math.Min(ptBottomRight.Y, clientRectangle.Top + clientRectangle.Height);
				ptTopLeft.Y = Math.Max(1, (int)(ptBottomRight.Y - textSize.Height));
			}
			gr.DrawString(this.Caption, _textFont, textBrush, ptTopLeft);

			textBrush.Dispose();
		}

        /// <summary>
        /// Draws the Label's line with an arrow head at its start point
        /// </summary>
        /// <param name="gr">The graphics surface to be drawn onto</param>
        /// <param name="Point1">The first end point of the line</param>
        /// <param name="Point2">The second end point of the line</param>
        /// <param name="zoom">The current zoom coefficient</param>
		private void DrawArrow(Graphics gr, PointF Point1, PointF Point2, double zoom)		
		{
			// The line and arrow-head thickness follows zoom, from 2 px up to 2.8 px.
			Pen penDash = new Pen(this.ForeColor, (float)(2 * Math.Min(1.4, zoom)));
			gr.DrawLine(penDash, Point1, Point2);
			
			PointF pPT1, pPT2;
			GetArrowPoints(Point1, Point2, zoom, out pPT1, out pPT2);

			// The two barbs start at Point1, so the arrow head always marks the first point.
			gr.DrawLine(penDash, Point1, pPT1);
			gr.DrawLine(penDash, Point1, pPT2);

			penDash.Dispose();	
		}

		private Point[] _labelPoints = null;
		public Point[] LabelPoints
		{
			get{return _labelPoints;}
		}

        /// <summary>
        /// Calculates the points in the Client Rectangle within which the displayed text of the Label will have been printed
        /// Used to determine whether the mouse is positioned over the region
        /// </summary>
        /// <param name="gr">The graphics surface to be drawn on</param>
        /// <param name="clientRectangle">The editor panel client rectangle</param>
        /// <param name="pan">Panning coordinates</param>
        /// <param name="zoom">Current zoom coefficient</param>
		private void GetLabelPoints(Graphics gr,Rectangle clientRectangle, Point pan, double zoom)
		{
			// The hit box is measured with a fixed 10 pt font in image coordinates, so it stays
			// the same size at any zoom and can differ from the drawn caption.
			Font _textFont = new Font("Arial", 10);
			SizeF textSize =  gr.MeasureString(this.Caption, _textFont);
	
			_labelPoints = new Point[2];
			// The hit box is centred horizontally on the second point. When the line runs upward,
			// the box is raised by the text height, just like the drawn caption.
			_labelPoints[0] = new Point((int)(_points[1].X - textSize.Width / 2), _points[1].Y);
			if(_points[0].Y > _points[1].Y)
				_labelPoints[0].Y = (int)(_labelPoints[0].Y - textSize.Height);
			
			_labelPoints[1] = new Point((int)(_points[1].X + textSize.Width / 2), 
										(int)(_labelPoints[0].Y + textSize.Height));

			_textFont.Dispose();
		}


		/// <summary>
		/// Calculates the end points of the two short lines forming the arrow head at the first point
		/// </summary>
		/// <param name="Point1">The line end point carrying the arrow head</param>
		/// <param name="Point2">The other line end point</param>
		/// <param name="zoom">The current zoom coefficient</param>
		/// <param name="ptL">The calculated first point</param>
		/// <param name="ptR">The calculated second point</param>
        private void GetArrowPoints(PointF Point1, PointF Point2, double zoom, out PointF ptL, out PointF ptR)
        {
            float arrow;
            float arrowsize = (float)(10 * Math.Min(1.4, zoom));
            float angle;
            int imodx;

            // Atan only returns angles pointing right. When the line runs leftward, both barb
            // offsets are negated so the barbs point back toward Point2.
            if (Point1.X > Point2.X)
                imodx = -1;
            else
                imodx = 1;

            // This is a half-angle of pi/8 (22.5°) on each side of the line, so the arrow head
            // opens 45° in total. The barb length is 10 px scaled by zoom, up to 14 px.
            arrow = 0.3926991f;
            // Vertical lines would divide by zero, so they are handled here with fixed angles of
            // pi/2 and 3pi/2 instead.
            if (Point2.X - Point1.X != 0)
                angle = (float)Math.Atan((float)(Point2.Y - Point1.Y) / (float)(Point2.X - Point1.X));
            else
                if (Point2.Y > Point1.Y)
                    angle = 1.5707964f;
                else
                    angle = 4.712389f;

            ptL = new PointF((float)((float)(imodx) * (Math.Cos((double)(angle - arrow))) * arrowsize + Point1.X),
                             (float)((float)(imodx) * (Math.Sin((double)(angle - arrow))) * arrowsize + Point1.Y));

            ptR = new PointF((float)((float)(imodx) * (Math.Cos((double)(angle + arrow))) * arrowsize + Point1.X),
                             (float)((float)(imodx) * (Math.Sin((double)(angle + arrow))) * arrowsize + Point1.Y));
        }


        
		/// <summary>
		/// Tells wheter a given point is over the region
		/// </summary>
		/// <param name="pt">The point to check</param>
		/// <returns>True if the point is over text representation or the line connecting the start and the end point</returns>
		public override bool IsOver(Point pt)
		{
			Point[] Pts = new Point[4];
			Region2D.GetLineOffsetPoints(Pts, _points[0], _points[1]);

			byte[] bt = new byte[4];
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
				}
			}
									   
			// A point that misses the line band may still fall on the caption's hit box.
			return IsOverLabel(pt);
		}

		/// <summary>
		/// Tells wheter a given point is over the region's text
		/// </summary>
		/// <param name="pt">The point to check</param>
		/// <returns>True if the point is over text representation of the region</returns>
		private bool IsOverLabel(Point pt)
		{
			// Before the first paint there is no caption box, so only the line can be hit.
			if(_labelPoints == null)
				return false;

			// Min and Abs make the rectangle valid whichever order the two corner points are
			// stored in.
			int oX = Math.Min(_labelPoints[0].X, _labelPoints[1].X);
			int oY = Math.Min(_labelPoints[0].Y, _labelPoints[1].Y);
			int oW = Math.Abs(_labelPoints[0].X - _labelPoints[1].X);
			int oH = Math.Abs(_labelPoints[0].Y - _labelPoints[1].Y);
			
			Rectangle ReturnValue = new Rectangle(oX, oY, oW, oH);
			return ReturnValue.Contains(pt);
		}
	}
}
