using System;
using System.IO;
using DICOMLib;
using Xunit;

namespace Tests.StudyFiles
{
    public class Smoke
    {
        [Fact]
        public void WriteAndRead()
        {
            string path = Path.GetTempFileName();
            File.Delete(path);
            var m = new QuaviniaStudyManager { FileName = path };
            m.SetParameter(StudyParameter.CubeSizeX, 4);
            m.SetParameter(StudyParameter.CubeSizeY, 3);
            m.SetParameter(StudyParameter.CubeSizeZ, 2);
            m.SetParameter(StudyParameter.PatientsLastName, "Doe");
            Assert.True(m.WriteHeader());
            for (int z = 0; z < 2; z++)
            {
                var f = new ushort[4, 3];
                for (int x = 0; x < 4; x++) for (int y = 0; y < 3; y++) f[x, y] = (ushort)(100 * z + 10 * x + y);
                Assert.True(m.WriteFrame(f));
            }
            Assert.True(m.CloseStudy());
            var r = StudyManager.GetStudyManager(path);
            Assert.NotNull(r);
            Assert.Equal("Doe", r.GetParameter(StudyParameter.PatientsLastName));
            Assert.Equal(OpenStudyResult.Success, r.OpenStudy());
            var c = (ushort[][,])r.Cube;
            Assert.Equal(112, c[1][1, 2]);
        }
    }
}
