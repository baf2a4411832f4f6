/*
 * Bicom GET request and reply for a position value. The request is header-only because no payload
 * is serialised; the reply carries one big-endian ushort after the 6-byte header.
 */
using System;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.SDKs.NMClientSDK
{
	internal class BicomGetUShortFromPosition : BicomPacket
	{
		ushort m_nValue = 0;

		internal BicomGetUShortFromPosition() : base()
		{
			// Pan by default; callers change ObjectID to query tilt or zoom.
			base.ObjectID	= BicomPacket.PTZ_POSITION_PAN;
			base.OperationCode	= BicomPacket.MESS_GET;
			base.ServerID	= BicomPacket.PTZ_SERVER_ID;
			base.RequireReply = true;
			base.ReceiveErrors = true;
		}
		
		public BicomGetUShortFromPosition(byte[] buff) : base(buff){}

		public ushort		Value
		{
			get { return m_nValue; }
			set { m_nValue = value; }
		}
		
		protected override int InternalDeserialise(byte[] data)
		{
			int nCur = base.InternalDeserialise (data);
			
			m_nValue = BitConverter.ToUInt16(Sys.GetReverseBytes(data, nCur, 2), 0);
			nCur+=2;

			return nCur;
		}

	}
}
