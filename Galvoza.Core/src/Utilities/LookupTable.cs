/*
 * Wraps a Hashtable of arbitrary key/value entries and offers a Synchronized factory that returns
 * a thread-safe decorator over an existing table. The decorator forwards every call to the wrapped
 * table. Its indexer, AddEntry, RemoveEntry and Clear lock on the decorator instance, the same
 * monitor that Lock, Unlock and GetLockedTable use, so a caller holding that lock keeps those
 * operations out. GetLockedTable leaves the monitor held and must be paired with Unlock on the
 * same object.
 */
using System;
using System.Collections;
using System.Threading;
using System.Runtime.CompilerServices;

namespace Galvoza.Core.Utilities
{

	public class LookupTable : IDisposable
	{

        private Hashtable Entries = new Hashtable();		

		private class SynchronizedLookupTable : LookupTable
		{
			private LookupTable LTable;

			public SynchronizedLookupTable(LookupTable aSet) : base()
			{
				LTable = aSet;
                // The decorator's own inherited Hashtable is never used, so it is released at
                // once; all data lives in LTable.
                Dispose();
			}

            public override Hashtable Table
            {
                get
                {
                    return LTable.Table;
                }
            }

            /// <summary>
            /// Table and EntryCount pass through to the wrapped table without taking the lock.
            /// </summary>
            public override int EntryCount
            {
                get
                {
                    return LTable.EntryCount;
                }
            }

            public override object this[object Key]
            {
                [MethodImpl(MethodImplOptions.Synchronized)]
                get { return LTable[Key]; }
                [MethodImpl(MethodImplOptions.Synchronized)]
                set { LTable[Key] = value; }
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            public override void AddEntry(object Key, object objData)
            {
                LTable.AddEntry(Key, objData);
            }

            public override Hashtable GetLockedTable()
            {
                // Enters the decorator's monitor, the one the synchronized members use, and
                // returns the wrapped table; the caller must release the monitor through Unlock.
                Monitor.Enter(this);
                return LTable.Table;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            public override void RemoveEntry(object Key)
            {
                LTable.RemoveEntry(Key);
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            public override void Clear()
            {
                LTable.Clear();
            }
		}

        #region Indexers

        public virtual object this[object Key]
        {
            get 
            {
                return Entries[Key];
            }
            set
            {
                Entries[Key] = value;
            }
        }

        #endregion


        public virtual void AddEntry(object Key, object objData)
        {            
            // Uses the indexer rather than Hashtable.Add, so an existing key is overwritten
            // instead of throwing.
            Entries[Key] = objData;
        }
        
		public virtual void RemoveEntry(object Key)
		{
            Entries[Key] = null;
            Entries.Remove(Key);		    		
		}        

        public void Lock()
        {
            Monitor.Enter(this);
        }

        public virtual Hashtable GetLockedTable()
        {
            Monitor.Enter(this);
            return Entries;
        }

        public void Unlock()
        {
            Monitor.Exit(this);
        }

		public virtual void Clear()
		{
			Entries.Clear();
		}

        public void Dispose()
        {            
            // After disposal Table returns null and EntryCount reports zero.
            Entries = null;
        }

        public virtual Hashtable Table
        {
            get
            {
                return Entries;
            }
        }        

        public virtual int EntryCount
        {
            get
            {
                if (Entries == null)
                    return 0;

                return Entries.Count;
            }
        }

        public static LookupTable Synchronized(LookupTable aSet)
        {
            if (aSet == null)
                throw new ArgumentNullException(@"Entries is NULL");

            return new SynchronizedLookupTable(aSet);
        }
	}
}
