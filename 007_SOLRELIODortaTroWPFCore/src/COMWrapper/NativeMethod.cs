using System;
using System.Runtime.InteropServices;

namespace SOLRELIO.DortaTro.WPFCore.COMWrapper
{
    /// <summary>
    /// user32/kernel32 calls of the message loop a local COM server runs on its main thread.
    /// Windows only: elsewhere each call throws DllNotFoundException.
    /// </summary>
    public static class NativeMethod
    {
        public const uint WM_QUIT = 0x12;

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetMessage(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool TranslateMessage(ref MSG lpMsg);

        [DllImport("user32.dll")]
        public static extern IntPtr DispatchMessage(ref MSG lpMsg);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostThreadMessage(uint idThread, uint msg, UIntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();
    }
}
