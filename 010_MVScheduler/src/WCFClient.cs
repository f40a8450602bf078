using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using SOLRELIO.DortaTro.WPFCore;

namespace MVScheduler
{
    /// <summary>
    /// The duplex channel to the scheduler service. After the channel opens it registers for the
    /// service's callbacks and loads the task list; when the channel faults or closes the main
    /// window is told, and with AutoReconnect the channel is opened again.
    /// </summary>
    public class WCFClient
    {
        private DuplexChannelFactory<ISchedulerService> _ChannelFactory;
        public ISchedulerService _ChannelProxy;
        private int _RetryCount = 0;
        private ServerCallback _ServerCallback = new ServerCallback();
        private bool _IsConnected = false;
        private int _Reconnecting = 0;

        public WCFClient()
        {
        }

        public bool AutoReconnect { get; set; }

        public ServerCallback ServerCallback
        {
            get { return _ServerCallback; }
        }

        public bool GetServerConnectionStatus()
        {
            return _IsConnected;
        }

        /// <summary>
        /// Opens the channel; does not throw. When the service cannot be reached and AutoReconnect
        /// is set, the channel is opened again in the background until it answers.
        /// </summary>
        public bool Connect()
        {
            if (!Open() && AutoReconnect)
                StartReconnect();
            return _IsConnected;
        }

        private bool Open()
        {
            //Get our endpoint

            //1. Look in our exe folder
            ServiceModelSectionGroup config = ServiceModelSectionGroup.GetSectionGroup(ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location));
            if (config != null)
            {
                ChannelEndpointElement endPoint = null;
                ChannelEndpointElement[] endPoints = new ChannelEndpointElement[config.Client.Endpoints.Count];
                config.Client.Endpoints.CopyTo(endPoints, 0);
                endPoint = endPoints.Where(EP => EP.Name == "SOLRELIOServiceEndpoint").FirstOrDefault();
                if (endPoint != null)
                {
                    try
                    {
                        _ChannelFactory = new DuplexChannelFactory<ISchedulerService>(_ServerCallback, endPoint.Name);
                        ISchedulerService channel = _ChannelFactory.CreateChannel();
                        _RetryCount++;
                        ((IClientChannel)channel).Open();
                        _ChannelProxy = channel;
                        ((IClientChannel)channel).Faulted += new System.EventHandler(WcfNetworkService_Faulted);
                        ((IClientChannel)channel).Closed += new System.EventHandler(WcfNetworkService_Closed);
                        // The service pushes status and list refreshes only to registered clients.
                        _ChannelProxy.RegisterCallback();
                        Global.TaskDefinitionList = _ChannelProxy.GetTasksList();
                        _ServerCallback.MVCurrentTabRefresh(Global.TaskDefinitionList);
                        _RetryCount = 0;
                        SetConnectionStatus(true);
                    }
                    catch (Exception ex)
                    {
                        SOLRELIO.Log.Error("WCFClient::Connect: the scheduler service could not be reached (attempt " + _RetryCount + ")", ex);
                        // The next attempt makes a new factory; this one is let go with its channel.
                        if (_ChannelFactory != null)
                            _ChannelFactory.Abort();
                        SetConnectionStatus(false);
                    }
                }
            }
            return _IsConnected;
        }

        private void WcfNetworkService_Closed(object sender, System.EventArgs e)
        {
            ConnectionLost(sender);
        }

        private void WcfNetworkService_Faulted(object sender, System.EventArgs e)
        {
            ConnectionLost(sender);
        }

        /// <summary>
        /// Reports the loss of the open channel; with AutoReconnect a new channel is opened.
        /// </summary>
        private void ConnectionLost(object channel)
        {
            ((IClientChannel)channel).Faulted -= WcfNetworkService_Faulted;
            ((IClientChannel)channel).Closed -= WcfNetworkService_Closed;
            ((IClientChannel)channel).Abort();
            SetConnectionStatus(false);
            if (AutoReconnect)
                StartReconnect();
        }

        /// <summary>
        /// One background loop at a time opens the channel again every five seconds until the
        /// service answers.
        /// </summary>
        private void StartReconnect()
        {
            if (Interlocked.Exchange(ref _Reconnecting, 1) == 1)
                return;
            // A thread of its own: the loop sleeps, and pool threads are what WCF answers on.
            new Thread(() =>
            {
                while (!Open())
                    Thread.Sleep(5000);
                Interlocked.Exchange(ref _Reconnecting, 0);
            }) { IsBackground = true }.Start();
        }

        private void SetConnectionStatus(bool status)
        {
            _IsConnected = status;
            if (Global._MainWindow != null)
                Global._MainWindow.UpdateServiceComunicationStatus(status);
        }
    }
}
