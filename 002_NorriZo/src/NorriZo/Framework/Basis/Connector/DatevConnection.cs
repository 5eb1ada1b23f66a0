using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Support;
using Datev.Framework.Data;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Windows.Forms;

namespace NorriZo.Framework.Basis.Connector
{

	/// <summary>
	/// This Component make it possible to connect to a Datev sql datebase
	/// by using the Datev connection manager
	/// </summary>
	public class DatevConnection : ZalsalorGenericConnector
	{

		private DatevApplication objInternalConnection;

		/// <summary>
		/// Instanciate a new instance of the DatevConnector
		/// </summary>
		public DatevConnection(string datevUser = @"D_PCDB_ADMIN", string componenId = @"B0000009", string databaseFileName = @"NUKODB2.MDF")
		{
			// Outside development state this throws before any connection is made, so every static
			// Selected* property below returns null (or 0) in that case.
			if (!DevelopmentState)
			{
				Assembly execAssembly = Assembly.GetExecutingAssembly();
				Assembly entryAssembly = Assembly.GetEntryAssembly();

				Module execAssemblyAsModule = execAssembly.GetModules().First();
				Module entryAssemblyAsModule = entryAssembly.GetModules().First();

				X509Certificate execAssemblyCrte = execAssemblyAsModule.GetSignerCertificate();
				X509Certificate entryAssmeblyCrte = entryAssemblyAsModule.GetSignerCertificate();

				// The message names both assemblies, their first modules and their signer
				// subjects, so the rejected caller can be identified from the exception text
				// alone.
				string txt = @"You are not allowed to use the DatevConnection class! This is strictly forbidden!" + Assembly.GetExecutingAssembly() + Environment.NewLine;
				txt += @"Entry assembly: " + Assembly.GetEntryAssembly() + Environment.NewLine;
				txt += @"Executing module: " + execAssembly.GetModules().First().FullyQualifiedName + Environment.NewLine;
				txt += @"Entry module: " + entryAssembly.GetModules().First().FullyQualifiedName + Environment.NewLine;
				txt += @"Executing assembly signer: " + (execAssemblyCrte == null ? @"But I don't know because the Exe is not signed with a public key!" : execAssemblyCrte.Subject) + Environment.NewLine;
				txt += @"Entry assembly signer: " + (entryAssmeblyCrte == null ? @"But I don't know because the Exe is not signed with a public key!" : entryAssmeblyCrte.Subject) + Environment.NewLine;

				AccessViolationException exceptor = new AccessViolationException(txt);
				throw exceptor;
			}

			// The Connection getter relies on sqlConnection, which DatevApplication.Start assigns
			// through the Datev connection manager.
			SqlHistoryLog = new List<string>();
			LogSql = false;
			objInternalConnection = new DatevApplication(datevUser, componenId, databaseFileName);
			objInternalConnection.Run();
		}

