/*
 * Writes studies in the three formats through their managers, then checks that
 * StudyManager.GetStudyManager picks the right reader and that parameters, frames, slices, custom
 * data and header rewrites come back as written. Each test writes into its own temporary folder,
 * created by the constructor and deleted by Dispose. Volumes come from TestStudy.WriteVolume fed
 * by Voxel. Raw projection studies come from WriteRaw fed by Projection. The
 * StudyManager.GetStudyManager format is written by WriteGaldarel or by a test that drives the
 * StdImportClass directly. The last two tests call static DICOM helpers for UTF-8 text and
 * culture-independent number parsing.
 */
using System;
using System.IO;
using DICOMLib;
using Xunit;

namespace Tests.StudyFiles
{
    /// <summary>The three study formats, written with the suite's own writers and read back through GetStudyManager.</summary>
    public class StudyFileTests : IDisposable
    {
        /// <summary>
        /// Small sizes keep every volume tiny: 5 x 4 x 6 voxels, so the largest Voxel value is 1000
        /// * 5 + 10 * 4 + 3 = 5043, well inside a ushort.
        /// </summary>
        private const int NX = 5, NY = 4, NZ = 6;
        /// <summary>
        /// A new GUID per instance gives each test its own folder, since xUnit builds a fresh
        /// instance of the class for every test.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "studyfiles-" + Guid.NewGuid().ToString("N"));

        public StudyFileTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Recursive delete of everything the test wrote; an IOException, such as a file still
            // held open, is swallowed so cleanup cannot fail a test that passed.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Encodes the position in the value, so a misplaced pixel shows up at once: Voxel(4, 3, 1)
        /// = 1000 + 40 + 3 = 1043, giving z in the thousands, x in the tens and y in the units.
        /// </summary>
        private static ushort Voxel(int x, int y, int z) { return (ushort)(1000 * z + 10 * x + y); }

        /// <summary>
        /// Builds slice z in the same [x, y] layout that TestStudy.WriteVolume writes, so whole
        /// slices read back can be compared with Assert.Equal.
        /// </summary>
        private static ushort[,] Slice(int z)
        {
            var slice = new ushort[NX, NY];
            for (int x = 0; x < NX; x++)
                for (int y = 0; y < NY; y++)
                    slice[x, y] = Voxel(x, y, z);
            return slice;
        }

        /// <summary>
        /// Writes the standard test volume with the given compression name, patient fields, a
        /// MaxValue and a frame size of 300 x 200. The frame size differs from the 5 x 4 cube, so
        /// reading it back shows it is stored on its own and not taken from the cube.
        /// </summary>
        private string WriteVolume(string name, string compression)
        {
            return TestStudy.WriteVolume(Path.Combine(_dir, name), NX, NY, NZ, 0.5f, 0.25f, 0.4f, Voxel,
                StudyParameter.CompressionMethod, compression, StudyParameter.PatientsFirstName, "Anna",
                StudyParameter.PatientsLastName, "Berg", StudyParameter.PatientsBirthDate, (DateTime?)new DateTime(1961, 7, 3),
                StudyParameter.MaxValue, 4095, StudyParameter.FrameSizeX, 300, StudyParameter.FrameSizeY, 200);
        }

        /// <summary>
        /// Fills a columns x rows projection whose values encode frame, column and row: frame 2,
        /// column 5, row 1 gives 2 * 500 + 35 + 1 = 1036.
        /// </summary>
        private static ushort[,] Projection(int n, int columns, int rows)
        {
            var frame = new ushort[columns, rows];
            for (int c = 0; c < columns; c++)
                for (int r = 0; r < rows; r++)
                    frame[c, r] = (ushort)(n * 500 + c * 7 + r);
            return frame;
        }

