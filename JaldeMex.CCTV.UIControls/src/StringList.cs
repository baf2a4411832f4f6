/*
 * A list of strings that adds a params-array AddRange and a prefix test, ContainsPrefixFor, which
 * reports whether any stored item begins the given value.
 */
using System;
using System.Collections.Generic;

namespace JaldeMex.CCTV
{
    internal sealed class StringList : List<string>
    {
        public StringList()
            : base()
        {

        }

        public StringList(int capacity)
            : base(capacity)
        {

        }

        public StringList(IEnumerable<string> collection)
                : base(collection)
        {

        }

        public StringList(params string[] strings)
            : base(strings)
        {
            
        }

        public void AddRange(params string[] strings)
        {
            base.AddRange(strings);
        }

        public bool ContainsPrefixFor(string value)
        {
            if(value == null)
            {
                return false;
            }

            foreach(string item in this)
            {
                // Direction matters: the stored item is the prefix. With items {"cam"}, "camera1"
                // matches but "ca" does not. A null value returns false before the scan.
                if(value.StartsWith(item, StringComparison.InvariantCulture))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
