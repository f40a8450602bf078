using System;
using System.Windows;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.UnityExtensions;
using SOLRELIO.UI;

namespace MVScheduler
{
    /// <summary>
    /// Creates the scheduler's main window with the bootstrapper's container, which then holds the
    /// window as "SchedulerMainWindow".
    /// </summary>
    class Bootstrapper : UnityBootstrapper
    {
        public Bootstrapper() : base()
        {
        }

        protected override DependencyObject CreateShell()
        {
            MainWindow window = new MainWindow(new DPIContainer(this.Container));
            window.Initialize();
            // The COM class object stays registered while the window is open, so a later request
            // from AMS or the MV application reaches this process.
            AMSComServer.Instance.Lock();
            window.Closed += (sender, e) => AMSComServer.Instance.Unlock();
            window.Show();
            return window;
        }

        protected override IModuleCatalog GetModuleCatalog()
        {
            return new ConfigurationModuleCatalog();
        }
    }
}
