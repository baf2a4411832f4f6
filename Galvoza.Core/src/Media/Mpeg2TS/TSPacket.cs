/*
 * Parses one 188-byte MPEG-2 transport stream packet from a stream. The constructor copies the raw
 * bytes into m_data and rereads them through an in-memory stream: first the 32-bit header word,
 * then an AdaptField if the header's flag bit says one is present, then everything left as the
 * payload. All header properties are bit fields taken from the m_control word, so they are ready
 * as soon as construction ends.
 */
namespace Galvoza.Core.Media.Mpeg2TS
{
	using System;
	using System.IO;

	public sealed class TSPacket : Mp2tsBase
	{
		public const byte SYNC_BYTE	= 0x47;	// Transport packet sync byte
		public const int  PKT_LEN	 = 188;		// Transport packet length
		public const ulong MAX_PCR	= 35;		// In secs

		private uint		m_control;
		private AdaptField	m_adp;
		private byte[]		m_payload = new byte[0];
		private byte[] 		m_data = new byte[PKT_LEN];

		public TSPacket(Stream stream)
		{
			// Exactly PKT_LEN bytes are read, so the next packet in the source stream starts right
			// after this one; a short read is handed to ReportLackOfBytes.
			if (stream.Read(m_data, 0, PKT_LEN) != PKT_LEN)
			{
				Mp2tsBase.ReportLackOfBytes ();
			}
			SetStream				(new MemoryStream (m_data));
			
			//------------------------------------------
			// Transport packet header
			//------------------------------------------
			m_control				= ReadUInt32();

			// Section 2.4.3.5
			if (HasAdaptField)
			{
				m_adp				= new AdaptField(BaseStream);
			}

			if (HasPayload)
			{
				// The payload is whatever the header and any adaptation field did not use. For
				// example, with no adaptation field the position is 4 after the header word, so
				// 188 - 4 = 184 bytes are read. If no payload is flagged, m_payload stays an empty
				// array rather than null.
				m_payload			= ReadBytes(PKT_LEN - (int)(BaseStream.Position - BaseStartPos));
			}
		}

		public enum PIDValues : uint
		{
			ProgAssocTab		= 0,
			CAT					= 1,
			TSDT				= 2,
			RESV3				= 3,
			RESV4				= 4,
			RESV5				= 5,
			RESV6				= 6,
			RESV7				= 7,
			RESV8				= 8,
			RESV9				= 9,
			RESVA				= 10,
			RESVB				= 11,
			RESVC				= 12,
			RESVD				= 13,
			RESVE				= 14,
			RESVF				= 15,
			USR_LOW				= 0x0010,
			USR_HIGH			= 0x1ffe,
			NULL				= 0x1fff
		}

		public byte[] Data
		{
			get {return m_data;}
		}

		public bool IsValid
		{
			get
			{
				// Only the sync byte is checked; other header fields are not validated.
				return SyncByte == SYNC_BYTE;
			}
		}

		public bool IsNullPacket
		{
			get
			{
				return PID == (uint)PIDValues.NULL;
			}
		}

		public bool IsProgAssocTab
		{
			get
			{
				return PID == (uint)PIDValues.ProgAssocTab;
			}
		}

		// ----------------------------
		// Mpeg-2 header properties
		// ----------------------------
		public uint SyncByte
		{
			get
			{
				// The (offset, width) pairs used by these properties follow the standard header
				// layout: sync byte in the top 8 bits, then error, payload-start and priority
				// flags, a 13-bit PID, 2 scrambling bits, 2 adaptation-field-control bits and a
				// 4-bit continuity counter.
				return Mp2tsBase.GetValue(24,8, m_control);
			}
		}
		public bool ErrorFlag
		{
			get
			{
				return Mp2tsBase.GetBoolValue(23, m_control);
			}
		}
		public bool PStartFlag
		{
			get
			{
				return Mp2tsBase.GetBoolValue(22, m_control);
			}
		}
		public bool PriorityFlag
		{
			get
			{
				return Mp2tsBase.GetBoolValue(21, m_control);
			}
		}
		public UInt16 PID
		{
			get
			{
				return (ushort)Mp2tsBase.GetValue(8, 13, m_control);
			}
		}
		public uint ScramCtrl
		{
			get
			{
				return Mp2tsBase.GetValue(6, 2, m_control);
			}
		}
		public uint AdaptFieldCtrl
		{
			get
			{
				return Mp2tsBase.GetValue(4, 2, m_control);
			}
		}
		public uint ContCount
		{
			get
			{
				return Mp2tsBase.GetValue(0, 4, m_control);
			}
		}
		public bool HasAdaptField
		{
			get
			{
				// Bits 5 and 4 are the two halves of AdaptFieldCtrl: adaptation field present and
				// payload present.
				return Mp2tsBase.GetBoolValue(5, m_control);
			}
		}
		public bool HasPayload
		{
			get
			{
				return Mp2tsBase.GetBoolValue(4, m_control);
			}
		}
		public AdaptField AdaptField
		{
			get
			{
				return m_adp;
			}
		}
		public byte[] Payload
		{
			get
			{
				return m_payload;
			}
		}
	}
}
