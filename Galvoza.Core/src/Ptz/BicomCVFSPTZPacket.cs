/*
 * A move packet with opcode MESS_PTZ_MOVCONTVARFINSPEED on PTZ_POSITION_OBJ. After the six-byte
 * header come three bytes for pan, tilt and zoom, and each byte packs a speed field and a
 * direction flag.
 */
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Ptz{
	/// <summary>
	/// Generic packet
	/// </summary>
	internal class BicomCVFSPTZPacket : BicomPacket{

		/// <summary>
		/// Holds both PanSpeed, in field (0, 7), and PanDirection, in field (7, 1), so the two go
		/// out as a single byte.
		/// </summary>
		private byte m_panSpeed;
		private byte m_tiltSpeed;
		private byte m_zoomSpeed;

		#region public properties

		public byte PanSpeed{
			get{
				return Sys.GetValue(0, 7, m_panSpeed);
			}
			set{
				Sys.SetValue(0, 7, value, ref m_panSpeed);
			}
		}
		
		public BiComPTZMovement PanDirection{
			get{
				return (BiComPTZMovement)Sys.GetValue(7, 1, m_panSpeed);
			}
			set{
				Sys.SetValue(7, 1, (byte)value, ref m_panSpeed);
			}
		}

		public byte TiltSpeed{
			get{
				return Sys.GetValue(0, 7, m_tiltSpeed);
			}
			set{
				Sys.SetValue(0, 7, value, ref m_tiltSpeed);
			}
		}

		public BiComPTZMovement TiltDirection{
			get{
				return (BiComPTZMovement)Sys.GetValue(7, 1, m_tiltSpeed);
			}
			set{
				Sys.SetValue(7, 1, (byte)value, ref m_tiltSpeed);
			}
		}

		/// <summary>
		/// Zoom speed uses field (0, 3), which is narrower than the (0, 7) field that pan and tilt
		/// use here.
		/// </summary>
		public byte ZoomSpeed{
			get{
				return Sys.GetValue(0, 3, m_zoomSpeed);
			}
			set{
				Sys.SetValue(0, 3, value, ref m_zoomSpeed);
			}
		}

		public BiComPTZMovement ZoomDirection{
			get{
				return (BiComPTZMovement)Sys.GetValue(7, 1, m_zoomSpeed);
			}
			set{
				Sys.SetValue(7, 1, (byte)value, ref m_zoomSpeed);
			}
		}
		
		#endregion

		#region constructor

		internal BicomCVFSPTZPacket(){
			this.ObjectID = PTZ_POSITION_OBJ;
			this.OperationCode = MESS_PTZ_MOVCONTVARFINSPEED;
			this.ServerID = PTZ_SERVER_ID;
		}

		public BicomCVFSPTZPacket(byte[] buff) : base(buff){
		}

		#endregion

		/// <summary>
		/// Reads the three bytes right after the header, starting at the index the base returned
		/// (6), in pan, tilt, zoom order to match InternalSerialise.
		/// </summary>
		protected override int InternalDeserialise(byte[] data){
			int i = base.InternalDeserialise(data);
			m_panSpeed = data[i++];
			m_tiltSpeed = data[i++];
			m_zoomSpeed = data[i++];
			return i;
		}

		protected override byte[] InternalSerialise(){
			return new byte[] {m_panSpeed, m_tiltSpeed, m_zoomSpeed};
		}
	}
}
