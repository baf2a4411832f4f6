using System;

namespace VideoWall
{
  /// <summary>
  /// basic interface for MPD backend modules
  /// </summary>
  public interface IMPDModule
  {
    /// <summary>
    /// name of the module
    /// </summary>
    String Name { get; }

    /// <summary>
    /// description of the module
    /// </summary>
    String Description { get; }

    /// <summary>
    /// starts the module
    /// </summary>
    void Start();

    /// <summary>
    /// stops the module
    /// </summary>
    void Stop();

    /// <summary>
    /// true if the module is started, false otherwise
    /// </summary>
    bool Started { get; }
  }
}
