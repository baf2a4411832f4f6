using System;
using System.IO;

using Galvoza.Core.Logging;

namespace Galvoza.Core.DataConn
{
    /// <summary>
    /// A connection based on a file.
    /// </summary>
    public class FileConn : BaseConn
    {
        /// <summary>
        /// Depth of the base connection's queue, fixed for every file connection regardless of
        /// buffer size.
        /// </summary>
        private const int FILE_QUEUE_SIZE = 256;

        private FileStream m_file;  //!< file reader
        private int m_bufLen;       //!< buffer length
        private bool m_repeat;      //!< repeat from start of file (circular)

        /// <summary> instantiate file connection using default buffer size
        /// and no repeat</summary>
        /// <param name="filepath">path to the file.</param>
        public FileConn (string filepath) : this (filepath, false, 655360)
        {
        }

        /// <summary>instantiate file connection using default buffer
        /// size and file repeat.</summary>
        public FileConn (string filepath, bool repeat) : this (filepath, repeat, 655360)
        {
            m_fFlush = false;
        }
        
        /// <summary>instantiate file connection, no repeat and
        /// specify buffer size.</summary>
        /// <param name="filepath">path to the media file.</param>
        /// <param name="bufLen">buffer size.</param>
        public FileConn (string filepath, int bufLen) : this (filepath, false, bufLen)
        {
        }

        /// <summary>Instantiate file connection, specify buffer size
        /// and make file repeatable.</summary>
        /// <param name="filepath">file path.</param>
        /// <param name="repeat">is file repeatable.</param>
        /// <param name="bufLen">buffer size.</param>
        public FileConn (string filepath, bool repeat, int bufLen) : 
        base (Path.GetFileName(filepath), FILE_QUEUE_SIZE)
        {
            m_bufLen = bufLen;
            m_repeat = repeat;

            // Opened for asynchronous reads with the buffer size as the stream buffer; other
            // readers may share the file but writers may not. Throws here if the file is missing,
            // so no half-built connection exists.
            m_file = new FileStream (filepath, FileMode.Open, FileAccess.Read, 
                                     FileShare.Read, m_bufLen, true);
            m_fFlush = false;
        }

        /// <summary>
        /// Starts one asynchronous read into a fresh buffer; each completed read queues that
        /// buffer, so buffers are never reused across reads.
        /// </summary>
        private void BeginFileRx ()
        {
            if (m_file == null)
            {
                LOG.WARN ("File has been disposed");
                OnConnectionLost ();
                return;
            }

            byte[] aBytes = new byte[m_bufLen];
            try
            {
                m_file.BeginRead (aBytes, 0, aBytes.Length, 
                                  new AsyncCallback(OnFileData), aBytes);
            }
            catch (Exception e)
            {
                LOG.ERROR ("Failed to receive from file", e);
                OnConnectionLost ();
                // Rethrown after reporting the loss so the caller of a restart sees the failure
                // too.
                throw;
            }
        }

        /// <summary>
        /// Completion of one read: queues the data, then starts the next read, forming a chain that
        /// ends only on end of file, error or disposal.
        /// </summary>
        private void OnFileData (IAsyncResult ar)
        {
            int nRead = 0;
            if (m_file == null)
            {
                OnConnectionLost ();
                return;
            }

            try
            {
                nRead = m_file.EndRead (ar);

                // With repeat on and a non-empty file, a zero-length read rewinds and still queues
                // a zero-byte chunk before reading again from the start.
                if (nRead == 0)
                {
                    if (m_repeat && m_file.Length > 0)
                    {
                        m_file.Seek (0, SeekOrigin.Begin);
                    }
                    else
                    {
                        // Without repeat, end of file goes through the catch below, so it is
                        // reported as a lost connection.
                        throw new EndOfStreamException
                            ("Zero read indicates end of stream");
                    }
                }
                QueueData ((byte[]) ar.AsyncState, nRead, m_file.Name);
            }
            catch (Exception e)
            {
                LOG.WARN ("Failed to receive data", e);
                LOG.WARN_EX ("Connection {0} not restarting receive", ConnectionName);
                OnConnectionLost ();
                // Returning here ends the read chain; nothing restarts it.
                return; // do not restart receive
            }

            // start another receive
            try
            {
                BeginFileRx ();
            }
            catch (Exception e)
            {
                // Swallowed because this runs on a callback thread; BeginFileRx has already
                // reported the loss.
                LOG.ERROR ("Failed to restart file read", e);
            }
        }

        protected override void SubStartReceive ()
        {
            BeginFileRx ();
        }

        protected override void Dispose (bool disposing)
        {
            if (disposing && m_file != null)
            {
                // Nulling the file makes any pending callback or restart report a lost connection
                // instead of using a closed stream.
                m_file.Close ();
                m_file = null;
            }
            base.Dispose (disposing);
        }

        /// <summary>file buffer length accessor</summary>
        public override int RxBufferLength { get { return m_bufLen; } }
    }
}
