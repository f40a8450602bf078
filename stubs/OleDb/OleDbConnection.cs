// Stand-in for System.Data.OleDb.OleDbConnection (MS Access through Jet/OleDb), which Mono does not
// implement. The Access file named by "Data Source" is read through Debian's mdbtools.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection
    {
        private readonly string _dataSource;
        private List<string> _tables;

        public OleDbConnection(string connectionString)
        {
            _dataSource = new OleDbConnectionStringBuilder { ConnectionString = connectionString }.DataSource;
        }

        /// <summary>Opens the Access file: it must exist and mdb-tables must be able to list its tables.</summary>
        public void Open()
        {
            if (!File.Exists(_dataSource))
                throw new OleDbException(string.Format("Could not find file '{0}'.", _dataSource));
            _tables = new List<string>(Run("mdb-tables", "-1", _dataSource)
                .Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));
        }

        internal string DataSource { get { return _dataSource; } }

        internal bool HasTable(string table)
        {
            if (_tables == null)
                throw new InvalidOperationException("ExecuteReader requires an open connection.");
            return _tables.Exists(t => string.Equals(t, table, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Runs one mdbtools program and returns what it printed; a non-zero exit is an error.</summary>
        internal static string Run(string tool, params string[] args)
        {
            var info = new ProcessStartInfo(tool)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            var quoted = new StringBuilder();
            foreach (string arg in args)
                quoted.Append(" \"").Append(arg.Replace("\"", "\\\"")).Append('"');
            info.Arguments = quoted.ToString().TrimStart();
            using (Process process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new OleDbException(string.Format("{0} failed: {1}", tool, error.Result.Trim()));
                return output;
            }
        }
    }
}
