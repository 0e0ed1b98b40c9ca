/*
 * Runs as a Windows service that, on start, loads app-config settings into static fields, makes
 * sure the studies folder and its Temp subfolder exist, then hosts StudyInfoService over WCF. The
 * static fields and the QueueManager in QueueMng are shared state for other code in the process.
 * OnStop flags the queue manager to end and closes the host, and a later start rebuilds
 * everything.
 */
using System;
using System.IO;
using System.Configuration;
using System.Reflection;
using System.ServiceProcess;
using System.ServiceModel;
using MelsaTia.StudyViewerService.Model;
namespace MelsaTia.StudyViewerService
{
    public class RendaBexStudyFetcher : ServiceBase
    {
 
        /// <summary>
        /// Null while the service is stopped; OnStart and OnStop test this to know whether a host
        /// must be closed.
        /// </summary>
        public ServiceHost serviceHost = null;
        public static string StudiesFolderPath = string.Empty;
        public static string DispatcherWebServiceURL = string.Empty;
        public static int NumberOfConcurrentThreads = 3;
        /// <summary>
        /// Appended to the entry assembly's folder by plain string concatenation, hence the leading
        /// backslash.
        /// </summary>
        const string cstrStudiesPathSuffix =@"\Data\Studies";
        /// <summary>
        /// A new instance is made on every initialize call, so each start gets a fresh manager.
        /// </summary>
        public static QueueManager QueueMng;
        public RendaBexStudyFetcher()
        {
            this.ServiceName = "RendaBexStudyFetcher";
        }
 
        public static void Main()
        {
            ServiceBase.Run(new RendaBexStudyFetcher());
        }
 
        // Start the Windows service.
        protected override void OnStart(string[] args)
        {
            // A host can remain from an earlier start; it is closed before a new one is made.
            if (serviceHost != null)
            {
                serviceHost.Close();
            }

            // Configuration is read before the host is opened, so the first requests see it set up.
            initialize();

            // Create the ServiceHost.
            serviceHost = new ServiceHost(typeof(StudyInfoService));

            // Open the ServiceHostBase to create listeners and start listening for messages.
            serviceHost.Open();
            Logger.Log.InfoFormat("Study viewer service is started at {0}", DateTime.Now);

        }
 
        protected override void OnStop()
        {
            // IsEnd is raised before the host closes, and only when a host exists; a stop without
            // a running host changes nothing.
            if (serviceHost != null)
            {
                //send THREAD end message

                if (QueueMng != null) QueueMng.IsEnd = true;
                serviceHost.Close();
                serviceHost = null;
                Logger.Log.InfoFormat("Study viewer service is stopped at {0}", DateTime.Now);
            }
        }


        #region Helpers
        private void initialize()
        {
            QueueMng = new QueueManager();
            
            try
            {
                //get number of concurrent threads
                string strStudyFolder = ConfigurationManager.AppSettings["NumberOfConcurrentThreads"];
                int num = 3;
                // TryParse leaves num at 0 when it fails, so the default is restored: a missing or
                // non-numeric NumberOfConcurrentThreads gives 3.
                if (!int.TryParse(strStudyFolder, out num)) num = 3;
                NumberOfConcurrentThreads = num;

                //get studies path
                strStudyFolder = ConfigurationManager.AppSettings["StudiesFolder"];
                // "~" or an empty value selects the default: with the executable in folder D, the
                // path becomes D\Data\Studies.
                if (strStudyFolder != "~" && !String.IsNullOrEmpty(strStudyFolder))
                {
                    

                    StudiesFolderPath = strStudyFolder;
                }
                else
                {
                    strStudyFolder = Assembly.GetEntryAssembly().Location;
                    FileInfo fi = new FileInfo(strStudyFolder);
                    strStudyFolder = fi.DirectoryName;
                    StudiesFolderPath = strStudyFolder + cstrStudiesPathSuffix;
                }
                // Create also builds any missing parent folders; an existing folder is left as it
                // is.
                DirectoryInfo dinfo = new DirectoryInfo(StudiesFolderPath);
                if (!dinfo.Exists)
                    dinfo.Create();
                Logger.Log.Info(string.Format("StudiesFolderPath: {0}", StudiesFolderPath));
                //create dirctory
                
                QueueMng.LocalTempPath =  Path.Combine(StudiesFolderPath,"Temp");
                dinfo = new DirectoryInfo(QueueMng.LocalTempPath);
                if (!dinfo.Exists)
                    dinfo.Create();
                


                // Stored without checks; a missing DispatcherURL key leaves the field null.
                strStudyFolder = ConfigurationManager.AppSettings["DispatcherURL"];
                DispatcherWebServiceURL = strStudyFolder;
                Logger.Log.Info(DispatcherWebServiceURL);
            }
            catch (Exception ex)
            {
                // Any failure here is logged and rethrown, so the service does not start with
                // incomplete configuration.
                Logger.Log.ErrorFormat("Error initializing Configuration " + ex.Message, DateTime.Now);
                // Rethrowing makes OnStart fail before the ServiceHost is created, so no endpoint
                // opens.
                throw;
             
            }
 

         
        }

 
        #endregion

    }
}