        /// <summary>
        /// Writes a raw projection study of 6 x 3 frames. The header is written first, then each
        /// frame from 1 up, then the optional extrapolation coefficients, and CloseStudy last;
        /// every step is asserted to succeed. Only the second frame is marked bad.
        /// </summary>
        private string WriteRaw(string name, string compression, int frames, float[,,] coefficients)
        {
            string path = Path.Combine(_dir, name);
            var writer = new QuaviniaStudyManagerRaw { FileName = path };
            writer.SetParameter(StudyParameter.CompressionMethod, compression);
            writer.SetParameter(StudyParameter.NumberOfFrames, frames);
            writer.SetParameter(StudyParameter.FrameSizeX, 6);
            writer.SetParameter(StudyParameter.FrameSizeY, 3);
            writer.SetParameter(StudyParameter.PixelSizeX, 0.125);
            writer.SetParameter(StudyParameter.StudyDescription, "Lower arch");
            // One byte per frame; bad[1] needs at least two frames, and the callers pass 2 or 3.
            var bad = new byte[frames];
            bad[1] = 1;
            writer.SetParameter(StudyParameter.BadFrames, bad);
            Assert.True(writer.WriteHeader());
            for (int n = 1; n <= frames; n++)
                Assert.True(writer.WriteFrame(Projection(n, 6, 3)));
            if (coefficients != null)
                Assert.True(writer.WriteCustomData(StudyCustomData.ExtrapolationCoefficients, coefficients));
            Assert.True(writer.CloseStudy());
            return path;
        }

        /// <summary>
        /// Writes a two-frame, 3 x 2 raw study through GaldarelStudyManager and returns its path.
        /// </summary>
        private string WriteGaldarel(string name)
        {
            string path = Path.Combine(_dir, name);
            var writer = new GaldarelStudyManager { FileName = path };
            writer.SetParameter(StudyParameter.StudyType, StudyType.Raw);
            writer.SetParameter(StudyParameter.PatientsLastName, "Carr");
            writer.SetParameter(StudyParameter.NumberOfFrames, 2);
            writer.SetParameter(StudyParameter.FrameSizeX, 3);
            writer.SetParameter(StudyParameter.FrameSizeY, 2);
            writer.SetParameter(StudyParameter.PixelSizeX, 0.2);
            Assert.True(writer.WriteHeader());
            // 60000 lies above short.MaxValue, so a frame read back through a signed type would
            // not compare equal.
            Assert.True(writer.WriteFrame(new ushort[,] { { 1, 2 }, { 3, 4 }, { 5, 60000 } }));
            Assert.True(writer.WriteFrame(new ushort[,] { { 7, 8 }, { 9, 10 }, { 11, 12 } }));
            Assert.True(writer.CloseStudy());
            return path;
        }

        [Fact]
        public void EachFormatIsPickedByItsManagerAndOtherFilesByNone()
        {
            var groups = new System.Collections.Generic.List<ushort>();
            // The callback gets each group with a running number that starts at 1; the assert
            // inside checks that it matches the list's next position before the group is stored.
            Assert.IsType<QuaviniaStudyManager>(StudyManager.GetStudyManager(WriteVolume("volume.dcm", "None"),
                (id, name, number, total) => { Assert.Equal(groups.Count + 1, number); groups.Add(id); }));
            // The groups must arrive exactly in this order and with none repeated.
            Assert.Equal(new ushort[] { 0x0002, 0x0008, 0x0010, 0x0018, 0x0019, 0x0020, 0x0028, 0x0032, 0x0040, 0x2050 }, groups);
            StudyManager raw = StudyManager.GetStudyManager(WriteRaw("raw.dcm", "None", 3, null));
            Assert.IsType<QuaviniaStudyManagerRaw>(raw);
            raw.CloseStudy();
            Assert.IsType<GaldarelStudyManager>(StudyManager.GetStudyManager(WriteGaldarel("study.gal")));

            // Three kinds of non-study input must all give null: plain text, 40000 random bytes
            // from a fixed seed so the run repeats, and a path that does not exist.
            string text = Path.Combine(_dir, "notes.txt");
            File.WriteAllText(text, "not a study\n");
            Assert.Null(StudyManager.GetStudyManager(text));
            string noise = Path.Combine(_dir, "noise.bin");
            var bytes = new byte[40000];
            new Random(7).NextBytes(bytes);
            File.WriteAllBytes(noise, bytes);
            Assert.Null(StudyManager.GetStudyManager(noise));
            Assert.Null(StudyManager.GetStudyManager(Path.Combine(_dir, "missing.dcm")));
        }

