/*
 * Starts the application. On startup it sets up file logging, turns on automatic reconnect,
 * connects the WCF client, hands the UI dispatcher to AMSComLaunch and then runs AMSComServer, in
 * that order. Log writes by size-rotated files through an asynchronous wrapper. The nested enums
 * list short return codes that start at 5000.
 */
using System.Configuration;
using System.Diagnostics;
using System.Windows;
using System.Runtime.Remoting;
using System.Security.Permissions;
using System.ServiceModel;
using NLog.Targets;
using Emerson.AMS.Public.AmsAtTlb.Interop;
using NLog.Targets.Wrappers;
using NLog.Config;
using NLog;


namespace MVScheduler
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    
    public partial class App : Application
    {

        /// <summary>
        /// Initialise NLog.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Log();
            Global.WCFConnection.AutoReconnect = true;
            Global.WCFConnection.Connect();
            //Make sure the AMSCOM launching window is instantiated in the main UI thread
            AMSComLaunch.dispatcher = this.Dispatcher;
            AMSComServer.Instance.Run();
        }

        private void Log()
        {
            var config = new LoggingConfiguration();

            var target = new FileTarget();
            config.AddTarget("file", target);


            // The specialfolder layout renderer puts the log under the current user's local
            // application data folder.
            target.FileName = @"${specialfolder:folder=LocalApplicationData}/GALRAVIO SnapOn/Logs/MVScheduler1.log";
            target.ArchiveFileName = @"${specialfolder:folder=LocalApplicationData}/GALRAVIO SnapOn/Logs/MVScheduler1.{#####}.log";
            // ArchiveAboveSize is in bytes. Once the file passes 256000 bytes it is moved to an
            // archive. With rolling numbering the newest archive is MVScheduler1.00000.log, and
            // only 20 are kept, so the oldest is dropped.
            target.ArchiveAboveSize = 256000;
            target.MaxArchiveFiles = 20;
            target.ArchiveNumbering = ArchiveNumberingMode.Rolling;
            target.ConcurrentWrites = true;

            target.Layout = "${longdate} ${level} ${message}";


            // The wrapper queues messages and writes them on a background thread, so a log call
            // does not wait for the disk.
            var asyncTarget = new AsyncTargetWrapper(target);
            config.AddTarget("file", asyncTarget);

            // "*" matches every logger name, so Debug and all higher levels go to the asynchronous
            // file target.
            var rule1 = new LoggingRule("*", LogLevel.Debug, asyncTarget);
            config.LoggingRules.Add(rule1);


            LogManager.Configuration = config;


        }
        /// <summary>
        /// Return codes of the event-write broker, where 5000 means success.
        /// </summary>
        public enum AmsAtTlb_0133_0001 : short
        {

            S_EWBP_METHOD_EXECUTION_SUCCESS = 5000,
            E_EWBP_AMS_SERVER_ACCESS_FAILURE = 5001,
            E_EWBP_SENDING_EVENT_TO_AMS_SERVER_FAILURE = 5002,
            E_EWBP_AMS_FILE_SERVER_NOT_FOUND = 5003,
            E_EWBP_UNSUPPORTED_EVENT_CATEGORY = 5004,
            E_EWBP_UNSUPPORTED_EVENT_GROUP = 5005,
            E_EWBP_REQUIRED_EVENT_DETAILED_DATA_NOT_ENTERED = 5006,
            E_EWBP_DLL_INITIALIZATION__FAILURE = 5007,
            E_EWBP_AMS_DCI_OPERATION_FAILURE = 5008,
            E_EWBP_WRONG_EVENT_DETAILED_DATA = 5009,
            E_EWBP_UNSUPPORTED_EVENT_CATEGORY_TYPE = 5010,
            E_EWBP_DEVICE_NOT_FOUND = 5011,
            E_EWBP_DATABASE_ACCESS_FAILURE = 5012,
            E_EWBP_INVALID_DATA_ENTERED = 5013,
            E_EWBP_SCHEMA_VALIDATION_FAILURE = 5014,
            E_EWBP_INVALID_ALERT_ID = 5015,
            E_EWBP_INVALID_ALERT_TYPE = 5016
        }
        private enum AmsAtTlb_0133_0002 : short
        {

            S_EWI_METHOD_EXECUTION_SUCCESS = 5000,
            E_EWI_METHOD_NOT_IMPLEMENTED = 5001
        }
    }
}
