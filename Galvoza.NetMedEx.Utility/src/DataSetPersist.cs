using System;
using System.Data;
using System.IO;
using System.Xml;

namespace Galvoza.NetMedEx.Utility
{
	/// <summary>
	/// Keeps a typed DataSet in an XML file. A save writes a temp file, moves the current file to a
	/// backup, moves the temp file into place and then deletes the backup.
	/// </summary>
	public abstract class DataSetPersist : BaseSynchronised, ISerialisableDataStore
	{
		private readonly DataSet m_dataSet;
		private readonly string m_path;
		private readonly string m_tempPath;
		private readonly string m_oldPath;
		private bool m_saveRequired;
		private event EventHandler m_savedEvent;
		private readonly SimpleMutex m_saving = new SimpleMutex();

		protected DataSetPersist( string path, Type dsType )
		{
			m_dataSet = (DataSet)Activator.CreateInstance( dsType );
			path = Path.GetFullPath( path );
			m_path = path;
			m_tempPath = m_path + "-temp";
			m_oldPath = m_path + "-old";
			// The main file wins. The backup is only read when the main file is missing, for
			// example after a save stopped between its two moves. It is then written back as the
			// main file.
			if ( File.Exists( m_path ) )
				m_dataSet.ReadXml( m_path );
			else if ( File.Exists( m_oldPath ) )
			{
				m_dataSet.ReadXml( m_oldPath );
				m_dataSet.WriteXml( m_path );
			}
			else
			{
				string directory = Path.GetDirectoryName( path );
				if ( Directory.Exists( directory ) == false )
					Directory.CreateDirectory( directory );
				// A new store starts as the XML of an empty instance of dsType, so the main file
				// always exists before the first save.
				m_dataSet.WriteXml( path );
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread. If another save holds m_saving, this call only sets
		/// m_saveRequired, and the running save repeats itself once so the latest data reaches
		/// disk.
		/// </summary>
		private void PrivSave( object state )
		{
			if ( m_saving.Acquire() == false )
			{
				m_saveRequired = true;
				return;
			}
			try
			{
				using ( SyncRoot.Enter() )
				{
					// A save queued just before disposal can run after it, or while it is still
					// in progress. It must not touch a disposed store.
					if ( IsDisposed || IsDisposing )
						return;
					// Any temp file left by an earlier save is removed first.
					if ( File.Exists( m_tempPath ) )
						File.Delete( m_tempPath );
					m_dataSet.WriteXml( m_tempPath );
					// replace the file with the new one - this is done in a set of moves

					// delete any backup
					if ( File.Exists( m_oldPath ) )
						File.Delete( m_oldPath );

					// rename the current -> backup
					File.Move( m_path, m_oldPath );

					// rename the new -> good
					File.Move( m_tempPath, m_path );

					// delete the backup
					File.Delete( m_oldPath );

					// Changes are accepted only after the new file is in place. If a write or move
					// throws, the pending changes are kept.
					m_dataSet.AcceptChanges();
					if ( m_savedEvent != null )
						m_savedEvent( this, new EventArgs() );
				}
			}
			finally
			{
				// SimpleMutex does not let its holder take it again, so it is released before the
				// repeat pass. Each queued call that arrived during the save adds at most one extra
				// pass.
				m_saving.Release();
				if ( m_saveRequired )
				{
					m_saveRequired = false;
					PrivSave( state );
				}
			}
		}

		protected DataSet DataSet
		{
			get
			{
				DataSet returnMe;
				using ( SyncRoot.Enter() )
				{
					CheckDisposed();
					returnMe = m_dataSet;
				}
				return returnMe;
			}
		}


		protected override void Dispose( bool isDisposing )
		{
			try
			{
				// Only queues a save and does not wait for it. The save then sees IsDisposed and
				// returns early.
				if ( isDisposing )
					Save();
			}
			finally
			{
				base.Dispose( isDisposing );
			}
		}

		protected void Save()
		{
			using ( SyncRoot.Enter() )
			{
				CheckDisposed();
				System.Threading.ThreadPool.QueueUserWorkItem( new System.Threading.WaitCallback( PrivSave ) );
			}
		}

		protected string Filepath
		{
			get
			{
				return m_path;
			}
		}

		public event EventHandler Saved
		{
			add
			{
				using ( SyncRoot.Enter() )
				{
					CheckDisposed();
					m_savedEvent += value;
				}
			}
			remove
			{
				using ( SyncRoot.Enter() )
					m_savedEvent -= value;
			}
		}

		public void Close()
		{
			BaseDispose();
		}

        public void SetData(DataSet newData)
        {
            ParamCheck.IsInstanceOf( newData, m_dataSet.GetType() );
			using ( SyncRoot.Enter() )
			{
				m_dataSet.Clear();
				// Clear and then Merge replace the contents with newData. AcceptChanges marks
				// every row unchanged before the save is queued.
				m_dataSet.Merge( newData );
				m_dataSet.AcceptChanges();
				Save();
			}
		}

		public DataSet GetDataCopy()
		{
			DataSet returnMe;
			using ( SyncRoot.Enter() )
				returnMe = m_dataSet.Copy();
			return returnMe;
		}

		string ISerialisableDataStore.SerialiseStore()
		{
			string returnMe;
			using ( SyncRoot.Enter() )
				returnMe = m_dataSet.GetXml();
			return returnMe;
		}

		void ISerialisableDataStore.DeserialiseStore( string serialised )
		{
			using ( SyncRoot.Enter() )
			{
				Type dsType = m_dataSet.GetType();
				DataSet newDs = (DataSet)Activator.CreateInstance( dsType );
				XmlReaderSettings settings = new XmlReaderSettings();
				// DTDs are refused and no resolver is set, so incoming text cannot pull in
				// external entities. Any inline schema is ignored and the existing typed schema is
				// used.
				settings.DtdProcessing = DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				using ( StringReader sr = new StringReader( serialised ) )
				using ( XmlReader reader = XmlReader.Create( sr, settings ) )
					newDs.ReadXml( reader, System.Data.XmlReadMode.IgnoreSchema );
                SetData(newDs);
			}
		}
	}
}
