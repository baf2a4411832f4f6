/*
 * Represents one payload format of a media description and writes or reads its rtpmap and fmtp
 * attribute text. Encode writes an rtpmap line when the attached RtpMap has an encoding name, and
 * an fmtp line when format parameters are set. Decode parses only an rtpmap value into the format
 * number and a new RtpMap.
 */
using System;

using Galvoza.Core.Utilities;

namespace Galvoza.Core.Media.RTSP
{
	/*
	a=rtpmap:<payload type> <encoding name>/<clock rate> [/<encoding parameters>]

	a=fmtp:<format> <format specific parameters>	
	*/
	/// <summary>
	/// Summary description for Format.
	/// </summary>
	public class Format: ISessionDescriptor
	{
		MediaDesc	m_Media;
		uint		m_nFormat;
		RtpMap		m_mapRTP;
		string		m_strfmtParam;

		public MediaDesc MediaDescription
		{
			get { return m_Media; }
			set { m_Media=value;}
		}

		public uint FormatID
		{
			get { return m_nFormat; }
			set { m_nFormat=value;}
		}

		public RtpMap RTPMapping
		{
			get { return m_mapRTP; }
			set { m_mapRTP=value;}
		}

		public string FormatParamaters
		{
			get { return m_strfmtParam; }
			set { m_strfmtParam=value;}
		}

		public void Encode(TextMsgBuffer Buf)
		{
			// With no RtpMap attached, nothing is written, not even the fmtp parameters.
			if(m_mapRTP==null)
				return;

			string	strLine;
			string	strAttribute=SessionDescription.Mapper.ValueToString(1,(ushort)SessionAttributeType.SAT_ATTR_RTPMAP);
			string	strValue=null;
			string	strFmtMap=null;
			if(m_mapRTP.EncodingName!=null)
			{
				// For example, format 96, name H264 and clock rate 90000 give "96 H264/90000". An
				// encode parameter of "2" extends this to "96 H264/90000/2".
				strValue=string.Format("{0} {1}/{2}",m_nFormat,m_mapRTP.EncodingName,m_mapRTP.ClockRate);
				if(m_mapRTP.EncodeParam!=null)
					strValue=string.Format("{0}/{1}",strValue,m_mapRTP.EncodeParam);
				strFmtMap=string.Format((string)SessionDescription.DescriptionTypes[SessionDescriptionType.SD_ATTRIBUTE_VALUE],strAttribute,strValue);
				Buf.WriteText(strFmtMap, TMBEOL.CRLF);
			}
			if(m_strfmtParam!=null)
			{
				strAttribute=SessionDescription.Mapper.ValueToString(1,(ushort)SessionAttributeType.SAT_ATTR_FMTP);
				strValue=string.Format("{0} {1}",m_nFormat,m_strfmtParam);
				strFmtMap=string.Format((string)SessionDescription.DescriptionTypes[SessionDescriptionType.SD_ATTRIBUTE_VALUE],strAttribute,strValue);
				Buf.WriteText(strFmtMap, TMBEOL.CRLF);
			}

		}

		public void Decode(TextMsgBuffer ReadBuf)
		{
			string strRtpMapValue=null;
			
			// The value is read from the current position to the end of the line, so it must begin
			// with the payload number.
			ReadBuf.ReadToken("\r\n",ref strRtpMapValue,TMBFLAGS.IGNOREWS);
			int intPos=0;

			// The space must be present and not first. For example, "96 H264/90000/2" yields
			// format 96 and leaves "H264/90000/2". Bad numbers throw from Convert unwrapped.
			if((intPos=strRtpMapValue.IndexOf(" "))>0)
			{	// separate out the first number..
				m_nFormat=Convert.ToUInt32(strRtpMapValue.Substring(0,intPos));
				strRtpMapValue=strRtpMapValue.Substring(intPos+1,strRtpMapValue.Length-(intPos+1));
			}
			else
				throw new ArgumentException("Format::Decode - Invalid format attribute");

			// A fresh RtpMap replaces any earlier one. Its clock rate keeps the RtpMap default
			// when the value has no '/' part.
			m_mapRTP=new RtpMap();
			// get the rtp mapping
			if((intPos=strRtpMapValue.IndexOf("/"))>0)
			{
				m_mapRTP.EncodingName=strRtpMapValue.Substring(0,intPos);
				strRtpMapValue=strRtpMapValue.Substring(intPos+1,strRtpMapValue.Length-(intPos+1));

				if((intPos=strRtpMapValue.IndexOf("/"))>0)
				{
					m_mapRTP.ClockRate=Convert.ToUInt32(strRtpMapValue.Substring(0,intPos),10);
					strRtpMapValue=strRtpMapValue.Substring(intPos+1,strRtpMapValue.Length-(intPos+1));
					// Everything after the second slash, including any further slashes, is stored
					// as the encode parameter.
					m_mapRTP.EncodeParam=strRtpMapValue;
				}
				else
					m_mapRTP.ClockRate=Convert.ToUInt32(strRtpMapValue,10);
			}
			else
				m_mapRTP.EncodingName=strRtpMapValue;

		}
	}
}
