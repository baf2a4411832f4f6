// Stand-in for the SQL-DMO SQLServer object (SQLDMO.SQLServer / SQLServerClass) and its Database objects.
// It runs no SQL. Each database is a file <name>.sql in the SQLDMO folder beside this assembly, holding the
// statements committed to it, each followed by a GO line; statements run on the server itself go to master.sql.
// "create database <name>" adds the database file. Inside a transaction statements wait and are written on
// commit or dropped on rollback. A query can only read back a value that an "update <table> set <column> = '<v>'
// where <key> = '<k>'" statement committed to that database; anything else fails as for a missing table.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace SQLDMO
{
	/// <summary>
	/// The SQL-DMO server object.
	/// </summary>
	public interface SQLServer
	{
		int LoginTimeout { get; set; }
		bool LoginSecure { get; set; }
		IEnumerable Databases { get; }

		void Connect(object ServerName, object Login, object Password);
		bool VerifyConnection(SQLDMO_VERIFYCONN_TYPE VerifyType);
		void DisConnect();
		void BeginTransaction(string TransactionName);
		void CommitTransaction(string TransactionName);
		void RollbackTransaction(string TransactionName);
		void ExecuteImmediate(string Command, SQLDMO_EXEC_TYPE ExecutionType, int Length);
	}

	/// <summary>
	/// Creatable class of the server object; every server name and login is accepted.
	/// </summary>
	public class SQLServerClass : SQLServer
	{
		private const string ServerDatabase = "master";

		private static readonly Regex sm_createDatabase = new Regex(
			@"^\s*create\s+database\s+['""\[]?([^'""\]\s;]+)", RegexOptions.IgnoreCase);
		private static readonly Regex sm_select = new Regex(
			@"^\s*select\s+(\w+)\s+from\s+(\w+)\s+where\s+(\w+)\s*=\s*'([^']*)'", RegexOptions.IgnoreCase);

		private int m_loginTimeout;
		private bool m_loginSecure;
		private bool m_connected;

		/// <summary>
		/// Statements (database name, text) waiting for the commit; null outside a transaction.
		/// </summary>
		private List<KeyValuePair<string, string>> m_pending;

		public int LoginTimeout
		{
			get { return m_loginTimeout; }
			set { m_loginTimeout = value; }
		}

		public bool LoginSecure
		{
			get { return m_loginSecure; }
			set { m_loginSecure = value; }
		}

		/// <summary>
		/// The databases on the server: one per file in the data folder.
		/// </summary>
		public IEnumerable Databases
		{
			get
			{
				ArrayList list = new ArrayList();
				if (Directory.Exists(DataFolder))
				{
					foreach (string file in Directory.GetFiles(DataFolder, "*.sql"))
						list.Add(new Database(this, Path.GetFileNameWithoutExtension(file)));
				}
				return list;
			}
		}

		public void Connect(object ServerName, object Login, object Password)
		{
			m_connected = true;
		}

		public bool VerifyConnection(SQLDMO_VERIFYCONN_TYPE VerifyType)
		{
			return m_connected;
		}

		public void DisConnect()
		{
			m_connected = false;
		}

		public void BeginTransaction(string TransactionName)
		{
			m_pending = new List<KeyValuePair<string, string>>();
		}

		public void CommitTransaction(string TransactionName)
		{
			List<KeyValuePair<string, string>> pending = m_pending;
			m_pending = null;
			foreach (KeyValuePair<string, string> statement in pending)
				Write(statement.Key, statement.Value);
		}

		public void RollbackTransaction(string TransactionName)
		{
			m_pending = null;
		}

		public void ExecuteImmediate(string Command, SQLDMO_EXEC_TYPE ExecutionType, int Length)
		{
			Execute(ServerDatabase, Command);
		}

		#region Helpers

		/// <summary>
		/// Folder holding the database files, beside this assembly.
		/// </summary>
		private static string DataFolder
		{
			get
			{
				return Path.Combine(Path.GetDirectoryName(typeof(SQLServerClass).Assembly.Location), "SQLDMO");
			}
		}

		private static string DatabaseFile(string database)
		{
			return Path.Combine(DataFolder, database + ".sql");
		}

		internal void Execute(string database, string command)
		{
			if (m_pending != null)
				m_pending.Add(new KeyValuePair<string, string>(database, command));
			else
				Write(database, command);
		}

		private void Write(string database, string command)
		{
			Directory.CreateDirectory(DataFolder);
			File.AppendAllText(DatabaseFile(database), command + Environment.NewLine + "GO" + Environment.NewLine);

			Match create = sm_createDatabase.Match(command);
			if (create.Success && !File.Exists(DatabaseFile(create.Groups[1].Value)))
				File.WriteAllText(DatabaseFile(create.Groups[1].Value), String.Empty);
		}

		internal QueryResults Query(string database, string command)
		{
			string value = null;
			Match select = sm_select.Match(command);
			if (select.Success)
			{
				Regex update = new Regex(@"update\s+" + select.Groups[2].Value + @"\s+set\s+" + select.Groups[1].Value +
					@"\s*=\s*'([^']*)'\s+where\s+" + select.Groups[3].Value + @"\s*=\s*'" +
					Regex.Escape(select.Groups[4].Value) + "'", RegexOptions.IgnoreCase);
				foreach (Match m in update.Matches(File.ReadAllText(DatabaseFile(database))))
					value = m.Groups[1].Value;
			}
			if (value == null)
				throw new COMException("No rows stored for: " + command);
			return new QueryResults(select.Groups[1].Value, new string[] { value });
		}

		#endregion
	}

	/// <summary>
	/// A database on the server.
	/// </summary>
	public class Database
	{
		private SQLServerClass m_server;
		private string m_name;

		internal Database(SQLServerClass server, string name)
		{
			m_server = server;
			m_name = name;
		}

		public string Name
		{
			get { return m_name; }
		}

		public SQLDMO_DB_STATUS Status
		{
			get { return SQLDMO_DB_STATUS.SQLDMODBStat_Normal; }
		}

		public void ExecuteImmediate(string Command, SQLDMO_EXEC_TYPE ExecutionType, int Length)
		{
			m_server.Execute(m_name, Command);
		}

		public QueryResults ExecuteWithResults(string Command, object Length)
		{
			return m_server.Query(m_name, Command);
		}
	}
}
