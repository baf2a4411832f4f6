using System;
using System.IO;

namespace Galvoza.Core.Media.RTSP.RTCP
{
	/// <summary>
	/// Base for control packets; holds the common 4-byte header of one 16-bit flags word and a
	/// 16-bit length, both big-endian.
	/// </summary>
	internal abstract class RTCPMsg
	{
		public const int RTP_VERSION	= 2;

		/* RTCP packet types */
		public const int CTRL_SND_REPORT	= 200;
		public const int CTRL_RCV_REPORT	= 201;
		public const int CTRL_SDES			= 202;
		public const int CTRL_BYE			= 203;
		public const int CTRL_APP			= 204;

		private ushort m_data;
		private ushort m_length;
		
		/// <summary>
		/// Returns the control type of the next RTCP packet in the stream
		/// </summary>
		/// <param name="s">The stream to probe for control type</param>
		public static int GetControlType(Stream s)
		{
			// Seeking is required because the header word is read and then the position is moved
			// back, leaving the stream where it was.
			if( !s.CanSeek )
			{
				throw new ArgumentException("Cannot seek stream");
			}

			ushort temp = BinaryRW.ReadUInt16(s, true);
			// Rewinds the two bytes just read so the full message constructor can read the header
			// again.
			s.Position -= 2;

			// The packet type sits in the low 8 bits of the first header word, for example 200 for
			// a sender report.
			return BitGetSet.GetValue(0, 8, temp);
		}

		public RTCPMsg(Stream stream)
		{
			m_data = BinaryRW.ReadUInt16(stream, true);
			m_length = BinaryRW.ReadUInt16(stream, true);
		}

		/// <summary>
		/// A new message starts with all flags cleared and only the version set.
		/// </summary>
		public RTCPMsg()
		{
			m_data = 0;
			Version = RTP_VERSION;
		}

		/// <summary>
		/// Updates the length field
		/// in general length = sizeOf(rtcpMsg) - 1;
		/// </summary>
		protected virtual void UpdateLength()
		{
		}

		protected void SetPayloadType(int type)
		{
			BitGetSet.SetValue(0, 8, ref m_data, (UInt16)type);
		}

		/// <summary>
		/// Lengths above 65535 are rejected since the field is 16 bits wide.
		/// </summary>
		protected void SetLength(int len)
		{
			if( len > UInt16.MaxValue )
			{
				throw new ArgumentException("Value to high for UInt16");
			}
			m_length = (ushort)len;
		}

		protected void SetBlockCount(int count)
		{
			// Block count has 5 bits, so at most 31 blocks fit; larger counts lose their upper
			// bits.
			BitGetSet.SetValue(8, 5, ref m_data, (UInt16)count);
		}

		/// <summary>
		/// The RTP version of this RTCP packet
		/// </summary>
		public int Version
		{
			// Version occupies the top two bits of the flags word, so it ranges from 0 to 3.
			get{ return BitGetSet.GetValue(14, 2, m_data); }
			set{ BitGetSet.SetValue(14, 2, ref m_data, (UInt16)value); }
		}

		/// <summary>
		/// Wether the packet is padded
		/// </summary>
		public bool Padding
		{
			get{ return BitGetSet.GetBoolValue(13, m_data); }
			set{ BitGetSet.SetBoolValue(13, m_data, value); }
		}

		public int BlockCount
		{
			get{ return BitGetSet.GetValue(8, 5, m_data); }
		}

		public int PayloadType
		{
			get{ return BitGetSet.GetValue(0, 8, m_data); }
		}

		public int Length
		{
			get{ return m_length; }
		}

		/// <summary>
		/// Serializes the packet to the given stream.
		/// </summary>
		/// <param name="s">The stream to serialize to</param>
		public virtual void Serialise(Stream s)
		{
			// The length is reset before derived classes recompute it, so a stale value is never
			// written when UpdateLength is not overridden.
			SetLength(0);
			UpdateLength();

			BinaryRW.WriteUInt16(s, m_data, true);
			BinaryRW.WriteUInt16(s, m_length, true);
		}
	}
}
