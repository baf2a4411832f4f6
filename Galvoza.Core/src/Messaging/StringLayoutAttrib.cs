/*
 * Attribute describing how a string member is laid out: its character encoding, length-encoding
 * format and null termination. It can also hold either a fixed length or the name of a member
 * holding the length. The three constructors differ only in that last option, and each leaves the
 * unused one as 0 or null, so at most one of FixedLength and LengthName is set.
 */
using System;

namespace Galvoza.Core.Messaging
{
    public class StringLayoutAttrib : Attribute
    {
        private StringEncoding  m_encoding;
        private LengthEncodingFormat       m_lengthEncoding;
        private bool            m_nullTerminate;
        private uint            m_fixedLength;
        private string          m_lengthName;

        public StringEncoding Encoding { get { return m_encoding; }}
        public LengthEncodingFormat LengthEncoding { get { return m_lengthEncoding; }}
        public bool NullTerminate { get { return m_nullTerminate; }}
        public uint FixedLength { get { return m_fixedLength; }}
        public string LengthName { get { return m_lengthName; }}

        public StringLayoutAttrib (StringEncoding encoding,
            LengthEncodingFormat lenEncoding, bool nullTermination)
        {
            m_encoding = encoding;
            m_lengthEncoding = lenEncoding;
            m_nullTerminate = nullTermination;
            m_fixedLength = 0;
            m_lengthName = null;
        }
        /// <summary>
        /// A length of 0 passed here gives the same FixedLength as the other two constructors leave
        /// by default.
        /// </summary>
        public StringLayoutAttrib (StringEncoding encoding,
            LengthEncodingFormat lenEncoding, bool nullTermination, uint length)
        {
            m_encoding = encoding;
            m_lengthEncoding = lenEncoding;
            m_nullTerminate = nullTermination;
            m_fixedLength = length;
            m_lengthName = null;
        }
        /// <summary>
        /// LengthName names another member; FixedLength stays 0.
        /// </summary>
        public StringLayoutAttrib (StringEncoding encoding,
            LengthEncodingFormat lenEncoding, bool nullTermination, string name)
        {
            m_encoding = encoding;
            m_lengthEncoding = lenEncoding;
            m_nullTerminate = nullTermination;
            m_fixedLength = 0;
            m_lengthName = name;
        }
    }
}
