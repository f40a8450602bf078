/*
 * Maps one row of the MVDeviceInfo table through LINQ to SQL attributes; ReportID links it to its
 * run's MVReport row.
 */
using System.Data.Linq.Mapping;

namespace MVSnapOnDB
{
    /// <summary>
    /// The transmitter and sensor a run was made on: a row of the MVDeviceInfo table.
    /// </summary>
    [Table(Name = "MVDeviceInfo")]
    public class MVDeviceInfo
    {
        /// <summary>
        /// The database assigns ID when the row is inserted, so any value set before then is not
        /// stored.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int ID { get; set; }

        [Column]
        public string ReportID { get; set; }

        /// <summary>
        /// Nullable, so a row may hold no revision, which is read back as null.
        /// </summary>
        [Column]
        public int? TransmitterRevision { get; set; }

        [Column]
        public string Tag { get; set; }

        [Column]
        public string LongTag { get; set; }

        [Column]
        public string TransmitterModel { get; set; }

        [Column]
        public string TransmitterSerialNumber { get; set; }

        [Column]
        public string SensorModel { get; set; }

        [Column]
        public string Manufacturer { get; set; }

        [Column]
        public string Protocol { get; set; }
    }
}
