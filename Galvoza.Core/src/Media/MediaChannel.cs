using System;
using System.Threading;
using Galvoza.Core;
using Galvoza.Shared;

namespace Galvoza.Core.Media
{
	/// <summary>
	/// This is a medsrc that can have a single medsink attached to it.
	/// Say for multiplexing packets from stuff
	/// </summary>
	public class MediaChannel : BaseMedSrc, IMediaSink
	{
		/// <summary>
		/// Milliseconds slept when a packet is dropped, so a caller that loops on SendMedia does
		/// not spin.
		/// </summary>
		static readonly int	IDLE_WAIT = 10;
		static int			m_snClockID=0;

		private MultiSession		m_mediaMixer;
		private bool				m_fInitial = true;
		private IMediaSource		m_src;
		private uint				m_nClockID;
		private ulong				m_nLastMediaTime;
		private bool				m_fLiveSource;
		private bool				m_fSendToMux;
		private bool				m_fThrottle=true;
		private bool				m_fSend=true;
		private bool				m_fDetachable=true;
		//client ptz control.
		private IMediaSourceControl	m_ptzSrcCtrl;

		public MediaChannel(IMediaSource medSrc, MultiSession chanMixer, bool fThrottle, bool fLiveSource) : 
			base(medSrc.SourceName,medSrc.Description)
		{
			m_mediaMixer = chanMixer;
			m_src	= medSrc;
			// Each channel gets its own id on the mixer clock from a shared static counter; the
			// first channel gets 1.
			m_nClockID = (uint)Interlocked.Increment(ref m_snClockID);
			m_fThrottle = fThrottle;
			m_fLiveSource = fLiveSource;
			m_fSendToMux = chanMixer.SendToMux;
			if (m_src.SourceControl != null) {
				string[] controls = m_src.SourceControl.ListControls();
				for(int i=0;controls != null && i<controls.Length;++i) {
					// The source's own frame-rate throttle is switched off because this channel
					// paces packets against the mixer clock instead.
					if (controls[i] == "frameRateThrottle") {
						m_src.SourceControl.Control("frameRateThrottle",false);
						break;
					}
				}
			}
			m_src.AttachMediaSink(this);
			InitTimeout = -1;
			RxTimeout = -1;
			CleanUp = false;
			this.SetControlInterface(chanMixer.SourceControl);
		}

		protected override void Dispose(bool disposing) 
		{
			lock (this.SyncRoot) {
				try {
					// Cleared first, under the lock, so later SendMedia calls drop packets instead
					// of delivering them.
					m_fSend = false;
					if (m_src != null) {
						(m_src as IDisposable).Dispose();
					}
					if (m_ptzSrcCtrl is IDisposable) {
						try {
							(m_ptzSrcCtrl as IDisposable).Dispose();
						} finally {
							// The reference is cleared even if its Dispose throws.
							m_ptzSrcCtrl = null;
						}
					}
				} finally {
					base.Dispose(disposing);
				}
			}
		}		

		public IMediaSourceControl	PtzMediaControl
		{
			set {
				m_ptzSrcCtrl = value;
				this.SetControlInterface(m_ptzSrcCtrl);
			}
		}

		public IMediaSourceControl	MediaControl
		{
			get { 
				if (m_src != null) {
					return m_src.SourceControl;
				}
				return null;
			}
		}

		public bool			Detachable
		{
			set { m_fDetachable =value; }
			get { return m_fDetachable;}
		}
		
		public void			SendSnkCtrl(MediaSnkCtrl snkctrl, object objState)
		{
			ControlSinks(snkctrl,objState);
		}
		#region IMediaSink Members
		public string SinkName
		{
			get { return "/MediaChannel/sourcesink"+m_src.SourceName; }
		}

		public bool CanHandle(MediaDescription desc)
		{
			//control how this sink treats sources...
			return true;
		}

		public void AttachToSource()
		{
			// Returns early when this channel is already in the source's sink list, so it is never
			// attached twice.
			if (m_src != null && m_src.SinkCount > 0) {
				foreach(IMediaSink sink in m_src.Sinks) {
					// We already are a sink
					if (sink == this) {
						return;
					}
				}
			}
			m_src.AttachMediaSink(this);
		}
		
		public void ResetChannel()
		{
			// Removing the sample clock and setting m_fInitial makes the next throttled packet
			// report its frequency and start timing again.
			if (m_mediaMixer != null && m_mediaMixer.MixerMediaClock != null) {
				m_mediaMixer.MixerMediaClock.RemoveSampleClock(m_nClockID);
			}
			m_fInitial = true;
			m_nLastMediaTime = 0;
		}
		
