// Stand-in for System.Data.OleDb.OleDbCommand (MS Access through Jet/OleDb), which Mono does not
// implement. Answers "SELECT * FROM <table>", the one query form the migration tool (005) sends.
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    public sealed class OleDbCommand
    {
        private static readonly Regex SelectAll = new Regex(@"^\s*select\s+\*\s+from\s+\[?(\w+)\]?\s*;?\s*$", RegexOptions.IgnoreCase);
        private readonly string _commandText;
        private readonly OleDbConnection _connection;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            _commandText = cmdText;
            _connection = connection;
        }

        public OleDbDataReader ExecuteReader()
        {
            Match match = SelectAll.Match(_commandText);
            if (!match.Success)
                throw new NotSupportedException("Only SELECT * FROM <table> is supported: " + _commandText);
            string table = match.Groups[1].Value;
            if (!_connection.HasTable(table))
                throw new OleDbException(string.Format("The Microsoft Jet database engine cannot find the input table or query '{0}'.", table));
            // Booleans as TRUE/FALSE and dates as invariant text, so Convert.ToBoolean/ToDateTime read them.
            string csv = OleDbConnection.Run("mdb-export", "-B", "-D", "%Y-%m-%d %H:%M:%S", "-T", "%Y-%m-%d %H:%M:%S",
                                             _connection.DataSource, table);
            return new OleDbDataReader(csv);
        }
    }
}
