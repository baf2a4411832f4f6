/*
 * Writes the payload bytes of incoming media packets straight to a file, starting at a keyframe.
 * The file is created when a source registers. Packets arriving through SendMedia are dropped
 * until a frame-starting keyframe appears, and if the source can supply keyframes on request, one
 * is requested after every ten skipped frame starts. Sink control notifications are forwarded as
 * start, stop and source-closed events, and Dispose closes the file.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using Galvoza.Core.Data;
using Galvoza.Core.Media;
using Galvoza.Core.Logging;
using Galvoza.Shared;

namespace Galvoza.SDKs.NMAccessSDK
{
	internal sealed class RawFileSink: IMediaSink, IDisposable
	{
		const int KEYFRAME_REQUEST_THRESHOLD=10;
		static int sm_nClientIndex;
		bool m_fIsDisposed;
		IMediaSource m_mediaSource;
		object m_objSyncRoot=new object();
		string m_strName;
		string m_strFileName;
		bool m_fIFrameCapabale;
		bool m_fWaitForIFrame=true;
		int m_nFrameSkipCount;
		FileStream m_file;
		internal event EventHandler OnStreamStopEvent;
		internal event SourceEventHandler OnSrcClosed;
		internal event EventHandler OnStreamStartEvent;
		//-----------------------------------------------------------------
		public RawFileSink( string strFileName, ICollection nvOptions ) 
		{
			// Interlocked gives each instance a distinct numbered name even when sinks are created
			// on several threads, e.g. RawFileSink1, then RawFileSink2.
			m_strName="RawFileSink"+Interlocked.Increment(ref sm_nClientIndex);
			m_strFileName = strFileName;
		}
		~RawFileSink() 
		{
			// The finalizer passes false, which skips all cleanup, so the FileStream is closed
			// only by Dispose.
			InternalDispose(false);
		}
		//-----------------------------------------------------------------
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			InternalDispose(true);
		}
		//-------------------------------------------------------------
		void InternalDispose(bool fDisposing)
		{
			lock (m_objSyncRoot)
			{
				try 
				{
					if ( !m_fIsDisposed && fDisposing ) 
					{
						if ( m_file!=null ) 
						{
							m_file.Close();
							m_file.Dispose();
							m_file=null;
						}
						m_fIsDisposed=true;
					}
				} 
				finally 
				{
				}
			}
		}
		//-----------------------------------------------------------------
		IStatHandler[] IMediaSink.StatHandlers 
		{
			get{ return null; }
		}
		string IMediaSink.SinkName 
		{
			get{ return m_strName; }
		}
		bool IMediaSink.CanHandle( MediaDescription desc ) 
		{
			return true;
		}
		IMediaSource IMediaSink.Source 
		{
			get{ return m_mediaSource; }
		}
		void IMediaSink.ControlSink( MediaSnkCtrl ctrl, object data )
		{
			switch( ctrl ) 
			{
				case MediaSnkCtrl.STARTED:
					if ( OnStreamStartEvent!=null ) 
					{
						try 
						{
							OnStreamStartEvent( this, new EventArgs() );
						} 
						catch 
						{
						} 
					}
					break;
				case MediaSnkCtrl.STOPPED:
					if ( OnStreamStopEvent!=null ) 
					{
						try 
						{
							OnStreamStopEvent( this, new EventArgs() );
						} 
						catch 
						{
						} 
					}
					break;
				case MediaSnkCtrl.SOURCE_SHUTDOWN:
					if ( OnSrcClosed!=null ) 
					{
						// Unlike the start and stop events, exceptions from this handler are not
						// caught and reach the caller of ControlSink. With no source registered,
						// the source name is empty.
						OnSrcClosed( this, new SourceEventArgs(m_mediaSource!=null?m_mediaSource.SourceName:"") );
					}
					break;
			}
		}
		void IMediaSink.RegisterSource( IMediaSource src )
		{
			lock( m_objSyncRoot ) 
			{
				// Only one source may be registered at a time, and UnregisterSource must release
				// it before another can register.
				if ( m_mediaSource!=null ) 
				{
					throw new ArgumentException("Source already registerd");
				}
				m_mediaSource=src;
				m_fIFrameCapabale = m_mediaSource.SourceControl!=null && m_mediaSource.SourceControl.IsCapable(MedSrcCaps.CAN_REQUEST_KEYFRAME);
				if ( m_file==null ) 
				{
					// FileMode.Create overwrites an existing file. The stream stays open across
					// unregister and re-register, so a later source keeps writing to the same
					// file.
					m_file = new FileStream(m_strFileName, FileMode.Create);
				}
			}
		}
		void IMediaSink.UnregisterSource( IMediaSource src ) 
		{
			lock( m_objSyncRoot ) 
			{
				if ( m_mediaSource==src ) 
				{
					m_mediaSource=null;
					// Resetting the flag makes the next source's output start at a keyframe again.
					m_fWaitForIFrame=true;
				}
				else 
				{
					throw new ArgumentException("Not the registered source");
				}
			}
		}
		void RequestIFrame()
		{
			lock( m_objSyncRoot ) 
			{
				if ( m_mediaSource==null ) 
					return;
				IMediaSourceControl control = m_mediaSource.SourceControl;
				if ( control==null || !control.IsCapable(MedSrcCaps.CAN_REQUEST_KEYFRAME) ) 
				{
					LOG.WARN("Cannot request keyframe: control not capable");
					return;
				}
				try 
				{
					control.KeyFrame();
				} 
				catch( Exception ex ) 
				{ 
					LOG.WARN("Failed to request key frame",ex);
				}
			}
		}
		void ProcessMedia( MediaPacket mPacket ) 
		{
			bool fPreferredSegmentStart = (mPacket.Type & PacketType.PKT_WHOLEFRAME)==PacketType.PKT_WHOLEFRAME;
			bool fSegmentStart = (mPacket.Type & PacketType.PKT_STARTOFFRAME)==PacketType.PKT_STARTOFFRAME;
			bool fIFrame = (mPacket.Type & PacketType.PKT_KEYFRAME)==PacketType.PKT_KEYFRAME;
			// While waiting, only packets that begin a frame count. A keyframe start ends the wait
			// and is written. A non-key start bumps the skip counter, so the tenth such start
			// requests a keyframe and resets the counter to zero. Mid-frame packets are dropped
			// without counting.
			if ( m_fWaitForIFrame ) 
			{
				if ( fPreferredSegmentStart || fSegmentStart ) 
				{
					if ( fIFrame ) 
					{
						m_fWaitForIFrame=false;
						m_nFrameSkipCount=0;
						m_file.Write( mPacket.MediaData, (int)mPacket.PayloadOffset, (int)mPacket.PayLoadLength );
					}
					else if ( m_fIFrameCapabale ) 
					{
						if ( ++m_nFrameSkipCount>=KEYFRAME_REQUEST_THRESHOLD ) 
						{
							RequestIFrame();
							m_nFrameSkipCount=0;
						}
					}
				}
			}
			else 
			{
				// After the first keyframe, every packet's payload is written in arrival order.
				m_file.Write( mPacket.MediaData, (int)mPacket.PayloadOffset, (int)mPacket.PayLoadLength );
			}
		}
		void IMediaSink.SendMedia( MediaPacket mp ) 
		{
			ProcessMedia(mp);
		}
	}
}
