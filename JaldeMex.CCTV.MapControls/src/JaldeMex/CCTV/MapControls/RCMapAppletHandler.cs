/*
 * Keeps a process-wide registry of map-object handlers keyed by an object key, builds alarm or
 * camera handlers from a type string, and relays clicks from an attached RCMapApplet control to
 * IRCMapApplet subscribers. CreateHandler registers a handler and SetMapAppletProxy then attaches
 * its control, whose ClickEvent and DoubleClickEvent call OnClicked or OnDoubleClick. Those read
 * the subscribed delegate and queue it; a background dispatcher thread drains the queue and hands
 * each event to the thread pool, so the control's thread returns at once. sm_lock guards the
 * registry and sm_queue guards the queue; ClearMapApplets takes them in that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace JaldeMex.CCTV.MapControls
{
    /// <summary>
    /// Base handler for map objects. Events are fired asynchronously so that the main thread is not BLOCKED!
    /// </summary>
    public abstract class RCMapAppletHandler : MarshalByRefObject, IRCMapApplet
    {
        #region Event Names
        /// <summary>
        /// Keys into the EventHandlerList, which matches keys by reference; these constants are
        /// interned, so add, remove and lookup all reach the same entry.
        /// </summary>
        private const string ClickEvent = "Click";
        private const string DoubleClickEvent = "DoubleClick";
        #endregion

        #region Type Description
        /// <summary>
        /// CreateHandler matches objType against these strings exactly; any other value makes it
        /// throw.
        /// </summary>
        private const string AlarmApplet = "PelviVel.Mapping.Type.Alarm";
        private const string CamaraApplet = "PelviVel.Mapping.Type.Camera";
        #endregion

        #region Statics
        #region Dispatch thread & events
        /// <summary>
        /// Pairs a sender with the delegate read at queue time, so subscriptions changed after
        /// queuing do not affect an event already waiting.
        /// </summary>
        private sealed class DispArgs
        {
            public object Sender;
            public EventHandler Handler;
            public DispArgs(object sender, EventHandler handler)
            {
                this.Sender = sender;
                this.Handler = handler;
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread; each call gets a fresh EventArgs, and exceptions from
        /// subscribers are swallowed so they never reach the pool thread.
        /// </summary>
        static void FireEvent(object state)
        {
            DispArgs disp = state as DispArgs;
            if (disp != null)
            {
                try
                {
                    disp.Handler(disp.Sender, new EventArgs());
                }
                catch { }
            }
        }

        /// <summary>
        /// Each signal drains the whole queue, holding the lock only to dequeue so producers are
        /// not held up while work is posted. AutoResetEvent keeps one pending signal, so a Set
        /// during the drain makes the next WaitOne return at once, possibly to an empty queue,
        /// which just breaks out again.
        /// </summary>
        static void DispatchThreadEntry()
        {
            while (true)
            {
                sm_event.WaitOne();
                while (true)
                {
                    DispArgs args;
                    lock (sm_queue)
                    {
                        if (sm_queue.Count == 0)
                            break;
                        args = sm_queue.Dequeue();
                    }
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(FireEvent), args);
                }
            }
        }

        /// <summary>
        /// A null handler, meaning no subscribers, queues nothing. The item is enqueued before Set,
        /// so the woken dispatcher always finds it.
        /// </summary>
        static void DispatchEvent(object sender, EventHandler handler)
        {
            if (handler != null)
            {
                lock (sm_queue)
                {
                    sm_queue.Enqueue(new DispArgs(sender, handler));
                }
                sm_event.Set();
            }
        }
        #endregion

        static System.Threading.Thread sm_dispatcher;
        static System.Threading.AutoResetEvent sm_event;
        static Queue<DispArgs> sm_queue;
        static Dictionary<string, RCMapAppletHandler> sm_handlers;
        static object sm_lock;

        static RCMapAppletHandler()
        {
            sm_lock = new object();
            sm_queue = new Queue<DispArgs>();
            sm_event = new System.Threading.AutoResetEvent(false);
            sm_handlers = new Dictionary<string, RCMapAppletHandler>();
            // Background thread, so it does not keep the process alive; nothing here ever stops
            // it.
            sm_dispatcher = new System.Threading.Thread(new System.Threading.ThreadStart(DispatchThreadEntry));
            sm_dispatcher.IsBackground = true;
            sm_dispatcher.Start();
        }

        /// <summary>
        /// Returns a snapshot copied under sm_lock, so callers can enumerate it while handlers are
        /// added or cleared; order follows the dictionary and is unspecified.
        /// </summary>
        public static IRCMapApplet[] ListMapApplets()
        {
            lock (sm_lock)
            {
                List<IRCMapApplet> list = new List<IRCMapApplet>();
                foreach (RCMapAppletHandler handler in sm_handlers.Values)
                {
                    list.Add(handler);
                }

                return list.ToArray();
            }
        }

        public static RCMapAppletHandler[] ListMapHandlers()
        {
            lock (sm_lock)
            {
                List<RCMapAppletHandler> list = new List<RCMapAppletHandler>();
                foreach (RCMapAppletHandler handler in sm_handlers.Values)
                {
                    list.Add(handler);
                }

                return list.ToArray();
            }
        }

        /// <summary>
        /// Compares the constructor-supplied ObjectID, not the control-reported ID the interface
        /// exposes; returns null when nothing matches.
        /// </summary>
        public static RCMapAppletHandler FindMapHandler(string objID)
        {
            lock (sm_lock)
            {
                foreach (RCMapAppletHandler h in sm_handlers.Values)
                {
                    // This is an exact match and the first hit wins. Dictionary order is
                    // unspecified, so if several handlers share an ID, which one wins is not fixed.
                    if (string.Equals(h.ObjectID, objID))
                        return h;
                }
            }

            return null;
        }

        public static IRCMapApplet GetMapApplet(string objKey)
        {
            return GetMapHandler(objKey);
        }

        /// <summary>
        /// Lookup by registry key, not by object ID; an unknown key yields null.
        /// </summary>
        public static RCMapAppletHandler GetMapHandler(string objKey)
        {
            lock (sm_lock)
            {
                if (sm_handlers.ContainsKey(objKey))
                    return sm_handlers[objKey];
            }
            return null;
        }

        /// <summary>
        /// The key is checked before a handler is built and the handler is added only once built,
        /// so a failed call leaves the registry unchanged. Example: a second call with an already
        /// registered objKey throws even if objType differs.
        /// </summary>
        public static IRCMapApplet CreateHandler(string objKey, string objType, string objID, string objParam, string objPage)
        {
            lock (sm_lock)
            {
                if (sm_handlers.ContainsKey(objKey))
                    throw new Exception("Map Object already has a handler!!");

                RCMapAppletHandler h = null;
                switch (objType)
                {
                    case AlarmApplet:
                        h = new RCMapAlarmHandler(objType, objID, objParam, objPage);
                        break;
                    case CamaraApplet:
                        h = new RCMapCameraHandler(objType, objID, objParam, objPage);
                        break;
                }

                if (h == null)
                    throw new Exception("Map object type is unknown, can not create a handler for it!");

                sm_handlers.Add(objKey, h);
                return h;
            }
        }

        /// <summary>
        /// A null applet throws before any locking; an unregistered key is ignored silently.
        /// Attaching goes through the Control setter, which moves event subscriptions to the new
        /// control.
        /// </summary>
        public static void SetMapAppletProxy(string objKey, RCMapApplet applet)
        {
            if (applet == null)
                throw new Exception("Map Applet cannot be null!!");

            lock (sm_lock)
            {
                if (sm_handlers.ContainsKey(objKey))
                {
                    RCMapAppletHandler h = sm_handlers[objKey];

                    h.Control = applet;
                }
            }
        }

        /// <summary>
        /// Drops events not yet handed to the pool (those already posted still run), detaches every
        /// control so its clicks stop reaching the handlers, then empties the registry. No path
        /// takes sm_queue and then sm_lock, so this nesting cannot deadlock with the dispatcher.
        /// </summary>
        public static void ClearMapApplets()
        {
            lock (sm_lock)
            {
                lock (sm_queue)
                {
                    sm_queue.Clear();
                }

                foreach (RCMapAppletHandler h in sm_handlers.Values)
                {
                    h.Control = null;
                }

                sm_handlers.Clear();
            }
        }
        #endregion

        #region Attributes
        /// <summary>
        /// Per-instance subscriber lists for Click and DoubleClick, filled by the explicit
        /// IRCMapApplet event accessors.
        /// </summary>
        private EventHandlerList m_events = new EventHandlerList();
        #endregion

        #region Attributes
        private RCMapApplet m_control;
        /// <summary>
        /// Set by each subclass constructor; otherwise it stays Base, the enum's first value.
        /// </summary>
        protected RCMapControlType m_controlType;

        private string m_objType;
        private string m_objID;
        private string m_objParam;
        private string m_objPage;
        #endregion

        #region Constructor
        protected RCMapAppletHandler(string objType, string objID, string objPrm, string objPage)
        {
            this.m_objType = objType;
            this.m_objID = objID;
            this.m_objParam = objPrm;
            this.m_objPage = objPage;
        }
        #endregion

        #region Utils
        protected void DispatchEvent(EventHandler handler)
        {
            DispatchEvent(this, handler);
        }
        #endregion

        #region Properties
        protected EventHandlerList Events
        {
            get { return this.m_events; }
        }

        /// <summary>
        /// The setter moves the ClickEvent and DoubleClickEvent subscriptions from the old control
        /// to the new one, then calls SubControlChanged so a subclass can push its cached state
        /// onto the new control. An old control that is disposing or disposed is not unsubscribed.
        /// Setting null only detaches.
        /// </summary>
        protected RCMapApplet Control
        {
            get
            {
                return this.m_control;
            }
            set
            {
                if (this.m_control != null &&
                    !this.m_control.Disposing &&
                    !this.m_control.IsDisposed)
                {
                    this.m_control.ClickEvent -= new MethodInvoker(OnClicked);
                    this.m_control.DoubleClickEvent -= new MethodInvoker(OnDoubleClick);
                }

                this.m_control = value;

                if (value != null)
                {
                    this.m_control.ClickEvent += new MethodInvoker(OnClicked);
                    this.m_control.DoubleClickEvent += new MethodInvoker(OnDoubleClick);
                }

                SubControlChanged();
            }
        }

        public string ObjectID
        {
            get
            {
                return this.m_objID;
            }
        }

        public string ObjectParam
        {
            get
            {
                return this.m_objParam;
            }
        }

        public string ObjectPage
        {
            get
            {
                return this.m_objPage;
            }
        }

        public string ObjectType
        {
            get
            {
                return this.m_objType;
            }
        }

        protected abstract void SubControlChanged();
        #endregion

        #region Events
        /// <summary>
        /// Called from the control's ClickEvent; the delegate is queued rather than run, so this
        /// returns immediately and subscribers run later on a pool thread.
        /// </summary>
        public void OnClicked()
        {
            DispatchEvent(this.Events[ClickEvent] as EventHandler);
        }

        public void OnDoubleClick()
        {
            DispatchEvent(this.Events[DoubleClickEvent] as EventHandler);
        }
        #endregion

        /// <summary>
        /// A null lease never expires, so a remote proxy to this handler stays valid for the life
        /// of the process.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            //never expire
            return null;
        }

        #region IRCMapApplet Members
        RCMapControlType IRCMapApplet.ControlType
        {
            get
            {
                return this.m_controlType;
            }
        }

        /// <summary>
        /// Prefers the ID reported by the attached control; falls back to the constructor ID when
        /// no control is attached or reading it throws.
        /// </summary>
        string IRCMapApplet.ObjectID
        {
            get
            {
                try
                {
                    if (Control != null)
                        return this.Control.ObjectID;
                    return this.m_objID;
                }
                catch { return this.m_objID; }
            }
        }

        /// <summary>
        /// Explicit implementations, so Click and DoubleClick are reachable only through
        /// IRCMapApplet; each event's subscribers live in Events under its key.
        /// </summary>
        event EventHandler IRCMapApplet.Click
        {
            add
            {
                Events.AddHandler(ClickEvent, value);
            }
            remove
            {
                Events.RemoveHandler(ClickEvent, value);
            }
        }

        event EventHandler IRCMapApplet.DoubleClick
        {
            add
            {
                Events.AddHandler(DoubleClickEvent, value);
            }
            remove
            {
                Events.RemoveHandler(DoubleClickEvent, value);
            }
        }
        #endregion
    }

    /// <summary>
    /// Forwards highlight calls to an attached RCMapCamera control and keeps no state of its own.
    /// </summary>
    internal class RCMapCameraHandler : RCMapAppletHandler, IRCMapCamera
    {
        #region Constructor
        internal RCMapCameraHandler(string objType, string objID, string objPrm, string objPage)
            : base(objType, objID, objPrm, objPage)
        {
            m_controlType = RCMapControlType.Camera;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Null when no control is attached or the attached one is not an RCMapCamera.
        /// </summary>
        private new RCMapCamera Control
        {
            get
            {
                return base.Control as RCMapCamera;
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Nothing to restore: the camera handler caches no state to push onto a new control.
        /// </summary>
        protected override void SubControlChanged()
        {
        }
        #endregion

        #region IRCMapCamera Members
        /// <summary>
        /// Reaches the camera through Control, so an RCMapCamera must be attached with
        /// SetMapAppletProxy before this is called.
        /// </summary>
        void IRCMapCamera.Highlight(Color color, float width)
        {
            this.Control.Highlight(color, width);
        }

        void IRCMapCamera.ClearHighlight()
        {
            this.Control.ClearHighlight();
        }
        #endregion
    }

    /// <summary>
    /// Keeps the active flag itself, so a value set before any control is attached is applied once
    /// one arrives.
    /// </summary>
    internal class RCMapAlarmHandler : RCMapAppletHandler, IRCMapAlarm
    {
        #region Attributes
        private string m_alarmID;
        private bool m_active;
        #endregion

        #region Constructor
        internal RCMapAlarmHandler(string objType, string objID, string objPrm, string objPage)
            : base(objType, objID, objPrm, objPage)
        {
            m_controlType = RCMapControlType.Alarm;
        }
        #endregion

        #region Properties
        private new RCMapAlarm Control
        {
            get
            {
                return base.Control as RCMapAlarm;
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Example: setting Active to true with no control attached only stores m_active; when
        /// SetMapAppletProxy later attaches an RCMapAlarm, this pushes true onto it.
        /// </summary>
        protected override void SubControlChanged()
        {
            if (this.Control != null)
            {
                this.Control.Active = this.m_active;
            }
        }
        #endregion

        #region IRCMapAlarm Members
        bool IRCMapAlarm.Active
        {
            get
            {
                return this.m_active;
            }
            set
            {
                this.m_active = value;
                if (this.Control != null)
                {
                    this.Control.Active = this.m_active;
                }
            }
        }

        /// <summary>
        /// Stored only; never forwarded to the control.
        /// </summary>
        string IRCMapAlarm.AlarmID
        {
            get
            {
                return this.m_alarmID;
            }
            set
            {
                this.m_alarmID = value;
            }
        }
        #endregion
    }
}
