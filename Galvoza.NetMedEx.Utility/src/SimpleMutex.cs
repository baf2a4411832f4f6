using System;
using System.Threading;

namespace Galvoza.NetMedEx.Utility
{
	/// <summary>
	/// A flag that one activity at a time can hold. It belongs to no thread: any thread may
	/// release it, and the holder cannot take it a second time.
	/// </summary>
	public class SimpleMutex
	{
		private readonly object m_sync = new object();
		private bool m_held;

		/// <summary>
		/// Takes the mutex without waiting; false when it is already held.
		/// </summary>
		public bool Acquire()
		{
			return Acquire(false);
		}

		/// <summary>
		/// Takes the mutex. With wait set, waits up to SafeLock.DefaultWait for the holder to
		/// release it; false when it is still held.
		/// </summary>
		public bool Acquire(bool wait)
		{
			lock (m_sync)
			{
				if (m_held && wait)
				{
					DateTime until = DateTime.UtcNow + SafeLock.DefaultWait;
					while (m_held)
					{
						TimeSpan left = until - DateTime.UtcNow;
						if (left <= TimeSpan.Zero || !Monitor.Wait(m_sync, left))
							break;
					}
				}
				if (m_held)
					return false;
				m_held = true;
				return true;
			}
		}

		/// <summary>
		/// Releases the mutex and wakes any waiting Acquire.
		/// </summary>
		public void Release()
		{
			lock (m_sync)
			{
				m_held = false;
				Monitor.PulseAll(m_sync);
			}
		}

		/// <summary>
		/// True while the mutex is held.
		/// </summary>
		public bool IsHeld
		{
			get
			{
				lock (m_sync)
					return m_held;
			}
		}
	}
}
