using System;

namespace VideoWall
{
  /// <summary>
  /// encapsulates the status of MPD
  /// </summary>
  [Serializable]
  public struct MPDStatus
  {
    #region Class Members

    /// <summary>
    /// The name of the MPD project.
    /// </summary>
    public string Name;

    /// <summary>
    /// Description of the Project.
    /// </summary>
    public string Description;

    /// <summary>
    /// Current layout of the MPD
    /// </summary>
    public MPDLayout CurrentLayout;

    /// <summary>
    /// status of each view
    /// </summary>
    public MPDViewStatus[] ActiveViewStatus;

    #endregion

    #region Constructors

    /// <summary>
    /// constructor for MPDStatus
    /// </summary>
    /// <param name="name">The name of the project</param>
    /// <param name="desc">The description of the project</param>
    /// <param name="layout">the current layout</param>
    /// <param name="views">the current status of each active view</param>
    public MPDStatus(string name, string desc, MPDLayout layout, MPDViewStatus[] views)
    {
      // Stores the view array by reference and does not copy it.
      Name = name;
      Description = desc;
      CurrentLayout = layout;
      ActiveViewStatus = views;
    }

    #endregion
  }
}
