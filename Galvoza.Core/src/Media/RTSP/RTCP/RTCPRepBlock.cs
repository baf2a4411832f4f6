using System.IO;

namespace Galvoza.Core.Media.RTSP.RTCP
{
	/// <summary>
	/// This class represents a block of a report packet and is used by SR and RR rtcp messages.
	/// </summary>
	public sealed class RTCPRepBlock
	{
		/// <summary>
		/// SIZE counts 32-bit words, not bytes: the block is six big-endian words, 24 bytes on the
		/// wire.
		/// </summary>
		public const int SIZE = 6;

		private uint m_ssrc;
		private uint m_data;
		private uint m_hiSeqRx;
		private uint m_jitter;
		private uint m_lastSR;
		private uint m_lastSRDelay;

		/// <summary>
		/// Constructs a new empty report block
		/// </summary>
		public RTCPRepBlock()
		{
		}

		/// <summary>
		/// Constructs a new report block from a given raw report block
		/// </summary>
		/// <param name="s">Stream containing raw report block</param>
		public RTCPRepBlock(Stream s)
		{
			// Fields are read in wire order, each as a big-endian word; reordering these reads or
			// the matching writes in Serialise breaks the layout.
			m_ssrc = BinaryRW.ReadUInt32(s, true);
			m_data = BinaryRW.ReadUInt32(s, true);
			m_hiSeqRx = BinaryRW.ReadUInt32(s, true);
			m_jitter = BinaryRW.ReadUInt32(s, true);
			m_lastSR = BinaryRW.ReadUInt32(s, true);
			m_lastSRDelay = BinaryRW.ReadUInt32(s, true);
		}

		/// <summary>
		/// Serializes the block
		/// </summary>
		/// <param name="s">Stream to write to</param>
		public void Serialise(Stream s)
		{
			// Must write the same six words in the same order the stream constructor reads them,
			// so a serialised block reads back unchanged.
			BinaryRW.WriteUInt32(s, m_ssrc, true);
			BinaryRW.WriteUInt32(s, m_data, true);
			BinaryRW.WriteUInt32(s, m_hiSeqRx, true);
			BinaryRW.WriteUInt32(s, m_jitter, true);
			BinaryRW.WriteUInt32(s, m_lastSR, true);
			BinaryRW.WriteUInt32(s, m_lastSRDelay, true);
		}

		/// <summary>
		/// The source all this report block is for.
		/// </summary>
		public uint SSRC
		{
			get { return m_ssrc; }
			set { m_ssrc = value; }
		}

		/// <summary>
		/// The fraction of RTP data packets from source SSRC lost since the previous SR or
		/// RR packet was sent.
		/// </summary>
		public byte FractionLost
		{
			// The top 8 bits of the shared word hold the fraction lost; the low 24 bits hold the
			// cumulative loss, so both properties edit the same field.
			get { return (byte)BitGetSet.GetValue(24, 8, m_data); }
			set { BitGetSet.SetValue(24, 8, ref m_data, value); }
		}

		/// <summary>
		/// The cumulative number of packets lost since the beginning of
		/// reception.
		/// </summary>
		public int CumPacketLoss
		{
			// Only 24 bits are kept: a value above 16777215 or a negative value cast to uint loses
			// its upper bits.
			get { return (int)BitGetSet.GetValue(0, 24, m_data); }
			set { BitGetSet.SetValue(0, 24, ref m_data, (uint)value); }
		}

		/// <summary>
		/// The low 16 bits contain the highest sequence number received in an
		/// RTP data packet from source SSRC, and the most significant 16
		/// bits extend that sequence number with the corresponding count of
		/// sequence number cycles.
		/// </summary>
		public uint HighSeqRx
		{
			// Example: 0x0002FFFF means two sequence cycles with highest sequence number 65535.
			get { return m_hiSeqRx; }
			set { m_hiSeqRx = value; }
		}

		/// <summary>
		/// An estimate of the statistical variance of the RTP data packet
		/// interarrival time.
		/// </summary>
		public uint Jitter
		{
			get { return m_jitter; }
			set { m_jitter = value; }
		}


		/// <summary>
		/// The middle 32 bits out of 64 in the NTP timestamp (as explained in
		/// Section 4) received as part of the most recent RTCP sender
		/// report (SR) packet from source SSRC. If no SR has been received yet,
		/// the field is set to zero.
		/// </summary>
		public uint LastSRTS
		{
			get { return m_lastSR; }
			set { m_lastSR = value; }
		}

		/// <summary>
		/// The delay, expressed in units of 1/65536 seconds, between receiving
		/// the last SR packet from source SSRC and sending this report block. If
		/// no SR packet has been received yet from SSRC, this field is set to zero.
		/// </summary>
		public uint LastSRDelay
		{
			// Example: a delay of 1.5 seconds is stored as 98304 (1.5 * 65536).
			get { return m_lastSRDelay; }
			set { m_lastSRDelay = value; }
		}
	}
}
