using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using NorriZo.Framework.Basis.Extensions;
using NorriZo.Framework.Basis.Utilities;

namespace NorriZo.Framework.Basis.Connector
{
	/// <summary>
	/// This Component make it possible to connect to sql datebase with the
	/// connection settings stored in an INI file
	/// </summary>
	public class SqlConnector : ZalsalorGenericConnector
	{

		private readonly IniReader _ini;

		private List<string> _sqlHistoryLog;

		/// <summary>
		/// Instanciate a new instance of the SqlConnector
		/// </summary>
		public SqlConnector(bool appdata = true)
		{
			
			System.Reflection.Assembly entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
			
			// appdata picks the per-user AppData folder or the entry assembly folder. The latter
			// throws when there is no entry assembly.
			if (appdata)
			{
				_ini = new IniReader(System.Windows.Forms.Application.LocalUserAppDataPath + @"\SqlConnect.ini");
			}
			else
			{
				_ini = new IniReader(new System.IO.FileInfo(entryAssembly.Location).Directory + @"\SqlConnect.ini");

			}

			// All keys below are read and written in the Connection section.
			_ini.Section = @"Connection";
		}

		public override List<string> SqlHistoryLog { get => _sqlHistoryLog; set => _sqlHistoryLog = value; }

		/// <summary>
		/// Concatenates and returns the ConnectionString for this instance
		/// </summary>
		public override string ConnectionString
		{
			get
			{
				// Example: Server=SRV\SQLEXPRESS;Database=Akten;User Id
				// =sa;Password=x;Trusted_Connection = False. The backslash is always inserted,
				// even when Instance is empty.
				var connectionString =
					@"Server={0}\{1};Database={2};User Id ={3};Password={4};Trusted_Connection = {5}";
				// Assigning DBUser is a side effect of reading this string, so DBUser matches the
				// INI user only after this getter has run.
				DBUser = Username;
				return string.Format(connectionString, Server, Instance, Database, Username, Password,
					TrustedConnection);
			}
		}

		/// <summary>
		/// Set or Get the Server Name of your SQL Connection
		/// </summary>
		public string Server
		{
			// Every value is stored encrypted with the same key, so writing through these setters
			// keeps the file readable by the getters.
			get { return _ini.ReadString(@"Server").DecryptAES128(@"<encryption-key>"); }
			set { _ini.Write(@"Server", value.EncryptAES128(@"<encryption-key>")); }
		}

		/// <summary>
		/// Set or Get the Instance Name of your SQL Connection
		/// </summary>
		public string Instance
		{
			get { return _ini.ReadString(@"Instance").DecryptAES128(@"<encryption-key>"); }
			set { _ini.Write(@"Instance", value.EncryptAES128(@"<encryption-key>")); }
		}

		/// <summary>
		/// Set or Get the Database of your SQL Connection
		/// </summary>
		public string Database
		{
			get { return _ini.ReadString(@"Database").DecryptAES128(@"<encryption-key>"); }
			set { _ini.Write(@"Database", value.EncryptAES128(@"<encryption-key>")); }
		}

		/// <summary>
		/// Set or Get the User of your SQL Connection
		/// </summary>
		public string Username
		{
			get { return _ini.ReadString(@"Username").DecryptAES128(@"<encryption-key>"); }
			set { _ini.Write(@"Username", value.EncryptAES128(@"<encryption-key>")); }
		}

		/// <summary>
		/// Set or Get the Password of your SQL Connection
		/// </summary>
		public string Password
		{
			get { return _ini.ReadString(@"Password").DecryptAES128(@"<encryption-key>"); }
			set { _ini.Write(@"Password", value.EncryptAES128(@"<encryption-key>")); }
		}

		/// <summary>
		/// Set or Get if the restablished SQL Connection should be via a trusted user
		/// </summary>
		public bool TrustedConnection
		{
			// Only the exact decrypted text True counts as true, and bool.ToString in the setter
			// writes that form.
			get { return _ini.ReadString(@"TrustedConnection").DecryptAES128(@"<encryption-key>") == @"True"; }
			set
			{
				_ini.Write(@"TrustedConnection",
					value.ToString().EncryptAES128(@"<encryption-key>"));
			}
		}

		/// <summary>
		/// Get all Databases of the defined SQL Instance. In addition you should have
		/// specified a Server and a valid login account
		/// </summary>
		public List<string> Databases
		{
			get
			{
				// Opens the connection if needed and leaves it open afterwards.
				if (Connection.State != ConnectionState.Open)
					Connection.Open();

				List<string> databases = new List<string>();
				foreach (DataRow row in Connection.GetSchema(@"Databases").Rows)
					databases.Add(row[0].ToString());

				return databases;
			}
		}

	}
}
