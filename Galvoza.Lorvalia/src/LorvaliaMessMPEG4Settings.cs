using System;
using System.Text;

using Galvoza.Core.Messaging;


namespace Galvoza.Lorvalia {
  //
  // Requests the Galvoza.Lorvalia encoder to return the current MPEG4 profile parameters.
  //
  // (RCP_MESS_TYPE.MPEG4_CURR_PARAMS)
  // RCP_ACTION.REQUEST
  // RCP_DATA_TYPE.T_DWORD
  //
	// Profile:
	//
	// Not defined.
	//
  [MessageKey(RCP_MESS_TYPE.MPEG4_CURR_PARAMS)]
  public class HM_MPEG4CurrentParams : LorvaliaMessage
  {
    #region Variables
		[NonSerialized]
    private const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.MPEG4_CURR_PARAMS;
    // The unsigned value:
    private UInt32 m_profile;
    #endregion // Variables


	  /// <summary>
	  /// The encoder number is carried in the numeric descriptor of the header.
	  /// </summary>
	  public UInt16 Encoder
    {
      get { return m_numericdesc; }
	    set { m_numericdesc = value; }
    }


	  public UInt32 Profile
    {
      get { return m_profile; }
	    set { m_profile = value; }
    }


    static HM_MPEG4CurrentParams()
    {
      BinaryMessage.RegisterMessage( typeof( HM_MPEG4CurrentParams ) );
    }


    /// <summary>
    /// Initialise runs after the base constructor, so the tag, action and data type set here
    /// override the base defaults.
    /// </summary>
    public HM_MPEG4CurrentParams() : base() { Initialise(); }


    //
    // Prepare for use.
    //
    protected override void Initialise()
    {
      base.Initialise();

      m_tag = (RCP_MESS_TAG)Convert.ToUInt16( MESSTYPE );
      Action = RCP_ACTION.REQUEST;
      DataType = RCP_DATA_TYPE.T_DWORD;
    }


    //
    // Use to prepare for send.
    //
    public override void CommitMessage()
    {
      // Adds 4 bytes for the 32-bit profile value, matching DataType T_DWORD.
      m_length += 4;
      base.CommitMessage();
    }
  }



  //
  // Requests the Galvoza.Lorvalia encoder to return the current MPEG4 profile name.
  //
  // (RCP_MESS_TYPE.MPEG4_NAME)
  // RCP_ACTION.REQUEST
  // RCP_DATA_TYPE.P_STRING
  //
	// Profile:
	//
	// Not defined.
	//
  [MessageKey(RCP_MESS_TYPE.MPEG4_NAME)]
  public class HM_MPEG4Name : LorvaliaMessage
  {
    #region Variables
		[NonSerialized]
    private const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.MPEG4_NAME;
		/// <summary>
		/// Starts as an empty string so CommitMessage can read its Length before any name is set;
		/// assigning null would make it throw.
		/// </summary>
		private String m_name = "";
    #endregion // Variables


	  public String ProfileName
    {
      get { return m_name; }
	    set { m_name = value; }
    }


	  /// <summary>
	  /// The profile number goes in the numeric descriptor rather than the payload.
	  /// </summary>
	  public UInt16 Profile
    {
      get { return m_numericdesc; }
	    set { m_numericdesc = value; }
    }


    static HM_MPEG4Name()
    {
      BinaryMessage.RegisterMessage( typeof( HM_MPEG4Name ) );
    }


    public HM_MPEG4Name() : base() { Initialise(); }


    //
    // Prepare for use.
    //
    protected override void Initialise()
    {
      base.Initialise();

      m_tag = (RCP_MESS_TAG)Convert.ToUInt16( MESSTYPE );
      Action = RCP_ACTION.REQUEST;
      DataType = RCP_DATA_TYPE.P_STRING;
    }


    //
    // Use to prepare for send.
    //
    public override void CommitMessage()
    {
      // The length grows by the character count, so "Profile 1" adds 9. This only matches the byte
      // count when each character takes one byte.
      m_length += (UInt16)m_name.Length;
      base.CommitMessage();
    }
  }



  //
  // Requests the Galvoza.Lorvalia encoder to set the bandwidth for an MPEG4 profile. 
  //
  // (RCP_MESS_TYPE.MPEG4_BW_KBPS)
  // RCP_ACTION.REQUEST
  // RCP_DATA_TYPE.T_DWORD
  //
	// Profile:
	//
	// Not defined.
	//
  [MessageKey(RCP_MESS_TYPE.MPEG4_BW_KBPS)]
  public class HM_MPEG4Bandwidth : LorvaliaMessage
  {
    #region Variables
		[NonSerialized]
    private const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.MPEG4_BW_KBPS;
    // The numeric value:
    private UInt32 m_bandwidth;
    #endregion // Variables


	  /// <summary>
	  /// Bandwidth value as requested by the message type, in kbps.
	  /// </summary>
	  public UInt32 Bandwidth
    {
      get { return m_bandwidth; }
	    set { m_bandwidth = value; }
    }


