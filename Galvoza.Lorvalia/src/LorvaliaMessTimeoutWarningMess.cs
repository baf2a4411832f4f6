using System;

using Galvoza.Core.Messaging;


namespace Galvoza.Lorvalia {
  // Message sent by the Galvoza.Lorvalia in the case of timeout warning state changed.
  // 
  // Galvoza.Lorvalia -> Client:
  // Galvoza.Lorvalia: RCP_MESS_TYPE.TIMEOUT_WARNING
  // Client: RCP_MESS_TYPE.TIMEOUT_WARNING | RCP_MESS_TYPE.MESSAGE
  // 
  // Galvoza.Lorvalia: RCP_ACTION.MESSAGE
  // RCP_DATA_TYPE.VOID
  //
	// Alarm:
	//
	// This is the new state of the alarm 1 - set, 0 - cleared.
	//
  [MessageKey( RCP_MESS_TYPE.TIMEOUT_WARNING | RCP_MESS_TYPE.MESSAGE )]
	public class LorvaliaMessTimeoutWarningMess : LorvaliaMessage
	{
    #region Variables
    [NonSerialized]
		private const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.TIMEOUT_WARNING;
    // The byte value:
    private byte m_flag;
    #endregion // Variables


    public bool State
    {
      // Only 1 means the warning is set.
      get { return ( m_flag == 1 ); }
      set { m_flag = (byte)( value ? 1 : 0 ); }
    }


    static LorvaliaMessTimeoutWarningMess()
    {
      // Registers the type so TIMEOUT_WARNING | MESSAGE frames map here.
      BinaryMessage.RegisterMessage( typeof( LorvaliaMessTimeoutWarningMess ) );
    }


    public LorvaliaMessTimeoutWarningMess() : base() { Initialise(); }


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
      // One state byte; no descriptor field is exposed for this notification.
      m_length++;
		  base.CommitMessage();
    }
	}



}
