/*
 * Models a single-point marker region in a 2D frame, drawn as a small cross and offering a graph
 * entry in its context menu. Both public constructors funnel into HUProfileConstructor, which
 * fixes the point count at one, copies the given point, picks the default color for the type
 * string and gives the region a new GUID. CustomPaint2D maps the cross's arm ends from image to
 * client coordinates through the base GetClient before drawing, and SetCustomMenuItems appends the
 * region's menu entries to the list the base class passes in.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using Quavinia.Common.Logic.Entity.Drawing;
using DICOMLib;
using Quavinia.Common.Controls.CustomControls;
using Quavinia.Common.Resources;

namespace Quavinia._3DCT.Viewing.Entity.Regions
{
    /// <summary>
    /// Represents a Houncsfield Unit profile.
    /// </summary>
    public class HUProfile : Region2D
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HUProfile"/> class.
        /// </summary>
        public HUProfile(Point firstPoint)
        {            
            // The short constructor uses frame 0 of the axial view and passes in the instance's
            // own current PixelSize.
            String parentRegionID = "";
            FrameDescriptor desc = new FrameDescriptor();
            desc.FrameNumber = 0;
            desc.View = SliceType.Axial;
            HUProfileConstructor(firstPoint, desc, parentRegionID, PixelSize);
        }
        public HUProfile(Point firstPoint, FrameDescriptor desc, String parentRegionID, SizeF pixelSize)
        {
            HUProfileConstructor(firstPoint, desc, parentRegionID, pixelSize);
        }
        private void HUProfileConstructor(Point firstPoint, FrameDescriptor desc, String parentRegionID, SizeF pixelSize)
        {
            // The type string is also the key used to look up the default ForeColor below, so it
            // must be set first.
            _type = "HUProfile";
            _maxPoints = 1;
            this.Points = new Point[1];
            _points[0] = new Point(firstPoint.X, firstPoint.Y);
            this.ForeColor = Quavinia.Common.Logic.Entity.Drawing.Region.GetRegionDefaultColor(_type);
            this.FrameDesc = desc;
            // A fresh GUID is generated on every construction, so two profiles built from the same
            // point still get distinct IDs.
            this.RegionID = Guid.NewGuid().ToString();
            this.ParentRegionID = parentRegionID;
            this.PixelSize = pixelSize;
        }

        /// <summary>
        /// Performs the custom painting of the region in a 2D frame mode.
        /// </summary>
        public override void CustomPaint2D(Graphics gr, Rectangle clientRectangle, Point pan, Double zoom)
        {
            // The pen is shared region state, so its width is saved here and restored at the end
            // of painting.
            float previousWidth = _pen.Width;
            _pen.Width = 1.75f;

            // Calculte Horizontal line in Image Coords            
            Point PA1 = new Point(_points[0].X - 5, _points[0].Y);
            // Arm ends are offset 5 units in image coordinates, e.g. a point at (100, 50) gives a
            // horizontal arm from (95, 50) to (105, 50), so the on-screen size follows whatever
            // scaling GetClient applies.
            Point PA2 = new Point(_points[0].X + 5, _points[0].Y);

            // Convert Image Coords to Client Coords.
            PointF PC1 = base.GetClient(new Point(PA1.X, PA1.Y), clientRectangle, pan, zoom);
            PointF PC2 = base.GetClient(new Point(PA2.X, PA2.Y), clientRectangle, pan, zoom);

            // Draw Client Points
            gr.DrawLine(_pen, PC1, PC2);

            // Calculte Vertical line in Image Coords
            Point PA3 = new Point(_points[0].X, _points[0].Y - 5);
            // Same 5-unit offset vertically: (100, 45) to (100, 55) for the example point.
            Point PA4 = new Point(_points[0].X, _points[0].Y + 5);

            // Convert Image Coords to Client Coords.
            PointF PC3 = base.GetClient(new Point(PA3.X, PA3.Y), clientRectangle, pan, zoom);
            PointF PC4 = base.GetClient(new Point(PA4.X, PA4.Y), clientRectangle, pan, zoom);

            // Draw Client Points
            gr.DrawLine(_pen, PC3, PC4);

            _pen.Width = previousWidth;
        }

        protected override void SetCustomMenuItems(List<RegionMenuItem> items, Point Pt, double zoom)
        {
            // Only the item name is set on this entry, with no caption, unlike the graph entry
            // below.
            RegionMenuItem miPosition = new RegionMenuItem() { ItemName = RegionManagingItem.GraphDataAvailable };
            items.Add(miPosition);

            // Graph
            RegionMenuItem miHounsfieldProfileGraph = new RegionMenuItem()
            {
                ItemName = RegionManagingItem.HUProfileGraph,
                ItemCaption = LanguageManager.GetString("HUProfileGraph")
                , Enabled = true
                , SubItems = null
                , CheckOnClick = false
            };
            // The graph entry is always enabled, has no submenu and does not toggle a check mark
            // when clicked.
            items.Add(miHounsfieldProfileGraph);

        }

    }
}
