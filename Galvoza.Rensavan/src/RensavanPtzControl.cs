/*
 * Lets a media graph drive a camera's PTZ through a proxy media source reached via the access
 * router. An inner data sink takes packets and passes their payload through SendPtzData and
 * TxPtzData to the proxy's "ptzRawData" control. The proxy is found lazily: its target string is
 * built from the inner source's name, a "start" command is sent for it, and a null sink is
 * attached to the returned source. The constructor builds the inner source and sink, brings up the
 * proxy and sends a camera-select message, disposing everything if any step throws. Sink attaches
 * and source registrations raise a shared reference count, and when it falls to zero the whole
 * control is disposed.
 */
using System;
using System.Threading;
using Galvoza.Core.Utilities;
using Galvoza.Core.Messaging;
using Galvoza.Core.Media;
using Galvoza.Core.Logging;
using Galvoza.Core.Access;

namespace Galvoza.Rensavan
{
	/// <summary>
	/// Provides a default implementation of an Rensavan PTZ Control
	/// </summary>
	internal class RensavanPtzControl : IDisposable
	{
        /// <summary>
        /// The port to use for contacting the PTZ service
        /// </summary>
        protected static readonly int COM_PORT = 1024;
        /// <summary>
        /// The first argument is the proxy part and the second is the device part after "ptz" is
        /// replaced by "ptzProxy"; for example, proxy "P" and device "d/ptz" give
        /// "P/ptz.cgi?target=d/ptzProxy".
        /// </summary>
        private const string PTZ_ProxyStringTargetFormat = "{0}/ptz.cgi?target={1}";
		
        #region Private Classes
        //------------------------------------------------------------------------
        /// <summary>
		/// Represents a PTZ Source
		/// </summary>
		private sealed class RensavanPtzSource : BaseMedSrc
		{
			private RensavanPtzControl m_control = null;

            internal RensavanPtzControl PTZControl
            {
                get { return m_control; }
            }

			public RensavanPtzSource(string strName, RensavanPtzControl ctrl)
				: base (strName, new MediaDescription(MediaMajorType.MMT_DATA, MediaMinorType.MMT_UNKNOWN, MediaFamilyType.MFT_RENSAVAN_RECORD))
			{
				m_control = ctrl;
				RxTimeout = Timeout.Infinite;
				CleanUp = false;		// don't allow the factory to try and destroy this source until we're good and ready
				InitTimeout = Timeout.Infinite;
			}
            /// <summary>
            /// Each sink attached to this source adds a reference to the owning control.
            /// </summary>
            protected override void OnSinkAttach()
			{
				m_control.AddRef();
				base.OnSinkAttach();
			}
			protected override void OnSinkDetach()
			{
				// The base detach runs before the release because the last release disposes the
				// control, and with it this source.
				base.OnSinkDetach();
				m_control.ReleaseRef();
			}
			public void SendPtzData(byte[] data, int nOffset, int nSize)
			{
				// The timestamp comes from the current millisecond clock, converted to the
				// standard clock rate, so packets are stamped when they are sent.
				ulong nTimestamp = MediaTime.ConvertTime(MediaTime.GetTimestampMS(), (uint)MediaTime.NumericRate.MS, (uint)MediaTime.NumericRate.STANDARD_CLOCK);
				SrcProfInfo profInfo = new SrcProfInfo(Description, nTimestamp, 0);
				MediaPacket packet = new MediaPacket(profInfo, data, (uint)nOffset, (uint)nSize);
				SendMediaToSinks(packet);
			}
		}

		/// <summary>
		///  Represents a PTZ Sink
		/// </summary>
		internal class RensavanPtzSink : BaseMedSink
		{
			private RensavanPtzControl m_control = null;

            internal RensavanPtzControl PTZControl
            {
                get { return m_control; }
            }

			internal RensavanPtzSink(string strName, RensavanPtzControl ctrl) : base(strName)
			{
				m_control = ctrl;
			}

			/// <summary>
			/// Each source registered with this sink holds a reference on the control, just as a
			/// sink attached to the inner source does.
			/// </summary>
			protected override void OnSourceRegister()
			{
				m_control.AddRef();
				base.OnSourceRegister();
			}

			protected override void OnSourceUnregister()
			{
				base.OnSourceUnregister();
				m_control.ReleaseRef();
			}

			/// <summary>
			/// Any data media is accepted, whatever its minor type.
			/// </summary>
			protected override bool ImplCanHandle(MediaDescription desc)
			{
				return (desc.MajorType == MediaMajorType.MMT_DATA);
			}

			protected override void ImplControlSink(MediaSnkCtrl ctrl, Object data)
			{
			}

			protected override void ImplSendMedia(MediaPacket mPacket)
			{
				// The payload copy is forwarded; send failures are logged inside SendPtzData and
				// are not passed back to the media pipeline.
				m_control.SendPtzData(mPacket.PayLoadDataCopy);
			}
		} 
        #endregion

