/*
 * Plain record of a task's past event, with every field kept as a string.
 */
namespace MVScheduler
{
    public class History
    {
        public string AMSTag { get; set; }
        public string Group { get; set; }
        public string TaskType { get; set; }
        public string TimeStamp { get; set; }
        public string Status { get; set; }

        public History()
        {
        }
    }
}
