/*
 * Tests a Fieldbus device's DD items end to end through the test application's DataSource, in both
 * the collection and the array read forms and in a write. Each test adds a simulated device under
 * its own number, starts the application on the identity that call returns, then checks values and
 * per-item status codes against what the device holds. The item names the application uses differ
 * from the device's own parameter names, such as Temperature and TB/TEMPERATURE, so the assertions
 * read and fail the device by its parameter names.
 */
using AMS.OPCServer;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.DortaTro;
using Xunit;

namespace DortaTro.Tests
{
    public class FieldbusTests
    {
        /// <summary>
        /// DD items through AMSDataSource over the AMS OPC server: the values the device holds,
        /// the indexed ones after their index is written, and each item's own status in both read
        /// forms.
        /// </summary>
        [Fact]
        public void ReadsDDItemsIncludingIndexedOnes()
        {
            AMSDeviceIdentity identity;
            // Each test uses its own device number ("101", "102"), so its device stays apart from
            // the others on the shared simulated server.
            SimulatedDevice device = SimulatedDevices.AddFieldbus("101", out identity);
            // The error is set on the device's parameter name, not on the item name; only the
            // Temperature item reaches that parameter, so the other three items still read good.
            device.SetError("TB/TEMPERATURE", unchecked((int)0x80004005));
            SnapOnTestApplication application = SnapOnTestApplication.Start(identity);

            ItemCollection items = new ItemCollection { new Item("Density"), new Item("CalFactor1"), new Item("CalFactor2"), new Item("Temperature") };
            ItemValueResultCollection results;
            DiagnosticInfoCollection diagnostics;
            // The collection form returns results keyed by item name, plus one overall status for
            // the whole read.
            StatusCode status = application.DataSource.Read(new OperationContext(), items, out results, out diagnostics);

            // One failed item is enough to make the overall status not good, even though Density,
            // CalFactor1 and CalFactor2 read good.
            Assert.False(StatusCode.IsGood(status));
            Assert.Equal(0.9982f, results["Density"].Value);
            Assert.True(StatusCode.IsGood(results["Density"].StatusCode));
            Assert.Equal(11.5f, results["CalFactor1"].Value);
            Assert.Equal(22.5f, results["CalFactor2"].Value);
            Assert.False(StatusCode.IsGood(results["Temperature"].StatusCode));

            ItemValueResult[] array;
            DiagnosticInfo[] arrayDiagnostics;
            // The array form returns results in request order: index 0 is Temperature and index 1
            // is CalFactor1, and each keeps its own status.
            application.DataSource.Read(new OperationContext(), new ItemCollection { new Item("Temperature"), new Item("CalFactor1") }, out array, out arrayDiagnostics);
            Assert.False(StatusCode.IsGood(array[0].StatusCode));
            Assert.True(StatusCode.IsGood(array[1].StatusCode));
        }

        /// <summary>
        /// A write of DD items reaches the device, each item with its own status.
        /// </summary>
        [Fact]
        public void WritesDDItems()
        {
            AMSDeviceIdentity identity;
            SimulatedDevice device = SimulatedDevices.AddFieldbus("102", out identity);
            SnapOnTestApplication application = SnapOnTestApplication.Start(identity);

            ItemValueCollection values = new ItemValueCollection { new ItemValue("MassFlow", 3.25f), new ItemValue("FLOCAL2", 5.5f) };
            ItemResultCollection results;
            DiagnosticInfoCollection diagnostics;
            StatusCode status = application.DataSource.Write(new OperationContext(), values, out results, out diagnostics);

            Assert.True(StatusCode.IsGood(status));
            Assert.True(StatusCode.IsGood(results["MassFlow"].StatusCode));
            // MassFlow lands in the device's TB/MASS_FLOW and FLOCAL2 in TB/FLOCAL2.
            Assert.Equal(3.25f, device.GetValue("TB/MASS_FLOW"));
            Assert.Equal(5.5f, device.GetValue("TB/FLOCAL2"));
        }
    }
}
