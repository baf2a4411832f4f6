using System;
using System.IO;
using System.Threading;

namespace Galvoza.Core.Utilities
{
  /// <summary>
  /// PeekStream is a stream that supports peeking at the head of the
  /// stream.  The default stream size is 10K; a write that does not fit
  /// into the free space is rejected.
  /// </summary>
  public class PeekStream : Stream {
    //======================
    // Constants
    //

    // 10K stream size
    private const int DEF_STREAM_SIZE = 10240;
    /// <summary>
    /// Waits wake at least this often in ms, so Close and timeouts are noticed even without a
    /// pulse.
    /// </summary>
    private const int MONITOR_WAIT = 250;
    //======================
    // Member variables
    //

    private readonly int m_streamSize;

    private Byte[] m_data;

    /// <summary>
    /// m_head is where the next write goes; m_tail is the next byte to read. The buffer is empty
    /// when the two are equal.
    /// </summary>
    private int m_head;

    private int m_tail;

    private bool m_closed;

    private Object m_lock = new Object();
    /// <summary>
    /// Create a new one with the default size
    /// </summary>
    public PeekStream() {
      // The default size has no extra slot, so only 10239 bytes are usable.
      m_streamSize = DEF_STREAM_SIZE;
      m_data = new Byte[m_streamSize];
    }

    /// <summary>
    /// Constructs the stream with the tail as the same as the head
    /// </summary>
    /// <param name="size">
    /// Size of stream required
    /// </param>
    public PeekStream(int size) {
      // One extra slot is allocated because one slot always stays unused, so the requested size is
      // the full usable capacity.
      m_streamSize = size + 1;
      m_data = new Byte[m_streamSize];
    }

    /// <summary>
    /// Always true.
    /// </summary>
    public override bool CanRead {
      get {
        return true;
      }
    }

    /// <summary>
    /// Always false, seeking not supported.
    /// </summary>
    public override bool CanSeek {
      get {
        return false;
      }
    }

    /// <summary>
    /// Always true.
    /// </summary>
    public override bool CanWrite {
      get {
        return true;
      }
    }

    /// <summary>
    /// Length is the currently available length.
    /// </summary>
    public override long Length {
      get {
        long lResult;
        lock (m_lock) {
          lResult = GetAvailableBytes();
        }
        return (lResult);
      }
    }

    /// <summary>
    /// Position is not supported, and will throw.
    /// </summary>
    public override long Position {
      get {
        throw new NotSupportedException();
      }
      set {
        throw new NotSupportedException();
      }
    }

    /// <summary>
    /// Close the stream and unblock reads.
    /// </summary>
    public override void Close () {
      lock (m_lock) {
        m_closed = true;
        // Waiters see m_closed when their wait times out, since Close does not pulse them.
        base.Close();
      }
    }

    /// <summary>
    /// Flushing flushes the stream by discarding current contents.
    /// </summary>
    public override void Flush () {
      lock (m_lock) {
        // Flush discards unread data; it does not send it anywhere.
        m_head = m_tail = 0;
      }
    }

