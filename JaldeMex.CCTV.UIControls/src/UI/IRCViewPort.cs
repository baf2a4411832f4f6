using System;
using System.Windows.Forms;

namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// A control that hosts views in the slots of a layout.
    /// </summary>
    public interface IRCViewPort
    {
        string DefaultType { get; }
        int ViewCount { get; }
        int ViewTotal { get; }
        IRCView[] Views { get; }
        VPLayout[] Layouts { get; }
        void SetView(int index, IRCView view);
        IRCView GetView(int index);
        void SetLayout(VPLayout layout);
        VPLayout GetLayout();
        int Spot { get; set; }
        event ControlEventHandler ControlRemoved;
        event EventHandler LayoutChanged;
    }
}
