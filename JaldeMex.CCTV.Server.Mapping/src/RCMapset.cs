/*
 * Typed list wrappers: the map service filters accessible mapsets into a MapsetList and rebuilds a
 * mapset's objects in a MapObjectList.
 */
using System.Collections;
using System.Collections.Generic;

namespace JaldeMex.CCTV
{
    internal sealed class MapsetList : List<RCMapset>
    {
        public MapsetList() : base() { }
        /// <summary>
        /// ListMapsets sizes the filtered list to the full mapset count, an upper bound on its
        /// result.
        /// </summary>
        public MapsetList(int capacity) : base(capacity) { }
        public MapsetList(IEnumerable<RCMapset> collection) : base(collection) { }
    }

    internal class MapObjectList : List<RCMapObject>
    {
        public MapObjectList() : base() { }
    }
}
