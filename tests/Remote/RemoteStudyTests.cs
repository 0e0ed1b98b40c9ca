/*
 * Runs a study server as a separate mono process over a temporary folder and checks its SOAP study
 * service against the same study opened from its local file. The fixture writes one volume with
 * known voxel values and opens it locally. It then picks a free loopback port, starts the server,
 * and waits for its ready line. Every test makes its own client, sends PayloadConverter payloads
 * to the open, frame and close calls, and compares the returned frames with those StudyManager
 * computes from the file. Disposing the fixture closes the local study, ends the server through
 * its standard input, and removes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using DICOMLib;
using Quavinia.MelsaTia.StudyViewer.StudyService;
using Quavinia.StudyServer.Transfer;
using Xunit;

namespace Tests.Remote
{
    /// <summary>
    /// Starts the study server stand-in (stubs/StudyServer) on 127.0.0.1 over a folder holding one study
    /// written by 007's writer, and stops it after the tests.
    /// </summary>
    public sealed class StudyServerFixture : IDisposable
    {
        /// <summary>
        /// Volume size in voxels, public so that tests can check sizes such as CubeSizeZ and the
        /// panoramic frame's extent.
        /// </summary>
        public const int X = 20, Y = 16, Z = 12;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "remote-" + Guid.NewGuid().ToString("N"));
        public readonly string Address;
        public readonly StudyManager Local;
        private readonly Process _server;

        public StudyServerFixture()
        {
            Directory.CreateDirectory(Folder);
            string file = Path.Combine(Folder, "study.std");
            // The voxel values vary along every axis; for example voxel (2, 3, 1) is 1000 + 7·2·3
            // + 31·1 + (2 xor 1)·3 = 1000 + 42 + 31 + 9 = 1082.
            TestStudy.WriteVolume(file, X, Y, Z, 0.5f, 0.5f, 0.5f, (x, y, z) => (ushort)(1000 + 7 * x * y + 31 * z + (x ^ z) * 3),
                StudyParameter.PatientsLastName, "Remote");

            Local = StudyManager.GetStudyManager(file);
            // The local copy is opened once here and shared by all tests as the source of expected
            // frames.
            Assert.Equal(OpenStudyResult.Success, Local.OpenStudy());

            // Listening on port 0 lets the system pick a free port; the listener is stopped again
            // at once so that the server can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/StudyService";
            probe.Stop();

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StudyServer.exe");
            // The server gets the folder and address on its command line; standard input is
            // redirected so Dispose can signal it by closing that input, and standard output so
            // its ready line can be read.
            _server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" \"" + Folder + "\" " + Address)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            var ready = _server.StandardOutput.ReadLineAsync();
            // The first output line is awaited for up to 60 seconds and must begin with ready.
            Assert.True(ready.Wait(TimeSpan.FromSeconds(60)), "the study server did not start");
            Assert.StartsWith("ready", ready.Result);
        }

        public StudyServiceSoapClient Client()
        {
            // Frame replies can exceed the default message and array limits, so both are raised to
            // int.MaxValue.
            BasicHttpBinding binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.SendTimeout = TimeSpan.FromSeconds(30);
            return new StudyServiceSoapClient(binding, new EndpointAddress(Address));
        }

        public void Dispose()
        {
            Local.CloseStudy();
            _server.StandardInput.Close();
            // If the server has not exited within 10 seconds after its input closes, it is killed
            // before the folder is deleted.
            if (!_server.WaitForExit(10000))
                _server.Kill();
            Directory.Delete(Folder, true);
        }
    }

    public class RemoteStudyTests : IClassFixture<StudyServerFixture>
    {
        private readonly StudyServerFixture _fx;

        public RemoteStudyTests(StudyServerFixture fx)
        {
            _fx = fx;
        }

        private static OpenResult Open(StudyServiceSoapClient client, Guid id, string name)
        {
            // Requests and replies are byte payloads made by PayloadConverter; the id names this
            // client's session in later frame and close calls.
            return (OpenResult)PayloadConverter.Deserialize(client.Open(PayloadConverter.Serialize(new OpenParameters(id, name, null))));
        }

        private static ushort[,] Frame(byte[] reply)
        {
            // Frame replies are compressed as well as serialized, unlike the open reply.
            return ((ServerFrame)PayloadConverter.DeserializeAndDecompress(reply)).FrameResult;
        }

        [Fact]
        public void OpenedStudyGivesItsParametersAndTheSameFramesAsTheLocalFile()
        {
            StudyServiceSoapClient client = _fx.Client();
            Guid id = Guid.NewGuid();
            OpenResult open = Open(client, id, "study.std");
            Assert.True(open.IsSuccessful);
            Assert.Equal("Remote", open.StudyParameters.Single(kv => kv.Key == "PatientsLastName").Value);
            // A study written from a volume reports its type as reconstructed.
            Assert.Equal(StudyType.Reconstructed, open.StudyParameters.Single(kv => kv.Key == "StudyType").Value);
            Assert.Equal(StudyServerFixture.Z, Convert.ToInt32(open.StudyParameters.Single(kv => kv.Key == "CubeSizeZ").Value));

            // Three plain slices, one per orientation, and one axial slab of thickness 1.2 with
            // MIP on.
            foreach (var (view, number, thickness, mip) in new[] { (SliceType.Axial, 5, 0f, false), (SliceType.Coronal, 7, 0f, false),
                (SliceType.Sagittal, 3, 0f, false), (SliceType.Axial, 6, 1.2f, true) })
            {
                ServerFrameParameters p = new ServerFrameParameters(id) { FrameNumber = number, SliceType = (int)view, SliceThickness = thickness, Mip = mip };
                // The local study computes the expected frame with the same number, orientation,
                // thickness and MIP flag.
                ushort[,] expected = _fx.Local.Frame(number, view, thickness, null, mip);
                Assert.NotNull(expected);
                Assert.Equal(expected, Frame(client.GetServerFrame(PayloadConverter.Serialize(p))));
            }
            client.Close(PayloadConverter.Serialize(new ClientIdentity(id)));
            // After Close with this identity, the session is gone, and a frame request for it
            // fails with a SOAP fault.
            Assert.Throws<FaultException>(() => client.GetServerFrame(PayloadConverter.Serialize(new ServerFrameParameters(id) { SliceType = (int)SliceType.Axial })));
            // Closes the client channel itself, separate from the session close above.
            client.Close();
        }

        [Fact]
        public void PanoramicAndCrossSectionFramesComeFromTheServer()
        {
            StudyServiceSoapClient client = _fx.Client();
            Guid id = Guid.NewGuid();
            Assert.True(Open(client, id, "study.std").IsSuccessful);
            // Twelve points on a parabola in voxel coordinates: x runs from 2 to 17.4 in steps of
            // 1.4, and y is 5.88 at the first point, 3 at point 6 and 5 at the last.
            float[,] curve = new float[12, 2];
            for (int i = 0; i < 12; i++)
            {
                curve[i, 0] = 2 + 1.4f * i;
                curve[i, 1] = 3 + 0.08f * (i - 6) * (i - 6);
            }
            ServerFrameParameters p = new ServerFrameParameters(id)
            {
                PanoramicPoints = curve, IsOriginalRotMatrix = true, CurrentAxialFrameNumber = 10, CrossSectionHeight = 3,
            };
            LoadFrameStatus status;
            ushort[,] panoramic = Frame(client.GetServerPanoramicFrame(PayloadConverter.Serialize(p)));
            // The panoramic frame's dimensions are the 12 curve points and the Z axial slices.
            Assert.Equal(new[] { 12, StudyServerFixture.Z }, new[] { panoramic.GetLength(0), panoramic.GetLength(1) });
            Assert.Equal(_fx.Local.PanoramicFrame(curve, null, null, 0, null, true, false, out status), panoramic);

            // 3 cm over 0.5 cm voxels is 6 slices; around axial frame 10 of 12 they are kept inside the volume: slices 6 to 11.
            ushort[,] crossSection = Frame(client.GetServerCrossSectionFrame(PayloadConverter.Serialize(p)));
            Assert.Equal(_fx.Local.PanoramicFrame(curve, null, null, 0, 6, 6, null, true, false, out status), crossSection);
            client.Close(PayloadConverter.Serialize(new ClientIdentity(id)));
            client.Close();
        }

        [Fact]
        public void AStudyTheServerDoesNotHoldOpensUnsuccessfully()
        {
            StudyServiceSoapClient client = _fx.Client();
            // A name that is not in the server's folder gives an unsuccessful result with no
            // parameters, not a fault.
            OpenResult open = Open(client, Guid.NewGuid(), "missing.std");
            Assert.False(open.IsSuccessful);
            Assert.Empty(open.StudyParameters);
            client.Close();
        }
    }
}
