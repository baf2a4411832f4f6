/*
 * Wraps Monitor in a re-entrant lock that records the owning thread and a nesting count. Every
 * wait is capped at 60 seconds. Enter waits up to 30 seconds and throws SafeLockException on
 * timeout. It returns an IDisposable that releases the lock when a using block ends. Exit releases
 * it by hand, and each successful enter needs exactly one release.
 */
using System;
using System.Threading;

namespace Galvoza.NetMedEx.Utility
{	
	public class SafeLock
	{
		private readonly static TimeSpan sm_maxWait = TimeSpan.FromSeconds( 60 );
		private readonly static TimeSpan sm_defWait = TimeSpan.FromSeconds( 30 );
		private object m_sync;
		private Thread m_currentOwner;
		private int m_lockCount;

		public static TimeSpan MaxWait
		{
			get
			{
				return SafeLock.sm_maxWait;
			}
		}


		public static TimeSpan DefaultWait
		{
			get
			{
				return SafeLock.sm_defWait;
			}
		}
		
		/// <summary>
		/// Called only after Monitor grants the lock. The first entry records the owner, and
		/// re-entry by the same thread adds 1 to the count.
		/// </summary>
		private void LockEntered()
		{
			if ( m_currentOwner == null )
			{
				m_currentOwner = Thread.CurrentThread;
				m_lockCount = 1;
			}
			else if ( m_currentOwner == Thread.CurrentThread )
				m_lockCount += 1;
			else
				throw new InvalidOperationException( "Cannot Enter a lock held by another thread" );
		}

		/// <summary>
		/// The owner is cleared before Monitor.Exit. That way the next thread to get the lock finds
		/// no owner and is not rejected by LockEntered.
		/// </summary>
		private void DoRelease()
		{
			if ( m_currentOwner != Thread.CurrentThread )
				throw new InvalidOperationException( "Cannot exit a lock owned by another thread" );
			m_lockCount -= 1;
			if ( m_lockCount == 0 )
				m_currentOwner = null;
			Monitor.Exit( m_sync );
		}

		protected Thread CurrentOwner
		{
			get
			{
				return m_currentOwner;
			}
		}

		protected int LockCount
		{
			get
			{
				return m_lockCount; 
			}
		}
		
		public SafeLock() : this( new object() )
		{
		}
		
		protected SafeLock( object sync )
		{
			if ( sync == null )
				throw new ArgumentNullException( "sync" );
			// A boxed value type would give each Monitor call a new object, so the lock would
			// never exclude anything. Interned strings can be shared with unrelated code.
			if ( sync is ValueType )
				throw new ArgumentException( "Cannot lock on a value type" );
			if ( sync is string )
				throw new ArgumentException( "Cannot lock on a string" );
			m_sync = sync;
		}

		public IDisposable Enter()
		{
			if ( TryEnter( DefaultWait ) == false )
				throw new SafeLockException( "Timed out when entering lock", DefaultWait );
			return new SafeLockReleaser( this );
		}

		public void Exit()
		{
			DoRelease();
		}
		
		public bool TryEnter()
		{
			if ( Monitor.TryEnter( m_sync ) )
			{
				LockEntered();
				return true;
			}
			else
				return false;

		}

		public bool TryEnter( int timeoutMillis )
		{
			return TryEnter( TimeSpan.FromMilliseconds( timeoutMillis ) );
		}
		
		public bool TryEnter( TimeSpan timeout )
		{
			// Infinite (-1 ms) or anything over 60 s becomes 60 s. For example, 90 s waits only 60
			// s. Zero or any other negative value makes a single attempt without waiting.
			if ( timeout > MaxWait || timeout.TotalMilliseconds == -1 )
				timeout = MaxWait;
			else if ( timeout.TotalMilliseconds <= 0 )
				return TryEnter();
			
			if ( Monitor.TryEnter( m_sync, timeout ) )
			{
				LockEntered();
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Disposing this releases one nesting level through DoRelease, so it must be disposed on
		/// the thread that entered.
		/// </summary>
		private struct SafeLockReleaser : IDisposable
		{
			private SafeLock m_target;
			public SafeLockReleaser( SafeLock target )
			{
				m_target = target;
			}
			
			void IDisposable.Dispose()
			{
				m_target.DoRelease();
			}
		}
	}
}
