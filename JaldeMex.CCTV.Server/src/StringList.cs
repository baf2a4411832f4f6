/*
 * String list with params-array construction and adding, plus a test for whether a value starts
 * with any listed prefix.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Galvoza.NetMedEx.Utility;
using Galvoza.NetMedEx.Utility.Logging;

namespace JaldeMex.CCTV
{
	internal sealed class StringList : List<string>
	{
		public StringList() {}
		public StringList(int capacity) : base(capacity) {}
		public StringList(IEnumerable<string> collection) : base(collection) {}
		public StringList(params string[] strings) : base(strings) {}

		public void AddRange(params string[] strings)
		{
			base.AddRange(strings);
		}

		/// <summary>
		/// Uses culture-invariant, case-sensitive StartsWith. A null value matches nothing, and an
		/// empty entry matches every non-null value. For example, {"A.B"} matches "A.B.C" but not
		/// "A.C".
		/// </summary>
		public bool ContainsPrefixFor(string value)
		{
			if (value == null)
				return false;

			foreach (string s in this)
			{
				if (value.StartsWith(s, StringComparison.InvariantCulture))
					return true;
			}
			return false;
		}
	}
}
