/*
 * Holds one source column name with its value; both are set only by the constructor.
 */
using System;

namespace SQLiteSamples
{
    class DataMigration
    {
        private object Value;
        private String SnapOnName = string.Empty;

        public DataMigration(string name, object value)
        {
            SnapOnName = name;
            Value = value;
        }
    }
}
