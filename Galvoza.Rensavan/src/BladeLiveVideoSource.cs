/*
 * Provides a live-camera source on top of the blade base. Starting first runs the base open to get
 * a stream ID, then sends PLAY_FORWARD for that ID and marks the session STREAMING on a SUCCESS
 * reply. It describes itself as live MPEG-4, uses a basic live control interface, and picks the
 * TCP or UDP live stream type from the media protocol.
 */
using Galvoza.Core.Utilities;
using Galvoza.Core.DataConn;
using Galvoza.Core.Media;
using Galvoza.Core.Messaging;

using TALRELINAcquire.PTMessaging;

namespace Galvoza.Rensavan
{
	/// <summary>
	/// Summary description for BladeLiveVideoSource.
	/// </summary>
	class BladeLiveVideoSource : BladeBaseSource
	{
		public BladeLiveVideoSource(string strSourceID, string strID, int nCameraNumber, NetNode remoteControlAddress, NetNode mediaDestination, ConnectionProtocol mediaProtocol, ISourceTable srcTable, RensavanSession session)
			: base(strSourceID, strID, nCameraNumber, remoteControlAddress, mediaDestination, mediaProtocol, srcTable, session, new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_MPEG4, MediaFamilyType.LiveMPEGV | MediaFamilyType.RawMPEGV, ProfileType.PFL_NONE))
		{		
			#region control interface
			// this source has a live base control interface, because it doesn't support extended functionality like hardware keyframe
			// generation
			this.SetControlInterface(new BaseLiveSrcCtrl(null));
			#endregion
		}
	
		/// <summary>
		/// Returns false on a refused send, an unexpected reply type, a non-SUCCESS status or an
		/// exception, and disposes the reply handler in every case.
		/// </summary>
		protected bool StartVideoStream()
		{
			MsgRspHandler cmdReply = new MsgRspHandler();
		
			KTVideoStreamControl kTStreamControl = new KTVideoStreamControl();

			kTStreamControl.VideoControlCommand	= KTVideoControlCommand.PLAY_FORWARD;
			kTStreamControl.StreamID			= m_nStreamID;
			kTStreamControl.CommandData			= 0;			// not used for live video
			kTStreamControl.StartTime			= null;			// not used for live video

			try
			{
				if (!m_session.SendControlMessage(kTStreamControl, cmdReply, (int)PayloadType.TYPE_KT_VIDEO_STREAM_CONTROL))
					return false;

				KTVideoStreamControlReply rsp = cmdReply.ResponseMessage as KTVideoStreamControlReply;
				if (rsp == null)
					return false;	

				if (rsp.ControlStreamResult != KTVideoStreamStatus.SUCCESS)
					return false;

				// remember that we are open
				m_sessionState = BladeSessionState.STREAMING;
			}
			catch
			{
				return false;
			}
			finally
			{
				cmdReply.Dispose();
			}
		
			return true;	
		}

		protected override bool StartStream()
		{
			// start the stream thru base implementation
			if (!base.StartStream())
				return false;
		
			// Must follow the base start, because the play command needs the m_nStreamID that the
			// open sets.
			if (!StartVideoStream())
				return false;			

			return true;
		}

		/// <summary>
		/// Adds no cleanup of its own; all teardown happens in the base Dispose.
		/// </summary>
		protected override void Dispose(bool fDisposing)
		{
			try
			{
			}
			finally
			{
				base.Dispose(fDisposing);
			}
		}

		protected override bool LiveSource {get {return true;}}

		protected override KTStreamType GetStreamType()
		{				
			if (m_mediaProtocol == ConnectionProtocol.TCP)
				return KTStreamType.CUSTOM_MP4PS_TCP_LIVE;

			return KTStreamType.CUSTOM_MP4PS_UDP_LIVE;
		}
	}
}
