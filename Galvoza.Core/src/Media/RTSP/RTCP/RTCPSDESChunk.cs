using System.IO;

namespace Galvoza.Core.Media.RTSP.RTCP
{
	/// <summary>
	/// One chunk of a source description packet: the SSRC followed by its items (type, length,
	/// text), ended by a null item and padded to the next 32-bit boundary.
	/// </summary>
	internal sealed class RTCPSDESChunk
	{
		private uint m_ssrc;
		private byte[] m_items;

		/// <summary>
		/// Constructs a chunk from a given raw chunk
		/// </summary>
		/// <param name="s">Stream containing raw chunk</param>
		public RTCPSDESChunk(Stream s)
		{
			m_ssrc = BinaryRW.ReadUInt32(s, true);

			MemoryStream items = new MemoryStream();
			byte type;
			while ((type = BinaryRW.ReadByte(s)) != 0)
			{
				byte len = BinaryRW.ReadByte(s);
				items.WriteByte(type);
				items.WriteByte(len);
				items.Write(BinaryRW.ReadRawBytes(s, len), 0, len);
			}

			// The null item, then padding up to the 32-bit boundary.
			items.WriteByte(0);
			while ((items.Length % 4) != 0)
			{
				items.WriteByte(BinaryRW.ReadByte(s));
			}
			m_items = items.ToArray();
		}

		/// <summary>
		/// Serializes the chunk
		/// </summary>
		/// <param name="s">Stream to write to</param>
		public void Serialise(Stream s)
		{
			BinaryRW.WriteUInt32(s, m_ssrc, true);
			s.Write(m_items, 0, m_items.Length);
		}

		/// <summary>
		/// The chunk length in 32-bit words, as the packet length counts it.
		/// </summary>
		public int Length
		{
			get { return 1 + (m_items.Length / 4); }
		}
	}
}
