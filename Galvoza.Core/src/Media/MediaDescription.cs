/*
 * Describes a media stream by major type, minor (codec) type, family and profile, plus a
 * synchronized table of named format parameters. A description is either built from its parts or
 * unpacked from an integer type code, and GetMediaTypeCode packs minor type, family and profile
 * back into such an integer. Major type is derived from the minor type only when decoding a code.
 * Equality compares all four enums, and the hash combines the packed code with the major type.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

using Galvoza.Core;

namespace Galvoza.Core.Media
{
	public class MediaDescription
	{
		private MediaMajorType m_majorType;
		/// <summary>
		/// Maps each listed minor type to its audio, video or multiplexed category; MMT_UNKNOWN and
		/// any value not listed fall to MMT_UNKNOWN.
		/// </summary>
		public  static MediaMajorType GetMajorType(MediaMinorType minor)
		{
			switch (minor)
			{
				case MediaMinorType.MMT_AUDIO_G711_ULAW:
				case MediaMinorType.MMT_AUDIO_PCM16:
				case MediaMinorType.MMT_AUDIO_G728:				
				case	MediaMinorType.MMT_AUDIO_AAC: 
                case MediaMinorType.MMT_AUDIO_WMA2:
					return MediaMajorType.MMT_AUDIO	;
				case MediaMinorType.MMT_VIDEO_H261:
				case MediaMinorType.MMT_VIDEO_MPEG4:
				case MediaMinorType.MMT_VIDEO_JPEG:
				case MediaMinorType.MMT_VIDEO_H263:
				case MediaMinorType.MMT_VIDEO_MPEG2:
                case MediaMinorType.MMT_VIDEO_MPEG2_ES:
                case MediaMinorType.MMT_VIDEO_MPEG1_ES:
				case MediaMinorType.MMT_VIDEO_MJPEG:
                case MediaMinorType.MMT_VIDEO_MJPEG_INTERLACED:
				case MediaMinorType.MMT_VIDEO_MPEG1:
				case MediaMinorType.MMT_VIDEO_JPEG2000:
                case MediaMinorType.MMT_VIDEO_WMV8:
				case MediaMinorType.MMT_VIDEO_H263_PREINTERLACED:
				case MediaMinorType.MMT_VIDEO_MSMPEG4V3:
				case MediaMinorType.MMT_VIDEO_H264:
                case MediaMinorType.MMT_VIDEO_ADV601:
                case MediaMinorType.MMT_VIDEO_DIGIMASTER:
                case MediaMinorType.MMT_VIDEO_FLV:
                case MediaMinorType.MMT_VIDEO_HIK:
                case MediaMinorType.MMT_VIDEO_MPEG4_FIELDMODE:
                case MediaMinorType.MMT_VIDEO_TRIPLEX_60D:
                case MediaMinorType.MMT_VIDEO_BLADE_MPEG4:
					return MediaMajorType.MMT_VIDEO;
				case MediaMinorType.MMT_MULTI_MPEG_TS:
				case MediaMinorType.MMT_MULTI_MPEG_TS_PROG:
				case MediaMinorType.MMT_MULTI_MPEG_PS:
				case MediaMinorType.MMT_MULTI_MPEG_PS_PROG:
					return MediaMajorType.MMT_MULTIPLEXED;
				case MediaMinorType.MMT_UNKNOWN:
				default:				
					return MediaMajorType.MMT_UNKNOWN;
			}
		}

		/// <summary>
		/// Returns the instance itself, so code locking on SyncRoot shares a lock with any code
		/// locking on the object directly.
		/// </summary>
		public object  SyncRoot
		{
			get{return this;}
		}

		public MediaMajorType MajorType
		{
			get
			{
				return m_majorType;		
			}
			set
			{
				m_majorType = value;
			}
		}
		
		string m_strMediaInformation;
		public string MediaInformation
		{
			get
			{
				return m_strMediaInformation;
			}
			set
			{
				m_strMediaInformation = value;
			}
		}


		private MediaFamilyType m_mediaFamily;
		public MediaFamilyType MediaFamily
		{
			get
			{
				return m_mediaFamily;
			}
			set
			{
				m_mediaFamily = value;
			}
		}
		
		MediaMinorType m_minorType;
		public MediaMinorType MinorType
		{
			get
			{
				return m_minorType;
			}
			set
			{
				m_minorType = value;
			}
		}

		ProfileType m_profileType;

		public ProfileType Profile
		{
			get {return m_profileType; }
			set
			{
				m_profileType = value;
			}
		}

		/// <summary>
		/// TYPE uses the low 9 bits (mask 0x1FF), FAMILY the next 13 bits starting at bit 9, and
		/// PROFILE starts at bit 22.
		/// </summary>
		static readonly BitVector32.Section TYPE	= BitVector32.CreateSection(256);

		static readonly BitVector32.Section FAMILY	= BitVector32.CreateSection(4096, TYPE);

		static readonly BitVector32.Section PROFILE =BitVector32.CreateSection(4096, FAMILY);
		
		/// <summary>
		/// The setter of FormatParameters replaces this with whatever table is given.
		/// </summary>
		System.Collections.Hashtable m_mediaFormatParamerters = Hashtable.Synchronized(new Hashtable());

		/// <summary>
		/// Decodes a packed type code; for example 1029 gives minor type 5 (1029 &amp; 0x1FF),
		/// family 2 (1029 &gt;&gt; 9) and profile 0.
		/// </summary>
		public MediaDescription(int typecode)
		{
			BitVector32 bitvector = new BitVector32(typecode);
			m_minorType = (MediaMinorType)bitvector[TYPE];
			m_majorType = GetMajorType(m_minorType);

			m_mediaFamily = (MediaFamilyType)bitvector[FAMILY];
			m_profileType = (ProfileType) bitvector[PROFILE];
		}

		/// <summary>
		/// Major type is stored as given and not checked against minorType, so it can differ from
		/// what the type-code constructor would derive.
		/// </summary>
		public MediaDescription(MediaMajorType majorType, MediaMinorType minorType, MediaFamilyType mediaFamily, ProfileType profileType)
		{
			m_majorType = majorType;
			m_minorType = minorType;
			m_profileType = profileType;
			m_mediaFamily = mediaFamily;
		}

		/// <summary>
		/// A description without a profile, i.e. PFL_NONE.
		/// </summary>
		public MediaDescription(MediaMajorType majorType, MediaMinorType minorType, MediaFamilyType mediaFamily)
			: this(majorType, minorType, mediaFamily, ProfileType.PFL_NONE)
		{
		}

		public System.Collections.Hashtable FormatParameters
		{
			get
			{
				return m_mediaFormatParamerters;	
			}
			set
			{
				m_mediaFormatParamerters = value;
			}
		}
		
		/// <summary>
		/// False both when the name is absent and when it is stored with a null value, since the
		/// Hashtable indexer returns null for a missing key.
		/// </summary>
		public bool HasParameter(string strName)
		{
			return (null != m_mediaFormatParamerters[strName]);
		}
		
		/// <summary>
		/// Overwrites any value already stored under the same name.
		/// </summary>
		public void AddFormatParameter(string strName, object objVal)
		{
			m_mediaFormatParamerters[strName] = objVal;
		}
		
		public void RemoveFormatParameter(string strName)
		{
			m_mediaFormatParamerters.Remove(strName);
		}

		public object GetFormatParameter(string strName)
		{
			return m_mediaFormatParamerters[strName];
		}

		/// <summary>
		/// Inverse of the type-code constructor; major type is not encoded. Minor 5, family 2,
		/// profile 0 packs to 5 + (2 &lt;&lt; 9) = 1029.
		/// </summary>
		public int GetMediaTypeCode()
		{
			BitVector32 bitvector = new BitVector32(0);
			bitvector[TYPE] = (int)m_minorType;
			bitvector[FAMILY] = (int)m_mediaFamily;
			bitvector[PROFILE] = (int)m_profileType;
			return bitvector.Data;
		}

		public static bool operator ==(MediaDescription a, MediaDescription b)
		{
			// The casts to object avoid calling this operator again; two nulls are equal, one null
			// is unequal.
			if (((object) a == null) || ((object) b == null))
				return a == (object) b;
			
			return (a.m_majorType == b.m_majorType && a.m_minorType == b.m_minorType && a.m_profileType == b.m_profileType && a.m_mediaFamily == b.m_mediaFamily);
		}

		public static bool operator !=(MediaDescription a, MediaDescription b)
		{
			return !( a == b);
		}

		/// <summary>
		/// Any object that is not a MediaDescription, including null, falls back to reference
		/// equality.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is  MediaDescription)
			{
				return this == (obj as MediaDescription);
			}
			else
			{
				return base.Equals (obj);
			}
		}
		
		/// <summary>
		/// Uses only the four fields that == compares, so equal descriptions hash the same.
		/// </summary>
		public override int GetHashCode()
		{
			return GetMediaTypeCode() ^ m_majorType.GetHashCode();
		}
	}
}
