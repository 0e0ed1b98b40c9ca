/*
 * Downloads one study file over SFTP with Tamir.SharpSsh and reports the transfer through its own
 * events. The constructor opens the connection with the password from SFTPParameterInfo, and Get
 * then copies RemoteFolder/Name into LocalTempPath/Name. The library's start, progress and end
 * callbacks become Started, ProgressChanged and Finish, and a failing Get raises Error. Cancel
 * only sets a flag, which the next progress callback turns into a cancel of the library transfer.
 */
using System;
using System.IO;
using Tamir.SharpSsh;

namespace MelsaTia.StudyViewerService.Model
{
    public class StudyDownload
    {
        

        /// <summary>
        /// Handler exceptions are logged here instead of propagating back into the library's
        /// transfer callback.
        /// </summary>
        protected virtual void OnChanged(int transferredBytes, int totalBytes, string message)
        {
            try
            {
                if (ProgressChanged != null)
                    ProgressChanged(this, transferredBytes, totalBytes, message);
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
        }
        public delegate void ErrorDelegate(StudyDownload sender, string Message);
        public delegate void ProgressChangedEventHandler(StudyDownload sender, int transferredBytes, int totalBytes, string message);
        public delegate void StartedDelegate(StudyDownload sender);
        public delegate void FinishedDelegate(StudyDownload sender);

        public event ProgressChangedEventHandler ProgressChanged;
        public event StartedDelegate Started;
        public event ErrorDelegate Error;
        public event FinishedDelegate Finish;

        /// <summary>
        /// The study being fetched; the studyInfo property exposes it so handlers can find its
        /// queue entry by StudyId.
        /// </summary>
        private StudyInfo _sftpStudyInfo;
        private SFTPParameterInfo _sftpParameterInfo;
        private SshTransferProtocolBase sshTPB;
        /// <summary>
        /// Set by Cancel and read in the progress callback.
        /// </summary>
        private bool _cancel = false;
        /// <summary>
        /// Connects right away, so creating an instance already opens the session. A failure to
        /// create or connect the Sftp object is logged and does not escape the constructor.
        /// </summary>
        public StudyDownload(StudyInfo sftpStudyInfo, SFTPParameterInfo sftpParameterInfo)
        {
            try
            {
                _cancel = false;
                this._sftpStudyInfo = sftpStudyInfo;
                this._sftpParameterInfo = sftpParameterInfo;

                string username = sftpParameterInfo.SFTPUserName;
                string passwd = sftpParameterInfo.Password;
                string sftpSever = sftpParameterInfo.SFTPIP;


                this.sshTPB = new Sftp(sftpSever, username);
                this.sshTPB.Password = passwd;
                this.sshTPB.OnTransferStart += new FileTransferEvent(this.sshTPB_OnTransferStart);
                this.sshTPB.OnTransferProgress += new FileTransferEvent(this.sshTPB_OnTransferProgress);
                this.sshTPB.OnTransferEnd += new FileTransferEvent(this.sshTPB_OnTransferEnd);

                sshTPB.Connect();
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
                if (this.Error != null)
                    this.Error(this, ex.Message);
            }
        }
        /// <summary>
        /// Close failures are only logged.
        /// </summary>
        public void SFTPDisconnect()
        {
            try
            {
                this.sshTPB.Close();
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
        }

        public StudyInfo studyInfo
        {
            get { return _sftpStudyInfo; }
        }

        /// <summary>
        /// Started fires before the first progress report, so listeners can mark the study
        /// Transferring before any percentage arrives.
        /// </summary>
        private void sshTPB_OnTransferStart(string src, string dst, int transferredBytes, int totalBytes, string message)
        {
            try
            {
                Logger.Log.Info("Before Started Event");

                if (this.Started != null)
                    this.Started(this);

                OnChanged(transferredBytes, totalBytes, message);
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
        }

        /// <summary>
        /// After Cancel, progress is no longer reported, and the library transfer is cancelled on
        /// each further callback.
        /// </summary>
        private void sshTPB_OnTransferProgress(string src, string dst, int transferredBytes, int totalBytes, string message)
        {
            try
            {
                if(_cancel)
                {
                    this.sshTPB.Cancel();
                }
                else
                {
                    OnChanged(transferredBytes, totalBytes, message);
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
        }

        /// <summary>
        /// The final progress report comes before Finish, so listeners see the last byte count
        /// before they treat the file as complete.
        /// </summary>
        private void sshTPB_OnTransferEnd(string src, string dst, int transferredBytes, int totalBytes, string message)
        {
            try
            {
                OnChanged(transferredBytes, totalBytes, message);

                if (this.Finish != null)
                    this.Finish(this);
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
        }

        public void Put()
        {
            
        }

        public void Get()
        {
            try
            {
                // The remote path is joined with a forward slash, as SFTP paths use, while the
                // local target goes through the folder check.
                string src = _sftpParameterInfo.RemoteFolder + "/" + _sftpStudyInfo.Name;
                string dst = _pathInFolder(_sftpStudyInfo.LocalTempPath, _sftpStudyInfo.Name);
                Logger.Log.Info("Before Get File");
                this.sshTPB.Get(src, dst);
            }
            catch (Exception ex)
            {
                // On failure the session is closed and Error carries the message; QueueManager
                // responds by putting the study back to None.
                Logger.Log.Error(ex);
                this.SFTPDisconnect();
                if (this.Error != null)
                    this.Error(this, ex.Message);
            }
        }


        public void Cancel()
        {
            _cancel = true;
        }

        /// <summary>
        /// Same check as in QueueManager: rejects names whose full path falls outside the folder,
        /// such as ..\x, and returns the folder joined with the name as given.
        /// </summary>
        private static string _pathInFolder(string folder, string name)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            string full = Path.GetFullPath(Path.Combine(baseFull, name));
            string prefix = baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseFull : baseFull + Path.DirectorySeparatorChar;
            if (!full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException("Study name leads outside of the folder: " + name);
            return Path.Combine(folder, name);
        }
    }
}
