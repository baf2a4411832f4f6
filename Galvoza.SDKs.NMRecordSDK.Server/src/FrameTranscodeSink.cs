/*
 * Turns a video stream into still images taken at a fixed interval and passes each one, with a
 * progress fraction, to an export callback. When a source registers, the sink reads the source's
 * description and opens a codec-manager transcoding session. That session outputs JPEG and uses
 * rate, quality and key-frame settings from the options dictionary. ImplSendMedia pushes packets
 * into the session, and encoded frames are handled in OnEncodedMediaData. That method keeps a
 * running recording time from frame timestamp deltas and emits images whenever that time reaches
 * the next scheduled capture time. The session handle is released on unregister or dispose,
 * whichever comes first.
 */
using System;
using System.Collections;
using System.IO;
using Galvoza.Core.Codecs;
using Galvoza.Core.Data;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Galvoza.Shared;
using System.Drawing;
using Galvoza.Core;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Galvoza.SDKs.NMRecordSDK
{
	/// <summary>
	/// On demand transcoding sink provided to enable NVR to transcode on
	/// demand data
	/// </summary>
	internal class FrameTranscodeSink : BaseMedSink
	{
		#region constructor

        /// <summary>
        /// Resolution sets the default output size, but the transWidth and transHeight options
        /// override it. startTime seeds the start, current and next capture times, and endTime is
        /// only used to compute progress. A null options dictionary throws ArgumentNullException
        /// after the creation log line.
        /// </summary>
        public FrameTranscodeSink(string strSinkName, TimeSpan interval, DateTime startTime, DateTime endTime, ImageFormat imgFormat,
            Size resolution, ExportFrameCallback exportFrameCallback, Object objUserParam, IDictionary options)
			:base(strSinkName) 
		{
			LOG.INFO_SDK("Creating new file transcode sink {0}", strSinkName); 

			// make sure the options are not null
			if(options == null)
				throw new ArgumentNullException(); 

			// Create the transcoder
			m_pfnEncodedFrame = new OnEncodedFrame(OnEncodedMediaData); 
			m_options = options; 

            // init time parameters
            m_nextFrameTime = m_currentRecTime = m_startTime = startTime;
            m_endTime = endTime;
            m_objUserParam = objUserParam;
            m_timeInterval = interval;
            m_imgFormat = imgFormat;
            m_nWidth = resolution.Width;
            m_nHeight = resolution.Height;
            m_pfnFrameCallback = exportFrameCallback;
                     
			// Frames are transcoded to JPEG stills, which OnEncodedMediaData reads as images
			m_descOut = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_JPEG, 
				MediaFamilyType.MFT_UNKNOWN, ProfileType.PFL_NONE);

			foreach(DictionaryEntry entry in m_options)
			{
				// Keys that are not strings become null and match no case, and unknown keys are
				// ignored. Convert.ToInt32 throws on values it cannot convert. Width and height
				// are taken as given, while the other values are capped from above but have no
				// lower bound.
				switch(entry.Key as string)
				{
					case "transBitrate":
						// Bitrate is in bps  scale in terms of k
						m_nBitRate = Convert.ToInt32(entry.Value);
						// The option counts units of 1024 bps, so 384 becomes 384 * 1024 = 393216,
						// the same as the default. Anything above MAX_BITRATE is clamped to it.
						m_nBitRate *= 1024; 
						if(m_nBitRate > MAX_BITRATE)
							m_nBitRate = MAX_BITRATE; 
						break;
					case "transFramerate":
						m_nFrameRate = Convert.ToInt32(entry.Value);
						if(m_nFrameRate > MAX_FRAMERATE)
							m_nFrameRate = MAX_FRAMERATE; 
						break;
					case "transHeight":
						m_nHeight = Convert.ToInt32(entry.Value);
						break;
					case "transWidth":
						m_nWidth = Convert.ToInt32(entry.Value);
						break; 
					case "transIFrame":
						m_nIFrameInterval = Convert.ToInt32(entry.Value);
						if(m_nIFrameInterval > MAX_IFRAMEINTERVAL)
							m_nIFrameInterval = MAX_IFRAMEINTERVAL; 
						break;
					case "transQuality":
						m_nQFactor = Convert.ToInt32(entry.Value);
						if(m_nQFactor > MAX_QFACTOR)
							m_nQFactor = MAX_QFACTOR; 
						break; 
				}
			}
		}

		#endregion

		#region private methods

		/// <summary>
		/// Builds three 4-byte encoder parameters, creates the transcoding session from m_descIn to
		/// the JPEG m_descOut, then starts it. It needs m_descIn, so it is run from
		/// OnSourceRegister. A negative handle throws InvalidOperationException.
		/// </summary>
		private void CreateTranscoder()
		{
			// Exactly three slots are filled: frame rate, then either quality or bitrate, then
			// key-frame interval, so nCurrentInfo ends at 3.
			EncoderInfo[] transInfo = new EncoderInfo[3]; 
			int nCurrentInfo = 0; 

			// frame rate
			AddEncoderParamValue(transInfo, nCurrentInfo, "FrameRate", m_nFrameRate);
			nCurrentInfo++; 

            // Handle the bitrate or quality setting according to 
            // the preferred quality mode
            if (m_nQFactor != 0)
            {
                // A nonzero quality factor takes precedence. With the default of 80, the bitrate
                // is only sent when transQuality is set to 0.
                AddEncoderParamValue(transInfo, nCurrentInfo, "QFactor", m_nQFactor);
                nCurrentInfo++;
            }
            else
            {
                AddEncoderParamValue(transInfo, nCurrentInfo, "VideoBitRate", m_nBitRate);
                nCurrentInfo++;
            }

            // key frame interval
            AddEncoderParamValue(transInfo, nCurrentInfo, "IFrameInterval", m_nIFrameInterval);
			nCurrentInfo++; 

			// Create the transcoder
			if(m_pfnEncodedFrame == null)
			{
				// sync mode
                m_transHandle = CodecManager.CreateTranscoder((int)m_descIn.MediaFamily, (int)m_descIn.MinorType, (int)m_descIn.MajorType, 
					(int)m_descOut.MediaFamily, (int)m_descOut.MinorType, (int)m_descOut.MajorType,
					m_nWidth, m_nHeight, null, 0, transInfo, (uint)nCurrentInfo, true, 4096);
			}
			else
			{
				// callback mode
				m_transHandle = CodecManager.CreateTranscoderEx((int)m_descIn.MediaFamily, (int)m_descIn.MinorType, (int)m_descIn.MajorType, 
					(int)m_descOut.MediaFamily, (int)m_descOut.MinorType, (int)m_descOut.MajorType,
					m_nWidth, m_nHeight, null, 0, transInfo, (uint)nCurrentInfo, true, m_pfnEncodedFrame, 4096);
			}

			// Frees the unmanaged 4-byte buffers from AddEncoderParamValue once the create call
			// has returned, whether or not it produced a valid handle.
			for(int i=0; i<nCurrentInfo; i++)
				Marshal.FreeHGlobal(transInfo[i].abData);


			if(m_transHandle < 0)
			{
				throw new InvalidOperationException("TranscodeSource - Failed to create transcoder"); 
			}
			LOG.WARN_EX("TranscodeSource::Create - Created transcode session {0}", m_transHandle);

			// Start's out transcoding session and build up the transcode settings
			int size = 0; 
			IntPtr pCodecInfo = IntPtr.Zero; 
			// Start reports the session's codec list as a packed array of size CodecInfo
			// structures.
			CodecManager.Start( m_transHandle, 0, out pCodecInfo, out size);
			if(pCodecInfo != IntPtr.Zero)
			{
				CodecInfo[] codecs = new CodecInfo[size];
				IntPtr pInfo = pCodecInfo; 

				// Walks the array by struct size. Each entry is copied, its marshalled fields are
				// destroyed and the abData block it points to is freed. The copies live only in
				// this method.
				for(int i=0; i<size; i++)
				{
					codecs[i] = new CodecInfo();
					Marshal.PtrToStructure(pInfo, codecs[i] ); 
					Marshal.DestroyStructure(pInfo, typeof(CodecInfo));
					Marshal.FreeCoTaskMem(codecs[i].abData); 
					pInfo = (IntPtr)( (long)pInfo + Marshal.SizeOf(codecs[i]));
				}
			}
		}

		#endregion

		#region helpers
		/// <summary>
		/// Writes nValue into a newly allocated 4-byte unmanaged buffer and records it under
		/// strName at slot nPos. The caller owns the buffer and must free it with
		/// Marshal.FreeHGlobal.
		/// </summary>
		private void AddEncoderParamValue(EncoderInfo[] arrEncInfo, int nPos, string strName, int nValue)
		{
			IntPtr pByteValue = Marshal.AllocHGlobal(4);
			Marshal.WriteInt32(pByteValue, nValue);
			

			arrEncInfo[nPos] = new EncoderInfo();
			arrEncInfo[nPos].strInfoTag = strName;
			arrEncInfo[nPos].abData = pByteValue;
			arrEncInfo[nPos].nDataLen = 4;
		}


		#endregion

		#region protected methods

		/// <summary>
		/// Resetting the handle to -1 keeps a later Dispose or OnSourceUnregister from releasing
		/// the same node twice. The finally block lets base cleanup run even if the release throws.
		/// </summary>
		protected override void Dispose(bool fDispose)
		{
			try
			{
				if(m_transHandle >= 0)
				{
					CodecManager.DisposeMediaNode(m_transHandle);
					m_transHandle = -1;
				}
			}
			finally 
			{
				base.Dispose(fDispose); 
			}
		}

        /// <summary>
        /// Called for each encoded JPEG frame. It advances the running recording time by the
        /// frame's duration. When that time has reached m_nextFrameTime, it decodes the frame and
        /// passes one or more images to the export callback.
        /// </summary>
        protected void OnEncodedMediaData(int nInfoLen, EncoderInfo[] aEncoderInfo,
            ulong nTimeStamp, ulong nAbsTimeStamp, uint wFlags,
            int nEncDataLen, byte[] abEncData, IntPtr pTranscoder,
            IntPtr pOpaque)
        {
            TimeSpan tsDuration = TimeSpan.Zero; // Provided by transcoded data

            // The timestamp is rescaled from a 1,000,000 base to the 90,000 base that the stored
            // packet timestamps and the duration delta below are measured in.
            ulong tsTimestamp = MediaTime.ConvertTime(
                nTimeStamp, 1000000, 90000);

            // Create the Media Profile
            SrcProfInfo profInfo = new SrcProfInfo(m_descOut, tsTimestamp, 0);                

            // Parse the media data tag
            MediaPacket frmPacket = new MediaPacket(profInfo, abEncData, 0, (uint)nEncDataLen);
            
            // store absolute timestamp
            if (nAbsTimeStamp != 0)
            {
                nAbsTimeStamp = MediaTime.ConvertTime(nAbsTimeStamp, 1000000,
                    90000);
                frmPacket.MediaParameters["absTime"] = nAbsTimeStamp;
            }

            // handle flags
            if ((wFlags & PKT_FLAG_KEY) != 0) frmPacket.Type |= PacketType.PKT_KEYFRAME;
            else if ((wFlags & PKT_FLAG_B) != 0) frmPacket.Type |= PacketType.PKT_BFRAME;
            else if ((wFlags & PKT_FLAG_P) != 0) frmPacket.Type |= PacketType.PKT_PFRAME;
            // End-of-frame and start-of-frame marks are added independently of the frame type
            // chosen just above, where a key bit wins over B and B wins over P.
            if ((wFlags & PKT_FLAG_END) != 0) frmPacket.Type |= PacketType.PKT_ENDOFFRAME;
            if ((wFlags & (PKT_FLAG_START)) != 0) frmPacket.Type |= PacketType.PKT_STARTOFFRAME;

            // calculate a duration based on the timestamp of the frame
            // we have and the difference from the previous frames timestamp
            long lDurationTicks = 0;
            if (m_frmLast != null)
            {
                // The difference of 90 kHz timestamps becomes 100 ns ticks: a delta of 3600 gives
                // 400,000 ticks, or 40 ms.
                uint nDelta = (uint)(tsTimestamp - m_frmLast.ProfileInformation.Timestamp);
                lDurationTicks = (long)  MediaTime.ConvertTime(
                    nDelta, 90000, 10000000);
                tsDuration = TimeSpan.FromTicks(lDurationTicks);
            }
            else
            {
                // for first frame need to push current recording time forward to
                // compensate
                lDurationTicks = (long) MediaTime.ConvertTime(
                    tsTimestamp, 90000, 10000000);
                // With no previous frame, the whole first timestamp counts as its duration. A
                // first timestamp of 90000 therefore moves m_currentRecTime one second past the
                // start.
                tsDuration = TimeSpan.FromTicks(lDurationTicks);
            }

            // No image is produced until the running time reaches the next capture time. Either
            // way, the running time still advances after this block.
            if (m_currentRecTime.Ticks >= m_nextFrameTime.Ticks)
            {
                // time to catalog frame
                int totalframes = 1;
                if (lDurationTicks > m_timeInterval.Ticks)
                {
                    // handle segments that are larger than the interval we are looking for
                    float x = lDurationTicks / (float)m_timeInterval.Ticks;
                    // The cast truncates: a 2.5 s duration with a 1 s interval gives two images.
                    // Any duration not above the interval gives one.
                    totalframes = (int)x;
                }

                // Construct actual image from the encoded media data
                Image img = null;
                System.IO.MemoryStream memStream = null;
                ThumbnailImage thumbImg = null;

                for (int i = 0; i < totalframes; i++)
                {
                    if (i == 0)
                    {
                        // Only the first pass decodes, and later passes reuse the same image. The
                        // stream is kept open because an Image loaded with Image.FromStream needs
                        // its stream for its lifetime.
                        memStream = new System.IO.MemoryStream(abEncData, 0, nEncDataLen);
                        Image imgBuffer = Image.FromStream(memStream);

                        img = imgBuffer;

                        // For non-JPEG targets, the decoded frame is re-encoded into a new stream
                        // in m_imgFormat and reloaded from it. The JPEG image and its stream are
                        // then released.
                        if (m_imgFormat != ImageFormat.Jpeg)
                        {
                            System.IO.MemoryStream newMem = new System.IO.MemoryStream();
                            imgBuffer.Save(newMem, m_imgFormat);
                            imgBuffer.Dispose();
                            memStream.Close();

                            img = Image.FromStream(newMem);
                            memStream = newMem;
                        }
                    }

                    // calculate progress
                    TimeSpan tsTotal = m_endTime - m_startTime;
                    TimeSpan tsDone = m_currentRecTime - m_startTime;
                    // Progress is the share of the start-to-end span already covered, measured
                    // before this pass advances the time. With equal start and end times, the
                    // double division yields infinity or NaN rather than throwing.
                    double dProgress = tsDone.Ticks / (double)tsTotal.Ticks;

                    if (totalframes > 1)
                    {
                        // With several images, each callback gets its own clone stamped with the
                        // current time. The time then moves on one interval and that interval is
                        // taken off tsDuration. For 2.5 s and a 1 s interval, images are stamped t
                        // and t+1 s, and the time ends at t+2.5 s. Callback exceptions are caught
                        // and dropped.
                        thumbImg = new ThumbnailImage((Image)img.Clone(), m_currentRecTime);
                        try
                        {
                            m_pfnFrameCallback.Invoke(thumbImg, dProgress, m_objUserParam);
                        }
                        catch (Exception)
                        {
                        }

                        m_currentRecTime = m_currentRecTime.Add(m_timeInterval);
                        tsDuration -= m_timeInterval;
                    }
                    else
                    {
                        // In the single-image case, the image and its stream go to the
                        // ThumbnailImage. The locals are then cleared so the cleanup below leaves
                        // them alone.
                        thumbImg = new ThumbnailImage(img, memStream, m_currentRecTime);
                        try
                        {
                            m_pfnFrameCallback.Invoke(thumbImg, dProgress, m_objUserParam);
                        }
                        catch (Exception)
                        {
                        }

                        img = null;
                        memStream = null;
                    }
                }

                // A live image remains here only in the multi-image case, where each callback got
                // a clone and the original is still owned by this method.
                if (img != null)
                {
                    img.Dispose();
                }

                if (memStream != null)
                {
                    memStream.Close();
                }

                // The schedule moves by whole intervals, one per image emitted.
                m_nextFrameTime = m_nextFrameTime.Add(TimeSpan.FromTicks(m_timeInterval.Ticks * totalframes));
            }

            // tsDuration is the full frame duration, or only its remainder after the multi-image
            // loop.
            m_currentRecTime = m_currentRecTime.Add(tsDuration);
            m_frmLast = frmPacket;
        }
		
		/// <summary>
		/// The transcoder is created only once a source is attached, because its input format comes
		/// from that source's description.
		/// </summary>
		protected override void OnSourceRegister()
		{
			base.OnSourceRegister ();

			m_descIn = ((IMediaSink)this).Source.Description;

			// Create the transcoding node here
			CreateTranscoder(); 
		}

		/// <summary>
		/// Releasing the session here and resetting the handle lets Dispose skip it. A later
		/// registration creates a fresh session through OnSourceRegister.
		/// </summary>
		protected override void OnSourceUnregister()
		{
			base.OnSourceUnregister ();
			if(m_transHandle >= 0)
			{
				CodecManager.DisposeMediaNode( m_transHandle ); 
				m_transHandle = -1; 
			}
		}

		/// <summary>
		/// Accepts any video stream, whatever its minor type, and rejects every other major type.
		/// </summary>
		protected override bool ImplCanHandle (MediaDescription desc)
		{
			// Currently only supports raw video 
			if(desc.MajorType != MediaMajorType.MMT_VIDEO)
				return false;

			return true;
		}
		
		protected override void ImplControlSink (MediaSnkCtrl ctrl, object data)
		{
			switch(ctrl)
			{
				case MediaSnkCtrl.SET_UTC_STARTTIME:
                    // The given time is converted to local time and resets the start, current and
                    // next capture times together. Data of any other type is ignored, and
                    // m_endTime is left unchanged.
                    if (data is DateTime)
                    {
                        m_startTime = (DateTime)data;
                        m_nextFrameTime = m_currentRecTime = m_startTime = m_startTime.ToLocalTime();
                    }
					break; 
			}
		}
		
		/// <summary>
		/// Packets flagged as key frames are dropped before transcoding. The transcoded output is
		/// not read here, since frames are handled in OnEncodedMediaData. A false result is only
		/// logged.
		/// </summary>
		protected override void ImplSendMedia (MediaPacket mPacket)
		{
			base.CheckDisposed();
			int transLen = 0; 
			IntPtr pTransData = IntPtr.Zero; 
			IntPtr pEncoderInfo = IntPtr.Zero; 
			uint nFlags = 0; 
			ulong nAbsTimestamp = 0;
			int nEncInfoLen = 0;
			
			// drop iframes
			if((mPacket.Type & PacketType.PKT_KEYFRAME) != 0)
				return;

            bool fResult = CodecManager.TranscodeMediaData(m_transHandle,
                mPacket.MediaData, (int)mPacket.PayloadOffset, (int)mPacket.PayLoadLength,
                1, mPacket.ProfileInformation.Timestamp, (uint)mPacket.Type, out pTransData,
                out transLen, out nFlags, out nAbsTimestamp, out pEncoderInfo, out nEncInfoLen);
         
            if (!fResult)
            {
                LOG.ERROR_SDK("Failed to transcode data");
            }
		}

		#endregion

		#region data
		
		/// <summary>
		/// Upper limits for the option values. Values below them pass through unchanged.
		/// </summary>
		private static int MAX_BITRATE = 240000000; 
		private static int MAX_FRAMERATE = 30; 
		private static int MAX_IFRAMEINTERVAL = 10000; 
		private static int MAX_QFACTOR = 100; 
		
		/// <summary>
		/// Bit values tested against the wFlags argument of OnEncodedMediaData.
		/// </summary>
		private static int PKT_FLAG_KEY = 0x1;
		private static int PKT_FLAG_P = 0x2;
		private static int PKT_FLAG_B = 0x4;
		private static int PKT_FLAG_END = 0x8;
		private static int PKT_FLAG_START = 0x10;

        /// <summary>
        /// Target width
        /// </summary>
        private int m_nWidth = 384; 
        /// <summary>
        /// Target Height
        /// </summary>
        private int m_nHeight = 288;
        /// <summary>
        /// default framerate
        /// </summary>
        private int m_nFrameRate = 25;
        /// <summary>
        /// default bitrates
        /// </summary>
        private int m_nBitRate = 393216; 
        /// <summary>
        /// Default IFrame inteval
        /// </summary>
        private int m_nIFrameInterval = 5000;
        /// <summary>
        /// Default Quality Factor
        /// </summary>
        private int m_nQFactor = 80; 
        /// <summary>
        /// Source format
        /// </summary>
        private MediaDescription m_descIn;
        /// <summary>
        /// Target Format we are transcoding to
        /// </summary>
        private MediaDescription m_descOut; 
        /// <summary>
        /// Transcoding options
        /// </summary>
        private IDictionary m_options;
        /// <summary>
        /// Transcoder Handle
        /// </summary>
        private int m_transHandle = -1;
        /// <summary>
        /// Transcoding done callback
        /// </summary>
        private OnEncodedFrame m_pfnEncodedFrame;
        /// <summary>
        /// frame callbac
        /// </summary>
        private ExportFrameCallback m_pfnFrameCallback;

        /// <summary>
        /// start time
        /// </summary>
        private DateTime m_startTime;
        /// <summary>
        /// end time
        /// </summary>
        private DateTime m_endTime;
        /// <summary>
        /// Time Interval
        /// </summary>
        private TimeSpan m_timeInterval;
        /// <summary>
        /// Current recording time
        /// </summary>
        private DateTime m_currentRecTime;
        /// <summary>
        /// Next frame
        /// </summary>
        private DateTime m_nextFrameTime;
        /// <summary>
        /// User parameter
        /// </summary>
        private Object m_objUserParam;
        private ImageFormat m_imgFormat;
        /// <summary>
        /// Previous encoded packet, whose timestamp gives the next frame's duration. It is null
        /// until the first frame arrives.
        /// </summary>
        private MediaPacket m_frmLast;
		#endregion
    }
}
