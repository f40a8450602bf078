namespace MVScheduler
{
    /// <summary>
    /// Raised by Global after the task list was changed through the service.
    /// </summary>
    public delegate void TaskListModifiedEventHandler();
}
