using System;

using Galvoza.NetMedEx.Utility ;

using JaldeMex.CCTV.Server ;
using JaldeMex.CCTV.Server.Store ;
using JaldeMex.CCTV.Server.Store.Xsd ;

namespace JaldeMex.CCTV.Server.Store
{
	/// <summary>
	/// XML implementation of the <see cref="IRCMapStore"/> using the data
	/// stored in an instance of the <see cref="MapStore"/> typed dataset
	/// </summary>
	public sealed class RCXmlMapStore : RCXmlStoreBase, IRCMapStore, IRCServerStore
	{
		/// <summary>
		/// Creates a new instance of the <see cref="RCXmlMapStore"/> class
		/// </summary>
		/// <param name="filepath">File to use</param>
		public RCXmlMapStore ( string filepath ) : this ( filepath , true )
		{ }
		/// <summary>
		/// Creates a new instance of the <see cref="RCXmlMapStore"/>
		/// class
		/// </summary>
		/// <param name="filepath">File to use</param>
		/// <param name="mustClose">
		/// Flag dictating if the process must close when a fatal error
		/// occurs
		/// </param>
		public RCXmlMapStore ( string filepath, bool mustClose ) :
			base ( filepath , typeof ( MapStore ) , mustClose )
		{ }

		/// <summary>
		/// Accesses the typed dataset used to store data
		/// </summary>
		private MapStore DB
		{
			get { return DataSet as MapStore ; }
		}
		/// <summary>
		/// Retrieves a mapset by ID
		/// </summary>
		/// <param name="mapsetID">ID of the mapset to fetch</param>
		/// <returns>
		/// The requested mapset, or <b>null</b> if the ID could not
		/// be found in the store
		/// </returns>
		public RCMapset GetMapset ( string mapsetID )
		{
			if ( String.IsNullOrEmpty ( mapsetID ) )
			{
				LOG.INFO ( false , "No mapset ID provided, " +
					"returning null" ) ;
				return null ;
			}

			MapStore.MapsetsRow ms ;
			MapObjectList objs ;
			string path ;
			// GetMapset holds the store lock for the whole read, so the mapset row and its object
			// rows come from one consistent state.
			using ( SyncRoot.Enter ( ) )
			{
				ms = DB.Mapsets.FindByID ( mapsetID ) ;
				if ( ms == null )
				{
					return null ;
				}
				
				objs = new MapObjectList ( ) ;
				foreach ( MapStore.MapObjectsRow obj
					in ms.GetMapObjectsRows ( ) )
				{
					objs.Add ( new RCMapObject ( obj.Key , obj.Type ,
						obj.ObjectID , obj.Param , obj.Page ) ) ;
				}

				// Path is optional in the store; a mapset without one reports its name as its
				// path.
				path = ms.Name ;
				if ( ! ms.IsPathNull ( ) )
				{
					path = ms.Path ;
				}
				
				return new RCMapset ( ms.ID , ms.Name , path ,
					objs.ToArray ( ) ) ;
			}
		}
		/// <summary>
		/// Retrieves the mapsets by their names
		/// </summary>
		/// <param name="mapsetName">Name of the mapset to fetch</param>
		/// <param name="ignoreCase">
		/// <b>True</b> to ignore the case, <b>false</b> for an exact
		/// match
		/// </param>
		/// <returns>
		/// The mapsets with the requested name, or an empty array if
		/// none could be found in the store
		/// </returns>
		public RCMapset[ ] GetMapsetsByName ( string mapsetName ,
			bool ignoreCase )
		{
			StringList mapsetIDs = new StringList ( ) ;
			if ( ignoreCase )
			{
				mapsetName = mapsetName.ToLower ( ) ;
			}

			string name ;
			using ( SyncRoot.Enter ( ) )
			{
				// The row count is an upper bound on matches, so the list never has to grow.
				mapsetIDs.Capacity = DB.Mapsets.Rows.Count ;
				foreach ( MapStore.MapsetsRow ms in DB.Mapsets.Rows )
				{
					if ( ms.IsNameNull ( ) )
					{
						continue ;
					}
					name = ms.Name ;
					if ( ignoreCase )
					{
						name = name.ToLower ( ) ;
					}
					if ( name == mapsetName )
					{
						mapsetIDs.Add ( ms.ID ) ;
					}
				}
			}

			MapsetList mapsets = new MapsetList ( mapsetIDs.Count ) ;
			RCMapset mapset ;
			// Mapsets are built after the lock is released, so one deleted in between comes back
			// null and is left out rather than failing the call.
			foreach ( string id in mapsetIDs )
			{
				mapset = GetMapset ( id ) ;
				if ( mapset != null )
				{
					mapsets.Add ( mapset ) ;
				}
			}

			return mapsets.ToArray ( ) ;
		}
		/// <summary>
		/// Adds a new mapset to the store
		/// </summary>
		/// <param name="mapset">Mapset to add</param>
		public void AddMapset ( RCMapset mapset )
		{
			MapStore.MapsetsRow ms ;
			using ( SyncRoot.Enter ( ) )
			{
				// The mapset row is added first because each object row takes it as its parent.
				ms = DB.Mapsets.AddMapsetsRow ( mapset.MapsetID ,
					mapset.Name , mapset.Path ) ;
				foreach ( RCMapObject obj in mapset.MapObjects )
				{
					try 
					{
						DB.MapObjects.AddMapObjectsRow ( obj.ObjectID ,
							obj.ObjectParam , ms , obj.ObjectType ,
							obj.ObjectPage , obj.ObjectKey ) ;
					}
					catch ( Exception ex )
					{
						// A bad object is logged and dropped, but the mapset and its other objects
						// are still added and saved.
						LOG.WARN ( true , "Failed to add map object, " +
							"object skipped: {0}" , ex.Message ) ;
					}
				}
				Save ( ) ;
			}
		}
		/// <summary>
		/// Updates a mapset to the store
		/// </summary>
		/// <param name="mapset">Mapset to update</param>
		public void UpdateMapset ( RCMapset mapset )
		{
			using ( SyncRoot.Enter ( ) )
			{
				// DeleteMapset and AddMapset enter SyncRoot again while it is held here, so it
				// must allow re-entry from the same thread. Holding it across both calls keeps
				// readers from seeing the mapset missing between delete and add.
				DeleteMapset ( mapset.MapsetID ) ;
				AddMapset ( mapset ) ;
				Save ( ) ;
			}
		}
		/// <summary>
		/// Deletes a mapset from the store
		/// </summary>
		/// <param name="mapsetID">ID of the mapset to delete</param>
		public void DeleteMapset ( string mapsetID )
		{
			using ( SyncRoot.Enter ( ) )
			{
				MapStore.MapsetsRow ms = DB.Mapsets.FindByID ( mapsetID ) ;
				DB.Mapsets.RemoveMapsetsRow ( ms ) ;
				Save ( ) ;
			}
		}
		/// <summary>
		/// Returns a list of all mapsets in the data store
		/// </summary>
		/// <returns>A list of every single mapset in the store</returns>
		public RCMapset[ ] ListMapsets ( )
		{
			StringList list = new StringList ( ) ;
			using ( SyncRoot.Enter ( ) )
			{
				// Only IDs are gathered under the lock; each mapset is then rebuilt through
				// GetMapset.
				list.Capacity = DB.Mapsets.Rows.Count ;
				foreach ( MapStore.MapsetsRow ms in DB.Mapsets.Rows )
				{
					list.Add ( ms.ID ) ;
				}
			}

			MapsetList mapsets = new MapsetList ( list.Count ) ;
			RCMapset mapset ;
			foreach ( string id in list )
			{
				mapset = GetMapset ( id ) ;
				if ( mapset != null )
				{
					mapsets.Add ( mapset ) ;
				}
			}

			return mapsets.ToArray ( ) ;
		}

		/// <summary>
		/// Returns the root folder in which all maps are stored
		/// </summary>
		string IRCMapStore.MapRootFolder
		{
			get
			{
				// Map data sits in a folder beside the store file, checked as writable on every
				// read of this property.
				string root = System.IO.Path.GetDirectoryName ( Filepath ) ;
				root = System.IO.Path.Combine ( root , "mapsetData" ) ;
				ParamCheck.CanCreateWritableDirectory ( root ) ;
				return root ;
			}
		}
		/// <summary>
		/// The folder in which mapset archives are stored
		/// </summary>
		string IRCMapStore.MapArchiveFolder
		{
			get
			{
				string destFolder =
					System.IO.Path.GetDirectoryName ( Filepath ) ;
				destFolder = System.IO.Path.Combine ( destFolder ,
					"mapsetArchive" ) ;
				ParamCheck.CanCreateWritableDirectory ( destFolder ) ;
				return destFolder ;
			}
		}
	}
}
