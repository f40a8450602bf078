/*
 * Each test gets its own temporary root holding the database, the .mdb file, a CSV copy of Export
 * and the tools folder, and Dispose removes the whole tree. Run puts the tools folder first on
 * PATH and starts the program in the work folder, so any log it writes lands there. One test
 * checks the migrated rows and their column names, and that a second run adds nothing. The other
 * test checks that running with no argument, or with the path of a database that does not exist,
 * changes nothing.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SQLiteSamples.Tests
{
    /// <summary>
    /// Runs SQLiteSamples.exe under Mono on a database made from the shipped schema. No Access file
    /// can be made here, so the FlowCalFactor.mdb beside it is a placeholder and two scripts first on
    /// PATH print what mdbtools' mdb-tables and mdb-export print for a tblTestInfo_SI of two rows.
    /// </summary>
    public class MigrationTests : IDisposable
    {
        /// <summary>
        /// A header and two rows. Row one has a doubled quote inside a quoted field and a line
        /// break inside the quoted note; row two has an empty note and an empty last field. The
        /// migration must therefore handle quoting, line breaks inside fields and empty values. The
        /// test expects the txtUnmapped column to be dropped.
        /// </summary>
        private const string Export =
            "dtsTestDate,idRunNumber,bMVState,txtCPHartDeviceID,txtSensorSerial,idSource,txtCompany,txtTestNote,txtTransTag,txtTransModel,idAbortStatus,idFCFStatus,idAbortCode,dfpStiffnessLPO_0,idDeviceOutput,txtAmsTag,txtUnmapped\n" +
            "\"2019-05-02 10:42:00\",1,TRUE,\"CP-0001\",\"S123\",1,\"ACME \"\"East\"\"\",\"line1\nline2\",\"FT-101\",\"2700\",0,1,0,0.981,1,\"AMS-101\",\"x\"\n" +
            "\"2019-06-03 11:15:30\",2,FALSE,\"CP-0001\",\"S123\",1,\"ACME\",,\"FT-101\",\"2700\",3,129,0,0.975,1,\"AMS-101\",\n";

        private readonly string _root = Path.Combine(Path.GetTempPath(), "sqlitesamples-" + Guid.NewGuid().ToString("N"));
        private readonly string _db;
        private readonly string _tools;
        private readonly string _work;

        public MigrationTests()
        {
            // The .mdb goes in the root, the folder above Database, and both scripts check for
            // exactly that path.
            _db = Path.Combine(_root, "Database", "MVSnapOnDB.db");
            _tools = Path.Combine(_root, "tools");
            _work = Path.Combine(_root, "work");
            Directory.CreateDirectory(Path.GetDirectoryName(_db));
            Directory.CreateDirectory(_tools);
            Directory.CreateDirectory(_work);
            string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MVSnapOnDB.sql"));
            SQLiteConnection.CreateFile(_db);
            // The whole schema script runs as a single command on a newly created database file.
            using (var conn = Open())
            using (var cmd = new SQLiteCommand(schema, conn))
                cmd.ExecuteNonQuery();
            File.WriteAllText(Path.Combine(_root, "FlowCalFactor.mdb"), "");
            File.WriteAllText(Path.Combine(_root, "export.csv"), Export);
            // Each script exits 1 unless it gets the expected arguments: -1 and the .mdb path for
            // mdb-tables; -B, the .mdb path in sixth place and the table name in seventh for
            // mdb-export. A call with any other arguments fails instead of receiving the data.
            Tool("mdb-tables", "[ \"$1\" = -1 ] && [ \"$2\" = \"" + Path.Combine(_root, "FlowCalFactor.mdb") + "\" ] || exit 1\nprintf 'tblTestInfo_SI\\n'");
            Tool("mdb-export", "[ \"$1\" = -B ] && [ \"$6\" = \"" + Path.Combine(_root, "FlowCalFactor.mdb") + "\" ] && [ \"$7\" = tblTestInfo_SI ] || exit 1\ncat \"" + Path.Combine(_root, "export.csv") + "\"");
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        [Fact]
        public void MigratesEveryAccessRowOnceUnderTheNamesTheReadersUse()
        {
            // Exit code 0 is the only success signal; after that the rows are read back directly.
            Assert.Equal(0, Run(_db));

            // The unary plus turns Result and IsOffline into expressions with no declared column
            // type, so the reader returns their stored integers as longs, which is what the
            // asserts compare with.
            var reports = Query("SELECT ID, +Result, DateTime, CPHartUniqueID, SensorSerialNumber, RunNumber, SourceType, +IsOffline, AMSTag FROM MVReport ORDER BY RunNumber");
            Assert.Equal(2, reports.Count);
            // Columns 1 to 8 of the first report, in query order: Result 1, the parsed test time,
            // device ID, sensor serial, run number 1, source 1, IsOffline 1 and the AMS tag.
            Assert.Equal(new object[] { 1L, new DateTime(2019, 5, 2, 10, 42, 0), "CP-0001", "S123", 1L, 1L, 1L, "AMS-101" }, reports[0].GetRange(1, 8).ToArray());
            Assert.Equal(0L, reports[1][1]);
            // The report ID is the key that links MVTestInfo, MVDeviceInfo and MVData to this
            // report.
            string first = (string)reports[0][0];

            var testInfo = Query("SELECT Company, Note, MVDeviceOutput FROM MVTestInfo WHERE ReportID = '" + first + "'");
            // The doubled quote arrives as one quote and the quoted line break as one newline, so
            // the whole field is read as one value.
            Assert.Equal(new object[] { "ACME \"East\"", "line1\nline2", 1L }, testInfo[0].ToArray());
            var deviceInfo = Query("SELECT Tag, TransmitterModel FROM MVDeviceInfo WHERE ReportID = '" + first + "'");
            Assert.Equal(new object[] { "FT-101", "2700" }, deviceInfo[0].ToArray());

            var data = new Dictionary<string, object>();
            foreach (var row in Query("SELECT Name, Value FROM MVData WHERE ReportID = '" + first + "'"))
                data.Add((string)row[0], row[1]);
            // MVData keeps each mapped column as a name and text value, under the names the
            // readers use rather than the Access column names, with the boolean stored as True or
            // False; the unmapped column is not stored.
            Assert.Equal("True", data["MVState"]);
            Assert.Equal("0", data["AbortStatus"]);
            Assert.Equal("1", data["FCFVDatalog_Status"]);
            Assert.Equal("0.981", data["StiffnessLPO_0"]);
            Assert.False(data.ContainsKey("txtUnmapped"));
            Assert.Equal("False", Query("SELECT Value FROM MVData WHERE Name = 'MVState' AND ReportID = '" + reports[1][0] + "'")[0][0]);

            // A second run must not add anything, so the report and data row counts stay as they
            // were after the first run.
            long dataRows = (long)Query("SELECT COUNT(*) FROM MVData")[0][0];
            Assert.Equal(0, Run(_db));
            Assert.Equal(2L, Query("SELECT COUNT(*) FROM MVReport")[0][0]);
            Assert.Equal(dataRows, Query("SELECT COUNT(*) FROM MVData")[0][0]);
        }

        [Fact]
        public void WithoutArgumentOrWithAMissingFileNothingIsTouched()
        {
            string missing = Path.Combine(_root, "Other", "Database", "MVSnapOnDB.db");
            // Both runs must exit 0 without creating the database or writing a log in the work
            // folder, and the test database stays empty.
            Assert.Equal(0, Run(null));
            Assert.Equal(0, Run(missing));
            Assert.False(File.Exists(missing));
            Assert.False(File.Exists(Path.Combine(_work, "SnapOnDBMigration.log")));
            Assert.Equal(0L, Query("SELECT COUNT(*) FROM MVReport")[0][0]);
        }

        private void Tool(string name, string body)
        {
            string path = Path.Combine(_tools, name);
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            // The script needs the execute bit to be run from PATH, and chmod is awaited so the
            // bit is set before any run.
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }

        private int Run(string dbPath)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SQLiteSamples.exe");
            // The program path and the database path are each quoted so a path with spaces stays
            // one argument; a null path starts the program with no argument.
            var info = new ProcessStartInfo("mono", "\"" + exe + "\"" + (dbPath == null ? "" : " \"" + dbPath + "\""))
            {
                UseShellExecute = false,
                WorkingDirectory = _work
            };
            info.EnvironmentVariables["PATH"] = _tools + ":" + Environment.GetEnvironmentVariable("PATH");
            using (Process process = Process.Start(info))
            {
                // A run that hangs fails the test after 60 seconds instead of blocking it.
                Assert.True(process.WaitForExit(60000));
                return process.ExitCode;
            }
        }

        private SQLiteConnection Open()
        {
            var conn = new SQLiteConnection("Data Source=" + _db + ";Version=3;");
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Opens a new connection for each query and copies each row into a list of boxed values,
        /// so rows can be compared after the reader has closed.
        /// </summary>
        private List<List<object>> Query(string sql)
        {
            var rows = new List<List<object>>();
            using (var conn = Open())
            using (var cmd = new SQLiteCommand(sql, conn))
            using (var reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    var row = new List<object>();
                    for (int i = 0; i < reader.FieldCount; i++)
                        row.Add(reader.GetValue(i));
                    rows.Add(row);
                }
            return rows;
        }
    }
}
