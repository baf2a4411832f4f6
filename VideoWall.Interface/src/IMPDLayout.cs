using System;
using System.Drawing;

namespace VideoWall
{
  /// <summary>
  /// This is the basic interface for layout control in MPD
  /// </summary>
  public interface IMPDLayout : IMPDModule
  {
		/// <summary>
		/// gets the current layout of the MPD
		/// </summary>
		MPDLayout GetLayout();

		/// <summary>
		/// gets all available view layouts
		/// </summary>
		MPDLayout[] GetLayouts();

		/// <summary>
		/// gets the named layout
		/// </summary>
		/// <param name="name">Layout name</param>
		MPDLayout GetLayout(string name);

		/// <summary>
		/// returns the set of physical screens
		/// </summary>
		Rectangle[] GetScreens();

		/// <summary>
		/// sets the layouts to the given collection of layouts.
		/// </summary>
		/// <param name="layouts">Array of MPDLayout</param>
		void SetLayouts(MPDLayout[] layouts);

		/// <summary>
		/// sets the view layout to the one indicated.
		/// </summary>
		/// <param name="layout">The layout to switch to.</param>
		void SetLayout(MPDLayout layout);

		/// <summary>
		/// sets the view layout to the one indicated.
		/// </summary>
		/// <param name="name">The name of the layout from the available layouts to switch to.</param>
    void SetLayout(string name);

    /// <summary>
    /// get the video device to which the view is connected currently
    /// </summary>
    /// <param name="view">view index</param>
    /// <returns>MPDDevice of the current device</returns>
    MPDDevice GetCurrentDevice(int view);

		/// <summary>
		/// returns the index to the current vacant view
		/// </summary>
		/// <returns>view index</returns>
		int GetVacantView();

		/// <summary>
		/// returns the total number of views
		/// </summary>
		/// <returns>total number of views</returns>
		int GetTotalViews();

		/// <summary>
		/// returns the total number of views active
		/// </summary>
		/// <returns>active number of views</returns>
			int GetActiveViews();

    /// <summary>
    /// returns a snapshot of the given view.
    /// </summary>
		/// <param name="view">the index of the view to snapshot.</param>
    /// <returns>the snapshot of the view.</returns>
    byte[] GetSnapshot(int view);

    /// <summary>
    /// finds the view currently containing the given device
    /// </summary>
    /// <param name="device">device whose view index is needed</param>
    /// <returns>index of the view currently controlling 'device'</returns>
    int FindViewContaining(MPDDevice device);
  }
}
