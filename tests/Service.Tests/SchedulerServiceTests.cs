/*
 * Exercises the scheduler service through the fixture's WCF client: storing and reloading tasks,
 * listing devices, settings, report destinations in a temporary folder and on a loopback FTP
 * server, mail through a loopback SMTP listener, duplex callbacks, remote device sessions against
 * the simulated OPC server, and scheduled runs. Runs are followed through the fixture's callback
 * recorder, whose messages read as task name, colon, status. The Executer helper builds the
 * service's internal task executer by reflection and calls its private steps one by one. That way
 * starting, polling, judging, restoring the mode and storing a run can each be checked against the
 * simulated device and the database.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using AMS.OPCServer;
using Emerson.AMS.Public.AmsAtTlb.Interop;
using SOLRELIO.Common;
using SOLRELIO.DortaTro;
using SOLRELIO.DortaTro.Service;
using SOLRELIO.DortaTro.WPFCore;
using Xunit;

namespace Service.Tests
{
    /// <summary>
    /// The scheduler service's jobs, driven over WCF from a registered duplex client against the
    /// service hosted in this process.
    /// </summary>
    public class SchedulerServiceTests : IClassFixture<ServiceFixture>
    {
        /// <summary>
        /// Upper bound for each wait on a callback message; scheduled tasks in these tests come due
        /// about a second after they are added.
        /// </summary>
        private static readonly TimeSpan RunTimeout = TimeSpan.FromSeconds(40);
        private readonly ServiceFixture _Fixture;

        public SchedulerServiceTests(ServiceFixture fixture)
        {
            _Fixture = fixture;
        }

        /// <summary>
        /// All tests share the fixture's single client and service, so tasks, devices and settings
        /// left by one test remain visible to the next.
        /// </summary>
        private ISchedulerService Client { get { return _Fixture.Client; } }

        /// <summary>
        /// Each task gets a new GUID ID and an enabled daily trigger, with customer, mail account
        /// and test info filled in so storage and reload can be checked field by field.
        /// </summary>
        private static MeterVerificationTaskDefinition NewTask(string name, DateTime triggerTime, int interval, AMSDeviceInfo device = null)
        {
            return new MeterVerificationTaskDefinition
            {
                ID = Guid.NewGuid().ToString(),
                Name = name,
                Trigger = new TriggerSettingsDaily { TriggerTime = triggerTime, Interval = interval, Enabled = true },
                MVOutputType = 1,
                MeterVerificationTestInfo = new MeterVerificationTestInfo { TestName = "Test " + name, TestNote = "note", GenerateReport = false },
                MeterVerificationCustomerInfo = new MeterVerificationCustomerInfo { CompanyName = "ACME", ContactName = "Ann" },
                MeterVerificationEmailAccountInfo = new MeterVerificationEmailAccountInfo { AccountName = "task", EmailAddress = "task@example.org" },
                AMSDeviceInfo = device
            };
        }

        [Fact]
        public void TasksAreAddedUpdatedListedRemovedAndReloadedAtStart()
        {
            var first = NewTask("Tasks-1", DateTime.Now.AddDays(1), 1);
            Assert.True(Client.AddTask(first));
            // Adding the same ID twice fails, just as removing an ID that is already gone returns
            // false below.
            Assert.False(Client.AddTask(first));
            var got = Assert.IsType<MeterVerificationTaskDefinition>(Client.GetTask(first.ID));
            Assert.Equal("Test Tasks-1", got.MeterVerificationTestInfo.TestName);

            first.Name = "Tasks-1b";
            Assert.True(Client.UpdateTask(first));
            // The rename to Tasks-1c is sent only through AddOrUpdateTaskList, which the asserts
            // show updating the existing task and adding the two new ones.
            first.Name = "Tasks-1c";
            var second = NewTask("Tasks-2", DateTime.Now.AddDays(2), 1);
            var third = NewTask("Tasks-3", DateTime.Now.AddDays(3), 1);
            Assert.True(Client.AddOrUpdateTaskList(new SnapOnTaskDefinitionList { first, second, third }));
            Assert.True(Client.RemoveTask(third.ID));
            Assert.False(Client.RemoveTask(third.ID));
            // Filtering on the Tasks- prefix keeps tasks added by other tests in the shared
            // fixture out of the comparison.
            string[] names = Client.GetTasksList().Select(t => t.Name).Where(n => n.StartsWith("Tasks-")).OrderBy(n => n).ToArray();
            Assert.Equal(new[] { "Tasks-1c", "Tasks-2" }, names);

            // Restarting the service shows the tasks are persisted with their concrete type,
            // nested info and trigger type intact.
            _Fixture.Stop();
            _Fixture.Start();
            var reloaded = Client.GetTasksList().OfType<MeterVerificationTaskDefinition>().Where(t => t.Name.StartsWith("Tasks-")).OrderBy(t => t.Name).ToList();
            Assert.Equal(new[] { "Tasks-1c", "Tasks-2" }, reloaded.Select(t => t.Name));
            Assert.Equal("ACME", reloaded[0].MeterVerificationCustomerInfo.CompanyName);
            Assert.IsType<TriggerSettingsDaily>(reloaded[1].Trigger);
        }

        [Fact]
        public void DeviceListGlobalSettingsAndServiceSettings()
        {
            // The asserts fix what AddFieldbusDevice derives from the number, such as tag FT-9001
            // and AMS ID 0003102000-9001.
            ServiceFixture.AddFieldbusDevice("9001");
            AMSDeviceInfo device = Client.GetAvailableDeviceList().Single(d => d.AMSTag == "FT-9001");
            Assert.Equal(new[] { "0003102000-9001", "FF", "7", "2700", "Galravio", Environment.MachineName },
                new[] { device.AMSId, device.Protocol, device.DevRev, device.DevType, device.Manufacturer, device.PlantServer });
            // The display tag is the protocol, two dashes and the tag.
            Assert.Equal("FF -- FT-9001", device.AMSTagDisplay);

            Client.UpdateGlobalSettings(new GlobalSettingsDefinition
            {
                MeterVerificationCustomerInfo = new MeterVerificationCustomerInfo { CompanyName = "Globex", ContactNumber = "555-0100" },
                MeterVerificationEmailAccountInfo = new MeterVerificationEmailAccountInfo { SMTPServerName = "127.0.0.1", ToList = "a@example.org;b@example.org", PortNumber = 25 }
            });
            GlobalSettingsDefinition settings = Client.GetGlobalSettingsDefinition();
            Assert.Equal("555-0100", settings.MeterVerificationCustomerInfo.ContactNumber);
            Assert.Equal("a@example.org;b@example.org", settings.MeterVerificationEmailAccountInfo.ToList);
            // The file on disk is checked too, to show the settings were saved and not only held
            // in memory.
            Assert.Contains("<CompanyName>Globex</CompanyName>", File.ReadAllText(Global.GetAbsoultePath("GlobalSettingsDef.xml")));

            // Switching the scheduler off and back on leaves it running for the tests that follow.
            Client.SetSchedulerSate(false);
            Assert.False(Client.GetSchedulerState());
            Client.SetSchedulerSate(true);
            Assert.True(Client.GetSchedulerState());

            // HART: the type code is the hex at [8..12) of the AMS id; FF: the 4 hex digits after "000310".
            Assert.Equal(0x29, Client.ParseAndGetDeviceTypeCode("1F00A1B20029C3D4", "HART"));
            // The protocol match ignores case ("ff" works). In 0003102000-9001 the four digits
            // after 000310 are 2000, read as hex 0x2000; an ID without that prefix, or another
            // protocol, gives 0.
            Assert.Equal(0x2000, Client.ParseAndGetDeviceTypeCode("0003102000-9001", "ff"));
            Assert.Equal(0, Client.ParseAndGetDeviceTypeCode("0004202000-9001", "FF"));
            Assert.Equal(0, Client.ParseAndGetDeviceTypeCode("0003102000-9001", "Profibus"));

            Assert.Equal("cMOkc3N3w7ZyZA==", Client.Base64Encode("pässwörd"));
            Assert.Equal("pässwörd", Client.Base64Decode("cMOkc3N3w7ZyZA=="));
            // A null input encodes to the empty string rather than throwing.
            Assert.Equal("", Client.Base64Encode(null));
        }

        [Fact]
        public void ReportDestinationsAreTestedInAFolderAndOnAnFtpServer()
        {
            string folder = Path.Combine(Path.GetTempPath(), "mvreports-" + Guid.NewGuid().ToString("N"));
            string message;
            // The folder does not exist yet; the test expects it to be created and to hold no
            // files afterwards.
            Assert.True(Client.TestSaveReportToFolder(folder, out message), message);
            Assert.True(Directory.Exists(folder));
            Assert.Empty(Directory.GetFiles(folder));
            File.WriteAllText(Path.Combine(folder, "plain"), "");
            // A path that runs through a plain file cannot be created, so the call must return
            // false with a message.
            Assert.False(Client.TestSaveReportToFolder(Path.Combine(folder, "plain", "reports"), out message));
            Assert.NotEmpty(message);

            string root = Path.Combine(folder, "ftp");
            Directory.CreateDirectory(root);
            using (var ftp = new FtpServer(root, "mv", "secret"))
            {
                // The remote folder /reports must be created under the served root and hold no
                // files afterwards, and a wrong password must fail with a message.
                Assert.True(Client.TestSaveReportinFTP("/reports", "127.0.0.1", ftp.Port.ToString(), "mv", "secret", out message), message);
                Assert.True(Directory.Exists(Path.Combine(root, "reports")));
                Assert.Empty(Directory.GetFiles(Path.Combine(root, "reports")));
                Assert.False(Client.TestSaveReportinFTP("/reports", "127.0.0.1", ftp.Port.ToString(), "mv", "wrong", out message));
                Assert.NotEmpty(message);
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void MailGoesToTheSmtpServerUnlessOnlyFailuresAreWanted()
        {
            var smtp = new SmtpListener();
            // The account points at the listener's port and, with NotificationType 1, mails only
            // failures; the password is stored in the form Base64Encode returns.
            Client.UpdateGlobalSettings(new GlobalSettingsDefinition
            {
                MeterVerificationEmailAccountInfo = new MeterVerificationEmailAccountInfo
                {
                    AccountName = "mv", EmailAddress = "mv@example.org", Password = Client.Base64Encode("secret"),
                    SMTPServerName = "127.0.0.1", PortNumber = smtp.Port, ToList = "ops@example.org", NotificationType = 1
                }
            });
            var task = new MeterVerificationTaskDefinition { Name = "Mail" };
            // Only failures are wanted: a passed result (1) sends nothing, a failed one (2) and the test mail do.
            Assert.True(Client.SendMail(task, 1, "passed run", false));
            Assert.True(Client.SendMail(task, 2, "failed run", false));
            // The listener takes only one session, so finding the failed run's text proves the
            // passed run, though it returned true, sent nothing.
            Assert.True(smtp.Mail.Wait(TimeSpan.FromSeconds(20)));
            Assert.Contains("failed run", smtp.Mail.Result);
            Assert.Contains("Subject: Meter Verification Report", smtp.Mail.Result);

            // Each listener serves one session, so the test mail needs a new listener on a new
            // port.
            smtp = new SmtpListener();
            // The stored account is fetched and only its port is changed, so the rest of the mail
            // settings stay as before.
            var account = Client.GetGlobalSettingsDefinition().MeterVerificationEmailAccountInfo;
            account.PortNumber = smtp.Port;
            Client.UpdateGlobalSettings(new GlobalSettingsDefinition { MeterVerificationEmailAccountInfo = account });
            // A true last argument asks for the test mail, which is recognized below by its own
            // subject.
            Assert.True(Client.SendMail(task, 0, "", true));
            Assert.True(smtp.Mail.Wait(TimeSpan.FromSeconds(20)));
            Assert.Contains("Subject: Meter Verification Test E-mail", smtp.Mail.Result);
        }

        [Fact]
        public void ClientsGetCallbacksAfterAnotherClientHasLeft()
        {
            // This client registers and then aborts its channel, leaving a registration with no
            // live connection behind it.
            var gone = new DuplexChannelFactory<ISchedulerService>(new ClientCallbacks(), "SOLRELIOServiceEndpoint");
            Assert.True(gone.CreateChannel().RegisterCallback());
            gone.Abort();
            var third = new ClientCallbacks();
            var client = new DuplexChannelFactory<ISchedulerService>(third, "SOLRELIOServiceEndpoint").CreateChannel();
            Assert.True(client.RegisterCallback());

            object scheduler = _Fixture.Scheduler;
            // The scheduler's progress and tab-refresh methods are called by reflection, which
            // raises the callbacks directly without running a task.
            scheduler.GetType().GetMethod("MVProgressUpdate").Invoke(scheduler, new object[] { NewTask("Left", DateTime.Now, 1), "running", 10, 0 });
            scheduler.GetType().GetMethod("MVCurrentTabRefresh").Invoke(scheduler, new object[] { new SnapOnTaskDefinitionList() });
            // Both the new client and the fixture's own client must still get the callbacks, so
            // the dead registration does not stop delivery to the others.
            Assert.NotNull(third.WaitFor("Left: running", RunTimeout));
            Assert.NotNull(third.WaitFor("TabRefresh: 0", RunTimeout));
            Assert.NotNull(_Fixture.Callbacks.WaitFor("TabRefresh: 0", RunTimeout));
            ((IClientChannel)client).Abort();
        }

        [Fact]
        public void RemoteClientConnectsReadsWritesAndDisconnectsADevice()
        {
            AMSDeviceInfo device = ServiceFixture.AddFieldbusDevice("9002");
            Client.SetAMSUserName("operator");
            // Builds the connection string from the listed device, with the fieldbus connection
            // type.
            NamedProperties properties = ConnectionProperties(device, "solrelio.SnapOn.Fieldbus");
            string connectionId, again;
            // A zero status code is success for Connect, Read and Write in these asserts.
            Assert.Equal(0u, Client.Connect(new WcfOperationContext(), properties.ToString(), out connectionId).StatusCode.Code);
            // The connection ID is /DeviceId/, then the device's AMS ID, then /BLOCK/.
            Assert.Equal("/DeviceId/0003102000-9002/BLOCK/", connectionId);
            // A second connect of the same device finds it connected.
            Assert.NotEqual(0u, Client.Connect(new WcfOperationContext(), properties.ToString(), out again).StatusCode.Code);
            Assert.Equal(connectionId, again);

            WcfItemValueResult value;
            WcfDiagnosticInfo diagnostic;
            Assert.Equal(0u, Client.Read(connectionId, new WcfOperationContext(), new WcfItem("DeviceTypeCode"), out value, out diagnostic).Code);
            // 8192 is 0x2000, the four hex digits after 000310 in the device's AMS ID.
            Assert.Equal(8192, Convert.ToInt32(value.Value));
            WcfItemResult written;
            Assert.Equal(0u, Client.Write(connectionId, new WcfOperationContext(), new WcfItemValue("Density", 1.01f), out written, out diagnostic).Code);
            // Reads the value back from the simulated device under the block item TB/DENSITY,
            // which the Density item writes to.
            Assert.Equal(1.01f, OpcServerSimulator.Instance.GetDevice("/DeviceId/0003102000-9002").GetValue("TB/DENSITY"));

            // An item the device fails to read arrives as bad.
            OpcServerSimulator.Instance.GetDevice("/DeviceId/0003102000-9002").SetError("TB/SENSOR_SN", AmsResultCodes.CommError);
            WcfItemValueResult[] values;
            WcfDiagnosticInfo[] diagnostics;
            Client.Read(connectionId, new WcfOperationContext(), new WcfItemCollection { new WcfItem("SensorSerialNumber") }, out values, out diagnostics);
            // The collection overload reports the failure in the item's own StatusCode, so only
            // that status is checked.
            Assert.NotEqual(0u, values[0].StatusCode);

            object scheduler = _Fixture.Scheduler;
            var connected = (SnapOnDevice)scheduler.GetType().GetMethod("GetDevice").Invoke(scheduler, new object[] { connectionId });
            // The user name given to SetAMSUserName before connecting is carried into the
            // connected device's identity.
            Assert.Equal("operator", ((AMSDeviceIdentity)connected.Identity).AMSUserName);

            Client.Disconnect(connectionId);
            // After Disconnect, the same connection ID reads as BadNotConnected.
            Assert.Equal((uint)StatusCodes.BadNotConnected, Client.Read(connectionId, new WcfOperationContext(), new WcfItem("DeviceTypeCode"), out value, out diagnostic).Code);
        }

        /// <summary>
        /// Copies the device fields into the property names Connect reads; CONNECTION_TYPE picks
        /// Fieldbus or Hart in these tests.
        /// </summary>
        private static NamedProperties ConnectionProperties(AMSDeviceInfo device, string connectionType)
        {
            var properties = new NamedProperties();
            properties["CONNECTION_TYPE"] = connectionType;
            properties["Protocol"] = device.Protocol;
            properties["AMSTag"] = device.AMSTag;
            properties["AMSDeviceID"] = device.AMSId;
            properties["VENDOR_NAME"] = device.Manufacturer;
            properties["DEVICE_NAME"] = device.DevType;
            properties["VERSION"] = device.DevRev;
            properties["PlantServerName"] = device.PlantServer;
            return properties;
        }

        /// <summary>
        /// The HART transmitter of the shipped AMSOPCServerDevices.xml, answered through its
        /// HART_Frame item by the simulated HART device.
        /// </summary>
        [Fact]
        public void ShippedHartTransmitterIsListedReadWrittenAndRunsIntoTheLicenceCheck()
        {
            AMSDeviceInfo device = Client.GetAvailableDeviceList().Single(d => d.AMSTag == "PT-1001");
            string connectionId;
            Assert.Equal(0u, Client.Connect(new WcfOperationContext(), ConnectionProperties(device, "solrelio.SnapOn.Hart").ToString(), out connectionId).StatusCode.Code);
            WcfItemValueResult value;
            WcfDiagnosticInfo diagnostic;
            WcfItemResult written;
            Assert.Equal(0u, Client.Read(connectionId, new WcfOperationContext(), new WcfItem("SensorSerialNumber"), out value, out diagnostic).Code);
            Assert.Equal(7654321, Convert.ToInt32(value.Value));
            Assert.Equal(0u, Client.Write(connectionId, new WcfOperationContext(), new WcfItemValue("StiffnessLimitSetpoint", 0.05f), out written, out diagnostic).Code);
            Client.Read(connectionId, new WcfOperationContext(), new WcfItem("StiffnessLimitSetpoint"), out value, out diagnostic);
            // The setpoint reads back as written, so the write reached the simulated device.
            Assert.Equal(0.05f, Convert.ToSingle(value.Value));
            Client.Disconnect(connectionId);

            // A task for this device, due a second later, runs, and its callback must end with the
            // MVNotEnabled result.
            Assert.True(Client.AddTask(NewTask("PT-1001", DateTime.Now.AddSeconds(1), 1, device)));
            Assert.NotNull(_Fixture.Callbacks.WaitFor("PT-1001: " + TaskResultCodes.GetResult(TaskResultCodes.MVNotEnabled), RunTimeout));
        }

        [Fact]
        public void DueTasksAndGroupsRunIntoTheLicenceCheck()
        {
            string notEnabled = TaskResultCodes.GetResult(TaskResultCodes.MVNotEnabled);
            // A once-only task, a daily task and a one-device group all come due a second after
            // they are added; the group's member has no due time of its own.
            var once = NewTask("FT-9003", DateTime.Now.AddSeconds(1), (int)AppConstants.MVTriggerIntervals.Occurence_Once_Status_Disabled, ServiceFixture.AddFieldbusDevice("9003"));
            var daily = NewTask("FT-9004", DateTime.Now.AddSeconds(1), 1, ServiceFixture.AddFieldbusDevice("9004"));
            var group = new MeterVerificationGroupTaskDefinition
            {
                ID = Guid.NewGuid().ToString(), Name = "Line-9",
                Trigger = new TriggerSettingsDaily { TriggerTime = DateTime.Now.AddSeconds(1), Interval = 1, Enabled = true },
                DeviceList = new List<MeterVerificationTaskDefinition> { NewTask("FT-9005", DateTime.MaxValue, 1, ServiceFixture.AddFieldbusDevice("9005")) }
            };
            Assert.True(Client.AddOrUpdateTaskList(new SnapOnTaskDefinitionList { once, daily, group }));

            // Message prefixes that must all appear, in any order; TabRefresh is matched on its
            // name alone.
            var expected = new[] { "FT-9003: Waiting to start", "FT-9003: Starting Meter Verification", "FT-9003: " + notEnabled, "TabRefresh",
                "FT-9004: " + notEnabled, "FT-9005: Waiting to start", "FT-9005: " + notEnabled };
            var received = new List<string>();
            string message;
            // Collects messages until every expected prefix has matched one, or WaitFor returns
            // null when the timeout runs out.
            while (expected.Any(e => !received.Any(r => r.StartsWith(e))) && (message = _Fixture.Callbacks.WaitFor("", RunTimeout)) != null)
                received.Add(message);
            Assert.All(expected, e => Assert.Contains(received, r => r.StartsWith(e)));

            // The once-only task is gone; the daily one is kept whole, due again tomorrow.
            Assert.Null(Client.GetTask(once.ID));
            // The task kept for its next run still holds its customer, mail and test info, not
            // only its trigger.
            var kept = (MeterVerificationTaskDefinition)Client.GetTask(daily.ID);
            Assert.Equal("ACME", kept.MeterVerificationCustomerInfo.CompanyName);
            Assert.Equal("task@example.org", kept.MeterVerificationEmailAccountInfo.EmailAddress);
            Assert.Equal("Test FT-9004", kept.MeterVerificationTestInfo.TestName);
            // More than twelve hours ahead tells the moved trigger apart from the original one, a
            // second after adding.
            Assert.True(kept.Trigger.TriggerTime > DateTime.Now.AddHours(12));

            // A task found more than a minute overdue, and one due while the scheduler is off, end with their own results.
            var device = new AMSDeviceInfo { AMSTag = "FT-9007", AMSId = "0003102000-9007", Protocol = "FF", DevRev = "7" };
            // This device is not added to the simulator; due five minutes ago, the task is past
            // the one-minute limit.
            Assert.True(Client.AddTask(NewTask("FT-9007", DateTime.Now.AddMinutes(-5), 1, device)));
            Assert.NotNull(_Fixture.Callbacks.WaitFor("FT-9007: " + TaskResultCodes.GetResult(TaskResultCodes.DueTimeInPast), RunTimeout));
            // The scheduler is off only while FT-9008 comes due, and is switched back on so later
            // tests find it running.
            Client.SetSchedulerSate(false);
            Assert.True(Client.AddTask(NewTask("FT-9008", DateTime.Now.AddSeconds(1), 1, device)));
            Assert.NotNull(_Fixture.Callbacks.WaitFor("FT-9008: " + TaskResultCodes.GetResult(TaskResultCodes.SchedulerNotEnabled), RunTimeout));
            Client.SetSchedulerSate(true);

            // Enlist=False keeps this connection out of any ambient transaction the WCF client
            // left on the thread.
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(Global.Path, "Database", "MVSnapOnDB.db") + ";Enlist=False;"))
            {
                connection.Open();
                // The group member's history row holds its own result and the group's name.
                var command = new SQLiteCommand("SELECT TaskStatusCode, TaskGroupName FROM MVSchedulerHistory WHERE AMSTag = @tag", connection);
                command.Parameters.AddWithValue("@tag", "FT-9005");
                using (var reader = command.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal(TaskResultCodes.MVNotEnabled, reader.GetInt32(0));
                    Assert.Equal("Line-9", reader.GetString(1));
                }
            }
        }

        [Fact]
        public void StepsBehindTheLicenceCheckStartPollJudgeAndRestoreTheRun()
        {
            AMSDeviceInfo device = ServiceFixture.AddFieldbusDevice("9006");
            SimulatedDevice simulated = OpcServerSimulator.Instance.GetDevice("/DeviceId/" + device.AMSId);
            var task = NewTask("FT-9006", DateTime.Now, 1, device);
            // The executer is built directly, so no trigger is involved and each step runs only
            // when the test calls it.
            var executer = new Executer(_Fixture.Scheduler, task);
            Assert.True((bool)executer.Call("ConnectToService"));
            var identity = (AMSDeviceIdentity)executer.Get("Identity");
            Assert.Equal(new[] { "FT9006", "319006", "779006", "CMF025" }, new[] { identity.DeviceTag, identity.DeviceID, identity.TransmitterSerialNumber, identity.SensorModel });

            Assert.True((bool)executer.Call("StartMeterVerification"));
            // Starting writes the verify-enable and output-state items and sets the block target
            // mode, and the simulator then holds 1, 1 and 128.
            Assert.Equal(new object[] { 1, 1, 128 }, new[] { "DB/FCF_VERIFY_ENABLE", "DB/FCF_OUTPUT_STATE", "DB/MODE_BLK_TARGET" }.Select(simulated.GetValue));
            // The start must also be recorded as an event through the event broker proxy.
            Assert.Contains(EvtWriteBrokerProxy.Events, e => e.Values.Contains("Meter Verification started"));

            // Progress is read straight from the FCF_PROGRESS item.
            simulated.SetValue("DB/FCF_PROGRESS", 40);
            Assert.Equal(40, executer.Call("ReadAlgorithmProgress"));
            var judged = new List<string>();
            // Each row is written as abort code, abort state, LPO and RPO stiffness output, and
            // the verdicts are read in the same order. For example, 0,16,0,0 judges Passed, while
            // the same row with RPO 2 judges Failed.
            foreach (int[] state in new[] { new[] { 0, 1, 0, 0 }, new[] { 0, 16, 0, 0 }, new[] { 0, 16, 0, 2 }, new[] { 1, 16, 0, 0 }, new[] { 5, 8, 0, 0 } })
            {
                simulated.SetValue("DB/FCF_ABORT_CODE", state[0]);
                simulated.SetValue("DB/FCF_ABORT_STATE", state[1]);
                simulated.SetValue("DB/STIFFNESS_OUT_LPO", state[2]);
                simulated.SetValue("DB/STIFFNESS_OUT_RPO", state[3]);
                judged.Add(executer.Call("GetMVResultStatus").ToString());
            }
            Assert.Equal(new[] { "InProgress", "Passed", "Failed", "ManualAbort", "DeviceAbort" }, judged);

            // Restoring writes 8 back to the block target that the start set to 128.
            Assert.True((bool)executer.Call("ResetDiagnosticTargetModeToOOS"));
            Assert.Equal(8, simulated.GetValue("DB/MODE_BLK_TARGET"));

            // A passed run is stored: report, test and device info, data and the task's history.
            executer.Set("MVTaskStatusCode", TaskResultCodes.MVPassed);
            Assert.True((bool)executer.Call("UpdateDatabase"));
            // ...and mailed (the task has no account of its own: the global one) with the device and the result.
            var smtp = new SmtpListener();
            Client.UpdateGlobalSettings(new GlobalSettingsDefinition
            {
                MeterVerificationEmailAccountInfo = new MeterVerificationEmailAccountInfo
                {
                    AccountName = "mv", EmailAddress = "mv@example.org", Password = Client.Base64Encode("secret"),
                    SMTPServerName = "127.0.0.1", PortNumber = smtp.Port, ToList = "ops@example.org"
                }
            });
            // NewTask filled in an account, so it is cleared here for the mail to go through the
            // listener's settings.
            task.MeterVerificationEmailAccountInfo = null;
            executer.Call("SendMail");
            Assert.True(smtp.Mail.Wait(TimeSpan.FromSeconds(20)));
            Assert.Contains("Device: FT-9006, Type: 2700, Revision: 7", smtp.Mail.Result);
            Assert.Contains(TaskResultCodes.GetResult(TaskResultCodes.MVPassed), smtp.Mail.Result);
            executer.Call("Dispose");
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(Global.Path, "Database", "MVSnapOnDB.db") + ";Enlist=False;"))
            {
                connection.Open();
                // One row must join the report to its test info, device info, a non-zero data
                // count and the history entry for the same tag, with the sensor serial read from
                // the device and the history holding MVPassed.
                var command = new SQLiteCommand("SELECT r.SensorSerialNumber, t.TestName, d.Protocol, (SELECT COUNT(*) FROM MVData m WHERE m.ReportID = r.ID), h.TaskStatusCode " +
                    "FROM MVReport r JOIN MVTestInfo t ON t.ReportID = r.ID JOIN MVDeviceInfo d ON d.ReportID = r.ID JOIN MVSchedulerHistory h ON h.AMSTag = r.AMSTag WHERE r.AMSTag = @tag", connection);
                command.Parameters.AddWithValue("@tag", "FT-9006");
                using (var reader = command.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal(new object[] { "1234567", "Test FT-9006", "FF", true, (long)TaskResultCodes.MVPassed },
                        new object[] { reader.GetString(0), reader.GetString(1), reader.GetString(2), reader.GetInt64(3) > 0, reader.GetInt64(4) });
                }
            }
        }

        [Fact]
        public void ARunThatKeepsTheBlockInServiceLeavesItsModeAsItWas()
        {
            AMSDeviceInfo device = ServiceFixture.AddFieldbusDevice("9009");
            SimulatedDevice simulated = OpcServerSimulator.Instance.GetDevice("/DeviceId/" + device.AMSId);
            var task = NewTask("FT-9009", DateTime.Now, 1, device);
            // With this output type the block is not taken out of service, so after the restore
            // the target stays at 8, where it stood before the run.
            task.MVOutputType = (int)AppConstants.MVOutputState.FreezeOutputAndDA;
            var executer = new Executer(_Fixture.Scheduler, task);
            Assert.True((bool)executer.Call("ConnectToService"));
            Assert.True((bool)executer.Call("StartMeterVerification"));
            Assert.True((bool)executer.Call("ResetDiagnosticTargetModeToOOS"));
            Assert.Equal(8, simulated.GetValue("DB/MODE_BLK_TARGET"));
            executer.Call("Dispose");
        }

        [Fact]
        public void AFailedStartPutsTheBlockBackInItsMode()
        {
            AMSDeviceInfo device = ServiceFixture.AddFieldbusDevice("9011");
            SimulatedDevice simulated = OpcServerSimulator.Instance.GetDevice("/DeviceId/" + device.AMSId);
            var executer = new Executer(_Fixture.Scheduler, NewTask("FT-9011", DateTime.Now, 1, device));
            Assert.True((bool)executer.Call("ConnectToService"));
            // A failed write of the verify-enable item makes the start fail, and the test expects
            // the block target back at 8.
            simulated.SetError("DB/FCF_VERIFY_ENABLE", AmsResultCodes.CommError);
            Assert.False((bool)executer.Call("StartMeterVerification"));
            Assert.Equal(8, simulated.GetValue("DB/MODE_BLK_TARGET"));
            executer.Call("Dispose");
        }

        [Fact]
        public void ARunIsStoredWhenItsResultsCannotBeReadBack()
        {
            AMSDeviceInfo device = ServiceFixture.AddFieldbusDevice("9010");
            SimulatedDevice simulated = OpcServerSimulator.Instance.GetDevice("/DeviceId/" + device.AMSId);
            var executer = new Executer(_Fixture.Scheduler, NewTask("FT-9010", DateTime.Now, 1, device));
            Assert.True((bool)executer.Call("ConnectToService"));
            // Every item the results are read from fails, yet UpdateDatabase must still store
            // exactly one report.
            foreach (string name in new[] { "DB/FCF_ABORT_CODE", "DB/FCF_ABORT_STATE", "DB/STIFFNESS_OUT_LPO", "DB/STIFFNESS_OUT_RPO", "DB/FCF_COUNTER" })
                simulated.SetError(name, AmsResultCodes.CommError);
            executer.Set("MVTaskStatusCode", TaskResultCodes.MVPassed);
            Assert.True((bool)executer.Call("UpdateDatabase"));
            executer.Call("Dispose");
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(Global.Path, "Database", "MVSnapOnDB.db") + ";Enlist=False;"))
            {
                connection.Open();
                var command = new SQLiteCommand("SELECT COUNT(*) FROM MVReport WHERE AMSTag = @tag", connection);
                command.Parameters.AddWithValue("@tag", "FT-9010");
                // COUNT(*) comes back as a long, hence 1L.
                Assert.Equal(1L, command.ExecuteScalar());
            }
        }

        /// <summary>An MV task executer of the service, its private steps called by name.</summary>
        private sealed class Executer
        {
            private readonly object _Executer;

            public Executer(object scheduler, MeterVerificationTaskDefinition definition)
            {
                // MVTaskExecuter is internal, so it is found by name in the service assembly and
                // built through its non-public constructor.
                _Executer = Activator.CreateInstance(typeof(SnapOnService).Assembly.GetType("SOLRELIO.DortaTro.Service.MVTaskExecuter"), true);
                Set("Service", scheduler);
                Set("MVDefinition", definition);
            }

            /// <summary>
            /// Runs the step on a thread of its own, as the executer runs (a WCF client call leaves an
            /// ambient transaction on the test thread under Mono, which the database writes would join).
            /// </summary>
            public object Call(string step)
            {
                object result = null;
                Exception error = null;
                var thread = new System.Threading.Thread(() =>
                {
                    // Finds a parameterless instance method by name, public or not; an exception
                    // thrown inside is unwrapped from TargetInvocationException and rethrown on
                    // the test thread after Join.
                    try { result = _Executer.GetType().GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, Type.EmptyTypes, null).Invoke(_Executer, null); }
                    catch (TargetInvocationException e) { error = e.InnerException; }
                });
                thread.Start();
                thread.Join();
                if (error != null)
                    throw error;
                // After a connect succeeds, fills what later steps rely on: the device found by
                // ConnnectionID, the connection check, the device features and an audit trail for
                // its identity, so later steps can run alone.
                if (step == "ConnectToService" && (bool)result)
                {
                    object scheduler = Get("Service");
                    var device = (SnapOnDevice)scheduler.GetType().GetMethod("GetDevice").Invoke(scheduler, new[] { Get("ConnnectionID") });
                    Set("Device", device);
                    Call("IsDeviceConnected");
                    device.ReadFeatures();
                    Set("_AuditTrail", new AuditTrail((AMSDeviceIdentity)device.Identity));
                }
                return result;
            }

            /// <summary>
            /// Gets or sets a private instance field by name; a wrong name makes GetField return
            /// null and the call throw.
            /// </summary>
            public object Get(string field)
            {
                return _Executer.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_Executer);
            }

            public void Set(string field, object value)
            {
                _Executer.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(_Executer, value);
            }
        }

        [Fact]
        public void Version24SchedulesAndSettingsBecomeTasksAndSettings()
        {
            ServiceFixture.AddFieldbusDevice("102");
            // Three days ahead keeps the converted schedule times in the future.
            string later = DateTime.Today.AddDays(3).ToString("yyyy-MM-dd");
            File.WriteAllText(Global.GetAbsoultePath("ScheduleDeviceTaskInformation.xml"),
                "<ScheduledInformation><Groups><G Name=\"Line-24\" DeviceOutput=\"1\" FrequencyValue=\"2\" ScheduledTime=\"08:30," + later + ",2\" TestName=\"Weekly\" AutoGenerateReportStatus=\"1\">" +
                "<D AMSTag=\"FT-101\" DeviceOutput=\"1\" FrequencyValue=\"2\" ScheduledTime=\"08:30," + later + ",2\"/></G></Groups>" +
                "<Devices><D AMSTag=\"FT-102\" DeviceOutput=\"0\" FrequencyValue=\"0\" ScheduledTime=\"07:15," + later + "\" TestName=\"Daily\" AutoGenerateReportStatus=\"0\"/></Devices></ScheduledInformation>");
            File.WriteAllText(Global.GetAbsoultePath("customerinformation.xml"),
                "<CustomerInformation><C Guid=\"C5F4BB51-BCF8-478f-A72A-FD46B1F725F7\"><CompanyName>Initech</CompanyName><TelephoneNo>555-0199</TelephoneNo></C>" +
                "<C AMSTag=\"FT-102\"><ContactName>Bob</ContactName></C></CustomerInformation>");
            File.WriteAllText(Global.GetAbsoultePath("emailinformation.xml"),
                "<MailSettings><M GroupName=\"Line-24\"><Server>mail.example.org</Server><Port>587</Port><To>line@example.org</To></M></MailSettings>");

            // Converts the three files written above; the asserts check the resulting tasks and
            // global settings, and that the old files are now kept under v2.4 names.
            _Fixture.Service.ConvertOldXMLFile();

            var tasks = Client.GetTasksList().OfType<MeterVerificationTaskDefinition>().ToList();
            var group = (MeterVerificationGroupTaskDefinition)tasks.Single(t => t.Name == "Line-24");
            var weekly = Assert.IsType<TriggerSettingsWeekly>(group.Trigger);
            // The group becomes a weekly trigger with only the second day set and hour 8 kept, and
            // its mail settings come from the entry with the matching GroupName.
            Assert.Equal(new[] { false, true, false, false, false, false, false }, weekly.DaysOfWeek);
            Assert.Equal(8, weekly.TriggerTime.Hour);
            Assert.Equal("line@example.org", group.MeterVerificationEmailAccountInfo.ToList);
            Assert.Equal("FT-101", group.DeviceList.Single().Name);
            var daily = tasks.Single(t => t.Name == "FT-102");
            Assert.Equal(1, ((TriggerSettingsDaily)daily.Trigger).Interval);
            // The per-device customer entry supplies FT-102's contact, and the entry without an
            // AMS tag becomes the global company name.
            Assert.Equal("Bob", daily.MeterVerificationCustomerInfo.ContactName);
            Assert.Equal("0003102000-102", daily.AMSDeviceInfo.AMSId);
            Assert.Equal("Initech", Client.GetGlobalSettingsDefinition().MeterVerificationCustomerInfo.CompanyName);
            // Each old file is kept under a v2.4 name, and the original schedule file is gone.
            Assert.True(File.Exists(Global.GetAbsoultePath("ScheduleDeviceTaskInformation_V2.4.xml")));
            Assert.True(File.Exists(Global.GetAbsoultePath("customerinformation_v2.4.xml")));
            Assert.True(File.Exists(Global.GetAbsoultePath("emailinformation_v2.4.xml")));
            Assert.False(File.Exists(Global.GetAbsoultePath("ScheduleDeviceTaskInformation.xml")));
        }
    }
}
