/*
 * Holds a dome position seek body with the same layout as a position request: pan, tilt and zoom
 * as 16-bit values, six bytes, each high byte first. Only the content code set by the internal
 * constructor tells the two apart. Received bytes go through the buffer constructor to the base
 * class.
 */
using System;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Ptz
{
	internal class CDomePositionSeek : CDomePacket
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

		internal CDomePositionSeek()
		{
			InternalContentCode = PacketCode.DomePositionSeek;
		}

		public CDomePositionSeek(byte[] buff) : base(buff){}

		#region Protected Methods

		protected override int InternalDeserialise(byte[] data)
		{
			int idx = base.InternalDeserialise(data);

			// BitConverter reads in host byte order, so the pair passes through
			// Sys.GetReverseBytes first to match the high-byte-first order that InternalSerialise
			// writes.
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
			return new byte[]{(byte)(m_panPos >> 8), (byte)m_panPos, 
								(byte)(m_tiltPos >> 8), (byte)m_tiltPos,
								(byte)(m_zoomPos >> 8), (byte)m_zoomPos};
		}

		#endregion
	}
}
