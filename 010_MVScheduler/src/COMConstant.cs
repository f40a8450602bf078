namespace MVScheduler
{
    /// <summary>
    /// Win32 message ids the COM server posts to its message loop.
    /// </summary>
    public enum COMConstant : uint
    {
        WM_QUIT = 0x0012
    }
}