        [Fact]
        public void VolumeComesBackWithItsParametersFramesAndSlices()
        {
            // Parameters are read straight after GetStudyManager, before OpenStudy loads any
            // pixels.
            StudyManager study = StudyManager.GetStudyManager(WriteVolume("volume.dcm", "None"));
            Assert.Equal(NX, study.GetParameter(StudyParameter.CubeSizeX));
            Assert.Equal(NY, study.GetParameter(StudyParameter.CubeSizeY));
            Assert.Equal(NZ, study.GetParameter(StudyParameter.CubeSizeZ));
            Assert.Equal(0.25f, study.GetParameter(StudyParameter.VoxelSizeY));
            Assert.Equal(0.4f, study.GetParameter(StudyParameter.VoxelSizeZ));
            Assert.Equal("Anna", study.GetParameter(StudyParameter.PatientsFirstName));
            Assert.Equal("Berg", study.GetParameter(StudyParameter.PatientsLastName));
            Assert.Equal(new DateTime(1961, 7, 3), study.GetParameter(StudyParameter.PatientsBirthDate));
            Assert.Equal((ushort)4095, study.GetParameter(StudyParameter.MaxValue));
            Assert.Equal(300, study.GetParameter(StudyParameter.FrameSizeX));   // the detector's columns
            Assert.Equal(200, study.GetParameter(StudyParameter.FrameSizeY));
            // OpenStudy must succeed before Cube holds the slices.
            Assert.Equal(OpenStudyResult.Success, study.OpenStudy());
            // Cube is an array of z slices, each indexed [x, y] as written.
            var cube = (ushort[][,])study.Cube;
            for (int z = 0; z < NZ; z++)
                Assert.Equal(Slice(z), cube[z]);

            // frames are counted from 1: frame 2 is slice 1
            Assert.Equal(Slice(1), study.Frame(2, SliceType.Axial, 0, null, false));
            // Coronal frame 1 keeps x = 0, and sagittal frame 3 keeps y = 2; the loops below check
            // every pixel of both.
            ushort[,] coronal = study.Frame(1, SliceType.Coronal, 0, null, false);
            ushort[,] sagittal = study.Frame(3, SliceType.Sagittal, 0, null, false);
            // a slab 1.2 thick over 0.4 voxels: slices 0..2 combined
            ushort[,] mean = study.Frame(2, SliceType.Axial, 1.2f, null, false);
            ushort[,] mip = study.Frame(2, SliceType.Axial, 1.2f, null, true);
            // a coronal slice keeps one x and runs along y mirrored, a sagittal one keeps one y
            for (int y = 0; y < NY; y++)
                for (int z = 0; z < NZ; z++)
                    Assert.Equal(Voxel(0, NY - 1 - y, z), coronal[y, z]);
            for (int x = 0; x < NX; x++)
                for (int z = 0; z < NZ; z++)
                    Assert.Equal(Voxel(x, 2, z), sagittal[x, z]);
            // the view overload of LoadFrameFromFile cuts the view it is given
            ushort[,] loaded;
            // The view overload must give the same pixels as Frame for that view and number.
            Assert.True(study.LoadFrameFromFile(1, out loaded, SliceType.Coronal));
            Assert.Equal(coronal, loaded);
            Assert.True(study.LoadFrameFromFile(3, out loaded, SliceType.Sagittal));
            Assert.Equal(sagittal, loaded);
            // The slab covers slices 0..2 at (4, 3): the values 43, 1043 and 2043 average to 1043,
            // which is Voxel(4, 3, 1).
            Assert.Equal(Voxel(4, 3, 1), mean[4, 3]);
            // The maximum of the same three slices is 2043, which is Voxel(4, 3, 2).
            Assert.Equal(Voxel(4, 3, 2), mip[4, 3]);

            // turned half a turn about the slice normal: the same slice, mirrored in both directions
            ushort[,] oblique = study.Frame(2, SliceType.Axial, 0, new double[] { -1, 0, 0, 0, -1, 0, 0, 0, 1 }, false);
            // The diagonal (-1, -1, 1) matrix flips x and y: oblique[0, 0] must be Voxel(4, 3, 1)
            // = 1043.
            for (int x = 0; x < NX; x++)
                for (int y = 0; y < NY; y++)
                    Assert.Equal(Voxel(NX - 1 - x, NY - 1 - y, 1), oblique[x, y]);
            study.CloseStudy();
        }

