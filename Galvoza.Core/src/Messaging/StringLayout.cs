/*
 * Holds the options that RawBinaryReader and RawBinaryWriter consult for a string: the character
 * encoding, how the length is prefixed, whether a zero terminator follows, a fixed width, and
 * whether lengths count bytes or characters. Reader and writer must be given matching settings.
 */
namespace Galvoza.Core.Messaging
{
	/// <summary>
	/// Summary description for StringLayout.
	/// </summary>
	public class StringLayout
	{

        //encoding
		private LengthEncodingFormat m_nLengthEncoding;
        //string encoding type
		private StringEncoding m_nEncoding;
		private bool m_fNullTerminate;
		/// <summary>
		/// Used only with NoEncoding: the writer pads or cuts the body to this many bytes, and the
		/// reader reads this many units. A value of 0 means no fixed width.
		/// </summary>
		private uint m_nFixedLength;
        /// <summary>
        /// Neither constructor sets this, so it starts false and lengths count characters until
        /// IsByteLength is set to true. Passing no layout at all makes both reader and writer count
        /// bytes instead.
        /// </summary>
        private bool m_fByteLength;

		/// <summary>
		/// Leaves FixedLength at 0.
		/// </summary>
		public StringLayout(StringEncoding nEncoding, LengthEncodingFormat LengthEncoding, bool fNullTerminate)
		{
			m_nEncoding = nEncoding;
			m_fNullTerminate = fNullTerminate;
			m_nLengthEncoding = LengthEncoding;
		}

		public StringLayout(StringEncoding nEncoding, LengthEncodingFormat LengthEncoding, bool fNullTerminate, uint nFixedLength)
		{
			m_nEncoding = nEncoding;
			m_fNullTerminate = fNullTerminate;
			m_nLengthEncoding = LengthEncoding;
			m_nFixedLength = nFixedLength;
		}

        public bool IsByteLength
        {
            get{
                return m_fByteLength;
            }
            set{
                m_fByteLength = value;
            }
        }

        public uint FixedLength
		{
			get{
                return m_nFixedLength;
               }
			set{
                m_nFixedLength = value;
               }
		}

		/// <summary>
		/// There is no setter, so the encoding is fixed when the layout is constructed.
		/// </summary>
		public StringEncoding StringEncoding
		{
			get{
                return m_nEncoding;               
               }
		}

		public bool NullTerminate
		{
			get{
                return m_fNullTerminate;
               }
			set{
                m_fNullTerminate = value;
               }
		}

		public LengthEncodingFormat LengthEncoding
		{
			get{
                return m_nLengthEncoding;
               }
			set{
                m_nLengthEncoding = value;
               }
		}
	}
}
