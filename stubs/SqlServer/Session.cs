// Stand-in for one SQL Server client connection: pre-login, login, SQL batches, sp_executesql
// and transaction requests; every statement runs on a SQLite file per database in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    class Session
    {
        const int More = 0x01, Failed = 0x02, Count = 0x10;
        const RegexOptions Ci = RegexOptions.IgnoreCase;

        // T-SQL idioms and their SQLite forms, applied outside string literals.
        static readonly string[][] Rules =
        {
            new[] { @"(\[?master\]?\s*\.\s*(\[?(dbo|sys)\]?)?\s*\.\s*)?\[?sysdatabases\]?", "sysdatabases" },
            new[] { @"(\[?master\]?\s*\.\s*)?\[?sys\]?\s*\.\s*\[?databases\]?", "sysdatabases" },
            new[] { @"(\[dbo\]|\bdbo)\s*\.", "" },
            new[] { @"\bgetdate\s*\(\s*\)", "datetime('now','localtime')" },
            new[] { @"\bisnull\s*\(", "ifnull(" },
            new[] { @"\blen\s*\(", "length(" },
            new[] { @"(@@identity\b|\bscope_identity\s*\(\s*\))", "last_insert_rowid()" },
        };

        readonly TdsStream _tds;
        readonly string _dataDir;
        SqliteConnection _db;
        string _database, _loginDatabase = "master";
        bool _noCount, _inTransaction;
        long _transactionId;

        public Session(Stream net, string dataDir)
        {
            _tds = new TdsStream(net);
            _dataDir = dataDir;
        }

        public void Run()
        {
            try
            {
                byte type, status;
                byte[] payload;
                while (_tds.ReadMessage(out type, out status, out payload))
                {
                    if ((status & 0x18) != 0) Reset();
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: Login(payload); break;
                        case 0x01: Batch(payload); break;
                        case 0x03: Rpc(payload); break;
                        case 0x0E: Transaction(payload); break;
                        case 0x06: Reply(t => t.Done(0xFD, 0x20, 0, 0)); break;
                        default: Reply(t => { t.Error(50000, "Unsupported request type " + type, Server); t.Done(0xFD, Failed, 0, 0); }); break;
                    }
                }
            }
            finally
            {
                if (_db != null) _db.Dispose();
            }
        }

        static string Server { get { return Environment.MachineName; } }

        void Reply(Action<TokenWriter> write)
        {
            var t = new TokenWriter();
            write(t);
            _tds.Send(0x04, t.ToArray());
        }

        /// <summary>Answers the pre-login options: version 15.0.2000, encryption not supported, no MARS.</summary>
        void PreLogin()
        {
            byte[][] options =
            {
                new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, // VERSION
                new byte[] { 2 },                        // ENCRYPTION: not supported
                new byte[] { 0 },                        // INSTOPT: instance matches
                new byte[] { 0, 0, 0, 0 },               // THREADID
                new byte[] { 0 },                        // MARS off
            };
            var head = new MemoryStream();
            var body = new MemoryStream();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                int at = offset + (int)body.Length;
                head.Write(new[] { (byte)i, (byte)(at >> 8), (byte)at, (byte)0, (byte)options[i].Length }, 0, 5);
                body.Write(options[i], 0, options[i].Length);
            }
            head.WriteByte(0xFF);
            body.WriteTo(head);
            _tds.Send(0x04, head.ToArray());
        }

        /// <summary>Takes the initial catalog and packet size from LOGIN7; any SQL login is accepted.</summary>
        void Login(byte[] p)
        {
            Func<int, string> field = at => Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, at), BitConverter.ToUInt16(p, at + 2) * 2);
            int packetSize = BitConverter.ToInt32(p, 8);
            string database = field(68);
            try
            {
                UseDatabase(database.Length > 0 ? database : "master");
                _loginDatabase = _database;
            }
            catch (Exception e)
            {
                Reply(t => { t.Error(4060, "Cannot open database \"" + database + "\" requested by the login. " + e.Message, Server); t.Done(0xFD, Failed, 0, 0); });
                return;
            }
            Console.WriteLine("SqlServer: login " + field(40) + " to " + _database);
            Reply(t =>
            {
                t.EnvChange(1, _database, "master");
                t.EnvChangeBytes(7, TokenWriter.Collation, new byte[0]);
                t.LoginAck("Microsoft SQL Server", 15, 0, 2000);
                t.EnvChange(4, packetSize.ToString(), "4096");
                t.Done(0xFD, 0, 0, 0);
            });
        }

        /// <summary>A pooled connection taken again: back to the login's database, no open transaction.</summary>
        void Reset()
        {
            if (_inTransaction) Exec("ROLLBACK");
            _inTransaction = false;
            _noCount = false;
            if (_database != _loginDatabase) UseDatabase(_loginDatabase);
        }

        void UseDatabase(string name)
        {
            if (name.IndexOfAny(new[] { '/', '\\', '\0', ':' }) >= 0 || name.StartsWith("."))
                throw new ArgumentException("Database '" + name + "' does not exist.");
            // A database with no file gets a new, empty SQLite file here, unlike SQL Server, where
            // USE of a missing database fails with error 911 and a login to one fails with error
            // 4060.
            string file = Directory.GetFiles(_dataDir, "*.db").FirstOrDefault(f =>
                string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)) ?? Path.Combine(_dataDir, name + ".db");
            var db = new SqliteConnection("Data Source=" + file + ";Version=3;Default Timeout=30");
            db.Open();
            if (_db != null) _db.Dispose();
            _db = db;
            _inTransaction = false;
            _database = Path.GetFileNameWithoutExtension(file);
        }

        void Exec(string sql)
        {
            using (var cmd = new SqliteCommand(sql, _db)) cmd.ExecuteNonQuery();
        }

        void Batch(byte[] payload)
        {
            var r = new PayloadReader(payload);
            r.SkipAllHeaders();
            string sql = Encoding.Unicode.GetString(payload, r.Pos, payload.Length - r.Pos);
            Reply(t => { bool ok = Execute(sql, new Dictionary<string, object>(), t, 0xFD); t.Done(0xFD, ok ? 0 : Failed, 0, 0); });
        }

        /// <summary>Runs sp_executesql: the statement, the parameter declarations, then the named values.</summary>
        void Rpc(byte[] payload)
        {
            var r = new PayloadReader(payload);
            var values = new List<KeyValuePair<string, object>>();
            string proc;
            try
            {
                r.SkipAllHeaders();
                int length = r.UShort();
                proc = length == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "?") : r.Unicode(length);
                r.UShort();
                while (r.Pos < payload.Length && payload[r.Pos] < 0x80)
                {
                    string name = r.BVarChar();
                    r.Byte();
                    values.Add(new KeyValuePair<string, object>(name, r.TypedValue()));
                }
            }
            catch (Exception e)
            {
                Reply(t => { t.Error(8000, e.Message, Server); t.Done(0xFE, Failed, 0, 0); });
                return;
            }
            Reply(t =>
            {
                bool ok = false;
                // Only sp_executesql runs; any other procedure gets error 2812 here, even one that
                // SQL Server has.
                if (!string.Equals(proc, "sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0)
                    t.Error(2812, "Could not find stored procedure '" + proc + "'.", Server);
                else
                    ok = Execute(values[0].Value as string ?? "", values.Skip(2).ToDictionary(v => v.Key, v => v.Value), t, 0xFF);
                t.ReturnStatus(ok ? 0 : 1);
                t.Done(0xFE, ok ? 0 : Failed, 0xE0, 0);
            });
        }

        /// <summary>Begin (5), commit (7) and rollback (8) requests of SqlConnection.BeginTransaction.</summary>
        void Transaction(byte[] payload)
        {
            var r = new PayloadReader(payload);
            r.SkipAllHeaders();
            // The isolation level and name that follow a begin request are not read, so the level
            // SqlConnection asked for has no effect here, unlike SQL Server.
            int request = r.UShort();
            Reply(t =>
            {
                try
                {
                    byte[] id = BitConverter.GetBytes(_transactionId);
                    if (request == 5)
                    {
                        Exec("BEGIN");
                        _inTransaction = true;
                        t.EnvChangeBytes(8, BitConverter.GetBytes(++_transactionId), new byte[0]);
                    }
                    else if (request == 7 || request == 8)
                    {
                        if (_inTransaction) Exec(request == 7 ? "COMMIT" : "ROLLBACK");
                        _inTransaction = false;
                        t.EnvChangeBytes(request == 7 ? 9 : 10, new byte[0], id);
                    }
                    else
                        throw new NotSupportedException("Transaction request " + request + " is not supported.");
                    t.Done(0xFD, 0, 0, 0);
                }
                catch (Exception e)
                {
                    t.Error(50000, e.Message, Server);
                    t.Done(0xFD, Failed, 0, 0);
                }
            });
        }

        /// <summary>Runs each statement of a batch; the first failure becomes an error token and stops the batch.</summary>
        bool Execute(string sql, Dictionary<string, object> parameters, TokenWriter t, byte done)
        {
            foreach (string statement in Split(sql))
            {
                try
                {
                    Run(statement, parameters, t, done);
                }
                catch (Exception e)
                {
                    string message = e.Message.Split('\n').Last();
                    Console.WriteLine("SqlServer: " + message + " in: " + statement);
                    // Any failure but a missing table is reported as error 50000, not the number
                    // SQL Server would give.
                    t.Error(message.StartsWith("no such table") ? 208 : 50000, message, Server);
                    t.Done(done, More | Failed, 0, 0);
                    return false;
                }
            }
            return true;
        }

        void Run(string statement, Dictionary<string, object> parameters, TokenWriter t, byte done)
        {
            Match m = Regex.Match(statement, @"^use\s+(\[(?<n>[^\]]+)\]|(?<n>\S+))$", Ci);
            if (m.Success)
            {
                string old = _database;
                UseDatabase(m.Groups["n"].Value);
                t.EnvChange(1, _database, old);
                t.Done(done, More, 0, 0);
                return;
            }
            m = Regex.Match(statement, @"^set\s+(\w+)\s+(on|off)$", Ci);
            if (m.Success)
            {
                // Every SET option but NOCOUNT is accepted and ignored here, whereas SQL Server
                // applies it.
                if (m.Groups[1].Value.Equals("nocount", StringComparison.OrdinalIgnoreCase))
                    _noCount = m.Groups[2].Value.Equals("on", StringComparison.OrdinalIgnoreCase);
                t.Done(done, More, 0, 0);
                return;
            }
            m = Regex.Match(statement, @"^if\s+object_id\s*\(\s*N?'([^']*)'\s*\)\s+is\s+(not\s+)?null\s+((?:'[^']*'|[^'])*?)\s+else\s+(.*)$", Ci | RegexOptions.Singleline);
            if (m.Success)
            {
                bool isNull = !Exists(Rewrite(m.Groups[1].Value));
                Run(isNull != m.Groups[2].Success ? m.Groups[3].Value : m.Groups[4].Value, parameters, t, done);
                return;
            }
            m = Regex.Match(statement, @"^exec(ute)?\s+sp_executesql\s+N?'((?:[^']|'')*)'\s*(,\s*N?'(?:[^']|'')*'\s*)?(,(.*))?$", Ci | RegexOptions.Singleline);
            if (m.Success)
            {
                var inner = new Dictionary<string, object>();
                foreach (Match a in Regex.Matches(m.Groups[5].Value, @"(@\w+)\s*=\s*(@\w+|N?'(?:[^']|'')*'|[^,\s]+)"))
                {
                    string v = a.Groups[2].Value;
                    inner[a.Groups[1].Value] = v.StartsWith("@") ? (parameters.ContainsKey(v) ? parameters[v] : null)
                        : Regex.Replace(v, @"^N?'|'$", "").Replace("''", "'");
                }
                foreach (string s in Split(m.Groups[2].Value.Replace("''", "'"))) Run(s, inner, t, done);
                return;
            }
            string sql = Rewrite(statement);
            if (Regex.IsMatch(sql, @"\bsysdatabases\b", Ci)) FillDatabases();
            using (var cmd = new SqliteCommand(sql, _db))
            {
                foreach (var p in parameters)
                    if (Regex.IsMatch(sql, Regex.Escape(p.Key) + @"\b", Ci))
                        cmd.Parameters.Add(new SqliteParameter(p.Key, p.Value ?? DBNull.Value));
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.FieldCount > 0)
                    {
                        int rows = SendRows(reader, t);
                        t.Done(done, More | (_noCount ? 0 : Count), 0xC1, rows);
                        return;
                    }
                    m = Regex.Match(statement, @"^(insert|update|delete)\b", Ci);
                    int command = !m.Success ? 0 : m.Value.ToLower() == "insert" ? 0xC3 : m.Value.ToLower() == "delete" ? 0xC4 : 0xC5;
                    t.Done(done, More | (m.Success && !_noCount ? Count : 0), command, m.Success ? reader.RecordsAffected : 0);
                }
            }
        }

        /// <summary>Whether a table (or the database list) of that name exists, for OBJECT_ID.</summary>
        bool Exists(string name)
        {
            name = name.Trim('[', ']');
            if (name.Equals("sysdatabases", StringComparison.OrdinalIgnoreCase)) return true;
            using (var cmd = new SqliteCommand("SELECT COUNT(*) FROM sqlite_master WHERE name = @n COLLATE NOCASE", _db))
            {
                cmd.Parameters.Add(new SqliteParameter("@n", name));
                return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            }
        }

        /// <summary>Sends column metadata and rows; each column's TDS type follows the values SQLite returned.</summary>
        static int SendRows(SqliteDataReader reader, TokenWriter t)
        {
            int n = reader.FieldCount;
            var names = new string[n];
            var declared = new string[n];
            var kinds = new Kind?[n];
            var scales = new int[n];
            for (int i = 0; i < n; i++)
            {
                names[i] = reader.GetName(i);
                declared[i] = reader.GetDataTypeName(i);
            }
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[n];
                for (int i = 0; i < n; i++)
                {
                    object v = reader.IsDBNull(i) ? null : ValueOf(reader, i);
                    row[i] = v;
                    if (v == null) continue;
                    Kind k = Tds.KindOf(v, (declared[i] ?? "").ToUpperInvariant().Contains("BIGINT"));
                    kinds[i] = kinds[i] == null ? k : Tds.Widen(kinds[i].Value, k);
                    if (v is decimal) scales[i] = Math.Max(scales[i], (decimal.GetBits((decimal)v)[3] >> 16) & 0xFF);
                }
                rows.Add(row);
            }
            Kind[] final = kinds.Select((k, i) => k ?? Tds.KindOfDeclared(declared[i])).ToArray();
            t.ColMetadata(names, final, scales);
            foreach (var row in rows) t.Row(row, final, scales);
            return rows.Count;
        }

        /// <summary>SQLite's value, or its text where the declared type cannot hold it (e.g. a bad date).</summary>
        static object ValueOf(SqliteDataReader reader, int i)
        {
            try
            {
                return reader.GetValue(i);
            }
            catch (FormatException)
            {
                return reader.GetString(i);
            }
        }

        /// <summary>Fills a per-connection table with the database files, for sys.databases and sysdatabases.</summary>
        void FillDatabases()
        {
            Exec("CREATE TEMP TABLE IF NOT EXISTS sysdatabases (name TEXT, dbid INT, crdate DATETIME, database_id INT, create_date DATETIME); DELETE FROM sysdatabases");
            int id = 0;
            foreach (string file in Directory.GetFiles(_dataDir, "*.db").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                using (var cmd = new SqliteCommand("INSERT INTO sysdatabases VALUES (@n, @i, @c, @i, @c)", _db))
                {
                    cmd.Parameters.Add(new SqliteParameter("@n", Path.GetFileNameWithoutExtension(file)));
                    cmd.Parameters.Add(new SqliteParameter("@i", ++id));
                    cmd.Parameters.Add(new SqliteParameter("@c", File.GetCreationTime(file)));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Splits a batch at semicolons outside literals and brackets, and splits off a leading
        /// <c>USE name</c> that T-SQL lets stand without a semicolon.</summary>
        static IEnumerable<string> Split(string sql)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            char quote = '\0';
            foreach (char c in sql)
            {
                if (quote != '\0') { if (c == quote) quote = '\0'; }
                else if (c == '\'' || c == '"') quote = c;
                else if (c == '[') quote = ']';
                else if (c == ';') { parts.Add(current.ToString()); current.Clear(); continue; }
                current.Append(c);
            }
            parts.Add(current.ToString());
            foreach (string part in parts)
            {
                string rest = part.Trim();
                Match m;
                while ((m = Regex.Match(rest, @"^(use\s+(\[[^\]]+\]|[^\s\[]+))\s+(?=\S)", Ci)).Success)
                {
                    yield return m.Groups[1].Value;
                    rest = rest.Substring(m.Length);
                }
                if (rest.Length > 0) yield return rest;
            }
        }

        /// <summary>Turns the T-SQL idioms the callers use into SQLite; <c>TOP n</c> becomes <c>LIMIT n</c>.</summary>
        static string Rewrite(string statement)
        {
            string[] parts = statement.Split('\'');
            string limit = null;
            for (int i = 0; i < parts.Length; i += 2)
            {
                string p = parts[i];
                if (i + 1 < parts.Length && Regex.IsMatch(p, @"(^|\W)N$", Ci)) p = p.Substring(0, p.Length - 1);
                p = Regex.Replace(p, @"\bselect\s+(distinct\s+)?top\s*\(?\s*(\d+)\s*\)?", x =>
                {
                    limit = x.Groups[2].Value;
                    return "SELECT " + x.Groups[1].Value;
                }, Ci);
                foreach (string[] rule in Rules) p = Regex.Replace(p, rule[0], rule[1], Ci);
                parts[i] = p;
            }
            string sql = string.Join("'", parts);
            return limit == null ? sql : sql + " LIMIT " + limit;
        }
    }
}
