using System;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Http;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;

namespace Galvoza.Evroza.Sources
{
	/// <summary>
	/// A live camera of the recorder as a motion JPEG push over HTTP: one request, and each JPEG
	/// part of the reply goes to the sinks as one whole key frame.
	/// </summary>
	internal class LiveSource : HttpClientLiveMediaSource
	{
		private const string JPEG_CONTENT = "image/jpeg";
		private const string MJPEG_CGI = "/mjpeg.cgi";

		private string m_resolution;

		public LiveSource( string name, NetNode node, int camIndex, double frameRate, string resolution, string username, string password )
			: base( name,
					new MediaDescription( MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_JPEG, MediaFamilyType.MFT_EVROZA, ProfileType.PFL_NONE ),
					HTTP_TRANSFER_MODE.SERVER_PUSH, true,
					node, camIndex, frameRate,
					username, password )
		{
			m_resolution = resolution;
		}

		/// <summary>
		/// The recorder numbers its cameras from 1, as in its event records; the target from 0.
		/// A frame rate is sent only when one was given (-1 means none).
		/// </summary>
		protected virtual string GetRequestUri()
		{
			string uri = string.Format( "{0}?camera={1}&resolution={2}", MJPEG_CGI, CameraID + 1, m_resolution );
			if ( Framerate > 0 )
			{
				uri += "&fps=" + Convert.ToInt32( Framerate );
			}
			return uri;
		}

		protected override void RequestImage()
		{
			SendURIRequest( GetRequestUri() );
		}

		protected override void ProcessImageData( MessageTransport msgTrans, TransportEvent transEv, WebMessage httpMsg )
		{
			if ( httpMsg.ContentType == null || httpMsg.ContentType.ToLower() != JPEG_CONTENT )
			{
				return;
			}

			int offset = msgTrans.ContentOffset;
			byte[] buffer = httpMsg.Content.GetBuffer();

			// Parts that do not begin with the JPEG start marker are dropped.
			if ( msgTrans.ContentSize < 2 || buffer[ offset ] != 0xFF || buffer[ offset + 1 ] != 0xD8 )
			{
				return;
			}

			SrcProfInfo srcInfo = new SrcProfInfo( Description, Get90KHzTimestamp(), 0 );
			MediaPacket packet = new MediaPacket( srcInfo, buffer, ( uint )offset, ( uint )msgTrans.ContentSize, null );
			packet.Type = PacketType.PKT_STARTOFFRAME | PacketType.PKT_ENDOFFRAME | PacketType.PKT_WHOLEFRAME | PacketType.PKT_KEYFRAME;

			SendMediaToSinks( packet );
		}
	}
}
