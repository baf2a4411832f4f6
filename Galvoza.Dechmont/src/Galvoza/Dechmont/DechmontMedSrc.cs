/*
 * Fetches JPEG frames from a Dechmont camera over HTTP and passes each one to the sinks as a whole
 * key-frame packet. The constructor normalizes resolution, quality and double-scan. RequestImage
 * builds the request URI for the transfer mode, and ProcessImageData turns each response into a
 * packet. StartStreaming records the start time that GetElapsedMS measures from.
 */
using System;
using System.Runtime.CompilerServices;

using Galvoza.Core.Media;
using Galvoza.Core.Media.Http;
using Galvoza.Core.Utilities;
using Galvoza.Core.Messaging;

namespace Galvoza.Dechmont
{
	class DechmontMedSrc : HttpClientLiveMediaSource
	{
    /// <summary>
    /// The constructor clamps quality to this range: 30 becomes 21 and 0 becomes 1.
    /// </summary>
    private	const	int	MAX_QUALITY_LEVEL = 21;
    private	const	int	MIN_QUALITY_LEVEL = 1;
    
    private const	String	JPEG_CONTENT = "image/jpeg";

		int					m_nQuality;
		String			m_strResolution;
		bool				m_fDoubleScan;
		DateTime		m_startTime;
		
		
    public DechmontMedSrc(	String 				strName,
    												HTTP_TRANSFER_MODE nSourceType,
    												bool					fChannelReuse,
    												NetNode 				remAddr,
    												int						nCamera,
    												double				nFPS,
    												int						nQuality,
    												String				strResolution, 
    												int						nDoubleScan,
    												String			 	strUserName,
								    						String				strPassword)
      : base(strName,
						 new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_JPEG, MediaFamilyType.MFT_DECHMONT, ProfileType.PFL_NONE),
						 nSourceType, fChannelReuse, 
						 remAddr, nCamera, nFPS,
						 strUserName, strPassword)
    {
   			
    	// Any resolution other than "half" or "full", ignoring case, falls back to "half"; a null
    	// value throws here.
    	m_strResolution = strResolution.ToLower();
    	switch (m_strResolution) {
    		case "half":
    		case "full":
   				break;
    		default:
    			m_strResolution = "half";
    			break;
    	}
	   	m_nQuality = nQuality;
    	m_fDoubleScan = (nDoubleScan > 0);
    	
      if (m_nQuality > MAX_QUALITY_LEVEL)
          m_nQuality = MAX_QUALITY_LEVEL;
      else if (m_nQuality < MIN_QUALITY_LEVEL)
          m_nQuality = MIN_QUALITY_LEVEL;
    }
    
    
    protected override void StartStreaming() {
    	try {
    		m_startTime = DateTime.UtcNow;
    	}
    	finally {
    		base.StartStreaming();
    	}
    }
    
    protected override void RequestImage() {
			String	cgiURI = String.Empty;
			String	camPath = "&x0=0&y0=0&x1=-1&y1=-1";
			int			doubleScan = m_fDoubleScan ? 1 : 0;
			
			m_strResolution = m_strResolution.ToLower();		
			// Plain pull asks for "/img.jpg" with no settings; the other modes add resolution,
			// window, quality and double-scan. For example, full, quality 15 and no double-scan
			// give "/image?res=full&x0=0&y0=0&x1=-1&y1=-1&quality=15&doublescan=0".
			switch (TransferMode) {
				case HTTP_TRANSFER_MODE.CLIENT_PULL :
					cgiURI = "/img.jpg";
					break;
				case HTTP_TRANSFER_MODE.CLIENT_PULL_THROTTLED :
					cgiURI = "/image?res=" + m_strResolution + camPath + "&quality=" + m_nQuality + "&doublescan=" + doubleScan;
				 	break;	
				case HTTP_TRANSFER_MODE.SERVER_PUSH :
					cgiURI = "/mjpeg?" + "res=" + m_strResolution + camPath + "&quality=" + m_nQuality + "&doublescan=" + doubleScan;
					// Convert.ToInt32 rounds half to even, so a framerate of 12.5 is sent as
					// fps=12.
					if (Framerate != -1)
				  	cgiURI = cgiURI + "&" + "fps=" + System.Convert.ToInt32(Framerate);
				break;
			}
			SendURIRequest(cgiURI);
    }
    
    
		protected override void ProcessImageData(MessageTransport msgTrans, TransportEvent transEv, WebMessage httpMsg) {
			if (	httpMsg.ContentType == null ||
					httpMsg.ContentType.ToLower().Equals(JPEG_CONTENT) == false) return;
				
			int		msgOffset= msgTrans.ContentOffset;
			byte[]	buffer = httpMsg.Content.GetBuffer();

			// The content must start with the JPEG start-of-image marker FF D8; any other content
			// is skipped.
			if (buffer[msgOffset] != 0xFF || buffer[msgOffset+1] != 0xD8)
				return;
		
    	ulong								  					timecode = Get90KHzTimestamp();
      SrcProfInfo					  				srcInfo = new SrcProfInfo(Description, timecode, 0);
	    // The JPEG body, ContentSize bytes from ContentOffset in the message buffer, becomes one
	    // packet stamped with a 90 kHz timecode.
	    MediaPacket		  			packet = new MediaPacket(srcInfo, buffer, (uint)msgTrans.ContentOffset, (uint)msgTrans.ContentSize, null);
	    packet.Type = PacketType.PKT_STARTOFFRAME | PacketType.PKT_ENDOFFRAME | PacketType.PKT_WHOLEFRAME | PacketType.PKT_KEYFRAME;
	    
	    SendMediaToSinks(packet);
		}
		    
    /// <summary>
    /// Returns milliseconds since StartStreaming set m_startTime.
    /// </summary>
    private int GetElapsedMS() {
    	TimeSpan	span = DateTime.UtcNow.Subtract(m_startTime);
    	return Convert.ToInt32(span.TotalMilliseconds);
    }
   }
}
