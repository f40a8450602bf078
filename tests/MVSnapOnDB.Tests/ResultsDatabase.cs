/*
 * Rebuilds the results database where the context opens it and provides a second context on the
 * same file for reading back. Create deletes any old file, then runs the schema script kept in the
 * same Database folder as one command.
 */
using System;
using System.Data.SQLite;
using System.IO;
using SOLRELIO.DortaTro;

namespace MVSnapOnDB.Tests
{
    /// <summary>
    /// Makes the results database where MeterVerificationContext opens it,
    /// &lt;SnapOnApplication.Path&gt;\Database\MVSnapOnDB.db, afresh from the shipped schema.
    /// </summary>
    internal static class ResultsDatabase
    {
        public static void Create()
        {
            string folder = Path.Combine(SnapOnApplication.Path, "Database");
            string file = Path.Combine(folder, "MVSnapOnDB.db");
            Directory.CreateDirectory(folder);
            // The old file is deleted so no rows survive from an earlier test.
            if (File.Exists(file))
                File.Delete(file);
            using (var connection = new SQLiteConnection("Data Source=" + file + ";"))
            {
                connection.Open();
                // The whole schema script runs as a single command.
                using (var command = new SQLiteCommand(File.ReadAllText(Path.Combine(folder, "MVSnapOnDB.sql")), connection))
                    command.ExecuteNonQuery();
            }
        }
    }

    /// <summary>A second context on the same file.</summary>
    internal sealed class Reader : IDisposable
    {
        /// <summary>
        /// The context opens as soon as the Reader is made; the using block disposes it.
        /// </summary>
        public readonly MeterVerificationContext Context = new MeterVerificationContext();

        public void Dispose()
        {
            Context.Dispose();
        }
    }
}
