namespace JaldeMex.CCTV.Server.Store
{
    /// <summary>
    /// Provides facilities for storing and retrieving PelviVel map objects.
    /// </summary>
    public interface IRCMapStore
        : IRCServerStore
    {
        // -- map file locations -- //

        string MapRootFolder { get; }
        string MapArchiveFolder { get; }

        // -- Mapsets -- //

        RCMapset GetMapset(string mapsetID);
        RCMapset[] GetMapsetsByName(string mapsetName, bool ignoreCase);

        void AddMapset(RCMapset mapset);
        void DeleteMapset(string mapsetID);
        void UpdateMapset(RCMapset mapset);

        RCMapset[] ListMapsets();
    }
}
