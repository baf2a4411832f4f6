// Stand-in for the SQL-DMO Application object (SQLDMO.Application / ApplicationClass) and its NameList.
// It finds no servers on the network; the caller then offers its own default instance.
using System;
using System.Collections;

namespace SQLDMO
{
	/// <summary>
	/// The SQL-DMO application object.
	/// </summary>
	public interface Application
	{
		NameList ListAvailableSQLServers();
	}

	/// <summary>
	/// Creatable class of the application object.
	/// </summary>
	public class ApplicationClass : Application
	{
		/// <summary>
		/// Lists the SQL Server instances seen on the network: none here.
		/// </summary>
		public NameList ListAvailableSQLServers()
		{
			return new NameList();
		}
	}

	/// <summary>
	/// A list of names (strings).
	/// </summary>
	public class NameList : IEnumerable
	{
		private ArrayList m_names = new ArrayList();

		public IEnumerator GetEnumerator()
		{
			return m_names.GetEnumerator();
		}
	}
}
