/*
 * Single instance of the out-of-process COM server; before its message loop it publishes the
 * factory that creates AMSComLaunch objects and primes the base class's thread, lock-count and
 * timer state.
 */
using System;
using System.Runtime.InteropServices;
using SOLRELIO.DortaTro.WPFCore.COMWrapper;
using System.Threading;

namespace MVScheduler
{
  public class AMSComServer : COMServer
  {
    private AMSComServer() { }
    public static new AMSComServer Instance { get { return _Instance;  } }

    protected override void PreMessageLoop()
    {
      Guid guidMainClass = new Guid(AMSComLaunch.ClassId);
      // Registered suspended, so no client can create objects until CoResumeClassObjects runs
      // below.
      int hr = COMNative.CoRegisterClassObject(
        ref guidMainClass, new ComLaunchClassFactory(), CLSCTX.LOCAL_SERVER, 
        REGCLS.MULTIPLEUSE | REGCLS.SUSPENDED, out _CookieObj);
      if  (hr != COMNative.S_OK)
        throw new ApplicationException("CoRegisterClassObject failed w/err 0x" + hr.ToString("X"));

      hr = COMNative.CoResumeClassObjects();
      if (hr != COMNative.S_OK)
      {
        // Revoke the registration so the factory is not left published when startup fails.
        if (_CookieObj != 0) COMNative.CoRevokeClassObject(_CookieObj);
        throw new ApplicationException("CoResumeClassObjects failed w/err 0x" + hr.ToString("X"));
      }
            
      _MainThreadID = NativeMethod.GetCurrentThreadId();
      _LockCount = 0;
      _GCTimer = new Timer(GarbageCollect, null, 5000, 5000);
    }

    private static AMSComServer _Instance = new AMSComServer();
  }
}
