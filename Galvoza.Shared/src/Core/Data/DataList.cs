using System;
using System.Collections;

namespace Galvoza.Core.Data
{
    /// <summary>
    /// A typed list of variable serialisable types, eg strings, integers etc, that is compatible with a DataSet. 
    /// The type of a new DataList is either defined or determined when the first value is added.
    /// </summary>
	public class DataList : IList
    {
        /// <summary>
        /// Values are stored after a trip through text form, so the list holds what a reader of the
        /// serialised data would get back rather than the caller's own object; for a byte array
        /// this means a fresh array is stored.
        /// </summary>
        private static object RoundTrip(object value)
        {
            // Every add, insert, set, search and removal goes through
            // this same round trip so that stored items and search keys compare in the same form.
            return DataValue.Deserialise(DataValue.Serialise(value));
        }

        /// <summary>
        /// Create an empty datalist. The type of the list must be determined when the 1st value is added.
        /// </summary>
        public DataList()
        {
        }
        /// <summary>
        /// Creates a new DataList containing a list with 1 item.
        /// </summary>
        /// <param name="value">The value to store in the new list.</param>
		public DataList(object value)
		{
			// The list type is fixed from this first value; a null value leaves the type as
			// "empty" and the list stays empty.
			m_type = DataValue.GetTypeName(value);
			if (m_type != "empty")
			{
				// Only a non-empty value is added, so new DataList(null) gives an empty list
				// rather than one holding null.
				m_list.Add(RoundTrip(value));
			}
		}
        /// <summary>
        /// Creates an empty DataList that will allow values of one type only.
        /// </summary>
        /// <param name="type">The type that the list will accept.</param>
		public DataList(Type type)
        {
            // A null type is rejected here, before any type name lookup is attempted.
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            m_type = DataValue.GetTypeName(type);
        }
        /// <summary>
        /// Creates a new DataList containing a copy of the input array of values. All the input values must have the equivelent type.
        /// </summary>
        /// <param name="values">The values to place in the list.</param>
        public DataList(object[] values)
        {
			// A zero-length array leaves the list empty with type "empty", so the type is then
			// settled by the first value added later.
			for (int loop=0; loop<values.Length; loop++)
			{
				// The first entry fixes the list type, and every later entry is checked against
				// it.
				if (loop == 0)
				{
					m_type = DataValue.GetTypeName(values[loop]);
					if (m_type == "empty")
					{
						// A null first entry is rejected because it gives no type for the list.
						throw new ArgumentException("Cannot initialise with array of nulls");
					}
				}
				else
				{
					// Entries are compared by type name, so two values count as compatible
					// whenever they map to the same name, not only when their runtime types match.
					if (m_type != DataValue.GetTypeName(values[loop]))
					{
						throw new ArgumentException("Array entries must all be compatible");
					}
				}
				// Each entry is round-tripped as it is checked, so an exception part way through
				// leaves only the earlier entries stored.
				m_list.Add(RoundTrip(values[loop]));
			}
        }

		private ArrayList m_list = new ArrayList();
		private string    m_type = "empty";

