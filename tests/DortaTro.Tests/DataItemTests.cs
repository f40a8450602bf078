/*
 * Checks the data items a simulated Fieldbus device creates by item name, each test on a device of
 * its own with its features read. A test asks the device for an item, then checks the item's
 * concrete type and the text it shows. Values are set directly or passed as a related item's
 * update, or the item fills itself from later device reads. Items that fill themselves are polled
 * with WaitFor before the assertion.
 */
using System;
using System.Linq;
using System.Threading;
using SOLRELIO.Data;
using SOLRELIO.DortaTro;
using Xunit;

namespace DortaTro.Tests
{
    /// <summary>
    /// 001's bindable data items, created through the device by the type the FDA configuration
    /// names, showing device values as text.
    /// </summary>
    public class DataItemTests
    {
        /// <summary>
        /// Each test passes its own identifier, so its device gets a moniker of its own on the
        /// shared simulated server; ReadFeatures is called here because Start only connects and
        /// builds the device.
        /// </summary>
        private static SnapOnDevice StartDevice(string id)
        {
            AMSDeviceIdentity identity;
            SimulatedDevices.AddFieldbus(id, out identity);
            SnapOnTestApplication application = SnapOnTestApplication.Start(identity);
            application.ReadFeatures();
            return application.SnapOnDevice;
        }

        /// <summary>
        /// Polls up to 100 times, 50 ms apart, so about five seconds at most; on timeout it returns
        /// quietly and leaves the failure to the assertion that follows.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void ShowsDeviceValuesAsText()
        {
            SnapOnDevice device = StartDevice("301");

            DataItem date = device.CreateBindableDataItem("InstallDate");
            Assert.IsType<DateDataItem>(date);
            // 86400 + 3600 seconds is one day and one hour, shown as 1996-01-02 01:00, so the
            // count starts at 1996-01-01 00:00; a value of 0 shows None rather than that start.
            date.Value = 86400 + 3600;
            Assert.Equal("1996-01-02 01:00", date.Text);
            date.Value = 0;
            Assert.Equal("None", date.Text);

            DataItem dateTime = device.CreateBindableDataItem("LastMVTime");
            Assert.IsType<BindableDateTimeDataItem>(dateTime);
            dateTime.Value = 60;
            Assert.Equal("1996-01-01 00:01", dateTime.Text);

            DataItem unit = device.CreateBindableDataItem("MassFlowText");
            // The text is empty until a value is set; the expected text is built with
            // string.Format, so its decimal separator follows the current culture as the item's
            // does.
            Assert.Equal("", unit.Text);
            unit.Value = device.ReadValue<float>("MassFlow");
            Assert.Equal(string.Format("{0:0.00} g/s", 12.5f), unit.Text);

            DataItem pv = device.CreateBindableDataItem("PVCode");
            // The PV text comes from an update of the related PVCode item; with the seeded code 0
            // it shows 12.50, the same as the seeded mass flow.
            pv.UpdateRelatedItem(new ItemValueResult("PVCode") { Value = device.ReadValue<int>("PVCode") });
            Assert.Equal(string.Format("{0:0.00}", 12.5f), pv.Text);

            DataItem pvLabel = device.CreateBindableDataItem("PVLabel");
            pvLabel.UpdateRelatedItem(new ItemValueResult("PVCode") { Value = 1 });
            Assert.Equal("Density", pvLabel.Text);

            EnumDataItem direction = (EnumDataItem)device.CreateBindableDataItem("FlowDirection");
            Assert.Equal(new[] { "Forward", "Reverse" }, direction.Enumeration.Select(e => e.Text));
            direction.Value = 1;
            Assert.Equal("Reverse", direction.Text);

            EnumDataItem outputMode = (EnumDataItem)device.CreateBindableDataItem("OutputMode");
            Assert.IsType<ConditionalEnumDataItem>(outputMode);
            Assert.Equal(new[] { "Hold at Last Value", "Output at Fault" }, outputMode.Enumeration.Select(e => e.Text));

            DataItem result = device.CreateBindableDataItem("ResultText");
            Assert.IsType<BindableStaticDataItem>(result);
            Assert.Equal("Pass", result.Text);
        }

        /// <summary>
        /// Items whose text or list comes from further device reads, asynchronously.
        /// </summary>
        [Fact]
        public void FillsItemsFromFurtherReads()
        {
            SnapOnDevice device = StartDevice("302");

            EnumDataItem teachMode = (EnumDataItem)device.CreateBindableDataItem("TeachMode");
            Assert.IsType<BindableSpecialEnumVariable>(teachMode);
            // The list fills after a further device read; its last entry is the name seeded in
            // TB/TEACH_MODE_NAME.
            WaitFor(() => teachMode.Enumeration.Count == 2);
            Assert.Equal("Custom", teachMode.Enumeration.Last().Text);

            DataItem viscosity = device.CreateBindableDataItem("ViscosityUnit");
            Assert.IsType<BindableViscosityUnitDataItem>(viscosity);
            WaitFor(() => viscosity.Text == "cSt");
            Assert.Equal("cSt", viscosity.Text);
        }

        /// <summary>
        /// The totalizer unit follows the totalizer source: source 0 (mass total) shows the unit
        /// of the mass total (kg), not the HART unit code (g).
        /// </summary>
        [Fact]
        public void TotalizerUnitFollowsItsSource()
        {
            SnapOnDevice device = StartDevice("303");

            DataItem totalizerUnit = device.CreateBindableDataItem("TotalizerUnit");
            Assert.IsType<TotalizerUnitVariable>(totalizerUnit);
            WaitFor(() => totalizerUnit.Text == "kg");
            Assert.Equal("kg", totalizerUnit.Text);
            // Only this test stops its device; the others leave theirs running.
            device.Stop();
        }
    }
}
