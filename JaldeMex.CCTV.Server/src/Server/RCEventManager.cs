using System;
using System.Threading;
using System.Collections;
using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV.Server.Store;

namespace JaldeMex.CCTV.Server
{	
	/// <summary>
	/// Holds recent server events and propagates them to registered sinks and polling clients.
	/// </summary>
	public class RCEventManager : BaseSynchronised, IRCServerEventManager, IRCServerStore
	{
		// Maximum age for an event that is kept in memory
		const double MaxEventAge = 60; // seconds

		/// <summary>
		/// Object used to synchronise access to the singleton instance.
		/// </summary>
		private static readonly object sm_instanceLock = new object();

		/// <summary>
		/// Singleton instance of this class
		/// </summary>
		private static RCEventManager sm_instance;

		/// <summary>
		/// The events available for clients.
		/// </summary>
		private ArrayList m_events;

		/// <summary>
		/// List of sinks for events.
		/// </summary>
		private ArrayList m_sinks;

		/// <summary>
		/// Specifications of events supported.
		/// </summary>
		private EventSpecTable m_eventSpecs;

		/// <summary>
		/// The maximum age before events created are discarded.
		/// </summary>
		private TimeSpan m_maxEventAge;
		
		/// <summary>
		/// Private constructor
		/// </summary>
		private RCEventManager()
		{
			m_events = new ArrayList();
			m_sinks = new ArrayList();
			m_eventSpecs = new EventSpecTable();
			// Events older than this are pruned only when a new event is raised, so with no new
			// events old ones stay in memory indefinitely.
			m_maxEventAge = TimeSpan.FromSeconds( MaxEventAge );
		}

		/// <summary>
		/// Thread pool callback that sends an event to a sink.
		/// </summary>
		/// <param name="state"></param>
		private void FireToSink( object state )
		{
			// State is always the two-element array { sink, event } built in RaiseEvent; any other
			// shape gives null references here.
			object[] args = state as object[];
			IRCServerEventSink sink = args[ 0 ] as IRCServerEventSink;
			RCEvent evt = args[ 1 ] as RCEvent;

			// A sink's filter is read per event, so a sink may change the types it handles between
			// events.
			string[] handledEvents = sink.HandledEvents;

			//
			// Null is interpreted as a request for all events.
			//
			if ( handledEvents == null )
			{
				try
				{
					sink.SendEvent( evt );
				}
				catch ( Exception e )
				{
					// A failing sink is logged and skipped; the exception must not escape, since
					// it would surface on a thread pool thread.
					LOG.WARN( true, "Failed to send event to sink: {0}\n{1}", 
						e.Message, e.StackTrace );
				}
				return;
			}

			// Each entry in the list is treated as a prefix, so an entry "Camera" matches
			// "Camera.Motion" as well as "Camera" itself.
			StringList list = new StringList( handledEvents );
			if ( list.ContainsPrefixFor( evt.EventType ) )
			{
				try
				{
					sink.SendEvent( evt );
				}
				catch ( Exception e )
				{
					LOG.WARN( true, "Failed to send event to sink: {0}\n{1}", 
						e.Message, e.StackTrace );
				}
			}
		}

		#region IRCServerEventManager Members

		/// <summary>
		/// The cookie is the EventID of the newest event the client saw; events after it are
		/// returned oldest first, and the cookie is moved to the newest event held.
		/// </summary>
		RCEvent[] IRCServerEventManager.ClientPoll( ref string cookie )
		{
			ArrayList events = new ArrayList();
			using( SyncRoot.Enter() )
			{
				CheckDisposed();

				if( m_events.Count == 0 )
				{
					// Need to pass back a brand new cookie
					cookie = Guid.NewGuid().ToString( "N" );
					
					// No events
					return new RCEvent[0];
				}

				// Quick clone
				events = (ArrayList)m_events.Clone();
			}

			ArrayList rc = new ArrayList();
			// Scanning newest to oldest stops at the client's last seen event; if it has been
			// pruned, every held event is returned.
			for( int i = events.Count - 1; i >= 0; i-- )
			{
				RCEvent evt = events[ i ] as RCEvent;
				
				// If this exactly matches our position in the event stream, stop
				if ( evt.EventID == cookie )
				{
					break;
				}
				
				// Make sure this event is meant for consumption by the client.
				if ( m_eventSpecs.PropagateToClient( evt.EventType ) )
				{
					// Inserting at the front keeps the result in raise order despite the backward
					// scan.
					rc.Insert( 0, evt );
				}
			}

			// Update the cookie for the next guy
			cookie = (events[events.Count-1] as RCEvent).EventID;

			return rc.ToArray( typeof( RCEvent ) ) as RCEvent[];
		}

