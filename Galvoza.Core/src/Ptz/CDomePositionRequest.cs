/*
 * Carries a dome position request body of three 16-bit values, pan, tilt and zoom, six bytes in
 * all. Each value travels high byte first: InternalSerialise writes it with shifts and
 * InternalDeserialise reads it back in that order. The internal constructor stamps the position
 * request content code, and the buffer constructor passes received bytes to the base class.
 */
using System;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Ptz
{
	internal class CDomePositionRequest : CDomePacket
	{
		#region Private Fields
		private ushort m_panPos;
		private ushort m_tiltPos;
		private ushort m_zoomPos;
		#endregion

		#region Properties
		public ushort PanPosition
		{
			get {return m_panPos;}
			set {m_panPos = value;}
		}	// end PanPosition

		public ushort TiltPostion
		{
			get {return m_tiltPos;}
			set {m_tiltPos = value;}
		}	// end TiltPosition

		public ushort ZoomPosition
		{
			get {return m_zoomPos;}
			set {m_zoomPos = value;}
		}	// end ZoomPosition

		#endregion

		internal CDomePositionRequest()
		{
			InternalContentCode = PacketCode.DomePositionRequest;
		}

		public CDomePositionRequest(byte[] buff) : base(buff){}

		#region Protected Methods

		protected override int InternalDeserialise(byte[] data)
		{
			int idx = base.InternalDeserialise(data);

			m_panPos = BitConverter.ToUInt16(Sys.GetReverseBytes(data, idx, 2), 0);
			idx += 2;		// Using uint16 makes this trickier

			m_tiltPos = BitConverter.ToUInt16(Sys.GetReverseBytes(data, idx, 2), 0);
			idx += 2;

			m_zoomPos = BitConverter.ToUInt16(Sys.GetReverseBytes(data, idx, 2), 0);
			idx += 2;
			return idx;
		}

		protected override byte[] InternalSerialise()
		{
			// Example: a pan of 0x1234 becomes the bytes 0x12 then 0x34.
			return new byte[]{(byte)(m_panPos >> 8), (byte)m_panPos, 
								(byte)(m_tiltPos >> 8), (byte)m_tiltPos,
								(byte)(m_zoomPos >> 8), (byte)m_zoomPos};
		}

		#endregion
	}
}
