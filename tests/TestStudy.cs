/*
 * Writes a reconstructed volume with QuaviniaStudyManager for other tests to read. The voxel
 * function gives each value. Slices are written in z order, each indexed [x, y], and every write
 * is asserted to succeed.
 */
using System;
using DICOMLib;
using Xunit;

namespace Tests
{
    // Writes a reconstructed volume with 007's own writer, as the tests' input.
    internal static class TestStudy
    {
        // parameters: pairs of a StudyParameter and its value, set after the sizes.
        internal static string WriteVolume(string path, int nx, int ny, int nz, float vx, float vy, float vz,
            Func<int, int, int, ushort> voxel, params object[] parameters)
        {
            var writer = new QuaviniaStudyManager { FileName = path };
            writer.SetParameter(StudyParameter.CubeSizeX, nx);
            writer.SetParameter(StudyParameter.CubeSizeY, ny);
            writer.SetParameter(StudyParameter.CubeSizeZ, nz);
            writer.SetParameter(StudyParameter.VoxelSizeX, vx);
            writer.SetParameter(StudyParameter.VoxelSizeY, vy);
            writer.SetParameter(StudyParameter.VoxelSizeZ, vz);
            // Pairs are set after the sizes, so a pair can override them; an odd count reads past
            // the array's end and throws.
            for (int i = 0; i < parameters.Length; i += 2)
                writer.SetParameter((StudyParameter)parameters[i], parameters[i + 1]);
            Assert.True(writer.WriteHeader());
            for (int z = 0; z < nz; z++)
            {
                var slice = new ushort[nx, ny];
                for (int x = 0; x < nx; x++)
                    for (int y = 0; y < ny; y++)
                        slice[x, y] = voxel(x, y, z);
                Assert.True(writer.WriteFrame(slice));
            }
            Assert.True(writer.CloseStudy());
            return path;
        }
    }
}
