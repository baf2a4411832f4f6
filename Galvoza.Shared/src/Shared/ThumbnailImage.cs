/*
 * Holds a thumbnail image with an optional source stream and timestamp, and owns both: disposing
 * releases the image and closes the stream. Constructors without a time leave it at
 * DateTime.MinValue. Each property access first checks, under the private lock, that the object is
 * not disposed, and throws ObjectDisposedException otherwise.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace Galvoza.Shared
{
    public class ThumbnailImage : IDisposable
    {
		private Image m_imgThumbnail;
		private Stream m_imgStream;
		private DateTime m_imgTime;
		private bool m_fIsDisposed = false;
        private object m_objLock = new object();

		public ThumbnailImage(Image imgTN, Stream imgStream, DateTime imgTime)
		{
			m_imgThumbnail = imgTN;
			m_imgStream = imgStream;
			m_imgTime = imgTime;
		}

		public ThumbnailImage(Image imgTN, Stream imgStream)
		{
			m_imgThumbnail = imgTN;
			m_imgStream = imgStream;
		}

		public ThumbnailImage(Image imgTN, DateTime imgTime)
		{
			m_imgThumbnail = imgTN;
			m_imgTime = imgTime;
		}

		public ThumbnailImage(Image imgTN)
		{
			m_imgThumbnail = imgTN;
		}

        private void CheckDisposed()
        {
            lock (this.SyncRoot)
            {
                if (m_fIsDisposed) throw new ObjectDisposedException(null);
            }
        }

		public System.Drawing.Image RecordingImage
		{
			get
            {
                CheckDisposed();
                return m_imgThumbnail;
            }
			set
            {
                CheckDisposed();
                m_imgThumbnail = value;
            }
		}

		public System.DateTime ThumbnailDateTime
		{
			get
            {
                CheckDisposed();
                return m_imgTime;
            }
			set
            {
                CheckDisposed();
                m_imgTime = value;
            }
		}
		
		~ThumbnailImage() 
		{
			InternalDispose(false);
		}

		public void Dispose() 
		{
			// Finalization is suppressed before cleanup. The finalizer path passes false and so
			// only marks the object disposed, never touching the image or stream, which may
			// already be finalized.
			GC.SuppressFinalize(this);
			InternalDispose(true);
		}

        private object SyncRoot
        {
            get { return m_objLock; }
        }

		private void InternalDispose(bool fDisposing) 
		{
			lock(this.SyncRoot)
			{
				// The flag is tested under the lock, so any Dispose call after the first does
				// nothing.
				if(m_fIsDisposed == false)
				{
					if(fDisposing == true) 
					{
						if(m_imgThumbnail != null)
						{
							m_imgThumbnail.Dispose();
							m_imgThumbnail = null;
						}

						if(m_imgStream != null)
						{
							m_imgStream.Close();
							m_imgStream = null;
						}
					}
					
					m_fIsDisposed = true;
				}
			}
		}
    }
}
