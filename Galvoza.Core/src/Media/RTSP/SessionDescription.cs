/*
 * Holds a session description as typed fields and lists, fills it from a TextMsgBuffer line by
 * line in Decode, and writes it back in a fixed line order in Encode. The static constructor
 * builds a table of string.Format line templates keyed by SessionDescriptionType. It also loads a
 * shared StringMapper that Encode uses to look up attribute names by number. Decode dispatches on
 * the first character of each line, reading simple values itself and handing origin, connection,
 * bandwidth, key, time, range and media lines to those types' own Decode methods. Lines it does
 * not recognise are kept as text so Encode can write them out again, and WriteToFile runs Encode
 * into a fresh buffer and saves the bytes.
 */
namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// An instance is not tied to a buffer, so it can be filled either by Decode or by the setters
	/// and Add methods and then encoded.
	/// </summary>
	public class SessionDescription : ISessionDescriptor
	{
		/// <summary>
		/// Shared by all instances and set once in the static constructor; Encode reads attribute
		/// names from it with ValueToString.
		/// </summary>
		private static Galvoza.Core.Utilities.StringMapper m_StringMapper;
		/// <summary>
		/// Encode casts each looked-up entry to string, so every SessionDescriptionType that Encode
		/// asks for must be added in the static constructor.
		/// </summary>
		private static Galvoza.Core.Utilities.Hashlist m_DescriptionTypes = new Galvoza.Core.Utilities.Hashlist();

		/// <summary>
		/// Encode throws ArgumentException while this is null, after the version line has already
		/// gone into the buffer.
		/// </summary>
		private Origin m_originInformation = null;
		/// <summary>
		/// Set from a 'v=' line by Decode; Encode writes the fixed 'v=0' template and does not read
		/// this value.
		/// </summary>
		private uint   m_nVersion = 0;
		/// <summary>
		/// Holds boxed ulong values; Encode unboxes each entry as ulong, so an entry of any other
		/// type makes it throw InvalidCastException.
		/// </summary>
		private System.Collections.ArrayList m_arrCategoryInfo = new System.Collections.ArrayList();

		//	Required fields
		private string m_strSessionName    = null;
		/// <summary>
		/// Filled from the 'i=' line and written back with the SD_INFORMATION template.
		/// </summary>
		private string m_strSessionDescription = null;
		/// <summary>
		/// Filled from the 'u=' line and written back with the SD_URI template.
		/// </summary>
		private string m_strUri            = null;

		/// <summary>
		/// One string per comma-separated item of an 'a=x-params' line; Encode joins them again
		/// with commas into one line.
		/// </summary>
		private System.Collections.ArrayList m_arrParams   = new System.Collections.ArrayList();
		/// <summary>
		/// Same shape as the params list but for 'a=x-controls'; this is separate from the single
		/// 'a=control' value in m_strRtspControl.
		/// </summary>
		private System.Collections.ArrayList m_arrControl   = new System.Collections.ArrayList();
		/// <summary>
		/// Raw text after 'p=' for each phone line; Encode prefixes 'p=' and writes it unchanged.
		/// </summary>
		private System.Collections.ArrayList m_PhoneList    = new System.Collections.ArrayList();
		/// <summary>
		/// Raw text after 'e=' for each email line; Encode requires every entry to contain '@'.
		/// </summary>
		private System.Collections.ArrayList m_EmailList    = new System.Collections.ArrayList();

		/// <summary>
		/// Only the last 'c=' line decoded is kept, because each one replaces the previous
		/// Connection.
		/// </summary>
		private Connection m_SessionConnect = null;

		/// <summary>
		/// Set by an 'a=range' attribute, whose value Range.Decode reads from the buffer.
		/// </summary>
		private Range m_SessionRange = null;

		//	Allowable but not required fields
		System.Collections.ArrayList m_arrSessionBandwidth = new System.Collections.ArrayList();
		
		/// <summary>
		/// Only the last 'k=' line decoded is kept.
		/// </summary>
		private Galvoza.Core.Media.RTSP.EncryptKey m_Key = null;

		//	attribute types
		string m_strSourceCapabilities = null;
		/// <summary>
		/// Each of these attribute strings stays null until its attribute is decoded or set, and
		/// Encode writes a line only for the non-null ones.
		/// </summary>
		string m_strKeywd = null;
		string m_strTool  = null;
		string m_strCharset = null;
		string m_strSdplang = null;
		string m_strLang = null;
		string m_strRtspControl = null;
		string m_strEtag = null;

		/// <summary>
		/// SessionTime objects, one per 't=' line, encoded in list order.
		/// </summary>
		System.Collections.ArrayList m_arrTimeDesc        = new System.Collections.ArrayList();
		System.Collections.ArrayList m_arrMediaDesc       = new System.Collections.ArrayList();
		/// <summary>
		/// Lines Decode does not map to a field, stored with their 'x=' style prefix so Encode can
		/// write them back verbatim.
		/// </summary>
		System.Collections.ArrayList m_Unparsed           = new System.Collections.ArrayList();

		
		/// <summary>
		/// Set from an 'a=type' attribute.
		/// </summary>
		private string m_strConfType = null;
		/// <summary>
		/// The three direction flags are independent: Decode sets each one it sees and Encode
		/// writes a line for every one that is true, so more than one can be emitted.
		/// </summary>
		private bool	m_fRecvOnly  = false;
		private bool	m_fSendRecv  = false;
		private bool	m_fSendOnly  = false;

		/// <summary>
		/// Runs once before the class is first used, so both tables are ready before any Encode; an
		/// exception while loading the map tables surfaces as a TypeInitializationException on that
		/// first use.
		/// </summary>
		static SessionDescription()
		{
			// Templates take string.Format arguments; for example SD_ATTRIBUTE_VALUE with
			// 'x-params' and 'a,b' gives 'a=x-params:a,b'.
			m_DescriptionTypes.Add( SessionDescriptionType.SD_ADJUSTMENT_TIME    , "z={0}" );

			//	Attributes
			m_DescriptionTypes.Add( SessionDescriptionType.SD_ATTRIBUTE          , "a={0}" );
			m_DescriptionTypes.Add( SessionDescriptionType.SD_ATTRIBUTE_VALUE    , "a={0}:{1}" );

			m_DescriptionTypes.Add( SessionDescriptionType.SD_BANDWIDTH          , "b={0}:{1}" );
			// Encode in this class writes phone lines directly rather than through
			// SD_PHONE_NUMBER, and leaves origin and connection lines to Origin.Encode and
			// Connection.Encode.
			m_DescriptionTypes.Add( SessionDescriptionType.SD_CONNECTION         , "c=IN IP4 {0}" );
			m_DescriptionTypes.Add( SessionDescriptionType.SD_EMAIL              , "e={0} <{1}>" );

			m_DescriptionTypes.Add( SessionDescriptionType.SD_ENCRYPTION_KEY     , "k={0}" );
			m_DescriptionTypes.Add( SessionDescriptionType.SD_ENCRYPTION_KEY_VALUE, "k={0}:{1}" );

			m_DescriptionTypes.Add( SessionDescriptionType.SD_INFORMATION        , "i={0}" );
			m_DescriptionTypes.Add( SessionDescriptionType.SD_MEDIA              , "m={0} {1} {2} {3}" );
			m_DescriptionTypes.Add( SessionDescriptionType.SD_ORIGIN             , "o={0} {1} {2} IN IP4 {3}" );
			m_DescriptionTypes.Add( SessionDescriptionType.SD_PHONE_NUMBER       , "p=+{0}-{1}-{2}-{3}" );
			// This template has no placeholder, so the version line Encode writes is always 'v=0'.
			m_DescriptionTypes.Add( SessionDescriptionType.SD_PROTOCOL_VERSION   , "v=0" );
			m_DescriptionTypes.Add( SessionDescriptionType.SD_REPEAT_TIME        , "r={0} {1}" );
			m_DescriptionTypes.Add( SessionDescriptionType.SD_SESSION_NAME       , "s={0}" );
			m_DescriptionTypes.Add( SessionDescriptionType.SD_TIME               , "t={0} {1}" );
			m_DescriptionTypes.Add( SessionDescriptionType.SD_URI                , "u={0}" );

			//	Attribute lookup needs to be initialized once at the start.
			m_StringMapper = new Galvoza.Core.Utilities.StringMapper();
			// The map is registered under MapType.SAT_MEDIA, the id that every ValueToString call
			// in Encode passes.
			Galvoza.Core.Utilities.Map map1 = new Galvoza.Core.Utilities.Map( (ushort)MapType.SAT_MEDIA, "Galvoza.Core.Messaging.WebMsgFiles.SampleDescription.wmm" );
			// Maps are added before LoadMapTables runs; the ValueToString calls in Encode depend
			// on the tables having been loaded here.
			m_StringMapper.AddMap( map1 );
			m_StringMapper.LoadMapTables();
		}
		
		/// <summary>
		/// Returns the static field that every instance reads its templates from.
		/// </summary>
		public static Galvoza.Core.Utilities.Hashlist DescriptionTypes 
		{
			get{ return m_DescriptionTypes; }
		}

		public static Galvoza.Core.Utilities.StringMapper Mapper
		{
			get { return m_StringMapper; }
		}

		/// <summary>
		/// Returns the instance itself; Encode locks on it, so a caller that locks the same object
		/// while changing fields keeps those changes from interleaving with an encode.
		/// </summary>
		public object SyncRoot
		{
			get
			{
				return this;
			}
		}


		public Origin OriginInformation
		{
			get { return m_originInformation; }
			set { m_originInformation = value;}
		}

		public uint Version
		{
			get{ return m_nVersion;}
			set{ m_nVersion = value;}
		}

		/// <summary>
		/// The list setters swap the reference held here; setting any list to null makes later Add
		/// calls and Encode throw NullReferenceException.
		/// </summary>
		public System.Collections.ArrayList CategoryInformation
		{
			get{ return m_arrCategoryInfo; }
			set{ m_arrCategoryInfo = value; }
		}
		
		public string SessionName
		{
			get{return m_strSessionName;}
			set{m_strSessionName = value;}
		}

		public string SessionDescriptionString
		{
			get{ return m_strSessionDescription;}
			set{ m_strSessionDescription = value; }
		}

		public string SessionDescriptionURI
		{
			get{ return m_strUri; }
			set{ m_strUri = value; }
		}

		public string SourceCapabilities
		{
			get{ return m_strSourceCapabilities; }
			set{ m_strSourceCapabilities = value; }
		}

		public System.Collections.ArrayList PhoneList
		{
			get{ return m_PhoneList;}
			set{ m_PhoneList = value;}
		}

		public System.Collections.ArrayList EMailList
		{
			get{ return m_EmailList;}
			set{ m_EmailList = value;}
		}

		public System.Collections.ArrayList Params
		{
			get { return m_arrParams; }
			set { m_arrParams = value; }
		}

		public System.Collections.ArrayList Controls
		{
			get { return m_arrControl; }
			set { m_arrControl = value; }
		}
		
		public Galvoza.Core.Media.RTSP.Connection SessionConnect
		{
			get{ return m_SessionConnect; }
			set{ m_SessionConnect = value; }
		}

		public Galvoza.Core.Media.RTSP.Range SessionRange
		{
			get { return m_SessionRange; }
			set { m_SessionRange = value; }
		}

		public System.Collections.ArrayList SessionBandwidth
		{
			get{ return m_arrSessionBandwidth; }
			set{ m_arrSessionBandwidth = value; }
		}

		public Galvoza.Core.Media.RTSP.EncryptKey EncryptionKey 
		{
			get { return m_Key; }
			set { m_Key = value; }
		}

		public string Keywords
		{
			get { return m_strKeywd; }
			set { m_strKeywd = value; }
		}

		public string Tool
		{
			get { return m_strTool; }
			set { m_strTool = value; }
		}

		public string Charset
		{
			get { return m_strCharset; }
			set { m_strCharset = value; }
		}
		public string SdpLanguage
		{
			get { return m_strSdplang; }
			set { m_strSdplang = value; }
		}

		public string MediaLanguage
		{
			get { return m_strLang; }
			set { m_strLang = value; }
		}

		/// <summary>
		/// Encode takes this attribute's name from the mapper, while Decode matches the literal
		/// 'control'.
		/// </summary>
		public string RtspControl
		{
			get { return m_strRtspControl; }
			set { m_strRtspControl = value; }
		}
		
		public string ETag
		{
			get { return m_strEtag; }
			set{ m_strEtag = value; }
		}

		public System.Collections.ArrayList SessionTimes
		{
			get { return m_arrTimeDesc; }
			set { m_arrTimeDesc = value; }
		}

		public System.Collections.ArrayList MediaDescriptions
		{
			get{ return m_arrMediaDesc; }
			set{ m_arrMediaDesc = value; }
		}

		public System.Collections.ArrayList UnparsedData
		{
			get{ return m_Unparsed; }
			set{ m_Unparsed = value; }
		}

		public string ConferenceType
		{
			get { return m_strConfType; }
			set { m_strConfType = value; }
		}
		
		public bool RecvOnly
		{
			get{ return m_fRecvOnly; }
			set{ m_fRecvOnly = value; }
		}

		public bool SendRecv
		{
			get{ return m_fSendRecv; }
			set{ m_fSendRecv = value; }
		}

		public bool SendOnly
		{
			get{ return m_fSendOnly; }
			set{ m_fSendOnly = value; }
		}

		/// <summary>
		/// Stores the value boxed as ulong, the type Encode unboxes to.
		/// </summary>
		public void AddCategory( ulong nCat )
		{
			m_arrCategoryInfo.Add( nCat );
		}

		/// <summary>
		/// No check for '@' happens here; Encode throws ArgumentException for an entry without one.
		/// </summary>
		public void AddEmail( string strEMail )
		{
			m_EmailList.Add( strEMail );
		}
		
		public void AddParameter( string strParam )
		{
			m_arrParams.Add( strParam );
		}

		public void AddControl( string strControl )
		{
			m_arrControl.Add( strControl );
		}

		/// <summary>
		/// Stored as given; Encode writes it after 'p=' with no formatting.
		/// </summary>
		public void AddPhoneNumber( string strPhone )
		{
			m_PhoneList.Add( strPhone );	
		}

		/// <summary>
		/// Media descriptions are encoded after all session-level lines, in the order added.
		/// </summary>
		public void AddMediaDescription( MediaDesc objMD )
		{
			m_arrMediaDesc.Add( objMD );	
		}

		public void AddUnparsedString( string strUnparsed )
		{
			m_Unparsed.Add( strUnparsed );
		}

		public void AddSessionTime( SessionTime objST )
		{
			m_arrTimeDesc.Add( objST );
		}

		public void AddSessionBandwidth( BandWidth objBW )
		{
			m_arrSessionBandwidth.Add( objBW );
		}

		//	Wire format functions
		public void WriteToFile( string strFileName )
		{
			// Encoding runs before the file is opened, so if Encode throws, no file is created or
			// overwritten.
			Galvoza.Core.Utilities.TextMsgBuffer Buf = new Galvoza.Core.Utilities.TextMsgBuffer();

			//	Encode the session description into the buffer
			this.Encode( Buf );

			//	Open the file and get it's stream
			System.IO.FileStream fsOut = new System.IO.FileStream( strFileName, System.IO.FileMode.Create );
			// FileMode.Create truncates an existing file, and Buf.Buffer.Length bytes are written
			// starting at index 0.
			fsOut.Write( Buf.Buffer, 0, Buf.Buffer.Length );
			fsOut.Close();

			//	Destroy the message representation
			Buf.Dispose();
		}

		/// <summary>
		/// Loops until the buffer position reaches the stream length, and the body runs at least
		/// once. Each pass peeks the first character of a line without consuming it. It then either
		/// skips to '=' and reads the rest of the line itself, or hands the line to a child type's
		/// Decode.
		/// </summary>
		public void Decode( Galvoza.Core.Utilities.TextMsgBuffer ReadBuf )
		{
			char cChar = (char)0;
			string strLine = null;

			string strAttribute = null;

			do
			{
				//	Decode the current byte
				cChar = System.Convert.ToChar( ReadBuf.TextReader.PeekChar() );

				// Cases that call a child Decode do not move the position themselves, so that
				// child must consume its line or the loop would peek the same character again.
				switch( cChar )
				{
					case 'a':
						//	Attribute parsing
						if( ReadBuf.AdvanceTo( '=', 0 ) == false ) throw new System.ArgumentException( "SessionDesc::Decode - Failed to parse format information" );
						//	Read the attributes here
						ReadBuf.ReadToken( ":\r\n", ref strLine, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS );
						// Lower-casing makes the name match below case-insensitive, and attributes
						// that fall to the default case are stored with this lowered name.
						strAttribute = strLine.ToLower();
						// Cleared so the value cases below start from null instead of holding the
						// attribute name.
						strLine = null;
						//	We need to lower case this, because it has been
						//	lower cased at the decode.
						switch( strAttribute )
						{
							//	Regular wire protocol stuff
							case "x-params":
								ReadBuf.ReadToken( "\r\n", ref strLine, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS );
								if( strLine != null )
								{
									// For 'a=x-params:p1,p2' this adds 'p1' and 'p2'; Split does
									// not trim, so a space after a comma stays at the front of the
									// next item.
									string[] arrBreak = strLine.Split( new char[]{ ',' } );
									for( int i = 0; i < arrBreak.Length; i++ )
									{
										m_arrParams.Add( arrBreak[ i ] );
									}
								}
								break;
							case "x-controls":
								ReadBuf.ReadToken( "\r\n", ref strLine, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS );
								if( strLine != null )
								{
									string[] arrBreak = strLine.Split( new char[]{ ',' } );
									for( int i = 0; i < arrBreak.Length; i++ )
									{
										m_arrControl.Add( arrBreak[ i ] );
									}
								}
								break;
							case "range":
								// Range.Decode continues from the position left after the
								// attribute name was read.
								m_SessionRange = new Galvoza.Core.Media.RTSP.Range();
								m_SessionRange.Decode( ReadBuf );
								break;
							case "cat":
								ReadBuf.ReadToken( "\r\n", ref strLine, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS );
								if( strLine != null )
								{
									// For 'a=cat:1.2.3' this adds 1, 2 and 3; Convert.ToUInt64
									// throws FormatException on a non-numeric part, leaving the
									// parts already added in the list.
									string[] arrBreak = strLine.Split( new char[]{ '.' } );
									for( int i = 0; i < arrBreak.Length; i++ )
									{
										m_arrCategoryInfo.Add( System.Convert.ToUInt64( arrBreak[ i ] ) );
									}
								}
								break;
							case "keywds":
								ReadBuf.ReadToken( "\r\n", ref strLine, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS );
								m_strKeywd = strLine;
								break;
							case "x-sourcecaps":
								ReadBuf.ReadToken( "\r\n", ref strLine, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS );
								m_strSourceCapabilities = strLine;
								break;
							case "charset":
								ReadBuf.ReadToken( "\r\n", ref strLine, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS );
								m_strCharset = strLine;
								break;
							case "recvonly":
								// Flag attributes carry no value, so nothing more is read for them
								// here.
								m_fRecvOnly = true;
								break;
							case "sendonly":
								m_fSendOnly = true;
								break;
							case "sendrecv":
								m_fSendRecv = true;
								break;
							case "control":
								ReadBuf.ReadToken( "\r\n", ref strLine, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS );
								m_strRtspControl = strLine;
								break;
							case "sdplang":
								ReadBuf.ReadToken( "\r\n", ref strLine, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS );
								m_strSdplang = strLine;
								break;
							case "lang":
								ReadBuf.ReadToken( "\r\n", ref strLine, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS );
								m_strLang = strLine;
								break;
							case "tool":
								ReadBuf.ReadToken( "\r\n", ref strLine, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS );
								m_strTool = strLine;
								break;
							case "etag":
								ReadBuf.ReadToken( "\r\n", ref strLine, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS );
								m_strEtag = strLine;
								break;
							case "type":
								ReadBuf.ReadToken( "\r\n", ref strLine, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS );
								m_strConfType = strLine;
								break;
							default:
								//	Get the information in the tag
								strLine = null;
								// Kept as 'a=' plus the lowered name, ':' and the value, so
								// 'a=X-Foo:bar' is stored as 'a=x-foo:bar' and re-emitted in that
								// form.
								ReadBuf.ReadToken( "\r\n", ref strLine, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS );
								m_Unparsed.Add( "a=" + strAttribute + ":" +  strLine );
								break;
						}
						break;
					case 'o':
						//	READ THE ORIGIN
						m_originInformation = new Galvoza.Core.Media.RTSP.Origin();
						m_originInformation.Decode( ReadBuf );
						break;
					case 'b':
						//	Bandwidth parsing
						Galvoza.Core.Media.RTSP.BandWidth bwInfo = new Galvoza.Core.Media.RTSP.BandWidth();
						bwInfo.Decode( ReadBuf );
						m_arrSessionBandwidth.Add( bwInfo );
						break;
					case 'c':
						//	READ THE CONNECT OPTION
						m_SessionConnect = new Galvoza.Core.Media.RTSP.Connection();
						m_SessionConnect.Decode( ReadBuf );
						break;
					case 's':
						//	Get the information in the tag
						if( ReadBuf.AdvanceTo( '=', 0 ) == false ) throw new System.ArgumentException( "SessionDesc::Decode - Failed to parse format information" );
						//	Read the attributes here
						ReadBuf.ReadToken( "\r\n", ref strLine, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS );
						// A later 's=' line replaces an earlier name.
						m_strSessionName = strLine;
						break;
					case 'e':
						//	Get the information in the tag
						if( ReadBuf.AdvanceTo( '=', 0 ) == false ) throw new System.ArgumentException( "SessionDesc::Decode - Failed to parse format information" );
						//	Read the attributes here
						ReadBuf.ReadToken( "\r\n", ref strLine, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS );
						// The whole text after '=' is kept, so Encode's '@' split later runs on
						// that full text.
						m_EmailList.Add( strLine );
						break;
					case 'p':
						//	Get the information in the tag
						if( ReadBuf.AdvanceTo( '=', 0 ) == false ) throw new System.ArgumentException( "SessionDesc::Decode - Failed to parse format information" );
						//	Read the attributes here
						ReadBuf.ReadToken( "\r\n", ref strLine, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS );
						m_PhoneList.Add( strLine );
						break;
					case 'k':
						//	Get the information in the tag
						m_Key = new EncryptKey();
						m_Key.Decode( ReadBuf );

						break;
					case 'i':
						//	Get the information in the tag
						if( ReadBuf.AdvanceTo( '=', 0 ) == false ) throw new System.ArgumentException( "SessionDesc::Decode - Failed to parse format information" );
						//	Read the attributes here
						ReadBuf.ReadToken( "\r\n", ref strLine, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS );
						m_strSessionDescription = strLine;
						break;
					case 'u':
						//	Get the information in the tag
						if( ReadBuf.AdvanceTo( '=', 0 ) == false ) throw new System.ArgumentException( "SessionDesc::Decode - Failed to parse format information" );
						//	Read the attributes here
						ReadBuf.ReadToken( "\r\n", ref strLine, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS );
						m_strUri = strLine;
						break;
					case 'm':
						//	Get the media information
						Galvoza.Core.Media.RTSP.MediaDesc md = new MediaDesc();
						md.Decode( ReadBuf );
						m_arrMediaDesc.Add( md );
						break;
					case 'v':
						//	Get the information in the tag
						if( ReadBuf.AdvanceTo( '=', 0 ) == false ) throw new System.ArgumentException( "SessionDesc::Decode - Failed to parse format information" );
						//	Read the attributes here
						ReadBuf.ReadToken( "\r\n", ref strLine, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS );
						// Convert.ToUInt32 throws FormatException if the text is not a number and
						// returns 0 for a null string.
						m_nVersion = System.Convert.ToUInt32( strLine );
						break;
					case 't':
						// Each 't=' line adds a new SessionTime to the list.
						SessionTime timePeriod = new SessionTime();
						timePeriod.Decode( ReadBuf );
						m_arrTimeDesc.Add( timePeriod );
						break;
					default:
						//	Get the information in the tag
						if( ReadBuf.AdvanceTo( '=', 0 ) == false ) throw new System.ArgumentException( "SessionDesc::Decode - Failed to parse format information" );
						//	Read the attributes here
						ReadBuf.ReadToken( "\r\n", ref strLine, Galvoza.Core.Utilities.TMBFLAGS.IGNOREWS );
						// Line types with no case above keep their letter, so a 'z=' or 'r=' line
						// lands here as 'z=' or 'r=' plus its value.
						m_Unparsed.Add( cChar + "=" + strLine );
						break;
				}
			}while( ReadBuf.Position < ReadBuf.TextStream.Length );
		}

		/// <summary>
		/// Writes lines in a fixed order: version, origin, name, information, URI, emails, phones,
		/// x-params, x-controls, connection, bandwidths, times and key. The attribute lines follow,
		/// then range, the direction flags, unparsed lines and finally the media descriptions. Null
		/// strings, false flags and empty lists write nothing. A throw partway through leaves the
		/// earlier lines in the buffer.
		/// </summary>
		public void Encode( Galvoza.Core.Utilities.TextMsgBuffer Buf )
		{
			string strValue = null;

			lock( SyncRoot )
			{
				//	Version first
				Buf.WriteText( (string)m_DescriptionTypes[ SessionDescriptionType.SD_PROTOCOL_VERSION ], Galvoza.Core.Utilities.TMBEOL.CRLF );

				//	Required fields
				if( m_originInformation == null ) throw new System.ArgumentException( "SessionDescription::Encode - No Origin information provided");
				m_originInformation.Encode( Buf );

				if( m_strSessionName != null )
				{
					strValue = string.Format( (string)m_DescriptionTypes[ SessionDescriptionType.SD_SESSION_NAME ], m_strSessionName );
					Buf.WriteText( strValue, Galvoza.Core.Utilities.TMBEOL.CRLF );
				}
				
				if( m_strSessionDescription != null )
				{
					strValue = string.Format( (string)m_DescriptionTypes[ SessionDescriptionType.SD_INFORMATION ], m_strSessionDescription );
					Buf.WriteText( strValue, Galvoza.Core.Utilities.TMBEOL.CRLF );
				}

				if( m_strUri != null )
				{
					strValue = string.Format( (string)m_DescriptionTypes[ SessionDescriptionType.SD_URI ], m_strUri );
					Buf.WriteText( strValue, Galvoza.Core.Utilities.TMBEOL.CRLF );
				}

				// The text before the first '@' becomes the display name and the whole entry goes
				// in angle brackets: an entry 'n@h' yields 'e=n <n@h>'.
				for( int i = 0; i < m_EmailList.Count; i++ )
				{
					string strEmail = (string)m_EmailList[ i ];
					int nIndex      = strEmail.IndexOf( "@" );
					if( nIndex < 0 ) throw new System.ArgumentException( "SDP:Encode - Badly Formaed e-mail address" );

					string strName  = strEmail.Substring( 0, nIndex );

					strValue = string.Format( (string)m_DescriptionTypes[ SessionDescriptionType.SD_EMAIL ], strName, strEmail );
					Buf.WriteText( strValue, Galvoza.Core.Utilities.TMBEOL.CRLF );
				}

				for( int i = 0; i < m_PhoneList.Count; i++ )
				{
					string strPhone = (string)m_PhoneList[ i ];

					strValue = "p=" + strPhone;
					Buf.WriteText( strValue, Galvoza.Core.Utilities.TMBEOL.CRLF );
				}

				strValue = null;
				// Appends a comma after every item but the last, so ['a','b'] gives 'a,b'; for an
				// empty list strValue stays null and the line is skipped.
				for( int i = 0; i < m_arrParams.Count; i++ )
				{
					strValue += (string)m_arrParams[ i ];
					if( i != m_arrParams.Count - 1 ) strValue += ",";
				}

				//	Write out any Param's
				if( strValue != null)
				{
					strValue = string.Format( (string)m_DescriptionTypes[ SessionDescriptionType.SD_ATTRIBUTE_VALUE ], "x-params", strValue );
					Buf.WriteText( strValue, Galvoza.Core.Utilities.TMBEOL.CRLF );
				}

				strValue = null;
				// Same join as for params, written as an 'x-controls' attribute.
				for( int i = 0; i < m_arrControl.Count; i++ )
				{
					strValue += (string)m_arrControl[ i ];
					if( i != m_arrControl.Count - 1 ) strValue += ",";
				}

				//	Write out the Control objects
				if( strValue != null)
				{
					strValue = string.Format( (string)m_DescriptionTypes[ SessionDescriptionType.SD_ATTRIBUTE_VALUE ], "x-controls", strValue );
					Buf.WriteText( strValue, Galvoza.Core.Utilities.TMBEOL.CRLF );
				}

				//	Optional fields
				if( m_SessionConnect != null )
				{
					m_SessionConnect.Encode( Buf );
				}

				// Each BandWidth writes its own line, in list order.
				for( int i = 0; i < m_arrSessionBandwidth.Count; i++ )
				{
					((BandWidth)m_arrSessionBandwidth[ i ]).Encode( Buf );
				}

				for( int i = 0; i < m_arrTimeDesc.Count; i++ )
				{
					((SessionTime)m_arrTimeDesc[ i ]).Encode( Buf );
				}

				//	Attributes
				if( m_Key != null ) m_Key.Encode( Buf );

				if( m_strRtspControl != null )
				{
					// The attribute name comes from the shared mapper by this id rather than from
					// a literal, so the text written is whatever the loaded map holds for it.
					string strAttribute = m_StringMapper.ValueToString( 1, 12 );
					strValue = string.Format( (string)m_DescriptionTypes[ SessionDescriptionType.SD_ATTRIBUTE_VALUE ], strAttribute, m_strRtspControl );
					Buf.WriteText( strValue, Galvoza.Core.Utilities.TMBEOL.CRLF );
				}

				// Builds one line across the loop. The first entry opens it with the mapped
				// attribute name, each later entry appends '.n', and the line is written at the
				// last entry. So [1,2,3] gives the mapped name with value '1.2.3', and an empty
				// list writes nothing.
				for( int i = 0; i < m_arrCategoryInfo.Count; i++ )
				{
					ulong nCat = (ulong)m_arrCategoryInfo[ i ];
					if( i == 0 )
					{
						string strAttribute = m_StringMapper.ValueToString( 1, 17 );
						strValue = string.Format( (string)m_DescriptionTypes[ SessionDescriptionType.SD_ATTRIBUTE_VALUE ], strAttribute, nCat );
					}
					else
					{
						strValue += string.Format( ".{0}", nCat );
					}
					if( i == m_arrCategoryInfo.Count - 1 ) Buf.WriteText( strValue, Galvoza.Core.Utilities.TMBEOL.CRLF );
				}

				if( m_strKeywd != null )
				{
					string strAttribute = m_StringMapper.ValueToString( 1, 18);
					strValue = string.Format( (string)m_DescriptionTypes[ SessionDescriptionType.SD_ATTRIBUTE_VALUE ], strAttribute, m_strKeywd );
					Buf.WriteText( strValue, Galvoza.Core.Utilities.TMBEOL.CRLF );
				}

				if( m_strConfType != null )
				{
					string strAttribute = m_StringMapper.ValueToString( 1, 25);
					strValue = string.Format( (string)m_DescriptionTypes[ SessionDescriptionType.SD_ATTRIBUTE_VALUE ], strAttribute, m_strConfType );
					Buf.WriteText( strValue, Galvoza.Core.Utilities.TMBEOL.CRLF );
				}

				if( m_strTool != null )
				{
					string strAttribute = m_StringMapper.ValueToString( 1, 19 );
					strValue = string.Format( (string)m_DescriptionTypes[ SessionDescriptionType.SD_ATTRIBUTE_VALUE ], strAttribute, m_strTool );
					Buf.WriteText( strValue, Galvoza.Core.Utilities.TMBEOL.CRLF );
				}

				if( m_strCharset != null )
				{
					string strAttribute = m_StringMapper.ValueToString( 1, 26 );
					strValue = string.Format( (string)m_DescriptionTypes[ SessionDescriptionType.SD_ATTRIBUTE_VALUE ], strAttribute, m_strCharset );
					Buf.WriteText( strValue, Galvoza.Core.Utilities.TMBEOL.CRLF );
				}

				if( m_strSdplang != null )
				{
					string strAttribute = m_StringMapper.ValueToString( 1, 27 );
					strValue = string.Format( (string)m_DescriptionTypes[ SessionDescriptionType.SD_ATTRIBUTE_VALUE ], strAttribute, m_strSdplang );
					Buf.WriteText( strValue, Galvoza.Core.Utilities.TMBEOL.CRLF );
				}

				if( m_strLang != null )
				{
					string strAttribute = m_StringMapper.ValueToString( 1, 28 );
					strValue = string.Format( (string)m_DescriptionTypes[ SessionDescriptionType.SD_ATTRIBUTE_VALUE ], strAttribute, m_strLang );
					Buf.WriteText( strValue, Galvoza.Core.Utilities.TMBEOL.CRLF );
				}

				if( m_strEtag != null )
				{
					string strAttribute = m_StringMapper.ValueToString( 1, 40 );
					strValue = string.Format( (string)m_DescriptionTypes[ SessionDescriptionType.SD_ATTRIBUTE_VALUE ], strAttribute, m_strEtag );
					Buf.WriteText( strValue, Galvoza.Core.Utilities.TMBEOL.CRLF );
				}

				if( m_strSourceCapabilities != null )
				{
					string strAttribute = m_StringMapper.ValueToString( 1, 44 );
					strValue = string.Format( (string)m_DescriptionTypes[ SessionDescriptionType.SD_ATTRIBUTE_VALUE ], strAttribute, m_strSourceCapabilities );
					Buf.WriteText( strValue, Galvoza.Core.Utilities.TMBEOL.CRLF );
				}

				// The range line is written after the source-capability attribute and before the
				// direction flags.
				if( m_SessionRange != null ) { m_SessionRange.Encode( Buf ); }

				// Flag attributes use the valueless SD_ATTRIBUTE template, giving 'a=' plus the
				// mapped name.
				if( m_fRecvOnly == true )
				{
					string strAttribute = m_StringMapper.ValueToString( 1, 21 );
					strValue = string.Format( (string)m_DescriptionTypes[ SessionDescriptionType.SD_ATTRIBUTE ], strAttribute );
					Buf.WriteText( strValue, Galvoza.Core.Utilities.TMBEOL.CRLF );
				}

				if( m_fSendOnly == true )
				{
					string strAttribute = m_StringMapper.ValueToString( 1, 23);
					strValue = string.Format( (string)m_DescriptionTypes[ SessionDescriptionType.SD_ATTRIBUTE ], strAttribute );
					Buf.WriteText( strValue, Galvoza.Core.Utilities.TMBEOL.CRLF );
				}

				if( m_fSendRecv == true )
				{
					string strAttribute = m_StringMapper.ValueToString( 1, 22 );
					strValue = string.Format( (string)m_DescriptionTypes[ SessionDescriptionType.SD_ATTRIBUTE ], strAttribute );
					Buf.WriteText( strValue, Galvoza.Core.Utilities.TMBEOL.CRLF );
				}

				// Unparsed entries already carry their prefix, so they are written unchanged.
				for( int i = 0; i < m_Unparsed.Count; i++ )
				{
					Buf.WriteText( (string)m_Unparsed[ i ], Galvoza.Core.Utilities.TMBEOL.CRLF );
				}

				//	Encode Media Objects last
				for( int i = 0; i < m_arrMediaDesc.Count; i++ )
				{
					((MediaDesc)m_arrMediaDesc[ i ]).Encode( Buf );
				}
			}
		}
	}
}
