using System;

using Galvoza.Core.Messaging;


namespace Galvoza.Lorvalia {
  //
  // Requests the Galvoza.Lorvalia encoder to change the audio coding mode.
  //
  // RCP_MESS_TYPE.AUDIO_G711
  // RCP_ACTION.REQUEST
  // RCP_DATA_TYPE.VOID
  //
	// Value:
	//
	// This value 0 means ADPCM audio coding and 1 means G.711 audio coding.
	//
  [MessageKey(RCP_MESS_TYPE.AUDIO_G711)]
  public class LorvaliaMessAudioModeValReq : LorvaliaMessage
  {
    #region Variables
		[NonSerialized]
    private const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.AUDIO_G711;
    // The byte value:
    private byte m_flag = 1;
    #endregion // Variables


	  /// <summary>
	  /// The value is sent unchecked: 0 selects ADPCM, 1 selects G.711, and other bytes pass
	  /// through as they are.
	  /// </summary>
	  public byte Value
    {
      get { return m_flag; }
	    set { m_flag = value; }
    }


    /// <summary>
    /// Registers the request type so AUDIO_G711 frames map to this class.
    /// </summary>
    static LorvaliaMessAudioModeValReq()
    {
      BinaryMessage.RegisterMessage( typeof( LorvaliaMessAudioModeValReq ) );
    }


    public LorvaliaMessAudioModeValReq() : base() { Initialise(); }


    //
    // Prepare for use.
    //
    protected override void Initialise()
    {
      base.Initialise();

      m_tag = (RCP_MESS_TAG)Convert.ToUInt16( MESSTYPE );
      Action = RCP_ACTION.REQUEST;
      // The data type stays VOID even though one byte is counted in the length.
      DataType = RCP_DATA_TYPE.VOID;
    }


    //
    // Use to prepare for send.
    //
    public override void CommitMessage()
    {
      // Counts the one mode byte in the message length.
      m_length++;
      base.CommitMessage();
    }
  }



  //
  // Reply for the above command.
  //
  // Galvoza.Lorvalia: RCP_MESS_TYPE.AUDIO_G711
  // Client:   RCP_MESS_TYPE.AUDIO_G711 | RCP_MESS_TYPE.REPLY
  //
  // Galvoza.Lorvalia: RCP_ACTION.REPLY
  // RCP_DATA_TYPE.VOID
  //
	// Value:
	//
	// This value 0 means ADPCM audio coding and 1 means G.711 audio coding.
	//
  [MessageKey( RCP_MESS_TYPE.AUDIO_G711 | RCP_MESS_TYPE.REPLY )]
  public class LorvaliaMessAudioModeValReply : LorvaliaMessage
  {
    #region Variables
		[NonSerialized]
    private const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.AUDIO_G711;
    // The byte value:
    private byte m_flag = 1;
    #endregion // Variables


    /// <summary>
    /// Read only; the value comes from the received frame and defaults to 1 until one is read.
    /// </summary>
    public byte Value
    {
      get { return m_flag; }
    }


    static LorvaliaMessAudioModeValReply()
    {
      BinaryMessage.RegisterMessage( typeof( LorvaliaMessAudioModeValReply ) );
    }


    public LorvaliaMessAudioModeValReply() : base() { Initialise(); }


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
      // One byte of payload, the same as the request.
      m_length++;
      base.CommitMessage();
    }
  }



}
