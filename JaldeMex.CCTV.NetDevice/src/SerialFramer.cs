/*
 * Splits a received byte stream into frames using single-byte tokens registered after
 * construction. Start and stop bytes bound a frame, a fixed-field byte makes the next N bytes part
 * of the frame (taken verbatim, tokens included, if the field is binary), and a message byte can
 * form a one-byte frame of its own. ProcessRxBuffer feeds bytes one at a time to a state machine
 * whose working frame sits in a fixed-size buffer and persists across calls. Complete frames go to
 * FrameReceived; stray bytes, broken frames and overflows go to ErroredMessageReceived, or are
 * logged and dropped when nobody subscribes. Each byte is classified against the token table as it
 * arrives.
 */
using System;
using System.Collections.Generic;

namespace JaldeMex.CCTV.NetDevice
{
	internal class SerialFramer
	{
        #region Public delegate

        public delegate void FrameReceivedDelegate(byte[] frame);
        public delegate void ErroredFramedReceivedDelegate(byte[] frame);
        #endregion

        #region SerialFramerException

        public class FrameException : Exception
        {
            public FrameException() { }

            public FrameException(string message)
                : base(message)
            { }

            public FrameException(string message, Exception inner)
                : base(message, inner)
            { }

            protected FrameException(
              System.Runtime.Serialization.SerializationInfo info,
              System.Runtime.Serialization.StreamingContext context)
                : base(info, context) { }
        }
        #endregion
		/// <summary>
		/// NO_FRAME waits for a start byte and COMPILING_FRAME gathers content until a stop byte.
		/// The two field states count down m_remainingFixedBytesExpected, and the binary one
		/// ignores token values.
		/// </summary>
		private enum FrameState
		{
			NO_FRAME,
			COMPILING_FRAME,
			COMPILING_FRAME_FIXED_FIELD,
			COMPILING_FRAME_BINARY_FIELD
		}
	

		/// <summary>
		/// Its capacity is MaxFrameSize, fixed at construction, and m_byteCount bytes of it are in
		/// use. A frame never grows past it: the byte that would overflow raises FrameException
		/// instead of being stored.
		/// </summary>
		private byte[] m_workingFrame;
		
		private FrameState	m_frameState;
		private int			m_byteCount;
		/// <summary>
		/// Bytes still owed to the current fixed field; zero outside a field.
		/// </summary>
		private int			m_remainingFixedBytesExpected;

		private FrameReceivedDelegate m_frameReceived;
		private ErroredFramedReceivedDelegate m_erroredFrameReceived;

		/// <summary>
		/// Only bytes absent from the token table classify as CONTENT.
		/// </summary>
		private	enum FrameToken
		{
			START,
			STOP,
			CONTENT,
			FIXED_FIELD,
			MESSAGE,
		}
    
		/// <summary>
		/// length applies only to FIXED_FIELD; binary means a verbatim field for FIXED_FIELD and
		/// interlaced for MESSAGE.
		/// </summary>
		private struct TTokenDesc
		{
			public char			token;
			public FrameToken	type;
			public int			length;
			public bool			binary;
		}
		
