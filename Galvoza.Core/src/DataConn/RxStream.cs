/*
 * Buffers bytes pushed by a connection's receive callback in a fixed-size ring buffer and hands
 * them out through blocking Stream reads. OnConnData copies each chunk in at m_head, and Read
 * copies out from m_tail. m_available counts the bytes between them and changes only under m_lock.
 * m_dataAvailable lets Read sleep while the buffer is empty, and m_spaceAvailable lets the
 * producer sleep while it is full. Close, which also runs when the connection raises
 * ReceiveComplete, signals and disposes both events so blocked callers wake and Read then returns
 * 0.
 */
using System;
using System.IO;
using Galvoza.Core.Logging;

namespace Galvoza.Core.DataConn
{
	public class RxStream : System.IO.Stream
	{
		private BaseConn						m_conn;
		private byte[]							m_buffer;
		private int								m_tail;
		/// <summary>
		/// Next write index; the wrap logic keeps it below m_buffer.Length, so a write ending
		/// exactly at the end sets it back to 0.
		/// </summary>
		private int								m_head;
        /// <summary>
        /// Manual-reset so it stays signaled while bytes remain, letting several Read calls pass;
        /// only Read resets it, once the buffer empties.
        /// </summary>
        private System.Threading.ManualResetEvent m_dataAvailable;
        /// <summary>
        /// Starts signaled and auto-resets, so each Set releases one waiting producer pass.
        /// </summary>
        private System.Threading.AutoResetEvent m_spaceAvailable;
		private int								m_available;

        private object                          m_lock = new object();

        public RxStream(BaseConn conn)
		{
			if (conn == null) {
				throw new ArgumentNullException("conn");
			}
			if (conn.IsReceiving) {
				throw new ArgumentException("Connection is already receiving","conn");
			}
			m_dataAvailable = new System.Threading.ManualResetEvent(false);
            m_spaceAvailable = new System.Threading.AutoResetEvent(true);
			m_conn = conn;		
			m_buffer = new byte[m_conn.RxBufferLength];
            // Subscribing before StartReceive means a completion arriving as soon as receiving
            // begins still closes the stream.
            m_conn.ReceiveComplete += OnReceiveComplete;
            m_conn.StartReceive(OnConnData);
        }

		private void OnReceiveComplete(object sender, EventArgs e)
		{
			Close();
		}

        private object SyncRoot
        {
            get
            {
                return m_lock;
            }
        }

		private int	DataAvailable
		{
			get {
				return m_available;
			}
		}

		private int	SpaceAvailable
		{
			get {
				return m_buffer.Length-m_available;
			}
		}

		
		private void OnConnData(byte[] buffer,int count, DateTime utcTimestamp)
		{
			//calls file stream read
			if (m_conn.IsDisposed) {
				//ugh? probably should just bail...
				LOG.WARN_EX("Connection is null or disposed");
				return;
			}
			if (count <= 0) {
                LOG.WARN("Zero or less data received");
                return;
			}
            // Waiting in 1 s slices re-tests the space even if a Set is missed. Read only frees
            // space, so once the test passes the space stays free until the copy below.
            while (this.SpaceAvailable < count)
            {
                // Copied to a local because Close can null the field after the check; a handle
                // already disposed throws instead, and either way the chunk is dropped.
                System.Threading.AutoResetEvent spaceAvailable = m_spaceAvailable;
                if (spaceAvailable == null)
                {
                    return;
                }
                try
                {
                    spaceAvailable.WaitOne(1000, true);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
            }
            lock (SyncRoot)
            {
                // Strict > keeps m_head below the length: with length 8, m_head 6 and count 2, the
                // else branch fills 6..7, copies nothing to the start and sets m_head to 0.
                if (m_buffer.Length - m_head > count)
                {
                    Buffer.BlockCopy(buffer, 0, m_buffer, m_head, count);
                    m_head += count;
                }
                else {
                    //split write
                    int a = m_buffer.Length - m_head;
                    Buffer.BlockCopy(buffer, 0, m_buffer, m_head, a);
                    Buffer.BlockCopy(buffer, a, m_buffer, 0, count-a);
                    m_head = count-a;
                }
                m_available += count;
                if (count > 0 && m_dataAvailable != null)
                {
                    m_dataAvailable.Set();
                }
            }           
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			//reads some bytes into the buffer at buffer,[offset], up to count
			if (buffer == null) {
				LOG.ERROR_EX("Null buffer");
				throw new ArgumentNullException();
			}
			if (offset < 0) {
				LOG.ERROR_EX("Negative offset specified");
				throw new ArgumentOutOfRangeException("offset");
			}
			if (count < 0) {
				LOG.ERROR_EX("Negative count specified");
				throw new ArgumentOutOfRangeException("count");
			}
			if (buffer.Length < (offset+count)) {
				LOG.ERROR_EX("Buffer not large enough");
				throw new ArgumentException();
			}
            if (m_dataAvailable != null)
            {
                try
                {
                    // No overall limit, so Read blocks until a write or Close signals the event.
                    while (!m_dataAvailable.WaitOne(1500, true))
                    {
                    }
                }
                catch (Exception e)
                {
                    LOG.WARN("Failed to set wait for data available event", e);
                }
            }
            int nRead;
			int toCopy1;
			lock (SyncRoot)
            {
			//count can only be decremented in here, so its ok to wait then lock
            nRead = Math.Min(this.DataAvailable, count);
				if (nRead == 0) {
					// This is end of stream once Close wakes a reader with nothing buffered.
					return 0;
				}
				if (m_buffer.Length-m_tail > nRead) {
					//can copy from m_buffer
					Buffer.BlockCopy(m_buffer,m_tail,buffer,offset,nRead);
					m_tail += nRead;
				} else {
					//read in two parts
					toCopy1 = m_buffer.Length-m_tail;
					Buffer.BlockCopy(m_buffer,m_tail,buffer,offset,toCopy1);
					Buffer.BlockCopy(m_buffer,0,buffer,offset+toCopy1,nRead-toCopy1);
					m_tail = nRead-toCopy1;
				}
				m_available -= nRead;
				if (m_available < 0) {
					LOG.ERROR_EX("Negative balance");
				}
				if (this.DataAvailable == 0 && m_dataAvailable != null) {
					// Reset happens under the same lock that writes use to Set, so it cannot clear
					// a signal for bytes just added.
					m_dataAvailable.Reset();
				}
				if (this.SpaceAvailable > 0 && m_spaceAvailable != null) {
					try
					{
						m_spaceAvailable.Set();
					}
					catch (Exception e)
					{
						LOG.WARN("Failed to set space available event", e);
					}
				}
			}

			return nRead;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		public override bool CanRead
		{
            // Follows the connection, so it turns false when receiving stops, even while buffered
            // bytes remain readable.
            get { return m_conn.IsReceiving; }
		}

		public override bool CanWrite
		{
            get { return false; }
		}

		public override bool CanSeek
		{
            get { return false; }
		}

		public override void Close()
		{
			//release the lock on the stream data
			//we are giving up
			//there may be somebody waiting on an event handle, so trigger it before we destroy it...
			lock (this.SyncRoot) {
				if (m_dataAvailable != null) {
					m_dataAvailable.Set();
					m_dataAvailable.Close();
					m_dataAvailable = null;
				}
				if (m_spaceAvailable != null)
				{
					m_spaceAvailable.Set();
					m_spaceAvailable.Close();
					m_spaceAvailable = null;
				}
				m_conn.Close();
			}
		}

		public override void Flush()
		{
		}

		public override long Length
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public override long Position
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}
	}
}
