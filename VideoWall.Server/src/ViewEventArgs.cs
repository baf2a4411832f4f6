using System;

namespace VideoWall.Server
{
    class ViewEventArgs : EventArgs
    {
        public ViewEventType Type { get; set; }

        public ViewEventArgs()
        {
            Type = ViewEventType.Selected;
        }

        public ViewEventArgs(ViewEventType type)
        {
            Type = type;
        }
    }
}
