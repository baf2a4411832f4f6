// Stand-in for the SQL-DMO enumerations that JaldeMex.CCTV.Server.Store.DatabaseManagerSqlDmo names
// (only the members it uses; the COM values are not reproduced).
namespace SQLDMO
{
	public enum SQLDMO_VERIFYCONN_TYPE
	{
		SQLDMOConn_CurrentState
	}

	public enum SQLDMO_EXEC_TYPE
	{
		SQLDMOExec_Default
	}

	public enum SQLDMO_DB_STATUS
	{
		SQLDMODBStat_Normal
	}

	public enum SQLDMO_QUERY_DATATYPE
	{
		SQLDMOType_DDH_DATETIME,
		SQLDMOType_DDH_SMALLDATETIME,
		SQLDMOType_TINYINT,
		SQLDMOType_SMALLINT,
		SQLDMOType_INT,
		SQLDMOType_MONEY,
		SQLDMOType_NTEXT,
		SQLDMOType_CHARACTER,
		SQLDMOType_VARCHAR,
		SQLDMOType_NCHAR,
		SQLDMOType_NVARCHAR,
		SQLDMOType_REAL,
		SQLDMOType_FLOAT,
		SQLDMOType_BINARY
	}
}
