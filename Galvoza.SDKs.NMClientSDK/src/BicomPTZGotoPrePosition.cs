/*
 * Bicom go-to-preset packet whose preset number is stored in bits 4-11 of the object ID; for
 * example, preset 5 on object 8192 gives ID 8272.
 */
using Galvoza.NetMedEx.Utility;

namespace Galvoza.SDKs.NMClientSDK
{
	internal class BicomPTZGotoPrePosition: BicomPacket
	{


		internal BicomPTZGotoPrePosition() : base()
		{
			base.ObjectID	= BicomPacket.PTZ_PREPOSITION_OBJ;
			base.OperationCode	= BicomPacket.MESS_PTZ_GOTOPRESET;
			base.ServerID	= BicomPacket.PTZ_SERVER_ID;
		}
		
		public BicomPTZGotoPrePosition(byte[] buff) : base(buff){}

		public ushort PresetNumber
		{
			get { return Sys.GetValue(4, 8, m_objectID); }
			set { Sys.SetValue(4, 8, value, ref m_objectID); }
		}
	}
}
