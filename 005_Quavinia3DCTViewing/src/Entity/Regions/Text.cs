/*
 * Holds a text annotation region stored as two opposite corner points in image coordinates.
 * Painting converts those corners to client coordinates with GetClient and draws their bounding
 * rectangle once creation has finished. It then word-wraps the caption into that box through
 * PrintTextFormatted. Both constructors funnel into TextConstructor, and hit testing reuses the
 * same unscaled corners.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Drawing;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Resources;

namespace Quavinia._3DCT.Viewing.Entity.Regions
{
    public class Text:TextualRegion
    {
         public override void CustomPaint2D(System.Drawing.Graphics gr,
           System.Drawing.Rectangle clientRectangle, System.Drawing.Point pan,
           double zoom)
         {
            System.Drawing.PointF p1 = GetClient(new System.Drawing.Point(_points[0].X,
                _points[0].Y), clientRectangle, pan, zoom);
            System.Drawing.PointF p2 = GetClient(new System.Drawing.Point(_points[1].X,
                _points[1].Y), clientRectangle, pan, zoom);
            // The frame is left out while the region is still being created, so only the caption
            // is painted then.
            if (RegState != RegionState.Creating)
            {
                // Taking the minimum on each axis lets the corners come in any order; e.g. (10,20)
                // and (40,5) give corner (10,5), and at zoom 2 with a 1:1 voxel ratio, width 60
                // and height 30.
                int vertex0 = Math.Min(_points[0].X,_points[1].X);
                int vertex1 = Math.Min(_points[0].Y, _points[1].Y);
                PointF pTemp = GetClient(new Point(vertex0, vertex1),
                    clientRectangle, pan, zoom);
                float width = (float)(Math.Abs(_points[0].X - _points[1].X) *
                    zoom * _voxelSizeRatio.Width);
                float height = (float)(Math.Abs(_points[0].Y - _points[1].Y) *
                    zoom * _voxelSizeRatio.Height);
                RectangleF texttemp = new RectangleF(pTemp.X, pTemp.Y, width,
                    height);
                gr.DrawRectangle(_pen, texttemp.X,texttemp.Y , texttemp.Width,
                    texttemp.Height);
            }
            // The font size is 10 times the zoom, capped at 1.4, so it grows only up to 14 points.
            // For example, zoom 0.5 gives 5 points and zoom 3 gives 14. A new font is made only when
            // the size changes; the old one is not disposed, as the caption editor may still hold it.
            float fontSize = (float)(10 * Math.Min(1.4, zoom));
            if (_textFont.Size != fontSize)
                _textFont = new Font("Arial", fontSize);
            SolidBrush sb = new SolidBrush(ForeColor);
            string textToPrint = Caption;
            PointF p = new PointF(Math.Min(p1.X, p2.X),
                Math.Min(p1.Y, p2.Y));
            float maxTextHeight = Math.Abs(p1.X - p2.X);
            SizeF textSize = gr.MeasureString(textToPrint, _textFont);
            
            // Trim drops outer whitespace, but runs of inner spaces still yield empty entries
            // after the split, and an empty caption gives one empty word.
            string str = Caption.Trim();

            string[] words = str.Split(new[] {' '});

            int index = 0;
            // The loop ends only once index passes the last word, so PrintTextFormatted must
            // advance it; a zero horizontal span between the client points skips printing
            // entirely.
            while (index <= words.GetUpperBound(0) && maxTextHeight > 0)
            {
                PrintTextFormatted(gr, ref index, words, maxTextHeight, _textFont, sb, ref p);
            }
            // The brush is created on every paint and released here.
            sb.Dispose();
         }

        public Text(Point firstPoint, Point secondPoint,
           FrameDescriptor desc, string parentRegionID, SizeF pixelSize)
        {
            TextConstructor(firstPoint, secondPoint, desc, parentRegionID, pixelSize);
        }

        public Text(Point firstPoint, Point secondPoint)
        {
            // This overload places the region on axial frame 0 with no parent and passes on the
            // current PixelSize value.
            string parentRegionID = "";
            FrameDescriptor desc = new FrameDescriptor()
                                     {
                                         FrameNumber = 0,
                                         View = DICOMLib.SliceType.Axial
                                     };
            TextConstructor(firstPoint, secondPoint, desc, parentRegionID, PixelSize);
        }

        private void TextConstructor(Point firstPoint, Point secondPoint, FrameDescriptor desc, string parentRegionID, SizeF pixelSize)
        {
             _type = "Text";
            _points = new Point[2];
            _points[0] = new Point(firstPoint.X, firstPoint.Y);
            _points[1] = new Point(secondPoint.X, secondPoint.Y);

            Caption = "Text";
            ForeColor = GetRegionDefaultColor(_type);
            FrameDesc = desc;

            // Each region gets a fresh GUID, so two regions built from identical points still have
            // different IDs.
            RegionID = Guid.NewGuid().ToString();
            ParentRegionID = parentRegionID;
            PixelSize = pixelSize;
        }

        public override bool IsOver(System.Drawing.Point pt)
        {
            int vertex0 = Math.Min(_points[0].X, _points[1].X);
            int vertex1 = Math.Min(_points[0].Y, _points[1].Y);
            int width = Math.Abs(_points[0].X - _points[1].X);
            int height = Math.Abs(_points[0].Y - _points[1].Y);
            // Contains excludes the right and bottom edges: with corners (10,5) and (40,20), point
            // (10,5) is over the region but (40,10) is not.
            Rectangle textRect = new Rectangle(vertex0, vertex1, width, height);
            return textRect.Contains(pt);
        }

    }
}
