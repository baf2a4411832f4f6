/*
 * Receives media packets from a registered source and transcodes them into an encoded file through
 * the native CodecManager. The constructor copies the option list into a table and turns known
 * keys into fields, clamping the rate, interval and quality values. OnSourceRegister records the
 * source description, and CreateEncodedFile then builds the decode and encode parameter sets and
 * creates the native file. For multiplexed input in AV_SYNC mode that is one combined audio-video
 * file; for other input it is a single stream. Each ImplSendMedia call passes one packet to
 * TranscodeMediaDataEx with that handle, and Dispose or OnSourceUnregister releases the handle,
 * which is -1 when none is open.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using Galvoza.Core;
using Galvoza.Core.Access;
using Galvoza.Core.Media;
using Galvoza.Core.Logging;
using Galvoza.Core.Utilities;
using Galvoza.Core.Codecs;
using Galvoza.Shared;

namespace Galvoza.Calder
{
	internal class FileExportSink : BaseMedSink
	{
		
		/// <summary>
		/// Decode Buffer Length for H264 export
		/// </summary>
		private static int HIK_EXPORT_BUF_LEN = 10240000;
		/// <summary>
		/// Maximum Bitrate
		/// </summary>
		private static	int	MAX_BITRATE = 240000000;
		/// <summary>
		/// Maximum FrameRate
		/// </summary>
		private static	int	MAX_FRAMERATE = 30;
		/// <summary>
		/// Maximum I Frame Interval
		/// </summary>
		private static	int	MAX_IFRAMEINTERVAL = 10000;
		/// <summary>
		/// Maximum Quality Factor
		/// </summary>
		private static	int	MAX_QFACTOR = 100;
		/// <summary>
		/// Quality Factor
		/// </summary>
		private static int DEFAULT_ENC_QFACTOR	= 90;
		/// <summary>
		/// Parameter Key for File Mode
		/// </summary>
		private const	string	FILEMODE="fileMode";
		/// <summary>
		/// Parameter Key for DVD Background Image
		/// </summary>
		private const	string	DVD_PARAM_BKIMG="dvdBkImage";
		/// <summary>
		/// Parameter Key for DVD Title
		/// </summary>
		private const	string	DVD_PARAM_TITLE="dvdTitle";
		/// <summary>
		/// Parameter Key for DVD Session Boundries
		/// </summary>
		private const	string	DVD_SESSION_INFOS="dvdSessions";
		/// <summary>
		/// Media Description Input
		/// </summary>
		private MediaDescription	m_descIn;
		/// <summary>
		/// Media Description Output
		/// </summary>
		private MediaDescription	m_descOut;
		/// <summary>
		/// Options
		/// </summary>
		private Hashtable	m_fileOptions=new Hashtable();
		/// <summary>
		/// Signal Format
		/// </summary>
		private SignalFormat m_sigFormat=SignalFormat.AUTO;
		/// <summary>
		/// Frame Rate
		/// </summary>
		private int	m_nFrameRate=25;
		/// <summary>
		/// i Frame Interval
		/// </summary>
		private int m_nIFrameInterval=2000;
		/// <summary>
		/// Video Width
		/// </summary>
		private int	m_nWidth;
		/// <summary>
		/// Video Height
		/// </summary>
		private int	m_nHeight;
		/// <summary>
		/// Video Bitrate
		/// </summary>
		private int	m_nBitRate;
		/// <summary>
		/// Quality
		/// </summary>
		private int	m_nQFactor;
		/// <summary>
		/// Audio Sync Delta
		/// </summary>
		private int	m_nAudioSyncDelta;
		/// <summary>
		/// Audio Sample Rate
		/// </summary>
		private int m_nSampleRate = 44100;
		/// <summary>
		/// Audio Bit Rate
		/// </summary>
		private int m_nAudioBitRate = 64000;
		/// <summary>
		/// File Format
		/// </summary>
		private FileFormat m_nFileFormat=FileFormat.ASF;
		/// <summary>
		/// Encoded FileName
		/// </summary>
		private string m_strFileName;
		/// <summary>
		/// Title
		/// </summary>
		private string	m_strTitle;
		/// <summary>
		/// Image
		/// </summary>
		private Image m_bckImage;
		/// <summary>
		/// Session Boundries
		/// </summary>
		private RECT[] m_aBtnRecs;
		/// <summary>
		/// File Creation Mode
		/// </summary>
		private FileCreationMode m_fileMode=FileCreationMode.AV_SYNC;
		/// <summary>
		/// Encoded File Handle
		/// </summary>
		private int	m_nEncodedFileHandle=-1;
		
		/// <summary>
		/// Requires a non-null collection of AccParam items. A duplicate option name makes
		/// Hashtable.Add throw ArgumentException, and a value of the wrong type for its key throws
		/// when it is cast or converted below. All options are stored first and parsed afterwards,
		/// and each key is parsed once.
		/// </summary>
		public FileExportSink(string strTarget,MediaDescription descOut,FileFormat nFormat,string strFileName,ICollection nvOptions):base(strTarget)
		{
			if(nvOptions==null)
			{
				throw new System.ArgumentNullException();
			}
                    if(nvOptions!=null)
                    {
                        foreach(AccParam nvp in nvOptions)
                        {
                            LOG.INFO_SDK("Option:{0}={1}",nvp.Name,nvp.Value);
                            m_fileOptions.Add(nvp.Name,nvp.Value);
                        }
                    }
                    m_descOut=descOut;
                    m_strFileName=strFileName;
                    m_nFileFormat=nFormat;

                    // Keys that match no case stay in m_fileOptions but change no field;
                    // non-string keys are skipped.
                    foreach(DictionaryEntry de in m_fileOptions)
                    {
                        string strKey=de.Key as string;
                        if(strKey!=null)
                        {
                            switch(strKey)
                            {
                                case DVD_PARAM_BKIMG:
                                    m_bckImage=(Image)de.Value;
                                    break;
                                case DVD_PARAM_TITLE:
                                    m_strTitle=(string)de.Value;
                                    break;
                                case DVD_SESSION_INFOS:
                                    m_aBtnRecs=(RECT[])de.Value;
                                    break;
                                case FILEMODE:
                                    m_fileMode=(FileCreationMode)de.Value;
                                    break;
                                case "transBitrate":
                                    // The option is multiplied by 1024 before clamping: 2000
                                    // becomes 2,048,000, while 300000 becomes 307,200,000 and is
                                    // cut to MAX_BITRATE, 240,000,000.
                                    m_nBitRate=System.Convert.ToInt32(de.Value);
                                    m_nBitRate*=1024;
                                    if(m_nBitRate>FileExportSink.MAX_BITRATE)
                                    {
                                        m_nBitRate=FileExportSink.MAX_BITRATE;
                                    }
                                    break;
                                case "transFramerate":
                                    // Clamped to MAX_FRAMERATE, so a requested 60 becomes 30; the
                                    // interval and quality options below are clamped the same way
                                    // to their maxima.
                                    m_nFrameRate=System.Convert.ToInt32(de.Value);
                                    if(m_nFrameRate>FileExportSink.MAX_FRAMERATE)
                                    {
                                        m_nFrameRate=FileExportSink.MAX_FRAMERATE;
                                    }
                                    break;
                                case "transHeight":
                                    m_nHeight=System.Convert.ToInt32(de.Value);
                                    break;
                                case "transWidth":
                                    m_nWidth=System.Convert.ToInt32(de.Value);
                                    break;
                                case "transIFrame":
                                    m_nIFrameInterval=System.Convert.ToInt32(de.Value);
                                    if(m_nIFrameInterval>FileExportSink.MAX_IFRAMEINTERVAL)
                                    {
                                        m_nIFrameInterval=FileExportSink.MAX_IFRAMEINTERVAL;
                                    }
                                    break;
                                case "transQuality":
                                    m_nQFactor=System.Convert.ToInt32(de.Value);
                                    if(m_nQFactor>FileExportSink.MAX_QFACTOR)
                                    {
                                        m_nQFactor=FileExportSink.MAX_QFACTOR;
                                    }
                                    break;
                                case "fileSignalFormat":
                                    // The integer is cast straight to SignalFormat; AUTO, the
                                    // default, means CreateEncodedFile sends no SignalFormat
                                    // parameter.
                                    m_sigFormat=(SignalFormat)System.Convert.ToInt32(de.Value);
                                    break;
                                case "transAudSyncDelta":
                                    m_nAudioSyncDelta=System.Convert.ToInt32(de.Value);
                                    break;
                                case "transSampleRate":
                                    m_nSampleRate=System.Convert.ToInt32(de.Value);
                                    break;
                                case "transAudioBitRate":
                                    // Scaled by 1024 like the video bit rate, so an option of 64
                                    // becomes 65,536.
                                    m_nAudioBitRate=System.Convert.ToInt32(de.Value);
                                    m_nAudioBitRate*=1024;
                                    break;
                            }
                        }
                    }
                }
                /// <summary>
                /// Needs m_descIn, so it must run after OnSourceRegister has set it. It creates the
                /// native encoded file into m_nEncodedFileHandle and starts it, and it throws
                /// InvalidOperationException if no valid handle was produced. Both parameter
                /// builders are disposed on every path, including failures.
                /// </summary>
                private void CreateEncodedFile()
                {
                    SessionParamBuilder	audioEncodeParms=new SessionParamBuilder();
                    SessionParamBuilder	sessionParms=new SessionParamBuilder();
                    try
                    {
                        // Add Codec Specific Params First
                        if(m_descIn.MajorType!=MediaMajorType.MMT_AUDIO)
                        {
                            // Video encode settings apply to every non-audio input, multiplexed
                            // input included; each value is sent as its 4-byte BitConverter form.
                            sessionParms.AddEncodeParam("FrameRate",System.BitConverter.GetBytes(m_nFrameRate),4);
                            // Quality and bit rate are exclusive: a nonzero QFactor wins, and only
                            // when both are zero is the default of 90 stored and used. Example: no
                            // transQuality and transBitrate 500 give m_nQFactor 0 and m_nBitRate
                            // 512,000, so VideoBitRate is sent.
                            if(m_nQFactor==0 && m_nBitRate==0)
                            {
                                m_nQFactor=FileExportSink.DEFAULT_ENC_QFACTOR;
                            }

                            if(m_nQFactor!=0)
                            {
                                sessionParms.AddEncodeParam("QFactor",System.BitConverter.GetBytes(m_nQFactor),4);
                            }
                            else
                            {
                                sessionParms.AddEncodeParam("VideoBitRate",System.BitConverter.GetBytes(m_nBitRate),4);
                            }
                            sessionParms.AddEncodeParam("IFrameInterval",System.BitConverter.GetBytes(m_nIFrameInterval),4);
                            if(m_sigFormat!=SignalFormat.AUTO)
                            {
                                sessionParms.AddEncodeParam("SignalFormat",System.BitConverter.GetBytes((int)m_sigFormat),4);
                            }
                        }
                        // Add Media Specific Descriptor Information
                        sessionParms.AddMediaSpecificDecodeParams(m_descIn,m_descIn.FormatParameters);
                        // H.264 input also gets an explicit decode buffer size, on top of the
                        // descriptors just added.
                        if(m_descIn.MinorType==MediaMinorType.MMT_VIDEO_H264)
                        {
                            sessionParms.AddDecodeParam("DecodeBufferLen",System.BitConverter.GetBytes(FileExportSink.HIK_EXPORT_BUF_LEN),4);
                        }
                        if(m_descIn.MajorType==MediaMajorType.MMT_MULTIPLEXED)
                        {
                            // Only AV_SYNC creates a file in this branch; for MULTI_CLIP,
                            // MULTI_CLIP_SYNC or any other mode no file is created, so unless a
                            // handle is already open the check below throws.
                            switch(m_fileMode)
                            {
                                case FileCreationMode.MULTI_CLIP:
                                case FileCreationMode.MULTI_CLIP_SYNC:
                                {
                                    break;
                                }
                                case FileCreationMode.AV_SYNC:
                                {
                                    // Expects the registered source to be an IMediaContainer
                                    // holding at least one audio and one video source; if several
                                    // of a kind exist, the last one scanned wins. Each stream ID
                                    // is that entry's container source name parsed as base 10, so
                                    // a name of "2" gives ID 2.
                                    IMediaContainer mContainer=((IMediaSink)this).Source as IMediaContainer;
                                    MediaDescription audioDesc=null;
                                    MediaDescription videoDesc=null;
                                    int	nVideoID=0;
                                    int	nAudioID=0;
                                    for(int csc=0;csc<mContainer.Sources.Count;csc++)
                                    {
                                        IMediaSource mSource=mContainer[csc];
                                        if(mSource.Description.MajorType==MediaMajorType.MMT_AUDIO)
                                        {
                                            nAudioID=System.Convert.ToInt32(mContainer.SourceNames[csc],10);
                                            audioDesc=mSource.Description;
                                        }
                                        else if(mSource.Description.MajorType==MediaMajorType.MMT_VIDEO)
                                        {
                                            nVideoID=System.Convert.ToInt32(mContainer.SourceNames[csc],10);
                                            videoDesc=mSource.Description;
                                        }
                                    }
                                    // The sync delta goes into a separate builder that is passed
                                    // as the audio encoder parameters; a delta of zero sends
                                    // nothing.
                                    if(m_nAudioSyncDelta!=0)
                                    {
                                        audioEncodeParms.AddEncodeParam("AudioSyncDelta",System.BitConverter.GetBytes(m_nAudioSyncDelta),4);
                                    }
                                    // Adds the video stream's own decode descriptors to those
                                    // already added from the multiplexed description.
                                    sessionParms.AddMediaSpecificDecodeParams(videoDesc,videoDesc.FormatParameters);
                                    m_nEncodedFileHandle=CodecManager.CreateEncodedFileWithAudio((int)videoDesc.MediaFamily,(int)videoDesc.MinorType,nVideoID,(int)audioDesc.MediaFamily,(int)audioDesc.MinorType,nAudioID,(int)m_nFileFormat,m_nWidth,m_nHeight,sessionParms.DecoderParameters.ToArray(),sessionParms.DecoderParameters.Count,sessionParms.EncoderParameters.ToArray(),sessionParms.EncoderParameters.Count,null,0,audioEncodeParms.EncoderParameters.ToArray(),audioEncodeParms.EncoderParameters.Count,1,m_strFileName);
                                    break;
                                }
                            }                            
                        }
                        else
                        {
                            // Non-multiplexed input becomes a single-stream file described
                            // directly by m_descIn.
                            m_nEncodedFileHandle=CodecManager.CreateEncodedFile((int)m_descIn.MediaFamily,(int)m_descIn.MinorType,(int)m_descIn.MajorType,(int)m_nFileFormat,m_nWidth,m_nHeight,sessionParms.DecoderParameters.ToArray(),sessionParms.DecoderParameters.Count,sessionParms.EncoderParameters.ToArray(),sessionParms.EncoderParameters.Count,1,m_strFileName,null,IntPtr.Zero);
                        }
                        if(m_nEncodedFileHandle<0)
                        {
                            throw new System.InvalidOperationException("FileExportSink - Failed to create encoded file");
                        }
                        int	nCodecCount=0;
                        IntPtr	iptrCodecInfo=IntPtr.Zero;
                        // Starting the file returns an unmanaged array of nCodecCount CodecInfo
                        // entries allocated with CoTaskMem.
                        CodecManager.Start(m_nEncodedFileHandle,0,out iptrCodecInfo,out nCodecCount);
                        if(iptrCodecInfo!=IntPtr.Zero)
                        {
                            CodecInfo[] cInfos=new CodecInfo[nCodecCount];
                            IntPtr	iptrIncr=iptrCodecInfo;
                            // Each entry is copied out, its marshalled fields are destroyed and
                            // its abData buffer is freed, then the pointer steps by the structure
                            // size. The whole block is freed afterwards, so this native memory is
                            // released before the method returns.
                            for(int nIndex=0;nIndex<nCodecCount;nIndex++)
                            {
                                cInfos[nIndex]=new CodecInfo();
                                Marshal.PtrToStructure(iptrIncr,cInfos[nIndex]);
                                Marshal.DestroyStructure(iptrIncr,typeof(CodecInfo));
                                Marshal.FreeCoTaskMem(cInfos[nIndex].abData);
                                iptrIncr=(IntPtr)(((long)iptrIncr)+Marshal.SizeOf(cInfos[nIndex]));
                            }
                            Marshal.FreeCoTaskMem(iptrCodecInfo);
                        }
                    }
                    finally
                    {
                        if(audioEncodeParms!=null)
                        {
                            audioEncodeParms.Dispose();
                        }
                        if(sessionParms!=null)
                        {
                            sessionParms.Dispose();
                        }
                    }
                }

		/// <summary>
		/// The native handle is released in finally, so it is freed even if base disposal throws;
		/// resetting it to -1 keeps a second Dispose from releasing it again.
		/// </summary>
		protected override void Dispose(bool fDispose)
		{
			try
			{
				base.Dispose(fDispose);
			}
			finally
			{
				if(m_nEncodedFileHandle>=0)
				{
					CodecManager.DisposeMediaNode(m_nEncodedFileHandle);
					m_nEncodedFileHandle=-1;
				}
			}
		}
		/// <summary>
		/// The source description must be captured before CreateEncodedFile reads it; a creation
		/// failure throws out of registration.
		/// </summary>
		protected override void OnSourceRegister()
		{
			base.OnSourceRegister ();
			m_descIn=((IMediaSink)this).Source.Description;
			this.CreateEncodedFile();
		}

		/// <summary>
		/// Disposes the sink only while an encoded file is open, so unregistering after a failed
		/// creation or after disposal does nothing beyond the base call.
		/// </summary>
		protected override void OnSourceUnregister()
		{
			base.OnSourceUnregister ();
			if(m_nEncodedFileHandle>=0)
			{
				base.Dispose();
			}
		}

		/// <summary>
		/// Accepts every media description without inspecting it.
		/// </summary>
		protected override bool ImplCanHandle(MediaDescription desc)
		{
			return true;
		}

		/// <summary>
		/// Sink control requests are ignored.
		/// </summary>
		protected override void ImplControlSink(MediaSnkCtrl ctrl, object data)
		{					
		}

		protected override void ImplSendMedia(MediaPacket mPacket)
		{
			int nOutSize = 0;
			int fSts = 0;
			IntPtr iptrOut = IntPtr.Zero;
			IntPtr iptrKeyFrame = IntPtr.Zero;
			uint nFlags = 0;
			ulong nTimeStamp = 0;
			int nStreamID = 1;
			
			// Format-change and RTP control packets are dropped before any parameters are built.
			if((mPacket.Type&PacketType.FormatChange)!=0)
			{
				return;
			}
			if((mPacket.Type&PacketType.PKT_RTPCTRL)!=0)
			{
				return;
			}

			SessionParamBuilder	decodeParms=new SessionParamBuilder();
			try
			{
				// Decode parameters combine the format parameters of the packet's profile
				// description with the packet's own media parameters, added in that order.
				decodeParms.AddMediaDecodeParams(mPacket.ProfileInformation.Description.FormatParameters);
				decodeParms.AddMediaDecodeParams(mPacket.MediaParameters);				
				// Decode Data
				if(m_descIn.MajorType==MediaMajorType.MMT_MULTIPLEXED)
				{
					// For multiplexed input, the packet's streamid parameter names a container
					// source, and that source's numeric SourceNames entry becomes the stream ID,
					// the same numbering given to CreateEncodedFileWithAudio. If no source
					// matches, or the input is not multiplexed, stream ID 1 is used.
					IMediaContainer	mContainer=((IMediaSink)this).Source as IMediaContainer;
					string			strID=mPacket.MediaParameters["streamid"] as string;
					for(int i=0;i<mContainer.Sources.Count;i++)
					{
						IMediaSource	mSource=mContainer[i];
						if(mSource.SourceName==strID)
						{
							nStreamID=System.Convert.ToInt32(mContainer.SourceNames[i],10);
							break;
						}
					}
				}
				// A transcoding failure is only logged, so later packets are still processed.
				if(!CodecManager.TranscodeMediaDataEx(this.m_nEncodedFileHandle,mPacket.MediaData,(int)mPacket.PayloadOffset,(int)mPacket.PayLoadLength,nStreamID,mPacket.ProfileInformation.Timestamp,(uint)mPacket.Type,decodeParms.DecoderParameters.ToArray(),decodeParms.DecoderParameters.Count,out iptrOut,out nOutSize,out nFlags,out nTimeStamp,out iptrKeyFrame,out fSts))
				{
					LOG.ERROR_SDK("SendMedia - Failed to transcode data to encoded file");
				}
			}
			finally
			{
				if(decodeParms!=null)
				{
					decodeParms.Dispose();
				}
			}
		}
	}
}
