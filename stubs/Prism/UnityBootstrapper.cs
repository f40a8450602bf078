// Stand-in for the Prism v2 UnityBootstrapper (Microsoft.Practices.Composite.UnityExtensions, not served):
// only the members the SOLRELIO applications use. Run makes the Unity container, registers the module
// catalog from GetModuleCatalog, creates the shell (CreateShell) and initializes the catalog's modules.
using System;
using System.Reflection;
using System.Windows;
using Microsoft.Practices.Composite.Modularity;
using Unity;

namespace Microsoft.Practices.Composite.UnityExtensions
{
    public abstract class UnityBootstrapper
    {
        public IUnityContainer Container { get; private set; }

        /// <summary>
        /// Runs the bootstrapper. The default configuration's services (regions, events, logging) are
        /// not part of this stand-in, so the flag changes nothing here.
        /// </summary>
        public void Run(bool runWithDefaultConfiguration)
        {
            Container = new UnityContainer();
            IModuleCatalog catalog = GetModuleCatalog();
            if (catalog != null)
                Container.RegisterInstance<IModuleCatalog>(catalog);
            CreateShell();
            InitializeModules();
        }

        protected abstract DependencyObject CreateShell();

        /// <summary>The module catalog the modules are initialized from; none by default.</summary>
        protected virtual IModuleCatalog GetModuleCatalog()
        {
            return null;
        }

        /// <summary>Creates each module of the registered catalog through the container and initializes it.</summary>
        protected virtual void InitializeModules()
        {
            if (!Container.IsRegistered<IModuleCatalog>())
                throw new InvalidOperationException("The IModuleCatalog is required and cannot be null in order to initialize the modules.");
            foreach (ModuleInfo info in Container.Resolve<IModuleCatalog>().Modules)
            {
                Type type = string.IsNullOrEmpty(info.Ref)
                    ? Type.GetType(info.ModuleType, true)
                    : Assembly.LoadFrom(info.Ref).GetType(info.ModuleType.Split(',')[0].Trim(), true);
                ((IModule)Container.Resolve(type)).Initialize();
            }
        }
    }
}
