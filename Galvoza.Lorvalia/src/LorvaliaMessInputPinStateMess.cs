using System;

using Galvoza.Core.Messaging;


namespace Galvoza.Lorvalia {
  // Message sent by the Galvoza.Lorvalia in the case of input pin state changed.
  // 
  // Galvoza.Lorvalia -> Client:
  // Galvoza.Lorvalia: RCP_MESS_TYPE.ST_INPUT_PIN
  // Client: RCP_MESS_TYPE.ST_INPUT_PIN | RCP_MESS_TYPE.MESSAGE
  // 
  // Galvoza.Lorvalia: RCP_ACTION.MESSAGE
  // RCP_DATA_TYPE.VOID
  //
	// Pin:
	//
	// This value represents the pin on which the state was changed.
	//
	// Value:
	//
	// This is the new state of the input pin: 1 - for high level, 0 - otherwise.
	//
  [MessageKey( RCP_MESS_TYPE.ST_INPUT_PIN | RCP_MESS_TYPE.MESSAGE )]
	public class LorvaliaMessInputPinStateMess : LorvaliaMessage
	{
    #region Variables
    [NonSerialized]
		private const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.ST_INPUT_PIN;
    // The byte value:
    private byte m_flag;
    #endregion // Variables


    /// <summary>
    /// The pin number travels in the header's numeric descriptor, not in the payload, so it has no
    /// setter here.
    /// </summary>
    public UInt16 Pin
    {
      get { return m_numericdesc; }
    }


    public bool Value
    {
      // A state byte of 1 means high level; any other byte reads as low.
      get { return ( m_flag == 1 ); }
      set { m_flag = (byte)( value ? 1 : 0 ); }
    }


    static LorvaliaMessInputPinStateMess()
    {
      BinaryMessage.RegisterMessage( typeof( LorvaliaMessInputPinStateMess ) );
    }


    public LorvaliaMessInputPinStateMess() : base() { Initialise(); }


    //
    // Prepare for use.
    //
    protected override void Initialise()
    {
      base.Initialise();

      // The tag holds the plain type, while the MessageKey attribute adds the MESSAGE flag that
      // marks notifications from the encoder.
      m_tag = (RCP_MESS_TAG)Convert.ToUInt16( MESSTYPE );
      Action = RCP_ACTION.MESSAGE;
      DataType = RCP_DATA_TYPE.VOID;
    }


    //
    // Use to prepare for send.
    //
    public override void CommitMessage()
    {
      // One byte for the pin state.
      m_length++;
		  base.CommitMessage();
    }
	}



}
