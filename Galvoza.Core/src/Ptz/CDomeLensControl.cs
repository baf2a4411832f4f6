/*
 * Carries a four-byte lens control body: focus command, focus data, iris command, iris data. The
 * internal constructor stamps the lens control content code on a new packet, and the buffer
 * constructor hands received bytes to the base class. Serialising and deserialising both use this
 * same byte order.
 */
namespace Galvoza.Core.Ptz
{
	internal class CDomeLensControl : CDomePacket
	{
		#region Private Fields
		private byte m_focusCmd;
		private byte m_irisCmd;
		private byte m_focusData;
		private byte m_irisData;
		#endregion
		#region Properties
		public byte FocusCommand
		{
			get {return m_focusCmd;} 
			set {m_focusCmd = value;} 
		}	// end FocusCommand

		public byte FocusData
		{
			get {return m_focusData;} 
			set {m_focusData = value;} 
		}	// end FocusData

		public byte IrisCommand
		{
			get {return m_irisCmd;} 
			set {m_irisCmd = value;} 
		}	// end IrisCommand

		public byte IrisData
		{
			get {return m_irisData;} 
			set {m_irisData = value;} 
		}	// end IrisData
		#endregion
		
		internal CDomeLensControl()
		{
			InternalContentCode = PacketCode.LensControl;
		}

		public CDomeLensControl(byte[] buff) : base(buff){}

		#region Protected Methods

		protected override int InternalDeserialise(byte[] data)
		{
			int idx = base.InternalDeserialise(data);

			// Reading starts at the offset the base header parse returns, and fewer than four
			// bytes left after it throws IndexOutOfRangeException.
			m_focusCmd = data[idx ++];
			m_focusData = data[idx ++];
			m_irisCmd = data[idx ++];
			m_irisData = data[idx ++];

			return idx;
		}

		protected override byte[] InternalSerialise()
		{
			return new byte[]{m_focusCmd, m_focusData, m_irisCmd, m_irisData};
		}

		#endregion
	}
}
