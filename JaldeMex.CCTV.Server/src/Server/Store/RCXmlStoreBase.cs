using System;
using System.Data;

using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Server.Store
{
	/// <summary>
	/// Base of the XML stores: a typed DataSet kept in one XML file.
	/// </summary>
	public abstract class RCXmlStoreBase : DataSetPersist, IRCServerStore
	{
		private bool m_mustClose;

		/// <param name="filepath">XML file of the store; created with an empty set when missing</param>
		/// <param name="dsType">Type of the typed DataSet held</param>
		/// <param name="mustClose">Whether the server must close the store when it shuts down</param>
		protected RCXmlStoreBase(string filepath, Type dsType, bool mustClose) : base(filepath, dsType)
		{
			m_mustClose = mustClose;
		}

		public bool RequiresClose
		{
			get { return m_mustClose; }
		}

		protected DataSet DB
		{
			get { return DataSet; }
		}

		/// <summary>
		/// Whether a full name lies in a location: the location itself or any level below it, so
		/// "site1" holds "site1/cam" but not "site10/cam". An empty location is the root and holds all.
		/// </summary>
		protected static bool Contains(string fullName, string location)
		{
			if (string.IsNullOrEmpty(location))
				return true;
			if (fullName == null || !fullName.StartsWith(location, StringComparison.Ordinal))
				return false;
			return fullName.Length == location.Length || location.EndsWith("/") || fullName[location.Length] == '/';
		}
	}
}
