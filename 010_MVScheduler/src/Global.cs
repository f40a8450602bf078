/*
 * Shared static state and helpers for the scheduler client: the AMS device list, the configured
 * task list, a lazily created WCF client, a lazily loaded FDA device configuration and a localized
 * resource provider. Task methods first change the task on the service through the client's
 * channel proxy, then mirror the change into TaskDefinitionList and raise TaskListModified so
 * subscribers can refresh. Lookup helpers resolve variables, units, enumeration labels and
 * formatters from sections of the FDA configuration. The remaining wrappers forward single calls
 * to the service and mostly swallow failures, returning a default value instead. Device support
 * checks are plain switch tables on the device type code and, for online devices, the software
 * revision.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.DortaTro.WPFCore;
using MVSnapOnDB;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Linq.Expressions;
using System.Threading;
using KellermanSoftware.CompareNetObjects;
namespace MVScheduler
{
    public static class Global
    {
        public static IServiceStatusWindow _MainWindow;

        /// <summary>
        /// AMS device List from AMS,name,location nad Serial number
        /// </summary>
        public static AMSDeviceInfoList DeviceInfoList
        {
            get { return _AMSDeviceInfoList; }
            set { _AMSDeviceInfoList = value; }

        }
        private static AMSDeviceInfoList _AMSDeviceInfoList;

        /// <summary>
        /// Device List Configured in Meter Verfication Scheduler
        /// </summary>
        public static SnapOnTaskDefinitionList TaskDefinitionList
        {
            get { return _SnapOnTaskDefinitionList; }
            set { _SnapOnTaskDefinitionList = value; }

        }
        private static SnapOnTaskDefinitionList _SnapOnTaskDefinitionList;


        public static WCFClient _WCFClient;

        //UI Releted Attributes --Start

        static FDADeviceConfiguration _FDADeviceConfiguration = null;
        static SOLRELIO.Localization.IResourceProvider _ResourceProvider = null;
        /// <summary>
        /// Creates the client on first access and returns the same instance afterwards; assigning
        /// through the setter replaces the instance used by every later service call.
        /// </summary>
        public static WCFClient WCFConnection
        {
            get
            {
                if (_WCFClient == null)
                {
                    _WCFClient = new WCFClient();

                }
                return _WCFClient;
            }
            set
            {
                _WCFClient = value;
            }
        }
        /// <summary>
        /// Loads the generic FDA configuration file from the application's AppData folder on first
        /// read; a null assigned through the setter causes the file to be loaded again on the next
        /// read.
        /// </summary>
        public static FDADeviceConfiguration FDADeviceConfiguration
        {
            get
            {
                //load FDA Device Configuration
                if (_FDADeviceConfiguration == null)
                {
                    _FDADeviceConfiguration = new FDADeviceConfiguration();

                    _FDADeviceConfiguration.Load(SOLRELIO.DortaTro.SnapOnApplication.GetAbsoultePath(@"\AppData\Devices\Generic\FDA\FDA_Generic.xml"));
                }
                return _FDADeviceConfiguration;

            }
            set { _FDADeviceConfiguration = value; }
        }

        /// <summary>
        /// Built on first read: the package root is the executing assembly's folder, taken from its
        /// CodeBase URI (LocalPath turns the file URI into a file system path), and the language
        /// file is read from that package.
        /// </summary>
        public static SOLRELIO.Localization.IResourceProvider ResourceProvider
        {
            get
            {
                if (_ResourceProvider == null)
                {
                    string path = System.IO.Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
                    SOLRELIO.Core.DPIPackage package = new SOLRELIO.Core.DPIPackage(path);
                    _ResourceProvider = new SOLRELIO.Localization.ResourceProvider() { Package = package };
                    int languageId = 1033;
                    string fileName = package.GetFileAbsoultePath(string.Format(@"AppData\Languages\{0}\Application.lang", 1033));
                    // The provider is already stored in the field, so if loading fails the method
                    // returns it unloaded, skips the button captions, and later reads do not try
                    // to load again.
                    bool flag = _ResourceProvider.Load(fileName);
                    if (!flag)
                    {
                        SOLRELIO.Log.WriteErrorMessage(string.Format("Scheduler Service::LoadResourceFile: Failed to load the resource file for the language ID {0}", languageId));
                        return _ResourceProvider;
                    }
                    #region Foundation_Provider_ResourceProvider
                    // Replaces the shared message box button captions with localized strings,
                    // which happens only after the language file has loaded.
                    SOLRELIO.Windows.DPIMessageBoxButton.btn_Apply = _ResourceProvider.GetString("res_Apply");
                    SOLRELIO.Windows.DPIMessageBoxButton.btn_Cancel = _ResourceProvider.GetString("res_Cancel");
                    SOLRELIO.Windows.DPIMessageBoxButton.btn_Discard = _ResourceProvider.GetString("res_Discard");
                    SOLRELIO.Windows.DPIMessageBoxButton.btn_No = _ResourceProvider.GetString("res_No");
                    SOLRELIO.Windows.DPIMessageBoxButton.btn_OK = _ResourceProvider.GetString("res_Ok");
                    SOLRELIO.Windows.DPIMessageBoxButton.btn_Yes = _ResourceProvider.GetString("res_Yes");
                    #endregion Foundation_Provider_ResourceProvider

                }
                return _ResourceProvider;
            }
            set
            {
                _ResourceProvider = value;
            }
        }
        //UI Releted Attributes --End

        private static TaskListModifiedEventHandler _TaskListModified = null;

        /// <summary>
        /// Custom accessors keep the handlers in the private delegate field so this class can
        /// invoke it directly; every raise checks the field for null first because no handler may
        /// be attached.
        /// </summary>
        public static event TaskListModifiedEventHandler TaskListModified
        {
            add
            {
                _TaskListModified += value;
            }

            remove
            {
                _TaskListModified -= value;
            }
        }
        /// <summary>
        /// Created once when the class is initialized and shared by every caller.
        /// </summary>
        public static MeterVerificationContext MeterVerificationContext = new MeterVerificationContext();

        /// <summary>
        /// Removes the task on the service first and then from the local list, raising
        /// TaskListModified only when both steps succeed; any exception is swallowed, so a failed
        /// service call leaves the local list unchanged and raises no event.
        /// </summary>
        public static void RemoveTask(SnapOnTaskDefinition taskDef)
        {
            try
            {
                WCFConnection._ChannelProxy.RemoveTask(taskDef.ID);
                TaskDefinitionList.Remove(taskDef);
                if (_TaskListModified != null)
                {
                    _TaskListModified();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Matches by ID: an unknown ID is added through AddTask, a known one is replaced through
        /// UpdateTask, and the local list changes only when the service returns true. Failures are
        /// logged and rethrown so the caller learns the save did not happen.
        /// </summary>
        public static void UpdateOrCreateTask(SnapOnTaskDefinition taskDef)
        {
            bool modifiedFlag = false;
            try
            {
                SnapOnTaskDefinition oldtaskDef = TaskDefinitionList.
                       FirstOrDefault(i => (i.ID == taskDef.ID));
                if (oldtaskDef == null)
                {
                    if (WCFConnection._ChannelProxy.AddTask(taskDef))
                    {
                        TaskDefinitionList.Add(taskDef);
                        modifiedFlag = true;
                    }
                }
                else
                {
                    if (WCFConnection._ChannelProxy.UpdateTask(taskDef))
                    {
                        // Replacement removes the old instance and adds the new one rather than
                        // editing the old one in place.
                        TaskDefinitionList.Remove(oldtaskDef);
                        TaskDefinitionList.Add(taskDef);
                        modifiedFlag = true;
                    }
                }
                // A false answer from the service leaves the flag unset, so no event is raised for
                // a change that did not happen.
                if (modifiedFlag)
                {
                    if (_TaskListModified != null)
                    {
                        _TaskListModified();
                    }
                }
            }
            catch (Exception e)
            {
                SOLRELIO.Log.Error("UpdateOrCreateTask: Failed to save the task " + e);
                throw;
            }
        }

        /// <summary>
        /// Syncs the local list with a full incoming list in two phases. The first phase deletes
        /// meter verification tasks and groups whose IDs are absent from the input, and trims
        /// devices that have left a group. The second phase adds new entries and replaces changed
        /// ones. The final list is then sent to the service in one call.
        /// </summary>
        public static bool UpdateOrCreateTaskList(List<SnapOnTaskDefinition> taskDefList)
        {
            //Get the Server List first
            //Compare this recent Collection with Actual List
            //If found differerence call Task Add/Remove
            var serverConfiguredList = TaskDefinitionList.ToList();
            // Iterates a snapshot copy because entries are removed from TaskDefinitionList inside
            // the loop, and removing from the list being enumerated would throw. Items of any
            // other task type are left as they are.
            foreach (SnapOnTaskDefinition serverItem in serverConfiguredList)
            {
                if (serverItem is MeterVerificationTaskDefinition)
                {
                    var selectedNewTask = taskDefList.Where(i => i.ID == serverItem.ID).FirstOrDefault();
                    if (selectedNewTask == null)
                    {
                        //Remove from Local UI List
                        TaskDefinitionList.Remove(serverItem);
                        //Remove from Server List
                        WCFConnection._ChannelProxy.RemoveTask(serverItem.ID);
                    }
                }
                else if (serverItem is MeterVerificationGroupTaskDefinition)
                {
                    var selectedGroupTask = taskDefList.Where(i => i.ID == serverItem.ID).FirstOrDefault();
                    if (selectedGroupTask == null)
                    {
                        //Remove from Local UI List
                        TaskDefinitionList.Remove(serverItem);
                        //Remove from Server List
                        WCFConnection._ChannelProxy.RemoveTask(serverItem.ID);
                    }
                    else
                    {
                        // For a group present on both sides, each device in the existing group is
                        // looked up by ID in the incoming group. For example, if the existing
                        // group holds devices A, B and C and the incoming one holds A and C, B is
                        // removed on the service and from the existing group's DeviceList.
                        MeterVerificationGroupTaskDefinition mvGrpTasksDefintion = serverItem as MeterVerificationGroupTaskDefinition;
                        MeterVerificationGroupTaskDefinition selectedGroupTaskDef = taskDefList.Where(i => i.ID == mvGrpTasksDefintion.ID).FirstOrDefault() as MeterVerificationGroupTaskDefinition;
                        List<MeterVerificationTaskDefinition> devicesToDelete = new List<MeterVerificationTaskDefinition>();
                        foreach (MeterVerificationTaskDefinition mvTaskDef in mvGrpTasksDefintion.DeviceList)
                        {

                            var device = selectedGroupTaskDef.DeviceList.Where(i => i.ID == mvTaskDef.ID).FirstOrDefault();

                            if (device == null)
                            {
                                devicesToDelete.Add(mvTaskDef);
                                //Remove from Server List
                                WCFConnection._ChannelProxy.RemoveTask(mvTaskDef.ID);
                            }

                        }
                        // Devices are removed only after the scan, because removing from
                        // DeviceList while the foreach above enumerates it would throw.
                        foreach (MeterVerificationTaskDefinition mvTaskDef in devicesToDelete)
                        {
                            mvGrpTasksDefintion.DeviceList.Remove(mvTaskDef);
                        }
                    }

                }
            }


            // Unlike UpdateOrCreateTask, this loop only changes the local list; the service
            // receives everything through the single AddOrUpdateTaskList call after the loop.
            foreach (SnapOnTaskDefinition taskDef in taskDefList)
            {
                try
                {
                    SnapOnTaskDefinition oldtaskDef = TaskDefinitionList.
                       FirstOrDefault(i => (i.ID == taskDef.ID));


                    if (oldtaskDef == null)
                    {
                        TaskDefinitionList.Add(taskDef);

                    }

                    else
                    {
                        // Compares old and new definitions member by member, ignoring
                        // AMSDeviceInfo, so a difference only in that member does not count as a
                        // change and the existing instance is kept.
                        var networkCompare = new CompareLogic();
                        networkCompare.Config.MembersToIgnore = new List<string> { "AMSDeviceInfo" };
                        var res = networkCompare.Compare(oldtaskDef, taskDef);
                        if (!res.AreEqual)
                        {
                            TaskDefinitionList.Remove(oldtaskDef);
                            TaskDefinitionList.Add(taskDef);

                        }


                    }
                }

                catch (Exception)
                {
                    //Implemetated as no need to throw exception to caller who is looping through List----to be in sync with other method(UpdateOrCreateTask)
                }
            }

            // Sends the whole merged list, then waits two seconds before notifying subscribers.
            // Exceptions from this call or from the removal phase reach the caller, and the method
            // returns true whenever it completes.
            WCFConnection._ChannelProxy.AddOrUpdateTaskList(TaskDefinitionList);
            Thread.Sleep(2000);
            if (_TaskListModified != null)
            {
                _TaskListModified();
            }
            return true;

        }
        /// <summary>
        /// Every lookup goes through the ResourceProvider getter, so the first call triggers
        /// loading the language file.
        /// </summary>
        public static string GetString(string stringID)
        {
            return ResourceProvider.GetString(stringID);
        }
        /// <summary>
        /// reads enum description from the resource file
        /// </summary>
        /// <param name="enumname"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public static string GetEnumStringForCode(string enumname, string code)
        {
            // Returns an empty string when the enumeration is not defined, "Unknown" when it
            // exists but no item matches the code, and otherwise the item's label localized
            // through GetString.
            string desc = "";
            if (FDADeviceConfiguration == null)
                return desc;
            // read enumeration
            EnumerationDefinition enumDef = FDADeviceConfiguration.GetEnumeration(enumname);
            if (enumDef != null)
            {
                EnumItemDefinition item = enumDef.GetItemMatchingValue(code);
                if (item != null)
                {

                    desc = GetString(item.Label);
                }
                else
                {
                    desc = "Unknown";
                }
            }
            return desc;
        }
        /// <summary>
        /// Gets Unit Definition for the Given Variable name
        /// </summary>
        /// <param name="name">Variable Name</param>
        /// <returns></returns>
        public static  VariableDefinition GetUnitDefinitionForItem(string name)
        {
            // Two lookups: the variable's "Unit" property holds the name of another variable, and
            // that second variable's definition is returned. For example, if variable X has Unit
            // set to Y, the definition of Y is returned. Null results if either lookup fails or
            // the property is not a PropertyDefinition.
            VariableDefinition itemDef = GetVariableDefinition(name);
            if (itemDef != null && itemDef.ContainsElement("Unit"))
            {
                PropertyDefinition unit = itemDef.GetElement("Unit") as PropertyDefinition;
                if (unit != null)
                    return GetVariableDefinition(unit.Value);
            }
            return null;
        }

        public static VariableDefinition GetVariableDefinition(string name)
        {
            try
            {
                // A null or empty name fails the guard; like any other failure here, the exception
                // is logged and null is returned. Null is also returned when the element is not a
                // VariableDefinition.
                SOLRELIO.Util.Guard.StringNotNullOrEmpty(name, "name");
                Section section = FDADeviceConfiguration.GetSection("variableSection");
                IConfigurationElement varDef = section.GetElement(name);
                return varDef as VariableDefinition;
            }
            catch (Exception e)
            {
                SOLRELIO.Log.Error("Terminal Image Could not found" + e);
            }
            return null;
        }
        public static SOLRELIO.Localization.IValueFormatter GetFormatter(string name)
        {
            try
            {
                SOLRELIO.Util.Guard.StringNotNullOrEmpty(name, "name");
                // Reads the formatter's type name from the configuration, loads that type and
                // creates it through its parameterless constructor. Initialize runs only when the
                // instance implements IValueFormatter. A missing definition ends in the catch
                // block, and a type that cannot be loaded returns null.
                Section section = FDADeviceConfiguration.GetSection("formatterSection");
                FormatterDefinition varDef = section.GetElement(name) as FormatterDefinition;
                Type varType = SOLRELIO.Util.TypeLoader.LoadType(varDef.Type);
                if (varType != null)
                {
                    SOLRELIO.Localization.IValueFormatter formatter = Activator.CreateInstance(varType) as SOLRELIO.Localization.IValueFormatter;
                    if (formatter != null)
                    {
                        formatter.Initialize();
                    }
                    return formatter;
                }
            }
            catch (Exception e)
            {
                SOLRELIO.Log.Error("Terminal Image Could not found" + e);
            }
            return null;
        }
        /// <summary>
        /// The variable's "Enum" property names an enumeration in enumerationSection. Its items are
        /// scanned in order, each Value is converted to an integer, and the first item equal to
        /// unitCode supplies the result. For example, unitCode 2 matches an item whose Value is
        /// "2".
        /// </summary>
        public static string GetUnitText(VariableDefinition unitDataItem, int unitCode)
        {
            SOLRELIO.Util.Guard.ArgumentNotNull(unitCode, "unitCode");
            string str = "";
            if (unitDataItem == null)
                return str;

            PropertyDefinition unitEnum = unitDataItem.GetElement("Enum") as PropertyDefinition;
            if (unitEnum != null)
            {
                Section section = FDADeviceConfiguration.GetSection("enumerationSection");
                EnumerationDefinition enumDef = section.GetElement(unitEnum.Value) as EnumerationDefinition;
                if (enumDef != null)
                {
                    foreach (EnumItemDefinition item in enumDef.Children)
                    {
                        if (Convert.ToInt32(item.Value) == unitCode)
                        {
                            // The raw label is returned without localization, unlike
                            // GetEnumStringForCode, and an empty string results when no item
                            // matches.
                            str = item.Label;
                            break;
                        }
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// Maps the three OutputState values to fixed English text that is not localized; any other
        /// value yields an empty string.
        /// </summary>
        public static string GetOutputType(int OutputType)
        {      //Output state  
            string strOutputType = "";
            if (OutputType == (int)OutputState.ContinueMeasurement)
                strOutputType = "Continue Measure";
            else if (OutputType == (int)OutputState.HoldLastMeasurement)
                strOutputType = "Outputs Held at Last Measured Value";
            else if (OutputType == (int)OutputState.HoldFault)
                strOutputType = "Outputs Held at Fault";
            return strOutputType;
        }
        public static bool SendMail(MeterVerificationTaskDefinition mvTaskDef, int code, bool testMsg)
        {
            // Passes an empty string as the third argument and always returns true once the call
            // returns; exceptions from the service reach the caller.
            WCFConnection._ChannelProxy.SendMail(mvTaskDef, code, "", testMsg);

            return true;
        }

        /// <summary>
        /// A failed call and a null reply from the service both yield null, so callers cannot tell
        /// the two apart.
        /// </summary>
        public static GlobalSettingsDefinition GetGlobalSettings()
        {
            GlobalSettingsDefinition gsSettings = null;
            try
            {
                gsSettings = WCFConnection._ChannelProxy.GetGlobalSettingsDefinition();

            }
            catch (Exception)
            {
                return null;
            }
            return gsSettings;

        }
        public static void UpdateGlobalSettings(GlobalSettingsDefinition globalSettins)
        {
            // Unlike the surrounding wrappers, this call does not catch exceptions, so a service
            // failure reaches the caller.
            WCFConnection._ChannelProxy.UpdateGlobalSettings(globalSettins);
        }
        /// <summary>
        /// Failures are swallowed, so the caller is not told when the service did not receive the
        /// state.
        /// </summary>
        public static void NotifySchedulerStateToService(bool value)
        {
            try
            {
                WCFConnection._ChannelProxy.SetSchedulerSate(value);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns 0 when the service call fails, so callers cannot tell that from a reply of 0.
        /// </summary>
        public static int  ParseAndGetDeviceTypeCode(string AMSId, string protocol)
        {
            int deviceType=0;
            try
            {
               deviceType = WCFConnection._ChannelProxy.ParseAndGetDeviceTypeCode(AMSId, protocol);
            }
            catch (Exception)
            {
               
            }
            return deviceType;
        }
        /// <summary>
        /// Returns false when the service call fails, which reads the same as a stopped scheduler.
        /// </summary>
        public static  bool GetSchedulerState()
        {
            bool state=false;
            try
            {
                state = WCFConnection._ChannelProxy.GetSchedulerState();
            }
            catch (Exception)
            {
            }
            return state;
        }
        /// <summary>
        /// Forwards the value unchanged and swallows any failure.
        /// </summary>
        public static void SetAMSUserName(string amsData)
        {
            try
            {
                WCFConnection._ChannelProxy.SetAMSUserName(amsData);
            }
            catch (Exception)
            {
                
            }
              
        }
        /// <summary>
        /// The revision is multiplied by 10 before the thresholds are applied, so each threshold is
        /// ten times a whole revision number. For the first group, revision 5 gives 50 and fails
        /// the 53 check, while revision 6 gives 60 and passes. For code 52, revision 4 gives 40 and
        /// passes the 38 check. Codes with no revision check are online at any revision, and
        /// unlisted codes are never online.
        /// </summary>
        public static bool IsOnlineDevice(int deviceTypeCode,int softwareRevision)
        {
            bool isValid = false;
            try
            {
                softwareRevision = softwareRevision*10;
                switch(deviceTypeCode)
                {
                    case 36:
                    case 37:
                    case 38:
                    case 39:
                    case 41:
                    case 42:
                    case 361:
                        if (softwareRevision >= 53)
                            isValid = true;
                        break;

                    case 52:
                        if (softwareRevision >= 38)
                            isValid = true;
                        break;

                    case 65:
                        if (softwareRevision >= 80)
                            isValid = true;
                        break;

                    case 7972:
                    case 7973:
                    case 7974:
                    case 7975:
                    case 7977:
                    case 7978:
                    case 8006:
                        isValid = true;
                        break;

                    case 8192:
                        if (softwareRevision >= 57)
                            isValid = true;
                        break;
                }               
            }
            catch (Exception)
            {
            }
            return isValid;
        }
        /// <summary>
        /// Accepts exactly the type codes that IsOnlineDevice lists, with no revision check, so a
        /// supported device may still fail IsOnlineDevice.
        /// </summary>
        public static bool IsDeviceSupported(int deviceTypeCode)
        {
            bool isSupported = false;
            try
            {
                switch (deviceTypeCode)
                {
                    case 36:
                    case 37:
                    case 38:
                    case 39:
                    case 41:
                    case 42:
                    case 52:
                    case 65:
                    case 361:
                    case 7972:
                    case 7973:
                    case 7974:
                    case 7975:
                    case 7977:
                    case 7978:
                    case 8006:
                    case 8192:

                        isSupported = true;
                        break;

                }
            }
            catch (Exception)
            {
            }
            return isSupported;
        }
        /// <summary>
        /// Encoding is done by the service; a null or empty input and a failed call both return an
        /// empty string without contacting the service in the first case.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            if (!String.IsNullOrEmpty(plainText))
            {
                try
                {
                    return WCFConnection._ChannelProxy.Base64Encode(plainText);
                }
                catch (Exception)
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Mirrors Base64Encode: the service does the decoding, and a null or empty input or any
        /// failure returns an empty string.
        /// </summary>
        public static string Base64Decode(string base64EncodedData)
        {
            if (!String.IsNullOrEmpty(base64EncodedData))
            {
                try
                {
                    return WCFConnection._ChannelProxy.Base64Decode(base64EncodedData);
                }
                catch (Exception)
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }
    }
}
