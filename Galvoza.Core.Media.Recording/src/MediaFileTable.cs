/*
 * Keeps one shared, reference-counted MediaFile per file name in a lazily created singleton table.
 * AddMediaFile wraps a file in a handle with count 1, each GetMediaFile adds a reference and each
 * CloseMediaFile releases one, so every get needs a matching close. When a handle's count drops
 * below one it closes the file and the table drops the entry. All table operations share one
 * static lock.
 */
using System;
using System.Collections;

using Galvoza.Core.Logging;

namespace Galvoza.Core.Media.Recording {
	internal class MediaFileHandle {
		internal MediaFileHandle( MediaFile file) {

			m_mdiaFile = file;
			m_nRefCount = 1;
		}

		/// <summary>
		/// Throws once the handle has been released, so a purged file is not handed out again.
		/// </summary>
		internal MediaFile GetReference() {

			MediaFile mdiaFile;

			lock( m_objLock) {
				if( m_nRefCount < 1) {

					throw new Exception( "MediaFile has been released");
				}

				m_nRefCount++;

				mdiaFile = m_mdiaFile;
			}

			return( mdiaFile);
		}

		internal void ReleaseReference() {

			lock( m_objLock) {
				m_nRefCount--;

				// Example: after an add (1) and one get (2), the first close leaves 1 and the
				// second reaches 0, closing the file and marking the handle purged (-1).
				if( m_nRefCount < 1) {
					if( m_mdiaFile != null) {
						try {
							m_mdiaFile.Close( false);
						}
						finally {
							m_mdiaFile = null;
						}
					}

					m_nRefCount = MEDIAFILE_REFCOUNT_PURGED;
				}
			}
		}

		internal bool IsValid {
			get {   
				lock( m_objLock) {
					return( (m_nRefCount > 0));
				}
			}
		}
		private const int MEDIAFILE_REFCOUNT_PURGED = -1;
		private int m_nRefCount = MEDIAFILE_REFCOUNT_PURGED;
		private MediaFile m_mdiaFile = null;
		private object m_objLock = new object();
	}

	public class MediaFileTable {

		private MediaFileTable() {
		}

		internal void AddMediaFile( MediaFile file ) {

			lock( sm_lock) {
				// A second file whose name is already present is ignored and not wrapped; the
				// first one stays registered.
				if( !m_mediaFiles.ContainsKey( file.FileName)) {

					m_mediaFiles.Add( file.FileName, new MediaFileHandle( file ) );
				}
			}
		}

		internal MediaFile GetMediaFile( string strFileName ) {

			MediaFile mediaFile;

			lock( sm_lock) {
				if( m_mediaFiles.ContainsKey( strFileName)) {

					MediaFileHandle fileHandle = (MediaFileHandle) m_mediaFiles[ strFileName];

					mediaFile = fileHandle.GetReference();
				}
				else {
					mediaFile = null;
				}
			}

			return( mediaFile);
		}

		internal void CloseMediaFile( MediaFile file ) {

			lock( sm_lock) {

				if( m_mediaFiles.ContainsKey( file.FileName ) ) {
					MediaFileHandle fileHandle = (MediaFileHandle) m_mediaFiles[ file.FileName ];

					// Exceptions from releasing, such as a failing Close, are swallowed so that
					// the check below can still remove the released entry.
					try {
						fileHandle.ReleaseReference();
					}
					catch {
					}

					if( !fileHandle.IsValid) {

						m_mediaFiles.Remove( file.FileName );
					}
				}
				else {
					LOG.ERROR( string.Format("MediaFileTable::CloseMediaFile: Could NOT find file {0}", 
						file.FileName ));
				}
			}
		}

		public static MediaFileTable GetMediaFileTable() {

			lock( sm_lock) {
				if (sm_manager == null) {

					sm_manager = new MediaFileTable();
				}

				return sm_manager;
			}
		}
			
		private static MediaFileTable sm_manager = null;
		private static readonly object   sm_lock = new object();
		private Hashtable m_mediaFiles = new Hashtable();
	}
}//namespace Galvoza.Core.Media.Recording
