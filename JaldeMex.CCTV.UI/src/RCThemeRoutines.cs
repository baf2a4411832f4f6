/*
 * Declares P/Invoke wrappers for the Windows visual-styles API in uxtheme.dll, plus a string-keyed
 * table of ListViewItems. A theme handle from OpenThemeData feeds the Draw calls and is released
 * with CloseThemeData.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace JaldeMex.CCTV.UI
{
	/// <summary>
	/// Uxtheme.dll routines
	/// These functions are used to APPEARANCE Render the Dotnet
	/// Controls with XP Look
	/// </summary>
    internal sealed class RCThemeRoutines
	{
		// UXTHEME.DLL Wrapper
		// 
		[DllImport ("uxtheme.dll")] 
		public static extern int IsThemeActive();

		/// <summary>
		/// Returns IntPtr.Zero when no theme data matches the class list, so check it before
		/// drawing.
		/// </summary>
		[DllImport ("uxtheme.dll")] 
		public static extern IntPtr OpenThemeData(IntPtr hWnd, [MarshalAs(UnmanagedType.LPTStr)] string classList);

		[DllImport ("uxtheme.dll")] 
		public static extern void CloseThemeData(IntPtr hTheme);

		/// <summary>
		/// The part and state ids pick which themed element and visual state gets painted into
		/// rect.
		/// </summary>
		[DllImport ("uxtheme.dll")] 
		public static extern void DrawThemeBackground(IntPtr hTheme, IntPtr hDC, Int32 partId, Int32 stateId, ref RECT rect, ref RECT clipRect);

		[DllImport ("uxtheme.dll")] 
		public static extern void DrawThemeEdge(IntPtr hTheme, IntPtr hDC, Int32 partId, Int32 stateId, ref RECT destRect, UInt32 edge, UInt32 flags, ref RECT contentRect);

		[DllImport ("uxtheme.dll")] 
		public static extern void DrawThemeIcon(IntPtr hTheme, IntPtr hDC, Int32 partId, Int32 stateId, ref RECT rect, IntPtr hIml, Int32 imageIndex);

		/// <summary>
		/// A charCount of -1 tells the API the text is null-terminated.
		/// </summary>
		[DllImport ("uxtheme.dll")] 
		public static extern void DrawThemeText(IntPtr hTheme, IntPtr hDC, Int32 partId, Int32 stateId, [MarshalAs(UnmanagedType.LPTStr)] string text, Int32 charCount, UInt32 textFlags, UInt32 textFlags2, ref RECT rect);

		[DllImport ("uxtheme.dll")] 
		public static extern void DrawThemeParentBackground(IntPtr hWnd, IntPtr hDC, ref RECT rect);

		[DllImport ("uxtheme.dll")] 
		public static extern void SetWindowTheme(IntPtr hWnd, [MarshalAs(UnmanagedType.LPWStr)] string subAppName, [MarshalAs(UnmanagedType.LPWStr)] string subIdList);
	}

    /// <summary>
    /// Adding a duplicate key with Add throws ArgumentException, while the indexer overwrites the
    /// existing item.
    /// </summary>
    internal sealed class ListViewItemTable : Dictionary<string, System.Windows.Forms.ListViewItem>
    { }
}