		public void ControlSink(MediaSnkCtrl ctrl, object data)
		{
			switch(ctrl) {
				case 	MediaSnkCtrl.STOP_RECEIVE: 
				case 	MediaSnkCtrl.STOP_TRANSMIT: 
					ResetChannel();
					break;
				case 	MediaSnkCtrl.DETACH :
					ResetChannel();
					break;
				case 	MediaSnkCtrl.RESTART:
					ResetChannel();
					// RESTART with data is treated as a seek: the channel is reset but the control
					// is not forwarded to sinks.
					if (data != null) {
						//this is a seek control
						return;
					}
					break;
			}
			ControlSinks(ctrl,data);		
		}

		protected override void OnSinkDetach() 
		{
			if (this.m_fDetachable) {
				try {
					// Detaches from the source only when the last sink is gone, and only while
					// Detachable is set.
					if (this.SinkCount == 0) {
						m_src.DetachMediaSink(this);
						this.ResetChannel();
					}
				} finally {
					base.OnSinkDetach();
				}
			}
		}

		public void SendMedia(MediaPacket mPacket)
		{
			//implement logic to limit flows to some multiple of a normal rate
			double	fPlayRate=1.0f;
			if (!m_fSend) {
				//my source is no longer there to receive media.
				Thread.Sleep(IDLE_WAIT);
				return;
			}
			// A "speed" parameter is passed to the clock as the play rate; without it the rate
			// stays 1.0.
			if (mPacket.MediaParameters != null && mPacket.MediaParameters["speed"] != null) {
				fPlayRate = (double)mPacket.MediaParameters["speed"];
			}
			try {
				if (m_fThrottle) {
					// The first packet reports the clock frequency and then the start timing,
					// taken from "mediastarttime" when present, otherwise the current UTC time.
					if (m_fInitial) {
						//report frequency first
						m_mediaMixer.MixerMediaClock.ReportSampleClockFreq(m_nClockID,(uint)mPacket.ProfileInformation.TimestampUnits,this.Description.MajorType==MediaMajorType.MMT_VIDEO, m_fThrottle, m_fLiveSource);
						//report our info to the clock instance
						if (mPacket.MediaParameters != null && mPacket.MediaParameters["mediastarttime"] != null) {
							DateTime time = (DateTime)mPacket.MediaParameters["mediastarttime"];
							m_mediaMixer.MixerMediaClock.ReportClockTiming(m_nClockID,time,(uint)mPacket.ProfileInformation.Timestamp);
						} else {
							m_mediaMixer.MixerMediaClock.ReportClockTiming(m_nClockID,DateTime.UtcNow,(uint)mPacket.ProfileInformation.Timestamp);
						}
						m_fInitial = false;
					}
					//get the wait time for the packet
					if (m_mediaMixer.MixerMediaClock.ReportPacketReceived(m_nClockID,mPacket.ProfileInformation.Timestamp,fPlayRate)) {
						//report decode complete
						m_mediaMixer.MixerMediaClock.ReportDecodeComplete(m_nClockID,m_nLastMediaTime);
						//this call will block until it is time
						//for this packet to process, will this block the calling thread?
						bool		fTimeout;
						// False means the packet is skipped; a failure that is not a timeout also
						// sleeps IDLE_WAIT first.
						if (!m_mediaMixer.MixerMediaClock.WaitUntilClockTime(m_nClockID,
							mPacket.ProfileInformation.Timestamp,fPlayRate,out fTimeout)) {
							if (!fTimeout) {
								Thread.Sleep(IDLE_WAIT);
							}
							//i could not wait for the packet to be processed
							//skip it
							return;
						}
						//do not report decode start until it is time
						m_mediaMixer.MixerMediaClock.ReportDecodeStart(m_nClockID,mPacket.ProfileInformation.Timestamp);
						// Kept so the next packet reports decode complete for this timestamp.
						m_nLastMediaTime = mPacket.ProfileInformation.Timestamp;
					}
				}
			} catch (Exception ) {
				// Any clock failure drops the packet after a short sleep instead of propagating to
				// the caller.
				Thread.Sleep(IDLE_WAIT);
				return;
			}
			// With mux sending, the mixer takes over delivery and the channel's own sinks are not
			// called.
			if (!m_fSendToMux) {
				SendMediaToSinks(mPacket);
			} else {
				//we need to make sure the thread that is calling us is seperated from the actual socket writes...
				//maybe in the tcp conn batch or the media session send thread...
				//should technically not block on socket
				m_mediaMixer.SendMediaToMux(this,mPacket);
			}
		}
		
		public void RegisterSource(IMediaSource src)
		{
			if (m_src != src) {
				//huh? somebody attached us to another source?
				throw new InvalidOperationException("Invalid channel source");
			}
		}
		
		public void UnregisterSource(IMediaSource src)
		{
			if (m_src != src) {
				//huh? source attached to somebody else?
				throw new ArgumentException("Not the registered source");
			}
		}

		public IMediaSource Source
		{
			get 
			{			
				// Source is the channel itself; SinkSource is the upstream source it receives
				// from.
				return this;
			}
		}

		public IMediaSource SinkSource
		{
			get 
			{			
				return m_src;
			}
		}
			
		#endregion
		
	}
}
