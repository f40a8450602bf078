/*
 * Class factory that COM calls to create AMSComLaunch: it refuses aggregation and accepts requests
 * for the class id, IDispatch or IUnknown. For those it returns a new object's IAMSComLaunch
 * pointer; for any other interface id it throws.
 */
using System;
using System.Runtime.InteropServices;
using SOLRELIO.DortaTro.WPFCore.COMWrapper;

namespace MeterVerification
{
    public class ComLaunchClassFactory : IClassFactory
    {
        public int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject)
        {
            ppvObject = IntPtr.Zero;
            if (pUnkOuter != IntPtr.Zero)
            {
                Marshal.ThrowExceptionForHR(unchecked((int)0x80040110)); // CLASS_E_NOAGGREGATION
            }

            if (riid == new Guid(AMSComLaunch.ClassId) ||
                riid == new Guid("00020400-0000-0000-C000-000000000046") || // IDispatch
                riid == new Guid("00000000-0000-0000-C000-000000000046")) // IUnknown
            {
                // Every request creates a fresh object, whose base constructor takes a lock on the
                // server.
                ppvObject = Marshal.GetComInterfaceForObject(new AMSComLaunch(), typeof (IAMSComLaunch));
            }
            else
            {
                Marshal.ThrowExceptionForHR(unchecked((int)0x80004002)); // E_NOINTERFACE
            }
            return 0; // NOERROR
        }

        public int LockServer(bool fLock)
        {
            // Reports success without changing any lock count.
            return 0; // NOERROR;
        }
    }
}
