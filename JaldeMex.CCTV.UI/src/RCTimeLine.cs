/*
 * Draws a playback timeline for a CCTV viewer: a one-day, one-hour or ten-minute window with tick
 * labels, recording bars, gap spans, event spans and a position marker. The viewer set through
 * Viewer raises connection and playback notifications, and playback actions start or stop a
 * WinForms timer. Each timer tick reads the viewer's absolute position, repaints, and moves the
 * window when the marker leaves it. Recording tags for the visible window are fetched by an
 * asynchronous delegate call, and a lock plus a fresh refresh token per request ensure only the
 * newest query fills the gap and event lists that OnPaint copies. Dragging converts pixels to
 * times and asks the viewer to seek, while the wheel zooms between the three window sizes.
 */
namespace JaldeMex.CCTV.UI {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Threading;
	using System.Drawing.Drawing2D;

	using Galvoza.NetMedEx.Utility;

	using JaldeMex.CCTV.Client;

	public class RCTimeLine : RCDeviceControl {
		#region Declarations & Implementations

		private IContainer components;
		private System.Windows.Forms.Timer	m_positionQueryTimer;
		private ToolTip m_toolTip;

		const int POSITION_POLL_INTERVAL = 300;
		const int MARKER_THICKNESS = 2;

		/// <summary>
		/// True from a left press until release. While set, timer polling leaves the position alone
		/// and OnPaint draws the drag marker instead of the polled one.
		/// </summary>
		private bool m_draggingMarker = false;
		/// <summary>
		/// True while an asynchronous seek is pending. Non-forced SetPosition calls are skipped
		/// while it is set, and OnPositionSet clears it.
		/// </summary>
		private bool m_isSettingPos = false;
		/// <summary>
		/// When true, a polled position outside the window moves the window to that position's day.
		/// Manual navigation clears it so browsing is not undone; a polled position back inside the
		/// window sets it again.
		/// </summary>
		private bool m_fKeepMarkerInWindow = true;
		private Point m_dragMarkerPos = Point.Empty;

		private RCViewer m_viewer = null;
		private DateTime m_startDateTime = DateTime.MinValue;
		private DateTime m_endDateTime = DateTime.MaxValue;
		private DateTime m_curWindowDate = DateTime.MinValue;
		/// <summary>
		/// Left edge of the visible window in local time. Every x coordinate is an offset from it,
		/// and RefreshTags converts it to UTC for queries.
		/// </summary>
		private DateTime m_curWindowStart = DateTime.MinValue.Date;
		/// <summary>
		/// m_winDuration and m_curWindowDuration are always changed together, and the enum value is
		/// the window length in milliseconds.
		/// </summary>
		private WindowDuration m_winDuration = WindowDuration.DAY;
		private TimeSpan m_curWindowDuration = TimeSpan.FromMilliseconds((long)WindowDuration.DAY);
		private DateTime m_curPosition = DateTime.MinValue;
		private TimeSpan m_curDuration = TimeSpan.Zero;
		private Image	m_markPos = null;			// position marker
		private Image	m_markEvent = null;			// event marker
		private Image	m_markRec = null;			// recording marker
		private Image	m_trackLine = null;			// track line

		private Color m_backStart = Color.FromArgb(173, 183, 194);
		private Color m_backEnd = Color.FromArgb(163, 173, 184);
		private Color m_foreColor = Color.FromArgb(173, 183, 194);
		private Color m_textColor = Color.LightCyan;
		private Color m_disableColor = Color.DarkGray;

		private Brush m_recColor = Brushes.Blue;
		private Brush m_recEventColor = Brushes.Yellow;
		private Brush m_recGapColor = null;
		/// <summary>
		/// Replaced on every DoRefreshTags. A query started with an older token drops its results
		/// instead of overwriting newer lists.
		/// </summary>
		private string m_strRefreshToken = null;
		private Dictionary<string, Brush> m_recEventColors = new Dictionary<string, Brush>();

		private int m_trackHeight = 8;
		/// <summary>
		/// Tags for the current window, filled by QueryTags on a worker thread and copied by
		/// OnPaint. Both lists are guarded by m_tagLock.
		/// </summary>
		private List<RCRecTag> m_gapTags = new List<RCRecTag>();
		private List<RCRecTag> m_evtTags = new List<RCRecTag>();

		/// <summary>
		/// Remembers the requested timer state, so OnLoad can start a timer whose start arrived
		/// before the window handle existed.
		/// </summary>
		private bool m_timerRunning = false;