        [Fact]
        public void ZMaxAndZMinComeBackAsWritten()
        {
            // ZMax and ZMin are passed as extra pairs to the writer and must read back unchanged.
            StudyManager study = StudyManager.GetStudyManager(TestStudy.WriteVolume(Path.Combine(_dir, "z.dcm"), NX, NY, NZ, 0.5f, 0.25f, 0.4f, Voxel,
                StudyParameter.ZMax, 9, StudyParameter.ZMin, 4));
            Assert.Equal(9, study.GetParameter(StudyParameter.ZMax));
            Assert.Equal(4, study.GetParameter(StudyParameter.ZMin));
        }

        [Fact]
        public void CTReconstructionSequenceHoldsTheReconstructionDiameter()
        {
            string path = TestStudy.WriteVolume(Path.Combine(_dir, "d.dcm"), NX, NY, NZ, 0.5f, 0.25f, 0.4f, Voxel,
                StudyParameter.ReconstructionDiameter, 80.0, StudyParameter.OrbitAngle, 360.0);
            var header = new Root();
            bool read, swap;
            int stop;
            // The parse stops at group 0x7FE0, the pixel data, so only the header elements are
            // loaded.
            Assert.True(header.LoadFromArray(File.ReadAllBytes(path), out read, out swap, 0x7FE0, out stop));
            // The diameter and the orbit angle are looked up inside the first item of the
            // (0018,9314) sequence, which is nested in the (5200,9229) element.
            DataElement reconstruction = header.GetDataElement(0x5200, 0x9229).GetDataElement(0x0018, 0x9314, 0);
            Assert.Equal(80.0, Convert.ToDouble(reconstruction.GetDataElement(0x0018, 0x1100, 0).Value));
            Assert.Equal(360.0, Convert.ToDouble(reconstruction.GetDataElement(0x0018, 0x9319, 0).Value));
        }

        [Fact]
        public void RawFramesBadFramesAndCoefficientsComeBack()
        {
            // Each of the 72 cells gets a distinct value: i = 30 goes to [30 / 24, 30 / 8 % 3, 30
            // % 8] = [1, 0, 6] with 15.0.
            var coefficients = new float[3, 3, 8];
            for (int i = 0; i < coefficients.Length; i++)
                coefficients[i / 24, i / 8 % 3, i % 8] = i * 0.5f;
            // The same study is written and read back under each of the three compressions.
            foreach (string compression in new[] { "None", "ZLib", "RLE" })
            {
                StudyManager study = StudyManager.GetStudyManager(WriteRaw("raw-" + compression, compression, 3, coefficients));
                Assert.Equal(3, study.NumFrames);
                Assert.Equal(0.125, study.GetParameter(StudyParameter.PixelSizeX));
                Assert.Equal("Lower arch", study.GetParameter(StudyParameter.StudyDescription));
                // The bad-frame array comes back with only the second frame set, as WriteRaw wrote
                // it.
                Assert.Equal(new byte[] { 0, 1, 0 }, study.GetParameter(StudyParameter.BadFrames));
                for (int n = 1; n <= 3; n++)
                {
                    ushort[,] frame;
                    Assert.True(study.LoadFrameFromFile(n, out frame));
                    Assert.Equal(Projection(n, 6, 3), frame);
                }
                ushort[,] none;
                // Frame 4 is past the three written, so loading it must fail.
                Assert.False(study.LoadFrameFromFile(4, out none));
                object data;
                Assert.True(study.ReadCustomData(StudyCustomData.ExtrapolationCoefficients, out data));
                // The coefficients must come back with the same shape and values.
                Assert.Equal(coefficients, data);
                study.CloseStudy();
            }
        }

