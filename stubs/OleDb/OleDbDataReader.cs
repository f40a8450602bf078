// Stand-in for System.Data.OleDb.OleDbDataReader (MS Access through Jet/OleDb), which Mono does not
// implement. Reads the CSV that mdb-export prints: a header row of column names, then one line per
// record. Text and date fields are quoted (a doubled quote inside); mdb-export prints NULL (and a
// zero-length text) as an empty unquoted field, read here as DBNull. Every other value is given as
// the text mdb-export printed: numbers in invariant form, booleans as TRUE/FALSE, dates as
// yyyy-MM-dd HH:mm:ss.
using System.Collections.Generic;
using System.Text;

namespace System.Data.OleDb
{
    public sealed class OleDbDataReader
    {
        private readonly List<string> _names;
        private readonly List<List<object>> _rows = new List<List<object>>();
        private int _current = -1;

        internal OleDbDataReader(string csv)
        {
            int pos = 0;
            _names = new List<string>();
            foreach (object name in ParseRecord(csv, ref pos))
                _names.Add(Convert.ToString(name));
            while (pos < csv.Length)
                _rows.Add(ParseRecord(csv, ref pos));
        }

        public bool HasRows { get { return _rows.Count > 0; } }

        public int FieldCount { get { return _names.Count; } }

        public bool Read()
        {
            return ++_current < _rows.Count;
        }

        public string GetName(int ordinal)
        {
            return _names[ordinal];
        }

        public object GetValue(int ordinal)
        {
            if (_current < 0 || _current >= _rows.Count)
                throw new InvalidOperationException("No current row.");
            return _rows[_current][ordinal];
        }

        private static List<object> ParseRecord(string csv, ref int pos)
        {
            var fields = new List<object>();
            while (true)
            {
                var text = new StringBuilder();
                bool quoted = pos < csv.Length && csv[pos] == '"';
                if (quoted)
                {
                    pos++;
                    while (pos < csv.Length)
                    {
                        if (csv[pos] == '"')
                        {
                            if (pos + 1 < csv.Length && csv[pos + 1] == '"') { text.Append('"'); pos += 2; continue; }
                            pos++;
                            break;
                        }
                        text.Append(csv[pos++]);
                    }
                }
                while (pos < csv.Length && csv[pos] != ',' && csv[pos] != '\n' && csv[pos] != '\r')
                    text.Append(csv[pos++]);
                fields.Add(quoted || text.Length > 0 ? (object)text.ToString() : DBNull.Value);
                if (pos < csv.Length && csv[pos] == ',') { pos++; continue; }
                if (pos < csv.Length && csv[pos] == '\r') pos++;
                if (pos < csv.Length && csv[pos] == '\n') pos++;
                return fields;
            }
        }
    }
}