	  public UInt16 Profile
    {
      get { return m_numericdesc; }
	    set { m_numericdesc = value; }
    }


    static HM_MPEG4Bandwidth()
    {
      BinaryMessage.RegisterMessage( typeof( HM_MPEG4Bandwidth ) );
    }


    public HM_MPEG4Bandwidth() : base() { Initialise(); }


    //
    // Prepare for use.
    //
    protected override void Initialise()
    {
      base.Initialise();

      m_tag = (RCP_MESS_TAG)Convert.ToUInt16( MESSTYPE );
      Action = RCP_ACTION.REQUEST;
      DataType = RCP_DATA_TYPE.T_DWORD;
    }


    //
    // Use to prepare for send.
    //
    public override void CommitMessage()
    {
      // Four bytes for the 32-bit bandwidth.
      m_length += 4;
      base.CommitMessage();
    }
  }



  //
  // Requests the Galvoza.Lorvalia encoder to set the interval of time in seconds between each MPEG4 I-Frame that will be generated 
  // to the given value. 
  //
  // (RCP_MESS_TYPE.MPEG4_IFRAME_DIST)
  // RCP_ACTION.REQUEST
  // RCP_DATA_TYPE.T_DWORD
  //
	// Profile:
	//
	// Not defined.
	//
  [MessageKey(RCP_MESS_TYPE.MPEG4_IFRAME_DIST)]
  public class HM_MPEG4IFrameDist : LorvaliaMessage
  {
    #region Variables
		[NonSerialized]
    private const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.MPEG4_IFRAME_DIST;
    // The numeric value:
    private UInt32 m_dist;
    #endregion // Variables


	  /// <summary>
	  /// The number of seconds between I-frames, per the class description.
	  /// </summary>
	  public UInt32 Distance
    {
      get { return m_dist; }
	    set { m_dist = value; }
    }


	  public UInt16 Profile
    {
      get { return m_numericdesc; }
	    set { m_numericdesc = value; }
    }


    static HM_MPEG4IFrameDist()
    {
      BinaryMessage.RegisterMessage( typeof( HM_MPEG4IFrameDist ) );
    }


    public HM_MPEG4IFrameDist() : base() { Initialise(); }


    //
    // Prepare for use.
    //
    protected override void Initialise()
    {
      base.Initialise();

      m_tag = (RCP_MESS_TAG)Convert.ToUInt16( MESSTYPE );
      Action = RCP_ACTION.REQUEST;
      DataType = RCP_DATA_TYPE.T_DWORD;
    }


    //
    // Use to prepare for send.
    //
    public override void CommitMessage()
    {
      // Four bytes for the 32-bit distance.
      m_length += 4;
      base.CommitMessage();
    }
  }



  //
  // Requests the Galvoza.Lorvalia encoder to set the frame skip for the MPEG4 profile to the given value. 
  //
  // (RCP_MESS_TYPE.MPEG4_FRAME_SKIP)
  // RCP_ACTION.REQUEST
  // RCP_DATA_TYPE.T_DWORD
  //
	// Profile:
	//
	// Not defined.
	//
  [MessageKey(RCP_MESS_TYPE.MPEG4_FRAME_SKIP)]
  public class HM_MPEG4FrameSkip : LorvaliaMessage
  {
    #region Variables
		[NonSerialized]
    private const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.MPEG4_FRAME_SKIP;
    // The numeric value:
    private UInt32 m_skip;
    #endregion // Variables


	  /// <summary>
	  /// Frame skip value; the property shares its name with the I-frame class, but here it holds
	  /// the skip count.
	  /// </summary>
	  public UInt32 Distance
    {
      get { return m_skip; }
	    set { m_skip = value; }
    }


	  public UInt16 Profile
    {
      get { return m_numericdesc; }
	    set { m_numericdesc = value; }
    }


    static HM_MPEG4FrameSkip()
    {
      BinaryMessage.RegisterMessage( typeof( HM_MPEG4FrameSkip ) );
    }


    public HM_MPEG4FrameSkip() : base() { Initialise(); }


    //
    // Prepare for use.
    //
    protected override void Initialise()
    {
      base.Initialise();

      m_tag = (RCP_MESS_TAG)Convert.ToUInt16( MESSTYPE );
      Action = RCP_ACTION.REQUEST;
      DataType = RCP_DATA_TYPE.T_DWORD;
    }


    //
    // Use to prepare for send.
    //
    public override void CommitMessage()
    {
      // Four bytes for the 32-bit skip value.
      m_length += 4;
      base.CommitMessage();
    }
  }



  //
  // Requests the Galvoza.Lorvalia encoder to set / get the video resolution for an MPEG4 profile. 
  //
  // (RCP_MESS_TYPE.MPEG4_RESOLUTION)
  // RCP_ACTION.REQUEST
  // RCP_DATA_TYPE.T_DWORD
  //
	// Profile:
	//
	// Not defined.
	//
  [MessageKey(RCP_MESS_TYPE.MPEG4_RESOLUTION)]
  public class HM_MPEG4Resolution : LorvaliaMessage
  {
    #region Variables
		[NonSerialized]
    private const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.MPEG4_RESOLUTION;
		// The unsigned resolution value:
    private UInt32 m_res;
    #endregion // Variables


