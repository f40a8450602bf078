/*
 * Registers the service with Windows at install time. The install utility finds this class through
 * RunInstaller(true) and runs the two child installers added in the constructor: one sets the
 * process account, the other sets the service name, display name, description and start mode.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace SOLRELIO.DortaTro.Service
{
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        #region Private Member Variables
        private ServiceProcessInstaller process;

        private ServiceInstaller service;
        #endregion

        #region Constructors
        public ProjectInstaller()
        {
           process = new ServiceProcessInstaller();
           // The service process runs under the LocalSystem account.
           process.Account = ServiceAccount.LocalSystem;

           service = new ServiceInstaller();
           service.Description = "Northwind Instruments SnapOn Service work with AMS Device Manager to run Meter Verification for Northwind Instruments devices.";
           service.DisplayName = "LantaRo";
           // Automatic start means Windows starts the service at boot.
           service.StartType = ServiceStartMode.Automatic;

           // This name must equal SnapOnService.ServiceName, or the installed entry will not match
           // the running service.
           service.ServiceName = "LantaRo";
           Installers.Add(process);
           Installers.Add(service);
        }
        #endregion
    }
}
