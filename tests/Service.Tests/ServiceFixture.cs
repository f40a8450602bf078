using System;
using System.Collections.Concurrent;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using AMS.OPCServer;
using SOLRELIO.DortaTro;
using SOLRELIO.DortaTro.Service;
using SOLRELIO.DortaTro.WPFCore;

namespace Service.Tests
{
    /// <summary>
    /// The scheduler service started in this process as the service manager starts it (OnStart, on
    /// the test's app.config: net.tcp on localhost), with a fresh results database made from 011's
    /// schema, and a duplex client registered for callbacks as 006 connects.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        public SnapOnService Service;
        public ISchedulerService Client;
        public readonly ClientCallbacks Callbacks = new ClientCallbacks();

        public ServiceFixture()
        {
            string folder = Path.Combine(Global.Path, "Database");
            File.Delete(Path.Combine(folder, "MVSnapOnDB.db"));
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(folder, "MVSnapOnDB.db") + ";"))
            {
                connection.Open();
                using (var command = new SQLiteCommand(File.ReadAllText(Path.Combine(folder, "MVSnapOnDB.sql")), connection))
                    command.ExecuteNonQuery();
            }
            foreach (string file in new[] { "TaskDefinitions.xml", "GlobalSettingsDef.xml", "ScheduleDeviceTaskInformation.xml", "customerinformation.xml", "emailinformation.xml" }
                .Concat(Directory.GetFiles(Global.Path, "*_?2.4.xml")))
                File.Delete(Path.Combine(Global.Path, file));
            Start();
        }

        public void Start()
        {
            Service = new SnapOnService();
            // On a thread of its own, as the service manager starts a service: opening the host
            // leaves an ambient transaction on the opening thread under Mono.
            var start = new Thread(() => typeof(ServiceBase).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Service, new object[] { new string[0] }));
            start.Start();
            start.Join();
            Client = new DuplexChannelFactory<ISchedulerService>(Callbacks, "SOLRELIOServiceEndpoint").CreateChannel();
            Assert(Client.RegisterCallback());
        }

        /// <summary>
        /// Stops as the service manager does (OnStop), then closes the host so the port is free.
        /// </summary>
        public void Stop()
        {
            ((IClientChannel)Client).Abort();
            typeof(ServiceBase).GetMethod("OnStop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Service, null);
            Service._ServiceHost.Close();
        }

        /// <summary>The service object the host serves (internal to 009).</summary>
        public object Scheduler
        {
            get { return Service._ServiceHost.SingletonInstance; }
        }

        public void Dispose()
        {
            Stop();
        }

        private static void Assert(bool condition)
        {
            if (!condition)
                throw new InvalidOperationException("The client could not register for callbacks.");
        }

        /// <summary>
        /// A 2700 Fieldbus transmitter (type 8192, revision 7) on the simulated AMS OPC server, known to
        /// AMS by the id 0003102000-&lt;serial&gt; (the type code follows "000310"); it carries no
        /// licensed feature key.
        /// </summary>
        public static AMSDeviceInfo AddFieldbusDevice(string serial)
        {
            string amsId = "0003102000-" + serial;
            SimulatedDevice device = OpcServerSimulator.Instance.AddFieldbusDevice("/DeviceId/" + amsId, "FT-" + serial, "FFNetwork" + serial);
            device.Manufacturer = "Galravio";
            device.DeviceTypeName = "2700";
            device.DeviceRevision = 7;
            device.SetValue("TB/DEVICE_TYPE", 8192);
            device.SetValue("TB/SW_REV", 7);
            device.SetValue("TB/SENSOR_SN", 1234567);
            device.SetValue("TB/FEATURE_KEY", 0);
            device.SetValue("TB/DEVICE_ID", "31" + serial);
            device.SetValue("TB/TAG", "FT" + serial);
            device.SetValue("TB/LONG_TAG", "Flow transmitter " + serial);
            device.SetValue("TB/FINAL_ASSEMBLY", "77" + serial);
            device.SetValue("TB/SENSOR_TYPE", "CMF025 ");
            device.SetValue("TB/DENSITY", 0.9982f);
            device.SetValue("TB/MASS_FLOW", 12.5f);
            device.SetValue("TB/TEMPERATURE", 21.5f);
            foreach (string name in new[] { "DB/FCF_VERIFY_ENABLE", "DB/FRF_VERIFY_ENABLE", "DB/FCF_OUTPUT_STATE", "DB/FCF_PROGRESS",
                "DB/FCF_ABORT_CODE", "DB/FCF_ABORT_STATE", "DB/STIFFNESS_OUT_LPO", "DB/STIFFNESS_OUT_RPO", "DB/FCF_COUNTER" })
                device.SetValue(name, 0);
            device.SetValue("DB/MODE_BLK_TARGET", 8);
            return new AMSDeviceInfo
            {
                AMSTag = "FT-" + serial, AMSId = amsId, PlantServer = "localhost", Manufacturer = "Galravio",
                DevType = "2700", DevRev = "7", Protocol = "FF"
            };
        }
    }

    /// <summary>What the client receives on its callback channel, in order.</summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ClientCallbacks : ICallbacks
    {
        public readonly BlockingCollection<string> Messages = new BlockingCollection<string>();

        public void MVProgressUpdate(MeterVerificationTaskDefinition mvTaskDef, string message, int progress, int status)
        {
            Messages.Add(mvTaskDef.Name + ": " + message);
        }

        public void MVCurrentTabRefresh(SnapOnTaskDefinitionList TaskList)
        {
            Messages.Add("TabRefresh: " + TaskList.Count);
        }

        /// <summary>The next message that starts with the prefix, within the timeout; null if none.</summary>
        public string WaitFor(string prefix, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            string message;
            while (Messages.TryTake(out message, end - DateTime.Now > TimeSpan.Zero ? end - DateTime.Now : TimeSpan.Zero))
            {
                if (message.StartsWith(prefix, StringComparison.Ordinal))
                    return message;
            }
            return null;
        }
    }
}
