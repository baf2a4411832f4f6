/*
 * Two header-only packets on PTZ_PREPOSITION_OBJ, one storing a preset and one going to it, each
 * carrying the preset number inside the object ID.
 */
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Ptz{
	/// <summary>
	/// Packet for preset positions
	/// </summary>
	internal class BicomPTZStorePrePosition:BicomPacket{

		#region constructors

		internal BicomPTZStorePrePosition(){
			this.ObjectID = BicomPacket.PTZ_PREPOSITION_OBJ;
			this.OperationCode = BicomPacket.MESS_PTZ_STOREPRESET;
			this.ServerID = PTZ_SERVER_ID;
		}

		/// <summary>
		/// Deserialise's table has no key for either preset operation, so received bytes reach
		/// these classes only through their byte[] constructors.
		/// </summary>
		public BicomPTZStorePrePosition(byte[] buff) : base(buff){
		}

		#endregion

		#region public properties

		public ushort PresetNumber{
			get{
				// Field (4, 8) of m_objectID, so setting a preset changes ObjectID and therefore
				// the header that Serialise writes.
				return Sys.GetValue(4, 8, this.m_objectID);
			}
			set{
				Sys.SetValue(4, 8, value, ref this.m_objectID);
			}
		}
		
		#endregion

	}

	/// <summary>
	/// Packet to go to preset position
	/// </summary>
	internal class BicomPTZGotoPrePosition:BicomPacket{

		#region constructors

		internal BicomPTZGotoPrePosition(){
			this.ObjectID = BicomPacket.PTZ_PREPOSITION_OBJ;
			this.OperationCode = BicomPacket.MESS_PTZ_GOTOPRESET;
			this.ServerID = PTZ_SERVER_ID;
		}

		public BicomPTZGotoPrePosition(byte[] buff) : base(buff){
		}

		#endregion

		#region public properties

		public ushort PresetNumber{
			get{
				return Sys.GetValue(4, 8, this.m_objectID);
			}
			set{
				Sys.SetValue(4, 8, value, ref this.m_objectID);
			}
		}
		
		#endregion
		

	}
}