        [Fact]
        public void StudyIsWrittenAndItsHeaderOverwrittenKeepingTheFrames()
        {
            // Three lossless compressions and one lossy one, which is allowed to differ by one per
            // voxel.
            foreach (string compression in new[] { "None", "ZLib", "RLE", "JPEG13Bit" })
            {
                string path = WriteVolume("volume-" + compression, compression);
                // The length is kept to show that OverwriteHeader rewrites the header in place
                // without changing the file size.
                long length = new FileInfo(path).Length;
                StudyManager study = StudyManager.GetStudyManager(path);
                bool lossy = compression == "JPEG13Bit";
                // The compression is read back as the enum value whose name was written as a
                // string.
                Assert.Equal(Enum.Parse(typeof(CompressionMethod), compression), study.GetParameter(StudyParameter.CompressionMethod));
                study.SetParameter(StudyParameter.PatientsLastName, "Dahl");
                study.SetParameter(StudyParameter.InstitutionName, "North Clinic");
                Assert.True(study.OverwriteHeader());
                // Same length: the new names fit the space the old header took.
                Assert.Equal(length, new FileInfo(path).Length);

                StudyManager again = StudyManager.GetStudyManager(path);
                Assert.Equal("Dahl", again.GetParameter(StudyParameter.PatientsLastName));
                Assert.Equal("North Clinic", again.GetParameter(StudyParameter.InstitutionName));
                Assert.Equal(OpenStudyResult.Success, again.OpenStudy());
                var cube = (ushort[][,])again.Cube;
                // the 12-bit JPEG keeps the values halved (rescale slope 2)
                for (int z = 0; z < NZ; z++)
                    for (int x = 0; x < NX; x++)
                        for (int y = 0; y < NY; y++)
                            Assert.InRange(cube[z][x, y] - Voxel(x, y, z), lossy ? -1 : 0, lossy ? 1 : 0);
                again.CloseStudy();
            }

            // a header that no longer fits its size is not written
            StudyManager raw = StudyManager.GetStudyManager(WriteRaw("raw.dcm", "None", 2, null));
            byte[] before = File.ReadAllBytes(Path.Combine(_dir, "raw.dcm"));
            // Twenty thousand characters cannot fit the header space of this raw file.
            raw.SetParameter(StudyParameter.Notes, new string('n', 20000));
            Assert.False(raw.OverwriteHeader());
            // A refused overwrite must leave every byte of the file as it was.
            Assert.Equal(before, File.ReadAllBytes(Path.Combine(_dir, "raw.dcm")));
        }

        [Fact]
        public void CopyWithProgressReportsAndCanBeCancelled()
        {
            // The same study is written twice, once answering Cancel to the progress callback and
            // once Continue.
            foreach (CopyFileCallbackAction answer in new[] { CopyFileCallbackAction.Cancel, CopyFileCallbackAction.Continue })
            {
                string path = Path.Combine(_dir, "copy-" + answer);
                var writer = new QuaviniaStudyManager { FileName = path, FireCopyFileProgressEvent = true };
                long reported = 0;
                // The handler records the total it was given and answers with this round's action
                // through the out parameter.
                writer.CopyFileProgress += (object state, long total, long done, out CopyFileCallbackAction action) => { reported = total; action = answer; };
                writer.SetParameter(StudyParameter.CubeSizeX, 2);
                writer.SetParameter(StudyParameter.CubeSizeY, 2);
                writer.SetParameter(StudyParameter.CubeSizeZ, 1);
                Assert.True(writer.WriteHeader());
                Assert.True(writer.WriteFrame(new ushort[2, 2]));
                bool cancelled = answer == CopyFileCallbackAction.Cancel;
                // Cancel makes CloseStudy fail and leaves no file behind; Continue keeps it.
                Assert.Equal(!cancelled, writer.CloseStudy());
                Assert.Equal(!cancelled, File.Exists(path));
                // The total reported to the callback is this exact value in both rounds.
                Assert.Equal(524288 + 12 + 8, reported);
            }
        }

