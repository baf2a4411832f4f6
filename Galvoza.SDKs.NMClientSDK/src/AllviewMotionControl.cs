/*
 * AllView motion-control packet carrying one pan, one tilt and one zoom byte after the common
 * header. The byte-array constructor decodes through the base class, which calls the
 * InternalDeserialise override below to fill the three fields.
 */
namespace Galvoza.SDKs.NMClientSDK
{
	internal class AllViewMotionControl : AllViewPacket
	{
		private byte m_pan;
		private byte m_tilt;
		private byte m_zoom;

		public byte PanValue
		{
			get{return m_pan;}
			set{m_pan = value;}
		}

		public byte TiltValue
		{
			get{return m_tilt;}
			set{m_tilt = value;}
		}

		public byte ZoomValue
		{
			get{return m_zoom;}
			set{m_zoom = value;}
		}


		internal AllViewMotionControl() : base()
		{
			InternalContentCode = MESS_MOTIONCONTROL;
		}
		
		public AllViewMotionControl(byte[] buff) : base(buff){}		
		
		protected override int InternalDeserialise(byte[] data)
		{
			int nCur = base.InternalDeserialise (data);
			
			m_pan = data[nCur++];
			m_tilt = data[nCur++];
			m_zoom = data[nCur++];

			return nCur;
		}
		
		/// <summary>
		/// The payload order pan, tilt, zoom must match the read order in InternalDeserialise.
		/// </summary>
		protected override byte[] InternalSerialise()
		{
			byte[] _buff = new byte[3];
			
			_buff[0] = m_pan;
			_buff[1] = m_tilt;
			_buff[2] = m_zoom;
			
			return _buff;
		}

	}
}
