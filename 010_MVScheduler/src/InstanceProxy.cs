/*
 * Keeps whether this is the first instance and its command-line arguments in static properties. As
 * a MarshalByRefObject, a SetCommandLineArgs call through a proxy runs where the object lives and
 * sets them there.
 */
using System;

namespace MVScheduler
{
    [Serializable]
        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        internal class InstanceProxy : System.MarshalByRefObject
        {
            public static bool IsFirstInstance { get; internal set; }
            public static string[] CommandLineArgs { get; internal set; }

            public void SetCommandLineArgs(bool isFirstInstance, string[] commandLineArgs)
            {
                IsFirstInstance = isFirstInstance;
                CommandLineArgs = commandLineArgs;
            }
        }
}
