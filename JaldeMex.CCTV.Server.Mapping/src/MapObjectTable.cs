using System;
using System.Collections.Generic;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// A table which maps map object id's to map object instances
    /// </summary>
    internal class MapObjectTable : Dictionary<String, RCMapObject>
    {
        /// <summary>
        /// Initializes a new instance
        /// </summary>
        public MapObjectTable() : base() { }
    }
}
