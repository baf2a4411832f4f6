/*
 * Carries a two-byte mimic control body, command then data. The internal constructor stamps the
 * mimic control content code for sending, and the buffer constructor passes received bytes to the
 * base class.
 */
namespace Galvoza.Core.Ptz
{
	internal class CDomeMimicControl : CDomePacket
	{
		#region Private Fields
		private byte m_mimicCmd;
		private byte m_mimicData;
		#endregion

		#region Properties

		public byte MimicCommand
		{
			get {return m_mimicCmd;}
			set {m_mimicCmd = value;}
		}	// end MimicCommand

		public byte MimicData
		{
			get {return m_mimicData;}
			set {m_mimicData = value;}
		}	// end MimicData

		#endregion

		internal CDomeMimicControl()
		{
			InternalContentCode = PacketCode.MimicControl;
		}

		public CDomeMimicControl(byte[] buff) : base(buff){}

		#region Protected Methods

		protected override int InternalDeserialise(byte[] data)
		{
			int idx = base.InternalDeserialise(data);

			m_mimicCmd = data[idx ++];
			m_mimicData = data[idx ++];

			return idx;
		}

		protected override byte[] InternalSerialise()
		{
			// Only the body is returned, in the order InternalDeserialise reads it.
			return new byte[]{m_mimicCmd, m_mimicData};
		}

		#endregion
	}
}
