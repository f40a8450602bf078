using System;
using System.Runtime.InteropServices;

namespace SOLRELIO.DortaTro.WPFCore.COMWrapper
{
    /// <summary>
    /// ole32 calls of a local COM server and of the code that looks up a class id by ProgID.
    /// Windows only: elsewhere each call throws DllNotFoundException.
    /// </summary>
    public static class COMNative
    {
        public const int S_OK = 0;
        public const int E_NOINTERFACE = unchecked((int)0x80004002);
        public const int CLASS_E_NOAGGREGATION = unchecked((int)0x80040110);

        [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
        public static extern int CLSIDFromProgID(string lpszProgID, out Guid pclsid);

        [DllImport("ole32.dll")]
        public static extern int CoRegisterClassObject(ref Guid rclsid,
            [MarshalAs(UnmanagedType.Interface)] IClassFactory pUnk, CLSCTX dwClsContext, REGCLS flags, out uint lpdwRegister);

        [DllImport("ole32.dll")]
        public static extern int CoResumeClassObjects();

        [DllImport("ole32.dll")]
        public static extern int CoRevokeClassObject(uint dwRegister);
    }
}