		SafeLock m_tagLock = new SafeLock();
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCTimeLine));
			this.m_positionQueryTimer = new System.Windows.Forms.Timer(this.components);
			this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// m_positionQueryTimer
			// 
			this.m_positionQueryTimer.Interval = 400;
			this.m_positionQueryTimer.Tick += new System.EventHandler(this.OnPositionQueryTimer);
			// 
			// RCTimeLine
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "RCTimeLine";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaint);
			this.ResumeLayout(false);

		}
		#endregion

		#region Notifications

		/// <summary>
		/// Events from other viewers are ignored. Connect, play, resume, pause, position and step
		/// actions keep polling running, while disconnect, stop and any other action stop it.
		/// </summary>
		private void PlaybackNotificationHandler(object viewer, PlaybackInfoEventArgs playbackArgs) {
			// Notifications can arrive off the UI thread. They are re-posted with BeginInvoke and
			// the method returns, because the timer must be touched on the UI thread.
			if (this.InvokeRequired) {
				this.BeginInvoke(new SyncPlaybackHandler(PlaybackNotificationHandler), new object[] { viewer, playbackArgs });
				return;
			}

			try {
				if (viewer != null && viewer == this.Viewer) {
					switch (playbackArgs.Action) {
						case PlayAction.Disconnect:
							this.QueryTimerStop();
							break;
						case PlayAction.Stop:
							QueryTimerStop();
							break;

						case PlayAction.Connect:
						case PlayAction.Play:
						case PlayAction.Resume:
						case PlayAction.Pause:
						case PlayAction.PositionAbsolute:
						case PlayAction.PositionRelative:
						case PlayAction.StepForward:
						case PlayAction.StepBackward:
							this.QueryTimerStart();
							break;

						default:
							this.QueryTimerStop();
							break;
					}
				}
			} catch (Exception) { }
		}

		private void QueryTimerStart() {
			if (this.InvokeRequired) {
				this.BeginInvoke(new ThreadStart(QueryTimerStart));
				return;
			}

			// The timer is only started once a handle exists. The flag is still set so OnLoad can
			// start it later.
			if (this.IsHandleCreated && !m_positionQueryTimer.Enabled) {
				m_positionQueryTimer.Start();
			}
			m_timerRunning = true;
		}

		private void QueryTimerStop() {
			if (this.InvokeRequired) {
				this.BeginInvoke(new ThreadStart(QueryTimerStop));
				return;
			}

			if (this.IsHandleCreated && m_positionQueryTimer.Enabled) {
				m_positionQueryTimer.Stop();
			}
			m_timerRunning = false;
		}

		private void QueryTimerRestart() {
			if (this.InvokeRequired) {
				this.BeginInvoke(new ThreadStart(QueryTimerRestart));
				return;
			}

			// Stopping first and then starting resets the tick countdown, so the next poll comes a
			// full interval after the restart.
			if (this.IsHandleCreated) {
				if (m_positionQueryTimer.Enabled) {
					m_positionQueryTimer.Stop();
				}
				m_positionQueryTimer.Start();
			}
			m_timerRunning = true;
		}

		private void QueryTimerFinalise() {
			if (this.InvokeRequired) {
				this.BeginInvoke(new ThreadStart(QueryTimerFinalise));
				return;
			}

			// Besides stopping, this detaches the Tick handler so no poll runs while the control
			// is being disposed.
			QueryTimerStop();
			m_positionQueryTimer.Tick -= new EventHandler(OnPositionQueryTimer);
		}

		/// <summary>
		/// Window lengths in milliseconds: 86,400,000 for a day, 3,600,000 for an hour, and 600,000
		/// for ten minutes. They are cast to long to build TimeSpans and to snap zoom positions.
		/// </summary>
		enum WindowDuration : long {
			DAY = (1000 * 60 * 60 * 24),
			HOUR = (1000 * 60 * 60),
			MINS10 = (1000 * 60 * 10)
		}

		#endregion Notifications

		public RCTimeLine()
			: base() {
			// OnPaint fills the whole client area itself, so double-buffered user painting avoids
			// flicker. ResizeRedraw repaints on resize so the pixel scale follows the new Width.
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			this.UpdateStyles();

			InitializeComponent();
		}

		private void OnConnected(object sender, System.EventArgs e) {
			if (this.InvokeRequired) { 
				this.BeginInvoke(new EventHandler(OnConnected), new object[]{sender, e});
				return;
			}
			// Session bounds are converted to local time because all window arithmetic is in local
			// time.
			m_startDateTime = m_viewer.StartTimeUtc.ToLocalTime();
			m_endDateTime = m_viewer.EndTimeUtc.ToLocalTime();

			// The window resets to the whole calendar day containing the session start, and the
			// tags for that day are then requested.
			m_curWindowDate = m_startDateTime.Date;
			m_curWindowStart = m_startDateTime.Date;
			m_curWindowDuration = TimeSpan.FromHours(24);
			m_winDuration = WindowDuration.DAY;

			DoRefreshTags();
		}

		private void OnDisconnected(object sender, System.EventArgs e) {
			if (this.InvokeRequired) {
				this.BeginInvoke(new EventHandler(OnDisconnected), new object[] { sender, e });
				return;
			}
			QueryTimerStop();
		}

		private delegate void DoRepaint();

		#region Mouse events

		protected override void OnMouseDown(MouseEventArgs e) {
			// The current cursor position is used rather than e.Location; both are client
			// coordinates.
			Point p = this.PointToClient(System.Windows.Forms.Control.MousePosition);

			if (m_viewer != null && this.ClientRectangle.Contains(p)) {
				switch (e.Button) {
					case MouseButtons.Left:
						// Only starts the drag. The seek is sent from OnMouseMove and OnMouseUp.
						m_draggingMarker = true;
						m_dragMarkerPos = p;
						Cursor.Current = Cursors.Hand;
						break;
				}
			}

			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			Point p = this.PointToClient(System.Windows.Forms.Control.MousePosition);

			if (m_viewer != null) {
				switch (e.Button) {
					case MouseButtons.Left:
						m_draggingMarker = false;
						Cursor.Current = Cursors.Arrow;
						// A forced seek sends the drop position even if a seek issued during the
						// drag is still pending.
						SetPosition(true);
						break;
				}
			}

			base.OnMouseUp(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e) {
			Point p = this.PointToClient(System.Windows.Forms.Control.MousePosition);

			if (this.ClientRectangle.Contains(p)) {
				// Deltas between -2 and 2 are ignored; a normal wheel notch is 120.
				if (e.Delta > 2) {
					// Zoom in
					TimeSpan oldTime = XPosToTimeSpan(p.X);
					long remainder = 0;
					long nSmoothDuration = 0;

					switch (m_winDuration) {
						case WindowDuration.MINS10:
							return;

						case WindowDuration.HOUR:
							m_winDuration = WindowDuration.MINS10;
							break;

						case WindowDuration.DAY:
							m_winDuration = WindowDuration.HOUR;
							break;
					}

					m_curWindowDuration = TimeSpan.FromMilliseconds((long)m_winDuration);

					// The offset is snapped down to a multiple of the new length. For example, in
					// a day window a cursor at 14:35 gives 52,500,000 / 3,600,000 = 14, so the
					// hour window starts at 14:00. From that hour, a cursor at 14:37 gives
					// 2,220,000 / 600,000 = 3, so the new window starts at 14:30.
					nSmoothDuration = Math.DivRem((long)oldTime.TotalMilliseconds, (long)m_winDuration, out remainder);
					TimeSpan newMinute = TimeSpan.FromMilliseconds(nSmoothDuration * (long)m_winDuration);
					m_curWindowStart = m_curWindowStart.Add(newMinute);

					// No tag refresh is needed on zoom in, because the lists already hold the tags
					// queried for the wider window that contains the new one.
					m_fKeepMarkerInWindow = false;
					Repaint();
				} else if (e.Delta < -2) {
					// Zoom out
					switch (m_winDuration) {
						case WindowDuration.MINS10:
							m_curWindowDuration = TimeSpan.FromHours(1);
							m_winDuration = WindowDuration.HOUR;
							// Aligns to the hour, for example 14:30 becomes 14:00. Window starts
							// carry no seconds, so removing the minutes is enough.
							m_curWindowStart = m_curWindowStart.Subtract(TimeSpan.FromMinutes(m_curWindowStart.Minute));
							break;

						case WindowDuration.HOUR:
							m_curWindowDuration = TimeSpan.FromHours(24);
							m_winDuration = WindowDuration.DAY;
							m_curWindowStart = m_curWindowStart.Date;
							break;

						case WindowDuration.DAY:
							return;
					}

					m_fKeepMarkerInWindow = false;
					// Zooming out widens the window beyond the range that was queried, so the tags
					// are fetched again.
					DoRefreshTags();
					Repaint();
				}
			}

			base.OnMouseWheel(e);
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			Point p = this.PointToClient(System.Windows.Forms.Control.MousePosition);
			// Taking focus on hover lets the control receive wheel messages, which WinForms sends
			// to the focused control.
			this.Focus();

			if (m_viewer != null && m_draggingMarker) {
				switch (e.Button) {
					case MouseButtons.Left:
						// The drag point is cleared and set again only while the cursor is inside.
						// With the cursor outside, x is 0 and the seek targets the window start.
						if (m_dragMarkerPos != Point.Empty) {
							m_dragMarkerPos = Point.Empty;
						}
						Rectangle r = this.ClientRectangle;
						if (r.Contains(p)) {
							m_dragMarkerPos = p;
						}
						// A non-forced seek, so at most one seek request is pending while
						// dragging.
						SetPosition(false);
						break;
				}
			}

			if (m_viewer != null) {
				if (this.ClientRectangle.Contains(p)) {
					DateTime dtText = m_curWindowStart + XPosToTimeSpan(p.X);
					// Suppresses the tooltip while the window start is still DateTime.MinValue, as
					// it is after a new Viewer is assigned.
					if (!RCObject.IsMinDateTime(dtText)) {
						string strText = dtText.ToLocalTime().ToString("G");;
						m_toolTip.SetToolTip(this, strText);
					}
				}
			}

			base.OnMouseMove(e);
		}

		private void SetPosition(bool force) {
			if (!m_isSettingPos || force) {
				m_isSettingPos = true;
				// Maps the drag x back to a time. Times before the session start are raised to the
				// session start.
				m_curPosition = m_curWindowStart.Add(XPosToTimeSpan(m_dragMarkerPos.X));
				if (m_curPosition < m_startDateTime) {
					m_curPosition = m_startDateTime;
				}
				// The viewer takes UTC, and OnPositionSet finishes the call.
				m_viewer.BeginSetPositionAbsolute(m_curPosition.ToUniversalTime(), new AsyncCallback(OnPositionSet), null);
			}
		}

		private void OnPositionSet(IAsyncResult asyncResult) {
			if (this.InvokeRequired) {
				// The completion callback can run on a worker thread, so it is re-posted to the UI
				// thread.
				this.BeginInvoke(new AsyncCallback(OnPositionSet), new object[] { asyncResult });
			} else {
				try {
					// Seek errors are swallowed. The finally block always repaints and clears
					// m_isSettingPos so later seeks and polling can resume.
					m_viewer.EndSetPositionAbsolute(asyncResult);
				} catch { }
				finally {
					this.Repaint();
					m_isSettingPos = false;
				}
			}
		}

		#endregion

		#region Repaint events

		private void OnPaint(object sender, PaintEventArgs e) {
			Rectangle validArea = this.ClientRectangle;			
			// Returns early for a zero-sized control, where the pixel mapping has nothing to scale
			// to.
			if (validArea.Height == 0 || this.ClientRectangle.Width == 0) {
				return;
			}
			Graphics g = e.Graphics;
			LinearGradientBrush back = new LinearGradientBrush(this.ClientRectangle, m_backStart, m_backEnd, LinearGradientMode.Horizontal);

			// draw drop area
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.FillRectangle(back, this.ClientRectangle);
			back.Dispose();
			Pen p = new Pen(m_foreColor, 1);
			g.DrawRectangle(p, this.ClientRectangle);
			// One pen is reused throughout: the border colour first, then half-width grid lines in
			// the text colour, or in the disable colour when the control is disabled.
			if (this.Enabled) {
				p.Color = m_textColor;
				p.Width = 0.5f;
			} else {
				p.Color = m_disableColor;
				p.Width = 0.5f;
			}

			Font font = new Font("Arial", 8);
			DateTime curDT = m_curWindowStart;
			int nVLines = 0;
			double nVInterval = 0;

			// Tick spacing covers each window exactly: 10 lines one minute apart, 6 lines ten
			// minutes apart, or 24 lines one hour apart.
			switch (m_winDuration) {
				case WindowDuration.MINS10:
					nVLines = 10;
					nVInterval = 1;
					break;
				case WindowDuration.HOUR:
					nVLines = 6;
					nVInterval = 10;
					break;
				case WindowDuration.DAY:
					nVLines = 24;
					nVInterval = 60;
					break;
			}

			Int32 i = 0;
			for (i = 0; i < nVLines; i++) {
				// For example, with a 600 px hour window, the tick at +10 minutes lands at 10/60 ×
				// 600 = 100.
				Int32 x = TimeSpanToXPos(curDT - m_curWindowStart);
				g.DrawLine(p, x, 0, x, this.Height);

				string strTime;

				if (m_winDuration == WindowDuration.DAY) {
					strTime = curDT.Hour.ToString();
				} else {
					strTime = curDT.ToShortTimeString();
				}
				
				using (Brush tickBrush = new SolidBrush(p.Color)) {
					g.DrawString(strTime, font, tickBrush, 1 + x, 1);
				}
				curDT = curDT.AddMinutes(nVInterval);
			}
			font.Dispose();

			// A disabled control, or one in the designer, shows only the grid.
			if (!this.Enabled || this.DesignMode) {
				p.Dispose();
				return;
			}
			// cross out the time which covers gaps.
			int nOverallHeight = this.Height - m_trackHeight / 4;

			//now center the track & markers
			int nCenterY = nOverallHeight / 2;
			nCenterY += 3;
            //draw recording gap
            Brush bOldRecColor = MarkerRecColor;
            RCRecTag[] gapTags = null;
			// Marks where the last drawn recording stretch ended. It starts at the later of the
			// session start and the window start, and each gap advances it to that gap's end.
			DateTime dtCurWindowEnd = m_startDateTime;

			if (dtCurWindowEnd < m_curWindowStart) {
				dtCurWindowEnd = m_curWindowStart;
			}

			try {
				using (m_tagLock.Enter()) {
					gapTags = m_gapTags.ToArray();
				}
				// Each gap draws a recording bar up to the gap start, then, if a gap colour is
				// set, the gap itself. Gaps are taken in list order.
				foreach (RCRecTag gapTag in gapTags) {
					RCRecTagGapInfo gapInfo = gapTag.TagInformation as RCRecTagGapInfo;
					//for the recGap
					TimeSpan timeSpan = dtCurWindowEnd - m_curWindowStart;
					Int32 startPos = TimeSpanToXPos(timeSpan);
					timeSpan = gapInfo.GapStartTime.ToLocalTime() - m_curWindowStart;
					Int32 endPos = TimeSpanToXPos(timeSpan);
					DrawRec(g, startPos, nCenterY, endPos - startPos);

					// Swapping MarkerRecColor drops the cached tiles, so DrawRec builds
					// gap-coloured tiles. Restoring the colour drops them again.
					if (MarkerRecGapColor != null) {
						MarkerRecColor = MarkerRecGapColor;
						startPos = endPos;
						timeSpan = gapInfo.GapEndTime.ToLocalTime() - m_curWindowStart;
						endPos = TimeSpanToXPos(timeSpan);
						DrawRec(g, startPos, nCenterY, endPos - startPos);
						MarkerRecColor = bOldRecColor;
					}
					dtCurWindowEnd = gapInfo.GapEndTime.ToLocalTime();
				}
			} catch (Exception ex) {
				RCLog.DEBUG("RCTimeLine", "Error drawing gaps! {0}", ex);
			}

            //draw the last recording bar from end gap to the end time
			try {

				// The final bar runs from the last gap end to the session end. TimeSpanToXPos
				// clamps an end past the window to Width.
				if (dtCurWindowEnd < (m_curWindowStart + m_curWindowDuration)) {
					TimeSpan timeSpan = dtCurWindowEnd - m_curWindowStart;
					Int32 startPos = TimeSpanToXPos(timeSpan);
					timeSpan = m_endDateTime - m_curWindowStart;
					Int32 endPos = TimeSpanToXPos(timeSpan);
					DrawRec(g, startPos, nCenterY, endPos - startPos);
				}
			} catch (Exception ex) {
				RCLog.DEBUG("RCTimeLine", "Drawing last bit! {0}", ex);
			}

			//draw events
			try {

				using (m_tagLock.Enter()) {
					gapTags = m_evtTags.ToArray();
				}
				foreach (RCRecTag evtTag in gapTags) {
					RCRecTagEventInfo eventTag = evtTag.TagInformation as RCRecTagEventInfo;

					//pos
					TimeSpan timeSpan = eventTag.EventTime.ToLocalTime() - TimeSpan.FromSeconds(eventTag.PreAlarmLength) - m_curWindowStart;
					Int32 startPos = TimeSpanToXPos(timeSpan);

					//end pos
					DateTime endPosDate = eventTag.EventTime.ToLocalTime() + TimeSpan.FromSeconds(eventTag.PostAlarmLength);
					if (endPosDate > m_endDateTime) { //cap the end to the end of current time line
						endPosDate = m_endDateTime;
					}

					timeSpan = endPosDate - m_curWindowStart;
					Int32 endPos = TimeSpanToXPos(timeSpan);
					// The brush comes from the per-type map, falling back to the recording colour.
					// The finally block restores the original colour even if drawing throws.
					MarkerRecColor = GetEventBush(eventTag.EventType);
					DrawRec(g, startPos, nCenterY, endPos - startPos);
				}
			} catch (Exception ex) {
				RCLog.DEBUG("RCTimeLine", "Error drawing events! {0}", ex);
			} finally {
				MarkerRecColor = bOldRecColor;
			}

			// Draw the position mark, after everything else is drawn
			Int32 markPosition = TimeSpanToXPos(m_curPosition - m_curWindowStart);
			// draw the initial marker position
			if (!m_isSettingPos && !m_draggingMarker) {
				if (this.MarkerPositionImage == null) {
					p.Color = this.ForeColor;
					p.Width = MARKER_THICKNESS;
					g.DrawLine(p, markPosition, 0, markPosition, this.Height);
				} else {
					markPosition = markPosition - this.MarkerPositionImage.Width / 2;
					g.DrawImage(this.MarkerPositionImage, markPosition, 0, this.MarkerPositionImage.Height, Height);
				}
			}

			// draw dragging marker position
			if (m_draggingMarker) {
				Int32 x = m_dragMarkerPos.X;
				if (this.MarkerPositionImage == null) {
					p.Color = this.ForeColor;
					p.Width = MARKER_THICKNESS;
					g.DrawLine(p, x, 0, x, this.Height);
				} else {
					x = x - this.MarkerPositionImage.Width / 2;
					g.DrawImage(this.MarkerPositionImage, x, 0, this.MarkerPositionImage.Height, Height);
				}
			}
			p.Dispose();

		}

		/// <summary>
		/// Tiles MarkerRecImage from x in steps of the tile width; the last tile may run past x +
		/// width. For example, width 20 with 8 px tiles draws at x, x+8 and x+16. A zero width
		/// draws one TrackLine tile, a negative width draws nothing, and widths above 2000 are
		/// skipped.
		/// </summary>
		private void DrawRec(Graphics g, int x, int y, int width) {
			if (width > 2000) return;

			if (width == 0) {
				g.DrawImage(this.TrackLine, x, y, this.TrackLine.Width, this.TrackLine.Height);
				return;
			}

			//while the region can be cover by the full-sized image, draw the
			//image
			for (int i = x; i < x+width; i += m_markRec.Width) {
				g.DrawImage(this.MarkerRecImage, i, y, this.MarkerRecImage.Width, this.MarkerRecImage.Height);
			}
		}

		/// <summary>
		/// Clamps to the range 0 to Width. For example, in a day window 480 px wide, 6 hours maps
		/// to 0.25 × 480 = 120.
		/// </summary>
		private Int32 TimeSpanToXPos(TimeSpan timeSpan) {
			if (timeSpan <= TimeSpan.Zero || m_curWindowDuration <= TimeSpan.Zero) {
				return 0;
			} else if (timeSpan > m_curWindowDuration) {
				return this.Width;
			} else {
				return (Int32)((timeSpan.TotalMilliseconds / m_curWindowDuration.TotalMilliseconds) * this.Width);
			}
		}

		/// <summary>
		/// Inverse of TimeSpanToXPos, with no clamping: 480 px for a day gives 180,000 ms per
		/// pixel, so x 120 is 6 hours.
		/// </summary>
		private TimeSpan XPosToTimeSpan(int x) {
			double nMilliSpacing = m_curWindowDuration.TotalMilliseconds / this.Width;
			return TimeSpan.FromMilliseconds(x * nMilliSpacing);
		}

		private void DrawReversibleLine(Point start, Point end, Color colour) {
			ControlPaint.DrawReversibleLine(this.PointToScreen(start), this.PointToScreen(end), colour);
		}
		#endregion

		private void OnPositionQueryTimer(object sender, System.EventArgs e) {

			// Polling does nothing without a connected, undisposed viewer.
			if (m_viewer == null || m_viewer.IsDisposed || !m_viewer.IsConnected) {
				return;
			}

			// Skipped during a drag or pending seek so the polled position does not pull the
			// marker away from the user's choice.
			if (m_isSettingPos || m_draggingMarker) {
				return;
			}

			DateTime curPosition = DateTime.MinValue;
			TimeSpan Duration = TimeSpan.Zero;

			// Now get current position
			try {
				DateTime absUTCPositionAbsoluteTime = m_viewer.AbsPositionUTC;
				curPosition = absUTCPositionAbsoluteTime.ToLocalTime();
				Duration = m_viewer.Duration;

				// Session bounds are re-read on every tick so the closing recording bar and the
				// clamps follow the viewer's current range.
				m_startDateTime = m_viewer.StartTimeUtc.ToLocalTime();
				m_endDateTime = m_viewer.EndTimeUtc.ToLocalTime();
			} catch (ObjectDisposedException) { 
				// Assigning null through the setter unsubscribes the disposed viewer and stops
				// polling.
				this.Viewer = null; 
			} catch  {
				RCLog.WARN("RCTimeLine", "Couldn't query for position!");
			}

			// If nothing changed there is nothing to repaint. On a failed query the position stays
			// DateTime.MinValue.
			if (curPosition == m_curPosition && Duration == m_curDuration) {
				return;
			}

			m_curPosition = curPosition;            
			m_curDuration = Duration;

			// ensure marker is visible
			if (m_curPosition > (m_curWindowStart + m_curWindowDuration) || m_curPosition < m_curWindowStart) {
				if (m_fKeepMarkerInWindow) {
					ViewDateTime(m_curPosition);
				}
			} else {
				m_fKeepMarkerInWindow = true;
			}

			this.Repaint();
		}

		/// <summary>
		/// Tag queries need a connected, undisposed viewer that has a playback object.
		/// </summary>
		private bool IsActive {
			get {
				return m_viewer != null
					&& m_viewer.Playback != null
					&& !m_viewer.IsDisposed
					&& m_viewer.IsConnected;
			}
		}

		private void Repaint() {
			if (this.InvokeRequired) {
				this.BeginInvoke(new DoRepaint(Repaint), null);
			} else {
				// Refresh paints synchronously, so callers see the control updated on return.
				this.Refresh();
			}
		}

		private delegate void ResetDelegate();
		/// <summary>
		/// Clears the lists at once so the previous window's tags are not drawn against the new
		/// one. The new token makes any query still running discard its results. Next, Previous and
		/// ViewDateTime rely on the completion repaint to update the display.
		/// </summary>
		private void DoRefreshTags() {
			using (m_tagLock.Enter()) {
				m_gapTags.Clear();
				m_evtTags.Clear();
				m_strRefreshToken = Guid.NewGuid().ToString("N");
				DoRecordingTagQuery d = new DoRecordingTagQuery(RefreshTags);
				d.BeginInvoke(m_strRefreshToken, new AsyncCallback(OnTagRefreshComplete), d);
			}
		}

		private void OnTagRefreshComplete(IAsyncResult ar) {
			DoRecordingTagQuery d = ar.AsyncState as DoRecordingTagQuery;
			try {
				// EndInvoke rethrows any query exception, which is swallowed here. Repaint then
				// marshals itself to the UI thread.
				d.EndInvoke(ar);
			} catch { }
			this.Repaint();
		}

		private void RefreshTags(string strToken) {
			if (this.IsActive) {
				using (m_tagLock.Enter()) {
					// Checked before the blocking work so a superseded request stops early.
					if (strToken != m_strRefreshToken) {
						return;
					}
				}
				IRCClip clip = m_viewer.Playback.Clip;
				if (clip != null && this.DeviceClient != null) {
					RCRecTagQuery recGapQuery = new RCRecTagQuery(clip.ClipID, 
						"RecGap", 
						m_curWindowStart.ToUniversalTime(), 
						(m_curWindowStart.Add(m_curWindowDuration)).ToUniversalTime(),
						false,
						true,
						false);
					// The event query runs only if the gap query was still current.
					if (QueryTags(recGapQuery, strToken)) {
						RCRecTagQuery recEventQuery = new RCRecTagQuery(clip.ClipID, 
							"RecEvent", 
							m_curWindowStart.ToUniversalTime(), 
							(m_curWindowStart.Add(m_curWindowDuration)).ToUniversalTime(),
							false,
							true,
							false);
						QueryTags(recEventQuery, strToken);
					}
				}
			}
		}

		/// <summary>
		/// The token is checked both before and after the blocking query, so stale results never
		/// replace newer ones. An empty result leaves the lists as DoRefreshTags cleared them.
		/// Results are routed by the first tag's TagType, and the method returns false only when
		/// the request is stale.
		/// </summary>
		private bool QueryTags(RCRecTagQuery query, string strToken) {
			using (m_tagLock.Enter()) {
				if (strToken != m_strRefreshToken) {
					return false;
				}
			}
			RCRecTag[] tags = this.DeviceClient.QueryRecordingTags(query);
			if (tags.Length > 0) {
				using (m_tagLock.Enter()) {
					if (strToken != m_strRefreshToken) {
						return false;
					}
					switch (tags[0].TagType) {
						case "RecGap":
						m_gapTags.Clear();
						m_gapTags.AddRange(tags);
						break;
						case "RecEvent":
						m_evtTags.Clear();
						m_evtTags.AddRange(tags);
						break;
					}
				}
			}
			return true;
		}

		protected override void OnLoad(EventArgs e) {
			// Starts a timer that was requested before the handle existed.
			if (m_timerRunning) {
				QueryTimerStart();
			}
			base.OnLoad(e);
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (m_viewer != null) {
					// Unhooks the timer only when a viewer is attached. Disposing components
					// disposes the timer and the tooltip.
					QueryTimerFinalise();
				}

				if (components != null) {
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}


		/// <summary>
		/// Requires Viewer to be set. It re-reads the session bounds, shows the start day, restarts
		/// polling and refetches tags.
		/// </summary>
		public void Reset() {
			if (this.InvokeRequired) {
				this.BeginInvoke(new ResetDelegate(Reset));
				return;
			}

			m_startDateTime = m_viewer.StartTimeUtc.ToLocalTime();
			m_endDateTime = m_viewer.EndTimeUtc.ToLocalTime();

			m_curWindowDate = m_startDateTime.Date;
			m_curWindowStart = m_startDateTime.Date;
			m_curWindowDuration = TimeSpan.FromHours(24);
			m_winDuration = WindowDuration.DAY;

			QueryTimerRestart();
			DoRefreshTags();
		}

		public void Next() {
			DateTime newTime = m_curWindowStart.Add(m_curWindowDuration);
			// Moves forward one window only if the new start is still before the session end.
			if (newTime < m_endDateTime) {
				m_curWindowStart = newTime;
				m_fKeepMarkerInWindow = false;
				DoRefreshTags();
			}
		}

		public void Previous() {
			DateTime newTime = m_curWindowStart.Subtract(m_curWindowDuration);
			// Moves back only if the new window still reaches the session start. For example, with
			// the session starting at 09:20, an hour window at 09:00 cannot go back to 08:00,
			// because that window ends at 09:00.
			if (newTime.Add(m_curWindowDuration) >= m_startDateTime) {
				m_curWindowStart = newTime;
				m_fKeepMarkerInWindow = false;
				DoRefreshTags();
			}
		}

		public void ClearEventBrush(string strEventID) {
			lock (m_recEventColors) {
				m_recEventColors.Remove(strEventID);
			}
		}

		public void SetEventBrush(string strEventID, Brush brush) {
			lock (m_recEventColors) {
				m_recEventColors[strEventID] = brush;
			}
		}

		/// <summary>
		/// Returns the brush set for the event type. A null type, a missing entry or a null brush
		/// falls back to MarkerRecColor.
		/// </summary>
		public Brush GetEventBush(string strEventID) {
			Brush retBrush;
			lock (m_recEventColors) {
				Brush eventBrush;
				if (strEventID != null && m_recEventColors.TryGetValue(strEventID, out eventBrush) && eventBrush != null) {
					retBrush = eventBrush;
				} else {
					retBrush = this.MarkerRecColor;
				}
			} 

			return retBrush;
		}

		public void ViewDateTime(DateTime newDT) {
			// Clamps the time into the session, then shows the whole day containing it in day
			// zoom.
			newDT = newDT.ToLocalTime();
			if (newDT <= m_startDateTime) {
				newDT = m_startDateTime;
			} else if (newDT > m_endDateTime) {
				newDT = m_endDateTime;
			}

			m_fKeepMarkerInWindow = false; // since this is explicitly called, we can repaint without it

			m_curWindowDate = newDT.Date;
			m_curWindowStart = newDT.Date;
			m_curWindowDuration = TimeSpan.FromHours(24);
			m_winDuration = WindowDuration.DAY;

			DoRefreshTags();
		}

		#region Properties
		[Category("Video")]
		[DefaultValue(null)]
		[Browsable(true)]
		
		public RCViewer Viewer {
			get { return m_viewer; }
			set {
				// Only acts when the viewer changes. Setting the window start to DateTime.MinValue
				// suppresses tooltips until OnConnected sets a real window. Handlers are removed
				// with new delegate instances, which works because delegate equality compares the
				// target and the method.
				if (m_viewer != value) {
					this.m_curWindowStart = DateTime.MinValue;
					if (m_viewer != null) {
						QueryTimerStop();
						m_viewer.PlaybackNotifications -= new SyncPlaybackHandler(PlaybackNotificationHandler);
						m_viewer.Connected -= new EventHandler(OnConnected);
						m_viewer.Disconnected -= new EventHandler(OnDisconnected);
					}

					m_viewer = value;

					if (m_viewer != null) {
						m_viewer.PlaybackNotifications += new SyncPlaybackHandler(PlaybackNotificationHandler);
						m_viewer.Connected += new EventHandler(OnConnected);
						m_viewer.Disconnected += new EventHandler(OnDisconnected);
					}
				}
			}
		}

		[DefaultValue(null)]
		[Browsable(true)]
		[Category("Images")]
		public Image MarkerPositionImage {
			get { return m_markPos; }
			set { m_markPos = value; }
		}

		[Browsable(true)]
		[DefaultValue(null)]
		[Category("Images")]
		public Image MarkerEventImage {
			get {
				if (m_markEvent == null) {
					// Built lazily as an 8 px wide orange tile of track height.
					m_markEvent = new Bitmap(8, m_trackHeight);
					Graphics gr = Graphics.FromImage(m_markEvent);
					gr.FillRectangle(Brushes.Orange, 0, 0, m_markEvent.Width, m_markEvent.Height);
				}
				return m_markEvent;
			}
			set { m_markEvent = value; }
		}

		
		[Browsable(false)]
		[Category("Images")]
		[DefaultValue(null)]
		public Brush MarkerRecGapColor {
			get { return m_recGapColor; }
			set { 
				m_recGapColor = value;
			}
		}

		[DefaultValue(null)]
		[Browsable(false)]
		[Category("Images")]
		public Brush MarkerRecColor {
			get { return m_recColor; }
			// Drops the cached tiles so the next paint rebuilds them with the new brush. This also
			// disposes any image assigned through MarkerRecImage.
			set { 
				m_recColor = value; 
				if (m_markRec != null) {
					m_markRec.Dispose();
					m_markRec = null;
				}
				if (m_trackLine != null) {
					m_trackLine.Dispose();
					m_trackLine = null;
				}
			}
		}

		[DefaultValue(null)]
		[Category("Images")]
		[Browsable(false)]
		public Brush MarkerRecEventColor {
			get { return m_recEventColor; }
			set { 
				m_recEventColor = value;
			}
		}

		private Image TrackLine {
			get {
				if (m_trackLine == null) {
					// A 3 px wide tile used where a span has zero width.
					m_trackLine = new Bitmap(3, m_trackHeight);

					Graphics gr = Graphics.FromImage(m_trackLine);
					gr.FillRectangle(m_recColor, 0, 0, m_trackLine.Width, m_trackLine.Height);
					gr.Dispose();
				}
				return m_trackLine;
			}
		}

		[DefaultValue(null)]
		[Browsable(true)]
		[Category("Images")]
		public Image MarkerRecImage {
			get {
				if (m_markRec == null) {
					// Built lazily as an 8 px wide tile in the recording colour. DrawRec steps by
					// its width.
					m_markRec = new Bitmap(8, m_trackHeight);
					Graphics gr = Graphics.FromImage(m_markRec);
					gr.FillRectangle(m_recColor, 0, 0, m_markRec.Width, m_markRec.Height);
					gr.Dispose();
				}
				return m_markRec;
			}
			set { m_markRec = value; }
		}

		[Browsable(true)]
		[Category("Images")]
		[DefaultValue(8)]
		public int TrackHeight {
			// Read only when tiles are built, so a change affects only bitmaps created afterwards.
			get { return m_trackHeight; }
			set { m_trackHeight = value; }
		}

		[Browsable(true)]
		[Category("Images")]
		public Color BackFadeStart {
			get { return m_backStart; }
			set { m_backStart = value; }
		}

		[Browsable(true)]
		[Category("Images")]
		public Color BackFadeEnd {
			get { return m_backEnd; }
			set {  m_backEnd = value; }
		}

		[Browsable(true)]
		[Category("Images")]
		public Color TextAndTick { 
			get { return m_textColor; }
			set { m_textColor = value; }
		}

		[Browsable(true)]
		[Category("Images")]
		public Color DisableColor {
			get { return m_disableColor; }
			set { m_disableColor = value; }
		}

		[Browsable(true)]
		[Category("Images")]
		public Color BorderColor {
			// Backs m_foreColor, the colour of the one-pixel border rectangle.
			get { return m_foreColor; }
			set { m_foreColor = value; }
		}

		#endregion Properties
	}
}
