using System;

namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// A view that the RCViewController creates, loans out and places in view ports.
    /// </summary>
    public interface IRCView
    {
        bool ControlAspect { get; set; }
        void Hide();
        void Show();
        void Highlight(IRCView view);
        bool IsAvailable { get; }
        string CurrentResourceID { get; }
        event EventHandler Selected;
        event RCUnhandledOpHandler UnhandledOperation;
        AuthActionHandler AuthAction { set; }
        void Standdown();
        Guid ViewID { get; }
        string Name { get; }
        Guid GroupID { get; set; }
        string ViewType { get; }
        void Process(RCOperationEventArgs e);
        bool CanProcess(RCOperationEventArgs e, out bool visualRequired);
    }
}
