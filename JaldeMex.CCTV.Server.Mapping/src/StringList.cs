/*
 * Extends List<string> with extra constructors, a params overload of AddRange, and
 * ContainsPrefixFor, which reports whether any entry is a prefix of a given string.
 */
using System;
using System.Collections.Generic;

namespace JaldeMex.CCTV
{
	internal sealed class StringList
		: List<string>
	{
		public StringList() : base() { }
		public StringList(int capacity) : base(capacity) { }
		public StringList(IEnumerable<string> collection) : base(collection) { }
		public StringList(params string[] strings) : base(strings) { }

		public void AddRange(params string[] strings)
		{
			base.AddRange(strings);
		}

		public bool ContainsPrefixFor(string value)
		{
			if (value == null)
			{
				// A null value matches nothing and skips the scan.
				return false;
			}

			foreach (var item in this)
			{
				// Uses invariant-culture comparison, not ordinal. Entries {"ab"} with value abc
				// give true, and an empty entry matches any non-null value.
				if (value.StartsWith(item, StringComparison.InvariantCulture))
				{
					return true;
				}
			}

			return false;
		}
	}
}
