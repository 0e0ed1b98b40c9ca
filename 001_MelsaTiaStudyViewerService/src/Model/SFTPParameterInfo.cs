/*
 * Plain mutable holder for secure file transfer settings: each property reads and writes its own
 * private field with no checks, so values stay null until set.
 */
namespace MelsaTia.StudyViewerService.Model
{
    public class SFTPParameterInfo
    {
        private string sFTPIP;
        private string sFTPUserName;
        private string password;
        private string remoteFolder;

        public string SFTPIP
        {
            get { return sFTPIP; }
            set { sFTPIP = value; }
        }

        public string SFTPUserName
        {
            get { return sFTPUserName; }
            set { sFTPUserName = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>
        /// Stored exactly as given; no path form or trailing separator is enforced.
        /// </summary>
        public string RemoteFolder
        {
            get { return remoteFolder; }
            set { remoteFolder = value; }
        }

    }
}
