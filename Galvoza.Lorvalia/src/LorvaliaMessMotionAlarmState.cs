using System;

using Galvoza.Core.Messaging;


namespace Galvoza.Lorvalia {
  // Message sent by the Galvoza.Lorvalia in the case of motion alarm state changed.
  // 
  // Galvoza.Lorvalia -> Client:
  // Galvoza.Lorvalia: RCP_MESS_TYPE.ST_MOTION_ALARM
  // Client: RCP_MESS_TYPE.ST_MOTION_ALARM | RCP_MESS_TYPE.MESSAGE
  // 
  // Galvoza.Lorvalia: RCP_ACTION.MESSAGE
  // RCP_DATA_TYPE.VOID
  //
	// Video Input:
	//
	// This value represents the video input on which the state was changed.
	//
	// State:
	//
	// This is the new state of the alarm: 1 - set, 0 - cleared.
	//
  [MessageKey( RCP_MESS_TYPE.ST_MOTION_ALARM | RCP_MESS_TYPE.MESSAGE )]
	public class LorvaliaMessMotionAlarmStateMess : LorvaliaMessage
	{
    #region Variables
    [NonSerialized]
		private const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.ST_MOTION_ALARM;
    // The byte value:
    private byte m_flag;
    #endregion // Variables


    /// <summary>
    /// The video input number comes from the header's numeric descriptor and is read only.
    /// </summary>
    public UInt16 VideoInput
    {
      get { return m_numericdesc; }
    }


    public bool State
    {
      // Only 1 means the alarm is set; any other byte reads as cleared.
      get { return ( m_flag == 1 ); }
      set { m_flag = (byte)( value ? 1 : 0 ); }
    }


    static LorvaliaMessMotionAlarmStateMess()
    {
      BinaryMessage.RegisterMessage( typeof( LorvaliaMessMotionAlarmStateMess ) );
    }


    public LorvaliaMessMotionAlarmStateMess() : base() { Initialise(); }


    //
    // Prepare for use.
    //
    protected override void Initialise()
    {
      base.Initialise();

      // The attribute key adds MESSAGE; the tag holds only ST_MOTION_ALARM.
      m_tag = (RCP_MESS_TAG)Convert.ToUInt16( MESSTYPE );
      Action = RCP_ACTION.MESSAGE;
      DataType = RCP_DATA_TYPE.VOID;
    }


    //
    // Use to prepare for send.
    //
    public override void CommitMessage()
    {
      // One byte for the alarm state.
      m_length++;
		  base.CommitMessage();
    }
	}



  // Message sent by the Galvoza.Lorvalia in the case of video alarm state changed.
  // 
  // Galvoza.Lorvalia -> Client:
  // Galvoza.Lorvalia: RCP_MESS_TYPE.ST_VIDEO_ALARM
  // Client: RCP_MESS_TYPE.ST_VIDEO_ALARM | RCP_MESS_TYPE.MESSAGE
  // 
  // Galvoza.Lorvalia: RCP_ACTION.MESSAGE
  // RCP_DATA_TYPE.VOID
  //
	// Video Input:
	//
	// This value represents the video input on which the state was changed.
	//
	// State:
	//
	// This is the new state of the alarm: 1 - set, 0 - cleared.
	//
  [MessageKey( RCP_MESS_TYPE.ST_VIDEO_ALARM | RCP_MESS_TYPE.MESSAGE )]
	public class LorvaliaMessVideoAlarmStateMess : LorvaliaMessage
	{
    #region Variables
    [NonSerialized]
		private const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.ST_VIDEO_ALARM;
    // The byte value:
    private byte m_flag;
    #endregion // Variables


    /// <summary>
    /// The video input is taken from the numeric descriptor, as in the motion alarm.
    /// </summary>
    public UInt16 VideoInput
    {
      get { return m_numericdesc; }
    }


    public bool State
    {
      // A byte of 1 means set; anything else means cleared.
      get { return ( m_flag == 1 ); }
      set { m_flag = (byte)( value ? 1 : 0 ); }
    }


    static LorvaliaMessVideoAlarmStateMess()
    {
      BinaryMessage.RegisterMessage( typeof( LorvaliaMessVideoAlarmStateMess ) );
    }


    public LorvaliaMessVideoAlarmStateMess() : base() { Initialise(); }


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
      // One byte for the alarm state.
      m_length++;
		  base.CommitMessage();
    }
	}



}
