using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
namespace MelsaTia.StudyViewerService
{
    // Provide the ProjectInstaller class which allows 
    // the service to be installed by the Installutil.exe tool
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private ServiceProcessInstaller process;
        private ServiceInstaller service;

        public ProjectInstaller()
        {
            process = new ServiceProcessInstaller();
            // LocalSystem gives the service local system rights, including write access to the
            // studies folder under the install directory.
            process.Account = ServiceAccount.LocalSystem;
            service = new ServiceInstaller();
            // Must match the ServiceName set in RendaBexStudyFetcher, or the installed service
            // will not map to it.
            service.ServiceName = "RendaBexStudyFetcher";
            service.Description = "This service gets studies from storage server.";
            service.StartType = ServiceStartMode.Automatic;
            Installers.Add(process);
            Installers.Add(service);
        }
    }

}
