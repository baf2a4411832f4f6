using System;
using System.Drawing;
using System.Windows.Forms;

using JaldeMex.CCTV.Client;

namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// A device configuration control that RCConfigCtrlFactory creates by the type named in a
    /// device's "local://" config URL and shows in the form it is given.
    /// </summary>
    public interface IRCConfigCtrl
    {
        /// <summary>The device to configure.</summary>
        string DeviceID { get; set; }

        /// <summary>The logged in client the control configures the device through.</summary>
        void SetClient(RCServerClient client);

        Color BorderColor { get; set; }
        int BorderSize { get; set; }
        FlatStyle FlatStyle { get; set; }
        Color MouseDownBackColor { get; set; }
        Color MouseOverBackColor { get; set; }
    }
}
