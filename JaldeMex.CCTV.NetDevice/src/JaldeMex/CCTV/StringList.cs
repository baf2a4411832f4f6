/*
 * String list with params constructors and an AddRange overload, plus a prefix test.
 * ContainsPrefixFor is true when the value starts with any item, using invariant-culture
 * comparison.
 */
using System;
using System.Collections.Generic;

namespace JaldeMex.CCTV
{
	internal sealed class StringList : List<string>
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
			// A null value gives false; an empty item matches any value, and an empty list matches
			// nothing.
			if(value == null)
				return false;
			
			foreach(string item in this)
			{
				if(value.StartsWith(item, StringComparison.InvariantCulture))
					return true;
			}
			
			return false;
		}
    }
}
