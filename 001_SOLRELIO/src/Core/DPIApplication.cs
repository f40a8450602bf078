/*
 * Lays the groundwork for an application that opens a package from an absolute path, builds a
 * resource provider and a device registry on that package, and registers them in a dependency
 * container. The same container also holds the application and the container itself. Subclasses
 * implement BuildDevice. Dispose disposes the container and clears the references that depend on
 * it.
 */
using System;

using SOLRELIO.Network;
using SOLRELIO.Common;
using SOLRELIO.Util;
using SOLRELIO.UI;
using SOLRELIO;
using SOLRELIO.Localization;

namespace SOLRELIO.Core
{
    /// <summary>
    /// Root class for DPI applications.
    /// </summary>
    public abstract class DPIApplication : IDPIApplication, IDisposable
    {
        protected IDevice _Device;
        protected IDataSource _DataSource;
        protected IDPIPackage _Package;

        protected IResourceProvider _ResourceProvider;
        protected DeviceRegistry _DeviceRegistry;

        public IDPIContainer Container { get; set; }
        /// <summary>
        /// Defaults to 1033, the Windows locale ID for English (United States). The constructor
        /// overwrites it with its argument.
        /// </summary>
        protected int _LanguageID = 1033;

        public DPIApplication(string absolutePath, int languageID = 1033)
        {
            Container = new DPIContainer();
            // The package is created first because the resource provider and the device registry
            // are both built on it.
            _Package = new DPIPackage(absolutePath);
            _LanguageID = languageID;
            _ResourceProvider = new ResourceProvider { Package = _Package, LanguageID = _LanguageID };
            _DeviceRegistry = new DeviceRegistry(_Package);

            // Registration comes after construction, so every registered instance already exists.
            // The container registers itself so it can be resolved as IDPIContainer.
            Container.RegisterInstanceWithLifetimeManager<IDPIApplication>(this);
            Container.RegisterInstanceWithLifetimeManager<DeviceRegistry>(_DeviceRegistry);
            Container.RegisterInstanceWithLifetimeManager<IDPIContainer>(Container);
            Container.RegisterInstanceWithLifetimeManager<IDPIPackage>(_Package);
            Container.RegisterInstanceWithLifetimeManager<IResourceProvider>(_ResourceProvider);
        }

        public IDevice Device
        {
            get { return _Device; }
            set { _Device = value; }
        }
        /// <summary>
        /// The DataSource currently in use.
        /// </summary>
        public IDataSource DataSource
        {
            get { return _DataSource; }
            set { _DataSource = value; }
        }

        /// <summary>
        /// The Package currently in use.
        /// </summary>
        public IDPIPackage Package
        {
            get { return _Package; }
            set { _Package = value; }
        }

        public IResourceProvider ResourceProvider
        {
            get { return _ResourceProvider; }
            set { _ResourceProvider = value; }
        }

        public DeviceRegistry DeviceRegistry
        {
            get { return _DeviceRegistry; }
            set { _DeviceRegistry = value; }
        }

        public abstract bool BuildDevice();
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                // Container is set to null inside this block, so a second Dispose call does
                // nothing. _Package and _ResourceProvider are not cleared here.
                if (Container != null)
                {
                    Container.Dispose();
                    Container = null;
                    _DeviceRegistry = null;
                    _Device = null;
                    _DataSource = null;
                }
            }
        }
    }
}
