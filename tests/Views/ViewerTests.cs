using System;
using System.IO;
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
        internal const int NX = 40, NY = 30, NZ = 20;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "views-" + Guid.NewGuid().ToString("N"));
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

        internal static ushort Voxel(int x, int y, int z) { return (ushort)(1000 + 50 * z + 10 * z * z + 2 * x + y + x * y % 7); }

        internal static string WriteVolume(string dir)
        {
            string path = Path.Combine(dir, "volume.dcm");
            var writer = new QuaviniaStudyManager { FileName = path };
            writer.SetParameter(StudyParameter.CompressionMethod, "None");
            writer.SetParameter(StudyParameter.CubeSizeX, NX);
            writer.SetParameter(StudyParameter.CubeSizeY, NY);
            writer.SetParameter(StudyParameter.CubeSizeZ, NZ);
            writer.SetParameter(StudyParameter.VoxelSizeX, 0.4f);
            writer.SetParameter(StudyParameter.VoxelSizeY, 0.4f);
            writer.SetParameter(StudyParameter.VoxelSizeZ, 0.4f);
            writer.SetParameter(StudyParameter.MaxValue, 6000);
            writer.SetParameter(StudyParameter.MinValue, 0);
            Assert.True(writer.WriteHeader());
            for (int z = 0; z < NZ; z++)
            {
                var slice = new ushort[NX, NY];
                for (int x = 0; x < NX; x++)
                    for (int y = 0; y < NY; y++)
                        slice[x, y] = Voxel(x, y, z);
                Assert.True(writer.WriteFrame(slice));
            }
            Assert.True(writer.CloseStudy());
            return path;
        }

        internal static T Field<T>(object owner, string name)
        {
            for (Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) return (T)f.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        private StudyView Open()
        {
            _form = new ViewerForm();
            _form.Show();
            Application.DoEvents();
            Assert.Equal(OpenStudyResult.Success, _form.OpenStudy(WriteVolume(_dir)));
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
            // the axial pane shows its frame (the volume's z) with the slice's [x, y] layout
            int z = mpr.AxialView.FrameNumber;
            Assert.Equal(Voxel(7, 5, z), axial.Data[7, 5]);

            // the axial pane's horizontal hairline dropped at 4 moves the coronal pane to frame 4
            var moved = Field<Quavinia.Common.Declarations.ControlIntDelegate>(mpr.AxialView, "HorizontalHairlinesMoved");
            moved(mpr.AxialView, 4);
            Application.DoEvents();
            Assert.Equal(4, mpr.CoronalView.FrameNumber);
            Assert.NotSame(coronal, mpr.CoronalView.Picture);
        }

        [Fact]
        public void SlabThicknessAndMipChangeTheMprPixels()
        {
            StudyView view = Open();
            MPRView mpr = Field<MPRView>(view, "mprView");
            int z = mpr.AxialView.FrameNumber;
            ushort thin = mpr.AxialView.Picture.Data[7, 5];

            // the axial pane's thickness combo: 5 voxels averaged about the frame
            var combo = Field<Quavinia.Common.Controls.CustomControls.ComboBox>(mpr.AxialView, "cbSliceThickness");
            int index = -1;
            for (int i = 0; i < combo.Items.Count; i++)
                if (Math.Abs((float)((Quavinia.Common.CustomData.NameValue)((Telerik.WinControls.UI.RadComboBoxItem)combo.Items[i]).Value).Value - 2.0f) < 0.01f) index = i;
            Assert.True(index >= 0, "no 2 mm entry");
            combo.SelectedIndex = index;
            Application.DoEvents();
            ushort slab = mpr.AxialView.Picture.Data[7, 5];
            Assert.NotEqual(thin, slab);

            view.Mip = true;
            Application.DoEvents();
            Assert.Equal(Voxel(7, 5, z + 2), mpr.AxialView.Picture.Data[7, 5]);
        }

        [Fact]
        public void AFileThatIsNoStudyIsRefused()
        {
            string path = Path.Combine(_dir, "notes.txt");
            File.WriteAllText(path, "not a study");
            _form = new ViewerForm();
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
            view.Pitch = 1.2f;   // three voxels
            Application.DoEvents();
            Assert.Equal(3, grid.PictureStep);
            var cells = Field<System.Collections.Generic.List<ORPicture>>(grid, "_cells");
            Assert.Equal(new[] { 1, 4, 7, 10 }, grid.DisplayedPictures.GetRange(0, 4).ToArray());
            ushort[,] expected = view.Study.Frame(4, SliceType.Coronal, false);
            Assert.Equal(expected[3, 2], cells[1].Picture.Data[3, 2]);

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
            int defaultWindow = view.Window, defaultLevel = view.Level;
            Assert.Equal(6000, defaultWindow);
            Assert.Equal(edit.Window2D, defaultWindow);
            double offset = mpr.AxialView.Picture.Offset;

            var part = Field<Control>(edit, "ctlEditWL2D");
            Control box = Field<Control>(part, "txtWindow");
            box.Text = "800";
            PanelHost.PressReturn(box);
            Application.DoEvents();
            Assert.Equal(800, view.Window);
            Assert.Equal(800, mpr.AxialView.ViewStateDesc.Window);
            Assert.NotEqual(offset, mpr.AxialView.Picture.Offset);

            // a drag with the window/level tool on the axial pane
            view.CurrentTool = Tool.WindowLevel;
            PanelHost.Raise(mpr.AxialView, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 100, 100, 0));
            PanelHost.Raise(mpr.AxialView, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 160, 140, 0));
            PanelHost.Raise(mpr.AxialView, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 160, 140, 0));
            Application.DoEvents();
            Assert.NotEqual(800, view.Window);
            Assert.Equal(view.Window, edit.Window2D);
            Assert.Equal(view.Level, edit.Level2D);

            Field<Button>(part, "btnDefault").PerformClick();
            Application.DoEvents();
            Assert.Equal(defaultWindow, view.Window);
            Assert.Equal(defaultLevel, view.Level);
        }
    }
}
