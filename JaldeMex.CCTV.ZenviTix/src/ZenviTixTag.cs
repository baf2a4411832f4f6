using System;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace JaldeMex.CCTV.ZenviTix
{
	/// <summary>
	/// Defines a tag Object.
	/// Tags can be used to inject arbitrary data into a recording. This allows external processes, either custom built, or using the specific
	/// helper method built into the Field Test translator will allow for sensors to be imported into an archive. Combined with the Merge feature this will allow for archived files
	/// to be built as a combination of -
	/// 1. Realtime Recording
	/// 2. Historic data
	/// </summary>
	[DataContract]
	public class ZenviTixTag
	{
		/// <summary>
		/// The pattern allows only letters, digits, underscore, space, '=', '&lt;' and '&gt;', with
		/// at least one character. Compiled once and shared.
		/// </summary>
		static Regex sm_catRegex=new Regex(CategoryRegex,RegexOptions.Compiled|RegexOptions.CultureInvariant);
		/// <summary>
		/// This tag indicates an event, timestamped and tagged with an ID
		/// </summary>
		public const string	ZenviTixTagEvent="RecEvent";
		/// <summary>
		/// Recording playback gap. Indicate the playback should stop while this occurs. something went wrong in the recording process
		/// </summary>
		public const string	ZenviTixTagGap="RecGap";
		/// <summary>
		/// Checks if the specific string is valid against the regular expression
		/// </summary>
		/// <param name="category"></param>
		/// <returns></returns>
		public static bool IsValidCategoryName(string category)
		{
			// A null category makes IsMatch throw ArgumentNullException.
			return sm_catRegex.IsMatch(category);
		}

		/// <summary>
		/// One backing field sits behind both typed views. Only the view whose type matches the
		/// stored object returns non-null, and setting either view replaces the other.
		/// </summary>
		public ZenviTixTagDataBase TagInfo
		{
			get { return m_tagInfo; }
			set { m_tagInfo = value; }
		}
		/// <summary>
		/// Exactly one of EventTagInfo and GapTagInfo is non-null on the wire, according to the
		/// stored info type.
		/// </summary>
		[DataMember(IsRequired=false)]
		public ZenviTixTagEventInfo EventTagInfo
		{
			get { return m_tagInfo as ZenviTixTagEventInfo; }
			set { m_tagInfo = value; }
		}
		[DataMember(IsRequired=false)]
		public ZenviTixTagGapInfo GapTagInfo
		{
			get { return m_tagInfo as ZenviTixTagGapInfo; }
			set { m_tagInfo = value; }
		}

		[DataMember(IsRequired=true)]
		public DateTime	TimestampUtc
		{
			get { return m_timestampUtc;	}
			set { m_timestampUtc=value;	}
		}
		[DataMember(IsRequired=true)]
		public DateTime	CreatedUtc
		{
			get { return m_createdUtc;	}
			set { m_createdUtc=value;	}
		}
		[DataMember(IsRequired=true)]
		public string		Category
		{
			get { return m_category;	}
			set { m_category=value;		}
		}
		[DataMember(IsRequired=true)]
		public string		Data
		{
			get { return m_data;	}
			set { m_data=value;	}
		}
		[DataMember(IsRequired=true)]
		public ZenviTixRec	Recording
		{
			get { return m_rec;	}
			set { m_rec=value;	}
		}

		DateTime		m_timestampUtc;
		DateTime		m_createdUtc;
		string			m_category;
		string			m_data;
		ZenviTixRec		m_rec;
		ZenviTixTagDataBase m_tagInfo;

		public const string	CategoryRegex="^[a-zA-Z0-9_ =<>]+$";
	}
}
