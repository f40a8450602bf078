// Stand-in for DbLinq's DbLinq.Sqlite.SqliteVendor, the vendor DbMetal's SQLite contexts pass to
// DataContext. This stand-in speaks only SQLite, so the vendor just names it.
using DbLinq.Vendor;

namespace DbLinq.Sqlite
{
    public class SqliteVendor : IVendor
    {
        public string VendorName
        {
            get { return "SQLite"; }
        }
    }
}
