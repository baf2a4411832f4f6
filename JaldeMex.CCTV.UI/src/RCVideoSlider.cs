using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// Time slider beside a viewer's playback. RCVideoPicker sets how much time it spans when a
    /// picked time is jumped to.
    /// </summary>
    public class RCVideoSlider : TrackBar
    {
        private TimeSpan m_durationToDisplay = TimeSpan.Zero;

        /// <summary>
        /// Duration the slider spans; zero means no limit.
        /// </summary>
        [Browsable(true)]
        [Category("Behavior")]
        public TimeSpan DurationToDisplay
        {
            get { return m_durationToDisplay; }
            set { m_durationToDisplay = value; }
        }
    }
}
