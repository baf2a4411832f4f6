using System;
using System.IO;

namespace Galvoza.Core.Media.Mpeg2TS
{
	/// <summary>
	/// This class implements the Adaption field extenstion. The data bytes are
	/// not interpreted except the first which denotes the length of this extenstion.
	/// The remaining bytes are skipped.
	/// </summary>
	sealed public class AdaptFieldExt
	{
        int m_len;

        /// <summary>
        /// Reads the length byte, then skips m_len - 1 more bytes, so m_len bytes in all are
        /// consumed when m_len is 1 or more. Only one byte is consumed when it is 0. A length of 5
        /// reads the length plus four bytes.
        /// </summary>
        public AdaptFieldExt(Stream stream)
        {
            m_len = stream.ReadByte();
            // ReadByte returns -1 at end of stream, so a stream that ends before the length byte
            // fails here instead of storing a negative length.
            if (m_len < 0)
                throw new InvalidOperationException("Not enough bytes left in the stream");
            for (int i= 0; i<m_len-1; i++)
            {
                // Each skipped byte is checked, so a truncated extension throws rather than
                // leaving the stream part-way through the field.
                if (stream.ReadByte() < 0)
                    throw new InvalidOperationException("Not enough bytes in the stream");
            }
        }
	}
}
