/*
 * Holds the file currently being played back, its file-table index and an absolute timeout
 * deadline. Close hands the file back to the shared MediaFileTable, which releases one reference.
 * Most accessors lock the object exposed as SyncRoot.
 */
using System;

using Galvoza.Core.Logging;

namespace Galvoza.Core.Media.Recording {
	internal class PlaybackFiles {

		internal PlaybackFiles() {
		}

		internal PlaybackFiles( MediaFile fileCurrent, uint fileCurrentIndex ) {
			m_currentPlaybackFile = fileCurrent;
			m_currentFtblIndex = fileCurrentIndex;
		}

		internal object SyncRoot { 
			get {return m_objLock;}
		}

		internal uint CurrentFileIndex {
			get { return m_currentFtblIndex;}
			set {m_currentFtblIndex = value;}
		}

		internal ulong Timeout {
			get {
				lock( SyncRoot) {
					return( m_nTimeout );
				}
			}
		}

		internal MediaFile CurrentPlaybackFile {
			get {
				lock( SyncRoot) {
					return( m_currentPlaybackFile);
				}
			}
			set {
				lock( SyncRoot) {
					m_currentPlaybackFile = value;
				}
			}
		}

		public void RefreshTimeout() {

			lock( SyncRoot ) {
				// The deadline is in DateTime ticks: 2000 × 10000 × 10 = 200,000,000 ticks of 100
				// ns, which is 20 seconds from now.
				m_nTimeout = (System.UInt64) DateTime.Now.Ticks + (ulong) PLAYBACKTIMEOUT_TCKS;
			}
		}

		public void Close() {

			lock( SyncRoot ) {
				LOG.WARN( "PlaybackFiles: PostRemoval: Timeout has occurred closing current playback file");

				if( m_currentPlaybackFile != null) {

					m_fileTable.CloseMediaFile( m_currentPlaybackFile);
					m_currentPlaybackFile = null;
					// 0xFFFFFFFF marks that no file-table index is current; with no file set, only
					// the warning is logged and the index keeps its value.
					m_currentFtblIndex = 0xFFFFFFFF;
				}
			}
		}

		private readonly int PLAYBACKTIMEOUT_TCKS = 2000 * 10000 * 10;

		private MediaFile m_currentPlaybackFile;
		private uint m_currentFtblIndex = 0xFFFFFFFF;
		private ulong m_nTimeout = 0;

		private MediaFileTable m_fileTable = MediaFileTable.GetMediaFileTable();
		private object m_objLock = new object();
	}
}
