/*
 * Bicom variable-speed continuous-move packet (MESS_PTZ_MOVCONTVARSPEED on the PTZ position
 * object), sent by BicomIPProtocol.SetDirection. Pan and tilt speeds occupy bits 0-3 (0-15) and
 * zoom speed bits 0-2. Each direction sits in bit 7 of the same byte.
 */
using Galvoza.NetMedEx.Utility;

namespace Galvoza.SDKs.NMClientSDK
{
	internal class BicomCVSPTZPacket : BicomPacket
	{
		private byte m_panSpeed;
		private byte m_tiltSpeed;
		private byte m_zoomSpeed;
		
		public byte PanSpeed
		{
			get { return Sys.GetValue(0, 4, m_panSpeed); }
			set { Sys.SetValue(0, 4, value, ref m_panSpeed); }
		}
		public BiComPTZMovement PanDirection
		{
			get { return (BiComPTZMovement)Sys.GetValue(7, 1, m_panSpeed); }
			set { Sys.SetValue(7, 1, (byte)value, ref m_panSpeed); }
		}

		public byte TiltSpeed
		{
			get { return Sys.GetValue(0, 4, m_tiltSpeed); }
			set { Sys.SetValue(0, 4, value, ref m_tiltSpeed); }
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


		internal BicomCVSPTZPacket() : base()
		{
			base.ObjectID	= BicomPacket.PTZ_POSITION_OBJ;
			base.OperationCode	= BicomPacket.MESS_PTZ_MOVCONTVARSPEED;
			base.ServerID	= BicomPacket.PTZ_SERVER_ID;
			// A reply is requested; SetDirection waits for one carrying the same object ID and
			// operation code.
			base.RequireReply = true;
		}
		
		public BicomCVSPTZPacket(byte[] buff) : base(buff){}		
		
		/// <summary>
		/// Only the header is read, so a decoded reply keeps zero speeds and directions.
		/// </summary>
		protected override int InternalDeserialise(byte[] data)
		{
			return base.InternalDeserialise (data);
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
