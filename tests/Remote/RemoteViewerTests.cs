/*
 * Compares the viewer's main form opened on the remote study with a second main form opened on the
 * same file, both shown at once. Each test opens the study in both forms and drives them
 * identically through private fields and layer handlers reached with ViewerTests.Field. It then
 * asserts that the remote panes hold the same frame numbers and pixel data as the local ones. The
 * server process and its folder come from the shared StudyServerFixture. The two forms are made
 * per test and closed and disposed after it. One test moves the remote form to the local file
 * while running posted callbacks itself.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using DICOMLib;
using Quavinia._3DCT.Viewing.Entity.ORView;
using Quavinia._3DCT.Viewing.UI.Layers;
using Quavinia._3DCT.Viewing.UI.Views;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Viewing;
using Quavinia.MelsaTia.StudyViewer.Start;
using Tests.Views;
using Xunit;

namespace Tests.Remote
{
    /// <summary>
    /// The viewer program's main form in remote mode against the study server stand-in, beside the
    /// same study opened from its file, under Xvfb.
    /// </summary>
    public class RemoteViewerTests : IClassFixture<StudyServerFixture>, IDisposable
    {
        private readonly StudyServerFixture _fx;
        /// <summary>
        /// Field initializers run for each test instance, so every test starts with two fresh
        /// viewers.
        /// </summary>
        private readonly ViewerForm _remote = new ViewerForm(), _local = new ViewerForm();

        public RemoteViewerTests(StudyServerFixture fx)
        {
            _fx = fx;
            // Showing the forms and pumping messages creates their windows before any study is
            // opened.
            _remote.Show();
            _local.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            _remote.Close();
            _local.Close();
            _remote.Dispose();
            _local.Dispose();
        }

        /// <summary>
        /// Path of the study file the fixture wrote, which the local form opens directly.
        /// </summary>
        private string File { get { return Path.Combine(_fx.Folder, "study.std"); } }

        private static MPRView Mpr(ViewerForm form)
        {
            return ViewerTests.Field<MPRView>(form.StudyView, "mprView");
        }

        /// <summary>
        /// Walks the three MPR panes in turn; the remote picture must exist before its data is
        /// compared with the local one.
        /// </summary>
        private static void AssertSamePictures(MPRView expected, MPRView actual)
        {
            foreach (Func<MPRView, PictureView> pane in new Func<MPRView, PictureView>[] { m => m.AxialView, m => m.CoronalView, m => m.SagittalView })
            {
                Assert.Equal(pane(expected).FrameNumber, pane(actual).FrameNumber);
                Assert.NotNull(pane(actual).Picture);
                Assert.Equal(pane(expected).Picture.Data, pane(actual).Picture.Data);
            }
        }

        [Fact]
        public void ARemoteStudyShowsTheMprPicturesOfTheLocalStudy()
        {
            Assert.Equal(OpenStudyResult.Success, _remote.OpenRemoteStudy(_fx.Address, "study.std"));
            Assert.Equal(OpenStudyResult.Success, _local.OpenStudy(File));
            Application.DoEvents();
            StudyView view = _remote.StudyView;
            Assert.True(view.IsRemoteStudy);
            // In remote mode there is no voxel cube, so the pictures come from the server.
            Assert.Null(view.Study.Cube);
            Assert.Equal(ViewType.MPR, view.CurrentView);
            AssertSamePictures(Mpr(_local), Mpr(_remote));

            // the axial pane's hairline moves the coronal pane of each viewer to frame 4
            foreach (ViewerForm form in new[] { _local, _remote })
                ViewerTests.Field<Quavinia.Common.Declarations.ControlIntDelegate>(Mpr(form).AxialView, "HorizontalHairlinesMoved")(Mpr(form).AxialView, 4);
            Application.DoEvents();
            // The remote coronal pane is checked by number; the picture comparison then also
            // covers the local pane's number.
            Assert.Equal(4, Mpr(_remote).CoronalView.FrameNumber);
            AssertSamePictures(Mpr(_local), Mpr(_remote));
        }

        /// <summary>A panoramic curve drawn on the axial pane of MPR; the view goes to the panoramic view.</summary>
        private static PanoramicView DrawCurve(ViewerForm form)
        {
            RegionsLayer layer = ViewerTests.Field<RegionsLayer>(Mpr(form).AxialView, "_regions");
            // Five points in axial picture pixels, forming an arch from (2, 3) down to y 12 and
            // back up to (18, 3).
            Point[] curve = { new Point(2, 3), new Point(6, 10), new Point(10, 12), new Point(14, 10), new Point(18, 3) };
            foreach (Point pt in curve)
            {
                // Each point is a press and release with the panoramic tool; the double-click on
                // the last point ends the curve.
                layer.HandleMouseDown(pt, MouseButtons.Left, Tool.Panoramic);
                layer.HandleMouseUp(pt, MouseButtons.Left, Tool.Panoramic);
            }
            layer.HandleMouseDoubleClick(curve[curve.Length - 1], MouseButtons.Left, Tool.Panoramic);
            Application.DoEvents();
            // Ending the curve switches the study view to the panoramic view.
            Assert.Equal(ViewType.Panoramic, form.StudyView.CurrentView);
            return ViewerTests.Field<PanoramicView>(form.StudyView, "panoramicView");
        }

        [Fact]
        public void APanoramicCurveAndItsCrossSectionsComeFromTheServer()
        {
            Assert.Equal(OpenStudyResult.Success, _remote.OpenRemoteStudy(_fx.Address, "study.std"));
            Assert.Equal(OpenStudyResult.Success, _local.OpenStudy(File));
            Application.DoEvents();
            // The same curve is drawn in both viewers so that their panoramic and cross-section
            // pictures can be compared.
            PanoramicView local = DrawCurve(_local), remote = DrawCurve(_remote);
            Picture panoramic = ViewerTests.Field<OTPView>(remote, "otpView").Picture;
            Assert.NotNull(panoramic);
            Assert.Equal(ViewerTests.Field<OTPView>(local, "otpView").Picture.Data, panoramic.Data);
            // The cross-section pictures are kept in the CS view's private _cells list.
            List<ORPicture> localCells = ViewerTests.Field<List<ORPicture>>(ViewerTests.Field<CSView>(local, "csView"), "_cells");
            List<ORPicture> remoteCells = ViewerTests.Field<List<ORPicture>>(ViewerTests.Field<CSView>(remote, "csView"), "_cells");
            Assert.NotEmpty(remoteCells);
            // Both viewers must have the same number of cells, and each remote cell needs a
            // picture equal to the local one.
            Assert.Equal(localCells.Count, remoteCells.Count);
            for (int i = 0; i < remoteCells.Count; i++)
            {
                Assert.NotNull(remoteCells[i].Picture);
                Assert.Equal(localCells[i].Picture.Data, remoteCells[i].Picture.Data);
            }
        }

        [Fact]
        public void SwitchedToItsLocalFileTheStudyGoesOnFromTheFile()
        {
            Assert.Equal(OpenStudyResult.Success, _remote.OpenRemoteStudy(_fx.Address, "study.std"));
            Assert.Equal(OpenStudyResult.Success, _local.OpenStudy(File));
            StudyView view = _remote.StudyView;
            // the file loads on a BackgroundWorker whose completion is posted to the caller's context: under
            // Mono the WinForms context posts to the thread that made its first control, which need not be
            // the thread xunit runs this test on, so the test runs the completion itself
            PumpedContext context = new PumpedContext();
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                // SwitchToLocalMode starts the file load; the loop pumps until IsRemoteStudy turns
                // false, which shows that the completion has run.
                _remote.SwitchToLocalMode(File);
                // Pumping stops after 30 seconds at most, and the asserts below then fail.
                DateTime end = DateTime.Now.AddSeconds(30);
                while (view.IsRemoteStudy && DateTime.Now < end)
                    context.Pump();
            }
            finally
            {
                // The earlier context is restored even if pumping throws, so later code on this
                // thread is unaffected.
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            Assert.False(view.IsRemoteStudy);
            // After the switch the cube is loaded, unlike in remote mode.
            Assert.NotNull(view.Study.Cube);

            // the study is closed on the server: the frames the panes load now come from the file
            foreach (ViewerForm form in new[] { _local, _remote })
                ViewerTests.Field<Quavinia.Common.Declarations.ControlIntDelegate>(Mpr(form).AxialView, "VerticalHairlinesMoved")(Mpr(form).AxialView, 9);
            Application.DoEvents();
            Assert.Equal(9, Mpr(_remote).SagittalView.FrameNumber);
            AssertSamePictures(Mpr(_local), Mpr(_remote));
        }

        /// <summary>
        /// Queues Post callbacks instead of running them, so they run on the thread that calls
        /// Pump; Send keeps the base behaviour.
        /// </summary>
        private sealed class PumpedContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<Action> _posted = new ConcurrentQueue<Action>();

            public override void Post(SendOrPostCallback d, object state)
            {
                // The queue is concurrent because the background worker posts from its own thread.
                _posted.Enqueue(() => d(state));
            }

            public void Pump()
            {
                Action posted;
                while (_posted.TryDequeue(out posted))
                    posted();
                // DoEvents afterwards lets the forms handle any messages the callbacks caused.
                Application.DoEvents();
            }
        }

        [Fact]
        public void AStudyTheServerDoesNotHoldIsNotOpened()
        {
            // A name the server does not hold fails to open and leaves the viewer out of remote
            // mode with no study.
            Assert.Equal(OpenStudyResult.Failed, _remote.OpenRemoteStudy(_fx.Address, "missing.std"));
            Assert.False(_remote.StudyView.IsRemoteStudy);
            Assert.Null(_remote.StudyView.Study);
        }
    }
}
