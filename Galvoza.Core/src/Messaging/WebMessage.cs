/*
 * Represents one RTSP or HTTP message that is either built and serialised for sending or parsed
 * from received bytes. Parsing goes through ReadHeader, which reads an optional boundary part,
 * then the start line through ReadInitialLine (which calls ReadUrl and ReadVersion), then header
 * lines until ReadHeaderLine returns false. Serialise runs the reverse path through the Write
 * methods. Method names, field names and status reasons are turned into numbers and back by one
 * static StringMapper, with map 0 for methods, 1 for fields and 2 for statuses. The static helpers
 * at the end build Basic and Digest Authorization values.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Security.Cryptography;
using Galvoza.Core.Logging;
using Galvoza.Core.Utilities;

namespace Galvoza.Core.Messaging
{
	/// <summary>
	/// An instance is a request or a response, as m_fResponse says; the constructors or
	/// ReadInitialLine set that flag and Serialise reads it to pick the start line.
	/// </summary>
	public class WebMessage : IDisposable, IMessage
	{
		/// <summary>
		/// Protocol version of RTSP messages (RTSP/1.0: major in the high 16 bits).
		/// </summary>
		public const uint RTSP_CHANNEL_ID = 0x00010000;

		/// <summary>
		/// Request options of the HTTP sources (Galvoza.Sytator). They go in the protocol version argument of
		/// the constructor, so KeepAlive | Post is written as HTTP/1.1.
		/// </summary>
		public enum Flags : uint
		{
			/// <summary>
			/// Post is zero, so KeepAlive | Post is still 0x00010001.
			/// </summary>
			Post		= 0x00000000,
			KeepAlive	= 0x00010001
		}

		/// <summary>
		/// Header field ids used by the RTSP server, as <see cref="FieldType"/> values.
		/// </summary>
		public sealed class WebHeaderType
		{
			/// <summary>
			/// Each constant is the numeric FieldType id, so it can go straight to the uint indexer
			/// or to AddHeaderField.
			/// </summary>
			public const uint WHT_ACCEPT		= (uint)FieldType.FT_ACCEPT;
			public const uint WHT_PUBLIC		= (uint)FieldType.FT_PUBLIC;
			public const uint WHT_CACHE_CONTROL	= (uint)FieldType.FT_CACHE_CONTROL;
			public const uint WHT_CONTENT_TYPE	= (uint)FieldType.FT_CONTENT_TYPE;
			public const uint WHT_DATE			= (uint)FieldType.FT_DATE;
			public const uint WHT_RANGE			= (uint)FieldType.FT_RANGE;
			public const uint WHT_RTPINFO		= (uint)FieldType.FT_RTP_INFO;
			public const uint WHT_SESSION		= (uint)FieldType.FT_SESSION;
			public const uint WHT_SPEED			= (uint)FieldType.FT_SPEED;
			public const uint WHT_TRANSPORT		= (uint)FieldType.FT_TRANSPORT;
			public const uint WHT_USERAGENT		= (uint)FieldType.FT_USER_AGENT;
			public const uint WHT_XHEADER		= (uint)FieldType.FT_XCONTROLOPTS;

			/// <summary>
			/// The private constructor keeps this a holder of constants with no instances.
			/// </summary>
			private WebHeaderType()
			{
			}
		}

		/// <summary>
		/// Method ids of the Method map, as <see cref="MethodType"/> values.
		/// </summary>
		public sealed class WebMsgMethodNames
		{
			/// <summary>
			/// These are ushort because map 0 lookups take the method id as ushort, as MethodName
			/// does.
			/// </summary>
			public const ushort WM_OPTIONS			= (ushort)MethodType.MT_OPTIONS;
			public const ushort WM_DESCRIBE			= (ushort)MethodType.MT_DESCRIBE;
			public const ushort WM_SET_PARAMETER	= (ushort)MethodType.MT_SET_PARAMETER;
			public const ushort WM_PLAY				= (ushort)MethodType.MT_PLAY;
			public const ushort WM_PAUSE			= (ushort)MethodType.MT_PAUSE;
			public const ushort WM_SETUP			= (ushort)MethodType.MT_SETUP;
			public const ushort WM_TEARDOWN			= (ushort)MethodType.MT_TEARDOWN;

			/// <summary>
			/// Not instantiable; only the constants are used.
			/// </summary>
			private WebMsgMethodNames()
			{
			}
		}

		/// <summary>
		/// Shared by every instance; filled once in the static constructor and only read after
		/// that.
		/// </summary>
		private static StringMapper		m_StringMapper;
		/// <summary>
		/// Process-wide CSeq counter. It starts at 1 and is incremented before use, so the first
		/// auto-numbered request gets 2.
		/// </summary>
		private static int				m_CSeq = 1;

		/// <summary>
		/// Comes from the constructor argument, is copied from the request for a response, or is
		/// parsed in ReadInitialLine.
		/// </summary>
		private MethodType				m_nMethod;
		private uint					m_nCseq;
		/// <summary>
		/// Holds a WebMsgUrlType value as uint; WriteUrl writes a scheme only for HTTP and RTSP.
		/// </summary>
		private uint					m_nUrlType;
		private string					m_strUrlHost;
		private string					m_strUrlPath;
		/// <summary>
		/// Set only by ReadUrl: the path up to '?', or the whole path when it has no query.
		/// </summary>
		private string					m_strUrlNoQuery;
		private string					m_strQueryString;
		/// <summary>
		/// Used only by responses; the parser accepts codes from 100 to 599.
		/// </summary>
		private uint					m_nStatusCode;
		private string					m_ServerName;
        
        protected bool					m_fResponse;
		/// <summary>
		/// Major version in the high 16 bits and minor version in the low 16 bits, as ReadVersion
		/// builds it.
		/// </summary>
		protected uint					m_ProtoVersion;
		protected string				m_strProtocol;
		protected bool					m_fContentText;
        /// <summary>
        /// Known header values, keyed by the decimal text of their FieldType id; for example field
        /// id 12 is stored under "12". Every access in this class locks on this object.
        /// </summary>
        protected Hashlist				m_webHeaderCollection;
    	/// <summary>
    	/// Set from Content-Length while parsing, with negatives clamped to zero. When it is above
    	/// zero, Serialise writes it in place of the stream length.
    	/// </summary>
    	protected uint				    m_nContentSize;
		/// <summary>
		/// Null after the parameterless constructor until Content is set; the other constructors
		/// create an empty stream.
		/// </summary>
		protected MemoryStream			m_abContent;
		protected bool					m_fIsDisposed;
    
        /// <summary>
        /// Read-only after the static constructor. Each Read method casts its entry to string and
        /// passes it to ReadToken.
        /// </summary>
        protected static Hashlist m_Delimiters;

        /// <summary>
        /// Filled by GetQueryParams during ReadUrl; a later duplicate key overwrites the earlier
        /// one.
        /// </summary>
        private Dictionary<string, string> m_query = new Dictionary<string, string>();

		public string MethodName
		{
			get
			{
				// Map 0 is the method map added in the static constructor.
				return m_StringMapper.ValueToString(0, (ushort)m_nMethod);
			}
		}

		/// <summary>
		/// Runs once before first use. The map ids 0, 1 and 2 given here are the first argument of
		/// every ValueToString and StringToValue call in this class.
		/// </summary>
		static WebMessage()
		{
			m_Delimiters = new Hashlist();
        
            m_Delimiters.Add(Delimiter.FirstLine, " ");
            m_Delimiters.Add(Delimiter.UrlType, "*/:");
            m_Delimiters.Add(Delimiter.UrlHost, "/");
            m_Delimiters.Add(Delimiter.UrlPath, "");
            m_Delimiters.Add(Delimiter.Protocol, "/");
            m_Delimiters.Add(Delimiter.MajorVer, ".");
            m_Delimiters.Add(Delimiter.MinorVer, " ");
            m_Delimiters.Add(Delimiter.FieldName, ":");
            m_Delimiters.Add(Delimiter.FieldValue, "");

			m_StringMapper = new StringMapper();

			Map	MethodMap = new Map(0, "Galvoza.Core.Messaging.WebMsgFiles.Method.wmm");
			Map	FieldMap = new Map(1, "Galvoza.Core.Messaging.WebMsgFiles.Field.wmm");
			Map	StatusMap = new Map(2, "Galvoza.Core.Messaging.WebMsgFiles.Status.wmm");

			m_StringMapper.AddMap(MethodMap);
			m_StringMapper.AddMap(FieldMap);
			m_StringMapper.AddMap(StatusMap);

			m_StringMapper.LoadMapTables();
		}
    
		/// <summary>
		/// Used for parsing. It leaves m_abContent null and m_ProtoVersion zero until ReadHeader
		/// fills the fields, so Content has to be assigned before WriteContent is called.
		/// </summary>
		public WebMessage()
		{
			m_webHeaderCollection = new Hashlist();
			m_fContentText = true;
		}

		/// <summary>
		/// Shared set-up for the building constructors. Unlike the parameterless constructor, it
		/// also creates an empty content stream.
		/// </summary>
		private void Initialise(string strProtocol, uint nVersion)
		{
			m_webHeaderCollection = new Hashlist();
			m_fContentText = true;

			m_ProtoVersion = nVersion;
			m_strProtocol = strProtocol;

			m_abContent = new MemoryStream();
		}

		public WebMessage(uint nMethod, uint nUrlType, string strUrlHost, string strUrlPath, string strProtocol, uint nProtoVersion)
		{
			Initialise(strProtocol, nProtoVersion);
			
			m_nMethod = (MethodType)nMethod;
			// Interlocked gives concurrent constructions distinct numbers; the int result is cast
			// to uint.
			m_nCseq = (uint)Interlocked.Increment(ref m_CSeq);
			m_nUrlType = nUrlType;
			m_strUrlHost = strUrlHost;
			m_strUrlPath = strUrlPath;
		}

		public WebMessage(uint nMethod, uint nUrlType, string strUrlHost, string strUrlPath, string strProtocol, uint nProtoVersion, uint nCSeq)
		{
			Initialise(strProtocol, nProtoVersion);
		
			m_nMethod = (MethodType)nMethod;
			// The caller chooses the CSeq here, and the shared counter is not advanced.
			m_nCseq = nCSeq;
			m_nUrlType = nUrlType;
			m_strUrlHost = strUrlHost;
			m_strUrlPath = strUrlPath;
		}

		public WebMessage(WebMessage msgReq, uint nStatusCode, string strServerName)
		{
			// RTSP pairs a response with its request by CSeq, so the request's CSeq is copied here
			// along with its protocol, version and method.
			Initialise(msgReq.Protocol, msgReq.ProtocolVersion);

			m_nMethod = msgReq.Method;
			m_nCseq = msgReq.CSequence;
			m_fResponse = true;
			m_nStatusCode = nStatusCode;
			m_ServerName = strServerName;
		}

		public MethodType Method
		{
			get
			{
				return m_nMethod;
			}
		}

		public uint CSequence
		{
			get
			{
				return m_nCseq;
			}
		}

		public string ContentType
		{
			get
			{
				// Null when the header is absent or is not stored as a string.
				return this[(uint)FieldType.FT_CONTENT_TYPE] as string;
			}
		}

		public uint UrlType
		{
			get
			{
				return m_nUrlType;
			}
		}

		public string UrlHost
		{
			get
			{
				return m_strUrlHost;
			}
		}

		public string UrlPath
		{
			get
			{
				return m_strUrlPath;
			}
		}

		/// <summary>
		/// Empty unless the parsed URL held '?' followed by key=value pairs.
		/// </summary>
		public Dictionary<string, string> Query
		{
			get { return m_query; }
		}



		/// <summary>
		/// Null for messages that were built rather than parsed.
		/// </summary>
		public string UrlPathNoQuery
		{
			get
			{
				return m_strUrlNoQuery;
			}
		}

		public uint StatusCode
		{
			get
			{
				return m_nStatusCode;
			}
		}

		public string ServerName
		{
			get
			{
				return m_ServerName;
			}
		}

		public bool IsContentText
		{
			get
			{
				return m_fContentText;
			}
			set
			{
				m_fContentText = value;
			}
		}

		public bool IsResponse
		{
			get
			{
				return m_fResponse;
			}
		}

		public string Protocol
		{
			get
			{
				return m_strProtocol;
			}
			set
			{
				m_strProtocol = value;
			}
		}

		public int HeaderNumber
		{
			get
			{
				// Counts only the stored known fields; Content-Length and CSeq go to their own
				// fields and are not counted.
				return m_webHeaderCollection.Count;
			}
		}

		/// <summary>
		/// Returns the live collection, which this class itself touches only while holding a lock
		/// on it.
		/// </summary>
		public Hashlist Headers
		{
			get
			{
				return m_webHeaderCollection;
			}
		}

		public MemoryStream Content
		{
			get
			{
				return m_abContent;
			}
			set
			{
				m_abContent = value;
			}
		}

		public uint ContentSize
		{
			get
			{
				return m_nContentSize;
			}
			set
			{
				m_nContentSize = value;
			}
		}

		public uint ProtocolVersion
		{
			get
			{
				return m_ProtoVersion;
			}
		}

		public static StringMapper HeaderMapper
		{
			get
			{
				return m_StringMapper;
			}
		}

        /// <summary>
        /// Every parsed header line in arrival order, as text name and value. It includes unknown
        /// names, duplicates, Content-Length and CSeq, and no lock guards it.
        /// </summary>
        protected List<HeaderField> m_webHeaderFieldsList = new List<HeaderField>();

        public List<HeaderField> HeaderList
        {
            get
            {
                return m_webHeaderFieldsList;
            }
        }

        public bool HasQuery(string name)
        {
            return m_query.ContainsKey(name);
        }

		/// <summary>
		/// Reports whether a header end lies in arrBytes from nOffset within nRemaining bytes. A
		/// header end is two line feeds with only carriage returns between them. With a boundary,
		/// the scan first skips to the second of two adjacent '-' and then past the boundary's
		/// length. Example: for "--frame\r\n..." and the seven-byte boundary "--frame", the dashes
		/// at 0 and 1 move the start to 1 + 1 + 7 = 9, just past the CRLF. A NUL byte or the end of
		/// the range stops the scan and gives false.
		/// </summary>
		public bool FindMessageHeader(byte[] arrBytes, int nOffset, uint nRemaining, byte[] abBoundary, out bool fRealign)
		{
			int nCount = 0;
			int nBoundaryCount = 0;
			int nBoundaryLength = 0;
			fRealign = false;

			//The Boundary is used by Realplayer to specify the message length!!!
			try
			{
				if (abBoundary != null)
				{
					while(arrBytes != null && ((int)nRemaining - nBoundaryLength) > 0)
					{
						if (arrBytes[nOffset + nBoundaryLength] == '-')
						{
							 nBoundaryCount += 1;

							if (nBoundaryCount == 2)
							{
								nBoundaryLength += 1;

								nBoundaryLength += abBoundary.Length;

								break;
							} 
						}
						else
						{
							// Any byte other than '-' resets the count, so only two adjacent
							// dashes match.
							if (arrBytes[nOffset + nBoundaryLength] != '-')
							{
								nBoundaryCount = 0;
							}
						}

						nBoundaryLength += 1;
					}
				}
			}
			catch(Exception e)
			{
				// An index past the array end ends up here. It is logged, and the header search
				// still runs from the position reached.
				LOG.WARN("Failed to search for Boundary!", e);
			}

			try
			{
				// nBoundaryLength carries on as the scan position, so the header search starts
				// after any boundary that was skipped.
				while(arrBytes != null && ((int)nRemaining - nBoundaryLength) > 0 && arrBytes[nOffset + nBoundaryLength] != '\0')
				{
					if (arrBytes[nOffset + nBoundaryLength] == '\n')
					{
						nCount += 1;

						if (nCount == 2)
						{
							return true;
						}
					}
					else
					{
						// A '\r' neither counts nor resets the count, so both "\n\n" and
						// "\r\n\r\n" end the header.
						if (arrBytes[nOffset + nBoundaryLength] != '\r')
						{
							nCount = 0;
						}
					}

					nBoundaryLength += 1;
				}
			}
			catch(Exception e)
			{
				LOG.WARN("Failed to search for Header!", e);
			}

			return false;
		}

		/// <summary>
		/// Stores the value under the decimal text of the id and keeps the first value; a second
		/// call for the same id is ignored. Use the indexer to replace a value.
		/// </summary>
		public void AddHeaderField(uint nFieldID, object objValue)
        {
			PrivAddHeaderField(nFieldID.ToString(), objValue);
		}

        private void PrivAddHeaderField(string strFieldID, object objValue)
		{
			lock(m_webHeaderCollection)
			{
                if (m_webHeaderCollection[strFieldID] == null)
                {
					m_webHeaderCollection.Add(strFieldID, objValue);
				}
			}
		}

		/// <summary>
		/// Get returns null for an absent id. Set adds or replaces the value, so here, unlike with
		/// AddHeaderField, the last value wins.
		/// </summary>
		public object this[uint nFieldID]
		{
			get
			{
				object objResult = null;

				lock(m_webHeaderCollection)
				{
					objResult = m_webHeaderCollection[nFieldID.ToString()];
				}

				return objResult;
			}
			set
			{
				lock(m_webHeaderCollection)
				{
                    if (m_webHeaderCollection[nFieldID.ToString()] == null)
                    {
						m_webHeaderCollection.Add(nFieldID.ToString(), value);
					}
					else
					{
						m_webHeaderCollection[nFieldID.ToString()] = value;
					}
				}
			}
		}
		
        public void WriteRequestHeader(TextMsgBuffer WriteBuf)
		{
			string strValue = null;

			strValue = m_StringMapper.ValueToString(0, (ushort)m_nMethod);

			WriteString(WriteBuf, (strValue.ToUpper()), MsgSuffix.MS_SPACE);
			WriteUrl(WriteBuf, MsgSuffix.MS_SPACE);
			WriteVersion(WriteBuf, MsgSuffix.MS_NEWLINE);
		}

		/// <summary>
		/// Writes "version code reason". The reason text is looked up in map 2 by the status code.
		/// </summary>
		public void WriteResponseHeader(TextMsgBuffer WriteBuf)
		{
			WriteVersion(WriteBuf, MsgSuffix.MS_SPACE);

			string strValue = String.Format("{0}", m_nStatusCode);
			WriteString(WriteBuf, strValue, MsgSuffix.MS_SPACE);

			// The code is cast to ushort for the lookup; the 100 to 599 range the parser accepts
			// fits in it.
			string strReason = m_StringMapper.ValueToString(2, (ushort)m_nStatusCode);
			WriteString(WriteBuf, strReason, MsgSuffix.MS_NEWLINE);
		}

		/// <summary>
		/// Prints only the low 8 bits of each 16-bit half, so 0x00010001 with protocol "HTTP" gives
		/// "HTTP/1.1".
		/// </summary>
		public void WriteVersion(TextMsgBuffer WriteBuf, MsgSuffix Suffix)
		{
			string strValue = String.Format("{0}/{1}.{2}", m_strProtocol,
				((ushort)((m_ProtoVersion >> 16)) & 0xFF),
				((ushort)(m_ProtoVersion) & 0xFF));

			WriteString(WriteBuf, strValue, Suffix);
		}

		public void WriteUrl(TextMsgBuffer WriteBuf, MsgSuffix Suffix)
		{
			if (m_strUrlHost != null && m_strUrlHost != String.Empty)
			{
				if (m_nUrlType == (uint)WebMsgUrlType.HTTP || m_nUrlType == (uint)WebMsgUrlType.RTSP)
				{
					WriteBuf.WriteString(((WebMsgUrlType)m_nUrlType).ToString().ToLower(), TMBEOL.NONE);
					WriteBuf.WriteString("://", TMBEOL.NONE);

					WriteBuf.WriteString(m_strUrlHost, TMBEOL.NONE);
				}

				// The slash is added only when a host was present, so a path without a host is
				// left as given.
				if (!m_strUrlPath.StartsWith("/"))
				{
					WriteBuf.WriteString("/", TMBEOL.NONE);
				}
			}

			WriteString(WriteBuf, m_strUrlPath, Suffix);
		}

        /// <summary>
        /// Splits m_strQueryString on '&amp;', then each piece on '='. Only pieces with exactly one
        /// '=' are kept. Example: "a=1&amp;b&amp;c=2=3&amp;a=4" leaves just a → 4, and b and c are
        /// dropped.
        /// </summary>
        private void GetQueryParams()
        {

            string[] elements = m_strQueryString.Split('&');

            if (elements.Length > 0)
            {
                foreach (var element in elements)
                {
                    var keyVal = element.Split('=');

                    if (keyVal.Length == 2)
                    {
                        m_query[keyVal[0]] = keyVal[1];
                    }
                }
            }
        }

		public void WriteBlankLine(TextMsgBuffer WriteBuf)
		{
			WriteBuf.WriteChar('\n', TMBEOL.CRLF);
		}

		/// <summary>
		/// ToArray copies the whole stream whatever its current position is; text content is
		/// decoded as UTF-8.
		/// </summary>
		public void WriteContent(TextMsgBuffer WriteBuf)
		{
			if (m_abContent.Length == 0)
			{
				return;
			}

			byte[] abContent = null;

			abContent = m_abContent.ToArray();

			// Binary content is written as it is; only text goes through the line-end handling.
			if (m_fContentText)
			{
				WriteBuf.WriteText(System.Text.Encoding.UTF8.GetString(abContent, 0, abContent.Length), TMBEOL.CRLF);
			}
			else
			{
				WriteBuf.TextWriter.Write(abContent);
			}
		}

		public void WriteNumericHeaderLine(TextMsgBuffer WriteBuf, string strFieldName, int nValue)
		{
			string strResult = null;

			strResult = String.Format("{0}: {1}", strFieldName, nValue);

			WriteString(WriteBuf, strResult, MsgSuffix.MS_NEWLINE);
		}

		/// <summary>
		/// The suffix chooses what follows the text: a line end, ": " after a field name, a single
		/// space, or nothing.
		/// </summary>
		public void WriteString(TextMsgBuffer WriteBuf, string strString, MsgSuffix msgSuffix)
		{
			WriteBuf.WriteString(strString, TMBEOL.NONE);

			switch(msgSuffix)
			{
				case MsgSuffix.MS_NEWLINE:
					WriteBuf.WriteChar('\n', TMBEOL.CRLF);
					break;
				case MsgSuffix.MS_FIELDNAME:
					WriteBuf.WriteChar(':', TMBEOL.NONE);
					WriteBuf.WriteChar(' ', TMBEOL.NONE);
					break;
				case MsgSuffix.MS_SPACE:
					WriteBuf.WriteChar(' ', TMBEOL.NONE);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Turns each key back into a ushort field id and writes "Name: value", with the name taken
		/// from map 1. Keys therefore have to be decimal ids, as AddHeaderField and the indexer
		/// store them. A null value is passed on as null text.
		/// </summary>
		public void WriteHeader(TextMsgBuffer WriteBuf)
		{
			lock(m_webHeaderCollection)
			{
				foreach(object objKey in m_webHeaderCollection.Keys)
				{
					string strName = m_StringMapper.ValueToString(1, Convert.ToUInt16((string)objKey));
					WriteString(WriteBuf, strName, MsgSuffix.MS_FIELDNAME);

					object objValue = m_webHeaderCollection[objKey];
					string strValue = (objValue != null) ? objValue.ToString() : null;

					WriteString(WriteBuf, strValue, MsgSuffix.MS_NEWLINE);
				}
			}
		}
		/// <summary>
		/// Reads "PROTO/MAJOR.MINOR". For example "RTSP/1.0" gives m_strProtocol "RTSP" and
		/// m_ProtoVersion 0x00010000. A failed token read throws FormatException, and digits that
		/// do not parse throw from Convert.
		/// </summary>
		public void ReadVersion(TextMsgBuffer ReadBuf)
		{
			uint	nMajorVersion = 0;
			uint	nMinorVersion = 0;
			string	strMajorVersion = null;
			string	strMinorVersion = null;
			bool	fError = false;

			try
			{
				ReadBuf.ReadToken((string)m_Delimiters[Delimiter.Protocol], ref m_strProtocol, TMBFLAGS.IGNOREWS);
			}
			catch (Exception)
			{
				fError = true;
			}

			if (fError || m_strProtocol == null)
			{
				throw new FormatException("Could not read protocol string");
			}

			try
			{
				ReadBuf.ReadToken((string)m_Delimiters[Delimiter.MajorVer], ref strMajorVersion, TMBFLAGS.NONE);
			}
			catch (Exception)
			{
				fError = true;
			}

			if (fError || strMajorVersion == null)
			{
				throw new FormatException("Could not read major version string");
			}

			nMajorVersion = Convert.ToUInt32(strMajorVersion, 10);

			strMajorVersion = null;

			try
			{
				ReadBuf.ReadToken((string)m_Delimiters[Delimiter.MinorVer], ref strMinorVersion, TMBFLAGS.NONE);
			}
			catch (Exception)
			{
				fError = true;
			}

			if (fError || strMinorVersion == null)
			{
				throw new FormatException("Could not read minor version string");
			}

			nMinorVersion = Convert.ToUInt32(strMinorVersion, 10);

			m_ProtoVersion = ((nMajorVersion << 16) | (nMinorVersion));
		}

		/// <summary>
		/// Reads the scheme up to '*', '/' or ':', then the host up to '/', then the path. While
		/// host and path are read, the end characters are set to a space, and they are restored
		/// afterwards, on failure too. A null scheme token returns early and leaves the URL fields
		/// unchanged.
		/// </summary>
		public void ReadUrl(TextMsgBuffer ReadBuf)
		{
			string	strUrlType = null;
			string	EndChars;
			bool	fError = false;

			try
			{
				ReadBuf.ReadToken((string)m_Delimiters[Delimiter.UrlType], ref strUrlType, TMBFLAGS.IGNOREEMPTY);
			}
			catch (Exception)
			{
				fError = true;
			}

			if (fError)
			{
				throw new FormatException("Could not read url type string");
			}

			if (strUrlType == null)
			{
				return;
			}

			// The parse ignores case, so "rtsp" and "RTSP" both match. An unknown scheme throws
			// from Enum.Parse, which sits outside the try blocks.
			m_nUrlType = (uint)Enum.Parse(typeof(WebMsgUrlType), strUrlType, true);

			EndChars = ReadBuf.SetEndChars(" ");

			try
			{
				ReadBuf.ReadToken((string)m_Delimiters[Delimiter.UrlHost], ref m_strUrlHost, TMBFLAGS.NONE);
			}
			catch (Exception)
			{
				fError = true;
			}

			if (fError || m_strUrlHost == null)
			{
				ReadBuf.SetEndChars(EndChars);

				throw new FormatException("Could not read url type string");
			}

			try
			{

				ReadBuf.ReadToken((string)m_Delimiters[Delimiter.UrlPath], ref m_strUrlPath, TMBFLAGS.IGNOREWS);

                if (m_strUrlPath != null && !m_strUrlPath.StartsWith("/"))
                {
                    // A path read as "live" becomes "/live".
                    m_strUrlPath = ("/" + m_strUrlPath);
                }


                // Example: "/live?id=3&hd=1" gives UrlPathNoQuery "/live" and a Query of id → 3
                // and hd → 1.
                int offset = m_strUrlPath.IndexOf('?');
                if (offset > 0)
                {
                    m_strUrlNoQuery = m_strUrlPath.Substring(0, offset);
                    m_strQueryString = m_strUrlPath.Substring(offset + 1);

                    GetQueryParams();
                }
                else {
                    m_strUrlNoQuery = m_strUrlPath;
                }
			}
			catch (Exception)
			{
				fError = true;
			}

			ReadBuf.SetEndChars(EndChars);

			if(fError)
			{
				throw new FormatException("Could not read url path string");
			}
		}
        /// <summary>
        /// Parses one message from nSize bytes of aBytes starting at nOffset. The header length
        /// comes back through nHeaderSize and the body length through nContentSize. When a boundary
        /// is passed in, the part before the start line is consumed first, and the start line is
        /// read with errors ignored. If this message's Content-Type names a boundary, that boundary
        /// is returned through abBoundary.
        /// </summary>
        public void ReadHeader(byte[] aBytes, uint nOffset, uint nSize, ref uint nHeaderSize, ref uint nContentSize, ref byte[] abBoundary)
        {
            TextMsgBuffer ReadBuf = null;

            bool fRealign = false;

            ReadBuf = new TextMsgBuffer(aBytes, nOffset, nSize);

            if (abBoundary != null)
            {
                ReadBuf.AdvanceTo("--", 0);

                ReadHeaderLine(ReadBuf);	//Read in the Message Length

                fRealign = true;

                // This is set after the boundary part's line is read, so it overrides any length
                // that line gave. A later Content-Length header line replaces it again.
                m_nContentSize = uint.MaxValue; // substitute ContentSize
            }

            ReadInitialLine(ReadBuf, fRealign);

            // Ends at the first line with no field name, which is the blank line after the
            // headers; ReadHeaderLine consumes that line with AdvanceLine.
            while (ReadHeaderLine(ReadBuf))
            {
            }

            nHeaderSize = (uint)ReadBuf.Position;
            string protocol = this[(uint)FieldType.FT_SERVER] as string;
            if (protocol != null)
            {
                if (protocol.Equals("DigiSprite"))
                {
                    if (m_nContentSize == 107)
                    {
                        m_nContentSize -= 8;
                    }
                }
            }
            nContentSize = m_nContentSize;

            // Check if we are parsing a multipart message
            // Extract the boundary parameter if use in the content type
            string contentType = this[(uint)FieldType.FT_CONTENT_TYPE] as string;
            if (contentType != null)
            {
                // Example: "multipart/x-mixed-replace; boundary=frame" → idx points at "boundary",
                // idx + 9 skips "boundary=" and leaves "frame", which is stored as "--frame". The
                // index is found in a lower-cased copy, which has the same length for ASCII text.
                int idx = contentType.ToLower().IndexOf("boundary");
                if (idx >= 0)
                {
                    string strBoundary = contentType.Substring(idx + 9);
                    if (!strBoundary.StartsWith("--"))
                    {
                        strBoundary = "--" + strBoundary;
                    }
                    abBoundary = Encoding.ASCII.GetBytes(strBoundary);
                }
            }
            ReadBuf.Dispose();
        }

		/// <summary>
		/// Reads one "Name: value" line and returns whether a field was read. After a successful
		/// read the raw pair goes to HeaderList, and a name known to map 1 is then handled by its
		/// id. Content-Length sets m_nContentSize with negatives turned into 0, CSeq sets m_nCseq,
		/// and other known fields are added with the first value winning. Names for which
		/// StringToValue gives 0 or less are kept only in HeaderList.
		/// </summary>
		public bool ReadHeaderLine(TextMsgBuffer readBuf)
		{
			string FieldName = null;
			string FieldValue = null;
			bool fError = false;

			try
			{
				readBuf.ReadToken((string)m_Delimiters[Delimiter.FieldName], ref FieldName, TMBFLAGS.IGNOREWS);
			}
			catch(Exception)
			{
				fError = true;
			}

			if(fError || FieldName == null)
			{
				readBuf.AdvanceLine();
				return false;
			}

			readBuf.SkipWhitespace();

			try
			{
				readBuf.ReadToken((string)m_Delimiters[Delimiter.FieldValue], ref FieldValue, TMBFLAGS.NONE);
			}
			catch(Exception)
			{
				// A failed value read returns without advancing the line or recording the name.
				return false;
			}

			readBuf.AdvanceLine();

			// store all headerfields to language-independent list
			m_webHeaderFieldsList.Add(new HeaderField(FieldName, FieldValue));

            int i = m_StringMapper.StringToValue(1, FieldName);
			if(i > 0)
			{
				FieldType FT = (FieldType)i;

				if (FT == FieldType.FT_CONTENT_LENGTH)
				{
					// A non-numeric value throws here, out of ReadHeaderLine.
					int discard = Convert.ToInt32(FieldValue, 10);
					if (discard <0)
						discard = 0;

					m_nContentSize = (uint)discard;
				}
				else if (FT == FieldType.FT_CSEQ)
				{
					m_nCseq = Convert.ToUInt32(FieldValue, 10);
				}
                else
                {
                    AddHeaderField((uint)FT, FieldValue);
                }
			}
			return true;
		}


		/// <summary>
		/// Peeks at the first token without consuming it to tell the kind of line. A known method
		/// starts a request, and a token starting with HTTP or RTSP starts a response. Anything
		/// else marks the message as a response and returns at once with the line unconsumed.
		/// Returns false when the token cannot be read, or, unless ignoreErrors is set, when a
		/// response has a bad version or status.
		/// </summary>
		public bool ReadInitialLine(TextMsgBuffer ReadBuf, bool ignoreErrors)
		{
			string strToken = null;
			bool   fError = false;

			try
			{
                ReadBuf.ReadToken((string)m_Delimiters[Delimiter.FirstLine], ref strToken, TMBFLAGS.PEEKONLY);
			}
			catch (Exception)
			{
				fError = true;
			}

			if (fError || strToken == null)
			{
				return false;
			}

			int i = m_StringMapper.StringToValue(0, strToken);
			if (i > 0)
			{
				// Method
                ReadBuf.ReadToken((string)m_Delimiters[Delimiter.FirstLine], ref strToken, TMBFLAGS.NONE);

				m_fResponse = false;
				m_nMethod = (MethodType)i;

				ReadUrl(ReadBuf);
				
                // GET, HEAD, POST and PUT skip ReadVersion, so m_ProtoVersion keeps its earlier
                // value and AdvanceLine below drops the rest of the line.
                switch (m_nMethod)
				{
					case MethodType.MT_GET:
					case MethodType.MT_HEAD:
					case MethodType.MT_POST:
					case MethodType.MT_PUT:
						break;
					default:
						ReadVersion(ReadBuf);
						break;
				}
			} 
            else if (strToken.ToUpper().StartsWith("HTTP") || strToken.ToUpper().StartsWith("RTSP"))
            {
				// Response
                ReadBuf.ReadToken((string)m_Delimiters[Delimiter.FirstLine], ref strToken, TMBFLAGS.NONE);

                TextMsgBuffer VerCheck = null;

                // The version token is parsed from its own buffer, so a malformed version only
                // sets fError instead of throwing out of this method.
                VerCheck = new TextMsgBuffer(Encoding.UTF8.GetBytes(strToken));

                try
                {
                    try
                    {
                        ReadVersion(VerCheck);
                    }
                    catch
                    {
                        fError = true;
                    }
                }
                finally
                {
                    VerCheck.Dispose();
                }

				m_fResponse = true;
                strToken = null;

				try
				{
					ReadBuf.ReadToken((string)m_Delimiters[Delimiter.FirstLine], ref strToken, TMBFLAGS.NONE);
				}
				catch (Exception)
				{
					fError = true;
				}
				if (strToken != null && !fError)
				{
					// Example: "RTSP/1.0 454 Session Not Found" gives 454, which is accepted,
					// while 700 sets fError. Non-numeric text throws from Convert.
					m_nStatusCode = Convert.ToUInt32(strToken, 10);
					if (m_nStatusCode < 100 || m_nStatusCode >= 600)
					{
						fError = true;
					}
				}
                // With ignoreErrors set, the message keeps whatever version and status were
                // parsed.
                if (fError && !ignoreErrors)
                {
                    return false;
                }

			}
			else {
				// this is a ICE connect response from digisprite
				m_fResponse = true;
				return true;
			}

			// Drops the rest of the line, such as the reason phrase of a response.
			ReadBuf.AdvanceLine();

			return true;
		}

		/// <summary>
		/// Builds the wire form in this order: start line, CSeq for RTSP, Server, Date and Expires
		/// for a response, the stored headers, Content-Length when there is content, a blank line,
		/// and the body when fContent is true. Passing false keeps the Content-Length line but
		/// leaves out the body.
		/// </summary>
		public byte[] Serialise(bool fContent)
		{
			TextMsgBuffer WriteBuf = null;
			string strFieldName;
			string strValue;
			int nLength;

			WriteBuf = new TextMsgBuffer();

			if(m_fResponse == false)
			{
				WriteRequestHeader(WriteBuf);
			}
			else
			{
				WriteResponseHeader(WriteBuf);
			}

			try
			{
				// The comparison with "RTSP" is case-sensitive, so a protocol stored as "rtsp"
				// gets no CSeq line.
				if (m_strProtocol == WebMsgUrlType.RTSP.ToString())
				{
					strFieldName = m_StringMapper.ValueToString(1, (ushort)FieldType.FT_CSEQ);
					WriteNumericHeaderLine(WriteBuf, strFieldName, (int)m_nCseq);
				}

				// required fields for response
				if(m_fResponse == true)
				{
					// server
					strFieldName = m_StringMapper.ValueToString(1, (ushort)FieldType.FT_SERVER);
					WriteString(WriteBuf, strFieldName, MsgSuffix.MS_FIELDNAME);
					WriteString(WriteBuf, m_ServerName, MsgSuffix.MS_NEWLINE);

					// date
					strValue = DateTime.UtcNow.ToLongDateString();
					strFieldName = m_StringMapper.ValueToString(1, (ushort)FieldType.FT_DATE);

					WriteString(WriteBuf, strFieldName, MsgSuffix.MS_FIELDNAME);
					WriteString(WriteBuf, strValue, MsgSuffix.MS_NEWLINE);

					// Expires
					strFieldName = m_StringMapper.ValueToString(1, (ushort)FieldType.FT_EXPIRES);
					WriteString(WriteBuf, strFieldName, MsgSuffix.MS_FIELDNAME);
					WriteString(WriteBuf, strValue, MsgSuffix.MS_NEWLINE);
				}

				WriteHeader(WriteBuf);

				// write content length and contents only if content exists
				if (m_abContent != null && m_abContent.Length > 0)
				{
					strFieldName = m_StringMapper.ValueToString(1, (ushort)FieldType.FT_CONTENT_LENGTH);
					nLength = (int)m_abContent.Length;

					// A non-zero m_nContentSize takes the place of the stream length; for example
					// 500 with a 300-byte stream writes Content-Length: 500.
					if (m_nContentSize > 0)
					{
						nLength = (int)m_nContentSize;
					}

					WriteNumericHeaderLine(WriteBuf, strFieldName, nLength);
				}

				WriteBlankLine(WriteBuf);

				if (fContent && m_abContent != null && m_abContent.Length > 0)
				{
					WriteContent(WriteBuf);
				}
			}
			catch (Exception e)
			{
				// The buffer is disposed before the error is wrapped, so no TextMsgBuffer is left
				// open.
				WriteBuf.Dispose();

				throw new FormatException("Could not serialize message", e);
			}

			// The bytes are taken out before Dispose releases the buffer.
			byte[] tmpbuffer = WriteBuf.Buffer;

			WriteBuf.Dispose();

			return tmpbuffer;
		}

		/// <summary>
		/// Runs only if Dispose was not called. It passes false so the stream, itself a managed
		/// object, is not touched during finalisation.
		/// </summary>
		~WebMessage()
		{
			InternalDispose(false);
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			InternalDispose(true);
		}

		/// <summary>
		/// Synchronized locks on the instance, so concurrent Dispose calls close the stream once,
		/// and the flag makes repeat calls do nothing.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected void InternalDispose(bool fDisposing)
		{
			if (!m_fIsDisposed)
			{
				if (fDisposing && m_abContent != null)
				{
					m_abContent.Close();
				}

				m_fIsDisposed = true;
			}
		}

        /// <summary>
        /// Returns null when strParamName does not occur; the search is case-sensitive and takes
        /// the first match. The value is read up to a comma, semicolon, CR or LF, and also up to a
        /// quote when removeQuotes is set, so in nonce="abc", the closing quote ends the token.
        /// </summary>
        public static string ExtractParamValue(string strControlVal, string strParamName, bool removeQuotes)
        {
            string strExtractVal = null;
            // generate parsable param list 
            string strDelimiters = ",;\r\n";

            // search for param
            int nStartIdx = strControlVal.IndexOf(strParamName);
            string strSubStr = null;

            if (nStartIdx >= 0)
            {
                string strParamVals = null;

                // read out paramvalue
                strSubStr = strControlVal.Substring(nStartIdx);

                byte[] aBytes = System.Text.Encoding.UTF8.GetBytes(strSubStr);

                TextMsgBuffer MsgBuf = new TextMsgBuffer(aBytes);

                // read out token after the '=' character
                MsgBuf.AdvanceTo(":=", 0);

                // just read the paramvalue
                if (removeQuotes)
                {
                    MsgBuf.AdvanceTo("\"", 0);
                    // add '"' to the delimiters
                    strDelimiters += "\"";
                }

                try
                {
                    MsgBuf.ReadToken(strDelimiters, ref strParamVals, TMBFLAGS.IGNOREWS);
                }
                finally
                {
                    MsgBuf.Dispose();
                }

                strExtractVal = strParamVals;
            }
            return strExtractVal;
        }

		/// <summary>
		/// Returns null for any scheme other than Basic and Digest.
		/// </summary>
		public static string GenerateAuthorisation(WebAuthentication webAuth, string strMethod, string strRealm, string strAuthReqURI, string strNounce, string strOpaque, string strUserName, string strPassword)
        {
            switch (webAuth)
            {
                case WebAuthentication.AUTH_BASIC:
                    return CalculateBasic(strUserName, strPassword);
                case WebAuthentication.AUTH_DIGEST:
                    return CalculateDigest(strRealm, strMethod, strAuthReqURI, strNounce, strOpaque, strUserName, strPassword);
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Pulls realm, nonce and opaque out of strAuth with ExtractParamValue. Digest is chosen
        /// when "digest" occurs anywhere in strAuth, in any case, and Basic otherwise.
        /// </summary>
        public static string GenerateAuthorisation(string strMethod, string strAuth, string strAuthRequestURI, string strUserName, string strPassword)
        {

			WebAuthentication	webAuth = WebAuthentication.AUTH_BASIC;
            string				strParam;
			string				strRealm, strNonce, strOpaque;


            strParam = "realm";

            strRealm = ExtractParamValue(strAuth, strParam, true);

            strParam = "nonce";

            strNonce = ExtractParamValue(strAuth, strParam, true);

            strParam = "opaque";

            strOpaque = ExtractParamValue(strAuth, strParam, true);

            if (strAuth.ToLower().IndexOf("digest") >= 0)
            {
				webAuth = WebAuthentication.AUTH_DIGEST;
            }


			return GenerateAuthorisation(webAuth, strMethod, strRealm, strAuthRequestURI, strNonce, strOpaque, strUserName, strPassword);

        }

        /// <summary>
        /// Returns an empty string when the user name is null or empty. Example: "a" and "b" give
        /// "a:b", encoded as UTF-8 and then Base64, so the result is "Basic YTpi". A null password
        /// adds nothing after the colon.
        /// </summary>
        private static string CalculateBasic(string strUserName, string strPassword)
        {
            string strCredentialString = string.Empty;

            if (strUserName != null && strUserName != string.Empty)
            {
                // username and password 
                string UserInfos = strUserName + ":" + strPassword;

                byte[] abUserAgent = new byte[UserInfos.Length];

                abUserAgent = Encoding.UTF8.GetBytes(UserInfos);

                strCredentialString = "Basic " + System.Convert.ToBase64String(abUserAgent);
            }

            return strCredentialString;
        }

		#region Method CalculateDigest
		//
		// Returns a digest authentication credential string, as used by RTSP and HTTP.
		//
		//		PASS1  = MD5(username ":" realm ":" password)
		//		PASS2  = MD5(method ":" uri)
		//		RESULT = MD5(PASS1 ":" nonce ":" PASS2)
		//
		// The returned string holds username, realm, nonce, uri, response and any opaque and is
		// appended as is to the "Authorization" header of the message being sent.
		//
		private static string CalculateDigest(string realm, string method,string uri, string nonce, string opaque, string username, string password) {
			//MD5 variables
			MD5CryptoServiceProvider mdHelper = new MD5CryptoServiceProvider();

			//Working variables
			string PASS1 = username + ":" + realm + ":" + password;
			string PASS2 = method + ":" + uri;

			//Calculate the PASS1 and PASS2 from above
			string strPass1 = HexEncoding.ToString(mdHelper.ComputeHash(Encoding.ASCII.GetBytes(PASS1))).ToLower();
			string strPass2 = HexEncoding.ToString(mdHelper.ComputeHash(Encoding.ASCII.GetBytes(PASS2))).ToLower();

			//Calculate RESULT
			string RESULT = strPass1 + ":" + nonce + ":" + strPass2;


			// The hex digests are lower-cased both as input to this hash and in the result, since
			// digest authentication compares lowercase hex.
			string strResult = HexEncoding.ToString(mdHelper.ComputeHash(Encoding.ASCII.GetBytes(RESULT))).ToLower();

			//Now finally build and return the Authorization string; a server's opaque value is echoed back
			return
				String.Format("Digest username=\"{0}\", realm=\"{1}\", nonce=\"{2}\", uri=\"{3}\", response=\"{4}\"",
					username, realm, nonce, uri, strResult)
				+ (String.IsNullOrEmpty(opaque) ? "" : String.Format(", opaque=\"{0}\"", opaque));
		}
		#endregion Method CalculateDigest
    }
}
