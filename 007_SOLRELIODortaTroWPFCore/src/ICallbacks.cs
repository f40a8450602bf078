/*
 * WCF duplex contract for a scheduler service. Clients open a session and call Connect, which
 * returns a connection id; the Read, Write and Disconnect operations take that id as their first
 * argument. The remaining operations manage tasks, devices and global settings. ICallbacks is the
 * contract the service uses to push task progress and task list changes back to the client over
 * the same session.
 */
using System.ServiceModel;

namespace SOLRELIO.DortaTro.WPFCore
{
    public interface ICallbacks
    {
        /// <summary>
        /// A one-way call returns as soon as the message is sent, so the service neither waits for
        /// the client nor sees its exceptions; one-way operations must return void.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void MVProgressUpdate(MeterVerificationTaskDefinition mvTaskDef, string message, int progress, int status);
        [OperationContract(IsOneWay = true)]
        void MVCurrentTabRefresh(SnapOnTaskDefinitionList TaskList);
    }
    
    /// <summary>
    /// SessionMode.Required makes the service fail to open on a binding without sessions, and the
    /// duplex callback channel depends on having a session.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ICallbacks))]
    public interface ISchedulerService
    {
        // Connection
        [OperationContract]
        WcfDiagnosticInfo Connect(WcfOperationContext context, string connectionString, out string connectionId);

        [OperationContract]
        WcfDiagnosticInfo Disconnect(string connectionId);

        // IOPCSyncIO
        [OperationContract(Name = "ReadItemCollection")]
        WcfStatusCode Read(string connectionID, WcfOperationContext context, WcfItemCollection itemsToRead, out WcfItemValueResultCollection values, out WcfDiagnosticInfoCollection diagnosticInfo);

        /// <summary>
        /// WCF operation names must be unique within a contract, so each Read and Write overload
        /// gets its own Name; those names, not the C# method names, appear on the wire.
        /// </summary>
        [OperationContract(Name = "ReadItemArray")]
        WcfStatusCode Read(string connectionID, WcfOperationContext context, WcfItemCollection itemsToRead, out WcfItemValueResult[] values, out WcfDiagnosticInfo[] diagnosticInfos);

        [OperationContract(Name = "ReadItem")]
        WcfStatusCode Read(string connectionID, WcfOperationContext context, WcfItem itemToRead, out WcfItemValueResult resultValue, out WcfDiagnosticInfo diagnosticInfo);

        /// <summary>
        /// Results and diagnostics are passed as ref arrays, so the caller sends arrays in and
        /// receives the service's versions back; the single-item overload uses out instead.
        /// </summary>
        [OperationContract(Name = "WriteItemArray")]
        WcfStatusCode Write(string connectionID, WcfOperationContext context, WcfItemValueCollection itemsToWrite, ref WcfItemResult[] results, ref WcfDiagnosticInfo[] diagnosticInfos);      

        [OperationContract(Name = "WriteItem")]
        WcfStatusCode Write(string connectionID, WcfOperationContext context, WcfItemValue itemToWrite, out WcfItemResult result, out WcfDiagnosticInfo diagnosticInfo);

        // Extended
        [OperationContract]
        AMSDeviceInfoList GetAvailableDeviceList();

        /// <summary>
        /// ServiceKnownType adds SnapOnTaskDefinition to the types the serializer accepts for this
        /// operation.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(SnapOnTaskDefinition))]
        SnapOnTaskDefinition GetTask(string taskID);

        /// <summary>
        /// AddTask, RemoveTask and UpdateTask report only a bool, so no error detail reaches the
        /// caller.
        /// </summary>
        [OperationContract]
        bool AddTask(SnapOnTaskDefinition mvTask);

        [OperationContract]
        bool RemoveTask(string taskID);

        [OperationContract]
        bool UpdateTask(SnapOnTaskDefinition mvTask);

        [OperationContract]
        SnapOnTaskDefinitionList GetTasksList();

        [OperationContract]
        bool RegisterCallback();

        [OperationContract]
        bool UnRegisterCallback();

        [OperationContract]
        bool SendMail(MeterVerificationTaskDefinition mvTask, int resultCode, string message, bool bTestEmail);

        [OperationContract]
        GlobalSettingsDefinition GetGlobalSettingsDefinition();

        [OperationContract]
        void UpdateGlobalSettings(GlobalSettingsDefinition globalSettins);

        [OperationContract]
        void SetSchedulerSate(bool value);

        [OperationContract]
        int ParseAndGetDeviceTypeCode(string AMSId, string protocol);

        [OperationContract]
        bool GetSchedulerState();

        [OperationContract]
        void SetAMSUserName(string amsUserName);

        [OperationContract]
        bool AddOrUpdateTaskList(SnapOnTaskDefinitionList taskDefList);

        [OperationContract]
        bool TestSaveReportToFolder(string FilePath, out string ExceptionMessage);

        [OperationContract]
        bool TestSaveReportinFTP(string Path, string Host, string port, string UserName, string Password, out string ExceptionMessage);

        [OperationContract]
        string Base64Encode(string plainText);

        [OperationContract]
        string Base64Decode(string base64EncodedData);

    }
}
