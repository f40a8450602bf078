/*
 * Receives server-to-client meter verification callbacks and re-raises them as events. A progress
 * update becomes MVStatusUpdated and a task-list refresh becomes MVCurrentHistoryRefresh.
 * Subscribers attach through explicit event accessors that store handlers in private delegate
 * fields.
 */
using System.ServiceModel;
using SOLRELIO.DortaTro.WPFCore;


namespace MVScheduler
{
    public delegate void MVCurrentHistoryRefreshEventHandler(SnapOnTaskDefinitionList TaskList);
    public delegate void MVStatusUpdateEventHandler(MeterVerificationTaskDefinition MvTaskInfo, string message, int progress);
    
    // Callbacks run on the channel's threads: the UI thread sits in the COM message loop, and the
    // main window marshals them itself.
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class ServerCallback : ICallbacks
    {
        /// <summary>
        /// Backing delegates stay null until a handler is added; callbacks that arrive while they
        /// are null are dropped.
        /// </summary>
        private MVStatusUpdateEventHandler _MVStatusUpdated;
        private MVCurrentHistoryRefreshEventHandler _MVCurrentHistoryRefresh;

        public event MVStatusUpdateEventHandler MVStatusUpdated
        {
            add{ _MVStatusUpdated += value; }
            remove{ _MVStatusUpdated -= value; }
        }

        public event MVCurrentHistoryRefreshEventHandler MVCurrentHistoryRefresh
        {
            add { _MVCurrentHistoryRefresh += value; }
            remove { _MVCurrentHistoryRefresh -= value; }
        }

        public void MVProgressUpdate(MeterVerificationTaskDefinition MvTaskInfo, string message, int progress, int status)
        {
            // The status argument is not forwarded; subscribers receive only the task, the message
            // and the progress.
            if (_MVStatusUpdated != null)
                _MVStatusUpdated(MvTaskInfo, message, progress);
    
        }

        public void MVCurrentTabRefresh(SOLRELIO.DortaTro.WPFCore.SnapOnTaskDefinitionList TaskList)
        {
            if (_MVCurrentHistoryRefresh != null)
                _MVCurrentHistoryRefresh(TaskList);
        }
    }
}
