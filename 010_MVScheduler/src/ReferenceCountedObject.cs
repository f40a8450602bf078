using System.Threading;
using System.Runtime.InteropServices;

// These are "helper" classes, which you don't have to use but can make writing a 
// local COM server easier (by implementing all the boilerplate necessary).

namespace MVScheduler
{
  // Reference counting for out of proc servers: call AMSComServer.Instance.Lock() at 
  // the start of your class and AMSComServer.Instance.Unlock onn Dispose() or in your 
  // destructor.

  [ComVisible(false)]
  public class ReferenceCountedObject
  {
    /// <summary>
    /// Each instance holds one lock on the server for its lifetime, so the process stays up while
    /// COM clients hold objects.
    /// </summary>
    public ReferenceCountedObject ()
    {
      AMSComServer.Instance.Lock();
    }

    /// <summary>
    /// The lock is released only when the finalizer runs, which depends on garbage collection
    /// rather than on the client's release.
    /// </summary>
    ~ReferenceCountedObject ()
    {
      AMSComServer.Instance.Unlock();
    }
  }
}
