/*
 * Drives the viewer's main form on studies written through TestStudy or QuaviniaStudyManagerRaw
 * and checks what the panes show and how they stay in step. Private fields, event delegates and
 * methods are reached by reflection through Field and MethodInfo. Mouse input is raised through
 * PanelHost, and Application.DoEvents is pumped after each step so the form handles its queued
 * work before the asserts. Open creates, shows and keeps the form in _form, which Dispose releases
 * together with the temporary folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DICOMLib;
using Quavinia._3DCT.Viewing.UI.Views;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Viewing;
using Quavinia.MelsaTia.StudyViewer.Start;
using Quavinia._3DCT.Viewing.Entity.ORView;
using Quavinia._3DCT.Viewing.UI.Panels;
using Tests.Panels;
using Xunit;

namespace Tests.Views
{
    /// <summary>
    /// The viewer program's main form on a volume written by 007, under Xvfb.
    /// </summary>
    public class ViewerTests : IDisposable
    {
        /// <summary>
        /// Shared with other test classes through WriteVolume and Voxel.
        /// </summary>
        internal const int NX = 40, NY = 30, NZ = 20;
        /// <summary>
        /// A separate folder per instance, since xUnit builds a fresh instance for every test.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "views-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Set by Open or directly by a test; Dispose releases it when it is not null.
        /// </summary>
        private ViewerForm _form;

        public ViewerTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            if (_form != null) _form.Dispose();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Rises with z through a squared term, so slab means and maxima differ from the centre
        /// slice. x * y % 7 groups as (x * y) % 7. At x = 39, y = 29, z = 19 the value is 1000 +
        /// 950 + 3610 + 78 + 29 + 6 = 5673, below the MaxValue 6000 written with it.
        /// </summary>
        internal static ushort Voxel(int x, int y, int z) { return (ushort)(1000 + 50 * z + 10 * z * z + 2 * x + y + x * y % 7); }

        /// <summary>
        /// Writes the 40 x 30 x 20 volume uncompressed, with MaxValue 6000, MinValue 0, patient
        /// names and tube values; the overlay-text test reads the tube values back.
        /// </summary>
        internal static string WriteVolume(string dir, Func<int, int, int, ushort> voxel = null)
        {
            return TestStudy.WriteVolume(Path.Combine(dir, "volume.dcm"), NX, NY, NZ, 0.4f, 0.4f, 0.4f, voxel ?? Voxel,
                StudyParameter.CompressionMethod, "None", StudyParameter.MaxValue, 6000, StudyParameter.MinValue, 0,
                StudyParameter.PatientsFirstName, "Ada", StudyParameter.PatientsLastName, "Lovelace",
                StudyParameter.TubeVoltage, 90f, StudyParameter.TubeCurrent, 8f, StudyParameter.Exposure, 12f);
        }

        /// <summary>
        /// Walks up the base types, because GetField with NonPublic does not return private fields
        /// declared on a base class. It throws MissingFieldException when no type in the chain has
        /// the field.
        /// </summary>
        internal static T Field<T>(object owner, string name)
        {
            for (Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) return (T)f.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        private StudyView Open(Func<int, int, int, ushort> voxel = null)
        {
            return Open(WriteVolume(_dir, voxel));
        }

        /// <summary>
        /// The form is shown and its queue pumped before and after the open, so the panes exist and
        /// hold their first pictures by the time the study view is returned.
        /// </summary>
        private StudyView Open(string path)
        {
            _form = new ViewerForm();
            _form.Show();
            Application.DoEvents();
            Assert.Equal(OpenStudyResult.Success, _form.OpenStudy(path));
            Application.DoEvents();
            return _form.StudyView;
        }

        [Fact]
        public void OpensAVolumeInMprWithLinkedPanes()
        {
            StudyView view = Open();
            Assert.Equal(ViewType.MPR, view.CurrentView);
            MPRView mpr = Field<MPRView>(view, "mprView");
            Picture axial = mpr.AxialView.Picture, coronal = mpr.CoronalView.Picture, sagittal = mpr.SagittalView.Picture;
            Assert.NotNull(axial);
            Assert.NotNull(coronal);
            Assert.NotNull(sagittal);
            // the axial pane shows its frame (counted from 1 over the volume's z) with the slice's [x, y] layout
            int z = mpr.AxialView.FrameNumber;
            // The pane's frame number is one more than the slice index it shows.
            Assert.Equal(Voxel(7, 5, z - 1), axial.Data[7, 5]);

            // the axial pane's horizontal hairline dropped at 4 moves the coronal pane to frame 4
            var moved = Field<Quavinia.Common.Declarations.ControlIntDelegate>(mpr.AxialView, "HorizontalHairlinesMoved");
            // Calls the pane's own delegate, as a hairline drop does, with position 4.
            moved(mpr.AxialView, 4);
            Application.DoEvents();
            Assert.Equal(4, mpr.CoronalView.FrameNumber);
            // A new Picture object replaces the old one when the frame changes.
            Assert.NotSame(coronal, mpr.CoronalView.Picture);
        }

        [Fact]
        public void CoronalAndSagittalPanesCutTheSlicesUnderTheAxialHairlines()
        {
            // a rod along z at x 5, y 13 of a 24 x 20 x 12 volume
            StudyView view = Open(TestStudy.WriteVolume(Path.Combine(_dir, "rod.dcm"), 24, 20, 12, 0.4f, 0.4f, 0.4f,
                (x, y, z) => (ushort)(x == 5 && y == 13 ? 3000 : 1000), StudyParameter.CompressionMethod, "None"));
            MPRView mpr = Field<MPRView>(view, "mprView");
            // the axial pane's vertical hairline (x) moves the pane of coronal slices (MPRView's sagittalView, 24 of them),
            // its horizontal one (y) the pane of sagittal slices (coronalView); the coronal picture runs along y mirrored.
            // A hairline on pixel column c is at position (frame) c + 1: here on the rod's pixel (5, 13).
            Field<Quavinia.Common.Declarations.ControlIntDelegate>(mpr.AxialView, "VerticalHairlinesMoved")(mpr.AxialView, 6);
            // Positions 6 and 14 put the hairlines on column 5 and row 13, where the rod is.
            Field<Quavinia.Common.Declarations.ControlIntDelegate>(mpr.AxialView, "HorizontalHairlinesMoved")(mpr.AxialView, 14);
            Application.DoEvents();
            ushort[,] coronal = mpr.SagittalView.Picture.Data, sagittal = mpr.CoronalView.Picture.Data;
            Assert.Equal(new[] { 20, 12 }, new[] { coronal.GetLength(0), coronal.GetLength(1) });
            // The coronal picture is 20 y by 12 z; mirrored, y = 13 lands at index 20 - 1 - 13 =
            // 6, and any z shows the rod, here 3.
            Assert.Equal(3000, coronal[20 - 1 - 13, 3]);
            Assert.Equal(new[] { 24, 12 }, new[] { sagittal.GetLength(0), sagittal.GetLength(1) });
            // The sagittal picture keeps x unmirrored: the rod's x = 5 at z index 3.
            Assert.Equal(3000, sagittal[5, 3]);

            // the last of the 24 frames is the volume's edge slice, not a blank one
            mpr.SagittalView.FrameNumber = 24;
            // Frame 24 is x = 23, away from the rod, so a real slice gives 1000, while a blank one
            // would give 0.
            Assert.Equal(1000, mpr.SagittalView.Picture.Data[0, 0]);

            // both hairlines dragged at once on the pane of coronal slices mirror y as one alone does
            Field<Quavinia.Common.Declarations.ControlInt2Delegate>(mpr.SagittalView, "BothHairlinesMoved")(mpr.SagittalView, 3, 5);
            // Row 5 on the pane of coronal slices mirrors to frame 20 - 5 + 1 = 16, the same rule
            // a single hairline follows.
            Assert.Equal(20 - 5 + 1, mpr.CoronalView.FrameNumber);
            Assert.Equal(3, mpr.AxialView.FrameNumber);
        }

        [Fact]
        public void ASlicesReconstructedStudyGivesItsRegionsToTheMprPanes()
        {
            StudyView view = Open(TestStudy.WriteVolume(Path.Combine(_dir, "slices.dcm"), 24, 20, 12, 0.4f, 0.4f, 0.4f,
                Voxel, StudyParameter.CompressionMethod, "None", StudyParameter.StudyType, "SlicesReconstructed"));
            Assert.Equal(ViewType.MPR, view.CurrentView);
            // The pane holds the study's own regions collection, not a copy.
            Assert.Same(view.Study.Regions, Field<MPRView>(view, "mprView").AxialView.Regions);
        }

        [Fact]
        public void SlabThicknessAndMipChangeTheMprPixels()
        {
            StudyView view = Open();
            MPRView mpr = Field<MPRView>(view, "mprView");
            int z = mpr.AxialView.FrameNumber;
            // The single-slice value at (7, 5), kept to compare against the slab.
            ushort thin = mpr.AxialView.Picture.Data[7, 5];

            // the axial pane's thickness combo: 5 voxels averaged about the frame
            var combo = Field<Quavinia.Common.Controls.CustomControls.ComboBox>(mpr.AxialView, "cbSliceThickness");
            int index = -1;
            // Each item carries a NameValue whose Value is the thickness in mm; 2.0 mm over 0.4 mm
            // voxels is 5 voxels. The last matching item wins.
            for (int i = 0; i < combo.Items.Count; i++)
                if (Math.Abs((float)((Quavinia.Common.CustomData.NameValue)((Telerik.WinControls.UI.RadComboBoxItem)combo.Items[i]).Value).Value - 2.0f) < 0.01f) index = i;
            Assert.True(index >= 0, "no 2 mm entry");
            combo.SelectedIndex = index;
            Application.DoEvents();
            ushort slab = mpr.AxialView.Picture.Data[7, 5];
            // Over five slices centred on the frame, the 50 * z term averages out, but 10 * z * z
            // averages 10 * (4 + 1 + 0 + 1 + 4) / 5 = 20 above the centre.
            Assert.NotEqual(thin, slab);

            view.Mip = true;
            Application.DoEvents();
            // Voxel rises with z, so the brightest of the five slices is the last one. That is
            // slice index z + 1, given that frame z shows index z - 1.
            Assert.Equal(Voxel(7, 5, z + 1), mpr.AxialView.Picture.Data[7, 5]);
        }

        [Fact]
        public void AFileThatIsNoStudyIsRefused()
        {
            string path = Path.Combine(_dir, "notes.txt");
            File.WriteAllText(path, "not a study");
            _form = new ViewerForm();
            // A file that exists but is no study and a missing path give two different results.
            Assert.Equal(OpenStudyResult.InvalidStudyFile, _form.OpenStudy(path));
            Assert.Equal(OpenStudyResult.FileNotExists, _form.OpenStudy(Path.Combine(_dir, "missing.dcm")));
        }

        [Fact]
        public void CoronalGridShowsTheFramesItsPitchAndColumnsName()
        {
            StudyView view = Open();
            view.CurrentView = ViewType.Coronal;
            ORView grid = Field<ORView>(view, "coronalView");
            view.Columns = 4;
            // 1.2 mm over 0.4 mm voxels is a step of three frames, so the first four cells show
            // frames 1, 4, 7 and 10.
            view.Pitch = 1.2f;   // three voxels
            Application.DoEvents();
            Assert.Equal(3, grid.PictureStep);
            var cells = Field<System.Collections.Generic.List<ORPicture>>(grid, "_cells");
            Assert.Equal(new[] { 1, 4, 7, 10 }, grid.DisplayedPictures.GetRange(0, 4).ToArray());
            // Cell 1 shows coronal frame 4, so its pixels must match that frame cut directly from
            // the study.
            ushort[,] expected = view.Study.Frame(4, SliceType.Coronal, false);
            Assert.Equal(expected[3, 2], cells[1].Picture.Data[3, 2]);
            MethodInfo label = typeof(ORView).GetMethod("CellLabel", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.StartsWith("1.2 mm", (string)label.Invoke(grid, new object[] { 4, 1.0 }));   // three 0.4 mm voxels from frame 1

            // 2.0 mm over 0.4 mm voxels is 5 voxels, and the slab changes the cells' pixels.
            view.Thickness = 2.0f;
            Application.DoEvents();
            cells = Field<System.Collections.Generic.List<ORPicture>>(grid, "_cells");
            Assert.Equal(5, grid.ViewStateDesc.SliceThicknessStep);
            Assert.NotEqual(expected[3, 2], cells[1].Picture.Data[3, 2]);
        }

        [Fact]
        public void WindowLevelFromTheEditorAndTheMouseReachesThePicture()
        {
            StudyView view = Open();
            MPRView mpr = Field<MPRView>(view, "mprView");
            WLEdit edit = Field<WLEdit>(_form, "wlEdit");
            // The study was written with MaxValue 6000 and MinValue 0, and the default window is
            // 6000.
            int defaultWindow = view.Window, defaultLevel = view.Level;
            Assert.Equal(6000, defaultWindow);
            Assert.Equal(edit.Window2D, defaultWindow);
            double offset = mpr.AxialView.Picture.Offset;

            // Types into the editor's own text box; the Return key commits the value.
            var part = Field<Control>(edit, "ctlEditWL2D");
            Control box = Field<Control>(part, "txtWindow");
            box.Text = "800";
            PanelHost.PressReturn(box);
            Application.DoEvents();
            Assert.Equal(800, view.Window);
            Assert.Equal(800, mpr.AxialView.ViewStateDesc.Window);
            // A new window changes the offset that the picture maps values with.
            Assert.NotEqual(offset, mpr.AxialView.Picture.Offset);

            // a drag with the window/level tool on the axial pane
            view.CurrentTool = Tool.WindowLevel;
            // A drag from (100, 100) to (160, 140) with the window/level tool.
            PanelHost.Raise(mpr.AxialView, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 100, 100, 0));
            PanelHost.Raise(mpr.AxialView, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 160, 140, 0));
            Assert.Equal(mpr.AxialView.ViewStateDesc.Window, edit.Window2D);   // the editor follows the drag
            PanelHost.Raise(mpr.AxialView, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 160, 140, 0));
            Application.DoEvents();
            Assert.NotEqual(800, view.Window);
            Assert.Equal(view.Window, edit.Window2D);
            Assert.Equal(view.Level, edit.Level2D);

            // The default button restores the window and level first read.
            Field<Button>(part, "btnDefault").PerformClick();
            Application.DoEvents();
            Assert.Equal(defaultWindow, view.Window);
            Assert.Equal(defaultLevel, view.Level);

            // a change on the coronal grid reaches the sagittal grid
            view.CurrentView = ViewType.Coronal;
            Application.DoEvents();
            ORView coronal = Field<ORView>(view, "coronalView"), sagittal = Field<ORView>(view, "sagittalView");
            coronal.SetWindowLevel(700, 300);
            // SetWindowLevel alone does not reach the other grid; raising the grid's
            // WindowLevelChanged delegate passes the change on.
            Field<Quavinia.Common.Declarations.BaseDelegate>(coronal, "WindowLevelChanged")();
            Assert.Equal(new[] { 700, 300 }, new[] { sagittal.ViewStateDesc.Window, sagittal.ViewStateDesc.Level });
        }

        /// <summary>
        /// Maps a picture pixel to the pane's client point through the private GetClient, so mouse
        /// events hit that pixel whatever the zoom and pan.
        /// </summary>
        private static System.Drawing.Point Client(PictureView pane, int x, int y)
        {
            MethodInfo m = typeof(PictureView).GetMethod("GetClient", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(System.Drawing.Point) }, null);
            return (System.Drawing.Point)m.Invoke(pane, new object[] { new System.Drawing.Point(x, y) });
        }

        /// <summary>
        /// A press, a move to the midpoint, a move to the end and a release, then a pump, so the
        /// tools see a real drag.
        /// </summary>
        private static void Mouse(PictureView pane, MouseButtons button, System.Drawing.Point from, System.Drawing.Point to)
        {
            PanelHost.Raise(pane, "OnMouseDown", new MouseEventArgs(button, 1, from.X, from.Y, 0));
            PanelHost.Raise(pane, "OnMouseMove", new MouseEventArgs(button, 0, (from.X + to.X) / 2, (from.Y + to.Y) / 2, 0));
            PanelHost.Raise(pane, "OnMouseMove", new MouseEventArgs(button, 0, to.X, to.Y, 0));
            PanelHost.Raise(pane, "OnMouseUp", new MouseEventArgs(button, 1, to.X, to.Y, 0));
            Application.DoEvents();
        }

        /// <summary>
        /// Clicks the region menu item whose Tag is the given enum value, and throws when no item
        /// carries it.
        /// </summary>
        private static void ClickMenuItem(PictureView pane, RegionManagingItem which)
        {
            var menu = Field<Quavinia.Common.Controls.CustomControls.ContextMenu>(pane, "menuRegions");
            foreach (object item in menu.Items)
            {
                var mi = item as Telerik.WinControls.UI.RadMenuItem;
                if (mi != null && Equals(mi.Tag, which)) { mi.PerformClick(); Application.DoEvents(); return; }
            }
            throw new InvalidOperationException("no menu item " + which);
        }

        [Fact]
        public void ADistanceDrawnWithTheMouseIsAddedRenamedAndRemovedThroughItsMenu()
        {
            StudyView view = Open();
            PictureView axial = Field<MPRView>(view, "mprView").AxialView;
            var added = new System.Collections.Generic.List<Region>();
            var removed = new System.Collections.Generic.List<Region>();
            view.RegionAdded += r => added.Add(r);
            view.RegionRemoved += r => removed.Add(r);

            view.CurrentTool = Tool.Distance;
            // A horizontal line on row 3, from pixel 2 to pixel 10.
            Mouse(axial, MouseButtons.Left, Client(axial, 2, 3), Client(axial, 10, 3));
            Assert.Single(added);
            var distance = Assert.IsType<Quavinia._3DCT.Viewing.Entity.Regions.Distance>(added[0]);
            Assert.Contains(distance, view.Study.Regions.List);
            Assert.Equal(SliceType.Axial, distance.FrameDesc.View);

            // the region's menu: rename through the input box, then remove
            System.Drawing.Point middle = Client(axial, 6, 3);   // away from the hairlines
            // The timer is started before the menu click, so while the input box is open a tick
            // finds it, types the name and presses OK; the timer then stops.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (o, e) =>
            {
                foreach (Form f in Application.OpenForms)
                    if (f is Quavinia.Common.Controls.Forms.InputBoxDialog)
                    {
                        timer.Stop();
                        ((Quavinia.Common.Controls.Forms.InputBoxDialog)f).InputText = "canal width";
                        ((Button)f.Controls.Find("btnOK", true)[0]).PerformClick();
                        return;
                    }
            };
            // A right click over the line opens the region menu.
            PanelHost.Raise(axial, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, middle.X, middle.Y, 0));
            PanelHost.Raise(axial, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, middle.X, middle.Y, 0));
            timer.Start();
            ClickMenuItem(axial, RegionManagingItem.miRegionChangeName);
            Assert.Equal("canal width", distance.Name);

            PanelHost.Raise(axial, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, middle.X, middle.Y, 0));
            PanelHost.Raise(axial, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, middle.X, middle.Y, 0));
            ClickMenuItem(axial, RegionManagingItem.miRegionDelete);
            // Exactly this region was reported as removed, once.
            Assert.Equal(new Region[] { distance }, removed);
            Assert.DoesNotContain(distance, view.Study.Regions.List);
        }

        [Fact]
        public void OverlayTextAndPixelTooltipShowTheStudysValues()
        {
            StudyView view = Open();
            PictureView axial = Field<MPRView>(view, "mprView").AxialView;
            string left = "", right = "";
            // The NeedInfo delegate fills the overlay's left and right text.
            Field<Quavinia.Common.Declarations.Ref2StringDelegate>(axial, "NeedInfo")(ref left, ref right);
            Assert.StartsWith("Ada, Lovelace", left);
            // The voltage and exposure written with the volume appear with two decimals.
            Assert.Contains("90.00 kVp, 12.00 mAs", left);

            view.ShowPixelInfo = true;
            System.Drawing.Point at = Client(axial, 7, 5);
            PanelHost.Raise(axial, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, at.X, at.Y, 0));
            // shown one-based, in HU (stored value less 1000)
            Assert.Equal("X: 8, Y: 6, Value: " + (axial.Picture.Data[7, 5] - 1000), Field<string>(axial, "_lastTooltip"));

            // the host's pixel info reports the value of the pixel under the mouse
            int[] info = null;
            // Unlike the tooltip, the Info event gives zero-based coordinates and the stored
            // value, with 1000 not taken off.
            view.Info += (vt, x, y, v) => info = new[] { x, y, v };
            at = Client(axial, 9, 6);
            PanelHost.Raise(axial, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, at.X, at.Y, 0));
            Assert.Equal(new[] { 9, 6, (int)axial.Picture.Data[9, 6] }, info);
        }

        [Fact]
        public void AFilterAddedAndChosenChangesThePicture()
        {
            StudyView view = Open();
            PictureView axial = Field<MPRView>(view, "mprView").AxialView;
            ushort plain = axial.Picture.Data[7, 5];
            view.AddFilter("None", "");   // a name not in the list reads as the first filter
            // The second argument is the filter's parameter string.
            view.AddFilter("Sharpen", "0,-1,0,-1,8,-1,0,-1,0,4,0");
            view.SetCurrentFilter("Sharpen");
            Application.DoEvents();
            Assert.NotEqual(plain, axial.Picture.Data[7, 5]);
            string left = "", right = "";
            Field<Quavinia.Common.Declarations.Ref2StringDelegate>(axial, "NeedInfo")(ref left, ref right);
            Assert.Contains("FLT: Sharpen", left);

            view.SetCurrentFilter("None");
            Application.DoEvents();
            // Choosing the first filter again gives back the unfiltered value.
            Assert.Equal(plain, axial.Picture.Data[7, 5]);
        }

        [Fact]
        public void ProjectionsShowInTheFrameViewAndItsGridAndABadFrameIsKeptOnClose()
        {
            // Three 6 x 4 frames, each zero except pixel [2, 1], which holds 100 times the frame
            // number.
            string path = Path.Combine(_dir, "raw.dcm");
            var writer = new QuaviniaStudyManagerRaw { FileName = path };
            writer.SetParameter(StudyParameter.CompressionMethod, "None");
            writer.SetParameter(StudyParameter.NumberOfFrames, 3);
            writer.SetParameter(StudyParameter.FrameSizeX, 6);
            writer.SetParameter(StudyParameter.FrameSizeY, 4);
            writer.SetParameter(StudyParameter.PixelSizeX, 0.25);
            writer.SetParameter(StudyParameter.PixelSizeY, 0.25);
            // No frame is bad to begin with.
            writer.SetParameter(StudyParameter.BadFrames, new byte[] { 0, 0, 0 });
            writer.SetParameter(StudyParameter.MaxValue, 600);
            Assert.True(writer.WriteHeader());
            for (int n = 1; n <= 3; n++)
            {
                var frame = new ushort[6, 4];
                frame[2, 1] = (ushort)(100 * n);
                Assert.True(writer.WriteFrame(frame));
            }
            Assert.True(writer.CloseStudy());

            _form = new ViewerForm();
            _form.Show();
            Assert.Equal(OpenStudyResult.Success, _form.OpenStudy(path));
            Application.DoEvents();
            StudyView view = _form.StudyView;
            // A raw projection study opens in the frame view, not in MPR.
            Assert.Equal(ViewType.Frame, view.CurrentView);
            PictureView frameView = Field<PictureView>(view, "frameView");
            // frame 1 at the study's default window/level, its window inside the study view's
            Assert.Equal(100, frameView.Picture.Data[2, 1]);
            // The window is the MaxValue of 600, and the level is 300.
            Assert.Equal(new[] { 600, 300 }, new[] { view.Window, view.Level });
            // The frame view's origin lies on the study view's origin on screen.
            Assert.Equal(view.PointToScreen(System.Drawing.Point.Empty), frameView.PointToScreen(System.Drawing.Point.Empty));
            // Moving the scroll bar to 2 shows frame 2, whose marked pixel is 200.
            Field<ScrollBar>(frameView, "scroll").Value = 2;
            Assert.Equal(200, frameView.Picture.Data[2, 1]);

            // each view-bar button paints; the raw frames' one shows their grid
            var bar = Field<ViewBar>(_form, "viewBar");
            // Paints each button into a bitmap, so a button that fails to paint throws here.
            foreach (Control button in bar.Controls)
                button.DrawToBitmap(new System.Drawing.Bitmap(button.Width, button.Height), new System.Drawing.Rectangle(0, 0, button.Width, button.Height));
            // The raw-frame toggle is the one whose Tag is ViewType.RawFrame.
            bar.Controls.OfType<Quavinia.Common.Controls.CustomControls.ToggleButton>().Single(b => (ViewType)b.Tag == ViewType.RawFrame).PerformClick();
            Application.DoEvents();
            Assert.Equal(ViewType.RawFrame, view.CurrentView);
            ORView grid = Field<ORView>(view, "rawFrameView");
            Assert.Equal(new[] { 1, 2, 3 }, grid.DisplayedPictures.ToArray());
            var cells = Field<System.Collections.Generic.List<ORPicture>>(grid, "_cells");
            // Cell index 2 shows frame 3, whose marked pixel is 300.
            Assert.Equal(300, cells[2].Picture.Data[2, 1]);
            // shown at the same default window/level as the frame view
            Assert.Equal(new[] { frameView.Picture.Offset, frameView.Picture.Scaling }, new[] { cells[2].Picture.Offset, cells[2].Picture.Scaling });

            // frame 2 marked bad on the frame view's overlay, then kept when the program closes (answering Yes)
            view.CurrentView = ViewType.Frame;
            var overlay = Field<object>(frameView, "_overlay");
            // The frame view still shows frame 2 from the scroll above, so that frame is the one
            // marked bad.
            Field<Quavinia._3DCT.Viewing.UI.Layers.SelectionDelegate>(overlay, "BadFrameClicked")();
            Assert.True(view.Study.IsBadFrame(2));
            // The answer is arranged before Close; the returned function gives non-null only if a
            // dialog was shown and answered.
            Func<string> answered = PanelHost.AnswerNextDialog("btnYes");
            _form.Close();
            Assert.NotNull(answered());
            // Reopened through a fresh Study, to show the mark was saved in the file.
            var reopened = new Quavinia._3DCT.Viewing.Entity.Study();
            Assert.Equal(OpenStudyResult.Success, reopened.OpenStudy(path));
            Assert.True(reopened.IsBadFrame(2));
            Assert.False(reopened.IsBadFrame(3));
            reopened.CloseStudy();
        }

        [Fact]
        public void ATiltOnTheAxialPaneTurnsTheOtherSlices()
        {
            StudyView view = Open();
            MPRView mpr = Field<MPRView>(view, "mprView");
            // A clone, because the picture's array can be changed in place by the turn.
            ushort[,] before = (ushort[,])mpr.CoronalView.Picture.Data.Clone();
            int rotated = 0;
            view.Rotated += () => rotated++;

            // the axial pane's rotation handle turned by 10 degrees
            object rotation = Field<object>(mpr.AxialView, "_rotation");
            bool valid = true;
            // BeforeAngleChanged checks the angle through the ref flag; AfterAngleChanged then
            // applies it.
            Field<Quavinia._3DCT.Viewing.UI.Layers.AngleDelegate>(rotation, "BeforeAngleChanged")(10, ref valid);
            Field<Quavinia.Common.Declarations.BaseDelegate>(rotation, "AfterAngleChanged")();
            Application.DoEvents();
            Assert.True(valid);
            Assert.Equal(1, rotated);
            double[] m = view.RotationMatrix;
            // π / 18 radians is 10 degrees, so the first entry is cos 10°, about 0.98481.
            Assert.Equal(Math.Cos(Math.PI / 18), m[0], 6);
            Assert.NotEqual(0, m[1], 6);
            ushort[,] after = mpr.CoronalView.Picture.Data;
            bool changed = false;
            // Only the overlap is compared, since a turned slice can have a different size.
            for (int x = 0; x < after.GetLength(0) && x < before.GetLength(0); x++)
                for (int y = 0; y < after.GetLength(1) && y < before.GetLength(1); y++)
                    changed |= after[x, y] != before[x, y];
            Assert.True(changed);

            // a turn past 30 degrees about the axial axis is refused
            Field<Quavinia._3DCT.Viewing.UI.Layers.AngleDelegate>(rotation, "BeforeAngleChanged")(25, ref valid);
            // valid was true after the first turn, so false here comes from this call alone.
            Assert.False(valid);
        }

        [Fact]
        public void AClickOnAGridCellsMarkSelectsItsFrame()
        {
            StudyView view = Open();
            view.CurrentView = ViewType.Coronal;
            ORView grid = Field<ORView>(view, "coronalView");
            view.Columns = 4;
            view.Pitch = 1.2f;
            Application.DoEvents();
            // The private CellRect gives the pixel rectangle of a cell, here cell 1.
            MethodInfo cellRect = typeof(ORView).GetMethod("CellRect", BindingFlags.Instance | BindingFlags.NonPublic);
            var rect = (System.Drawing.Rectangle)cellRect.Invoke(grid, new object[] { 1 });
            // A point 8 pixels in from the cell's top-right corner, where the cell's mark sits.
            var mark = new System.Drawing.Point(rect.Right - 8, rect.Y + 8);
            PanelHost.Raise(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, mark.X, mark.Y, 0));
            PanelHost.Raise(grid, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, mark.X, mark.Y, 0));
            Assert.Equal(1, view.Study.Selection.Count);
            FrameDescriptor selected = view.Study.Selection.List[0];
            Assert.Equal(SliceType.Coronal, selected.View);
            // At a step of three frames, cell 1 is coronal frame 4.
            Assert.Equal(4, selected.FrameNumber);

            // a click elsewhere in the cell marks it
            PanelHost.Raise(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, rect.X + rect.Width / 2, rect.Y + rect.Height / 2, 0));
            PanelHost.Raise(grid, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, rect.X + rect.Width / 2, rect.Y + rect.Height / 2, 0));
            // The same cell clicked away from its mark becomes the marked picture.
            Assert.Equal(4, grid.MarkedPicture);
        }

        [Fact]
        public void AtA03MmVoxelThePictureItsRulerAndAClickMeetOnTheSameVoxel()
        {
            // A single bright voxel at (100, 40), at the top of the window, on a zero background.
            StudyView view = Open(TestStudy.WriteVolume(Path.Combine(_dir, "fine.dcm"), 120, 60, 4, 0.3f, 0.3f, 0.3f,
                (x, y, z) => (ushort)(x == 100 && y == 40 ? 6000 : 0), StudyParameter.CompressionMethod, "None",
                StudyParameter.MaxValue, 6000, StudyParameter.MinValue, 0));
            PictureView axial = Field<MPRView>(view, "mprView").AxialView;
            axial.RestoreToFit();   // a voxel some pixels wide
            var painted = new System.Drawing.Bitmap(axial.Width, axial.Height);
            var ruler = new System.Drawing.Bitmap(axial.Width, axial.Height);
            // The picture and the vertical ruler are painted into separate bitmaps with the pane's
            // draw rectangle, pan and zoom.
            foreach (var layer in new[] { Tuple.Create((Layer)axial.Picture, painted), Tuple.Create(Field<Layer>(axial, "_verticalRuler"), ruler) })
                using (var g = System.Drawing.Graphics.FromImage(layer.Item2))
                    layer.Item1.Paint(g, Field<System.Drawing.Rectangle>(axial, "_drawRec"), axial.ViewStateDesc.Pan, axial.ViewStateDesc.Zoom);
            System.Drawing.Point at = Client(axial, 100, 40);
            // One pixel in from the voxel's corner, so the sample falls inside its square rather
            // than on an edge.
            at.Offset(1, 1);
            Assert.True(painted.GetPixel(at.X, at.Y).R > 200, "voxel (100, 40) is not painted where the pane puts it");
            int end = ruler.Height - 1;   // the mm ruler ends at the picture's bottom edge
            while (end > 0 && !Enumerable.Range(0, ruler.Width).Any(x => ruler.GetPixel(x, end).A > 0)) end--;
            // The picture has 60 rows, so its bottom edge is the client Y of row 60.
            Assert.InRange(end, Client(axial, 0, 60).Y - 1, Client(axial, 0, 60).Y + 1);

            var added = new System.Collections.Generic.List<Region>();
            view.RegionAdded += r => added.Add(r);
            view.CurrentTool = Tool.Distance;
            Mouse(axial, MouseButtons.Left, at, Client(axial, 110, 41));
            // The distance's first point maps back to the voxel that was clicked.
            Assert.Equal(new System.Drawing.Point(100, 40), ((Region2D)Assert.Single(added)).Points[0]);
        }

        [Fact]
        public void EachShapeToolDrawsItsOwnRegion()
        {
            StudyView view = Open();
            PictureView axial = Field<MPRView>(view, "mprView").AxialView;
            var added = new System.Collections.Generic.List<string>();
            view.RegionAdded += r => added.Add(r.GetType().Name);
            // Each tuple gives a tool and a start pixel; the shapes sit on separate rows so none
            // lands on another.
            var drawn = new[] { Tuple.Create(Tool.Rectangle, 22, 1), Tuple.Create(Tool.Elipse, 22, 7), Tuple.Create(Tool.Angle, 22, 13),
                                Tuple.Create(Tool.Label, 22, 19), Tuple.Create(Tool.Text, 2, 20) };
            foreach (var d in drawn)
            {
                view.CurrentTool = d.Item1;
                Mouse(axial, MouseButtons.Left, Client(axial, d.Item2, d.Item3), Client(axial, d.Item2 + 8, d.Item3 + 4));
                // An angle needs a second drag, from the end of the first leg.
                if (d.Item1 == Tool.Angle) Mouse(axial, MouseButtons.Left, Client(axial, d.Item2 + 8, d.Item3 + 4), Client(axial, d.Item2 + 14, d.Item3));
            }
            // One region per tool, of the type each tool draws, in the order drawn.
            Assert.Equal(new[] { "RectangleRegion", "Ellipse", "Angle", "Label", "Text" }, added);
            Assert.Equal(5, view.Study.Regions.List.Count);
        }

        // a rod along z through frames 3..16, brightest on its axis (10, 22) and brighter each frame
        internal static ushort Rod(int x, int y, int z)
        {
            // The squared distance from the axis; r <= 9 keeps a radius of 3 pixels.
            int r = (x - 10) * (x - 10) + (y - 22) * (y - 22);
            // On the axis at z = 10 the value is 3000 + 100 = 3100; one pixel off, with r = 1, it
            // is 3050. Outside the rod the value is 1000 plus (x * y) % 7.
            return (ushort)(z >= 3 && z < 17 && r <= 9 ? 3000 + 10 * z - 50 * r : 1000 + x * y % 7);
        }

        [Fact]
        public void RectangleAndEllipseMeasureThePixelsOfTheirOwnFrame()
        {
            StudyView view = Open(Rod);
            // an ellipse on a cell of the axial grid, then a rectangle on the MPR pane at another frame
            view.CurrentView = ViewType.Axial;
            Application.DoEvents();
            ORView grid = Field<ORView>(view, "axialView");
            var cells = Field<System.Collections.Generic.List<ORPicture>>(grid, "_cells");
            // Draws the ellipse straight on the cell's region layer, without the mouse.
            Tests.Model.RegionsTests.Draw(cells[3].RegLayer, Tool.Elipse, false, new System.Drawing.Point(6, 18), new System.Drawing.Point(15, 27));
            grid.Refresh();
            view.CurrentView = ViewType.MPR;
            PictureView axial = Field<MPRView>(view, "mprView").AxialView;
            // The rectangle goes on frame 10, so the two regions measure different frames.
            axial.FrameNumber = 10;
            view.CurrentTool = Tool.Rectangle;
            Mouse(axial, MouseButtons.Left, Client(axial, 6, 18), Client(axial, 15, 27));
            axial.Refresh();

            Assert.Equal(2, view.Study.Regions.List.Count);
            foreach (Quavinia._3DCT.Viewing.Entity.Regions.ShapeRegion shape in view.Study.Regions.List)
            {
                // Each row of the result is an (x, y) pixel inside the shape.
                float[,] under = shape.PointsWithinRegion();
                ushort[,] frame = view.Study.Frame(shape.FrameDesc.FrameNumber, SliceType.Axial, false);
                double sum = 0;
                // The stored value less 1000 is the HU value the average is taken in.
                for (int i = 0; i < under.GetLength(0); i++) sum += frame[(int)under[i, 0], (int)under[i, 1]] - 1000;
                Assert.Equal(sum / under.GetLength(0), shape.RegionAverageValue, 6);
            }
        }

        [Fact]
        public void AnHUProfileMarkerOnTheRodGraphsTheRowOfItsFrame()
        {
            StudyView view = Open(Rod);
            PictureView axial = Field<MPRView>(view, "mprView").AxialView;
            axial.FrameNumber = 10;
            // The toolbar button whose Tag is Tool.HUProfile selects the profile tool.
            Field<Control>(_form, "toolBar").Controls.OfType<Quavinia.Common.Controls.CustomControls.ToggleButton>()
                .Single(b => (Tool)b.Tag == Tool.HUProfile).PerformClick();
            System.Drawing.Point rod = Client(axial, 10, 22);
            // A click without a drag, on the rod's axis.
            Mouse(axial, MouseButtons.Left, rod, rod);
            Assert.IsType<Quavinia._3DCT.Viewing.Entity.Regions.HUProfile>(Assert.Single(view.Study.Regions.List));

            PanelHost.Raise(axial, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, rod.X, rod.Y, 0));
            PanelHost.Raise(axial, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, rod.X, rod.Y, 0));
            // The region menu's graph item opens the profile form, whose values are read before it
            // is closed.
            ClickMenuItem(axial, RegionManagingItem.HUProfileGraph);
            var graph = Application.OpenForms.OfType<Quavinia._3DCT.Viewing.UI.Forms.HUProfileGraphForm>().Single();
            int[] values = Field<int[]>(graph, "_values");
            graph.Close();
            // One value per column of the marker's row, NX of them.
            Assert.Equal(NX, values.Length);
            // The peak lies on column 10, the rod's axis.
            Assert.Equal(10, Array.IndexOf(values, values.Max()));
            Assert.Equal(view.Study.Frame(10, SliceType.Axial, false)[10, 22] - 1000, values.Max());
        }
    }
}
