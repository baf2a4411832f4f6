using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using JaldeMex.CCTV.Server.Store;
using Xunit;

namespace DraviVexSuite.Tests.StoreSetup
{
	/// <summary>
	/// JaldeMex.CCTV.Server.Store.Setup's database setup through the SQL-DMO stand-in, which keeps each database as the file of the
	/// statements committed to it (SQLDMO/&lt;name&gt;.sql beside the assemblies, each statement followed by GO).
	/// </summary>
	public class DbSetupTests
	{
		private static readonly string sm_dir = Path.GetDirectoryName(typeof(RCDbSetup).Assembly.Location);
		private static readonly string sm_settingsPath = Path.Combine(sm_dir, "env", RCDbSettings.ConfigName);

		private static string Sql(string name)
		{
			return new ResourceManager("JaldeMex.CCTV.Server.Store.Properties.Resources",
				typeof(RCDbSetup).Assembly).GetString(name);
		}

		private static string Batch(string sql)
		{
			return sql + Environment.NewLine + "GO" + Environment.NewLine;
		}

		private static string Record(string database)
		{
			return Path.Combine(sm_dir, "SQLDMO", database + ".sql");
		}

		private static string ConnectionOf(string database)
		{
			return "Database=" + database + ";Data Source=" + Environment.MachineName +
				"\\SQLEXPRESS;Provider=SQLOLEDB;Integrated Security=sspi;Persist Security Info=false;";
		}

		[Theory]
		[InlineData(false, null)]
		// The name only in the given connection string, which names no server.
		[InlineData(true, null)]
		// SQL Server authentication: the login goes into the saved connection.
		[InlineData(false, "sa")]
		public void Install_OkOnForm_CreatesDatabaseTablesAndSavesConnection(bool nameInConnection, string login)
		{
			string name = "Test_" + Guid.NewGuid().ToString("N").Substring(0, 12);
			File.Delete(sm_settingsPath);
			List<string> shown = new List<string>();
			RCDbSetup setup = new RCDbSetup();
			if (nameInConnection)
				setup.Connection = "Database=" + name + ";";
			else
				setup.DatabaseName = name;
			string connection = login == null ? ConnectionOf(name) :
				ConnectionOf(name).Replace("Integrated Security=sspi;", "User ID=" + login + ";Password=" + login + "-pw;");
			Dictionary<string, string> state = new Dictionary<string, string>();
			try
			{
				using (Timer user = ActAsUser(shown, true, login))
				{
					setup.Install(state);
				}

				Assert.Empty(shown);
				Assert.EndsWith(Batch("create database '" + name + "';"), File.ReadAllText(Record("master")));
				Assert.Equal(Batch(Sql("Sql_CreateAllTables")) + Batch(Sql("Sql_SetVersion")),
					File.ReadAllText(Record(name)));
				RCDbSettings saved = RCDbSettings.FromFile(sm_settingsPath);
				Assert.Equal(connection, saved.ConnectionString);
				Assert.Equal(name, saved.DatabaseName);
				Assert.Equal(connection, state[RCDbSetup.ConnectionKey]);
			}
			finally
			{
				File.Delete(Record(name));
				File.Delete(sm_settingsPath);
			}
		}

		[Fact]
		public void Install_Automatic_UpgradesDatabaseOfEarlierInstall()
		{
			// An earlier install: its database at the old version format, and the settings it saved.
			string name = "Test_" + Guid.NewGuid().ToString("N").Substring(0, 12);
			SQLDMO.SQLServer server = new SQLDMO.SQLServerClass();
			server.ExecuteImmediate(Sql("Sql_CreateDatabase").Replace("<<db name>>", name),
				SQLDMO.SQLDMO_EXEC_TYPE.SQLDMOExec_Default, 0);
			string oldVersion = Sql("Sql_SetVersion").Replace("'0001'", "'1.0.0.2'");
			server.Databases.Cast<SQLDMO.Database>().Single(db => db.Name == name)
				.ExecuteImmediate(oldVersion, SQLDMO.SQLDMO_EXEC_TYPE.SQLDMOExec_Default, 0);
			RCDbSettings earlier = new RCDbSettings();
			earlier.ConnectionString = ConnectionOf(name);
			earlier.DatabaseName = name;
			earlier.Save(sm_settingsPath);

			RCDbSetup setup = new RCDbSetup();
			setup.DatabaseName = "Other";
			setup.Automatic = true;
			List<string> shown = new List<string>();
			try
			{
				using (Timer user = ActAsUser(shown, false))
				{
					setup.Install(new Dictionary<string, string>());
				}

				Assert.Empty(shown);
				// No tables created again: the update scripts from the stored version on, then the new version.
				Assert.Equal(Batch(oldVersion) + Batch(Sql("Sql_UpdateTables0001")) + Batch(Sql("Sql_SetVersion")),
					File.ReadAllText(Record(name)));
				RCDbSettings saved = RCDbSettings.FromFile(sm_settingsPath);
				Assert.Equal(ConnectionOf(name), saved.ConnectionString);
				Assert.Equal(name, saved.DatabaseName);
			}
			finally
			{
				File.Delete(Record(name));
				File.Delete(sm_settingsPath);
			}
		}