		/// <summary>
		/// In NO_FRAME it switches to COMPILING_FRAME and calls itself once, so the byte is stored
		/// as the frame's first. In the field states each stored byte lowers the remaining count,
		/// and the state returns to COMPILING_FRAME when the count reaches zero. Example with
		/// MaxFrameSize 4: start, a, b and c fill the buffer, and a fifth byte throws
		/// FrameException without being stored.
		/// </summary>
		private void AddToFrame( byte data )
		{
			switch(m_frameState)
			{
			case FrameState.NO_FRAME:
					m_frameState = FrameState.COMPILING_FRAME;
					AddToFrame(data);
					break;
			case FrameState.COMPILING_FRAME:
				if(m_byteCount < m_workingFrame.Length)
				{
					m_workingFrame[m_byteCount] = data;
					m_byteCount++;
				}
				else
				{
                    LOG.ERROR(false,"Frame full");
					throw new FrameException("Frame full");
				}
				break;
			case FrameState.COMPILING_FRAME_FIXED_FIELD:
			case FrameState.COMPILING_FRAME_BINARY_FIELD:
				if(m_byteCount < m_workingFrame.Length)
				{
					if(m_remainingFixedBytesExpected > 0)
					{
						m_workingFrame[m_byteCount] = data;
						m_byteCount++;
						m_remainingFixedBytesExpected--;
					
						if( m_remainingFixedBytesExpected == 0)
							m_frameState = FrameState.COMPILING_FRAME;
					}
				}
				else
				{
                    LOG.ERROR(false, "Frame full");
					throw new FrameException("Frame full");
				}
		        break;
			default:
                return;
			}
		}
        /// <summary>
        /// Pulls the region of the buffer capturing the current frame into a new array and returns the result
        /// </summary>
        /// <returns>Array of bytes</returns>
		private byte[] GetFrame()
		{
            // The copy is taken before ClearFrame zeroes the working buffer, so later bytes cannot
            // change the returned array. The reset leaves the framer in NO_FRAME for the next
            // byte.
            byte[] frame = new byte[m_byteCount];
            for (int i = 0; i < m_byteCount; ++i)
            {
                frame[i] = m_workingFrame[i];
            }
            ClearFrame();
            return frame;
		}
        
		private void ClearFrame()
		{
			m_frameState = FrameState.NO_FRAME;
			m_byteCount = 0;
			m_remainingFixedBytesExpected = 0;
			for(int i = 0; i<m_workingFrame.Length ; i++)
				m_workingFrame[i] = 0;

		}
		
		private void DiscardFrame()
		{
            // Only the bytes in use are logged, as dash-separated hex from BitConverter.ToString.
            LOG.WARN(false, "Discarding Frame: {0}", BitConverter.ToString(m_workingFrame, 0, m_byteCount));
			ClearFrame();
		}
		
		/// <summary>
		/// The token byte is stored while still in COMPILING_FRAME and only then is the state
		/// switched, so the token does not count against the field length. Example: a token with
		/// length 3 stores itself and then expects exactly three more bytes.
		/// </summary>
		private void AddToFrameFixedField(byte data, int fixedFieldLength, bool binaryField)
		{
			AddToFrame(data);
			if(binaryField)
				m_frameState = FrameState.COMPILING_FRAME_BINARY_FIELD;
			else
				m_frameState = FrameState.COMPILING_FRAME_FIXED_FIELD;
			m_remainingFixedBytesExpected = fixedFieldLength;
		}

		private FrameToken ProcessByte(byte data)
		{ 
			// Each byte is looked up as the char with the same code, 0 to 255; unknown bytes are
			// plain content.
			if(m_tokenDictionary.ContainsKey((char)data))
				return m_tokenDictionary[(char)data].type;
			return FrameToken.CONTENT;
		}
		
		private bool IsFixedFieldBinary(byte data)
		{
			if(m_tokenDictionary.ContainsKey((char)data))
			{
				TTokenDesc tDesc = m_tokenDictionary[(char)data];
				return tDesc.type == FrameToken.FIXED_FIELD && tDesc.binary == true;
			}
			return false;
		}
		/// <summary>
		/// The interlaced flag of a message token is kept in its binary member.
		/// </summary>
		private bool IsMessageTokenInterlaced(byte data)
		{
			if(m_tokenDictionary.ContainsKey((char)data))
			{
				TTokenDesc tDesc = m_tokenDictionary[(char)data];
				return tDesc.type == FrameToken.MESSAGE && tDesc.binary == true;
			}
			return false;
		}
		
		/// <summary>
		/// Yields 0 for unknown bytes and for tokens of any other kind.
		/// </summary>
		private int FixedFieldLength(byte data)
		{
			if(m_tokenDictionary.ContainsKey((char)data))
			{
				TTokenDesc tDesc = m_tokenDictionary[(char)data];
				if(tDesc.type == FrameToken.FIXED_FIELD)
					return tDesc.length;
				else
					return 0;
			}
			return 0;
		}
		
