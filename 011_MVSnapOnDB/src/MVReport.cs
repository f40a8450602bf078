using System;
using System.Collections.Generic;
using System.Data.Linq.Mapping;

namespace MVSnapOnDB
{
    /// <summary>
    /// One meter verification run: a row of the MVReport table. ID is a Guid text chosen by the
    /// writer; the run's data, test info and device info rows carry it as ReportID.
    /// </summary>
    [Table(Name = "MVReport")]
    public class MVReport
    {
        private readonly List<MVData> _PendingData = new List<MVData>();

        [Column(IsPrimaryKey = true)]
        public string ID { get; set; }

        [Column]
        public bool? Result { get; set; }

        [Column]
        public DateTime? DateTime { get; set; }

        [Column]
        public string CPHartUniqueID { get; set; }

        [Column]
        public string SensorSerialNumber { get; set; }

        [Column]
        public int? RunNumber { get; set; }

        [Column]
        public int? SourceType { get; set; }

        [Column]
        public bool? IsOffline { get; set; }

        [Column]
        public string AMSTag { get; set; }

        [Column]
        public string TaskGroupName { get; set; }

        /// <summary>
        /// Data rows read with this run and not yet stored; MeterVerificationContext.AddReport
        /// stores them together with the report.
        /// </summary>
        internal List<MVData> PendingData
        {
            get { return _PendingData; }
        }
    }
}
