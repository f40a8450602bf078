using System;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using SOLRELIO;
using System.Windows;
using SOLRELIO.DortaTro.WPFCore.COMWrapper;

namespace MeterVerification
{
    /// <summary>
    ///     The process' single COM self-registered server.
    /// </summary>
    public class AMSComServer : COMServer
    {
        private AMSComServer()
        {
        }
        /// <summary>
        ///     Get the singleton instance.
        /// </summary>
        public static AMSComServer Instance
        {
            get
            {
                return _Instance;
            }
        }
        #region COMServerCode
        /// <summary>
        /// COM constructor hook - register class objects before the loop.
        /// </summary>
        protected override void PreMessageLoop()
        {
            Guid comLaunchClassId = new Guid("749EE6B1-D266-4A0B-A255-275AE4341E8D");
            // SUSPENDED keeps the class object hidden from clients until CoResumeClassObjects
            // succeeds. MULTIPLEUSE lets one factory serve every activation request.
            int e = COMNative.CoRegisterClassObject(ref comLaunchClassId, new ComLaunchClassFactory(),
                CLSCTX.LOCAL_SERVER, REGCLS.MULTIPLEUSE | REGCLS.SUSPENDED, out _CookieObj);

            if (e != 0)
            {
                throw new ApplicationException("CoRegisterClassObject failed w/err 0x" + e.ToString("X"));
            }
            // Register annoyingly requires resumeclassobjects to be called
            e = COMNative.CoResumeClassObjects();
            if (e != 0)
            {
                // If resuming fails, the registration is revoked before throwing, so no class
                // object is left registered. A cookie of 0 means nothing was registered.
                if (_CookieObj != 0)
                {
                    COMNative.CoRevokeClassObject(_CookieObj);
                }
                throw new ApplicationException("CoResumeClassObjects failed w/err 0x" + e.ToString("X"));
            }

            // We need main thread ID to shut down
            _MainThreadID = NativeMethod.GetCurrentThreadId();
            _LockCount = 0;

            // and set up the garbage collect timer
            _GCTimer = new System.Threading.Timer(new TimerCallback(GarbageCollect), null, 5000, 5000);
        }
        #endregion
        private static AMSComServer _Instance = new AMSComServer();   // holder for singleton instance
    }

}
