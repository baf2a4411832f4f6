using System;
using System.Collections;
using System.Data;
using SQLDMO;

namespace JaldeMex.CCTV.Server.Store
{
	/// <summary>
	/// Provides a wrapper around the SQL-DMO SQLServer object.
	/// </summary>
	internal class DatabaseManagerSqlDmo: IDatabaseMgr
	{
		/// <summary>
		/// m_sqlApp and m_sqlServer stay null until Initialise succeeds, so every other member
		/// expects Initialise to have returned true first.
		/// </summary>
		private SQLDMO.Application m_sqlApp;
		private SQLDMO.SQLServer m_sqlServer;
		private SQLDMO.Database m_database;
		private string m_dbConnect;
		private string m_serverConnect;

		private bool m_isInitialised;

		/// <summary>
		/// Passed to SQL-DMO in whole seconds; ConnectServer casts it down, so 20.0 becomes 20.
		/// </summary>
		private TimeSpan m_loginTimeout = TimeSpan.FromSeconds(20.0);

		#region Constructor

		public DatabaseManagerSqlDmo()
		{
		}

		#endregion


		/// <summary>
		/// Creates the internal SQLDMO object.
		/// </summary>
		public bool Initialise()
		{
			// Repeated calls are harmless once set up; the COM objects are created only on the
			// first successful call.
			if (!m_isInitialised)
			{
				try
				{
					m_sqlApp = new SQLDMO.ApplicationClass();
					m_sqlServer = new SQLDMO.SQLServerClass();
					m_isInitialised = true;
				}
				catch
				{
					// Any failure to create the COM objects, for example when SQL-DMO is not
					// registered, is reported as false and never thrown.
					m_isInitialised = false;
				}
			}

			return m_isInitialised;
		}

		public bool IsInitialised
		{
			get { return m_isInitialised; }
		}

		/// <summary>
		/// Gets the connection string for the active database or server.
		/// </summary>
		/// <remarks>
		/// If we are currently connected to a database, this will return the 
		/// database connection string. Otherwise, if are connected to a server
		/// this will return the server connection string. If not connected at all,
		/// will return null.
		/// </remarks>
		public string ConnectionString
		{
			get
			{
				// The database string wins because it already embeds the server string, as
				// DatabaseConnectString builds it.
				if (m_dbConnect != null)
					return m_dbConnect;
				else if (m_serverConnect != null)
					return m_serverConnect;
				else
					return null;
			}
		}

		/// <summary>
		/// Gets a list of SQL Server instances.
		/// </summary>
		/// <returns>Array containing each server as a string.</returns>
		public string[] ListServers()
		{
			ArrayList list = new ArrayList();
			SQLDMO.NameList serverList = m_sqlApp.ListAvailableSQLServers();
			foreach (string server in serverList)
				list.Add(server);
			return (string[])list.ToArray(typeof(string));
		}

		/// <summary>
		/// Connects to a MS SQL Server instance.
		/// </summary>
		/// <param name="server">(In) The SQL Server instance to connect to.</param>
		/// <param name="useWindowsAuth">(In) true to use windows authentication.</param>
		/// <param name="user">(In) user identifier - not used when useWindowsAuth is true.</param>
		/// <param name="pass">(In) password - not used when useWindowsAuth is true.</param>
		/// <returns>true if connected successfully, false otherwise.</returns>
		public bool ConnectServer(string server, bool useWindowsAuth, 
			string user, string pass)
		{
			// If already connected to another server, then disconnect...
			DisconnectServer();
			// Now go ahead and connect...
			bool result = false;
			// The timeout and login mode must be set before Connect, because they govern that
			// login attempt.
			m_sqlServer.LoginTimeout = (int)m_loginTimeout.TotalSeconds;
			m_sqlServer.LoginSecure = useWindowsAuth;
			if (useWindowsAuth)
			{
				// With Windows authentication any user name and password passed in are dropped, so
				// none reach Connect.
				user = null;
				pass = null;
			}
			try
			{
				m_sqlServer.Connect(server, user, pass);
				// A Connect that returns without error still counts as a failure unless the
				// connection verifies as live.
				if (m_sqlServer.VerifyConnection(SQLDMO.SQLDMO_VERIFYCONN_TYPE.SQLDMOConn_CurrentState)) 
				{
					result = true; 
					// The server string carries the login mode used to connect.
					m_serverConnect = ServerConnectString(server, useWindowsAuth, user, pass);
				}
			}
			catch (Exception e)
			{
				// Every connect error is swallowed and shows up only as a false result.
				string msg = e.Message;
			}
			return result;
		}

		/// <summary>
		/// Disconnects the current server. Note that also disconnects 
		/// the current database.
		/// </summary>
		public void DisconnectServer()
		{
			// The database must be dropped first, since its connection string is built on the
			// server one.
			DisconnectDatabase();
			m_sqlServer.DisConnect();
			m_serverConnect = null;
		}

