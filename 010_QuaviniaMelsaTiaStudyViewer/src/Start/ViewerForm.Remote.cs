/*
 * The main form's remote mode: a study held by a study server, opened through RemoteStudy and shown
 * like a local one; the study is closed on the server when the form closes.
 */
using System;
using System.Windows.Forms;
using DICOMLib;
using Quavinia.MelsaTia.StudyViewer.Model;

namespace Quavinia.MelsaTia.StudyViewer.Start
{
    public partial class ViewerForm
    {
        private RemoteStudy remoteStudy;

        public OpenStudyResult OpenRemoteStudy(string address, string studyName)
        {
            Logger.Log.Info("Opening study " + studyName + " on " + address);
            remoteStudy = new RemoteStudy(studyView, address);
            OpenStudyResult result = remoteStudy.Open(studyName);
            if (result != OpenStudyResult.Success)
            {
                Logger.Log.Error("The server " + address + " did not open the study " + studyName);
                remoteStudy.Close();
                return result;
            }
            FormClosed += delegate { remoteStudy.Close(); };
            ShowStudy(studyName + " (" + address + ")");
            Logger.Log.Info("Study " + studyName + " opened on " + address);
            return result;
        }

        /// <summary>Moves the remote study onto its local file; it goes on from the file once loaded.</summary>
        public OpenStudyResult SwitchToLocalMode(string fileName)
        {
            Logger.Log.Info("Switching to the local file " + fileName);
            Text = "Study viewer - " + fileName;
            return remoteStudy.SwitchToLocalMode(fileName);
        }
    }
}