        [Fact]
        public void VolumeWrittenByHandImplicitAndWithoutPreambleIsRead()
        {
            // (0019,0009) header size, (0019,0030/31) sizes, (0028,0008) frames, implicit VR, no preamble;
            // the OW pixel element at the header size
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            // Writes one element as group, element, a four-byte length and the value bytes, with
            // no VR field and no preamble before the first one.
            Action<ushort, ushort, byte[]> element = (g, e, v) => { w.Write(g); w.Write(e); w.Write(v.Length); w.Write(v); };
            // The header size 256 gives the offset at which the pixel element is written below.
            element(0x0019, 0x0009, BitConverter.GetBytes(256));
            element(0x0019, 0x0030, BitConverter.GetBytes(2));
            element(0x0019, 0x0031, BitConverter.GetBytes(3));
            element(0x0028, 0x0008, System.Text.Encoding.ASCII.GetBytes("2 "));
            // Pads the header with zero bytes up to the offset given in (0019,0009).
            stream.SetLength(256);
            stream.Position = 256;
            // The pixel element uses the OW VR, two reserved zero bytes and a four-byte length of
            // 24, which is 12 ushorts for two frames of 2 x 3.
            w.Write((ushort)0x7FE0); w.Write((ushort)0x0010); w.Write((byte)'O'); w.Write((byte)'W'); w.Write((short)0); w.Write(24);
            for (ushort v = 0; v < 12; v++)
                w.Write(v);
            string path = Path.Combine(_dir, "hand.dcm");
            File.WriteAllBytes(path, stream.ToArray());

            StudyManager study = StudyManager.GetStudyManager(path);
            Assert.IsType<QuaviniaStudyManager>(study);
            Assert.Equal(OpenStudyResult.Success, study.OpenStudy());
            var cube = (ushort[][,])study.Cube;
            // Values 0..11 fill frame by frame with y varying fastest, so the second frame holds
            // 6..11 as two rows of three.
            Assert.Equal(new ushort[,] { { 6, 7, 8 }, { 9, 10, 11 } }, cube[1]);
            study.CloseStudy();
        }

        [Fact]
        public void GaldarelStudyIsWrittenAndReadThroughTheDriver()
        {
            // The study written by WriteGaldarel is read back through the driver.
            StudyManager study = StudyManager.GetStudyManager(WriteGaldarel("study.gal"));
            Assert.Equal(StudyType.Raw, study.GetParameter(StudyParameter.StudyType));
            Assert.Equal("Carr", study.GetParameter(StudyParameter.PatientsLastName));
            Assert.Equal(2, study.GetParameter(StudyParameter.NumberOfFrames));
            Assert.Equal(3, study.GetParameter(StudyParameter.FrameSizeX));
            Assert.Equal(0.2, study.GetParameter(StudyParameter.PixelSizeX));
            Assert.Equal(OpenStudyResult.Success, study.OpenStudy());
            ushort[,] frame;
            Assert.True(study.LoadFrameFromFile(1, out frame));
            Assert.Equal(new ushort[,] { { 1, 2 }, { 3, 4 }, { 5, 60000 } }, frame);
            // The second frame is read through Frame with SliceType.Frame, not through
            // LoadFrameFromFile.
            Assert.Equal(new ushort[,] { { 7, 8 }, { 9, 10 }, { 11, 12 } }, study.Frame(2, SliceType.Frame, 0, null, false));
            // Frame 3 does not exist in a two-frame study.
            Assert.False(study.LoadFrameFromFile(3, out frame));
            study.CloseStudy();
            // a header the driver can't write is reported
            Assert.False(new GaldarelStudyManager { FileName = "" }.WriteHeader());
        }

