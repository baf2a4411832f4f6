/*
 * Requests or carries a two-byte position value. The registry maps GET on the pan, tilt and zoom
 * objects to this class, while a new instance starts on PTZ_POSITION_PAN.
 */
using System;
using Galvoza.NetMedEx.Utility;


namespace Galvoza.Core.Ptz{
	/// <summary>
	/// Packet reading a ushort value of a position object.
	/// </summary>
	internal class BicomGetUShortFromPosition : BicomPacket{
		
		private ushort m_nValue = 0;

		#region constructor

		internal BicomGetUShortFromPosition(){
			this.ObjectID = PTZ_POSITION_PAN;
			this.OperationCode = MESS_GET;
			this.ServerID = PTZ_SERVER_ID;
			// RequireReply and ReceiveErrors are set on top of the default 0x80 flags. With no
			// InternalSerialise override, Serialise sends the six-byte header alone.
			this.RequireReply = true;
			this.ReceiveErrors = true;
		}

		public BicomGetUShortFromPosition(byte[] buff) : base(buff){
		}

		#endregion

		#region public properties

		public ushort Value{
			get{
				return m_nValue;
			}
			set{
				m_nValue = value;
			}
		}
		
		#endregion

		protected override int InternalDeserialise(byte[] data){
			int i = base.InternalDeserialise(data);

			//Decode for this class
			m_nValue = BitConverter.ToUInt16(Sys.GetReverseBytes(data, i, 2), 0);
			i += 2;

			return i;
		}

	}
}
