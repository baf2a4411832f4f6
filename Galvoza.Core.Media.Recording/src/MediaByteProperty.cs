using System;
using System.IO;

namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Object wraper for bytes.
	/// </summary>
	public class MediaByteInfo
	{
		private byte [] m_aBytes;
		private ulong m_nSize;
		
		/// <summary>
		/// Default contruct to initialize byte array lazy
		/// </summary>
		public MediaByteInfo ()
		{
		}
		
		/// <summary>
		/// Specify a byte array initial with the number of bytes elements in this instance
		/// </summary>
		public MediaByteInfo (byte [] aBytes, ulong nSize)
		{
			this.m_aBytes = aBytes;
			this.m_nSize = nSize;
		}
		
		/// <summary>
		/// Dynamically create a byte array from a given size.
		/// </summary>
		public MediaByteInfo (ulong nSize)
		{
			this.m_aBytes = new byte[nSize];
			this.m_nSize = nSize;
		}
		
		/// <summary>
		/// When instantiated the bytes array must already be allocated. The size 
		/// will be determined from the bytes array length.
		/// </summary>
		public MediaByteInfo (byte [] aBytes)
		{
			this.m_aBytes = aBytes;
			this.m_nSize = (ulong) aBytes.Length;
		}
		
		/// <summary>
		/// Locks on the instance itself, so outside code locking this object contends with Size.
		/// </summary>
		public object SyncRoot {
			get {
				return this;
			}
		}
		
		public byte [] Bytes {
			get {
				return m_aBytes;
			}
			// The setter takes its size from the new array, so a null value throws and leaves the
			// old bytes in place.
			set {
				m_aBytes = value;
				m_nSize = (ulong) m_aBytes.Length;
			}
		}
		
		public ulong Size {
			get {
				ulong nRet;
				lock (SyncRoot) {
					nRet = m_nSize;
				}
				return nRet;
			}
			// Setting Size always replaces the buffer with a new zeroed array of that length,
			// discarding the old bytes.
			set {
				lock (SyncRoot) {
					m_nSize = value;
					m_aBytes = new byte[m_nSize];
				}
			}
		}
	}
	
	public class MediaBytesProperty : MediaAtomProperty
	{
		private MediaByteInfo [] m_PropertyValues;
		private ulong m_nFixedSize;
		
		/// <summary>
		/// Create a single element media byte property with a fixed size.
		/// </summary>
		public MediaBytesProperty (string Name, MediaAtom Container, ulong nSize) : base(Name, Container)
		{
			m_PropertyValues = new MediaByteInfo [1];
			m_PropertyValues[0] = new MediaByteInfo (nSize);
		}
		
		/// <summary>
		/// Create a single element media byte property with no fixed size.
		/// </summary>
		public MediaBytesProperty (string Name, MediaAtom Container) : base(Name, Container)
		{
			m_PropertyValues = new MediaByteInfo [1];
			m_PropertyValues[0] = new MediaByteInfo ();
		}
		
		/// <summary>
		/// Normally the bytes will not be allocated. However if a FixedSize is used then
		/// the bytes property will be set to the specified size.  Thus, FixedSize should be set first thing
		/// after instantiation is preferred.
		/// NOTE: Setting FixedSize after elements have been added will overrite all of the array elements to 
		/// the fixed size deligated by this property.
		/// </summary>
		public ulong FixedSize {
			get {
				ulong nRet;
				lock (SyncRoot) {
					nRet = this.m_nFixedSize;
				}
				return nRet;
			}
			// Resizes every counted element, which reallocates and zeroes its bytes. The
			// constructor's first element is not touched while the count is still zero.
			set {
				int i;
				lock (SyncRoot) {
					this.m_nFixedSize = value;
					for (i=0; i < this.Count; i++)
					{
						this.m_PropertyValues[i].Size = m_nFixedSize;
					}
				}
			}
		}

		/// <summary>
		/// How many elements (values) are in the array, starts at zero.
		/// </summary>
		public override uint Count {
			get {
				return m_nElementCount;
			}
			set {
				lock (SyncRoot) {
					if (m_PropertyValues.Length < value)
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
			MediaByteInfo [] pNewArray = new MediaByteInfo[newSize];
			lock (SyncRoot) {
				Array.Copy (m_PropertyValues, 0, pNewArray, 0, Math.Min (m_PropertyValues.Length, newSize));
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

		/// <summary>
		/// Add a single value to the value array.
		/// </summary>
		public void AddValue (MediaByteInfo nVal)
		{
			lock (SyncRoot) {
				// Grows one step early, matching the integer properties.
				if (m_nElementCount + 1U >= m_PropertyValues.Length)
				{
					// Heap more memory
					Resize (m_PropertyValues.Length + DEFAULT_GROW_SIZE);
				}
				m_PropertyValues[m_nElementCount] = nVal;
				m_nElementCount++;
			}
		}
		
		public MediaByteInfo GetValue ()
		{
			return GetValue (0);
		}
		
		public MediaByteInfo GetValue (uint nIndex)
		{
			MediaByteInfo nRet;
			lock (SyncRoot) {
				nRet = m_PropertyValues[nIndex];
			}
			return nRet;
		}
		
		public void SetValue (MediaByteInfo nVal)
		{
			SetValue (nVal, 0);
		}
		
		public void SetValue (MediaByteInfo mBI, int nIndex)
		{
			lock (SyncRoot) {
				if (!IsReadOnly)
				{
					// A zero fixed size means any length is accepted. Otherwise only blocks larger
					// than the limit are rejected, and shorter ones are stored as given.
					if (this.m_nFixedSize != 0 && mBI.Size > this.m_nFixedSize)
					{
						throw new ArgumentException ("Bytes array is larger than the fixed size specified");
					}
					
					m_PropertyValues[nIndex] = mBI;
				}
				else
				{
					throw new InvalidOperationException ("Property Value is readonly and cannot be set");
				}
			}
		}
		
		private MediaByteInfo this[int nIndex] {
			get {
				return m_PropertyValues[nIndex];
			}
		}
		
		/// <summary>
		/// Called by the container atom when the file is being read, this method reads the atom property
		/// data from the media file.
		/// </summary>
		public override void Read (MediaFile mdiaFile, uint nIndex, FileStream fstream)
		{
			ulong nSize;
			byte [] aBytes, aData;
			uint nBytesRead;
			ulong nCount;
			ulong nBytesToRead;
			
			lock (SyncRoot) {
				if (IsImplicit)
					return;
				// The read length comes from the existing element's Size. That element must be
				// allocated with the expected length before the read.
				nSize = m_PropertyValues[nIndex].Size;
				aBytes = m_PropertyValues[nIndex].Bytes;
				// A ReadBytes call takes an int count, so sizes above int.MaxValue go through the
				// chunked path below.
				if (nSize <= int.MaxValue)
				{
					// Fastest way to read, if your arrays are in the size range of an integer.
					// The way impleneted in the else statement will only be slightly slower.
					mdiaFile.ReadBytes (aBytes, 0, (int) nSize, fstream);
				}
				else
				{
					// Large array read. We must break the array up into segments. Integer.MaxValue
					// chunks will be read
					aData = new byte [int.MaxValue];
					nBytesRead = 0;
					nCount = 0;
					nBytesToRead = 0;
					
					// Continue while there are some remaining bytes
					do 
					{
						// How many bytes to read
						nBytesToRead = (nSize - nCount);
						
						// Read maximum buffer of up to Integer.MaxValue bytes
						nBytesRead = mdiaFile.ReadBytes (aData, 0, (int) Math.Min (nBytesToRead, int.MaxValue), fstream);
						
						// Copy to our buffer
						aData.CopyTo (aBytes, (long) nCount);
						
						// Increment the number of bytes we've copied.
						nCount += nBytesRead;
					} while (nCount < nSize)
					;
				}
				m_nElementCount++;
			}
		}
		
		/// <summary>
		/// Called by the container atom when the file is being written, this method writes its 
		/// atom property data to the media file.
		/// </summary>
		public override void Write (MediaFile mdiaFile, uint nIndex, FileStream fstream)
		{
			ulong nSize;
			byte [] aBytes, aData;
			uint nBytesWritten;
			ulong nCount;
			ulong nBytesToWrite;
			
			lock (SyncRoot) {
				if (IsImplicit)
					return;
				
				base.Write (mdiaFile, nIndex, fstream);
				
				nSize = m_PropertyValues[nIndex].Size;
				aBytes = m_PropertyValues[nIndex].Bytes;
				
				// This branch test is < where Read uses <=, so a size of exactly int.MaxValue
				// takes the chunked path here.
				if (nSize < int.MaxValue)
				{
					mdiaFile.WriteBytes (aBytes, 0, (int) nSize, fstream);
				}
				else
				{
					// Large array write. We must break the array up into segments. Integer.MaxValue
					// chunks will be written.
					aData = new byte[int.MaxValue];
					nBytesWritten = 0;
					nCount = 0;
					nBytesToWrite = 0;
					
					// Continue while there are some remaining bytes
					do 
					{
						// Each pass copies at most int.MaxValue bytes from offset nCount. For
						// example, 3,000,000,000 bytes become 2,147,483,647 then 852,516,353.
						nBytesToWrite = (nSize - nCount);						
						
						// Copy bytes to our buffer
						Array.Copy (aBytes, (long) nCount, aData, 0, (int) Math.Min (nBytesToWrite, int.MaxValue));
						
						// Write maximum buffer of up to Integer.MaxValue bytes
						nBytesWritten = mdiaFile.WriteBytes (aData, 0, (int) Math.Min (nBytesToWrite, int.MaxValue), fstream);
							
						// Increment the number of bytes we've copied.
						nCount += nBytesWritten;
						
					} while (nCount < nSize)
					;
				}
			}
		}
	}
}