		/// <summary>
		/// True under the Visual Studio hosting process, or when a signer subject contains a fixed
		/// company name. Cases in order: both assemblies share one signer; only the entry assembly
		/// is signed; there is no entry assembly but the process main module declares a fixed
		/// company name.
		/// </summary>
		private bool DevelopmentState
		{
			get
			{
				// A domain name containing .vshost. means the debugger hosting process, and no
				// signature check is made there.
				if (AppDomain.CurrentDomain.FriendlyName.Contains(@".vshost.")) return true;

				Assembly execAssembly = Assembly.GetExecutingAssembly();
				Assembly entryAssembly = Assembly.GetEntryAssembly();

				Module execAssemblyAsModule = execAssembly != null ? execAssembly.GetModules().First() : null;
				Module entryAssemblyAsModule = entryAssembly != null ? entryAssembly.GetModules().First() : null;

				X509Certificate execAssemblyCrte = execAssembly != null ? execAssemblyAsModule.GetSignerCertificate() : null;

				X509Certificate entryAssmeblyCrte = entryAssemblyAsModule != null ? entryAssemblyAsModule.GetSignerCertificate() : null;

				// If the module reports no signer, the file on disk is read instead.
				// CreateFromSignedFile throws for an unsigned file, and that exception leaves this
				// getter and the constructor.
				if (entryAssmeblyCrte == null && entryAssemblyAsModule != null && (entryAssemblyAsModule.Assembly != null && entryAssemblyAsModule.Assembly.Location != null))
				{
					entryAssmeblyCrte = X509Certificate.CreateFromSignedFile(entryAssemblyAsModule.Assembly.Location);
				}

				// Certificate Equals compares issuer and serial number, so both assemblies must
				// carry the same signer.
				if (execAssemblyCrte != null && execAssemblyCrte.Equals(entryAssmeblyCrte))
				{
					return execAssemblyCrte.Subject.ToUpper().Contains(@"EXAMPLECORP");
				}
				else if (execAssemblyCrte == null && entryAssmeblyCrte != null)
				{
					return entryAssmeblyCrte.Subject.ToUpper().Contains(@"EXAMPLECORP");
				}
				else if (entryAssemblyAsModule == null && execAssemblyCrte != null && Process.GetCurrentProcess().MainModule.FileVersionInfo.CompanyName == @"ExampleCorp Ltd")
				{
					// Reached only when there is no entry assembly and the main module company
					// name matches exactly, including case.
					return execAssemblyCrte.Subject.ToUpper().Contains(@"EXAMPLECORP");
				}
				else
				{
					// Every other combination counts as not in development, including when neither
					// assembly is signed.
					return false;
				}
			}
		}

		#region DB Parameters

		/// <summary>
		/// Returns the DatevDbUser which is instanciate in the model class 
		/// for connecting to the database
		/// </summary>
		public string DBUser
		{
			get { return objInternalConnection.databaseUser; }
		}

		/// <summary>
		/// Get the Service Component that establishes the connection of the
		/// DatevConnection object
		/// </summary>
		public string DBComponent
		{
			get { return objInternalConnection.componentId; }
		}

		/// <summary>
		/// Returns the FileName of the database the connection is
		/// connecting to
		/// </summary>
		public string DBFile
		{
			get { return objInternalConnection.databaseFile; }
		}

		#endregion

		/// <summary>
		/// The connection is opened on demand at each read, so callers always get an open
		/// connection. The setter stores the value without opening it.
		/// </summary>
		public override SqlConnection Connection
		{
			get
			{
				if (objInternalConnection.sqlConnection.State != ConnectionState.Open)
					objInternalConnection.sqlConnection.Open();
				return objInternalConnection.sqlConnection;
			}
			set { objInternalConnection.sqlConnection = value; }
		}

		/// <summary>
		/// Call Dispose for Connections
		/// </summary>
		~DatevConnection()
		{
			// This runs on the finalizer thread. All errors are swallowed because an exception
			// there would end the process.
			try
			{
				objInternalConnection.sqlConnection.Dispose();
				objInternalConnection.sqlConnection.Close();
			}
			catch
			{
				// ignored
			}
		}

		/// <summary>
		/// <b>WARNING (!!!) use this method EXTREMLY CAREFULL!</b> This will result in the 
		/// WHOLE APPLICATION not using its own application configuration file but a
		/// configuration file generated by this class.
		/// 
		/// <b>So please be aware of this before using...</b>
		/// </summary>
		public static void RunOnce()
		{
			RunOnceInternal(null);
		}

