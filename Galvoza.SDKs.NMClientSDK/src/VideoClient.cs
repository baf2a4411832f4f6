/*
 * A Windows Forms control that shows video in a child VideoWindow and passes connection, playback,
 * statistics and PTZ requests on to that window, to an InternalClient, or to the connected
 * source's control object. The constructor builds the window and the client, then sets the window
 * as the client's sink. InitLayout registers the control with NMClientLib and Dispose unregisters
 * it. Events the window raises, possibly off the GUI thread, are moved onto the GUI thread with
 * BeginInvoke before the public events fire. A nested borderless form holds the window while
 * FullScreen is on, and static helpers do rectangle scaling, aspect and positioning arithmetic.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

using Galvoza.Core.Data;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Galvoza.Core.SDK;
using Galvoza.SDKs.Shared;
using Galvoza.Shared;

namespace Galvoza.SDKs.NMClientSDK
{
  /// <summary>
  /// Summary description for VideoClient.
  /// </summary>
  public sealed class VideoClient : UserControl, IVideoClient, IMediaClient, IMediaControl, Galvoza.Core.Ptz.IPTZControl
  {
	/// <summary>
	/// Lock object given to InternalClient in the constructor, so the client synchronises on an
	/// object owned by this control.
	/// </summary>
	private object m_lock=new object();

    /// <summary>
    /// Non-null exactly while full-screen mode is on; the FullScreen getter reports that state from
    /// this field alone.
    /// </summary>
    private FullScreenForm m_fs;
    /// <summary>
    /// The rendering child and media sink. Nearly every property and method forwards to it, and it
    /// moves between this control and m_fs when full screen is toggled.
    /// </summary>
    private VideoWindow m_vidWindow;
    private System.ComponentModel.Container components = null;
    /// <summary>
    /// Created once in the constructor and refreshed in place by SessionDecodeStats, so callers
    /// always get the same instance back.
    /// </summary>
    private VideoDecodingStatistics m_decStats;
    /// <summary>
    /// Created lazily by SessionReceiveStats and replaced when the input context switches between
    /// network and non-network reads.
    /// </summary>
    private Galvoza.Shared.InputStatistics m_inputStats;
    /// <summary>
    /// Created once in the constructor and refreshed in place by SessionRenderStats.
    /// </summary>
    private VideoRenderingStatistics m_renderStats;
    /// <summary>
    /// Holds the connection and playback state that the IMediaClient members forward to; Dispose
    /// disposes it before the window.
    /// </summary>
    private InternalClient m_client;

    /// <summary>
    /// Private delegates behind the public event accessors. The OnWin* handlers raise the first
    /// five on the GUI thread, and the FullScreen setter raises m_fullScreenEvent on the caller's
    /// thread.
    /// </summary>
    private event EventHandler m_playStopEvent;
    private event SourceEventHandler m_srcShutEvt;
    private event EventHandler m_resChangeEvt;
    private event EventHandler m_playStartEvent;
    private event EventHandler m_speedChanged;
    private event EventHandler m_fullScreenEvent;

		#region DYNCODE FULLSCREEN
    /// <summary>
    /// A borderless, maximized form with no taskbar entry that hosts m_vidWindow while full screen
    /// is on. It sends its keyboard input back to the owning VideoClient.
    /// </summary>
    private sealed class FullScreenForm : Form
    {
      private VideoClient m_client;
      private System.ComponentModel.Container components = null;

      public FullScreenForm(VideoClient client)
      {
        m_client = client;
        InitializeComponent();

        // With a null owner the form still initialises but gets no key forwarding; each key
        // handler also checks for null.
        if (m_client == null) return;

        // Handle all key events on top level, so it can stop the erroneous
        // behavior of tab changing on fullscreen
        try
        {
          // For a top-level Form this is the form itself, so the hooks catch keys pressed while it
          // has focus. If hooking fails, the form only loses key forwarding.
          Control c = TopLevelControl;
          c.KeyDown += new KeyEventHandler(this.KeyDownHdlr);
          c.KeyPress += new KeyPressEventHandler(this.KeyPressHdlr);
          c.KeyUp += new KeyEventHandler(this.KeyUpHdlr);
        }
        catch
        {
          // Ignore
        }
      }

      /// <summary>
      /// Disposes only the designer components. The FullScreen setter moves m_vidWindow back into
      /// VideoClient before it disposes this form.
      /// </summary>
      protected override void Dispose( bool disposing )
      {
        if( disposing )
        {
          if (components != null) 
          {
            components.Dispose();
          }
        }
        base.Dispose( disposing );
      }

      #region Windows Form Designer generated code
      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
        // 
        // FullScreenForm
        // 
        this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
        this.Name = "Fullscreen";
        this.Text = "Fullscreen";
        this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
        this.ShowInTaskbar = false;
      }
      #endregion

      #region Event handlers
      /// <summary>
      /// Each key event is replayed through the owner's protected OnKeyDown, OnKeyPress or OnKeyUp,
      /// so subscribers to VideoClient's key events still get input while the video sits in this
      /// separate form.
      /// </summary>
      private void KeyDownHdlr(object sender, KeyEventArgs e)
      {
        if (m_client == null) return;
        m_client.OnKeyDown(e);
      }
      private void KeyPressHdlr(object sender, KeyPressEventArgs e)
      {
        if (m_client == null) return;
        m_client.OnKeyPress(e);
      }
      private void KeyUpHdlr(object sender, KeyEventArgs e)
      {
        if (m_client == null) return;
        m_client.OnKeyUp(e);
      }
      #endregion
    }
		#endregion DYNCODE FULLSCREEN


    #region DYNCODE INITIALIZING


    /// <summary>
    /// Guards InitLayout so registration with NMClientLib is attempted once, even if layout
    /// initialisation runs again.
    /// </summary>
    private bool m_isInit;
    /// <summary>
    /// InitializeComponent must run first because it creates m_vidWindow, which SetSink needs. The
    /// statistics objects exist from the start, so the decode and render getters return an object
    /// even before any handler appears.
    /// </summary>
    public VideoClient()
    {
			LOG.INFO_SDK("Constructing new VideoClient");
      InitializeComponent();

      m_decStats = new VideoDecodingStatistics();
      m_renderStats = new VideoRenderingStatistics();

      // Set up control
      m_client = new InternalClient(m_lock);
      m_client.SetSink(m_vidWindow);
    }

    /// <summary>
    /// Runs on whatever thread the window raised PlaySpeedChanged. Off the GUI thread it queues
    /// itself through BeginInvoke and returns, and the queued call then takes the else branch. If
    /// BeginInvoke throws, the failure is logged and this event is lost.
    /// </summary>
    private void OnWinSpeedChange(object sender, EventArgs e)
    {
      // Move this method onto the GUI thread as required
      if (InvokeRequired)
      {
				try
				{
          BeginInvoke(new EventHandler(this.OnWinSpeedChange), new object[] { sender, e });
				}
				catch (Exception ex)
				{
					LOG.ERROR_SDK("Failed to BeginInvoke onto gui thread: {0}", ex.Message);
				}
			}
      else if (m_speedChanged != null)
      {
        m_speedChanged(this, e);
      }
    }
    /// <summary>
    /// Same marshalling pattern as OnWinSpeedChange. On the GUI thread, subscribers run first and
    /// then the window is switched to its active state.
    /// </summary>
    private void OnWinPlayStart(object sender, EventArgs e)
    {
      // Move this method onto the GUI thread as required
      if (InvokeRequired)
      {
				try
				{
          BeginInvoke(new EventHandler(this.OnWinPlayStart), new object[] { sender, e });
				}
				catch (Exception ex)
				{
					LOG.ERROR_SDK("Failed to BeginInvoke onto gui thread: {0}", ex.Message);
				}
			}
      else
      {
        if (m_playStartEvent != null)
        {
          m_playStartEvent(this, e);
        }
        // DYNCODE: this has to be here becuase we can get render stats before the play has started
        m_vidWindow.SwapActiveState(true);
      }
    }

    /// <summary>
    /// Events from the inner VideoPanel carry panel-relative coordinates. Adding the VideoRectangle
    /// origin puts them in the same space as events from m_vidWindow itself: a point (10, 5) on a
    /// panel whose VideoRectangle starts at (40, 0) becomes (50, 5). Button, clicks and delta are
    /// copied unchanged.
    /// </summary>
    private void OnVidCliMouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      if (sender == m_vidWindow.VideoPanel)
      {
        e = new MouseEventArgs(e.Button,
                              e.Clicks,
                              e.X + m_vidWindow.VideoRectangle.X,
                              e.Y + m_vidWindow.VideoRectangle.Y, e.Delta);
      }
      OnMouseWheel(e);
    }

    /// <summary>
    /// Hooked to the window's LostFocus, so when focus leaves the video, full screen is turned off.
    /// Errors are only logged as warnings because this runs from an event callback.
    /// </summary>
    private void OnVidWinLostFocus(object sender, EventArgs e)
    {
      // Should attempt to exit fullscreen mode
      try
      {
        if (FullScreen) FullScreen = false;
      }
      catch (Exception ex)
      {
        LOG.WARN("Failed to change screen size on loss of focus", ex);
      }
    }


    /// <summary>
    /// Used by the public properties to log and throw ObjectDisposedException instead of touching a
    /// window that Dispose has already released.
    /// </summary>
    private void CheckDisposed()
    {
      if (IsDisposed)
      {
        LOG.ERROR_SDK("Video client has been disposed");
        throw new ObjectDisposedException("VideoClient");
      }
    }

    /// <summary>
    /// The OnVidCli* handlers re-raise child input as this control's own events, so a host
    /// subscribes once on VideoClient whichever child received the input.
    /// </summary>
    private void OnVidCliDblClk(object sender, System.EventArgs e)
    {
      OnDoubleClick(e);
    }
    private void OnVidCliClick(object sender, System.EventArgs e)
    {
      OnClick(e);
    }
    private void OnVidCliKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      OnKeyDown(e);
    }
    private void OnVidCliKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
    {
      OnKeyPress(e);
    }
    private void OnVidCliKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      OnKeyUp(e);
    }
    /// <summary>
    /// Same coordinate shift as OnVidCliMouseWheel. Only VideoPanel events are shifted, because
    /// events from m_vidWindow already use its coordinates.
    /// </summary>
    private void OnVidCliMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      if(sender == m_vidWindow.VideoPanel)
      {
        e = new MouseEventArgs(e.Button,
                              e.Clicks,
                              e.X + m_vidWindow.VideoRectangle.X,
                              e.Y + m_vidWindow.VideoRectangle.Y, e.Delta);
      }
      OnMouseDown(e);
    }
    private void OnVidCliMouseEnter(object sender, System.EventArgs e)
    {
      OnMouseEnter(e);
    }
    private void OnVidCliMouseLeave(object sender, System.EventArgs e)
    {
      OnMouseLeave(e);
    }
    private void OnVidCliMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      if(sender == m_vidWindow.VideoPanel)
      {
        e = new MouseEventArgs(e.Button,
                              e.Clicks,
                              e.X + m_vidWindow.VideoRectangle.X,
                              e.Y + m_vidWindow.VideoRectangle.Y, e.Delta);
      }
      OnMouseUp(e);
    }
    private void OnVidCliMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      if(sender == m_vidWindow.VideoPanel)
      {
        e = new MouseEventArgs(e.Button,
                              e.Clicks,
                              e.X + m_vidWindow.VideoRectangle.X,
                              e.Y + m_vidWindow.VideoRectangle.Y, e.Delta);
      }
      OnMouseMove(e);
    }
    /// <summary>
    /// Marshals ResChanged onto the GUI thread in the same way as the other OnWin* handlers before
    /// raising ResolutionChanged.
    /// </summary>
    private void OnWinResChange(object sender, EventArgs e)
    {
      // Move this method onto the GUI thread as required
      if (InvokeRequired)
      {
				try
				{
          BeginInvoke(new EventHandler(this.OnWinResChange), new object[] { sender, e });
				}
				catch (Exception ex)
				{
					LOG.ERROR_SDK("Failed to BeginInvoke onto gui thread: {0}", ex.Message);
				}
			}
      else if (m_resChangeEvt != null)
      {
        m_resChangeEvt(this, e);
      }
    }
    /// <summary>
    /// Marshalled like the other OnWin* handlers. The deactivation is wrapped separately, so a
    /// failure there is logged as a warning after subscribers have already run, and it does not
    /// escape the event.
    /// </summary>
    private void OnWinPlayStop(object sender, EventArgs e)
    {
      // Move this method onto the GUI thread as required
      if (InvokeRequired)
      {
				try
				{
          BeginInvoke(new EventHandler(this.OnWinPlayStop), new object[] { sender, e });
				}
				catch (Exception ex)
				{
					LOG.ERROR_SDK("Failed to BeginInvoke onto gui thread: {0}", ex.Message);
				}
			}
      else
      {
        if (m_playStopEvent != null)
        {
          m_playStopEvent(this, e);
        }
				try
				{
					// DYNCODE: this has to be here becuase we can get render stats after the play has stopped
					m_vidWindow.SwapActiveState(false);
				}
				catch (Exception ex)
				{
					LOG.WARN("Failed to swap active states on video client", ex);
				}
      }
    }
    /// <summary>
    /// Thread-pool callback queued by Disconnect. Its state is the target string that was
    /// connected, wrapped into SourceEventArgs so the normal close path can raise SourceClosed.
    /// </summary>
    private void FireSourceClosed(object state)
    {
      Galvoza.Shared.SourceEventArgs args = 
        new SourceEventArgs(state as string);

      OnWinSrcClose(this, args);
    }
    /// <summary>
    /// Reached both from the window's SourceClosed event and from FireSourceClosed on a pool
    /// thread. It returns at once while the control is being disposed; otherwise it marshals to the
    /// GUI thread before raising SourceClosed.
    /// </summary>
    private void OnWinSrcClose(object sender, Galvoza.Shared.SourceEventArgs e)
    {
			if (Disposing)
				return;

      // Move this method onto the GUI thread as required
      if (InvokeRequired)
      {
				try
				{
          BeginInvoke(new Galvoza.Shared.SourceEventHandler(this.OnWinSrcClose), 
						new object[] { sender, e });
				}
				catch (Exception ex)
				{
					LOG.ERROR_SDK("Failed to BeginInvoke onto gui thread: {0}", ex.Message);
				}
			}
      else if (m_srcShutEvt != null)
      {
        m_srcShutEvt(this, e);
      }
    }

    /// <summary>
    /// Returns the connected source's control object only if the control is not disposed, has a
    /// sink, is connected, has a control object and that object reports caps. Each failed check
    /// yields null, which the PTZ members turn into false, null or an empty array.
    /// </summary>
    private IMediaSourceControl GetCtrl(MedSrcCaps caps)
    {
      if (IsDisposed) return null;

      IMediaSink snk = m_vidWindow;

      if (snk == null)
      {
        LOG.INFO_SDK("No media sink has been set");
        return null;
      }

      if (!IsConnected) return null;
      if (snk.Source.SourceControl == null) return null;
      if (!snk.Source.SourceControl.IsCapable(caps)) return null;

      return snk.Source.SourceControl;
    }
    /// <summary>
    /// Runs the same chain of checks as GetCtrl but answers with a bool, for IPTZControl.IsCapable.
    /// </summary>
    private bool HasCapability(MedSrcCaps caps)
    {
      if (IsDisposed) return false;

      IMediaSink snk = m_vidWindow;

      if (snk == null)
      {
        LOG.INFO_SDK("No media sink has been set");
        return false;
      }
      if (!IsConnected) return false;
      if (snk.Source.SourceControl == null) return false;

      return snk.Source.SourceControl.IsCapable(caps);
    }

    /// <summary>
    /// Keeps the child window's cursor in step with this control's, since the child fills the whole
    /// control area.
    /// </summary>
    protected override void OnCursorChanged(EventArgs e)
    {
      m_vidWindow.Cursor = Cursor;
      base.OnCursorChanged (e);
    }

    /// <summary>
    /// Combines the control's DesignMode with LicenseManager.UsageMode, so either signal counts as
    /// design time and runtime-only wiring is skipped.
    /// </summary>
    private bool IsInDesign
    {
      get
      {
        return (DesignMode || LicenseManager.UsageMode == LicenseUsageMode.Designtime);
      }
    }

    /// <summary>
    /// At runtime this registers with NMClientLib once. m_isInit is set before the attempt, so a
    /// failed registration is not retried; the video window is disposed and the exception is
    /// rethrown to the caller.
    /// </summary>
    protected override void InitLayout()
    {
      if (!IsInDesign && !m_isInit)
      {
        m_isInit = true;
        try
        {
          NMClientLib.AddMediaControl(this);
        }
        catch
        {
          m_vidWindow.Dispose ();
          throw;
        }
      }
      base.InitLayout();
    }

    /// <summary>
    /// Handlers are wired only at runtime, so the designer never receives video or input events.
    /// Both the window and its VideoPanel are hooked for mouse and click input, and the sender
    /// checks in the mouse handlers tell the two apart.
    /// </summary>
    protected override void OnCreateControl()
    {
      if (!IsInDesign)
      {
        m_vidWindow.VideoPanel.Click += new System.EventHandler(this.OnVidCliClick);
        m_vidWindow.VideoPanel.DoubleClick += new System.EventHandler(this.OnVidCliDblClk);
        m_vidWindow.Click += new System.EventHandler(this.OnVidCliClick);
        m_vidWindow.DoubleClick += new System.EventHandler(this.OnVidCliDblClk);
        m_vidWindow.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnVidCliKeyDown);
        m_vidWindow.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnVidCliKeyPress);
        m_vidWindow.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnVidCliKeyUp);
        m_vidWindow.VideoPanel.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.OnVidCliMouseWheel);
        m_vidWindow.VideoPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnVidCliMouseDown);
        m_vidWindow.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnVidCliMouseDown);
        m_vidWindow.VideoPanel.MouseEnter += new System.EventHandler(this.OnVidCliMouseEnter);
        m_vidWindow.MouseEnter += new System.EventHandler(this.OnVidCliMouseEnter);
        m_vidWindow.VideoPanel.MouseLeave += new System.EventHandler(this.OnVidCliMouseLeave);
        m_vidWindow.MouseLeave += new System.EventHandler(this.OnVidCliMouseLeave);
        m_vidWindow.VideoPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnVidCliMouseUp);
        m_vidWindow.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnVidCliMouseUp);
        m_vidWindow.VideoPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnVidCliMouseMove);
        m_vidWindow.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnVidCliMouseMove);
        m_vidWindow.PlayStopped += new System.EventHandler(this.OnWinPlayStop);
        m_vidWindow.SourceClosed += new Galvoza.Shared.SourceEventHandler(this.OnWinSrcClose);
        m_vidWindow.ResChanged += new System.EventHandler(this.OnWinResChange);
        m_vidWindow.PlayStarted += new System.EventHandler(this.OnWinPlayStart);
        m_vidWindow.PlaySpeedChanged += new System.EventHandler(this.OnWinSpeedChange);
        m_vidWindow.LostFocus +=new EventHandler(OnVidWinLostFocus);
      }

      base.OnCreateControl();
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      // The IsDisposed guard makes a second Dispose a no-op. Teardown order is the client, then
      // the window, then the full-screen form, then unregistration, and base disposal comes last.
      if (!IsDisposed)
      {
        if( disposing )
        {
          if (components != null) 
          {
            components.Dispose();
          }

                    // The client is disposed before the window it renders into.
                    m_client.Dispose();
     
          if (m_vidWindow != null)
          {
            m_vidWindow.Dispose();
            m_vidWindow = null;
          }
          if (m_fs != null)
          {
            m_fs.Dispose();
            m_fs = null;
          }

          // Reverses the registration made in InitLayout.
          NMClientLib.RemoveMediaControl(this);

        }
        base.Dispose( disposing );
      }
    }

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.m_vidWindow = new VideoWindow();
      this.m_vidWindow.Resolution = new Size(352, 288);
      this.m_vidWindow.Dock = DockStyle.Fill;
      this.m_vidWindow.KeepAspectRatio = false;
      this.m_vidWindow.Location = new Point(0, 0);
      this.m_vidWindow.Name = "m_vidWindow";
      this.m_vidWindow.TabIndex = 0;

      // 
      // VideoClient
      // 
      this.Name = "VideoClient";
      this.Size = new System.Drawing.Size(344, 254);
      this.Controls.Add(this.m_vidWindow);
    }
		#endregion
    #endregion

    #region STATIC

    #region CALCULATIONS

    /// <summary>
    /// Allows calculation of the required height for a rectangle if the required width
    /// and required aspect ratio is known
    /// </summary>
    private static double CalcAspectHeight(double width, double aspectRatio)
    {
      // Ensure no zero deivision
      if (aspectRatio == 0) return 0;

      // For example, width 640 and ratio 4/3 give 480.
      return width / aspectRatio;
    }

    /// <summary>
    /// Allows calculation of the required width for a rectangle if the required height
    /// and required aspect ratio is known
    /// </summary>
    private static double CalcAspectWidth(double height, double aspectRatio)
    {
      // For example, height 480 and ratio 4/3 give 640; a zero ratio simply gives 0.
      return height * aspectRatio;
    }

    private static bool IsRecWithinBounds(Rectangle rec,
                                   Rectangle minRec,
                                   Rectangle maxRec)
    {
      // Only Width and Height are compared; positions are ignored. Equal dimensions count as
      // within bounds at both ends.
      if (!IsRecWithinMaxBounds(rec, maxRec)) return false;
      return IsRecWithinMinBounds(rec, minRec);
    }
    private static bool IsRecWithinMaxBounds(Rectangle rec, Rectangle maxRec)
    {
      if (rec.Height > maxRec.Height ||
          rec.Width > maxRec.Width)
      {
        return false;
      }
      return true;
    }
    private static bool IsRecWithinMinBounds(Rectangle rec, Rectangle minRec)
    {
      if (rec.Height < minRec.Height ||
          rec.Width < minRec.Width)
      {
        return false;
      }
      return true;
    }
    #endregion


    #region POINTING

    /// <summary>
    /// Returns a point within a bounds that maximally encorporates
    /// the entirety of frame, whilst minimising the delta between location and its returned value
    /// </summary>
    public static Point FitWithinBounds(Point location, Rectangle frame, Rectangle bounds)
    {
      // Each axis is handled independently, and the right or bottom overflow test is checked
      // before the left or top one. For location (700, 50), frame 200x100 and bounds (0, 0, 800,
      // 600): 700 + 200 > 800, so X becomes 600, while Y stays 50.
      Point retPos = new Point();
      if (location.X + frame.Width > bounds.X + bounds.Width)
        retPos.X = bounds.X + bounds.Width - frame.Width;
      else if (location.X < bounds.X)
        retPos.X = bounds.X;
      else
        retPos.X = location.X;

      if (location.Y + frame.Height > bounds.Y + bounds.Height)
        retPos.Y = bounds.Y + bounds.Height - frame.Height;
      else if (location.Y < bounds.Y)
        retPos.Y = bounds.Y;
      else
        retPos.Y = location.Y;
      return retPos;
    }

    /// <summary>
    /// Calculates the location centre of a frame
    /// </summary>
    public static Point CalcCentre(Rectangle frame)
    {
      Point ret;
      Point loc = frame.Location;// X/Y = topleft corner of frame
      // Integer division rounds down, so a frame at (10, 20) sized 101x50 gives (60, 45).
      ret = new Point(
        loc.X + frame.Width / 2,
        frame.Location.Y + frame.Height / 2);
      return ret;
    }

    /// <summary>
    /// Given a coordinate indicating the posiiton of the centre of future rectangle
    /// generates coordinates for the top left corner
    /// </summary>
    public static Point CalcZoomPos(Point centrePos, Rectangle newFrame, Rectangle bounds)
    {
      // Half sizes use integer division. Centre (400, 300) with a 200x100 frame gives a corner at
      // (300, 250), which FitWithinBounds then clamps, so near an edge the centre shifts.
      Size offset = new Size(newFrame.Width / 2, newFrame.Height / 2);
      Point topLeftCorner = Point.Subtract(centrePos, offset);

      topLeftCorner = FitWithinBounds(topLeftCorner, newFrame, bounds);
      return topLeftCorner;
    }

    /// <summary>
    /// Calculatest the co-ords of the top left corner of newRec, 
    /// which would ensure its centre point is positioned similarly to oldRec
    /// </summary>
    public static Point CalcTopLeftCorner(Rectangle newRec, Rectangle oldRec)
    {
      Point retPos = new Point();
      // For old (100, 100) 400x300 and new 200x100, the deltas are 100 and 100, giving (200, 200).
      // A larger newRec gives negative deltas and moves the corner up and left.
      int deltaX = (oldRec.Width - newRec.Width) / 2;
      int deltaY = (oldRec.Height - newRec.Height) / 2;
      retPos = new Point(oldRec.X + deltaX, oldRec.Y + deltaY);
      return retPos;
    }

    public static Point CalcCentreTLC(Rectangle rec, Rectangle bounds)
    {
      // Only the bounds size is used, so the result is relative to the bounds' own origin; 200x100
      // inside 800x600 gives (300, 250).
      return new Point((bounds.Width - rec.Width) / 2, (bounds.Height - rec.Height) / 2);
    }
    #endregion


    #region MODIFY
    /// <summary>
    /// Corrects a rectangle is a new rectangle with the
    /// closest aspect ratio
    /// </summary>
    public static Rectangle CorrectAspectRatio(Rectangle rec, double aspectRatio, bool maxiDimensions)
    {
      // First calculate the required aspect ratio whilst maintaining width
      Rectangle heightFixedRec = new Rectangle(
         rec.X,
        rec.Y,
        (int)Math.Round(CalcAspectWidth(rec.Height, aspectRatio)),
        rec.Height);

      // Now maintaining height
      Rectangle widthFixedRec = new Rectangle(
        rec.X,
        rec.Y,
        rec.Width,
        (int)Math.Round(CalcAspectHeight(rec.Width, aspectRatio)));

      // otherwise it will go off the screen
      if (maxiDimensions)
      {
        // Return the rectangle with dimensions closest to the original
        // Given maximum bias (e.g. if screen must fit within a particular
        // bounding box
        if (IsAspectRatioLandscape(aspectRatio))
        {
          // heightFixedRec keeps rec's height and widthFixedRec keeps its width. For 400x300 and
          // ratio 16/9 the candidates are 533x300 and 400x225, and with maxiDimensions a landscape
          // ratio returns the wider one, 533x300.
          if (heightFixedRec.Width > widthFixedRec.Width)
            return heightFixedRec;
          else return widthFixedRec;
        }
        else
        {
          // Portrait ratios compare heights instead. For 300x400 and ratio 0.5 the candidates are
          // 200x400 and 300x600, and the taller one, 300x600, is returned.
          if (heightFixedRec.Height > widthFixedRec.Height)
            return heightFixedRec;
          else return widthFixedRec;
        }
      }
      else
      {
        if (IsAspectRatioLandscape(aspectRatio))
        {
          // Without maxiDimensions the smaller candidate wins, so 400x300 and 16/9 give 400x225,
          // which fits inside rec. ScaleRecWithinBounds uses this to shrink into the maximum
          // bounds.
          if (heightFixedRec.Width < widthFixedRec.Width)
            return heightFixedRec;
          else return widthFixedRec;
        }
        else
        {
          // With 300x400 and ratio 0.5 this returns 200x400, the candidate that fits inside rec.
          if (heightFixedRec.Height < widthFixedRec.Height)
          {
            return heightFixedRec;
          }
          else return widthFixedRec;
        }
      }
    }
    #endregion


    #region ASPECT
    public static double CalcAspectRatio(Rectangle rec)
    {
      // Zero height gives 0 instead of dividing by zero; IsAspectRatioLandscape then treats it as
      // portrait, and CalcAspectHeight returns 0 for it.
      if (rec.Height != 0)
        return rec.Width / (double)rec.Height;
      return 0;
    }
    public static bool IsAspectRatioLandscape(double aspectRatio) 
    { 
      // A square, ratio 1, counts as landscape.
      return (aspectRatio >= 1); 
    }
    #endregion


    #region SCALE
    public static Rectangle ScaleRec(Rectangle subjectRec,
                              double scale,
                              bool keepAspectRatio)
    {
      Rectangle rRec = Rectangle.Empty;

      double dWidth = 0;
      double dHeight = 0;

      // An empty, zero-height or zero-width rectangle throws ArgumentException before any
      // arithmetic.
      if (subjectRec == Rectangle.Empty ||
         subjectRec.Height == 0 ||
        subjectRec.Width == 0)
      {
        throw new ArgumentException("Cannot scale uninitialized, or dimensionless rectangle");
      }
      // Scaling
      if (keepAspectRatio)
      {
        double aspect = CalcAspectRatio(subjectRec);

        // Scales the longer side and derives the other from the original ratio: 400x300 at 0.5
        // gives 200x150, and 300x400 at 2 gives 600x800. A square takes the height branch.
        if (subjectRec.Width > subjectRec.Height)
        {
          dWidth = subjectRec.Width * scale;
          dHeight = CalcAspectHeight(dWidth, aspect);
        }
        else
        {
          dHeight = subjectRec.Height * scale;
          dWidth = CalcAspectWidth(dHeight, aspect);
        }
      }
      else
      {
        // Without aspect keeping, both sides are scaled independently. In every case the results
        // are rounded to whole pixels, and the location is kept.
        dHeight = subjectRec.Height * scale;
        dWidth = subjectRec.Width * scale;
      }

      // Reposition screen rectangle
      rRec = new Rectangle(subjectRec.X,
        subjectRec.Y,
        (int)Math.Round(dWidth),
        (int)Math.Round(dHeight));

      return rRec;
    }

    public static Rectangle ScaleRecWithinBounds(Rectangle subjectRec, Rectangle maxiBounds, Rectangle miniBounds, double scaleFactor, bool keepSubjectAspectRatio)
    {
      Rectangle rec = Rectangle.Empty;
      try
      {
        // Scales first and only snaps when outside the bounds; the maximum test comes before the
        // minimum test. For 400x300 at scale 3 the result is 1200x900. Against a maximum of
        // 1000x600 with aspect kept, CorrectAspectRatio(1000x600, 4/3, false) picks 800x600,
        // placed at the subject's location.
        rec = ScaleRec(subjectRec, scaleFactor, keepSubjectAspectRatio);

        if (!IsRecWithinBounds(rec, miniBounds, maxiBounds))
        {
          if (!IsRecWithinMaxBounds(rec, maxiBounds))
          {
            if (keepSubjectAspectRatio)
            {
              Rectangle sizedRec = CorrectAspectRatio(maxiBounds, CalcAspectRatio(rec), false);
              rec = new Rectangle(subjectRec.X, subjectRec.Y, sizedRec.Width, sizedRec.Height);
            }
            else rec = new Rectangle(subjectRec.X, subjectRec.Y, maxiBounds.Width, maxiBounds.Height);
          }
          else if (keepSubjectAspectRatio)
          {
            // When the result is too small and aspect is kept, the larger candidate from the
            // minimum bounds is used, so the result covers the minimum size at the subject's
            // ratio.
            Rectangle sizedRec = CorrectAspectRatio(miniBounds, CalcAspectRatio(rec), true);
            rec = new Rectangle(subjectRec.X, subjectRec.Y, sizedRec.Width, sizedRec.Height);
          }
          else rec = new Rectangle(subjectRec.X, subjectRec.Y, miniBounds.Width, miniBounds.Height);
        }
      }
      catch (Exception e)
      {
        // An ArgumentException from ScaleRec leaves rec as Rectangle.Empty, which is returned
        // after logging instead of throwing.
        LOG.ERROR(e);
      }

      return rec;
    }

    #endregion

    #endregion

    #region DYNCODE NMCLIENTSDK METHODS
    public void SetWatermarkPW(string pw)
    {
			m_vidWindow.SetWatermarkPW(pw);
    }
    #endregion NMCLIENTSDK METHODS

    #region DYNCODE EVENTS
		/// <summary>
		/// The public events are custom accessors over the private delegate fields; the OnWin*
		/// handlers raise them on the GUI thread.
		/// </summary>
		[Category("VideoSource"),Browsable(true)]
    public event EventHandler PlayStarted
    {
      add { m_playStartEvent += value; }
      remove { m_playStartEvent -= value; }
    }

		[Category("Appearance"),Browsable(true)]
    public event EventHandler ResolutionChanged
    {
      add { m_resChangeEvt += value; }
      remove { m_resChangeEvt -= value; }
    }

		[Category("VideoSource"),Browsable(true)]
    public event EventHandler PlayStopped
    {
      add { m_playStopEvent += value; }
      remove { m_playStopEvent -= value; }
    }

		[Category("VideoSource"),Browsable(true)]
    public event EventHandler PlaySpeedChanged
    {
      add { m_speedChanged += value; }
      remove { m_speedChanged -= value; }
    }

		[Category("VideoSource"),Browsable(true)]
    public event SourceEventHandler SourceClosed
    {
      add { m_srcShutEvt += value; }
      remove { m_srcShutEvt -= value; }
    }
		#endregion DYNCODE EVENTARGS

    #region DYNCODE INTERFACE SPECIFICS
    public override Color BackColor
    {
      set
      {
        // The colour is applied to the child window as well, because it covers this control. The
        // getter reads the base value only.
        LOG.DEBUG_SDK("Setting background color to: {0}", value.Name);
        base.BackColor = value;

        // Proxied to child window
        m_vidWindow.BackColor = value;
      }
      get
      {
        return base.BackColor;
      }
    }

    [Browsable(false)]
    public bool FullScreen
    {
      get
      {
        CheckDisposed();
        return (m_fs != null);
      }
      set
      {
        CheckDisposed();
        // Turning on moves the window into a new form sized to the bounds of the screen that holds
        // this control, and hides the cursor until switching back. Setting true while already full
        // screen does nothing.
        if ((m_fs == null) && value != false)
        {
          LOG.INFO_SDK("Switching to full screen mode");
          m_fs = new FullScreenForm(this);
          m_fs.BackColor = BackColor;
          m_fs.Controls.Add(m_vidWindow);
          m_fs.Bounds = Screen.FromControl(this).Bounds;
          m_fs.StartPosition = FormStartPosition.Manual;
          m_fs.Show();
          m_fs.TopLevel = true;

          Cursor.Hide();
          LOG.INFO_SDK("Switch complete");
          if (m_fullScreenEvent != null)
            m_fullScreenEvent(this, new EventArgs());
        }
        else if ((m_fs != null) && (false == value) && m_fs.Visible)
        {
          // Leaving needs the form to be visible. The window is re-added to this control before
          // the form is disposed, the cursor is shown again, and FullScreenChanged fires only on
          // an actual change.
          LOG.INFO_SDK("Switching back from fullscreen mode");
          m_fs.Hide();
          Controls.Add(m_vidWindow);
          m_fs.Dispose(); m_fs = null;
          Cursor.Show();
          LOG.INFO_SDK("Switch complete");
          if (m_fullScreenEvent != null)
            m_fullScreenEvent(this, new EventArgs());
        }
      }
    }

    [Browsable(true), Category("Appearance")]
    public event EventHandler FullScreenChanged
    {
      add { m_fullScreenEvent += value; }
      remove { m_fullScreenEvent -= value; }
    }

    [Category("Layout"), Bindable(true), DefaultValue(false),
    Description("Indicates whether the aspect ratio of the video stream is" +
                " maintained")]
    public bool KeepAspectRatio
    {
      get
      {
        CheckDisposed();
        return m_vidWindow.KeepAspectRatio;
      }
      set
      {
        // The value is logged before the disposal check, so a call on a disposed control is still
        // logged before it throws.
        LOG.INFO_SDK("Setting KeepAspectRatio to {0}", value);
        CheckDisposed();

        m_vidWindow.KeepAspectRatio = value;
      }
    }

    public Size DisplayResolution
    {
      get
      {
        CheckDisposed();

        return m_vidWindow.Resolution;
      }
    }
    
    public Rectangle VideoRectangle
    {
      get
      {
        CheckDisposed();

        return m_vidWindow.VideoRectangle;
      }
    }

    public Size SourceResolution
    {
      get
      {
        CheckDisposed();
        return m_vidWindow.SourceSize;
      }
    }

    public Size ScaledResolution
    {
      get
      {
        CheckDisposed();
        return m_vidWindow.ScaledResolution;
      }
    }

    public Size VideoResolution
    {
      get
      {
        CheckDisposed();
        // Returns the same value as ScaledResolution.
        return m_vidWindow.ScaledResolution;
      }
    }

		#region IVideo implementation
		[Category("Appearance"),Browsable(true)]
    public Image OSDBitmap
    {
      get
      {
        CheckDisposed();
        return m_vidWindow.OSDBitmap;
      }
      set
      {
        CheckDisposed();
        m_vidWindow.OSDBitmap = value;
      }
    }

		[Category("Appearance"),Browsable(true)]
    public void SetOSDBitmap(Image osdImage, AnchorPoint anchorPoint, int nHorizontalOffset, int nVerticalOffset, bool fScaleOSD)
    {
      // The offsets are packed into one Point and passed with the anchor and scaling flag.
      Point pt = new Point(nHorizontalOffset, nVerticalOffset);
      m_vidWindow.SetOSDBitmap(osdImage, anchorPoint, pt, fScaleOSD);
    }

		[Category("Appearance"),Browsable(true)]
    public void ClearOSD()
    {
      // Clears the overlay by passing a null image with a default anchor, zero offset and no
      // scaling.
      m_vidWindow.SetOSDBitmap(null, default(AnchorPoint), new Point(0,0), false);
    }

    [Browsable(false)]
    public Rectangle ZoomRectangle
    {
      get
      {
        CheckDisposed();
        return m_vidWindow.ZoomRectangle;
      }
      set
      {
        LOG.INFO_SDK("Setting zoom rectangle: {0}", value.ToString());
        CheckDisposed();
        m_vidWindow.ZoomRectangle = value;
      }
    }

    [Browsable(false)]
    public void ClearZoomRectangle()
    {
      LOG.INFO_SDK("Clearing zoom rectangle");
      CheckDisposed();
      m_vidWindow.ClearZoomRectangle();
    }

    [Browsable(false)]
    public Image ScreenCapture
    {
      get
      {
        // Unlike most properties here, there is no disposal check; the capture is taken from the
        // window.
        LOG.INFO_SDK("Capturing screen shot");

        Image shot = m_vidWindow.ScreenCapture;

        LOG.INFO_SDK("Captured screen shot");

        return shot;
      }
    }
		#endregion IVideo Imp

		#region IMediaSink Imp
    [Category("Behavior"), Browsable(true), DefaultValue(RenderMode.ApplicationDraw)]
    public RenderMode RenderMode
    {
      get { return m_vidWindow.RenderMode; }
      set { m_vidWindow.RenderMode = value; }
    }
    [Category("Appearance"), Browsable(true)]
    public Image InactiveImage
    {
      get { return m_vidWindow.InactiveImage; }
      set { m_vidWindow.InactiveImage = value; }
    }
    [Category("Appearance"), Browsable(true), DefaultValue(true)]
    public bool InactiveImageScaled
    {
      get { return m_vidWindow.InactiveImageScaled; }
      set { m_vidWindow.InactiveImageScaled = value; }
    }
    [Browsable(true), Category("Statistics")]
    public void GetAggregateStats(out double nDiskReadThroughput,
                                  out double nDiskWriteThroughput,
                                  out double nNetInputBitrate,
                                  out double nNetOutputBitrate)
    {
      // These are global figures from the shared MediaStatsHandler across all sessions, not this
      // control's: disk read and network input bitrates by context, plus global write and send
      // rates.
      nDiskReadThroughput =
        MediaStatsHandler.StatHandler.GlobalInputBitRate(
        STAT_CONTEXT_TYPE.STAT_CONTEXT_DISK);
      nDiskWriteThroughput =
        MediaStatsHandler.StatHandler.GlobalWriteThroughput;
      nNetInputBitrate =
        MediaStatsHandler.StatHandler.GlobalInputBitRate(
        STAT_CONTEXT_TYPE.STAT_CONTEXT_NETWORK);
      nNetOutputBitrate =
        MediaStatsHandler.StatHandler.GlobalSendBitRate;
    }

    [Browsable(true), Category("Statistics")]
    public Galvoza.Shared.InputStatistics SessionReceiveStats
    {
      get
      {
        // Returns null once disposed, and also stays null until an input handler has been found at
        // least once.
        if (IsDisposed) return null;
         
        IStatHandler stats =
          MediaStatsHandler.GetStatHandler(
          ((IMediaSink)m_vidWindow).StatHandlers, STAT_HANDLER_TYPE.STAT_HANDLER_INPUT);

        if (stats != null)
        {
          InputStats iStats = stats as InputStats;
          // The instance is recreated when there is none yet or when its type disagrees with the
          // handler context; the two bools differ exactly when they disagree.
          if (m_inputStats == null ||
              (iStats.HandlerContext == STAT_CONTEXT_TYPE.STAT_CONTEXT_NETWORK) != (m_inputStats is NetReceiveStatistics))
          {
            // The concrete statistics type follows the current handler context. A later source
            // with a different context gets a new instance of the matching type.
            if (iStats.HandlerContext == STAT_CONTEXT_TYPE.STAT_CONTEXT_NETWORK)
              m_inputStats = new NetReceiveStatistics();
            else m_inputStats = new ReadStatistics();
          }

          // The counters are copied on every read, so the returned object reflects the handler at
          // call time.
          m_inputStats.nPackets = (ulong)iStats.ReadPackets;
          m_inputStats.nBytes = (ulong)iStats.ReadBytes;
          m_inputStats.nBlocks = (ulong)iStats.ReadBlocks;
          m_inputStats.nAvgBlockTime = iStats.AvgBlockTime;

          // Network context fills the network fields. Otherwise the read throughput is the bitrate
          // divided by 8, turning bits into bytes: 8000 becomes 1000.
          if (iStats.HandlerContext == STAT_CONTEXT_TYPE.STAT_CONTEXT_NETWORK)
          {
            (m_inputStats as NetReceiveStatistics).nOutOfSequence =
              (ulong)iStats.OutOfSequencePackets;
            (m_inputStats as NetReceiveStatistics).nInputBitrate =
              iStats.InputBitRate;
            (m_inputStats as NetReceiveStatistics).nDroppedPackets =
              (ulong)iStats.DroppedPackets;
          }
          else
          {
            (m_inputStats as ReadStatistics).nReadThroughput =
              iStats.InputBitRate / 8.0;
          }
        }

        return m_inputStats;
      }
    }

    [Browsable(true), Category("Statistics")]
    public VideoDecodingStatistics SessionDecodeStats
    {
      get
      {
        // The same object is returned on every call. When no decode handler exists, it keeps the
        // values from the last successful read.
        if (IsDisposed) return null;

        IStatHandler stats =
          MediaStatsHandler.GetStatHandler(
          ((IMediaSink)m_vidWindow).StatHandlers, STAT_HANDLER_TYPE.STAT_HANDLER_DECODE);

        if (stats != null)
        {
          DecoderStats iStats = stats as DecoderStats;

          m_decStats.nAvgDecodeTime = iStats.AverageDecodeTime;
          m_decStats.nDecodedBlocks = (ulong)iStats.DecodedBlocks;
          m_decStats.nDecodeFailures = (ulong)iStats.DecodeFailures;
          // For example, 2500 becomes 2.5.
          m_decStats.nDecoderSessionTime = iStats.DecoderSessionTime / 
                                           1000.0; // Convert from ms to s
          m_decStats.nFrameCount = (ulong)iStats.MediaCount;
          m_decStats.nFrameRate = iStats.MediaRate;
        }

        return m_decStats;
      }
    }

    [Browsable(true), Category("Statistics")]
    public VideoRenderingStatistics SessionRenderStats
    {
      get
      {
        // Same pattern as SessionDecodeStats: refreshed in place and returned even when no render
        // handler exists.
        if (IsDisposed) return null;

        IStatHandler stats =
          MediaStatsHandler.GetStatHandler(
          ((IMediaSink)m_vidWindow).StatHandlers, STAT_HANDLER_TYPE.STAT_HANDLER_RENDER);

        if (stats != null)
        {
          RenderStats iStats = stats as RenderStats;

          // Copy stats to public property
          m_renderStats.nAvgRenderTime = iStats.AverageRenderTime;
          m_renderStats.nDisplayedPictures = (ulong) iStats.DisplayPictures;
          m_renderStats.nDroppedPictures = (ulong)iStats.DroppedPictures;
        }

        return m_renderStats;
      }
    }

    [Category("Behavior"), DefaultValue(false), Browsable(true)]
    public bool TimeThrottle
    {
      get { return m_vidWindow.TimeThrottle; }
      set { m_vidWindow.TimeThrottle = value; }
    }
		#endregion IMediaSink Imp
		#endregion

		#region DYNCODE IMEDIACLIENT IMPLEMENTATION
    #region Connection properties
    /// <summary>
    /// Forwards the asynchronous connect; EndConnect must be given the IAsyncResult returned here.
    /// </summary>
    public IAsyncResult BeginConnect(string target, 
                                     NamedValue[] options,
                                     AsyncCallback callback,
                                     object asyncState)
    {
      return m_client.BeginConnect(target, options, callback, asyncState);
    }
    public void EndConnect(IAsyncResult result)
    {
      m_client.EndConnect(result);
    }

    [Browsable(false)]
    public bool IsConnecting
    {
      get { return m_client.IsConnecting; }
    }

    [Browsable(false)]
    public string Target
    {
      get { return m_client.Target; }
    }
    

    /// <summary>
    ///  Connects the client to a media source
    /// </summary>
    /// <param name="target">A string indicating the target URI</param>
    public void Connect(string target)
    {
      m_client.Connect(target);
    }
    /// <summary>
    /// Connects the client to a media source
    /// </summary>
    /// <param name="target">A string indicating the target URI</param>
    /// <param name="options">An array of <see cref="NamedValue"/> indicating connection options</param>
    public void Connect(string target, params NamedValue[] options)
    {
      m_client.Connect(target, options);
    }


    /// <summary>
    ///  Determines whether the client is connected
    /// </summary>
    [Browsable(false)]
    public bool IsConnected
    {
      get { return m_client.IsConnected; }
    }


    /// <summary>
    ///  Diconnects the client from the current media source
    /// </summary>
    public void Disconnect()
    {
      // Keep track of the target
      string trg = Target;

      // Target is read before disconnecting so the event carries the target that was connected.
      // SourceClosed is raised from the thread pool and then marshalled, so it arrives after
      // Disconnect returns, and not at all when there was no target.
      m_client.Disconnect();

      if (trg != null)
      {
        System.Threading.ThreadPool.QueueUserWorkItem(new
                                    WaitCallback(FireSourceClosed), trg);
      }
    }
    #endregion Connection properties

    /// <summary>
    ///  Gets whether the client is able to play back media normally
    /// e.g. start and stop.
    /// </summary>
    /// <value>true if the client can play normally</value>
    [Browsable(false)]
    public bool CanStartAndStop
    {
      get { return m_client.CanStartAndStop; }
    }

    /// <summary>
    /// Gets whether the client is able to play back media with the
    /// Pause state
    /// </summary>
    /// <value>true if the client can play with the pause state</value>
    [Browsable(false)]
    public bool CanPauseAndResume
    {
      get { return m_client.CanPauseAndResume; }
    }

    /// <summary>
    /// Gets whether the client is able to adjust the playback position
    /// </summary>
    /// <value>true if the client source can adjust playback position</value>
    [Browsable(false)]
    public bool CanAdjustPosition
    {
      get { return m_client.CanAdjustPosition; }
    }

    /// <summary>
    /// Gets whether the client is able to adjust the playback speed
    /// </summary>
    /// <value>true if the client can adjust playback speed</value>
    [Browsable(false)]
    public bool CanAdjustSpeed
    {
      get { return m_client.CanAdjustSpeed; }
    }

    /// <summary>
    /// Gets whether the client can request a key frame
    /// </summary>
    /// <value>true if the client supports keyframe requests</value>
    [Browsable(false)]
    public bool CanRequestKeyFrame
    {
      get { return m_client.CanRequestKeyFrame; }
    }
    

    /// <summary>
    /// Gets the minimum playback speed of the client
    /// </summary>
    /// <remarks>Reverse playback is indicated by negative values</remarks>
    /// <value>A double indicating the minimum speed</value>
    [Browsable(false)]
    public double MinSpeed
    {
      get { return m_client.MinSpeed; }
    }


    /// <summary>
    /// Gets the maximum playback speed of the client
    /// </summary>
    /// <remarks>Reverse playback is indicated by negative values</remarks>
    /// <value>A double indicating the maximum speed</value>
    [Browsable(false)]
    public double MaxSpeed
    {
      get { return m_client.MaxSpeed; }
    }


    /// <summary>
    /// Determines whether the client has playback started
    /// </summary>
    [Browsable(false)]
    public bool IsStarted
    {
      get { return m_client.IsStarted; }
    }


    /// <summary>
    /// Determines whether the client has playback paused
    /// </summary>
    [Browsable(false)]
    public bool IsPaused
    {
      get { return m_client.IsPaused; }
    }

    /// <summary>
    /// Gets or sets the playback position of the client
    /// </summary>
    /// <value>A double indicating playback position in seconds,
    /// returns negative on failure.</value>
    [Browsable(false)]
    public double Position
    {
      get { return m_client.Position; }
      set { m_client.Position = value; }
    }

    /// <summary>
    /// Gets the length of the playback (in seconds)
    /// </summary>
    /// <value>A double indicating the source length. Returns negative on 
    /// failure.</value>
    [Browsable(false)]
    public double Length
    {
      get { return m_client.Length; }
    }

    /// <summary>
    /// Gets or sets the client playback speed
    /// </summary>
    ///  <remarks>Reverse playback is indicated by negative values</remarks>
    /// <value>A double indicating the playback speed or -1 on
    /// failure</value>
    [Browsable(false)]
    public double Speed
    {
      get { return m_client.Speed; }
      set { m_client.Speed = value; }
    }


    /// <summary>
    /// Resumes paused playback
    /// </summary>
    public void Resume()
    {
      m_client.Resume();
    }


    /// <summary>
    /// Starts client playback.
    /// </summary>
    public void Start()
    {
      // The window is made active before the client starts; OnWinPlayStart sets the same state
      // again when the window reports that playback has started.
      m_vidWindow.SwapActiveState(true);
      m_client.Start();
    }


    /// <summary>
    /// Stops client playback
    /// </summary>
    public void Stop()
    {
      // Reverse order of Start: the client stops first, then the window is made inactive.
      m_client.Stop();
      m_vidWindow.SwapActiveState(false);
    }


    /// <summary>
    /// Requests a keyframe from the source
    /// </summary>
    public void RequestKeyFrame()
    {
      m_client.RequestKeyFrame();
    }


    /// <summary>
    /// Pauses client playback
    /// </summary>
    public void Pause()
    {
      m_client.Pause();
    }


    /// <summary>
    /// Gets a client parameter
    /// </summary>
    /// <returns>The parameter value</returns>
    /// <param name="strParamName">A string indicating the
    /// parameters name</param>
    public object GetParameter(string strParamName)
    {
      return m_client.GetParameter(strParamName);
    }

    /// <summary>
    /// Determines whether a parameter is supported
    /// </summary>
    /// <param name="strParamName">A string indicating the name
    /// of the parameter to query</param>
    /// <returns>true if the parameter is supported</returns>
    public bool IsParameterQuerySupported(string strParamName)
    {
      return m_client.IsParameterQuerySupported(strParamName);
    }

    /// <summary>
    /// Passes control names and data through unchanged; IsGenericControlSupported can be checked
    /// first.
    /// </summary>
    public object GenericControl(string controlName, object controlData)
    {
      return m_client.GenericControl(controlName, controlData);
    }

    public bool IsGenericControlSupported(string controlName)
    {
      return m_client.IsGenericControlSupported(controlName);
    }

		#endregion DYNCODE IMEDIACLIENT IMP

    #region DYNCODE IPTZCONTROLS
    bool Galvoza.Core.Ptz.IPTZControl.IsCapable
    {
      // True only when the source is connected and reports CAN_USE_PTZ_CONTROL, using the same
      // checks as GetCtrl.
      get { return HasCapability(MedSrcCaps.CAN_USE_PTZ_CONTROL); }
    }

    bool Galvoza.Core.Ptz.IPTZControl.SetAddress(int address)
    {
      IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_USE_PTZ_CONTROL);
      if (ctrl == null) return false;

      // Each PTZ setter returns false when no PTZ-capable control is available; otherwise it sends
      // a named command to the source and casts the reply to bool.
      return ((bool)ctrl.Control("PTZ_SetAddress", address));
    }

    bool Galvoza.Core.Ptz.IPTZControl.SetSerialPort(int port)
    {
      IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_USE_PTZ_CONTROL);
      if (ctrl == null) return false;

      return ((bool)ctrl.Control("PTZ_SetSerialPort", port));
    }

    bool Galvoza.Core.Ptz.IPTZControl.SetProtocol(string type)
    {
      IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_USE_PTZ_CONTROL);
      if (ctrl == null) return false;

      return ((bool)ctrl.Control("PTZ_SetProtocol", type));
    }

    bool Galvoza.Core.Ptz.IPTZControl.SetDirection(double pan, double tilt, double zoom)
    {
      IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_USE_PTZ_CONTROL);
      if (ctrl == null) return false;

      // The three values are packed into one array in the order pan, tilt, zoom.
      return ((bool)ctrl.Control("PTZ_SetDirection", new double[] { pan, tilt, zoom }));
    }


    object Galvoza.Core.Ptz.IPTZControl.Control(string control, object args)
    {
      // Generic passthrough to the source control; returns null when no PTZ-capable control is
      // available.
      IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_USE_PTZ_CONTROL);
      if (ctrl == null) return null;

      return ctrl.Control(control, args);
    }

    string[] Galvoza.Core.Ptz.IPTZControl.ControlsSupported()
    {
      IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_USE_PTZ_CONTROL);
      // Returns an empty array rather than null when PTZ is unavailable.
      if (ctrl == null) return new string[]{};

      return ctrl.ListControls();
    }

    bool Galvoza.Core.Ptz.IPTZControl.AreControlsSupported(params string[] controls)
    {
      if (controls != null)
      {
        IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_USE_PTZ_CONTROL);
        if (ctrl != null)
        {
          // The supported list is copied once for membership tests. The loop fails on the first
          // null or unlisted name.
          System.Collections.Generic.List<string> ctrlslist = new System.Collections.Generic.List<string>(ctrl.ListControls());
          foreach (string control in controls)
          {
            if (control == null || !ctrlslist.Contains(control))
            {
              return false;
            }
          }
        }
      }
      return true;
    }

    string[] Galvoza.Core.Ptz.IPTZControl.ProtocolsSupported()
    {
      IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_USE_PTZ_CONTROL);
      if (ctrl == null) return new string[] { };

      // Queries the source with PTZ_GetProtocols and casts the reply to a string array; returns an
      // empty array when PTZ is unavailable.
      return ((string[])ctrl.Control("PTZ_GetProtocols", null));
    }
		#endregion IPTZControls
	}
}
