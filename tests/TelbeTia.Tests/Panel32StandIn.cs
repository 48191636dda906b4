/*
 * Serves as the xUnit class fixture. Its constructor launches the SqlServerStandIn process on a
 * temporary file, and Dispose stops the process and removes that file. The static helpers open a
 * new LocalDBConnection on every call, so any test in the class can use them while the process
 * runs. AddFQCol and ClearStaging prepare the SQL Server side and the SQLite side before each
 * test.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;

namespace TelbeTia.Tests
{
    /// <summary>
    /// The SQL Server stand-in on a new, empty Panel32 database; at its start it writes the
    /// registry values that LocalDBConnection reads. Also reads and seeds the local tables.
    /// </summary>
    public class Panel32StandIn : IDisposable
    {
        /// <summary>
        /// The tables that receive an fqID column. AddFQCol adds the column only where it is
        /// missing, so running it before every test does not fail on a second run.
        /// </summary>
        private static readonly string[] FqTables =
            { "Vendor", "Insurer", "Customer", "GLTRAN2", "Uncleared", "Debtor", "Debtor2", "DebtorPayment", "Creditor", "Creditor2", "CreditorPayment", "Crreturn" };

        private readonly StandInProcess _server;
        /// <summary>
        /// A new Guid in the name gives each fixture instance its own database file.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "panel32-" + Guid.NewGuid() + ".db");

        public Panel32StandIn()
        {
            // Pools are emptied so that pooled connections to an earlier server process are not
            // reused against this new one.
            SqlConnection.ClearAllPools();
            _server = new StandInProcess("SqlServerStandIn", "\"" + _file + "\"");
        }

        /// <summary>What MainPage.AddFQCol does before an import.</summary>
        public static void AddFQCol(WelneTecDatabase localDatabase)
        {
            foreach (string table in FqTables)
                if (!localDatabase.IfColumnExist(table, "fqID"))
                    localDatabase.AddColumn(table, "fqID");
        }

        /// <summary>Empties the staging tables and the account mapping, which Clear Tables keeps.</summary>
        public static void ClearStaging()
        {
            new SqliteWelneTecDatabase().ClearAllTables();
            // The mapping is deleted through its own SQLite connection to Mirario1.db in the test
            // output folder.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mirario1.db");
            using (var conn = new SQLiteConnection("Data Source=" + file))
            {
                conn.Open();
                new SQLiteCommand("delete from AccMapping", conn).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads every row into an object array in column order. Values keep the provider's types,
        /// so callers compare against int, decimal or string, and NULL columns come back as DBNull.
        /// </summary>
        public static List<object[]> Rows(string sql, params SqlParameter[] parameters)
        {
            var rows = new List<object[]>();
            using (var conn = new LocalDBConnection())
            using (var command = new SqlCommand(sql, conn.PanelSQLConnection))
            {
                // Callers build new SqlParameter objects for each call, since one already held by
                // another command's collection cannot be added again.
                command.Parameters.AddRange(parameters);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        public static void Execute(string sql, params SqlParameter[] parameters)
        {
            using (var conn = new LocalDBConnection())
            using (var command = new SqlCommand(sql, conn.PanelSQLConnection))
            {
                command.Parameters.AddRange(parameters);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The process is stopped and the pools cleared before deleting, so nothing still holds the
        /// files. The wildcard also removes side files whose names begin with the database file's
        /// name.
        /// </summary>
        public void Dispose()
        {
            _server.Dispose();
            SqlConnection.ClearAllPools();
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(_file), Path.GetFileName(_file) + "*"))
                File.Delete(file);
        }
    }
}
