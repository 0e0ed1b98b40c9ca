using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DICOMLib;
using Quavinia._3DCT.Viewing.UI.Views;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Viewing;
using Quavinia.MelsaTia.StudyViewer.Start;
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

        internal static ushort Voxel(int x, int y, int z) { return (ushort)(1000 + 100 * z + 2 * x + y); }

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
    }
}
