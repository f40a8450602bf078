/*
 * Hosts a single-instance WCF service that lets clients manage scheduled task definitions, connect
 * to field devices, read and write their items, and receive progress pushes and e-mailed reports.
 * Task edits go through a TaskScheduler loaded from TaskDefinitions.xml, and each change is
 * written back to that file at once; global settings live in GlobalSettingsDef.xml. Connect builds
 * one application object per device and stores it in _SOLRELIOApplications under a device path
 * string, and Read, Write, GetDevice and Disconnect look it up by that same string. Clients that
 * call RegisterCallback are kept in CallbackList and receive pushes until their channel closes or
 * a push throws. The ServiceBehavior asks for one instance with multiple concurrency, so every
 * field here is shared by concurrent calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using SOLRELIO.DortaTro.WPFCore;
using SOLRELIO.DortaTro.Service.Task;
using System.IO;
using SOLRELIO.Common;
using System.Net.Mail;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using SOLRELIO.Data;
using SOLRELIO.Network;
using NLog;
using System.Net.FtpClient;
using SOLRELIO.Core;
using SOLRELIO.Localization;
using System.Reflection;
using System.Xml.Linq;
using System.ServiceModel;
using OperationContext = SOLRELIO.Common.OperationContext;


namespace SOLRELIO.DortaTro.Service
{
    /// <summary>
    /// InstanceContextMode.Single with ConcurrencyMode.Multiple means WCF routes every client call
    /// to this one object, possibly on several threads at once, which is why the device map is a
    /// ConcurrentDictionary and the callback list is a SynchronizedCollection.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    class SchedulerService : ISchedulerService, IDisposable
    {
        /// <summary>
        /// Created in Initialize from TaskDefinitions.xml and used by every task method; each
        /// mutating call saves its full task list back to the same file.
        /// </summary>
        private TaskScheduler _TaskScheduler;
        /// <summary>
        /// Backing field for the lazily built ResourceProvider property; it stays null until the
        /// first get or an explicit set.
        /// </summary>
        private IResourceProvider _ResourceProvider;
        
        /// <summary>
        /// This variable is to determine whether Scheduler is enabled or not
        /// </summary>
        public bool IsSchedulerEnabled { get; set; }

        /// <summary>
        /// To get Resource Provider.
        /// </summary>
        public IResourceProvider ResourceProvider
        {
            get
            {
                // The resource provider is built on first use only, so the language file is read
                // once per service instance unless a caller replaces it through the setter.
                if (_ResourceProvider == null)
                {
                    string filePath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
                    DPIPackage package = new DPIPackage(filePath);

                    _ResourceProvider = new ResourceProvider();
                    _ResourceProvider.Package = package;
                    // The language ID is fixed at 1033 here and is also written literally into the
                    // path below, so the file loaded is AppData\Languages\1033\Application.lang
                    // under the package directory.
                    int iLanguageID = 1033;
                    string fileLocation = package.GetFileAbsoultePath(string.Format("AppData\\Languages\\{0}\\Application.lang", 1033));

                    // A failed load is only logged; the provider is still kept and returned, so
                    // later GetString calls run against a provider that loaded nothing and no
                    // reload is tried.
                    if (!(_ResourceProvider.Load(fileLocation)))
                    {
                        _Log.Error(string.Format("Scheduler Service::LoadResourceFile: Failed to load the resource file for the language ID {0}",
                        iLanguageID));
                    }

                }
                return _ResourceProvider;
            }
            set
            {
                _ResourceProvider = value;
            }
        } 

        /// <summary>
        /// Holds the global settings that UpdateGlobalSettings changes and saves and that
        /// GetGlobalSettingsDefinition returns, for example the fallback e-mail account used by
        /// EmailNotifyThread.
        /// </summary>
        public GlobalSettings GlobalSettings = new GlobalSettings();
        /// <summary>
        /// Empty until SetAMSUserName is called; Connect copies whatever value it holds at that
        /// moment into each new device identity.
        /// </summary>
        private string AMSUserName = string.Empty;
       
        public Dictionary<string, EventWaitHandle> NetworkEventHandlerDic = new Dictionary<string, EventWaitHandle>();
        /// <summary>
        /// Event
        /// </summary>
        public System.Threading.EventWaitHandle AutoResetEvent = new AutoResetEvent(true);


        /// <summary>
        /// A collection of device applications.
        /// </summary>
        public ConcurrentDictionary<string, SOLRELIOServiceApplication> _SOLRELIOApplications =
            new ConcurrentDictionary<string, SOLRELIOServiceApplication>();

        /// <summary>
        /// Client callback list
        /// </summary>
        private SynchronizedCollection<ICallbacks> CallbackList = new SynchronizedCollection<ICallbacks>();
        
        /// <summary>
        /// One static logger shared by all calls; the name "SchedulerService" is the logger name
        /// NLog uses for routing and filtering.
        /// </summary>
        private static readonly NLog.Logger _Log = LogManager.GetLogger("SchedulerService");

        /// <summary>
        /// Registering itself in the global container before Initialize runs makes this instance
        /// resolvable as SchedulerService from that container as soon as construction begins.
        /// </summary>
        public SchedulerService()
        {
            Global.Container.RegisterInstanceWithLifetimeManager<SchedulerService>(this);
            Initialize();
        }

        private void Initialize()
        {
            // Loading the task definitions here means a missing or malformed TaskDefinitions.xml
            // surfaces from the constructor, before any client call can reach the service.
            _TaskScheduler = TaskScheduler.FromXMLFile(Global.GetAbsoultePath(@"TaskDefinitions.xml"));
            // Scheduling starts enabled; SetSchedulerSate and GetSchedulerState only change and
            // report this flag.
            IsSchedulerEnabled = true;
        }

        /// <summary>
        /// Function to Register the Call back
        /// </summary>
        public bool RegisterCallback()
        {
            // OperationContext.Current is set only while a WCF operation is running; outside one,
            // or on a binding with no callback channel, the lookup throws and the method returns
            // false instead.
            try
            {
                ICallbacks callback = System.ServiceModel.OperationContext.Current.GetCallbackChannel<ICallbacks>();
                // The Contains check keeps one entry per channel, so a client that registers twice
                // still receives each push once.
                if (!CallbackList.Contains(callback))
                {
                    CallbackList.Add(callback);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Function to UnRegister the Call back
        /// </summary>
        public bool UnRegisterCallback()
        {
            try
            {
                // The same lookup as in RegisterCallback returns the caller's callback channel, so
                // a client can only remove its own entry; an unknown channel is not an error and
                // still returns true.
                ICallbacks callback = System.ServiceModel.OperationContext.Current.GetCallbackChannel<ICallbacks>();
                if (CallbackList.Contains(callback))
                {
                    CallbackList.Remove(callback);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Function to GetAvailableDeviceList.
        /// </summary>
        public AMSDeviceInfoList GetAvailableDeviceList()
        {
            // Builds one device entry per Device element in AMSDeviceList.xml; if reading fails
            // partway, the devices parsed so far are still returned and the error is only logged.
            _Log.Debug("GetAvailableDeviceList funtion called");
            AMSDeviceInfoList amsDeviceInfoList = new AMSDeviceInfoList();
            // Names of the child elements whose attributes are merged into each device entry; with
            // the single name "SN", one such child is read per device.
            string[] stringArray = new string[] { "SN" };
            // Load the new file
            try
            {
                // This static call runs before the file is opened, so the list that is read
                // reflects whatever that call left on disk.
                AMSDeviceList.GetDeviceListFromAMS();
                using (XmlReader xmlReader = XmlReader.Create(SnapOnApplication.GetAbsoultePath(@"\AMSDeviceList.xml")))
                {
                    while (xmlReader.Read())
                    {
                        if (xmlReader.IsStartElement("Device"))
                        {
                            AMSDeviceInfo amsDeviceInfo = new AMSDeviceInfo();

                            // Each attribute of the Device element is copied through the entry's
                            // string indexer under its own name, so which properties get filled
                            // depends on how that indexer maps attribute names.
                            while (xmlReader.MoveToNextAttribute())
                            {
                                amsDeviceInfo[xmlReader.Name] = xmlReader.Value;
                            }
                            amsDeviceInfo.DeviceProperty = new AMSDeviceInfoProperty();
                            // ReadStartElement moves the reader past the Device start tag so that
                            // the ReadToFollowing calls below search from inside this device's
                            // content.
                            xmlReader.ReadStartElement();
                            foreach (string myString in stringArray)
                            {
                                // ReadToFollowing moves forward to the next element with this name
                                // anywhere after the current position, and its attributes are then
                                // added to the same entry through the indexer.
                                xmlReader.ReadToFollowing(myString);
                                while (xmlReader.MoveToNextAttribute())
                                {
                                    amsDeviceInfo[xmlReader.Name] = xmlReader.Value;
                                }
                            }
                            // The display text joins Protocol and AMSTag with " -- "; a device
                            // with Protocol "HART" and AMSTag "T1" shows as "HART -- T1".
                            amsDeviceInfo.AMSTagDisplay = string.Format("{0} -- {1}", amsDeviceInfo.Protocol, amsDeviceInfo.AMSTag);
                            amsDeviceInfoList.Add(amsDeviceInfo);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _Log.Error("Error while reading AMSDeviceList.xml file " + exception);
            }
            return amsDeviceInfoList;
        }

        /// <summary>
        /// Function to AddOrUpdateTaskList.
        /// </summary>
        public bool AddOrUpdateTaskList(SnapOnTaskDefinitionList mvTaskList)
        {
            // Each incoming task is matched by ID against the current triggers: a match is updated
            // and a new ID is added, then the whole list is saved once after the loop.
            _Log.Debug("AddOrUpdateTaskList funtion called");
            int iResult = 0;
            foreach (SnapOnTaskDefinition mvTask in mvTaskList)
            {
                bool isTaskExist = false;
                foreach (SnapOnTaskDefinition tempTask in _TaskScheduler.TriggerItems)
                {
                    if (tempTask.ID == mvTask.ID)
                    {
                        isTaskExist = true;
                        break;
                    }
                }
                if (!isTaskExist)
                {
                    // iResult is overwritten on each pass, so only the last add or update decides
                    // the return value; an empty list skips the loop and returns true after
                    // saving.
                    iResult = _TaskScheduler.AddTrigger(mvTask);
                }
                else
                {
                    iResult = _TaskScheduler.UpdateTrigger(mvTask);
                }
            }
            // The save runs whatever the individual results were, so every change accepted by the
            // scheduler is persisted even when the method returns false.
            _TaskScheduler.SaveTasksToFile(Global.GetAbsoultePath(@"TaskDefinitions.xml"));
            if (iResult < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Function to AddTask.
        /// </summary>
        public bool AddTask(SnapOnTaskDefinition mvTask)
        {
            // The task is handed straight to AddTrigger with no ID check; use AddOrUpdateTaskList
            // when a task with the same ID may already exist.
            _Log.Debug("AddTask funtion called");
            int iResult = _TaskScheduler.AddTrigger(mvTask);
            // The save happens before the result is checked, so the file always mirrors the
            // scheduler's in-memory list after the call, whether the add succeeded or not.
            _TaskScheduler.SaveTasksToFile(Global.GetAbsoultePath(@"TaskDefinitions.xml"));
            if (iResult < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Function to RemoveTask.
        /// </summary>
        public bool RemoveTask(string taskID)
        {
            // The scheduler's own boolean is returned unchanged, and the file is rewritten either
            // way.
            _Log.Debug("RemoveTask funtion called");
            bool result = _TaskScheduler.RemoveTrigger(taskID);
            _TaskScheduler.SaveTasksToFile(Global.GetAbsoultePath(@"TaskDefinitions.xml"));
            return result;
        }

        /// <summary>
        /// Function to UpdateTask.
        /// </summary>
        public bool UpdateTask(SnapOnTaskDefinition mvTask)
        {
            _Log.Debug("UpdateTask funtion called");
            // A negative result from UpdateTrigger maps to false; zero or any positive value
            // counts as success.
            int iResult = _TaskScheduler.UpdateTrigger(mvTask);
            _TaskScheduler.SaveTasksToFile(Global.GetAbsoultePath(@"TaskDefinitions.xml"));
            if (iResult < 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Function to UpdateGlobalSettings.
        /// </summary>
        public void UpdateGlobalSettings(GlobalSettingsDefinition globalSettins)
        {
            // The new settings are merged into the shared GlobalSettings object and then saved to
            // GlobalSettingsDef.xml, the same file GetGlobalEmailInfo and GetGlobalCustomerInfo
            // read back.
            _Log.Debug("UpdateGlobalSettings funtion called");
            GlobalSettings.UpdateGlobalSettingsDefinition(globalSettins);
            GlobalSettings.SaveTasksToFile(Global.GetAbsoultePath(@"GlobalSettingsDef.xml"));
        }

        /// <summary>
        /// Function to retrieve the task configuration information.
        /// </summary>
        public SnapOnTaskDefinition GetTask(string taskID)
        {
            _Log.Debug("GetTask funtion called");
            // Whatever the scheduler returns for the ID, including null, is passed to the client
            // as is.
            return _TaskScheduler.GetTask(taskID);
        }

        /// <summary>
        /// Function to retrieve the list of task configuration information.
        /// </summary>
        public SnapOnTaskDefinitionList GetTasksList()
        {
            _Log.Debug("GetTasksList funtion called");
            return _TaskScheduler.GetTasksList();
        }

        /// <summary>
        /// Function use for testing connection
        /// </summary>
        private void Run(ICallbacks callback)
        {
            // Blocks the calling thread for about 30 seconds in one-second sleeps, and ignores the
            // callback argument.
            try
            {
                for (int i = 0; i < 30; i++)
                {
                    System.Threading.Thread.Sleep(1000);
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// To test is the path exist or not for mv report.
        /// </summary>
        public bool TestSaveReportToFolder(string filePath, out string ExceptionMessage)
        {
            // Tests a local or network folder by creating it if needed, writing an empty
            // MVTestFile.txt into it and deleting that file again; on failure the exception text
            // is handed back through ExceptionMessage.
            bool result = true;
            ExceptionMessage = string.Empty;
            try
            {
                if(!Directory.Exists(filePath))
                { 
                    Directory.CreateDirectory(filePath);
                }
                
                // The file name is appended with a backslash, so a filePath that already ends in
                // "\" produces a double separator, for example "D:\Reports\\MVTestFile.txt".
                using (TextWriter tw = System.IO.File.CreateText(filePath + "\\MVTestFile.txt"))
                {
                    tw.Close();
                }

            }
            catch (Exception ex)
            {
                ExceptionMessage = ex.Message;
                SOLRELIO.Log.Info(ex.Message);
                result = false;
            }

            // Delete the File after the MV Test file creation
            try
            {
                // The delete runs even when creation failed; File.Delete does not throw for a file
                // that does not exist, and any other error here is ignored so it cannot change the
                // result.
                System.IO.File.Delete(filePath + "\\MVTestFile.txt");
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// To test is the FTP Path Exists or Not.
        /// </summary>
        public bool TestSaveReportinFTP(string Path, string Host, string port, string UserName, string Password, out string ExceptionMessage)
        {
            // Same probe as the folder test but against an FTP server: connect with the given
            // credentials, create the directory if it is missing, open and close an empty upload
            // of MVTestFile.txt, then try to delete it.
            ExceptionMessage = string.Empty;
            bool result = true;
            using (FtpClient client = new FtpClient())
            {
                try
                {
                    
                    client.Host = Host;
                    // Convert.ToUInt16 throws for text that is not numeric or lies outside
                    // 0..65535, for example "70000"; the catch below turns that into a false
                    // result with the exception message.
                    client.Port = Convert.ToUInt16(port);
                    client.Credentials = new NetworkCredential(UserName, Password);

                    if (!client.DirectoryExists(Path))
                    {
                        client.CreateDirectory(Path);
                    }
                    using (Stream istream = client.OpenWrite(Path + "/MVTestFile.txt"))
                    {
                        istream.Close();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage = ex.Message;
                    SOLRELIO.Log.Info(ex.Message);
                    result = false;
                }
                ////Delete the Test File after File creation
                try
                {
                    // Runs after both success and failure; errors here are ignored so that a file
                    // never created, or a delete the server refuses, does not change the reported
                    // result.
                    client.DeleteFile(Path + "/MVTestFile.txt");
                }
                catch (Exception)
                {
                }
            }
            return result;
        }


        public void Dispose()
        {
        }

        /// <summary>
        /// Pushes a progress update to every registered client and returns true once all clients
        /// have been tried, even if some of them failed.
        /// </summary>
        public bool MVProgressUpdate(MeterVerificationTaskDefinition mvTaskDef, string message, int progress, int status)
        {
            bool result = false;
            try
            {
                // A copy of CallbackList is iterated so entries can be removed from the live list
                // inside the loop without disturbing the enumeration.
                new List<ICallbacks>(CallbackList).ForEach(delegate(ICallbacks callback)
                {
                    // A channel that is no longer Opened is dropped without being called, and one
                    // whose call throws is logged and dropped, so dead clients are pruned as a
                    // side effect of each push.
                    if (((ICommunicationObject)callback).State == CommunicationState.Opened)
                    {
                        try
                        {
                            callback.MVProgressUpdate(mvTaskDef, message, progress, status);
                        }
                        catch (Exception ex)
                        {
                            _Log.Error("Exception at MVProgressUpdate", ex);
                            CallbackList.Remove(callback);
                        }
                    }
                    else
                    {
                        CallbackList.Remove(callback);
                    }

                });
                result = true;
            }
            catch (Exception ex)
            {
                _Log.Error("Exception at MVProgressUpdate", ex);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Uses the same push and prune pattern as MVProgressUpdate, sending the full task list so
        /// each open client can refresh its view.
        /// </summary>
        public bool MVCurrentTabRefresh(SnapOnTaskDefinitionList TaskList)
        {
            bool result = false;
            try
            {
                new List<ICallbacks>(CallbackList).ForEach(delegate(ICallbacks callback)
                {
                    if (((ICommunicationObject)callback).State == CommunicationState.Opened)
                    {
                        try
                        {
                            callback.MVCurrentTabRefresh(TaskList);
                        }
                        catch (Exception ex)
                        {
                            _Log.Error("Exception at MVCurrentTabRefresh", ex);
                            CallbackList.Remove(callback);
                        }
                    }
                    else
                    {
                        CallbackList.Remove(callback);
                    }

                });
                result = true;
            }
            catch (Exception ex)
            {
                _Log.Error("Exception at MVProgressUpdate", ex);
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Connects a device to the server.
        /// </summary>
        public WcfDiagnosticInfo Connect(
            WcfOperationContext context,
            string connectionString,
            out string connectionId)
        {
            // Builds and connects one device from a semicolon-style property string: derive the
            // map key, create the application and identity, pick a data source by protocol, find
            // the device definition, connect the channel, then build the device and store it under
            // its key.
            IAMSDataSource dataSource = null;
            connectionId = "";
            NamedProperties connectionProperties = NamedProperties.Split(connectionString);

            // A connected device is kept under its OPC path, "/DeviceId/<AMSDeviceID>/Param/" (FF:
            // ".../BLOCK/"), as stored below.
            string connectedId = "/DeviceId/" + connectionProperties["AMSDeviceID"] + (string.Equals(connectionProperties["Protocol"], "FF", StringComparison.OrdinalIgnoreCase) ? "/BLOCK/" : "/Param/");
            // The key is computed with the same "/DeviceId/<id>/Param/" or ".../BLOCK/" format
            // that the HART and FF branches below write back into the properties; if it is already
            // in the map, the existing key is returned with a Bad status and nothing new is built.
            if (_SOLRELIOApplications.ContainsKey(connectedId))
            {
                connectionId = connectedId;
                return new WcfDiagnosticInfo(WcfStatusCode.Bad);
            }

            AMSChannelMaster channel = null;
            SOLRELIOServiceApplication application = new SOLRELIOServiceApplication(Global.Path, 1033);
            application.AMSDeviceTag = connectionProperties["AMSTag"];

            AMSDeviceIdentity deviceIdentity;

            deviceIdentity = new AMSDeviceIdentity();
            deviceIdentity.AMSUserName = AMSUserName;
            deviceIdentity.AMSTag = connectionProperties["AMSTag"];
            deviceIdentity.DeviceType = connectionProperties["Protocol"];
            deviceIdentity.AMSDeviceID = connectionProperties["AMSDeviceID"];
            // The vendor code is fixed at 31 for every device, and the same value is also written
            // into the "VENDOR" property below, so the definition lookup always uses vendor 31.
            deviceIdentity.VendorCode = 31;
            deviceIdentity.VendorName = connectionProperties["VENDOR_NAME"];
            deviceIdentity.Port = "PORT";
            deviceIdentity.DeviceName = connectionProperties["DEVICE_NAME"];
            // The device type code is parsed out of the raw device ID before that ID is rewritten
            // into its path form further down.
            deviceIdentity.DeviceTypeCode = ParseAndGetDeviceTypeCode(deviceIdentity.AMSDeviceID, deviceIdentity.DeviceType);
            string str = connectionProperties["VERSION"];
            // Convert.ToInt32 returns 0 for a null string and throws FormatException for
            // non-numeric text such as "1a"; the exception is not caught here and propagates to
            // the WCF caller.
            deviceIdentity.SoftwareRevision = Convert.ToInt32(str);
            deviceIdentity.PlantServer = connectionProperties["PlantServerName"];
            connectionProperties["VENDOR"] = "31";

            // Protocol names are compared without regard to case, so "hart" and "HART" both choose
            // the HART data source.
            if (string.Equals(deviceIdentity.DeviceType, "HART", StringComparison.OrdinalIgnoreCase))
            {
                // The format includes the device tag number
                connectionProperties["AMSDeviceID"] =
                    "/DeviceId/" + connectionProperties["AMSDeviceID"] + "/Param/";
                dataSource = new AMSHartDataSource(connectionProperties, application);
            }

            if (string.Equals(deviceIdentity.DeviceType, "FF", StringComparison.OrdinalIgnoreCase))
            {
                // The format includes the device tag number
                connectionProperties["AMSDeviceID"] =
                    "/DeviceId/" + connectionProperties["AMSDeviceID"] + "/BLOCK/";
                dataSource = new AMSDataSource(connectionProperties, application);
            }

            DeviceRegistry deviceRegistry = application.DeviceRegistry;
            // The lookup uses the vendor code, the parsed type code and the revision, all as
            // decimal strings, plus the protocol in lower case; a device whose type code parsed as
            // 0x89AB is looked up as "35243".
            DeviceDefinition deviceDefinition = deviceRegistry.Configuration.GetDeviceDefinition(
                        deviceIdentity.VendorCode.ToString(),
                        deviceIdentity.DeviceTypeCode.ToString(),
                        deviceIdentity.SoftwareRevision.ToString(),
                        deviceIdentity.DeviceType.ToLower());

            // we dont have a device Definition

            if (deviceDefinition == null)
            {
                connectionId = "";
                return new WcfDiagnosticInfo(WcfStatusCode.Bad);
            }

            // The data source definition is chosen by the CONNECTION_TYPE property, and its
            // ConfigurationPath is resolved against the package directory two steps later.
            DataSourceDefinition dataSourceDefinition =
                deviceDefinition.GetDataSource(connectionProperties["CONNECTION_TYPE"]);
            application.DataSource = dataSource;

            ISystemDevice device = deviceRegistry.Configuration.GetDeviceInformation(
                deviceDefinition.VendorCode,
                deviceDefinition.DeviceTypeCode,
                deviceDefinition.DeviceType);

            // The data source is first initialized with the definition, then given its resolved
            // configuration paths, and only after the channel connects is it initialized again
            // with that channel.
            dataSource.Initialize(deviceDefinition);
            dataSource.ConfigurationPath = application.Package.GetFileAbsoultePath(dataSourceDefinition.ConfigurationPath);
            dataSource.DDConfigurationPath = application.Package.GetFileAbsoultePath(deviceDefinition.ClientDeviceDefinition.DeviceConfigurationPath);
            channel = new AMSChannelMaster(connectionProperties["AMSDeviceID"]);
            // If the channel cannot reach the plant server, the method returns Bad before the
            // application is stored, so the half-built application is not reachable through the
            // map.
            if (!channel.Connect(deviceIdentity.PlantServer))
            {
                return new WcfDiagnosticInfo(WcfStatusCode.Bad);
            }
            dataSource.Initialize(channel);
            // The data source is registered in the application's own container before BuildDevice
            // runs, so it is already present in that container while the device is built.
            application.Container.RegisterInstance<IDataSource>(dataSource);
            application.BuildDevice();
            dataSource.Identity = deviceIdentity;
            
            connectionId = connectionProperties["AMSDeviceID"];
            // The application is stored under the rewritten ID, and that same string is returned
            // to the client as connectionId for later Read, Write and Disconnect calls.
            _SOLRELIOApplications[connectionId] = application;

            // The reference count goes up once per successful connect; Disconnect reads it to
            // decide whether to remove the entry from the map.
            application.AddReference();

            return new WcfDiagnosticInfo(WcfStatusCode.Good);
        }

        /// <summary>
        /// Disconnects a device from the server.
        /// </summary>
        public WcfDiagnosticInfo Disconnect(string connectionId)
        {
            // An unknown connection ID returns a diagnostic of -1, while a handled disconnect
            // returns 1.
            if (!_SOLRELIOApplications.ContainsKey(connectionId))
            {
                return new WcfDiagnosticInfo(-1);
            }

            SOLRELIOServiceApplication application = _SOLRELIOApplications[connectionId];
            // The map entry is removed only when this is the last reference; with a higher count
            // the entry stays, so later lookups by the same ID still find the application.
            if (application.ReferenceCount == 1)
            {
                _SOLRELIOApplications.TryRemove(connectionId, out application);
            }
            //Stop the background thread
            application.Device.Stop();
            application.Device.Disconnect();
            application.RemoveReference();

            return new WcfDiagnosticInfo(1);
        }
     
        /// <summary>
        /// Reads multiple item values.
        /// </summary>
        public WcfStatusCode Read(
            string connectionID,
            WcfOperationContext context,
            WcfItemCollection itemsToRead,
            out WcfItemValueResultCollection values,
            out WcfDiagnosticInfoCollection diagnosticInfo)
        {
            // Reads a batch of items through the connected device's data source, converting the
            // WCF wrapper types to internal types on the way in and back again on the way out.
            SOLRELIOServiceApplication application;
            // Starting at Bad means any exception, which the empty catch below swallows, yields a
            // Bad status with values and diagnostics still null.
            StatusCode statusCode = StatusCodes.Bad;
            values = null;
            diagnosticInfo = null;

            try
            {
                if (!_SOLRELIOApplications.TryGetValue(connectionID, out application))
                {
                    // For an unknown connection, every requested item gets its own BadNotConnected
                    // value and diagnostic, so the result lists line up one to one with the
                    // request.
                    values = new WcfItemValueResultCollection();
                    diagnosticInfo = new WcfDiagnosticInfoCollection();
                    foreach (WcfItem item in itemsToRead)
                    {
                        values.Add(new WcfItemValueResult(
                            item.Name,
                            SOLRELIO.Common.StatusCodes.BadNotConnected));
                        diagnosticInfo.Add(new WcfDiagnosticInfo(
                            SOLRELIO.Common.StatusCodes.BadNotConnected));
                    }
                    return new WcfStatusCode((uint)StatusCodes.BadNotConnected);
                }

                OperationContext operationContext = context.CloneToOperationContext();
                ItemCollection items = itemsToRead.CloneToItemCollection();
                ItemValueResultCollection resultValues = null;
                DiagnosticInfoCollection diagnosticInfoCollection = null;

                statusCode = application.DataSource.Read(operationContext, items, out resultValues, out diagnosticInfoCollection);

                values = WcfItemValueResultCollection.CloneToWcfItemValueResultCollection(resultValues);
                diagnosticInfo = WcfDiagnosticInfoCollection.CloneToWcfDiagnosticInfoCollection(diagnosticInfoCollection);

            }
            catch (Exception)
            {
            }
            // The status returned is the one from the data source, passed through as its numeric
            // code.
            return new WcfStatusCode((uint)statusCode.Code);
        }

        // <summary>
        // Reads multiple item values.
        // </summary>
        public WcfStatusCode Read(
            string connectionID,
            WcfOperationContext context,
            WcfItemCollection itemsToRead,
            out WcfItemValueResult[] values,
            out WcfDiagnosticInfo[] diagnosticInfos)
        {
            // Array-based variant of the batch read; on an unknown connection it returns
            // BadNotConnected with arrays the same length as the request.
            SOLRELIOServiceApplication application;
            StatusCode statusCode = StatusCodes.Bad;
            values = null;
            diagnosticInfos = null;

            try
            {
                if (!_SOLRELIOApplications.TryGetValue(connectionID, out application))
                {
                    values = new WcfItemValueResult[itemsToRead.Count];
                    diagnosticInfos = new WcfDiagnosticInfo[itemsToRead.Count];
                    for (int index = 0; index < itemsToRead.Count; index++)
                    {
                        values[index] = new WcfItemValueResult(
                        itemsToRead[index].Name,
                        SOLRELIO.Common.StatusCodes.BadNotConnected);
                        diagnosticInfos[index] = new WcfDiagnosticInfo(
                            SOLRELIO.Common.StatusCodes.BadNotConnected);
                    }

                    return new WcfStatusCode(StatusCodes.BadNotConnected);
                }

                // convert the parameters to objects within the SOLRELIO service.

                OperationContext operationContext = context.CloneToOperationContext();
                ItemCollection items = itemsToRead.CloneToItemCollection();
                ItemValueResult[] resultValues = null;
                DiagnosticInfo[] diagnosticInfoCollection = null;

                // read the values.
                statusCode = application.DataSource.Read(
                    operationContext,
                    items,
                    out resultValues,
                    out diagnosticInfoCollection);

                // convert the results to objects that can be passed across the WCF interface.
                values = new WcfItemValueResult[resultValues.Length];
                // Each internal result is cloned into its WCF form in order, so index ii of the
                // output matches index ii of the data source result; a null result array throws
                // and ends up as a Bad status.
                for (int ii = 0; ii < resultValues.Length; ii++)
                {
                    values[ii] = WcfItemValueResult.CloneToWcfItemValueResult(resultValues[ii]);
                }
                diagnosticInfos = new WcfDiagnosticInfo[diagnosticInfoCollection.Length];
                for (int ii = 0; ii < diagnosticInfoCollection.Length; ii++)
                {
                    diagnosticInfos[ii] = WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(diagnosticInfoCollection[ii]);
                }
            }

            catch (Exception)
            {
            }
            return new WcfStatusCode((uint)statusCode.Code);
        }

        /// <summary>
        /// Reads a single item value.
        /// </summary>
        public WcfStatusCode Read(
            string connectionID,
            WcfOperationContext context,
            WcfItem itemToRead,
            out WcfItemValueResult resultValue,
            out WcfDiagnosticInfo diagnosticInfo)
        {
            // Single-item read with the same flow as the batch versions: look up the connection,
            // convert the item, read it and convert the result back.
            SOLRELIOServiceApplication application;
            StatusCode statusCode = StatusCodes.Bad;
            resultValue = null;
            diagnosticInfo = null;

            try
            {
                if (!_SOLRELIOApplications.TryGetValue(connectionID, out application))
                {
                    // For an unknown connection both outputs are filled with BadNotConnected so
                    // the caller gets a per-item status as well as the overall one.
                    resultValue = new WcfItemValueResult(
                        itemToRead.Name,
                        SOLRELIO.Common.StatusCodes.BadNotConnected);
                    diagnosticInfo = new WcfDiagnosticInfo(
                        SOLRELIO.Common.StatusCodes.BadNotConnected);

                    return new WcfStatusCode(StatusCodes.BadNotConnected);
                }

                // convert the parameters to objects within the SOLRELIO service.

                OperationContext operationContext = context.CloneToOperationContext();
                Item item = itemToRead.CloneToItem();
                ItemValueResult readValue = null;
                DiagnosticInfo readDiagnosticInfo = null;

                // read the value.
                statusCode = application.DataSource.Read(operationContext, item, out readValue, out readDiagnosticInfo);

                // convert the results to objects that can be passed across the WCF interface.
                resultValue = WcfItemValueResult.CloneToWcfItemValueResult(readValue);
                diagnosticInfo = WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(readDiagnosticInfo);
            }
            catch (Exception)
            {
            }
            return new WcfStatusCode((uint)statusCode.Code);
        }

        /// <summary>
        /// Writes multiple item values.
        /// </summary>
        public WcfStatusCode Write(
            string connectionID,
            WcfOperationContext context,
            WcfItemValueCollection itemsToWrite,
            ref WcfItemResult[] results,
            ref WcfDiagnosticInfo[] diagnosticInfos)
        {
            // Batch write through the connected device's data source; the ref arrays are set to
            // null at the start, so anything the caller passed in is discarded.
            SOLRELIOServiceApplication application;
            StatusCode statusCode = StatusCodes.Bad;
            results = null;
            diagnosticInfos = null;
            
            try
            {
                if (!_SOLRELIOApplications.TryGetValue(connectionID, out application))
                {
                    // Each item to write gets a BadNotConnected result built from that item,
                    // keeping the results aligned with the request by index.
                    results = new WcfItemResult[itemsToWrite.Count];
                    diagnosticInfos = new WcfDiagnosticInfo[itemsToWrite.Count];
                    for (int index = 0; index < itemsToWrite.Count; index++)
                    {
                        results[index] = new WcfItemResult(
                            itemsToWrite[index],
                            SOLRELIO.Common.StatusCodes.BadNotConnected);
                        diagnosticInfos[index] = new WcfDiagnosticInfo( 
                            SOLRELIO.Common.StatusCodes.BadNotConnected);
                    }

                    return new WcfStatusCode(StatusCodes.BadNotConnected);
                }

                // convert the parameters to objects within the SOLRELIO service.

                OperationContext operationContext = context.CloneToOperationContext();
                ItemValueCollection items = itemsToWrite.CloneToItemValueCollection();
                ItemResult[] resultValues = null;
                DiagnosticInfo[] diagnosticInfoCollection = null;

                // write the values.

                statusCode = application.DataSource.Write(operationContext, items, ref resultValues, ref diagnosticInfoCollection);

                // convert the results to objects that can be passed across the WCF interface.
                results = new WcfItemResult[resultValues.Length];
                for (int ii = 0; ii < resultValues.Length; ii++)
                {
                    results[ii] = WcfItemResult.CloneToWcfItemResult(resultValues[ii]);
                }
                diagnosticInfos = new WcfDiagnosticInfo[diagnosticInfoCollection.Length];
                for (int ii = 0; ii < diagnosticInfoCollection.Length; ii++)
                {
                    diagnosticInfos[ii] = WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(diagnosticInfoCollection[ii]);
                }
            }
            catch (Exception)
            {
            }

            return new WcfStatusCode((uint)statusCode.Code);
        }

        /// <summary>
        /// Writes a single item values.
        /// </summary>
        public WcfStatusCode Write(
            string connectionID,
            WcfOperationContext context,
            WcfItemValue itemToWrite,
            out WcfItemResult result,
            out WcfDiagnosticInfo diagnosticInfo)
        {
            // Single-item write using the same lookup, convert, call and convert-back steps as the
            // single-item read.
            SOLRELIOServiceApplication application;
            StatusCode statusCode = StatusCodes.Bad;
            result = null;
            diagnosticInfo = null;
            
            try
            {
                if (!_SOLRELIOApplications.TryGetValue(connectionID, out application))
                {
                    result = new WcfItemResult(
                        itemToWrite,
                        SOLRELIO.Common.StatusCodes.BadNotConnected);
                    diagnosticInfo = new WcfDiagnosticInfo(
                        SOLRELIO.Common.StatusCodes.BadNotConnected);
                    
                    return new WcfStatusCode(StatusCodes.BadNotConnected);
                }

                // convert the parameters to objects within the SOLRELIO service.

                OperationContext operationContext = context.CloneToOperationContext();
                ItemValue item = itemToWrite.CloneToItemValue();
                ItemResult resultValue = null;
                DiagnosticInfo diagnosticInfoCollection = null;

                // write the value.

                statusCode = application.DataSource.Write(operationContext, item, out resultValue, out diagnosticInfoCollection);

                // convert the results to objects that can be passed across the WCF interface.
                result = WcfItemResult.CloneToWcfItemResult(resultValue);
                diagnosticInfo = WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(diagnosticInfoCollection);
            }
            catch (Exception)
            {
            }

            return new WcfStatusCode((uint)statusCode.Code);
        }

        /// <summary>
        /// Internal-type batch read with no WCF conversion; an unknown connection fills
        /// BadNotConnected results for each item.
        /// </summary>
        private StatusCode Read(
            string connectionID,
            OperationContext context,
            ItemCollection itemsToRead,
            out ItemValueResultCollection values,
            out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            SOLRELIOServiceApplication application = null;
            StatusCode statusCode = StatusCodes.Bad;
            values = null;
            diagnosticInfoCollection = null;

            try
            {
                if (!_SOLRELIOApplications.TryGetValue(connectionID, out application))
                {
                    values = new ItemValueResultCollection();
                    diagnosticInfoCollection = new DiagnosticInfoCollection();
                    foreach (Item item in itemsToRead)
                    {
                        values.Add(new ItemValueResult(
                            item,
                            StatusCodes.BadNotConnected));
                        diagnosticInfoCollection.Add(new DiagnosticInfo(
                            StatusCodes.BadNotConnected));
                    }
                    statusCode = StatusCodes.BadNotConnected;
                    return statusCode;
                }
            }
            catch (Exception)
            {
            }

            // This call sits outside the try block, so exceptions thrown by the data source
            // propagate to the caller instead of being swallowed.
            statusCode = application.DataSource.Read(
                context,
                itemsToRead,
                out values,
                out diagnosticInfoCollection);

            return statusCode;
            
        }

        /// <summary>
        /// Internal-type single-item read: BadNotConnected for an unknown connection, otherwise the
        /// data source's own result.
        /// </summary>
        private StatusCode Read(
            string connectionID,
            OperationContext context,
            Item itemToRead,
            out ItemValueResult resultValue,
            out DiagnosticInfo diagnosticInfo)
        {
            SOLRELIOServiceApplication application = null;
            StatusCode statusCode = StatusCodes.Bad;
            resultValue = null;
            diagnosticInfo = null;

            try
            {
                if (!_SOLRELIOApplications.TryGetValue(connectionID, out application))
                {
                    resultValue = new ItemValueResult(
                        itemToRead,
                        StatusCodes.BadNotConnected);
                    diagnosticInfo = new DiagnosticInfo(
                        StatusCodes.BadNotConnected);
                    statusCode = StatusCodes.BadNotConnected;
                    return statusCode;
                }
            }
            catch (Exception)
            {
            }

            statusCode = application.DataSource.Read(
                context,
                itemToRead,
                out resultValue,
                out diagnosticInfo);
            
            return statusCode;
        }

        /// <summary>
        /// Internal-type single-item write with the same lookup-then-call shape; the data source
        /// call is outside the try block.
        /// </summary>
        private StatusCode Write(
            string connectionID,
            OperationContext context,
            ItemValue itemToWrite,
            out ItemResult result,
            out DiagnosticInfo diagnosticInfo)
        {
            SOLRELIOServiceApplication application = null;
            StatusCode statusCode = StatusCodes.Bad;
            result = null;
            diagnosticInfo = null;

            try
            {
                if (!_SOLRELIOApplications.TryGetValue(connectionID, out application))
                {
                    result = new ItemResult(
                        itemToWrite,
                        StatusCodes.BadNotConnected);
                    diagnosticInfo = new DiagnosticInfo(
                        StatusCodes.BadNotConnected);
                    statusCode = StatusCodes.BadNotConnected;
                    return statusCode;
                }
            }
            catch (Exception)
            {
            }

            statusCode = application.DataSource.Write(
                context,
                itemToWrite,
                out result,
                out diagnosticInfo);
            
            return statusCode;
        }

        /// <summary>
        /// Internal-type batch write; for an unknown connection, each result is built from its item
        /// and then given BadNotConnected as its status code.
        /// </summary>
        private StatusCode Write(
            string connectionID,
            OperationContext context,
            ItemValueCollection itemsToWrite,
            ref ItemResult[] results,
            ref DiagnosticInfo[] diagnosticInfos)
        {
            SOLRELIOServiceApplication application = null;
            StatusCode statusCode = StatusCodes.Bad;
            results = null;
            diagnosticInfos = null;

            try
            {
                if (!_SOLRELIOApplications.TryGetValue(connectionID, out application))
                {
                    results = new ItemResult[itemsToWrite.Count];
                    diagnosticInfos = new DiagnosticInfo[itemsToWrite.Count];
                    for (int index = 0; index < itemsToWrite.Count; index++)
                    {
                        results[index] = new ItemResult(
                            itemsToWrite[index]);
                        results[index].StatusCode =
                              new StatusCode(StatusCodes.BadNotConnected);
                        diagnosticInfos[index] = new DiagnosticInfo(
                                StatusCodes.BadNotConnected);
                    }
                    statusCode = StatusCodes.BadNotConnected;
                    return statusCode;
                }
            }
            catch (Exception)
            {
            }

            statusCode = application.DataSource.Write(
                context,
                itemsToWrite,
                ref results,
                ref diagnosticInfos);

            return statusCode;
        }

        /// <summary>
        /// To get Device handler
        /// </summary>
        /// <paramref name="connectionID"/>To understand the device
        public IDevice GetDevice(string connectionID)
        {
            // Returns null when no device is connected under the ID, so callers must check the
            // result before using it.
            IDevice device = null;
            SOLRELIOServiceApplication application;

            if (_SOLRELIOApplications.TryGetValue(connectionID, out application))
            {
                device = application.Device;
            }
            return device;
        }
      
        /// <summary>
        /// Function to ParseAndGetDeviceTypeCode.
        /// </summary>
        public int ParseAndGetDeviceTypeCode(string AMSId, string protocol)
        {
            // Pulls a four-character hexadecimal type code out of the device ID and converts it to
            // an integer, returning 0 when nothing can be extracted.
            string AMSDeviceTypecode = "";
            // Protocol is lower-cased before the comparison, so a null protocol throws here.
            if (protocol.ToLower() == "hart")
            {
               // For HART the code is characters 8 through 11 of the ID; for an ID whose
               // characters 8–11 are "89AB", the code is 0x89AB, which is 35243. An ID shorter
               // than 12 characters makes Substring throw.
               AMSDeviceTypecode = AMSId.Substring(8, 4);
            }
            if (protocol.ToLower() == "ff")
            {
                // For FF the four characters right after the six-character marker are used; in
                // "X000310002A" the marker starts at index 1, so characters 7–10 give "002A",
                // which is 42.
                int index = AMSId.IndexOf("000310");
                if (index >= 0)
                    AMSDeviceTypecode = AMSId.Substring(index + 6, 4);
            }
            if (!string.IsNullOrEmpty(AMSDeviceTypecode))
            {
                // The hexadecimal conversion throws FormatException if the four extracted
                // characters are not all hex digits.
                return Convert.ToInt32(AMSDeviceTypecode, 16);
            }
            return 0;
        }
       
        /// <summary>
        /// This function sends the Email notification on a separate thread.
        /// </summary>
        /// <param name="mvTask">mvTask</param>
        public bool SendMail(MeterVerificationTaskDefinition mvTask, int resultCode, string message, bool bTestEmail)
        {
            // The e-mail is sent on a new thread, so true only means the thread was started, not
            // that the mail was sent.
            ThreadStart callThread = new ThreadStart(delegate { EmailNotifyThread(mvTask, resultCode, message, bTestEmail); });
            new Thread(callThread).Start();
            return true;
        }

        /// <summary>
        /// Picks the subject and body, resolves an account (the task's own account first, otherwise
        /// the one in global settings), checks the required fields and the notification type, then
        /// sends asynchronously; it returns quietly whenever a step finds nothing to send.
        /// </summary>
        private void EmailNotifyThread(MeterVerificationTaskDefinition mvTaskDef, int resultCode, string message, bool testmail)
        {
            try
            {
                MeterVerificationEmailAccountInfo emailAccountInfo = null;
                string subjectMessage = "";
                string bodyMessage = "";

                // A test mail uses localized subject and body strings, while a report uses the
                // localized report subject and the caller's message as the body.
                if (testmail)
                {
                    subjectMessage = ResourceProvider.GetString("MVEmailTestMessage");
                    bodyMessage = ResourceProvider.GetString("MVEmailTestMessageBody");
                }
                else
                {
                    subjectMessage = ResourceProvider.GetString("MVEmailReport");
                    bodyMessage = message;
                }

                if (mvTaskDef.MeterVerificationEmailAccountInfo != null)
                {
                    emailAccountInfo = mvTaskDef.MeterVerificationEmailAccountInfo;
                }
                else
                {
                    // With no account on the task and no global settings or global account either,
                    // no mail is sent and nothing is logged.
                    GlobalSettingsDefinition globalSettingsDef = GetGlobalSettingsDefinition();
                    if (globalSettingsDef == null)
                        return;

                    if (globalSettingsDef.MeterVerificationEmailAccountInfo == null)
                        return;

                    emailAccountInfo = globalSettingsDef.MeterVerificationEmailAccountInfo;
                }

                // This is to check all the required parameters to send an Email
                if (string.IsNullOrEmpty(emailAccountInfo.AccountName)
                    || string.IsNullOrEmpty(emailAccountInfo.EmailAddress)
                    || string.IsNullOrEmpty(emailAccountInfo.Password)
                    || string.IsNullOrEmpty(emailAccountInfo.PortNumber.ToString())
                    || string.IsNullOrEmpty(emailAccountInfo.SMTPServerName)
                    || string.IsNullOrEmpty(emailAccountInfo.ToList)
                    )
                {
                    return;
                }

                // based on notification type it will send the Email
                if (emailAccountInfo.NotificationType == (int)MVExtensions.MVEmailNotificationType.OnlyWhenFail && resultCode == TaskResultCodes.MVPassed)
                {
                    return;
                }

                {
                    MailMessage mail = new MailMessage();
                    mail.Subject = subjectMessage;
                    mail.Body = bodyMessage;

                    if (!string.IsNullOrEmpty(emailAccountInfo.ToList))
                    {
                        // Recipients are split on ';'; an empty piece, as left by a trailing ";",
                        // makes MailAddressCollection.Add throw, and the whole send falls into the
                        // catch below.
                        string[] toArray = emailAccountInfo.ToList.Split(';');
                        foreach (string toAccount in toArray)
                        {
                            mail.To.Add(toAccount);
                        }
                    }

                    if (!string.IsNullOrEmpty(emailAccountInfo.CcList))
                    {
                        string[] ccArray = emailAccountInfo.CcList.Split(';');
                        foreach (string ccAccount in ccArray)
                        {
                            mail.CC.Add(ccAccount);
                        }
                    }

                    mail.From = new System.Net.Mail.MailAddress(emailAccountInfo.EmailAddress);

                    // The stored password is Base64-decoded into plain text before it is passed as
                    // the SMTP credential.
                    string password = Base64Decode(emailAccountInfo.Password);

                    SmtpClient smtp = new SmtpClient
                    {
                        Host = emailAccountInfo.SMTPServerName,
                        Port = emailAccountInfo.PortNumber,
                        UseDefaultCredentials = false,
                        Credentials = new System.Net.NetworkCredential(emailAccountInfo.EmailAddress, password)
                    };

                    // SendAsync returns before delivery, with the subject as its user token;
                    // failures during delivery are reported through the client's completion event
                    // and are not caught by the try block here.
                    smtp.SendAsync(mail, mail.Subject);

                }
            }
            catch (Exception)
            {
                // Every failure in the steps above, from account lookup to address parsing, ends
                // in this single generic log line, with no exception detail recorded.
                SOLRELIO.Log.Error("Failed to Send Email");
            }
        }
        public GlobalSettingsDefinition GetGlobalSettingsDefinition()
        {
            // Returns the shared GlobalSettings object's current settings; EmailNotifyThread calls
            // this for its fallback account.
            return GlobalSettings.GetGlobalSettings();
        }

        /// <summary>
        /// This function providing the network name of the device tag
        /// </summary>
        /// <param name="AMSTag">AMS Tag Name Of the device</param>
       
        public string GetNetWorkName(string AMSTag)
        {
            return "";
        }

        /// <summary>
        /// This function setting the bool value the scheduler execution
        /// </summary>
        /// <param name="bvalue">Value True or False</param>
        public void SetSchedulerSate(bool bvalue)
        {
            // Only sets the flag read by GetSchedulerState; nothing in this class starts or stops
            // tasks when it changes.
            IsSchedulerEnabled = bvalue;
        }

        /// <summary>
        /// This function retriveing the bool value the scheduler execution
        /// </summary>
        
        public bool GetSchedulerState()
        {
            return IsSchedulerEnabled;
        }

        public void SetAMSUserName(string amsUserName)
        {
            // The name is kept for the life of the service and copied into each device identity
            // that Connect builds after this call.
            AMSUserName = amsUserName;
        }

        public string Base64Encode(string plainText)
        {
            // Null and empty input both give an empty result. Otherwise the text is UTF-8 encoded
            // and then Base64-encoded, so "abc" becomes "YWJj".
            if (string.IsNullOrEmpty(plainText))
            {
                return "";
            }
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }
        public string Base64Decode(string base64EncodedData)
        {
            if (string.IsNullOrEmpty(base64EncodedData))
            {
                return "";
            }
            // Reverses Base64Encode; text that is not valid Base64 throws FormatException here,
            // and in EmailNotifyThread that throw ends up in its catch.
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        public MeterVerificationEmailAccountInfo GetGlobalEmailInfo()
        {
            // Reads the e-mail account straight from GlobalSettingsDef.xml instead of through
            // GlobalSettings, returning null when the file or the account element is missing or
            // when anything fails while parsing.
            MeterVerificationEmailAccountInfo emailAccount = null;
            try
            {
                if (!File.Exists(Global.GetAbsoultePath(@"GlobalSettingsDef.xml")))
                {
                    return emailAccount;
                }

                XmlDocument xmlDocument = new XmlDocument();
                // With no resolver, XmlDocument does not fetch external DTDs or entities
                // referenced by the file while loading it.
                xmlDocument.XmlResolver = null;
                // The true argument lets StreamReader detect the encoding from a byte order mark
                // at the start of the file.
                using (StreamReader sr = new StreamReader(Global.GetAbsoultePath(@"GlobalSettingsDef.xml"), true))
                {
                    xmlDocument.Load(sr);
                }

                XmlNode MVEmailAccountNode = xmlDocument.SelectSingleNode(@"/GlobalSettings/GlobalSettingsDefinition/MeterVerificationEmailAccountInfo");
                if (MVEmailAccountNode == null)
                {
                    return null;
                }

                emailAccount = new MeterVerificationEmailAccountInfo();

                // Child elements are matched by exact name; unknown names are ignored, empty
                // elements have no FirstChild and are skipped, and a repeated name overwrites the
                // earlier value.
                foreach (XmlNode node in MVEmailAccountNode.ChildNodes)
                {
                    if (node.Name == "Server" && node.FirstChild != null)
                    {
                        emailAccount.SMTPServerName = node.FirstChild.Value;
                    }
                    if (node.Name == "Password" && node.FirstChild != null)
                    {
                        emailAccount.Password = node.FirstChild.Value;
                    }
                    if (node.Name == "AccountName" && node.FirstChild != null)
                    {
                        emailAccount.AccountName = node.FirstChild.Value;
                    }
                    if (node.Name == "Email" && node.FirstChild != null)
                    {
                        emailAccount.EmailAddress = node.FirstChild.Value;
                    }
                    if (node.Name == "To" && node.FirstChild != null)
                    {
                        emailAccount.ToList = node.FirstChild.Value;
                    }
                    if (node.Name == "Cc" && node.FirstChild != null)
                    {
                        emailAccount.CcList = node.FirstChild.Value;
                    }
                    if (node.Name == "Port" && node.FirstChild != null)
                    {
                        // Convert.ToInt16 accepts only -32768..32767, so a port such as "40000"
                        // throws, and the catch then returns null for the whole account.
                        emailAccount.PortNumber = Convert.ToInt16(node.FirstChild.Value);
                    }
                    if (node.Name == "NotificationType" && node.FirstChild != null)
                    {
                        emailAccount.NotificationType = Convert.ToInt16(node.FirstChild.Value);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return emailAccount;
        }

        /// <summary>
        /// Reads the customer details from the same settings file with the same pattern as
        /// GetGlobalEmailInfo: null when the file or the node is missing or when parsing fails.
        /// </summary>
        public MeterVerificationCustomerInfo GetGlobalCustomerInfo()
        {
            MeterVerificationCustomerInfo customerInfo = null;
            try
            {
                if (!File.Exists(Global.GetAbsoultePath(@"GlobalSettingsDef.xml")))
                {
                    return customerInfo;
                }

                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                using (StreamReader sr = new StreamReader(Global.GetAbsoultePath(@"GlobalSettingsDef.xml"), true))
                {
                    xmlDocument.Load(sr);
                }

                // The object is created before the node check, but a missing node still returns
                // null rather than an empty object.
                customerInfo = new MeterVerificationCustomerInfo();

                XmlNode MVEmailAccountNode = xmlDocument.SelectSingleNode(@"/GlobalSettings/GlobalSettingsDefinition/MeterVerificationCustomerInfo");

                if (MVEmailAccountNode == null)
                {
                    return null;
                }

                // Only the four known child names are copied; the TelephoneNo element fills
                // ContactNumber, and elements without text content are skipped.
                foreach (XmlNode node in MVEmailAccountNode.ChildNodes)
                {
                    if (node.Name == "ContactName" && node.FirstChild != null)
                    {
                        customerInfo.ContactName = node.FirstChild.Value;
                    }
                    if (node.Name == "TelephoneNo" && node.FirstChild != null)
                    {
                        customerInfo.ContactNumber = node.FirstChild.Value;
                    }
                    if (node.Name == "InstrumentOwner" && node.FirstChild != null)
                    {
                        customerInfo.InstrumentOwner = node.FirstChild.Value;
                    }
                    if (node.Name == "CompanyName" && node.FirstChild != null)
                    {
                        customerInfo.CompanyName = node.FirstChild.Value;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return customerInfo;
        }
    }
}
