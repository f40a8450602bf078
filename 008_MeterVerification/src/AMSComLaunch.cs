/*
 * Exposes a COM-creatable launch object whose launchSnapOn call stores its data string in a static
 * field that the rest of the process can read. Through its base class, each instance locks the
 * AMSComServer singleton when it is constructed and unlocks it only when its finalizer runs, so
 * the server's count follows live objects until garbage collection. The static Register and
 * Unregister hooks run during regasm registration and delegate to COMHelper.
 */
using System;
using System.Runtime.InteropServices;
using NLog;
using System.ComponentModel;
using MVScheduler;

#pragma warning disable 1591

namespace MeterVerification
{
    [ComVisible(false)]
    public class ReferenceCountedObject
    {
        public ReferenceCountedObject()
        {
            AMSComServer.Instance.Lock();
        }

        ~ReferenceCountedObject()
        {
            AMSComServer.Instance.Unlock();
        }
    }

    [ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid(ClassId)]
    public class AMSComLaunch : ReferenceCountedObject, IAMSComLaunch, COMLINELAUNCHERLib.SnapOnLaunchInterface, COMLINELAUNCHERLib.ISnapOnLaunchInterface
    {
        internal const string ClassId = "749EE6B1-D266-4A0B-A255-275AE4341E8D";
        internal const string InterfaceId = "9DC251D6-AF34-41A5-9D4B-85EF056CEB8C";

        private static readonly Logger _Log = LogManager.GetLogger("AMSComLaunch");
        public static string AMSdata = string.Empty;

        [ComRegisterFunction, EditorBrowsable(EditorBrowsableState.Never)]
        public static void Register(Type t)
        {
            try
            {
                COMHelper.RegasmRegisterLocalServer(t);
            }
            catch (Exception ex)
            {
                // Echoes the message to the console so a registration failure is visible, then
                // rethrows so that registration fails.
                Console.WriteLine(ex.Message);
                throw ex;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never), ComUnregisterFunction]
        public static void Unregister(Type t)
        {
            try
            {
                COMHelper.RegasmUnregisterLocalServer(t);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw ex;
            }
        }

        public void launchSnapOn(string operation, string amsdata)
        {
         // Each call overwrites the shared static value, so the last caller's data is what readers
         // see.
         AMSdata = amsdata;
        }
    }
}
