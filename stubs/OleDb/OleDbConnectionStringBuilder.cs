// Stand-in for System.Data.OleDb.OleDbConnectionStringBuilder (MS Access through Jet/OleDb), which
// Mono does not implement. Only the members the migration tool (005) calls.
using System.Data.Common;

namespace System.Data.OleDb
{
    public sealed class OleDbConnectionStringBuilder : DbConnectionStringBuilder
    {
        public string Provider
        {
            get { return ContainsKey("Provider") ? (string)this["Provider"] : string.Empty; }
            set { this["Provider"] = value; }
        }

        public string DataSource
        {
            get { return ContainsKey("Data Source") ? (string)this["Data Source"] : string.Empty; }
            set { this["Data Source"] = value; }
        }
    }
}
