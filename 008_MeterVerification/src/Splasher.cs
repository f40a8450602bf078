/*
 * Holds one splash window that callers assign through Splash and then show or close; both calls do
 * nothing until a window is set.
 */
using System;
using System.Windows;

namespace MeterVerification
{
    static public class Splasher
    {
        static private System.Windows.Window mSplash;
        public static System.Windows.Window Splash
        {
            get { return mSplash; }
            set { mSplash = value; }
        }

      
        public static void Show()
        {
            if (mSplash != null)
                mSplash.Show();
        }

        public static void CloseSplash()
        {
            if (mSplash != null)
            {
                // After closing, the window is disposed if it implements IDisposable, and the
                // field still refers to it afterwards.
                mSplash.Close();
                if (mSplash is IDisposable)
                    (mSplash as IDisposable).Dispose();
            }
        }
    }
}
