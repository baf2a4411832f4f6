/*
 * Models an RTSP range value in npt, smpte or clock units and converts it to and from its range
 * attribute line. Start and end are kept as strings, with flags for an open end and for a start of
 * "now". Encode takes the unit name from the mapper, adds any smpte frame-rate suffix, and joins
 * start and end with '-'. Decode reads the unit name up to '=', then splits the rest of the line
 * at the first '-'.
 */
using System;

using Galvoza.Core.Utilities;

namespace Galvoza.Core.Media.RTSP
{
	/// <summary>
	/// Summary description for Range.
	/// </summary>
	public class Range
	{
		RangeType					m_rangeType;
		string						m_dRangeStart;
		string						m_dRangeEnd;
		SmpteType					m_rangeSmpteFps;
		bool						m_fRangeEndInfinite;
		bool						m_fNow;

		public Range()
		{
		}

		public RangeType RangeUnits
		{
			get { return m_rangeType; }
			set { m_rangeType=value;}
		}

		public string RangeStart
		{
			get { return m_dRangeStart; }
			set { m_dRangeStart = value; }
		}

		public string RangeEnd
		{
			get { return m_dRangeEnd; }
			set { m_dRangeEnd = value; }
		}

		public SmpteType SMPTEType
		{
			get { return m_rangeSmpteFps; }
			set { m_rangeSmpteFps = value; }
		}

		public bool InfiniteEnd
		{
			get{ return m_fRangeEndInfinite; }
			set{ m_fRangeEndInfinite=value; }
		}

		public bool RangeNow
		{
			get{ return m_fNow;}
			set{ m_fNow = value;}
		}

		public void Encode(TextMsgBuffer Buf)
		{
			// Three encodings are possible: RT_NPT, RT_SMPTE, RT_UTC
			string strRange=null;
			string strEncoding=null;

			// This attribute-value format wraps the finished text under the attribute name
			// "range".
			string strValue=(string)SessionDescription.DescriptionTypes[SessionDescriptionType.SD_ATTRIBUTE_VALUE];

			// For npt, start 10 and end 20 give "10-20". An open end gives "now-" when m_fNow is
			// set, otherwise the start followed by '-'.
			if(m_rangeType == (byte)RangeType.RT_NPT)
			{
				strEncoding=SessionDescription.Mapper.ValueToString(1,(ushort)SessionAttributeType.SAT_ATTR_NPT);
				// Write out the range start
				if(!m_fRangeEndInfinite)
					strRange=String.Format("{0}-{1}",m_dRangeStart,m_dRangeEnd);
				else
				{
					if(m_fNow)
						strRange="now-";
					else
						strRange=String.Format("{0}-",m_dRangeStart);
				}
			}
			else if(m_rangeType==RangeType.RT_SMPTE)
			{
				strValue=(string)SessionDescription.DescriptionTypes[SessionDescriptionType.SD_ATTRIBUTE_VALUE];
				strEncoding=SessionDescription.Mapper.ValueToString(1,(ushort)SessionAttributeType.SAT_ATTR_SMPTE);
			
				// 25 fps appends "-25" and 30-drop appends "-30-drop" to the mapped smpte name.
				// ST_30 and any other value add no suffix.
				switch(m_rangeSmpteFps)
				{
					case SmpteType.ST_25:
						strEncoding=string.Format("{0}-{1}",strEncoding,"25");
						break;
					case SmpteType.ST_30DROP:
						strEncoding=string.Format("{0}-{1}",strEncoding,"30-drop");
						break;
					case SmpteType.ST_30:
					default:
						break;
				}
				if(!m_fRangeEndInfinite)
					strRange=String.Format("{0}-{1}",m_dRangeStart,m_dRangeEnd);
				else
					strRange=String.Format("{0}-",m_dRangeStart);
			}
			else if(m_rangeType==RangeType.RT_UTC)
			{
				strEncoding=SessionDescription.Mapper.ValueToString(1,(ushort)SessionAttributeType.SAT_ATTR_UTC);
				if(!m_fRangeEndInfinite)
					strRange=String.Format("{0}-{1}",m_dRangeStart,m_dRangeEnd);
				else
					strRange=String.Format("{0}-",m_dRangeStart);
			}

			// The unit name and the range text are joined with '=' before being wrapped as the
			// range attribute.
			strEncoding=string.Format("{0}={1}",strEncoding,strRange);

			strEncoding=String.Format(strValue,"range",strEncoding);

			Buf.WriteText(strEncoding, TMBEOL.CRLF);

		}	

		public void Decode(TextMsgBuffer ReadBuf)
		{
			int intPos=0;
			string strPos=null;
			ReadBuf.ReadToken("=",ref strPos,TMBFLAGS.IGNOREWS);			
			// Both "ntp" and "npt" are read as npt units, and "clock" as UTC.
			switch(strPos)
			{
				case "clock":
					m_rangeType=RangeType.RT_UTC;
					break;
				case "ntp":
				case "npt":
					m_rangeType=RangeType.RT_NPT;
					break;
				default:
					if(strPos.StartsWith("smpte"))
					{
						m_rangeType=RangeType.RT_SMPTE;
						intPos=strPos.IndexOf('-');
						// Any suffix other than exactly "25" sets 30-drop. Without a '-' suffix,
						// the frame-rate field keeps its previous value.
						if(intPos>0)
						{
							string strFormat=strPos.Substring(intPos+1,strPos.Length-(intPos+1));
							if(strFormat=="25")
								m_rangeSmpteFps=SmpteType.ST_25;
							else
								m_rangeSmpteFps=SmpteType.ST_30DROP;
						}
					}
					else
						throw new ArgumentException("Range::Decode - Unknown ");
					break;
			}
			ReadBuf.ReadToken("\r\n",ref strPos,TMBFLAGS.IGNOREWS);
			
			// The split is at the first '-'. For example, "10-20" gives start "10" and end "20".
			// "now-" sets the now flag and an open end. A leading '-' or no '-' at all throws.
			intPos=strPos.IndexOf('-');
			
			if(intPos > 0)
			{
				m_dRangeStart=strPos.Substring(0,intPos);
				if(m_dRangeStart=="now")
					m_fNow=true;
			}
			else
				throw new ArgumentException("Range::Decode - Invalid Range Format ");
			
			// Is there a range End
			if(intPos<(strPos.Length-1))
				m_dRangeEnd=strPos.Substring(intPos+1,strPos.Length-(intPos+1));
			else
				m_fRangeEndInfinite=true;
			
			
		}
	}
}
