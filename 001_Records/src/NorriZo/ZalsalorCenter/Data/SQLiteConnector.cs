using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace NorriZo.ZalsalorCenter.Data
{
    /// <summary>
    /// The server's local SQLite store. Every call opens the database file given to
    /// InitSQLiteConnector; calls from the client threads are serialised.
    /// </summary>
    public static class SQLiteConnector
    {
        private static readonly object syncRoot = new object();
        private static string connectionString;

        /// <summary>
        /// Sets the database file; the password is used only where one is given. The log tables
        /// are created where missing.
        /// </summary>
        public static void InitSQLiteConnector(string databaseFile, string password)
        {
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder { DataSource = databaseFile };
            if (!string.IsNullOrEmpty(password))
                builder.Password = password;
            connectionString = builder.ToString();

            ExecSQL("CREATE TABLE IF NOT EXISTS CONNECTLOG (ID INTEGER PRIMARY KEY AUTOINCREMENT, DATUM TEXT, MELDUNG TEXT)");
            ExecSQL("CREATE TABLE IF NOT EXISTS ERRORLOG (ID INTEGER PRIMARY KEY AUTOINCREMENT, DATUM TEXT, MELDUNG TEXT)");
        }

        /// <summary>
        /// A single numeric value (e.g. COUNT) is returned as it is; otherwise the number of rows
        /// a query returns, or the rows a statement changed.
        /// </summary>
        public static int ExecSQLint(string sql)
        {
            return Run(sql, command =>
            {
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    if (reader.FieldCount == 0)
                        return reader.RecordsAffected;
                    int rows = 0;
                    object single = null;
                    while (reader.Read())
                    {
                        if (rows++ == 0 && reader.FieldCount == 1)
                            single = reader.GetValue(0);
                    }
                    if (rows == 1 && (single is long || single is int || single is double))
                        return Convert.ToInt32(single);
                    return rows;
                }
            });
        }

        /// <summary>
        /// The first column of the first row as text; an empty string where there is none.
        /// </summary>
        public static string ExecSQLstring(string sql)
        {
            return Run(sql, command =>
            {
                object value = command.ExecuteScalar();
                return value == null || value == DBNull.Value ? "" : value.ToString();
            });
        }

        public static int ExecSQL(string sql)
        {
            return Run(sql, command => command.ExecuteNonQuery());
        }

        /// <summary>
        /// One list of texts per row; with withHeader the column names come first.
        /// </summary>
        public static List<List<string>> GetSqlAsStringArray(string sql, bool withHeader)
        {
            return Run(sql, command =>
            {
                List<List<string>> rows = new List<List<string>>();
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    if (withHeader)
                    {
                        List<string> header = new List<string>();
                        for (int i = 0; i < reader.FieldCount; i++)
                            header.Add(reader.GetName(i));
                        rows.Add(header);
                    }
                    while (reader.Read())
                    {
                        List<string> row = new List<string>();
                        for (int i = 0; i < reader.FieldCount; i++)
                            row.Add(reader.IsDBNull(i) ? "" : reader.GetValue(i).ToString());
                        rows.Add(row);
                    }
                }
                return rows;
            });
        }

        public static void InsertConnectLog(string message)
        {
            InsertLog("CONNECTLOG", message);
        }

        public static void InsertErrorLog(string message)
        {
            InsertLog("ERRORLOG", message);
        }

        private static void InsertLog(string table, string message)
        {
            Run("INSERT INTO " + table + " (DATUM, MELDUNG) VALUES (@datum, @meldung)", command =>
            {
                command.Parameters.AddWithValue("@datum", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                command.Parameters.AddWithValue("@meldung", message);
                return command.ExecuteNonQuery();
            });
        }

        private static T Run<T>(string sql, Func<SqliteCommand, T> action)
        {
            if (connectionString == null)
                throw new InvalidOperationException("SQLiteConnector.InitSQLiteConnector was not called.");
            lock (syncRoot)
            {
                using (SqliteConnection connection = new SqliteConnection(connectionString))
                using (SqliteCommand command = new SqliteCommand(sql, connection))
                {
                    connection.Open();
                    return action(command);
                }
            }
        }
    }
}
