using System;

using Galvoza.Core.Messaging;


namespace Galvoza.Lorvalia {
  //
  // Requests the Galvoza.Lorvalia encoder to switch the relays.
  //
  // RCP_MESS_TYPE.RELAY_SWITCH
  // RCP_ACTION.REQUEST
  // RCP_DATA_TYPE.T_OCTET
  //
  [MessageKey(RCP_MESS_TYPE.RELAY_SWITCH)]
  public class LorvaliaMessRelaySwitchReq : LorvaliaMessage
  {
    #region Variables
		[NonSerialized]
    private const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.RELAY_SWITCH;
    // The byte (treated as boolean) value:
    private byte m_flag;
    #endregion // Variables


    /// <summary>
    /// Registers the type with BinaryMessage once, before first use, so incoming messages keyed as
    /// RELAY_SWITCH can be matched to this class.
    /// </summary>
    static LorvaliaMessRelaySwitchReq()
    {
      BinaryMessage.RegisterMessage( typeof( LorvaliaMessRelaySwitchReq ) );
    }


    public LorvaliaMessRelaySwitchReq() : base() { Initialise(); }


    //
    // Prepare for use.
    //
    protected override void Initialise()
    {
      base.Initialise();

      // The tag is the message type's numeric value; the MessageKey attribute and this tag must
      // name the same type or requests and replies will not pair up.
      m_tag = (RCP_MESS_TAG)Convert.ToUInt16( MESSTYPE );
      Action = RCP_ACTION.REQUEST;
      DataType = RCP_DATA_TYPE.T_OCTET;
    }


    //
    // Use to prepare for send.
    //
    public override void CommitMessage()
    {
      // Adds one byte to the length for the single payload byte m_flag, then lets the base finish
      // the header.
      m_length++;
      base.CommitMessage();
    }


    public bool State
    {
      // Any byte other than 1, including 2 or 255, reads as false.
      get { return ( m_flag == 1 ); }
      set { m_flag = (byte)( value ? 1 : 0 ); }
    }
  }



  //
  // Reply for the above command.
  //
  // Galvoza.Lorvalia: RCP_MESS_TYPE.RELAY_SWITCH
  // Client:   RCP_MESS_TYPE.RELAY_SWITCH | RCP_MESS_TYPE.REPLY
  //
  // Galvoza.Lorvalia: RCP_ACTION.REPLY
  // RCP_DATA_TYPE.T_OCTET
  //
  [MessageKey( RCP_MESS_TYPE.RELAY_SWITCH | RCP_MESS_TYPE.REPLY )]
  public class LorvaliaMessRelaySwitchReply : LorvaliaMessage
  {
    #region Variables
    [NonSerialized]
    private const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.RELAY_SWITCH;
    // The result (in this case a byte):
    private byte m_flag;
    #endregion // Variables


    /// <summary>
    /// Registration here lets received RELAY_SWITCH | REPLY frames be built as this type.
    /// </summary>
    static LorvaliaMessRelaySwitchReply()
    {
      BinaryMessage.RegisterMessage( typeof( LorvaliaMessRelaySwitchReply ) );
    }


    public LorvaliaMessRelaySwitchReply() : base() { Initialise(); }


    //
    // Prepare for use.
    //
    protected override void Initialise()
    {
      base.Initialise();

      m_tag = (RCP_MESS_TAG)Convert.ToUInt16( MESSTYPE );
      Action = RCP_ACTION.REPLY;
      DataType = RCP_DATA_TYPE.T_OCTET;
    }


    //
    // Use to prepare for send.
    //
    public override void CommitMessage()
    {
      // One byte of payload is counted, matching the single result byte.
      m_length++;
      base.CommitMessage();
    }


    public bool Result
    {
      // Only a result byte of exactly 1 counts as success; every other value reads as false.
      get { return ( m_flag == 1 ); }
      set { m_flag = (byte)( value ? 1 : 0 ); }
    }
  }



}
