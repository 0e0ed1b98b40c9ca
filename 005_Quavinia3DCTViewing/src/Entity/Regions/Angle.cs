/*
 * Measures and draws a two-leg angle whose vertex is the middle point. Construction places the
 * first leg, and a third point (the limit is three) closes the second. Painting draws the legs,
 * then an arc at the vertex and a value label; the arc and label are both skipped until three
 * points exist. The static CalculateAngle supplies the arc sweep in degrees and the label value in
 * the chosen unit. That unit is saved as an integer XML attribute and switched from a checkable
 * context submenu.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using Quavinia.Common.Resources;
using DICOMLib;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity;
using Quavinia.Common.Logic.Entity.Viewing;

namespace Quavinia._3DCT.Viewing.Entity.Regions
{
    public class Angle : Region2D
    {

        /// <summary>
        /// Degrees stays in effect when loaded XML carries no unit attribute.
        /// </summary>
        private AngleUnit _angleUnit = AngleUnit.Degrees;

        #region Constructors
        /// <summary>
        /// Uses frame 0 of the axial view and no parent, and passes the instance's current
        /// PixelSize back in unchanged.
        /// </summary>
        public Angle(Point firstPoint,Point secondPoint)
        {
            string parentRegionID = "";
            FrameDescriptor desc = new FrameDescriptor { FrameNumber = 0, View = SliceType.Axial };
            AngleConstructor(firstPoint, secondPoint, desc, parentRegionID, PixelSize);
        }
        public Angle(Point firstPoint, Point secondPoint, FrameDescriptor desc, string parentRegionID, SizeF pixelSize)
        {
            AngleConstructor(firstPoint, secondPoint, desc, parentRegionID, pixelSize);

        }
        private void AngleConstructor(Point firstPoint, Point secondPoint, FrameDescriptor desc, string parentRegionID, SizeF pixelSize)
        {
            _type = "Angle";
            // Three points are allowed but only two are created here, so the painting code checks
            // the array length before touching the third.
            _maxPoints = 3;

            Points = new Point[2];
            _points[0] = new Point(firstPoint.X, firstPoint.Y);
            _points[1] = new Point(secondPoint.X, secondPoint.Y);

            ForeColor = GetRegionDefaultColor(_type);
            FrameDesc = desc;
            // A fresh GUID gives each angle its own identity, even at identical coordinates.
            RegionID = Guid.NewGuid().ToString();
            ParentRegionID = parentRegionID;
            PixelSize = pixelSize;

        }
        #endregion


        #region Public Properties
        public AngleUnit AngleMeasureUnit
        {
            get
            {
                return _angleUnit;
            }
            set
            {
                // Raises the edit notification even when the value is unchanged; loading from XML
                // writes the field directly and raises none.
                _angleUnit = value;
                FireEdited();
            }
        }
        #endregion


        #region Public Members

        public override void CustomPaint2D(Graphics gr, Rectangle clientRectangle, Point pan, double zoom)
        {
            // Apply specific settings to draw line
            float widthTemp = _pen.Width;
            // The pen is the region's own field, so its width is saved and restored at the end;
            // otherwise 1.75 would carry into later drawing.
            _pen.Width = 1.75f;

            // Get client points of region's 2D points
            PointF clientPt1 = GetClient(new Point(_points[0].X, _points[0].Y), clientRectangle, pan, zoom);
            PointF clientPt2 = GetClient(new Point(_points[1].X, _points[1].Y), clientRectangle, pan, zoom);

            // Draw First line
            gr.DrawLine(_pen, clientPt1, clientPt2);

            // Draw Second line
            if (_points.Length == 3)
            {
                PointF clientPt3 = GetClient(new Point(_points[2].X, _points[2].Y), clientRectangle, pan, zoom);
                gr.DrawLine(_pen, clientPt2, clientPt3);
            }

            // Draw arc for between 2 lines
            DrawAngleArc(gr, clientRectangle, pan, zoom);

            // Draw angle's value
            DrawRegionText(gr, clientRectangle, pan, zoom);

            _pen.Width = widthTemp;
        }
        private void DrawAngleArc(Graphics gr, Rectangle clientRectangle, Point pan, double zoom)
        {
            if (_points.Length < 3) return;
            PointF clientPt = GetClient(new Point(_points[1].X, _points[1].Y), clientRectangle, pan, zoom);
            // Both directions are taken from the vertex, clockwise from +X with Y pointing down,
            // which is the convention DrawPie uses.
            float startAngle = CalculateLineAngle(_points[1],_points[0]);
            float otherLineAngle = CalculateLineAngle(_points[1], _points[2]);
            float angle = Math.Abs(startAngle - otherLineAngle);
            float arcStart = 0;
            // Directions 30 and 90 differ by 60, so the arc starts at 30 and sweeps 60. Directions
            // 350 and 10 differ by 340, which is over 180, so the arc starts at 350 and sweeps the
            // 20-degree interior angle past 360.
            if (angle > 180)
                arcStart = Math.Max(startAngle, otherLineAngle);
            else
                arcStart = Math.Min(startAngle, otherLineAngle);
            float arcAngle = CalculateAngle(AngleUnit.Degrees, _points);
            if (!Single.IsNaN(arcAngle))
            {
                float tempPenWidth = _pen.Width;
                _pen.Width = 1;
                // A 60-pixel square centred on the vertex gives a fixed 30-pixel radius at any
                // zoom.
                gr.DrawPie(_pen, clientPt.X - 30, clientPt.Y - 30, 60, 60, arcStart, arcAngle);
                _pen.Width = tempPenWidth;
            }
        }
        /// <summary>
        /// Returns the direction from PtT to PtA in [0, 360) degrees, clockwise with Y down. For
        /// example, PtA offset by (1,1) gives 45, and offset by (-1,-1) gives 225. Straight down
        /// gives 90 and straight up gives 270, and coincident points give 90.
        /// </summary>
        private float CalculateLineAngle(Point PtT, Point PtA)
        {
            Point Pt; float fATan, fVal;
            Pt = new Point(PtT.X - PtA.X, PtT.Y-PtA.Y);
            if (Pt.X != 0)
            {
                fATan = (float)(Math.Atan(Math.Abs((float)Pt.Y/Pt.X)) * (180.0/Math.PI));
                if (Pt.X < 0)
                {
                    if (Pt.Y > 0)
                    {
                        fVal = 360 - fATan;
                    }
                    else
                    {
                        fVal = fATan;
                    }
                }
                else
                {
                    if (Pt.Y > 0)
                    {
                        fVal = 180 + fATan;
                    }
                    else
                    {
                        fVal = 180 - fATan;
                    }
                }
            }
            else
            {
                if (Pt.Y > 0)
                {
                    fVal = 270;
                } 
                else
                {
                    fVal = 90;
                }
            }
            return fVal;
        }
        private void DrawRegionText(Graphics gr, Rectangle clientRectangle, Point pan, double zoom)
        {
            if (_points.Length < 3) return;
            float drawAngle = CalculateAngle(_angleUnit, _points);
            if (!Single.IsNaN(drawAngle))
            {
                // Two decimals; Radians and any unlisted unit get the " rad" suffix.
                string drawText = ViewParams.CurrentDataParser.FormatSingle(drawAngle, "0.00");
                switch (_angleUnit)
                {
                    case AngleUnit.Degrees: drawText += " deg"; break;
                    case AngleUnit.Grads: drawText += " grad"; break;
                    case AngleUnit.Radians:
                    default: drawText += " rad"; break;
                }

                // The font scales with zoom but is capped: 8pt at zoom 1, 4pt at zoom 0.5, and
                // 11.2pt from zoom 1.4 upward.
                Font drawFont = new Font("Arial", 8 * (float)Math.Min(1.4, zoom));
                SolidBrush drawBrush = new SolidBrush(ForeColor);

                PointF ptDraw = GetLabelPoint(gr, clientRectangle, pan, zoom, drawText, drawFont);

                gr.DrawString(drawText, drawFont, drawBrush, ptDraw);

                drawFont.Dispose();
                drawBrush.Dispose();

            }
        }
        public static float CalculateAngle(AngleUnit angleUnit, Point[] pts)
        {
            // Fewer than three points yields 0. A zero-length leg yields NaN, which the drawing
            // methods use to skip the arc and label.
            if(pts.Length < 3) return 0;
            PointF pt1 = new PointF(pts[0].X - pts[1].X, pts[0].Y - pts[1].Y);
            // Both legs become vectors from the vertex pts[1], and the angle is the acos of their
            // dot product over the product of their lengths, in [0, π]. For (10,0), (0,0), (0,10)
            // the dot product is 0, giving π/2: that is 90 degrees, 100 grads or about 1.5708
            // radians.
            PointF pt2 = new PointF(pts[2].X - pts[1].X, pts[2].Y - pts[1].Y);

            double a = Math.Sqrt(Math.Pow(pt1.X, 2) + Math.Pow(pt1.Y, 2));
            double b = Math.Sqrt(Math.Pow(pt2.X, 2) + Math.Pow(pt2.Y, 2));

            double z = (pt1.X * pt2.X) + (pt1.Y * pt2.Y);

            double arcSin = Math.Acos(z / (a * b));
            if ((a * b) == 0) return Single.NaN;

            switch (angleUnit)
            {
                case AngleUnit.Degrees: return Convert.ToSingle(180 / Math.PI * arcSin);
                case AngleUnit.Grads: return Convert.ToSingle(200 / Math.PI * arcSin);
            }

            return Convert.ToSingle(arcSin);
        }
        protected override void CustomDrawPoints2D(Graphics gr, Rectangle clientRectangle, Point pan, double zoom)
        {
            // It just draws Points, Again, DO NOT change its name!!! 
            if (Selected)
                DrawEllipticPoints(gr, clientRectangle, pan, zoom);
        }
        public override bool IsOver(Point pt)
        {

            // The hit area is the filled triangle spanned by all three points, not just the legs.
            // pt must be in the same coordinates as _points, and the third point must already
            // exist.
            using (GraphicsPath p = new GraphicsPath())
            {
                p.StartFigure();
                p.AddLine(_points[0].X, _points[0].Y, _points[1].X, _points[1].Y);
                p.AddLine(_points[1].X, _points[1].Y, _points[2].X, _points[2].Y);
                p.AddLine(_points[2].X, _points[2].Y, _points[0].X, _points[0].Y);
                p.CloseFigure();

                using (System.Drawing.Region myReg = new System.Drawing.Region(p))
                    return myReg.IsVisible(pt);
            }
        }       
        private PointF GetLabelPoint(Graphics gr, Rectangle clientRectangle, Point pan, double zoom, string drawText, Font drawFont)
        {
            // Starts at the vertex shifted left by the text width. If the first point is left of
            // the vertex, that shift is undone, and if it is below, the text rises by its height.
            // With the vertex at (100,100), text 40 by 12 and the first point left and below, the
            // label lands at (100,88).
            SizeF drawSize = gr.MeasureString(drawText, drawFont);
            PointF ptDraw = GetClient(new Point(_points[1].X, _points[1].Y), clientRectangle, pan, zoom);
            ptDraw.X = (int)(ptDraw.X - drawSize.Width);
            if (_points[0].X < _points[1].X)
                ptDraw.X = (int) (ptDraw.X + drawSize.Width);
            if (_points[0].Y > _points[1].Y)
                ptDraw.Y = (int)(ptDraw.Y - drawSize.Height);
            return ptDraw;
        }
        #endregion


        protected override void CustomLoad2DFromXML(XmlNode node)
        {
            // A missing attribute keeps the current unit. The integer is cast straight to
            // AngleUnit, and a non-numeric value makes Convert.ToInt16 throw.
            XmlAttribute attr = node.Attributes["AngleMeasureUnit"];
            if (attr != null)
                _angleUnit = (AngleUnit)Convert.ToInt16(attr.Value);
           
        }

        protected override void CustomSave2DToXml(XmlDocument doc, XmlNode node)
        {
            XmlAttribute attr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, "AngleMeasureUnit", null);
            // Written as the enum's integer, the form CustomLoad2DFromXML reads back.
            attr.Value = ((int)_angleUnit).ToString();
            node.Attributes.Append(attr);           
        }

        protected override void SetCustomMenuItems(List<RegionMenuItem> items, Point Pt, double zoom)
        {
            RegionMenuItem item = new RegionMenuItem
            {
                ItemName = RegionManagingItem.Separator
            };
            items.Add(item);

            List<RegionMenuItem> subItems = new List<RegionMenuItem>();
            // Entries come as degrees, radians, grads, and each is checked only when it matches
            // the current unit.
            RegionMenuItem subItem = new RegionMenuItem
            {
                ItemName = RegionManagingItem.CheckableSubItem,
                ItemCaption = LanguageManager.GetString("AngleDegrees"),
                Enabled = true,
                SubItems = null,
                CheckOnClick = true,
                Checked = (_angleUnit == AngleUnit.Degrees)
            };
            subItems.Add(subItem);

            subItem = new RegionMenuItem
            {
                ItemName = RegionManagingItem.CheckableSubItem,
                ItemCaption = LanguageManager.GetString("AngleRadians"),
                Enabled = true,
                SubItems = null
                ,
                CheckOnClick = true,
                Checked = (_angleUnit == AngleUnit.Radians)
            };

            subItems.Add(subItem);

            subItem = new RegionMenuItem
            {
                ItemName = RegionManagingItem.CheckableSubItem,
                ItemCaption = LanguageManager.GetString("AngleGrads"),
                Enabled = true,
                SubItems = null
                ,
                CheckOnClick = true,
                Checked = (_angleUnit == AngleUnit.Grads)

            };
            subItems.Add(subItem);

            item = new RegionMenuItem
            {
                ItemName = RegionManagingItem.SUbItem,
                ItemCaption = LanguageManager.GetString("AngleMeasuringUnit"),
                Enabled = true,
                SubItems = subItems,
                CheckOnClick = false
            };
            items.Add(item);

        }        
    }
}
