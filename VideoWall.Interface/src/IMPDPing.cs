namespace VideoWall
{
  /// <summary>
  /// interface required by module desiring to keep track of running MPD backend
  /// </summary>
  public interface IMPDPing : IMPDModule
  {
    /// <summary>
    /// client calls it to indicate its existence
    /// </summary>
    void Ping();

    /// <summary>
    /// returns the current status of the player.
    /// client indictates if a snapshot should be made.
    /// </summary>
    /// <param name="capture">true if a snapshot is required, false otherwise.</param>
    /// <returns>the current status</returns>
    MPDStatus GetStatus(bool capture);
  }
}
