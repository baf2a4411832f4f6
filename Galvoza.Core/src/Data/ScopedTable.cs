/*
 * A view of another IPropertyTable limited to keys that start with a scope prefix ending in an
 * underscore. Writes and single-key reads go to the underlying table with the prefix added by
 * GetKey. Keys, Values, Count, enumeration, CopyTo and GetDictionary instead work on a fresh
 * snapshot from GetEntries, with the prefix stripped. Views can nest, each adding its own prefix,
 * and all of them share the root table's SyncRoot.
 */
using System;
using System.Collections;
namespace Galvoza.Core.Data
{
    public class ScopedTable : IPropertyTable
    {
        IPropertyTable m_table;
        string m_scope;

        public ScopedTable(IPropertyTable table, string scope)
        {
            // Example: scope "cam" becomes "cam_", while "cam_" stays as is, so key "fps" is
            // stored as "cam_fps".
            if (table == null || scope == null)
                throw new ArgumentNullException();
            else if (!scope.EndsWith("_"))
                m_scope = scope + "_";
            else
                m_scope = scope;

            m_table = table;
        }

        Hashtable GetEntries()
        {
            Hashtable entries = new Hashtable();
            // The table's writers lock its SyncRoot, so the walk holds it too.
            lock (m_table.SyncRoot)
            {
                // Non-string keys are skipped. For a nested view, m_table is itself a ScopedTable
                // whose enumeration takes the same lock again, which Monitor allows on one thread.
                // Deeper scopes show up too: with "cam_video_fps" stored, the "cam" view lists
                // "video_fps".
                foreach (DictionaryEntry entry in m_table)
                {
                    if (entry.Key is string)
                    {
                        string key = entry.Key as string;
                        if (key.StartsWith(m_scope))
                        {
                            key = key.Substring(m_scope.Length);
                            entries.Add(key, entry.Value);
                        }
                    }
                }
            }

            return entries;
        }

        string GetKey(object key)
        {
            // A null key also fails this test and throws ArgumentException.
            if (!(key is string))
                throw new ArgumentException("Key must be a string object");

            return m_scope + (key as string);
        }

        public object GetOrSet(string name, object value)
        {
            // Each level adds its prefix once, so nested views build keys such as "cam_video_fps".
            return m_table.GetOrSet(GetKey(name), value);
        }

        public void Add(NamedValue property)
        {
            // Goes through Add(object, object) so the prefix is applied.
            Add(property.Name, property.Value);
        }

        public ICollection Names
        {
            get { return GetEntries().Keys; }
        }

        public NamedValue[] GetProperties()
        {
            ArrayList values = new ArrayList();
            foreach (DictionaryEntry entry in GetEntries())
            {
                values.Add(new NamedValue(entry.Key as string, entry.Value));
            }

            return values.ToArray(typeof(NamedValue)) as NamedValue[];
        }

        public IDictionary GetDictionary()
        {
            // A new Hashtable on each call, so changes to it do not reach the underlying table.
            return GetEntries();
        }

        public IPropertyTable GetScopedTable(string scope)
        {
            return new ScopedTable(this, scope);
        }

        public string PersistedFileName
        {
            get { return string.Empty; }
        }

        public bool IsReadOnly
        {
            get { return m_table.IsReadOnly; }
        }


        public IDictionaryEnumerator GetEnumerator()
        {
            return GetEntries().GetEnumerator();
        }

        public object this[object key]
        {
            get
            {
                return m_table[GetKey(key)];
            }
            set
            {
                m_table[GetKey(key)] = value;
            }
        }

        public void Remove(object key)
        {
            m_table.Remove(GetKey(key));
        }

        public bool Contains(object key)
        {
            return m_table.Contains(GetKey(key));
        }

        /// <summary>
        /// The keys come from a snapshot taken first, and each is removed by a separate Remove call
        /// on the underlying table.
        /// </summary>
        public void Clear()
        {
            // Removes only the entries in this scope from the underlying table.
            foreach (object key in GetEntries().Keys)
                m_table.Remove(GetKey(key));
        }

        public ICollection Values
        {
            get { return GetEntries().Values; }
        }

        public void Add(object key, object value)
        {
            m_table.Add(GetKey(key), value);
        }

        public ICollection Keys
        {
            get { return GetEntries().Keys; }
        }

        public bool IsFixedSize
        {
            get { return m_table.IsFixedSize; }
        }

        public bool IsSynchronized
        {
            get { return m_table.IsSynchronized; }
        }

        public int Count
        {
            // Counts only the scoped entries, matching Keys.Count.
            get { return GetEntries().Count; }
        }

        public void CopyTo(Array array, int index)
        {
            GetEntries().CopyTo(array, index);
        }

        public object SyncRoot
        {
            // This is the root table's lock, so holding it blocks writers to the whole table, not
            // just this scope.
            get { return m_table.SyncRoot; }
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEntries().GetEnumerator();
        }
    }
}
