using System;
using JaldeMex.CCTV;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Client
{
    /// <summary>Event args for an RCMapClient event.</summary>
    public sealed class RCMapClientEventArgs : EventArgs
    {
        private string m_mapsetID;

        /// <summary>
        /// Internal so only this assembly raises map events; an empty mapset ID is rejected up
        /// front.
        /// </summary>
        internal RCMapClientEventArgs(string mapsetID)
        {
            ParamCheck.NotNullOrEmpty(mapsetID);
            m_mapsetID = mapsetID;
        }

        /// <summary>The ID of the mapset affected by the event.</summary>
        public string MapsetID
        {
            get { return m_mapsetID; }
        }

    }
}
