/*
 * Hosts one VideoClient for live or recorded video and one RCDisplayPanel for remote display
 * devices, and shows exactly one of the two through ViewerState. Connect, StartPlayback,
 * Disconnect and the other long operations exist as plain methods and as Begin/End pairs that hand
 * the method name to DoBeginInvoke. A shared SimpleMutex makes Connect, Disconnect and
 * PrivStartPlayback refuse to start while another holds it. m_target holds the current target, and
 * IsDevice, IsPlayback, IsDisplay and Playback are all derived from its runtime type. Optional
 * buttons are hooked up by their property setters, and UpdateButtons recomputes their Enabled and
 * Checked state after each change of player state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using JaldeMex.CCTV.Client;
using System.ComponentModel;

using Galvoza.Core.Media;
using Galvoza.Core.Ptz;
using Galvoza.NetMedEx.Utility;
using Galvoza.Shared;
using Galvoza.SDKs.NMClientSDK;
using Galvoza.Core;

using System.Reflection;

namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// Serves as both a player control and an IRCPlayer. IRCPlayer.UtcPosition is implemented
    /// explicitly at the end of the class, on top of AbsPositionUTC and SetPositionAbsolute.
    /// </summary>
    public sealed class RCViewer : RCBaseControl, IRCPlayerControl, IRCPlayer
    {
        /// <summary>
        /// Each of these strings is a handler key. A public event's add and remove accessors store
        /// handlers under its key through AddHandler and RemoveHandler, and CallEventAsync or
        /// CallEventOnGui raises the event with that same key.
        /// </summary>
        private const string ConnectedEvent = "ConnectedEvent";
        private const string PlayStartedEvent = "PlayStartedEvent";
        private const string PlaySpeedChangedEvent = "PlaySpeedChangedEvent";
        private const string DisconnectedEvent = "DisconnectedEvent";
        private const string PlayStoppedEvent = "PlayStoppedEvent";
        private const string SnapshotEvent = "SnapshotEvent";
        private const string FullScreenEvent = "FullScreenEvent";
        private const string ConnectingEvent = "ConnectingEvent";
        /// <summary>
        /// Sentinel meaning that a playback start offset has not been set. Both offset fields start
        /// at TimeSpan.MinValue and are compared against it with ==, so assigning MinValue later
        /// means "not set" again.
        /// </summary>
        private readonly TimeSpan PLAYBACK_OFFSET_NOT_SET = TimeSpan.MinValue;
        /// <summary>
        /// Used by OnGotoEndClick for recordings that have no fixed end and no
        /// PlaybackStartOffsetFromEnd. The seek lands 30 seconds before the current UTC time,
        /// clamped to the clip start.
        /// </summary>
        private readonly TimeSpan DEFAULT_GO_TO_END_OFFSET = TimeSpan.FromMilliseconds(30000);

        /// <summary>
        /// Lets UpdateButtons re-post itself through BeginInvoke when it is called off the UI
        /// thread.
        /// </summary>
        public delegate void UpdateButtonsDelegate();

        /// <summary>
        /// Local shows and enables the video client. Remote shows and enables the display panel for
        /// a display device. The ViewerState setter applies the switch to both child controls.
        /// </summary>
        private enum RCViewerState
        {
            Local,
            Remote
        };

        /// <summary>
        /// Raised with a target and message when Connect throws, and with no arguments when the
        /// parent lookup for a display device fails.
        /// </summary>
        private const string ConnectionFailedEvent = "ConnectionFailed;";
        private const string BeforeConnectEvent = "BeforeConnect";
        private const string RangeChangedEvent = "RangeChanged";
        private const string PlayableChangedEvent = "PlayableChanged";
        
        /// <summary>
        /// Fast-forward and rewind scale the speed by this factor in CalcPlaySpeed, so forward
        /// speeds step 1, 2, 4 up to MaxSpeed and reverse speeds step -1, -2, -4 down to MinSpeed.
        /// </summary>
        private const double SpeedFactor = 2;
        /// <summary>
        /// Speed of 1x. Its negation, -1, is normal reverse play and is used as the floor or
        /// ceiling when CalcPlaySpeed crosses direction.
        /// </summary>
        private const double NormalPlaySpeed = 1;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Renders live and recorded video. Most of the player state read here comes from it:
        /// connected, started, paused, speed and position.
        /// </summary>
        private VideoClient m_videoClient;
        /// <summary>
        /// Renders remote display devices instead of the local video. It is visible only while
        /// ViewerState is Remote.
        /// </summary>
        private RCDisplayPanel m_displayPanel;
        /// <summary>
        /// The currently connected target. Connect sets it only after the video client connects,
        /// OnGotDisplayParent sets it for a display device, and OnPlaybackInfo replaces it with a
        /// refreshed RCRecPlay. Disconnect clears it.
        /// </summary>
        private IRCTarget m_target;
        /// <summary>
        /// Anchor applied whenever VideoOverlay is assigned. ConvertAnchor turns it into an
        /// AnchorPoint and a stretched flag.
        /// </summary>
        private RCAnchor m_overlayPlacement;
        /// <summary>
        /// Computed in Connect for device targets and cleared by Disconnect. It gates the record
        /// button, CanRecord and IsRecording.
        /// </summary>
        private bool m_canRecord;
        /// <summary>
        /// Job ID returned by the recorder service while a spot recording made through the recorder
        /// is running. A non-null value, together with m_canRecord, makes IsRecording true.
        /// </summary>
        private string m_recjobID;
        /// <summary>
        /// Recording handle returned by the device manager while a spot recording made through the
        /// device manager is running. Disconnect and StopSpotRecording use its RecID to stop the
        /// recording.
        /// </summary>
        private RCDevRec m_devRec;
        /// <summary>
        /// Set only by PrivStartPlayback, when this viewer created the playback session itself, and
        /// cleared by Disconnect. Disconnect and Dispose close the session on the server only while
        /// this is true.
        /// </summary>
        private bool m_ownsPlayback;
        /// <summary>
        /// UTC time at which the video client last connected. For a live stream Position is
        /// measured from it.
        /// </summary>
        private DateTime m_utcConnect;
        /// <summary>
        /// UTC time of the last Pause call. It freezes Position and AbsPositionUTC for a live
        /// stream while the stream is paused.
        /// </summary>
        private DateTime m_utcPaused;
        /// <summary>
        /// Lease returned by GetResourceLease in Connect. OnLeaseRenewal and OnLeaseLost compare
        /// against it, and Disconnect drops it and resets it to null.
        /// </summary>
        private string m_leaseID;
        /// <summary>
        /// Watermark password. Connect passes it to the video client for playback targets only, and
        /// the Watermark setter also applies it right away.
        /// </summary>
        private string m_strWaterMark;
        /// <summary>
        /// Held for the whole of Connect, Disconnect and PrivStartPlayback. A second caller whose
        /// Acquire fails logs a warning and returns without acting. IsConnecting reports whether it
        /// is held.
        /// </summary>
        private SimpleMutex m_mutex = new SimpleMutex();
        /// <summary>
        /// Optional start offsets, both equal to PLAYBACK_OFFSET_NOT_SET until assigned. They are
        /// read by CalculatePlaybackPosition and OnGotoEndClick, and OnDragDrop overwrites the
        /// offset from the start.
        /// </summary>
        private TimeSpan m_playbackOffsetFromEnd = TimeSpan.MinValue;
        private TimeSpan m_playbackOffsetFromStart = TimeSpan.MinValue;

        /// <summary>
        /// External button controls supplied by the host. Each stays null until assigned, and each
        /// click handler checks for null and for Enabled before acting.
        /// </summary>
        private Control m_playFButton, m_playRButton, m_stopButton,
            m_pauseButton, m_recButton, m_fullScrButton, m_snapButton,
            m_ffButton, m_rwButton, m_disconButton, m_gotoStartButton,
            m_gotoEndButton, m_stepForwardButton, m_stepBackwardButton;

        /// <summary>
        /// External controller. The PlayController setter moves this viewer's registration from the
        /// old controller to the new one.
        /// </summary>
        private IRCPlayController m_playController;
        /// <summary>
        /// Subscribers to PlaybackNotifications. NotifyPlayerAction invokes them synchronously
        /// after each play action.
        /// </summary>
        private event SyncPlaybackHandler m_playbackNotifier;
        /// <summary>
        /// When true, OnDragDrop returns at once for recordings dragged from a remote device (an
        /// RCDragOperation whose IsRecording is true). Other kinds of drop are not affected.
        /// </summary>
        private bool m_fIgnorePlaybackDrops;
        /// <summary>
        /// The constructor writes the initial state again through the property, so that the
        /// visibility of both child controls matches this value.
        /// </summary>
        private RCViewerState m_viewerState = RCViewerState.Local;
        /// <summary>
        /// We use this variable to prevent the multiple calls to OnGotDisplayParent
        /// from clobbering a device's display. It is possible to cause a display
        /// device to be asked for its parent twice or more times, which can cause
        /// the response to be returned out of order with regard to the object passed
        /// into ConnectDisplay. This variable is used to ensure we don't try connect a 
        /// stale device (effectively ignore the request as we know we're no_longer 
        /// dealing with that device
        /// 
        /// Also, its a way of optimising the UI for such cases - i.e. its possible for the user to override
        /// the connection since we are in a LIVE environment, i.e. optimise for user control
        /// </summary>
        private RCDevice m_workingDisplayDev;
        /// <summary>
        /// Guards m_workingDisplayDev. DisplayDev writes it and IsDisplayDev reads it, both under
        /// this lock.
        /// </summary>
        private object m_displayDevLock = new object();

        /// <summary>
        /// Creates the video client and display panel and applies their resources. It routes every
        /// video client event to a handler here, most of which re-raise the input through this
        /// control's own On* methods, so the host sees clicks, keys and drags as coming from the
        /// viewer.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCViewer));
            this.m_videoClient = new Galvoza.SDKs.NMClientSDK.VideoClient();
            this.m_displayPanel = new JaldeMex.CCTV.UI.RCDisplayPanel();
            this.SuspendLayout();
            // 
            // m_videoClient
            // 
            this.m_videoClient.AllowDrop = true;
            resources.ApplyResources(this.m_videoClient, "m_videoClient");
            this.m_videoClient.FullScreen = false;
            this.m_videoClient.InactiveImage = null;
            this.m_videoClient.InactiveImageScaled = false;
            this.m_videoClient.KeepAspectRatio = true;
            this.m_videoClient.Name = "m_videoClient";
            this.m_videoClient.OSDBitmap = null;
            this.m_videoClient.Position = -1;
            this.m_videoClient.Speed = 0;
            this.m_videoClient.ZoomRectangle = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.m_videoClient.PlaySpeedChanged += new System.EventHandler(this.OnPlaySpeedChanged);
            this.m_videoClient.SourceClosed += new Galvoza.Shared.SourceEventHandler(this.SourceClosed);
            this.m_videoClient.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.OnVideoMouseWheel);
            this.m_videoClient.PlayStopped += new System.EventHandler(this.OnPlayStopped);
            this.m_videoClient.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnVideoMouseUp);
            this.m_videoClient.DoubleClick += new System.EventHandler(this.OnVideoDoubleClick);
            this.m_videoClient.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnVideoDragDrop);
            this.m_videoClient.MouseEnter += new System.EventHandler(this.OnVideoMouseEnter);
            this.m_videoClient.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnVideoMouseMove);
            this.m_videoClient.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnVideoMouseDown);
            this.m_videoClient.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnVideoDragEnter);
            this.m_videoClient.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnVideoKeyPress);
            this.m_videoClient.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnVideoKeyUp);
            this.m_videoClient.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnVideoKeyDown);
            this.m_videoClient.PlayStarted += new System.EventHandler(this.OnPlayStarted);
            this.m_videoClient.MouseHover += new System.EventHandler(this.OnVideoMouseHover);
            this.m_videoClient.MouseLeave += new System.EventHandler(this.OnVideoMouseLeave);
            this.m_videoClient.Click += new System.EventHandler(this.OnVideoClick);
            // 
            // m_displayPanel
            // 
            this.m_displayPanel.AllowDrop = true;
            this.m_displayPanel.ConnectImage = ((System.Drawing.Image)(resources.GetObject("m_displayPanel.ConnectImage")));
            this.m_displayPanel.DisconnectImage = ((System.Drawing.Image)(resources.GetObject("m_displayPanel.DisconnectImage")));
            resources.ApplyResources(this.m_displayPanel, "m_displayPanel");
            this.m_displayPanel.EmptyImage = ((System.Drawing.Image)(resources.GetObject("m_displayPanel.EmptyImage")));
            this.m_displayPanel.ErrorImage = ((System.Drawing.Image)(resources.GetObject("m_displayPanel.ErrorImage")));
            this.m_displayPanel.Name = "m_displayPanel";
            this.m_displayPanel.NoSnapshotImage = ((System.Drawing.Image)(resources.GetObject("m_displayPanel.NoSnapshotImage")));
            // 
            // RCViewer
            // 
            this.AllowDrop = true;
            this.Controls.Add(this.m_videoClient);
            this.Controls.Add(this.m_displayPanel);
            this.Name = "RCViewer";
            resources.ApplyResources(this, "$this");
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnter);
            this.ResumeLayout(false);

        }

        public RCViewer()
        {
            // Must run before the ViewerState assignment below, because the setter touches
            // m_displayPanel and m_videoClient, which are created here.
            InitializeComponent();
            // Every raise of the ConnectedEvent key also refreshes the buttons, because this
            // handler is registered alongside the host's handlers.
            Connected += new EventHandler(HandleConnected);
            InitializeViewerState();

            // Turns connect and disconnect of the display panel into this viewer's Connected and
            // Disconnected events. On disconnect it also switches back to Local.
            m_displayPanel.Connected += new EventHandler(OnDisplayPanelConnected);
            m_displayPanel.Disconnected += new EventHandler(OnDisplayPanelDisconnected);
        }

        /// <summary>
        /// Device manager event, subscribed in OnLoggedIn. It disconnects only when the current
        /// target is an RCDevice whose DeviceID matches the removed one. Playback targets cast to
        /// null and are left alone.
        /// </summary>
        private void OnDeviceRemoved(object sender, RCDevClientEventArgs e)
        {
            // The event can arrive on another thread, so the call is re-posted to the UI thread
            // with the same arguments before any state is read.
            if (InvokeRequired)
            {
                BeginInvoke(new RCDevClientEventHandler(OnDeviceRemoved),
                    new object[] { sender, e });
                return;
            }
            RCDevice dev = m_target as RCDevice;

            if (dev != null && dev.DeviceID == e.DeviceID)
            {
                BeginDisconnect(OnDisconnectComplete, null);
            }
        }

        /// <summary>
        /// Completion callback for the BeginClosePlayback started by Disconnect for recorder
        /// playbacks. It re-posts to the UI thread, ends the call on the recorder it finds now, and
        /// passes any error to HandleException.
        /// </summary>
        private void OnPlaybackClosed(IAsyncResult asyncResult)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnPlaybackClosed),
                    new object[] { asyncResult });
                return;
            }
            try
            {
                RCRecorderClient recorder = Recorder;
                if (recorder != null)
                    recorder.EndClosePlayback(asyncResult);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Device manager counterpart of OnPlaybackClosed, for RCDevPlayback sessions closed by
        /// Disconnect.
        /// </summary>
        private void OnDevPlaybackClosed(IAsyncResult asyncResult)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnDevPlaybackClosed),
                    new object[] { asyncResult });
                return;
            }
            try
            {
                RCDeviceClient manager = DeviceManager;
                if (manager != null)
                    manager.EndClosePlayback(asyncResult);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Completion callback for BeginDisconnect. EndDisconnect surfaces any exception that
        /// Disconnect threw, and HandleException receives it.
        /// </summary>
        private void OnDisconnectComplete(IAsyncResult asyncResult)
        {
            try
            {
                EndDisconnect(asyncResult);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// The video client covers the viewer, so drag events over the video are forwarded to the
        /// viewer's own drag handlers.
        /// </summary>
        private void OnVideoDragEnter(object sender, DragEventArgs e)
        {
            OnDragEnter(e);
        }

        /// <summary>
        /// Accepts a drag by copying AllowedEffect into Effect, and otherwise leaves Effect
        /// untouched. Accepted drops are camera devices, display devices when the panel supports
        /// them, other devices that carry an RCDragOperation while a device manager exists, any
        /// playback object, and RCRecClip or RCDevRec when the matching service can create
        /// playbacks.
        /// </summary>
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(RCDevice)))
            {
                // Determine if we have a camera, display or an event/map device
                //
                RCDevice dev = e.Data.GetData(typeof(RCDevice)) as RCDevice;

                // Device type is matched by exact string comparison against the camera and display
                // type names. Other device types fall through to the RCDragOperation check.
                if (dev.DeviceType == "PelviVel.Devices.Type.Camera")
                {
                    e.Effect = e.AllowedEffect;
                    return;
                }
                else if (dev.DeviceType == "PelviVel.Devices.Type.Display")
                {
                    // If we don't support displays, we don't allow display devices to be dragged onto here
                    if (m_displayPanel.DisplayDeviceSupport)
                    {
                        e.Effect = e.AllowedEffect;
                        return;
                    }
                }
                else if (e.Data.GetDataPresent(typeof(RCDragOperation))
                        && DeviceManager != null)
                {
                    e.Effect = e.AllowedEffect;
                    return;
                }
            }
            else
            {
                // Ready-made playback sessions can be shown without creating anything on a server,
                // so they are accepted without any service check.
                if (e.Data.GetDataPresent(typeof(IRCPlayback))
                    || e.Data.GetDataPresent(typeof(RCRecPlay))
                    || e.Data.GetDataPresent(typeof(RCDevPlayback)))
                {
                    e.Effect = e.AllowedEffect;
                    return;
                }
                else if (e.Data.GetDataPresent(typeof(IRCClip))
                    || e.Data.GetDataPresent(typeof(RCRecClip))
                    || e.Data.GetDataPresent(typeof(RCDevRec)))
                {
                    // An IRCClip that is neither an RCRecClip nor an RCDevRec enters this branch,
                    // but neither inner branch matches it, so the drag is not accepted.
                    if (e.Data.GetDataPresent(typeof(RCRecClip)))
                    {
                        RCRecorderClient recorder = Recorder;

                        if (recorder != null)
                        {
                            if (recorder.CanCreatePlayback)
                            {
                                e.Effect = e.AllowedEffect;
                                return;
                            }
                        }
                    }
                    else if (e.Data.GetDataPresent(typeof(RCDevRec)))
                    {
                        RCDeviceClient manager = DeviceManager;

                        if (manager != null)
                        {
                            if (manager.CanCreatePlayback)
                            {
                                e.Effect = e.AllowedEffect;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forwards drops on the video surface so they follow the same rules as drops on the viewer
        /// itself.
        /// </summary>
        private void OnVideoDragDrop(object sender, DragEventArgs e)
        {
            OnDragDrop(e);
        }

        /// <summary>
        /// Turns the time a drag points at into an offset from the start of the chosen recording.
        /// Example: recording 10:00–11:00 with PlayTime 10:15 gives 15 minutes. A PlayTime that is
        /// unset, outside the range or exactly on either bound gives NOT_SET, and that value
        /// overwrites any offset set before.
        /// </summary>
        private void SetPlaybackOffset(RCDragTarget dragTarget, DateTime recStartTime, DateTime recEndTime)
        {
            TimeSpan position = PLAYBACK_OFFSET_NOT_SET;

            // IsMinDateTime is checked first so that an unset PlayTime is not compared against the
            // recording bounds.
            if (!RCObject.IsMinDateTime(dragTarget.PlayTime))
            {
                if (dragTarget.PlayTime < recEndTime &&
                    dragTarget.PlayTime > recStartTime)
                {
                    position = dragTarget.PlayTime - recStartTime;
                }
            }

            // Assigned in every case, including NOT_SET, so a previous drop's offset cannot carry
            // over into this playback.
            PlaybackStartOffsetFromStart = position;
        }

        /// <summary>
        /// Handles a drop in priority order. A recording dragged from a remote device is looked up
        /// and played. Otherwise a device, RCRecPlay or RCDevPlayback becomes a connect target, and
        /// failing that an RCRecClip or RCDevRec starts a new playback. Drops that match none of
        /// these do nothing.
        /// </summary>
        private void OnDragDrop(object sender, DragEventArgs e)
        {
            IRCTarget target = null;
            // If a recording is being dragged from a remote device, prepare
            // to stream from the recording
            if (e.Data.GetDataPresent(typeof(RCDragOperation))
                && e.Data.GetDataPresent(typeof(RCDevice))
                && DeviceManager != null)
            {
                RCDevice dev = e.Data.GetData(typeof(RCDevice)) as RCDevice;
                RCDragOperation dragOp = e.Data.GetData(typeof(RCDragOperation)) as RCDragOperation;

                // Only drags marked as recordings take this path. A non-recording RCDragOperation
                // falls through and the device is connected live below.
                if (dragOp.IsRecording)
                {
                    if (IgnorePlaybackDrops)
                    {
                        return;
                    }

                    // Handle the drop.
                    RCDragTarget dragTarget = dragOp.GetLocalRecording();

                    // We need to query for the recording
                    RCDevRecQuery recQuery = new RCDevRecQuery();

                    // List the user-specified recorders
                    if (!String.IsNullOrEmpty(dragTarget.RecorderID))
                    {
                        // Narrows the query to the named recorder only when the drag names one.
                        // Otherwise every recorder is searched.
                        recQuery.RecorderIDs = new string[] { dragTarget.RecorderID };
                    }

                    // Add a device to our query
                    RCDeviceQuery devQuery = new RCDeviceQuery();
                    // The query covers exactly the one device the drag refers to.
                    devQuery.DeviceList = new string[] { dragTarget.DeviceID };

                    // Query for recordings
                    RCDevRecQueryResult queryResult = DeviceManager.QueryRecordings(devQuery, recQuery);

                    // If we found some, use the last one, and start streaming
                    if (queryResult.Recordings.Length > 0)
                    {
                        // The result array is copied into a List so that it can be sorted with a
                        // Comparison lambda. The lambda swaps its arguments to get descending
                        // EndUtc.
                        List<RCDevRec> recordings = new List<RCDevRec>(queryResult.Recordings);

                        // Last ending one
                        //
                        recordings.Sort((first, second) =>
                            Comparer<DateTime>.Default.Compare(second.EndUtc, first.EndUtc));

                        // After the descending sort this is the recording that ends last. Example:
                        // recordings ending 09:00, 12:00 and 10:00 yield the 12:00 one.
                        RCDevRec rec = recordings[0];

                        // If playback cannot be created, the method still returns below, so the
                        // device is not connected live as a fallback.
                        if (DeviceManager.CanCreatePlayback)
                        {
                            // The offset is set before BeginStartPlayback so that
                            // PrivStartPlayback for an RCDevRec can seek to it after Play.
                            SetPlaybackOffset(dragTarget, rec.StartUtc, rec.EndUtc);
                            BeginStartPlayback(rec, OnPlaybackStarted, null);
                        }
                        // When the query finds no recordings, control falls through to the general
                        // handling, which connects the device live.
                        return;
                    }
                }
            }

            // Only the first type present becomes the target, checked in this order: RCDevice,
            // RCRecPlay, RCDevPlayback.
            if (e.Data.GetDataPresent(typeof(RCDevice)))
            {
                target = e.Data.GetData(typeof(RCDevice)) as RCDevice;
            }
            else if (e.Data.GetDataPresent(typeof(RCRecPlay)))
            {
                target = e.Data.GetData(typeof(RCRecPlay)) as RCRecPlay;
            }
            else if (e.Data.GetDataPresent(typeof(RCDevPlayback)))
            {
                target = e.Data.GetData(typeof(RCDevPlayback)) as RCDevPlayback;
            }

            // The RCDevice is read again so that playback targets, for which it is null, go
            // straight to BeginConnect. Devices that are neither cameras nor displays are ignored.
            if (target != null)
            {
                // Determine if we have a camera, display or an event/map device
                //
                RCDevice dev = e.Data.GetData(typeof(RCDevice)) as RCDevice;

                // A null device means the target is a playback session, which connects like a
                // camera.
                if (dev == null || dev.DeviceType == "PelviVel.Devices.Type.Camera")
                {
                    // The target is passed as the async state as well. OnConnectComplete does not
                    // read it.
                    BeginConnect(target, OnConnectComplete, target);
                    return;
                }
                else if (dev.DeviceType == "PelviVel.Devices.Type.Display")
                {
                    // This call runs synchronously on the drop. The actual display connect
                    // completes later in OnGotDisplayParent.
                    ConnectDisplay(dev);
                    return;
                }
            }
            else if (e.Data.GetDataPresent(typeof(RCRecClip)))
            {
                // Playback
                RCRecorderClient recorder = Recorder;

                // A dropped recorder clip is played only if a recorder service exists and can
                // create playbacks. Otherwise the drop is silently ignored.
                if (recorder != null)
                {
                    if (recorder.CanCreatePlayback)
                    {
                        RCRecClip clip = e.Data.GetData(typeof(RCRecClip)) as RCRecClip;

                        BeginStartPlayback(clip, OnPlaybackStarted, null);
                        return;
                    }
                }
            }
            else if (e.Data.GetDataPresent(typeof(RCDevRec)))
            {
                // Playback
                RCDeviceClient manager = DeviceManager;

                // Same rule for device manager recordings. No offset is set on this path, so any
                // offset left from an earlier drop still applies.
                if (manager != null && manager.CanCreatePlayback)
                {
                    RCDevRec clip = e.Data.GetData(typeof(RCDevRec)) as RCDevRec;

                    BeginStartPlayback(clip, OnPlaybackStarted, null);
                    return;
                }
            }
        }

        /// <summary>
        /// Completes ConnectDisplay. The async state carries the display device that was requested,
        /// and IsDisplayDev rejects the reply if a newer ConnectDisplay has replaced it. On success
        /// the view switches to Remote and the panel connects the container with the display. Any
        /// failure is logged and raises ConnectionFailed.
        /// </summary>
        private void OnGotDisplayParent(IAsyncResult asyncResult)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new AsyncCallback(OnGotDisplayParent),
                    new object[] { asyncResult });
                return;
            }

            // The display device comes from the async state rather than from a field, so that a
            // late reply can be matched against the request it answers.
            RCDevice displayDev = asyncResult.AsyncState as RCDevice;

            if (!IsDisplayDev(displayDev))
            {
                LOG.WARN(true, "We received a OnGotDisplayParent callback for a different device");
                return;
            }
            try
            {
                // Ending the call yields the container device whose ID ConnectDisplay asked for.
                RCDevice containerDev = DeviceManager.EndGetDeviceInfo(asyncResult);
                // If the panel lacks display support, the reply is dropped and the view stays
                // Local.
                if (m_displayPanel.DisplayDeviceSupport)
                {
                    // Switching to Remote first hides the video client and shows the panel before
                    // the panel connects.
                    ViewerState = RCViewerState.Remote;
                    m_displayPanel.ConnectDisplay(containerDev, displayDev);
                    UpdateButtons();
                    m_target = displayDev;
                }
            }
            catch (Exception ex)
            {
                // Failures of EndGetDeviceInfo, of the panel connect and of the state switch all
                // end here. m_target stays unchanged in that case.
                LOG.ERROR(true, "Couldn't get the parent device for the Video Wall Display complex device: {0}", ex.ToString());
                CallEventAsync(ConnectionFailedEvent);
            }
        }

        /// <summary>
        /// Completion callback for BeginStartPlayback. PrivStartPlayback logs its own failures, so
        /// this mainly receives errors from StartPlayback's checks.
        /// </summary>
        private void OnPlaybackStarted(IAsyncResult asyncResult)
        {
            try
            {
                EndStartPlayback(asyncResult);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Completion callback for BeginConnect. Exceptions that Connect rethrew are passed to
        /// HandleException.
        /// </summary>
        private void OnConnectComplete(IAsyncResult asyncResult)
        {
            try
            {
                EndConnect(asyncResult);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Raised by the video client when its source closes. It refreshes the buttons and raises
        /// Disconnected with the source arguments, then PlayableChanged. m_target and the lease are
        /// left unchanged.
        /// </summary>
        private void SourceClosed(object sender, SourceEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new SourceEventHandler(SourceClosed), new object[] { sender, e });
                return;
            }
            UpdateButtons();

            CallEventAsync(DisconnectedEvent, e);
            CallEventAsync(PlayableChangedEvent);
        }

        /// <summary>
        /// Forwards key events so that host key handlers also work while the video has focus.
        /// </summary>
        private void OnVideoKeyDown(object sender, KeyEventArgs e)
        {
            this.OnKeyDown(e);
        }

        private void OnVideoKeyUp(object sender, KeyEventArgs e)
        {
            this.OnKeyUp(e);
        }

        /// <summary>
        /// Any character key typed over the video leaves full screen. A failure is only logged as a
        /// warning.
        /// </summary>
        private void OnVideoKeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                FullScreen = false;
            }
            catch (Exception ex)
            {
                LOG.WARN(false, "Failed to change screen size on key press: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Buttons are refreshed before the click is forwarded, so host click handlers see
        /// up-to-date button state.
        /// </summary>
        private void OnVideoClick(object sender, EventArgs e)
        {
            UpdateButtons();
            this.OnClick(e);
        }

        /// <summary>
        /// Keeps the buttons that depend on speed in step with speed changes reported by the video
        /// client, then tells host subscribers.
        /// </summary>
        private void OnPlaySpeedChanged(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler(OnPlaySpeedChanged), new object[] { sender, e });
                return;
            }
            UpdateButtons();
            CallEventAsync(PlaySpeedChangedEvent, new System.EventArgs());
        }

        /// <summary>
        /// Recorder event, subscribed in OnLoggedIn. It acts only when a playback is active and the
        /// changed clip is the one being played, and then refetches the playback info.
        /// </summary>
        private void OnClipStartChanged(object sender, RCRecEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new RCRecEventHandler(OnClipStartChanged),
                    new object[] { sender, e });
                return;
            }

            // Without an active playback there is no clip to compare against.
            if (Playback == null)
                return;

            if (Playback.Clip.ClipID == e.ClipID)
            {
                UpdateClipData();
            }
        }

        /// <summary>
        /// Asks the recorder for fresh playback info. It runs only for RCRecPlay targets and only
        /// when the recorder supports the query, and the reply goes to OnPlaybackInfo.
        /// </summary>
        private void UpdateClipData()
        {
            if (Recorder == null || Playback == null)
                return;
            if (!(Playback is RCRecPlay) || !Recorder.CanGetPlaybackInfo)
                return;

            // Asynchronous, so Connect, which calls this, does not wait for the reply.
            Recorder.BeginGetPlaybackInfo(Playback.PlayID,
                OnPlaybackInfo, null);
        }

        /// <summary>
        /// Takes the refreshed RCRecPlay and keeps it only if it still matches the current target's
        /// Target, PlayID and ClipID. Any mismatch or failure logs an error and disconnects the
        /// viewer.
        /// </summary>
        private void OnPlaybackInfo(IAsyncResult asyncResult)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnPlaybackInfo),
                    new object[] { asyncResult });
                return;
            }
            try
            {
                RCRecorderClient recorder = Recorder;

                if (recorder == null)
                    return;

                // The recorder is re-read here because the service can change between the request
                // and the reply.
                RCRecPlay play = recorder.EndGetPlaybackInfo(asyncResult);

                // Every one of these conditions must hold for the reply to describe the session
                // that is still on screen. Otherwise the exception below sends control to the
                // disconnect path.
                if (play == null ||
                    Playback == null ||
                    ((IRCTarget)play).Target != m_target.Target ||
                    play.PlayID != Playback.PlayID ||
                    play.Clip.ClipID != Playback.Clip.ClipID)
                {
                    throw new InvalidOperationException("Playback is no longer valid");
                }
                // Replacing m_target lets Playback.Clip and StartTimeUtc use the updated clip
                // start without reconnecting.
                m_target = play;
            }
            catch (Exception ex)
            {
                LOG.ERROR(true, "Failed to update playback info: {0}",
                    ex.Message);
                // Any stale or failed reply tears down the playback, including when the clip start
                // moved and the session became invalid.
                BeginDisconnect(OnDisconnectComplete, null);
            }
        }

        /// <summary>
        /// Raised by the video client when play starts. It refreshes the buttons and raises
        /// PlayStarted to host subscribers.
        /// </summary>
        private void OnPlayStarted(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler(OnPlayStarted), new object[] { sender, e });
                return;
            }
            UpdateButtons();
            CallEventAsync(PlayStartedEvent, new System.EventArgs());
        }

        /// <summary>
        /// Raised by the video client when play stops. It refreshes the buttons and raises
        /// PlayStopped.
        /// </summary>
        private void OnPlayStopped(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler(OnPlayStopped), new object[] { sender, e });
                return;
            }
            UpdateButtons();
            CallEventAsync(PlayStoppedEvent, new System.EventArgs());
        }

        /// <summary>
        /// Converts the RCAnchor value into a Galvoza.Shared.AnchorPoint
        /// </summary>
        /// <param name="placement"></param>
        /// <param name="anchorPoint"></param>
        /// <param name="streched"></param>
        private void ConvertAnchor(RCAnchor placement, out AnchorPoint anchorPoint, out bool streched)
        {
            // The AnchorPoint and RCAnchor values are Peculiar!
            //
            switch (placement)
            {
                // Stretched values map to the same AnchorPoint as their plain versions, with the
                // stretched flag set to true. Plain values set it to false.
                case RCAnchor.TopLeftStretched:
                    anchorPoint = AnchorPoint.TopLeft;
                    streched = true;
                    return;

                case RCAnchor.TopRightStretched:
                    anchorPoint = AnchorPoint.TopRight;
                    streched = true;
                    return;

                case RCAnchor.BottomLeftStretched:
                    anchorPoint = AnchorPoint.BottomLeft;
                    streched = true;
                    return;

                case RCAnchor.BottomRightStretched:
                    anchorPoint = AnchorPoint.BottomRight;
                    streched = true;
                    return;

                case RCAnchor.CentreStreched:
                    anchorPoint = AnchorPoint.Centre;
                    streched = true;
                    return;

                case RCAnchor.BottomCentreStreched:
                    anchorPoint = AnchorPoint.BottomCentre;
                    streched = true;
                    return;

                case RCAnchor.TopCentreStreched:
                    anchorPoint = AnchorPoint.TopCentre;
                    streched = true;
                    return;

                case RCAnchor.LeftCentreStreched:
                    anchorPoint = AnchorPoint.LeftCentre;
                    streched = true;
                    return;

                case RCAnchor.RightCentreStreched:
                    anchorPoint = AnchorPoint.RightCentre;
                    streched = true;
                    return;
                // End of streched positions
                case RCAnchor.TopRight:
                    anchorPoint = AnchorPoint.TopRight;
                    streched = false;
                    return;

                case RCAnchor.BottomLeft:
                    anchorPoint = AnchorPoint.BottomLeft;
                    streched = false;
                    return;

                case RCAnchor.BottomRight:
                    anchorPoint = AnchorPoint.BottomRight;
                    streched = false;
                    return;

                case RCAnchor.Centre:
                    anchorPoint = AnchorPoint.Centre;
                    streched = false;
                    return;

                case RCAnchor.BottomCentre:
                    anchorPoint = AnchorPoint.BottomCentre;
                    streched = false;
                    return;

                case RCAnchor.TopCentre:
                    anchorPoint = AnchorPoint.TopCentre;
                    streched = false;
                    return;

                case RCAnchor.LeftCentre:
                    anchorPoint = AnchorPoint.LeftCentre;
                    streched = false;
                    return;

                case RCAnchor.RightCentre:
                    anchorPoint = AnchorPoint.RightCentre;
                    streched = false;
                    return;

                // Any placement not listed above maps to top-left, not stretched.
                default:
                    anchorPoint = AnchorPoint.TopLeft;
                    streched = false;
                    return;
            }
        }

        /// <summary>
        /// Second step of TagClip. It fetches the current clip info and then tags the playback at
        /// the clip start plus the position captured when TagClip was called. Example: clip start
        /// 08:00:00 and position 90 s give a tag at 08:01:30. Failures are logged only.
        /// </summary>
        private void OnGotClipInfo(IAsyncResult asyncResult)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnGotClipInfo),
                    new object[] { asyncResult });
                return;
            }
            try
            {
                RCRecorderClient recorder = Recorder;

                if (recorder == null)
                    return;

                // Fresh clip info is fetched here instead of using Playback.Clip, so that the tag
                // time uses the clip start as the recorder knows it now.
                RCRecClip clip = recorder.EndGetClipInfo(asyncResult);

                // TagClip packs exactly three items in this order: tag type, tag text and the
                // position as a TimeSpan.
                object[] param = asyncResult.AsyncState as object[];

                string tagType = param[0] as string;
                string tag = param[1] as string;
                TimeSpan position = (TimeSpan)param[2];

                // The tag call is asynchronous as well, and OnPlayTagged ends it.
                recorder.BeginTagPlayback(Playback.PlayID, tagType, tag,
                    clip.StartTimeUtc + position, OnPlayTagged, null);
            }
            catch (Exception ex)
            {
                LOG.ERROR(true, "Failed to tag playback: {0}",
                    ex.Message);
            }
        }

        /// <summary>
        /// Ends the tag request on the UI thread. If the recorder service is gone by then, the
        /// result is dropped.
        /// </summary>
        private void OnPlayTagged(IAsyncResult asyncResult)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new AsyncCallback(OnPlayTagged),
                    new object[] { asyncResult });
                return;
            }
            RCRecorderClient recorder = Recorder;

            if (recorder == null)
                return;

            recorder.EndTagPlayback(asyncResult);
        }


        /// <summary>
        /// Stops through Stop, which also notifies playback subscribers, then refreshes the
        /// buttons.
        /// </summary>
        private void OnStopClick(object sender, EventArgs e)
        {
            if (m_stopButton != null && m_stopButton.Enabled)
            {
                Stop();

                UpdateButtons();
            }
        }

        /// <summary>
        /// Brings the player to 1x forward play from any state. It starts the stream if needed,
        /// resets any fast or reverse speed, and resumes if paused.
        /// </summary>
        private void OnPlayForwardClick(object sender, EventArgs e)
        {
            if (m_playFButton != null && m_playFButton.Enabled)
            {
                // Play comes before the speed change, so the speed is set on a started stream.
                if (m_videoClient.IsStarted == false)
                {
                    Play();
                }

                // Assigning Speed notifies playback subscribers even when the speed is already 1.
                Speed = NormalPlaySpeed;

                // A paused stream stays paused after the speed change until Resume is called here.
                if (m_videoClient.IsPaused == true)
                {
                    Resume();
                }
                UpdateButtons();
            }
        }

        /// <summary>
        /// Same sequence as play forward, but at -1, normal reverse speed.
        /// </summary>
        private void OnPlayBackwardClick(object sender, EventArgs e)
        {
            if (m_playRButton != null && m_playRButton.Enabled)
            {
                if (m_videoClient.IsStarted == false)
                {
                    Play();
                }


                // Set unconditionally. UpdateButtons enables this button only when the client's
                // MinSpeed reaches -1 or lower.
                Speed = -1 * NormalPlaySpeed;

                if (m_videoClient.IsPaused == true)
                {
                    Resume();
                }

                UpdateButtons();
            }
        }

        /// <summary>
        /// The record button is a toggle control, and its Checked value decides the direction.
        /// Checked while not recording starts a spot recording, and unchecked while recording stops
        /// it. Other combinations do nothing.
        /// </summary>
        private void OnRecClick(object sender, EventArgs e)
        {
            if (m_recButton != null && m_recButton.Enabled)
            {
                // GetChecked reads the Checked property through reflection, which RecordButton
                // checked for when the control was assigned.
                if (GetChecked(m_recButton))
                {
                    if (IsRecording == false)
                        BeginStartSpotRecording(OnStartSpotRecordingComplete, null);
                }
                else
                {
                    if (IsRecording == true)
                        BeginStopSpotRecording(OnStopSpotRecordingComplete, null);
                }
            }
        }

        /// <summary>
        /// Finishes the start of a spot recording on the UI thread. It uses the blocking Invoke
        /// rather than BeginInvoke, and logs only the innermost exception message on failure.
        /// </summary>
        private void OnStartSpotRecordingComplete(IAsyncResult asyncResult)
        {
            if (InvokeRequired)
            {
                Invoke(new AsyncCallback(OnStartSpotRecordingComplete),
                    new object[] { asyncResult });
                return;
            }
            try
            {
                EndStartSpotRecording(asyncResult);
            }
            catch (Exception ex)
            {
                // Unwraps to the innermost exception so that the log shows the root cause rather
                // than a wrapper.
                while (ex.InnerException != null)
                    ex = ex.InnerException;
                LOG.WARN(true, "Failed to start recording: {0}",
                    ex.Message);
            }
        }

        /// <summary>
        /// Counterpart for stopping a spot recording. It has the same marshalling and logging.
        /// </summary>
        private void OnStopSpotRecordingComplete(IAsyncResult asyncResult)
        {
            if (InvokeRequired)
            {
                Invoke(new AsyncCallback(OnStopSpotRecordingComplete),
                    new object[] { asyncResult });
                return;
            }
            try
            {
                EndStopSpotRecording(asyncResult);
            }
            catch (Exception ex)
            {
                while (ex.InnerException != null)
                    ex = ex.InnerException;
                LOG.WARN(true, "Failed to stop recording: {0}",
                    ex.Message);
            }
        }

        /// <summary>
        /// Toggles between Pause and Resume according to IsPaused, and each path notifies playback
        /// subscribers.
        /// </summary>
        private void OnPauseClick(object sender, EventArgs e)
        {
            if (m_pauseButton != null && m_pauseButton.Enabled)
            {
                if (IsPaused == false)
                {
                    Pause();
                }
                else
                {
                    Resume();
                }

                UpdateButtons();
            }
        }

        /// <summary>
        /// Only enters full screen. Leaving it happens on a key press over the video.
        /// </summary>
        private void OnFullScreenClick(object sender, EventArgs e)
        {
            if (m_fullScrButton != null && m_fullScrButton.Enabled)
            {
                FullScreen = true;
            }
        }

        /// <summary>
        /// Steps the speed up by SpeedFactor. Traces with max 4: 1 gives 2, 4 gives 4 (unchanged),
        /// -4 gives -2, -1 gives 1. Speed is assigned only when the value changes, so reaching the
        /// maximum sends no notification.
        /// </summary>
        private void OnFFClick(object sender, EventArgs e)
        {

            if (m_ffButton != null && m_ffButton.Enabled)
            {
                double oldSpeed = Speed;
                // Arguments follow CalcPlaySpeed's signature: current, maximum, normal, minimum,
                // factor, direction.
                double speed = CalcPlaySpeed(oldSpeed, m_videoClient.MaxSpeed, NormalPlaySpeed, m_videoClient.MinSpeed,
                   SpeedFactor, true);

                // Comparing the two values avoids a redundant Speed assignment and its
                // PlaybackNotifications call.
                if (oldSpeed != speed)
                {
                    Speed = speed;
                }

                UpdateButtons();
            }
        }

        /// <summary>
        /// Steps the speed down. Traces with min -4: 4 gives 2, 1 gives -1, -1 gives -2, -4 gives
        /// -4 (unchanged).
        /// </summary>
        private void OnRWClick(object sender, EventArgs e)
        {
            if (m_rwButton != null && m_rwButton.Enabled)
            {
                double oldSpeed = Speed;
                double speed = CalcPlaySpeed(oldSpeed, m_videoClient.MaxSpeed, NormalPlaySpeed, m_videoClient.MinSpeed,
                    SpeedFactor, false);

                if (oldSpeed != speed)
                {
                    Speed = speed;
                }

                UpdateButtons();
            }
        }

        /// <summary>
        /// Seeks to StartTimeUtc, which prefers the start time reported by the video client over
        /// the clip's stored start.
        /// </summary>
        private void OnGotoStartClick(object sender, EventArgs e)
        {
            if (m_gotoStartButton != null && m_gotoStartButton.Enabled && IsPlayback)
            {
                SetPositionAbsolute(StartTimeUtc);
                UpdateButtons();
            }
        }

        /// <summary>
        /// A recording with a fixed end seeks to EndTimeUtc. An open-ended recording seeks to now
        /// minus PlaybackStartOffsetFromEnd, or minus 30 s, clamped to the start. Example: at
        /// 12:00:00 with no offset and a start of 11:59:45, the target 11:59:30 is clamped to
        /// 11:59:45.
        /// </summary>
        private void OnGotoEndClick(object sender, EventArgs e)
        {
            if (m_gotoEndButton != null && m_gotoEndButton.Enabled && IsPlayback)
            {
                // IsMaxDateTime on the clip end marks a recording that is still growing.
                if (!RCObject.IsMaxDateTime(Playback.Clip.EndUtc))
                {
                    SetPositionAbsolute(EndTimeUtc);
                }
                else
                {
                    // Captured once, so the offset and the clamp work on one instant.
                    DateTime onEndTime = DateTime.UtcNow;
                    if (PlaybackStartOffsetFromEnd != PLAYBACK_OFFSET_NOT_SET)
                        onEndTime = onEndTime.Subtract(PlaybackStartOffsetFromEnd);
                    else
                        onEndTime = onEndTime.Subtract(DEFAULT_GO_TO_END_OFFSET);

                    // The clamp keeps the seek inside the recording when it is shorter than the
                    // offset.
                    if (onEndTime < StartTimeUtc)
                        onEndTime = StartTimeUtc;

                    SetPositionAbsolute(onEndTime);
                }
                UpdateButtons();
            }
        }

        /// <summary>
        /// In Remote state the panel is disconnected directly and synchronously, and the view
        /// returns to Local. In Local state the full Disconnect runs asynchronously, releasing the
        /// lease, recording and playback.
        /// </summary>
        private void OnDisconClick(object sender, EventArgs e)
        {
            if (m_disconButton != null && m_disconButton.Enabled)
            {
                // The display path skips Disconnect, so it does not run the lease drop or the
                // playback close.
                if (ViewerState == RCViewerState.Remote)
                {
                    m_displayPanel.DisconnectDisplay();
                    ViewerState = RCViewerState.Local;
                    UpdateButtons();
                    m_target = null;
                }
                else
                {
                    // Errors from this disconnect reach HandleException through
                    // OnDisconnectComplete.
                    BeginDisconnect(OnDisconnectComplete, null);
                }
            }
        }


        private void OnSnapClick(object sender, EventArgs e)
        {
            if (m_snapButton != null && m_snapButton.Enabled)
            {
                ProcessSnapshot();
            }
        }

        /// <summary>
        /// Captures the current video frame and raises Snapshot with the image, the absolute
        /// position and the current Target. If the client returns no image, no event is raised.
        /// </summary>
        private void ProcessSnapshot()
        {
            // The position is read before the capture is taken.
            DateTime snapTime = AbsPositionUTC;
            Image snapshot = m_videoClient.ScreenCapture;

            if (snapshot == null)
            {
                return;
            }

            // Target is null here when the viewer is not connected.
            EventArgs args = new RCSnapshotArgs(snapshot, snapTime, Target);
            CallEventAsync(SnapshotEvent, args);
        }

        /// <summary>
        /// Steps one frame forward through StepOneFrameForward, which pauses the stream first when
        /// needed.
        /// </summary>
        private void OnStepForwardClick(object sender, EventArgs e)
        {
            if (m_stepForwardButton != null && m_stepForwardButton.Enabled)
            {
                StepOneFrameForward();
            }
        }

        /// <summary>
        /// Steps back by one I-frame, not one frame, through StepOneIFrameBackward.
        /// </summary>
        private void OnStepBackwardClick(object sender, EventArgs e)
        {
            if (m_stepBackwardButton != null && m_stepBackwardButton.Enabled)
            {
                StepOneIFrameBackward();
            }
        }

        /// <summary>
        /// Recomputes Enabled, and Checked for toggle buttons, for every assigned button from the
        /// video client's state and the viewer's state. Unassigned buttons are skipped. The rules
        /// below apply per button.
        /// </summary>
        private void UpdateButtons()
        {
            // Returns at once when IsInDesign is true.
            if (IsInDesign)
                return;

            // Button properties must be touched on the UI thread, so a call from another thread
            // re-posts itself and returns.
            if (InvokeRequired)
            {
                BeginInvoke(new UpdateButtonsDelegate(UpdateButtons));
                return;
            }

            if (m_playFButton != null)
            {
                // Enabled whenever play forward would change something. It is disabled exactly
                // while a playable stream is started, unpaused and at 1x.
                m_playFButton.Enabled = (m_videoClient != null
                    && m_videoClient.IsConnected == true
                    && m_videoClient.CanStartAndStop == true
                    && (m_videoClient.IsStarted == false
                    || Speed != NormalPlaySpeed
                    || m_videoClient.IsPaused == true));
            }

            if (m_playRButton != null)
            {
                // Reverse play needs a player whose minimum speed goes down to normal reverse speed
                // or below. It stays clickable unless the player is already reversing unpaused.
                m_playRButton.Enabled = (m_videoClient != null
                    && m_videoClient.IsConnected == true
                    && m_videoClient.CanStartAndStop == true
                    && m_videoClient.MinSpeed <= -1 * NormalPlaySpeed
                    && (m_videoClient.IsStarted == false
                    || Speed >= 0
                    || m_videoClient.IsPaused == true));
            }

            if (m_stopButton != null)
            {
                // Enabled only for a connected, stoppable stream that has been started.
                m_stopButton.Enabled = (m_videoClient != null
                    && m_videoClient.IsConnected == true
                    && m_videoClient.CanStartAndStop == true
                    && m_videoClient.IsStarted == true);
            }

            if (m_disconButton != null)
            {
                // In Local state it follows the video connection.
                if (ViewerState == RCViewerState.Local)
                {
                    m_disconButton.Enabled = (m_videoClient != null
                        && m_videoClient.IsConnected == true);
                }
                else
                {
                    // In Remote state it stays enabled while the panel exists, so the display can
                    // always be released.
                    m_disconButton.Enabled = (m_displayPanel != null);
                }
            }

            if (m_pauseButton != null)
            {
                // Live streams can be paused without having been started by the user. Playback
                // must be started first, and the client must support pausing.
                m_pauseButton.Enabled = (m_videoClient != null
                    && m_videoClient.IsConnected == true
                    && (IsLiveStream || m_videoClient.IsStarted == true)
                    && m_videoClient.CanPauseAndResume == true);

                // The checked look shows the paused state, but only while the button is usable.
                SetChecked(m_pauseButton, m_pauseButton.Enabled &&
                    m_videoClient.IsPaused == true);
            }

            if (m_fullScrButton != null)
            {
                m_fullScrButton.Enabled = (m_videoClient != null
                    && m_videoClient.IsConnected == true);
            }

            if (m_snapButton != null)
            {
                // Also requires at least one Snapshot subscriber, which is why the Snapshot event
                // accessors call UpdateButtons.
                m_snapButton.Enabled = HasHandler(SnapshotEvent) && (m_videoClient != null
                    && m_videoClient.IsConnected == true
                    && (IsLiveStream || m_videoClient.IsStarted == true));
            }

            if (m_ffButton != null)
            {
                // Needs a started stream that can change speed and whose maximum is above 1x.
                m_ffButton.Enabled = (m_videoClient != null
                    && m_videoClient.IsConnected == true
                    && m_videoClient.CanAdjustSpeed == true
                    && m_videoClient.IsStarted == true
                    && m_videoClient.MaxSpeed > NormalPlaySpeed);

                // Shown checked while playing faster than 1x forward.
                SetChecked(m_ffButton, m_ffButton.Enabled && Speed > NormalPlaySpeed);
            }

            if (m_rwButton != null)
            {
                // The minimum must be strictly below -1. The reverse play button above accepts
                // exactly -1.
                m_rwButton.Enabled = (m_videoClient != null
                    && m_videoClient.IsConnected == true
                    && m_videoClient.CanAdjustSpeed == true
                    && m_videoClient.IsStarted == true
                    && m_videoClient.MinSpeed < -1 * NormalPlaySpeed);

                // Shown checked while reversing faster than normal reverse speed.
                SetChecked(m_rwButton, m_rwButton.Enabled && Speed < -1 * NormalPlaySpeed);
            }

            if (m_recButton != null)
            {
                // Enabled while connected with recording permission. Its checked look mirrors
                // IsRecording.
                m_recButton.Enabled = (m_videoClient != null
                    && m_videoClient.IsConnected == true
                    && m_canRecord == true);

                SetChecked(m_recButton, (m_recButton.Enabled && IsRecording));
            }

            if (m_gotoStartButton != null)
            {
                // Go-to-start and go-to-end apply only to connected playback targets.
                m_gotoStartButton.Enabled = (m_videoClient != null
                    && m_videoClient.IsConnected == true
                    && IsPlayback == true);
            }

            if (m_gotoEndButton != null)
            {
                m_gotoEndButton.Enabled = (m_videoClient != null
                    && m_videoClient.IsConnected == true
                    && IsPlayback == true);
            }

            if (m_stepForwardButton != null)
            {
                // The step buttons depend only on the client reporting support for the generic
                // step controls.
                m_stepForwardButton.Enabled = m_videoClient.IsGenericControlSupported("playSkipOneFrameFW");
            }

            if (m_stepBackwardButton != null)
            {
                m_stepBackwardButton.Enabled = m_videoClient.IsGenericControlSupported("playSkipOneIFrameBW");
            }
        }

        /// <summary>
        /// Re-applies Local through the setter so that the child controls' visibility matches the
        /// field.
        /// </summary>
        private void InitializeViewerState()
        {
            ViewerState = RCViewerState.Local;
        }

        /// <summary>
        /// Private switch between the video client and the display panel. The setter enables and
        /// shows one and disables and hides the other, and logs any other value without changing
        /// state.
        /// </summary>
        private RCViewerState ViewerState
        {
            get
            {
                return m_viewerState;
            }
            set
            {
                // Local shows the video client and hides the display panel.
                if (value == RCViewerState.Local)
                {
                    m_displayPanel.Enabled = false;
                    m_displayPanel.Visible = false;
                    m_videoClient.Enabled = true;
                    m_videoClient.Visible = true;
                    m_viewerState = RCViewerState.Local;
                }
                else if (value == RCViewerState.Remote)
                {
                    m_displayPanel.Enabled = true;
                    m_displayPanel.Visible = true;
                    m_videoClient.Enabled = false;
                    m_videoClient.Visible = false;
                    m_viewerState = RCViewerState.Remote;
                }
                else
                {
                    // An enum value outside the two names is logged and ignored, leaving both
                    // controls as they were.
                    LOG.ERROR(false, "Tried to assign the viewer state to an unknown state: Current state:{0}: Provided state: {1}",
                        m_viewerState, value);
                }
            }
        }

        /// <summary>
        /// Write-only. It records the display device most recently passed to ConnectDisplay, and
        /// IsDisplayDev reads that value.
        /// </summary>
        private RCDevice DisplayDev
        {
            set
            {
                lock (m_displayDevLock)
                {
                    m_workingDisplayDev = value;
                }
            }
        }

        /// <summary>
        /// Returns true only when both devices are non-null and their DeviceIDs are equal, so a
        /// null on either side counts as no match.
        /// </summary>
        private Boolean IsDisplayDev(RCDevice dev)
        {
            bool value = false;
            lock (m_displayDevLock)
            {
                value = false;
                // Compares by DeviceID, so a different object for the same device still matches.
                if (m_workingDisplayDev != null && dev != null && m_workingDisplayDev.DeviceID == dev.DeviceID)
                    value = true;
            }
            return value;
        }

        /// <summary>
        /// Registered on Connected in the constructor, so the buttons follow every connect,
        /// including display connects raised by the panel.
        /// </summary>
        private void HandleConnected(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        /// <summary>
        /// Recorder event. If the clip being played is deleted, the viewer disconnects
        /// asynchronously.
        /// </summary>
        private void OnClipDeleted(object sender, RCRecEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new RCRecEventHandler(OnClipDeleted),
                    new object[] { sender, e });
                return;
            }

            // IsPlayback is checked first, because Playback is null for live targets.
            if (IsPlayback && Playback.Clip.ClipID == e.ClipID)
            {
                BeginDisconnect(OnDisconnectComplete, null);
            }
        }

        /// <summary>
        /// Completion callback for the close started in Dispose. The async state is the client that
        /// began the close, and both casts are tried so that one callback serves recorder and
        /// device manager sessions. Errors are only logged.
        /// </summary>
        private void OnDisposeDisconn(IAsyncResult ar)
        {
            try
            {
                // At most one of the two casts can succeed, depending on which client Dispose
                // passed.
                RCRecorderClient recorder = ar.AsyncState as RCRecorderClient;

                if (recorder != null)
                {
                    recorder.EndClosePlayback(ar);
                }

                RCDeviceClient manager = ar.AsyncState as RCDeviceClient;

                if (manager != null)
                {
                    manager.EndClosePlayback(ar);
                }
            }
            catch (Exception e)
            {
                LOG.WARN(false, "Failed to close playback: {0}", e);
            }
        }

        /// <summary>
        /// Re-raises the video client's double-click as the viewer's own DoubleClick with fresh
        /// arguments.
        /// </summary>
        private void OnVideoDoubleClick(object sender, EventArgs e)
        {
            OnDoubleClick(new System.EventArgs());
        }

        private void OnVideoMouseDown(object sender, MouseEventArgs e)
        {
            OnMouseDown(e);
        }

        private void OnVideoMouseMove(object sender, MouseEventArgs e)
        {
            OnMouseMove(e);
        }

        private void OnVideoMouseUp(object sender, MouseEventArgs e)
        {
            OnMouseUp(e);
        }

        private void OnVideoMouseWheel(object sender, MouseEventArgs e)
        {
            OnMouseWheel(e);
        }

        private void OnVideoMouseEnter(object sender, EventArgs e)
        {
            OnMouseEnter(e);
        }

        private void OnVideoMouseLeave(object sender, EventArgs e)
        {
            OnMouseLeave(e);
        }

        private void OnVideoMouseHover(object sender, EventArgs e)
        {
            OnMouseHover(e);
        }

        /// <summary>
        /// Calculates the next speed value given a current value and the maximum
        /// and minimum speed. The resulting value must stay within the bounds of 
        /// the min and max value. If the oldValue is greater than the maximum value,
        /// the speed will be set to the max value. Similarly for the minimum value.
        /// </summary>
        /// <param name="currentSpeed">The speed at which the player is currently playing at</param>
        /// <param name="normalSpeed">The normal playback speed</param>
        /// <param name="maximumSpeed">The maximum speed we can play back at</param>
        /// <param name="minimumSpeed">The minimum speed we can play back at</param>
        /// <param name="factor">The scalar value we use to change the speed</param>
        /// <param name="increaseSpeed">True if we want to increase the current speed, false if we want to decrease
        /// the speed</param>
        /// <returns></returns>
        private static double CalcPlaySpeed(double currentSpeed, double maximumSpeed, double normalSpeed,
            double minimumSpeed, double factor, bool increaseSpeed)
        {
            // Stays 0 only if no branch below assigns it, which cannot happen, since each path
            // sets it.
            double speed = 0;

            if (increaseSpeed)
            {
                // If we are moving into the forward direction, calculate the next 
                // lowest speed, and use its inverse to create something set
                // playing in reverse         
                if (currentSpeed < 0)
                {
                    // Moving up from reverse shrinks the reverse magnitude. Example: current -4
                    // with factor 2 gives a helper result of 2, so the result is -2.
                    speed = calcNextLowestFactor(Math.Abs(currentSpeed), factor, normalSpeed);

                    // We need to move into the forward playback rates
                    if (speed == 0 || speed == Math.Abs(currentSpeed))
                    {
                        // When the magnitude cannot shrink any further, for example from -1, play
                        // jumps to normal forward speed instead of 0 or a speed below 1x in
                        // reverse.
                        speed = normalSpeed;
                    }
                    else
                    {
                        // The helper works on magnitudes, so the sign is restored here.
                        speed = -1 * speed;
                    }
                }
                else
                {
                    // Forward speeds scale up and are clamped. Example: 3 with max 4 gives 4
                    // rather than 6. A current speed of 0 stays 0.
                    speed = Math.Min(maximumSpeed, currentSpeed * factor);
                }

            }
            else
            {
                if (currentSpeed < 0)
                {
                    // Reverse speeds scale away from zero and are clamped at the minimum. Example:
                    // -3 with min -4 gives -4.
                    speed = Math.Max(minimumSpeed, currentSpeed * factor);
                }
                else
                {
                    // Moving down from forward play first steps to smaller forward speeds.
                    // Example: 4 gives 2.
                    speed = calcNextLowestFactor(currentSpeed, factor, normalSpeed);

                    // When forward speed cannot shrink any further, for example at 1 or at 0, play
                    // flips to normal reverse.
                    if (speed == 0 || currentSpeed == speed)
                    {
                        speed = -1 * normalSpeed;
                    }
                }
            }

            return speed;
        }

        /// <summary>
        /// Calculates the next increase/decrease that will give us the lowest value. 
        /// The goal of the algorithm is to seed a value (esp. if we are playing a reverse clip) so
        /// that we can use the factor to calculate the next decent lowest value.
        /// 
        /// E.g. We are playing at a default framerate of 1x, if we want to call this algo with the speed
        /// of -1, we need to first increase the speed, and then seed a lower, smaller value that will still 
        /// be half(this is our factor) greater than the the old speed.
        /// </summary>
        /// <param name="currentValue">   The old value expressed as an absolute</param>
        /// <param name="factor">The scalar value we use to change the speed</param>
        /// <param name="valBase">The default speed(100%) of our framerate</param>
        /// <returns>The next value that would be half the size of currentValue</returns>
        private static double calcNextLowestFactor(double currentValue, double factor, double valBase)
        {
            // Nothing to do
            if (currentValue < valBase)
            {
                // Speeds below the base cannot be reduced further. Returning 0 makes both callers
                // switch direction.
                return 0;
            }

            // Start from the base, move upwards until we can bisect the range
            double curr = valBase;

            // Empty-bodied loop. It climbs from the base by the factor while the next step is
            // still below currentValue, so it returns the largest base·factorⁿ whose next step
            // reaches currentValue. Example with factor 2 and base 1: 8 gives 4, 3 gives 2, and 1
            // or 2 give 1.
            for (; curr * factor < currentValue; curr = curr * factor) ;

            return curr;
        }

        /// <summary>
        /// Name used in log messages. It reads m_target once into a local so that a concurrent
        /// disconnect cannot null it between the check and the use.
        /// </summary>
        private string DeviceName
        {
            get
            {
                IRCTarget target = m_target;
                return target == null ? "Unknown" : target.Name;
            }
        }

        /// <summary>
        /// Renewal callback passed to GetResourceLease. The lease is renewed only while it is still
        /// the one this viewer holds. After Disconnect m_leaseID is null, so renewal stops.
        /// </summary>
        private bool OnLeaseRenewal(string leaseID, IRCResource resource)
        {
            return m_leaseID == leaseID;
        }

        /// <summary>
        /// Lease loss callback. It ignores stale lease IDs. Otherwise it forgets the lease, lets
        /// any connect or disconnect in progress release the mutex, and then disconnects.
        /// </summary>
        private void OnLeaseLost(string leaseID, IRCResource resource)
        {
            if (leaseID == m_leaseID)
            {
                // Cleared before Disconnect so that the lease is not renewed again.
                m_leaseID = null;
                LOG.INFO(true, "Lease has been lost, disconnecting");

                // When the mutex is held, Acquire(true) is followed by an immediate Release, so
                // the Disconnect below does not collide with the operation that held it. A failed
                // acquire is only logged, and Disconnect still runs.
                if (m_mutex.IsHeld)
                {
                    LOG.DEBUG(true, "Currently connecting/disconnecting");

                    if (!m_mutex.Acquire(true))
                    {
                        LOG.WARN(true, "Failed to wait for connection mutex");
                    }
                    else
                    {
                        m_mutex.Release();
                    }
                }

                LOG.DEBUG(true, "'{0}' disconnecting from '{1}' due to lease loss",
                    Client.User.Username, DeviceName);
                // If the mutex is taken again by the time this runs, Disconnect logs a warning and
                // returns without disconnecting.
                Disconnect();
            }
        }

        /// <summary>
        /// Looks up a public Checked property through reflection. It returns null for a null
        /// control and throws ArgumentException when the control has no readable and writable
        /// Checked. The toggle button setters call it so that an unsuitable control is rejected
        /// before it is wired up.
        /// </summary>
        private PropertyInfo CheckHasChecked(Control control)
        {
            if (control == null)
            {
                return null;
            }

            // Looked up by name on the runtime type, so any control with such a property works,
            // not only CheckBox.
            PropertyInfo property = control.GetType().GetProperty("Checked");

            if (property == null || !property.CanWrite || !property.CanRead)
            {
                throw new ArgumentException("Control for this button must provide " +
                                            "a Checked read/write property. E.g. CheckBox");
            }

            return property;
        }

        /// <summary>
        /// Sets Checked through reflection. For a null control it does nothing.
        /// </summary>
        private void SetChecked(Control control, bool value)
        {
            PropertyInfo property = CheckHasChecked(control);

            if (property == null)
            {
                return;
            }
            // The value is boxed into an object array for the reflected setter.
            property.GetSetMethod().Invoke(control, new object[] { value });
        }

        /// <summary>
        /// Reads Checked through reflection. A null control counts as unchecked.
        /// </summary>
        private bool GetChecked(Control control)
        {
            PropertyInfo property = CheckHasChecked(control);

            if (property == null)
            {
                return false;
            }
            return (bool)property.GetGetMethod().Invoke(control, null);
        }

        /// <summary>
        /// Panel connects raise Connected, which also triggers HandleConnected.
        /// </summary>
        private void OnDisplayPanelConnected(object sender, EventArgs e)
        {
            CallEventAsync(ConnectedEvent);
        }

        /// <summary>
        /// When the panel drops its display, the video client is shown again before Disconnected is
        /// raised.
        /// </summary>
        private void OnDisplayPanelDisconnected(object sender, EventArgs e)
        {
            ViewerState = RCViewerState.Local;
            CallEventAsync(DisconnectedEvent);
        }


        /// <summary>
        /// Declares that this control needs a device manager service in addition to whatever the
        /// base class lists.
        /// </summary>
        protected override void ListRequiredServices(TypeList list)
        {
            list.Add(typeof(IRCDeviceManager));
            base.ListRequiredServices(list);
        }


        /// <summary>
        /// On login, hooks device removal and clip change events from whichever services are
        /// available, and gives the display panel the current client. The base handler runs last.
        /// </summary>
        protected override void OnLoggedIn(EventArgs e)
        {
            if (DeviceManager != null)
            {
                DeviceManager.DeviceRemoved += new RCDevClientEventHandler(OnDeviceRemoved);
            }
            if (Recorder != null)
            {
                Recorder.RecordingStartChanged += new RCRecEventHandler(OnClipStartChanged);
                Recorder.RecordingDeleted += new RCRecEventHandler(OnClipDeleted);
            }

            // The panel needs the client before any ConnectDisplay can reach it.
            m_displayPanel.SetClient(Client);
            base.OnLoggedIn(e);
        }

        /// <summary>
        /// Logging out tears down the connection asynchronously. The base handler runs without
        /// waiting for it.
        /// </summary>
        protected override void OnLoggedOut(EventArgs e)
        {
            BeginDisconnect(OnDisconnectComplete, null);
            base.OnLoggedOut(e);
        }

        /// <summary>
        /// Besides disposing components, closes a playback session that this viewer created and
        /// that is still connected. The close is asynchronous and OnDisposeDisconn finishes it. Any
        /// exception, including from base.Dispose, is caught and logged.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (this.components != null)
                        this.components.Dispose();

                    // We don't care what has already been disposed off, we just want to attempt
                    // to kill the playing stream            
                    if (IsConnected == true &&
                        IsPlayback == true &&
                        m_ownsPlayback == true)
                    {
                        // The client is passed as the async state so that OnDisposeDisconn can end
                        // the call on the same client after the viewer is gone.
                        if (Playback is RCRecPlay)
                        {
                            RCRecorderClient recorder = Recorder;

                            if (recorder != null)
                                recorder.BeginClosePlayback(Playback.PlayID, OnDisposeDisconn, recorder);
                        }
                        else if (Playback is RCDevPlayback)
                        {
                            RCDeviceClient manager = DeviceManager;

                            if (manager != null)
                                manager.BeginClosePlayback((Playback as RCDevPlayback).PlayID, OnDisposeDisconn, manager);
                        }
                    }
                }

                // Runs inside the try, so errors from the base dispose are logged too.
                base.Dispose(disposing);
            }
            catch (Exception e)
            {
                LOG.WARN(false, e.ToString());
            }
        }

        /// <summary>
        /// Registers this viewer with the assigned controller and removes it from the previous one.
        /// Assigning the same controller again removes it and adds it back.
        /// </summary>
        [DefaultValue(null)]
        [Category("PelviVel")]
        [Browsable(true)]
        public IRCPlayController PlayController
        {
            get
            {
                return m_playController;
            }
            set
            {
                if (m_playController != null)
                    m_playController.RemoveControl(this);

                m_playController = value;

                if (m_playController != null)
                    m_playController.AddControl(this);
            }
        }

        /// <summary>
        /// Asynchronous form of ConnectDisplay. The method name and arguments go to DoBeginInvoke,
        /// and EndConnectDisplay passes the same name to DoEndInvoke.
        /// </summary>
        public IAsyncResult BeginConnectDisplay(RCDevice displayDev,
            AsyncCallback callback, object asyncState)
        {
            return DoBeginInvoke("ConnectDisplay", new object[] { displayDev },
                callback, asyncState);
        }


        public void EndConnectDisplay(IAsyncResult asyncResult)
        {
            DoEndInvoke("ConnectDisplay", asyncResult);
        }

        /// <summary>
        /// Begins a display connection. Non-display devices are ignored, an existing connection is
        /// dropped, and the device is recorded as the current request before its container is
        /// looked up asynchronously. OnGotDisplayParent finishes the work.
        /// </summary>
        public void ConnectDisplay(RCDevice displayDev)
        {
            /// In order to connect to a display device, we basically need to ask the data return
            /// it's container device e.g. a DisplayGroup(this is essentially our rendering device),
            /// and then pass the display object to the rendering device which will connect to the correct
            /// config
            /// 
            if (displayDev.DeviceType != "PelviVel.Devices.Type.Display")
            {
                return;
            }

            // Any live or playback connection is released first, because a display replaces it in
            // the same viewer.
            if (IsConnected == true)
            {
                Disconnect();
            }

            // Set before the lookup starts, so that the reply can be checked against it even if
            // the reply arrives quickly.
            DisplayDev = displayDev;
            // The display device is passed as the async state so that OnGotDisplayParent knows
            // which request it is answering.
            DeviceManager.BeginGetDeviceInfo(displayDev.ContainerID, OnGotDisplayParent, displayDev);
        }

        public IAsyncResult BeginConnect(IRCTarget target,
            AsyncCallback callback, object asyncState)
        {
            return DoBeginInvoke("Connect", new object[] { target },
                callback, asyncState);
        }

        /// <summary>
        /// Connects the video client to a live device or playback target. It checks access, lets
        /// BeforeConnect cancel, takes the mutex, leases the resource if required, connects, sets
        /// up the recording and playback state, and raises Connected and PlayableChanged. On
        /// failure it drops the lease, raises ConnectionFailed and rethrows.
        /// </summary>
        public void Connect(IRCTarget target)
        {
            ParamCheck.NotNull(target);

            /// What kind of connection are we making?
            /// 
            /// target is RCDevice
            ///     The user wants to connect to live video.
            /// target is IRCClip
            ///     The user wants to connect to archived media
            /// 
            /// 
            RCServerClient client = Client;
            // Services are read once into locals, so the checks and the activity logging below use
            // the same instances.
            RCDeviceClient manager = DeviceManager;

            // The access check is skipped when there is no device manager.
            if (manager != null)
            {
                if (!manager.CanAccessResource(target.ResourceID))
                {
                    LOG.ArgumentException("User cannot access the associated device");
                }
            }
            if ((target is RCRecPlay) && Recorder == null)
            {
                LOG.InvalidOperationException("Cannot playback RCRecPlay targets without a recorder service");
            }

            // BeforeConnect runs through CallEventOnGui with cancellable arguments. Any handler
            // can set Cancel to stop the connect before the mutex is taken.
            RCCancelConnectArgs args = new RCCancelConnectArgs(target);
            CallEventOnGui(BeforeConnectEvent, args);

            if (args.Cancel == true)
            {
                LOG.INFO(true, "Connection has been cancelled during BeforeConnect");
                return;
            }

            // Acquire failing means that another connect, disconnect or playback start holds the
            // mutex, so this call returns without connecting.
            if (m_mutex.Acquire() == false)
            {
                LOG.WARN(true, "RCViewer is already connecting");
                return;
            }

            try
            {
                // The same-target return below is inside the try, so the finally still releases
                // the mutex.
                if (IsConnected)
                {
                    // Targets are compared by their Target value, not by object, so a new object
                    // for the same stream does not reconnect.
                    if (target.Target == m_videoClient.Target)
                    {
                        LOG.INFO(true, "Same target supplied, not connecting");
                        return;
                    }
                    else
                    {
                        LOG.INFO(true, "Disconnecting from current connection");
                        Disconnect();
                    }
                }

                // Raised after the cancellation and duplicate checks, so Connecting means that a
                // connection attempt really starts.
                CallEventAsync(ConnectingEvent, new RCTargetEventArgs(target));

                if (manager != null)
                {
                    manager.DeviceActivity(target.ResourceID,
                        "PelviVel.Devices.Activities.Connecting",
                        String.Format("Target: {0}", target.Target));
                }

                if (client != null)
                {
                    // Only targets that require a lease get one. The lease callbacks let the
                    // server's renewal and loss reach this viewer.
                    if (target.RequiresLease)
                    {
                        m_leaseID = client.GetResourceLease(target, OnLeaseLost, OnLeaseRenewal);

                        if (String.IsNullOrEmpty(m_leaseID))
                        {
                            LOG.InvalidOperationException("Unable to obtain a lease for this device");
                        }
                    }
                }

                try
                {
                    // Playback targets get the stored watermark password and live targets get
                    // none, so a watermark set for playback does not carry over to live video.
                    if (target is RCRecPlay || target is RCDevPlayback)
                        m_videoClient.SetWatermarkPW(m_strWaterMark);
                    else m_videoClient.SetWatermarkPW(null);
                    
                    m_videoClient.Connect(target.Target, ViewingParams.Convert(target.Parameters));
                    // Recorded right after connecting. Live Position counts from this time.
                    m_utcConnect = DateTime.UtcNow;

                    // Connect returning without the client reporting a connection is treated as a
                    // failure, which routes through the lease drop below.
                    if (m_videoClient.IsConnected == false)
                    {
                        LOG.InvalidOperationException("Failed to connect properly");
                    }

                    // Initialise internal state
                    m_target = target;

                    // IsDevice and IsPlayback read m_target, so this branching must come after
                    // m_target is set above.
                    if (IsDevice == true)
                    {
                        // The recorder service is preferred. The device manager decides recording
                        // permission only when no recorder exists.
                        if (Recorder != null)
                        {
                            m_canRecord = Recorder.CanRecordDevice(Device.DeviceID);
                        }
                        else if (DeviceManager != null)
                        {
                            m_canRecord = DeviceManager.CanSpotRecordDevice(Device.DeviceID);
                        }
                    }
                    else if (IsPlayback == true)
                    {
                        // Fetches fresh playback info in the background. OnPlaybackInfo may
                        // replace m_target or disconnect.
                        UpdateClipData();
                        NotifyPlayerAction(this, new PlaybackInfoEventArgs(PlayAction.Connect));
                    }

                    if (manager != null)
                    {
                        manager.DeviceActivity(
                            target.ResourceID,
                            "PelviVel.Devices.Activities.Connected",
                            String.Format(
                            (IsPlayback ? "Playback " : "Live Video ") + "started. Target: {0}",
                            target.Target)
                        );
                    }
                    // Raises Connected, which also refreshes the buttons through HandleConnected.
                    CallEventAsync(ConnectedEvent, new System.EventArgs());
                    CallEventAsync(PlayableChangedEvent);
                }
                catch
                {
                    LOG.ERROR(true, "Failed to connect so dropping lease");
                    // Drop lease if we fail to connect
                    try
                    {
                        // Client is re-read in case it changed during the connect attempt.
                        client = Client;

                        if (client != null)
                            client.DropLease(m_leaseID);
                    }
                    catch (Exception e)
                    {
                        LOG.ERROR(true, "Failed to drop lease: {0}", e);
                    }
                    // Rethrown so that the outer handler also logs the failed activity and raises
                    // ConnectionFailed.
                    throw;
                }
            }
            catch (Exception e)
            {
                if (manager != null)
                {
                    manager.DeviceActivity(target.ResourceID,
                        "PelviVel.Devices.Activities.FailedToConnect",
                        e.Message);
                }
                // ConnectionFailed carries the target and the exception message. The exception
                // still propagates to EndConnect.
                CallEventAsync(ConnectionFailedEvent, new RCTargetEventArgs(target, e.Message));
                throw;
            }
            finally
            {
                // Released on every path past the acquire, including early returns, failures and
                // success.
                m_mutex.Release();
            }
        }
        public void EndConnect(IAsyncResult asyncResult)
        {
            DoEndInvoke("Connect", asyncResult);
        }


        /// <summary>
        /// Asynchronous form of StartPlayback. Completion goes through EndStartPlayback with the
        /// same method name.
        /// </summary>
        public IAsyncResult BeginStartPlayback(IRCClip clip,
            AsyncCallback callback, object asyncState)
        {
            return DoBeginInvoke("StartPlayback", new object[] { clip },
                callback, asyncState);
        }

        /// <summary>
        /// Starts playing a clip by creating a new playback session. Replaying the clip this viewer
        /// already owns and plays is skipped, a missing service is reported, and the concrete clip
        /// type chooses the recorder or the device manager path.
        /// </summary>
        public void StartPlayback(IRCClip clip)
        {
            // The check needs m_ownsPlayback, so a session handed in directly through Connect is
            // replaced by a newly created one.
            if (IsPlayback && m_ownsPlayback && clip.ClipID == Playback.Clip.ClipID)
            {
                LOG.INFO(true, "Already playing back this clip");
                return;
            }

            if (DeviceManager == null && Recorder == null)
            {
                LOG.InvalidOperationException(
                    "Cannot start playback. Neither a Device Manager nor Recorder service is available.");
            }

            // Only RCRecClip and RCDevRec are supported. Any other IRCClip is reported through
            // LOG.ArgumentException.
            if (clip is RCRecClip)
            {
                PrivStartPlayback(clip as RCRecClip);
            }
            else if (clip is RCDevRec)
            {
                PrivStartPlayback(clip as RCDevRec);
            }
            else
            {
                LOG.ArgumentException("Cannot start playback. Unknown clip type: {0}",
                    clip.GetType());
            }
        }

        /// <summary>
        /// Creates a recorder playback session for the clip, connects to it and starts it if
        /// possible. On failure it logs and closes the created session without rethrowing. No start
        /// offset is applied on this path.
        /// </summary>
        private void PrivStartPlayback(RCRecClip clip)
        {
            // Returns silently when the recorder cannot create playbacks.
            if (Recorder == null || !Recorder.CanCreatePlayback)
            {
                return;
            }

            if (m_mutex.Acquire() == false)
            {
                LOG.WARN(true, "Already busy connecting");
                return;
            }
            RCRecPlay play = null;

            try
            {
                // The session is created on the server before Connect, so it must be closed again
                // if anything below fails.
                play = Recorder.CreatePlayback(clip.ClipID);
                // Set before Connect so that the connected playback counts as owned, and
                // Disconnect will close it.
                m_ownsPlayback = true;
                Connect(play);

                // Play is called only when the stream supports start and stop. Otherwise the
                // connected stream is left as the client presents it.
                if (m_videoClient.CanStartAndStop == true)
                {
                    Play();
                }
            }
            catch (Exception e)
            {
                // The error is logged rather than rethrown, so EndStartPlayback does not see it.
                LOG.ERROR(true, "Failed to start playback: {0}", e.Message);
                if (play != null) Recorder.ClosePlayback(play.PlayID);
            }
            finally
            {
                m_mutex.Release();
            }
        }

        /// <summary>
        /// True when either start offset has been set.
        /// </summary>
        private bool IsPlaybackToBeOffset()
        {
            if (PlaybackStartOffsetFromEnd == PLAYBACK_OFFSET_NOT_SET && 
                PlaybackStartOffsetFromStart == PLAYBACK_OFFSET_NOT_SET)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns, in milliseconds, where playback should start, measured from startTime. An
        /// offset from the start wins. An offset from the end is subtracted from the clip length,
        /// using now as the end for an open-ended clip, and a result outside 0..length becomes 0.
        /// </summary>
        private double CalculatePlaybackPosition(DateTime startTime, DateTime endTime)
        {
            double offsetFromStart = 0;

            // Let's calculate the full clip lengh first in milliseconds
            if (PlaybackStartOffsetFromStart != PLAYBACK_OFFSET_NOT_SET)
            {
                // Used as given, with no clamp against the clip length.
                offsetFromStart = PlaybackStartOffsetFromStart.TotalMilliseconds;
            }
            else if (PlaybackStartOffsetFromEnd != PLAYBACK_OFFSET_NOT_SET)
            {
                // Holds the clip length in milliseconds, which is compared against below.
                double startOffset = 0;

                // Example: start 10:00 and end 10:30 give 1,800,000 ms. An offset from the end of
                // 5 minutes then gives 1,500,000 ms, which is 25 minutes in.
                if (!RCObject.IsMaxDateTime(endTime))
                {
                    startOffset = (endTime - startTime).TotalMilliseconds;
                }
                else
                {
                    // For a recording that is still running, the length so far is measured up to
                    // the current UTC time.
                    startOffset = (DateTime.UtcNow - startTime).TotalMilliseconds;
                }
                offsetFromStart = startOffset - PlaybackStartOffsetFromEnd.TotalMilliseconds;

                // Example: an offset from the end of 40 minutes on a 30-minute clip gives a
                // negative value, so playback starts at 0.
                if (offsetFromStart < 0 || offsetFromStart > startOffset)
                {
                    offsetFromStart = 0;
                }
            }
            else
            {
                offsetFromStart = 0;
            }

            return offsetFromStart;
        }

        /// <summary>
        /// Device manager counterpart of the recorder path. After Play it also seeks to the
        /// configured start offset. Failures close the created session and are logged, not
        /// rethrown.
        /// </summary>
        private void PrivStartPlayback(RCDevRec clip)
        {
            if (DeviceManager == null || !DeviceManager.CanCreatePlayback)
            {
                return;
            }


            if (m_mutex.Acquire() == false)
            {
                LOG.WARN(true, "Already busy connecting");
                return;
            }
            RCDevPlayback play = null;

            try
            {
                // The session is created on the device manager from the recording ID before the
                // viewer connects to it.
                play = DeviceManager.CreatePlayback(clip.RecID);
                m_ownsPlayback = true;
                Connect(play);

                if (m_videoClient.CanStartAndStop == true)
                {
                    Play();

                    // The seek runs after Play, and uses StartTimeUtc as reported by the client
                    // together with the clip's own end.
                    if (IsPlaybackToBeOffset())
                        m_videoClient.Position = CalculatePlaybackPosition(StartTimeUtc, clip.EndUtc);
                }
            }
            catch (Exception e)
            {
                LOG.ERROR(true, "Failed to start playback: {0}", e.Message);
                // Closes the session created above, so that a failed start does not leave it open
                // on the server.
                if (play != null) DeviceManager.ClosePlayback(play.PlayID);
            }
            finally
            {
                m_mutex.Release();
            }
        }

        public void EndStartPlayback(IAsyncResult asyncResult)
        {
            DoEndInvoke("StartPlayback", asyncResult);
        }


        /// <summary>
        /// Play, Stop, Pause and Resume each act on the video client, refresh the buttons, and then
        /// notify playback subscribers synchronously.
        /// </summary>
        public void Play()
        {
            m_videoClient.Start();
            UpdateButtons();
            NotifyPlayerAction(this, new PlaybackInfoEventArgs(PlayAction.Play));
        }

        public void Stop()
        {
            m_videoClient.Stop();
            UpdateButtons();
            NotifyPlayerAction(this, new PlaybackInfoEventArgs(PlayAction.Stop));
        }

        /// <summary>
        /// Records the pause time before pausing, so that live Position and AbsPositionUTC freeze
        /// at that instant.
        /// </summary>
        public void Pause()
        {
            m_utcPaused = DateTime.UtcNow;
            m_videoClient.Pause();
            UpdateButtons();
            NotifyPlayerAction(this, new PlaybackInfoEventArgs(PlayAction.Pause, AbsPositionUTC));
        }

        /// <summary>
        /// The Resume notification carries the absolute position at the moment of resuming.
        /// </summary>
        public void Resume()
        {
            m_videoClient.Resume();
            UpdateButtons();
            NotifyPlayerAction(this, new PlaybackInfoEventArgs(PlayAction.Resume, AbsPositionUTC));
        }


        /// <summary>
        /// Asynchronous form of SetPositionAbsolute. EndSetPositionAbsolute returns the position
        /// actually reached.
        /// </summary>
        public IAsyncResult BeginSetPositionAbsolute(DateTime timeUTC,
            AsyncCallback callback, object asyncState)
        {
            return DoBeginInvoke("SetPositionAbsolute", new object[] { timeUTC },
                callback, asyncState);
        }

        /// <summary>
        /// Seeks playback to an absolute UTC time by converting it to an offset from StartTimeUtc.
        /// Example: start 08:00 and target 08:10 give 600,000 ms. It returns the start plus the
        /// offset the client really reached.
        /// </summary>
        public DateTime SetPositionAbsolute(DateTime timeUTC)
        {
            // Live targets cannot seek, so the call returns StartTimeUtc, which is
            // DateTime.MinValue here.
            if (IsPlayback == false)
                return StartTimeUtc;

            LOG.DEBUG(false, "Setting position to {0}", timeUTC.ToString("yyyy-MM-dd HH:mm:ss:fff"));
            LOG.DEBUG(false, "Current start time is {0}", StartTimeUtc.ToString("yyyy-MM-dd HH:mm:ss:fff"));
            // SetPositionRelative sends its own PositionRelative notification before the
            // PositionAbsolute one below.
            DateTime result =
                StartTimeUtc + SetPositionRelative(timeUTC - StartTimeUtc);
            // The notification carries the requested time, not the time actually reached.
            NotifyPlayerAction(this, new PlaybackInfoEventArgs(PlayAction.PositionAbsolute, timeUTC));
            UpdateButtons();
            return result;
        }

        public DateTime EndSetPositionAbsolute(IAsyncResult asyncResult)
        {
            return (DateTime)DoEndInvoke("SetPositionAbsolute", asyncResult);
        }


        public IAsyncResult BeginSetPositionRelative(TimeSpan position,
            AsyncCallback callback, object asyncState)
        {
            return DoBeginInvoke("SetPositionRelative", new object[] { position },
                callback, asyncState);
        }

        /// <summary>
        /// Seeks to an offset from the start of the stream. It does not check IsPlayback. The
        /// returned value is the position read back from the client, which can differ from the
        /// request.
        /// </summary>
        public TimeSpan SetPositionRelative(TimeSpan position)
        {
            LOG.DEBUG(false, "Setting offset from start to {0}ms", position.TotalMilliseconds);
            // The video client's position is in milliseconds from the start of the stream.
            m_videoClient.Position = position.TotalMilliseconds;
            TimeSpan result = TimeSpan.FromMilliseconds(m_videoClient.Position);
            LOG.DEBUG(false, "Current offset from start is {0}ms", result.TotalMilliseconds);
            UpdateButtons();
            // Subscribers receive the requested offset rather than the value read back.
            NotifyPlayerAction(this, new PlaybackInfoEventArgs(PlayAction.PositionRelative, position));
            return result;
        }

        public TimeSpan EndSetPositionRelative(IAsyncResult asyncResult)
        {
            return (TimeSpan)DoEndInvoke("SetPositionRelative", asyncResult);
        }


        /// <summary>
        /// Steps forward one frame when the client supports the generic command, pausing first,
        /// because stepping is meant for a still picture. When unsupported it only refreshes the
        /// buttons.
        /// </summary>
        public void StepOneFrameForward()
        {
            if (m_videoClient.IsGenericControlSupported("playSkipOneFrameFW"))
            {
                // Pause is called on the client directly, so it bypasses Pause() and its
                // notification and pause time. Only the step itself is notified.
                if (!m_videoClient.IsPaused)
                    m_videoClient.Pause();
                m_videoClient.GenericControl("playSkipOneFrameFW", null);
                NotifyPlayerAction(this, new PlaybackInfoEventArgs(PlayAction.StepForward, AbsPositionUTC));
            }

            UpdateButtons();
        }

        public void StepOneIFrameBackward()
        {
            if (m_videoClient.IsGenericControlSupported("playSkipOneIFrameBW"))
            {
                if (!m_videoClient.IsPaused)
                    m_videoClient.Pause();
                m_videoClient.GenericControl("playSkipOneIFrameBW", null);
                NotifyPlayerAction(this, new PlaybackInfoEventArgs(PlayAction.StepBackward, AbsPositionUTC));
            }

            UpdateButtons();
        }

        /// <summary>
        /// Queues Disconnect through OneWayInvoke, with no completion callback and no way to
        /// observe errors.
        /// </summary>
        public void AsyncDisconnect()
        {
            OneWayInvoke("Disconnect", new object[0]);
        }

        /// <summary>
        /// Asynchronous form of Disconnect. OnDisconnectComplete is the usual callback.
        /// </summary>
        public IAsyncResult BeginDisconnect(AsyncCallback callback, object asyncState)
        {
            return DoBeginInvoke("Disconnect", null, callback, asyncState);
        }

        /// <summary>
        /// Tears down the current connection. It stops any spot recording, logs the activity,
        /// disconnects the display panel or the video client, closes an owned playback session
        /// asynchronously, drops the lease and resets all connection state. If another operation
        /// holds the mutex it returns after only sending the notification.
        /// </summary>
        public void Disconnect()
        {
            LOG.DEBUG(true, "Disconnecting from current device");
            // Sent before the mutex check, so subscribers hear of a disconnect even when it then
            // returns early.
            NotifyPlayerAction(this, new PlaybackInfoEventArgs(PlayAction.Disconnect));

            if (m_mutex.Acquire() == false)
            {
                LOG.WARN(true,
                    "Connect or disconnect is currently in progress");
                return;
            }
            RCRecorderClient recorder = Recorder;
            RCDeviceClient deviceMan = DeviceManager;

            try
            {
                // Both kinds of spot recording are stopped, recorder job and device manager
                // recording, whichever handles are set.
                if (IsRecording)
                {
                    if (m_recjobID != null && recorder != null)
                        recorder.FinishJob(m_recjobID);
                    if (m_devRec != null && deviceMan != null)
                        deviceMan.StopSpotRecording(m_devRec.RecID);
                }

                // Activity is logged only when there is a target to name.
                if (deviceMan != null && m_target != null)
                {
                    deviceMan = DeviceManager;

                    if (deviceMan != null)
                    {
                        deviceMan.DeviceActivity(m_target.ResourceID,
                            "PelviVel.Devices.Activities.Disconnected",
                            (IsPlayback ? "Playback " : "Live Video ") +
                            String.Format("stopped. Target: {0}", m_target.Target));
                    }
                }

                // A display target is torn down through the panel. Any other target goes through
                // the video client.
                if (IsDisplay == true)
                {
                    m_displayPanel.DisconnectDisplay();
                }
                else
                {
                    m_videoClient.Disconnect();
                }

                // Playback reads m_target, which the finally block clears, so the session must be
                // closed here first.
                if (IsPlayback &&
                        m_ownsPlayback == true)
                {
                    if (Playback is RCRecPlay)
                    {
                        // The close is asynchronous. OnPlaybackClosed or OnDevPlaybackClosed
                        // finishes it on the UI thread.
                        recorder = Recorder;
                        if (recorder != null)
                            recorder.BeginClosePlayback(Playback.PlayID,
                                OnPlaybackClosed, null);
                    }
                    else if (Playback is RCDevPlayback)
                    {
                        deviceMan = DeviceManager;
                        if (deviceMan != null)
                            deviceMan.BeginClosePlayback((Playback as RCDevPlayback).PlayID,
                                OnDevPlaybackClosed, null);
                    }
                }
            }
            finally
            {
                // Runs even when an earlier step threw, so the lease is released and the state
                // reset regardless.
                try
                {
                    RCServerClient client = Client;
                    if (client != null)
                        client.DropLease(m_leaseID);
                }
                catch (Exception e)
                {
                    LOG.WARN(true, "Failed to drop resource lease: {0}", e);
                }
                finally
                {
                    // Reset whether or not DropLease succeeded, so that OnLeaseRenewal stops
                    // renewing it.
                    m_leaseID = null;
                }

                // Reset internal state
                m_target = null;
                // Clearing these also makes IsRecording and CanRecord false until the next device
                // connect.
                m_canRecord = false;
                m_ownsPlayback = false;
                m_recjobID = null;
                m_devRec = null;
                // Released last, after all state is reset, so the next Connect starts from a clean
                // state.
                m_mutex.Release();
            }
        }

        public void EndDisconnect(IAsyncResult asyncResult)
        {
            DoEndInvoke("Disconnect", asyncResult);
        }


        /// <summary>
        /// Returns the current frame without raising Snapshot, or null when not connected.
        /// </summary>
        public Image GetSnapshot()
        {
            if (IsConnected == false)
                return null;
            return m_videoClient.ScreenCapture;
        }

        /// <summary>
        /// Calls subscribers synchronously on the caller's thread. An exception from a subscriber
        /// propagates into the player action that sent it.
        /// </summary>
        private void NotifyPlayerAction(object viewer, PlaybackInfoEventArgs playbackInformation)
        {
            if (m_playbackNotifier != null)
                m_playbackNotifier(viewer, playbackInformation);
        }

        /// <summary>
        /// Custom accessors store subscribers in the private delegate that NotifyPlayerAction
        /// invokes.
        /// </summary>
        [Browsable(false)]
        public event SyncPlaybackHandler PlaybackNotifications
        {
            add
            {
                m_playbackNotifier += value;
            }
            remove
            {
                m_playbackNotifier -= value;
            }
        }

        /// <summary>
        /// Password for watermarked video. Setting a new value applies it to the client at once,
        /// and Connect applies it again for playback targets or clears it for live targets.
        /// </summary>
        [Browsable(false)]
        public string Watermark
        {
            // Only a changed value is pushed to the client.
            set
            {
                if (m_strWaterMark != value)
                {
                    m_strWaterMark = value;
                    m_videoClient.SetWatermarkPW(m_strWaterMark);
                }
            }
            get
            {
                return m_strWaterMark;
            }
        }
        /// <summary>
        /// Start of the recording being played. The client's "absStartPositionUTC" parameter is
        /// preferred when supported and a DateTime, and the clip's stored start is used otherwise
        /// or on any error. Without a playback it returns DateTime.MinValue.
        /// </summary>
        [Browsable(false)]
        public DateTime StartTimeUtc
        {
            get
            {
                if (IsPlayback == false)
                    return DateTime.MinValue;

                try
                {
                    // The value reported by the client reflects the stream actually delivered,
                    // which can differ from the clip metadata.
                    if (m_videoClient.IsParameterQuerySupported("absStartPositionUTC") == true)
                    {
                        object obj = m_videoClient.GetParameter("absStartPositionUTC");

                        // A value that is not a DateTime falls back to the clip start.
                        if (!(obj is DateTime))
                            return Playback.Clip.StartUtc;
                        return (DateTime)obj;
                    }
                    return Playback.Clip.StartUtc;
                }
                catch
                {
                    // Query failures are swallowed so that position maths never throws from here.
                    return Playback.Clip.StartUtc;
                }
            }
        }

        /// <summary>
        /// End of the recording being played. It is DateTime.MaxValue for live targets or streams
        /// that are not playable, and the current UTC time for a clip still being recorded.
        /// </summary>
        [Browsable(false)]
        public DateTime EndTimeUtc
        {
            get
            {
                if (IsPlayback == false)
                    return DateTime.MaxValue;
                if (IsPlayable == false)
                    return DateTime.MaxValue;
                // An open-ended clip reports now, so Duration grows while it plays.
                if (RCObject.IsMaxDateTime(Playback.Clip.EndUtc))
                    return DateTime.UtcNow;
                return Playback.Clip.EndUtc;
            }
        }


        /// <summary>
        /// Elapsed position. For a live stream it is time since connect, frozen at the pause time
        /// while paused. For playback it is the client position in milliseconds. When not connected
        /// it is zero.
        /// </summary>
        [Browsable(false)]
        public TimeSpan Position
        {
            get
            {
                if (IsConnected == false)
                    return TimeSpan.Zero;
                // Example for a live stream: connected at 10:00:00 and paused at 10:05:00 gives 5
                // minutes until resumed. After resuming it is full wall-clock time since connect
                // again.
                if (IsLiveStream == true)
                {
                    if (IsPaused == true)
                    {
                        // Frozen at the moment Pause was called.
                        return m_utcPaused - m_utcConnect;
                    }
                    else
                    {
                        return DateTime.UtcNow - m_utcConnect;
                    }
                }
                // Playback position comes straight from the client, in milliseconds.
                return TimeSpan.FromMilliseconds(m_videoClient.Position);
            }
        }

        /// <summary>
        /// Absolute UTC time of what is on screen. For playback it is StartTimeUtc plus Position.
        /// For live video it is the current time, or the pause time while paused.
        /// </summary>
        [Browsable(false)]
        public DateTime AbsPositionUTC
        {
            get
            {
                if (IsPlayback == true)
                {
                    try
                    {
                        // Adding to DateTime can leave the valid range. That case is caught below
                        // and falls back to the start time.
                        return StartTimeUtc + Position;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        // Falls back to StartTimeUtc when the addition overflows.
                        return StartTimeUtc;
                    }
                }
                else
                {
                    // A paused live picture reports the time it was paused at.
                    if (IsPaused)
                        return m_utcPaused;
                    return DateTime.UtcNow;
                }
            }
        }
        
        /// <summary>
        /// Length of the playback as end minus start. It is TimeSpan.MinValue as a sentinel when
        /// there is no playback.
        /// </summary>
        [Browsable(false)]
        public TimeSpan Duration
        {
            get
            {
                // TimeSpan.MinValue signals that there is no playback, so callers must check it
                // before doing arithmetic.
                if (IsPlayback == false)
                    return TimeSpan.MinValue;
                return EndTimeUtc - StartTimeUtc;
                
            }
        }
        /// <summary>
        /// Playback rate, where 1 is normal, negative is reverse and magnitude is the multiple.
        /// Every speed change here, including the button handlers, goes through the setter, which
        /// notifies subscribers with the current absolute position.
        /// </summary>
        [Browsable(false)]
        public double Speed
        {
            get
            {
                return m_videoClient.Speed;
            }
            // The client is updated first, so the position in the notification is taken after the
            // change.
            set
            {
                m_videoClient.Speed = value;
                
                // The object initializer adds the absolute position to the speed notification.
                PlaybackInfoEventArgs playback = new PlaybackInfoEventArgs(PlayAction.Speed, value ) { DateTime = AbsPositionUTC };
                NotifyPlayerAction(this, playback);
            }
        }
        /// <summary>
        /// MaxSpeed and MinSpeed both report 1 when the client cannot adjust speed, which gives a
        /// range of exactly normal speed.
        /// </summary>
        [Browsable(false)]
        public double MaxSpeed
        {
            get
            {
                if (m_videoClient.CanAdjustSpeed == false)
                    return NormalPlaySpeed;
                return m_videoClient.MaxSpeed;
            }
        }

        [Browsable(false)]
        public double MinSpeed
        {
            get
            {
                if (m_videoClient.CanAdjustSpeed == false)
                    return NormalPlaySpeed;
                return m_videoClient.MinSpeed;
            }
        }

        /// <summary>
        /// Resolved on every read through GetServiceClient, and null if the service is unavailable.
        /// Callers copy it into a local before checking and using it.
        /// </summary>
        [Browsable(false)]
        public RCDeviceClient DeviceManager
        {
            get
            {
                return 
                    GetServiceClient(typeof(IRCDeviceManager))
                    as RCDeviceClient;
            }
        }

        /// <summary>
        /// Recorder service client. It is resolved on each read and may be null, in the same way as
        /// DeviceManager.
        /// </summary>
        [Browsable(false)]
        public RCRecorderClient Recorder
        {
            get
            {
                return 
                    GetServiceClient(typeof(IRCRecorder))
                    as RCRecorderClient;
            }
        }

        /// <summary>
        /// Pan-tilt-zoom commands go straight to the video client.
        /// </summary>
        [Browsable(false)]
        public IPTZControl PTZControl
        {
            get
            {
                return m_videoClient;
            }
        }
        /// <summary>
        /// Returns null while not connected, even if m_target still holds a value.
        /// </summary>
        [Browsable(false)]
        public IRCTarget Target
        {
            get
            {
                // Combining IsConnected with m_target hides a target that is left over after the
                // source closed.
                return IsConnected ? m_target : null;
            }
        }

        /// <summary>
        /// IsDevice, Device, IsPlayback and Playback are all type tests or casts on m_target. Code
        /// that switches targets must change m_target to change them.
        /// </summary>
        [Browsable(false)]
        public bool IsDevice
        {
            get
            {
                return m_target is RCDevice;
            }
        }

        [Browsable(false)]
        public RCDevice Device
        {
            get
            {
                return m_target as RCDevice;
            }
        }

        /// <summary>
        /// True for any IRCPlayback, recorder or device manager session alike.
        /// </summary>
        [Browsable(false)]
        public bool IsPlayback
        {
            get
            {
                return m_target is IRCPlayback;
            }
        }

        [Browsable(false)]
        public IRCPlayback Playback
        {
            get
            {
                return m_target as IRCPlayback;
            }
        }

        /// <summary>
        /// A display target is an RCDevice whose type string matches the display type exactly.
        /// IsConnected counts such a target as connected.
        /// </summary>
        [Browsable(false)]
        public Boolean IsDisplay
        {
            get
            {
                return (m_target is RCDevice) &&
                    (((RCDevice)m_target).DeviceType == "PelviVel.Devices.Type.Display");
            }
        }

        /// <summary>
        /// The VideoWall image properties pass straight through to the display panel.
        /// </summary>
        [Category("VideoWall Images")]
        [Browsable(true)]
        public Image VideoWallEmptyImage
        {
            get
            {
                return m_displayPanel.EmptyImage;
            }
            set
            {
                m_displayPanel.EmptyImage = value;
            }
        }

        [Category("VideoWall Images")]
        [Browsable(true)]
        public Image VideoWallConnectImage
        {
            get
            {
                return m_displayPanel.ConnectImage;
            }
            set
            {
                m_displayPanel.ConnectImage = value;
            }
        }

        [Category("VideoWall Images")]
        [Browsable(true)]
        public Image VideoWallDisconnectImage
        {
            get
            {
                return m_displayPanel.DisconnectImage;
            }
            set
            {
                m_displayPanel.DisconnectImage = value;
            }
        }

        [Category("VideoWall Images")]
        [Browsable(true)]
        public Image VideoWallErrorImage
        {
            get
            {
                return m_displayPanel.ErrorImage;
            }
            set
            {
                m_displayPanel.ErrorImage = value;
            }
        }

        [Category("VideoWall Images")]
        [Browsable(true)]
        public Image VideoWallNoSnapshotImage
        {
            get
            {
                return m_displayPanel.NoSnapshotImage;
            }
            set
            {
                m_displayPanel.NoSnapshotImage = value;
            }
        }
        /// <summary>
        /// Image shown while the video client has no active stream.
        /// </summary>
        [Category("PelviVel")]
        [Browsable(true)]
        public Image Logo
        {
            get
            {
                return m_videoClient.InactiveImage;
            }
            set
            {
                m_videoClient.InactiveImage = value;
            }
        }

        [Category("PelviVel")]
        [Browsable(true)]
        public bool ScaleLogo
        {
            get
            {
                return m_videoClient.InactiveImageScaled;
            }
            set
            {
                m_videoClient.InactiveImageScaled = value;
            }
        }

        /// <summary>
        /// Overlay image drawn on the video. Assigning it places the image with the current
        /// OverlayPlacement at offset 0,0. Reading it returns the client's current bitmap.
        /// </summary>
        [Category("PelviVel")]
        [Browsable(true)]
        public Image VideoOverlay
        {
            get
            {
                return m_videoClient.OSDBitmap;
            }
            set
            {
                AnchorPoint point;
                bool streched;
                ConvertAnchor(m_overlayPlacement, out point, out streched);
                // The stretched flag from ConvertAnchor decides whether the overlay is scaled.
                m_videoClient.SetOSDBitmap(value, point, 0, 0, streched);
            }
        }

        /// <summary>
        /// Changing the placement re-applies the current overlay so that it moves at once.
        /// </summary>
        [Category("PelviVel")]
        [Browsable(true)]
        public RCAnchor OverlayPlacement
        {
            get
            {
                return m_overlayPlacement;
            }
            set
            {
                m_overlayPlacement = value;

                // Reads and writes the overlay again so that its setter re-anchors it with the new
                // placement.
                VideoOverlay = VideoOverlay;
            }
        }

        /// <summary>
        /// Both offset properties use TimeSpan.MinValue as "not set". Assign that value to clear
        /// them.
        /// </summary>
        [Category("PelviVel")]
        [Browsable(true)]
        public TimeSpan PlaybackStartOffsetFromEnd
        {
            get
            {
                return m_playbackOffsetFromEnd;
            }
            set
            {
                m_playbackOffsetFromEnd = value;
            }
        }

        /// <summary>
        /// Takes priority over the offset from the end in CalculatePlaybackPosition. Drops of
        /// remote recordings overwrite it.
        /// </summary>
        [Category("PelviVel")]
        [Browsable(true)]
        public TimeSpan PlaybackStartOffsetFromStart
        {
            get
            {
                return m_playbackOffsetFromStart;
            }
            set
            {
                m_playbackOffsetFromStart = value;
            }
        }

        /// <summary>
        /// Set to true to ignore drops of recordings from remote devices.
        /// </summary>
        [Browsable(true)]
        public bool IgnorePlaybackDrops 
        { 
            get
            {
                return m_fIgnorePlaybackDrops;
            }
            set
            {
                m_fIgnorePlaybackDrops = value;
            }
        }

        /// <summary>
        /// True selects Direct3D rendering and false selects DirectDraw.
        /// </summary>
        [Category("PelviVel")]
        [Browsable(true)]
        [DefaultValue(true)]
        public bool EnableDirect3D
        {
            get
            {
                return m_videoClient.RenderMode == RenderMode.Direct3D;
            }
            set
            {
                // Maps the boolean onto the two render modes. The getter reports true only for
                // Direct3D.
                m_videoClient.RenderMode = value ? 
                    RenderMode.Direct3D : RenderMode.DirectDraw;
            }
        }

        /// <summary>
        /// Fires a snapshot event, allowing the caller to control
        /// when snapshots are taken. This is acutally a violation as
        /// by doing it this way, we're exposing a method that belongs
        /// to the client to execute rather than the control. A better
        /// strategy would be to create a new RCSnapShot control that
        /// accepts a source as input. Currently, by definition, the source
        /// can only be the video client, but how do we know? If we decide to 
        /// change our implementation, then the semantics of what we offer may
        /// break backward compatability. An RCSnapshot control would contain the semantics
        /// that we define here.
        /// </summary>
        public void FireSnapshot()
        {
            // Raises Snapshot without checking the snapshot button's state. The event is raised
            // only when the client returns an image.
            ProcessSnapshot();
        }

        /// <summary>
        /// Whether the video client keeps the video's aspect ratio when the control is resized.
        /// </summary>
        [Category("PelviVel")]
        [Browsable(true)]
        public bool MaintainAspect
        {
            get
            {
                return m_videoClient.KeepAspectRatio;
            }
            set
            {
                m_videoClient.KeepAspectRatio = value;
            }
        }

        /// <summary>
        /// FullScreenChanged is raised only when the value actually changes, so repeated
        /// assignments of the same value stay silent.
        /// </summary>
        [Browsable(false)]
        public bool FullScreen
        {
            get
            {
                return m_videoClient.FullScreen;
            }
            set
            {
                bool old = m_videoClient.FullScreen;
                m_videoClient.FullScreen = value;

                // Compares against the value read before the assignment.
                if (old != value)
                {
                    CallEventAsync(FullScreenEvent, new System.EventArgs());
                }
            }
        }

        /// <summary>
        /// Zoom region passed straight through to the video client.
        /// </summary>
        [Browsable(false)]
        public Rectangle ZoomRectangle
        {
            get
            {
                return m_videoClient.ZoomRectangle;
            }
            set
            {
                m_videoClient.ZoomRectangle = value;
            }
        }

        /// <summary>
        /// Read-only area that the video client reports for the picture.
        /// </summary>
        [Browsable(false)]
        public Rectangle VideoRectangle
        {
            get
            {
                return m_videoClient.VideoRectangle;
            }
        }

        /// <summary>
        /// Kept in step with the video client, because drops over the video are forwarded to this
        /// control's handlers.
        /// </summary>
        [Browsable(true)]
        [Category("Behavior")]
        public override bool AllowDrop
        {
            get
            {
                return base.AllowDrop;
            }
            set
            {
                base.AllowDrop = value;
                // Without this, drags over the covering video client would not reach the
                // forwarding handlers.
                m_videoClient.AllowDrop = value;
            }
        }

        /// <summary>
        /// A display target counts as connected even though the video client itself is
        /// disconnected.
        /// </summary>
        [Browsable(false)]
        public bool IsConnected
        {
            get
            {
                return IsDisplay || m_videoClient.IsConnected;
            }
        }

        /// <summary>
        /// True while the connection mutex is held, which also covers Disconnect and playback
        /// start.
        /// </summary>
        [Browsable(false)]
        public bool IsConnecting
        {
            get
            {
                return m_mutex.IsHeld;
            }
        }

        /// <summary>
        /// Playable means the stream supports start and stop, which recorded playback does and live
        /// streams here do not.
        /// </summary>
        [Browsable(false)]
        public bool IsPlayable
        {
            get
            {
                return m_videoClient.CanStartAndStop;
            }
        }

        [Browsable(false)]
        public bool IsPausable
        {
            get
            {
                return m_videoClient.CanPauseAndResume;
            }
        }

        [Browsable(false)]
        public bool IsPlaying
        {
            get
            {
                return m_videoClient.IsStarted;
            }
        }

        /// <summary>
        /// A stream that plays but cannot be started or stopped is treated as live.
        /// </summary>
        [Browsable(false)]
        public bool IsLiveStream
        {
            get
            {
                return IsPlaying && !IsPlayable;
            }
        }

        [Browsable(false)]
        public bool IsPaused
        {
            get
            {
                return m_videoClient.IsPaused;
            }
        }

        /// <summary>
        /// Requires m_canRecord as well as a recording handle, so Disconnect's reset of m_canRecord
        /// ends recording state.
        /// </summary>
        [Browsable(false)]
        public bool IsRecording
        {
            get
            {
                return m_canRecord && (m_recjobID != null || m_devRec != null);
            }
        }

        [Browsable(false)]
        public bool CanSetPosition
        {
            get
            {
                return m_videoClient.CanAdjustPosition;
            }
        }

        [Browsable(false)]
        public bool CanAdjustSpeed
        {
            get
            {
                return m_videoClient.CanAdjustSpeed;
            }
        }

        /// <summary>
        /// True when recording is permitted and no spot recording is running.
        /// </summary>
        [Browsable(false)]
        public bool CanRecord
        {
            get
            {
                return m_canRecord && !IsRecording;
            }
        }

        /// <summary>
        /// Each button property follows the same pattern. It ignores re-assignment of the same
        /// control, unhooks the old control's Click, hooks the new one and refreshes the buttons.
        /// </summary>
        [Browsable(true)]
        [Category("Control Buttons")]
        public Control PlayForwardButton
        {
            get
            {
                return m_playFButton;
            }
            // Removing with a new delegate instance works because delegates compare by target and
            // method.
            set
            {
                // An early return stops the same control from being hooked twice.
                if (m_playFButton == value)
                    return;

                if (m_playFButton != null)
                {
                    m_playFButton.Click -= new EventHandler(OnPlayForwardClick);
                }

                m_playFButton = value;

                if (m_playFButton != null)
                {
                    m_playFButton.Click += new EventHandler(OnPlayForwardClick);
                }

                // Refreshes at once so that the new control shows the right enabled state.
                UpdateButtons();
            }
        }

        [Category("Control Buttons")]
        [Browsable(true)]
        public Control PlayBackwardButton
        {
            get
            {
                return m_playRButton;
            }
            set
            {
                if (m_playRButton == value)
                    return;

                if (m_playRButton != null)
                {
                    m_playRButton.Click -= new EventHandler(OnPlayBackwardClick);
                }

                m_playRButton = value;

                if (m_playRButton != null)
                {
                    m_playRButton.Click += new EventHandler(OnPlayBackwardClick);
                }

                UpdateButtons();
            }
        }

        [Category("Control Buttons")]
        [Browsable(true)]
        public Control StopButton
        {
            get
            {
                return m_stopButton;
            }
            set
            {
                if (m_stopButton == value)
                    return;

                if (m_stopButton != null)
                {
                    m_stopButton.Click -= new EventHandler(OnStopClick);
                }

                m_stopButton = value;

                if (m_stopButton != null)
                {
                    m_stopButton.Click += new EventHandler(OnStopClick);
                }

                UpdateButtons();
            }
        }

        /// <summary>
        /// Must be a toggle control with a read and write Checked property, which is validated on
        /// assignment.
        /// </summary>
        [Category("Control Buttons")]
        [Browsable(true)]
        public Control RecordButton
        {
            get
            {
                return m_recButton;
            }
            set
            {
                if (m_recButton == value)
                    return;

                // Validated before anything changes, so an invalid control leaves the old button
                // wired.
                CheckHasChecked(value);

                if (m_recButton != null)
                {
                    m_recButton.Click -= new EventHandler(OnRecClick);
                }

                m_recButton = value;

                if (m_recButton != null)
                {
                    m_recButton.Click += new EventHandler(OnRecClick);
                }

                UpdateButtons();
            }
        }

        /// <summary>
        /// Must be a toggle control with a Checked property. UpdateButtons shows the paused state
        /// through it.
        /// </summary>
        [Category("Control Buttons")]
        [Browsable(true)]
        public Control PauseButton
        {
            get
            {
                return m_pauseButton;
            }

            set
            {
                if (m_pauseButton == value)
                    return;

                // An unsuitable control throws here before the old handler is removed.
                CheckHasChecked(value);

                if (m_pauseButton != null)
                {
                    m_pauseButton.Click -= new EventHandler(OnPauseClick);
                }

                m_pauseButton = value;

                if (m_pauseButton != null)
                {
                    m_pauseButton.Click += new EventHandler(OnPauseClick);
                }

                UpdateButtons();
            }
        }
        [Category("Control Buttons")]
        [Browsable(true)]
        public Control FullScreenButton
        {
            get
            {
                return m_fullScrButton;
            }
            set
            {
                if (m_fullScrButton == value)
                    return;

                if (m_fullScrButton != null)
                {
                    m_fullScrButton.Click -= new EventHandler(OnFullScreenClick);
                }

                m_fullScrButton = value;

                if (m_fullScrButton != null)
                {
                    m_fullScrButton.Click += new EventHandler(OnFullScreenClick);
                }

                UpdateButtons();
            }
        }

        /// <summary>
        /// Snapshot button. Its enabled state also depends on a Snapshot subscriber existing.
        /// </summary>
        [Category("Control Buttons")]
        [Browsable(true)]
        public Control SnapShotButton
        {
            get
            {
                return m_snapButton;
            }
            set
            {
                if (m_snapButton == value)
                    return;

                if (m_snapButton != null)
                {
                    m_snapButton.Click -= new EventHandler(OnSnapClick);
                }

                m_snapButton = value;

                if (m_snapButton != null)
                {
                    m_snapButton.Click += new EventHandler(OnSnapClick);
                }

                UpdateButtons();
            }
        }
        /// <summary>
        /// Must be a toggle control. It shows checked while playing faster than 1x.
        /// </summary>
        [Category("Control Buttons")]
        [Browsable(true)]
        public Control FastFowardButton
        {
            get
            {
                return m_ffButton;
            }
            set
            {
                if (m_ffButton == value)
                    return;

                // Validated the same way as the other toggle buttons before any rewiring.
                CheckHasChecked(value);

                if (m_ffButton != null)
                {
                    m_ffButton.Click -= new EventHandler(OnFFClick);
                }

                m_ffButton = value;

                if (m_ffButton != null)
                {
                    m_ffButton.Click += new EventHandler(OnFFClick);
                }

                UpdateButtons();
            }
        }

        /// <summary>
        /// Must be a toggle control. It shows checked while reversing faster than -1x.
        /// </summary>
        [Category("Control Buttons")]
        [Browsable(true)]
        public Control RewindButton
        {
            get
            {
                return m_rwButton;
            }
            set
            {
                if (m_rwButton == value)
                    return;

                CheckHasChecked(value);

                if (m_rwButton != null)
                {
                    m_rwButton.Click -= new EventHandler(OnRWClick);
                }

                m_rwButton = value;

                if (m_rwButton != null)
                {
                    m_rwButton.Click += new EventHandler(OnRWClick);
                }

                UpdateButtons();
            }
        }

        /// <summary>
        /// Disconnect button. Its click handling depends on whether the view is Local or Remote.
        /// </summary>
        [Category("Control Buttons")]
        [Browsable(true)]
        public Control DisconnectButton
        {
            get
            {
                return m_disconButton;
            }
            set
            {
                if (m_disconButton == value)
                    return;

                if (m_disconButton != null)
                {
                    m_disconButton.Click -= new EventHandler(OnDisconClick);
                }

                m_disconButton = value;

                if (m_disconButton != null)
                {
                    m_disconButton.Click += new EventHandler(OnDisconClick);
                }

                UpdateButtons();
            }
        }

        [Category("Control Buttons")]
        [Browsable(true)]
        public Control GotoStartButton
        {
            get
            {
                return m_gotoStartButton;
            }
            set
            {
                if (m_gotoStartButton == value)
                    return;

                if (m_gotoStartButton != null)
                {
                    m_gotoStartButton.Click -= new EventHandler(OnGotoStartClick);
                }

                m_gotoStartButton = value;

                if (m_gotoStartButton != null)
                {
                    m_gotoStartButton.Click += new EventHandler(OnGotoStartClick);
                }

                UpdateButtons();
            }
        }

        [Category("Control Buttons")]
        [Browsable(true)]
        public Control GotoEndButton
        {
            get
            {
                return m_gotoEndButton;
            }
            set
            {
                if (m_gotoEndButton == value)
                    return;

                if (m_gotoEndButton != null)
                {
                    m_gotoEndButton.Click -= new EventHandler(OnGotoEndClick);
                }

                m_gotoEndButton = value;

                if (m_gotoEndButton != null)
                {
                    m_gotoEndButton.Click += new EventHandler(OnGotoEndClick);
                }

                UpdateButtons();
            }
        }

        /// <summary>
        /// Enabled only when the client supports the generic forward-step command.
        /// </summary>
        [Category("Control Buttons")]
        [Browsable(true)]
        public Control StepForwardButton
        {
            get
            {
                return m_stepForwardButton;
            }
            set
            {
                // Same rewiring pattern as the other button properties.
                if (m_stepForwardButton == value)
                    return;

                if (m_stepForwardButton != null)
                {
                    m_stepForwardButton.Click -= new EventHandler(OnStepForwardClick);
                }

                m_stepForwardButton = value;

                if (m_stepForwardButton != null)
                {
                    m_stepForwardButton.Click += new EventHandler(OnStepForwardClick);
                }

                UpdateButtons();
            }
        }

        [Category("Control Buttons")]
        [Browsable(true)]
        public Control StepBackwardButton
        {
            get
            {
                return m_stepBackwardButton;
            }
            set
            {
                if (m_stepBackwardButton == value)
                    return;

                if (m_stepBackwardButton != null)
                {
                    m_stepBackwardButton.Click -= new EventHandler(OnStepBackwardClick);
                }

                m_stepBackwardButton = value;

                if (m_stepBackwardButton != null)
                {
                    m_stepBackwardButton.Click += new EventHandler(OnStepBackwardClick);
                }

                UpdateButtons();
            }
        }

        /// <summary>
        /// Asynchronous form of StartSpotRecording. OnStartSpotRecordingComplete ends it on the UI
        /// thread.
        /// </summary>
        public IAsyncResult BeginStartSpotRecording(AsyncCallback callback,
            object asyncState)
        {
            return DoBeginInvoke("StartSpotRecording", new object[] { }, callback,
                asyncState);
        }

        /// <summary>
        /// Starts a spot recording of the connected device through the recorder service, or through
        /// the device manager when there is no recorder. It logs and returns when recording is not
        /// allowed.
        /// </summary>
        public void StartSpotRecording()
        {
            // CanRecord is false unless a device with recording permission is connected and no
            // recording is running.
            if (CanRecord == false)
            {
                LOG.ERROR(true, "Cannot record from the current stream.");
                return;
            }

            if (Recorder != null)
            {
                // Device is the current target cast to RCDevice. It is non-null here because
                // m_canRecord is set only for device targets.
                RCRecJob job = new RCRecJob(Device.DeviceID, null);

                m_recjobID = Recorder.CreateJob(job);
            }
            else if (DeviceManager != null)
            {
                // Keeps the returned recording so that it can be stopped later by RecID.
                m_devRec = DeviceManager.StartSpotRecording(Device.DeviceID);
            }
            else
            {
                // Reached only if both services vanished after Connect computed m_canRecord.
                LOG.InvalidOperationException("Cannot start spot recording. Neither Device Manager nor Recorder service is available");
            }

            // Refreshes the buttons so that the record toggle shows checked now that IsRecording
            // is true.
            UpdateButtons();
        }

        public void EndStartSpotRecording(IAsyncResult asyncResult)
        {
            DoEndInvoke("StartSpotRecording", asyncResult);
        }

        public IAsyncResult BeginStopSpotRecording(AsyncCallback callback,
            object asyncState)
        {
            return DoBeginInvoke("StopSpotRecording", new object[] { }, callback, asyncState);
        }

        /// <summary>
        /// Stops whichever spot recording is running. The handles are cleared in finally, so
        /// IsRecording becomes false even if the stop call throws.
        /// </summary>
        public void StopSpotRecording()
        {
            // Only a warning when nothing is recording, so a second stop is harmless.
            if (IsRecording == false)
            {
                LOG.WARN(true, "Cannot stop recording as we're not currently recording");
                return;
            }

            // Both handle kinds are checked independently, and each is stopped through its own
            // service if that service is still present.
            try
            {
                if (m_recjobID != null)
                {
                    RCRecorderClient recorder = Recorder;
                    if (recorder != null)
                        recorder.FinishJob(m_recjobID);
                }

                if (m_devRec != null)
                {
                    RCDeviceClient manager = DeviceManager;
                    if (manager != null)
                        manager.StopSpotRecording(m_devRec.RecID);
                }
            }
            finally
            {
                // Cleared regardless of errors, so the viewer forgets the recording even if the
                // server did not stop it.
                m_recjobID = null;
                m_devRec = null;
                UpdateButtons();
            }
        }

        public void EndStopSpotRecording(IAsyncResult asyncResult)
        {
            DoEndInvoke("StopSpotRecording", asyncResult);
        }

        /// <summary>
        /// Tags the current recorder playback at the current position. It returns silently unless a
        /// recorder playback is active and the recorder can tag. The position is captured now, and
        /// the clip start is fetched asynchronously before tagging in OnGotClipInfo.
        /// </summary>
        public void TagClip(string tagType, string tag)
        {
            if (IsPlayback == false)
                return;
            if (Recorder == null)
                return;
            if (!Recorder.CanTagPlayback)
                return;
            if (!(Playback is RCRecPlay))
                return;

            // Captured before the asynchronous clip lookup, so the tag marks the moment of the
            // call.
            TimeSpan position = TimeSpan.FromMilliseconds(m_videoClient.Position);

            // The order of these items must match the unpacking in OnGotClipInfo.
            object[] param = new object[]{
                tagType, tag, position, 
            };

            RCRecorderClient recorder = Recorder;
            // The recorder is re-read into a local so that the null check and the call use the
            // same instance.
            if (recorder != null)
                recorder.BeginGetClipInfo(Playback.Clip.ClipID,
                    OnGotClipInfo, param);
        }

        /// <summary>
        /// The event accessors below store handlers under their string keys in the base class's
        /// handler storage.
        /// </summary>
        [Browsable(true)]
        [Category("PelviVel")]
        public event RCCancelConnectHandler BeforeConnect
        {
            add
            {
                base.AddHandler(BeforeConnectEvent, value);
            }
            remove
            {
                base.RemoveHandler(BeforeConnectEvent, value);
            }
        }

        [Category("PelviVel")]
        [Browsable(true)]
        public event RCTargetEventHandler ConnectionFailed
        {
            add
            {
                base.AddHandler(ConnectionFailedEvent, value);
            }
            remove
            {
                base.RemoveHandler(ConnectionFailedEvent, value);
            }
        }

        [Category("PelviVel")]
        [Browsable(true)]
        public event RCTargetEventHandler Connecting
        {
            add
            {
                this.AddHandler(ConnectingEvent, value);
            }
            remove
            {
                this.RemoveHandler(ConnectingEvent, value);
            }
        }

        /// <summary>
        /// Adding or removing a Snapshot handler refreshes the buttons, because the snapshot button
        /// is enabled only while a handler exists.
        /// </summary>
        [Browsable(true)]
        [Category("PelviVel")]
        public event RCSnapshotHandler Snapshot
        {
            add
            {
                // A handler added here enables the snapshot button through the UpdateButtons call
                // that follows.
                AddHandler(SnapshotEvent, value);

                UpdateButtons();
            }
            remove
            {
                RemoveHandler(SnapshotEvent, value);

                UpdateButtons();
            }
        }

        [Browsable(true)]
        [Category("Property Changed")]
        public event EventHandler FullScreenChanged
        {
            add
            {
                AddHandler(FullScreenEvent, value);
            }

            remove
            {
                RemoveHandler(FullScreenEvent, value);
            }
        }

        /// <summary>
        /// Besides host handlers, the constructor subscribes HandleConnected here, so every raise
        /// refreshes the buttons.
        /// </summary>
        [Browsable(true)]
        [Category("PelviVel")]
        public event EventHandler Connected
        {
            add
            {
                this.AddHandler(ConnectedEvent, value);
            }
            remove
            {
                this.RemoveHandler(ConnectedEvent, value);
            }
        }
        [Category("PelviVel")]
        [Browsable(true)]
        public event EventHandler PlayStarted
        {
            add
            {
                this.AddHandler(PlayStartedEvent, value);
            }
            remove
            {
                this.RemoveHandler(PlayStartedEvent, value);
            }
        }

        [Browsable(true)]
        [Category("PelviVel")]
        public event EventHandler PlayStopped
        {
            add
            {
                this.AddHandler(PlayStoppedEvent, value);
            }
            remove
            {
                this.RemoveHandler(PlayStoppedEvent, value);
            }
        }

        [Category("PelviVel")]
        [Browsable(true)]
        public event EventHandler Disconnected
        {
            add
            {
                this.AddHandler(DisconnectedEvent, value);
            }
            remove
            {
                this.RemoveHandler(DisconnectedEvent, value);
            }
        }

        [Browsable(true)]
        [Category("PelviVel")]
        public event EventHandler PlaySpeedChanged
        {
            add
            {
                AddHandler(PlaySpeedChangedEvent, value);
            }

            remove
            {
                RemoveHandler(PlaySpeedChangedEvent, value);
            }
        }

        /// <summary>
        /// Handlers are stored under the RangeChangedEvent key.
        /// </summary>
        public event EventHandler RangeChanged
        {
            add
            {
                AddHandler(RangeChangedEvent, value);
            }
            remove
            {
                RemoveHandler(RangeChangedEvent, value);
            }
        }

        /// <summary>
        /// The explicit IRCPlayer position maps to the absolute UTC position. Setting it seeks,
        /// which does nothing for live targets.
        /// </summary>
        DateTime IRCPlayer.UtcPosition
        {
            get
            {
                return AbsPositionUTC;
            }
            set
            {
                SetPositionAbsolute(value);
            }
        }

        /// <summary>
        /// Raised after a successful connect and when the source closes, so hosts can re-read
        /// IsPlayable.
        /// </summary>
        public event EventHandler PlayableChanged
        {
            add
            {
                AddHandler(PlayableChangedEvent, value);
            }
            remove
            {
                RemoveHandler(PlayableChangedEvent, value);
            }
        }
    }
}