        #region Private Vars
		private Galvoza.Core.Utilities.NetNode  m_dest = null;
		private RensavanPtzSource m_source = null;
		private RensavanPtzSink m_sink = null;
		/// <summary>
		/// Set by the first successful read of GetMediaSrcProxy and cleared by CtrlSessionDispose,
		/// so a later read would look up the proxy again.
		/// </summary>
		private IMediaSource m_mediaSrcPxy = null;
		/// <summary>
		/// Attached to the proxy source when the proxy is obtained and detached from it on dispose.
		/// </summary>
		private NullMediaSink m_dummySink = null;
		private bool m_disposed = false;
		/// <summary>
		/// Counts attached sinks and registered sources together; it is changed only under
		/// SyncRoot.
		/// </summary>
		private int m_refCount = 0;
        private int m_nCameraNbr = 0;
        // for thread protection
        private Galvoza.NetMedEx.Utility.SafeLock m_lock = new Galvoza.NetMedEx.Utility.SafeLock();
        #endregion

        #region Internals

        internal Galvoza.NetMedEx.Utility.SafeLock SyncRoot
        {
            get { return m_lock; }
        }

        internal IMediaSource Source
        {
            get { return m_source; }
        }

        internal IMediaSink Sink
        {
            get { return m_sink; }
        }
        #endregion

        #region Private Methods - Ref counting
        /// <summary>
		/// AddRef, increments the reference count
		/// </summary>
		private void AddRef()
		{
			using (SyncRoot.Enter())
			{
				m_refCount ++;
			}
		}

		/// <summary>
		/// Releases a reference, dispose if reference count falls to zero
		/// </summary>
		private void ReleaseRef()
		{
			using (SyncRoot.Enter())
			{
				m_refCount --;
				if (m_refCount <= 0)
				{
					// Reaching zero or below tears down the source, the sink and the proxy
					// attachment.
					Dispose();
				}
			}
		} 
        #endregion
        
        /// <summary>
		/// For live stream config use a simpler constructor
		/// with the control session created internally
		/// </summary>
		internal RensavanPtzControl(string sourceName, string sinkName, Galvoza.Core.Utilities.NetNode device, int nCam) : this(sourceName, sinkName, device, null, nCam)
		{
		}
		/// <summary>
		/// Constructor
		/// </summary>
        internal RensavanPtzControl(string sourceName, string sinkName, Galvoza.Core.Utilities.NetNode device, MessageTransport conn, int nCamNbr)
		{
			m_dest = device;
			// A port of zero means none was set, so the PTZ service port is used.
			if (m_dest.Port == 0)
			{
				m_dest.Port = COM_PORT;
			}
			try
			{
				/* make sure source/sink are existing */
				m_source = new RensavanPtzSource(sourceName, this);
				// The source must exist before CtrlSessionInit, because the proxy target string is
				// derived from the source's name, and the null sink must exist before the proxy is
				// attached to it.
				m_sink = new RensavanPtzSink(sinkName, this);
				m_dummySink = new NullMediaSink();
                //Initialise the connection to the proxy - will throw exception if it can't get it initialised
                m_nCameraNbr = nCamNbr;
				CtrlSessionInit(conn);
                CtrlSessionInitCamera(nCamNbr);
			}
			catch (Exception e)
			{
				// Releases whatever was already created and detaches from the proxy before the
				// exception is passed on.
				Dispose();
				throw e;
			}
		}

        private void CtrlSessionInit(MessageTransport conn)
        {
            // Reading the property triggers the lazy proxy lookup, which throws on failure, so
            // this check only covers a null result.
            IMediaSource src = this.GetMediaSrcProxy;
            if (src == null)
            {
                /* this "should" never hapepn. If it does, chances are that it is because
                 * of a configuration error */
                throw new System.Exception("Could not initialize the connection");
            }
        }

        private void CtrlSessionInitCamera(int cameraNumber)
        {
            KTPTZMessage msg = new KTPTZMessage();
            // Only the camera number is set on this message, and the cast keeps its low byte, so
            // 257 is sent as 1.
            msg.CameraNumber =(byte) cameraNumber;
            this.TxPtzMsg(msg);
            msg.Dispose();  
        }

		private bool CtrlSessionSendCrtlMsg(KTMessage ctrlMsg, MsgRspHandler rspHandler, KTMsgType ctrlMsgID)
		{
			bool bSuccess = false;
			try
			{
				// Any exception from sending is turned into a false result instead of being passed
				// on.
				TxPtzMsg(ctrlMsg);
				bSuccess = true;
			}
            catch (Exception)
            {
				bSuccess = false;
			}
			return bSuccess;
		}

        private void CtrlSessionDispose()
        {
            try
            {
                // Only the null sink is detached here; the proxy source itself is not released by
                // this class.
                if (m_mediaSrcPxy != null)
                {
                    m_mediaSrcPxy.DetachMediaSink(m_dummySink);
                    m_mediaSrcPxy = null;
                }
            }
            catch (Exception e)
            {
                LOG.ERROR("Error disposing of the PTZ Proxy", e);
            }
        }
        private bool ExtractTargetStrings(string targetString, ref string devTarget, ref string pxyTarget)
        {
            bool bSuccess = false;
            // Both outputs are cleared first so callers see empty strings whenever false is
            // returned.
            devTarget = string.Empty;
            pxyTarget = string.Empty;
            ResPath path = new ResPath(targetString);
            try
            {
                int count = 5;
                // The first two elements of the split become the device and proxy parts; any
                // exception, such as an index error when fewer than two parts come back, gives
                // false.
                string[] strings = path.Split(count);
                devTarget = strings[0];
                pxyTarget = strings[1];
                bSuccess = true;
            }
            catch (Exception)
            {
                bSuccess = false;
            }

            return bSuccess;
        }

