/*
 * Managed declarations of Win32 and COM types (the POINT and MSG structs, the CLSCTX and REGCLS
 * flag enums and the IClassFactory interface), laid out so they can be passed to native code
 * through P/Invoke or COM interop.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace SOLRELIO.DortaTro.WPFCore.COMWrapper
{
    /// <summary>
    /// Sequential layout keeps the fields in their declared order so the struct matches the native
    /// layout; reordering X and Y would break marshaling.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;

        public POINT(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }
    }

    /// <summary>
    /// The field order must match the native MSG structure, including the embedded POINT at the
    /// end.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MSG
    {
        public IntPtr hWnd;         // HWND
        public uint message;        // UINT message;
        public IntPtr wParam;       // WPARAM wParam;
        public IntPtr lParam;       // LPARAM lParam;
        public uint time;           // DWORD time;                      
        public POINT pt;            // POINT pt;
    }

    [Flags]
    public enum CLSCTX : uint
    {
        
        INPROC_SERVER = 1,
        INPROC_HANDLER = 2,
        LOCAL_SERVER = 4,
        INPROC_SERVER16 = 8,
        REMOTE_SERVER = 16,
        INPROC_HANDLER16 = 32,
        RESERVED1 = 64,
        RESERVED2 = 128,
        RESERVED3 = 256,
        RESERVED4 = 512,
        NO_CODE_DOWNLOAD = 1024,
        RESERVED5 = 2048,
        NO_CUSTOM_MARSHAL = 4096,
        ENABLE_CODE_DOWNLOAD = 8192,
        NO_FAILURE_LOG = 16384,
        DISABLE_AAA = 32768,
        ENABLE_AAA = 65536,
        FROM_DEFAULT_CONTEXT = 131072,
        ACTIVATE_32_BIT_SERVER = 262144,
        ACTIVATE_64_BIT_SERVER = 524288
    }

    [Flags]
    public enum REGCLS : uint
    {
        /// <summary>
        /// SINGLEUSE is zero, so it can't be detected with HasFlag or a bitwise AND; it simply
        /// means that no other flag is set.
        /// </summary>
        SINGLEUSE = 0,
        MULTIPLEUSE = 1,
        MULTI_SEPARATE = 2,
        SUSPENDED = 4,
        SURROGATE = 8
    }
    [ComImport, Guid("00000001-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(false)]
    public interface IClassFactory
    {
        /// <summary>
        /// PreserveSig hands back the HRESULT as an int instead of turning failures into
        /// exceptions, so callers must check the return value themselves.
        /// </summary>
        [PreserveSig]
        int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);

        [PreserveSig]
        int LockServer(bool fLock);
    }
}
