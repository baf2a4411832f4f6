using System;
using System.Windows.Forms;
using JALRINEX.DraviVexSuite.ClientUI;
using Xunit;

namespace DraviVexSuite.Tests.ClientUI
{
	/// <summary>
	/// The playback toolbar as a viewer builds it: its speed slider and its transport controls
	/// before any video is connected.
	/// </summary>
	public class PlaybackToolbarTests
	{
		[Fact]
		public void Toolbar_StartsAtNormalSpeed_WithTransportShutUntilAViewerPlays()
		{
			using (Form host = new Form())
			using (PlaybackToolbar toolbar = new PlaybackToolbar(null))
			{
				host.Controls.Add(toolbar);
				host.Show();
				Application.DoEvents();

				// Nine speed positions, one step a page, starting at position 4 (1x).
				TrackBar speed = toolbar.SpeedSlider;
				Assert.Equal(0, speed.Minimum);
				Assert.Equal(8, speed.Maximum);
				Assert.Equal(4, speed.Value);
				Assert.Equal(1, speed.LargeChange);

				// Idle: the transport buttons sit in a hidden, disabled panel and no tab can be used.
				Control[] transport = { toolbar.ButtonPlayForward, toolbar.ButtonPlayReverse, toolbar.ButtonStopPause,
					toolbar.ButtonSkipBack, toolbar.ButtonSkipForward, toolbar.ButtonStepForward, toolbar.ButtonStepBack };
				foreach (Control button in transport)
				{
					Assert.False(button.Parent.Enabled);
					Assert.False(button.Parent.Visible);
				}
				foreach (string tab in new[] { "m_tabLive", "m_tabPtz", "m_tabPlay" })
					Assert.False(toolbar.Controls[tab].Enabled);

				// The go-to-date picker takes no date before its minimum.
				toolbar.SelectedDateTime = DateTime.MinValue;
				Assert.Equal(DateTimePicker.MinimumDateTime, toolbar.SelectedDateTime);
				DateTime when = new DateTime(2021, 5, 4, 3, 2, 1);
				toolbar.SelectedDateTime = when;
				Assert.Equal(when, toolbar.SelectedDateTime);

				toolbar.SynchronisedPlayback = true;
				Assert.True(toolbar.SynchronisedPlayback);
				host.Close();
			}
		}
	}
}
