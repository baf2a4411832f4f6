using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Transactions;

using JaldeMex.CCTV.Server.Store;
using Mono.Data.Sqlite;

namespace JaldeMex.CCTV.ZenviTix.Store
{
  /// <summary>
  /// Base of the ZenviTix stores: one table in the database a connection string names. A string
  /// whose data source is a .sq3 file opens SQLite, any other string opens SQL Server.
  /// </summary>
  public abstract class ZenviTixStore
  {
    // One lock for every store: the records and partitions stores share one database.
    private static readonly object sm_lock = new object();

    private readonly String m_cnnString;
    private readonly bool m_isSqlite;

    /// <summary>
    /// Opens the database and creates the table when it is not there yet.
    /// </summary>
    /// <param name="cnnString">connection string</param>
    /// <param name="table">table name</param>
    /// <param name="columns">column definitions of the table</param>
    protected ZenviTixStore(String cnnString, String table, String columns)
    {
      m_cnnString = cnnString;
      DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
      builder.ConnectionString = cnnString;
      object source;
      m_isSqlite = builder.TryGetValue("Data Source", out source)
        && String.Equals(Path.GetExtension(Convert.ToString(source)), ".sq3", StringComparison.OrdinalIgnoreCase);

      Execute(m_isSqlite
        ? "CREATE TABLE IF NOT EXISTS " + table + " (" + columns + ")"
        : "IF OBJECT_ID('" + table + "') IS NULL CREATE TABLE " + table + " (" + columns + ")");
    }

    #region Protected methods

    /// <summary>
    /// Runs a statement; the values are bound in order as @p0, @p1, ...
    /// </summary>
    protected void Execute(String sql, params object[] values)
    {
      lock (sm_lock)
      {
        using (DbConnection cnn = Open())
        using (DbCommand cmd = CreateCommand(cnn, sql, values))
        {
          cmd.ExecuteNonQuery();
        }
      }
    }

    /// <summary>
    /// Runs a query and reads each row it returns.
    /// </summary>
    protected List<T> Query<T>(String sql, Func<IDataRecord, T> read, params object[] values)
    {
      List<T> rows = new List<T>();
      lock (sm_lock)
      {
        using (DbConnection cnn = Open())
        using (DbCommand cmd = CreateCommand(cnn, sql, values))
        using (DbDataReader reader = cmd.ExecuteReader())
        {
          while (reader.Read())
          {
            rows.Add(read(reader));
          }
        }
      }
      return rows;
    }

    /// <summary>
    /// A column's value, null for a database null.
    /// </summary>
    protected static String GetString(IDataRecord record, String column)
    {
      object value = record[column];
      return (value == DBNull.Value) ? null : Convert.ToString(value);
    }

    #endregion

    #region Private methods

    private DbConnection Open()
    {
      DbConnection cnn;
      if (m_isSqlite)
      {
        cnn = new SqliteConnection(m_cnnString);
      }
      else
      {
        // SqlClient refuses the OLE DB Provider token that JaldeMex.CCTV.Server.Store.Setup's setup writes for SQL-DMO.
        cnn = new SqlConnection(RCConnString.RemoveToken(m_cnnString, RCConnString.TokenProvider));
      }
      // Each statement stands alone, outside any ambient transaction. On Mono, opening a WCF
      // ServiceHost leaves a completed TransactionScope on the thread that opened it, and an
      // open that reads Transaction.Current on that thread throws.
      using (new TransactionScope(TransactionScopeOption.Suppress))
      {
        cnn.Open();
      }
      return cnn;
    }

    private static DbCommand CreateCommand(DbConnection cnn, String sql, object[] values)
    {
      DbCommand cmd = cnn.CreateCommand();
      cmd.CommandText = sql;
      for (int i = 0; i < values.Length; i++)
      {
        DbParameter param = cmd.CreateParameter();
        param.ParameterName = "@p" + i;
        param.Value = values[i] ?? DBNull.Value;
        cmd.Parameters.Add(param);
      }
      return cmd;
    }

    #endregion
  }
}
