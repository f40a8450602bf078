/*
 * Tests HART devices end to end through SnapOnDevice, whose reads and writes reach each simulated
 * device as raw frames through the OPC server's HartFrameItem. Each test adds a simulated HART
 * device under its own number and starts the test application on the identity that call returns.
 * Several tests install a HartResponder that records each request frame before handing it to the
 * device's AnswerCommand, so they can check how many frames a call sends and which bytes they
 * hold. The failure tests set an error on the frame item, after which that device's HART exchanges
 * fail until the error is cleared.
 */
using System.Collections.Generic;
using System.Linq;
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

            // The expected 41 is the same device type code given to GetDeviceDefinition at the end
            // of this file.
            Assert.Equal(41, application.SnapOnDevice.ReadValue<int>("DeviceTypeCode"));
            Assert.True(StatusCode.IsGood(application.SnapOnDevice.Write("DeviceTag", "NEWTAG")));
            Assert.Equal("NEWTAG", application.SnapOnDevice.ReadValue<string>("DeviceTag").Trim());
            // A read, a write and a read back give at least three answered frames; >= rather than
            // == leaves room for any further frames these calls send.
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
            // The error goes on the frame item rather than on a named parameter, so every HART
            // read of this device fails until the timer below clears it.
            frameItem.SetError(OpcServerSimulator.HartFrameItem, unchecked((int)0xC0040007));
            // The timer fires once, after 500 ms, so MsgRead has to keep retrying for at least
            // that long before a read can come back good.
            Timer repair = new Timer(state => frameItem.ClearError(OpcServerSimulator.HartFrameItem), null, 500, Timeout.Infinite);

            ItemValueResultCollection results;
            DiagnosticInfoCollection diagnostics;
            // MsgRead runs on the test thread here and returns only once a read succeeds or it
            // gives up.
            StatusCode status = application.SnapOnDevice.MsgRead(new OperationContext(), new ItemCollection { new Item("DeviceTypeCode") }, out results, out diagnostics);

            Assert.True(StatusCode.IsGood(status));
            Assert.Equal(41, System.Convert.ToInt32(results["DeviceTypeCode"].Value));
            repair.Dispose();
        }
    
        /// <summary>
        /// MsgRead gives up and reports the failure when the device stays silent.
        /// </summary>
        [Fact]
        public void MsgReadReportsACommunicationErrorThatLasts()
        {
            AMSDeviceIdentity identity;
            SimulatedDevices.AddHart("507", out identity);
            SnapOnTestApplication application = SnapOnTestApplication.Start(identity);
            // Nothing clears this error, so MsgRead can only end by giving up.
            OpcServerSimulator.Instance.GetDevice("/DeviceId/507").SetError(OpcServerSimulator.HartFrameItem, unchecked((int)0xC0040007));

            ItemValueResultCollection results = null;
            DiagnosticInfoCollection diagnostics;
            StatusCode status = null;
            // MsgRead runs on a background thread so that a read which never returns cannot hang
            // the test run; the lambda stores the status for the assertion below.
            Thread read = new Thread(() => status = application.SnapOnDevice.MsgRead(new OperationContext(), new ItemCollection { new Item("DeviceTypeCode") }, out results, out diagnostics)) { IsBackground = true };
            read.Start();

            // Join returns false after 30 s, which fails the test if MsgRead never gives up.
            Assert.True(read.Join(30000));
            Assert.False(StatusCode.IsGood(status));
        }
    
        /// <summary>
        /// The Modbus-over-HART commands of 002 and 004: registers by address, coefficients by
        /// time period index (kept in the index cache, sent by a transaction read), the viscosity
        /// range registers and the density offset coil.
        /// </summary>
        [Fact]
        public void ReadsAndWritesModbusRegistersOverHart()
        {
            AMSDeviceIdentity identity;
            SimulatedHartDevice hart = SimulatedDevices.AddHart("503", out identity);
            List<byte[]> frames = new List<byte[]>();
            // The responder records each request frame and then passes it to the device, so later
            // assertions can count the frames and check their bytes.
            OpcServerSimulator.Instance.GetDevice("/DeviceId/503").HartResponder = frame => { frames.Add(frame); return hart.AnswerCommand(frame); };
            SnapOnDevice device = SnapOnTestApplication.Start(identity).SnapOnDevice;

            // Each write is checked by reading the same item back by name.
            Assert.True(StatusCode.IsGood(device.Write("DensityRegister", 998.5f)));
            Assert.Equal(998.5f, device.ReadValue<float>("DensityRegister"));

            Assert.True(StatusCode.IsGood(device.Write("FlowCoefficientK1", 1.5f)));
            Assert.True(StatusCode.IsGood(device.Write("FlowCoefficientK2", 2.5f)));
            Assert.Equal(1.5f, device.ReadValue<float>("FlowCoefficientK1"));
            Assert.Equal(2.5f, device.ReadValue<float>("FlowCoefficientK2"));
            // After the K1 and K2 writes and reads, TimePeriodCoeffIndex reads 2, matching K2, the
            // last coefficient touched.
            Assert.Equal(2, device.ReadValue<int>("TimePeriodCoeffIndex"));

            // Clearing the list lets frames.Single() below check that this one read sent exactly
            // one frame.
            frames.Clear();
            object deviceIndex;
            device.Read("DeviceCoeffIndex", out deviceIndex);
            // The read must send exactly one frame with exactly these bytes; the deviceIndex value
            // itself is not checked.
            Assert.Equal(new byte[] { 201, 1, 2 }, frames.Single());

            // Data type, starting address and value are written as one collection. The results and
            // diagnostics are not checked; the outcome is checked by reading the named register
            // item back.
            ItemValueCollection register = new ItemValueCollection { new ItemValue("ModbusOverHartDataType", 2), new ItemValue("ModbusOverHartStartingAddress", 4165), new ItemValue("ModbusDataValue", 3) };
            ItemResultCollection results;
            DiagnosticInfoCollection diagnostics;
            device.Write(new OperationContext(), register, out results, out diagnostics);
            Assert.Equal(3, device.ReadValue<int>("MBUS_ViscRangeSelIndex_Hart"));
            // The same kind of write with data type 4 and a float value, checked the same way
            // against the scale item.
            register = new ItemValueCollection { new ItemValue("ModbusOverHartDataType", 4), new ItemValue("ModbusOverHartStartingAddress", 4172), new ItemValue("ModbusDataValue", 12.5f) };
            device.Write(new OperationContext(), register, out results, out diagnostics);
            Assert.Equal(12.5f, device.ReadValue<float>("DEN_ViscRangeScale_Hart"));

            // The coil is written as a bool and read back as one.
            Assert.True(StatusCode.IsGood(device.Write("SaveDensityOffset", true)));
            Assert.True(device.ReadValue<bool>("SaveDensityOffset"));
        }
    
        /// <summary>
        /// A coefficient, or a viscosity range selection or scale, whose register read fails is
        /// reported as failed, not as a good read.
        /// </summary>
        [Fact]
        public void CoefficientReadReportsAFailedRegisterRead()
        {
            AMSDeviceIdentity identity;
            SimulatedDevices.AddHart("508", out identity);
            SnapOnDevice device = SnapOnTestApplication.Start(identity).SnapOnDevice;
            // The coefficient is written while the frame item still works, so the reads below fail
            // only because of the error set next.
            Assert.True(StatusCode.IsGood(device.Write("FlowCoefficientK1", 1.5f)));
            OpcServerSimulator.Instance.GetDevice("/DeviceId/508").SetError(OpcServerSimulator.HartFrameItem, unchecked((int)0xC0040007));

            object value;
            // Only the status is checked, not the value; each of the three reads must report a
            // status that is not good.
            Assert.False(StatusCode.IsGood(device.Read("FlowCoefficientK1", out value)));
            Assert.False(StatusCode.IsGood(device.Read("MBUS_ViscRangeSelIndex_Hart", out value)));
            Assert.False(StatusCode.IsGood(device.Read("DEN_ViscRangeScale_Hart", out value)));
        }
    
        /// <summary>
        /// A HART device's features and validity variables, read through HART over AMS; the
        /// simulated device holds no feature key.
        /// </summary>
        [Fact]
        public void AnswersHartFeaturesAndValidityVariables()
        {
            AMSDeviceIdentity identity;
            SimulatedHartDevice hart = SimulatedDevices.AddHart("504", out identity);
            // The values set here come back through the validity variables read below. No feature
            // key is set, so FeatureKeyCode reads 0.
            hart.Set("AttachedCoreSoftwareRevision", 4.0f);
            hart.Set("SensorSerialNumber", 7654321);
            SnapOnTestApplication application = SnapOnTestApplication.Start(identity);
            // ReadFeatures is called here, before any IsFeatureEnabled call.
            application.ReadFeatures();
            SnapOnDevice device = application.SnapOnDevice;

            Assert.True(device.IsFeatureEnabled("IsHARTDevice"));
            Assert.False(device.IsFeatureEnabled("IsFFDevice"));
            Assert.True(device.IsFeatureEnabled("IsOnlineMV"));
            Assert.True(device.IsFeatureEnabled("IsHARTOnlineMVDevice"));
            Assert.True(device.IsFeatureEnabled("IsShortTagAvailable"));
            Assert.True(device.IsFeatureEnabled("Liquid"));

            ItemValueResultCollection results;
            DiagnosticInfoCollection diagnostics;
            // GetItemCollectionFromGroup supplies the items of the configured DeviceValidityVars
            // group, and MsgRead returns their results keyed by item name.
            device.MsgRead(new OperationContext(), device.GetItemCollectionFromGroup("DeviceValidityVars"), out results, out diagnostics);
            // Values go through Convert.ToInt32, so the assertions hold whatever integer type each
            // item reads as.
            Assert.Equal(41, System.Convert.ToInt32(results["DeviceTypeCode"].Value));
            Assert.Equal(7654321, System.Convert.ToInt32(results["SensorSerialNumber"].Value));
            Assert.Equal(0, System.Convert.ToInt32(results["FeatureKeyCode"].Value));
        }

        /// <summary>
        /// The meter verification items of a HART transmitter as 008's and 009's run and 011's
        /// history sync use them: run control written in one frame, the run status read in one,
        /// and the run log entry read by the index the run selects (kept in the index cache and
        /// carried by the log read's request).
        /// </summary>
        [Fact]
        public void RunsMeterVerificationItemsOverHart()
        {
            AMSDeviceIdentity identity;
            SimulatedHartDevice hart = SimulatedDevices.AddHart("506", out identity);
            List<byte[]> frames = new List<byte[]>();
            OpcServerSimulator.Instance.GetDevice("/DeviceId/506").HartResponder = frame => { frames.Add(frame); return hart.AnswerCommand(frame); };
            SnapOnDevice device = SnapOnTestApplication.Start(identity).SnapOnDevice;

            // The three run control items go out in one Write call, and the assertion below
            // expects a single frame whose first byte is 205.
            ItemValueCollection start = new ItemValueCollection { new ItemValue("EnableFCFVerification", 6), new ItemValue("StiffnessLimitSetpoint", .04), new ItemValue("OutputStateDuringFCFV", 0) };
            ItemResultCollection written;
            DiagnosticInfoCollection diagnostics;
            Assert.True(StatusCode.IsGood(device.Write(new OperationContext(), start, out written, out diagnostics)));
            Assert.Equal(205, frames.Single()[0]);
            Assert.Equal(6, device.ReadValue<int>("EnableFCFVerification"));
            Assert.Equal(.04f, device.ReadValue<float>("StiffnessLimitSetpoint"));

            // Only StateAtAbort and StiffnessOutOfLimitsRPO are set, so AbortCode and the LPO flag
            // read 0.
            hart.Set("StateAtAbort", 3);
            hart.Set("StiffnessOutOfLimitsRPO", 1);
            frames.Clear();
            ItemValueResultCollection status;
            ItemCollection result = new ItemCollection { new Item("AbortCode"), new Item("StateAtAbort"), new Item("StiffnessOutOfLimitsLPO"), new Item("StiffnessOutOfLimitsRPO") };
            Assert.True(StatusCode.IsGood(device.MsgRead(new OperationContext(), result, out status, out diagnostics)));
            // Results are compared in request order: AbortCode, StateAtAbort, then the LPO flag
            // and the RPO flag.
            Assert.Equal(new[] { 0, 3, 0, 1 }, status.Cast<ItemValueResult>().Select(r => System.Convert.ToInt32(r.Value)));
            // All four status items must come back from a single frame.
            Assert.Equal(206, frames.Single()[0]);

            hart.Set("FCFVDatalog_RunNumber", 12);
            hart.Set("FCFVDatalog_TimeInitiated", 86400);
            hart.Set("FCFVDatalog_LPONormalizedData", 0.25f);
            frames.Clear();
            // The MsgWrite of the index sends no frame. frames.Single() below sees only the log
            // read's request, and that request carries the index the MsgWrite kept.
            Assert.True(StatusCode.IsGood(device.MsgWrite("FCFVDatalog_Index", 1)));
            Assert.Equal(12, device.ReadValue<int>("FCFVDatalog_RunNumber"));
            Assert.Equal(new byte[] { 207, 1, 1 }, frames.Single());
            // TimeInitiated is read as uint, so the expected value is 86400u. These last reads
            // come after the frame check and are not counted.
            Assert.Equal(86400u, device.ReadValue<uint>("FCFVDatalog_TimeInitiated"));
            Assert.Equal(0.25f, device.ReadValue<float>("FCFVDatalog_LPONormalizedData"));
        }

        /// <summary>
        /// HART never uses the DD configuration: without one (as the scheduler app sets up its
        /// HART source) the HART setup still goes on.
        /// </summary>
        [Fact]
        public void SetsUpHartWithoutADDConfiguration()
        {
            AMSDeviceIdentity identity;
            SimulatedDevices.AddHart("505", out identity);
            // The application is constructed rather than started through Start, so only the steps
            // below set up the data source, and none of them gives it a DD configuration.
            SnapOnTestApplication application = new SnapOnTestApplication(identity);
            AMSHartDataSource dataSource = new AMSHartDataSource(new NamedProperties { { "CONNECTION_TYPE", "dpi.SnapOn.Hart" } }, application);
            // The first Initialize takes the HART device definition from the registry; the
            // configuration path and the connected channel are given afterwards.
            dataSource.Initialize(application.DeviceRegistry.Configuration.GetDeviceDefinition("31", "41", "6", "hart"));
            dataSource.ConfigurationPath = SnapOnApplication.GetAbsoultePath("Devices\\SnapOnHart.xml");
            // The channel is connected to the identity's plant server before the data source takes
            // it in the second Initialize.
            AMSChannelMaster channel = new AMSChannelMaster(identity.AMSDeviceID);
            channel.Connect(identity.PlantServer);
            dataSource.Initialize(channel);
            // Identity is set last, after both Initialize calls; the read below must then answer
            // from the device.
            dataSource.Identity = identity;

            ItemValueResult result;
            DiagnosticInfo diagnostic;
            dataSource.Read(new OperationContext(), new Item("DeviceTypeCode"), out result, out diagnostic);
            Assert.Equal(41, System.Convert.ToInt32(result.Value));
        }
    }
}
