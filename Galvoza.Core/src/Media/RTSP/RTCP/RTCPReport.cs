/*
 * Builds and parses RTCP sender and receiver reports. The shared base holds the SSRC and a list of
 * report blocks. When parsing, the RTCPMsg base reads the common header, this class reads the
 * SSRC, and each subclass reads its own fixed fields before calling DeserialiseBlocks. Serialising
 * mirrors that order: header, then SSRC, then subclass fields, then blocks. Length is counted in
 * 32-bit words, and each level of UpdateLength adds its own part.
 */
namespace Galvoza.Core.Media.RTSP.RTCP
{
	using System;
	using System.IO;
	using System.Collections;

	abstract class RTCPReport : RTCPMsg
	{
		private uint m_ssrc;

		private ArrayList m_blocks = new ArrayList ();

		public RTCPReport(Stream s) : base(s)
		{
			m_ssrc = BinaryRW.ReadUInt32 (s, true);
		}

		public RTCPReport (uint ssrc)
		{
			m_ssrc = ssrc;
		}

		public void AddBlock (RTCPRepBlock block)
		{
			m_blocks.Add (block);
		}

		public IList Blocks 
		{
			get 
			{
				// The read-only wrapper still shows blocks added later through AddBlock, because
				// it wraps the live list.
				return ArrayList.ReadOnly (m_blocks);
			}
		}

		public uint SSRC 
		{
			get 
			{
				return m_ssrc;
			}
		}

		public override void Serialise(Stream s)
		{
			// The block count is set before the base header is written, so the header always
			// reflects the blocks currently in the list.
			SetBlockCount	(m_blocks.Count);
			base.Serialise	(s);
			BinaryRW.WriteUInt32(s, m_ssrc, true);
		}		
    
		protected override void UpdateLength()
		{
			// The blocks are 6 uints in length for each block
			SetLength (Length + 1+ (m_blocks.Count * 6));
			base.UpdateLength();
		}

		protected void SerialiseBlocks(Stream s)
		{
			foreach(RTCPRepBlock block in m_blocks)
			{
				block.Serialise(s);
			}
		}
    
		protected void DeserialiseBlocks(Stream s)
		{
			// Blocks are read only once per report, because reading again would add duplicates to
			// the list.
			if(m_blocks.Count != 0) 
			{
				throw new InvalidOperationException("Already deserialised blocks");
			}
			// BlockCount comes from the header that the base constructor has already read, so this
			// must run after the header and any fixed fields have been consumed.
			for(int i=0; i<BlockCount; i++) 
			{
				m_blocks.Add(new RTCPRepBlock(s));
			}
		}
	}

	internal sealed class RTCPSndRep : RTCPReport 
    {
        private uint m_ntpMSW; // NTP MSW of send time                           
        private uint m_ntpLSW; // NTP LSW                    
        private uint m_rtpTS;
        private uint m_pktCount; // Number of rtp packets sent
        private uint m_byteCount; // Number of bytes sent in rtp packets.
  
        public RTCPSndRep(uint ssrc) : base(ssrc)
        {
            // 200 is the RTCP packet type for a sender report.
            SetPayloadType(200);
        }

        public RTCPSndRep(Stream s) : base(s) 
        {           
            m_ntpMSW = BinaryRW.ReadUInt32(s,true);
            m_ntpLSW = BinaryRW.ReadUInt32(s,true);
            m_rtpTS = BinaryRW.ReadUInt32(s,true);
            m_pktCount = BinaryRW.ReadUInt32(s,true);
			m_byteCount = BinaryRW.ReadUInt32(s, true);
			// The blocks follow the five fixed words, so they are read last.
			DeserialiseBlocks(s);
        }

		protected override void UpdateLength()
		{
			// 20 bytes = 5 uints
			base.UpdateLength();
			// This adds the sender fields on top of the report part. With two blocks, the words
			// added in total are 1 + 12 + 5 = 18.
			SetLength (Length + 5);
		}

        public ulong NTPTimestamp 
        {
            get 
            {
                // MSW 1 and LSW 2 give 0x0000000100000002; the setter splits the value back the
                // same way.
                return ((ulong)m_ntpMSW << 32) | m_ntpLSW;
            }
            set 
            {
                m_ntpLSW = (uint)(value & 0xFFFFFFFF);
                m_ntpMSW = (uint)(value >> 32);
            }
        }
        public uint RTPTimeStamp     
        {
            get 
            {
                return m_rtpTS;
            }
            set 
            {
                m_rtpTS = value;
            }
        }

        public uint PacketCount
        {
            get 
            {
                return m_pktCount;
            }
            set 
            {
                m_pktCount = value;
            }
        }

        public uint ByteCount
        {
            get 
            {
                return m_byteCount;
            }
            set 
            {
                m_byteCount = value;
            }
        }

        public override void Serialise(Stream s) {
			base.Serialise(s);
            BinaryRW.WriteUInt32(s,m_ntpMSW, true);
            BinaryRW.WriteUInt32(s,m_ntpLSW, true);
            BinaryRW.WriteUInt32(s,m_rtpTS, true);
            BinaryRW.WriteUInt32(s,m_pktCount, true);
			BinaryRW.WriteUInt32(s,m_byteCount, true);
			SerialiseBlocks(s);
        }                
	}

	internal sealed class RTCPRcvRep : RTCPReport 
	{        
        public RTCPRcvRep(uint ssrc) : base(ssrc) 
        {
            // 201 is the RTCP packet type for a receiver report.
            SetPayloadType(201);
        }

        public RTCPRcvRep(Stream s) : base(s)
        {
			DeserialiseBlocks(s);
        }
        
        public override void Serialise(Stream s) 
        {
			base.Serialise(s);
			SerialiseBlocks(s);
        }
	}
}
