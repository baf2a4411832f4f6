/*
 * Fetches JPEG images from a remote camera over HTTP through the HttpClientLiveMediaSource base
 * class. RequestImage sends the configured request string, and ProcessImageData keeps only
 * responses with content type image/jpeg whose body starts with the JPEG marker, forwarding that
 * body slice to the sinks as a keyframe stamped by the base class's 90 kHz timestamp.
 */
using System;

using Galvoza.Core.Messaging;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;
using Galvoza.Core.Media.Http;

namespace Galvoza.Valvitro
{
	internal sealed class ValvitroSrc : HttpClientLiveMediaSource
	{
		private const string JPEG_CONTENT = "image/jpeg";

		private DateTime	m_startTime;
		private string		m_cgiString;

		internal ValvitroSrc(string			strName, 
			HTTP_TRANSFER_MODE	nSourceType, 
			bool				fChannelReuse, 
			NetNode				remAddr, 
			double				nFPS,
			string				strUserName,
			string				strPassword,
			string				cgiString)
			: base(strName, new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_JPEG, MediaFamilyType.MFT_VALVITRO, ProfileType.PFL_NONE),  
			nSourceType, fChannelReuse, remAddr, 0, nFPS, strUserName, strPassword)
		{
			m_cgiString = cgiString;
		}

		protected override void StartStreaming()
		{
			try
			{
				// The start time is recorded before base.StartStreaming runs and is the zero point
				// for GetElapsedMS.
				m_startTime = DateTime.UtcNow;
			}
			finally
			{
				base.StartStreaming();
			}
		}

		protected override void RequestImage()
		{
			SendURIRequest(m_cgiString);
		}


		protected override void ProcessImageData(
			MessageTransport	msgTrans,
			TransportEvent		transEv,
			WebMessage			httpMsg)
		{
			// skip anything that is not a JPEG image
			if (httpMsg.ContentType == null || 
				!httpMsg.ContentType.ToLower().Equals(JPEG_CONTENT))
			{
				return;
			}
			
            int offset = msgTrans.ContentOffset;
			byte[] rxData = httpMsg.Content.GetBuffer();
            // ContentOffset marks where the body starts inside the message buffer, and the packet
            // refers to rxData at that offset with ContentSize bytes.
            if (rxData[offset] != 0xFF || rxData[offset + 1] != 0xD8)
            {
                return;
            }

			// use built-in timestamp
			ulong outputTime = this.Get90KHzTimestamp();

			SrcProfInfo proInfo = new SrcProfInfo(base.Description, outputTime, 0);
			MediaPacket pktMedia = new MediaPacket(proInfo, rxData, (uint)msgTrans.ContentOffset, (uint)msgTrans.ContentSize, null);
			pktMedia.Type = PacketType.PKT_KEYFRAME;

			base.SendMediaToSinks(pktMedia);
		}

		 
		private int GetElapsedMS()
		{
			TimeSpan elapsed = DateTime.UtcNow.Subtract(m_startTime);
			// Convert.ToInt32 rounds to the nearest millisecond and throws OverflowException once
			// more than int.MaxValue ms (about 24.8 days) have passed.
			return Convert.ToInt32(elapsed.TotalMilliseconds);
		}
	}
}
