using System;
using System.Collections;
using System.Timers;

namespace Galvoza.Core.Utilities
{
	/// <summary>
	/// Hashtable whose entries are removed once their expiry passes. A single non-repeating timer
	/// is always aimed at the earliest expiry in m_timelist, and it is re-aimed after every add or
	/// remove.
	/// </summary>
	public class TimedTable : Hashtable
	{
		/// <summary>
		/// Default object timeout
		/// </summary>
		private const int m_defTimeout = 10000; // 10 seconds

		private object m_lock = new Object();

		/// <summary>
		/// List of timed objects that will be used to look at the time ranges 
		/// </summary>
		SortableList m_timelist;

		/// <summary>
		/// Timer object for this table
		/// </summary>
		System.Timers.Timer m_timer;

		/// <summary>
		/// Timeout associated with next object
		/// </summary>
		DateTime m_nextExpiry = DateTime.MaxValue;

		/// <summary>
		/// Quick lookup
		/// </summary>
		Hashtable m_timedLookup = new Hashtable();

		public TimedTable()
		{
			m_timer = new System.Timers.Timer();
			m_timer.AutoReset = false;
			m_timer.Enabled = false;
			// An interval of 1 ms is used as the parked value because System.Timers.Timer rejects
			// an interval of zero or less.
			m_timer.Interval = 1;
			m_timer.Elapsed += new ElapsedEventHandler(OnTimer);
			m_timelist = new SortableList();
		}

		/// <summary>
		/// Add an object to the timed list with a specified timeout
		/// </summary>
		/// <param name="key">Key to add</param>
		/// <param name="value">Value to add</param>
		/// <param name="timeout">Unique timeout value</param>
		public void Add(object key, object value, int timeout)
		{
			// The timeout is in milliseconds and is counted from the time of the call. For
			// example, 2500 gives an expiry 2.5 s from now.
			Add(key, value, DateTime.Now.AddMilliseconds(timeout));
		}

		public override void Add(object key, object value)
		{
			// Entries added through the plain Hashtable Add expire after the default of 10000 ms.
			Add(key, value, DateTime.Now.AddMilliseconds(m_defTimeout));
		}

		public override ICollection Keys
		{
			get
			{
				// Locking here covers only the fetch of the collection. Enumerating the returned
				// collection happens outside the lock.
				lock(SyncRoot)
				{
				    return base.Keys;
				}
			}
		}

		public override ICollection Values
		{
			get
			{
				lock(SyncRoot)
				{
					return base.Values;
				}
			}
		}

		/// <summary>
		/// Remove an object from the table
		/// </summary>
		/// <param name="key"></param>
		public override void Remove(object key)
		{
			int n;
			TimedObject value;

			lock(SyncRoot)
			{
				base.Remove(key);

				for(n = 0; n < m_timelist.Count; n++)
				{
					value = (TimedObject) m_timelist[n];
					// Keys are compared with Equals, so a boxed or rebuilt key that equals the
					// stored one matches and its TimedObject is taken out of the list.
					if (Equals(key, value.Key))
					{
						m_timelist.Remove(value);
						break;
					}
				}

				// The removed entry may have been the earliest one, so the timer is re-aimed at
				// the new head of the list.
				UpdateNextTimeout();
			}
		}

		public override void Clear()
		{
			lock(SyncRoot)
			{
				base.Clear();
				m_timelist.Clear();
				m_timer.Enabled = false;
				m_timer.Interval = 1;
				m_nextExpiry = DateTime.MaxValue;
			}
		}

		public void Dispose()
		{
			lock(SyncRoot) {
				// Clear stops the timer before it is disposed, so no Elapsed event is left pending
				// against an emptied table.
				Clear(); //just to be sure it all goes.
				m_timer.Dispose();
			}
		}

		private void Add(object key, object value, DateTime expires)
		{
			TimedObject timedObject;

			lock(SyncRoot)
			{
				// base.Add throws on a duplicate key before anything is queued, so the time list
				// never gets a second entry for a key that is already present.
				base.Add(key, value);

				timedObject = new TimedObject(key, expires);
				m_timelist.Add(timedObject);
				m_timedLookup[key] = timedObject;

				UpdateNextTimeout();
			}
		}

