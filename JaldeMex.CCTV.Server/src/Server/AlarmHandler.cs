using System;
using System.Collections.Generic;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Server
{
	/// <summary>
	/// Static registry of alarm filters keyed by event type plus resource ID, with one list
	/// of hit times per key; every member takes sm_lock.
	/// </summary>
	internal static class AlarmHandler
	{
		#region [private] methods

		/// <summary>
		/// Keeps the key's hits sorted ascending by walking back from the newest entry. A time equal to or
		/// older than every stored hit goes in at the front; with stored hits 10 and 20, a hit at 15
		/// goes in at index 1 and a hit at 5 at index 0.
		/// </summary>
		private static void AddHit( RCEvent evt )
		{
			lock( sm_lock )
			{
				List<DateTime> hits = null;
				if( !sm_hits.TryGetValue( GetKey(evt), out hits ) )
				{
					hits = new List<DateTime>();
					sm_hits.Add( GetKey(evt), hits );
				}

				if( hits.Count == 0 )
				{
					hits.Add( evt.Timestamp.UniversalTime );
				}
				else 
				{
					for( int i = hits.Count - 1; i >= -1; i-- )
					{
						if( i < 0 || hits[i] < evt.Timestamp.UniversalTime )
						{
							hits.Insert( i+1, evt.Timestamp.UniversalTime );
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// The longest time limit among filters on this key; zero when the key is unknown or has no
		/// filters.
		/// </summary>
		private static TimeSpan GetTimeLimit( string key )
		{
			lock( sm_lock )
			{
				List<RCAlarmFilter> ls = null;
				if( !sm_filterMap.TryGetValue( key, out ls ) )
				{
					return TimeSpan.Zero;
				}

				TimeSpan max = TimeSpan.Zero;
				foreach( RCAlarmFilter filter in ls )
				{
					if( filter.TimeLimit > max ) max = filter.TimeLimit;
				}

				return max;
			}
		}

		private static string GetKey( RCEvent evt )
		{
			// Interned so equal keys share one string instance. Plain concatenation means "AB"+"C"
			// and "A"+"BC" give the same key.
			return string.Intern( evt.EventType + evt.ResourceID );
		}

		private static string GetKey( RCAlarmFilter.Condition condition )
		{
			return string.Intern( condition.EventType + condition.ResourceID );
		}

		#endregion

		#region [public] methods: add/drop filters

		public static void AddCondition( RCAlarmFilter.Condition cond )
		{
			ParamCheck.NotNull( cond );
			ParamCheck.NotNull( cond.Filter );

			lock( sm_lock )
			{
				string key = GetKey(cond);
				// One handler per filter on each key, so every filter on the key sees its events.
				List<FilterHandler> hdrs = null;
				if( !sm_hdrs.TryGetValue( key, out hdrs ) )
				{
					hdrs = new List<FilterHandler>();
					sm_hdrs.Add( key, hdrs );
				}
				if( !hdrs.Exists( delegate( FilterHandler h ) { return h.Filter.FilterID == cond.Filter.FilterID; } ) )
				{
					hdrs.Add( new FilterHandler(cond.Filter) );
				}

				List<RCAlarmFilter>  ls = null;
				if( !sm_filterMap.TryGetValue( key, out ls ) )
				{
					ls = new List<RCAlarmFilter>();
					sm_filterMap.Add( key, ls );
				}

				ls.Add( cond.Filter );
			}
		}

		public static void DropCondition( RCAlarmFilter.Condition cond )
		{
			ParamCheck.NotNull( cond );
			ParamCheck.NotNull( cond.Filter );

			lock( sm_lock )
			{
				string key = GetKey(cond);

				List<RCAlarmFilter>  ls = null;
				if( !sm_filterMap.TryGetValue( key, out ls ) )
				{
					LOG.WARN( true, "Failed to find list of time limits for this condition" );
					return;
				}

				// Removes just the first entry with a matching FilterID, and the filter's handler
				// on this key. An emptied list stays in place.
				for( int i = 0; i < ls.Count; ++i )
				{
					if( ls[i].FilterID == cond.Filter.FilterID )
					{
						ls.RemoveAt(i);
						break;
					}
				}
				sm_hdrs[key].RemoveAll( delegate( FilterHandler h ) { return h.Filter.FilterID == cond.Filter.FilterID; } );
			}
		}

		public static void RegisterFilter( RCAlarmFilter filter )
		{
			ParamCheck.NotNull(filter);

			lock( sm_lock )
			{
				// do not add the same filter twice
				if( sm_allFilters.ContainsKey( filter.FilterID ) )
				{
					LOG.DEBUG( true, "Filter has already been added" );
					return;
				}

				// for each condition within that filter, add the
				// timelimit and the filter to the map
				// this thing could be made MUCH quicker with a HashList<K,V> :-(
				foreach( RCAlarmFilter.Condition cond in filter.Conditions )
				{
					// The lock is re-entrant for the same thread, so taking it again inside
					// AddCondition does not deadlock.
					AddCondition( cond );
				}

				sm_allFilters.Add( filter.FilterID, filter );
			}
		}

		public static void UnregisterFilter( RCAlarmFilter filter )
		{
			ParamCheck.NotNull(filter);

			lock( sm_lock )
			{
				// nothing to do for a filter that was never registered
				if( !sm_allFilters.ContainsKey( filter.FilterID ) )
				{
					LOG.DEBUG( true, "Filter has not found" );
					return;
				}

				foreach( RCAlarmFilter.Condition cond in filter.Conditions )
				{
					DropCondition( cond );
				}

				sm_allFilters.Remove( filter.FilterID );
			}
		}

		#endregion

		#region [public] methods

		public static void HandleEvent( RCEvent evt )
		{
			lock( sm_lock )
			{
				string key = GetKey(evt);
				List<FilterHandler> hdrs = null;
				if( ! sm_hdrs.TryGetValue( key, out hdrs ) ) return;

				foreach( FilterHandler hdr in hdrs ) hdr.OnEvent( evt );
				// Hits are recorded only for keys that have had a filter.
				AddHit( evt );
			}
		}

		public static int GetHitCount( DateTime since, RCEvent evt )
		{
			return GetHitCount( since, GetKey(evt) );
		}

		internal static int GetHitCount( DateTime since, RCAlarmFilter.Condition cond )
		{
			return GetHitCount( since, GetKey(cond) );
		}

		/// <summary>
		/// Counts the key's hits at or after since. The key also sets the pruning window: with a
		/// 60s limit, hits older than now minus 60s are trimmed, except the last such hit, which is
		/// kept.
		/// </summary>
		private static int GetHitCount( DateTime since, string key )
		{
			TimeSpan max = GetTimeLimit( key );
			DateTime oldest = DateTime.UtcNow.Subtract( max );

			int hits = 0;

			lock( sm_lock )
			{
				List<DateTime> keyHits = null;
				if( !sm_hits.TryGetValue( key, out keyHits ) ) return 0;

				int oldestIndex = 0;
				for( int i = 0; i < keyHits.Count; ++i )
				{
					// oldestIndex stops one short, so RemoveRange keeps the newest expired hit.
					// When a zero limit makes every hit expired, all but the last are removed.
					if( keyHits[i] < oldest ) oldestIndex = i;
					if( keyHits[i] >= since ) hits += 1;
				}

				keyHits.RemoveRange( 0, oldestIndex );
			}

			return hits;
		}

		#endregion

		#region data

		// stores
		private static object						sm_lock = new object();
		private static Dictionary<string,List<DateTime>>	sm_hits = new Dictionary<string,List<DateTime>>();	// key = event type + resource ID
		private static Dictionary<string,List<FilterHandler>>	sm_hdrs = new Dictionary<string,List<FilterHandler>>();

		// major data: map of (alarm filter keys) to (alarm filters...)
		private static Dictionary<string,List<RCAlarmFilter>>	sm_filterMap		// key = condition event type + resource ID
			= new Dictionary<string,List<RCAlarmFilter>>();	// value = filters holding that condition
		private static Dictionary<string,RCAlarmFilter> sm_allFilters = new Dictionary<string,RCAlarmFilter>();

		#endregion
	}
}
