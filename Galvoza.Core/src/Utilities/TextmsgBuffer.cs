using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace Galvoza.Core.Utilities
{
    /// <summary>
    /// Text message buffer over a memory stream: one constructor builds a writer for outgoing text,
    /// the others a reader for parsing received bytes. Methods are synchronized on the instance.
    /// </summary>
    public class TextMsgBuffer : IDisposable
    {
        private MemoryStream m_MemoryStream = null;	// Text stream.
        private BinaryWriter m_Writer = null;		// Text writer.
        private BinaryReader m_Reader = null;		// Text Reader.
        
        private bool m_fIsDisposed = false;			// TRUE if the class has already been disposed.
        private bool m_fOwner = true;
        private string m_strEndChars = null;		// End char for strings.

        public TextMsgBuffer()
        {
            m_MemoryStream = new MemoryStream();
            m_Writer = new BinaryWriter(m_MemoryStream);
        }

        /// <summary>
        /// The caller keeps ownership of this stream, so disposal leaves both it and the reader
        /// open.
        /// </summary>
        public TextMsgBuffer(MemoryStream memStream)
        {
            m_MemoryStream = memStream;
            m_Reader = new BinaryReader(m_MemoryStream);
            m_fOwner = false;
            // An empty end-character set means only CR and LF end a token until SetEndChars
            // changes it.
            m_strEndChars = "";
        }

        public TextMsgBuffer(byte[] aBytes)
        {
            // Read-only views: the writer stays null, so write methods throw on these instances.
            m_MemoryStream = new MemoryStream(aBytes, false);
            m_Reader = new BinaryReader(m_MemoryStream);
            m_strEndChars = "";
        }

        public TextMsgBuffer(byte[] aBytes, uint nSize)
        {
            m_MemoryStream = new MemoryStream(aBytes, 0, (int) nSize, false);
            m_Reader = new BinaryReader(m_MemoryStream);
            m_strEndChars = "";
        }

        public TextMsgBuffer(byte[] aBytes, uint nOffset, uint nSize)
        {
            m_MemoryStream = new MemoryStream(aBytes, (int) nOffset, (int) nSize, false);
            m_Reader = new BinaryReader(m_MemoryStream);
            m_strEndChars = "";
        }

        public MemoryStream TextStream {get {return m_MemoryStream;}}
        public BinaryReader TextReader {get {return m_Reader;}}
        public BinaryWriter TextWriter {get {return m_Writer;}}
        public long Position {get {return m_MemoryStream.Position;}}

        public byte[] Buffer
        {
            get
            {
                if (m_MemoryStream != null)
                    return m_MemoryStream.ToArray();
                else
            return null;
            }
        }

        /// <summary>
        /// Returns the previous set so a caller can restore it after a temporary change.
        /// </summary>
        public string SetEndChars (string strEndChars)
        {
            string strReturn = m_strEndChars;
            m_strEndChars = strEndChars;
            return strReturn;
        }

        //----------------------------------------------------------------------
        //	RetrieveData
        //	----------------------------------------------------------------------
        // Returns the information from available in the Memorystream
        [MethodImplAttribute (MethodImplOptions.Synchronized)]
        public char[] RetrieveData (ref int nRemaining)
        {
            byte[] aReturn = null;
            if (m_MemoryStream != null)
            {
                // Counts bytes from the current position, not characters; the result is decoded as
                // UTF-8 after copying.
                nRemaining = (int) (m_MemoryStream.Length - 
                                     m_MemoryStream.Position);
                aReturn = new byte[nRemaining];
                ArrayHelper.Copy (m_MemoryStream.ToArray(), m_MemoryStream.Position,
                                  aReturn, 0, nRemaining);
            }
            if (aReturn == null)
                return null;            
            return UTF8Encoding.UTF8.GetChars(aReturn);
        }

        // Resets the position of the memorystream to zero
        [MethodImplAttribute (MethodImplOptions.Synchronized)]
        public void ResetPosition()
        {
            if (m_MemoryStream != null)
                m_MemoryStream.Position = 0;
	    }

        // Adds an individual char to the memorystream
        [MethodImplAttribute (MethodImplOptions.Synchronized)]
        public bool WriteChar (char ch, TMBEOL Eol)
        {
            // With any end-of-line mode, bare CR is dropped and LF becomes CRLF only in CRLF mode,
            // so "a\r\nb" writes as "a\r\nb" (CRLF) or "a\nb" (LF).
            if (Eol != TMBEOL.NONE)
            {
                if (ch == '\n' && Eol == TMBEOL.CRLF) 
                {
                    if (!WriteChar ('\r', TMBEOL.NONE))
                        return false;
                }
                else if (ch == '\r')
                    return true;
            }
            m_Writer.Write (ch);
            return true;

        }

        // Adds an entering text string to the memorystream
        [MethodImplAttribute (MethodImplOptions.Synchronized)]
        public bool WriteString (string strText, TMBEOL Eol)
        {
            if (strText == null)
                return false;

            // Iterate through the text lines appending the data to the Memorystream
            for (int i = 0; i < strText.Length; i ++)
            {
                if (!WriteChar (strText[i], Eol))
                    return false;
            }

            // If the line ends before the string end the add a line terminator
            if (strText.IndexOf ('\n') < 0 && Eol > TMBEOL.NONE)
            {
                if (!WriteChar ('\n', Eol))
                    return false;
            }
            return true;
        }

        // Adds an entering text string to the memorystream
        [MethodImplAttribute (MethodImplOptions.Synchronized)]
        public bool WriteText (string strData,  TMBEOL Eol)
        {
            // Iterate through the text lines appending the data to the Memorystream
            for (int i = 0; i < strData.Length; i ++)
            {
                if (!WriteChar (strData[i], Eol))
                    return false;
            }

            // If the line ends before the string end the add a line terminator
            if (strData.IndexOf ('\n') < 0 && Eol > TMBEOL.NONE)
            {
                if (!WriteChar ('\n', Eol))
                    return false;
            }
            return true;
        }

        // Reads an individual char from the memorystream
        [MethodImplAttribute (MethodImplOptions.Synchronized)]
        public bool ReadChar (ref char Read, bool fCrlf)
        {
            do 
            {
                if (m_MemoryStream.Position >= m_MemoryStream.Length)
                    return false;
                Read = m_Reader.ReadChar();
            } 
            while (fCrlf && Read == '\r'); // StringMultiBuffer needs CRLF removing so fCrlf controls this
            return true;
        }

        // Read a string from the memorystream
        [MethodImplAttribute (MethodImplOptions.Synchronized)]
        public bool ReadText(ref string strBuffer, int nCount, ref int Read, bool fCrlf)
        {
            char c = '\0';
            string strRead = null;
            if (fCrlf)
            {
                // Read chars one at a time until nCount reached or end of data
                for (Read = 0; Read < nCount; Read ++)
                {
                    if (!ReadChar (ref c, fCrlf))
                        break;
                    strRead += c;
                }
                strBuffer = strRead;
                return (Read > 0);
            }

            // The count is in bytes remaining, but ReadChars reads characters, so multi-byte UTF-8
            // text can yield fewer characters than Read reports.
            Read = Math.Min (nCount, (int) m_MemoryStream.Length - (int) m_MemoryStream.Position);
            char[] aChars = m_Reader.ReadChars (Read);
            strBuffer = new string (aChars);
            return (Read > 0);
        }	

        // Advance the memory pointer to the next line in the stream
        [MethodImplAttribute (MethodImplOptions.Synchronized)]
        public bool AdvanceLine()
        {
            do
            {
            } 
            // Advances until m_MemoryStream length is reached or new line found
            while (m_MemoryStream.Position < m_MemoryStream.Length && m_Reader.ReadChar () != '\n');

            // False both when no LF was found and when the LF was the last byte, since nothing
            // follows it.
            return (m_MemoryStream.Position < m_MemoryStream.Length);
        }

        // Advance to the char specified
        [MethodImplAttribute (MethodImplOptions.Synchronized)]
        public bool AdvanceTo (char chFind, int nOffset)
        {
            return AdvanceTo (chFind.ToString(), nOffset);
        }

        // Advance to the string specified
        [MethodImplAttribute (MethodImplOptions.Synchronized)]
        public bool AdvanceTo (string strFind, int nOffset)
        {
            long position = m_MemoryStream.Position;
            do
            {
            } 
            // Advances until m_MemoryStream length is reached or the char specified is found
            while (m_MemoryStream.Position < m_MemoryStream.Length &&
                   !IsDelimiter (m_Reader.ReadChar(), strFind));

            // A match on the final character also lands here as end of data and is treated as not
            // found.
            if (m_MemoryStream.Position != m_MemoryStream.Length)
            {
                // Position ok
                try 
                {
                    // The offset is relative to just after the match; a negative value such as -1
                    // puts the position back on the matched character.
                    position = m_MemoryStream.Position + nOffset;
                } 
                catch (ArgumentOutOfRangeException) 
                {
                    return false;
                }
                m_MemoryStream.Position = position;
                return true;
            }
            // EOF
            m_MemoryStream.Position = position;
            return false;
        }

        // Returns TRUE is the char was '\r' or '\n'
        public bool IsEndOfLine (char ch) {	return (ch == '\r' || ch == '\n'); }

        // Returns TRUE if the char was one of the EndCharacters specified
        public bool IsEndChar (char ch) 
        {
            return (m_strEndChars.IndexOf (ch) >= 0 || IsEndOfLine (ch));
        }

        // Skips spaces up to the next end char
        [MethodImplAttribute (MethodImplOptions.Synchronized)]
        public void SkipWhitespace()
        {
            // Stops at spaces only; tabs and other whitespace are not skipped.
            while (m_MemoryStream.Position < m_MemoryStream.Length && 
                   !IsEndChar ((char) m_Reader.PeekChar()) &&
                 	m_Reader.PeekChar() == ' ')
                    m_MemoryStream.Position ++;
        }

        // Reads a token from the memorystream
        [MethodImplAttribute (MethodImplOptions.Synchronized)]
        public void ReadToken (string Delimiters, ref string strBuffer, TMBFLAGS Flags)
        {
            if ((Flags & TMBFLAGS.IGNOREWS ) != 0)
                SkipWhitespace();

            char[] aChars = null;
            uint nTokenSize = 0;
            long nStartPos = m_MemoryStream.Position;

            if (m_MemoryStream.Position < m_MemoryStream.Length)
                nTokenSize = FindTokenSize (Delimiters, Flags);

            // An empty token (end char at the current position) leaves strBuffer unchanged but
            // still moves past the delimiters.
            if (nTokenSize == 0)
            {
                AdvancePastToken (Delimiters, (int) nTokenSize, Flags);
                return;
            }
            aChars = m_Reader.ReadChars ((int) nTokenSize);
            strBuffer = new string (aChars);

            // Reset the start of the stream ready for next read
            m_MemoryStream.Position = nStartPos;
            if ((Flags & TMBFLAGS.PEEKONLY) == 0)
            {
                AdvancePastToken (Delimiters, (int ) nTokenSize, Flags);
            }
        }

        // Advances the memory pointer to beyond the delimiter specified
        [MethodImplAttribute (MethodImplOptions.Synchronized)]
        public void AdvancePastToken (string strDelims, int nTokenSize, TMBFLAGS Flags)
        {
            // Advance past the token.
            m_MemoryStream.Position += nTokenSize;

            do
            {
                // Reaching an end char or end of data stops the scan; trailing delimiters are
                // consumed there but the end char itself is left in place.
                if (m_MemoryStream.Position >= m_MemoryStream.Length || 
                    IsEndChar ((char) m_Reader.PeekChar()))
                {
                    // Skip any remaining delimiters and stop
                    while (m_MemoryStream.Position < m_MemoryStream.Length && 
                           IsDelimiter ((char) m_Reader.PeekChar(), strDelims))
                        m_MemoryStream.Position ++;
                    return;
                }

                m_MemoryStream.Position ++;

                if ((Flags & TMBFLAGS.IGNOREWS) != 0)
                    SkipWhitespace();

            } 
            // With IGNOREEMPTY, runs of delimiters such as ",,," collapse into one separator, so
            // empty tokens are never returned.
            while ((Flags & TMBFLAGS.IGNOREEMPTY) != 0 && 
                    IsDelimiter ((char) m_Reader.PeekChar(), strDelims));
        }

        // Returns TRUE if the char specified is in the delimiter list
        public bool IsDelimiter (char ch, string strDelimiters)
        {
            // CR is folded to LF, so a delimiter list containing LF also matches CR.
            char c = (ch == '\r' ? '\n' : ch);
            return (strDelimiters.IndexOf (c, 0) >= 0 );
        }

        // Returns the size of the token at the current memorystream memory position
        [MethodImplAttribute (MethodImplOptions.Synchronized)]
        public uint FindTokenSize (string Delimiters, TMBFLAGS Flags)
        {
            uint nReturn = 0;		// Return value.
            uint nStart = (uint) m_MemoryStream.Position;	// Position on calling.

            // Callers must check for end of data first; this throws rather than returning zero.
            if(m_MemoryStream.Position >= m_MemoryStream.Length) // At end of stream.
                throw new ArgumentException("At the end of the buffer", "FindTokenSize");

                // Check the first char in the next position not EOL or delimiter.
            if (IsEndChar ((char) m_Reader.PeekChar())) 
            {
                // Failure.
                return 0;
            }

            // Search for the next delimiter.
            while (m_MemoryStream.Position != m_MemoryStream.Length  && 
                !IsDelimiter ((char) m_Reader.PeekChar(), Delimiters) && 
                !IsEndChar ((char) m_Reader.PeekChar()))
            {
                if (((char) m_Reader.PeekChar()).ToString() == "")
                    throw new ArgumentException("Illegal character found", "FindTokenSize");

                m_MemoryStream.Position ++;
            }

                // Calculate the size of the token begining from nStart, any trailing whitespace
                // is optionally calculated as part of the token.
            if ((Flags & TMBFLAGS.IGNOREWS) != 0) 
            {
                // With IGNOREWS, trailing whitespace is trimmed: "ab  ," gives size 2, not 4.
                do
                {
                    m_MemoryStream.Position --;
                } 
                while (char.IsWhiteSpace ((char) m_Reader.PeekChar()));
                m_MemoryStream.Position ++;
            }

            // Return the size
            nReturn = (uint)(m_MemoryStream.Position - nStart);

            // The position is always restored; only the size is reported.
            m_MemoryStream.Position = nStart;
            return nReturn;
        }

        // Garbage method
        ~TextMsgBuffer()
        {
            InternalDispose (false);
        }

        public void Dispose()	
        {
            GC.SuppressFinalize (this);
            InternalDispose (true);
        }

        [MethodImplAttribute (MethodImplOptions.Synchronized)]
        private void InternalDispose (bool fDisposing)
        {
            if (!m_fIsDisposed)
            {
                if (fDisposing)
                {
                    if (m_Writer != null)
                    {
                        m_Writer.Close();
                        m_Writer = null;
                    }

                    // Reader and stream are closed only when this instance created the stream.
                    if (m_Reader != null && m_fOwner)
                    {
                        m_Reader.Close();
                        m_Reader = null;
                    }

                    if (m_MemoryStream != null && m_fOwner)
                    {
                        m_MemoryStream.Close();
                        m_MemoryStream = null;
                    }
                }
                m_fIsDisposed = true;
            }
        }
    }
}
