using System.Collections.Generic;
using System.IO;
using AMS.OPCServer;
using SOLRELIO.Common;
using SOLRELIO.DortaTro;
using SOLRELIO.Network;
using Xunit;

namespace DortaTro.Tests
{
    public class AmsOpcTests
    {
        /// <summary>
        /// A session on the AMS OPC server of this machine: a device's items read and written as
        /// an OPC group, and the network a tag is on.
        /// </summary>
        [Fact]
        public void ReadsAndWritesItemsAndFindsTheNetwork()
        {
            SimulatedDevice device = OpcServerSimulator.Instance.AddHartDevice("/DeviceId/401", "PT/401", "HARTNetwork401");
            device.SetValue("PV", 3.5f);
            AMSChannelMaster channel = new AMSChannelMaster("/DeviceId/401/Param/");
            Assert.True(channel.Connect("localhost"));

            OPCClientGroup group = new OPCClientGroup { Groupname = "Values", Group = channel._Server.CreateGroup("Values") };
            group.ItemCollection = new List<OPCClientSideItem> { new OPCClientSideItem("PV", "PV") };
            channel._Server.AddItems(ref group);

            Assert.True(StatusCode.IsGood(channel.ReadItems(group)));
            Assert.Equal(3.5f, group.ItemCollection[0].Value);
            group.ItemCollection[0].Value = 4.5f;
            Assert.True(StatusCode.IsGood(channel.WriteItem(group)));
            Assert.Equal(4.5f, device.GetValue("PV"));

            Assert.Equal("HARTNetwork401", channel._Server.GetNetWorkName("PT/401"));
            Assert.Equal("", channel._Server.GetNetWorkName("Unknown"));
            channel.Shutdown();
        }

        /// <summary>
        /// AMS result codes: no answer from the device is a communication error, a refused write
        /// is "busy", anything else plain Bad.
        /// </summary>
        [Fact]
        public void MapsAmsResultCodes()
        {
            SimulatedDevice device = OpcServerSimulator.Instance.AddHartDevice("/DeviceId/402", "PT-402", "HARTNetwork402");
            device.SetValue("PV", 1f);
            AMSChannelMaster channel = new AMSChannelMaster("/DeviceId/402/Param/");
            channel.Connect("127.0.0.1");
            OPCClientGroup group = new OPCClientGroup { Groupname = "Values", Group = channel._Server.CreateGroup("Values") };
            group.ItemCollection = new List<OPCClientSideItem> { new OPCClientSideItem("PV", "PV") };
            channel._Server.AddItems(ref group);

            device.SetError("PV", AmsResultCodes.CommError);
            Assert.Equal(DataSourceDiagnosticCodes.DeviceCommError, channel.ReadItems(group).Code);
            Assert.Equal(DataSourceDiagnosticCodes.DeviceCommError, channel.WriteItem(group).Code);
            device.SetError("PV", AmsResultCodes.AccessDenied);
            Assert.Equal(DataSourceDiagnosticCodes.DeviceBusy, channel.WriteItem(group).Code);
            device.SetError("PV", AmsResultCodes.DeviceBusy);
            Assert.Equal(StatusCode.BadCode, channel.ReadItems(group).Code);
        }

        /// <summary>
        /// The application's folder is a plain folder path, and its files are found below it.
        /// </summary>
        [Fact]
        public void FindsTheApplicationFiles()
        {
            Assert.True(Directory.Exists(SnapOnApplication.Path));
            Assert.True(File.Exists(SnapOnApplication.GetAbsoultePath("\\Devices\\SnapOnDD.xml")));
        }
    }
}
