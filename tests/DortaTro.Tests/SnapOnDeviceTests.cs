/*
 * Runs a simulated Fieldbus device through the test application and checks what SnapOnDevice adds
 * on top of its data source. The device definition supplies groups of labelled items, items are
 * read and written by name, and features are answered by name or as combined expressions. Each
 * test seeds the simulated device before Start, and ReadFeatures then reads the features from the
 * values the device holds at that moment.
 */
using System.Linq;
using AMS.OPCServer;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.DortaTro;
using Xunit;

namespace DortaTro.Tests
{
    public class SnapOnDeviceTests
    {
        /// <summary>
        /// The device the container builds from the device definition: a read group with its
        /// labels (prefix and label, group label over the variable's, items kept by feature), read
        /// with MsgRead, and a value written with MsgWrite.
        /// </summary>
        [Fact]
        public void ReadsGroupsWithLabelsAndWritesByName()
        {
            AMSDeviceIdentity identity;
            SimulatedDevice simulated = SimulatedDevices.AddFieldbus("201", out identity);
            SnapOnTestApplication application = SnapOnTestApplication.Start(identity);
            application.ReadFeatures();
            SnapOnDevice device = application.SnapOnDevice;

            Group group = device.GetGroup("MVScreenVars");
            Assert.Equal(new[] { "MassFlow", "Density", "Temperature", "FLOCAL1", "FLOCAL2" }, group.ItemList.Select(i => i.Name));
            Assert.Equal("Mass Flow", group.ItemList.First().Label);
            Assert.Equal("Line Density", group.ItemList.ElementAt(1).Label);

            ItemValueResultCollection results;
            DiagnosticInfoCollection diagnostics;
            // MsgRead takes the group's item collection and returns results keyed by item name,
            // here checked against values AddFieldbus seeded (12.5 and 4.44).
            StatusCode status = device.MsgRead(new OperationContext(), device.GetItemCollectionFromGroup("MVScreenVars"), out results, out diagnostics);
            Assert.True(StatusCode.IsGood(status));
            Assert.Equal(12.5f, results["MassFlow"].Value);
            Assert.Equal(4.44f, results["FLOCAL2"].Value);

            // MsgWrite addresses the item by name; the value arrives in the device variable
            // TB/TEMPERATURE, read back from the simulator.
            Assert.True(StatusCode.IsGood(device.MsgWrite("Temperature", 30.5f)));
            Assert.Equal(30.5f, simulated.GetValue("TB/TEMPERATURE"));
        }

        /// <summary>
        /// Features asked by name, each from the identity, the device's reads or the features
        /// before it; feature sets combine them.
        /// </summary>
        [Fact]
        public void AnswersFeaturesByName()
        {
            AMSDeviceIdentity identity;
            SimulatedDevice simulated = SimulatedDevices.AddFieldbus("203", out identity);
            // Seeded before Start, so the feature read takes this value in.
            simulated.SetValue("TB/GSV_ENABLE", true);
            SnapOnTestApplication application = SnapOnTestApplication.Start(identity);
            application.ReadFeatures();
            SnapOnDevice device = application.SnapOnDevice;

            // The identity is a Fieldbus one, so the FF features hold and the HART ones do not.
            Assert.True(device.IsFeatureEnabled("IsFFDevice"));
            Assert.True(device.IsFeatureEnabled("IsITKDevice"));
            Assert.False(device.IsFeatureEnabled("IsHARTDevice"));
            Assert.False(device.IsFeatureEnabled("Is8XX"));
            Assert.True(device.IsFeatureEnabled("IsNot8XX"));
            Assert.True(device.IsFeatureEnabled("IsOnlineMV"));
            Assert.False(device.IsFeatureEnabled("IsOfflineMV"));
            Assert.True(device.IsFeatureEnabled("IsNotHARTOfflineDevice"));
            Assert.True(device.IsFeatureEnabled("IsLongTagAvailable"));
            Assert.True(device.IsFeatureEnabled("Gas"));
            Assert.False(device.IsFeatureEnabled("Liquid"));
            // A feature name the device does not know answers false rather than throwing.
            Assert.False(device.IsFeatureEnabled("Unknown"));
            // & needs both sides and ! negates a name; in the next set | needs only one side, so
            // Gas alone makes it true.
            Assert.True(device.IsFeatureSetMatch("IsFFDevice&!IsHARTDevice"));
            Assert.True(device.IsFeatureSetMatch("IsHARTDevice|Gas"));
            // Conditions can also compare a named value: MatrixDataUnit is 163, as seeded into
            // TB/MATRIX_UNIT, so = holds and != fails.
            Assert.True(device.IsConditionValid("IsFFDevice&MatrixDataUnit=163"));
            Assert.False(device.IsConditionValid("MatrixDataUnit!=163"));
        }

        /// <summary>
        /// An attached core below revision 3.5 makes a non-8XX device offline only.
        /// </summary>
        [Fact]
        public void OnlineMVNeedsTheAttachedCoreRevision()
        {
            AMSDeviceIdentity identity;
            SimulatedDevice simulated = SimulatedDevices.AddFieldbus("204", out identity);
            // 3.0 is below the 3.5 limit; AddFieldbus seeds 4.0, which is why the other tests see
            // IsOnlineMV true.
            simulated.SetValue("TB/CORE_SW_REV", 3.0f);
            SnapOnTestApplication application = SnapOnTestApplication.Start(identity);
            application.ReadFeatures();

            Assert.False(application.SnapOnDevice.IsFeatureEnabled("IsOnlineMV"));
            Assert.True(application.SnapOnDevice.IsFeatureEnabled("IsOfflineMV"));
        }
    }
}
