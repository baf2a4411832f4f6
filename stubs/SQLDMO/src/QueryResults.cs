// Stand-in for the SQL-DMO QueryResults object: a result set with 1-based rows and columns. The stand-in's
// results hold text (NVARCHAR) columns only; the other getters convert that text.
using System;
using System.Globalization;

namespace SQLDMO
{
	/// <summary>
	/// The result of SQLDMO.Database.ExecuteWithResults.
	/// </summary>
	public class QueryResults
	{
		private string m_column;
		private string[] m_values;

		internal QueryResults(string column, string[] values)
		{
			m_column = column;
			m_values = values;
		}

		public int Columns
		{
			get { return 1; }
		}

		public int Rows
		{
			get { return m_values.Length; }
		}

		public string get_ColumnName(int Column)
		{
			return m_column;
		}

		public SQLDMO_QUERY_DATATYPE get_ColumnType(int Column)
		{
			return SQLDMO_QUERY_DATATYPE.SQLDMOType_NVARCHAR;
		}

		public string GetColumnString(int Row, int Column)
		{
			return m_values[Row - 1];
		}

		public int GetColumnLong(int Row, int Column)
		{
			return int.Parse(GetColumnString(Row, Column), CultureInfo.InvariantCulture);
		}

		public float GetColumnFloat(int Row, int Column)
		{
			return float.Parse(GetColumnString(Row, Column), CultureInfo.InvariantCulture);
		}

		public DateTime GetColumnDate(int Row, int Column)
		{
			return DateTime.Parse(GetColumnString(Row, Column), CultureInfo.InvariantCulture);
		}

		public object GetColumnGUID(int Row, int Column)
		{
			return new Guid(GetColumnString(Row, Column)).ToByteArray();
		}
	}
}
