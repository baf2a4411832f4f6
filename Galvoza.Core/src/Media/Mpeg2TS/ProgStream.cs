namespace Galvoza.Core.Media.Mpeg2TS
{
	using System ;
	using System.IO ;
	using Galvoza.Core.Logging ;

	/// <summary>
	/// Defines a single program stream
	/// </summary>
	public sealed class ProgStream
	{
		public const int	DEFAULT_BUFFER_LENGTH = 1280 ;

		/// <summary>
		/// Continuity Count bit mask
		/// </summary>
		public const uint	CC_MASK = 0x0f ;

		/// <summary>
		/// Construct a new elementary stream
		/// </summary>
		/// <param name="pid">PID of this stream</param>
		public
			ProgStream(ushort pid)
		{
			m_pid = pid ;
		}

		/// <summary>
		/// PID for this elementary stream
		/// </summary>
		public ushort
			PID
		{
			get
			{
				return m_pid ;
			}
		}

		/// <summary>
		/// Process TS packet
		/// </summary>
		/// 
		/// <param name="tsPkt">The TS packet</param>
		public PesPacket
			AddTSPacket(TSPacket tsPkt)
		{
			PesPacket	result = null ;

			// Each instance gathers payload for a single PID; packets from any other PID are
			// rejected.
			if (m_pid != tsPkt.PID)
			{
				throw new ArgumentException("PES not from this program stream") ;
			}

			// record PCR if present
			if (tsPkt.HasAdaptField &&
				tsPkt.AdaptField.PCRFlag)
			{
				// The PCR is taken even from packets with no payload, which is why this comes
				// before the payload check.
				m_pcrBase = tsPkt.AdaptField.PCRBase ;
				m_pcrExt = tsPkt.AdaptField.PCRExt ;
			}

			// ignore packets without payload
			if (!tsPkt.HasPayload)
			{
				return null ;
			}

			if (tsPkt.HasAdaptField &&
				tsPkt.AdaptField.DisconFlag)
			{
				LOG.WARN("Discontinuity") ;
			}

			m_lastSeq = tsPkt.ContCount ;

			if (!m_firstPkt)
			{
				m_firstPkt = true ;
			}

			// new packet, if we had one done
			if (tsPkt.PStartFlag)
			{
				// tell the world about the old one
				if (m_buffer != null)
				{
					m_buffer.Position = 0 ;
					result = new PesPacket(m_buffer) ;
					
					// A gathered packet that does not parse as a valid PES is discarded rather
					// than returned.
					if (!result.IsValid())
					{
						result = null ;
					}

					// free the memory
					m_buffer = null ;
				}

				// setup for next PES
				m_buffer = new MemoryStream() ;
			}

			if ((m_buffer != null) &&
				tsPkt.Payload != null &&
				tsPkt.Payload.Length > 0 )
			{
				m_buffer.Write(
					tsPkt.Payload,
					0,
					tsPkt.Payload.Length) ;
			}

			return result ;
		}

		public PesPacket
			GetLastTSPacket()
		{
			// Flushes the partly gathered PES when no further start flag will arrive to close it,
			// for example at end of input.
			PesPacket result = null ;

			if (m_buffer != null)
			{
				m_buffer.Position = 0 ;
				result = new PesPacket(m_buffer) ;
				
				if (!result.IsValid())
				{
					result = null ;
				}

				// free the memory
				m_buffer = null ;
			}

			return result ;
		}

		private MemoryStream	m_buffer ;

		private ushort		m_pid ;

		private ulong		m_pcrBase ;
		private ulong		m_pcrExt ;

		// sequence number (last seen)
		private uint		m_lastSeq ;

		// set once the first packet with payload has been received
		private bool		m_firstPkt ;
	}
}
