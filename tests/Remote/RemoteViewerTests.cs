using System;
using System.IO;
using System.Windows.Forms;
using DICOMLib;
using Quavinia._3DCT.Viewing.UI.Views;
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
        private readonly ViewerForm _remote = new ViewerForm(), _local = new ViewerForm();

        public RemoteViewerTests(StudyServerFixture fx)
        {
            _fx = fx;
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

        private string File { get { return Path.Combine(_fx.Folder, "study.std"); } }

        private static MPRView Mpr(ViewerForm form)
        {
            return ViewerTests.Field<MPRView>(form.StudyView, "mprView");
        }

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
            Assert.Null(view.Study.Cube);
            Assert.Equal(ViewType.MPR, view.CurrentView);
            AssertSamePictures(Mpr(_local), Mpr(_remote));

            // the axial pane's hairline moves the coronal pane of each viewer to frame 4
            foreach (ViewerForm form in new[] { _local, _remote })
                ViewerTests.Field<Quavinia.Common.Declarations.ControlIntDelegate>(Mpr(form).AxialView, "HorizontalHairlinesMoved")(Mpr(form).AxialView, 4);
            Application.DoEvents();
            Assert.Equal(4, Mpr(_remote).CoronalView.FrameNumber);
            AssertSamePictures(Mpr(_local), Mpr(_remote));
        }

        [Fact]
        public void AStudyTheServerDoesNotHoldIsNotOpened()
        {
            Assert.Equal(OpenStudyResult.Failed, _remote.OpenRemoteStudy(_fx.Address, "missing.std"));
            Assert.False(_remote.StudyView.IsRemoteStudy);
            Assert.Null(_remote.StudyView.Study);
        }
    }
}
