/*
 * Base for Deerpark media sources that receive data from either a UDP connection or a file and
 * hand each received buffer to the subclass's ProcessData. Both constructors disable the initial
 * timeout and parse the key/value configuration before creating the receiver and hooking its
 * completion event. This order means the encoder format and data offset are set before the file
 * receiver is built. StartStreaming begins receiving and then starts the base source thread, and
 * when the receiver reports completion the source disposes itself, closing and releasing the
 * receiver.
 */
using System;
using System.Collections;
using Galvoza.Core.Media;
using Galvoza.Core.Logging;
using Galvoza.Core.Utilities;
using Galvoza.Core.DataConn;

namespace Galvoza.Deerpark
{
	internal abstract class DeerparkSrcBase : BaseMedSrc
	{
		protected BaseConn m_dataReceiver;
		/// <summary>
		/// Set to true only by the file constructor.
		/// </summary>
		protected bool  m_fFileConn;

		/// <summary>
		/// Byte offset passed to the file receiver; it stays 0 unless "data_offset" is configured.
		/// </summary>
		protected int m_nDataOffset = 0;
		protected int m_nVersion;
		protected string m_strSentinalName = null;
		protected string m_strSourceEndPointName = null;
		protected string m_strStartTime = null;
		protected string m_strEndTime = null;
		protected VideoFormat m_nVideoFormat;
		protected bool m_fInterlaced;
		protected int m_nLumQFactor;
		protected int m_nChromQFactor;
		protected int m_nRMIValue;
		protected bool m_fColour;
		protected string m_strProfileName = null;
		protected int m_nFrameRateNum;
		protected int m_nFrameRateDen;
		protected int m_nBitRateLimitValue = 0;
		protected int m_nMaxPduSize = 0;
		/// <summary>
		/// Chosen by the "vpenc" key and passed to the file receiver.
		/// </summary>
		protected EncoderFormat m_encFormat;

		/// <summary>
		/// Gets each buffer the receiver delivers together with its byte count; the receiver's
		/// timestamp is not passed on.
		/// </summary>
		protected abstract void ProcessData(byte[] buffer, int count);

		/// <summary>
		/// Constructor:
		/// </summary>
		/// <param name="name"></param>
		/// <param name="description"></param>
		/// <param name="localAddr"></param>
		/// <param name="remAddr"></param>
		/// <param name="configInfo"></param>
		public DeerparkSrcBase(string name, MediaDescription description, NetNode localAddr, NetNode remAddr, ArrayList configInfo) : base(name, description)
		{
			//disable timeout
			InitTimeout = -1;
			CleanUp = false;

			//save config info
			ParseConfigInfo(configInfo);

			//create data receiver
			m_dataReceiver = new UdpConn(localAddr, "deerp:", remAddr);
			m_dataReceiver.ReceiveComplete += new EventHandler(OnReceiveComplete);

			//enable live stats support
			m_inSTATS.HandlerContext = STAT_CONTEXT_TYPE.STAT_CONTEXT_NETWORK;

			//enable control interface
			SetControlInterface(new BaseLiveSrcCtrl(null));
		}

		/// <summary>
		/// Constructor:
		/// </summary>
		/// <param name="name"></param>
		/// <param name="description"></param>
		/// <param name="filePath"></param>
		/// <param name="configInfo"></param>
		public DeerparkSrcBase(string name, MediaDescription description, string filePath, ArrayList configInfo) : base(name, description)
		{
			//disable timeout
			InitTimeout = -1;
			// Unlike the network constructor, the file constructor also sets RxTimeout to -1.
			RxTimeout = -1;
			CleanUp = false;

			//save config info
			ParseConfigInfo(configInfo);

			//create data receiver
			m_dataReceiver = new CambridgeFileReceiver(filePath, m_encFormat, m_nDataOffset);
			m_dataReceiver.ReceiveComplete += new EventHandler(OnReceiveComplete);

			//enable file stats support
			m_inSTATS.HandlerContext = STAT_CONTEXT_TYPE.STAT_CONTEXT_DISK;

			//enable control interface
			SetControlInterface(new BaseLiveSrcCtrl(null));
			m_fFileConn = true;
		}

		/// <summary>
		/// called when data received from pipe
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="count"></param>
		private void OnReceivedData(byte[] buffer, int count, DateTime utcTimestamp)
		{
			ProcessData(buffer, count);
		}

		protected override bool IsStarted
		{
			// The started state comes from the receiver, not from the base source thread.
			get { return (m_dataReceiver.IsReceiving); }
		}
		
