/*
 * Declares the contracts for clickable map objects: each applet reports its kind and ID and raises
 * Click and DoubleClick, alarms add an active flag and an alarm ID, and cameras add highlighting.
 */
using System;
using System.Drawing;

namespace JaldeMex.CCTV.MapControls
{
    public enum RCMapControlType
    {
        Base,
        Alarm,
        Camera,
    }

    public interface IRCMapApplet
    {
        RCMapControlType ControlType { get; }
        string ObjectID { get; }

        event EventHandler Click;
        event EventHandler DoubleClick;
    }

    public interface IRCMapAlarm : IRCMapApplet
    {
        bool Active { get; set; }
        string AlarmID { get; set; }
    }

    public interface IRCMapCamera : IRCMapApplet
    {
        void ClearHighlight();

        void Highlight(Color color, float width);
    }
}
