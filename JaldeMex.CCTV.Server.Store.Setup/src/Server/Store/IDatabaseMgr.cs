/*
 * Declares the database operations a manager offers: listing servers, connecting to a server and
 * to a database, running SQL text, and controlling transactions.
 */
using System;
using System.Data;

namespace JaldeMex.CCTV.Server.Store
{
	internal interface IDatabaseMgr
	{
		#region Properties (2) 

		bool IsInitialised
		{
			get;
		}

        string ConnectionString { get; }

		#endregion Properties 

		#region Methods (11) 

		bool Initialise();

		#region Queries (1) 

		string[] ListServers();

		#endregion Queries 

		#region Transactions (6) 

        /// <summary>
        /// Connecting to a server or a database reports success as a bool instead of throwing.
        /// </summary>
        bool ConnectServer(String server, bool useWindowsAuth, String user, String pwd);
		void DisconnectServer();
		bool ConnectDatabase(string dbName);
        void DisconnectDatabase();
        void ExecuteNonQuery(String sqlText);
		/// <summary>
		/// Queries hand their results back as a DataSet, while ExecuteNonQuery returns nothing.
		/// </summary>
		DataSet ExecuteQuery(string sqlText);

		#endregion Transactions 

		#region Buffer (3) 

		void BeginTransaction();

		void CommitTransaction();
		void RollbackTransaction();
		#endregion Buffer 

		#endregion Methods 
	}
}
