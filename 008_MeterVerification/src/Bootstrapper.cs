/*
 * Builds the application's main window as the bootstrapper's shell. It shows a splash screen,
 * creates the meter verification application from the assembly's folder and the device identity,
 * and loads resources, the data source, the device and its features before checking device
 * validity. If the check fails, it shuts down the COM server and the device and returns no shell.
 * Otherwise it creates a controller for the verification widget and builds MainWindow around the
 * device and a container that wraps the Unity container. It then launches the widget in that
 * window.
 */
using System;
using System.Linq;
using System.Windows;
using SOLRELIO;
using SOLRELIO.DortaTro;
using SOLRELIO.UI;
using SOLRELIO.Data;
using SOLRELIO.Util;
using System.Runtime.InteropServices;
using SOLRELIO.Core;
using System.Windows.Threading;
using System.IO;
using System.Reflection;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.UnityExtensions;

namespace MeterVerification
{
    class Bootstrapper : UnityBootstrapper
    {
        protected ISnapOnApplication _SnapOnApplication;
        protected IDPIPackage _Package;

        [DllImport("user32.dll")]
        private static extern IntPtr SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Passed into the application in CreateShell, so it must be set before the bootstrapper
        /// runs.
        /// </summary>
        public AMSDeviceIdentity Identity { get; set; }

        public Bootstrapper() : base() 
        { 
        }

        protected bool Initialize()
        {
            return true;
        }

        public IWidgetController Controller { get; set; }

        protected override DependencyObject CreateShell()
        {
            Splasher.Splash = new Splash();
            // Topmost is raised only while the splash is shown, so it comes to the front once but
            // does not stay above other windows afterwards.
            Splasher.Splash.Topmost = true;
            Splasher.Show();
            Splasher.Splash.Topmost = false;
            // CodeBase is a URI, so the folder comes back with a file:\ prefix (for example
            // file:\C:\App), which is stripped below to leave a plain file-system path.
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            if (dir.Contains(@"file:\"))
            {
                dir = dir.Replace(@"file:\", "");
            }
            _SnapOnApplication = new MeterVerificationApplication(this.Identity, dir);
            _SnapOnApplication.LoadResourceFile();

            _SnapOnApplication.InitializeDataSource();
            _SnapOnApplication.BuildDevice();

            // Features are read before the validity check, whose licence bits and validity
            // groups depend on them (IsITKDevice, IncludeIf).
            _SnapOnApplication.ReadFeatures();

            // On failure each started piece is shut down in turn and null is returned, so no main
            // window is created.
            if (!_SnapOnApplication.CheckDeviceValidity())
            {                
                Log.Error("Device Validity Failed. Exit Application!");
                App.Exit = true;
                AMSComServer.Instance.Exit();
                _SnapOnApplication.Device.Stop();
                _SnapOnApplication.Device.Disconnect();
                Splasher.Splash.Close();
                return null;
            }

            _SnapOnApplication.Device.ControlFactory = new SnapOnControlFactory();
            Controller = new WidgetController(_SnapOnApplication.Device);
            Controller.Definition = _SnapOnApplication.Device.DeviceConfiguration.GetWidgetDefinition("MeterWidgetVerification");

            Splasher.Splash.Content = null;
            Splasher.Splash.Visibility = Visibility.Collapsed;

            
            IDPIContainer container = new DPIContainer(this.Container);

            // Invoke runs synchronously, so the wait cursor is in place before the main window is
            // built.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                return;
            }));
            MainWindow window = new MainWindow(_SnapOnApplication.Device, container);
            window._Container = _SnapOnApplication.Container;
            SnapOnControlFactory.ResourceElement = window.popupContent;
            window.LaunchMethodWidget("MeterWidgetVerification");
            AuditTrail.Identity = _SnapOnApplication.Device.Identity as AMSDeviceIdentity;        
            return window;

        }

        private void SingleInstanceCallback(object sender, InstanceCallbackEventArgs args)
        {
            
        }

        protected override void InitializeModules()
        {
           base.InitializeModules();
        }

        /// <summary>
        /// Modules are listed in the application configuration file rather than in code.
        /// </summary>
        protected override IModuleCatalog GetModuleCatalog()
        {
            return new ConfigurationModuleCatalog();
        }

    }
}
