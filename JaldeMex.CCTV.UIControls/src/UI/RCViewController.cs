using System;
using System.Collections.Generic;

using JaldeMex.CCTV;
using Galvoza.Core;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// RCViewController provides global access to types and functions based around the
    /// manipulation of <see cref="IRCView"/> and <see cref="IRCViewPort"/> objects.
    /// </summary>
    public class RCViewController
    {
        #region Internal Classes

        #region ViewDescription Class

        /// <summary>
        /// Describes the properties of a view type in an internal class for later use.
        /// </summary>
        private class ViewDescription
        {
            #region Members
            private string[] m_handledDevices;
            private Type[] m_handledTypes;
            private Type m_viewType;
            private string m_viewFriendlyType;
            #endregion

            #region Properties
            /// <summary>
            /// Gets the friendly name of the view type.
            /// </summary>
            public string FriendlyType
            {
                get { return m_viewFriendlyType; }
            }

            /// <summary>
            /// Gets the base <see cref="System.Type"/> of the described view.
            /// </summary>
            public Type ViewType
            {
                get { return m_viewType; }
            }

            /// <summary>
            /// Gets an array of strings describing the types of devices this
            /// view handles.
            /// </summary>
            public string[] HandledDevices
            {
                get { return m_handledDevices; }
            }

            /// <summary>
            /// Gets an array of <see cref="Type"/> objects that the view handles.
            /// </summary>
            public Type[] HandledTypes
            {
                get { return m_handledTypes; }
            }
            #endregion

            #region Public Methods
            /// <summary>
            /// Determines if the declared <see cref="IRCView"/> type can handle the given type.
            /// </summary>
            /// <param name="obj">The object to check.</param>
            /// <returns>True if the <i>obj</i> is in the list of handled objects.</returns>
            public bool CanHandle(object obj)
            {
                // This is a generic view, so no need to check to see
                // if the object is handled or not.
                if (m_handledTypes == null)
                {
                    // A null handled-types list means a generic view that accepts any object.
                    return true;
                }

                bool canHandle = false;
                foreach (Type t in m_handledTypes)
                {
                    // Only an exact type match counts, so subclasses of a handled type are not
                    // accepted; obj must not be null here.
                    if (t == obj.GetType())
                    {
                        canHandle = true;
                    }
                }
                return canHandle;
            }

            /// <summary>
            /// Determines if the declared <see cref="IRCView"/> type can handle the specified device type.
            /// </summary>
            /// <param name="device">A string identifying the device type to check.</param>
            /// <returns></returns>
            public bool CanHandle(string device)
            {
                // This is a generic view that doesn't declare any
                // devices it handles, so return true.
                if (m_handledDevices == null)
                {
                    // A null device list means the view accepts every device type, including a
                    // null device string.
                    return true;
                }

                bool canHandle = false;
                foreach (string s in m_handledDevices)
                {
                    if (s == device)
                    {
                        canHandle = true;
                    }
                }
                return canHandle;
            }
            #endregion

            #region Creation
            /// <summary>
            /// Creates a new description of the view with the declared friendly type, type and types handled.
            /// </summary>
            /// <param name="viewFriendlyType">The friendly name of the view type.</param>
            /// <param name="viewType">The <see cref="Type"/> of the view.</param>
            /// <param name="handledDevs">An array of strings describing the device types the view handles.</param>
            /// <param name="handledTypes">An array of <see cref="Type"/> objects describing the types the viewt handles.</param>
            public ViewDescription(string viewFriendlyType, Type viewType, string[] handledDevs, Type[] handledTypes)
            {
                m_viewFriendlyType = viewFriendlyType;
                m_viewType = viewType;
                m_handledDevices = handledDevs;
                m_handledTypes  = handledTypes;

            }
            #endregion
        }

        #endregion

        #region VWrapper Class
        /// <summary>
        /// A wrapper class for <see cref="IRCView"/> objects that adds a loan
        /// state, which indicates whether or not the underlying view is owned, or
        /// leased by or to another object or program.
        /// </summary>
        class VWrapper
        {
            #region Members
            private IRCView m_view;
            private bool m_isOnLoan;
            #endregion

            #region Properties
            /// <summary>
            /// Gets or sets the view that is pointed to by this class.
            /// </summary>
            public IRCView View
            {
                get { return m_view; }
                set { m_view = value; }
            }

            /// <summary>
            /// Gets or sets a value indicating if the underlying view is currently
            /// on loan from the <see cref="RCViewController"/> to a client or other
            /// object.
            /// </summary>
            public bool IsOnLoan
            {
                get { return m_isOnLoan; }
                set { m_isOnLoan = value; }
            }
            #endregion

            #region Creation
            /// <summary>
            /// Creates a new wrapped view and places it under loan if required.
            /// </summary>
            /// <param name="view">The view to pointed to.</param>
            /// <param name="onLoan">True if the view is under loan.</param>
            public VWrapper(IRCView view, bool onLoan)
            {
                m_view = view;
                m_isOnLoan = onLoan;
            }
            #endregion
        }
        #endregion

        #region ViewPort Details Class
        /// <summary>
        /// Internal class for tracking various <see cref="IRCViewPort"/> allocations.
        /// </summary>
        private class VPDetails
        {
            #region Members
            private string m_name;
            private IRCViewPort m_viewPort;
            private System.Windows.Forms.Control m_contain;
            #endregion

            #region Properties
            /// <summary>
            /// Gets the friendly name of the <see cref="IRCViewPort"/>.
            /// </summary>
            public string Name
            {
                get { return m_name; }
            }

            /// <summary>
            /// Gets the <see cref="IRCViewPort"/> registered under the
            /// specified name.
            /// </summary>
            public IRCViewPort ViewPort
            {
                get { return m_viewPort; }
            }
            #endregion

            #region Creation
            /// <summary>
            /// Creates a new descriptor for an underlying <see cref="IRCViewPort"/>.
            /// </summary>
            /// <param name="name">The friendly name of the view port.</param>
            /// <param name="vp">The view port that is pointed to by this object.</param>
            /// <param name="cont">The control that will host this port view when docked.</param>
            public VPDetails(string name, IRCViewPort vp, System.Windows.Forms.Control cont)
            {
                m_name = name;
                m_viewPort = vp;
                m_contain = cont;
            }
            #endregion

            #region Public Methods
            /// <summary>
            /// Docks the view port in the container control.
            /// </summary>
            public void Dock()
            {
                // The port is assumed to be a Control; the cast yields null otherwise and the Add
                // below would fail.
                System.Windows.Forms.Control vpControl = m_viewPort as System.Windows.Forms.Control;
                foreach (System.Windows.Forms.Control c in m_contain.Controls)
                {
                    // Sibling controls stay in the container but are undocked and hidden, so only
                    // this port fills it.
                    if (c != vpControl)
                    {
                        c.Dock = System.Windows.Forms.DockStyle.None;
                        c.Hide();
                    }
                }

                if (!m_contain.Controls.Contains(vpControl))
                {
                    m_contain.Controls.Add(vpControl);
                }

                vpControl.Dock = System.Windows.Forms.DockStyle.Fill;
                vpControl.Show();
            }

            /// <summary>
            /// Clears the existing container and adds the view port to the new one.
            /// </summary>
            /// <param name="newContain">The new container to host the view port display.</param>
            public void Dock(System.Windows.Forms.Control newContain)
            {
                // Every control in the old container is hidden, this port included, before the
                // port is moved.
                foreach (System.Windows.Forms.Control c in m_contain.Controls)
                {
                    c.Dock = System.Windows.Forms.DockStyle.None;
                    c.Hide();
                }

                System.Windows.Forms.Control vpControl = m_viewPort as System.Windows.Forms.Control;
                // A control can have only one parent, so it is removed from the old container
                // before being added to the new one.
                if (m_contain.Controls.Contains(vpControl))
                {
                    m_contain.Controls.Remove(vpControl);
                }

                // The new container becomes the home for later calls to Dock() with no argument.
                m_contain = newContain;
                if (!m_contain.Controls.Contains(vpControl))
                {
                    m_contain.Controls.Add(vpControl);
                }

                vpControl.Dock = System.Windows.Forms.DockStyle.Fill;
                vpControl.Show();
            }
            #endregion
        }
        #endregion

        #endregion

        #region Singleton
        private static object sm_instLock = new object();
        private static RCViewController sm_ctrl = null;

        /// <summary>
        /// Gets a singleton instance of the <see cref="RCViewController"/> class.
        /// </summary>
        /// <returns>A new instance or the existing one.</returns>
        public static RCViewController GetInstance()
        {
            // The lock makes sure concurrent first callers share one instance instead of each
            // creating its own.
            lock(sm_instLock)
            {
                if (sm_ctrl == null)
                {
                    sm_ctrl = new RCViewController();
                }
                return sm_ctrl;
            }
        }
        #endregion

        #region Members
        /// <summary>
        /// Views are keyed by ViewID; every view here was created by LoanView and stays tracked
        /// until shutdown, loaned or idle.
        /// </summary>
        private Dictionary<Guid, VWrapper> m_views = new Dictionary<Guid, VWrapper>();
        private Dictionary<string, VPDetails> m_viewPorts = new Dictionary<string, VPDetails>();
        private Dictionary<string, ViewDescription> m_viewTypes = new Dictionary<string, ViewDescription>();
        private SafeLock m_lock = new SafeLock();
        #endregion

        #region Private - Creation and Creation Helpers
        /// <summary>
        /// Returns null if the friendly type is unregistered or construction fails; the type must
        /// have a parameterless constructor.
        /// </summary>
        private IRCView CreateIRCView(string viewType)
        {
            try
            {
                using (m_lock.Enter())
                {
                    if ( m_viewTypes.ContainsKey(viewType) == true )
                    {
                        ViewDescription vd = m_viewTypes[viewType];
                        object obj = Activator.CreateInstance(vd.ViewType);
                        // If the registered type does not implement IRCView, this yields null
                        // rather than throwing.
                        return  obj as IRCView;
                    }
                }
            }
            catch ( Exception e )
            {
                LOG.WARN(false, "Problem creating IRCView of type {0} : {1}", e, viewType);
            }
            return null;
        }
        #endregion

        #region Playback Handling
        private delegate void AsyncSyncPlaybackNotifyDelegate(IRCPlayerControl player, PlaybackInfoEventArgs playbackActionInformation);

        private void OnPlaybackNotification(object viewer, PlaybackInfoEventArgs playbackActionInformation)
        {
            IRCView sender = viewer as IRCView;
            if (sender != null)
            {
                using (m_lock.Enter())
                {
                    // Only events from views this controller created are forwarded, so outside
                    // views cannot drive playback.
                    if (m_views.ContainsKey(sender.ViewID))
                    {
                        // Iterate across all views that we have active in the entire client and redirect this event.
                        foreach (VWrapper vWrap in m_views.Values)
                        {
                            // Don't notify the sender.
                            if (vWrap.View.ViewID == sender.ViewID)
                                continue;

                            // If this view even has the capacity to playback, let it know what's going...on.
                            bool sync = false;
                            // Each other playable view is synced only when the authorisation
                            // callback allows it; with no callback set, sync stays false and
                            // nothing is forwarded.
                            if (vWrap.View is IRCPlayerControl && (vWrap.View as IRCPlayerControl).IsPlayable == true)
                            {
                                if (m_authActionEvent != null)
                                {
                                    sync = m_authActionEvent("PelviVel.Views.AuthActionsSyncPlayback", vWrap.View);
                                }

                                // Send off the async notification.
                                if (sync == true)
                                {
                                    AsyncSyncPlaybackNotifyDelegate del = new AsyncSyncPlaybackNotifyDelegate(this.AsyncSyncPlaybackNotify);
                                    // Each target is updated on the thread pool so a slow player
                                    // does not hold the controller lock or block the sender.
                                    del.BeginInvoke(vWrap.View as IRCPlayerControl, playbackActionInformation, new AsyncCallback(OnAsyncSyncPlaybackNotifyComplete), del);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs off the UI thread. Most actions seek to the sender's time before applying the
        /// action, so targets stay aligned; Stop does not seek.
        /// </summary>
        private void AsyncSyncPlaybackNotify(IRCPlayerControl player, PlaybackInfoEventArgs info)
        {
            switch (info.Action)
            {
                case PlayAction.PositionAbsolute:
                    player.UtcPosition = info.DateTime;
                    break;

                case PlayAction.Speed:
                    player.UtcPosition = info.DateTime;
                    player.Speed = info.Speed;
                    break;

                case PlayAction.Pause:
                    player.UtcPosition = info.DateTime;
                    player.Pause();
                    break;

                case PlayAction.Resume:
                    player.UtcPosition = info.DateTime;
                    player.Resume();
                    break;

                case PlayAction.Stop:
                    player.Stop();
                    break;

                // Both step actions become a seek followed by a pause, since the sender has
                // already moved to the new frame.
                case PlayAction.StepForward:
                    player.UtcPosition = info.DateTime;
                    player.Pause();
                    break;

                case PlayAction.StepBackward:
                    player.UtcPosition = info.DateTime;
                    player.Pause();
                    break;

                // When all else fails..
                default:
                    break;
            }
        }

        private static void OnAsyncSyncPlaybackNotifyComplete(IAsyncResult result)
        {
            // EndInvoke must be called for every BeginInvoke; it also rethrows any exception
            // raised in AsyncSyncPlaybackNotify.
            AsyncSyncPlaybackNotifyDelegate del = result.AsyncState as AsyncSyncPlaybackNotifyDelegate;
            del.EndInvoke(result);
        }
        #endregion

        #region Events
        #region View Selection Handling
        private delegate void ViewHighlightEvent(IRCView view);
        private event ViewHighlightEvent m_viewHighlight;

        private event ViewPortEventHandler m_selected;

        /// <summary>
        /// This event is triggered when the highlighted <see cref="IRCView"/> changes.
        /// </summary>
        public event ViewPortEventHandler ViewSelected
        {
            add { m_selected += value; }
            remove { m_selected -= value; }
        }

        private void OnViewSelected(object sender, EventArgs e)
        {
            IRCView view = sender as IRCView;
            if (view != null)
            {
                using (m_lock.Enter())
                {
                    if (m_views.ContainsKey(view.ViewID))
                    {
                        // Invoking the multicast handler passes the selected view to the Highlight
                        // method of every tracked view, so each view can react to the new
                        // selection.
                        m_viewHighlight(view);
                        if (m_selected != null)
                        {
                            m_selected(this, new ViewPortEventArgs(view, null));
                        }
                    }
                }
            }
        }
        #endregion

        #region View Loaning Store Handling
        private void ReturnView(IRCView view)
        {
            using (m_lock.Enter())
            {
                // The view is stood down before being marked idle, so the next borrower gets a
                // reset view; a view not created here throws KeyNotFoundException.
                view.Standdown();
                m_views[view.ViewID].IsOnLoan = false;
            }
        }

        /// <summary>
        /// Reuses the first idle view of the type; otherwise creates one only when create is true.
        /// Returns null if nothing is found and create is false.
        /// </summary>
        private IRCView LoanView(string type, bool create)
        {
            ///
            /// Attempt to return an idle view.
            ///
            using (m_lock.Enter())
            {
                foreach (VWrapper wrap in m_views.Values)
                {
                    if ( (wrap.View != null) &&
                         (wrap.IsOnLoan == false) &&
                         (wrap.View.ViewType == type) )
                    {
                        // Marked as loaned under the lock, so two callers can never receive the
                        // same idle view.
                        wrap.IsOnLoan = true;
                        return wrap.View;
                    }
                }

                if ( create == true )
                {
                    ///
                    /// Create a new view and track it.
                    ///
                    IRCView created = CreateIRCView(type);
                    if (created == null)
                    {
                        return null;
                    }
                    VWrapper wrap = new VWrapper(created, true);
                    m_views.Add(wrap.View.ViewID, wrap);
                    // New views join the highlight broadcast, selection, playback sync and
                    // authorisation wiring; Shutdown removes most of these hooks.
                    m_viewHighlight += new ViewHighlightEvent(wrap.View.Highlight);
                    wrap.View.Selected += new EventHandler(OnViewSelected);
                    if ( wrap.View is IRCPlayer )
                    {
                        IRCPlayer play = wrap.View as IRCPlayer;
                        play.PlaybackNotifications += new SyncPlaybackHandler(OnPlaybackNotification);
                    }

                    wrap.View.AuthAction = AuthoriseAction;
                    // Lets this controller forward operations the view cannot handle to a view
                    // that can.
                    wrap.View.UnhandledOperation += new RCUnhandledOpHandler(OnUnhandledOperation);

                    return wrap.View;
                }
            }
            return null;
        }
        #endregion

        #region Drag and Drop Handling
        /// <summary>
        /// When operations are triggered on cotnrols that don't support the
        /// relevant operation handlers, the <see cref="RCViewController"/> will
        /// evaluate those operations and assess the best place to hand them to
        /// in order to ensure they are handled.
        /// </summary>
        /// <param name="sender">The <see cref="System.Object"/> sender.</param>
        /// <param name="e">The <see cref="RCOperationEventArgs"/> carrying the operation.</param>
        void OnUnhandledOperation(object sender, RCOperationEventArgs e)
        {
            ViewDescription desc = null;
            IRCView view = null;
            bool replace = false;

            switch ( e.Operation )
            {
                case RCOperation.Control:
                    {
                        RCOperationControlEventArgs ev = e as RCOperationControlEventArgs;
                        desc = FindViewDescription(ev.ControlState);

                        // If we found a valid view type for this content, but the sender can't handle it
                        // we need to start looking for a new type of view to handle the content.
                        if (desc == null || desc.ViewType == sender.GetType())
                        {
                            throw new InvalidOperationException("No IRCView handler found for this operation!");
                        }
                        // It's possible that the control is host to a content view but it simply can't handle this type.
                        else
                        {
                            view = LoanView(desc.FriendlyType, true);
                            bool conHandle = false;
                            if (view.CanProcess(ev, out conHandle) == true)
                            {
                                view.Process(ev);
                            }
                        }
                    }
                    break;

                case RCOperation.DragEnter:
                    {
                        RCOperationDragEnterEventArgs ev = e as RCOperationDragEnterEventArgs;
                        // The first data format whose payload some registered view can handle
                        // decides the view type.
                        foreach (string format in ev.DragEventArgs.Data.GetFormats())
                        {
                            desc = FindViewDescription(ev.DragEventArgs.Data.GetData(format));
                            if (desc != null)
                            {
                                break;
                            }
                        }

                        // If no format matched, no view takes the drag. The view loaned for the
                        // check is returned to the idle pool afterwards.
                        if (desc == null)
                        {
                            break;
                        }
                        view = LoanView(desc.FriendlyType, true);
                        if (view.CanProcess(ev, out replace) == true)
                        {
                            // Accepting the drop here only sets the visual effect; the content is
                            // processed on DragDrop.
                            ev.DragEventArgs.Effect = ev.DragEventArgs.AllowedEffect;
                        }
                        ReturnView(view);
                    }
                    break;

                case RCOperation.DragDrop:
                    {
                        RCOperationDragDropEventArgs ev = e as RCOperationDragDropEventArgs;
                        foreach (string format in ev.DragEventArgs.Data.GetFormats())
                        {
                            desc = FindViewDescription(ev.DragEventArgs.Data.GetData(format));
                            if (desc != null)
                            {
                                break;
                            }
                        }

                        if (desc == null)
                        {
                            break;
                        }
                        view = LoanView(desc.FriendlyType, true);
                        if (view.CanProcess(ev, out replace) == true)
                        {
                            view.Process(ev);
                        }
                    }
                    break;
            }
        }

        private ViewDescription FindViewDescription(object obj)
        {
            using (m_lock.Enter())
            {
                bool isDevice = false;
                // Devices are matched by their DeviceType string; any other object is matched by
                // its exact runtime type.
                RCDevice d = obj as RCDevice;
                if (d != null)
                {
                    isDevice = true;
                }

                // Dictionary order is not defined, so when several types match, the one picked is
                // arbitrary; a generic view with null lists matches anything.
                foreach (ViewDescription vd in m_viewTypes.Values)
                {
                    if (isDevice == true)
                    {
                        if (vd.CanHandle( d.DeviceType ) == false)
                        {
                            continue;
                        }
                        return vd;
                    }
                    else if (vd.CanHandle(obj) == true)
                    {
                        return vd;
                    }
                }
                return null;
            }
        }
        #endregion

        #region ViewPort Hosting Events
        private void OnLayoutControlRemoved(object sender, System.Windows.Forms.ControlEventArgs e)
        {
            IRCView view = e.Control as IRCView;

            if (view != null)
            {
                // A view removed from a layout goes back to the idle pool; a view not tracked here
                // throws.
                ReturnView(view);
            }
        }

        private void OnLayoutChanged(object sender, EventArgs e)
        {
            IRCViewPort port = sender as IRCViewPort;
            System.Windows.Forms.Control sen = sender as System.Windows.Forms.Control;

            if (port != null && sen != null)
            {
                // Layout is suspended so adding several views triggers one layout pass instead of
                // one per view.
                sen.SuspendLayout();
                // Fills only the new slots from ViewCount up to ViewTotal, so views already shown
                // are kept; for example, going from 4 to 9 fills slots 4 to 8.
                for (int loop = port.ViewCount; loop < port.ViewTotal; loop++)
                {
                    port.SetView(loop, LoanView(port.DefaultType, true));
                }
                sen.ResumeLayout();
            }
        }
        #endregion
        #endregion

        #region Public Methods

        #region Shutdown
        /// <summary>
        /// Returns the controllers various resources to idle state, and shuts down any
        /// active events or processes occuring within the RCViewController.
        /// </summary>
        public void Shutdown()
        {
            using (m_lock.Enter())
            {
                // Views are not removed from m_views, so calling this twice stands down the same
                // views again.
                foreach (VWrapper vWrap in m_views.Values)
                {
                    // Remove any remaining event hooks.
                    m_viewHighlight -= vWrap.View.Highlight;
                    vWrap.View.Selected -= OnViewSelected;

                    vWrap.View.AuthAction = null;
                    if (vWrap.View is IRCPlayer)
                    {
                        IRCPlayer play = vWrap.View as IRCPlayer;
                        play.PlaybackNotifications -= OnPlaybackNotification;
                    }

                    // Stand down any remaining views - give them the ability to
                    // shutdown when script is interrupted.
                    vWrap.View.Standdown();
                    if (vWrap.View is IDisposable)
                    {
                        ///
                        /// Views are disposed of on the thread pool so that shutdown
                        /// doesn't wait for each view to release its resources.
                        ///
                        System.Threading.ThreadPool.QueueUserWorkItem(DisposeofView, vWrap.View);
                    }
                }
            }
        }

        private void DisposeofView(object state)
        {
            // Any exception from Dispose is swallowed so a failing view cannot crash a thread-pool
            // thread.
            try
            {
                IRCView view = state as IRCView;
                ((IDisposable)view).Dispose();
            }
            catch
            {
            }
        }
        #endregion

        #region View Control Property
        private AuthActionHandler m_authActionEvent = null;

        /// <summary>
        /// Gets or sets the function that is used authenticate methods and operations.
        /// </summary>
        public AuthActionHandler AuthoriseAction
        {
            get { return m_authActionEvent; }
            set { m_authActionEvent = value; }
        }
        #endregion

        #region View Management
        /// <summary>
        /// Registers a new <see cref="IRCView"/> type for use with PelviVel.
        /// The type must define a parameterless constructor.
        /// </summary>
        /// <param name="viewType">The friendly type of the view, i.e. 'video'.</param>
        /// <param name="objType">The fully qualified type name of the object.</param>
        /// <param name="handleTypes">A list of <see cref="Type"/> objects that the view handles.</param>
        /// <param name="handleRCTypes">A list of strings describing the RCDevices that this view handles.</param>
        /// <param name="replace">True if the existing view type should be replaced.</param>
        public void RegisterViewType(string viewType, Type objType, Type[] handleTypes, string[] handleRCTypes, bool replace)
        {
            using (m_lock.Enter())
            {
                // With replace false, an existing registration is kept and the call is silently
                // ignored.
                if ((replace == true) || (m_viewTypes.ContainsKey(viewType) == false))
                {
                    // Handled devices and types are stored as given; null means the view accepts
                    // anything.
                    m_viewTypes[viewType] = new ViewDescription(viewType, objType, handleRCTypes, handleTypes);
                }
            }
        }

        /// <summary>
        /// Shorthand overload to register a <see cref="IRCView"/> type that does not specify
        /// any handled objects or devices.
        /// </summary>
        /// <param name="viewType">The friendly type of the view, i.e. 'video'.</param>
        /// <param name="objType">The fully qualified type name of the object.</param>
        /// <param name="replace">True if the existing view type should be replaced.</param>
        public void RegisterViewType(string viewType, Type objType, bool replace)
        {
            // Registers a generic view that FindViewDescription will match for any content.
            RegisterViewType(viewType, objType, null, null, replace);
        }
        #endregion

        #region View Port Registration
        /// <summary>
        /// Registers an <see cref="IRCViewPort"/> with the controller by name. Names
        /// must be unique within the controller.
        /// </summary>
        /// <param name="name">The name that is used to later access this view port.</param>
        /// <param name="port">A <see cref="System.Windows.Forms.Control"/> object that implements <see cref="IRCViewPort"/>.</param>
        /// <param name="ctrl">The control that will host this port view when docked.</param>
        public void RegisterViewPort(string name, IRCViewPort port, System.Windows.Forms.Control ctrl)
        {
            using (m_lock.Enter())
            {
                // A duplicate name is ignored without error, so the first registration wins.
                if (m_viewPorts.ContainsKey(name) == false)
                {
                    m_viewPorts.Add(name, new VPDetails(name, port, ctrl));
                    // Ports whose default type is this literal are not auto-filled with views on
                    // layout change and do not return views when controls are removed.
                    if (port.DefaultType != "PelviVel.Views.Type.Unknown")
                    {
                        port.LayoutChanged += new EventHandler(OnLayoutChanged);
                        port.ControlRemoved += new System.Windows.Forms.ControlEventHandler(OnLayoutControlRemoved);
                    }
                }
            }
        }
        #endregion

        #region View Port Interaction
        /// <summary>
        /// Switches the port named <i>name</i> to the specified <i>layout</i> and docks
        /// it in the specified <i>viewType</i>, closing any previous viewport and releasing
        /// any existing views it had open.
        /// </summary>
        /// <param name="viewPort">The name of the view port to show.</param>
        /// <param name="viewType">The friendly name of the view type to be hosted in the view port.</param>
        /// <param name="layout">The layout to set in the view port.</param>
        public void DockViewPortWithView(string viewPort, string viewType, VPLayout layout)
        {
            using (m_lock.Enter())
            {
                /// The user can needs to supply this from
                /// within their application. We didn't want to waste
                /// processing power detecting this all the time.
                if (m_viewPorts.ContainsKey(viewPort) == true)
                {
                    VPDetails det = m_viewPorts[viewPort];
                    // The layout is set before docking so the view count below reflects the new
                    // layout.
                    det.ViewPort.SetLayout(layout);
                    det.Dock();

                    /// Set the view within it's box. If it has one already that's
                    /// of the correct type, we just leave is open inside - not really
                    /// much of a point closing and re-opening...
                    for (int i = 0; i < det.ViewPort.ViewCount; i++)
                    {
                        IRCView view = det.ViewPort.GetView(i);
                        // Slots that already hold the right type are kept; replaced views are not
                        // returned here, which relies on ControlRemoved to return them.
                        if ((view == null) ||
                            (view.ViewType != viewType))
                        {
                            det.ViewPort.SetView(i, LoanView(viewType, true));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Docks the registered <see cref="IRCViewPort"/> (if any) registered under the
        /// specified friendly name.
        /// </summary>
        /// <param name="name">The name of the <see cref="IRCViewPort"/> to dock.</param>
        public void DockViewPort(string name)
        {
            using (m_lock.Enter())
            {
                if (m_viewPorts.ContainsKey(name) == true)
                {
                    VPDetails det = m_viewPorts[name];
                    det.Dock();
                }
            }
        }

        /// <summary>
        /// Docks the registered view port (if any) registered under the specified
        /// friendly name in the container specified.
        /// </summary>
        /// <param name="name">The name of the view port to dock.</param>
        /// <param name="container">The control to dock the view port display in.</param>
        public void DockViewPort(string name, System.Windows.Forms.Control container)
        {
            using (m_lock.Enter())
            {
                if (m_viewPorts.ContainsKey(name) == true)
                {
                    VPDetails det = m_viewPorts[name];
                    det.Dock(container);
                }
            }
        }

        /// <summary>
        /// Sets the named view port's layout and docks it within it's existing container.
        /// </summary>
        /// <param name="name">The name of the screen to change.</param>
        /// <param name="layout">The number of desired views on the screen.</param>
        public void DockAndSetViewPort(string name, VPLayout layout)
        {
            using (m_lock.Enter())
            {
                if (m_viewPorts.ContainsKey(name) == true)
                {
                    VPDetails det = m_viewPorts[name];
                    det.ViewPort.SetLayout(layout);
                    det.Dock();
                }
            }
        }

        /// <summary>
        /// Gets a list of the available layouts for the named view port.
        /// </summary>
        /// <param name="name">The name of the view port to interrogate.</param>
        /// <returns>An array of <see cref="VPLayout"/> or null.</returns>
        public VPLayout[] GetViewPortLayouts(string name)
        {
            using (m_lock.Enter())
            {
                if (m_viewPorts.ContainsKey(name) == true)
                {
                    VPDetails det = m_viewPorts[name];
                    // Returns the port's own array, not a copy.
                    return det.ViewPort.Layouts;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the view port to or away from 'layout' aspect ratio mode corrections.
        /// </summary>
        /// <param name="control">True if control aspect correction should be made.</param>
        public void GlobalAspect(bool control)
        {
            using (m_lock.Enter())
            {
                foreach (VWrapper vWrap in m_views.Values)
                {
                    vWrap.View.ControlAspect = control;
                }
            }
        }

        /// <summary>
        /// Sets the specified form to be borderless and maximised to the full screen
        /// size.
        /// </summary>
        /// <param name="form">The <see cref="System.Windows.Forms.Form"/> to be set.</param>
        public void MaximiseForm(System.Windows.Forms.Form form)
        {
            if (form != null)
            {
                // Fills the whole screen of the monitor the form is on, taskbar included.
                form.DesktopBounds = System.Windows.Forms.Screen.FromControl(form).Bounds;
                form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            }
        }

        /// <summary>
        /// Sets the specified form to be back to a bordered 90% of the reference screen area
        /// in size.
        /// </summary>
        /// <param name="form">The <see cref="System.Windows.Forms.Form"/> to be set.</param>
        public void NormaliseForm(System.Windows.Forms.Form form)
        {
            if (form != null)
            {
                // Offset 10 pixels into the working area at 90% size; for example, a 1920x1040
                // area gives 1728x936 at (X+10, Y+10).
                System.Drawing.Rectangle srect = System.Windows.Forms.Screen.FromControl(form).WorkingArea;
                System.Drawing.Rectangle wSize = new System.Drawing.Rectangle(
                    srect.X + 10,
                    System.Windows.Forms.Screen.FromControl(form).WorkingArea.Y + 10,
                    (int)(System.Windows.Forms.Screen.FromControl(form).WorkingArea.Width * 0.90),
                    (int)(System.Windows.Forms.Screen.FromControl(form).WorkingArea.Height * 0.90));
                form.DesktopBounds = wSize;
                // Restoring Normal state makes sure the bounds apply if the form was maximised or
                // minimised.
                form.WindowState = System.Windows.Forms.FormWindowState.Normal;
                form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            }
        }

        /// <summary>
        /// Minimises the form specified by <paramref name="form"/>.
        /// </summary>
        /// <param name="form">The form to be minimised.</param>
        public void MinimiseForm(System.Windows.Forms.Form form)
        {
            if (form != null)
            {
                form.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            }
        }


        /// <summary>
        /// Returns all discovered live devices being viewed in the specified viewport, 
        /// indexed by their position in the viewport
        /// </summary>
        /// <param name="viewPort">The viewport to get devices from</param>
        /// <returns>a name-value collection of live devices</returns>
        public Dictionary<int, string> GetViewPortLiveDevices(string viewPort)
        {
            // These public lookups take no lock, and an unknown port name throws
            // KeyNotFoundException.
            Dictionary<int, string> liveDevices = new Dictionary<int, string>();
            for (int i = 0; i < m_viewPorts[viewPort].ViewPort.ViewCount; i++)
            {
                if (m_viewPorts[viewPort].ViewPort.Views[i] != null)
                {
                    // A view that is not available is treated as showing a live resource.
                    if (!m_viewPorts[viewPort].ViewPort.Views[i].IsAvailable)
                    {
                        liveDevices.Add(i, m_viewPorts[viewPort].ViewPort.Views[i].CurrentResourceID);
                    }
                }
            }
            return liveDevices;
        }

        /// <summary>
        /// Returns the raw view at the specified location
        /// </summary>
        /// <param name="viewPort">The viewport</param>
        /// <param name="view">The view to get</param>
        /// <returns>The IRCView located at the specified location</returns>
        public IRCView GetViewFromViewPort(string viewPort, int view)
        {
            // Only the upper bound is checked; a negative index still reaches Views.
            if (m_viewPorts.ContainsKey(viewPort) && view < m_viewPorts[viewPort].ViewPort.ViewCount)
                return m_viewPorts[viewPort].ViewPort.Views[view];
            return null;
        }

        /// <summary>
        /// The number of views available to view in the gridded viewport.
        /// </summary>
        /// <param name="viewPort">The viewport name.</param>
        /// <returns>The total number of available viewing boxes in the layout.</returns>
        public int ViewCount(string viewPort)
        {
            return m_viewPorts[viewPort].ViewPort.ViewCount;
        }

        /// <summary>
        /// Sets a viewport's view with a device - 
        ///   note: the view must support device pointers
        /// </summary>
        /// <param name="viewPort">name of the viewport</param>
        /// <param name="view">index of the view within the viewport</param>
        /// <param name="device">RCDevice reference</param>
        public void SetViewPortDevice(string viewPort, int view, RCDevice device)
        {
            if (view < m_viewPorts[viewPort].ViewPort.ViewCount)
            {
                // Runs the same live control operation a drag would, so the device takes over
                // the view.
                RCDragOperation op = new RCDragOperation(RCDragOperation.DragOp.Live);
                op.AddTarget(new RCDragTarget(device));

                RCOperationControlEventArgs args = new RCOperationControlEventArgs(RCOperation.Control, op);
                m_viewPorts[viewPort].ViewPort.Views[view].Process(args);
            }
        }

        /// <summary>
        /// sets the selected (spotted) view to the given view of a viewport
        /// </summary>
        /// <param name="viewPort">name of viewport</param>
        /// <param name="viewName">name of the view to be set as the spot</param>
        /// <returns>the index of the old spotted view</returns>
        public int SetViewPortSpot(string strViewPort, string strViewName)
        {
            if (m_viewPorts.ContainsKey(strViewPort))
            {
                IRCViewPort ctrlViewPort = m_viewPorts[strViewPort].ViewPort;
                // An empty name clears the spot, but the loop below still runs and may set a view
                // whose name is empty.
                if (String.IsNullOrEmpty(strViewName))
                {
                    ctrlViewPort.Spot = -1;
                }

                for (int i = 0; i < ctrlViewPort.ViewCount; i++)
                {
                    IRCView view = ctrlViewPort.GetView(i);
                
                    // Null slots are skipped. Returns the previous spot index, or -1 when nothing
                    // matches.
                    if (view != null && view.Name == strViewName)
                    {
                        int result = ctrlViewPort.Spot;                        
                        ctrlViewPort.Spot = i;
                        return result;
                    }
                }                
            }
            return -1;
        }

        /// <summary>
        /// sets the view at the given location within the viewport from a viewport
        /// containing it.
        /// </summary>
        /// <param name="strViewPort">the destinations viewport</param>
        /// <param name="nPos">the catch all position for what the view is to be set, 0 index</param>
        /// <param name="strViewName">the viewport holding this view</param>
        public void SetViewPortView(string strViewPort, int nPos, string strViewName)
        {
            // Every tracked view with a matching name is set into nPos, so the last match wins.
            foreach (VWrapper vWrap in m_views.Values)
            {
                IRCView view = vWrap.View;
                if (view.Name == strViewName)
                {
                    m_viewPorts[strViewPort].ViewPort.SetView(nPos, view);
                }
            }            
        }

        /// <summary>
        /// Stops all remote devices in the specified viewport
        /// </summary>
        /// <param name="viewPort">the viewport to stop devices on</param>
        public void StopViewPortLiveDevices(string viewPort)
        {
            for (int i = 0; i < m_viewPorts[viewPort].ViewPort.ViewCount; i++)
            {
                IRCView view = m_viewPorts[viewPort].ViewPort.Views[i];
                // Only views in use that can play are stopped; null slots are skipped.
                if (view != null && !view.IsAvailable && view is IRCPlayer)
                    (view as IRCPlayer).Stop();
            }
        }

        /// <summary>
        /// Stops every tracked player, including idle ones, without taking the lock.
        /// </summary>
        public void StopAllVideo()
        {
            foreach (VWrapper vWrap in m_views.Values)
            {
                IRCView view = vWrap.View;
                if (view is IRCPlayer)
                    (view as IRCPlayer).Stop();
            }
        }
        #endregion

        #endregion
    }
}
