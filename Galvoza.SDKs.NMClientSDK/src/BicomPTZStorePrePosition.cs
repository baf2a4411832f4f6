/*
 * Bicom store-preset packet, built like the go-to packet: the preset number occupies bits 4-11 of
 * the object ID and leaves the 8192 base bit untouched.
 */
using Galvoza.NetMedEx.Utility;

namespace Galvoza.SDKs.NMClientSDK
{
	internal class BicomPTZStorePrePosition : BicomPacket
	{


		internal BicomPTZStorePrePosition() : base()
		{
			base.ObjectID	= BicomPacket.PTZ_PREPOSITION_OBJ;
			base.OperationCode	= BicomPacket.MESS_PTZ_STOREPRESET;
			base.ServerID	= BicomPacket.PTZ_SERVER_ID;
		}
		
		public BicomPTZStorePrePosition(byte[] buff) : base(buff){}

		public ushort PresetNumber
		{
			get { return Sys.GetValue(4, 8, m_objectID); }
			set { Sys.SetValue(4, 8, value, ref m_objectID); }
		}
	}
}