		/// <summary>
		/// Callers must hold SyncRoot. The method assumes m_timelist keeps its earliest expiry at
		/// index 0.
		/// </summary>
		private void UpdateNextTimeout()
		{
			long dt;
			TimedObject first;

			if (m_timelist.Count == 0)
			{
				m_timer.Stop();
				return;
			}

			first = (TimedObject) m_timelist[0];
			// dt is in ticks, and 10000 ticks make 1 ms. For example, an expiry 3 s away gives dt
			// of 30,000,000 and an interval of 3000 ms.
			dt = first.Expires.Ticks - DateTime.Now.Ticks;

			if (dt > 0)
			{
				try
				{
					// An interval that rounds down to 0 ms, when dt is under 10000 ticks, throws.
					// The catch then falls back to the 10 s default interval.
					m_timer.Interval = dt / 10000;
				}
				catch (Exception ex)
				{
					Logging.LOG.WARN("TimedTable has attempted to schedule a zero "
						+ "interval!!! " + first.Key, ex);
					m_timer.Interval = m_defTimeout;
				}
			}
			else
			{
				// The head entry is already due, so the timer fires as soon as it can.
				m_timer.Interval = 1;
			}

			m_timer.Start();
		}

		// Handle expired records
		private void OnTimer(object source, ElapsedEventArgs e)
		{
			int i = 0;
			TimedObject to = null;
            object key = null;

			// Need exclusive access to list to get away with this...
			lock(SyncRoot)
			{
				// Should only have to loop at most twice, but just in case
				while (i <= m_timelist.Count)
				{
					// First item will be the one with the next expiry
					to = (TimedObject) m_timelist[0];
					// Only the head entry is examined. Because the list is sorted, an unexpired
					// head means nothing behind it has expired either.
					if (to.Expired) 
					{
						// Remove from item from list
						m_timelist.Remove(to);
						m_timedLookup.Remove(to.Key);

						// Get the key
						key = to.Key;

						// If recreated the key in the list, remove the object
						if (ContainsKey(key)) 
						{
							int retVal = 0;
                            ITimedObject obj = this[key] as ITimedObject;

                            if (obj != null)
                            {
                                // The monitor is released while user code runs, so a PreRemoval or
                                // PostRemoval that calls back into the table cannot deadlock.
                                // Other threads may change the table during that window.
                                System.Threading.Monitor.Exit(SyncRoot);
                                try
                                {
                                    retVal = obj.PreRemoval();
                                }
                                catch (Exception)
                                { }
                                System.Threading.Monitor.Enter(SyncRoot);
                            }

                            // PreRemoval returning a value of 0 or less removes the entry. A
                            // positive value keeps it and re-arms it for that many milliseconds.
                            if (retVal <= 0)
                            {
                                // Remove the object from the list
                                this.Remove(key);

                                if (obj != null)
                                {
                                    System.Threading.Monitor.Exit(SyncRoot);
                                    try
                                    {
                                        obj.PostRemoval();
                                    }
                                    catch (Exception)
                                    { }
                                    System.Threading.Monitor.Enter(SyncRoot);
                                }
                            }
                            else
                            {
                                TimedObject t = new TimedObject(key, DateTime.Now.AddMilliseconds(retVal));
                                m_timelist.Add(t);
                                m_timedLookup.Add(t.Key, t);
                                // The scan restarts from the head, because the re-armed entry has
                                // changed the order of the list.
                                i = 0;
                                continue; //dont bump out position counter
                            }
						}
					}
					i++;
				}

				UpdateNextTimeout();
			}
		}

        /// <summary>
        /// Ordered by expiry only, so entries with equal expiry times have no defined order between
        /// them.
        /// </summary>
        private class TimedObject : IComparable
        {
            private object m_key;
            private System.DateTime m_expires;
            public object Key{get{if(this.m_key == null){return null;}else{return this.m_key;}}}
            public DateTime Expires{get{return this.m_expires;}set{this.m_expires = value;}}
            public bool Expired{get{if(m_expires < DateTime.Now){return true;} else {return false;}}}

            public TimedObject(object key, DateTime expires)
            {
                m_key = key;
                m_expires = expires;
            }

            public int CompareTo(object obj)
            {
                TimedObject tobj = obj as TimedObject;
                if (tobj == null) {throw new System.ArgumentException("This is not a TimedObject");}
                return this.m_expires.CompareTo(tobj.Expires);
            }
        }
	}
}
