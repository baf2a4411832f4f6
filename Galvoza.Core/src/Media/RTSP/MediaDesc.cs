/*
 * Holds one SDP media section (an m= line and the lines that follow it) and converts it to and
 * from text through a TextMsgBuffer. Decode starts at the current read position and files each
 * line into a field according to its first letter. It stops at the end of the stream or just
 * before the next line starting with 'm', so one call consumes exactly one media section. Encode
 * writes the fields back in a fixed order, beginning with the m= line. Both directions take their
 * line templates from SessionDescription.DescriptionTypes and their keywords from
 * SessionDescription.Mapper. The format list links the payload numbers on the m= line to the
 * rtpmap and fmtp attributes that refine them.
 */
using System;
using System.Collections;
using System.IO;

using Galvoza.Core.Utilities;

namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// This class defines the media description within the SDP message.  It 
	/// is the most important class that describes the media within the media
	/// correstly.
	/// </summary>
	public class MediaDesc : ISessionDescriptor
	{
		/// <summary>
		/// Only the audio, video, application and data values can be encoded; Encode throws
		/// ArgumentException for any other value, including the default left by the constructor.
		/// </summary>
		private SessionAttributeType	m_nMedia;
		private SessionAttributeType	m_nProtocol;
		private string					m_strSdplang;
		private string					m_strLang;
		private string					m_strMdiaDesc;
		private string					m_strRtspControl;
		/// <summary>
		/// Holds Format objects in m= line order; Encode writes their FormatID values onto the m=
		/// line and then lets each one encode its own attribute lines.
		/// </summary>
		private ArrayList				m_fmtMedia;
		/// <summary>
		/// Holds text lines that Decode did not recognise; Encode writes each back unchanged after
		/// every known line, so they survive a decode and encode round trip.
		/// </summary>
		private ArrayList				m_Unparsed;

		private bool					m_fRecvOnly;
		private bool					m_fSendRecv;
		private bool					m_fSendOnly;
		private ushort					m_nPort;
		/// <summary>
		/// Starts at 1 so a plain port with no count is treated as a single port; Encode only
		/// writes the "/count" suffix when this is above 1.
		/// </summary>
		private ushort					m_nPortNbr  = 1;
		private uint					m_nPacketTime;
		private uint					m_nQuality;
		private double					m_FrameRate;
		private Connection				m_connInfo;
		private Range					m_rangeInfo;
		private ArrayList				m_bandwidthInfo;
		private EncryptKey				m_keyInfo;
		/// <summary>
		/// Zero means no orientation was set, and Encode then writes no orient attribute; Decode
		/// sets it only when an orient line is read.
		/// </summary>
		private SessionAttributeType	m_nOrient;
		private ArrayList				m_MediaTimes;

		public ArrayList MediaSessionTimes
		{
			get
			{
				// The same list instance is returned, so items a caller adds through this property
				// are encoded with the section.
				return m_MediaTimes;
			}
			set
			{
				m_MediaTimes = value;
			}
		}

		public ArrayList MediaFormats
		{
			get
			{
				return m_fmtMedia;
			}
			set
			{
				m_fmtMedia = value;
			}
		}

		public ArrayList MediaUnparsed
		{
			get
			{
				return m_Unparsed;
			}
			set
			{
				m_Unparsed = value;
			}
		}

		public ArrayList MediaBandwidths
		{
			get
			{
				return m_bandwidthInfo;
			}
			set
			{
				m_bandwidthInfo = value;
			}
		}

		public SessionAttributeType MediaType
		{
			get
			{
				return m_nMedia;
			}
			set
			{
				m_nMedia = value;
			}
		}

		public SessionAttributeType MediaProtocol
		{
			get
			{
				return m_nProtocol;
			}
			set
			{
				m_nProtocol = value;
			}
		}

		public EncryptKey MediaEncryptKey
		{
			get
			{
				return m_keyInfo;
			}
			set
			{
				m_keyInfo = value;
			}
		}

		public SessionAttributeType Orient
		{
			get
			{
				return m_nOrient;
			}
			set
			{
				m_nOrient = value;
			}
		}

		public string SdpLangauage
		{
			get
			{
				return m_strSdplang;
			}
			set
			{
				m_strSdplang = value;
			}
		}

		public uint PacketTime
		{
			get
			{
				return m_nPacketTime;
			}
			set
			{
				m_nPacketTime = value;
			}
		}

		public uint Quality
		{
			get
			{
				return m_nQuality;
			}
			set
			{
				m_nQuality = value;
			}
		}

		public double FrameRate
		{
			get
			{
				return m_FrameRate;
			}
			set
			{
				m_FrameRate = value;
			}
		}

		public Connection MediaConnectionInfo
		{
			get
			{
				return m_connInfo;
			}
			set
			{
				m_connInfo = value;
			}
		}

		public Range MediaRangeInfo
		{
			get
			{
				return m_rangeInfo;
			}
			set
			{
				m_rangeInfo = value;
			}
		}

		public string Language
		{
			get
			{
				return m_strLang;
			}
			set
			{
				m_strLang = value;
			}
		}

		public string MediaDescriptionString
		{
			get
			{
				return m_strMdiaDesc;
			}
			set
			{
				m_strMdiaDesc = value;
			}
		}

		public string MediaControlString
		{
			get
			{
				return m_strRtspControl;
			}
			set
			{
				m_strRtspControl = value;
			}
		}

		public bool RecvOnly
		{
			get
			{
				return m_fRecvOnly;
			}
			set
			{
				m_fRecvOnly = value;
			}
		}

		public bool SendRecv
		{
			get
			{
				return m_fSendRecv;
			}
			set
			{
				m_fSendRecv = value;
			}
		}

		public bool SendOnly
		{
			get
			{
				return m_fSendOnly;
			}
			set
			{
				m_fSendOnly = value;
			}
		}

		public ushort BasePort
		{
			get
			{
				return m_nPort;
			}
			set
			{
				m_nPort = value;
			}
		}

		public ushort PortNumber
		{
			get
			{
				return m_nPortNbr;
			}
			set
			{
				m_nPortNbr = value;
			}
		}
		/// <summary>
		/// Constructor
		/// </summary>
		public MediaDesc()
		{
			// Every list is created here so the Add methods and Decode can append without first
			// checking for null.
			m_fmtMedia		= new ArrayList();
            m_Unparsed		= new ArrayList();
            m_bandwidthInfo = new ArrayList();
            m_MediaTimes	= new ArrayList();
		}
			
		/// <summary>
		/// This method adds a format to the current media session
		/// </summary>
		/// <param name="objFormat">Media format structure</param>
		public void AddFormat(Format objFormat)
		{
			// Formats added here appear on the m= line in the order they were added.
			m_fmtMedia.Add(objFormat);
		}

		/// <summary>
		/// This method adds an unparsed string
		/// </summary>
		/// <param name="strUnparsed">Unparsed string</param>
		public void AddUnparsedString(string strUnparsed)
		{
			m_Unparsed.Add(strUnparsed);	
		}

		/// <summary>
		/// This method adds a media session time 
		/// </summary>
		/// <param name="objST">Session info</param>
		public void AddMediaSessionTime(SessionTime objST)
		{
			m_MediaTimes.Add(objST);
		}

		/// <summary>
		/// This method adds a media bandwidth.
		/// </summary>
		/// <param name="objBW">Bandwidth value</param>
		public void AddMediaBandwidth(BandWidth objBW)
		{
			m_bandwidthInfo.Add(objBW);	
		}

		/// <summary>
		/// This method encodes a text string with the media desc
		/// formatting already applied.
		/// </summary>
		public void Encode(TextMsgBuffer Buf)
		{
			string strValue  = null, 
				   strMedia  = null,
				   strProto  = null,
				   strFmtList= null;
			string strTmp	  = null;

			// Resolves the media keyword before anything is written, so an unsupported type throws
			// before any text reaches the buffer.
			switch(m_nMedia)
			{
				case SessionAttributeType.SAT_MEDIA_AUDIO:
				case SessionAttributeType.SAT_MEDIA_VIDEO:
				case SessionAttributeType.SAT_MEDIA_APPLICATION:
				case SessionAttributeType.SAT_MEDIA_DATA:
					strMedia = SessionDescription.Mapper.ValueToString(
									(ushort)MapType.SAT_MEDIA, 
									(ushort)m_nMedia);
					break;
				default:
					throw new ArgumentException("MediaDesc::Encode - Invalid media type specified");
			}

			// The protocol keyword is looked up in the same SAT_MEDIA map as the media keyword; it
			// is upper-cased when the m= line is built.
			switch(m_nProtocol)
			{
				case SessionAttributeType.SAT_PROTOCOL_RTPAVP:
				case SessionAttributeType.SAT_PROTOCOL_UDP:
				case SessionAttributeType.SAT_PROTOCOL_RTPTCP:
					strProto = SessionDescription.Mapper.ValueToString(
						(ushort)MapType.SAT_MEDIA, 
						(ushort)m_nProtocol);
					break;
				default:
					throw new ArgumentException("MediaDesc::Encode - Invalid media type specified");
			}

			// Example: with port 5004 and a port count of 2 the value is "5004/2"; with a count of
			// 1 or 0 it is just "5004".
			if(m_nPortNbr > 1)
			{
				strValue = String.Format("{0}/{1}", m_nPort, m_nPortNbr);
			}
			else
			{
				strValue = String.Format("{0}", m_nPort);
			}

			/*
			 * Need to build up the format buffer
			*/
			for(int i = 0; i < m_fmtMedia.Count; i++)
			{
				Format objFormat = (Format)m_fmtMedia[i];

				// The first ID is appended to a null string, which C# treats as empty. IDs 0, 8
				// and 96 therefore produce "0 8 96" with no leading space. With no formats the
				// list stays null and String.Format writes nothing in its place.
				if(strFmtList != null)
				{
					strFmtList = strFmtList + " " + objFormat.FormatID;
				}
				else
				{
					strFmtList = strFmtList + objFormat.FormatID;
				}
			}

			// Fills the m= template with media, port, protocol and format list, in that order.
			strTmp = String.Format(
				(string)SessionDescription.DescriptionTypes[SessionDescriptionType.SD_MEDIA], 
				strMedia, strValue, strProto.ToUpper(), strFmtList);
			Buf.WriteText(strTmp, TMBEOL.CRLF);

			// Each optional line below is written only when its field is set: strings must be
			// non-null and numbers non-zero.
			if(m_strMdiaDesc != null)
			{
                strValue = String.Format((string)SessionDescription.DescriptionTypes[
                    SessionDescriptionType.SD_INFORMATION],
                    m_strMdiaDesc);
				Buf.WriteText(strValue, TMBEOL.CRLF);
			}

			if(m_connInfo != null)
			{
				m_connInfo.Encode(Buf);
			}

			if(m_keyInfo != null)
			{
				m_keyInfo.Encode(Buf);
			}

			// A packet time of 0 is treated as unset, so a section that really specifies ptime 0
			// is not written back.
			if(m_nPacketTime != 0)
			{
				strTmp = (string)SessionDescription.DescriptionTypes[
                    SessionDescriptionType.SD_ATTRIBUTE_VALUE];

				strValue = SessionDescription.Mapper.ValueToString(
					(ushort)MapType.SAT_MEDIA, 
					(ushort)SessionAttributeType.SAT_ATTR_PACKET_TIME);

				strValue = String.Format(strTmp, strValue, m_nPacketTime);
				Buf.WriteText(strValue, TMBEOL.CRLF);
			}

			if(m_nQuality != 0)
			{
				strTmp = (string)SessionDescription.DescriptionTypes[
                    SessionDescriptionType.SD_ATTRIBUTE_VALUE];

				strValue = SessionDescription.Mapper.ValueToString(
					(ushort)MapType.SAT_MEDIA, 
					(ushort)SessionAttributeType.SAT_ATTR_QUALITY);

				strValue = String.Format(strTmp, strValue, m_nQuality);
				Buf.WriteText(strValue, TMBEOL.CRLF);
			}

			if(m_FrameRate != 0)
			{
				strTmp = (string)SessionDescription.DescriptionTypes[
                    SessionDescriptionType.SD_ATTRIBUTE_VALUE];

				strValue = SessionDescription.Mapper.ValueToString(
					(ushort)MapType.SAT_MEDIA, 
					(ushort)SessionAttributeType.SAT_ATTR_FRAMERATE);

				// Uses the invariant culture so a rate such as 29.97 is written with a period.
				// This matches the invariant parse in Decode whatever the machine's locale.
				strValue = String.Format(System.Globalization.CultureInfo.InvariantCulture, strTmp, strValue, m_FrameRate);
				Buf.WriteText(strValue, TMBEOL.CRLF);
			}

			if(m_strRtspControl != null)
			{
				strTmp = (string)SessionDescription.DescriptionTypes[
                    SessionDescriptionType.SD_ATTRIBUTE_VALUE];

				strValue = SessionDescription.Mapper.ValueToString(
					(ushort)MapType.SAT_MEDIA, 
					(ushort)SessionAttributeType.SAT_MEDIA_CONTROL);

				strValue = String.Format(strTmp, strValue, m_strRtspControl);
				Buf.WriteText(strValue, TMBEOL.CRLF);
			}

			if(m_strSdplang != null)
			{
				strTmp = (string)SessionDescription.DescriptionTypes[
                    SessionDescriptionType.SD_ATTRIBUTE_VALUE];

				strValue = SessionDescription.Mapper.ValueToString(
					(ushort)MapType.SAT_MEDIA, 
					(ushort)SessionAttributeType.SAT_ATTR_SDPLANG);

				strValue = String.Format(strTmp, strValue, m_strSdplang);
				Buf.WriteText(strValue, TMBEOL.CRLF);
			}

			if(m_strLang != null)
			{
				strTmp = (string)SessionDescription.DescriptionTypes[
                    SessionDescriptionType.SD_ATTRIBUTE_VALUE];

				strValue = SessionDescription.Mapper.ValueToString(
					(ushort)MapType.SAT_MEDIA, 
					(ushort)SessionAttributeType.SAT_ATTR_LANG);

				strValue = String.Format(strTmp, strValue, m_strLang);
				Buf.WriteText(strValue, TMBEOL.CRLF);
			}

			// Per-format attribute lines come after the general attributes and before the
			// direction flags.
			for(int y = 0; y < m_fmtMedia.Count; y++)
			{
				Format objFormat = (Format)m_fmtMedia[y];
				objFormat.Encode(Buf);
			}

			// The three direction flags are independent booleans. Each one that is set is written
			// as its own attribute line, so more than one can be emitted.
			if(m_fRecvOnly == true)
			{
				strValue = SessionDescription.Mapper.ValueToString(
					(ushort)MapType.SAT_MEDIA, 
					(ushort)SessionAttributeType.SAT_ATTR_RECVONLY);

				strValue = String.Format((string)SessionDescription.DescriptionTypes[
                    SessionDescriptionType.SD_ATTRIBUTE], strValue);

				Buf.WriteText(strValue, TMBEOL.CRLF);
			}

			if(m_fSendOnly == true)
			{
				strValue = SessionDescription.Mapper.ValueToString(
					(ushort)MapType.SAT_MEDIA, 
					(ushort)SessionAttributeType.SAT_ATTR_SENDONLY);

				strValue = String.Format((string)SessionDescription.DescriptionTypes[
                    SessionDescriptionType.SD_ATTRIBUTE], strValue);

				Buf.WriteText(strValue, TMBEOL.CRLF);
			}

			if(m_fSendRecv == true)
			{
				strValue = SessionDescription.Mapper.ValueToString(
					(ushort)MapType.SAT_MEDIA, 
					(ushort)SessionAttributeType.SAT_ATTR_SENDRECV);

				strValue = String.Format((string)SessionDescription.DescriptionTypes[
                    SessionDescriptionType.SD_ATTRIBUTE], strValue);

				Buf.WriteText(strValue, TMBEOL.CRLF);
			}

			if(m_nOrient != 0x0000)
			{
				strValue = SessionDescription.Mapper.ValueToString(
					(ushort)MapType.SAT_MEDIA, 
					(ushort)SessionAttributeType.SAT_ATTR_ORIENT);

				// The orient line uses the attribute and value template. The attribute name and
				// the orientation value are both looked up in the SAT_MEDIA map.
				strValue = String.Format((string)SessionDescription.DescriptionTypes[
                    SessionDescriptionType.SD_ATTRIBUTE_VALUE], strValue,
					SessionDescription.Mapper.ValueToString(
					(ushort)MapType.SAT_MEDIA, (ushort)m_nOrient));

				Buf.WriteText(strValue, TMBEOL.CRLF);
			}

			if(m_rangeInfo != null)
			{
				m_rangeInfo.Encode(Buf);
			}

			for(int z = 0; z < m_MediaTimes.Count; z++)
			{
				SessionTime objSessionTime = (SessionTime)m_MediaTimes[z];
				objSessionTime.Encode(Buf);
			}

			// Unparsed strings are written exactly as stored, so they must already include their
			// own "x=" prefix.
			for(int k = 0; k < m_Unparsed.Count; k++)
			{
				Buf.WriteText((string)m_Unparsed[k], TMBEOL.CRLF);
			}
		}

		/// <summary>
		/// This method decodes the media description.
		/// </summary>
		public void Decode(TextMsgBuffer ReadBuf)
		{
			char	ch				= '\0';
			string	strLHS			= null;
			string  strToken		= null;
            int     nSlash          = 0;

			do 
			{
				// Peeks rather than reads, so the branch chosen below still finds the whole line,
				// starting at its type letter.
				ch = Convert.ToChar(ReadBuf.TextReader.PeekChar());
				
				switch(ch)
				{
                    /*
                     * This option describes the set of attributes that are 
                     * relevent to the media.  All values in this type have 
                     * no type type associated and no seperate extension 
                     * object.
                     */
					case 'a':
						// Skips past "a=". The attribute name is then read up to a colon or line
						// end and compared in lower case, so "RTPMAP" and "rtpmap" are treated
						// alike.
						if(ReadBuf.AdvanceTo('=', 0) == false)
						{
							throw new ArgumentException("MediaDesc::Decode - Failed to parse format information");
						}
						ReadBuf.ReadToken(":\r\n", ref strLHS, TMBFLAGS.IGNOREWS);

						strToken = strLHS.ToLower();
						// Cleared so the value read for this attribute does not pick up the name
						// just read.
						strLHS	 = null;

						switch(strToken)
						{
							case "range":
								m_rangeInfo = new Range();
								m_rangeInfo.Decode(ReadBuf);
								break;
                            
							case "ptime":
								ReadBuf.ReadToken("\r\n", ref strLHS, TMBFLAGS.IGNOREWS);
								// Convert.ToUInt32 throws FormatException for a non-numeric value
								// and OverflowException for one out of range, and either ends the
								// whole decode.
								m_nPacketTime = Convert.ToUInt32(strLHS);
								break;

							case "quality":
								ReadBuf.ReadToken("\r\n", ref strLHS, TMBFLAGS.IGNOREWS);
								m_nQuality = Convert.ToUInt32(strLHS);
								break;

							case "fmtp":
							{
								// The payload number comes before the first space and the rest of
								// the line is the parameter text. Every format with a matching ID
								// receives it. If no format matches, the parameters are dropped.
								// The m= line only creates formats below 96, so parameters for 96
								// and above are kept only if their rtpmap line came first.
								int nFmt = 0;
								ReadBuf.ReadToken(" ", ref strLHS, TMBFLAGS.IGNOREWS);
								nFmt = Convert.ToInt32(strLHS);

								ReadBuf.ReadToken("\r\n", ref strLHS, TMBFLAGS.IGNOREWS);

								/*
								 * Need to assign the format paramaters
								*/
								for(int i = 0; i < m_fmtMedia.Count; i++)
								{
									Format objTmp = (Format)m_fmtMedia[i];

									if(objTmp.FormatID == nFmt)
									{
										objTmp.FormatParamaters = strLHS;
									}
								}
							}break;

							case "rtpmap":
							{
		
								bool	fFoundPayload	= false;
								// Format.Decode reads the rest of the rtpmap line into a new
								// object.
								Format fmtTmp			= new Format();
								
								fmtTmp.Decode(ReadBuf);

								for(int i = 0; i < m_fmtMedia.Count; i++)
								{
									Format objFormat = (Format)m_fmtMedia[i];

									if(objFormat.FormatID == fmtTmp.FormatID)
									{
										// Replaces the existing entry rather than updating it. Any
										// FormatParamaters already set on the old object are lost,
										// so an fmtp line must follow its rtpmap to stick.
										m_fmtMedia[i] = fmtTmp;
										fFoundPayload = true;
										break;
									}
								}

								if(fFoundPayload == false)
								{
									// Dynamic payload types (96 and above) are normally added
									// here, since the m= line does not create them.
									m_fmtMedia.Add(fmtTmp);
								}
							}break;

							case "framerate":
								ReadBuf.ReadToken("\r\n", ref strLHS, TMBFLAGS.IGNOREWS);
								m_FrameRate = Convert.ToDouble(strLHS, System.Globalization.CultureInfo.InvariantCulture);
								break;

							case "orient":
								ReadBuf.ReadToken("\r\n", ref strLHS, TMBFLAGS.IGNOREWS);
								// Only the exact lowercase words "seascape" and "landscape" are
								// matched; any other value, including "portrait", becomes
								// portrait.
								if(strLHS == "seascape")
								{
									m_nOrient = SessionAttributeType.SAT_ORIENT_SEASCAPE;
								}
								else if(strLHS == "landscape")
								{
									m_nOrient = SessionAttributeType.SAT_ORIENT_LANDSCAPE;
								}
								else
								{
									m_nOrient = SessionAttributeType.SAT_ORIENT_PORTRAIT;
								}
								break;

							case "recvonly":
								m_fRecvOnly = true;
								break;

							case "sendonly":
								m_fSendOnly = true;
								break;

							case "sendrecv":
								m_fSendRecv = true;
								break;

							case "control":
								ReadBuf.ReadToken("\r\n", ref strLHS, TMBFLAGS.IGNOREWS);
								m_strRtspControl = strLHS;
								break;

							case "sdplang":
								ReadBuf.ReadToken("\r\n", ref strLHS, TMBFLAGS.IGNOREWS);
								
								m_strSdplang = strLHS;
								break;

							case "lang":
								ReadBuf.ReadToken("\r\n", ref strLHS, TMBFLAGS.IGNOREWS);
								m_strLang = strLHS;
								break;

							// Rebuilds the line as "a=name:value" so Encode can write it back.
							// Only the lower-cased name is kept, not the original spelling.
							default:
								ReadBuf.ReadToken("\r\n", ref strLHS, TMBFLAGS.IGNOREWS);
								m_Unparsed.Add("a=" + strToken + ":" + strLHS);
								break;
						}
						break;


                    /*
                     * This option describes the bandwidth requirements and 
                     * modifier to the client about the sesssion being 
                     * described.
                     */
					case 'b':
                    {
						BandWidth objBW = new BandWidth();
						objBW.Decode(ReadBuf);
						m_bandwidthInfo.Add(objBW);
					}break;


                    /*
                     * This option describes the network information that the 
                     * the medium is transported over
                     */
					case 'c':
						m_connInfo = new Connection();
						m_connInfo.Decode(ReadBuf);
						break;


                    /*
                     * This options desribes the methods used to encrypt 
                     * the session.
                     */
					case 'k':
						m_keyInfo = new EncryptKey();
						m_keyInfo.Decode(ReadBuf);
						break;


                    /*
                     * This option describes the general thoughts about the type 
                     * of the data being transmitted.
                     */
					case 'i':
                        if(ReadBuf.AdvanceTo('=', 0) == false)
                        {
                            throw new ArgumentException("MediaDesc::Decode - Failed to parse format information");
                        }
                        ReadBuf.ReadToken("\r\n", ref strLHS, TMBFLAGS.IGNOREWS);
						m_strMdiaDesc = strLHS;
						break;


                    /*
                     * This option describes the type of media the session is 
                     * using.
                     */
					case 'm':
						// Reads the media keyword up to the first space. Matching is case
						// sensitive, so "Audio" is rejected.
						if(ReadBuf.AdvanceTo('=', 0) == false)
						{
							throw new ArgumentException("MediaDesc::Decode - Failed to parse format information");
						}
						ReadBuf.ReadToken(" ", ref strLHS, TMBFLAGS.IGNOREWS);

						switch(strLHS)
						{
							case "video":
							case "audio":
							case "application":
							case "data":
							case "event":
								break;

							default:
								throw new ArgumentException("MediaDesc::Decode - Invlaid Media Type Specified");
						}
						
						// "event" is stored as "data". "application" is also mapped to the data
						// value, but strMedia keeps "application" so the format list below is
						// handled differently.
						if(strLHS.Equals("event") == true)
						{
							strLHS = "data";
						}
						if(strLHS.Equals("application") == true)
						{
							m_nMedia = (SessionAttributeType)SessionDescription.Mapper.StringToValue(
								(ushort)MapType.SAT_MEDIA, "data");
						}
						else
						{
							m_nMedia = (SessionAttributeType)SessionDescription.Mapper.StringToValue(
								(ushort)MapType.SAT_MEDIA, strLHS);
						}
						
						string strMedia		= strLHS;

						// Reads the port field, e.g. "5004" or "5004/2".
						ReadBuf.ReadToken(" ", ref strLHS, TMBFLAGS.IGNOREWS);					
                        // A port written as "a/b" or "a-b" is split at the separator: the part before
                        // goes to the base port and the part after to the port count. A separator at
                        // index 0 falls through to a plain conversion.
                        nSlash = strLHS.IndexOfAny(new char[] { '/', '-' });

                        if(nSlash > 0)
                        {
                            m_nPort    = Convert.ToUInt16(strLHS.Substring(0, nSlash));
                            m_nPortNbr = Convert.ToUInt16(strLHS.Substring(nSlash + 1, strLHS.Length - (nSlash + 1)));
                        }
                        else
                        {
						    // Convert.ToUInt16 throws OverflowException for values above 65535.
						    m_nPort = Convert.ToUInt16(strLHS);
                        }

						ReadBuf.ReadToken(" ", ref strLHS, TMBFLAGS.IGNOREWS);

						// The check ignores case, but the original spelling is what gets passed to
						// the mapper on the next line.
						switch(strLHS.ToUpper())
						{
							case "RTP/AVP":
							case "UDP":
							case "RTP/AVP/TCP":
							case "TCP":
								break;

							default:
								throw new ArgumentException("MediaDesc::Decode - Invlaid Protocol Specified");
						}
						m_nProtocol = (SessionAttributeType)SessionDescription.Mapper.StringToValue(
							(ushort)MapType.SAT_MEDIA, strLHS);
						
						// Reads the rest of the line, which holds the payload format list.
						ReadBuf.ReadToken("\r\n", ref strLHS, TMBFLAGS.IGNOREWS);

						// For application media the listed formats are ignored. A single format 96
						// with encoding name "APPLICATION" is added in their place.
						if(strMedia == "application")
						{
							Format objFormat		= new Format();
							objFormat.FormatID = 96;

							RtpMap	objRtpMap		= new RtpMap();
							objRtpMap.EncodingName	= "APPLICATION";

							objFormat.RTPMapping	= objRtpMap;

							m_fmtMedia.Add(objFormat);
						}
						else
						{
							// Each item must be a decimal number. Example: "0 8 96" adds formats 0
							// and 8 only. 96 is skipped and is expected to be added by a later
							// rtpmap line.
							foreach(string strFtmList in strLHS.Split(' '))
							{	
								string strFormat;
								uint	nFormat;
							
								strFormat	= strFtmList.Trim();
								nFormat		= Convert.ToUInt32(strFormat);

								if (nFormat < 96)
								{
									Format objFormat		= new Format();
									objFormat.FormatID	= nFormat;

									m_fmtMedia.Add(objFormat);
								}
							}
						}
						break;


                    /*
                     * This option describes general time information that 
                     * the session is active or is being used.
                     */
					case 't':
                    {
                        SessionTime objSessTime = new SessionTime();
                        objSessTime.Decode(ReadBuf);
                        m_MediaTimes.Add(objSessTime);
					}break;

                    /*
                     * All unrecognized sections are stored as undefined values
                     * that can be passed up to applications that specially 
                     * handle SDP processing.
                     */
					default:
                        // Unrecognised lines are read from their type letter without skipping to
                        // '=', so the stored text keeps its prefix and Encode can write it back as
                        // is.
                        ReadBuf.ReadToken("\r\n", ref strLHS, TMBFLAGS.IGNOREWS);
						m_Unparsed.Add(strLHS);
						break;
				}
			}while((ReadBuf.Position < ReadBuf.TextStream.Length) &&
				   (Convert.ToChar(ReadBuf.TextReader.PeekChar()) != 'm'));
		}
	}
}
