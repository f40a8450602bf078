using System;
using System.Linq;
using System.Reflection;

using SOLRELIO.Util;

namespace SOLRELIO.DortaTro.Service
{
    /// <summary>
    /// This is a class for global member variables. Global member variables through this application / service in this class
    /// </summary>
    static public class Global
    {
        /// <summary>
        /// Cached on first read; every later call returns the same directory without touching
        /// reflection again.
        /// </summary>
        private static string _Path;
        static public string Path
        {
            get
            {
                if (string.IsNullOrEmpty(_Path))
                {
                    // CodeBase is a URI, so its local path gives a plain file system path.
                    _Path = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
                }

                return _Path;
            }
        }
        
        /// <summary>
        /// Returns the absoulte path for the relative path using the application path
        /// </summary>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        static public string GetAbsoultePath(string relativePath)
        {
            SOLRELIO.Util.Guard.StringNotNullOrEmpty(relativePath, "relativePath");
            if (relativePath.StartsWith("\\"))
            {
                // Leading backslashes are removed so the join below yields exactly one separator,
                // e.g. "\SnapOnServer.xml" gives Path + "\SnapOnServer.xml".
                relativePath = relativePath.TrimStart(new char[]{'\\'});
            }
            return Path + "\\" + relativePath;
        }
        
        /// <summary>
        /// Loaded lazily from SnapOnServer.xml beside the assembly on first access; there is no
        /// lock, so two threads racing on first access may each load a copy.
        /// </summary>
        static private SOLRELIO.Configuration.Configuration _Configuration = null;
        static public SOLRELIO.Configuration.Configuration Configuration
        {
            get
            {
                if (_Configuration == null)
                {
                    _Configuration = new SOLRELIO.Configuration.Configuration();
                    string fileName = GetAbsoultePath("\\SnapOnServer.xml");
                    _Configuration.Load(fileName);
                }

                return _Configuration;
            }
        }
        
        /// <summary>
        /// One container instance shared by the whole process, created when the type is first used.
        /// </summary>
        static private UI.DPIContainer solrelioContainer = new UI.DPIContainer();
        static public UI.DPIContainer Container
        {
            get
            {
                return solrelioContainer;
            }
        }
    }
}
