using System.Data.Linq.Mapping;

namespace MVSnapOnDB
{
    /// <summary>
    /// The customer and test details entered for a run: a row of the MVTestInfo table.
    /// </summary>
    [Table(Name = "MVTestInfo")]
    public class MVTestInfo
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int ID { get; set; }

        [Column]
        public string ReportID { get; set; }

        [Column]
        public string InstrumentOwner { get; set; }

        [Column]
        public string Company { get; set; }

        [Column]
        public string TestedBy { get; set; }

        [Column]
        public string Telephone { get; set; }

        [Column]
        public string TestName { get; set; }

        [Column]
        public string Note { get; set; }

        [Column]
        public int MVDeviceOutput { get; set; }
    }
}
