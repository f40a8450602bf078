using System;
using System.Windows;
using System.IO;
using System.Reflection;

using SOLRELIO.UI;
using SOLRELIO.Network;
using SOLRELIO.Util;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Client;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// The base class all HART or FF Apps should derive from
    /// </summary>
    public abstract class SnapOnApplication : SOLRELIOApplication, ISnapOnApplication
    {
        protected DeviceDefinition _DeviceDefinition;
        protected string _DeviceTag;
        /// <summary>
        /// Creates the application for the given directory
        /// </summary>
        /// <param name="absPath">the calling apps directory</param>
        public SnapOnApplication(string absPath)
            : base(absPath, 1033)
        {
            Log.Debug("SnapOnApplication");
        }

        public DeviceDefinition DeviceDefinition
        {
            get { return _DeviceDefinition; }
            set { _DeviceDefinition = value; }
        }

        public abstract void ReadFeatures();

        public abstract void InitializeDataSource();

        public abstract bool CheckDeviceValidity();

        public abstract void LoadResourceFile();

        private static string _Path;

        /// <summary>
        /// Computed once and cached; CodeBase is a URI, so its local path gives a plain folder path.
        /// </summary>
        public static string Path
        {
            get
            {
                if (string.IsNullOrEmpty(_Path))
                {
                    _Path = (System.IO.Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath));
                }
                return _Path;
            }
        }

        /// <summary>
        /// Stops the device before disposing the container; calling this twice throws because
        /// Container is then null.
        /// </summary>
        public virtual void Dispose()
        {
            if (_Device != null)
            {
                _Device.Stop();
            }

            Container.Dispose();
            Container = null;
            _DeviceRegistry = null;
            _Device = null;
            _DataSource = null;
        }

        /// <summary>
        /// Joins the relative path to the application folder with exactly one separator, its
        /// backslashes read as this system's separator; e.g. "\Devices" gives Path + "\Devices".
        /// </summary>
        public static string GetAbsoultePath(string relativePath)
        {
            SOLRELIO.Util.Guard.StringNotNullOrEmpty(relativePath, "relativePath");
            if (relativePath.StartsWith(@"\"))
            {
                relativePath = relativePath.TrimStart(new char[] { '\\' });
            }
            return System.IO.Path.Combine(Path, relativePath.Replace('\\', System.IO.Path.DirectorySeparatorChar));
        }
    }
}
