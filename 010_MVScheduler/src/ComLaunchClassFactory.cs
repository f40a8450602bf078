/*
 * Creates AMSComLaunch objects for COM clients of the local server.
 */
using System;
using System.Runtime.InteropServices;
using SOLRELIO.DortaTro.WPFCore.COMWrapper;

// This file contains the classes that glue together the COM server and every coclass.

namespace MVScheduler
{
  public class ComLaunchClassFactory : IClassFactory
  {
    public int CreateInstance (IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject)
    {
      ppvObject = IntPtr.Zero;
      if (pUnkOuter != IntPtr.Zero)
        Marshal.ThrowExceptionForHR(COMNative.CLASS_E_NOAGGREGATION);
      // Besides the class id, requests for IDispatch and IUnknown are accepted; each gets the
      // IAMSComLaunch interface of a new object, and any other riid throws E_NOINTERFACE.
      if (riid == new Guid(AMSComLaunch.ClassId) || riid == new Guid("00020400-0000-0000-C000-000000000046") ||
          riid == new Guid("00000000-0000-0000-C000-000000000046"))
        ppvObject = Marshal.GetComInterfaceForObject(new AMSComLaunch(), typeof(IAMSComLaunch));
      else
        Marshal.ThrowExceptionForHR(COMNative.E_NOINTERFACE);
      return COMNative.S_OK;
    }

    /// <summary>
    /// Returns S_OK without changing any count.
    /// </summary>
    public int LockServer (bool fLock)
    {
      return COMNative.S_OK;
    }
  }
}