		void IRCServerEventManager.RegisterEvents( RCEventSpec[] events )
		{
			ParamCheck.NotNull( events );
			
			using( SyncRoot.Enter() )
			{
				CheckDisposed();

				foreach( RCEventSpec spec in events )
				{
					// Registering the same EventType again goes through the table's Add, so its
					// duplicate handling applies.
					m_eventSpecs.Add( spec.EventType, spec );
				}
			}
		}

		void IRCServerEventManager.RaiseEvent( string eventType, 
			string source, string location, string username, string resourceID, 
			RCParam[] eventParams )
		{
			RCEvent evt = new RCEvent( eventType, source, location, username, resourceID,
				eventParams );

			( this as IRCServerEventManager ).RaiseEvent( evt );
		}

		/// <summary>
		/// Each sink gets its own thread pool item, so a slow sink does not hold the lock and
		/// delivery order across sinks is not fixed.
		/// </summary>
		void IRCServerEventManager.RaiseEvent( RCEvent evt )
		{
			using( SyncRoot.Enter() )
			{
				CheckDisposed();

				//
				// OK, store the event as per.
				//
				m_events.Add( evt );

				// 
				// Propagate the event to all the sinks now.
				//
				foreach( IRCServerEventSink sink in m_sinks )
				{
					// Fire to the sink
					ThreadPool.QueueUserWorkItem( FireToSink, new object[]{ sink, evt } );
				}

				//
				// Now check for events that have expired
				//
				DateTime expireTime = DateTime.UtcNow - m_maxEventAge;
				// Pruning assumes m_events is in timestamp order and stops at the first event
				// young enough to keep. With a 60 second age and events at 0, 30 and 90 seconds
				// raised at 95, only the first is removed.
				int i;
				for( i = 0; i < m_events.Count; i++ )
				{
					RCEvent expiryEvt = m_events[i] as RCEvent;
					if ( expiryEvt.Timestamp.UniversalTime >= expireTime )
					{
						break;
					}
				}

				// Remove all items below this point.
				m_events.RemoveRange( 0, i );
			}
		}

		void IRCServerEventManager.AddSink( IRCServerEventSink sink )
		{
			ParamCheck.NotNull( sink );

			using( SyncRoot.Enter() )
			{
				CheckDisposed();

				// A sink already registered is not added again, so it gets each event once.
				if ( !m_sinks.Contains( sink ) )
				{
					m_sinks.Add( sink );
				}
			}
		}

		/// <summary>
		/// This reads the spec table without taking SyncRoot, unlike RegisterEvents.
		/// </summary>
		string[] IRCServerEventManager.GetEventTypes( RCEventQuery query )
		{
			return m_eventSpecs.GetEventTypes( query );
		}

		#endregion

		#region IRCServerStore Members

		/// <summary>
		/// Close is needed until the manager is disposed, after which the other members throw
		/// through CheckDisposed.
		/// </summary>
		bool IRCServerStore.RequiresClose
		{
			get { return !IsDisposed; }
		}

		void IRCServerStore.Close()
		{
			BaseDispose();
		}

		#endregion
		
		/// <summary>
		/// Singleton accessor
		/// </summary>
		public static RCEventManager EventManager
		{
			get
			{
				// Creation happens under a static lock so concurrent first callers share one
				// instance.
				lock( sm_instanceLock )
				{
					if ( sm_instance == null )
					{
						sm_instance = new RCEventManager();
					}

					// Singleton
					return sm_instance;
				}
			}
		}
		
	}
}
