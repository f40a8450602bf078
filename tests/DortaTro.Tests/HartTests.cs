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
    }
}
