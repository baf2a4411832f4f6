/*
 * Declares the delegate for device tree selection events and an internal enum of Win32 keyboard
 * and mouse message codes.
 */
using System.Windows.Forms;
using JaldeMex.CCTV;

namespace JALRINEX.DraviVexSuite.Manager
{
    /// <summary>
    /// Delagate for handling device tree events.
    /// </summary>
    public delegate void DeviceTreeSelectionHandler(object sender, DeviceTreeSelectionArgs args);

    internal enum Win32Message
    {
        /// <summary>
        /// WM_KEYFIRST shares 0x100 with WM_KEYDOWN and marks the start of the keyboard range, so
        /// converting 0x100 back to this enum may give either name.
        /// </summary>
        WM_KEYFIRST = 0x100,
        WM_KEYDOWN = 0x100,
        WM_KEYUP = 0x101,
        WM_CHAR = 0x102,
        WM_DEADCHAR = 0x103,
        WM_SYSKEYDOWN = 0x104,
        WM_SYSKEYUP = 0x105,
        WM_SYSCHAR = 0x106,
        WM_SYSDEADCHAR = 0x107,

        /// <summary>
        /// WM_MOUSEFIRST likewise equals WM_MOUSEMOVE at 0x200, the start of the mouse range.
        /// </summary>
        WM_MOUSEFIRST = 0x200,
        WM_MOUSEMOVE = 0x200,
        WM_LBUTTONDOWN = 0x201,
        WM_LBUTTONUP = 0x202,
        WM_LBUTTONDBLCLK = 0x203,
        WM_RBUTTONDOWN = 0x204,
        WM_RBUTTONUP = 0x205,
        WM_RBUTTONDBLCLK = 0x206,
        WM_MBUTTONDOWN = 0x207,
        WM_MBUTTONUP = 0x208,
        WM_MBUTTONDBLCLK = 0x209,
        WM_MOUSEWHEEL = 0x20A
    }
}
