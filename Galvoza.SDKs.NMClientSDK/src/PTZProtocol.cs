/*
 * Gives each PTZ protocol subclass a name-based command dispatcher. The constructor stores the
 * outgoing data provider, the incoming data client and the options, then builds a table that maps
 * control names to handler methods found by reflection. Control looks up a name in that table and
 * calls the handler, and AreControlsSupported checks names against the same table. Subclasses lock
 * SyncRoot around their own device traffic.
 */
using System;
using System.Collections;
using System.Reflection;
using Galvoza.Core.Data;
using Galvoza.NetMedEx.Utility;
using Galvoza.Shared;


namespace Galvoza.SDKs.NMClientSDK
{
	internal abstract class PTZProtocol : IPTZProvider
    {
        #region protected members
        protected IDataProvider m_dataout;
        protected IDataClient m_datain;
        protected NamedValue[] m_options;
        #endregion
        #region Abstract and Overridable Members
        /// <summary>
        /// Used to set the camera direction.
        /// </summary>
        /// <param name="pan"></param>
        /// <param name="tilt"></param>
        /// <param name="zoom"></param>
        /// <returns></returns>
        public abstract bool SetDirection(double pan, double tilt, double zoom);

		#endregion

		#region Construct/Destruct

		/// <summary>
		/// Constructor <see cref="PTZProtocol"/>
		/// </summary>
		/// <param name="dataout"></param>
		/// <param name="datain"></param>
		/// <param name="options"></param>
		protected PTZProtocol(IDataProvider dataout, IDataClient datain, NamedValue[] options)
		{
			m_dataout			= dataout;
			m_datain			= datain;
			m_options			= options;
			ScanForHandlers();
		}

        #endregion

        #region Sync Object

        private object m_lock = new object();

        /// <summary>
        /// A private data lock object
        /// </summary>
        protected object SyncRoot
        {
            get
            {
                return m_lock;
            }
        }
        #endregion

        #region Control Handling Operations

        private delegate object ControlHandler(string control, object args);

        private Hashtable m_handlers = new Hashtable();

		/// <summary>
		/// Runs from the base constructor, so the derived constructor body has not yet run; that is
		/// harmless because handlers are only bound here, not invoked.
		/// </summary>
		private void ScanForHandlers()
		{
			BindingFlags bf = BindingFlags.Instance | BindingFlags.DeclaredOnly |
				BindingFlags.NonPublic | BindingFlags.Public;
			// DeclaredOnly limits the scan to methods declared on the concrete subclass itself, so
			// attributed methods inherited from an intermediate class are not registered.
			MethodInfo[] methods = this.GetType().GetMethods(bf);
			foreach (MethodInfo mi in methods)
			{
				// Find the attributed methods
				object[] attrs = mi.GetCustomAttributes(typeof(PtzControlAttribute), false);
				if (attrs.Length > 0)
				{
					ControlHandler ch = Delegate.CreateDelegate(typeof(ControlHandler), this, mi.Name)
						as ControlHandler;
					foreach (PtzControlAttribute attr in attrs)
					{
						// One method may carry several attributes, and each name maps to the same
						// delegate. Hashtable.Add throws if two methods claim the same control
						// name.
						m_handlers.Add(attr.ControlName, ch);
					}
				}
			}
		}
        #endregion
        #region IPTZProvider Members

        public virtual bool SetProtocol(string type)
        {
            return true;
        }

        public virtual bool SetAddress(int address)
        {
            return true;
        }

        public object Control(string control, object args)
		{
			ParamCheck.NotNullOrEmpty(control);

			ControlHandler ch = m_handlers[control] as ControlHandler;
			if (ch == null)
				throw new NotSupportedException("Control '" + control + "' is not supported");

			// The control name is passed through so a shared handler can tell which command it
			// received, e.g. "PTZ_MenuMoveUp" versus "PTZ_MenuMoveDown".
			return ch(control, args);
		}

        /// <summary>
        /// Determines if control(s) are supported
        /// </summary>
        /// <param name="controls">Control(s) to determine</param>
        /// <returns>True if all are supports; false otherwise</returns>
        public bool AreControlsSupported(params string[] controls)
        {
            // A null or empty array reports true, while any null or unregistered name in it
            // reports false.
            if (controls != null)
            {
                foreach (string str in controls)
                {
                    if (!(str != null && m_handlers.Contains(str)))
                        return false;
                }
            }
            return true;
        }

        #endregion
    }
}
