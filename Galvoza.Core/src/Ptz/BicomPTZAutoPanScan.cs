/*
 * Sets or queries the auto pan/scan mode with MESS_SETGET. It sends no body and keeps the mode
 * inside the object ID.
 */
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Ptz{
	/// <summary>
	/// packet for auto scan and pan 
	/// </summary>
	internal class BicomPTZAutoPanScan:BicomPacket{

		#region const definitions

		public const ushort MODE_ON = 0x1;
		public const ushort MODE_OFF = 0x0;
		
		#endregion

		#region constructors

		internal BicomPTZAutoPanScan(){
			this.ObjectID = BicomPacket.PTZ_AUTOPANSCAN_MODE;
			this.OperationCode = BicomPacket.MESS_SETGET;
			this.ServerID = PTZ_SERVER_ID;
		}

		public BicomPTZAutoPanScan(byte[] buff) : base(buff){
		}
	
		#endregion

		#region public properties

		public ushort Mode{
			get{
				// Field (0, 1) of m_objectID. The registry maps both 0x101 and 0x100 with
				// MESS_SETGET to this class, so each mode value has its own key.
				return Sys.GetValue(0, 1, m_objectID);
			}
			set{
				Sys.SetValue(0, 1, value, ref this.m_objectID);
			}
		}
		
		#endregion
		

	}
}
