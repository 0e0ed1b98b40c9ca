/*
 * Exercises RegionsLayer the way the picture view drives it, feeding press, move, release and
 * double-click events at pixel points for each drawing tool on one axial frame. The static helpers
 * here build that layer, replay a gesture and paint the result, and the panoramic tests reuse
 * them. The checks cover the measurements shapes report (length in millimetres, angle in three
 * units, pixel mean and deviation), caption requests for text shapes, and moving, corner editing,
 * right-click menus, selection events and removal of a parent with its child. Handlers attached to
 * Regions and the layer supply pixel data, the reconstructed flag and parent IDs, and record the
 * events raised.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DICOMLib;
using Quavinia._3DCT.Viewing.Entity;
using Quavinia._3DCT.Viewing.Entity.Drawing;
using Quavinia._3DCT.Viewing.Entity.Regions;
using Quavinia._3DCT.Viewing.UI.Layers;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Viewing;
using Xunit;
using Label = Quavinia._3DCT.Viewing.Entity.Regions.Label;
using Region = Quavinia.Common.Logic.Entity.Drawing.Region;

namespace Tests.Model
{
    /// <summary>
    /// Shapes drawn with the mouse on one axial frame through RegionsLayer, as the picture view
    /// hands it the presses, moves and releases.
    /// </summary>
    public class RegionsTests
    {
        /// <summary>
        /// Square 0.5 mm pixels, so every pixel distance halves when given in millimetres; the
        /// other test classes reuse this value.
        /// </summary>
        internal static readonly SizeF Pixel = new SizeF(0.5f, 0.5f);

        internal static RegionsLayer NewLayer(Regions regions)
        {
            // Shapes drawn on this layer take its descriptor, which is why they report frame 5.
            RegionsLayer layer = new RegionsLayer(new FrameDescriptor { View = SliceType.Axial, FrameNumber = 5 });
            layer.Regions = regions;
            layer.PixelSize = Pixel;
            return layer;
        }

        /// <summary>
        /// Press at the first point, drag to the second and release; then a click at each further
        /// point; a double click at the last one when asked.
        /// </summary>
        internal static void Draw(RegionsLayer layer, Tool tool, bool doubleClick, params Point[] pts)
        {
            // Moves update pos by reference; this helper ignores the result.
            CursorPosition pos = CursorPosition.None;
            // The first press, drag and release make a two-point shape, so pts needs at least two
            // entries.
            layer.HandleMouseDown(pts[0], MouseButtons.Left, tool);
            layer.HandleMouseMove(pts[1], MouseButtons.Left, tool, ref pos);
            layer.HandleMouseUp(pts[1], MouseButtons.Left, tool);
            for (int i = 2; i < pts.Length; i++)
            {
                // A move with no button held, then a click, adds each further point.
                layer.HandleMouseMove(pts[i], MouseButtons.None, tool, ref pos);
                layer.HandleMouseDown(pts[i], MouseButtons.Left, tool);
                layer.HandleMouseUp(pts[i], MouseButtons.Left, tool);
            }
            if (doubleClick)
            {
                Point last = pts[pts.Length - 1];
                layer.HandleMouseDown(last, MouseButtons.Left, tool);
                layer.HandleMouseDoubleClick(last, MouseButtons.Left, tool);
                layer.HandleMouseUp(last, MouseButtons.Left, tool);
            }
        }

        /// <summary>
        /// Paints into a 200 x 200 bitmap; the image is thrown away, and the bitmap and Graphics
        /// are disposed.
        /// </summary>
        internal static void Paint(RegionsLayer layer)
        {
            using (Bitmap bmp = new Bitmap(200, 200))
            using (Graphics g = Graphics.FromImage(bmp))
                layer.Paint(g, new Rectangle(0, 0, 200, 200), new PointF(0, 0), 1.0);
        }

        [Fact]
        public void DistanceAngleAndProfileAreDrawnAndMeasured()
        {
            Regions regions = new Regions();
            List<Region> completed = new List<Region>();
            regions.Completed += r => completed.Add(r);
            RegionsLayer layer = NewLayer(regions);

            Draw(layer, Tool.Distance, false, new Point(10, 10), new Point(40, 50));
            Distance distance = Assert.IsType<Distance>(regions.List[0]);
            Assert.Equal(new[] { new Point(10, 10), new Point(40, 50) }, distance.Points);
            // GetDistanceLength is not public, so it is reached through reflection.
            MethodInfo length = typeof(Distance).GetMethod("GetDistanceLength", BindingFlags.NonPublic | BindingFlags.Instance);
            // (10, 10) to (40, 50) is sqrt(30² + 40²) = 50 pixels, which is 25 mm at 0.5 mm per
            // pixel.
            Assert.Equal(25f, (float)length.Invoke(distance, null), 3);

            Draw(layer, Tool.Angle, false, new Point(100, 10), new Point(100, 60), new Point(150, 60));
            Angle angle = Assert.IsType<Angle>(regions.List[1]);
            Assert.Equal(3, angle.Points.Length);
            // The arms leave (100, 60) straight up and straight right: 90 degrees, π/2 radians and
            // 100 grads.
            Assert.Equal(90f, Angle.CalculateAngle(AngleUnit.Degrees, angle.Points), 3);
            Assert.Equal((float)(Math.PI / 2), Angle.CalculateAngle(AngleUnit.Radians, angle.Points), 4);
            Assert.Equal(100f, Angle.CalculateAngle(AngleUnit.Grads, angle.Points), 3);

            Draw(layer, Tool.HUProfile, false, new Point(70, 70), new Point(72, 71));
            // A profile keeps a single point, the one where the button was released.
            Assert.Equal(new[] { new Point(72, 71) }, Assert.IsType<HUProfile>(regions.List[2]).Points);

            // Completed fired once for each shape, in drawing order.
            Assert.Equal(regions.List, completed);
            Assert.All(regions.List, r => Assert.Equal(RegionState.Completed, r.RegState));
            Assert.All(regions.List, r => Assert.Equal(5, r.FrameDesc.FrameNumber));
            Paint(layer);
        }

        [Fact]
        public void RectangleAndEllipseShowMeanAndDeviationOfTheirPixels()
        {
            // pixel value = 100 + x; a box keeps its right and bottom edges out, so corners 10 and
            // 20 take columns 10..19 (values 110..119)
            ushort[,] data = new ushort[100, 100];
            // The array is indexed [x, y], so each column holds one value.
            for (int y = 0; y < 100; y++)
                for (int x = 0; x < 100; x++)
                    data[x, y] = (ushort)(100 + x);
            Regions regions = new Regions();
            regions.PictureDataNeeded += (Region r, ref ushort[,] d) => d = data;
            RegionsLayer layer = NewLayer(regions);

            Draw(layer, Tool.Rectangle, false, new Point(10, 20), new Point(20, 30));
            Draw(layer, Tool.Elipse, false, new Point(40, 40), new Point(60, 60));
            Paint(layer);

            RectangleRegion rect = Assert.IsType<RectangleRegion>(regions.List[0]);
            // Columns 10..19 hold 110..119, whose mean is 114.5.
            Assert.Equal(114.5, rect.RegionAverageValue, 6);
            // Ten consecutive integers have a population variance of (10² − 1) / 12 = 8.25. Over
            // 10 x 10 = 100 pixels, the n − 1 form multiplies this by 100 / 99.
            Assert.Equal(Math.Sqrt(8.25 * 100 / 99), rect.RegionStandardDeviation, 6);
            Ellipse ellipse = Assert.IsType<Ellipse>(regions.List[1]);
            // Columns 40..59 centre on 49.5, so the mean is 149.5.
            Assert.Equal(149.5, ellipse.RegionAverageValue, 6);
            Assert.True(ellipse.RegionStandardDeviation > 0);

            // reconstructed studies show Hounsfield units
            regions.IsReconstructed += (out bool r) => r = true;
            Draw(layer, Tool.Rectangle, false, new Point(10, 60), new Point(20, 70));
            Paint(layer);
            // The same pixels as the first box, with a mean 1000 lower than its 114.5.
            Assert.Equal(-885.5, ((RectangleRegion)regions.List[2]).RegionAverageValue, 6);
        }

        [Fact]
        public void TextAndLabelAskForTheirCaption()
        {
            Regions regions = new Regions();
            RegionsLayer layer = NewLayer(regions);
            List<Region> asked = new List<Region>();
            // The layer asks for a caption through this event, once for each Text or Label drawn.
            layer.ChangeTextRegionCaption += r => asked.Add(r);

            Draw(layer, Tool.Text, false, new Point(10, 10), new Point(90, 40));
            Draw(layer, Tool.Label, false, new Point(100, 100), new Point(150, 120));
            Text text = Assert.IsType<Text>(regions.List[0]);
            Label label = Assert.IsType<Label>(regions.List[1]);
            Assert.Equal(new Region[] { text, label }, asked);
            Assert.Equal(Label.DefaultLabelCaption, label.Caption);

            // A multi-word caption is painted only to show that painting completes.
            text.Caption = "a note written over several words";
            Paint(layer);
        }

        [Fact]
        public void ShapesAreMovedEditedAndRemovedWithTheirChildren()
        {
            Regions regions = new Regions();
            RegionsLayer layer = NewLayer(regions);
            int moved = 0, edited = 0;
            layer.Moved += r => moved++;
            layer.Edited += r => edited++;
            CursorPosition pos = CursorPosition.None;

            Draw(layer, Tool.Rectangle, false, new Point(10, 10), new Point(50, 50));
            Region rect = regions.List[0];
            Paint(layer);

            // press inside and drag: the whole shape moves by the drag
            layer.HandleMouseDown(new PointF(30, 30), MouseButtons.Left, Tool.None);
            layer.HandleMouseMove(new Point(35, 40), MouseButtons.Left, Tool.None, ref pos);
            layer.HandleMouseUp(new Point(35, 40), MouseButtons.Left, Tool.None);
            Assert.Equal(new[] { new Point(15, 20), new Point(55, 60) }, ((Region2D)rect).Points);
            Assert.Equal(CursorPosition.RegionMovingProgress, pos);
            Assert.True(moved > 0);

            // press a corner and drag: only that point moves
            layer.HandleMouseDown(new PointF(55, 60), MouseButtons.Left, Tool.None);
            layer.HandleMouseMove(new Point(70, 65), MouseButtons.Left, Tool.None, ref pos);
            layer.HandleMouseUp(new Point(70, 65), MouseButtons.Left, Tool.None);
            Assert.Equal(new[] { new Point(15, 20), new Point(70, 65) }, ((Region2D)rect).Points);
            Assert.True(edited > 0);

            // a right press reports the shape under the mouse with its menu
            Region clicked = null;
            layer.RightClicked += (r, p) => clicked = r;
            // A right press over a shape returns true and raises RightClicked with that shape.
            Assert.True(layer.HandleMouseDown(new PointF(20, 25), MouseButtons.Right, Tool.None));
            Assert.Same(rect, clicked);
            List<RegionMenuItem> items;
            rect.MenuItems(out items, new Point(20, 25), 1.0, layer.FrameDesc);
            Assert.Contains(items, i => i.ItemName == RegionManagingItem.ItemSetWaterAtt);

            // the list reports each change of selection once
            int selections = 0;
            regions.SelectionChanged += r => selections++;
            // The rectangle was still selected from the edits above, so clearing it raises the
            // event once.
            regions.UnselectAllRegions();
            Assert.Equal(1, selections);

            // a child, drawn while the view names a parent, goes with its parent
            layer.ParentRegionIDNeeded += (ref string id) => id = rect.RegionID;
            Draw(layer, Tool.Angle, false, new Point(100, 100), new Point(100, 150), new Point(150, 150));
            Region child = regions.List[1];
            Assert.Equal(rect.RegionID, child.ParentRegionID);
            List<Region> removed = new List<Region>();
            regions.Removed += r => removed.Add(r);
            regions.Remove(rect);
            // Removing the parent removes its child first, and each removal raises Removed.
            Assert.Equal(new[] { child, rect }, removed);
            Assert.Empty(regions.List);
            // The layer no longer points at a removed shape.
            Assert.Null(layer.CurrentRegion);
        }
    }
}