        private string CreatePtzProxyDeviceTarget(string pxyString, string devString)
        {
            string target = devString.Replace("ptz", "ptzProxy");
             string formatted = string.Format(PTZ_ProxyStringTargetFormat, pxyString, target);
             return formatted;
        }

        private string GetRTSP_PTZProxyTarget()
        {
            if (m_source != null)
            {
                string devTarget = "";
                string pxyTarget = "";
                // The inner source's name carries both the device target and the proxy target.
                if (!ExtractTargetStrings(m_source.SourceName, ref devTarget, ref pxyTarget))
                {
                    throw new Exception("Could not extract the Target strings");
                }
                return CreatePtzProxyDeviceTarget(pxyTarget, devTarget);
            }
            else
            {
                // After dispose m_source is null, so a proxy lookup at that point throws here.
                throw new System.Exception("Null Source target string");
            }
        }


        private IMediaSource GetMediaSrcProxy
        {
            get 
            {
                // The proxy is created only once; if the "start" command fails or the lookup
                // throws, the error is logged and rethrown with the target string, and the next
                // read tries again.
                if (m_mediaSrcPxy == null)
                {
                    string targetStr = "Unknown";
                    try
                    {
                        targetStr = GetRTSP_PTZProxyTarget();
                        AccResp resp = AccRouter.GetInstance().SendCommand(new AccCmd("start", targetStr));
                        if (resp.Success)
                        {
                            m_mediaSrcPxy = AccRouter.GetInstance().GetMediaSource(targetStr);
                            // The null sink stays attached until CtrlSessionDispose detaches it.
                            m_mediaSrcPxy.AttachMediaSink(m_dummySink);
                        }
                        else
                        {
                            string e = string.Format("Error intantiating the PTZ Proxy:{0}",resp.Message);
                            LOG.ERROR(e);
                            throw new System.Exception(e);
                        }
                    }
                    catch (Exception excp)
                    {
                        LOG.ERROR("Error getting getting the PTZ Proxy", excp);
                        throw new System.Exception(string.Format("Could not get Get Proxy for target: {0}", targetStr), excp);
                    }
                }
                return m_mediaSrcPxy;
            }
        }

		private void TxPtzMsg(KTMessage msg)
		{
			// The message is serialised to bytes and sent through the same path as raw packet
			// data.
			TxPtzData(msg.Serialise(true));
		}

		private void TxPtzData(byte[] abData)
		{
            // write the raw command into the ptz proxy
            try
            {
                // Send errors are logged and passed on to the caller.
                GetMediaSrcProxy.SourceControl.Control("ptzRawData", abData);
            }
            catch (Exception excp)
            {
                // The error is logged here and then rethrown, so callers decide whether to swallow
                // it.
                LOG.ERROR("Error sending Ptz Data", excp);
                throw;
            }
		}
		
        private bool SendControlMessage(KTMessage ctrlMsg, MsgRspHandler rspHandler, KTMsgType ctrlMsgID)
		{
			return CtrlSessionSendCrtlMsg(ctrlMsg, rspHandler, ctrlMsgID);
		}

		~RensavanPtzControl()
		{
			// The finalizer passes false, so only the disposed flag is set and no managed members
			// are touched.
			InternalDispose(/*disposing*/ false);
		}

		#region IDisposable Members

		public void Dispose()
		{
			System.GC.SuppressFinalize(this);
			InternalDispose(/*disposing*/ true);
		}

		protected void InternalDispose(bool disposing)
		{
			using (SyncRoot.Enter())
			{

				// Repeated calls do nothing after the first, so the last ReleaseRef and an
				// explicit Dispose can both run without disposing members twice.
				if (!m_disposed)
				{
					if (disposing)
					{
						if (m_sink != null)
						{
							try
							{
								// The sink is disposed before the source; each field is nulled in
								// a finally block so it is cleared even if its Dispose throws.
								m_sink.Dispose();
							}
							finally
							{
								m_sink = null;
							}
						}

						if (m_source != null)
						{
							try
							{
								m_source.Dispose();
							}
							finally
							{
								m_source = null;
							}
						}
                        // Runs after the sink and source are gone; it logs errors instead of
                        // throwing, so the disposed flag below is still set.
                        CtrlSessionDispose();
					}
                    // Set Dispose flag to true.
					m_disposed = true;
				}

			}
		}
		#endregion

        private void SendPtzData(byte[] abData)
        {
            // Errors are logged and swallowed, so a failed PTZ send never reaches the sink's
            // caller.
            try
            {
                this.TxPtzData(abData);
            }
            catch (Exception e)
            {
                LOG.ERROR("Error processing Rensavan PTZ command!", e);
            }
		}
	}
}
