/*
 * Turns recorder frames arriving on one network connection into MediaPackets for a
 * VelmevexSession. The constructor builds a video or audio MediaDescription and enables a
 * MessageTransport with this object as its ITransportUser. CreateMessage supplies
 * DigimasterBaseMsg instances, and OnTransportMessage converts each received message, forwards it
 * with its channel ID and capture time, and disposes it. Dispose releases the transport under
 * SyncRoot.
 */
using System;
using System.Text;

using Galvoza.Core.DataConn;
using Galvoza.Core.Logging;
using Galvoza.Core.Messaging;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;

namespace Galvoza.Velmevex
{
	public class DigimasterMediaStream :
		ITransportUser
	{
		private object m_syncRoot = new object();

		public object SyncRoot
		{
			get { return m_syncRoot; }
		}

		private MessageTransport m_msgTransport;
		private VelmevexSession m_SrcSink;
		private bool m_fVideo;
		private ulong m_nLastTimeStamp = 0;
		private bool m_fIsDisposed = false;
		private MediaDescription m_desc;

		// Construction
		public DigimasterMediaStream(IpConn netConn, bool fVideo, VelmevexSession mediaSession)
		{
			m_fVideo = fVideo;
			m_SrcSink = mediaSession;
			if (fVideo)
				m_desc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_DIGIMASTER, MediaFamilyType.MFT_VELMEVEX, ProfileType.PFL_NONE);
			else
				m_desc = new MediaDescription(MediaMajorType.MMT_AUDIO, MediaMinorType.MMT_UNKNOWN, MediaFamilyType.MFT_VELMEVEX, ProfileType.PFL_NONE);

			// The transport is created and enabled last, so the description and session that
			// OnTransportMessage uses are already set before it runs.
			m_msgTransport = new MessageTransport(netConn, this);
			m_msgTransport.IsEnabled = true;
		}


		public void OnTransportEvent(MessageTransport msgTransport, TransportEvent evTransport)
		{
		}

		public void OnTransportMessage(MessageTransport msgTransport, Galvoza.Core.Messaging.IMessage msg)
		{
			DigimasterBaseMsg dbm = msg as DigimasterBaseMsg;
			ulong nConvTime = 0;
			try
			{
				#region Create & Initialise packet
				PacketType nType = PacketType.PKT_WHOLEFRAME;
				if (m_fVideo)
				{
					// Calculate timestamp for video packets
					nConvTime = MediaTime.ConvertTime((ulong)dbm.TimeStampSeconds * 1000 + ((ulong)dbm.TimeStampSubseconds * 5), 1000, 90000);
					// Check for I frames intravideo MEDIA_PACKET_TYPE_START
					switch (dbm.FrameType)
					{
						case DigimasterFrameType.FRAME_TYPE_IFRAME:
							nType |= PacketType.PKT_KEYFRAME;
							break;
						case DigimasterFrameType.FRAME_TYPE_RIFRAME:
							nType |= PacketType.PKT_KEYFRAME;
							break;
						case DigimasterFrameType.FRAME_TYPE_PFRAME:
							nType |= PacketType.PKT_PFRAME;
							break;
						case DigimasterFrameType.FRAME_TYPE_END:
							nType |= PacketType.PKT_ENDOFFRAME;
							break;
						case DigimasterFrameType.FRAME_TYPE_START:
							nType |= PacketType.PKT_STARTOFFRAME;
							break;
						// Audio frames on a video stream are dropped here, and the finally block
						// still disposes the message.
						case DigimasterFrameType.FRAME_TYPE_AUDIO:
							return;
					}
				}

				// The packet length comes from the transport's ContentSize, not from the header's
				// dataSize.
				MediaPacket pkt = new MediaPacket(new SrcProfInfo(m_desc, nConvTime, 0, 0), dbm.Content.ToArray(), 0, (uint)msgTransport.ContentSize);
				pkt.Type = nType;
				if (dbm.FrameRate != 0)
					pkt.MediaParameters["framerate"] = (double)dbm.FrameRate;

				// Add a media parameter representing the resolution as width:height
				int nResWidth = 0;
				int nResHeight = 0;
				// Resolutions not listed leave width and height at 0, and these zeros are still
				// published as parameters.
				switch (dbm.Resolution)
				{
					case DigimasterResolution.NTSC_2CIF:
						nResWidth = 704;
						nResHeight = 240;
						break;
					case DigimasterResolution.NTSC_4CIF:
						nResWidth = 704;
						nResHeight = 480;
						break;
					case DigimasterResolution.NTSC_CIF:
						nResWidth = 352;
						nResHeight = 240;
						break;
					case DigimasterResolution.PAL_2CIF:
						nResWidth = 704;
						nResHeight = 288;
						break;
					case DigimasterResolution.PAL_4CIF:
						nResWidth = 704;
						nResHeight = 576;
						break;
					case DigimasterResolution.PAL_CIF:
						nResWidth = 352;
						nResHeight = 288;
						break;
				}
				pkt.MediaParameters["StreamWidth"] = nResWidth;
				pkt.MediaParameters["StreamHeight"] = nResHeight;

				// The digires parameter is added once per description: 8 bytes, width then height
				// as host-order ints, hex encoded. PAL_4CIF, for example, gives 704 and 576.
				if (!pkt.ProfileInformation.Description.HasParameter("digires"))
				{
					byte[] arrBytes = new byte[8];
					Array.Copy(BitConverter.GetBytes(nResWidth), 0, arrBytes, 0, 4);
					Array.Copy(BitConverter.GetBytes(nResHeight), 0, arrBytes, 4, 4);

					string strValue = HexEncoding.ToString(arrBytes);
					pkt.ProfileInformation.Description.AddFormatParameter("digires", strValue);
				}
				#endregion

				m_nLastTimeStamp = nConvTime;

				// Capture time passed to the session; for example, sec 100 and subsec 20 give 100
				// s plus 100 ms after the start of 1970.
				DateTime time = new DateTime(1970, 1, 1).AddSeconds(dbm.TimeStampSeconds).AddMilliseconds(dbm.TimeStampSubseconds * 5);
				m_SrcSink.SendMediaPacket(dbm.ChannelID, pkt, time);
			}
			catch (Exception ex)
			{
				throw ex;
			}

			finally
			{
				dbm.Dispose();
			}
		}

		public IMessage CreateMessage()
		{
			return new DigimasterBaseMsg();
		}

		~DigimasterMediaStream()
		{
			InternalDispose(false);
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			InternalDispose(true);
		}

		public bool IsDisposed { get { return m_fIsDisposed; } }

		private void InternalDispose(bool fDisposing)
		{
			lock (SyncRoot)
			{
				try
				{
					if (!IsDisposed)
					{
						// The transport is set to null in finally, so the reference is dropped
						// even if its Dispose throws.
						if (fDisposing && m_msgTransport != null)
						{
							try
							{
								// stop getting messages
								m_msgTransport.Dispose();
							}
							finally
							{
								m_msgTransport = null;
							}
						}
					}
				}
				catch
				{
					m_fIsDisposed = true;
				}
			}
		}
	}
}