        [Fact]
        public void GaldarelVolumeIsCutAsA007VolumeOfTheSameVoxels()
        {
            // Writes the standard Voxel volume in the GaldarelStudyManager format, slice by slice.
            var writer = new GaldarelStudyManager { FileName = Path.Combine(_dir, "volume.gal") };
            writer.SetParameter(StudyParameter.CubeSizeX, NX);
            writer.SetParameter(StudyParameter.CubeSizeY, NY);
            writer.SetParameter(StudyParameter.CubeSizeZ, NZ);
            writer.SetParameter(StudyParameter.VoxelSizeX, 0.4);
            writer.SetParameter(StudyParameter.VoxelSizeZ, 0.4);
            Assert.True(writer.WriteHeader());
            for (int z = 0; z < NZ; z++)
                Assert.True(writer.WriteFrame(Slice(z)));
            Assert.True(writer.CloseStudy());
            // the manager writes every study as type 1 (raw): the driver marks this one reconstructed
            string path = writer.FileName;
            // The driver takes its key, value and path by reference, so each is held in a variable
            // first.
            object key = "StudyType", type = 4;
            var driver = new StdImport2.StdImportClass();
            driver.OpenStudy(ref path);
            driver.set_Parameter(ref key, ref type);
            Assert.True(driver.WriteHeader());
            // A reference volume with the same voxels, written in the other format, against which
            // every cut below is compared.
            StudyManager ours = StudyManager.GetStudyManager(WriteVolume("volume.dcm", "None"));
            StudyManager study = StudyManager.GetStudyManager(path);
            Assert.Equal(OpenStudyResult.Success, ours.OpenStudy());
            Assert.Equal(OpenStudyResult.Success, study.OpenStudy());
            Assert.Equal(NX, study.ImageSizeX);
            // a panoramic image before any other frame: the slices are pinned from the open on
            LoadFrameStatus s1, s2;
            // A two-point curve from (0, 0) to (1, 1), cut through all NZ slices.
            float[,] curve = { { 0, 0 }, { 1, 1 } };
            // Called before any other frame, so the panoramic image must already see every slice
            // loaded by the open.
            Assert.Equal(ours.PanoramicFrame(curve, null, null, 0, 0, NZ, null, true, false, out s1),
                study.PanoramicFrame(curve, null, null, 0, 0, NZ, null, true, false, out s2));
            Assert.Equal(LoadFrameStatus.OK, s2);

            // frames come back [x, y] as written; coronal keeps one x (y mirrored), sagittal one y, turned ones alike
            var turn = new double[] { 0, -1, 0, 1, 0, 0, 0, 0, 1 };
            // The matrix gives a quarter turn about the slice normal.
            for (int z = 1; z <= NZ; z++)
                Assert.Equal(Slice(z - 1), study.Frame(z, SliceType.Axial, 0, null, false));
            // There is one coronal frame per x, 1 to NX, and one sagittal frame per y, 1 to NY.
            for (int f = 1; f <= NX; f++)
                Assert.Equal(ours.Frame(f, SliceType.Coronal, 0, null, false), study.Frame(f, SliceType.Coronal, 0, null, false));
            for (int f = 1; f <= NY; f++)
                Assert.Equal(ours.Frame(f, SliceType.Sagittal, 0, null, false), study.Frame(f, SliceType.Sagittal, 0, null, false));
            foreach (SliceType view in new[] { SliceType.Axial, SliceType.Coronal, SliceType.Sagittal })
                Assert.Equal(ours.Frame(2, view, 0, turn, false), study.Frame(2, view, 0, turn, false));
            ours.CloseStudy();
            study.CloseStudy();

            // an open cancelled before its first slice gives no frame
            StudyManager cancelled = StudyManager.GetStudyManager(path);
            // The handler cancels at every ask, so the open stops before its first slice.
            cancelled.IsCanceled += (ref bool cancel) => cancel = true;
            cancelled.OpenStudy();
            Assert.Null(cancelled.Frame(1, SliceType.Axial, 0, null, false));
            cancelled.CloseStudy();
        }

        [Fact]
        public void TextIsAppendedWithAllItsUtf8Bytes()
        {
            byte[] buffer = new byte[0];
            int used = 0;
            // Starting from an empty buffer, the 11 characters must take 13 bytes, because the two
            // accented letters are two bytes each in UTF-8.
            DICOM.ExpandArray(ref buffer, ref used, "M\u00fcller^Jos\u00e9");
            Assert.Equal("M\u00fcller^Jos\u00e9", System.Text.Encoding.UTF8.GetString(buffer, 0, used));
        }

        [Fact]
        public void DecimalStringsAreReadWithAPointUnderAnyCulture()
        {
            var saved = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so a culture-bound parse would misread
            // "0.25".
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                object value;
                Assert.True(DICOM.ConvertStringToMainType("0.25", typeof(double), out value, 1));
                Assert.Equal(0.25, value);
                // A backslash separates values, so two numbers come back as a float array.
                Assert.True(DICOM.ConvertStringToMainType("0.5\\1.25", typeof(float), out value, 1));
                Assert.Equal(new[] { 0.5f, 1.25f }, value);
                byte[] text = System.Text.Encoding.ASCII.GetBytes("0.5\\1.25 ");
                // The trailing space must not spoil the last value.
                Assert.True(DICOM.ConvertByteArrayToMainType(ref text, typeof(double), ref value, 0x20, 1));
                Assert.Equal(new[] { 0.5, 1.25 }, value);
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = saved; }
        }
    }
}
