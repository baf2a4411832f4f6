using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using Galvoza.Core;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Core.Media
{
	/// <summary>
	/// this classs controls a set of media sources which must be synced to the master. It is not necessarily
    /// derived from Galvoza.Core.Media.BaseMedSrc
	/// </summary>
	public class MultiSession : BaseMedSrc, IMediaContainer, IMediaSourceControl
	{
        #region Protected Data

        /// <summary>
        /// Union of the capability flags reported by every channel that has a SourceControl, built
        /// up with |= in the constructors.
        /// </summary>
        protected MedSrcCaps    m_SrcCaps;
        protected string        m_strPlayID;
        protected string        m_strSourceName;
        protected bool          m_fClient;
        protected bool          m_fSendToMux;
        protected Hashlist      m_medSrcs       = new Hashlist();
        /// <summary>
        /// Kept in the same order as m_aNames and m_medSrcs, so index N in each list describes the
        /// same channel.
        /// </summary>
        protected ArrayList     m_aMedDesc      = ArrayList.Synchronized(new ArrayList());
        protected ArrayList     m_aNames        = ArrayList.Synchronized(new ArrayList());
        protected MediaClock    m_mixerClock    = new MediaClock();
        /// <summary>
        /// Index into m_medSrcs of the channel whose position drives seeks. It stays -1 only until
        /// a constructor's loop ends, which sets it to the first video channel or else to 0.
        /// </summary>
        protected int           m_nMasterIndex  = -1;

        #endregion

		/// <summary>
		/// constructor
		/// </summary>
        public MultiSession(string strSourceName, string strPlayID)
            : base(strSourceName + strPlayID, new MediaDescription(MediaMajorType.MMT_MULTIPLEXED, 
                                                                   MediaMinorType.MMT_MEDIA_MULTIPLE,
                                                                   MediaFamilyType.MMFT_ANY,
                                                                   ProfileType.PFL_NONE))
        {
            m_strPlayID = strPlayID;

            m_strSourceName     = strSourceName + strPlayID;
            m_fClient           = true;
            InitTimeout         = Timeout.Infinite;
            RxTimeout           = Timeout.Infinite;

            //	By default we don't do our own cleanup.
            CleanUp             = false;

            m_inSTATS.GlobalHandler = false;

            SetControlInterface(this);
        }

        public MultiSession(string strPlayID) 
            : base("/multiplex/source" + strPlayID, new MediaDescription(MediaMajorType.MMT_MULTIPLEXED, 
            MediaMinorType.MMT_MEDIA_MULTIPLE,
            MediaFamilyType.MMFT_ANY,
            ProfileType.PFL_NONE))
        {
            m_strPlayID = strPlayID;

            m_strSourceName     = "/multiplex/source" + strPlayID;
            m_fClient           = true;
            InitTimeout         = Timeout.Infinite;
            RxTimeout           = Timeout.Infinite;

            //	By default we don't do our own cleanup.
            CleanUp             = false;

            m_inSTATS.GlobalHandler = false;

            SetControlInterface(this);
        }

		/// <summary>
		/// constructor
		/// </summary>
        public MultiSession(KeyValuePair<string, IMediaSource>[] aMedSrcs, string strPlayID, bool fSendToMux)
            : base("/multiplex/source/" + strPlayID, new MediaDescription(MediaMajorType.MMT_MULTIPLEXED, 
                                                                          MediaMinorType.MMT_MEDIA_MULTIPLE,
                                                                          MediaFamilyType.MMFT_ANY,
                                                                          ProfileType.PFL_NONE))
        {
            m_strPlayID         = strPlayID;
            m_strSourceName     = "/multiplex/source/" + strPlayID;
            m_fSendToMux        = fSendToMux;

            m_inSTATS.GlobalHandler = false;

            SetControlInterface(this);

            // Keys must be unique, because Hashlist.Add is keyed by name. Channels are made
            // attached and non-detachable here, and the master is chosen as the first video
            // stream.
            for (int nCtr = 0; nCtr < aMedSrcs.Length; nCtr++)
            {
                IMediaSource medSrc = aMedSrcs[nCtr].Value;
                MediaChannel mcChannel = new MediaChannel(medSrc, this, false, true);

				m_medSrcs.Add(aMedSrcs[nCtr].Key, mcChannel);
                m_aNames.Add(aMedSrcs[nCtr].Key);

				if (medSrc.SourceControl != null)
				{
					m_SrcCaps |= medSrc.SourceControl.GetCapabilities();
				}

                mcChannel.Detachable = false;

                m_aMedDesc.Add(mcChannel.Description);

				if ((m_nMasterIndex < 0) && (mcChannel.Description.MajorType == MediaMajorType.MMT_VIDEO))
				{
					m_nMasterIndex = nCtr;
				}
            }

			//  We didn't find a video source to be the master, pick the first one
			if (m_nMasterIndex == - 1)
			{
				m_nMasterIndex = 0;
			}

            InitTimeout = Timeout.Infinite;
            RxTimeout   = Timeout.Infinite;

            // By default we don't do our own cleanup.
            CleanUp     = false;         
        }

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="aMedSrcs">name array of all media sources</param>
        public MultiSession(KeyValuePair<string, IMediaSource>[] aMedSrcs, string strAccName, string strPlayID)
            : base(strAccName + "/multiplex/source/" + strPlayID, new MediaDescription(MediaMajorType.MMT_MULTIPLEXED, 
                                                                                   MediaMinorType.MMT_MEDIA_MULTIPLE,
                                                                                   MediaFamilyType.MMFT_ANY,
                                                                                   ProfileType.PFL_NONE))
        {
            m_strPlayID = strPlayID;

            m_strSourceName = "/multiplex/source/" + strPlayID;

            m_inSTATS.GlobalHandler = false;

            SetControlInterface(this);

            for (int nCtr = 0; nCtr < aMedSrcs.Length; nCtr++)
            {
                IMediaSource medSrc = aMedSrcs[nCtr].Value;
                MediaChannel mcChannel = new MediaChannel(medSrc, this, true, true);

                m_medSrcs.Add(aMedSrcs[nCtr].Key, mcChannel);
                m_aNames.Add(aMedSrcs[nCtr].Key);

                if (medSrc.SourceControl != null)
                {
                    m_SrcCaps |= medSrc.SourceControl.GetCapabilities();
                }

                mcChannel.Detachable = false;

                m_aMedDesc.Add(mcChannel.Description);

                if ((m_nMasterIndex < 0) && (mcChannel.Description.MajorType == MediaMajorType.MMT_VIDEO))
                {
                    m_nMasterIndex = nCtr;
                }
            }

            //  We didn't find a video source to be the master, pick the first one
            if (m_nMasterIndex == -1)
            {
                m_nMasterIndex = 0;
            }

            InitTimeout = Timeout.Infinite;
            RxTimeout   = Timeout.Infinite;

            // By default we don't do our own cleanup.
            CleanUp     = false;
        }

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="aMedSrcs">name array of all media sources</param>
        public MultiSession(KeyValuePair<string, IMediaSource>[] aMedSrcs, string strPlayID)
            : base("/multiplex/source/" + strPlayID, new MediaDescription(MediaMajorType.MMT_MULTIPLEXED, 
                                                                          MediaMinorType.MMT_MEDIA_MULTIPLE,
                                                                          MediaFamilyType.MMFT_ANY,
                                                                          ProfileType.PFL_NONE))
        {
            m_strPlayID = strPlayID;

            m_strSourceName = "/multiplex/source/" + strPlayID;

            m_inSTATS.GlobalHandler = false;

            //	This class is the control interface for all it's media sinks
            SetControlInterface(this);

            for (int nCtr = 0; nCtr < aMedSrcs.Length; nCtr++)
            {
                IMediaSource medSrc = aMedSrcs[nCtr].Value;
                MediaChannel mcChannel = new MediaChannel(medSrc, this, true, false);

				m_medSrcs.Add(aMedSrcs[nCtr].Key, mcChannel);
                m_aNames.Add(aMedSrcs[nCtr].Key);

				if (medSrc.SourceControl != null)
				{
					m_SrcCaps |= medSrc.SourceControl.GetCapabilities();
				}

                m_aMedDesc.Add(mcChannel.Description);

				if ((m_nMasterIndex < 0) && (mcChannel.Description.MajorType == MediaMajorType.MMT_VIDEO))
				{
					m_nMasterIndex = nCtr;
				}
            }

			//  We didn't find a video source to be the master, pick the first one
			if (m_nMasterIndex == - 1)
			{
				m_nMasterIndex = 0;
			}

            InitTimeout = Timeout.Infinite;
            RxTimeout   = Timeout.Infinite;

            // By default we don't do our own cleanup.
            CleanUp     = false;
        }

        public MediaClock              MixerMediaClock      { get { return m_mixerClock;              } }
        public bool                    SendToMux            { get { return m_fSendToMux;              } }
        public MediaDescription[]      MediaDescriptions    { get { return (MediaDescription[])m_aMedDesc.ToArray(typeof(MediaDescription));    } }
        public ICollection             Sources              { get { return m_medSrcs.Values;          } }
        public string[]                SourceNames          { get { return (string[])m_aNames.ToArray(typeof(string));       } }

        public IMediaSource  GetSource(string strSourceID) 
        { 
            object objTarget = null;

            // "*" selects the session itself rather than a single channel. An unknown name gives
            // null.
            if (strSourceID != "*")
            {
                objTarget = m_medSrcs[strSourceID];
            }
            else
            {
                objTarget = this;
            }

            if (objTarget == null)
            {
                return null;
            }

            return (IMediaSource)objTarget; 
        }

        /// <summary>
        /// Looks up by insertion position, not by key, so this index matches SourceNames and the
        /// master index.
        /// </summary>
        public IMediaSource  this[int nCtr]       { get { return (IMediaSource)m_medSrcs[nCtr];    } }

		/// <summary>
		/// releases all media channels and the mixer clock
		/// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                MediaChannel[] aChannels = null;
                
                // The channels are copied out under the lock and disposed outside it, so a
                // channel's Dispose never runs while m_medSrcs is locked. Each failure is
                // swallowed, so one bad channel does not stop the others from being released.
                lock (m_medSrcs)
                {
                    aChannels = new MediaChannel[m_medSrcs.Count];
                    m_medSrcs.Values.CopyTo(aChannels, 0);
                }
                
                for (int nCtr = 0; nCtr < aChannels.Length; nCtr++)
                {
                    MediaChannel mcChannel = aChannels[nCtr];

                    try { mcChannel.Dispose(); } catch { }
                }

                m_medSrcs.Clear();

                m_aMedDesc.Clear();
                m_aNames.Clear();

                m_mixerClock.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

		/// <summary>
		/// Destructor
		/// </summary>
		~MultiSession()
		{
            //only unmanaged resources are released here, 
            //just pass false to dispose()
            Dispose(false);
		}

		/// <summary>
		/// Resets the session to the first I-frame of MPEG video. If the session doesn't contain MPEG, it resets it to 
		/// the first packet of the session.
		/// </summary>
		public void ResetSession()
		{
			CheckDisposed();

			//synchronise
			lock (m_medSrcs)
			{
				// The mixer clock wait is switched off while every channel resets and resyncs. It
				// is switched back on only after the whole set has been reset, so no channel runs
				// against a half-reset session.
				m_mixerClock.ToggleWait(false);

				for (int nCtr = 0; nCtr < m_medSrcs.Count; nCtr++)
				{
                    MediaChannel mcSrc = (MediaChannel)m_medSrcs[nCtr];
					mcSrc.ResetChannel();
					mcSrc.SendSnkCtrl(MediaSnkCtrl.RESYNC, null);
				}

				m_mixerClock.ToggleWait(true);
			}
		}

        public void ChangeMaxSinkNumber(int nMaxSinks)
        {
            ChangeMaxSinks(nMaxSinks);
        }

        #region IMediaContainer

		/// <summary>
		/// tags the packet with the channel's stream id and sends it to the media sinks
		/// </summary>
        public void SendMediaToMux(MediaChannel mc, MediaPacket mp)
        {
            // An existing "streamid" is never overwritten. Only untagged packets get the channel's
            // source name.
            if (mp.MediaParameters["streamid"] == null)
            {
                mp.MediaParameters.Add("streamid", mc.SourceName);
            }

            SendMediaToSinks(mp);
        }
        #endregion

        #region IMediaSourceControl Class

        MedSrcCaps IMediaSourceControl.GetCapabilities()
        {
            return m_SrcCaps;
        }
        
        bool IMediaSourceControl.IsCapable(MedSrcCaps cap)                        
        { 
            // Returns true only when every requested flag is present, so asking for several caps
            // at once needs all of them.
            return ((m_SrcCaps & cap) == cap);  
        }

        void IMediaSourceControl.Start()
        {
            CheckDisposed();

			lock (m_medSrcs)
			{
                for (int nCtr = 0; nCtr < m_medSrcs.Count; nCtr++)
                {
                    MediaChannel mcChannel = (MediaChannel)m_medSrcs[nCtr];

                    if (mcChannel.MediaControl != null)
                    {
                        // Channels without a MediaControl are skipped. Each one is attached before
                        // Start so that its output is received from the first packet.
                        mcChannel.AttachToSource();
                        mcChannel.MediaControl.Start();
                    }
                }
			}
        }

        // start at a specific speed
        void IMediaSourceControl.Start(double speed)
        { 
            //not implemented
        }

        void IMediaSourceControl.Stop()
        {
            CheckDisposed();
            
			lock (m_medSrcs)
			{
                try
                {
                    for (int nCtr = 0; nCtr < m_medSrcs.Count; nCtr++)
                    {
                        MediaChannel mcChannel = (MediaChannel)m_medSrcs[nCtr];

                        if (mcChannel.MediaControl != null)
                        {
                            mcChannel.MediaControl.Stop();
                        }
                    }
                }
                finally
                {
                    // Reset, clock reset and speed 1 run even if a channel's Stop throws. Speed is
                    // set through the interface so that the channels get the change too.
                    ResetSession();

                    m_mixerClock.ResetClock();
                    ((IMediaSourceControl)this).Speed = 1;
                }
            }
        }

        /// <summary>
        /// indicates whether source is stopped
        /// </summary>
        bool IMediaSourceControl.Stopped
        {
			get
			{
                //synchronise
				lock (m_medSrcs)
				{
                    // Channels without a MediaControl are ignored. If every channel lacks one, or
                    // the set is empty, this reports true.
                    for (int nCtr = 0; nCtr < m_medSrcs.Count; nCtr++)
                    {
                        MediaChannel mcChannel = (MediaChannel)m_medSrcs[nCtr];

                        if ((mcChannel.MediaControl != null) && !mcChannel.MediaControl.Stopped)
                        {
                            return false;
                        }
                    }
                }

                return true;
			}
        }

        /// <summary>
        /// indicates whether source is running
        /// </summary>
        bool IMediaSourceControl.Running
        {
			get
			{
                //synchronise
				lock (m_medSrcs)
				{
                    // Running, like Stopped and Paused, is true only when all controllable
                    // channels agree. A mixed state makes both Running and Stopped return false.
                    for (int nCtr = 0; nCtr < m_medSrcs.Count; nCtr++)
                    {
                        MediaChannel mcChannel = (MediaChannel)m_medSrcs[nCtr];

                        if ((mcChannel.MediaControl != null) && !mcChannel.MediaControl.Running)
                        {
                            return false;
                        }
                    }
                }

                return true;
			}
        }

		/// <summary>
		/// derived function for providing the total play time of the file.This should only be called
		/// if the source has been started
		/// </summary>
        TimeSpan IMediaSourceControl.TotalLength
        {
			//synchronise
			get
			{
                // The shortest channel length wins, so playback ends when the first stream ends.
                // With no controllable channels this stays TimeSpan.MaxValue.
                TimeSpan totalLength  = TimeSpan.MaxValue;

				lock (m_medSrcs)
				{
                    for (int nCtr = 0; nCtr < m_medSrcs.Count; nCtr++)
					{
                        MediaChannel mcChannel = (MediaChannel)m_medSrcs[nCtr];
                
                        if (mcChannel.MediaControl != null)
                        {
                            TimeSpan channelLength = mcChannel.MediaControl.TotalLength;

                            if (channelLength < totalLength)
                            {
                                totalLength = channelLength;
                            }
                        }
                    }
                }

                return totalLength;
            }
        }

		/// <summary>
		/// derived function to provide the current position in the file, in seconds.
		/// </summary>
        TimeSpan IMediaSourceControl.AbsPosition
        {
			get
			{
                // This getter takes no lock. A master without a MediaControl reports zero.
                MediaChannel mcMasterCh = (MediaChannel)m_medSrcs[m_nMasterIndex];
                if (mcMasterCh.MediaControl == null)
                {
                    return TimeSpan.Zero;
                }
                return mcMasterCh.MediaControl.AbsPosition;
			}

            set
            {
                TimeSpan position = TimeSpan.Zero;

                //synchronise
                lock (m_medSrcs)
                {
                    // The master seeks first and then the position it actually landed on is read
                    // back. For example, asking for 10.0 s may land on 9.6 s, and every other
                    // channel is then sent to 9.6 s rather than 10.0 s so all streams line up.
                    m_mixerClock.ResetClock();

                    MediaChannel mcMasterCh = (MediaChannel)m_medSrcs[m_nMasterIndex];

                    if (mcMasterCh.MediaControl != null)
                    {
                        mcMasterCh.MediaControl.AbsPosition = value;
                        position = mcMasterCh.MediaControl.AbsPosition;
                    }                
                    
                    // With a single channel the master is the whole session, so the second pass is
                    // skipped.
                    if (m_medSrcs.Count > 1)
                    {
                        m_mixerClock.ResetClock();

						for (int nCtr = 0; nCtr < m_medSrcs.Count; nCtr++)
						{
                            MediaChannel mcChannel = (MediaChannel)m_medSrcs[nCtr];

							if (mcChannel.MediaControl != null)
							{
                                mcChannel.MediaControl.AbsPosition = position;
							}
                        }
                    }
                }
            }
        }
             
        TimeSpan IMediaSourceControl.RelPosition
        {
            set
            {
                ((IMediaSourceControl)this).AbsPosition = ((IMediaSourceControl)this).AbsPosition + value;
            }
        }

		/// <summary>
		/// derived function to provide the Iframe file offset (number of bytes) in the file or stream.
		/// </summary>
        int IMediaSourceControl.IFrameOffset 
        {
            // We can't / shouldn't do this as each channel potentially has a different IFrame offset (we do have packets
            // queued up in our aMedSinks)..
            set
            {
            }
        }


		/// <summary>
		/// derived function to indicate whether Paused is supported for the file type.
		/// </summary>
        bool IMediaSourceControl.Paused
        {
			get
			{
                //synchronise
                lock (m_medSrcs)
                {
                    for (int nCtr = 0; nCtr < m_medSrcs.Count; nCtr++)
                    {
                        MediaChannel mcChannel = (MediaChannel)m_medSrcs[nCtr];

                        if ((mcChannel.MediaControl != null) && !mcChannel.MediaControl.Paused)
                        {
                            return false;
                        }
                    }
                }

				return true;
			}
            set
            {
                //synchronise
                lock (m_medSrcs)
                {
                    // On resume the session re-seeks everything to the master's current position
                    // before unpausing. This realigns channels that drifted while paused.
                    if (!value)
                    {
                        MediaChannel mcMasterCh = (MediaChannel)m_medSrcs[m_nMasterIndex];
                        if (mcMasterCh.MediaControl != null)
                        {
                            ((IMediaSourceControl)this).AbsPosition = mcMasterCh.MediaControl.AbsPosition;
                        }
                    }

                    for (int nCtr = 0; nCtr < m_medSrcs.Count; nCtr++)
                    {
                        MediaChannel mcChannel = (MediaChannel)m_medSrcs[nCtr];

                        if (mcChannel.MediaControl != null)
                        {
                            mcChannel.MediaControl.Paused = value;
                        }
                    }
                }
            }
        }

		/// <summary>
		/// derived function to provide the current replay speed.
		/// </summary>
        double IMediaSourceControl.Speed
        {
			get
			{
                return m_mixerClock.MixerSpeed;
			}

            set
            {
                //synchronise
                lock (m_medSrcs)
                {
                    for (int nCtr = 0; nCtr < m_medSrcs.Count; nCtr++)
                    {
                        MediaChannel mcChannel = (MediaChannel)m_medSrcs[nCtr];

                        if (mcChannel.MediaControl != null)
                        {
                            mcChannel.MediaControl.Speed = value;
                        }
                    }

					//  Master clock has been reset so we need to do so in the MediaChannels as well
                    if ((m_mixerClock.MixerSpeed < 0) && (value > 0))
					{
                        ((IMediaSourceControl)this).AbsPosition = ((IMediaSourceControl)this).AbsPosition;
					}

                    m_mixerClock.MixerSpeed = value;
                }
            }
        }

		/// <summary>
		/// This is the maximum # that will be accepted by Speed (set above) i.e. the fastest allowed.
		/// </summary>
		/// <seealso cref="Speed"/>
        double IMediaSourceControl.MaxSpeed
        {
			get
			{
                // The lowest MaxSpeed among the channels is used, so no channel is asked to go
                // faster than it can. With no controllable channels this stays double.MaxValue.
                double maxSpeed = double.MaxValue;

                //synchronise
				lock (m_medSrcs)
				{
                    for (int nCtr = 0; nCtr < m_medSrcs.Count; nCtr++)
                    {
                        MediaChannel mcChannel = (MediaChannel)m_medSrcs[nCtr];

                        if ((mcChannel.MediaControl != null) && (mcChannel.MediaControl.MaxSpeed < maxSpeed))
                        {
                            maxSpeed = mcChannel.MediaControl.MaxSpeed;
                        }
                    }
                }

                return maxSpeed;
			}
        }

		/// <summary>
		/// This is the minimum # that will be accepted by Speed (set above) i.e. the slowest allowed.
		/// </summary>
		/// <seealso cref="Speed"/>
        double IMediaSourceControl.MinSpeed
        {
			get
			{
                // The highest MinSpeed among the channels is used. With no controllable channels
                // this stays double.MinValue.
                double minSpeed = double.MinValue;

                //synchronise
				lock (m_medSrcs)
				{
                    for (int nCtr = 0; nCtr < m_medSrcs.Count; nCtr++)
                    {
                        MediaChannel mcChannel = (MediaChannel)m_medSrcs[nCtr];

                        if ((mcChannel.MediaControl != null) && (mcChannel.MediaControl.MinSpeed > minSpeed))
                        {
                            minSpeed = mcChannel.MediaControl.MinSpeed;
                        }
                    }
                }

                return minSpeed;
			}
        }

		/// <summary>
		/// like AbsPosition, but this one FORCES an i-frame success, at the cost
		/// of undesired results. run control:Capabilities for any media source
		/// object where KeyFrame == 1, i.e. IMSCaps.MSCAP_VID_CANKEYFRAME
		/// </summary>
        void IMediaSourceControl.KeyFrame()
        {
            // not implemented

            return;
        }

		/// <summary>
		/// control function, this can be used to obtain device specific fucntions. by passing the list function,
		/// we can query the source for its specific parameters / controls
		/// </summary>
		/// <see cref="ListParameters"/>
        /// <see cref="ListControls"/>
		string[] IMediaSourceControl.ListParameters()
		{
			return null;
		}

		/// <summary>
		/// control function, this can be used to obtain device specific fucntions. by passing the list function,
		/// we can query the source for its specific parameters / controls
		/// </summary>
		/// <see cref="ListParameters"/>
        /// <see cref="ListControls"/>
		string[] IMediaSourceControl.ListControls()
		{
			return null;
		}

		/// <summary>
		/// control function, this can be used to obtain device specific fucntions. by passing the list function,
		/// we can query the source for its specific parameters / controls.
		/// All parameters can be strings, int32, single, 
		/// object = single* if multiple values
		/// </summary>
		/// <see cref="ListParameters"/>
        /// <see cref="ListControls"/>
		object IMediaSourceControl.GetParameter(string name) 
		{
			return null;
		}
            
		/// <summary>
		/// control function, this can be used to obtain device specific fucntions. by passing the list function,
		/// we can query the source for its specific parameters / controls
		/// </summary>
		/// <see cref="ListParameters"/>
        /// <see cref="ListControls"/>
		void IMediaSourceControl.SetParameter(string name, object value)
		{
		}

		/// <summary>
		/// control function, this can be used to obtain device specific fucntions. by passing the list function,
		/// we can query the source for its specific parameters / controls
		/// </summary>
		/// <see cref="ListParameters"/>
        /// <see cref="ListControls"/>
		object IMediaSourceControl.Control(string name, object value)
		{
			return null;
		}

        #endregion
    }
}
