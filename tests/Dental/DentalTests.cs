/*
 * Drives the dental reconstructions end to end through the viewer's main form. Each test opens a
 * small generated volume, picks a tool and feeds synthetic mouse events to the MPR, panoramic or
 * cross-section pictures by calling their protected mouse handlers through reflection. The
 * resulting regions (panoramic curve, oblique line, TMJ lines, nerve) are then read from private
 * fields. The reconstructed pictures are compared voxel by voxel with the volume along each
 * region's interpolated points. CSEdit and region menus are worked by clicking their buttons and
 * items, and each step pumps messages with Application.DoEvents so the views update before they
 * are checked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DICOMLib;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Viewing;
using Quavinia.MelsaTia.StudyViewer.Start;
using Quavinia._3DCT.Viewing.Entity.NerveManagement;
using Quavinia._3DCT.Viewing.Entity.ORView;
using Quavinia._3DCT.Viewing.Entity.Regions;
using Quavinia._3DCT.Viewing.Entity;
using Quavinia._3DCT.Viewing.UI.Panels;
using Quavinia._3DCT.Viewing.UI.Views;
using Tests.Views;
using Xunit;

namespace Tests.Dental
{
    /// <summary>
    /// The dental views through the viewer program's main form, on a volume written by 007, under
    /// Xvfb: curves and lines drawn with the mouse on the MPR's axial picture.
    /// </summary>
    public class DentalTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test writes its volume into its own
        /// temporary folder and gets its own form.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "dental-" + Guid.NewGuid().ToString("N"));
        private ViewerForm _form;

        public DentalTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            if (_form != null) _form.Dispose();
            // Deleting the folder is best effort: an IOException, for example from a file still
            // held open, leaves the folder behind without failing the test.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private StudyView Open()
        {
            _form = new ViewerForm();
            _form.Show();
            // Pumping messages after Show lets the form finish creating its handles and layout
            // before a study is opened into it; the second pump lets the views draw the opened
            // study.
            Application.DoEvents();
            Assert.Equal(OpenStudyResult.Success, _form.OpenStudy(ViewerTests.WriteVolume(_dir)));
            Application.DoEvents();
            return _form.StudyView;
        }

        private static void Mouse(Control c, string what, PointF pic, int clicks = 1, MouseButtons button = MouseButtons.Left)
        {
            // Converts picture coordinates to the control's client pixels with PictureView's
            // private GetClient, so c must be a PictureView; the point is first rounded to whole
            // pixels.
            MethodInfo toClient = typeof(PictureView).GetMethod("GetClient", BindingFlags.Instance | BindingFlags.NonPublic);
            Point client = (Point)toClient.Invoke(c, new object[] { Point.Round(pic) });
            // The protected On<what> handler is looked up on Control but invoked virtually, so the
            // view's own override handles the synthetic event and no real pointer is involved.
            MethodInfo m = typeof(Control).GetMethod("On" + what, BindingFlags.Instance | BindingFlags.NonPublic);
            m.Invoke(c, new object[] { new MouseEventArgs(button, clicks, client.X, client.Y, 0) });
        }

        /// <summary>Clicks each point with the current tool and double-clicks the last.</summary>
        private static void Draw(PictureView view, params PointF[] pts)
        {
            // Each point gets a move with no click, then a press and a release; the trailing
            // double-click on the last point finishes the drawing, so pts must hold at least one
            // point.
            foreach (PointF p in pts)
            {
                Mouse(view, "MouseMove", p, 0);
                Mouse(view, "MouseDown", p);
                Mouse(view, "MouseUp", p);
            }
            Mouse(view, "MouseDoubleClick", pts[pts.Length - 1], 2);
            Application.DoEvents();
        }

        private static T F<T>(object owner, string name) { return ViewerTests.Field<T>(owner, name); }

        /// <summary>
        /// ORView keeps its cell pictures in the private _cells list; each cell holds its picture
        /// data and the frame it shows.
        /// </summary>
        private static List<ORPicture> Cells(ORView grid) { return F<List<ORPicture>>(grid, "_cells"); }

        /// <summary>Asserts v lies within the voxels about (x, y) in frame z, r voxels wider on each side.</summary>
        private static void AssertNear(int v, double x, double y, int z, int r)
        {
            // Collects the lowest and highest voxel in the square from floor minus r to ceiling
            // plus r on each axis, clamped to the volume's edges. An interpolated value lies
            // between its neighbours, and one unit either side allows for rounding; for example, x
            // 3.4 with r 1 covers columns 2 to 5.
            int lo = int.MaxValue, hi = int.MinValue;
            for (int i = (int)Math.Floor(x) - r; i <= (int)Math.Ceiling(x) + r; i++)
                for (int j = (int)Math.Floor(y) - r; j <= (int)Math.Ceiling(y) + r; j++)
                {
                    int w = ViewerTests.Voxel(Math.Min(Math.Max(i, 0), ViewerTests.NX - 1), Math.Min(Math.Max(j, 0), ViewerTests.NY - 1), z);
                    lo = Math.Min(lo, w);
                    hi = Math.Max(hi, w);
                }
            Assert.InRange(v, lo - 1, hi + 1);
        }

        /// <summary>A cross-section's middle column runs down the volume under the curve point it is at.</summary>
        private static void AssertCrossSectionsFollow(ORView grid, float[,] curve)
        {
            Assert.NotEmpty(Cells(grid));
            foreach (ORPicture cell in Cells(grid))
            {
                // Picture data is indexed [column, z]; the middle column is width/2, and the
                // cell's frame number is the index of the curve point it sits on.
                ushort[,] cs = cell.Picture.Data;
                int mid = cs.GetLength(0) / 2, k = cell.FrameDesc.FrameNumber;
                // Every sixth slice is sampled, with one voxel of slack around the curve point.
                for (int z = 0; z < ViewerTests.NZ; z += 6)
                    AssertNear(cs[mid, z], curve[k, 0], curve[k, 1], z, 1);
            }
        }

        /// <summary>The panoramic picture's column i runs down the volume under curve point i.</summary>
        private static void AssertFollowsCurve(ushort[,] pano, float[,] curve)
        {
            // The panoramic has one column per interpolated curve point; every fourth column and
            // every fifth slice are checked, with no slack.
            Assert.Equal(curve.GetLength(0), pano.GetLength(0));
            for (int i = 0; i < curve.GetLength(0); i += 4)
                for (int z = 0; z < ViewerTests.NZ; z += 5)
                    AssertNear(pano[i, z], curve[i, 0], curve[i, 1], z, 0);
        }

        private static PanoramicView DrawPanoramic(StudyView view)
        {
            view.CurrentTool = Tool.Panoramic;
            // Three clicks on the axial pane with the Panoramic tool, plus a double-click on the
            // last, make a symmetric arch; the panoramic view is then read from StudyView's
            // private field.
            Draw(F<MPRView>(view, "mprView").AxialView, new PointF(5, 20), new PointF(20, 8), new PointF(35, 20));
            return F<PanoramicView>(view, "panoramicView");
        }

        [Fact]
        public void PanoramicCurveOpensTheReconstructionAndItsCrossSections()
        {
            StudyView view = Open();
            // no curve yet: the cross-sections of a panoramic the study doesn't hold are none
            Assert.Empty(view.GetPicturesList(new FrameDescriptor { View = SliceType.CrossSection, RegionID = "none", FrameNumber = 1 }));
            MPRView mpr = F<MPRView>(view, "mprView");
            PanoramicView pv = DrawPanoramic(view);
            Assert.Equal(ViewType.Panoramic, view.CurrentView);
            Panoramic pan = pv.CurrentRegion;
            Assert.Same(view.Study.Regions.GetRegionByType("Panoramic"), pan);
            // The curve keeps the clicked points as whole points, in the order they were placed.
            Assert.Equal(new[] { new Point(5, 20), new Point(20, 8), new Point(35, 20) }, pan.Points);
            OTPView otp = F<OTPView>(pv, "otpView");
            CSView cs = F<CSView>(pv, "csView");
            // both open at the study's default window/level (6000 wide, level 3000 less 1000), as MPR does
            Assert.Equal(new[] { 6000, 2000, 6000, 2000 }, new[] { otp.Window, otp.Level, cs.ViewStateDesc.Window, cs.ViewStateDesc.Level });
            float[,] curve;
            Assert.True(pan.GetRegionInterpolatedPoints(out curve));
            AssertFollowsCurve(otp.Picture.Data, curve);
            AssertCrossSectionsFollow(cs, curve);

            // CSEdit: 2 columns, 1 row, a 2 mm pitch (5 curve points)
            CSEdit edit = F<CSEdit>(pv, "ctlEditCS");
            Choose(edit, "btnCol", "cmColumns", "2");
            Choose(edit, "btnRow", "cmRows", "1");
            Choose(edit, "btnPI", "cmPI", "2.0 mm");
            // With a pitch of 5 curve points, the two displayed pictures are 1 and 1 + 5 = 6.
            Assert.Equal(new[] { 1, 6 }, cs.DisplayedPictures);
            AssertCrossSectionsFollow(cs, curve);

            // a cross-section clicked becomes the current one, marked on the curve
            ClickCell(cs, 1);
            Assert.Equal(6, cs.MarkedPicture);
            Assert.Equal(6 * 0.4f, pan.CrossSectionCurrent, 3);
            Assert.Equal(6, otp.VerticalHairlinePosition);

            // the middle control point dragged down moves the reconstruction and the cross-sections
            ushort[,] before = otp.Picture.Data;
            // With the Pan tool, pressing on a control point of the curve and moving drags that
            // point, here from (20, 8) up to (20, 3).
            view.CurrentTool = Tool.Pan;
            Mouse(mpr.AxialView, "MouseMove", new PointF(20, 8), 0);
            Mouse(mpr.AxialView, "MouseDown", new PointF(20, 8));
            Mouse(mpr.AxialView, "MouseMove", new PointF(20, 3));
            Mouse(mpr.AxialView, "MouseUp", new PointF(20, 3));
            Application.DoEvents();
            Assert.Equal(new[] { new Point(5, 20), new Point(20, 3), new Point(35, 20) }, pan.Points);
            Assert.True(pan.GetRegionInterpolatedPoints(out curve));
            // The reconstruction is recomputed, not just redrawn, and still follows the new
            // interpolated curve.
            Assert.NotEqual(before, otp.Picture.Data);
            AssertFollowsCurve(otp.Picture.Data, curve);
            AssertCrossSectionsFollow(cs, curve);
        }

        /// <summary>Presses at a, drags to b and releases there.</summary>
        private static void Drag(PictureView view, PointF a, PointF b)
        {
            Mouse(view, "MouseMove", a, 0);
            Mouse(view, "MouseDown", a);
            Mouse(view, "MouseMove", b);
            Mouse(view, "MouseUp", b);
            Application.DoEvents();
        }

        [Fact]
        public void ObliqueLineOpensItsSliceAndCrossSections()
        {
            StudyView view = Open();
            MPRView mpr = F<MPRView>(view, "mprView");
            view.CurrentTool = Tool.Oblique;
            // A single drag with the Oblique tool makes the whole line, from (6, 5) to (34, 25),
            // and switches the study to the oblique view.
            Drag(mpr.AxialView, new PointF(6, 5), new PointF(34, 25));
            Assert.Equal(ViewType.Oblique, view.CurrentView);
            PanoramicView pv = F<PanoramicView>(view, "panoramicView");
            Assert.IsType<Oblique>(pv.CurrentRegion);
            OTPView otp = F<OTPView>(pv, "otpView");
            float[,] line;
            Assert.True(pv.CurrentRegion.GetRegionInterpolatedPoints(out line));
            AssertFollowsCurve(otp.Picture.Data, line);
            CSView cs = F<CSView>(pv, "csView");
            // Oblique cross-sections carry their own slice type, separate from the panoramic's
            // CrossSection.
            Assert.Equal(SliceType.CrossSectionOblique, Cells(cs)[0].FrameDesc.View);
            AssertCrossSectionsFollow(cs, line);
        }

        [Fact]
        public void TmjLinesOpenLeftAndRightReconstructionsWithTheirOwnSettings()
        {
            StudyView view = Open();
            MPRView mpr = F<MPRView>(view, "mprView");
            view.CurrentTool = Tool.TMJ;
            // One drag draws the first TMJ line; the tool adds the second line itself.
            Drag(mpr.AxialView, new PointF(4, 8), new PointF(14, 22));
            Assert.Equal(ViewType.TMJ, view.CurrentView);
            TMJView tv = F<TMJView>(view, "tmjView");
            TMJ tmj = tv.CurrentRegion;
            // the second line is the first mirrored across the picture
            Assert.Equal(4, tmj.Points.Length);
            // Mirroring maps x to NX − x and keeps y, so (4, 8) gives (NX − 4, 8).
            Assert.Contains(new Point(ViewerTests.NX - 4, 8), tmj.Points);
            Assert.Contains(new Point(ViewerTests.NX - 14, 22), tmj.Points);
            foreach (TMJPoints side in new[] { TMJPoints.Left, TMJPoints.Right })
            {
                float[,] line;
                Assert.True(tmj.GetRegionInterpolatedPoints(out line, side));
                // Each side has its own reconstruction and cross-section grid, held in fields
                // named after the side.
                OTPView otp = F<OTPView>(tv, "otpView" + side);
                CSView cs = F<CSView>(tv, "csView" + side);
                Assert.Equal(new[] { 6000, 2000, 6000, 2000 }, new[] { otp.Window, otp.Level, cs.ViewStateDesc.Window, cs.ViewStateDesc.Level });
                AssertFollowsCurve(otp.Picture.Data, line);
                AssertCrossSectionsFollow(cs, line);
            }

            // each side has its own current cross-section, marked on its own line
            float left = tmj.GetCrossSectionCurrent(TMJPoints.Left);
            // Cell 2 is the third picture, 3, so the right side's position becomes 3 × 0.4 and its
            // hairline moves to column 3, while the left side keeps its value.
            ClickCell(F<CSView>(tv, "csViewRight"), 2);
            Assert.Equal(3 * 0.4f, tmj.GetCrossSectionCurrent(TMJPoints.Right), 3);
            Assert.Equal(3, F<OTPView>(tv, "otpViewRight").VerticalHairlinePosition);
            Assert.Equal(left, tmj.GetCrossSectionCurrent(TMJPoints.Left));

            // both reconstructions show the study's window/level and pixel-size line
            string[] info = new string[4];
            // NeedInfo fills two strings by reference, a side label and an information line; the
            // information line is expected to match on both sides.
            F<Quavinia.Common.Declarations.Ref2StringDelegate>(F<OTPView>(tv, "otpViewLeft"), "NeedInfo")(ref info[0], ref info[1]);
            F<Quavinia.Common.Declarations.Ref2StringDelegate>(F<OTPView>(tv, "otpViewRight"), "NeedInfo")(ref info[2], ref info[3]);
            Assert.Equal(new[] { "Left", "Right" }, new[] { info[0], info[2] });
            Assert.False(string.IsNullOrEmpty(info[1]));
            Assert.Equal(info[1], info[3]);
        }

        /// <summary>Cells of the nerve's tube mask on the picture desc names (0 when none is drawn).</summary>
        private static int TubeArea(Nerve nerve, FrameDescriptor desc)
        {
            // Asks the nerve, through its private display-data delegate, what it draws in its
            // current colour on the picture that desc names.
            var needed = F<RegionNCTDisplayDataDelegate>(nerve, "NerveDisplayDataNeeded");
            NCTDisplayData data;
            needed(nerve.RegionID, desc, nerve.ForeColor, out data);
            if (data == null || data.NCTMask == null) return 0;
            // The area counts every non-zero mask cell, so a wider tube shows up as a larger
            // count.
            return data.NCTMask.Cast<byte>().Count(b => b != 0);
        }

        [Fact]
        public void NerveCanalIsATubeInEveryView()
        {
            StudyView view = Open();
            PanoramicView pv = DrawPanoramic(view);
            OTPView otp = F<OTPView>(pv, "otpView");
            view.CurrentTool = Tool.Nerve;
            // on the panoramic picture: along the curve at the height of axial frame 14
            Draw(otp, new PointF(8, 14), new PointF(20, 14), new PointF(32, 14));
            Nerve nerve = (Nerve)view.Study.Regions.GetRegionByType("Nerve");
            Assert.NotNull(nerve);
            float[,] curve;
            pv.CurrentRegion.GetRegionInterpolatedPoints(out curve);
            // a point placed on the panoramic picture lies under the curve at its column, at its row's frame
            Assert.Equal(3, nerve.Points.GetLength(0));
            // The third point was placed at column 32, so it lies at curve point 32's x and y, at
            // z 14.
            Assert.Equal(new float[] { curve[32, 0], curve[32, 1], 14 }, new[] { nerve.Points[2, 0], nerve.Points[2, 1], nerve.Points[2, 2] });

            string panId = pv.CurrentRegion.RegionID;
            var axial = new FrameDescriptor { View = SliceType.Axial, FrameNumber = 14 };
            var pano = new FrameDescriptor { View = SliceType.Panoramic, FrameNumber = 1, RegionID = panId };
            var cross = new FrameDescriptor { View = SliceType.CrossSection, FrameNumber = 20, RegionID = panId };
            int[] thin = { TubeArea(nerve, axial), TubeArea(nerve, pano), TubeArea(nerve, cross) };
            Assert.All(thin, a => Assert.True(a > 0));
            // Axial frame 1 is far from z 14, so no tube is drawn there.
            Assert.Equal(0, TubeArea(nerve, new FrameDescriptor { View = SliceType.Axial, FrameNumber = 1 }));

            // the diameter from the nerve's menu on the panoramic picture widens the tube
            otp.Zoom = 8;    // the axial frame's hairline four rows above stays out of reach
            // A right-press on the nerve's point opens the regions menu; Items then searches its
            // nested submenus for the diameter entry.
            Mouse(otp, "MouseDown", new PointF(32, 14), 1, MouseButtons.Right);
            ToolStripMenuItem item = Items(F<ContextMenuStrip>(F<Quavinia.Common.Controls.CustomControls.ContextMenu>(otp, "menuRegions"), "_strip").Items)
                .FirstOrDefault(i => i.Text == "4 mm");
            Assert.NotNull(item);
            CSView grid = F<CSView>(pv, "csView");
            Application.DoEvents();
            // Paints are counted only after the menu is shown, so the count measures the redraw
            // caused by the click.
            int gridPaints = 0;
            grid.Paint += delegate { gridPaints++; };
            item.PerformClick();
            Application.DoEvents();
            Assert.Equal(4, nerve.Diameter);
            int[] wide = { TubeArea(nerve, axial), TubeArea(nerve, pano), TubeArea(nerve, cross) };
            // Each view's tube must grow, comparing the same three pictures before and after the
            // change.
            for (int i = 0; i < 3; i++)
                Assert.True(wide[i] > thin[i]);
            // the cross-section grid draws the wider tube at once
            Assert.True(gridPaints > 0);
        }

        [Fact]
        public void NerveShowsWhereItCrossesThePanesOfCoronalAndSagittalSlices()
        {
            StudyView view = Open();   // 40 x 30 x 20: the coronal picture (y mirrored, z) is narrower than the axial one
            view.CurrentTool = Tool.Panoramic;
            Draw(F<MPRView>(view, "mprView").AxialView, new PointF(5, 10), new PointF(20, 10), new PointF(35, 10));
            view.CurrentTool = Tool.Nerve;
            Draw(F<OTPView>(F<PanoramicView>(view, "panoramicView"), "otpView"), new PointF(5, 6), new PointF(15, 10), new PointF(25, 14));
            Nerve nerve = (Nerve)view.Study.Regions.GetRegionByType("Nerve");
            // Point 1 is the middle one, placed at the panoramic's column 15 and row 10.
            float x = nerve.Points[1, 0], y = nerve.Points[1, 1], z = nerve.Points[1, 2];
            var needed = F<RegionNCTDisplayDataDelegate>(nerve, "NerveDisplayDataNeeded");
            NCTDisplayData coronal, sagittal;
            // a coronal slice keeps one x and shows the point at its mirrored y, a sagittal one keeps one y
            needed(nerve.RegionID, new FrameDescriptor { View = SliceType.Coronal, FrameNumber = (int)Math.Round(x) }, nerve.ForeColor, out coronal);
            Assert.Contains(new PointF(ViewerTests.NY - y, z), coronal.NCTPoints);
            needed(nerve.RegionID, new FrameDescriptor { View = SliceType.Sagittal, FrameNumber = (int)Math.Round(y) }, nerve.ForeColor, out sagittal);
            Assert.Contains(new PointF(x, z), sagittal.NCTPoints);
            // the tube is mirrored across the coronal picture's width
            int width = 0;
            // The nerve is told to mirror across the coronal picture's width, NY, not the wider
            // axial one.
            F<RegionPictureWidthDelegate>(nerve, "PictureWidthNeeded")(nerve, ref width);
            Assert.Equal(ViewerTests.NY, width);

            // another colour redraws the sagittal tube as it was, not mirrored
            Func<Bitmap, string> shape = b => string.Concat(Enumerable.Range(0, b.Width * b.Height).Select(i => b.GetPixel(i % b.Width, i / b.Width).A > 0 ? '#' : '.'));
            string drawn = shape(sagittal.NCTBitmap);
            nerve.ForeColor = Color.Orange;
            needed(nerve.RegionID, new FrameDescriptor { View = SliceType.Sagittal, FrameNumber = (int)Math.Round(y) }, nerve.ForeColor, out sagittal);
            Assert.Equal(drawn, shape(sagittal.NCTBitmap));
        }

        [Fact]
        public void ANervePointPlacedOnThePaneOfCoronalSlicesLiesAtItsXAndMirroredY()
        {
            StudyView view = Open();
            PictureView pane = F<MPRView>(view, "mprView").SagittalView;   // MPRView's sagittalView shows the coronal slices
            // The pane's frame fixes x: frame 12 puts the first point at x 12, and the click at
            // (8, 5) at mirrored y NY − 8 and z 5.
            pane.FrameNumber = 12;
            view.CurrentTool = Tool.Nerve;
            Draw(pane, new PointF(8, 5), new PointF(20, 15));
            Nerve nerve = (Nerve)view.Study.Regions.GetRegionByType("Nerve");
            Assert.Equal(new float[] { 12, ViewerTests.NY - 8, 5 }, new[] { nerve.Points[0, 0], nerve.Points[0, 1], nerve.Points[0, 2] });
        }

        private static void ChooseThickness(PictureView view, float mm)
        {
            var combo = F<Quavinia.Common.Controls.CustomControls.ComboBox>(view, "cbSliceThickness");
            int index = -1;
            // Entries are matched by their numeric value within 0.01 mm; if several match, the
            // last one is chosen.
            for (int i = 0; i < combo.Items.Count; i++)
                if (Math.Abs((float)((Quavinia.Common.CustomData.NameValue)((Telerik.WinControls.UI.RadComboBoxItem)combo.Items[i]).Value).Value - mm) < 0.01f) index = i;
            Assert.True(index >= 0, "no " + mm + " mm entry");
            combo.SelectedIndex = index;
            Application.DoEvents();
        }

        private static int CountGreater(ushort[,] a, ushort[,] b)
        {
            // Counts the cells where a is greater than b; b must be at least as large as a in both
            // dimensions.
            int n = 0;
            for (int i = 0; i < a.GetLength(0); i++)
                for (int j = 0; j < a.GetLength(1); j++)
                    if (a[i, j] > b[i, j]) n++;
            return n;
        }

        [Fact]
        public void MipAndSlabThicknessOnThePanoramicView()
        {
            StudyView view = Open();
            PanoramicView pv = DrawPanoramic(view);
            OTPView otp = F<OTPView>(pv, "otpView");
            CSView cs = F<CSView>(pv, "csView");
            // Keeps the single-slice pictures for comparison; each view's Picture.Data is read
            // again after every change.
            ushort[,] thin = otp.Picture.Data, thinCs = Cells(cs)[0].Picture.Data;

            // a 2 mm slab across the curve, its mean and then its maximum
            ChooseThickness(otp, 2.0f);
            Assert.Equal(2.0f, pv.CurrentRegion.PanoramicSettings.ObliqueThickness);
            ushort[,] slab = otp.Picture.Data;
            Assert.NotEqual(thin, slab);
            // MIP is switched on the StudyView and reaches the panoramic view after the message
            // pump.
            view.Mip = true;
            Application.DoEvents();
            Assert.True(pv.Mip);
            ushort[,] mip = otp.Picture.Data;
            // The maximum over the slab should beat its mean on most cells; the test requires more
            // than three quarters of them.
            Assert.True(CountGreater(mip, slab) > mip.Length * 3 / 4);

            // the cross-sections' thickness from CSEdit, under MIP: along the curve
            Assert.Equal(0, CountGreater(Cells(cs)[0].Picture.Data, thinCs));
            Choose(F<CSEdit>(pv, "ctlEditCS"), "btnST", "cmST", "2.0 mm");
            // A 2 mm thickness is 5 curve points, the same 0.4 spacing as the pitch.
            Assert.Equal(5, cs.ViewStateDesc.SliceThicknessStep);
            ushort[,] mipCs = Cells(cs)[0].Picture.Data;
            Assert.True(CountGreater(mipCs, thinCs) > 100);
            // A maximum over more slices can only raise a cell, so no cell may be darker than in
            // the single slice.
            Assert.Equal(0, CountGreater(thinCs, mipCs));

            view.Mip = false;
            Application.DoEvents();
            // Turning MIP off restores the 2 mm mean slab exactly.
            Assert.Equal(slab, otp.Picture.Data);
        }

        private static IEnumerable<ToolStripMenuItem> Items(ToolStripItemCollection items)
        {
            // Walks the menu depth first, yielding each menu item and then every item in its
            // drop-down; separators and other non-menu items are skipped along with anything under
            // them.
            foreach (ToolStripMenuItem item in items.OfType<ToolStripMenuItem>())
            {
                yield return item;
                foreach (ToolStripMenuItem sub in Items(item.DropDownItems)) yield return sub;
            }
        }

        private static void Choose(CSEdit edit, string button, string menu, string entry)
        {
            // Clicking the button shows its context menu; the menu's items live in the private
            // _strip of the custom ContextMenu.
            F<Button>(edit, button).PerformClick();
            var shown = F<ContextMenuStrip>(F<Quavinia.Common.Controls.CustomControls.ContextMenu>(edit, menu), "_strip");
            ToolStripItem item = shown.Items.Cast<ToolStripItem>().FirstOrDefault(i => i.Text == entry);
            // On failure, the message lists the entries the menu offered.
            Assert.True(item != null, menu + ": " + string.Join("|", shown.Items.Cast<ToolStripItem>().Select(i => i.Text)));
            item.PerformClick();
            Application.DoEvents();
        }

        private static void ClickCell(ORView grid, int index)
        {
            // The bounds of the cell come from ORView's private CellRect; a press and a release at
            // its centre act as a click on that cell.
            var rect = (System.Drawing.Rectangle)typeof(ORView).GetMethod("CellRect", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { index });
            Point c = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
            foreach (string what in new[] { "MouseDown", "MouseUp" })
                typeof(Control).GetMethod("On" + what, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, c.X, c.Y, 0) });
            Application.DoEvents();
        }
    }
}
