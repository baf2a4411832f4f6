/*
 * Holds settings for laying out a string: its character encoding, how its length is encoded,
 * whether it is null-terminated, and an optional fixed length. Only the encoding is fixed after
 * construction; the other settings have setters.
 */
namespace Galvoza.Core.Media.Recording
{
	public class StringLayout
	{
		private LengthEncodingFormat m_nLengthEncoding;
		private StringEncoding m_nEncoding;
		private bool m_fNullTerminate;
		private uint m_nFixedLength;

		/// <summary>
		/// Leaves FixedLength at zero; the second constructor sets it explicitly.
		/// </summary>
		public StringLayout(StringEncoding nEncoding, LengthEncodingFormat LengthEncoding, bool fNullTerminate)
		{
			m_nEncoding  = nEncoding;
			m_fNullTerminate = fNullTerminate;
			m_nLengthEncoding = LengthEncoding;
		}

		public StringLayout(StringEncoding nEncoding, LengthEncodingFormat LengthEncoding, bool fNullTerminate, uint nFixedLength)
		{
			m_nEncoding  = nEncoding;
			m_fNullTerminate = fNullTerminate;
			m_nLengthEncoding = LengthEncoding;
			m_nFixedLength = nFixedLength;
		}

		public uint FixedLength{get{return m_nFixedLength;} set{m_nFixedLength=value;}}
		public StringEncoding StringEncoding{get{return m_nEncoding;}}
		public bool NullTerminate{get{return m_fNullTerminate;}set{m_fNullTerminate =value;}}
		public LengthEncodingFormat LengthEncoding{get{return m_nLengthEncoding;} set{m_nLengthEncoding = value;}}
	}
}
