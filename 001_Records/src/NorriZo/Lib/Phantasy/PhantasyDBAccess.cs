using System;
using System.Data.SqlClient;
using NorriZo.Framework.Basis.Connector;

namespace NorriZo.Lib.Phantasy
{
    /// <summary>
    /// The server's access to the case-file database and its session settings. Queries go to the
    /// SQL Server that the ODBC settings of PhantasyWrapper name; statements and folders go
    /// through the case-file host.
    /// </summary>
    public static class PhantasyDBAccess
    {
        private static string connectionString;

        public static string sTextPath { get; set; } = "";

        public static string SelectedMappingLw { get; set; } = "";

        public static string SelectedHomeDrive { get; set; } = "";

        public static string SelectedHomeDir { get; set; } = "";

        public static bool bIsTerminalServer { get; set; }

        public static bool DMSAktiv { get; set; }

        /// <summary>
        /// Builds the connection to the case-file database from the ODBC settings.
        /// </summary>
        public static void Init()
        {
            connectionString = new SqlConnectionStringBuilder
            {
                DataSource = PhantasyWrapper.GetSQLServerInstance(),
                InitialCatalog = PhantasyWrapper.ODBC_DATABASE,
                UserID = PhantasyWrapper.ODBC_ACCOUNT,
                Password = PhantasyWrapper.ODBC_PASSWORD
            }.ConnectionString;
        }

        /// <summary>
        /// One array per row with one text per column; errors reach the caller.
        /// </summary>
        public static string[][] GetSqlAsStringArray(string sql)
        {
            if (connectionString == null)
                Init();
            return new SQLFlexibleConnection(connectionString).getSQLAsStringArray(sql);
        }

        /// <summary>
        /// As GetSqlAsStringArray, but null where the query fails.
        /// </summary>
        public static string[][] GetSQLAsString(string sql)
        {
            try
            {
                return GetSqlAsStringArray(sql);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool ExecuteSQL(string sql)
        {
            return PhantasyWrapper.ExecuteSQL(sql);
        }

        public static string GetPhantasyTextFolder(string registerNr, string standortO)
        {
            return PhantasyWrapper.GetPhantasyTextFolder(Convert.ToInt32(registerNr), Convert.ToInt32(standortO));
        }

        public static string GetRegisterNrAsString(string registerNr)
        {
            return PhantasyWrapper.MatterNrIntToStr(Convert.ToInt32(registerNr));
        }
    }
}
