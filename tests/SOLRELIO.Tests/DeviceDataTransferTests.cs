/*
 * Runs DeviceDataTransfer between in-memory stubs and checks its events, progress figures and
 * copied values. The source reads values by name and marks absent names Bad. The destination
 * stores whatever it receives. The source's device supplies only variable definitions. Each test
 * subscribes to the events, calls Start and blocks on the completion event before checking
 * anything, because the handlers fill the counters and lists. The second test runs one transfer
 * twice to show that a restart copies every item again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using Xunit;

namespace SOLRELIO.Tests
{
    public class DeviceDataTransferTests
    {
        /// <summary>
        /// A device that knows variable definitions only, which is all the transfer asks of it.
        /// </summary>
        private class DefinitionsDevice : IDevice
        {
            public DeviceIdentity Identity { get; } = new DeviceIdentity { DeviceTypeCode = 41 };
            /// <summary>
            /// Only the name "Unknown" returns null, which gives the first test an item with no
            /// definition; every other name gets a fresh definition.
            /// </summary>
            public VariableDefinition GetVariableDefinition(string name) { return name == "Unknown" ? null : new VariableDefinition { Name = name }; }
            /// <summary>
            /// Every remaining member throws, so a transfer that used any of them would make the
            /// test fail.
            /// </summary>
            public IDataSource DataSource { get { throw new NotSupportedException(); } }
            public IResourceProvider ResourceProvider { get { throw new NotSupportedException(); } }
            public FDADeviceConfiguration FDADeviceConfiguration { get { throw new NotSupportedException(); } }
            public DeviceConfiguration DeviceConfiguration { get { throw new NotSupportedException(); } }
            public string DeviceConfigurationPath { get; set; }
            public string FDADeviceConfigurationPath { get; set; }
            public string DeviceName { get { throw new NotSupportedException(); } }
            public SOLRELIO.Controls.IControlFactory ControlFactory { get; set; }
            public SOLRELIO.UI.IWidgetController GetWidget(string widgetName) { throw new NotSupportedException(); }
            public void RemoveWidget(SOLRELIO.UI.IWidgetController controller) { throw new NotSupportedException(); }
            public SOLRELIO.Validators.IValidator GetValidator(string type) { throw new NotSupportedException(); }
            public IValueFormatter GetFormatter(string name) { throw new NotSupportedException(); }
            public StatusCode Read(OperationContext context, ItemCollection items, out ItemValueResultCollection results, out DiagnosticInfoCollection diagnosticInfos) { throw new NotSupportedException(); }
            public StatusCode Write(string name, object value) { throw new NotSupportedException(); }
            public StatusCode Write(OperationContext context, ItemValueCollection items, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfos) { throw new NotSupportedException(); }
            public void Initialize() { throw new NotSupportedException(); }
            public void Stop() { throw new NotSupportedException(); }
            public void Disconnect() { throw new NotSupportedException(); }
            public DataItem CreateBindableDataItem(string name) { throw new NotSupportedException(); }
            public IVariable GetVariable(string name) { throw new NotSupportedException(); }
            public IVariable GetOrCreateVariable(string name) { throw new NotSupportedException(); }
            public IDeviceDataSubscription GetOrCreateSubscription(string name) { throw new NotSupportedException(); }
            public bool IsConditionValid(string condition) { throw new NotSupportedException(); }
            public bool IsFeatureEnabled(string name) { throw new NotSupportedException(); }
            public bool IsFeatureSetMatch(string featureSet) { throw new NotSupportedException(); }
            public StatusCode Read(string name, out object value) { throw new NotSupportedException(); }
            public StatusCode Read(OperationContext context, Item item, out ItemValueResult itemValueResult, out DiagnosticInfo diagnosticInfo) { throw new NotSupportedException(); }
            public T ReadValue<T>(string name) { throw new NotSupportedException(); }
            public ItemValueResultCollection ReadSync(OperationContext context, ItemCollection items, out DiagnosticInfoCollection diagnosticInfos) { throw new NotSupportedException(); }
            public void ReadAsync(OperationContext context, ItemCollection items, Action<ReadResponse> callback) { throw new NotSupportedException(); }
            public void WriteAsync(OperationContext context, ItemValueCollection items, Action<WriteResponse> callback) { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Source device: holds values by name; a name it does not hold reads Bad.
        /// </summary>
        private class Source : IDeviceDataDownload
        {
            /// <summary>
            /// Public so each test can seed values before starting the transfer.
            /// </summary>
            public Dictionary<string, object> Values = new Dictionary<string, object>();
            public IDevice Device { get; } = new DefinitionsDevice();

            /// <summary>
            /// Builds one result per requested item, in request order. A name not held gets a null
            /// value and a Bad status, and any such item makes the call return Bad.
            /// </summary>
            public StatusCode Read(UploadDownloadItemCollection items, out UploadDownloadResultItemCollection results, out DiagnosticInfoCollection diagnosticInfos)
            {
                results = new UploadDownloadResultItemCollection();
                diagnosticInfos = new DiagnosticInfoCollection();
                StatusCode status = StatusCode.Good;
                foreach (UploadDownloadItem item in items)
                {
                    object value;
                    bool found = Values.TryGetValue(item.ItemName, out value);
                    results.Add(new UploadDownloadResultItem(item.ItemName, value, found ? StatusCode.Good : StatusCode.Bad));
                    if (!found)
                    {
                        status = StatusCode.Bad;
                    }
                }
                return status;
            }
        }

        private class Destination : IDeviceDataUpload
        {
            public Dictionary<string, object> Values = new Dictionary<string, object>();

            /// <summary>
            /// Overwrites any earlier value under the same name and reports every item Good, so any
            /// failed status comes from the source side.
            /// </summary>
            public StatusCode Write(UploadDownloadItemCollection items, out UploadDownloadResultItemCollection results, out DiagnosticInfoCollection diagnosticInfos)
            {
                results = new UploadDownloadResultItemCollection();
                diagnosticInfos = new DiagnosticInfoCollection();
                foreach (UploadDownloadItem item in items)
                {
                    Values[item.ItemName] = item.Value;
                    results.Add(new UploadDownloadResultItem(item.ItemName, item.Value, StatusCode.Good));
                }
                return StatusCode.Good;
            }
        }

        [Fact]
        public void CopiesItemsFromSourceToDestinationReportingEachItem()
        {
            Source source = new Source();
            source.Values["Density"] = 997.5f;
            // "Unknown" has a value in the source but no definition from the device.
            source.Values["Unknown"] = 3;
            Destination destination = new Destination();
            DeviceDataTransfer transfer = new DeviceDataTransfer(source, destination);
            ItemValueCollection items = new ItemValueCollection();
            items.Add(new ItemValue("Density"));
            // "Missing" has no value in the source.
            items.Add(new ItemValue("Missing"));
            items.Add(new ItemValue("Unknown"));
            transfer.SetCollection(items);

            int started = 0, errors = 0;
            List<TransferEventArgs> statuses = new List<TransferEventArgs>();
            // Manual reset keeps the event signaled once the single run completes.
            ManualResetEvent completed = new ManualResetEvent(false);
            // The counters and list are read only after the completion wait, whichever thread
            // raises the events.
            transfer.DataTransferStarted += e => started++;
            transfer.DataTransferStatus += e => statuses.Add(e);
            transfer.DataTransferError += (exception, message, e) => errors++;
            transfer.DataTransferCompleted += e => completed.Set();

            transfer.Start();
            // Bounds the test at ten seconds, so a transfer that never completes fails instead of
            // hanging.
            Assert.True(completed.WaitOne(10000));

            Assert.Equal(1, started);
            // Exactly one error event is expected for the run, and Missing is the only item whose
            // status is not Good.
            Assert.Equal(1, errors);
            Assert.False(transfer.IsInProgress);
            Assert.Equal(3, transfer.GetItemsToTransfer());
            Assert.Equal(new[] { "Density", "Missing", "Unknown" }, statuses.ConvertAll(s => s.ItemName));
            // Progress is finished items times 100 over three, truncated: one item gives 33, two
            // give 66 (not 67), three give 100.
            Assert.Equal(new[] { 33, 66, 100 }, statuses.ConvertAll(s => s.Progress));
            Assert.True(StatusCode.IsGood(statuses[0].StatusCode));
            Assert.False(StatusCode.IsGood(statuses[1].StatusCode));
            // An item with no definition is still copied.
            Assert.True(StatusCode.IsGood(statuses[2].StatusCode));
            Assert.Equal(997.5f, destination.Values["Density"]);
            Assert.Equal(3, destination.Values["Unknown"]);
            // The item the source lacked is not written at all, not even as null.
            Assert.False(destination.Values.ContainsKey("Missing"));
        }

        [Fact]
        public void TransferStartedAgainCopiesEveryItem()
        {
            Source source = new Source();
            source.Values["Density"] = 997.5f;
            source.Values["Temperature"] = 21.5f;
            Destination destination = new Destination();
            DeviceDataTransfer transfer = new DeviceDataTransfer(source, destination);
            ItemValueCollection items = new ItemValueCollection();
            items.Add(new ItemValue("Density"));
            items.Add(new ItemValue("Temperature"));
            transfer.SetCollection(items);
            // AutoResetEvent clears itself after each successful wait, so the second WaitOne waits
            // for the second run's completion.
            AutoResetEvent completed = new AutoResetEvent(false);
            transfer.DataTransferCompleted += e => completed.Set();

            transfer.Start();
            Assert.True(completed.WaitOne(10000));
            // After clearing, both values counted below must have come from the second run.
            destination.Values.Clear();
            transfer.Start();
            Assert.True(completed.WaitOne(10000));

            // Two values show the restart did not skip items it had already copied.
            Assert.Equal(2, destination.Values.Count);
        }
    }
}
