using System;
using System.Threading;
using SOLRELIO.DortaTro.WPFCore.COMWrapper;

namespace MVScheduler
{
    /// <summary>
    /// Pumps a Win32 message loop for the class object. The process stays up until WM_QUIT reaches
    /// the thread in _MainThreadID.
    /// </summary>
    public class COMServer
    {
        /// <summary>
        /// Garbage Collection timer call back.
        /// </summary>
        /// <param name="stateInfo">Time Info</param>
        protected static void GarbageCollect(Object stateInfo)
        {
            GC.Collect();
        }

        /// <summary>
        /// Overridable method to handle pre dispatch of COM Server Message Loop.
        /// </summary>
        protected virtual void PreMessageLoop()
        {
        }

        protected void RunMessageLoop()
        {
            MSG message;

            // GetMessage returns false on WM_QUIT, which ends the loop and leads into
            // PostMessageLoop.
            while (NativeMethod.GetMessage(out message, IntPtr.Zero, 0, 0))
            {
                NativeMethod.TranslateMessage(ref message);
                NativeMethod.DispatchMessage(ref message);
            }
        }

        /// <summary>
        /// Revokes the class registration first so no new clients attach, then stops the GC timer,
        /// then waits.
        /// </summary>
        protected void PostMessageLoop()
        {
            if (_CookieObj != 0)
            {
                COMNative.CoRevokeClassObject(_CookieObj);
            }

            if (_GCTimer != null)
            {
                _GCTimer.Dispose();
            }

            // Pause for outstanding COM Calls to finish.
            Thread.Sleep(1000);
        } 

        public void Run()
        {
            // The lock makes a second Run call return at once instead of starting a second loop.
            lock (_SyncRoot)
            {
                if (_IsRunning)
                {
                    return;
                }
                
                _IsRunning = true;
            }

            try
            {
                PreMessageLoop();

                try
                {
                    RunMessageLoop();
                }
                finally
                {
                    // Cleanup runs even if the loop throws. _IsRunning is cleared last so Run can
                    // be called again.
                    PostMessageLoop();
                }
            }
            finally
            {
                _IsRunning = false;
            }
        }

        protected bool _IsRunning = false;
        protected object _SyncRoot = new Object();
        /// <summary>
        /// Must hold the id of the thread running RunMessageLoop, because Unlock and Exit post
        /// WM_QUIT to it.
        /// </summary>
        protected uint _MainThreadID = 0;
        protected int _LockCount = 0;
        protected System.Threading.Timer _GCTimer = null;
        protected uint _CookieObj = 0;

        /// <summary>
        /// Lock the resources of the server so it doesn't close on us.
        /// </summary>
        /// <returns>Current lock count</returns>
        public int Lock()
        {
            return Interlocked.Increment(ref _LockCount);
        }

        /// <summary>
        /// Releases the lock count on the resources.
        /// </summary>
        /// <returns>Current lock count</returns>
        public int Unlock()
        {
            int l_LockCount = Interlocked.Decrement(ref _LockCount);   

            // Only the step down to zero posts WM_QUIT. For example, Lock, Lock, Unlock, Unlock
            // quits on the second Unlock.
            if (l_LockCount == 0)
            {
                NativeMethod.PostThreadMessage(_MainThreadID, (int)COMConstant.WM_QUIT, UIntPtr.Zero, IntPtr.Zero);
            }
            
            return l_LockCount;
        }

        /// <summary>
        /// Exits the server.
        /// This should only be called when the server needs to be shutdown.
        /// </summary>
        public void Exit()
        {
            NativeMethod.PostThreadMessage(_MainThreadID, (int)COMConstant.WM_QUIT, UIntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// This returns the the curent lock on the COM Server.
        /// </summary>
        /// <returns></returns>
        public int GetLockCount()
        {
            return _LockCount;
        }

    }
}
