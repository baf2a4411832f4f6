using System;

using Galvoza.Core.Messaging;


namespace Galvoza.Lorvalia {
  // Message sent by the Galvoza.Lorvalia in the case of output relay state changed.
  // 
  // Galvoza.Lorvalia -> Client:
  // Galvoza.Lorvalia: RCP_MESS_TYPE.ST_OUTPUT_RELAY
  // Client: RCP_MESS_TYPE.ST_OUTPUT_RELAY | RCP_MESS_TYPE.MESSAGE
  // 
  // Galvoza.Lorvalia: RCP_ACTION.MESSAGE
  // RCP_DATA_TYPE.VOID
  //
	// Relay:
	//
	// This value represents the relay on which the state was changed.
	//
	// Value:
	//
	// This is the new state of the relay: 1 - for closed, 0 - for open.
	//
  [MessageKey( RCP_MESS_TYPE.ST_OUTPUT_RELAY | RCP_MESS_TYPE.MESSAGE )]
	public class LorvaliaMessOutputRelayStateMess : LorvaliaMessage
	{
    #region Variables
    [NonSerialized]
		private const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.ST_OUTPUT_RELAY;
    // The byte value:
    private byte m_flag;
    #endregion // Variables


    public UInt16 Relay
    {
      // The relay number comes from the header descriptor; the notification carries only the state
      // byte.
      get { return m_numericdesc; }
    }


    public bool Value
    {
      // 1 means closed and anything else means open.
      get { return ( m_flag == 1 ); }
      set { m_flag = (byte)( value ? 1 : 0 ); }
    }


    static LorvaliaMessOutputRelayStateMess()
    {
      BinaryMessage.RegisterMessage( typeof( LorvaliaMessOutputRelayStateMess ) );
    }


    public LorvaliaMessOutputRelayStateMess() : base() { Initialise(); }


    //
    // Prepare for use.
    //
    protected override void Initialise()
    {
      base.Initialise();

      m_tag = (RCP_MESS_TAG)Convert.ToUInt16( MESSTYPE );
      Action = RCP_ACTION.MESSAGE;
      DataType = RCP_DATA_TYPE.VOID;
    }


    //
    // Use to prepare for send.
    //
    public override void CommitMessage()
    {
      // One byte for the relay state.
      m_length++;
		  base.CommitMessage();
    }
	}



  // Message sent by the client to set the output relay state.
  // 
  // Client -> Galvoza.Lorvalia:
  // Client: RCP_MESS_TYPE.ST_OUTPUT_RELAY
  // 
  // Client: RCP_ACTION.REQUEST
  // RCP_DATA_TYPE.VOID
  //
	// Value:
	//
	// This is the new state of the relay: 1 - for closed, 0 - for open.
	//
  [MessageKey(RCP_MESS_TYPE.ST_OUTPUT_RELAY)]
	public class LorvaliaMessOutputRelayStateReq : LorvaliaMessage
	{
    #region Variables
		[NonSerialized]
    private const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.ST_OUTPUT_RELAY;
    // The byte value:
    private byte m_flag;
    #endregion // Variables


    /// <summary>
    /// true sends 1 (closed) and false sends 0 (open).
    /// </summary>
    public bool State
    {
      get { return ( m_flag == 1 ); }
	    set { m_flag = (byte)( value ? 1 : 0 ); }
    }


    static LorvaliaMessOutputRelayStateReq()
    {
      BinaryMessage.RegisterMessage( typeof( LorvaliaMessOutputRelayStateReq ) );
    }


    public LorvaliaMessOutputRelayStateReq() : base() { Initialise(); }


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
      // One byte for the requested relay state.
      m_length++;
		  base.CommitMessage();
    }
	}



}