		/// <summary>
		/// start receiving data
		/// </summary>
		protected override void StartStreaming()
		{
			// The base thread starts in the finally block, so it runs even when StartReceive
			// throws; the exception still reaches the caller afterwards.
			try
			{
				m_dataReceiver.StartReceive(new RxDataHandler (OnReceivedData));
			}
			finally
			{
				//start source thread
				base.StartStreaming();
			}
		}

		/// <summary>
		/// Each list entry must be a string[] of key and value, and a matched key without a value
		/// element cannot be read. Keys match case-sensitively, unknown keys are ignored, and a
		/// later duplicate overwrites an earlier one. Numeric values go through Convert.ToInt32,
		/// which throws FormatException for text such as "abc".
		/// </summary>
		protected void ParseConfigInfo (ArrayList arrConfig) 
		{
			string[] pair = null;
			for (int i = 0; i < arrConfig.Count; ++i)
			{
				pair = (string[])arrConfig[i];
				switch(pair[0]) 
				{	    	
					case "data_offset" :
						m_nDataOffset = Convert.ToInt32(pair[1]);
						break;
					case "vpname" :
						m_strProfileName = pair[1];
						break;
					case "stime" :
						m_strStartTime = pair[1];
						break;
					case "etime" :
						m_strEndTime = pair[1];
						break;
					case "node" :
						m_strSourceEndPointName = pair[1];
						break;

					//video config parameters
					case "vpcolor" :
						// Any value other than exactly "color" sets m_fColour to false.
						m_fColour = (pair[1] == "color");
						break;

					case "version":
						m_nVersion = Convert.ToInt32(pair[1]);
						break;

					case "vprmi" :
						m_nRMIValue = Convert.ToInt32(pair[1]);
						break;

					case "vpenc" :
						// For video sources, "mpeg" and "mjpeg" select an encoder format, and any
						// other value leaves the format unchanged. Non-video sources always get
						// G711, whatever the value.
						if (Description.MajorType == MediaMajorType.MMT_VIDEO)
						{
							switch(pair[1])
							{
								case "mpeg":
									m_encFormat = EncoderFormat.MPEG2;
									break;
						
								case "mjpeg":
									m_encFormat = EncoderFormat.MJPEG;
									break;
							}
						}
						else 
						{
							m_encFormat = EncoderFormat.G711;
						}
						break;

					case "vpbrl" :
						m_nBitRateLimitValue = Convert.ToInt32(pair[1]);
						break;

					case "vppdu" :
						m_nMaxPduSize = Convert.ToInt32(pair[1]);
						break;

					case "dmss" :
						m_strSentinalName = pair[1];
						break;

					case "vpinterlaced" :
						// Only "yes" counts as interlaced. A non-interlaced setting changes an
						// interlaced MJPEG minor type on the description to plain MJPEG.
						m_fInterlaced = (pair[1] == "yes");
						if(!m_fInterlaced && Description.MinorType == MediaMinorType.MMT_VIDEO_MJPEG_INTERLACED)
						{
							Description.MinorType = MediaMinorType.MMT_VIDEO_MJPEG;
						}
						break;

					case "vpqfl" :
						m_nLumQFactor = Convert.ToInt32(pair[1]);
						break;

					case "vpqfc" :
						m_nChromQFactor = Convert.ToInt32(pair[1]);
						break;

					case "vpfrn" :
						m_nFrameRateNum = Convert.ToInt32(pair[1]);
						break;
					
					case "vpfrd" :
						m_nFrameRateDen = Convert.ToInt32(pair[1]);
						break;

					case "vpstd":
						switch(pair[1])
						{
						case "ntsc":
							m_nVideoFormat = VideoFormat.NTSC;
							break;

						case "pal":
							m_nVideoFormat = VideoFormat.PAL;
							break;
						
						case "pal60":
							m_nVideoFormat = VideoFormat.PAL60;
							break;
						
						default:
							m_nVideoFormat = VideoFormat.UNKNOWN;							
							break;
						}

						// An unrecognised standard such as "secam" stops parsing with a
						// FormatException, so the constructor that called this method fails.
						if (m_nVideoFormat == VideoFormat.UNKNOWN)
						{
							throw new FormatException("Invalid Video Format !");
						}
						break;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Locks on this instance. The receiver is closed only on the disposing path and only
			// once, because the field is set to null afterwards.
			lock(this)
			{
				if (disposing && m_dataReceiver != null) 
				{
					//tear down receiver
					m_dataReceiver.Close();
					m_dataReceiver = null;
				}
				base.Dispose(disposing);
			}
		}

		private void OnReceiveComplete(object sender, EventArgs e)
		{
			// When the receiver reports completion, the source disposes itself, which closes and
			// clears the receiver through the disposing path.
			Dispose();
		}
	}
}
