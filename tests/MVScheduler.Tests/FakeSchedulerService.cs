/*
 * Keeps scheduler tasks in memory so tests can stand in for the scheduler service. Add, update,
 * remove, list-update and callback registration calls are appended to Calls as text and applied to
 * Tasks, which is keyed by task ID, so a test can check both the order of calls and the resulting
 * task set. Accept decides whether AddTask and UpdateTask store the task and report success.
 * DeviceTypeCodes supplies the answers for ParseAndGetDeviceTypeCode, and every other interface
 * member throws NotImplementedException, so a test path that reaches one of them fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.DortaTro.WPFCore;

namespace MVScheduler.Tests
{
    /// <summary>
    /// Test-local scheduler service: keeps the tasks it is sent and records each call; the
    /// operations the scheduler app does not use here are not implemented.
    /// </summary>
    public class FakeSchedulerService : ISchedulerService
    {
        /// <summary>
        /// Each entry is the operation name, followed by a space and the task ID or the
        /// comma-joined IDs when IDs are passed, for example "AddTask 1" or "AddOrUpdateTaskList
        /// 1,2". RegisterCallback is logged bare.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        /// <summary>
        /// Storing a task under an ID that is already present replaces the earlier definition, so
        /// the last definition sent for an ID is the one kept.
        /// </summary>
        public readonly Dictionary<string, SnapOnTaskDefinition> Tasks = new Dictionary<string, SnapOnTaskDefinition>();
        /// <summary>
        /// When false, AddTask and UpdateTask still log the call but leave Tasks unchanged and
        /// return false.
        /// </summary>
        public bool Accept = true;
        /// <summary>
        /// Maps an AMS ID to the code ParseAndGetDeviceTypeCode returns. An ID that is not in the
        /// map gives 0, and the protocol argument is ignored.
        /// </summary>
        public Dictionary<string, int> DeviceTypeCodes = new Dictionary<string, int>();

        public bool AddTask(SnapOnTaskDefinition mvTask) { Calls.Add("AddTask " + mvTask.ID); if (Accept) Tasks[mvTask.ID] = mvTask; return Accept; }
        public bool UpdateTask(SnapOnTaskDefinition mvTask) { Calls.Add("UpdateTask " + mvTask.ID); if (Accept) Tasks[mvTask.ID] = mvTask; return Accept; }
        /// <summary>
        /// The call is logged even when the ID is absent. The result only says whether a task was
        /// removed, and Accept is not consulted.
        /// </summary>
        public bool RemoveTask(string taskID) { Calls.Add("RemoveTask " + taskID); return Tasks.Remove(taskID); }
        /// <summary>
        /// Unlike AddTask, this stores every task whatever Accept holds and always returns true.
        /// The log line is built from the IDs before any task is stored.
        /// </summary>
        public bool AddOrUpdateTaskList(SnapOnTaskDefinitionList taskDefList)
        {
            Calls.Add("AddOrUpdateTaskList " + string.Join(",", taskDefList.Select(t => t.ID)));
            foreach (SnapOnTaskDefinition task in taskDefList)
                Tasks[task.ID] = task;
            return true;
        }
        /// <summary>
        /// Builds a new list on each call, so adding to the returned list does not change Tasks.
        /// The order follows the dictionary's enumeration, and this call is not recorded in Calls.
        /// </summary>
        public SnapOnTaskDefinitionList GetTasksList()
        {
            SnapOnTaskDefinitionList list = new SnapOnTaskDefinitionList();
            foreach (SnapOnTaskDefinition task in Tasks.Values)
                list.Add(task);
            return list;
        }
        /// <summary>
        /// Records the registration and reports success; nothing about the callback is kept.
        /// </summary>
        public bool RegisterCallback() { Calls.Add("RegisterCallback"); return true; }
        public int ParseAndGetDeviceTypeCode(string AMSId, string protocol) { int code; return DeviceTypeCodes.TryGetValue(AMSId, out code) ? code : 0; }

        public WcfDiagnosticInfo Connect(WcfOperationContext context, string connectionString, out string connectionId) { throw new NotImplementedException(); }
        public WcfDiagnosticInfo Disconnect(string connectionId) { throw new NotImplementedException(); }
        public WcfStatusCode Read(string connectionID, WcfOperationContext context, WcfItemCollection itemsToRead, out WcfItemValueResultCollection values, out WcfDiagnosticInfoCollection diagnosticInfo) { throw new NotImplementedException(); }
        public WcfStatusCode Read(string connectionID, WcfOperationContext context, WcfItemCollection itemsToRead, out WcfItemValueResult[] values, out WcfDiagnosticInfo[] diagnosticInfos) { throw new NotImplementedException(); }
        public WcfStatusCode Read(string connectionID, WcfOperationContext context, WcfItem itemToRead, out WcfItemValueResult resultValue, out WcfDiagnosticInfo diagnosticInfo) { throw new NotImplementedException(); }
        public WcfStatusCode Write(string connectionID, WcfOperationContext context, WcfItemValueCollection itemsToWrite, ref WcfItemResult[] results, ref WcfDiagnosticInfo[] diagnosticInfos) { throw new NotImplementedException(); }
        public WcfStatusCode Write(string connectionID, WcfOperationContext context, WcfItemValue itemToWrite, out WcfItemResult result, out WcfDiagnosticInfo diagnosticInfo) { throw new NotImplementedException(); }
        public AMSDeviceInfoList GetAvailableDeviceList() { throw new NotImplementedException(); }
        public SnapOnTaskDefinition GetTask(string taskID) { throw new NotImplementedException(); }
        public bool UnRegisterCallback() { throw new NotImplementedException(); }
        public bool SendMail(MeterVerificationTaskDefinition mvTask, int resultCode, string message, bool bTestEmail) { throw new NotImplementedException(); }
        public GlobalSettingsDefinition GetGlobalSettingsDefinition() { throw new NotImplementedException(); }
        public void UpdateGlobalSettings(GlobalSettingsDefinition globalSettins) { throw new NotImplementedException(); }
        public void SetSchedulerSate(bool value) { throw new NotImplementedException(); }
        public bool GetSchedulerState() { throw new NotImplementedException(); }
        public void SetAMSUserName(string amsUserName) { throw new NotImplementedException(); }
        public bool TestSaveReportToFolder(string FilePath, out string ExceptionMessage) { throw new NotImplementedException(); }
        public bool TestSaveReportinFTP(string Path, string Host, string port, string UserName, string Password, out string ExceptionMessage) { throw new NotImplementedException(); }
        public string Base64Encode(string plainText) { throw new NotImplementedException(); }
        public string Base64Decode(string base64EncodedData) { throw new NotImplementedException(); }
    }
}
