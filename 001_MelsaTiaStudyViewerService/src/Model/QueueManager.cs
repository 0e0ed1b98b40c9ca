/*
 * Keeps an in-memory queue of studies not yet in the local studies folder, downloads them over
 * SFTP on worker threads and moves finished files into that folder. GetStudy and OrderStudies both
 * go through checkStudyInfo, which either reports a file already present or queues the study and
 * arms the add-to-queue timer. That timer runs _checkQueue, which gets SFTP parameters from the
 * dispatcher web service and starts one thread per study, up to the concurrency limit. Download
 * events move each study through the peTransferStatus values, and Finish arms the mover timer,
 * whose pass moves files out of the temp folder, drops them from the queue and re-arms the
 * add-to-queue timer. _studyQueue is shared by service calls, timer threads and download threads,
 * and every lookup in it takes a lock on the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.IO;
using MelsaTia.StudyViewerService.Dispatcher;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Timer = System.Timers.Timer;

namespace MelsaTia.StudyViewerService.Model
{
    public class QueueManager
    {
        /// <summary>
        /// Entries stay here from the moment a missing study is checked until its file is moved
        /// into the studies folder; the list object itself serves as the lock.
        /// </summary>
        List<StudyInfo> _studyQueue = new List<StudyInfo>();
        /// <summary>
        /// Stop flag: once true, _checkQueue starts no further downloads, and running downloads are
        /// cancelled at their next Started or progress callback.
        /// </summary>
        private bool _isEnd = false;
        /// <summary>
        /// Folder that downloads are written to before the mover pass moves them; it is copied onto
        /// each study when the study is taken from the queue.
        /// </summary>
        private string _localTempPath = string.Empty;
        private Timer _timMover = new Timer();
        private Timer _timAddToQueue = new Timer();
        /// <summary>
        /// Keeps a second _checkQueue pass from starting while one is running, since timer
        /// callbacks run on pool threads and can overlap.
        /// </summary>
        private bool _busy = false;
        /// <summary>
        /// Set from the last path segment of each dispatcher reply, so it holds the scanner of the
        /// most recently resolved study.
        /// </summary>
        private Guid _scannerId;

        /// <summary>
        /// Both timers start disabled, and each handler disables its own timer on entry, so they
        /// act as one-shot triggers that the queue code re-arms by setting Enabled. The mover waits
        /// one second and the queue check waits 100 ms.
        /// </summary>
        public QueueManager()
        {
            _timMover = new Timer();
            _timMover.Interval = 1000;
            _timMover.Elapsed += new ElapsedEventHandler(_timMover_Elapsed);
            _timMover.Enabled = false;

            _timAddToQueue = new Timer();
            _timAddToQueue.Interval = 100;
            _timAddToQueue.Elapsed += new ElapsedEventHandler(_timAddToQueue_Elapsed);
            _timAddToQueue.Enabled = false;

        }
        public bool IsEnd
        {
            get { return _isEnd; }
            set { _isEnd = value; }
        }
        public string LocalTempPath
        {
            get { return _localTempPath; }
            set { _localTempPath = value; }
        }
        public Guid ScannerId
        {
            get { return _scannerId; }
            set { _scannerId = value; }
        }

        /// <summary>
        /// Marks the request as on demand, which makes _getNextQueueStudy prefer it over ordered
        /// studies. It returns either the same object with IsAvailable and LocalPath set, or, if
        /// the study was already queued, the queued instance itself with its live status and
        /// percentage. A null argument is returned unchanged.
        /// </summary>
        public StudyInfo GetStudy(StudyInfo stdInfo)
        {
            StudyInfo stdInfoRes = stdInfo;
            try
            {
                if (stdInfoRes != null)
                {
                    Logger.Log.Info("Entered GeteStudy QueueManager");
                    stdInfoRes.IsOnDemandTransfer = true;
                    checkStudyInfo(ref stdInfoRes);
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
            return stdInfoRes;

        }

        /// <summary>
        /// Checks each study in turn, keeping IsOnDemandTransfer as the caller sent it, and queues
        /// missing files in list order. The queued instance swapped in by checkStudyInfo only
        /// replaces the local variable, so nothing changes in the caller's list. An on-demand entry
        /// that is already queued gets its flag overwritten by the ordered copy's value.
        /// </summary>
        public void OrderStudies(List<StudyInfo> stdInfoLst)
        {
            try
            {
                StudyInfo refStdInfo;
                foreach (StudyInfo stdInfo in stdInfoLst)
                {
                    refStdInfo = stdInfo;
                    checkStudyInfo(ref refStdInfo);
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
        }

        void _timMover_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Disabling first turns the auto-resetting timer into a single shot; the mover pass
            // re-arms it only when a move fails.
            _timMover.Enabled = false;
            Logger.Log.Info(" before _moveTransferredStudies");
            _moveTransferredStudies();
        }

        /// <summary>
        /// Disabled on entry for the same single-shot use; calls that arrive while a pass is
        /// running are turned away by the _busy check.
        /// </summary>
        void _timAddToQueue_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timAddToQueue.Enabled = false;
            Logger.Log.Info(" before checkQueueCall");
            _checkQueue();
        }

        private void _moveTransferredStudies()
        {
            List<StudyInfo> transferredStudies;
            // Takes a snapshot under the lock so the file moves, which can be slow, run without
            // holding it.
            lock (_studyQueue)
            {
                transferredStudies = _studyQueue.Where(std => std.TransferStatus == peTransferStatus.Transferred).ToList();
            }
            bool hasError = false;
            foreach (StudyInfo stdInfo in transferredStudies)
            {
                try
                {
                    FileInfo fi = new FileInfo(_pathInFolder(stdInfo.LocalTempPath, stdInfo.Name));
                    string newPath = _pathInFolder(RendaBexStudyFetcher.StudiesFolderPath, stdInfo.Name);
                    Logger.Log.Info(" before move " + newPath);
                    // Throws if, for example, the source is missing or the destination already
                    // exists; the study then stays Transferred and in the queue for the next try.
                    fi.MoveTo(newPath);
                    lock (_studyQueue)
                    {
                        _studyQueue.Remove(stdInfo);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log.Error("Move is failed", ex);
                    hasError = true;
                }
                Logger.Log.Info(" move is done ");
            }
            // Any failed move retries the whole Transferred set one second later.
            if (hasError)
                _timMover.Enabled = true;
            // Finished moves free download slots, so the queue is checked again.
            _timAddToQueue.Enabled = true;
        }

        private void checkStudyInfo(ref StudyInfo stdInfo)
        {
            try
            {
                // An UnauthorizedAccessException from a name that leaves the folder is caught
                // below, and stdInfo stays as it came in.
                string path = _pathInFolder(RendaBexStudyFetcher.StudiesFolderPath, stdInfo.Name);
                FileInfo fi = new FileInfo(path);
                if (fi.Exists)
                {
                    stdInfo.IsAvailable = true;
                    stdInfo.LocalPath = path;
                }
                else
                {
                    stdInfo.IsAvailable = false;
                    stdInfo.LocalPath = string.Empty;

                    StudyInfo refStd = stdInfo;
                    lock (_studyQueue)
                    {
                        // Matching is by StudyId, so a study requested twice is downloaded once,
                        // and both callers share one queue entry with the on-demand flag of the
                        // latest request.
                        StudyInfo studyInQueue = _studyQueue.Find(st => st.StudyId == refStd.StudyId);
                        if (studyInQueue != null)
                        {
                            studyInQueue.IsOnDemandTransfer = stdInfo.IsOnDemandTransfer;
                            stdInfo = studyInQueue;
                        }
                        else
                        {
                            Logger.Log.Info("Study Added to Queue");
                            _studyQueue.Add(stdInfo);
                            // Only a new entry arms the queue check.
                            _timAddToQueue.Enabled = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
        }
        
        /// <summary>
        /// Rejects study names that climb out of the folder. With folder C:\Studies and name ..\x,
        /// full is C:\x, which fails the C:\Studies\ prefix; the trailing separator also stops
        /// C:\StudiesOld from passing. An empty folder is checked against the current directory.
        /// The result is built from the folder as given, so a relative folder stays relative.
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

        /// <summary>
        /// Asks the dispatcher web service for the study's location, expected as four
        /// semicolon-separated fields: host, user name, password and remote folder. Any other field
        /// count returns null, so _checkQueue puts the study back to None. The text after the last
        /// slash of the remote folder is read as the scanner Guid and stored on both the study and
        /// the manager.
        /// </summary>
        private SFTPParameterInfo _getSFTPParameterInfo(StudyInfo stdInf)
        {
            Logger.Log.Info("Call to Dispatcher is invoked");
            SFTPParameterInfo sftpParam = null;
            try
            {
                MelsaTia.StudyViewerService.Dispatcher.Dispatcher dispatcher = new MelsaTia.StudyViewerService.Dispatcher.Dispatcher();
                dispatcher.Url = RendaBexStudyFetcher.DispatcherWebServiceURL;

                string url = dispatcher.GetStudyUrl(stdInf.StudyId.ToString());
                string[] sftpAddresses = Regex.Split(url, ";");
                // GetUpperBound(0) is the last index, so 3 means exactly four fields; a reply with
                // a trailing semicolon splits into five and also fails.
                if (sftpAddresses.GetUpperBound(0) != 3)
                    return null;
                sftpParam = new SFTPParameterInfo();
                sftpParam.SFTPIP = sftpAddresses[0];
                sftpParam.SFTPUserName = sftpAddresses[1];
                sftpParam.Password = sftpAddresses[2];
                sftpParam.RemoteFolder = sftpAddresses[3];
                string tempScannerID = sftpParam.RemoteFolder.Substring(sftpParam.RemoteFolder.LastIndexOf("/") + 1);
                // If that segment is not a Guid, the constructor throws; the exception is logged
                // below, and sftpParam, already filled, is still returned.
                stdInf.ScannerID = ScannerId = new Guid(tempScannerID);
            }
            catch (Exception ex)
            {
                Logger.Log.Error("Error in dispatcher web service communication. ", ex);
            }
            Logger.Log.Info("Dispatcher returned a message");
            return sftpParam;

        }

        /// <summary>
        /// Hands out at most one study per call, and only while fewer than
        /// NumberOfConcurrentThreads studies are InQueue or Transferring. With a limit of 3 and
        /// three active, it returns null and the pass ends. The chosen study is marked InQueue
        /// inside the lock, so the next call cannot pick it again.
        /// </summary>
        private StudyInfo _getNextQueueStudy()
        {
            StudyInfo stRes = null;
            try
            {
                lock (_studyQueue)
                {
                    List<StudyInfo> allInQueueLst = _studyQueue.FindAll(std => 
                        std.TransferStatus == peTransferStatus.InQueue || std.TransferStatus == peTransferStatus.Transferring);
                    if (allInQueueLst.Count < RendaBexStudyFetcher.NumberOfConcurrentThreads)
                    {
                        // On-demand requests come first, newest first, because FindLast takes the
                        // latest added; ordered studies follow, oldest first.
                        stRes = _studyQueue.FindLast(stInf => stInf.IsOnDemandTransfer && stInf.TransferStatus == peTransferStatus.None);
                        if (stRes != null)
                        {
                            stRes.LocalTempPath = _localTempPath;
                            stRes.TransferStatus = peTransferStatus.InQueue;
                        }
                        else
                        {
                            stRes = _studyQueue.Find(stInf => !stInf.IsOnDemandTransfer && stInf.TransferStatus == peTransferStatus.None);
                            if (stRes != null)
                            {
                                stRes.LocalTempPath = _localTempPath;
                                stRes.TransferStatus = peTransferStatus.InQueue;
                            }
                        }
                    }
                }
                
                if (stRes != null)
                {
                    Logger.Log.Info(stRes.LocalTempPath);
                    Logger.Log.Info(stRes.LocalPath);
                    Logger.Log.Info(stRes.Name);
                    Logger.Log.Info("Study Taken From Queue");
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
            return stRes;
            
        }

        /// <summary>
        /// Starts downloads until no study can be taken, capacity is reached or IsEnd is set. Each
        /// started study runs on its own thread through _go, so this loop does not wait for
        /// transfers.
        /// </summary>
        private void _checkQueue()
        {
            if (_busy)
                return;
            _busy = true;
            try
            {
                bool transStarted = true;
                List<StudyInfo> noParams = new List<StudyInfo>();
                while (transStarted)
                {
                    if (_isEnd)
                    {
                        transStarted = false;
                        break;
                    }
                    StudyInfo stdInfo = _getNextQueueStudy();
                    if (stdInfo == null || stdInfo.Name == string.Empty)
                    {
                        transStarted = false;
                        break;
                    }
                    SFTPParameterInfo sftpParam = _getSFTPParameterInfo(stdInfo);
                    if (sftpParam != null)
                    {
                        StudyDownloadHolder stdHolder = new StudyDownloadHolder();
                        stdHolder.SftpParamInfo = sftpParam;
                        stdHolder.StInfo = stdInfo;
                        Logger.Log.Info("invoke new thread for the download");
                        Thread thr = new Thread(_go);
                        thr.Start(stdHolder);
                    }
                    else
                    {
                        // With no parameters, the study goes back to None when this pass ends, so a
                        // later pass can try it again.
                        noParams.Add(stdInfo);
                    }

                }
                // The reset has to wait until after the loop: a study set back to None inside it
                // would be returned at once by the next _getNextQueueStudy call.
                noParams.ForEach(std => std.TransferStatus = peTransferStatus.None);
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
            finally
            {
                // Cleared in finally so an exception cannot leave the queue check blocked for
                // good.
                _busy = false;
            }
        }

        /// <summary>
        /// Thread entry for one download, where obj is the StudyDownloadHolder built in
        /// _checkQueue; all handlers are attached before Get begins the transfer.
        /// </summary>
        private void _go(object obj)
        {
            Logger.Log.Info("New thread is invoked");
            StudyDownloadHolder stdHolder = obj as StudyDownloadHolder;
            StudyDownload std = new StudyDownload(stdHolder.StInfo, stdHolder.SftpParamInfo);
            std.Error += new StudyDownload.ErrorDelegate(sftp_Error);
            std.Finish += new StudyDownload.FinishedDelegate(sftp_Finish);
            std.ProgressChanged += new StudyDownload.ProgressChangedEventHandler(sftp_ProgressChanged);
            std.Started += new StudyDownload.StartedDelegate(sftp_Started);
            std.Get();
        }

        private void sftp_ProgressChanged(StudyDownload sender, int transferredBytes, int totalBytes, string message)
        {
            try
            {
                // Cancel only sets a flag; StudyDownload acts on it at its next progress callback.
                if (_isEnd)
                    sender.Cancel();
                StudyInfo std = sender.studyInfo;
                if (std != null)
                {
                    StudyInfo stdInfo;
                    lock (_studyQueue)
                    {
                        stdInfo = _studyQueue.Find(study => study.StudyId == std.StudyId);
                    }
                    stdInfo.TransferStatus = peTransferStatus.Transferring;
                    // The double cast keeps the division from truncating: 2,500,000 of 10,000,000
                    // bytes gives 25, where integer division would give 0. A zero total is
                    // skipped, and the old percentage is kept.
                    if (totalBytes != 0)
                        stdInfo.PercentageDownloaded = (int)((double)transferredBytes / totalBytes * 100);
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
        }

        private void sftp_Started(StudyDownload sender)
        {
            try
            {
                Logger.Log.Info("SFTP Started");
                if (_isEnd)
                    sender.Cancel();
                StudyInfo std = sender.studyInfo;
                if (std != null)
                {
                    StudyInfo stdInfo;
                    lock (_studyQueue)
                    {
                        stdInfo = _studyQueue.Find(study => study.StudyId == std.StudyId);
                    }
                    if (stdInfo != null)
                        stdInfo.TransferStatus = peTransferStatus.Transferring;
                }
                Logger.Log.Info("SFTP Started end");
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
        }

        /// <summary>
        /// Marks the study Transferred and arms the mover, which moves the file from the temp
        /// folder into the studies folder; only after that does checkStudyInfo report the study as
        /// available.
        /// </summary>
        private void sftp_Finish(StudyDownload sender)
        {
            try
            {
                Logger.Log.Info("Finish download");
                StudyInfo std = sender.studyInfo;
                if (std != null)
                {
                    StudyInfo stdInfo;
                    lock (_studyQueue)
                    {
                        stdInfo = _studyQueue.Find(study => study.StudyId == std.StudyId);
                    }
                    if (stdInfo != null)
                    {
                        stdInfo.TransferStatus = peTransferStatus.Transferred;
                        Logger.Log.Info("Before _timMover.Enabled = true");
                        _timMover.Enabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
        }

        /// <summary>
        /// Puts the study back to None and arms the queue check, so a later pass retries it from
        /// the start with fresh dispatcher parameters.
        /// </summary>
        private void sftp_Error(StudyDownload sender, string Message)
        {
            try
            {
                StudyInfo std = sender.studyInfo;
                if (std != null)
                {
                    StudyInfo stdInfo;
                    lock (_studyQueue)
                    {
                        stdInfo = _studyQueue.Find(study => study.StudyId == std.StudyId);
                    }
                    if (stdInfo != null)
                        stdInfo.TransferStatus = peTransferStatus.None;
                    _timAddToQueue.Enabled = true;
                }                
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
        }
    }
}
