/*
 * Holds the connection parameters of one media stream: method, media type, status, protocol,
 * ports, two addresses, coding, resolution and bandwidth. Most properties read or write their
 * backing field unchanged. The two address properties convert between IPAddress and a packed
 * UInt32. The static constructor registers the type with BinaryMessage, and GetMessageID returns a
 * fixed value.
 */
using System;
using System.Text;
using System.Net;

using Galvoza.Core.Messaging;


namespace Galvoza.Lorvalia {
  // Description of the media properties with which the client can be connected to the galvoza.lorvalia or 
  // with which the client can connect to the galvoza.lorvalia.
  // 
  [MessageKey(typeof(RcpMediaDesc))]
  public class RcpMediaDesc : BinaryMessage
  {

    #region Variables

    private RCP_METHOD m_method;
    private RCP_MEDIA m_media;
    private RCP_STATUS m_status;
    private byte m_reverse;
    private UInt32 m_reserved2;

    private RCP_MEP m_protocol;
    private byte m_flags;
    private UInt16 m_mtaPort;
    private UInt32 m_mtaAddress;
    private byte m_coder;
    private byte m_line;
    private UInt16 m_mctaPort;
    private UInt32 m_mctaAddress;
    private RCP_MEDIA_ENCODING m_coding;
    private RCP_MEDIA_RESOLUTION m_resolution;
    private UInt16 m_reserved3;
    private UInt16 m_bandwidth;

    #endregion // Variables


    public RCP_METHOD Method
    {
      get { return m_method; }
      set { m_method = value; }
    }
    public RCP_MEDIA MediaType
    {
      get { return m_media; }
      set { m_media = value; }
    }
    public RCP_STATUS Status
    {
      get { return m_status; }
      set { m_status = value; }
    }
    public byte ReverseLogin
    {
      get { return m_reverse; }
      set { m_reverse = value; }
    }
    public UInt32 Reserved2
    {
      get { return m_reserved2; }
      set { m_reserved2 = value; }
    }
    public RCP_MEP Protocol
    {
      get { return m_protocol; }
      set { m_protocol = value; }
    }
    public byte Flags
    {
      get { return m_flags; }
      set { m_flags = value; }
    }
    public UInt16 MTAPort
    {
      get { return m_mtaPort; }
      set { m_mtaPort = value; }
    }
    public IPAddress MTAAddress
    {
      get { byte[] b = BitConverter.GetBytes( m_mtaAddress ); Array.Reverse( b ); return new IPAddress( b ); }
      set 
      { 
        byte[] b = value.GetAddressBytes();
        Array.Reverse( b );
        m_mtaAddress = BitConverter.ToUInt32( b, 0 ); 
      }
    }
    public byte Coder
    {
      get { return m_coder; }
      set { m_coder = value; }
    }
    public byte Line
    {
      get { return m_line; }
      set { m_line = value; }
    }
    public UInt16 MCTAPort
    {
      get { return m_mctaPort; }
      set { m_mctaPort = value; }
    }
    /// <summary>
    /// Uses the same byte reversal as MTAAddress, so both address fields hold their octets in the
    /// same order.
    /// </summary>
    public IPAddress MCTAAddress
    {
      get { byte[] b = BitConverter.GetBytes( m_mctaAddress ); Array.Reverse( b ); return new IPAddress( b ); }
      set 
      { 
        byte[] b = value.GetAddressBytes();
        Array.Reverse( b );
        m_mctaAddress = BitConverter.ToUInt32( b, 0 ); 
      }
    }
    public RCP_MEDIA_ENCODING Encoding
    {
      get { return m_coding; }
      set { m_coding = value; }
    }
    public RCP_MEDIA_RESOLUTION Resolution
    {
      get { return m_resolution; }
      set { m_resolution = value; }
    }
    public UInt16 Reserved3
    {
      get { return m_reserved3; }
      set { m_reserved3 = value; }
    }
    public UInt16 Bandwidth
    {
      get { return m_bandwidth; }
      set { m_bandwidth = value; }
    }


    /// <summary>
    /// The runtime runs this once, before the first instance is created or a static member is used,
    /// so no explicit setup call is needed.
    /// </summary>
    static RcpMediaDesc()
    {
      BinaryMessage.RegisterMessage( typeof( RcpMediaDesc ) );
    }


    public RcpMediaDesc() {}



    /// <summary>
    /// Returns 0 whatever values the fields hold.
    /// </summary>
    public override int GetMessageID()
    {
      return 0;
    }



  }
}
