/*
 * Static helpers for dotted, optionally indexed atom paths such as "moov.trak[2].mdia". They split
 * off the first segment, the remainder or the bracketed index, and compare a name against a path's
 * first segment.
 */
using System;

namespace Galvoza.Core.Media.Recording
{
	/// <summary>
	/// Summary description for MediaAtomName.
	/// </summary>
	internal class MediaAtomName
	{
		private MediaAtomName()
		{
		}

		public static bool NameFirstMatches(string strOne, string strTwo)
		{
			if((null == strOne) || (null == strTwo) ||
					(string.Empty == strOne) || (string.Empty == strTwo))
				return false;

			// A leading '*' in the pattern matches any non-empty name.
			if(strTwo[0]=='*')
				return true;

			for(int i = 0; i < strOne.Length; i++)
			{
				// Comparison stops at the end of strTwo's first segment, so "trak" against
				// "trak[2].mdia" returns true.
				if((strTwo.Length == i) || ('[' == strTwo[i]) || ('.' == strTwo[i]))
					break;
				
				if(strOne[i]!=strTwo[i])
					return false;
			}

			return true;
		}

		public static string NameFirst(string strName)
		{
			if((null == strName) || (string.Empty == strName))
				return null;

			int pos = strName.IndexOf(".");
			
			string strFirstName = (pos < 0) ? strName : strName.Substring(0, pos);
			return strFirstName;
		}

		public static string NameAfterFirst(string strName)
		{
			if((null == strName) || (string.Empty == strName))
				return null;

			int pos = strName.IndexOf(".");
			
			// For "a.b.c" the result is "b.c"; a name without a dot gives null.
			string strNameAfter = (pos >= 0) ? strName.Substring(pos + 1) : null;
			return strNameAfter;
		}

		public static bool NameFirstIndex(string strName, ref uint nIndex)
		{
			if((null == strName) || (string.Empty == strName))
			{
				return false;
			}

			for(int i = 0; i < strName.Length; i++)
			{
				if('.' == strName[i])
					break;
				
				if('[' == strName[i])
				{
					// found an array index	
					int close = strName.IndexOf("]", i);
					if(close < 0)
						return false;

					uint IndexLength = (uint)(close-i-1);

					// move past '['
					i++;

					if(i >= strName.Length)
						return false;

					// For "x[12].y", '[' is at 1 and close is 4, so the length is 4-1-1 = 2 and
					// "12" goes into nIndex. A non-numeric index makes Convert throw.
					string strIndex = strName.Substring(i, (int)IndexLength);
					nIndex = Convert.ToUInt32(strIndex, 10);
				}
			}

			return false;
		}
	}
}
