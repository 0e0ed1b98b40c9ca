/*
 * Drives the viewer's main form through xUnit tests of the 3-D view, the Selected page and the
 * saved viewing state. Each test opens the study through Open, which writes the volume into a
 * per-instance temp directory on first use and records every form it creates so Dispose can close
 * them and remove the directory. Private members of the viewer are reached by name through
 * ViewerTests.Field, and protected event methods are fired through PanelHost.Raise in place of
 * real input. After each step that posts work to the message loop, Pump drains it so the following
 * assertions see the result. A viewer's ROIXml is fed into a second Open to check that state
 * carries over to a fresh form.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System;
using DICOMLib;
using Quavinia.Common.Declarations;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Viewing;
using Quavinia.MelsaTia.StudyViewer.Start;
using Quavinia._3DCT.Viewing.Declarations;
using Quavinia._3DCT.Viewing.Entity.ORView;
using Quavinia._3DCT.Viewing.Entity.Regions;
using Quavinia._3DCT.Viewing.Entity._3D;
using Quavinia._3DCT.Viewing.UI.Views;
using Tests.Panels;
using Tests.Views;
using Xunit;

namespace Tests.State
{
    /// <summary>
    /// The 3-D view, the Selected page and the viewing state, in the viewer program's main form on a
    /// volume written by 007 (under Xvfb).
    /// </summary>
    public class StateTests : IDisposable
    {
        /// <summary>
        /// A new directory per test instance, named with a GUID, so separate instances do not share
        /// the written volume file.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "state-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every form opened by Open, kept so Dispose can close them all, including the second
        /// viewer in the round-trip tests.
        /// </summary>
        private readonly List<Form> _forms = new List<Form>();

        public StateTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Forms are disposed before the directory is deleted, so nothing they still hold open
            // stands in the way of the delete.
            foreach (Form f in _forms) f.Dispose();
            // An IOException from the delete is swallowed, so a leftover directory does not turn a
            // passing test into a failure.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Runs at most 100 rounds of DoEvents with a 5 ms sleep, roughly half a second. With no
        /// predicate it always runs all 100 rounds. With one it stops as soon as the predicate is
        /// true, checked before each round, and it never fails on timeout; the caller's next
        /// assertion reports that instead.
        /// </summary>
        private static void Pump(Func<bool> until = null)
        {
            for (int i = 0; i < 100 && (until == null || !until()); i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            }
        }

        /// <summary>Opens the study in a fresh main form, with a saved viewing state when given.</summary>
        private StudyView Open(string roiXml = null, bool display3D = false)
        {
            var form = new ViewerForm();
            _forms.Add(form);
            // Display3D and the saved state are set before the form is shown and the study opened,
            // so they are in place when the study loads.
            form.StudyView.Display3D = display3D;
            if (roiXml != null) form.StudyView.ROIXml = roiXml;
            form.Show();
            Pump();
            string file = Path.Combine(_dir, "volume.dcm");
            // The volume is written only on the first Open of a test; a second viewer in the same
            // test reuses that file.
            if (!File.Exists(file)) ViewerTests.WriteVolume(_dir);
            Assert.Equal(OpenStudyResult.Success, form.OpenStudy(file));
            Pump();
            return form.StudyView;
        }

        private static State3D EngineState(StudyView view)
        {
            _3DPic pic = ViewerTests.Field<_3DPic>(ViewerTests.Field<_3DView>(view, "view3D"), "pic3D");
            State3D state = new State3D();
            // The native call returns 1 on success, which is asserted. Each call fetches the
            // engine's state afresh, so a call made after a change sees that change.
            Assert.Equal(1, Declarations3D.glvWndGetState(ViewerTests.Field<IntPtr>(pic, "_3DWindowHandle"), 65535, ref state));
            return state;
        }

        /// <summary>Clicks the 3-D button of the main form's view bar and waits for the volume.</summary>
        private static void Choose3D(StudyView view)
        {
            // Single throws unless exactly one view bar is on the form and exactly one toggle
            // button is tagged with the 3-D view type.
            var bar = view.FindForm().Controls.OfType<Quavinia._3DCT.Viewing.UI.Panels.ViewBar>().Single();
            bar.Controls.OfType<Quavinia.Common.Controls.CustomControls.ToggleButton>()
                .Single(b => (ViewType)b.Tag == ViewType._3D).PerformClick();
            // Waits only until the view reports 3-D as displayed, within Pump's round limit.
            Pump(() => view.IsDisplayed3D);
        }

        [Fact]
        public void ThreeDViewRunsOnTheEngineStandIn()
        {
            StudyView view = Open(display3D: true);
            Preset3D shown = null;
            // Subscribed before the 3-D view is chosen, so the preset applied on first display is
            // captured in shown.
            view.Preset3DChanged += p => shown = p;
            Choose3D(view);
            Assert.True(view.IsDisplayed3D);
            Assert.Equal(ViewType._3D, view.CurrentView);
            // If no preset event fired, shown is still null and this line throws instead of
            // failing an equality check.
            Assert.Equal("Bone", shown.Name);   // the program's first preset
            // the engine's progress messages went through the progress panel, which then gave way
            var progress = ViewerTests.Field<Quavinia._3DCT.Viewing.UI.Panels.Progress3D>(ViewerTests.Field<_3DView>(view, "view3D"), "progCtl");
            // Finished progress reads 100 and the panel is hidden again.
            Assert.Equal(100, ViewerTests.Field<ProgressBar>(progress, "progress").Value);
            Assert.False(progress.Visible);

            // a navigation button turns the volume to the face it names
            var navigation = ViewerTests.Field<Control>(ViewerTests.Field<_3DPic>(ViewerTests.Field<_3DView>(view, "view3D"), "pic3D"), "ctrlNavigation");
            // The button's protected OnClick is raised by name, so the click handler runs without
            // a mouse.
            PanelHost.Raise(ViewerTests.Field<Button>(navigation, "btnA"), "OnClick", EventArgs.Empty);
            // The expected face is the position of 'A' in that string, which is 5.
            Assert.Equal("SILRAP".IndexOf('A'), EngineState(view).ViewFace);

            // a preset chosen in the palette combo reaches the engine with its window/level
            var palettes = ViewerTests.Field<Quavinia.Common.Controls.CustomControls.ComboBox>(ViewerTests.Field<_3DView>(view, "view3D"), "cbPalettes");
            // The combo lists the presets by their display text, in the order of its data source.
            Assert.Equal(new[] { "Bone", "Skin" }, palettes.Items.Cast<object>().Select(palettes.GetItemText));
            palettes.SelectedIndex = 1;
            Pump();
            // The preset is read back from the combo's data source list, and Assert.Same checks
            // the event handed over that very instance.
            Preset3D skin = ((List<Preset3D>)palettes.DataSource)[1];
            Assert.Same(skin, shown);
            Assert.Equal(skin.Window, EngineState(view).HUWindow);
            Assert.Equal(skin.Level, EngineState(view).HULevel);

            // Setting window and level directly overrides the values the Skin preset gave the
            // engine.
            view.Set3DWindowLevel(700, 250);
            Assert.Equal(700, EngineState(view).HUWindow);
            Assert.Equal(250, EngineState(view).HULevel);

            // the MPR axial frame moves the 3-D axial hairline
            MPRView mpr = ViewerTests.Field<MPRView>(view, "mprView");
            mpr.AxialView.FrameNumber = 6;
            Pump();
            // The engine keeps the axial hairline as a fraction of the volume's depth; frame 6 is
            // compared as 6 over the slice count, to 3 decimal places.
            Assert.Equal(6f / ViewerTests.NZ, EngineState(view).SliceA, 3);

            // a tilt of the MPR turns the 3-D volume
            object rotation = ViewerTests.Field<object>(mpr.AxialView, "_rotation");
            bool valid = true;
            // The rotation layer's delegates are invoked directly, as a drag would: first
            // BeforeAngleChanged with 10 and a validity flag passed by ref, then
            // AfterAngleChanged.
            ViewerTests.Field<Quavinia._3DCT.Viewing.UI.Layers.AngleDelegate>(rotation, "BeforeAngleChanged")(10, ref valid);
            ViewerTests.Field<BaseDelegate>(rotation, "AfterAngleChanged")();
            Pump();
            // The tilt reaches the engine in radians: 10 degrees is π/18, about 0.1745, compared
            // to 4 decimals.
            Assert.Equal(Math.PI / 18, EngineState(view).TiltZ, 4);

            // a click on the selection mark of the engine's window puts a snapshot in the selection
            _3DPic pic = ViewerTests.Field<_3DPic>(ViewerTests.Field<_3DView>(view, "view3D"), "pic3D");
            // The engine's native window handle is mapped back to its managed control; a handle
            // without one would make the next lines throw.
            Control engine = Control.FromHandle(ViewerTests.Field<IntPtr>(pic, "_3DWindowHandle"));
            // A point 5 pixels in from the bottom-right corner. The mouse is moved there first so
            // the mark is under the pointer when the button goes down.
            var corner = new MouseEventArgs(MouseButtons.None, 0, engine.Width - 5, engine.Height - 5, 0);
            PanelHost.Raise(engine, "OnMouseMove", corner);
            Pump();
            PanelHost.Raise(engine, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, corner.X, corner.Y, 0));
            // The snapshot arrives through the message loop, so pumping continues until the
            // selection holds something.
            Pump(() => view.Study.Selection.Count > 0);
            FrameDescriptor snap = Assert.Single(view.Study.Selection.List);
            Assert.Equal(SliceType._3D, snap.View);
            Bitmap bitmap = view.Study.Selection.Get3DPicture(snap.RegionID);
            Assert.Equal(new Size(300, 300), bitmap.Size);   // the snapshot window's size
            view.CurrentView = ViewType.Selected;
            Pump();
            // The Selected page's grid must hold exactly one cell, and that cell must be the 3-D
            // snapshot.
            ORPicture cell = Assert.Single(ViewerTests.Field<System.Collections.IList>(ViewerTests.Field<ORView>(view, "selectedView"), "_cells").Cast<ORPicture>());
            Assert.True(cell.Picture.Is3D);
            Assert.Equal(new Size(300, 300), cell.Picture.Bitmap.Size);
            // the right way up, as the engine's window: its state text in the top rows, none in the bottom rows
            Predicate<int> text = y => Enumerable.Range(2, 296).Any(x => cell.Picture.Bitmap.GetPixel(x, y).R > 200);
            // Rows 2 to 21 must have text and rows 278 to 297 must not, so a picture stored upside
            // down fails here.
            Assert.Contains(Enumerable.Range(2, 20), text);
            Assert.DoesNotContain(Enumerable.Range(278, 20), text);

            // the saved 3-D state and palette come back in a fresh viewer's engine
            StudyView again = Open(view.ROIXml, display3D: true);
            again.Preset3DChanged += p => shown = p;
            shown = null;
            Choose3D(again);
            Assert.Equal(skin.Name, shown.Name);
            Assert.Equal(700, EngineState(again).HUWindow);
            Assert.Equal(6f / ViewerTests.NZ, EngineState(again).SliceA, 3);
            // The snapshot is looked up under the first viewer's region ID, so it comes back in
            // the saved state with the same ID.
            Assert.Equal(new Size(300, 300), again.Study.Selection.Get3DPicture(snap.RegionID).Size);
        }
    
        private static void Click(Control control, Point at)
        {
            // A full click is a press and a release at the same point, both raised through the
            // protected handlers.
            PanelHost.Raise(control, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0));
            PanelHost.Raise(control, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0));
            Pump();
        }

        /// <summary>Clicks the selection mark of a picture view (its overlay's bottom-right box).</summary>
        private static void ClickMark(PictureView view)
        {
            Rectangle r = ViewerTests.Field<Rectangle>(view, "_drawRec");
            // The point 13 pixels in from the right and bottom edges of the picture's draw
            // rectangle.
            Click(view, new Point(r.Right - 13, r.Bottom - 13));
        }

        /// <summary>Clicks the selection mark of a grid's cell.</summary>
        private static void ClickMark(ORView grid, int cell)
        {
            // Instance and Static together let both private methods be found by name; without
            // NonPublic they would not be. Public methods are not matched.
            BindingFlags any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;
            object rect = typeof(ORView).GetMethod("CellRect", any).Invoke(grid, new object[] { cell });
            // MarkRect is static, so it is invoked with a null target and given the cell rectangle
            // returned by CellRect.
            Rectangle mark = (Rectangle)typeof(ORView).GetMethod("MarkRect", any).Invoke(null, new[] { rect });
            // The click lands in the middle of the mark: a mark at (100, 200) of size 20 by 10 is
            // clicked at (110, 205).
            Click(grid, new Point(mark.X + mark.Width / 2, mark.Y + mark.Height / 2));
        }

        [Fact]
        public void PicturesSelectedInTheViewsShowOnTheSelectedPage()
        {
            StudyView view = Open();
            MPRView mpr = ViewerTests.Field<MPRView>(view, "mprView");
            // Axial frame 3 is shown before its mark is clicked, so that frame is the one
            // selected.
            mpr.AxialView.FrameNumber = 3;
            ClickMark(mpr.AxialView);

            view.CurrentView = ViewType.Coronal;
            Pump();
            ClickMark(ViewerTests.Field<ORView>(view, "coronalView"), 1);

            // A panoramic region is built by hand along a straight line from (5, 16) to (35, 16)
            // on the axial plane and added to the study before it is finalized.
            var pan = (Panoramic)view.Study.Regions.CreateRegionByTool(Tool.Panoramic, new PointF(5, 16),
                new FrameDescriptor { View = SliceType.Axial }, view.Study.PixelSize);
            pan.Points = new[] { new Point(5, 16), new Point(35, 16) };
            view.Study.Regions.Add(pan);
            pan.FinalizePanoramicRegion();
            // Going to the region switches the viewer to the panoramic view, which the next
            // assertion checks.
            view.GoToRegion(pan);
            Pump();
            Assert.Equal(ViewType.Panoramic, view.CurrentView);
            ClickMark(ViewerTests.Field<PictureView>(ViewerTests.Field<PanoramicView>(view, "panoramicView"), "otpView"));

            view.CurrentView = ViewType.Selected;
            Pump();
            ORView selected = ViewerTests.Field<ORView>(view, "selectedView");
            // Lists the Selected grid's cells as View:FrameNumber joined by commas, in the grid's
            // order.
            Func<string> shown = () => string.Join(",", ViewerTests.Field<System.Collections.IList>(selected, "_cells")
                .Cast<ORPicture>().Select(c => c.FrameDesc.View + ":" + c.FrameDesc.FrameNumber));
            Assert.Equal(3, selected.NumAllPictures);
            // The three selections from the three views appear in the order they were made.
            Assert.Equal("Axial:3,Coronal:2,Panoramic:1", shown());

            view.RemoveSelected(new List<int> { 2 });
            Pump();
            Assert.Equal("Axial:3,Panoramic:1", shown());
            view.RemoveAllSelected();
            Pump();
            Assert.Equal(0, selected.NumAllPictures);
            // With no cells the join gives the empty string.
            Assert.Equal("", shown());
        }
    
        [Fact]
        public void SelectedCoronalAndSagittalPicturesAreMarkedAtTheirHairlinesAndGoneTo()
        {
            StudyView view = Open();   // 40 x 30 x 20
            MPRView mpr = ViewerTests.Field<MPRView>(view, "mprView");
            // coronal frame 7 (one x; MPRView's sagittalView) and sagittal frame 9 (one y; its coronalView), selected
            mpr.SagittalView.FrameNumber = 7;
            mpr.CoronalView.FrameNumber = 9;
            view.Study.SwitchSelection(new FrameDescriptor { View = SliceType.Coronal, FrameNumber = 7 });
            view.Study.SwitchSelection(new FrameDescriptor { View = SliceType.Sagittal, FrameNumber = 9 });
            Pump();
            // each pane marks them where its hairlines for those frames are (the coronal picture runs along y mirrored)
            Assert.Equal(new[] { mpr.AxialView.VerticalHairlinePosition }, mpr.AxialView.SelectionMarksLayer.HorizontalMarksList);
            Assert.Equal(new[] { mpr.AxialView.HorizontalHairlinePosition }, mpr.AxialView.SelectionMarksLayer.VerticalMarksList);
            Assert.Equal(new[] { mpr.CoronalView.VerticalHairlinePosition }, mpr.CoronalView.SelectionMarksLayer.HorizontalMarksList);
            Assert.Equal(new[] { mpr.SagittalView.VerticalHairlinePosition }, mpr.SagittalView.SelectionMarksLayer.HorizontalMarksList);

            // Both panes are moved away from the selected frames so the calls below must bring
            // them back.
            mpr.SagittalView.FrameNumber = 1;
            mpr.CoronalView.FrameNumber = 1;
            view.GoToSelectedPicture(1);
            view.GoToSelectedPicture(2);
            // Going to selected pictures 1 and 2 restores the sagittal pane to 7 and the coronal
            // pane to 9.
            Assert.Equal(new[] { 7, 9 }, new[] { mpr.SagittalView.FrameNumber, mpr.CoronalView.FrameNumber });
        }

        [Fact]
        public void ViewingStateComesBackInAFreshViewer()
        {
            StudyView view = Open();
            // a study with no saved state opens in MPR with the default window/level and nothing saved
            int window, level;
            // With no saved state the opening window and level are the MPR defaults.
            view.GetDefaultWindowLevel(ViewType.MPR, out window, out level);
            Assert.Equal(ViewType.MPR, view.CurrentView);
            Assert.Equal(window, view.Window);
            Assert.Equal(level, view.Level);
            Assert.Empty(view.Study.Regions.List);
            Assert.Equal(0, view.Study.Selection.Count);

            MPRView mpr = ViewerTests.Field<MPRView>(view, "mprView");
            mpr.AxialView.FrameNumber = 5;
            mpr.CoronalView.Zoom = 2;
            view.SetWindowLevel(1500, 700);
            var distance = view.Study.Regions.CreateRegionByTool(Tool.Distance, new PointF(4, 4),
                new FrameDescriptor { View = SliceType.Axial, FrameNumber = 5 }, view.Study.PixelSize);
            view.Study.Regions.Add(distance);
            view.Study.SwitchSelection(new FrameDescriptor { View = SliceType.Axial, FrameNumber = 5 });
            view.CurrentView = ViewType.Sagittal;
            view.Columns = 3;
            Pump();
            // The whole viewing state as XML: view, columns, frames, zoom, window/level, regions
            // and selection.
            string saved = view.ROIXml;

            StudyView again = Open(saved);
            Assert.Equal(ViewType.Sagittal, again.CurrentView);
            Assert.Equal(3, again.Columns);
            MPRView mpr2 = ViewerTests.Field<MPRView>(again, "mprView");
            Assert.Equal(5, mpr2.AxialView.FrameNumber);
            Assert.Equal(2, mpr2.CoronalView.Zoom);
            Assert.Equal(1500, mpr2.AxialView.Window);
            Assert.Equal(700, mpr2.AxialView.Level);
            Assert.Equal(distance.RegionID, Assert.Single(again.Study.Regions.List).RegionID);
            Assert.Equal(5, Assert.Single(again.Study.Selection.List).FrameNumber);
            // the rest of the state reads back the same (splitter ratios follow the form's layout)
            Func<string, string> noSplitters = x => System.Text.RegularExpressions.Regex.Replace(x, @"<(\w+Split)>[^<]*</\1>", "");
            Assert.Equal(noSplitters(saved), noSplitters(again.ROIXml));
        }
    }
}
