/*
 * Same layout as the fine-speed packet but with opcode MESS_PTZ_MOVCONTVARSPEED. The six-byte
 * header is followed by one byte each for pan, tilt and zoom, and each byte packs a speed and a
 * direction flag.
 */
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Ptz{
	internal class BicomCVSPTZPacket: BicomPacket {
		
		/// <summary>
		/// Shared by PanSpeed, in field (0, 4), and PanDirection, in field (7, 1), and sent as one
		/// byte.
		/// </summary>
		private byte m_panSpeed;
		private byte m_tiltSpeed;
		private byte m_zoomSpeed;

		#region public properties

		public byte PanSpeed{
			get{
				return Sys.GetValue(0, 4, m_panSpeed);
			}
			set{
				Sys.SetValue(0, 4, value, ref m_panSpeed);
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
				return Sys.GetValue(0, 4, m_tiltSpeed);
			}
			set{
				Sys.SetValue(0, 4, value, ref m_tiltSpeed);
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
		/// Zoom speed uses field (0, 3), while pan and tilt in this class use (0, 4).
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

		internal BicomCVSPTZPacket(){
			this.ObjectID = PTZ_POSITION_OBJ;
			this.OperationCode = MESS_PTZ_MOVCONTVARSPEED;
			this.ServerID = PTZ_SERVER_ID;
		}

		public BicomCVSPTZPacket(byte[] buff) : base(buff){
		}

		#endregion

		/// <summary>
		/// The base reads the header and returns 6, and the three speed bytes follow. A buffer
		/// shorter than 9 bytes throws here, and Deserialise catches that and returns null.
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
