using System;

using Galvoza.Core.Messaging;


namespace Galvoza.Lorvalia {
  //
  // Requests the Galvoza.Lorvalia encoder to start / stop the status LED blinking.
  //
  // RCP_MESS_TYPE.LED_BLINKING
  // RCP_ACTION.REQUEST
  // RCP_DATA_TYPE.VOID
  //
	// Value:
	//
	// This value 1 means LED blinking is on and 0 - off.
	//
  [MessageKey(RCP_MESS_TYPE.LED_BLINKING)]
  public class LorvaliaLedBlinkReq : LorvaliaMessage
  {
    #region Variables
		[NonSerialized]
    private const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.LED_BLINKING;
    // The byte value:
    private byte m_flag;
    #endregion // Variables


	  public bool State
    {
      // 1 means blinking on; any other byte means off.
      get { return ( m_flag == 1 ); }
	    set { m_flag = (byte)( value ? 1 : 0 ); }
    }


    static LorvaliaLedBlinkReq()
    {
      BinaryMessage.RegisterMessage( typeof( LorvaliaLedBlinkReq ) );
    }


    public LorvaliaLedBlinkReq() : base() { Initialise(); }


    //
    // Prepare for use.
    //
    protected override void Initialise()
    {
      base.Initialise();

      m_tag = (RCP_MESS_TAG)Convert.ToUInt16( MESSTYPE );
      Action = RCP_ACTION.REQUEST;
      DataType = RCP_DATA_TYPE.VOID;
    }


    //
    // Use to prepare for send.
    //
    public override void CommitMessage()
    {
      // Counts the one on/off byte.
      m_length++;
      base.CommitMessage();
    }
  }



  //
  // Reply for the above command.
  //
  // Galvoza.Lorvalia: RCP_MESS_TYPE.LED_BLINKING
  // Client:   RCP_MESS_TYPE.LED_BLINKING | RCP_MESS_TYPE.REPLY
  //
  // Galvoza.Lorvalia: RCP_ACTION.REPLY
  // RCP_DATA_TYPE.VOID
  //
	// Value:
	//
	// This value 1 means LED blinking is on and 0 - off.
	//
  [MessageKey( RCP_MESS_TYPE.LED_BLINKING | RCP_MESS_TYPE.REPLY )]
  public class LorvaliaLedBlinkReply : LorvaliaMessage
  {
    #region Variables
		[NonSerialized]
    private const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.LED_BLINKING;
    // The byte value:
    private byte m_flag;
    #endregion // Variables


    public bool State
    {
      // The reply echoes the on/off byte; values other than 1 read as off.
      get { return ( m_flag == 1 ); }
	    set { m_flag = (byte)( value ? 1 : 0 ); }
    }


    static LorvaliaLedBlinkReply()
    {
      BinaryMessage.RegisterMessage( typeof( LorvaliaLedBlinkReply ) );
    }


    public LorvaliaLedBlinkReply() : base() { Initialise(); }


    //
    // Prepare for use.
    //
    protected override void Initialise()
    {
      base.Initialise();

      m_tag = (RCP_MESS_TAG)Convert.ToUInt16( MESSTYPE );
      Action = RCP_ACTION.REPLY;
      DataType = RCP_DATA_TYPE.VOID;
    }


    //
    // Use to prepare for send.
    //
    public override void CommitMessage()
    {
      // One byte of payload, matching the request.
      m_length++;
      base.CommitMessage();
    }
  }



}
