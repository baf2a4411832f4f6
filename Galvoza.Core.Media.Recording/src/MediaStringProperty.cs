using System;
using System.IO;

namespace Galvoza.Core.Media.Recording
{
	public class MediaStringProperty : MediaAtomProperty
	{
		/// <summary>
		/// Slots past m_nElementCount are null.
		/// </summary>
		private string [] m_PropertyValues;
		private StringLayout m_StringFormat;

		public MediaStringProperty (string Name, MediaAtom Container) : base(Name, Container)
		{
			// Start with 1 element. Property value changes will heap more memory as needed.
			m_PropertyValues = new string[1];
			
			// Default to a string 1byte for legnth and 1 byte per character without a null terminator.
			m_StringFormat = new StringLayout (StringEncoding.UTF8, LengthEncodingFormat.OneByteEncoded, false);
		}
		
		/// <summary>
		/// If specified this fial property will be represented as a fixed length string. The amount of character
		/// data will be less, than or equal to the specified value. Zero indicates no fixed length.
		/// </summary>
		public uint FixedLength {
			get {
				return m_StringFormat.FixedLength;
			}
			// Changes the shared layout, so it affects every later read and write of every
			// element.
			set {
				m_StringFormat.FixedLength = value;
			}
		}

		/// <summary>
		/// If true, then the specified string will have a null string terminator.
		/// </summary>
		public bool IsNullTerminate {
			get {
				return m_StringFormat.NullTerminate;
			}
			set {
				m_StringFormat.NullTerminate = value;
			}
		}

		/// <summary>
		/// Specifies the string character encoding.
		/// NOTE: The character encoding format can not be changed for an existing atom property.
		/// </summary>
		public StringEncoding StringEncodingFormat {
			get {
				return m_StringFormat.StringEncoding;
			}
		}

		/// <summary>
		/// The length specifier determines how many byte elements will be used to store the length of the string.
		/// </summary>
		public LengthEncodingFormat LengthEncoding {
			get {
				return m_StringFormat.LengthEncoding;		
			}
			set {
					m_StringFormat.LengthEncoding = value;
			}
		}

		/// <summary>
		/// How many elements (values) are in the array, starts at zero.
		/// </summary>
		public override uint Count {
			get {
				return m_nElementCount;
			}
			// Growing leaves the count unchanged. Zero sets every slot to null and keeps the
			// capacity.
			set {
				lock (SyncRoot) {
					if ((uint) (m_PropertyValues.Length) < value)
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
			string [] pNewArray = new string[newSize];
			lock (SyncRoot) {
				Array.Copy (m_PropertyValues, 0, pNewArray, 0, Math.Min (m_nElementCount, newSize));
				m_PropertyValues = pNewArray;
			}
		}

		public override void Erase (uint nIndex, uint nCount)
		{
			lock (SyncRoot) {
				RemoveAt (m_PropertyValues, (int) nIndex, (int) nCount);
				// nCount is cast to ushort before subtracting, so only its low 16 bits are
				// removed. For example, an nCount of 65537 takes 1 off the count.
				m_nElementCount -= (ushort) nCount;
			}
		}

		/// <summary>
		/// Add a single value to the value array.
		/// </summary>
		public void AddValue (string nVal)
		{
			lock (SyncRoot) {
				// Grows one step early, matching the other property types.
				if (m_nElementCount + 1U >= m_PropertyValues.Length)
				{
					// Heap more memory
					Resize(m_PropertyValues.Length + DEFAULT_GROW_SIZE);
				}
				m_PropertyValues[m_nElementCount] = nVal;
				m_nElementCount++;
			}
		}
		
		public string GetValue ()
		{
			return GetValue (0);
		}
		
		
		public string GetValue (uint nIndex)
		{
			string nRet;
			lock (SyncRoot) {
				nRet = m_PropertyValues[nIndex];
			}
			return nRet;
		}
		
		public void SetValue (string nVal)
		{
			SetValue (nVal, 0);
		}

		public void SetValue (string nVal, int nIndex)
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
		
		private string this[int nIndex] {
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
			// Stores one string per call at nIndex and increments the count. Capacity is not
			// checked here.
			lock (SyncRoot) {
				if (IsImplicit)
					return;
				m_PropertyValues[nIndex] = mdiaFile.ReadString (m_StringFormat, fstream);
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
				// The string is encoded with the current layout: encoding, length prefix, fixed
				// length and terminator.
				mdiaFile.WriteString (m_PropertyValues[nIndex], m_StringFormat, fstream);
			}
		}
	}
}
