namespace MeterVerification
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Values match the Win32 CLSCTX bits and can be ORed together.
    /// </summary>
    [Flags]
    public enum CLSCTX : uint
    {
        /// <summary>
        /// The code that creates and manages objects of this class is a DLL that runs in the same process
        /// as the caller of the function specifying the class context.
        /// </summary>
        INPROC_SERVER = 0x1,

        /// <summary>
        /// The code that manages objects of this class is an in-process handler. This is a DLL that runs
        /// in the client process and implements client-side structures of this class when instances of the
        /// class are accessed remotely.
        /// </summary>
        INPROC_HANDLER = 0x2,

        /// <summary>
        /// The EXE code that creates and manages objects of this class runs on same machine but is loaded in a
        /// separate process space.
        /// </summary>
        LOCAL_SERVER = 0x4,

        INPROC_SERVER16 = 0x8,

        REMOTE_SERVER = 0x10,

        INPROC_HANDLER16 = 0x20,
        RESERVED1 = 0x40,
        RESERVED2 = 0x80,
        RESERVED3 = 0x100,
        RESERVED4 = 0x200,
        NO_CODE_DOWNLOAD = 0x400,
        RESERVED5 = 0x800,

        /// <summary>
        /// Disables the loading of object handlers on a per-class basis for this object.
        /// </summary>
        NO_CUSTOM_MARSHAL = 0x1000,

        ENABLE_CODE_DOWNLOAD = 0x2000,
        NO_FAILURE_LOG = 0x4000,

        /// <summary>
        /// Disables activate as activate on a per-class basis for this object.
        /// </summary>
        DISABLE_AAA = 0x8000,

        ENABLE_AAA = 0x10000,
        FROM_DEFAULT_CONTEXT = 0x20000,

        ACTIVATE_32_BIT_SERVER = 0x40000,
        ACTIVATE_64_BIT_SERVER = 0x80000
    }
    /// <summary>
    /// Class registration flag passed to CoRegisterClassObject.
    /// </summary>
    [Flags]
    public enum REGCLS : uint
    {
        /// <summary> The class object serves a single client only. </summary>
        SINGLEUSE = 0x00,

        /// <summary> Multiple clients can connect to the same class object. </summary>
        MULTIPLEUSE = 0x01,

        /// <summary> Like MULTIPLEUSE, but in-process creation is handled separately. </summary>
        MULTI_SEPARATE = 0x02,

        /// <summary> Registered class objects stay suspended until they are resumed. </summary>
        SUSPENDED = 0x04,

        /// <summary>
        /// SINGLEUSE is zero, so it means no other bits are set. Test it with equality, because a
        /// mask test always matches.
        /// </summary>
        SURROGATE = 0x08
    };



    /// <summary>
    /// This IID is the standard COM IClassFactory, and its method order must match the vtable.
    /// </summary>
    [ComImport]
    [Guid("00000001-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(false)]
    public interface IClassFactory
    {
        /// <summary>
        /// PreserveSig returns the HRESULT as an int instead of throwing on failure.
        /// </summary>
        [PreserveSig]
        int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);

        /// <summary>
        /// Each LockServer(true) keeps the server loaded until a matching LockServer(false).
        /// </summary>
        [PreserveSig]
        int LockServer(bool fLock);
    }


    /// <summary>
    /// Field order and types must match the Win32 MSG layout for marshaling.
    /// </summary>
    public struct MSG
    {
        public IntPtr hWnd;
        public uint message;
        public IntPtr wParam;
        public IntPtr lParam;
        public uint time;
        public POINT pt;
    }
}