	  /// <summary>
	  /// Raw resolution code; it is sent without validation.
	  /// </summary>
	  public UInt32 Resolution
    {
      get { return m_res; }
	    set { m_res = value; }
    }


	  public UInt16 Profile
    {
      get { return m_numericdesc; }
	    set { m_numericdesc = value; }
    }


    static HM_MPEG4Resolution()
    {
      BinaryMessage.RegisterMessage( typeof( HM_MPEG4Resolution ) );
    }


    public HM_MPEG4Resolution() : base() { Initialise(); }


    //
    // Prepare for use.
    //
    protected override void Initialise()
    {
      base.Initialise();

      m_tag = (RCP_MESS_TAG)Convert.ToUInt16( MESSTYPE );
      Action = RCP_ACTION.REQUEST;
      DataType = RCP_DATA_TYPE.T_DWORD;
    }


    //
    // Use to prepare for send.
    //
    public override void CommitMessage()
    {
      // Four bytes for the 32-bit resolution code.
      m_length += 4;
      base.CommitMessage();
    }
  }



  //
  // Requests the Galvoza.Lorvalia encoder to set / get the I Frame qunatization parameter for an MPEG-4 profile. 
  //
  // (RCP_MESS_TYPE.MPEG4_IFRAME_QUANT)
  // RCP_ACTION.REQUEST
  // RCP_DATA_TYPE.T_DWORD
  //
	// Profile:
	//
	// Not defined.
	//
  [MessageKey(RCP_MESS_TYPE.MPEG4_IFRAME_QUANT)]
  public class HM_MPEG4IFrameQuant : LorvaliaMessage
  {
    #region Variables
		[NonSerialized]
    private const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.MPEG4_IFRAME_QUANT;
    // The numeric value:
    private UInt32 m_quant;
    #endregion // Variables


	  /// <summary>
	  /// Sent as a full 32-bit word whatever its range.
	  /// </summary>
	  public UInt32 IFrameQuantiser
    {
      get { return m_quant; }
	    set { m_quant = value; }
    }


	  public UInt16 Profile
    {
      get { return m_numericdesc; }
	    set { m_numericdesc = value; }
    }


    static HM_MPEG4IFrameQuant()
    {
      BinaryMessage.RegisterMessage( typeof( HM_MPEG4IFrameQuant ) );
    }


    public HM_MPEG4IFrameQuant() : base() { Initialise(); }


    //
    // Prepare for use.
    //
    protected override void Initialise()
    {
      base.Initialise();

      m_tag = (RCP_MESS_TAG)Convert.ToUInt16( MESSTYPE );
      Action = RCP_ACTION.REQUEST;
      DataType = RCP_DATA_TYPE.T_DWORD;
    }


    //
    // Use to prepare for send.
    //
    public override void CommitMessage()
    {
      // Four bytes for the 32-bit quantiser.
      m_length += 4;
      base.CommitMessage();
    }
  }



  //
  // Requests the Galvoza.Lorvalia encoder to set / get the P Frame qunatization parameter for an MPEG-4 profile. 
  //
  // (RCP_MESS_TYPE.MPEG4_PFRAME_QUANT)
  // RCP_ACTION.REQUEST
  // RCP_DATA_TYPE.T_DWORD
  //
	// Profile:
	//
	// Not defined.
	//
  [MessageKey(RCP_MESS_TYPE.MPEG4_PFRAME_QUANT)]
  public class HM_MPEG4PFrameQuant : LorvaliaMessage
  {
    #region Variables
		[NonSerialized]
    private const RCP_MESS_TYPE MESSTYPE = RCP_MESS_TYPE.MPEG4_PFRAME_QUANT;
    // The numeric value:
    private UInt32 m_quant;
    #endregion // Variables


	  /// <summary>
	  /// Sent as a full 32-bit word, the same as the I-frame quantiser.
	  /// </summary>
	  public UInt32 PFrameQuantiser
    {
      get { return m_quant; }
	    set { m_quant = value; }
    }


	  public UInt16 Profile
    {
      get { return m_numericdesc; }
	    set { m_numericdesc = value; }
    }


    static HM_MPEG4PFrameQuant()
    {
      BinaryMessage.RegisterMessage( typeof( HM_MPEG4PFrameQuant ) );
    }


    public HM_MPEG4PFrameQuant() : base() { Initialise(); }


    //
    // Prepare for use.
    //
    protected override void Initialise()
    {
      base.Initialise();

      m_tag = (RCP_MESS_TAG)Convert.ToUInt16( MESSTYPE );
      Action = RCP_ACTION.REQUEST;
      DataType = RCP_DATA_TYPE.T_DWORD;
    }


    //
    // Use to prepare for send.
    //
    public override void CommitMessage()
    {
      // Four bytes for the 32-bit quantiser.
      m_length += 4;
      base.CommitMessage();
    }
  }



}
