using System;
using System.Data.Linq.Mapping;

namespace MVSnapOnDB
{
    /// <summary>
    /// The outcome of one scheduled meter verification task run: a row of the MVSchedulerHistory
    /// table.
    /// </summary>
    [Table(Name = "MVSchedulerHistory")]
    public class MVSchedulerHistory
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int ID { get; set; }

        [Column]
        public string AMSTag { get; set; }

        [Column]
        public DateTime TaskRunTime { get; set; }

        [Column]
        public string TaskID { get; set; }

        [Column]
        public int TaskStatusCode { get; set; }

        [Column]
        public string TaskGroupName { get; set; }
    }
}
