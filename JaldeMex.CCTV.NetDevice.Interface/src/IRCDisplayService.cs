using System;
using JaldeMex.CCTV.Layout;

namespace JaldeMex.CCTV.NetDevice
{
	/// <summary>An interface for controlling the display of live video over one or more channels for external viewing.</summary>
	public interface IRCDisplayService: IRCDeviceSource, IRCNetDevService
	{
		/// <summary>
		/// Determines whether the layout of the display service can be changed.
		/// This may be false for devices like physically backed <see cref="IRCOutputService"/>.
		/// </summary>
		/// <value>
		/// true if this instance can change layout; otherwise, false.
		/// </value>
		bool CanChangeLayout { get; }

		/// <summary>
		/// Determines whether the specified layouts are equal.
		/// </summary>
		/// <param name="layout1">The layout1.</param>
		/// <param name="layout2">The layout2.</param>
		/// <returns>
		///   <c>true</c> if the specified layouts are equal; otherwise, <c>false</c>.
		/// </returns>
		bool isLayoutSame(RCLayout layout1, RCLayout layout2);

		/// <summary>Sets the layout of this display independent from the devices it is showing.</summary>
		/// Synchronous standin for <see cref="IRCDisplayService.BeginSetLayout"/>
		/// <param name="layout">Describes the windows and where they should appear.</param>
		/// <remarks>The DeviceCount property indicates the length of the output list that should be supplied.</remarks>
		IAsyncResult BeginSetLayout(RCLayout layout, AsyncCallback callback, object asyncState);
		/// <summary>
		/// Blocking counterpart of BeginSetLayout and EndSetLayout; it takes the same layout
		/// argument without the callback or state.
		/// </summary>
		void SyncSetLayout(RCLayout layout);
		/// <summary>Ends a BeginSetLayout call.</summary>
		/// <param name="asyncResult">AsyncResult object from the associated <see cref="IRCDisplayService.BeginSetLayout"/> call.</param>
		void EndSetLayout(IAsyncResult asyncResult);

		/// <summary>Request a list of layouts you can use in SetLayout.</summary>
		/// Synchronous standin for <see cref="IRCDisplayService.BeginGetLayouts"/>
		/// <returns>An array of RCLayout, one for each possible layout.</returns>
		IAsyncResult BeginGetLayouts(AsyncCallback callback, object asyncState);
		/// <summary>
		/// Blocking counterpart of the BeginGetLayouts and EndGetLayouts pair; it returns the same
		/// array that EndGetLayouts would return.
		/// </summary>
		RCLayout[] SyncGetLayouts();
		/// <summary>Ends a BeginGetLayouts call.</summary>
		/// <param name="asyncResult">AsyncResult object from the associated <see cref="IRCDisplayService.BeginGetLayouts"/> call.</param>
		/// <returns>An array of RCLayout, one for each possible layout.</returns>
		RCLayout[] EndGetLayouts(IAsyncResult asyncResult);

		/// <summary>Returns the current layout.</summary>
		/// Synchronous standin for <see cref="IRCDisplayService.BeginGetCurrentLayout"/>
		/// <returns>The current layout as a <see cref="JaldeMex.CCTV.Layout.RCLayout"/>.</returns>
		IAsyncResult BeginGetCurrentLayout(AsyncCallback callback, object asyncState);
		/// <summary>
		/// Blocking counterpart of the BeginGetCurrentLayout and EndGetCurrentLayout pair.
		/// </summary>
		RCLayout SyncGetCurrentLayout();
		/// <summary>Ends a BeginGetCurrentLayout call.</summary>
		/// <param name="asyncResult">AsyncResult object from the associated <see cref="IRCDisplayService.BeginGetCurrentLayout"/> call.</param>
		/// <returns>The current layout as a <see cref="JaldeMex.CCTV.Layout.RCLayout"/>.</returns>
		RCLayout EndGetCurrentLayout(IAsyncResult asyncResult);

