using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Galvoza.Core.Codecs;
using Galvoza.Core.Data;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;

namespace Galvoza.SDKs.NMAccessSDK
{
	/// <summary>
	/// Sink that transcodes each video frame to a JPEG picture through the codec library and hands
	/// it on as a MediaFrame, in the image format asked for.
	/// </summary>
	internal sealed class FrameTranscodeSink : BaseMedSink, IFrameReceive
	{
		#region data

		private static int MAX_BITRATE = 240000000;
		private static int MAX_FRAMERATE = 30;
		private static int MAX_IFRAMEINTERVAL = 10000;
		private static int MAX_QFACTOR = 100;

		private int m_nWidth = 384;
		private int m_nHeight = 288;
		private int m_nFrameRate = 25;
		private int m_nBitRate = 393216;
		private int m_nIFrameInterval = 5000;
		private int m_nQFactor = 80;
		/// <summary>
		/// Source format
		/// </summary>
		private MediaDescription m_descIn;
		/// <summary>
		/// Target format we are transcoding to
		/// </summary>
		private MediaDescription m_descOut;
		/// <summary>
		/// Transcoder handle
		/// </summary>
		private int m_transHandle = -1;
		private ImageFormat m_imgFormat;

		#endregion

		public event FrameReceivedHandler FrameReceived;

		#region constructor

		public FrameTranscodeSink(string strSinkName, ImageFormat imgFormat, NamedValue[] options)
			:base(strSinkName)
		{
			LOG.INFO_SDK("Creating new frame transcode sink {0}", strSinkName);
			m_imgFormat = imgFormat;
			m_descOut = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_JPEG,
				MediaFamilyType.MFT_UNKNOWN, ProfileType.PFL_NONE);

			for(int i=0; options!=null && i<options.Length; i++)
			{
				switch(options[i].Name)
				{
					case "transBitrate":
						// Given in kbps
						m_nBitRate = Math.Min(Convert.ToInt32(options[i].Value) * 1024, MAX_BITRATE);
						break;
					case "transFramerate":
						m_nFrameRate = Math.Min(Convert.ToInt32(options[i].Value), MAX_FRAMERATE);
						break;
					case "transHeight":
						m_nHeight = Convert.ToInt32(options[i].Value);
						break;
					case "transWidth":
						m_nWidth = Convert.ToInt32(options[i].Value);
						break;
					case "transIFrame":
						m_nIFrameInterval = Math.Min(Convert.ToInt32(options[i].Value), MAX_IFRAMEINTERVAL);
						break;
					case "transQuality":
						m_nQFactor = Math.Min(Convert.ToInt32(options[i].Value), MAX_QFACTOR);
						break;
				}
			}
		}

		#endregion

		#region private methods

		private void CreateTranscoder()
		{
			// Frame rate, then either QFactor or bitrate, then the I-frame interval
			EncoderInfo[] transInfo = new EncoderInfo[3];
			transInfo[0] = EncoderParam("FrameRate", m_nFrameRate);
			if(m_nQFactor != 0)
				transInfo[1] = EncoderParam("QFactor", m_nQFactor);
			else
				transInfo[1] = EncoderParam("VideoBitRate", m_nBitRate);
			transInfo[2] = EncoderParam("IFrameInterval", m_nIFrameInterval);

			try
			{
				m_transHandle = CodecManager.CreateTranscoder((int)m_descIn.MediaFamily, (int)m_descIn.MinorType, (int)m_descIn.MajorType,
					(int)m_descOut.MediaFamily, (int)m_descOut.MinorType, (int)m_descOut.MajorType,
					m_nWidth, m_nHeight, null, 0, transInfo, (uint)transInfo.Length, true, 4096);
			}
			finally
			{
				for(int i=0; i<transInfo.Length; i++)
					Marshal.FreeHGlobal(transInfo[i].abData);
			}
			if(m_transHandle < 0)
			{
				throw new InvalidOperationException("FrameTranscodeSink - Failed to create transcoder");
			}

			int size;
			IntPtr pCodecInfo;
			CodecManager.Start(m_transHandle, 0, out pCodecInfo, out size);
		}

		private EncoderInfo EncoderParam(string strName, int nValue)
		{
			// Freed once the transcoder has been created
			IntPtr pValue = Marshal.AllocHGlobal(4);
			Marshal.WriteInt32(pValue, nValue);
			EncoderInfo info = new EncoderInfo();
			info.strInfoTag = strName;
			info.abData = pValue;
			info.nDataLen = 4;
			return info;
		}

		private void DisposeTranscoder()
		{
			if(m_transHandle >= 0)
			{
				CodecManager.DisposeMediaNode(m_transHandle);
				m_transHandle = -1;
			}
		}

		#endregion

		#region protected methods

		protected override void Dispose(bool fDispose)
		{
			try
			{
				DisposeTranscoder();
			}
			finally
			{
				base.Dispose(fDispose);
			}
		}

		protected override void OnSourceRegister()
		{
			m_descIn = AsIMediaSink.Source.Description;
			CreateTranscoder();
		}

		protected override void OnSourceUnregister()
		{
			DisposeTranscoder();
		}

		protected override bool ImplCanHandle(MediaDescription desc)
		{
			return desc != null && desc.MajorType == MediaMajorType.MMT_VIDEO;
		}

		protected override void ImplControlSink(MediaSnkCtrl ctrl, object data)
		{
		}

		protected override void ImplSendMedia(MediaPacket mPacket)
		{
			IntPtr pTransData, pEncoderInfo;
			int transLen, nEncInfoLen;
			uint nFlags;
			ulong nTimestamp;

			if(mPacket.ProfileInformation.Description.MajorType != MediaMajorType.MMT_VIDEO)
				return;

			bool fResult = CodecManager.TranscodeMediaData(m_transHandle,
				mPacket.MediaData, (int)mPacket.PayloadOffset, (int)mPacket.PayLoadLength,
				1, mPacket.ProfileInformation.Timestamp, (uint)mPacket.Type, out pTransData,
				out transLen, out nFlags, out nTimestamp, out pEncoderInfo, out nEncInfoLen);
			if(!fResult)
			{
				LOG.ERROR_SDK("Failed to transcode data");
				return;
			}
			// The codec holds the frame back until it has a whole picture
			if(pTransData == IntPtr.Zero || transLen <= 0)
				return;

			byte[] abFrame = new byte[transLen];
			Marshal.Copy(pTransData, abFrame, 0, transLen);
			MemoryStream strm = new MemoryStream(abFrame);
			if(!m_imgFormat.Equals(ImageFormat.Jpeg))
			{
				using(Image img = Image.FromStream(strm))
				{
					strm = new MemoryStream();
					img.Save(strm, m_imgFormat);
				}
			}

			FrameReceivedHandler handler = FrameReceived;
			if(handler != null)
			{
				handler(this, new MediaFrame(strm, m_descOut));
			}
		}

		#endregion
	}
}
