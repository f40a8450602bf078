namespace MeterVerification 
{
    using System;
    using System.Windows;
    using System.Windows.Navigation;
    using MVSnapOnDB;
    using NLog;
    using NLog.Config;
    using NLog.Targets;
    using System.Reflection;
    using Unity;
    using SOLRELIO;
    using SOLRELIO.DortaTro;

    /// <summary>
    /// WPF Application class
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Logger for App.xaml.cs source file
        /// </summary>
        private static readonly Logger _Log = LogManager.GetLogger("App"); 
		
        /// <summary>
        /// Instance of EF DB context
        /// </summary>
        public static MeterVerificationContext MeterVerificationContext = new MeterVerificationContext();
       
        //Stores the bootstrapper instance.
        private Bootstrapper _BootStrapper;
		
        /// <summary>
        /// Whether to exit the application
        /// </summary>
        public static bool Exit = false;

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Application.Startup"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.StartupEventArgs"/> that contains the event data.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Logging is configured first so that the startup steps that follow can be logged.
            Log();
            // When another instance already owns the name, this one only shows a message and
            // returns without running the bootstrapper. The existing instance is brought forward
            // through SingleInstanceCallback.
            if (!ApplicationInstanceManager.CreateSingleInstance(Assembly.GetExecutingAssembly().GetName().Name,
                                                           SingleInstanceCallback))
            {
                SOLRELIO.Windows.DPIMessageBox.Show("An instance of the Meter Verification SNAP-ON is already running.",
                   "Meter Verification v3.0");
                return; // allow only one instance!
            }
            // The COM server must be running before AMSComLaunch.AMSdata is read in the next step.
            AMSComServer.Instance.Run();

            try
            {
                this._BootStrapper = new Bootstrapper()
                                     {
                                         //Setting the Identity property to an object retrieved from the AMSdata XML string.
                                         Identity = this.GetDevice(AMSComLaunch.AMSdata)
                                     };


                //Uses the dispatcher to invoke execution of a delegate so that the current thread that was launched the startup can exit.
                Application.Current.Dispatcher.BeginInvoke(
                        new Action(() => { this._BootStrapper.Run(true); })
                        );

            }

            catch (Exception ex)
            {
                _Log.Error("Startup failed: " + ex);
                this.Shutdown();
            }
        }

        /// <summary>
        /// Callback for single instance check
        /// : If the application is already running, then 
        ///   handle the multiple instance call.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="InstanceCallbackEventArgs"/> instance containing the event data.</param>
        private void SingleInstanceCallback(object sender, InstanceCallbackEventArgs args)
        {
            if (args == null || Dispatcher == null)
                return;

            //If there is another instance of SNAP-ON, then we would activate the existing instance
            var action = new Action<bool>((x) =>
            {
                // A second launch can arrive before the bootstrapper has been created. In that
                // case nothing is activated.
                if (_BootStrapper != null && _BootStrapper.Container != null)
                {
                    try
                    {
                        var controller = _BootStrapper.Container.Resolve<MainWindow>("MeterVerificationWindow");
                        if (controller != null)
                        {
                            // this code bring the existing process of snapon to foreground                         
                            controller.Activate();                           
                        }
                    }
                    catch (Exception ex)
                    {
                        _Log.Error("Exception Captured", ex);
                    }
                }
            });
            // Invoke marshals the activation onto the UI thread, because the callback may arrive
            // on another thread.
            this.Dispatcher.Invoke(action, true);
        }
        
        /// <summary>
        /// Get the identity from the string
        /// </summary>
        /// <param name="amsData">Represents the XML encoded string that AMS passes to the Snap-onInvoke method.</param>
        private AMSDeviceIdentity GetDevice(string amsData)
        {
            AMSDeviceIdentity device = new AMSDeviceIdentity();

            device.DeviceType = GetDataFromXml(amsData, "PROTOCOL");
            device.AMSTag = GetDataFromXml(amsData, "AMSTAG");
            device.PlantServer = GetDataFromXml(amsData, "PLANTSERVERNAME");
            device.AMSUserName = GetDataFromXml(amsData, "AMSUSERNAME");

            // The comparisons are case-sensitive against "HART" and "FF". DeviceType is
            // lower-cased only for these two, and other values are left as they are.
            if (device.DeviceType == "HART")
            {
                // A missing element gives null, which Convert turns into 0. Malformed text throws,
                // and OnStartup then logs the exception and shuts down.
                device.DeviceTypeCode = Convert.ToInt16(GetDataFromXml(amsData, "HART_DEVICE_TYPE"));
                device.SoftwareRevision = Convert.ToInt16(GetDataFromXml(amsData, "HART_DEVICE_REVISION"));
                // The moniker suffix differs by protocol, and AMSChannelMaster receives the
                // combined path.
                device.AMSDeviceID = GetDataFromXml(amsData, "OPCMONIKER") + @"/Param/";
                device.DeviceType = device.DeviceType.ToLower();
            }
            if (device.DeviceType == "FF")
            {
                device.DeviceTypeCode = Convert.ToInt16(GetDataFromXml(amsData, "DEVICE_TYPE_ID"));
                device.SoftwareRevision = Convert.ToInt16(GetDataFromXml(amsData, "DEVICE_REVISION"));
                device.AMSDeviceID = GetDataFromXml(amsData, "OPCMONIKER") + @"/BLOCK/";
                device.DeviceType = device.DeviceType.ToLower();
            }
            // The vendor code is fixed for every launch and does not come from the XML.
            device.VendorCode = 31;
            return device;
        }

        /// <summary>
        /// Get the data from XML Tag.
        /// </summary>
        /// <param name="amsData">The ams data.</param>
        /// <param name="element">The element.</param>
        /// <returns>Returns the device details from XML string</returns>
        private string GetDataFromXml(string amsData, string element)
        {
            string value = null;
            const string startTag = "<";
            const string endTag = ">";
            const string closer = "/";

            string start = startTag + element + endTag;
            string end = startTag + closer + element + endTag;

            // This is plain text matching. It handles only tags with no attributes, and only the
            // first occurrence. For example, "<A>x</A>" with element "A" gives "x".
            int start_index = amsData.IndexOf(start);
            int end_index = amsData.IndexOf(end);
            // A missing tag, or a close tag that comes before the open tag, returns null rather
            // than throwing.
            if (start_index >= 0 && end_index >= 0 && end_index > start_index)
            {
                start_index = start_index + start.Length;
                value = amsData.Substring(start_index, end_index - start_index);
            }

            return value;
        }

        /// <summary>
        /// Loggers this instance.
        /// </summary>
        private void Log()
        {
            #region settings for logger
            LoggingConfiguration config = new LoggingConfiguration();
            FileTarget fileTarget = new FileTarget();

            config.AddTarget("file", fileTarget);

            fileTarget.FileName = "${specialfolder:folder=LocalApplicationData}/GALRAVIO SnapOn/Logs/MeterVerification1.log";
            fileTarget.ArchiveFileName = "${specialfolder:folder=LocalApplicationData}/GALRAVIO SnapOn/Logs/MeterVerification1.{#####}.log";
            // A file rolls to a numbered archive once it passes about 250 KB. Keeping 20 archives
            // bounds the logs to about 5 MB.
            fileTarget.ArchiveAboveSize = 256000;
            fileTarget.MaxArchiveFiles = 20;
            fileTarget.ArchiveNumbering = ArchiveNumberingMode.Rolling;
            fileTarget.ConcurrentWrites = true;
            fileTarget.Layout = "${longdate} ${level} ${message}";

            // The async wrapper is registered under the same name "file", and only the wrapper is
            // referenced by the rule, so writes go through it.
            NLog.Targets.Wrappers.AsyncTargetWrapper wrapper = new NLog.Targets.Wrappers.AsyncTargetWrapper(fileTarget);
            config.AddTarget("file", wrapper);

            // Every logger at Debug level and above is written to the file.
            LoggingRule rule = new LoggingRule("*", LogLevel.Debug, wrapper);
            config.LoggingRules.Add(rule);

            LogManager.Configuration = config;
            #endregion
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }

        /// <summary>
        /// Raises the <see cref="Application.LoadCompleted"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Navigation.NavigationEventArgs"/> instance containing the event data.</param>
        protected override void OnLoadCompleted(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnLoadCompleted(e);
        }

        /// <summary>
        /// Raises the <see cref="Application.Activated"/> event.  
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
        }

        /// <summary>
        /// Raises the <see cref="Application.Deactivated"/> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
        }
    }
}
