/*
 * Two int coordinates, X then Y, laid out in declaration order for passing to native code.
 */
using System.Runtime.InteropServices;

namespace MeterVerification
{
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;
        public POINT(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
