/*
 * Runs the MV application's operations that need no WPF against a simulated Fieldbus transmitter
 * that MeterVerificationSession.Start creates and connects. Each test starts its own session under
 * a distinct id (S1 to S6), so the device path, tag and CP- device id differ from test to test.
 * Private members (IsMeterVerificationEnabled, DELIMETER, CreateHeader, writer) are reached by
 * reflection. The history sync test rebuilds the SQLite database from its shipped script before it
 * starts a session. The audit test uses no session at all and goes through the static AuditTrail.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using AMS.OPCServer;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.DortaTro;
using SOLRELIO.UI;
using SOLRELIO.Util;
using Xunit;

namespace MeterVerification.Tests
{
    /// <summary>
    /// The MV application's jobs that run without WPF, on the XML it ships and a simulated Fieldbus
    /// transmitter.
    /// </summary>
    public class MeterVerificationTests
    {
        [Fact]
        public void SessionOnTheShippedXmlReadsFeaturesAndIdentityAndRefusesAnUnlicensedDevice()
        {
            // Start adds the simulated transmitter, then loads resources, sets up the data source,
            // builds the device and reads features, in that order.
            SimulatedDevice simulated;
            MeterVerificationSession session = MeterVerificationSession.Start("S1", out simulated);
            // Device id and tag are set after Start to match the session identity's DeviceID CP-S1
            // and AMSTag FT-S1, which the validity items compare against.
            simulated.SetValue("TB/DEVICE_ID", "CP-S1");
            simulated.SetValue("TB/TAG", "FT-S1");

            // Features are read during Start; the transmitter is Fieldbus, so the HART feature
            // must be off.
            Assert.True(session.Device.IsFeatureEnabled("IsFFDevice"));
            Assert.False(session.Device.IsFeatureEnabled("IsHARTDevice"));
            Assert.Equal("2700 Transmitter", session.Device.DeviceName);
            // DeviceValidityVars is the item group the device is checked against; it must hold
            // both the feature key code and the device id.
            ItemCollection validity = session.SnapOnDevice.GetItemCollectionFromGroup("DeviceValidityVars");
            Assert.Contains(validity, item => item.Name == "FeatureKeyCode");
            Assert.Contains(validity, item => item.Name == "DeviceID");

            // The licence check itself (the feature key bits) is in force: the simulated device carries no key.
            MethodInfo isEnabled = typeof(MeterVerificationApplication).GetMethod("IsMeterVerificationEnabled", BindingFlags.Instance | BindingFlags.NonPublic);
            // The private check is given device type code 8192, software revision 7 and the
            // FeatureKeyCode read back from the device, which Start set to 0, so it returns false.
            Assert.False((bool)isEnabled.Invoke(session, new object[] { 8192, 7, session.Device.ReadValue<int>("FeatureKeyCode") }));
        }

        [Fact]
        public void WizardOperationsAreOneIOperationEachOfTheShippedWidget()
        {
            SimulatedDevice simulated;
            MeterVerificationSession session = MeterVerificationSession.Start("S2", out simulated);
            WidgetDefinition definition = session.Device.DeviceConfiguration.GetWidgetDefinition("MeterWidgetVerification");
            // The controller creates operations by class name from the MeterWidgetVerification
            // definition and keeps them.
            WidgetController controller = new WidgetController(session.Device) { Definition = definition };

            foreach (Type type in new[] { typeof(MVStartOperation), typeof(ViewConfigChanges), typeof(ViewZeroChanges), typeof(ViewPreviousButtonResults), typeof(ExportDataToCSVfile), typeof(AddthisTestToSchedulerOperation) })
            {
                // Each name must give an instance of exactly that type, and a second lookup the
                // same object, so each operation is created once per controller.
                IOperation operation = controller.GetOrCreateOperation(type.Name);
                Assert.IsType(type, operation);
                Assert.Same(operation, controller.GetOrCreateOperation(type.Name));
            }
            // GetOperation only looks up, and finds the instance GetOrCreateOperation made.
            Assert.Same(controller.GetOrCreateOperation("MVStartOperation"), controller.GetOperation("MVStartOperation"));

            // The pages and mediators the wizard is built from name 008's classes.
            MethodWidgetDefinition wizard = (MethodWidgetDefinition)definition;
            // Page names on the default method path; the view's types differ for the last two,
            // since MVResultPage and MVReportPage load TestResultPage and TestReportPage.
            Assert.Equal(new[] { "DeviceInfoPage", "TestDefinitionPage", "MVStartPage", "MVResultPage", "MVReportPage" },
                ((MethodPathDefinition)((MethodPathCollectionDefinition)wizard.GetElement("methodPaths")).GetElement(wizard.DefaultMethodPath)).Children.Select(page => page.Name));
            // (The page classes hold WPF fields, so Mono finds them but cannot load them.)
            Assert.Equal(new[] { "DeviceInfoPage", "TestDefinitionPage", "MVStartPage", "TestResultPage", "TestReportPage" },
                wizard.View.Children.Cast<MethodPageDefinition>().Select(page => TypeLoader.LoadType(page.Type).Name));
            // The report page is marked as the last page of the wizard.
            Assert.True(((MethodPageDefinition)wizard.View.GetElement("MVReportPage")).IsLast);
            // Each mediator type must load and derive from WidgetMediatorBase; the type string is
            // given as the failure message.
            foreach (MediatorDefinition mediator in ((SOLRELIO.Configuration.ConfigurationElement)wizard.GetElement("mediators")).Children)
                Assert.True(typeof(SOLRELIO.DeviceUI.Mediators.WidgetMediatorBase).IsAssignableFrom(TypeLoader.LoadType(mediator.Type)), mediator.Type);
        }

        [Fact]
        public void OutputModeRadioGivesTheStoredOutputStateTheCloseAndAbortRulesTest()
        {
            SimulatedDevice simulated;
            MeterVerificationSession session = MeterVerificationSession.Start("S3", out simulated);
            WidgetController controller = new WidgetController(session.Device) { Definition = session.Device.DeviceConfiguration.GetWidgetDefinition("MeterWidgetVerification") };
            MVStartOperation operation = (MVStartOperation)controller.GetOrCreateOperation("MVStartOperation");

            // SetUserOutputType turns the radio value set on the controller into MVOutputState.
            controller.SetValue("ContinueMeasuring", true);
            operation.SetUserOutputType();
            Assert.Equal(AppConstants.MVOutputState.ContinueMeasuring, operation.MVOutputState);
            // ContinueMeasuring and FixedCurrent compare equal, so both name the value 2.
            Assert.Equal(AppConstants.MVOutputState.FixedCurrent, operation.MVOutputState);
            Assert.Equal(2, (int)operation.MVOutputState);

            // OutputsHeldatLMV maps to 0, and OutputsatFault below to 1.
            controller.SetValue("OutputsHeldatLMV", true);
            operation.SetUserOutputType();
            Assert.Equal(0, (int)operation.MVOutputState);

            controller.SetValue("OutputsatFault", true);
            operation.SetUserOutputType();
            Assert.Equal(1, (int)operation.MVOutputState);
        }

        [Fact]
        public void AddThisTestToSchedulerHandsTheTaskXmlToTheScheduler()
        {
            SimulatedDevice simulated;
            MeterVerificationSession session = MeterVerificationSession.Start("S6", out simulated);
            WidgetController controller = new WidgetController(session.Device) { Definition = session.Device.DeviceConfiguration.GetWidgetDefinition("MeterWidgetVerification") };
            // The test name is carried into the task XML checked after Execute.
            controller.SetValue("TestName", "Weekly check");
            // The scheduler's object is made in this process; its finalizer unlocks the COM server,
            // whose last unlock calls user32: a lock held here keeps the count above zero.
            MVScheduler.AMSComServer.Instance.Lock();

            // Execute returns true when the task is handed over; AmsData then holds the tag FT-S6,
            // an empty user name, protocol ff and the test name, in that order.
            Assert.True(((AddthisTestToSchedulerOperation)controller.GetOrCreateOperation("AddthisTestToSchedulerOperation")).Execute());
            Assert.Contains("<AmsTag>FT-S6</AmsTag><AmsUsername></AmsUsername><Protocol>ff</Protocol><TestName>Weekly check</TestName>", MVScheduler.AMSComLaunch.AmsData);
        }

        [Fact]
        public void HistoryExportWritesTheTitleAndLocalizedHeaderAsUtf16()
        {
            SimulatedDevice simulated;
            MeterVerificationSession session = MeterVerificationSession.Start("S4", out simulated);
            WidgetController controller = new WidgetController(session.Device) { Definition = session.Device.DeviceConfiguration.GetWidgetDefinition("MeterWidgetVerification") };
            ExportDataToCSVfile export = (ExportDataToCSVfile)controller.GetOrCreateOperation("ExportDataToCSVfile");
            // The delimiter is set to a tab so the header line can be split on tabs below.
            typeof(ExportDataToCSVfile).GetField("DELIMETER", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(export, "\t");
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            try
            {
                // CreateHeader opens the writer on the path and writes the title and column lines;
                // disposing the writer flushes it and releases the file before it is read and
                // deleted.
                typeof(ExportDataToCSVfile).GetMethod("CreateHeader", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(export, new object[] { path });
                ((IDisposable)typeof(ExportDataToCSVfile).GetField("writer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(export)).Dispose();

                // Encoding.Unicode reads UTF-16 little-endian, the encoding the export is expected
                // to write.
                string[] lines = File.ReadAllLines(path, Encoding.Unicode);
                Assert.Equal("\"Meter Verification History\"", lines[0]);
                string[] columns = lines[1].Split('\t');
                Assert.Equal(13, columns.Length);
                Assert.Equal("\"Run Number\"", columns[0]);
                Assert.Equal("\"Sensor Type\"", columns[11]);
                // The header line ends with a delimiter, so splitting yields an empty thirteenth
                // column.
                Assert.Equal(string.Empty, columns[12]);

                StatusCode status;
                // An MVData item's value comes back as stored; a null item gives an empty string.
                Assert.Equal("1234567", export.GetDataItemValue(null, new MVSnapOnDB.MVData { Name = "FCFVDatalog_TimeInitiated", Value = "1234567" }, out status));
                Assert.Equal(string.Empty, export.GetDataItemValue(null, null, out status));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void RunsOfTheDeviceLogNotYetStoredAreSyncedThroughTheShippedRunLogItems()
        {
            // The database is deleted and rebuilt from MVSnapOnDB.sql, so no run is stored and
            // each log entry counts as not yet synced.
            string folder = Path.Combine(SnapOnApplication.Path, "Database");
            File.Delete(Path.Combine(folder, "MVSnapOnDB.db"));
            using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + Path.Combine(folder, "MVSnapOnDB.db") + ";"))
            {
                connection.Open();
                using (var command = new System.Data.SQLite.SQLiteCommand(File.ReadAllText(Path.Combine(folder, "MVSnapOnDB.sql")), connection))
                    command.ExecuteNonQuery();
            }
            SimulatedDevice simulated;
            MeterVerificationSession session = MeterVerificationSession.Start("S5", out simulated);
            simulated.SetValue("TB/POWER_ON_TIME", 10000u);
            simulated.SetValue("TB/FCFV_INDEX", 0);
            object[][] entries = { new object[] { 12, 0, 9000, 1.25f, -0.5f }, new object[] { 11, 0xA3, 8000, 2f, 2f } };
            string[] vars = { "TB/FCFV_RUN", "TB/FCFV_STATUS", "TB/FCFV_TIME", "TB/FCFV_LPO", "TB/FCFV_RPO" };
            // All 20 log slots are filled through the index variable: slot 0 holds run 12, slot 1
            // run 11, the rest zeros, as ints for the first three variables and floats for LPO and
            // RPO.
            for (int index = 0; index < 20; index++)
                for (int v = 0; v < vars.Length; v++)
                    simulated.SetIndexedValue(vars[v], "TB/FCFV_INDEX", index, index < entries.Length ? entries[index][v] : (v < 3 ? (object)0 : 0f));

            var context = new MVSnapOnDB.MeterVerificationContext();
            {
                // As the device-info page walks the log: newest first, up to a stored run or an empty entry.
                var log = new MVSnapOnDB.MVHistoryDataLog(context, session.SnapOnDevice, false);
                var runs = new System.Collections.Generic.List<MVSnapOnDB.MVReport>();
                for (int i = 0; i < 20; i++)
                {
                    // Each step selects slot i on the device, then SyncData reads that slot into
                    // an MVReport.
                    Assert.True(StatusCode.IsGood(log.SetDataLogIndex(i)));
                    MVSnapOnDB.MVReport run = log.SyncData();
                    // With the database empty no report exists, so the walk stops at slot 2, the
                    // first with run number 0, leaving two runs.
                    if (log.IsReportExists || log.RunNumber == 0)
                        break;
                    runs.Add(run);
                }
                Assert.Equal(new int?[] { 12, 11 }, runs.Select(r => r.RunNumber));
                // Status 0 on run 12 gives a result of true; status 0xA3 on run 11 gives false.
                Assert.Equal(new bool?[] { true, false }, runs.Select(r => r.Result));
                // Each synced run carries the device id CP-S5 set by Start.
                Assert.All(runs, r => Assert.Equal("CP-S5", r.CPHartUniqueID));
            }
        }

        [Fact]
        public void AuditEventCarriesTheUserTagAndReasonToTheAuditTrail()
        {
            // AuditTrail keeps a static identity whose user name and tag go into the event written
            // next.
            AuditTrail.Identity = new AMSDeviceIdentity { AMSUserName = "operator", AMSTag = "FT-101" };
            AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "2A41ADC0-9266-11d5-A5B7-006008AF8E7D", "Meter Verification launched");

            // The broker proxy keeps a list of written events; Last takes the one just written.
            var logged = Emerson.AMS.Public.AmsAtTlb.Interop.EvtWriteBrokerProxy.Events.Last();
            Assert.Equal("operator", logged["AmsUserName"]);
            Assert.Equal("FT-101", logged["950E42B3-FC4F-11d4-A746-006008AF8F0C"]);
            Assert.Equal("Meter Verification launched", logged["EventReason"]);
            // The first id passed to WriteEventLog is recorded as EventGroupProgID, and the source
            // application is filled in as Meter Verification.
            Assert.Equal("82A7A793-91C7-11d5-A5B6-006008AF8E7D", logged["EventGroupProgID"]);
            Assert.Equal("Meter Verification", logged["EventSourceApplication"]);
        }
    }
}
