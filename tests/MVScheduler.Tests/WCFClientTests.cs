using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using SOLRELIO.DortaTro.WPFCore;
using Xunit;

namespace MVScheduler.Tests
{
    /// <summary>
    /// The scheduler's connection over the configured endpoint (the test process's config names
    /// the same one as the application's) to a service hosted here.
    /// </summary>
    [Collection("Global")]
    public class WCFClientTests
    {
        private class StatusRecorder : IServiceStatusWindow
        {
            public readonly List<bool> States = new List<bool>();
            public void UpdateServiceComunicationStatus(bool Status) { lock (States) States.Add(Status); }
        }

        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
        private class HostedService : FakeSchedulerService { }

        /// <summary>
        /// After opening, the client registers for callbacks and loads the task list; a closed
        /// channel is reported to the window and, with AutoReconnect, opened and reported again.
        /// </summary>
        [Fact]
        public void ConnectRegistersLoadsTasksAndReportsLoss()
        {
            HostedService service = new HostedService();
            service.Tasks["1"] = new MeterVerificationTaskDefinition() { ID = "1", Name = "FT-1" };
            ServiceHost host = new ServiceHost(service);
            host.AddServiceEndpoint(typeof(ISchedulerService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:8751/SnapOnService");
            host.Open();
            StatusRecorder window = new StatusRecorder();
            Global._MainWindow = window;
            try
            {
                WCFClient client = new WCFClient() { AutoReconnect = true };
                Assert.True(client.Connect());
                Assert.Equal(new[] { "RegisterCallback" }, service.Calls);
                Assert.Equal("FT-1", Global.TaskDefinitionList["1"].Name);

                // A channel that closes is reported, then opened again and reported.
                ((IClientChannel)client._ChannelProxy).Abort();
                for (int i = 0; i < 300 && window.States.Count < 3; i++)
                    Thread.Sleep(100);
                Assert.Equal(new[] { true, false, true }, window.States);
                Assert.Equal(new[] { "RegisterCallback", "RegisterCallback" }, service.Calls);
                Assert.True(client.GetServerConnectionStatus());
            }
            finally
            {
                Global._MainWindow = null;
                host.Abort();
            }
        }
    }
}
