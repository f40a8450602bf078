/*
 * Windows service that hosts the scheduler over WCF and moves older XML settings into it. OnStart
 * builds a ServiceHost around a single SchedulerService instance, using the first service and
 * first endpoint in the exe configuration. It then runs the migration, which talks to that
 * instance directly. The migration turns customer and email files into dictionaries, and turns the
 * groups and devices in the schedule file into task definitions with triggers, customer, email and
 * AMS device data. Each file that is read fully is renamed with a v2.4 suffix, so the same file is
 * not migrated twice. OnStop disposes the hosted SchedulerService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Configuration;
using System.ServiceProcess;
using System.ServiceModel.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Configuration;
using SOLRELIO.DortaTro.WPFCore;
using System.ComponentModel;
using System.Xml;
using System.IO;

namespace SOLRELIO.DortaTro.Service
{
    public class SnapOnService : ServiceBase
    {
        #region Static Variables
        /// <summary>
        /// Custom Logging for SnapOnService
        /// </summary>
        private static readonly NLog.Logger _Log = NLog.LogManager.GetLogger("SnapOnService");
        #endregion

        #region Member variables

        /// <summary>
        /// Set by StartSchedulerWPFServer, and stays null if the configuration has no service group
        /// or setup throws first. OnStop reads its SingletonInstance.
        /// </summary>
        public ServiceHost _ServiceHost = null;
        /// <summary>
        /// Filled from the scheduler at the start of migration and read by GetMVTaskDefintion to
        /// match AMS tags. It is cleared and set to null when migration ends, if it has any
        /// entries.
        /// </summary>
        AMSDeviceInfoList _AMSDeviceInfoList;
        /// <summary>
        /// Keyed by the Guid, GroupName or AMSTag attribute of each customer entry. It is null when
        /// customerinformation.xml is absent.
        /// </summary>
        Dictionary<string, MeterVerificationCustomerInfo> CustomerInfoList = null;
        /// <summary>
        /// Keyed the same way as CustomerInfoList, from emailinformation.xml. It is null when that
        /// file is absent.
        /// </summary>
        Dictionary<string, MeterVerificationEmailAccountInfo> EmailAccountInfoList = null;
        /// <summary>
        /// The single scheduler instance served by _ServiceHost. Migration adds tasks and global
        /// settings to it in process, not through the WCF endpoint.
        /// </summary>
        SchedulerService _SchedulerService;

        /// <summary>
        /// Designer container; Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #endregion
        
        #region Constructor
        /// <summary>
        /// ServiceName is set here and again in InitializeComponent, and both must match the
        /// installer's "LantaRo".
        /// </summary>
        public SnapOnService()
        {
            ServiceName ="LantaRo";
            InitializeComponent();
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Load the service
        /// </summary>
        protected override void OnStart(string[] args)
        {
            _Log.Debug("OnStart method called!");
            // The host must be started first, because ConvertOldXMLFile returns early when
            // _SchedulerService is still null.
            StartSchedulerWPFServer();
            ConvertOldXMLFile();
        }
        public bool Initialize()
        {
            return true;
        }
        /// <summary>
        /// Convert old XML file to new XMLe file
        /// </summary>
        public void ConvertOldXMLFile()
        {

            Log.Debug("ConvertOldXMLFile() entered");
            // Both readers run, and rename their files, before the scheduler null check below.
            CustomerInfoList = GetMVCustomerInfoList();
            EmailAccountInfoList = GetEmailInfoList();
            if(_SchedulerService == null)
                return;
            XmlDocument schedulerDoc = new XmlDocument();
            try
            {
                // GetMVTaskDefintion filters this list with Where and needs it to be non-null. A
                // null result throws there, and the catch below ends the migration.
                _AMSDeviceInfoList = _SchedulerService.GetAvailableDeviceList();
                if (File.Exists(Global.GetAbsoultePath("ScheduleDeviceTaskInformation.xml")))
                {
                    Log.Debug("ScheduleDeviceTaskInformation.xml exists");
                    schedulerDoc.Load(Global.GetAbsoultePath("ScheduleDeviceTaskInformation.xml"));
                    // Each child of Groups becomes one group task. Its attributes are copied the
                    // same way GetMVTaskDefintion copies device attributes.
                    System.Xml.XmlNode groupTaskDefNodeList = schedulerDoc.SelectSingleNode("/ScheduledInformation/Groups");
                    List<SnapOnTaskDefinition> migratedTasks = new List<SnapOnTaskDefinition>();

                    if (groupTaskDefNodeList != null)
                    {
                        foreach (XmlNode groupTaskDefNode in groupTaskDefNodeList)
                        {
                            MeterVerificationGroupTaskDefinition taskDef = new MeterVerificationGroupTaskDefinition();
                            // Every migrated task gets a new Guid as its ID.
                            taskDef.ID = Guid.NewGuid().ToString();

                            XmlNode deviceTagNode = groupTaskDefNode.Attributes.GetNamedItem("Name");
                            if (deviceTagNode != null)
                                taskDef.Name = deviceTagNode.Value;

                            deviceTagNode = groupTaskDefNode.Attributes.GetNamedItem("DeviceOutput");
                            // Convert.ToInt16 throws on text that is not numeric or is outside the
                            // Int16 range. That aborts the whole migration before the file is
                            // renamed.
                            if (deviceTagNode != null)
                                taskDef.MVOutputType = Convert.ToInt16(deviceTagNode.Value);
                            // -1 marks "no frequency". A trigger is built only when both
                            // FrequencyValue and a non-empty ScheduledTime are present; otherwise
                            // Trigger is left unset.
                            int day = -1;
                            string scheduledTime = "";
                            deviceTagNode = groupTaskDefNode.Attributes.GetNamedItem("FrequencyValue");
                            if (deviceTagNode != null)
                                day = Convert.ToInt16(deviceTagNode.Value);
                            deviceTagNode = groupTaskDefNode.Attributes.GetNamedItem("ScheduledTime");
                            if (deviceTagNode != null)
                                scheduledTime = deviceTagNode.Value;
                            if (day != -1 && !String.IsNullOrEmpty(scheduledTime))
                                taskDef.Trigger = GetTriggerSettings(day, scheduledTime);
                            MeterVerificationTestInfo taskInfo = new MeterVerificationTestInfo();
                            deviceTagNode = groupTaskDefNode.Attributes.GetNamedItem("TestName");
                            if (deviceTagNode != null)
                                taskInfo.TestName = deviceTagNode.Value;
                            deviceTagNode = groupTaskDefNode.Attributes.GetNamedItem("Note");
                            if (deviceTagNode != null)
                                taskInfo.TestNote = deviceTagNode.Value;
                            deviceTagNode = groupTaskDefNode.Attributes.GetNamedItem("AutoGenerateReportStatus");
                            // Only the exact text "1" turns report generation on. Any other value,
                            // such as "true", turns it off.
                            if (deviceTagNode != null)
                                taskInfo.GenerateReport = (deviceTagNode.Value == "1") ? true : false;
                            taskDef.MeterVerificationTestInfo = taskInfo;

                            // Customer and email settings for a group are found by the group's
                            // Name.
                            if ((CustomerInfoList != null) && CustomerInfoList.ContainsKey(taskDef.Name))
                                taskDef.MeterVerificationCustomerInfo = CustomerInfoList[taskDef.Name];
                            if ((EmailAccountInfoList != null) && EmailAccountInfoList.ContainsKey(taskDef.Name))
                                taskDef.MeterVerificationEmailAccountInfo = EmailAccountInfoList[taskDef.Name];


                            // Each child node of a group element becomes one device task in that
                            // group's DeviceList.
                            foreach (XmlNode deviceListDefNode in groupTaskDefNode.ChildNodes)
                            {
                                MeterVerificationTaskDefinition mvTaskDef = GetMVTaskDefintion(deviceListDefNode);
                                taskDef.DeviceList.Add(mvTaskDef);
                            }

                            // Group tasks are put in migratedTasks before the standalone devices
                            // read below.
                            migratedTasks.Add(taskDef);
                        }
                    }
                    //convert the device task definistions
                    System.Xml.XmlNode deviceList = schedulerDoc.SelectSingleNode("/ScheduledInformation/Devices");
                    // Devices outside any group become standalone device tasks.
                    if (deviceList != null)
                    {
                        foreach (XmlNode deviceNode in deviceList.ChildNodes)
                        {
                            MeterVerificationTaskDefinition mvTaskDef = GetMVTaskDefintion(deviceNode);
                            migratedTasks.Add(mvTaskDef);
                        }
                    }
                    // Tasks are added only after the whole file has been parsed, so a parse error
                    // adds none. File.Move comes after every AddTask, so any exception before it
                    // leaves the file in place, and it is read again on the next start.
                    foreach (SnapOnTaskDefinition migratedTask in migratedTasks)
                        _SchedulerService.AddTask(migratedTask);
                    //Rename the file
                    File.Move(Global.GetAbsoultePath("ScheduleDeviceTaskInformation.xml"), Global.GetAbsoultePath("ScheduleDeviceTaskInformation_V2.4.xml"));
                }
                
                // The fixed Guid key picks out the customer and email entries that apply globally.
                // The same settings object is sent for each one found, so when both exist the
                // second update carries both.
                GlobalSettingsDefinition globalSettingDefinition = new GlobalSettingsDefinition();
                if ((CustomerInfoList != null) && CustomerInfoList.ContainsKey("C5F4BB51-BCF8-478f-A72A-FD46B1F725F7"))
                {
                    globalSettingDefinition.MeterVerificationCustomerInfo = CustomerInfoList["C5F4BB51-BCF8-478f-A72A-FD46B1F725F7"];
                    _SchedulerService.UpdateGlobalSettings(globalSettingDefinition);
                }

                if ((EmailAccountInfoList != null) && EmailAccountInfoList.ContainsKey("C5F4BB51-BCF8-478f-A72A-FD46B1F725F7"))
                {
                    globalSettingDefinition.MeterVerificationEmailAccountInfo = EmailAccountInfoList["C5F4BB51-BCF8-478f-A72A-FD46B1F725F7"];
                    _SchedulerService.UpdateGlobalSettings(globalSettingDefinition);
                }


            }
            catch (Exception e)
            {
                // Any exception skips every remaining step of the migration, including the global
                // settings.
                Log.Error("Failed to old xml files " + e.Message);
            }
            // The AMS device list is needed only while device tasks are built, so it is released
            // here.
            if ((_AMSDeviceInfoList != null) && (_AMSDeviceInfoList.Count > 0))
            {

                _AMSDeviceInfoList.Clear();
                _AMSDeviceInfoList = null;
            }
        }
        /// <summary>
        /// GetMVTaskDefintion
        /// </summary>
        private MeterVerificationTaskDefinition GetMVTaskDefintion(XmlNode devNode)
        {
            // Builds one device task from a device element's attributes. It reads the same
            // attributes as a group, except that the name comes from AMSTag.
            MeterVerificationTaskDefinition mvTaskDef = new MeterVerificationTaskDefinition();
            mvTaskDef.ID = Guid.NewGuid().ToString();
            XmlNode deviceTagNode = null;
            // The AMSTag value becomes Name, which is the key used below for the AMS device,
            // customer and email lookups.
            deviceTagNode = devNode.Attributes.GetNamedItem("AMSTag");
            if (deviceTagNode != null)
                mvTaskDef.Name = deviceTagNode.Value; 
            
            deviceTagNode = devNode.Attributes.GetNamedItem("DeviceOutput");
            if (deviceTagNode != null)
                mvTaskDef.MVOutputType = Convert.ToInt16(deviceTagNode.Value);

            int day = -1;
            string scheduledTime = "";
            deviceTagNode = devNode.Attributes.GetNamedItem("FrequencyValue");
            if (deviceTagNode != null)
                day = Convert.ToInt16(deviceTagNode.Value);
            deviceTagNode = devNode.Attributes.GetNamedItem("ScheduledTime");
            if (deviceTagNode != null)
                scheduledTime = deviceTagNode.Value;
            if(day!=-1 &&!String.IsNullOrEmpty(scheduledTime))
            mvTaskDef.Trigger = GetTriggerSettings(day, scheduledTime);
            
            MeterVerificationTestInfo taskInfo = new MeterVerificationTestInfo();
            deviceTagNode = devNode.Attributes.GetNamedItem("TestName");
            if (deviceTagNode != null)
                taskInfo.TestName = deviceTagNode.Value;
            deviceTagNode = devNode.Attributes.GetNamedItem("Note");
            if (deviceTagNode != null)
                taskInfo.TestNote = deviceTagNode.Value;
            deviceTagNode = devNode.Attributes.GetNamedItem("AutoGenerateReportStatus");
            if (deviceTagNode != null)
                taskInfo.GenerateReport = (deviceTagNode.Value == "1") ? true : false;
            mvTaskDef.MeterVerificationTestInfo = taskInfo;

            //Lets find the device information from AMS
            AMSDeviceInfo info = _AMSDeviceInfoList.Where(I => I.AMSTag == mvTaskDef.Name).FirstOrDefault();
            // The first AMS device with the same tag is attached. With no match, AMSDeviceInfo
            // stays unset.
            if ((info != null) && (info.AMSTag != null))
                mvTaskDef.AMSDeviceInfo = info;

            if ((CustomerInfoList != null) && CustomerInfoList.ContainsKey(mvTaskDef.Name))
                mvTaskDef.MeterVerificationCustomerInfo = CustomerInfoList[mvTaskDef.Name];
            if ((EmailAccountInfoList != null) && EmailAccountInfoList.ContainsKey(mvTaskDef.Name))
                mvTaskDef.MeterVerificationEmailAccountInfo = EmailAccountInfoList[mvTaskDef.Name];

            return mvTaskDef;
        }
        private Dictionary<string, MeterVerificationCustomerInfo> GetMVCustomerInfoList()
        {
            // Returns null when the file or its root element is missing. Returns whatever was
            // built so far when an error occurs.
            Dictionary<string, MeterVerificationCustomerInfo> CustomerInfoList = null;
            try
            {

                if (!File.Exists(Global.GetAbsoultePath("customerinformation.xml")))
                    return CustomerInfoList;

                System.Xml.XmlDocument customerInfoDoc = new XmlDocument();
                customerInfoDoc.Load(Global.GetAbsoultePath("customerinformation.xml"));
                CustomerInfoList = new Dictionary<string, MeterVerificationCustomerInfo>();
                // When the root element is missing, null is returned and the file is not renamed.
                System.Xml.XmlNode customerInfoRootNode = customerInfoDoc.SelectSingleNode("/CustomerInformation"); ;

                if (customerInfoRootNode == null)
                    return null;
                foreach (XmlNode customerInfo in customerInfoRootNode.ChildNodes)
                {
                    // The key is the last attribute found, checked in the order AMSTag, GroupName,
                    // Guid. An entry with AMSTag "A" and GroupName "B" is stored under "B". An
                    // entry with none of them is stored under the empty string.
                    String tag = "";
                    MeterVerificationCustomerInfo info = new MeterVerificationCustomerInfo();
                    XmlNode customerInfoNode = customerInfo.Attributes.GetNamedItem("AMSTag");
                    if (customerInfoNode != null)
                        tag = customerInfoNode.Value;
                    customerInfoNode = customerInfo.Attributes.GetNamedItem("GroupName");
                    if (customerInfoNode != null)
                        tag = customerInfoNode.Value;

                    customerInfoNode = customerInfo.Attributes.GetNamedItem("Guid");
                    if (customerInfoNode != null)
                        tag = customerInfoNode.Value;

                    // Each field takes the value of its element's first child. An empty element
                    // leaves that field unset.
                    foreach (XmlNode customerInfoContent in customerInfo.ChildNodes)
                    {
                        if (customerInfoContent.Name == "ContactName"  && customerInfoContent.FirstChild != null)
                            info.ContactName = customerInfoContent.FirstChild.Value;
                        if (customerInfoContent.Name == "TelephoneNo" && customerInfoContent.FirstChild != null)
                            info.ContactNumber = customerInfoContent.FirstChild.Value;
                        if (customerInfoContent.Name == "InstrumentOwner" && customerInfoContent.FirstChild != null)
                            info.InstrumentOwner = customerInfoContent.FirstChild.Value;
                        if (customerInfoContent.Name == "CompanyName" && customerInfoContent.FirstChild != null)
                            info.CompanyName = customerInfoContent.FirstChild.Value;
                    }
                    // Assigning through the indexer means a repeated key replaces the earlier
                    // entry, so the last one wins.
                    CustomerInfoList[tag] = info;
                }
                // The file is renamed only after every entry has parsed.
                File.Move(Global.GetAbsoultePath("customerinformation.xml"), Global.GetAbsoultePath("customerinformation_v2.4.xml"));
            }
            catch (Exception e)
            {
            }
            // If Load throws, this is still null. If a later step throws, a partial dictionary is
            // returned and the file is not renamed.
            return CustomerInfoList;
        }
        private Dictionary<string, MeterVerificationEmailAccountInfo> GetEmailInfoList()
        {
            Dictionary<string, MeterVerificationEmailAccountInfo> EmailAccountInfoList = null;
            try
            {

                
                System.Xml.XmlDocument HomeEmailInfoDoc = new XmlDocument();
                if (!File.Exists(Global.GetAbsoultePath("emailinformation.xml")))
                    return EmailAccountInfoList;

                // The dictionary is created before Load, so a load failure returns an empty
                // dictionary, not null. A missing root element still returns null.
                EmailAccountInfoList = new Dictionary<string, MeterVerificationEmailAccountInfo>();

                HomeEmailInfoDoc.Load(Global.GetAbsoultePath("emailinformation.xml"));

                System.Xml.XmlNode mailSettingRootNode = HomeEmailInfoDoc.SelectSingleNode("/MailSettings");
                if (mailSettingRootNode == null)
                    return null;
                foreach (XmlNode mailSettings in mailSettingRootNode.ChildNodes)
                {
                    String tag = "";
                    MeterVerificationEmailAccountInfo AccountInfo = new MeterVerificationEmailAccountInfo();
                    XmlNode accountInfoNode = mailSettings.Attributes.GetNamedItem("AMSTag");
                    if (accountInfoNode != null)
                        tag = accountInfoNode.FirstChild.Value;
                    accountInfoNode = mailSettings.Attributes.GetNamedItem("GroupName");
                    if (accountInfoNode != null)
                        tag = accountInfoNode.FirstChild.Value;

                    accountInfoNode = mailSettings.Attributes.GetNamedItem("Guid");
                    if (accountInfoNode != null)
                        tag = accountInfoNode.FirstChild.Value;
                    foreach (XmlNode mailSettingElement in mailSettings.ChildNodes)
                    {
                        if (mailSettingElement.Name == "Server" && mailSettingElement.FirstChild != null)
                            AccountInfo.SMTPServerName = mailSettingElement.FirstChild.Value;
                        if (mailSettingElement.Name == "Password" && mailSettingElement.FirstChild != null)
                            AccountInfo.Password = mailSettingElement.FirstChild.Value;
                        if (mailSettingElement.Name == "AccountName" && mailSettingElement.FirstChild != null)
                            AccountInfo.AccountName = mailSettingElement.FirstChild.Value;
                        if (mailSettingElement.Name == "Email" && mailSettingElement.FirstChild != null)
                            AccountInfo.EmailAddress = mailSettingElement.FirstChild.Value;
                        if (mailSettingElement.Name == "To" && mailSettingElement.FirstChild != null)
                            AccountInfo.ToList = mailSettingElement.FirstChild.Value;
                        if (mailSettingElement.Name == "Cc" && mailSettingElement.FirstChild != null)
                            AccountInfo.CcList = mailSettingElement.FirstChild.Value;
                        // Port and NotificationType go through Convert.ToInt16. Bad text throws
                        // into the empty catch, which returns the entries read so far and leaves
                        // the file unrenamed.
                        if (mailSettingElement.Name == "Port" && mailSettingElement.FirstChild != null)
                            AccountInfo.PortNumber = Convert.ToInt16(mailSettingElement.FirstChild.Value);
                        if (mailSettingElement.Name == "NotificationType" && mailSettingElement.FirstChild != null)
                            AccountInfo.NotificationType = Convert.ToInt16(mailSettingElement.FirstChild.Value);
                    }
                    // A repeated key replaces the earlier account, so the last one wins.
                    EmailAccountInfoList[tag] = AccountInfo;
                }
                File.Move(Global.GetAbsoultePath("emailinformation.xml"), Global.GetAbsoultePath("emailinformation_v2.4.xml"));
            }
            catch (Exception e)
            {
            }
            return EmailAccountInfoList;
        }

        private TriggerSettings GetTriggerSettings(int frequency, string dateTime)
        {
            // Stays null when frequency matches none of the handled TaskMVFrequency values.
            TriggerSettings triggerSettings = null;
            // dateTime has the form "hour:minute,date", with a weekday mask as a third part for
            // weekly schedules. For example, "14:05," gives today at 14:05:00. A string with no
            // comma has no second part, and reading it throws.
            string[] nextRunTimeInitial = dateTime.Split(',');
            string[] nextRunTime = nextRunTimeInitial[0].Split(':');
            DateTime currentDate = DateTime.Now;
            // An empty date part keeps today's date. Otherwise the text is parsed with
            // Convert.ToDateTime.
            if (!String.IsNullOrEmpty(nextRunTimeInitial[1]))
                currentDate = Convert.ToDateTime(nextRunTimeInitial[1]);

            int hour = Convert.ToInt16(nextRunTime[0]);
            int min = Convert.ToInt16(nextRunTime[1]);
            // Only the date comes from currentDate, and the seconds are always zero. An hour above
            // 23 or a minute above 59 throws.
            DateTime scheduledTime = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, hour, min, 0);

            if ((frequency == (int)TaskMVFrequency.Once_A_Day) || (frequency == (int)TaskMVFrequency.Twice_A_Day))
            {
                TriggerSettingsDaily daySettings = new TriggerSettingsDaily();
                daySettings.TriggerTime = scheduledTime;
                // Once a day maps to Interval 1, and twice a day maps to -1.
                daySettings.Interval = ((frequency == (int)TaskMVFrequency.Once_A_Day) ? 1 : -1);
                daySettings.Enabled = true;
                triggerSettings = daySettings;
            }
            else if (frequency == (int)TaskMVFrequency.Once_Weekly)
            {
                TriggerSettingsWeekly settings = new TriggerSettingsWeekly();
                // The third part is a mask of WeekDay flags. Index 0 is Sunday and index 6 is
                // Saturday, so a mask holding the Monday and Friday flags sets DaysOfWeek[1] and
                // DaysOfWeek[5].
                int dayOfWeek = Convert.ToInt16(nextRunTimeInitial[2]);
                settings.DaysOfWeek[0] = ((dayOfWeek & (int)WeekDay.Sunday) == (int)WeekDay.Sunday) ? true : false;
                settings.DaysOfWeek[1] = ((dayOfWeek & (int)WeekDay.Monday) == (int)WeekDay.Monday) ? true : false;
                settings.DaysOfWeek[2] = ((dayOfWeek & (int)WeekDay.Tuesday) == (int)WeekDay.Tuesday) ? true : false;
                settings.DaysOfWeek[3] = ((dayOfWeek & (int)WeekDay.Wednesday) == (int)WeekDay.Wednesday) ? true : false;
                settings.DaysOfWeek[4] = ((dayOfWeek & (int)WeekDay.Thrusday) == (int)WeekDay.Thrusday) ? true : false;
                settings.DaysOfWeek[5] = ((dayOfWeek & (int)WeekDay.Friday) == (int)WeekDay.Friday) ? true : false;
                settings.DaysOfWeek[6] = ((dayOfWeek & (int)WeekDay.Saturday) == (int)WeekDay.Saturday) ? true : false;
                settings.TriggerTime = scheduledTime;
                settings.Enabled = true;
                triggerSettings = settings;
            }
            else if ((frequency == (int)TaskMVFrequency.Once_Monthly) || (frequency == (int)TaskMVFrequency.Twice_Monthly))
            {
                TriggerSettingsMonthly settings = new TriggerSettingsMonthly();
                if (frequency == (int)TaskMVFrequency.Twice_Monthly)
                {
                    // Twice monthly always uses days 1 and 15, whatever the scheduled date. Once
                    // monthly uses the scheduled day, so a date on the 20th sets DaysOfMonth[20].
                    settings.DaysOfMonth[1] = true;
                    settings.DaysOfMonth[15] = true;
                }
                else
                    settings.DaysOfMonth[scheduledTime.Day] = true;

                settings.TriggerTime = scheduledTime;
                settings.Enabled = true;
                triggerSettings = settings;
            }
            return triggerSettings;
        }
        /// <summary>
        /// Start the SchedulerWPF server
        /// </summary>
        public bool StartSchedulerWPFServer()
        {
            _Log.Debug("StartSchedulerWPFServer funtion entry!");
            try
            {
                // Reads the system.serviceModel section from the service executable's own
                // configuration file.
                ServiceModelSectionGroup serviceGroup = ServiceModelSectionGroup.GetSectionGroup(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None));
                _Log.Debug("StartSchedulerWPFServer funtion entry 2!");
                if (serviceGroup == null)
                {
                    _Log.Error("serviceGroup is null!!!");
                }
                else
                {
                    _Log.Debug("StartSchedulerWPFServer funtion entry 3!");
                    // Only the first service and its first endpoint are used. An empty collection
                    // throws, and the general catch below handles it.
                    ServiceElement see = serviceGroup.Services.Services[0];
                    _Log.Debug("StartSchedulerWPFServer funtion entry 4!");
                    // The base address is the endpoint URI minus its path. The path is then added
                    // back as the relative address of the endpoint.
                    string baseAddress = see.Endpoints[0].Address.AbsoluteUri.Replace(see.Endpoints[0].Address.AbsolutePath, string.Empty);
                    _Log.Debug("StartSchedulerWPFServer funtion entry 5!");
                    _SchedulerService = new SchedulerService();
                    _Log.Debug("StartSchedulerWPFServer funtion entry 6!");
                    _ServiceHost = new ServiceHost(_SchedulerService, new Uri(baseAddress));
                    _Log.Debug("StartSchedulerWPFServer funtion entry 7!");
                    _ServiceHost.Description.Behaviors.Find<ServiceBehaviorAttribute>();
                    _Log.Debug("StartSchedulerWPFServer funtion entry 8!");
                    // The binding is the endpoint's configured one (e.g. netNamedPipeBinding, or
                    // netTcpBinding with its bindingConfiguration). A ReceiveTimeout of MaxValue
                    // keeps idle client sessions from timing out.
                    BindingCollectionElement bindingElement = serviceGroup.Bindings[see.Endpoints[0].Binding];
                    // The binding type comes from the binding section named by the endpoint. If no
                    // configured binding has the endpoint's BindingConfiguration name, the Where
                    // matches nothing and the binding keeps its defaults.
                    Binding binding = (Binding)Activator.CreateInstance(bindingElement.BindingType);
                    bindingElement.ConfiguredBindings.Where(b => b.Name == see.Endpoints[0].BindingConfiguration).ToList().ForEach(b => b.ApplyConfiguration(binding));
                    binding.ReceiveTimeout = TimeSpan.MaxValue;
                    // The endpoint is exposed under the ISchedulerService contract.
                    _ServiceHost.AddServiceEndpoint(typeof(ISchedulerService), binding, see.Endpoints[0].Address.AbsolutePath);
                    _Log.Debug("StartSchedulerWPFServer funtion entry 9!");
                    _Log.Debug("Starting wpf service");
                    // Errors from Open land in the catches below, which only log them.
                    _ServiceHost.Open();
                    _Log.Debug("StartSchedulerWPFServer funtion entry 10!");
                    _Log.Debug("Service started!!!");
                }
            }
            catch (CommunicationObjectFaultedException ex)
            {
                _Log.Error(string.Format("Failed to Launch the service due to CommunicationObjectFaultedException {0}", ex.Message));
            }
            catch (System.TimeoutException ex)
            {
                _Log.Error(string.Format("Failed to Launch the service due to TimeoutException {0}", ex.Message));
            }
            catch (Exception ex)
            {
                _Log.Error("Failed to launch the scheduler service " + ex.Message, ex);
            }
            _Log.Debug("StartSchedulerWPFServer funtion exit!");
            // Returns true on every path. After a failure, _SchedulerService may already be set,
            // so the migration in OnStart can still run against it.
            return true;
        }

        /// <summary>
        /// Stop the service
        /// </summary>
        protected override void OnStop()
        {
            _Log.Debug("OnStop method called!");
            if (_ServiceHost != null)
            {

                // The host's SingletonInstance is the SchedulerService created in
                // StartSchedulerWPFServer, and it is disposed here.
                SchedulerService service = (_ServiceHost.SingletonInstance) as SchedulerService;
                if (service != null)
                {
                    service.Dispose();
                    _Log.Debug("OnStop Service stopped!!!");
                }
            }
            base.OnStop();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The designer container is released only on an explicit Dispose call, not during
            // finalization.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "LantaRo";
        }
        #endregion
        #endregion
    }
}
