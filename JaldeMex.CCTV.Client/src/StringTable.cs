/*
 * Adds bulk helpers to a string-to-string dictionary so that many keys can be mapped to one value.
 */
using System.Collections;
using System.Collections.Generic;

namespace JaldeMex.CCTV
{
    internal sealed class StringTable : Dictionary<string, string> 
    {
        public void AddRange(IEnumerable<string> keys, string value)
        {
            foreach (string key in keys)
            {
                // Add throws on a duplicate key, and any keys added before it stay in the table.
                // SetRange overwrites existing keys instead.
                Add(key, value);
            }
        }

        public void SetRange(IEnumerable<string> keys, string value)
        {
            foreach (string key in keys)
            {
                this[key] = value;
            }
        }
    }
}
