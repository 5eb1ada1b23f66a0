using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using Datev.Framework.ApplicationModel;
using Datev.Framework.Data;
using Datev.Framework.WorkItemModel;

namespace Support
{
	/// <summary>
	/// Connector Class for Datev
	/// </summary>
	internal class DatevApplication : Application<WorkItem>
	{

		private IConnectionManager connectionService;
		private IDatevSqlConnection _conn;
		internal SqlConnection sqlConnection;
		private string dbKey = string.Empty;

		internal string componentId;
		internal string componentKey;
		internal string databaseFile;
		internal string databaseUser;

		/// <summary>
		/// Creates a new instance of the Datev Connection
		/// </summary>
		/// <param name="datevUser">Datev-DB User Company</param>
		/// <param name="componenId">Datev-DB User Component</param>
		/// <param name="databaseFileName">Datev-DB File</param>
		public DatevApplication(string datevUser = @"D_PCDB_USER", string componenId = @"B0000009", string databaseFileName = @"NUKODB2.MDF")
		{
			// Setup.Name follows the entry assembly name, or the hosting site name when there is
			// no entry assembly. Under the Visual Studio host it uses the same truncated friendly
			// name as RunOnceInternal.
			if (!AppDomain.CurrentDomain.FriendlyName.Contains(".vshost."))
			{
				if (System.Reflection.Assembly.GetEntryAssembly() != null)
				{
					Setup.Name = System.Reflection.Assembly.GetEntryAssembly().GetName().Name;
				}
				else
				{
					Setup.Name = System.Web.Hosting.HostingEnvironment.SiteName;
				}

			}
			else
			{
				Setup.Name = AppDomain.CurrentDomain.FriendlyName.Substring(0, AppDomain.CurrentDomain.FriendlyName.IndexOf(@".vshost.") + 5);
			}


			componentId = componenId;
			// The component key is fixed, and only component id, file and user vary per instance.
			componentKey = @"Microsoft SQL Server";
			databaseFile = databaseFileName;
			databaseUser = datevUser;
			ConfigurationProfile = new Datev.Framework.ConfigurationModel.AppConfigProfile();
		}


		/// <summary>
		/// On starting the C# Application we
		/// try to establish a connection using the Datev Db Connection Manager
		/// </summary>
		protected override void Start()
		{
			// Cleared first, so a failed lookup leaves null rather than an earlier connection.
			sqlConnection = null;
			connectionService = RootWorkItem.Services.Get<IConnectionManager>();
			// The file name is upper-cased before the key is generated, so callers may pass any
			// casing, as the Selected* properties do.
			dbKey = connectionService.AddNewGenerateKey(componentId, componentKey, databaseFile.ToUpper(), databaseUser);
			_conn = connectionService.Get<IDatevSqlConnection>(dbKey);
			sqlConnection = _conn.Connection;
		}



	}
}
