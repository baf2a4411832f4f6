/*
 * Extends List<string> with a params overload of AddRange and with ContainsPrefixFor, which tells
 * whether a value begins with any stored entry. The constructors forward to List<string>.
 */
using System;
using System.Collections.Generic;

namespace JaldeMex.CCTV
{
    //==================================================================================================================
    internal sealed class StringList : List<string>
    {
        #region Construction

        public StringList()              : base()                   {}
        public StringList(int        cap): base(cap)                 {}
        public StringList(IEnumerable<string> c): base(c)            {}
        public StringList(params string[] strs): base(strs)          {}

        #endregion
        //==============================================================================================================
        #region Methods

        public void AddRange(params string[] strings)
        {
            base.AddRange(strings);
        }

        /// <summary>
        /// Compares with the invariant culture and returns at the first match, so entries {"Cam."}
        /// give true for "Cam.Front". A null value or an empty list gives false, and an
        /// empty-string entry matches any non-null value.
        /// </summary>
        public bool ContainsPrefixFor(string value)
        {
            if(value == null)
                return false;

            foreach(string str in this)
            {
                if (value.StartsWith(str, StringComparison.InvariantCulture))
                    return true;
            }

            return false;
        }

        #endregion
    }
}
