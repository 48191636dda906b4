// Stand-in for the Panel32 SQL Server (not the real server), for running the program's
// SqlClient code on machines without SQL Server. This file runs statements against SQLite:
// the few SQL Server-only forms the program uses are translated, and results are turned
// into TDS columns and rows.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    class Executor : IDisposable
    {
        readonly SQLiteConnection db;
        readonly Options options;

        public Executor(Options options)
        {
            this.options = options;
            db = new SQLiteConnection("Data Source=" + options.DbFile + ";Default Timeout=30");
            db.Open();
            Run("PRAGMA busy_timeout=5000");
            // information_schema.columns lives in a per-connection in-memory database, refilled
            // from SQLite's own schema whenever a statement names it.
            Run("ATTACH DATABASE ':memory:' AS information_schema");
            Run("CREATE TABLE information_schema.columns (TABLE_CATALOG text, TABLE_SCHEMA text, " +
                "TABLE_NAME text COLLATE NOCASE, COLUMN_NAME text COLLATE NOCASE, ORDINAL_POSITION int, " +
                "DATA_TYPE text COLLATE NOCASE, IS_NULLABLE text)");
        }

        public void Dispose() { db.Dispose(); }

        public void Run(string sql)
        {
            using (var c = new SQLiteCommand(sql, db)) c.ExecuteNonQuery();
        }

        /// <summary>Runs a batch or an sp_executesql statement and writes its results to w.</summary>
        public void Execute(string sql, List<KeyValuePair<string, object>> parameters, TdsWriter w, bool rpc)
        {
            int doneToken = rpc ? 0xFF : 0xFD; // DONEINPROC inside sp_executesql, else DONE
            var statements = Split(sql);
            bool failed = false;
            // Each error ends the whole batch here, so the statements after it never run; SQL
            // Server ends a batch only on some errors and runs on after statement-level ones such
            // as a primary key violation.
            for (int i = 0; i < statements.Count && !failed; i++)
            {
                int more = rpc || i < statements.Count - 1 ? TdsWriter.DoneMore : 0;
                var part = new TdsWriter();
                try
                {
                    ExecuteOne(statements[i], parameters, part, doneToken, more);
                    w.Append(part);
                }
                catch (Exception ex)
                {
                    string message;
                    // Only the four SQLite messages MapError knows get SQL Server's own error
                    // number. Every other error goes out as number 50000 with state 1 and severity
                    // 16, where SQL Server would send its own number and severity.
                    int number = MapError(ex, out message);
                    w.Error(number, 1, 16, message, options.ServerName);
                    w.Done(doneToken, TdsWriter.DoneError | (rpc ? TdsWriter.DoneMore : 0), 0, 0);
                    failed = true;
                }
            }
            if (statements.Count == 0 && !rpc) w.Done(0xFD, 0, 0, 0);
            if (rpc)
            {
                if (!failed) w.ReturnStatus(0);
                w.Done(0xFE, failed ? TdsWriter.DoneError : 0, 0, 0); // DONEPROC
            }
        }

        void ExecuteOne(string statement, List<KeyValuePair<string, object>> parameters, TdsWriter w, int doneToken, int more)
        {
            // Translate adds FROM to a DELETE that lacks it and refills
            // information_schema.columns. Any other SQL Server-only syntax reaches SQLite
            // unchanged.
            string sql = Translate(statement);
            using (var cmd = new SQLiteCommand(sql, db))
            {
                foreach (var p in parameters) cmd.Parameters.AddWithValue(p.Key, ToSqlite(p.Value));
                using (var r = cmd.ExecuteReader())
                {
                    if (r.FieldCount == 0)
                    {
                        int curCmd = Verb(sql);
                        if (curCmd == 0) w.Done(doneToken, more, 0, 0);
                        else w.Done(doneToken, more | TdsWriter.DoneCount, curCmd, Math.Max(0, r.RecordsAffected));
                        return;
                    }
                    var cols = new List<Column>();
                    for (int i = 0; i < r.FieldCount; i++) cols.Add(ColumnFor(r.GetName(i), r.GetDataTypeName(i)));
                    var rows = new List<object[]>();
                    // Every row is read and converted before anything is written, unlike SQL
                    // Server, which streams rows. A large result is held in memory whole.
                    while (r.Read())
                    {
                        var raw = new object[r.FieldCount];
                        for (int i = 0; i < raw.Length; i++) raw[i] = Raw(r, i);
                        rows.Add(raw);
                    }
                    for (int i = 0; i < cols.Count; i++) ConvertColumn(cols[i], rows, i);
                    w.ColMetadata(cols);
                    foreach (var row in rows) w.Row(cols, row);
                    w.Done(doneToken, more | TdsWriter.DoneCount, 0xC1, rows.Count);
                }
            }
        }

        static object Raw(SQLiteDataReader r, int i)
        {
            switch (r.GetFieldAffinity(i))
            {
                case TypeAffinity.Null: return DBNull.Value;
                case TypeAffinity.Int64: return r.GetInt64(i);
                case TypeAffinity.Double: return r.GetDouble(i);
                case TypeAffinity.Text: return r.GetString(i);
                default: return r.GetValue(i);
            }
        }

        static int Verb(string sql)
        {
            var m = Regex.Match(sql, @"^\s*(\w+)");
            switch (m.Groups[1].Value.ToLowerInvariant())
            {
                case "insert": return 0xC3;
                case "delete": return 0xC4;
                case "update": return 0xC5;
                default: return 0;
            }
        }

        // ---- SQL translation: only what the program's SQL needs and SQLite lacks ----

        static readonly Regex DeleteWithoutFrom = new Regex(@"^\s*delete\s+(?!from\s)", RegexOptions.IgnoreCase);

        string Translate(string sql)
        {
            sql = DeleteWithoutFrom.Replace(sql, "delete from ", 1);
            if (sql.IndexOf("information_schema.columns", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // The view is refilled from SQLite's schema each time a statement names it.
                // TABLE_CATALOG is always options.Database and TABLE_SCHEMA is always 'dbo'.
                // DATA_TYPE is the declared type cut before '(', so decimal(18,2) gives decimal.
                // SQL Server's view also has columns such as CHARACTER_MAXIMUM_LENGTH, which are
                // absent here.
                Run("DELETE FROM information_schema.columns");
                Run("INSERT INTO information_schema.columns SELECT '" + options.Database.Replace("'", "''") + "', 'dbo', " +
                    "m.name, p.name, p.cid + 1, " +
                    "lower(trim(CASE WHEN instr(p.type, '(') > 0 THEN substr(p.type, 1, instr(p.type, '(') - 1) ELSE p.type END)), " +
                    "CASE WHEN p.\"notnull\" THEN 'NO' ELSE 'YES' END " +
                    "FROM main.sqlite_master m, pragma_table_info(m.name) p " +
                    "WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite%'");
            }
            return sql;
        }

        /// <summary>Splits on ';' outside quotes and brackets; drops empty statements.</summary>
        static List<string> Split(string sql)
        {
            var list = new List<string>();
            var sb = new StringBuilder();
            char close = '\0';
            foreach (char ch in sql)
            {
                // SQL Server parses a batch whole and needs no ';' between statements; here a
                // statement ends only at a ';' outside quotes and brackets.
                if (close != '\0') { if (ch == close) close = '\0'; }
                else if (ch == '\'' || ch == '"') close = ch;
                else if (ch == '[') close = ']';
                else if (ch == ';') { list.Add(sb.ToString()); sb.Clear(); continue; }
                sb.Append(ch);
            }
            list.Add(sb.ToString());
            list.RemoveAll(s => s.Trim().Length == 0);
            return list;
        }

        // ---- values ----

        static object ToSqlite(object v)
        {
            // Parameters take SQLite's storage types. A decimal becomes a double, so digits beyond
            // double precision are lost, where SQL Server keeps a decimal exact.
            if (v is bool) return (bool)v ? 1L : 0L;
            if (v is decimal) return (double)(decimal)v;
            if (v is float) return (double)(float)v;
            if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (v is Guid) return v.ToString();
            if (v is short || v is int || v is byte) return Convert.ToInt64(v);
            return v; // string, long, double, byte[], DBNull
        }

        static Column ColumnFor(string name, string declared)
        {
            var c = new Column { Name = name ?? "" };
            string d = (declared ?? "").Trim().ToLowerInvariant();
            if (d.Length == 0) c.Kind = '?';
            else if (d.Contains("bigint")) c.Kind = 'l';
            else if (d.Contains("int")) c.Kind = 'i'; // int, integer, smallint, tinyint
            else if (d.StartsWith("bit") || d.StartsWith("bool")) c.Kind = 'b';
            else if (d.Contains("dec") || d.Contains("numeric") || d.Contains("money"))
            {
                c.Kind = 'd';
                var m = Regex.Match(d, @"\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\)");
                if (m.Success)
                {
                    c.Precision = (byte)Math.Min(38, int.Parse(m.Groups[1].Value));
                    c.Scale = (byte)Math.Min(c.Precision, m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0);
                }
                else if (d.Contains("money")) c.Precision = 19;
            }
            else if (d.Contains("float") || d.Contains("real") || d.Contains("double")) c.Kind = 'f';
            else if (d.Contains("date") || d.Contains("time")) c.Kind = 't';
            else if (d.Contains("uniqueidentifier") || d.Contains("guid")) c.Kind = 'g';
            else if (d.Contains("max") || d == "text" || d == "ntext") c.Kind = 'S';
            else c.Kind = 's';
            return c;
        }

        /// <summary>
        /// Converts column i of every row to the column's .NET type. A column without a declared
        /// type takes its type from the values; a value that does not fit the declared type turns
        /// the column into text (SQL Server would have refused the value when it was stored).
        /// </summary>
        static void ConvertColumn(Column c, List<object[]> rows, int i)
        {
            if (c.Kind == '?')
            {
                bool allInt = true, allNumber = true, fitsInt = true;
                foreach (var row in rows)
                {
                    object v = row[i];
                    if (v is DBNull) continue;
                    if (v is long) { if ((long)v < int.MinValue || (long)v > int.MaxValue) fitsInt = false; }
                    else if (v is double) allInt = false;
                    else allInt = allNumber = false;
                }
                c.Kind = allInt ? (fitsInt ? 'i' : 'l') : allNumber ? 'f' : 's';
            }
            var converted = new object[rows.Count];
            for (int n = 0; n < rows.Count; n++)
            {
                if (!TryConvert(c.Kind, rows[n][i], out converted[n]))
                {
                    c.Kind = 's';
                    n = -1; // start over as text
                }
            }
            for (int n = 0; n < rows.Count; n++)
            {
                rows[n][i] = converted[n];
                if (c.Kind == 's' && converted[n] is string && ((string)converted[n]).Length > 4000) c.Kind = 'S';
            }
        }

        static bool TryConvert(char kind, object raw, out object v)
        {
            v = DBNull.Value;
            if (raw is DBNull) return true;
            var inv = CultureInfo.InvariantCulture;
            string s = raw as string;
            double dbl = raw is long ? (long)raw : raw is double ? (double)raw : double.NaN;
            switch (kind)
            {
                case 'i':
                case 'l':
                    {
                        long l;
                        if (raw is long) l = (long)raw;
                        else if (raw is double && dbl == Math.Floor(dbl) && Math.Abs(dbl) < 9e18) l = (long)dbl;
                        else if (s == null || !long.TryParse(s.Trim(), NumberStyles.Integer, inv, out l)) return false;
                        if (kind == 'l') { v = l; return true; }
                        if (l < int.MinValue || l > int.MaxValue) return false;
                        v = (int)l; return true;
                    }
                case 'b':
                    if (!double.IsNaN(dbl)) { v = dbl != 0; return true; }
                    if (s == null) return false;
                    s = s.Trim().ToLowerInvariant();
                    if (s == "1" || s == "true") { v = true; return true; }
                    if (s == "0" || s == "false") { v = false; return true; }
                    return false;
                case 'd':
                    {
                        decimal d;
                        if (raw is long) d = (long)raw;
                        else if (raw is double) { if (Math.Abs(dbl) >= 7.9e28 || double.IsNaN(dbl)) return false; d = (decimal)dbl; }
                        else if (s == null || !decimal.TryParse(s.Trim(), NumberStyles.Float, inv, out d)) return false;
                        v = d; return true;
                    }
                case 'f':
                    {
                        double f = dbl;
                        if (double.IsNaN(f) && (s == null || !double.TryParse(s.Trim(), NumberStyles.Float, inv, out f))) return false;
                        v = f; return true;
                    }
                case 't':
                    {
                        DateTime t;
                        if (s == null || !DateTime.TryParse(s.Trim(), inv, DateTimeStyles.None, out t) || t.Year < 1753) return false;
                        v = t; return true;
                    }
                case 'g':
                    {
                        Guid g;
                        if (raw is byte[] && ((byte[])raw).Length == 16) { v = new Guid((byte[])raw); return true; }
                        if (s == null || !Guid.TryParse(s.Trim(), out g)) return false;
                        v = g; return true;
                    }
                default:
                    v = raw is double ? ((double)raw).ToString("R", inv)
                      : raw is byte[] ? "0x" + BitConverter.ToString((byte[])raw).Replace("-", "")
                      : Convert.ToString(raw, inv);
                    return true;
            }
        }

        // ---- errors ----

        public static string LastLine(string message)
        {
            message = (message ?? "").Trim();
            int i = message.LastIndexOf('\n');
            return i >= 0 ? message.Substring(i + 1).Trim() : message;
        }

        static int MapError(Exception ex, out string message)
        {
            message = LastLine(ex.Message);
            Match m;
            if ((m = Regex.Match(message, @"no such table: (\S+)")).Success)
            { message = "Invalid object name '" + m.Groups[1].Value + "'."; return 208; }
            if ((m = Regex.Match(message, @"no such column: (\S+)")).Success)
            { message = "Invalid column name '" + m.Groups[1].Value + "'."; return 207; }
            if ((m = Regex.Match(message, @"duplicate column name: (\S+)")).Success)
            { message = "Column names in each table must be unique. Column name '" + m.Groups[1].Value + "' is specified more than once."; return 2705; }
            if ((m = Regex.Match(message, "near \"(.*)\": syntax error")).Success)
            { message = "Incorrect syntax near '" + m.Groups[1].Value + "'."; return 102; }
            return 50000;
        }
    }
}
