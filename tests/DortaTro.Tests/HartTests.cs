using System.Threading;
using AMS.OPCServer;
using HartDeviceSimulator;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.DortaTro;
using Xunit;

namespace DortaTro.Tests
{
    public class HartTests
    {
        /// <summary>
        /// HART commands that 002 runs over AMSHartDataSource reach the device as raw frames
        /// through the HART_Frame item, and its answers come back as items.
        /// </summary>
        [Fact]
        public void RunsHartCommandsThroughTheHartFrameItem()
        {
            AMSDeviceIdentity identity;
            SimulatedHartDevice hart = SimulatedDevices.AddHart("501", out identity);
            SnapOnTestApplication application = SnapOnTestApplication.Start(identity);

            Assert.Equal(41, application.SnapOnDevice.ReadValue<int>("DeviceTypeCode"));
            Assert.True(StatusCode.IsGood(application.SnapOnDevice.Write("DeviceTag", "NEWTAG")));
            Assert.Equal("NEWTAG", application.SnapOnDevice.ReadValue<string>("DeviceTag").Trim());
            Assert.True(hart.AnswerCount >= 3);
        }
    
        /// <summary>
        /// MsgRead repeats a read that failed for want of communication until the device answers.
        /// </summary>
        [Fact]
        public void MsgReadRetriesOnCommunicationErrors()
        {
            AMSDeviceIdentity identity;
            SimulatedDevices.AddHart("502", out identity);
            SnapOnTestApplication application = SnapOnTestApplication.Start(identity);
            SimulatedDevice frameItem = OpcServerSimulator.Instance.GetDevice("/DeviceId/502");
            frameItem.SetError(OpcServerSimulator.HartFrameItem, unchecked((int)0xC0040007));
            Timer repair = new Timer(state => frameItem.ClearError(OpcServerSimulator.HartFrameItem), null, 500, Timeout.Infinite);

            ItemValueResultCollection results;
            DiagnosticInfoCollection diagnostics;
            StatusCode status = application.SnapOnDevice.MsgRead(new OperationContext(), new ItemCollection { new Item("DeviceTypeCode") }, out results, out diagnostics);

            Assert.True(StatusCode.IsGood(status));
            Assert.Equal(41, System.Convert.ToInt32(results["DeviceTypeCode"].Value));
            repair.Dispose();
        }
    }
}
