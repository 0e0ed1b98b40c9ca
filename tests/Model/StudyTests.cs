/*
 * Opens studies written to a per-test temporary folder and checks what the viewer's Study serves
 * from them. A reconstructed volume, whose voxel values come from a formula, is read back as axial
 * frames and as panoramic and cross-section images cut along a straight curve. A raw study,
 * written frame by frame through the raw writer, has its bad-frame marks read and toggled. A
 * remote raw study, given its parameters as name-value pairs, does not keep a bad-frame mark.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using DICOMLib;
using Quavinia._3DCT.Viewing.Entity.PanoramicManagement;
using Quavinia._3DCT.Viewing.Entity.Regions;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.CustomData;
using Quavinia.Common.Logic.Entity.Viewing;
using Xunit;
using Study = Quavinia._3DCT.Viewing.Entity.Study;

namespace Tests.Model
{
    /// <summary>
    /// The viewer's study over files written by 007: a reconstructed volume and raw projections.
    /// </summary>
    public class StudyTests : IDisposable
    {
        /// <summary>
        /// Volume size in voxels along x, y and z.
        /// </summary>
        private const int NX = 60, NY = 40, NZ = 20;
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "model-study-" + Guid.NewGuid().ToString("N"));

        public StudyTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // An IOException during cleanup is ignored so that it cannot fail the test.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Adds 1000 per slice, 10 per x step and 1 per y step; for example (12, 34, 6) gives 6000
        /// + 120 + 34 = 6154.
        /// </summary>
        private static ushort Voxel(int x, int y, int z) { return (ushort)(1000 * z + 10 * x + y); }

        private string WriteVolume()
        {
            // The first two spacings, 0.5 and 0.25, come back as the study's pixel size.
            return TestStudy.WriteVolume(Path.Combine(_dir, "volume.dcm"), NX, NY, NZ, 0.5f, 0.25f, 0.5f, Voxel,
                StudyParameter.CompressionMethod, "None");
        }

        [Fact]
        public void VolumeServesFramesAndPanoramicAndCrossSectionImages()
        {
            Study study = new Study();
            Assert.Equal(OpenStudyResult.FileNotExists, study.OpenStudy(Path.Combine(_dir, "missing.dcm")));
            Assert.Equal(OpenStudyResult.Success, study.OpenStudy(WriteVolume()));
            Assert.True(study.IsReconstructed);
            Assert.Equal(new SizeF(0.5f, 0.25f), study.PixelSize);

            // frames are counted from 1: axial frame 7 is slice 6
            ushort[,] axial = study.Frame(7, SliceType.Axial, false);
            // Voxel(12, 34, 6) = 6154.
            Assert.Equal(Voxel(12, 34, 6), axial[12, 34]);

            // a straight curve along y = 20 from x = 10 to 50: the panoramic image runs along it,
            // one column a curve point, one row an axial frame
            Panoramic pan = (Panoramic)study.Regions.CreateRegionByTool(Tool.Panoramic, new PointF(10, 20), new FrameDescriptor { View = SliceType.Axial }, study.PixelSize);
            // Replaces the point the tool started from with a straight two-point curve.
            pan.Points = new[] { new Point(10, 20), new Point(50, 20) };
            study.Regions.Add(pan);
            pan.FinalizePanoramicRegion();
            float[,] curve;
            Assert.True(pan.GetRegionInterpolatedPoints(out curve));
            Func<SliceType, int, PanoramicDisplayData> request = (view, frame) => new PanoramicDisplayData
            {
                Desc = new FrameDescriptor { View = view, FrameNumber = frame, RegionID = pan.RegionID },
                SliceThicknessStep = 1,
                AxialFrameNumber = 10,
                IsOriginalRotationMatrix = true
            };
            ushort[,] panoramic = study.GetPanoramicFrame(request(SliceType.Panoramic, 0));
            Assert.Equal(curve.GetLength(0), panoramic.GetLength(0));
            // NZ = 20 rows, one for each slice.
            Assert.Equal(NZ, panoramic.GetLength(1));
            int i = curve.GetLength(0) / 2;
            // The middle sample lies near x = 30, giving 5000 + 300 + 20 = 5320. The ±10 range
            // allows one pixel of error along x, where each step changes the value by 10.
            int expected = Voxel((int)Math.Round(curve[i, 0]), 20, 5);
            Assert.InRange(panoramic[i, 5], expected - 10, expected + 10);

            ushort[,] cross = study.GetCrossSectionFrame(request(SliceType.CrossSection, 40));
            Assert.NotNull(cross);
            // Each call returns a freshly built array.
            Assert.NotSame(cross, study.GetCrossSectionFrame(request(SliceType.CrossSection, 40)));
            study.CloseStudy();
        }

        [Fact]
        public void RawFramesAreMarkedBad()
        {
            string path = Path.Combine(_dir, "raw.dcm");
            var writer = new QuaviniaStudyManagerRaw { FileName = path };
            writer.SetParameter(StudyParameter.CompressionMethod, "None");
            writer.SetParameter(StudyParameter.NumberOfFrames, 3);
            writer.SetParameter(StudyParameter.FrameSizeX, 6);
            writer.SetParameter(StudyParameter.FrameSizeY, 4);
            writer.SetParameter(StudyParameter.PixelSizeX, 0.125);
            writer.SetParameter(StudyParameter.PixelSizeY, 0.25);
            // One flag per frame: frame 2, counted from 1, starts bad.
            writer.SetParameter(StudyParameter.BadFrames, new byte[] { 0, 1, 0 });
            Assert.True(writer.WriteHeader());
            for (int n = 1; n <= 3; n++)
                Assert.True(writer.WriteFrame(new ushort[6, 4]));
            Assert.True(writer.CloseStudy());

            Study study = new Study();
            Assert.Equal(OpenStudyResult.Success, study.OpenStudy(path));
            Assert.False(study.IsReconstructed);
            Assert.Equal(3, study.NumFrames);
            Assert.Equal(new SizeF(0.125f, 0.25f), study.PixelSize);
            Assert.True(study.IsBadFrame(2));
            Assert.False(study.IsBadFrame(3));
            // SetBadFrame toggles the mark, so two calls return frame 3 to where it started.
            study.SetBadFrame(new FrameDescriptor { FrameNumber = 3 });
            Assert.True(study.IsBadFrame(3));
            study.SetBadFrame(new FrameDescriptor { FrameNumber = 3 });
            Assert.False(study.IsBadFrame(3));
            // unchanged marks close without asking
            study.CloseStudy();

            // a remote raw study holds no bad-frame data: a frame clicked bad stays unmarked
            Study remote = new Study { IsRemote = true };
            // Parameters arrive as name-value pairs instead of from a file header.
            remote.SetRemoteStudyParameters(new List<NameValue> { new NameValue("StudyType", StudyType.Raw), new NameValue("NumberOfFrames", 3) });
            remote.SetBadFrame(new FrameDescriptor { FrameNumber = 2 });
            Assert.False(remote.IsBadFrame(2));
        }
    }
}
