using System;
using System.Threading;
using SOLRELIO.DortaTro.WPFCore.COMWrapper;

namespace MeterVerification
{
    /// <summary>
    /// Starts the Meter Verification application.
    /// </summary>
   
    public class COMServer
    {
        /// <summary>
        /// Guarded by _SyncRoot so only one Run is active at a time.
        /// </summary>
        protected bool _IsRunning;
        /// <summary>
        /// The thread that receives WM_QUIT from Unlock and Exit; it must be the thread running the
        /// message loop or the loop never ends.
        /// </summary>
        protected uint _MainThreadID;
        /// <summary>
        /// Changed only through Interlocked, because COM objects can be created and released on
        /// other threads.
        /// </summary>
        protected int _LockCount;
        protected Timer _GCTimer;
        /// <summary>
        /// A value of zero means no class object is registered, so revocation is skipped.
        /// </summary>
        protected uint _CookieObj;
        protected object _SyncRoot = new object();
        /// <summary>
        /// Forces a garbage collection.
        /// </summary>
        protected static void GarbageCollect(object stateInfo)
        {
            // Forces a full collection so released COM wrappers are finalised sooner.
            GC.Collect();
        }

        /// <summary>
        /// Runs before the message loop starts.
        /// </summary>
        protected virtual void PreMessageLoop()
        {
        }

        //*************************************
        /// <summary>
        /// Runs the message loop.
        /// </summary>
        protected void RunMessageLoop()
        {
            // GetMessage returns false on WM_QUIT, which is what ends this loop.
            MSG struMessage;
            // Get a message, this blocks until a message comes in
            while (NativeMethod.GetMessage(out struMessage, IntPtr.Zero, 0, 0))
            {
                // Translates virtual-key messages into character messages
                NativeMethod.TranslateMessage(ref struMessage);

                // Dispatches a message to a window procedure
                NativeMethod.DispatchMessage(ref struMessage);
            }
        }

        /// <summary>
        /// Runs after the message loop has exited.
        /// </summary>
        protected void PostMessageLoop()
        {
            // The class object is revoked first so no new COM clients can connect while shutdown
            // goes on.
            if (_CookieObj != 0)
            {
                COMNative.CoRevokeClassObject(_CookieObj);
            }

            if (_GCTimer != null)
            {
                _GCTimer.Dispose();
            }

            // Give a small amount of time for any remaining initialization
            Thread.Sleep(1000);
        }

        //*************************************
        /// <summary>
        /// Run the COM Server.
        /// </summary>
        public void Run()
        {
            lock (this._SyncRoot)
            {
                // A second call while the server runs returns at once instead of starting a second
                // loop.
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
                    // Cleanup runs even if the loop throws, so the registration and timer are
                    // always released.
                    PostMessageLoop();
                }
            }
            finally
            {
                // Reset outside the lock, and only after cleanup, so Run can be called again.
                _IsRunning = false;
            }
        }

        /// <summary>
        /// Called when a new COM object is instantiated.
        /// </summary>
        public int Lock()
        {
            return Interlocked.Increment(ref _LockCount);
        }

        /// <summary>
        /// Called when a COM object is released.
        /// </summary>
        public int Unlock()
        {
            int lockcount = Interlocked.Decrement(ref _LockCount);
            // When the last object is released the loop is told to quit, so the server exits once
            // all clients are gone; a Lock after this point does not stop that quit.
            if (lockcount == 0)
            {
                const uint WM_QUIT = 0x0012;
                NativeMethod.PostThreadMessage(_MainThreadID, WM_QUIT, UIntPtr.Zero, IntPtr.Zero);
            }
            return lockcount;
        }

        /// <summary>
        /// Kills the application.
        /// </summary>
        public void Exit()
        {
            // Quits the message loop whatever the lock count is, even with clients still
            // connected.
            const uint WM_QUIT = 0x0012;
            NativeMethod.PostThreadMessage(_MainThreadID, WM_QUIT, UIntPtr.Zero, IntPtr.Zero);
        }

        #region Properties

        /// <summary>
        /// Gets the COM Lock count.
        /// </summary>
        /// <returns>The lock count.</returns>
        public int GetLockCount()
        {
            // This is a plain read, so the value may already be out of date when it is returned.
            return _LockCount;
        }

        #endregion

    }
}
