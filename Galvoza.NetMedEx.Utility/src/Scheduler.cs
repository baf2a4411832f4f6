using System;
using System.Collections;
using System.Threading;

namespace Galvoza.NetMedEx.Utility
{
	/// <summary>
	/// Runs ScheduledEventHandlers at given UTC times, once or periodically. A timer checks the
	/// list once per resolution period, so an event fires up to one period late. Each due handler
	/// runs on a thread-pool thread with this scheduler as sender; its exceptions are logged.
	/// </summary>
	public class Scheduler : BaseSynchronised
	{
		private static readonly TimeSpan sm_defResolution = TimeSpan.FromMilliseconds( 250 );

		private readonly Timer m_timer;
		private readonly ArrayList m_entries = new ArrayList();

		/// <summary>
		/// One scheduled event. A zero period means it runs once.
		/// </summary>
		private sealed class Entry
		{
			public DateTime DueUtc;
			public TimeSpan Period;
			public ScheduledEventHandler Handler;
			public object UserData;
		}

		public Scheduler() : this( sm_defResolution )
		{
		}

		public Scheduler( TimeSpan resolution )
		{
			m_timer = new Timer( new TimerCallback( OnTimer ), null, resolution, resolution );
		}

		/// <summary>
		/// Runs the handler at the next check.
		/// </summary>
		public void ScheduleEvent( ScheduledEventHandler handler, object userData )
		{
			ScheduleEvent( DateTime.UtcNow, true, handler, userData );
		}

		/// <summary>
		/// Runs the handler once at the given time; utc tells whether when is UTC or local.
		/// </summary>
		public void ScheduleEvent( DateTime when, bool utc, ScheduledEventHandler handler, object userData )
		{
			Add( utc ? when : when.ToUniversalTime(), TimeSpan.Zero, handler, userData );
		}

		/// <summary>
		/// Runs the handler first after dueTime and then every period.
		/// </summary>
		public void SchedulePeriodicEvent( TimeSpan dueTime, TimeSpan period, ScheduledEventHandler handler, object userData )
		{
			Add( DateTime.UtcNow + dueTime, period, handler, userData );
		}

		public void Dispose()
		{
			BaseDispose();
		}

		private void Add( DateTime dueUtc, TimeSpan period, ScheduledEventHandler handler, object userData )
		{
			ParamCheck.NotNull( handler );
			Entry entry = new Entry();
			entry.DueUtc = dueUtc;
			entry.Period = period;
			entry.Handler = handler;
			entry.UserData = userData;
			using ( SyncRoot.Enter() )
			{
				CheckDisposed();
				m_entries.Add( entry );
			}
		}

		private void OnTimer( object state )
		{
			ArrayList due = new ArrayList();
			using ( SyncRoot.Enter() )
			{
				if ( IsDisposed || IsDisposing )
					return;
				DateTime now = DateTime.UtcNow;
				for ( int i = m_entries.Count - 1; i >= 0; i-- )
				{
					Entry entry = (Entry)m_entries[ i ];
					if ( entry.DueUtc > now )
						continue;
					due.Insert( 0, entry );
					if ( entry.Period > TimeSpan.Zero )
					{
						// The next run keeps to the period; after a long stall it restarts from now
						// rather than firing once per missed period.
						entry.DueUtc += entry.Period;
						if ( entry.DueUtc <= now )
							entry.DueUtc = now + entry.Period;
					}
					else
						m_entries.RemoveAt( i );
				}
			}
			foreach ( Entry entry in due )
				ThreadPool.QueueUserWorkItem( new WaitCallback( Fire ), new object[] { entry.Handler, entry.UserData } );
		}

		private void Fire( object state )
		{
			object[] args = (object[])state;
			try
			{
				( (ScheduledEventHandler)args[ 0 ] )( this, new ScheduledEventArgs( args[ 1 ] ) );
			}
			catch ( Exception ex )
			{
				LOG.WARN_PUB( "Scheduled event failed: {0}", ex.Message );
			}
		}

		protected override void Dispose( bool isDisposing )
		{
			try
			{
				if ( isDisposing )
				{
					m_timer.Dispose();
					using ( SyncRoot.Enter() )
						m_entries.Clear();
				}
			}
			finally
			{
				base.Dispose( isDisposing );
			}
		}
	}
}
