using System;
using System.IO;

namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Media Atom Unsigned Integer Property Stored in 16 bits.
	/// </summary>
	public class MediaIntegerU16Property : MediaAtomProperty
	{
		/// <summary>
		/// Backing store for the values. Its length is the capacity, and only the first
		/// m_nElementCount slots hold values.
		/// </summary>
		private ushort[] m_PropertyValues;
		
		public MediaIntegerU16Property (string Name, MediaAtom Container) : base(Name, Container)
		{
			// Start with 1 element. Property value changes will heap more memory as needed.
			m_PropertyValues = new ushort[1];
		}

		/// <summary>
		/// How many elements (values) are in the array, starts at zero.
		/// </summary>
		public override uint Count {
			get {
				return m_nElementCount;
			}
			// Growing the count only reallocates storage and leaves the element count unchanged.
			// Zero clears every slot but keeps the capacity. Any other value no larger than the
			// capacity does nothing.
			set {
				lock (SyncRoot) {
					if ((uint)m_PropertyValues.Length < value)
					{
						Resize((int) value);
					} 
					else if (value == 0)
					{
						// Zero array but don't resize
						Array.Clear(m_PropertyValues, 0, m_PropertyValues.Length);
						m_nElementCount = 0;
					}
				}
			}
		}

		/// <summary>
		/// Copies at most m_nElementCount values. A size smaller than the count truncates the
		/// stored values, but the count itself is left unchanged.
		/// </summary>
		public override void Resize (int newSize)
		{
			ushort [] pNewArray = new ushort[newSize];
			lock (SyncRoot) {
				Array.Copy (m_PropertyValues, 0, pNewArray, 0, Math.Min (m_nElementCount, newSize));
				m_PropertyValues = pNewArray;
			}
		}

		/// <summary>
		/// The count drops by nCount with unsigned arithmetic, so erasing more than are stored
		/// wraps it to a very large value.
		/// </summary>
		public override void Erase (uint nIndex, uint nCount)
		{
			lock (SyncRoot) {
				RemoveAt (m_PropertyValues, (int) nIndex, (int) nCount);
				m_nElementCount -= nCount;
			}
		}

		private ushort this[int nIndex] {
			get {
				return m_PropertyValues[nIndex];
			}
		}
		
		/// <summary>
		/// Insert a single value into the value array.
		/// </summary>
		public void InsertValue (ushort nVal, uint nIndex)
		{
			uint i;
			lock (SyncRoot) {
				if (nIndex > m_nElementCount)
					throw new IndexOutOfRangeException ("Cannot insert beyond end!");
				// Grows one step early: with capacity 1 and no values, adding the first value
				// already resizes to 1 + DEFAULT_GROW_SIZE. This also leaves room for the shift
				// loop below to write to slot m_nElementCount.
				if (m_nElementCount + 1U >= m_PropertyValues.Length)
				{
					// Heap more memory
					Resize (m_PropertyValues.Length + DEFAULT_GROW_SIZE);
				}
				// Make room for the inserted item.
				for (i = m_nElementCount; i > nIndex; i--)
				{
					m_PropertyValues[i] = m_PropertyValues[i - 1];
				}
				m_PropertyValues[nIndex] = nVal;
				m_nElementCount++;
			}
		}

		/// <summary>
		/// Add a single value to the value array.
		/// </summary>
		public void AddValue (ushort nVal)
		{
			lock (SyncRoot) {
				// Same early growth as InsertValue, so slot m_nElementCount is always inside the
				// array when it is written.
				if (m_nElementCount + 1U >= m_PropertyValues.Length)
				{
					// Heap more memory
					Resize (m_PropertyValues.Length + DEFAULT_GROW_SIZE);
				}
				m_PropertyValues[m_nElementCount] = nVal;
				m_nElementCount++;
			}
		}

		/// <summary>
		/// With no argument, reads slot 0. This works even when the count is zero, because the
		/// constructor always allocates one slot.
		/// </summary>
		public ushort GetValue ()
		{
			return GetValue (0);
		}
		
		public ushort GetValue (uint nIndex)
		{
			ushort nRet;
			lock (SyncRoot) {
				nRet = m_PropertyValues[nIndex];
			}
			return nRet;
		}
		
		public void SetValue (ushort nVal)
		{
			SetValue (nVal, 0);
		}

		/// <summary>
		/// Replaces an existing slot and does not change the count. Writing at an index of the
		/// count or above stores data that Count does not report.
		/// </summary>
		public void SetValue (ushort nVal, int nIndex)
		{
			lock (SyncRoot) {
				if (!IsReadOnly)
				{
					m_PropertyValues[nIndex] = nVal;
				}
				else
				{
					throw new InvalidOperationException ("Property Value is readonly and cannot be set");
				}
			}
		}

		/// <summary>
		/// Called by the container atom when the file is being read, this method reads the atom property
		/// data from the media file.
		/// </summary>
		public override void Read (MediaFile mdiaFile, uint nIndex, FileStream fstream)
		{
			// Each call fills one slot and bumps the count. The caller must therefore read indexes
			// in order and make sure capacity is there first, because no resize happens here.
			lock (SyncRoot) {
				if (IsImplicit)
					return;
				
				m_PropertyValues[nIndex] = mdiaFile.ReadU16 (fstream);
				m_nElementCount++;
			}
		}
		
		/// <summary>
		/// Called by the container atom when the file is being written, this method writes its 
		/// atom property data to the media file.
		/// </summary>
		public override void Write (MediaFile mdiaFile, uint nIndex, FileStream fstream)
		{
			// The base write comes before the value, so whatever the base class emits precedes the
			// 16-bit value in the file.
			lock (SyncRoot) {
				if (IsImplicit)
					return;
				
				base.Write (mdiaFile, nIndex, fstream);
				mdiaFile.WriteU16 (m_PropertyValues[nIndex], fstream);
			}
		}
		
		/// <summary>
		/// Increment the Value by 1.
		/// </summary>
		public void IncrementValue ()
		{
			IncrementValue (1);
		}
		
		/// <summary>
		/// Increment the Value by the specified amount.
		/// </summary>
		public void IncrementValue (ushort nIncrement)
		{
			IncrementValue (nIncrement, 0);
		}
		
		/// <summary>
		/// Decrement the Value by 1
		/// </summary>
		public void DecrementValue ()
		{
			DecrementValue (1);
		}
		
		/// <summary>
		/// Decrement the Value by the specified amount.
		/// </summary>
		public void DecrementValue (ushort nDecrement)
		{
			DecrementValue (nDecrement, 0);
		}
		
		/// <summary>
		/// Increment the value by the specified amount
		/// </summary>
		public void IncrementValue (ushort nIncrement, uint nIndex)
		{
			// The sum is truncated to 16 bits, so 65535 + 1 becomes 0. The read happens outside
			// the lock that SetValue takes.
			SetValue ((ushort) (m_PropertyValues[nIndex] + nIncrement), (int) nIndex);
		}
		
		/// <summary>
		/// Decrement the value by the specified amount
		/// </summary>
		public void DecrementValue (ushort nDecrement, uint nIndex)
		{
			// Wraps below zero: 0 - 1 becomes 65535.
			SetValue ((ushort) (m_PropertyValues[nIndex] - nDecrement), (int) nIndex);
		}		
	}

	/// <summary>
	/// Media Atom Unsigned Integer Property Stored in 32 bits.
	/// </summary>
	public class MediaIntegerU32Property : MediaAtomProperty
	{
		/// <summary>
		/// Backing store. Capacity is the array length, and only the first m_nElementCount slots
		/// are in use.
		/// </summary>
		private uint[] m_PropertyValues;
		
		public MediaIntegerU32Property (string Name, MediaAtom Container) : base(Name, Container)
		{
			// Start with 1 element. Property value changes will heap more memory as needed.
			m_PropertyValues = new uint[1];
		}

		/// <summary>
		/// How many elements (values) are in the array, starts at zero.
		/// </summary>
		public override uint Count {
			get {
				return m_nElementCount;
			}
			// Grows storage without setting the count. Zero clears all slots and resets the count
			// but keeps the capacity.
			set {
				lock (SyncRoot) {
					if ((uint)m_PropertyValues.Length < value)
					{
						Resize((int) value);
					} 
					else if (value == 0)
					{
						// Zero array but don't resize
						Array.Clear(m_PropertyValues, 0, m_PropertyValues.Length);
						m_nElementCount = 0;
					}
				}
			}
		}

		/// <summary>
		/// At most m_nElementCount values carry over to the new array.
		/// </summary>
		public override void Resize (int newSize)
		{
			uint [] pNewArray = new uint[newSize];
			lock (SyncRoot) {
				Array.Copy (m_PropertyValues, 0, pNewArray, 0, Math.Min (m_nElementCount, newSize));
				m_PropertyValues = pNewArray;
			}
		}

		public override void Erase (uint nIndex, uint nCount)
		{
			lock (SyncRoot) {
				RemoveAt (m_PropertyValues, (int) nIndex, (int) nCount);
				m_nElementCount -= nCount;
			}
		}

		private uint this[int nIndex] {
			get {
				return m_PropertyValues[nIndex];
			}
		}
		
		/// <summary>
		/// Insert a single value into the value array.
		/// </summary>
		public void InsertValue (uint nVal, uint nIndex)
		{
			uint i;
			
			lock (SyncRoot) {
				if (nIndex > m_nElementCount)
					throw new IndexOutOfRangeException ("Cannot insert beyond end!");
				// Resizes while one free slot still remains, so the shift loop can safely write to
				// slot m_nElementCount.
				if (m_nElementCount + 1U >= m_PropertyValues.Length)
				{
					// Heap more memory
					Resize (m_PropertyValues.Length + DEFAULT_GROW_SIZE);
				}
				// Make room for the inserted item.
				for (i = m_nElementCount; i > nIndex; i--)
				{
					m_PropertyValues[i] = m_PropertyValues[i - 1];
				}
				m_PropertyValues[nIndex] = nVal;
				m_nElementCount++;
			}
		}

		/// <summary>
		/// Add a single value to the value array.
		/// </summary>
		public void AddValue (uint nVal)
		{
			lock (SyncRoot) {
				if (m_nElementCount + 1U >= m_PropertyValues.Length)
				{
					// Heap more memory
					Resize (m_PropertyValues.Length + DEFAULT_GROW_SIZE);
				}
				m_PropertyValues[m_nElementCount] = nVal;
				m_nElementCount++;
			}
		}

		public uint GetValue ()
		{
			return GetValue (0);
		}
		
		public uint GetValue (uint nIndex)
		{
			uint nRet;
			lock (SyncRoot) {
				nRet = m_PropertyValues[nIndex];
			}
			return nRet;
		}
		
		public void SetValue (uint nVal)
		{
			SetValue (nVal, 0);
		}

		public void SetValue (uint nVal, int nIndex)
		{
			lock (SyncRoot) {
				if (!IsReadOnly)
				{
					m_PropertyValues[nIndex] = nVal;
				}
				else
				{
					throw new InvalidOperationException ("Property Value is readonly and cannot be set");
				}
			}
		}

		/// <summary>
		/// Called by the container atom when the file is being read, this method reads the atom property
		/// data from the media file.
		/// </summary>
		public override void Read (MediaFile mdiaFile, uint nIndex, FileStream fstream)
		{
			// Fills one slot per call in index order and does not grow the array.
			lock (SyncRoot) {
				if (IsImplicit)
					return;
				
				m_PropertyValues[nIndex] = mdiaFile.ReadU32 (fstream);
				m_nElementCount++;
			}
		}
		
		/// <summary>
		/// Called by the container atom when the file is being written, this method writes its 
		/// atom property data to the media file.
		/// </summary>
		public override void Write (MediaFile mdiaFile, uint nIndex, FileStream fstream)
		{
			// The base class output is written before the 32-bit value.
			lock (SyncRoot) {
				if (IsImplicit)
					return;
				
				base.Write (mdiaFile, nIndex, fstream);
				mdiaFile.WriteU32 (m_PropertyValues[nIndex], fstream);
			}
		}
		
		/// <summary>
		/// Increment the Value by 1.
		/// </summary>
		public void IncrementValue ()
		{
			IncrementValue (1);
		}
		
		/// <summary>
		/// Increment the Value by the specified amount.
		/// </summary>
		public void IncrementValue (uint nIncrement)
		{
			IncrementValue (nIncrement, 0);
		}
		
		/// <summary>
		/// Decrement the Value by 1
		/// </summary>
		public void DecrementValue ()
		{
			DecrementValue (1);
		}
		
		/// <summary>
		/// Decrement the Value by the specified amount.
		/// </summary>
		public void DecrementValue (uint nDecrement)
		{
			DecrementValue (nDecrement, 0);
		}
		
		/// <summary>
		/// Increment the value by the specified amount
		/// </summary>
		public void IncrementValue (uint nIncrement, uint nIndex)
		{
			// Unsigned arithmetic wraps: uint.MaxValue + 1 becomes 0.
			SetValue (m_PropertyValues[nIndex] + nIncrement, (int) nIndex);
		}
		
		/// <summary>
		/// Decrement the value by the specified amount
		/// </summary>
		public void DecrementValue (uint nDecrement, uint nIndex)
		{
			// Wraps below zero: 0 - 1 becomes uint.MaxValue.
			SetValue (m_PropertyValues[nIndex] - nDecrement, (int) nIndex);
		}		
	}
	
	/// <summary>
	/// Media Atom Unsigned Integer Property Stored in 64 bits.
	/// </summary>
	public class MediaIntegerU64Property : MediaAtomProperty
	{
		private ulong[] m_PropertyValues;
		
		public MediaIntegerU64Property (string Name, MediaAtom Container) : base(Name, Container)
		{
			// Start with 1 element. Property value changes will heap more memory as needed.
			m_PropertyValues = new ulong[1];
		}

		/// <summary>
		/// How many elements (values) are in the array, starts at zero.
		/// </summary>
		public override uint Count {
			get {
				return m_nElementCount;
			}
			// Growing leaves the count unchanged. Zero clears all slots but does not shrink the
			// array.
			set {
				lock (SyncRoot) {
					if ((uint)m_PropertyValues.Length < value)
					{
						Resize((int) value);
					} 
					else if (value == 0)
					{
						// Zero array but don't resize
						Array.Clear(m_PropertyValues, 0, m_PropertyValues.Length);
						m_nElementCount = 0;
					}
				}
			}
		}

		public override void Resize (int newSize)
		{
			ulong [] pNewArray = new ulong[newSize];
			lock (SyncRoot) {
				Array.Copy (m_PropertyValues, 0, pNewArray, 0, Math.Min (m_nElementCount, newSize));
				m_PropertyValues = pNewArray;
			}
		}

		public override void Erase (uint nIndex, uint nCount)
		{
			lock (SyncRoot) {
				RemoveAt (m_PropertyValues, (int) nIndex, (int) nCount);
				m_nElementCount -= nCount;
			}
		}

		private ulong this[int nIndex] {
			get {
				return m_PropertyValues[nIndex];
			}
		}
		
		/// <summary>
		/// Insert a single value into the value array.
		/// </summary>
		public void InsertValue (ulong nVal, uint nIndex)
		{
			uint i;
			lock (SyncRoot) {
				if (nIndex > m_nElementCount)
					throw new IndexOutOfRangeException ("Cannot insert beyond end!");
				// Grows before the array is completely full, so the top-down shift always has a
				// slot to move into.
				if (m_nElementCount + 1U >= m_PropertyValues.Length)
				{
					// Heap more memory
					Resize (m_PropertyValues.Length + DEFAULT_GROW_SIZE);
				}
				// Make room for the inserted item.
				for (i = m_nElementCount; i > nIndex; i--)
				{
					m_PropertyValues[i] = m_PropertyValues[i - 1];
				}
				m_PropertyValues[nIndex] = nVal;
				m_nElementCount++;
			}
		}

		/// <summary>
		/// Add a single value to the value array.
		/// </summary>
		public void AddValue (ulong nVal)
		{
			lock (SyncRoot) {
				if (m_nElementCount + 1U >= m_PropertyValues.Length)
				{
					// Heap more memory
					Resize (m_PropertyValues.Length + DEFAULT_GROW_SIZE);
				}
				m_PropertyValues[m_nElementCount] = nVal;
				m_nElementCount++;
			}
		}

		public ulong GetValue ()
		{
			return GetValue (0);
		}
		
		public ulong GetValue (uint nIndex)
		{
			ulong nRet;
			lock (SyncRoot) {
				nRet = m_PropertyValues[nIndex];
			}
			return nRet;
		}
		
		public void SetValue (ulong nVal)
		{
			SetValue (nVal, 0);
		}

		public void SetValue (ulong nVal, int nIndex)
		{
			lock (SyncRoot) {
				if (!IsReadOnly)
				{
					m_PropertyValues[nIndex] = nVal;
				}
				else
				{
					throw new InvalidOperationException ("Property Value is readonly and cannot be set");
				}
			}
		}

		/// <summary>
		/// Called by the container atom when the file is being read, this method reads the atom property
		/// data from the media file.
		/// </summary>
		public override void Read (MediaFile mdiaFile, uint nIndex, FileStream fstream)
		{
			// Stores one value per call at the given index and increments the count. The capacity
			// must already cover that index.
			lock (SyncRoot) {
				if (IsImplicit)
					return;
				
				m_PropertyValues[nIndex] = mdiaFile.ReadU64 (fstream);
				m_nElementCount++;
			}
		}
		
		/// <summary>
		/// Called by the container atom when the file is being written, this method writes its 
		/// atom property data to the media file.
		/// </summary>
		public override void Write (MediaFile mdiaFile, uint nIndex, FileStream fstream)
		{
			lock (SyncRoot) {
				if (IsImplicit)
					return;
				
				base.Write (mdiaFile, nIndex, fstream);
				mdiaFile.WriteU64 (m_PropertyValues[nIndex], fstream);
			}
		}
		
		/// <summary>
		/// Increment the Value by 1.
		/// </summary>
		public void IncrementValue ()
		{
			IncrementValue (1);
		}
		
		/// <summary>
		/// Increment the Value by the specified amount.
		/// </summary>
		public void IncrementValue (ulong nIncrement)
		{
			IncrementValue (nIncrement, 0);
		}
		
		/// <summary>
		/// Decrement the Value by 1
		/// </summary>
		public void DecrementValue ()
		{
			DecrementValue (1);
		}
		
		/// <summary>
		/// Decrement the Value by the specified amount.
		/// </summary>
		public void DecrementValue (ulong nDecrement)
		{
			DecrementValue (nDecrement, 0);
		}
		
		/// <summary>
		/// Increment the value by the specified amount
		/// </summary>
		public void IncrementValue (ulong nIncrement, uint nIndex)
		{
			// Wraps on overflow: ulong.MaxValue + 1 becomes 0.
			SetValue (m_PropertyValues[nIndex] + nIncrement, (int) nIndex);
		}
		
		/// <summary>
		/// Decrement the value by the specified amount
		/// </summary>
		public void DecrementValue (ulong nDecrement, uint nIndex)
		{
			// Wraps below zero: 0 - 1 becomes ulong.MaxValue.
			SetValue (m_PropertyValues[nIndex] - nDecrement, (int) nIndex);
		}		
	}
}
