/*
 * Parses one MPEG-2 PES packet from a stream during construction. After the start code, stream id
 * and length are read, the stream id decides what happens next: a program stream map takes over,
 * DoPesPacket decodes the optional header and payload, or the packet is skipped. The results are
 * read back through properties.
 */
#define CS_LOGGING_SDK

using System;
using System.IO;
using Galvoza.Core.Logging;

namespace Galvoza.Core.Media.Mpeg2TS
{
	/// <summary>MPEG2 PES packet</summary>
	public sealed class PesPacket : Mp2tsBase
	{
		public const uint START_CODE = 0x00000001;

		// All those we care about
		public const uint program_stream_map = 188;
		public const uint private_stream_1 = 189;
		public const uint padding_stream = 190;
		public const uint private_stream_2 = 191;
		public const uint ECM_stream = 240;
		public const uint EMM_stream = 241;
		public const uint program_stream_directory = 255;
		public const uint ITU_T_RecH222_1TypeE = 248;

		// aka, 0xe0
		public const uint VID_STREAM = 0x000000e0;

		// aka 0x60
		public const uint AUD_STREAM = 0x00000060;

		private static readonly byte [] SC = new byte [] { 0x00, 0x00, 0x01 };

		/// <summary>
		/// First four bytes of the packet: the 24-bit start code above the one-byte stream id,
		/// split apart by StartCode and StreamID.
		/// </summary>
		private uint   m_sc_id;
		/// <summary>
		/// Count of bytes after the length field; zero marks a packet of unbounded length.
		/// </summary>
		private uint   m_len;
		private ushort m_control;
		private byte   m_headLen;
		private ulong  m_pts;
		private ulong  m_dts;
		private ulong  m_escrBase;
		private ulong  m_escrExt;
		private uint   m_esRate;
		private byte[] m_payload = new byte[]{};

		private Mp2tsBase m_sysStream;

		private Galvoza.Core.Media.RTP.RTPDataHeader m_rtpHeader;

		public static ushort ParsePktLen (byte[] buffer)
		{
			if (buffer.Length < 6)
			{
				Mp2tsBase.ReportLackOfBytes();
			}

			for (int i = 0; i < 3; i++)
			{
				if (buffer[i] != SC[i])
				{
					Mp2tsBase.ReportLackOfBytes();
				}
			}
			// The length is big-endian in bytes 4-5, so the bytes are swapped for BitConverter on
			// a little-endian host: 00 00 01 E0 01 2C yields 0x012C = 300.
			return BitConverter.ToUInt16(new byte [] { buffer[5], buffer[4] }, 0);
		}

		public PesPacket (Stream stream) : this (stream, true)
		{
		}

		/// <summary>
		/// With fContent false only the prefix and length are read, leaving the stream at the flag
		/// bytes.
		/// </summary>
		public PesPacket (Stream stream, bool fContent) : base(stream)
		{
			m_sc_id = ReadUInt32();
			m_len = ReadUInt16();

			if (!fContent)
			{
				return;
			}

			bool packetOk=true;

			switch (StreamID)
			{
				// The program stream map reads its content from the stream itself, so this packet
				// keeps an empty payload and SystemStream is its result.
				case program_stream_map:
					// This is a directory, treat specially
					m_sysStream = new MpegPS.ProgStreamMap (stream, m_sc_id, m_len);
					return;
				case program_stream_directory:
				case private_stream_1:
				case padding_stream:
				case private_stream_2:
				case ECM_stream:
				case EMM_stream:
				case ITU_T_RecH222_1TypeE:
					packetOk = false;
					break;

				default:
					// Ids 0xE0-0xEF pass the video mask. Ids 0xC0-0xDF pass the IsMpegAudio test.
					if ((StreamID & VID_STREAM) == VID_STREAM)
					{
						packetOk = true;
					}
					else if (IsMpegAudio)
					{
						packetOk = true;
					}
					else
					{
						packetOk = false;
					}
					break;
			}

			if (packetOk)
			{
				DoPesPacket();
			}
			else
			{
				// Log it and skip
				if (m_len > 0)  // Cannot skip on unbounded length packets
				{
					LOG.DEBUG_SDK ("NON PES packet found");
					// Skipping m_len bytes passes every byte after the length field; Payload stays
					// empty.
					SkipBytes ((int)(m_len));
				}
			}
		}

		/// <summary>
		/// Decodes a 33-bit timestamp from five bytes, dropping the marker bit in each part: bytes
		/// 23 00 03 00 05 give 1&lt;&lt;30 + 1&lt;&lt;15 + 2 = 1073774594.
		/// </summary>
		ulong GetPTS()
		{
			ulong pts = (ulong)( (ReadByte() >> 1) & 0x7) << 30;
			long val = (ReadByte() << 8) | ReadByte();

			pts |= (ulong)((val >> 1) << 15);
			
			val = (ReadByte() << 8) | ReadByte();
			pts |= (ulong)(val >> 1);

			return pts;
		}