		/// <summary>
		/// Writes a config file and a source file into the per-user AppData folder, then points the
		/// AppDomain at the new config. Each step adds to txt, so on failure the wrapping exception
		/// shows which paths were already resolved.
		/// </summary>
		private static void RunOnceInternal(XmlNode configXml)
		{
			string txt = "";
			try
			{
				txt += @"AppData-Path: " + Application.LocalUserAppDataPath + Environment.NewLine;
				txt += @"Friendly AppDomain Name: " + AppDomain.CurrentDomain.FriendlyName + Environment.NewLine;
				Directory.CreateDirectory(Application.LocalUserAppDataPath);

				string configPath = "";
				string srcPath = "";
				string nameSpace = "";

				if (!AppDomain.CurrentDomain.FriendlyName.Contains(".vshost."))
				{
					// File names come from the entry assembly name: an entry assembly Foo gives
					// Foo.exe.datev.config.
					configPath = Application.LocalUserAppDataPath + @"\" + Assembly.GetEntryAssembly().GetName().Name + @".exe.datev.config";
					txt += @"AssemblyConfigPath: " + configPath + Environment.NewLine;

					srcPath = Application.LocalUserAppDataPath + @"\datev.src.cs";
					txt += @"AssemblySrcPath: " + srcPath + Environment.NewLine;

					nameSpace = Assembly.GetEntryAssembly().GetName().Name;
					txt += @"Assembly NameSpace: " + nameSpace + Environment.NewLine;
				}
				else
				{
					Directory.CreateDirectory(Application.LocalUserAppDataPath);

					// DatevApplication uses the same substring rule for Setup.Name, so the two
					// must stay in step.
					configPath = Application.LocalUserAppDataPath + @"\" + AppDomain.CurrentDomain.FriendlyName.Substring(0, AppDomain.CurrentDomain.FriendlyName.IndexOf(@".vshost.") + 5) + @".exe.datev.config";
					txt += @"AssemblyConfigPath: " + configPath + Environment.NewLine;

					srcPath = Application.LocalUserAppDataPath + @"\datev.src.cs";
					txt += @"AssemblySrcPath: " + srcPath + Environment.NewLine;

					nameSpace = AppDomain.CurrentDomain.FriendlyName.Substring(0, AppDomain.CurrentDomain.FriendlyName.IndexOf(@".vshost.") + 5);
					txt += @"Assembly NameSpace: " + nameSpace + Environment.NewLine;
				}

				string data = Properties.Resources.DefaultAppConfig;
				string srcData = Properties.Resources.DatevEntitlement;

				// The merged block goes in just before the closing configuration tag. If the
				// template lacks that tag, nothing is merged and no error is raised.
				if (configXml != null)
				{
					int startIndex = data.IndexOf("</configuration>");
					if (startIndex != -1)
					{
						data = data.Substring(0, startIndex) + configXml.InnerXml + data.Substring(startIndex);
					}
				}

				using (StreamWriter tw = new StreamWriter(configPath))
				{
					// The placeholder literal must match the resource text exactly, or no
					// substitution happens.
					tw.Write(data.Replace(@"YOUR CONFIGURATION PATH - CHANGE IN DatevConnection and cake!", srcPath));
				}

				using (StreamWriter tw = new StreamWriter(srcPath))
				{
					tw.Write(srcData.Replace(@"YOUR NAMESPACE - CHANGE IN DatevConnection and cake!", nameSpace));
				}

				// APP_CONFIG_FILE redirects this AppDomain to the generated file. Sections already
				// read by ConfigurationManager may stay cached from the old file.
				AppDomain.CurrentDomain.SetData(@"APP_CONFIG_FILE", configPath);
			}
			catch (Exception exc)
			{
				// The original exception is kept as the inner exception, and txt carries the
				// resolved paths.
				throw new Exception(txt, exc);
			}
		}

		/// <summary>
		/// <b>WARNING (!!!) use this method EXTREMLY CAREFULL!</b> This will result in the 
		/// WHOLE APPLICATION not using its own application configuration file but a
		/// configuration file generated by this class.
		/// 
		/// <b>So please be aware of this before using...</b>
		/// 
		/// In addition this method merges the datev block of the current config file
		/// into the generated one
		/// </summary>
		public static void RunOnce(bool MerchCurrentConfig)
		{
			if (!MerchCurrentConfig)
			{
				RunOnce();
			}
			else
			{
				bool alreadyFoundDatevBlock = false;

				// The whole document is searched, so the block is found as the root element or
				// inside it, as in an application's configuration.
				string confName = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
				if (!string.IsNullOrEmpty(confName))
				{
					var confExists = File.Exists(confName);
					if (confExists)
					{
						XmlDocument ioConfigXml = new XmlDocument();
						// LoadXml throws on malformed XML, and no handler here catches it.
						ioConfigXml.LoadXml(File.ReadAllText(confName));

						if (ioConfigXml != null && ioConfigXml.ChildNodes != null)
						{
							foreach (XmlNode node in ioConfigXml.SelectNodes("//*"))
							{
								if (node.Name.Equals(@"datev.block", StringComparison.CurrentCultureIgnoreCase))
								{
									//Found a node that is correct! Now merge it!
									RunOnceInternal(node);
									alreadyFoundDatevBlock = true;
									break;
								}
							}
						}
					}
				}

				// Without a matching block, the plain template is written.
				if (!alreadyFoundDatevBlock)
				{
					RunOnce();
				}
			}
		}

