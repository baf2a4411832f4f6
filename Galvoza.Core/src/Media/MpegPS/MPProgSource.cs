/*
 * Receives an MPEG program stream from a network connection through a MessageTransport, which gets
 * a PSMessage parser from CreateMessage and hands each parsed message to OnTransportMessage. The
 * latest pack header is kept so that its RTP header can be stamped onto later PES packets, and
 * every PES packet is also forwarded whole to this multiplexed source's own sinks. When a program
 * stream map (stream ID 0xBC) arrives, an elementary source is created and registered in the
 * source table for each recognised stream type, and later PES packets with a matching stream ID
 * are routed to it. Sink attach and detach move the shared reference counter, and Dispose removes
 * and disposes the elementary sources.
 */
using System;
using System.Collections.Generic;
using Galvoza.Core.DataConn;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Mpeg2TS;
using Galvoza.Core.Messaging;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Media.MpegPS
{
	public class MPProgSource : BaseMedSrc, ITransportUser
	{
		MessageTransport m_msgTransport = null;
		private ISourceTable m_srcTable = null;
		private IRefCounter m_refCounter = null;
		private PSPackMessage m_lastPkMsg;
		/// <summary>
		/// Keyed by elementary stream ID from the program stream map; looked up for every PES
		/// packet whose ID is not a map or proprietary ID.
		/// </summary>
		private Dictionary<UInt16, MPElemenSource> m_streams = new Dictionary<UInt16, MPElemenSource>();
		private ProgStreamMap m_streamMap = null;
		/// <summary>
		/// Names registered in m_srcTable, kept so Dispose can remove exactly these entries.
		/// </summary>
		private List<string> m_aElemStreams = new List<string>();

		private bool m_fRTPHeader = false;
		private readonly int m_nCustomHeaderLen = 0;

		/// <summary>
		/// An RTP header flag of true selects the RTP/AVP profile and makes each parser strip a
		/// 12-byte RTP header before the pack header. The transport is enabled as the last step,
		/// after the source table and reference counter used by the message handlers are set.
		/// </summary>
		public MPProgSource(string strTarget, IRefCounter refCounter, IpConn netConn, ISourceTable srcTable, bool fRTPHeader, int nCustomHeaderLen) 
			: base(strTarget, new MediaDescription(MediaMajorType.MMT_MULTIPLEXED, MediaMinorType.MMT_MULTI_MPEG_PS_PROG, MediaFamilyType.MFT_UNKNOWN, fRTPHeader ? ProfileType.PFL_RTP_AVP : ProfileType.PFL_NONE))
		{
			m_fRTPHeader = fRTPHeader;
			m_nCustomHeaderLen = nCustomHeaderLen;

			m_msgTransport = new MessageTransport(netConn, this);
			m_srcTable = srcTable;
			m_refCounter = refCounter; 
			m_inSTATS.HandlerContext = STAT_CONTEXT_TYPE.STAT_CONTEXT_NETWORK;
			this.RxTimeout = -1;
			this.InitTimeout = -1;
			this.CleanUp = false;
			m_msgTransport.IsEnabled = true;
		}

		/// <summary>
		/// Returns at once when no map is known. A stream ID that already has a source is skipped,
		/// so a repeated map only adds new streams; a stream type outside the five cases gets no
		/// source.
		/// </summary>
		private void CreateSourcesFromMap()
		{
			if (m_streamMap == null)
				return;

			for(int nIndex = 0; nIndex < m_streamMap.StreamCount; nIndex++)
			{
				ProgStreamMap.ESStreamInfo esInfo = m_streamMap.GetStream(nIndex);

				if (m_streams.ContainsKey(esInfo.ESStreamID))
					continue;

				MediaDescription media = null;
				switch(esInfo.StreamType)
				{
					case 0x03: // ISO/IEC 13818-3
						media = new MediaDescription(MediaMajorType.MMT_AUDIO, MediaMinorType.MMT_AUDIO_MPEG1, MediaFamilyType.MFT_STANDARD, ProfileType.PFL_NONE);
						break;
					case 0x04: // ISO/IEC 13818-3
						media = new MediaDescription(MediaMajorType.MMT_AUDIO, MediaMinorType.MMT_AUDIO_MPEG2, MediaFamilyType.MFT_STANDARD, ProfileType.PFL_NONE);
						break;
					case 0x01: // ISO/IEC 11172-2
						media = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_MPEG1_ES, MediaFamilyType.MFT_STANDARD, ProfileType.PFL_NONE);
						break;
					case 0x02: // ISO/IEC 13818-2
						media = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_MPEG2_ES, MediaFamilyType.MFT_STANDARD, ProfileType.PFL_NONE);
						break;
					case 0x10: // ISO/IEC 14496-2
						media = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_MPEG4, MediaFamilyType.MFT_STANDARD, ProfileType.PFL_NONE);
						break;


				}

				if (media != null)
				{
					string strStreamType = media.MajorType == MediaMajorType.MMT_AUDIO ? "audio" : "video";

					// The name is the source name, then "audio" or "video", then "source" and a
					// value taken from the stream ID, joined by slashes; it is both the source
					// table key and the m_aElemStreams entry.
					string strESName = string.Format("{0}/{1}/source/{2}", SourceName, strStreamType, Sys.GetValue(0, 5, esInfo.ESStreamID));
					// Registration takes SyncRoot, the same lock that Dispose holds while it
					// removes and disposes these sources.
					lock(SyncRoot)
					{
						MPElemenSource esSrc = new MPElemenSource(strESName, media, esInfo.ESStreamID, m_refCounter);
						m_streams.Add(esInfo.ESStreamID, esSrc);
						m_srcTable.AddSource(strESName, esSrc);

						m_aElemStreams.Add(strESName);
					}
				}
			}
		}

		#region ITransportUser Members

		public void OnTransportEvent(MessageTransport msgTransport, TransportEvent evTransport)
		{
		}

		/// <summary>
		/// The holder is disposed in the finally block on every path, including the early returns
		/// for packets that cannot be routed.
		/// </summary>
		public void OnTransportMessage(MessageTransport msgTransport, IMessage msg)
		{
			PSMessage psMsgHolder = msg as PSMessage;
			
			try
			{
				switch(psMsgHolder.PSMessageType)
				{
					case PSMsgType.PGST_PACK_HEADER:
						PSPackMessage psPkMessage = psMsgHolder.PSPacket as PSPackMessage;

						// Only the most recent pack message is kept. The holder's Dispose in
						// finally also disposes this object, but that only closes its content
						// stream, so its RTPDataHeader stays readable.
						if (m_lastPkMsg!=null)
						{
							m_lastPkMsg.Dispose();
						}
						m_lastPkMsg = psPkMessage;
						break;
					case PSMsgType.PGST_PES_PACKET:
						PSPESMessage psPESMessage = psMsgHolder.PSPacket as PSPESMessage;
						// The whole PES content goes to this source's sinks first, whatever its
						// stream ID, before any routing to an elementary source.
						MediaPacket pkt = new MediaPacket(new SrcProfInfo(Description, 0, 0, 0),psMsgHolder.Content.GetBuffer(),0,psMsgHolder.ContentSize);
						SendMediaToSinks(pkt);
				
						var pesPkt = new PesPacket(psPESMessage.Content);
						switch(pesPkt.StreamID)
						{
							// 0xBC ID
							case 0xBC:
								ProgStreamMap psMap = pesPkt.SystemStream as ProgStreamMap;
								// A new map replaces the previous one; sources made from the old
								// map stay in m_streams.
								m_streamMap = psMap;
								CreateSourcesFromMap();
								break;
							// 0xBD - 0xBF, 0xF0, 0xF1, 0xF8, and 0xFF - Proprietary
							case 0xBD:
							case 0xBE:
							case 0xBF:
							case 0xF0:
							case 0xF1:
							case 0xF8:
							case 0xFF:
								break;
							// 0xE0-0xEF ((110 = MPEG-2)):
							default:
								
								// We do not know what range is safe for ID above  0xE0 skip packets if m_streamMap is not found.
								if (m_streamMap == null)
									return;

								MPElemenSource eSrc;

								if (m_streams.ContainsKey((ushort)pesPkt.StreamID))
								{
									eSrc = m_streams[(UInt16)pesPkt.StreamID];
								}
								else
									return;

								if (eSrc == null)
									return;

								// Stamps the RTP header of the latest pack header, which is null
								// when the parser was built without RTP headers.
								pesPkt.RTPHeader = m_lastPkMsg.RTPDataHeader;
								eSrc.SendPacket(pesPkt);
								break;
						}

						break;
				}
			}
			finally
			{
				psMsgHolder.Dispose(); // Not referring to message parsed -- but the MessageHolder
			}
		}
		
		/// <summary>
		/// Each call gives a fresh parser set up with this source's RTP flag and custom header
		/// length.
		/// </summary>
		public IMessage CreateMessage()
		{
			return new PSMessage(m_fRTPHeader, m_nCustomHeaderLen);
		}		

		#endregion

		#region BaseMedSrc Members

		/// <summary>
		/// Reads false once Dispose has nulled the transport.
		/// </summary>
		protected override bool IsStarted
		{
			get
			{
				lock(SyncRoot)
				{
					return m_msgTransport != null && m_msgTransport.IsEnabled;
				}
			}
		}

		/// <summary>
		/// Each attach adds one reference and each detach releases one; both are ignored after
		/// disposal.
		/// </summary>
		protected override void OnSinkAttach()
		{
			lock(SyncRoot)
			{
				if (IsDisposed)
					return;

				m_refCounter.Addref();
			}
		}

		protected override void OnSinkDetach()
		{
			lock(SyncRoot)
			{
				if (IsDisposed)
					return;
				m_refCounter.Release();
			}
		}

		/// <summary>
		/// The transport is disposed and nulled first, then the last pack message, then the source
		/// table entries, then the elementary sources. Failures while removing or disposing one
		/// source are consumed so the rest are still handled, and base.Dispose runs in finally even
		/// if an earlier step throws.
		/// </summary>
		protected override void Dispose(bool fDisposing)
		{
			lock(SyncRoot)
			{
				try
				{
					if (!IsDisposed)
					{
						if (fDisposing)
						{
							if (m_msgTransport != null)
							{
								try
								{
									m_msgTransport.Dispose();
								}
								finally
								{
									m_msgTransport = null;
								}
							}

							if (m_lastPkMsg != null)
							{
								m_lastPkMsg.Dispose();
								m_lastPkMsg = null;
							}

							for (int nIndex = 0; nIndex < m_aElemStreams.Count; nIndex++ )
							{
								string strSrcName = m_aElemStreams[nIndex];
								try
								{
									m_srcTable.RemoveSource(strSrcName);
								}
								catch (Exception)
								{
									// Consume
								}
							}

							foreach(MPElemenSource esSource in m_streams.Values)
							{
								if (esSource != null)
								{
									try
									{
										esSource.Dispose();
									}
									catch (Exception)
									{
										// Consume
									}
								}
							}
						}
					}
				}
				finally
				{
					base.Dispose(fDisposing);
				}
			}
		}

		#endregion
	}
}
