/*
 * A string-keyed property dictionary over a Hashtable, with every member serialised on one
 * SyncRoot object. The DC.CheckNameIsAllowed and DC.CheckValueIsAllowed calls run in Add(key,
 * value), in the indexer setter, and in GetOrSet when it inserts; Add(NamedValue) skips them.
 * GetScopedTable returns ScopedTable views that prefix keys and share this table's storage and
 * lock. Keys, Names and Values return the Hashtable's live collections, while GetProperties and
 * GetDictionary return copies.
 */
using System;
using System.Collections;

namespace Galvoza.Core.Data
{
    public class PropertyTable : IPropertyTable
    {
        private Hashtable m_values = new Hashtable();
        private object m_objSyncRoot = new object();

        public PropertyTable()
        {
        }

        /// <summary>
        /// Gets or adds the value with the specified name to the collection
        /// </summary>
        /// <param name="name">Name of the property. Must be a valid identifier name</param>
        /// <param name="value">Value to set for the property. Must be a DataType</param>
        /// <returns>Value of the property with given name</returns>
        public virtual Object GetOrSet(string name, object value)
        {
            lock ( SyncRoot )
            {
                // An existing entry is returned unchanged and the value argument is ignored. The
                // DC calls and the store happen only for a new name, inside one lock, so two
                // callers cannot both insert it.
                if ( !m_values.Contains(name) )
                {
                    DC.CheckNameIsAllowed(name);
                    DC.CheckValueIsAllowed(value);

                    m_values[name] = value;
                }

                return m_values[name];
            }
        }

        public virtual void Add(NamedValue property)
        {
            lock ( SyncRoot )
            {
                // Hashtable.Add throws on a duplicate name.
                m_values.Add(property.Name, property.Value);
            }
        }

        public virtual ICollection Names
        {
            get
            {
                // The lock covers only fetching the live key collection. Enumerating it while
                // another thread writes needs the caller to hold SyncRoot, as
                // ScopedTable.GetEntries does.
                lock ( this.SyncRoot )
                {
                    return m_values.Keys;
                }
            }
        }

        public virtual NamedValue[] GetProperties()
        {
            lock ( SyncRoot )
            {
                ArrayList arr = new ArrayList();
                foreach ( DictionaryEntry entry in m_values )
                {
                    arr.Add(new NamedValue(entry.Key as string, entry.Value));
                }

                return arr.ToArray(typeof(NamedValue)) as NamedValue[];
            }
        }

        public IDictionary GetDictionary()
        {
            // Hashtable's IDictionary constructor copies the entries, so changes to the result do
            // not reach this table.
            return new Hashtable(this);
        }

        public IPropertyTable GetScopedTable(string scope)
        {
            return new ScopedTable(this, scope);
        }

        public virtual string PersistedFileName
        {
            // Empty in this class. The property is virtual, so a subclass can supply its own
            // value.
            get { return String.Empty; }
        }

        public virtual bool IsReadOnly
        {
            get
            {
                lock ( SyncRoot )
                    return m_values.IsReadOnly;
            }
        }

        public virtual IDictionaryEnumerator GetEnumerator()
        {
            lock ( SyncRoot )
                return m_values.GetEnumerator();
        }

        public virtual Object this[Object key]
        {
            get
            {
                lock ( SyncRoot )
                    return m_values[key];
            }
            set
            {
                DC.CheckNameIsAllowed(key as string);
                DC.CheckValueIsAllowed(value);

                lock ( SyncRoot )
                {
                    // A stored non-null value fixes the runtime type for its key. With 5 (an int)
                    // stored, assigning 7 succeeds but assigning "7" throws. An unknown key is
                    // simply added by the Hashtable indexer.
                    if ( m_values[key] != null && m_values[key].GetType() != value.GetType() )
                        throw new InvalidOperationException("Cannot change the type of the stored property");

                    m_values[key] = value;
                }
            }
        }

        public virtual void Remove(Object key)
        {
            // Removing a name that is not present does nothing.
            lock ( SyncRoot )
                m_values.Remove(key);
        }

        public virtual bool Contains(Object key)
        {
            lock ( SyncRoot )
                return m_values.Contains(key);
        }

        public virtual void Clear()
        {
            lock ( SyncRoot )
                m_values.Clear();
        }

        public virtual ICollection Values
        {
            get
            {
                lock ( SyncRoot )
                    return m_values.Values;
            }
        }

        public virtual void Add(Object key, Object value)
        {
            // Unlike Add(NamedValue), this path runs the DC calls. Hashtable.Add then throws on a
            // duplicate key.
            DC.CheckNameIsAllowed(key as string);
            DC.CheckValueIsAllowed(value);

            lock ( SyncRoot )
                m_values.Add(key, value);
        }

        public virtual ICollection Keys
        {
            get
            {
                lock ( SyncRoot )
                    return m_values.Keys;
            }
        }

        public virtual bool IsFixedSize
        {
            get
            {
                lock ( this.SyncRoot )
                    return m_values.IsFixedSize;
            }
        }

        public virtual bool IsSynchronized
        {
            get
            {
                lock ( this.SyncRoot )
                    return m_values.IsSynchronized;
            }
        }

        public virtual int Count
        {
            get
            {
                lock ( this.SyncRoot )
                    return m_values.Count;
            }
        }

        public virtual void CopyTo(Array array, int index)
        {
            lock ( SyncRoot )
                m_values.CopyTo(array, index);
        }

        /// <summary>
        /// The single lock object for this table. ScopedTable returns it from its own SyncRoot, so
        /// scoped views and this table lock together.
        /// </summary>
        public Object SyncRoot
        {
            get { return m_objSyncRoot; }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Returns the Hashtable's own enumerator. The lock covers only obtaining it, not the
            // iteration.
            lock ( SyncRoot )
                return (m_values as IEnumerable).GetEnumerator();
        }
    }
}
