using System;
using System.Threading;
using Galvoza.Core.Media;

namespace Galvoza.SDKs.NMAccessSDK
{
	/// <summary>
	/// Sink that hands each video packet on untouched, as a MediaFrame. Packets of any other type,
	/// or of another type than the one set, are ignored.
	/// </summary>
	internal sealed class VideoSink : BaseMedSink, IFrameReceive
	{
		static int sm_nIndex;
		MediaDescription m_desc;
		public event FrameReceivedHandler FrameReceived;
		//-----------------------------------------------------------------
		public VideoSink() : base("VideoSink"+Interlocked.Increment(ref sm_nIndex))
		{
		}
		//-----------------------------------------------------------------
		/// <summary>
		/// Sets the media type passed on; any video when not set
		/// </summary>
		public void SetMediaType( MediaDescription desc )
		{
			m_desc = desc;
		}
		//-----------------------------------------------------------------
		bool IsWanted( MediaDescription desc )
		{
			if ( desc==null ) return false;
			if ( m_desc!=null )
				return desc.MajorType==m_desc.MajorType && desc.MinorType==m_desc.MinorType;
			return desc.MajorType==MediaMajorType.MMT_VIDEO;
		}
		//-----------------------------------------------------------------
		protected override bool ImplCanHandle( MediaDescription desc )
		{
			// A multiplexed source carries video among its packets
			return desc!=null && ( desc.MajorType==MediaMajorType.MMT_MULTIPLEXED || IsWanted(desc) );
		}
		//-----------------------------------------------------------------
		protected override void ImplControlSink( MediaSnkCtrl ctrl, object data )
		{
		}
		//-----------------------------------------------------------------
		protected override void ImplSendMedia( MediaPacket mPacket )
		{
			if ( !IsWanted(mPacket.ProfileInformation.Description) ) return;
			FrameReceivedHandler handler = FrameReceived;
			if ( handler!=null )
			{
				handler( this, new MediaFrame(mPacket) );
			}
		}
	}
}
