/*
 * Entry point for the Windows service: it hands one SnapOnService to ServiceBase.Run, which
 * returns only after the service stops.
 */
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceProcess;

namespace SOLRELIO.DortaTro.Service
{
    static class Program
    {
        #region Private Members
        private static ServiceHost _ServiceHost = null;
        #endregion

        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]{
                                    new SnapOnService() 
            };

            ServiceBase.Run(ServicesToRun);
        }
    }
}