		/// <summary>
		/// attempts to get the current selected database. In Case
		/// thr rights do not suffice and a error occures a simple null will
		/// be returned
		/// </summary>
		public static string SelectedEodb
		{
			get
			{
				try
				{
					// Each Selected* property builds a new connection, opens it through Connection
					// and returns the database name the connection manager assigned for that file,
					// then closes the connection.
					// Any failure, including the development-state check, yields null.
					DatevConnection connector = new DatevConnection(@"D_PCDB_ADMIN", @"B0000009", @"EODB2.MDF");
					using (SqlConnection connection = connector.Connection)
						return connection.Database;
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// attempts to get the current selected database. In Case
		/// thr rights do not suffice and a error occures a simple null will
		/// be returned
		/// </summary>
		public static string SelectedRewe
		{
			get
			{
				try
				{
					DatevConnection connector = new DatevConnection(@"D_PCDB_ADMIN", @"B0000009", @"EODB2.MDF");
					using (SqlConnection connection = connector.Connection)
						return connection.Database;
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// attempts to get the current selected database. In Case
		/// thr rights do not suffice and a error occures a simple null will
		/// be returned
		/// </summary>
		public static string SelectedPhantasyDb
		{
			get
			{
				try
				{
					DatevConnection connector = new DatevConnection(@"D_PCDB_ADMIN", @"B0000009", @"PHANTASY.DB");
					using (SqlConnection connection = connector.Connection)
						return connection.Database;
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// attempts to get the current selected database. In Case
		/// thr rights do not suffice and a error occures a simple null will
		/// be returned
		/// </summary>
		public static string SelectedPFT
		{
			get
			{
				try
				{
					DatevConnection connector = new DatevConnection(@"D_PCDB_ADMIN", @"B0000009", @"PFT2.MDF");
					using (SqlConnection connection = connector.Connection)
						return connection.Database;
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// attempts to get the current selected database. In Case
		/// thr rights do not suffice and a error occures a simple null will
		/// be returned
		/// </summary>
		public static string SelectedTasks
		{
			get
			{
				try
				{
					DatevConnection connector = new DatevConnection(@"D_PCDB_ADMIN", @"B0000009", @"TASKS.MDF");
					using (SqlConnection connection = connector.Connection)
						return connection.Database;
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// attempts to get the current selected database. In Case
		/// thr rights do not suffice and a error occures a simple null will
		/// be returned
		/// </summary>
		public static string SelectedTasks2008
		{
			get
			{
				try
				{
					DatevConnection connector = new DatevConnection(@"D_PCDB_ADMIN", @"B0000009", @"TASKS2008.MDF");
					using (SqlConnection connection = connector.Connection)
						return connection.Database;
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// attempts to get the current selected database. In Case
		/// thr rights do not suffice and a error occures a simple null will
		/// be returned
		/// </summary>
		public static string SelectedTermine
		{
			get
			{
				try
				{
					DatevConnection connector = new DatevConnection(@"D_PCDB_ADMIN", @"B0000009", @"B6DATA2.MDF");
					using (SqlConnection connection = connector.Connection)
						return connection.Database;
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// attempts to get the current selected database. In Case
		/// thr rights do not suffice and a error occures a simple null will
		/// be returned
		/// </summary>
		public static string SelectedDokOrg
		{
			get
			{
				try
				{
					DatevConnection connector = new DatevConnection(@"D_PCDB_ADMIN", @"B0000009", @"B6VERW3.Mdf");
					using (SqlConnection connection = connector.Connection)
						return connection.Database;
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// attempts to get the current selected database. In Case
		/// thr rights do not suffice and a error occures a simple null will
		/// be returned
		/// </summary>
		public static string SelectedDokOrgD
		{
			get
			{
				try
				{
					DatevConnection connector = new DatevConnection(@"D_PCDB_ADMIN", @"B0000009", @"DOKINFO.MDF");
					using (SqlConnection connection = connector.Connection)
						return connection.Database;
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// attempts to get the current selected database. In Case
		/// thr rights do not suffice and a error occures a simple null will
		/// be returned
		/// </summary>
		public static string SelectedDokOrgV
		{
			get
			{
				try
				{
					DatevConnection connector = new DatevConnection(@"D_PCDB_ADMIN", @"B0000009", @"VERWALT.MDF");
					using (SqlConnection connection = connector.Connection)
						return connection.Database;
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// attempts to get the current selected database. In Case
		/// thr rights do not suffice and a error occures a simple null will
		/// be returned
		/// </summary>
		public static string SelectedUA
		{
			get
			{
				try
				{
					DatevConnection connector = new DatevConnection(@"D_PCDB_ADMIN", @"B0000009", @"UADATA2.MDf");
					using (SqlConnection connection = connector.Connection)
						return connection.Database;
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// attempts to get the current selected database. In Case
		/// thr rights do not suffice and a error occures a simple null will
		/// be returned
		/// </summary>
		public static string SelectedNukodb2
		{
			get
			{
				try
				{
					DatevConnection connector = new DatevConnection(@"D_PCDB_ADMIN", @"B0000009", @"NUKODB2.MDF");
					using (SqlConnection connection = connector.Connection)
						return connection.Database;
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// attempts to get the current selected database. In Case
		/// thr rights do not suffice and a error occures a simple null will
		/// be returned
		/// </summary>
		public static string SelectedIAM
		{
			get
			{
				try
				{
					DatevConnection connector = new DatevConnection(@"D_PCDB_ADMIN", @"B0000009", @"IAM.MDF");
					using (SqlConnection connection = connector.Connection)
						return connection.Database;
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// attempts to get the SO value of the current user. In Case
		/// thr rights do not suffice and a error occures a simple 0 will
		/// be returned
		/// </summary>
		public static int CurrentPhantasyUserSO
		{
			get
			{
				try
				{
					string sql = @"use {0} select MB_SO from MANDANTBEZIEHUNG where MandantName = '{1}'";
					// Single quotes in the user name are doubled so it stays inside the SQL
					// literal. If SelectedNukodb2 returns null, Format leaves the use target
					// empty.
					sql = string.Format(sql, SelectedNukodb2, Environment.UserName.Replace("'", "''"));
					DatevConnection connector = new DatevConnection(@"D_PCDB_ADMIN", @"B0000009", @"PHANTASY.DB");
					using (connector.Connection)
						return connector.GetSqlAsInt(sql);
				}
				catch
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// attempts to get the id of the current user. In Case
		/// thr rights do not suffice and a error occures a simple 0 will
		/// be returned
		/// </summary>
		public static int CurrentPhantasyUserID
		{
			get
			{
				try
				{
					string sql = @"use {0} select MB_Nr from MANDANTBEZIEHUNG where MandantName = '{1}'";
					sql = string.Format(sql, SelectedNukodb2, Environment.UserName.Replace("'", "''"));
					DatevConnection connector = new DatevConnection(@"D_PCDB_ADMIN", @"B0000009", @"PHANTASY.DB");
					using (connector.Connection)
						return connector.GetSqlAsInt(sql);
				}
				catch
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// attempts to get the path of the current selected database. In Case
		/// thr rights do not suffice and a error occures a simple null will
		/// be returned
		/// </summary>
		public static string SelectedPhantasyDbPath
		{
			get
			{
				try
				{
					DatevConnection connector = new DatevConnection(@"D_PCDB_ADMIN", @"B0000009", @"PHANTASY.DB");
					var path = connector.Connection.Database;
					connector.Connection.Dispose();
					// When Database contains a backslash, everything before the last one is
					// returned; otherwise the name is put under the default folder.
					if (path.Contains(@"\"))
					{
						return path.Substring(0, path.LastIndexOf(@"\"));
					}
					return @"C:\datev\phantasyd\" + path;
				}
				catch
				{
					return null;
				}
			}
		}

	}
}