		[Fact]
		public void Install_AutomaticRunFails_FallsBackToTheDialog()
		{
			File.Delete(sm_settingsPath);
			RCDbSetup setup = new RCDbSetup();
			setup.DatabaseName = "bad name!";
			setup.Automatic = true;
			List<string> shown = new List<string>();
			using (Timer user = ActAsUser(shown, false))
			{
				// The run without the form rejects the name; the user cancels the dialog shown after it.
				Assert.Equal("User cancelled database setup",
					Assert.Throws<Exception>(() => setup.Install(new Dictionary<string, string>())).Message);
			}
			// Only the name error: the dialog answered its Cancel button.
			Assert.Single(shown);
			Assert.False(File.Exists(sm_settingsPath));
		}

		[Fact]
		public void Scripts_HoldOnlyCompleteStatements_AndCreateTheTablesTheVersionScriptsUse()
		{
			foreach (string name in new[] { "Sql_CreateDatabase", "Sql_CreateAllTables", "Sql_GetVersion", "Sql_SetVersion", "Sql_UpdateTables0001" })
			{
				// Each statement ends with ';' outside quotes, brackets and parentheses, and nothing follows the last.
				string sql = Sql(name);
				int depth = 0, end = 0;
				bool quoted = false;
				for (int i = 0; i < sql.Length; i++)
				{
					char c = sql[i];
					if (c == '\'')
						quoted = !quoted;
					else if (!quoted && (c == '(' || c == '['))
						depth++;
					else if (!quoted && (c == ')' || c == ']'))
						depth--;
					else if (!quoted && depth == 0 && c == ';')
						end = i + 1;
				}
				Assert.True(depth == 0 && !quoted && end > 0 && sql.Substring(end).Trim().Length == 0, name);
			}

			// A fresh install runs Sql_SetVersion right after Sql_CreateAllTables: every table the version
			// scripts read and write is created there.
			foreach (Match table in Regex.Matches(Sql("Sql_GetVersion") + Sql("Sql_SetVersion"), @"\b(?:from|into|update)\s+\[?(\w+)", RegexOptions.IgnoreCase))
				Assert.Matches(new Regex(@"create\s+table\s+\[?" + table.Groups[1].Value + @"\b", RegexOptions.IgnoreCase), Sql("Sql_CreateAllTables"));
		}

		/// <summary>
		/// Acts as the user: closes any message box, noting its caption; presses OK on the setup form once it
		/// shows (Cancel unless pressOk; with a login, SQL Server authentication as that user with password
		/// "&lt;login&gt;-pw"), and, if the form is still open 10 s later, notes that and cancels it.
		/// The buttons are pressed after the tick, since Mono fires no tick while one runs (a message box opened
		/// by the press would block it).
		/// </summary>
		private static Timer ActAsUser(List<string> shown, bool pressOk, string login = null)
		{
			Timer timer = new Timer();
			int ticks = 0;
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
				{
					if (!f.Visible)
						continue;
					if (!(f is RCDbSetupForm))
					{
						shown.Add(f.Text);
						f.Close();
					}
					else if (++ticks == 1 && pressOk)
					{
						if (login != null)
						{
							((CheckBox)f.Controls.Find("chkWindowsAuth", true)[0]).Checked = false;
							f.Controls.Find("txtUserName", true)[0].Text = login;
							f.Controls.Find("txtPassword", true)[0].Text = login + "-pw";
						}
						f.BeginInvoke(new MethodInvoker(f.AcceptButton.PerformClick));
					}
					else if (ticks == 1)
						f.BeginInvoke(new MethodInvoker(f.CancelButton.PerformClick));
					else if (ticks == 200)
					{
						shown.Add("setup form left open");
						f.BeginInvoke(new MethodInvoker(() => f.DialogResult = DialogResult.Cancel));
					}
				}
			};
			timer.Start();
			return timer;
		}
	}
}
