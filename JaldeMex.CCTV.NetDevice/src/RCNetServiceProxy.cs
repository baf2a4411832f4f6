using System;

using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.NetDevice
{
	/// <summary>
	/// Internal only class for encapsulating net services as a proxy 
	/// </summary>
	public class RCNetServiceProxy : BaseAsyncMarshalByRef, IRCNetServiceProxy
	{
        #region Instance variables
        protected RCNetServiceBase m_service;
        protected Type m_proxyType;
        #endregion

		#region Constructor/Destructor
		public RCNetServiceProxy(RCNetServiceBase service, Type proxyType) {
            m_service = service; m_proxyType = proxyType;
        }
		#endregion

		#region IRCNetServiceProxy Members
		/// <summary>
		/// The owning device is not reachable through the proxy; reading this always throws.
		/// </summary>
		IRCNetDevice IRCNetServiceProxy.Device {
			get { throw new Exception("The method or operation is not implemented."); }
		}

		/// <summary>
		/// The call is dispatched by method name. m_service must implement IRCNetDevService, or the
		/// cast throws InvalidCastException.
		/// </summary>
		public virtual object Execute(string method, params object[] args) {
			// Since we use a type safe wrapper the method given is a member variable in the entrust device
			// This means that this proxy should be absolutely generic..
			return ((IRCNetDevService)m_service).ProxyExecute(method, args);
		}

        Type IRCNetServiceProxy.ServiceType 
        {
            get { return m_service.ServiceType; }
        }

        /// <summary>
        /// Named parameter lookups are answered by the wrapped service's GetServiceInfo.
        /// </summary>
        RCParam IRCNetServiceProxy.GetServiceParam(string paramName)
        {
            return m_service.GetServiceInfo(paramName);
        }
		#endregion
	}
}
