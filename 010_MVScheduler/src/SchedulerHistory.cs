/*
 * Plain record of one past scheduler run: tag, group, task type, result and time, all as strings.
 */
namespace MVScheduler
{
    public class SchedulerHistory
    {
        public string AMSTag { get; set; }
        public string Group { get; set; }
        public string TaskType { get; set; }
        public string RunResult { get; set; }
        public string RunTime { get; set; }

        public SchedulerHistory()
        {
        }
    }
}
