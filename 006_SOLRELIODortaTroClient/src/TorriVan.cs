/*
 * A console client that opens a duplex WCF channel to a scheduler service and reports whether the
 * service is reachable. Main creates a WCFClient and calls Connect once. Connect reads the client
 * endpoints from the calling assembly's configuration and picks the one named
 * "SOLRELIOServiceEndpoint". It then builds a DuplexChannelFactory around a Callbacks instance,
 * opens the channel and registers for callbacks. Messages pushed by the service arrive on
 * Callbacks.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Security;
using SOLRELIO.DortaTro.WPFCore;

namespace SOLRELIO.DortaTro.Client
{
    /// <summary>
    /// Callbacks are not posted to a captured synchronization context, so they can be dispatched
    /// while Main is blocked in ReadLine.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class Callbacks : ICallbacks
    {
        #region ICallbacks Members

        /// <summary>
        /// Only the task name is printed; message, progress and status are ignored.
        /// </summary>
        public void MVProgressUpdate(MeterVerificationTaskDefinition mvTaskDef, string message, int progress, int status)
        {
            Console.WriteLine("Callback Received: {0}", mvTaskDef.Name);
        }

        /// <summary>
        /// Tab refresh notifications are accepted and discarded.
        /// </summary>
        public void MVCurrentTabRefresh(SnapOnTaskDefinitionList tasklist)
        {

        }

        #endregion
    }

    public class WCFClient 
    {
        /// <summary>
        /// Each Connect call overwrites the factory and the proxy, so they always hold the latest
        /// attempt.
        /// </summary>
        private DuplexChannelFactory<ISchedulerService> _ChannelFactory;
        private ISchedulerService _ChannelProxy;
        /// <summary>
        /// Raised once per attempt that reaches channel creation and reset to zero on success, so
        /// two failed calls leave it at 2.
        /// </summary>
        private int _RetryCount = 0;
        /// <summary>
        /// A single callback instance is shared by every factory this client creates.
        /// </summary>
        private Callbacks myCallbacks = new Callbacks();

        public WCFClient( )
        {
        }

        public bool Connect()
        {
            //Get our endpoint

            //1. Look in our exe folder
            ServiceModelSectionGroup config = ServiceModelSectionGroup.GetSectionGroup(ConfigurationManager.OpenExeConfiguration(Assembly.GetCallingAssembly().Location));
            
            //2. Look in our user level
            ServiceModelSectionGroup userSectionGroup = ServiceModelSectionGroup.GetSectionGroup(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None));
            // Endpoints are searched only in the executable-level configuration.
            if (config != null)
            {
                ChannelEndpointElement endPoint = null;
                ChannelEndpointElement[] endPoints = new ChannelEndpointElement[config.Client.Endpoints.Count];
                config.Client.Endpoints.CopyTo(endPoints, 0);
                if (endPoints != null)
                {
                    // The name match is exact and case-sensitive, and FirstOrDefault yields null
                    // when no endpoint matches.
                    endPoint = endPoints.Where(EP => EP.Name == "SOLRELIOServiceEndpoint").FirstOrDefault();
                }
                if (endPoint != null)
                {
                    // Passing the endpoint name makes the factory take the binding and address
                    // from configuration.
                    _ChannelFactory = new DuplexChannelFactory<ISchedulerService>(myCallbacks, endPoint.Name);
                    _ChannelProxy = _ChannelFactory.CreateChannel();
                    _RetryCount++;
                    // The handlers are attached before Open so that the Opened event is not
                    // missed.
                    try
                    {
                        ((IClientChannel)_ChannelProxy).Faulted += new System.EventHandler(WcfNetworkService_Faulted);
                        ((IClientChannel)_ChannelProxy).Closed += new System.EventHandler(WcfNetworkService_Closed);
                        ((IClientChannel)_ChannelProxy).Opened += new System.EventHandler(WcfNetworkService_Opened);
                        ((IClientChannel)_ChannelProxy).Open();
                        // The service pushes callbacks only to registered channels.
                        _ChannelProxy.RegisterCallback();
                        // Reached only when Open and the registration succeed; any exception is
                        // swallowed, leaving the count raised.
                        _RetryCount = 0;
                        return true;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // False when no endpoint was found or opening failed.
            return false;
        }

        private void WcfNetworkService_Opened(object sender, System.EventArgs e)
        {
        }

        private void WcfNetworkService_Closed(object sender, System.EventArgs e)
        {
        }

        private void WcfNetworkService_Faulted(object sender, System.EventArgs e)
        {

        }
    }

    class Program
    {
        static void Main(string[] args)
        {
            WCFClient cl = new WCFClient();
            if (cl.Connect())
                Console.WriteLine("Service is available. Press <ENTER> to exit.");
            else
                Console.WriteLine("Service is not available. Press <ENTER> to exit.");
            // Keeps the process alive so that callbacks can still print while it waits.
            Console.ReadLine();            
        }
    }
}
