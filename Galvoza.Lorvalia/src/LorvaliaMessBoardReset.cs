using System;

using Galvoza.Core.Messaging;


namespace Galvoza.Lorvalia {
  //
  // Requests the Galvoza.Lorvalia encoder to reset the board.
  //
  // RCP_MESS_TYPE.BOARD_RESET
  // RCP_ACTION.REQUEST
  // RCP_DATA_TYPE.VOID
  //
	// Value:
	//
	// This value must always be 1. Invalid for any others.
	//
  [MessageKey(RCP_MESS_TYPE.BOARD_RESET)]
  public class LorvaliaMessBoardResetReq : LorvaliaMessage
  {
    #region Variables
		[NonSerialized]
    private const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.BOARD_RESET;
    // The byte value:
    private byte m_flag = 1;
    #endregion // Variables


	  /// <summary>
	  /// Defaults to 1 because the encoder only accepts 1 for a reset; the setter does not enforce
	  /// this.
	  /// </summary>
	  public byte Value
    {
      get { return m_flag; }
	    set { m_flag = value; }
    }


    /// <summary>
    /// Registers the request so BOARD_RESET frames are mapped to this type.
    /// </summary>
    static LorvaliaMessBoardResetReq()
    {
      BinaryMessage.RegisterMessage( typeof( LorvaliaMessBoardResetReq ) );
    }


    public LorvaliaMessBoardResetReq() : base() { Initialise(); }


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
      // Counts the single reset byte in the length.
      m_length++;
      base.CommitMessage();
    }
  }



  //
  // Reply for the above command.
  //
  // Galvoza.Lorvalia: RCP_MESS_TYPE.BOARD_RESET
  // Client:   RCP_MESS_TYPE.BOARD_RESET | RCP_MESS_TYPE.REPLY
  //
  // Galvoza.Lorvalia: RCP_ACTION.REPLY
  // RCP_DATA_TYPE.VOID
  //
	// Value:
	//
	// This value will always be 1.
	//
  [MessageKey( RCP_MESS_TYPE.BOARD_RESET | RCP_MESS_TYPE.REPLY )]
  public class LorvaliaMessBoardResetReply : LorvaliaMessage
  {
    #region Variables
		[NonSerialized]
    private const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.BOARD_RESET;
    // The byte value:
    private byte m_flag = 1;
    #endregion // Variables


    /// <summary>
    /// Read only; per the protocol the reply always carries 1.
    /// </summary>
    public byte Value
    {
      get { return m_flag; }
    }


    static LorvaliaMessBoardResetReply()
    {
      BinaryMessage.RegisterMessage( typeof( LorvaliaMessBoardResetReply ) );
    }


    /// <summary>
    /// Registration is triggered by the static constructor before this instance constructor runs.
    /// </summary>
    public LorvaliaMessBoardResetReply() : base() { Initialise(); }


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
      // One byte of payload is counted, matching the reply's single value byte.
      m_length++;
      base.CommitMessage();
    }
  }



}