		/// <summary>
		/// Connects to database if it exists.
		/// </summary>
		/// <param name="requiredDb">Name of the required database.</param>
		/// <returns>true if connected successfully, false otherwise.</returns>
		public bool ConnectDatabase(string requiredDb)
		{
			// If already connected to another database, then disconnect...
			DisconnectDatabase();
			// List the available databases, look for selected database...
			foreach (SQLDMO.Database db in m_sqlServer.Databases)
			{
				string name = db.Name;
				// The name match is exact and case-sensitive; if no database matches, the caller
				// stays connected to the server only.
				if (name == requiredDb)
				{
					SQLDMO_DB_STATUS status = db.Status;
					// A plain reference to the SQL-DMO database object; nothing is opened here.
					m_database = db;
					m_dbConnect = DatabaseConnectString(m_database.Name,
						m_serverConnect);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Disconnects the current database.
		/// </summary>
		public void DisconnectDatabase()
		{
			m_database = null;
			m_dbConnect = null;
		}

		/// <summary>
		/// Begins a transaction.
		/// </summary>
		public void BeginTransaction()
		{
			m_sqlServer.BeginTransaction(null);
		}

		/// <summary>
		/// Commits the current transaction.
		/// </summary>
		public void CommitTransaction()
		{
			m_sqlServer.CommitTransaction(null);
		}

		/// <summary>
		/// Stops the current transaction and rolls back all the is 
		/// modifications made within the transaction.
		/// </summary>
		public void RollbackTransaction()
		{
			m_sqlServer.RollbackTransaction(null);
		}

		/// <summary>
		/// Executes a SQL statement that does not results a result set.
		/// </summary>
		/// <param name="sqlText">The SQL statement to execute.</param>
		public void ExecuteNonQuery(string  sqlText )
		{
			// A database connection wins; with only a server connection the statement runs in the
			// server's default context.
			if (m_database != null)
				m_database.ExecuteImmediate(sqlText, SQLDMO.SQLDMO_EXEC_TYPE.SQLDMOExec_Default, 0);
			else if (m_serverConnect != null)
				m_sqlServer.ExecuteImmediate(sqlText, SQLDMO.SQLDMO_EXEC_TYPE.SQLDMOExec_Default, 0);
			else 
				throw new InvalidOperationException("Not connected to a server or database");
		}

		/// <summary>
		/// Executes a SQL statement which returns a result.
		/// </summary>
		/// <param name="sqlText">The SQL query.</param>
		/// <returns>DataSet containing one table with the results of the 
		/// query.
		/// </returns>
		public DataSet ExecuteQuery(string sqlText)
		{
			// Unlike ExecuteNonQuery, queries need a database and never fall back to the server.
			if (m_database == null)
				throw new InvalidOperationException("Not connected to a database");

			// QueryResults columns and rows are 1-based, so both loops below run from 1 through
			// the count inclusive.
			QueryResults queryResults = m_database.ExecuteWithResults(sqlText, null);

			DataSet dataSet = new DataSet();
			DataTable dataTable = dataSet.Tables.Add();

			// Create columns...
			for (int i = 1; i <= queryResults.Columns; i++)
			{
				DataColumn column = new DataColumn();
				column.ColumnName = queryResults.get_ColumnName(i);
				// The type switch here and the one in the row loop must list the same types, or a
				// column gets made that no row can fill.
				switch (queryResults.get_ColumnType(i))
				{
					case SQLDMO_QUERY_DATATYPE.SQLDMOType_DDH_DATETIME:
					case SQLDMO_QUERY_DATATYPE.SQLDMOType_DDH_SMALLDATETIME:
						column.DataType = typeof(System.DateTime);
						break;
					case SQLDMO_QUERY_DATATYPE.SQLDMOType_TINYINT:
						column.DataType = typeof(int);
						break;
					case SQLDMO_QUERY_DATATYPE.SQLDMOType_SMALLINT:
						column.DataType = typeof(int);
						break;
					case SQLDMO_QUERY_DATATYPE.SQLDMOType_INT:
						column.DataType = typeof(int);
						break;
					case SQLDMO_QUERY_DATATYPE.SQLDMOType_MONEY:
						column.DataType = typeof(float);
						break;
					case SQLDMO_QUERY_DATATYPE.SQLDMOType_NTEXT:
						column.DataType = typeof(string);
						break;
					case SQLDMO_QUERY_DATATYPE.SQLDMOType_CHARACTER:
						column.DataType = typeof(string);
						break;
					case SQLDMO_QUERY_DATATYPE.SQLDMOType_VARCHAR:
						column.DataType = typeof(string);
						break;
					case SQLDMO_QUERY_DATATYPE.SQLDMOType_NCHAR:
						column.DataType = typeof(string);
						break;
					case SQLDMO_QUERY_DATATYPE.SQLDMOType_NVARCHAR:
						column.DataType = typeof(string);
						break;
					case SQLDMO_QUERY_DATATYPE.SQLDMOType_REAL:
						column.DataType = typeof(float);
						break;
					case SQLDMO_QUERY_DATATYPE.SQLDMOType_FLOAT:
						column.DataType = typeof(float);
						break;
					case SQLDMO_QUERY_DATATYPE.SQLDMOType_BINARY:
						// The binary column is read as a Guid, so its value must be exactly 16
						// bytes or the Guid constructor throws.
						column.DataType = typeof(System.Guid);
						break;
					default: 
						string error = "Unmapped SQLDMO column type: " +
							queryResults.get_ColumnType(i);
						// Any column type not listed aborts the whole query rather than skipping
						// the column.
						throw new ArgumentException(error);
				}

				// Now add the column...
				dataTable.Columns.Add(column);
			}

			// Now create the rows....
			for (int row = 1; row <= queryResults.Rows; row++)
			{
				DataRow dataRow = dataTable.NewRow();
				for (int col = 1; col <= queryResults.Columns; col++)
				{
					// Cells are written by column name, so two result columns with the same name
					// would collide in the table.
					string columnName = queryResults.get_ColumnName(col);
					switch (queryResults.get_ColumnType(col))
					{
						case SQLDMO_QUERY_DATATYPE.SQLDMOType_DDH_DATETIME:
						case SQLDMO_QUERY_DATATYPE.SQLDMOType_DDH_SMALLDATETIME:
							dataRow[columnName] = queryResults.GetColumnDate(row, col);
							break;
						case SQLDMO_QUERY_DATATYPE.SQLDMOType_TINYINT:
						case SQLDMO_QUERY_DATATYPE.SQLDMOType_SMALLINT:
						case SQLDMO_QUERY_DATATYPE.SQLDMOType_INT:
							dataRow[columnName] = queryResults.GetColumnLong(row, col);
							break;
						case SQLDMO_QUERY_DATATYPE.SQLDMOType_NTEXT:
						case SQLDMO_QUERY_DATATYPE.SQLDMOType_CHARACTER:
						case SQLDMO_QUERY_DATATYPE.SQLDMOType_VARCHAR:
						case SQLDMO_QUERY_DATATYPE.SQLDMOType_NCHAR:
						case SQLDMO_QUERY_DATATYPE.SQLDMOType_NVARCHAR:
							dataRow[columnName] = queryResults.GetColumnString(row, col);
							break;
						case SQLDMO_QUERY_DATATYPE.SQLDMOType_MONEY:
						case SQLDMO_QUERY_DATATYPE.SQLDMOType_REAL:
						case SQLDMO_QUERY_DATATYPE.SQLDMOType_FLOAT:
							dataRow[columnName] = queryResults.GetColumnFloat(row, col);
							break;
						case SQLDMO_QUERY_DATATYPE.SQLDMOType_BINARY:
							Object val = queryResults.GetColumnGUID(row, col);
							Guid guid = new Guid((byte[])val);
							dataRow[columnName] = guid;
							break;

						default: 
							string error = "Unmapped SQLDMO column type: " +
								queryResults.get_ColumnType(col);
							throw new ArgumentException(error);
					}
				}
				dataTable.Rows.Add(dataRow);
			}
			return dataSet;
		}

		#region Helpers

		/// <summary>
		/// Creates a string for use as a connection string for connecting to a server.
		/// </summary>
		/// <param name="server">The name of the server.</param>
		/// <param name="useWindowsAuth">true for integrated security, false for the user and password.</param>
		/// <param name="user">The user for SQL Server authentication.</param>
		/// <param name="pass">The password for SQL Server authentication.</param>
		/// <returns>Connection string.</returns>
		private string ServerConnectString(string server, bool useWindowsAuth, string user, string pass)
		{
			string result = String.Empty;
			// The tokens are simply joined in order; each one is formatted by
			// RCConnString.CreateToken.
			result += RCConnString.CreateToken("Data Source", server);
			result += RCConnString.CreateToken("Provider", "SQLOLEDB");
			if (useWindowsAuth)
				result += RCConnString.CreateToken("Integrated Security", "sspi");
			else
				result += RCConnString.CreateToken("User ID", user) + RCConnString.CreateToken("Password", pass);
			result += RCConnString.CreateToken("Persist Security Info", "false");
			return result;
		}

		/// <summary>
		/// Creates a string for use as a connection string for connecting to a database.
		/// </summary>
		/// <param name="dbName">The name of the database.</param>
		/// <param name="serverConnectStr">The server connect string.</param>
		/// <returns>Connection string.</returns>
		private string DatabaseConnectString(string dbName, string serverConnectStr)
		{
			// The token ordering here is based on ADO.NET logging - the DATABASE
			// token seems to appear first in the connection string....
			string dbConnectString = RCConnString.CreateToken("Database", dbName);
			// Database goes first, then the server tokens, e.g. the Database token for dbName
			// followed by the Data Source, Provider, Integrated Security (or User ID and Password)
			// and Persist Security Info tokens.
			dbConnectString += serverConnectStr;
			return dbConnectString;
		}

		#endregion
	}
}
