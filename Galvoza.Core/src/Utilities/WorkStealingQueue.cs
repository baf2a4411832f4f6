using System.Threading;

namespace Galvoza.Core.Utilities
{
	/// <summary>
	/// The owning thread pushes and pops at the tail with no lock on the fast path. Other threads
	/// take from the head only while holding m_foreignLock.
	/// </summary>
	public class WorkStealingQueue<T>
	{
		private const int INITIAL_SIZE = 32;
		/// <summary>
		/// The length is always a power of two, so index &amp; m_mask wraps positions: with 32
		/// slots, 33 &amp; 31 = 1.
		/// </summary>
		private T[] m_array = new T[INITIAL_SIZE];
		private int m_mask = INITIAL_SIZE - 1;
		private volatile int m_headIndex = 0;
		private volatile int m_tailIndex = 0;

		private object m_foreignLock = new object();

		public bool IsEmpty
		{
			get
			{
				return m_headIndex >= m_tailIndex;
			}
		}

		public int Count
		{
			get
			{
				return m_tailIndex - m_headIndex;
			}
		}

		public void LocalPush(T obj)
		{
			int tail = m_tailIndex;

			// When there's no special conflict, just add at the tail
			// because we're the only local thread
			if (tail < m_headIndex + m_mask)
			{
				m_array[tail & m_mask] = obj;
				m_tailIndex = tail + 1;
				return;
			}

			// When we (might) conflict with a stealing thread, we just
			// need to take the lock
			lock (m_foreignLock)
			{
				int head = m_headIndex;
				int count = m_tailIndex - m_headIndex;

				// If there is still space (one left), just add the element
				// We need to add first, so the clearing is not mandatory (and can
				// conflict with other steal operations when done before).
				if (count >= m_mask)
				{
					// We're full, expand the queue by doubling its size
					T[] newArray = new T[m_array.Length << 1];
					// Items are copied in order from head, so the new array starts at index 0.
					for (int i = 0; i < count; i++)
						newArray[i] = m_array[(i + head) & m_mask];

					// Reset the queue indizes
					m_array = newArray;
					m_headIndex = 0;
					m_tailIndex = tail = count;
					// The mask doubles together with the array: 31 becomes 63.
					m_mask = (m_mask << 1) | 1;
				}

				m_array[tail & m_mask] = obj;
				m_tailIndex = tail + 1;
			}
		}

		public bool LocalPop(ref T obj)
		{
			int tail = m_tailIndex;
			if (tail == 0)
				return false;
			tail--;

			// The full fence publishes the decremented tail before head is read, so a concurrent
			// steal and this pop cannot both take the last item.
			Interlocked.Exchange(ref m_tailIndex, tail);
			if (m_headIndex <= tail)
			{
				obj = m_array[tail & m_mask];
				return true;
			}
			else
			{
				lock (m_foreignLock)
				{
					if (m_headIndex <= tail)
					{
						obj = m_array[tail & m_mask];
						return true;
					}
					else
					{
						// A thief won the last item, so the tail is restored and the queue reads
						// empty.
						m_tailIndex = tail + 1;
						return false;
					}
				}
			}
		}

		public bool TrySteal(ref T obj, int millisecondsTimeout)
		{
			bool taken = false;
			try
			{
				// A timeout of 0 gives up at once if another thief or a growing LocalPush holds
				// the lock.
				taken = Monitor.TryEnter(m_foreignLock, millisecondsTimeout);
				if (taken)
				{
					// Increment head, and ensure read of tail doesn't move before it (fence).
					int head = m_headIndex;
					Interlocked.Exchange(ref m_headIndex, head + 1);

					// Head is published before tail is read, which mirrors LocalPop.
					if (head < m_tailIndex)
					{
						obj = m_array[head & m_mask];
						return true;
					}
					else
					{
						// Failed, restore head.
						m_headIndex = head;
						return false;
					}
				}
			}
			finally
			{
				if (taken)
					Monitor.Exit(m_foreignLock);
			}

			return false;
		}
	}
}