    /// <summary>
    /// Seek is not supported, and will throw.
    /// </summary>
    public override long Seek (long offset, SeekOrigin origin) {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Resizing is not supported, and will throw.
    /// </summary>
    public override void SetLength (long value) {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Read a single byte off of the stream.  Note that this call
    /// will block until data becomes available.
    /// </summary>
    /// <returns>
    /// An integer containing the data read.
    /// </returns>
    /// <exception cref="ObjectDisposedException">
    /// The stream is closed.
    /// </exception>
    public override int ReadByte () {
      Byte bResult;
      int  iResult;
      lock (m_lock) {
        while ( m_head == m_tail && ! m_closed) {
          Monitor.Wait(m_lock, MONITOR_WAIT);
        }
        // Closing discards any unread data: a reader throws even if bytes are still buffered.
        if (m_closed) {
          throw new ObjectDisposedException(GetType().FullName);
        }
        bResult = m_data[m_tail];
        m_tail = Adjust (m_tail, 1);
        iResult = bResult;
      }
      return (iResult);
    }

    /// <summary>
    /// Read a number of bytes into a buffer, starting at a buffer start
    /// offset.  Note that this function returns immediatel if there's
    /// no data immediatel available, instead of blocking. 
    /// </summary>
    /// <param name="buffer">
    /// Buffer to read data into.
    /// </param>
    /// <param name="offset">
    /// The starting index in the buffer.
    /// </param>
    /// <param name="count">
    /// The number of bytes to read.
    /// </param>
    /// <returns>
    /// An integer containing the number of bytes read,
    /// or propogates an exception if the
    /// stream becomes closed (or an IO error occurs...)
    /// </returns>
    public override int Read (byte[] buffer, int offset, int count) {
      int iNumAvailable;
      int iNumToDo;
			int iReturn;
      lock (m_lock) {
        if (buffer == null) {
          throw new ArgumentNullException("buffer");
        }
        // The size check may overflow if offset + count exceeds int.MaxValue. Negative offsets are
        // not checked here.
        if (buffer.Length < offset + count) {
          throw new ArgumentException ("Buffer is too small", "buffer");
        }
        if (m_closed) {
          throw new ObjectDisposedException (GetType().FullName);
        }
        // Read never waits; it returns 0 when the buffer is empty, which Stream callers normally
        // treat as end of stream.
        iNumAvailable = GetAvailableBytes();
        if (iNumAvailable == 0) {
          iReturn = 0;
        } else {
          iNumToDo = Math.Min (iNumAvailable, count);

          ReadBuffer (buffer, offset, iNumToDo);

          iReturn = iNumToDo;
        }
      }
	    return iReturn;
    }

    /// <summary>
    /// Ensure that a certain amount of data in the buffer is 
    /// available for peeking.  This call will block until the
    /// data is already available.
    /// </summary>
    /// <param name="count">
    /// The number of bytes to peek.
    /// </param>
    /// <exception cref="TimeoutException">
    /// Thrown if there is a timeout in acquual data
    /// </exception>
    public void Peek(int count)
    {
      // Int32.MaxValue ms is about 24.8 days, which in effect means no timeout.
      Peek(count, Int32.MaxValue);
    }
    
    /// <summary>
    /// Ensure that a certain amount of data in the buffer is 
    /// available for peeking.  This call will block until the
    /// data is already available.
    /// </summary>
    /// <param name="count">
    /// The number of bytes to peek.
    /// </param>
    /// <param name="nTimeout">
    /// Time wate before get data in ms
    /// </param>
    /// <exception cref="TimeoutException">
    /// Thrown if there is a timeout in acquual data
    /// </exception>
    public void Peek (int count, int nTimeout) {
      lock (m_lock) {
	      // The timer restarts after every pulse, so the timeout measures idle time between
	      // writes, not total time. Peek only waits and copies nothing.
	      DateTime dt = DateTime.UtcNow;
        while (GetAvailableBytes() < count && ! m_closed) {
          if (!Monitor.Wait(m_lock, MONITOR_WAIT))
          {
            TimeSpan ts = DateTime.UtcNow - dt;
            if (ts.TotalMilliseconds > nTimeout)
            {
              throw new TimeoutException("Failed to get message data");
            }
          }
          else
          {
            dt = DateTime.UtcNow;
          }
        }
        if (m_closed) {
          throw new ObjectDisposedException (GetType().FullName);
        }
      }
    }

    /// <summary>
    /// Retrieve the head of the stream, where afterwards all 
    /// the data will available still in the stream for later
    /// reading.
    /// </summary>
    /// <param name="buffer">
    /// The buffer to read into.
    /// </param>
    /// <param name="offset">
    /// Starting index in the buffer.
    /// </param>
    /// <param name="count">
    /// The number of bytes to read.
    /// </param>
    /// <exception cref="ObjectDisposedException">
    /// The stream is closed.
    /// </exception>
    public void Peek (Byte[] buffer, int offset, int count) {
      lock (m_lock) {
				if (buffer == null) {
          throw new ArgumentNullException("buffer");
        }
        if (buffer.Length < offset + count) {
          throw new ArgumentException ("Buffer is too small", "buffer");
        }
        // This waits with no timeout. A count larger than the free capacity can never be met, so
        // it waits until Close.
        while (GetAvailableBytes() < count && ! m_closed) {
          Monitor.Wait(m_lock, MONITOR_WAIT);
        }
        if (m_closed) {
          throw new ObjectDisposedException (GetType().FullName);
        }
        
        PeekBuffer (buffer, offset, count);
      }
    }

    /// <summary>
    /// Introduce data into the head of the stream.  This will cause
    /// all waiting threads to check their criteria again.
    /// </summary>
    /// <param name="buffer">
    /// Buffer containing bytes to write.
    /// </param>
    /// <param name="offset">
    /// Starting index in the buffer.
    /// </param>
    /// <param name="count">
    /// The number of bytes to write.
    /// </param>
    /// <exception cref="ObjectDisposedException">
    /// The stream is closed.
    /// </exception>
    /// <exception cref="IOException">
    /// Insufficient space exists to write the data
    /// </exception>
    public override void Write (byte[] buffer, int offset, int count) {
      int iNumFree;
      lock (m_lock) {
        if (m_closed) {
          throw new ObjectDisposedException (GetType().FullName);
        }
        iNumFree = GetFreeSpace();
        // A write is all or nothing, so a partial message never enters the buffer.
        if (iNumFree < count) {
          throw new IOException ("Can not write all bytes, so writing none.");
        }
        WriteBuffer (buffer, offset, count);
        // The pulse wakes every reader and peeker, since each waits for a different count.
        Monitor.PulseAll(m_lock);
      }
    }


    /// <summary>
    /// Performs a read into the specified buffer from the tail of the stream.
    /// </summary>
    /// <param name="buffer">
    /// Buffer to read into.
    /// </param>
    /// <param name="offset">
    /// Starting index in the buffer.
    /// </param>
    /// <param name="numToDo">
    /// Number of bytes to read.
    /// </param>
    void ReadBuffer (Byte[] buffer, int offset, int numToDo) {
      // The first copy runs to the physical end of the array. For example, with size 11, tail 9
      // and 5 bytes requested, 2 bytes come from the end and 3 from index 0.
      int iNumcopy = Math.Min (numToDo, m_streamSize - m_tail);

      Array.Copy (m_data, m_tail, buffer, offset, iNumcopy);
      m_tail = Adjust (m_tail, iNumcopy);
      // Is there more, due to buffer wrap
      int iNumRemainder = numToDo - iNumcopy;
      if (iNumRemainder > 0) {
        // Copy from the beginning
        Array.Copy (m_data, m_tail, buffer, offset + iNumcopy, iNumRemainder);
        m_tail = Adjust (m_tail, iNumRemainder);
      }
    }

    /// <summary>
    /// Performs a peek of the specified buffer from the tail of the stream.
    /// </summary>
    /// <param name="buffer">
    /// Buffer to read into.
    /// </param>
    /// <param name="offset">
    /// Starting index in the buffer.
    /// </param>
    /// <param name="numToDo">
    /// Number of bytes to read.
    /// </param>
    void PeekBuffer (Byte[] buffer, int offset, int numToDo) {
      // This mirrors ReadBuffer but uses a local tail, so m_tail is left where it was.
      int iNumcopy = Math.Min (numToDo, m_streamSize - m_tail);

      Array.Copy (m_data, m_tail, buffer, offset, iNumcopy);
      int iMyTail = Adjust (m_tail, iNumcopy);
      // Is there les, due to buffer wrap
      int iNumRemainder = numToDo - iNumcopy;
      if (iNumRemainder > 0) {
        // Copy from the beginning
        Array.Copy (m_data, iMyTail, buffer, offset + iNumcopy, iNumRemainder);
      }
    }

    /// <summary>
    /// Performs a write into the head of the stream.
    /// </summary>
    /// <param name="buffer">
    /// Buffer to write to the stream.
    /// </param>
    /// <param name="offset">
    /// Starting index into the buffer.
    /// </param>
    /// <param name="numToDo">
    /// Number of bytes to write.
    /// </param>
    void WriteBuffer (Byte[] buffer, int offset, int numToDo) {
      // Callers must check free space first; this method assumes the data fits.
      int iNumcopy = Math.Min (numToDo, m_streamSize - m_head);

      Array.Copy (buffer, offset, m_data, m_head, iNumcopy);
      m_head = Adjust (m_head, iNumcopy);
      // Is there more, due to buffer wrap
      int iNumRemainder = numToDo - iNumcopy;
      if (iNumRemainder > 0) {
        // Copy from the beginning
        Array.Copy (buffer, offset + iNumcopy, m_data, m_head, iNumRemainder);
        m_head = Adjust (m_head, iNumRemainder);
      }
    }

    /// <summary>
    /// Adjust a pointer along the buffer by the specified amount, 
    /// taking care to wrap back around if needed.
    /// </summary>
    /// <param name="point">
    /// Head or tail of the stream.
    /// </param>
    /// <param name="adjust">
    /// Number of bytes to advance the pointer by.
    /// </param>
    /// <returns>
    /// An integer containing the value of the new pointer.
    /// </returns>
    int Adjust (int point, int adjust) {
      // A single subtraction is enough because adjust never exceeds m_streamSize.
      point += adjust;
      if (point >= m_streamSize) {
        point -= m_streamSize;
      }
      return (point);
    }

    /// <summary>
    /// Determine the number of bytes in the stream, available to
    /// be written into.
    /// </summary>
    /// <returns>
    /// An integer containing the number of free bytes in the 
    /// stream.
    /// </returns>
    int GetFreeSpace () {
      // One slot stays unused so that a full buffer is not mistaken for an empty one
      return (m_streamSize - GetAvailableBytes() - 1);
    }

    /// <summary>
    /// Determine the number of bytes in the stream currently, available
    /// to be read from the stream.
    /// </summary>
    /// <returns>
    /// An integer containing the number of bytes availablein the stream.
    /// </returns>
    int GetAvailableBytes() {
      if (m_tail <= m_head) {
        return (m_head - m_tail);
      } else {
        // This is the wrapped case: for size 11, tail 9 and head 3, 2 + 3 = 5 bytes are available.
        return (m_streamSize - m_tail + m_head);
      }
    }
  }
}
