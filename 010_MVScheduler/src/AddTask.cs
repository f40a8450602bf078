namespace MVScheduler
{
    /// <summary>
    /// The add-task window: the task window holding the whole schedule, where devices are added,
    /// grouped and removed; the schedule is saved as one list.
    /// </summary>
    public class AddTask : EditTask
    {
        public AddTask() : base()
        {
            _WholeSchedule = true;
            if (Global.TaskDefinitionList != null)
                AddNodes(TaskBuilder.CreateNodes(Global.TaskDefinitionList));
        }
    }
}