		/// <summary>Process the PES packet</summary>
		private void DoPesPacket ()
		{
			// Prefix has been eaten, now do the header
			m_control = ReadUInt16();
			// The header length counts only the optional fields after this byte, so headEnd is
			// where the payload begins.
			m_headLen = ReadByte();

			long headEnd = BaseStream.Position + m_headLen;

			if (PresTimestampFlag)
			{
				m_pts = GetPTS();
			}

			if (DecTimestampFlag)
			{
				m_dts = GetPTS();
			}

			if (ESCRFlag)
			{
				// The extension is 9 bits at bit 1; the 33-bit base is rejoined from 15-, 15- and
				// 3-bit pieces at bits 11, 27 and 43.
				ulong fullEscr = ReadUInt64(6);

				m_escrExt = GetValue (1, 9, fullEscr);

				m_escrBase = GetValue (11, 15, fullEscr) +
							(GetValue (27, 15, fullEscr) << 15) +
							(GetValue (43, 3, fullEscr) << 30);
			}

			if (ESRateFlag)
			{
				// Three bytes hold the 22-bit ES rate between marker bits at 0 and 23.
				uint field = ReadUInt32 (3);
				m_esRate = GetValue (1, 22, field);
			}

			if (TrickModeFlag)
			{
				SkipBytes (1);
			}

			if (AddCopyInfoFlag)
			{
				SkipBytes (1);
			}

			if (CRCFlag)
			{
				SkipBytes (2);
			}

			long headRemaining = headEnd - BaseStream.Position;
			// Flags that read past headEnd are reported; otherwise unparsed bytes such as
			// extension data are skipped so the payload read starts at headEnd.
			if (headRemaining < 0)
			{
				Mp2tsBase.ReportLackOfBytes();
			}
			else
			{
				SkipBytes ((int)headRemaining);
			}

			if (m_len > 0)
			{
				// The 3 covers the two flag bytes and the header length byte: m_len 100 with
				// m_headLen 5 gives a 92-byte payload.
				long payloadLen = m_len - (m_headLen + 3);
				if (payloadLen < 0)
				{
					Mp2tsBase.ReportLackOfBytes();
				}
				else
				{
					m_payload = ReadBytes ((int)payloadLen);
				}
			}
			else
			{
				// Send back the lot
				if (BaseStream.Length - BaseStream.Position > 0)
				{
					// An unbounded packet takes every byte from the current position up to
					// BaseStream.Length.
					m_payload = ReadBytes ((int)(BaseStream.Length - BaseStream.Position));
				}
			}
		}

		public bool IsValid()
		{
			return StartCode == START_CODE;
		}

		public uint Length
		{
			get {
				return m_len;
			}
		}

		public RTP.RTPDataHeader RTPHeader
		{
			get {
				return m_rtpHeader;
			}

			set {
				m_rtpHeader = value;
			}
		}

		public Mp2tsBase SystemStream
		{
			get {
				return m_sysStream;
			}
		}

		///////////////////////////////
		// PES header access
		public uint StartCode
		{
			get {
				return GetValue (8, 24, m_sc_id);
			}
		}

		public uint StreamID
		{
			get {
				return GetValue (0, 8, m_sc_id);
			}
		}

		public uint StreamNumber
		{
			get {
				return GetValue (0, 5, m_sc_id);
			}
		}

		public bool IsMpegAudio
		{
			get {
				// Top three bits of the stream id equal to 110 select ids 0xC0 to 0xDF.
				return GetValue (5, 3, m_sc_id) == 6;
			}
		}

		public bool IsMpegVideo
		{
			get {
				return GetValue (4, 4, m_sc_id) == 0xE;
			}
		}

		/// <summary>
		/// Gets the audio or video stream number.
		/// </summary>
		/// <exception cref="System.InvalidOperationException"> thrown if its neither video nor audio</exception>
		public uint AVStreamID
		{
			get {
				// Audio ids carry a 5-bit stream number and video ids a 4-bit one: 0xC3 gives 3
				// and 0xE1 gives 1.
				if (IsMpegAudio)
				{
					return GetValue (0, 5, m_sc_id);
				}
				if (IsMpegVideo)
				{				
					return GetValue (0, 4, m_sc_id);
				}
				throw new InvalidOperationException ("Not a video or audio stream packet");
			}
		}
		
		public byte ScramCtrl
		{
			get {
				return (byte)GetValue (12, 2, m_control);
			}
		}

		public bool PriorityFlag
		{
			get {
				return GetBoolValue (11, m_control);
			}
		}

		public bool IsDataAligned
		{
			get {
				return GetBoolValue (10, m_control);
			}
		}

		public bool CopyrightFlag
		{
			get {
				return GetBoolValue (9, m_control);
			}
		}

		public bool OrigCopyFlag
		{
			get {
				return GetBoolValue (8, m_control);
			}
		}

		public bool PresTimestampFlag
		{
			get {
				return GetBoolValue (7, m_control);
			}
		}

		public bool DecTimestampFlag
		{
			get {
				return GetBoolValue (6, m_control);
			}
		}

		public bool ESCRFlag
		{
			get {
				return GetBoolValue (5, m_control);
			}
		}

		public bool ESRateFlag
		{
			get {
				return GetBoolValue (4, m_control);
			}
		}

		public bool TrickModeFlag
		{
			get {
				return GetBoolValue (3, m_control);
			}
		}
	
		public bool AddCopyInfoFlag
		{
			get {
				return GetBoolValue (2, m_control);
			}
		}	

		public bool CRCFlag
		{
			get {
				return GetBoolValue (1, m_control);
			}
		}

		public bool ExtFlag
		{
			get {
				return GetBoolValue (0, m_control);
			}
		}

		public ulong PresTimestamp
		{
			get {
				return m_pts;
			}

			set {
				m_pts = value;
			}
		}
	
		public ulong DecTimestamp
		{
			get {
				return m_dts;
			}
		}
	
		public ulong ESCRBase
		{
			get {
				return m_escrBase;
			}
		}

		public ulong ESCRExt
		{
			get {
				return m_escrExt;
			}
		}

		public uint ESRate
		{
			get {
				return m_esRate;
			}
		}

		public byte[] Payload
		{
			get {
				return m_payload;
			}
		}
	}
}
