// Stand-in for the DATEV framework's connection manager (Datev.Framework.Data), which hands out
// connections to the DATEV SQL databases. Here the server and login come from the appSettings
// key "DatevSqlConnectionString"; the database (Initial Catalog) is named after the database
// file asked for, without its extension.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using Datev.Framework.ConfigurationModel;

namespace Datev.Framework.Data
{
    /// <summary>
    /// Registers database connections under generated keys and hands them out.
    /// </summary>
    public interface IConnectionManager
    {
        string AddNewGenerateKey(string componentId, string componentKey, string databaseFile, string databaseUser);

        T Get<T>(string key) where T : class;
    }

    /// <summary>
    /// A connection to a DATEV SQL database.
    /// </summary>
    public interface IDatevSqlConnection
    {
        SqlConnection Connection { get; }
    }

    /// <summary>
    /// Connection manager reading the server from the configuration profile.
    /// </summary>
    public class ConnectionManager : IConnectionManager
    {
        /// <summary>
        /// The appSettings key holding the connection string of the SQL server.
        /// </summary>
        public const string ConnectionStringSetting = "DatevSqlConnectionString";

        /// <summary>
        /// The only component key (provider) served.
        /// </summary>
        public const string SqlServerComponentKey = "Microsoft SQL Server";

        private readonly AppConfigProfile profile;
        private readonly string applicationName;
        private readonly Dictionary<string, string> databaseFiles = new Dictionary<string, string>();

        public ConnectionManager(AppConfigProfile profile, string applicationName)
        {
            this.profile = profile;
            this.applicationName = applicationName;
        }

        /// <summary>
        /// Registers a database file and returns its key; the same arguments give the same key.
        /// </summary>
        public string AddNewGenerateKey(string componentId, string componentKey, string databaseFile, string databaseUser)
        {
            if (string.IsNullOrEmpty(componentId))
                throw new ArgumentException("No component id given.", "componentId");
            if (!string.Equals(componentKey, SqlServerComponentKey, StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Component key not served: " + componentKey);
            if (string.IsNullOrEmpty(Path.GetFileNameWithoutExtension(databaseFile)))
                throw new ArgumentException("No database file given.", "databaseFile");

            string key = componentId + "|" + componentKey + "|" + databaseFile + "|" + databaseUser;
            databaseFiles[key] = databaseFile;
            return key;
        }

        /// <summary>
        /// A new connection object for the key (not opened).
        /// </summary>
        public T Get<T>(string key) where T : class
        {
            string databaseFile;
            if (key == null || !databaseFiles.TryGetValue(key, out databaseFile))
                throw new KeyNotFoundException("No connection registered under key: " + key);
            if (!typeof(T).IsAssignableFrom(typeof(DatevSqlConnection)))
                throw new NotSupportedException("Connection type not served: " + typeof(T).FullName);

            string connectionString = profile.GetValue(ConnectionStringSetting);
            if (string.IsNullOrEmpty(connectionString))
                throw new ConfigurationErrorsException("The appSettings key " + ConnectionStringSetting + " is not set.");

            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
            builder.InitialCatalog = Path.GetFileNameWithoutExtension(databaseFile);
            if (!string.IsNullOrEmpty(applicationName))
                builder.ApplicationName = applicationName;
            return new DatevSqlConnection(new SqlConnection(builder.ConnectionString)) as T;
        }
    }

    /// <summary>
    /// Holds the SQL connection handed out by <see cref="ConnectionManager"/>.
    /// </summary>
    public class DatevSqlConnection : IDatevSqlConnection
    {
        public DatevSqlConnection(SqlConnection connection)
        {
            Connection = connection;
        }

        public SqlConnection Connection { get; private set; }
    }
}
