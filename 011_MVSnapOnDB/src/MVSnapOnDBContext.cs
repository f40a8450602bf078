/*
 * Gives typed access to the five mapped tables over a connection the caller supplies, reading them
 * through the SQLite vendor chosen in the constructor. MVReport rows are keyed by writer-chosen
 * Guid text, the other tables by a database-generated integer ID, and MVData and MVTestInfo rows
 * point back to their run through ReportID.
 */
using System.Data;
using DbLinq.Data.Linq;
using DbLinq.Sqlite;

namespace MVSnapOnDB
{
    /// <summary>
    /// The DbLinq context over the MVSnapOnDB SQLite file: one table per entity.
    /// </summary>
    public class MVSnapOnDBContext : DataContext
    {
        public MVSnapOnDBContext(IDbConnection connection)
            : base(connection, new SqliteVendor())
        {
        }

        public Table<MVReport> MVReport
        {
            get { return GetTable<MVReport>(); }
        }

        public Table<MVData> MVData
        {
            get { return GetTable<MVData>(); }
        }

        public Table<MVTestInfo> MVTestInfo
        {
            get { return GetTable<MVTestInfo>(); }
        }

        public Table<MVDeviceInfo> MVDeviceInfo
        {
            get { return GetTable<MVDeviceInfo>(); }
        }

        public Table<MVSchedulerHistory> MVSchedulerHistory
        {
            get { return GetTable<MVSchedulerHistory>(); }
        }
    }
}
