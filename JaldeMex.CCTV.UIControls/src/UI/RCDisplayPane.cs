/*
 * A single video display pane that shows the camera at one layout position as a stretched
 * background image. On construction it asks the display service which device already sits at that
 * position. Dragging a supported camera onto the pane connects it, and the context menu
 * disconnects it. Each request goes out through a Begin call on IRCDisplayService, and its
 * callback is re-posted to the UI thread before it updates m_mediaSrc, m_connectionState and the
 * image. Connect and disconnect also start a one-shot watchdog timer and disable the pane until
 * either the callback or the timer resets it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Remoting;
using System.Windows.Forms;
using System.Timers;
using JaldeMex.CCTV.NetDevice;
using JaldeMex.CCTV.Layout;
using JaldeMex.CCTV.UI.Properties;

namespace JaldeMex.CCTV.UI
{
    public partial class RCDisplayPane : RCBaseControl
    {
        /// <summary>
        /// Index meaning the pane is tied to no layout position; m_index holds it until the
        /// constructor assigns the real one.
        /// </summary>
        public const int NoLayoutPosition = -1;
        /// <summary>
        /// Watchdog period for connect and disconnect; ClearTimer and ResetTimer both restore the
        /// interval to this value.
        /// </summary>
        private const int DefaultCallbackTimeout = 1000; // in milliseconds.
        /// <summary>
        /// Pause inside OnConnect between a successful connect and the first snapshot request.
        /// </summary>
        private const int DefaultSnapshotWaitTime = 750; // In milliseconds.
        /// <summary>
        /// Connecting is set by both Connect and InitializePaneWithDevice; RefreshSnapshot only
        /// sends a request in Connected.
        /// </summary>
        private enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting }
        /// <summary>
        /// Same shape as the Elapsed handler, so OnCallbackTimer can re-queue itself through
        /// BeginInvoke.
        /// </summary>
        private delegate void OnCallbackTimerDelegate(object sender, ElapsedEventArgs e);

        /// <summary>
        /// Device currently shown, or null when the pane is empty. Snapshot callbacks compare their
        /// async state against it to drop stale results.
        /// </summary>
        private RCDevice m_mediaSrc = null;
        private IRCDisplayService m_displayService;
        private RCLayout m_layout;
        private Image m_image = null;
        private ConnectionState m_connectionState;
        /// <summary>
        /// Supplies the status images by key: empty, connect, disconnect, error and nosnapshot.
        /// </summary>
        private RCDisplayPanel.PanelImages m_bgImages = null;
        private System.Timers.Timer m_callback_timer = null;
        private int m_index = NoLayoutPosition;

        public RCDisplayPane(IRCDisplayService displayService,
                RCLayout layout,
                int index,
                RCDisplayPanel.PanelImages bgImages)
        {
            // Order matters: InitializeComponent creates m_paneMenu, which InitializePane uses.
            // m_bgImages must be set before the first GetImage. The timer and display service must
            // exist before the device lookup is sent.
            InitializeComponent();
            m_connectionState = ConnectionState.Disconnected;
            m_bgImages = bgImages;
            m_index = index;
            m_layout = layout;
            m_displayService = displayService;

            m_image = m_bgImages.GetImage("empty");
            InitializePane();
            InitTimer();
            this.InitializePaneWithDevice();
        }

        /// <summary>
        /// Stops the watchdog once a connect or disconnect reply has arrived, so OnCallbackTimer
        /// cannot reset the pane afterwards.
        /// </summary>
        private void ClearTimer()
        {
            m_callback_timer.Interval = DefaultCallbackTimeout;
            m_callback_timer.Enabled = false;
            m_callback_timer.Stop();
        }

        /// <summary>
        /// Arms the watchdog for a single shot of DefaultCallbackTimeout.
        /// </summary>
        private void ResetTimer()
        {
            m_callback_timer.Interval = DefaultCallbackTimeout;
            m_callback_timer.Enabled = true;
            m_callback_timer.Start();
        }

        private void InitTimer()
        {
            m_callback_timer = new System.Timers.Timer();
            m_callback_timer.Interval = DefaultCallbackTimeout;
            // With AutoReset false the timer fires once per start and then stays stopped until
            // ResetTimer restarts it.
            m_callback_timer.AutoReset = false;
            // No SynchronizingObject is set, so Elapsed is raised on a thread-pool thread; that is
            // why OnCallbackTimer marshals itself to the UI thread.
            m_callback_timer.Elapsed += OnCallbackTimer;
            m_callback_timer.Enabled = false;
        }

        /// <summary>
        /// Shows the disconnect image and sends the request with the current device as async state.
        /// It then arms the watchdog and disables the pane until OnDisconnect or the timer enables
        /// it again.
        /// </summary>
        public void Disconnect()
        {
            m_connectionState = ConnectionState.Disconnecting;
            m_image = m_bgImages.GetImage("disconnect");
            this.BackgroundImage = m_image;
            m_displayService.BeginDisconnect(m_index, new AsyncCallback(OnDisconnect), m_mediaSrc);
            ResetTimer();
            DisablePane();
        }

        /// <summary>
        /// Re-queries the service for the device at this position, the same lookup the constructor
        /// performs.
        /// </summary>
        public void RefreshPane()
        {
            this.InitializePaneWithDevice();
        }

        /// <summary>
        /// Requests a new snapshot only for a connected pane whose device has an ID; otherwise it
        /// does nothing. Exceptions from starting the request are logged, not thrown.
        /// </summary>
        public void RefreshSnapshot()
        {
            try
            {
                if (m_mediaSrc != null && m_mediaSrc.DeviceID != null
                    && m_displayService != null
                    && m_connectionState == ConnectionState.Connected)
                {
                    m_displayService.BeginGetSnapshot(m_index, new AsyncCallback(this.OnGotSnapshot), m_mediaSrc);
                }
            }
            catch (Exception ex)
            {
                LOG.WARN(true, "Unexpected exception: Pane: {0}: {1}", m_index, ex.ToString());
            }
        }

        /// <summary>
        /// Marks the pane Connecting and asks which device sits at m_index; OnGotDeviceGetSnapshot
        /// sets the real state from the reply.
        /// </summary>
        private void InitializePaneWithDevice()
        {
            m_connectionState = ConnectionState.Connecting;
            m_displayService.BeginGetCurrentDevice(m_index,
                new AsyncCallback(this.OnGotDeviceGetSnapshot), m_mediaSrc);
        }

        private void InitializePane()
        {
            this.BackgroundImage = m_image;
            this.BackgroundImageLayout = ImageLayout.Stretch;
            // Exposes the layout index through Tag for code that only holds the control.
            this.Tag = m_index;
            this.AllowDrop = true;

            // A drop only reaches OnDragDrop when OnDragEnter has set an effect other than None.
            this.DragEnter += new DragEventHandler(OnDragEnter);
            this.DragDrop += new DragEventHandler(OnDragDrop);

            m_paneMenu.Enabled = false;
            m_paneMenu.Hide();          //Disable the display pane menu by default.
            EnablePane();
        }

        private void EnablePane()
        {
            this.Enabled = true;
        }

        private void DisablePane()
        {
            this.Enabled = false;
        }

        /// <summary>
        /// Runs after OnDragDrop has stored the new device in m_mediaSrc. The async state is null,
        /// so OnConnect reads the device from m_mediaSrc, not from the result.
        /// </summary>
        private void Connect()
        {
            m_connectionState = ConnectionState.Connecting;
            m_image = m_bgImages.GetImage("connect");
            this.BackgroundImage = m_image;
            m_displayService.BeginConnect(m_index, m_mediaSrc, new AsyncCallback(OnConnect), null);
            ResetTimer();
            // While disabled the pane takes no drops or menu clicks, until a callback or the
            // watchdog enables it.
            DisablePane();
        }

        private void DisplayMessageBox(string message)
        {
            MessageBox.Show(message);
        }

        private bool SupportedDeviceType(RCDevice dev)
        {
            // Only this exact DeviceType string is accepted; string == compares ordinally and is
            // case-sensitive.
            if (dev.DeviceType == "PelviVel.Devices.Type.Camera")
            {
                return true;
            }

            return false;
        }

        //Async CallBack handlers.
        private void OnGotSnapshot(IAsyncResult asyncResult)
        {
            // Async callbacks may arrive on a worker thread, so the call is re-posted to the UI
            // thread and the worker returns at once. The other callbacks follow the same pattern.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new AsyncCallback(this.OnGotSnapshot),
                                new object[] { asyncResult });
            }
            else
            {
                // The device passed as async state identifies the request. If the pane's device
                // has since changed or been cleared, for example by the watchdog, the IDs differ
                // and the image is left alone.
                RCDevice mediaSrc = asyncResult.AsyncState as RCDevice;
                if (mediaSrc != null
                    && m_mediaSrc != null
                    && mediaSrc.DeviceID == m_mediaSrc.DeviceID)
                {
                    //We have the right device.
                    try
                    {
                        // EndGetSnapshot yields the image bytes, decoded here; any failure picks a
                        // status image in the catches below.
                        m_image = Image.FromStream(new MemoryStream(m_displayService.EndGetSnapshot(asyncResult)));
                        if (m_image == null)
                        {
                            m_image = m_bgImages.GetImage("nosnapshot");
                        }
                    }
                    catch (RCDisplayServiceBase.NetworkException ex)
                    {
                        m_image = m_bgImages.GetImage("error");
                        LOG.ERROR(true, "Remoting/Connectivity error while attempting to get a snap shot for pane:{0}:{1}", m_index, ex.ToString());
                    }
                    catch (RCDisplayServiceBase.ServiceException ex)
                    {
                        m_image = m_bgImages.GetImage("nosnapshot");
                        LOG.ERROR(true, "Display service error while attemping to get a snap shot for pane:{0}:{1}", m_index, ex.ToString());
                    }
                    catch (Exception ex)
                    {
                        m_image = m_bgImages.GetImage("nosnapshot");
                        string name = null;
                        if (m_mediaSrc != null && m_mediaSrc.FullName != null)
                        {
                            name = m_mediaSrc.FullName;
                        }
                        else
                        {
                            name = "ErrorNoName";
                        }
                        LOG.ERROR(true, "Error while attempting to get a snap shot for pane:{0}:{1}:{2}", name, m_index, ex.ToString());
                    }
                    finally
                    {
                        this.BackgroundImage = m_image;
                    }
                }
                else
                {
                    //We have the wrong pane (possibly not changed yet);
                    try
                    {
                        // End is still called on a stale result to complete the async operation;
                        // errors are swallowed because the result is discarded.
                        m_displayService.EndGetSnapshot(asyncResult);
                    }
                    catch (Exception) { }
                    finally
                    {
                        LOG.WARN(true, "Warning ignoring Snapshot as the media source has been changed since the snap shot request, panel: {0}", m_index);
                    }
                }
            }
        }

        private void OnGotDeviceGetSnapshot(IAsyncResult asyncResult)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new AsyncCallback(this.OnGotDeviceGetSnapshot),
                                new object[] { asyncResult });
            }
            else
            {
                try
                {
                    // Three outcomes. A valid device is adopted and a snapshot requested. A device
                    // with a null or Unknown ID, or named Deleted/Deleted, is removed through
                    // OnForcedDisconnect. A null reply leaves the pane empty.
                    RCDevice mediaSrc = m_displayService.EndGetCurrentDevice(asyncResult);
                    if (mediaSrc != null)
                    {
                        if (mediaSrc.DeviceID != null && mediaSrc.DeviceID != "Unknown" && mediaSrc.FullName != "Deleted/Deleted")
                        {
                            //We have a managed media source and need to get a snap shot from it. This will
                            //also have the OnGotSnapshot() call to fill the image widget.
                            m_mediaSrc = mediaSrc;
                            m_connectionState = ConnectionState.Connected; //It's connected by definition, If it's managed.
                            m_displayService.BeginGetSnapshot(m_index,
                                new AsyncCallback(this.OnGotSnapshot), m_mediaSrc);
                        }
                        else
                        {
                            //We have a media source that was in the layout but was deleted from
                            //the master DB so disconnect it irregardless.
                            m_mediaSrc = mediaSrc;
                            m_connectionState = ConnectionState.Connected; //So we can disconnect it.
                            m_displayService.BeginDisconnect(m_index,
                                new AsyncCallback(this.OnForcedDisconnect), m_mediaSrc);
                        }

                    }
                    else
                    {
                        m_mediaSrc = null;
                        m_connectionState = ConnectionState.Disconnected;
                        m_image = m_bgImages.GetImage("empty");
                    }
                }
                catch (RCDisplayServiceBase.NetworkException ex)
                {
                    LOG.ERROR(true, "Remoting/Connectivity error while attempting to get a device for pane:{0}:{1}", m_index, ex.ToString());
                    // Every failure clears the device and shows the error image, so the pane ends
                    // Disconnected.
                    m_mediaSrc = null;
                    m_connectionState = ConnectionState.Disconnected;
                    m_image = m_bgImages.GetImage("error");
                }
                catch (RCDisplayServiceBase.ServiceException ex)
                {
                    LOG.ERROR(true, "Service error while attempting to get a device for pane:{0}:{1}", m_index, ex.ToString());
                    m_mediaSrc = null;
                    m_connectionState = ConnectionState.Disconnected;
                    m_image = m_bgImages.GetImage("error");
                }
                catch (Exception ex)
                {
                    LOG.ERROR(true, "Error while attempting to get a device for pane:{0}:{1}", m_index, ex.ToString());
                    m_mediaSrc = null;
                    m_connectionState = ConnectionState.Disconnected;
                    m_image = m_bgImages.GetImage("error");
                }
                finally
                {
                    this.BackgroundImage = m_image;
                }

            }
        }

        private void OnConnect(IAsyncResult asyncResult)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new AsyncCallback(this.OnConnect),
                                new object[] { asyncResult });
            }
            else
            {
                // The watchdog is stopped first so it cannot clear the pane while this reply is
                // handled.
                ClearTimer();
                try
                {
                    m_displayService.EndConnect(asyncResult);
                    m_connectionState = ConnectionState.Connected;
                    // Blocks the UI thread for DefaultSnapshotWaitTime before asking for the first
                    // snapshot.
                    System.Threading.Thread.Sleep(DefaultSnapshotWaitTime);
                    // m_mediaSrc is passed as state so OnGotSnapshot can check that it is still
                    // current.
                    m_displayService.BeginGetSnapshot(m_index,
                        new AsyncCallback(this.OnGotSnapshot), m_mediaSrc);
                }
                catch (RCDisplayServiceBase.NetworkException ex)
                {
                    m_image = m_bgImages.GetImage("error");
                    LOG.ERROR(true, "Error attempting to connect to {0}: {1}", m_mediaSrc != null ? m_mediaSrc.FullName : "ErrorNoName", ex.ToString());
                    m_connectionState = ConnectionState.Disconnected;
                    // Network and service failures show the exception message; any other failure
                    // shows a fixed resource text.
                    DisplayMessageBox(ex.Message);
                }
                catch (RCDisplayServiceBase.ServiceException ex)
                {
                    m_image = m_bgImages.GetImage("error");
                    LOG.ERROR(true, "Error attempting to connect to {0}: {1}", m_mediaSrc != null ? m_mediaSrc.FullName : "ErrorNoName", ex.ToString());
                    m_connectionState = ConnectionState.Disconnected;
                    DisplayMessageBox(ex.Message);
                }
                catch (Exception ex)
                {
                    m_image = m_bgImages.GetImage("error");
                    // m_mediaSrc is null here when the watchdog fired before the reply.
                    LOG.ERROR(true, "Error attempting to connect to {0}: {1}", m_mediaSrc != null ? m_mediaSrc.FullName : "ErrorNoName", ex.ToString());
                    m_connectionState = ConnectionState.Disconnected;
                    DisplayMessageBox(Resources.DisplayPaneCannotConnect);
                }
                finally
                {
                    this.BackgroundImage = m_image;
                    // The pane is enabled on every outcome, undoing the DisablePane in Connect.
                    EnablePane();
                }
            }
        }

        private void OnForcedDisconnect(IAsyncResult asyncResult)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new AsyncCallback(this.OnForcedDisconnect),
                    new object[] { asyncResult });
            }
            else
            {
                //Forced disconnect allays succeeds if it can communicate with the server.
                try
                {
                    // Errors are only logged; the finally empties the pane whatever the outcome.
                    m_displayService.EndDisconnect(asyncResult);
                }
                catch (Exception e)
                {
                    LOG.ERROR(true, "Error attempting to force a disconnect of unmanaged media source: {0} : {1}", m_mediaSrc.FullName, e.ToString());
                }
                finally
                {
                    m_mediaSrc = null;
                    m_image = m_bgImages.GetImage("empty");
                    m_connectionState = ConnectionState.Disconnected;
                    this.BackgroundImage = m_image;
                    EnablePane();
                }
            }
        }

        private void OnDisconnect(IAsyncResult asyncResult)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new AsyncCallback(this.OnDisconnect),
                    new object[] { asyncResult });
            }
            else
            {
                // Same watchdog stop as in OnConnect.
                ClearTimer();
                try
                {
                    m_displayService.EndDisconnect(asyncResult);
                    m_image = m_bgImages.GetImage("empty");
                    m_mediaSrc = null;
                    m_connectionState = ConnectionState.Disconnected;
                }
                catch (RCDisplayServiceBase.NetworkException ex)
                {
                    m_image = m_bgImages.GetImage("error");
                    LOG.ERROR(true, "Error attempting to disconnect {0}: {1}", m_mediaSrc != null ? m_mediaSrc.FullName : "ErrorNoName", ex.ToString());
                    // On failure the device stays assigned and the state returns to Connected.
                    m_connectionState = ConnectionState.Connected;
                    DisplayMessageBox(ex.Message);
                }
                catch (RCDisplayServiceBase.ServiceException ex)
                {
                    m_image = m_bgImages.GetImage("error");
                    LOG.ERROR(true, "Error attempting to disconnect {0}: {1}", m_mediaSrc != null ? m_mediaSrc.FullName : "ErrorNoName", ex.ToString());
                    m_connectionState = ConnectionState.Connected;
                    DisplayMessageBox(ex.Message);
                }
                catch (Exception ex)
                {
                    m_image = m_bgImages.GetImage("error");
                    m_connectionState = ConnectionState.Connected;
                    DisplayMessageBox(string.Format(Resources.DisplayPaneDisconnectDisplayFailPattern, m_index, ex.ToString()));
                }
                finally
                {
                    this.BackgroundImage = m_image;
                    EnablePane();
                }
            }
        }

        private void OnCallbackTimer(object sender, ElapsedEventArgs e)
        {
            //Gets called regardless if not backgrounded makes sure we are in a known state.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new OnCallbackTimerDelegate(this.OnCallbackTimer),
                    new object[] { sender, e });
            }
            else
            {
                // Reached only if no reply stopped the timer within DefaultCallbackTimeout. The
                // pane is reset to empty whatever operation was pending. With m_mediaSrc cleared,
                // a late snapshot reply fails the ID check in OnGotSnapshot and is ignored.
                m_image = m_bgImages.GetImage("empty");
                this.BackgroundImage = m_image;
                m_connectionState = ConnectionState.Disconnected;
                m_mediaSrc = null;
                EnablePane();
                DisplayMessageBox(Resources.DisplayPaneTimeout);
            }
        }

        //Event Handlers.
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            IDataObject dataObj = e.Data;
            // GetData returns null when the drag carries no RCDevice, and the effect then stays
            // None.
            RCDevice mediaSrc = (RCDevice)dataObj.GetData(typeof(RCDevice));
            if (mediaSrc != null)
            {
                if (SupportedDeviceType(mediaSrc))
                {
                    // Move is the only effect that lets the drop through, and only supported
                    // camera devices get it.
                    e.Effect = DragDropEffects.Move;
                }
                else
                {
                    e.Effect = DragDropEffects.None;
                }
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }

        }

        private void OnDragDrop(object sender, DragEventArgs e)
        {
            IDataObject dataObj = e.Data;
            try
            {
                RCDevice mediaSrc = (RCDevice)dataObj.GetData(typeof(RCDevice));
                if (mediaSrc != null)
                {
                    if (SupportedDeviceType(mediaSrc))
                    {
                        // The new device replaces m_mediaSrc before Connect, which reads it from
                        // there.
                        m_mediaSrc = mediaSrc;
                        Connect();
                    }
                    else
                    {
                        DisplayMessageBox(Resources.DisplayPaneUnsupportedDevType);
                    }
                }
                else
                {
                    DisplayMessageBox(Resources.DisplayPaneUnknownDevType);
                }
            }
            catch (Exception ex)
            {
                // A failed cast or any error thrown while starting Connect is logged and reported
                // as an unknown device type.
                LOG.ERROR(true, "Exception with Dropped device: {0}", ex.ToString());
                DisplayMessageBox(Resources.DisplayPaneUnknownDevType);
            }

        }

        private void OnDisconnectMenuItemClick(object sender, EventArgs e)
        {
            Disconnect();
        }
    }
}