		/// <summary>
		/// An interlaced message is raised as its own one-byte frame while the frame being gathered
		/// stays untouched and keeps growing. A non-interlaced one returns false so the caller
		/// treats it as breaking the frame.
		/// </summary>
		private bool ActionMessageToken(byte data)
		{
			// Return true if action taken, false otherwise
			// Actioning entails sending a frame
			if(IsMessageTokenInterlaced(data))
			{
				byte[] msg = new Byte[]{data};
				m_frameReceived(msg);
			}
			else
				return false;  
			return true;
		}
		
		/// <summary>
		/// Keyed by token character; Dictionary.Add throws ArgumentException if the same character
		/// is registered twice, whatever its kind.
		/// </summary>
		private Dictionary<char, TTokenDesc> m_tokenDictionary;
		
		private void AddToken(char token, FrameToken type)
		{
			AddToken(token, type, 0, false);
		}
		private void AddToken(char token, FrameToken type, int fieldLength, bool binary)
		{
			TTokenDesc tDesc = new TTokenDesc();		    
			tDesc.token = token;
			tDesc.type = type;
			tDesc.length = fieldLength;
			tDesc.binary = binary;
			m_tokenDictionary.Add(token, tDesc);
		}

		/// <summary>
		/// A FrameException (frame full) or any other exception has the current frame reported as
		/// errored and cleared, so one bad byte does not stop later framing.
		/// </summary>
		private void ProcessReceivedByte(byte data)
		{
            try
            {
                switch (m_frameState)
                {
                    // Outside a frame, a start byte opens one and a message byte is delivered at
                    // once as a one-byte frame whatever its interlaced flag. Any other byte is
                    // reported alone as a one-byte errored frame.
                    case FrameState.NO_FRAME:
                        switch (ProcessByte(data))
                        {

                            case FrameToken.START:
                                AddToFrame(data);
                                break;
                            case FrameToken.MESSAGE:
                                AddToFrame(data);
                                if (m_frameReceived != null)
                                {
                                    m_frameReceived(GetFrame());
                                }
                                else
                                {
                                    DiscardFrame();
                                }
                                break;
                            default:
                                AddToFrame(data);
                                if (m_erroredFrameReceived != null)
                                {
                                    m_erroredFrameReceived(GetFrame());
                                }
                                else
                                {
                                    DiscardFrame();
                                }
                                break;
                        }
                        break;
                    case FrameState.COMPILING_FRAME:
                        switch (ProcessByte(data))
                        {
                            // The stop byte is stored before delivery, so delivered frames hold
                            // both their start and stop bytes.
                            case FrameToken.STOP:
                                AddToFrame(data);
                                if (m_frameReceived != null)
                                {
                                    m_frameReceived(GetFrame());
                                }
                                else
                                {
                                    DiscardFrame();
                                }
                                break;
                            case FrameToken.FIXED_FIELD:
                                AddToFrameFixedField(data, FixedFieldLength(data), IsFixedFieldBinary(data));
                                break;
                            case FrameToken.CONTENT:
                                AddToFrame(data);
                                break;
                            // A non-interlaced message token inside a frame ends it as errored,
                            // with the token included.
                            case FrameToken.MESSAGE:
                                if (!ActionMessageToken(data))
                                {
                                    AddToFrame(data);
                                    if (m_erroredFrameReceived != null)
                                    {
                                        m_erroredFrameReceived(GetFrame());
                                    }
                                    else
                                    {
                                        DiscardFrame();
                                    }
                                }
                                break;
                            // When a new start arrives before a stop, the unfinished frame is
                            // reported without the new byte, and that byte then opens the next
                            // frame.
                            case FrameToken.START:
                                if (m_erroredFrameReceived != null)
                                {
                                    m_erroredFrameReceived(GetFrame());
                                }
                                else
                                {
                                    DiscardFrame();
                                }
                                AddToFrame(data);
                                break;
                            default:
                                AddToFrame(data);
                                if (m_erroredFrameReceived != null)
                                {
                                    m_erroredFrameReceived(GetFrame());
                                }
                                else
                                {
                                    DiscardFrame();
                                }
                                break;
                        }
                        break;
                    // Inside a non-binary field, content, message and start bytes behave as in
                    // COMPILING_FRAME. A stop or another fixed-field byte falls to the default and
                    // ends the frame as errored.
                    case FrameState.COMPILING_FRAME_FIXED_FIELD:
                        switch (ProcessByte(data))
                        {
                            case FrameToken.CONTENT:
                                AddToFrame(data);
                                break;
                            case FrameToken.MESSAGE:
                                if (!ActionMessageToken(data))
                                {
                                    AddToFrame(data);
                                    if (m_erroredFrameReceived != null)
                                    {
                                        m_erroredFrameReceived(GetFrame());
                                    }
                                    else
                                    {
                                        DiscardFrame();
                                    }
                                }
                                break;
                            case FrameToken.START:
                                if (m_erroredFrameReceived != null)
                                {
                                    m_erroredFrameReceived(GetFrame());
                                }
                                else
                                {
                                    DiscardFrame();
                                }
                                AddToFrame(data);
                                break;
                            default:
                                AddToFrame(data);
                                if (m_erroredFrameReceived != null)
                                {
                                    m_erroredFrameReceived(GetFrame());
                                }
                                else
                                {
                                    DiscardFrame();
                                }
                                break;
                        }
                        break;
                    // Every byte counts toward a binary field, so token values inside it are
                    // treated as data.
                    case FrameState.COMPILING_FRAME_BINARY_FIELD:
                        AddToFrame(data);
                        break;
                }
            }
            catch (FrameException)
            {
                // The byte that overflowed was never stored, so the errored frame holds the
                // MaxFrameSize bytes gathered before it, and that byte is lost.
                if (m_erroredFrameReceived != null)
                {
                    m_erroredFrameReceived(GetFrame());
                }
                else
                {
                    DiscardFrame();
                }
            }
            catch (Exception e)
            {
                LOG.ERROR(true, "Unexpected exception while processing frame: {0}", e.ToString());
                if (m_erroredFrameReceived != null)
                {
                    m_erroredFrameReceived(GetFrame());
                }
                else
                {
                    DiscardFrame();
                }
            }
        }
		
