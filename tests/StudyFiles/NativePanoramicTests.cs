/*
 * Writes a small uncompressed volume whose every voxel value encodes its own position, opens it
 * through StudyManager, and checks the images PanoramicFrame cuts along curves. The value 1000z +
 * 10x + y lets each expected pixel be computed straight from the curve point and slice it should
 * come from. Tests cover a single curve, a thick band between two offset curves combined by
 * maximum or by mean, a cut through a volume turned by a rotation matrix, and the status returned
 * for arguments it cannot use. The constructor opens the study and Dispose closes it before
 * deleting the file.
 */
using System;
using System.IO;
using DICOMLib;
using Xunit;

namespace Tests.StudyFiles
{
    /// <summary>Panoramic images and cross-sections cut along curves through a volume opened by its study manager.</summary>
    public class NativePanoramicTests : IDisposable
    {
        /// <summary>
        /// A 6 by 6 by 5 volume, written with a voxel size of 0.5 on each axis.
        /// </summary>
        private const int N = 6, NZ = 5;
        private readonly string _path = Path.Combine(Path.GetTempPath(), "panoramic-" + Guid.NewGuid().ToString("N") + ".dcm");
        private readonly StudyManager _study;

        // Slices are [x, y] with y the inner index; a curve point is (x, y), as on the axial picture.
        private static ushort Voxel(double x, double y, int z) { return (ushort)Math.Round(1000 * z + 10 * x + y); }

        public NativePanoramicTests()
        {
            TestStudy.WriteVolume(_path, N, N, NZ, 0.5f, 0.5f, 0.5f, (x, y, z) => Voxel(x, y, z),
                StudyParameter.CompressionMethod, "None");
            _study = StudyManager.GetStudyManager(_path);
            Assert.Equal(OpenStudyResult.Success, _study.OpenStudy());
        }

        public void Dispose()
        {
            _study.CloseStudy();
            File.Delete(_path);
        }

        /// <summary>
        /// Four (x, y) points with fractional y values, so the cut must sample between voxels.
        /// </summary>
        private static readonly float[,] Curve = { { 1, 0 }, { 2, 1.5f }, { 3, 3 }, { 4, 5 } };

        private static float[,] Shift(float[,] points, float dx)
        {
            // A clone, so the shared Curve is never changed; dx is added to the y column only.
            var shifted = (float[,])points.Clone();
            for (int i = 0; i < points.GetLength(0); i++)
                shifted[i, 1] += dx;
            return shifted;
        }

        [Fact]
        public void PanoramicImageHoldsTheVoxelsUnderTheCurveFromTheTopMargin()
        {
            LoadFrameStatus status;
            // With a top margin of 1 and a height of 3, the result has one row per curve point and
            // one column per slice from 1 to 3.
            ushort[,] image = _study.PanoramicFrame(Curve, null, null, 0, 1, 3, null, true, false, out status);
            Assert.Equal(LoadFrameStatus.OK, status);
            Assert.Equal(new[] { 4, 3 }, new[] { image.GetLength(0), image.GetLength(1) });
            for (int i = 0; i < 4; i++)
                for (int h = 0; h < 3; h++)
                    Assert.Equal(Voxel(Curve[i, 0], Curve[i, 1], 1 + h), image[i, h]);

            // arguments it can't cut from give their status and no image
            Assert.Null(_study.PanoramicFrame(null, null, null, 0, 1, 3, null, true, false, out status));
            Assert.Equal(LoadFrameStatus.PanoramicPointsNull, status);
            // A negative height is refused, as is a negative top margin in the call after next.
            Assert.Null(_study.PanoramicFrame(Curve, null, null, 0, 1, -1, null, true, false, out status));
            Assert.Equal(LoadFrameStatus.InvalidPictureHeight, status);
            double[] identity = { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
            Assert.Null(_study.PanoramicFrame(Curve, Shift(Curve, -1f), Shift(Curve, 1f), 1.5f, -1, 3, identity, false, false, out status));
            Assert.Equal(LoadFrameStatus.InvalidTopMargin, status);
        }

        [Fact]
        public void ThickPanoramicCombinesTheBandBetweenTheOffsetCurves()
        {
            // thickness 1.5 over 0.5 voxels: one sample on each side of the curve
            LoadFrameStatus status;
            float[,] inner = Shift(Curve, -1f), outer = Shift(Curve, 1f);
            // The inner curve's first point would be at y = -1, outside the volume, so it is set
            // to 0.
            inner[0, 1] = 0;
            ushort[,] mip = _study.PanoramicFrame(Curve, inner, outer, 1.5f, 0, NZ, null, true, true, out status);
            ushort[,] mean = _study.PanoramicFrame(Curve, inner, outer, 1.5f, 0, NZ, null, true, false, out status);
            for (int i = 0; i < 4; i++)
                for (int z = 0; z < NZ; z++)
                {
                    // Values grow with y, so the maximum is the outer sample, with y capped at the
                    // last index 5: the point (4, 5) takes y = 5, not 6.
                    Assert.Equal(Voxel(Curve[i, 0], Math.Min(Curve[i, 1] + 1, N - 1), z), mip[i, z]);
                    // each sample is rounded before the mean
                    int expected = Voxel(Curve[i, 0], (inner[i, 1] + Math.Min(Curve[i, 1] + 1, N - 1)) / 2, z);
                    // The mean lands within 1 of the voxel at the midpoint between the inner and
                    // outer samples.
                    Assert.InRange(mean[i, z], expected - 1, expected + 1);
                }

            // A thickness above zero with no offset curves is refused with its own status.
            Assert.Null(_study.PanoramicFrame(Curve, null, null, 1.5f, 0, NZ, null, true, false, out status));
            Assert.Equal(LoadFrameStatus.CurveOffsetPointNull, status);
        }

        [Fact]
        public void CrossSectionInTheTurnedVolumeFollowsTheRotation()
        {
            // a line across the arch at inner index 2, cut in the volume turned half a turn about z
            var line = new float[N, 2];
            for (int i = 0; i < N; i++)
            {
                line[i, 0] = i;
                line[i, 1] = 2;
            }
            // A rotation matrix with -1, -1, 1 on the diagonal turns the volume half a turn about
            // z.
            double[] halfTurn = { -1, 0, 0, 0, -1, 0, 0, 0, 1 };
            LoadFrameStatus status;
            ushort[,] section = _study.PanoramicFrame(line, null, null, 0, 2, 2, halfTurn, false, false, out status);
            Assert.Equal(LoadFrameStatus.OK, status);
            for (int i = 0; i < N; i++)
                for (int h = 0; h < 2; h++)
                    Assert.Equal(Voxel(N - 1 - i, N - 1 - 2, 2 + h), section[i, h]);

            double[] identity = { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
            // An identity matrix with that flag false gives the same image as no matrix with the
            // flag true.
            Assert.Equal(_study.PanoramicFrame(Curve, null, null, 0, 1, 3, null, true, false, out status),
                _study.PanoramicFrame(Curve, null, null, 0, 1, 3, identity, false, false, out status));
        }
    }
}
