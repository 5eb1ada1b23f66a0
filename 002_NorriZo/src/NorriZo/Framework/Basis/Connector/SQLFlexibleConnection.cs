/*
 * Runs ad-hoc SQL against a SQL Server database named by one connection string. It returns the
 * result as a DataTable, a scalar string or int, a row count, or nested string arrays and lists.
 * No connection is kept between calls: each method opens its own through openConnection and
 * disposes it before returning, so the string is the only shared state. Setting that string,
 * including through the constructor, opens and closes a connection at once to check it. Every
 * command runs with CommandTimeout 0, which removes the time limit.
 */
using NorriZo.Framework.Basis.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace NorriZo.Framework.Basis.Connector
{
    public class SQLFlexibleConnection
    {
        private string _ConnectionString;

        public SQLFlexibleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }
        
        public string ConnectionString
        {
            get
            {
                return _ConnectionString;
            }
            set
            {
                // Assigning the string opens a test connection at once, so a malformed string or an
                // unreachable server throws here, including from the constructor.
                _ConnectionString = value;
                openConnection().Dispose();
            }
        }

        /// <summary>
        /// Returns a connection that is already open; the caller owns it and disposes it through
        /// using. A bad string or an unreachable server surfaces as an exception from Open.
        /// </summary>
        private SqlConnection openConnection()
        {
            SqlConnection connection = new SqlConnection();
            connection.ConnectionString = ConnectionString;
            connection.Open();

            return connection;
        }

        public DataTable GetSqlAsDataTable(string sql, string TableName = null)
        {
            using (SqlConnection connection = openConnection())
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    // Zero means no time limit, so a long-running query blocks the caller until it
                    // finishes.
                    cmd.CommandTimeout = 0;
                    cmd.Connection = connection;
                    cmd.CommandText = sql;

                    DataTable m_tbl = new DataTable();
                    // The adapter builds its own select command from the same text on the open
                    // connection. Fill loads the first result set and leaves the connection open
                    // for the using block to close.
                    SqlDataAdapter adapter = new SqlDataAdapter(sql, connection);
                    adapter.Fill(m_tbl);
                    if (TableName != null)
                        m_tbl.TableName = TableName;
                    return m_tbl;
                }
            }
        }
        public string GetSqlAsString(string sql)
        {
            using (SqlConnection connection = openConnection())
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.CommandTimeout = 0;
                    cmd.Connection = connection;
                    cmd.CommandText = sql;

                    // ExecuteScalar gives the first column of the first row. It is null when no
                    // rows come back, so this method returns null. A SQL NULL arrives as DBNull,
                    // whose ToString is an empty string.
                    object returnValue = cmd.ExecuteScalar();
                    if (returnValue != null)
                        return returnValue.ToString();
                    return null;
                }
            }
        }
        public int ExecuteSql(string sql)
        {
            using (SqlConnection connection = openConnection())
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandTimeout = 0;
                cmd.Connection = connection;
                cmd.CommandText = sql;
                // Returns the row count reported by ExecuteNonQuery, which is -1 for statements
                // that affect no rows, such as a SELECT.
                return cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Runs the statements in list order inside one transaction on one connection. Either all
        /// take effect, or on the first exception all are rolled back and the exception is
        /// rethrown. Blank and whitespace-only entries are dropped first; if nothing remains, no
        /// connection is opened. Example: {"UPDATE …", "  ", "DELETE …"} runs two commands.
        /// </summary>
        public void ExecuteTransactionSql(List<string> sql)
        {
            // Skip Empty Lines

            if (sql.Where(c => !string.IsNullOrWhiteSpace(c)).Count() == 0)
                return;
            sql = sql.Where(c => !string.IsNullOrWhiteSpace(c)).ToList();

            // Start Transaction

            SqlTransaction transaction = null;
            using (SqlConnection connection = openConnection())
            {
                try
                {
                    transaction = connection.BeginTransaction();
                    foreach (string command in sql)
                    {
                        using (SqlCommand cmd = new SqlCommand(command, connection, transaction))
                        {
                            cmd.CommandTimeout = 0;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    // The transaction is still null if BeginTransaction failed, and then there is
                    // nothing to roll back.
                    if (transaction != null)
                        transaction.Rollback();
                    throw e;
                }
            }
        }
        public int GetSqlAsInt(string sql)
        {
            using (SqlConnection connection = openConnection())
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandTimeout = 0;
                cmd.Connection = connection;
                cmd.CommandText = sql;

                object returnValue = cmd.ExecuteScalar();
                if (returnValue != null)
                {
                    // Picks the cast by the boxed runtime type. Int32 is unboxed directly. Int64,
                    // for example from COUNT_BIG, is unboxed as long and then narrowed to int. Any
                    // other type goes through the direct int unbox.
                    return returnValue.GetType().Name == "Int32" ? (int)returnValue : returnValue.GetType().Name == "Int64" ? (int)(Int64)returnValue : (int)returnValue;
                }
                // An empty result set gives 0, which the caller sees the same as a stored 0.
                return 0;
            }
        }
        public string[][] getSQLAsStringArray(string sql)
        {
            using (SqlConnection connection = openConnection())
            using (SqlCommand command = new SqlCommand())
            {
                command.CommandTimeout = 0;
                command.Connection = connection;
                command.CommandText = sql;
                List<string[]> array = new List<string[]>();
                if (connection.State == System.Data.ConnectionState.Closed)
                {
                    connection.Open();
                }
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A row is kept only if it has at least one field, and
                        // getSQLAsStringListReturnFirstValueOnly relies on this when it reads
                        // index 0.
                        if (reader.FieldCount <= 0)
                            continue;
                        string[] strings = new string[reader.FieldCount];
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // Each cell is turned into text with ToString, so DBNull becomes an
                            // empty string, and dates and decimals follow the current culture's
                            // format.
                            strings[i] = reader[i].ToString();
                        }
                        array.Add(strings);
                    }
                }
                return array.ToArray();
            }
        }
        public List<List<string>> getSQLAsStringList(string sql)
        {
            using(SqlConnection connection = openConnection())
            using (SqlCommand command = new SqlCommand())
            {
                command.CommandTimeout = 0;
                command.Connection = connection;
                command.CommandText = sql;
                List<List<string>> returnThis = new List<List<string>>();
                if (connection.State == System.Data.ConnectionState.Closed)
                    connection.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    // Read Each Line
                    while (reader.Read())
                    {
                        List<string> thisLine = new List<string>();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            if (reader.GetValue(i) != null)

                                thisLine.Add(reader.GetValue(i).ToString());
                            else
                            {
                                thisLine.Add("");
                            }
                        }
                        returnThis.Add(thisLine);
                    }
                }
                return returnThis;
            }
        }
        /// <summary>
        /// Collects the first column of each row in reader order. Example: rows (1,'a') and (2,'b')
        /// give ["1", "2"].
        /// </summary>
        public List<string> getSQLAsStringListReturnFirstValueOnly(string sql)
        {
            var r = getSQLAsStringArray(sql);
            List<string> returnThis = new List<string>();
            for (int i = 0; i < r.Length; i++)
            {
                returnThis.Add(r[i][0]);
            }
            return returnThis;
        }



        public string executeSQLwithOutput(string sql)
        {
            using (SqlConnection connection = openConnection())
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.CommandTimeout = 0;
                cmd.Connection = connection;
                cmd.CommandText = sql;
                // With no rows, ExecuteScalar returns null and ToString throws
                // NullReferenceException. Unlike GetSqlAsString, an empty result here ends in an
                // exception, not null.
                return cmd.ExecuteScalar().ToString();
            }
        }

    }


}
