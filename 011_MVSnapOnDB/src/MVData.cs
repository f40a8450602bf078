using System.Data.Linq.Mapping;

namespace MVSnapOnDB
{
    /// <summary>
    /// One named value of a run: a row of the MVData table. Value is en-US (invariant) text.
    /// </summary>
    [Table(Name = "MVData")]
    public class MVData
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int ID { get; set; }

        [Column]
        public string ReportID { get; set; }

        [Column]
        public string Name { get; set; }

        [Column]
        public string Value { get; set; }
    }
}
