using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace NorriZo.Framework.Basis.Connector
{
    /// <summary>
    /// Base of the SQL connectors: the helpers run on Connection, which is built from
    /// ConnectionString unless a subclass hands in its own. With LogSql on, every statement is
    /// added to SqlHistoryLog.
    /// </summary>
    public class ZalsalorGenericConnector
    {
        private SqlConnection _connection;

        public virtual string ConnectionString { get; set; }

        public virtual List<string> SqlHistoryLog { get; set; } = new List<string>();

        public string DBUser { get; set; }

        public bool LogSql { get; set; }

        /// <summary>
        /// The connection, created from ConnectionString on first use and opened where closed.
        /// </summary>
        public virtual SqlConnection Connection
        {
            get
            {
                if (_connection == null)
                    _connection = new SqlConnection(ConnectionString);
                if (_connection.State != ConnectionState.Open)
                    _connection.Open();
                return _connection;
            }
            set { _connection = value; }
        }

        /// <summary>
        /// The first column of the first row as int; no row gives 0.
        /// </summary>
        public int GetSqlAsInt(string sql)
        {
            using (SqlCommand cmd = CreateCommand(sql))
            {
                object value = cmd.ExecuteScalar();
                return value == null || value == System.DBNull.Value ? 0 : System.Convert.ToInt32(value);
            }
        }

        public DataTable GetSqlAsDataTable(string sql, string tableName = null)
        {
            using (SqlCommand cmd = CreateCommand(sql))
            using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
            {
                DataTable table = tableName == null ? new DataTable() : new DataTable(tableName);
                adapter.Fill(table);
                return table;
            }
        }

        private SqlCommand CreateCommand(string sql)
        {
            if (LogSql)
            {
                if (SqlHistoryLog == null)
                    SqlHistoryLog = new List<string>();
                SqlHistoryLog.Add(sql);
            }
            return new SqlCommand(sql, Connection) { CommandTimeout = 0 };
        }
    }
}