		/// <summary> Determines if the specified device can be rendered in a window.</summary>
		/// <param name="device">Device, usually from the application's internal cache.</param>
		bool CanDisplayDevice(RCDevice device);

		/// <summary>Returns the media device object of the given index in a window of the layout.</summary>
		/// Synchronous standin for <see cref="IRCDisplayService.BeginGetCurrentDevice"/>
		/// <param name="index">The index of the device to get.</param>
		/// <returns>An RCDevice object containing information about the device of the specified index.</returns>
		IAsyncResult BeginGetCurrentDevice(int index, AsyncCallback callback, object asyncState);
		/// <summary>
		/// Blocking counterpart of BeginGetCurrentDevice; the index is a window position in the
		/// current layout.
		/// </summary>
		RCDevice SyncGetCurrentDevice(int index);
		/// <summary>Ends a BeginGetCurrentDevice call.</summary>
		/// <param name="asyncResult">AsyncResult object from the associated <see cref="IRCDisplayService.BeginGetCurrentDevice"/> call.</param>
		/// <returns>An RCDevice object containing information about the device of the specified index.</returns>
		RCDevice EndGetCurrentDevice(IAsyncResult asyncResult);

		/// <summary>Captures a snapshot of the media at the given index with the current layout.</summary>
		/// Synchronous standin for <see cref="IRCDisplayService.BeginGetSnapshot"/>
		/// <param name="index">The index of the window to get a snapshot of.</param>
		/// <returns>A byte array representing an image stored in BMP format.</returns>
		IAsyncResult BeginGetSnapshot(int index, AsyncCallback callback, object asyncState);
		/// <summary>
		/// Blocking counterpart of BeginGetSnapshot; it returns the BMP bytes directly.
		/// </summary>
		byte[] SyncGetSnapshot(int index);
		/// <summary>Ends a BeginGetSnapshot call.</summary>
		/// <param name="asyncResult">AsyncResult object from the associated <see cref="IRCDisplayService.BeginGetSnapshot"/> call.</param>
		/// <returns>A byte array representing an image stored in BMP format.</returns>
		byte[] EndGetSnapshot(IAsyncResult asyncResult);

		/// <summary>Sets the media to be displayed in the given index with the current layout. </summary>
		/// Synchronous standin for <see cref="IRCDisplayService.BeginConnect"/>
		/// <param name="index">The index of the window in which to set media.</param>
		/// <param name="mediaSource">The source of the media to be displayed.</param>
		/// <remarks>This function does NOT change the layout on this display it uses the current layout.</remarks>
		IAsyncResult BeginConnect(int index, RCDevice mediaSource, AsyncCallback callback, object asyncState);
		/// <summary>
		/// Blocking counterpart of BeginConnect; like the async form, it keeps the current layout,
		/// so the index must be valid within that layout.
		/// </summary>
		void SyncConnect(int index, RCDevice mediaSource);
		/// <summary>Ends a BeginConnect call.</summary>
		/// <param name="asyncResult">AsyncResult object from the associated <see cref="IRCDisplayService.BeginConnect"/> call.</param>
		void EndConnect(IAsyncResult asyncResult);

		/// <summary>Terminates a connection </summary>
		/// Synchronous standin for <see cref="IRCDisplayService.BeginDisconnect"/>
		/// <param name="index">The index of the window in which to end a media connection.</param>
		IAsyncResult BeginDisconnect(int index, AsyncCallback callback, object asyncState);
		/// <summary>
		/// Blocking counterpart of BeginDisconnect; it ends the media connection in the given
		/// window only.
		/// </summary>
		void SyncDisconnect(int index);
		/// <summary>Ends a BeginDisconnect call.</summary>
		/// <param name="asyncResult">AsyncResult object from the associated <see cref="IRCDisplayService.BeginDisconnect"/> call.</param>
		void EndDisconnect(IAsyncResult asyncResult);

	}
}