        /// <summary>
        /// Read access to =false.
        /// </summary>
		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}
        /// <summary>
        /// Gets or sets the value of an element at a particular point in the list.
        /// </summary>
		public object this[int index]
		{
			get
			{
				return m_list[index];
			}
			set
			{
                // Nulls are refused on every write path, so a reader of the list never has to
                // handle a null item.
                if (value == null)
                {
                    throw new ArgumentNullException("Cannot store null values in list");
                }
                // An "empty" list takes any allowed value here; Add and Insert fix its type.
                if (!DataValue.TypesAreCompatible(m_type, value))
                {
                    throw new ArgumentException("Not compatible with list type");
                }
				m_list[index] = RoundTrip(value);
			}
		}
        /// <summary>
        /// Removes the list entry at the specified position.
        /// </summary>
        /// <param name="index">The index of the item to remove.</param>
		public void RemoveAt(int index)
		{
			m_list.RemoveAt(index);
		}
        /// <summary>
        /// Inserts an item into the list at the specified position
        /// </summary>
        /// <param name="index">Where to insert the new item.</param>
        /// <param name="value">The item to insert.</param>
		public void Insert(int index, object value)
		{
            if (value == null)
            {
                throw new ArgumentNullException("Cannot store null values in list");
            }
            if (!DataValue.TypesAreCompatible(m_type, value))
            {
                throw new ArgumentException("Not compatible with list type");
            }
            // An "empty" list takes its type from the first value stored.
            m_type = DataValue.GetTypeName(value);
			m_list.Insert(index, RoundTrip(value));
		}
        /// <summary>
        /// Removes the first occurrence of a specific object from the list.
        /// </summary>
        /// <param name="value">The object to remove from the list.</param>
        public void Remove(object value)
        {
            // The search goes through IndexOf, so a caller's value matches a stored copy by
            // equality, and a byte array by content, even when the stored object is a new instance.
            int index = IndexOf(value);
            if (index >= 0)
            {
                m_list.RemoveAt(index);
            }
        }
        /// <summary>
        /// Determines whether the list contains an exact copy of the specified object.
        /// </summary>
        /// <param name="value">The object to look for in the list.</param>
        /// <returns>>True if an exactly matching item is present in the list.</returns>
        public bool Contains(object value)
        {
            // Round-tripped arrays are new instances, so IndexOf finds byte arrays by content.
            return IndexOf(value) >= 0;
        }
        /// <summary>
        /// Removes all items from the list.
        /// </summary>
        public void Clear()
        {
            m_list.Clear();
        }
        /// <summary>
        /// Determines the index of a specific item in the list.
        /// </summary>
        /// <param name="value">The object to locate in the list.</param>
        /// <returns>The index of value if found in the list; otherwise, -1.</returns>
        public int IndexOf(object value)
        {
            // This returns -1 when the item is not present, as ArrayList.IndexOf does. Stored byte
            // arrays are new instances, so an array is compared by its serialised content.
            object key = RoundTrip(value);
            if (key is byte[])
            {
                string content = DataValue.Serialise(key);
                for (int loop=0; loop<m_list.Count; loop++)
                {
                    if (DataValue.Serialise(m_list[loop]) == content)
                    {
                        return loop;
                    }
                }
                return -1;
            }
            return m_list.IndexOf(key);
        }
        /// <summary>
        /// Adds an item to the list.
        /// </summary>
        /// <param name="value">The object to add to the list.</param>
        /// <returns>The position of the added item.</returns>
        public int Add(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("Cannot store null values in list");
            }
            if (!DataValue.TypesAreCompatible(m_type, value))
            {
                throw new ArgumentException("Not compatible with list type");
            }
            m_type = DataValue.GetTypeName(value);
            // The returned index is the position assigned by the underlying ArrayList.
            return m_list.Add(RoundTrip(value));
        }
        /// <summary>
        /// gets a value indicating wether the internal ArrayList is of fixed size.
        /// </summary>
		public bool IsFixedSize
		{
			get
			{
				return false;
			}
		}
        /// <summary>
        /// Gets an indication of whether the list is synchronized.
        /// </summary>
		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}
        /// <summary>
        /// The number of items current present in the list.
        /// </summary>
		public int Count
		{
			get
			{
				return m_list.Count;
			}
		}
        /// <summary>
        /// Copies the contents of this list into te specified array starting at the specified index.
        /// </summary>
        /// <param name="array">The array to copy the values into.</param>
        /// <param name="index">The index of the array where the copy should start.</param>
		public void CopyTo(Array array, int index)
		{
			m_list.CopyTo(array, index);
		}
        /// <summary>
        /// Object used to syncrronize list access, if this is required.
        /// </summary>
		public object SyncRoot
		{
			get
			{
				// This exposes the inner ArrayList's SyncRoot, so callers that lock on it share
				// the lock with any other user of that root.
				return m_list.SyncRoot;
			}
		}
        /// <summary>
        /// Gets an enumerator object that can be used to enumerate the list.
        /// </summary>
        /// <returns>An enumerator for this DataList.</returns>
		public IEnumerator GetEnumerator()
		{
			// The enumerator walks the inner list directly, and changing the list during
			// enumeration makes it throw as ArrayList does.
			return m_list.GetEnumerator();
		}
	}
}
