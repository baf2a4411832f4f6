/*
 * Bicom continuous-move packet for the PTZ position object with operation
 * MESS_PTZ_MOVCONTVARFINSPEED, carrying pan, tilt and zoom bytes after the 6-byte header. Each
 * byte packs a speed in its low bits and a direction in bit 7.
 */
using Galvoza.NetMedEx.Utility;

namespace Galvoza.SDKs.NMClientSDK
{
	internal class BicomCVFSPTZPacket : BicomPacket
	{
		private byte m_panSpeed;
		private byte m_tiltSpeed;
		private byte m_zoomSpeed;
		
		/// <summary>
		/// Pan and tilt speeds use bits 0-6 (0-127); zoom speed uses only bits 0-2 (0-7).
		/// </summary>
		public byte PanSpeed
		{
			get { return Sys.GetValue(0, 7, m_panSpeed); }
			set { Sys.SetValue(0, 7, value, ref m_panSpeed); }
		}
		public BiComPTZMovement PanDirection
		{
			get { return (BiComPTZMovement)Sys.GetValue(7, 1, m_panSpeed); }
			set { Sys.SetValue(7, 1, (byte)value, ref m_panSpeed); }
		}

		public byte TiltSpeed
		{
			get { return Sys.GetValue(0, 7, m_tiltSpeed); }
			set { Sys.SetValue(0, 7, value, ref m_tiltSpeed); }
		}
		public BiComPTZMovement TiltDirection
		{
			get { return (BiComPTZMovement)Sys.GetValue(7, 1, m_tiltSpeed); }
			set { Sys.SetValue(7, 1, (byte)value, ref m_tiltSpeed); }
		}

		
		public byte ZoomSpeed
		{
			get { return Sys.GetValue(0, 3, m_zoomSpeed); }
			set { Sys.SetValue(0, 3, value, ref m_zoomSpeed); }
		}
		public BiComPTZMovement ZoomDirection
		{
			get { return (BiComPTZMovement)Sys.GetValue(7, 1, m_zoomSpeed); }
			set { Sys.SetValue(7, 1, (byte)value, ref m_zoomSpeed); }
		}


		/// <summary>
		/// Unlike the variable-speed packet, RequireReply is left at its default, so only bit 7 of
		/// the flags is set.
		/// </summary>
		internal BicomCVFSPTZPacket() : base()
		{
			base.ObjectID	= BicomPacket.PTZ_POSITION_OBJ;
			base.OperationCode	= BicomPacket.MESS_PTZ_MOVCONTVARFINSPEED;
			base.ServerID	= BicomPacket.PTZ_SERVER_ID;
		}
		
		public BicomCVFSPTZPacket(byte[] buff) : base(buff){}		
		
		/// <summary>
		/// Reads the three bytes directly after the header, in the order InternalSerialise writes
		/// them.
		/// </summary>
		protected override int InternalDeserialise(byte[] data)
		{
			int offset = base.InternalDeserialise (data);
			m_panSpeed = data[offset++];
			m_tiltSpeed = data[offset++];
			m_zoomSpeed = data[offset++];
			return offset;
		}
		
		protected override byte[] InternalSerialise()
		{
			byte[] buff = new byte[3];
			
			buff[0] = m_panSpeed;
			buff[1] = m_tiltSpeed;
			buff[2] = m_zoomSpeed;
			
			return buff;
		}
	}
}
