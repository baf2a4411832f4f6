/*
 * Stores named configuration parameters as rows of a ParamStoreSet dataset, with each value held
 * as a serialized string. Every read and write runs under SyncRoot. A change to a row calls Save,
 * so the file follows memory. SetDefault and the name/value overloads go through IThis to
 * SetParam, so they reuse its locking and saving.
 */
namespace JaldeMex.CCTV.Server.Store
{
	using System;
	using System.Data;
	using System.Collections;
	using Galvoza.NetMedEx.Utility;
	using JaldeMex.CCTV.Server.Store.Xsd;

	/// <summary>
	/// Provides an xml-based implementation for Configuration Store.
	/// </summary>
	public sealed class RCXmlConfigStore : RCXmlStoreBase, IRCConfigStore, IRCServerStore
	{
		public const string DefaultFileName = "config.xml";

		public RCXmlConfigStore() : this(DefaultFileName, true)
		{}

		public RCXmlConfigStore(string filepath) : this(filepath, true)
		{}

		public RCXmlConfigStore(string filepath, bool mustClose) : base(filepath, typeof(ParamStoreSet), mustClose)
		{}

		#region IRCConfigStore members

		/// <summary>
		/// Explicit interface members can't be called on this directly, so this cast gives access
		/// to them.
		/// </summary>
		private IRCConfigStore IThis { get { return this; } }

		private ParamStoreSet DB { get { return DataSet as ParamStoreSet; } }

		private ParamStoreSet.ParamsRow Find(string name) {
			// Looks up the row by the table's primary key using the given name, and yields null
			// when no row matches.
			return DB.Params.Rows.Find(name) as ParamStoreSet.ParamsRow;
		}

		RCParam IRCConfigStore.GetParam(string name)
		{
			ParamCheck.NotNullOrEmpty(name);
			using( SyncRoot.Enter() ) {
				ParamStoreSet.ParamsRow row = Find(name);
				if( row != null )
					return RCParam.FromStringPair(row.Name, row.Value);
				else
					return null;
			}
		}

		void IRCConfigStore.SetParam(RCParam param)
		{
			ParamCheck.NotNull(param);

			using( SyncRoot.Enter() ) {
				ParamStoreSet.ParamsRow row = Find(param.FullName);
				if( row != null )
					row.Value = param.SerializeValue();
				else
					DB.Params.AddParamsRow(param.FullName, param.SerializeValue());
				// Save changes to file
				Save();
			}
		}

		void IRCConfigStore.SetParam(string name, object value)
		{
			IThis.SetParam( new RCParam(name, value) );
		}

		RCParam[] IRCConfigStore.ListParams(string section)
		{
			ParamCheck.NotNullOrEmpty(section);
			using( SyncRoot.Enter() ) {
				ArrayList list = new ArrayList();
				foreach( ParamStoreSet.ParamsRow row in DB.Params ) {
					// This is a plain prefix match, so section "cam" also picks up "camera.x".
					if( row.Name.StartsWith(section) ) {
						list.Add( RCParam.FromStringPair(row.Name, row.Value) );
					}
				}
				return list.ToArray(typeof(RCParam)) as RCParam[];
			}
		}

		void IRCConfigStore.RemoveParam(string name)
		{
			// Unlike the other members, a null or empty name returns quietly here instead of
			// failing a check.
			if( string.IsNullOrEmpty(name) )
				return;
			using( SyncRoot.Enter() ) {
				ParamStoreSet.ParamsRow row = Find(name);
				if( row != null ) {
					DB.Params.Rows.Remove(row);
					Save();
				}
			}
		}

		void IRCConfigStore.SetDefault(RCParam param)
		{
			ParamCheck.NotNull(param);
			using( SyncRoot.Enter() ) {
				// The check and the write both happen inside the held lock, so no other caller can
				// add the name in between. GetParam and SetParam enter SyncRoot again while it is
				// held here.
				if( IThis.GetParam(param.FullName) == null )
					IThis.SetParam(param);
			}
		}

		void IRCConfigStore.SetDefault(string name, object value) {
			IThis.SetDefault( new RCParam(name, value) );
		}

		#endregion
	}
}
