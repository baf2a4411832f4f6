/*
 * Carries a motion control body of one byte each for pan, tilt and zoom. New packets get the
 * motion control content code from the internal constructor, and received ones go through the
 * buffer constructor to the base class.
 */
namespace Galvoza.Core.Ptz
{
	internal class CDomeMotionControl : CDomePacket
	{
		#region Private Fields
		private byte m_pan;
		private byte m_tilt;
		private byte m_zoom;
		#endregion

		#region Properties
		public byte PanValue
		{
			get {return m_pan;}
			set {m_pan = value;}
		}	// end PanValue

		public byte TiltValue
		{
			get {return m_tilt;}
			set {m_tilt = value;}
		}	// end TiltValue

		public byte ZoomValue
		{
			get {return m_zoom;}
			set {m_zoom = value;}
		}	// end ZoomValue
		#endregion

		internal CDomeMotionControl()
		{
			InternalContentCode = PacketCode.MotionControl;
		}

		public CDomeMotionControl(byte[] buff) : base(buff){}

		#region Protected Methods

		protected override int InternalDeserialise(byte[] data)
		{
			int idx = base.InternalDeserialise(data);

			m_pan = data[idx ++];
			m_tilt = data[idx ++];
			// The returned index is three past the base offset, marking the end of this body.
			m_zoom = data[idx ++];

			return idx;
		}

		protected override byte[] InternalSerialise()
		{
			return new byte[]{m_pan, m_tilt, m_zoom};
		}

		#endregion
	}
}