		/// <summary>
		/// MaxFrameSize sets the working buffer once. With no tokens registered yet, every byte is
		/// CONTENT and, outside a frame, is reported as a one-byte errored frame.
		/// </summary>
		public SerialFramer (int MaxFrameSize)
		{
			m_workingFrame = new byte[MaxFrameSize];
			m_tokenDictionary = new Dictionary<char, TTokenDesc>();
			ClearFrame();
		}
		
		public void AddStartToken(char token)
		{
			AddToken(token, FrameToken.START);
		}
		public void AddStopToken(char token)
		{
			AddToken(token, FrameToken.STOP);
		}
		/// <summary>
		/// When interlaced is true, this token is raised mid-frame without disturbing the frame
		/// being gathered.
		/// </summary>
		public void AddMessageToken(char token, bool interlaced)
		{
			AddToken(token, FrameToken.MESSAGE, 0, interlaced);
		}
		/// <summary>
		/// When binary is true, the length bytes after the token are verbatim data; when false,
		/// start and message bytes still act as tokens within the field.
		/// </summary>
		public void AddFixedField(char token, int length, bool binary)
		{
			AddToken(token, FrameToken.FIXED_FIELD, length, binary);
		}

		/// <summary>
		/// The custom accessors store handlers in the private delegate that the state machine
		/// invokes. Handlers run synchronously on the thread that calls ProcessRxBuffer.
		/// </summary>
		public event FrameReceivedDelegate FrameReceived
		{
			add { m_frameReceived += value; }
			remove { m_frameReceived -= value; }
		}

		public event ErroredFramedReceivedDelegate ErroredMessageReceived
		{
			add { m_erroredFrameReceived += value; }
			remove { m_erroredFrameReceived -= value; }
		}
		
		/// <summary>
		/// Reads only the first count bytes. The framer's state carries over between calls, so a
		/// frame begun in one call is completed by later ones.
		/// </summary>
		public void ProcessRxBuffer(byte[] buffer, int count)
        {
            for (int i = 0; i < count; i++)
            {
                ProcessReceivedByte(buffer[i]);
            }
        }
    }
}
