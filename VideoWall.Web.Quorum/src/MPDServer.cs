/*
 * Static access point to the server connection held by ServerWrapper.Instance. Settings returns
 * the wrapper itself as IMPDSystem, and each other property asks the wrapper for the module that
 * implements one interface and casts the result. Every lookup runs under one shared lock and
 * nothing is cached, so each property read is a fresh locked lookup. The lock does not cover later
 * calls on the returned object. Any exception during a lookup is replaced by a plain Exception
 * with a fixed message, which callers such as the Layout page show to the user.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;

namespace VideoWall.Web.Quorum
{
    public static class MPDServer
    {
        /// <summary>
        /// Serialises lookups from concurrent requests across all six properties.
        /// </summary>
        private static object sm_lock = new Object();

        // this bit of properties makes it easier to get the various other bits and pieces
        public static IMPDSystem Settings
        {
            get
            {
                IMPDSystem settings;
                try
                {
                    lock (sm_lock)
                    {
                        settings = ServerWrapper.Instance;
                    }
                }
                catch
                {
                    // The original exception is dropped; only this message reaches the caller.
                    throw new Exception("Problem communicating with server!");
                }
                return settings;
            }
        }

        // and explicit modules
        public static IMPDControl Control
        {
            get
            {
                IMPDControl mod;
                try
                {
                    lock (sm_lock)
                    {
                        // A null from GetModule casts to null without an exception, so the
                        // property can return null; a module of the wrong type throws
                        // InvalidCastException, which becomes the fixed message below.
                        mod = (IMPDControl)ServerWrapper.Instance.GetModule(typeof(IMPDControl));
                    }
                }
                catch
                {
                    throw new Exception("Problem finding MPD Module");
                }
                return mod;
            }
        }

        /// <summary>
        /// Used by BasePage.CurrentLayout and the Layout page to list, read and set layouts.
        /// </summary>
        public static IMPDLayout Layout
        {
            get
            {
                IMPDLayout mod;
                try
                {
                    lock (sm_lock)
                    {
                        mod = (IMPDLayout)ServerWrapper.Instance.GetModule(typeof(IMPDLayout));
                    }
                }
                catch
                {
                    throw new Exception("Problem finding MPD Module");
                }
                return mod;
            }
        }

        public static IMPDPing Ping
        {
            get
            {
                IMPDPing mod;
                try
                {
                    lock (sm_lock)
                    {
                        mod = (IMPDPing)ServerWrapper.Instance.GetModule(typeof(IMPDPing));
                    }
                }
                catch
                {
                    throw new Exception("Problem finding MPD Module");
                }
                return mod;
            }
        }

        public static IMPDVidosSupport Vidos
        {
            get
            {
                IMPDVidosSupport mod;
                try
                {
                    lock (sm_lock)
                    {
                        mod = (IMPDVidosSupport)ServerWrapper.Instance.GetModule(typeof(IMPDVidosSupport));
                    }
                }
                catch
                {
                    throw new Exception("Problem finding MPD Module");
                }
                return mod;
            }
        }

        /// <summary>
        /// Status reads this property once for each Name and Started access, so every one of those
        /// reads is a separate lookup.
        /// </summary>
        public static IMPDEventDrivenSupport EventDrivenSupport
        {
            get
            {
                IMPDEventDrivenSupport mod;
                try
                {
                    lock (sm_lock)
                    {
                        mod = (IMPDEventDrivenSupport)ServerWrapper.Instance.GetModule(typeof(IMPDEventDrivenSupport));
                    }
                }
                catch
                {
                    throw new Exception("Problem finding MPD Module");
                }
                return mod;
            }
        }

        /// <summary>
        /// Used by the SetUp page to list devices and to resolve the selected one by ID.
        /// </summary>
        public static IMPDDevice Devices
        {
            get
            {
                IMPDDevice mod;
                try
                {
                    lock (sm_lock)
                    {
                        mod = (IMPDDevice)ServerWrapper.Instance.GetModule(typeof(IMPDDevice));
                    }
                }
                catch
                {
                    throw new Exception("Problem finding MPD Module");
                }
                return mod;
            }
        }
    }
}
