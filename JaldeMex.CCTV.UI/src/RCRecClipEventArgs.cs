using System;

namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// Handles a clip event of RCClipQueryView (clicked, double clicked, selected).
    /// </summary>
    public delegate void RCRecClipEventHandler(object sender, RCRecClipEventArgs e);

    /// <summary>
    /// Carries the clip an RCClipQueryView event is about.
    /// </summary>
    public sealed class RCRecClipEventArgs : EventArgs
    {
        private RCRecClip m_clip;

        public RCRecClipEventArgs(RCRecClip clip)
        {
            m_clip = clip;
        }

        public RCRecClip Clip
        {
            get { return m_clip; }
        }
    }
}
