using System.Windows;
using System.Windows.Threading;
using System.Threading;

namespace SOLRELIO.Infrastructure
{
    /// <summary>
    /// Holds the context that event handlers are marshalled onto; it stays null until something
    /// assigns it.
    /// </summary>
    public class UIThreadContext
    {
        /// <summary>
        /// Global UI synchronization context over which event handlers
        /// are executed.
        /// </summary>
        public static SynchronizationContext UIContext;
    }
}
