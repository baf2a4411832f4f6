/*
 * Service handle tied to one IRCNetDevice. It exposes its IRCNetServiceProxy, its System.Type, and
 * a ProxyExecute call with the same shape as IRCNetServiceProxy.Execute.
 */
using System;

namespace JaldeMex.CCTV {
    public interface IRCNetDevService {
        IRCNetDevice Device {
            get;
        }

        IRCNetServiceProxy Proxy {
            get;
        }

        /// <summary>
        /// Because args is params, a call with a single null argument passes a null array, not an
        /// array holding null.
        /// </summary>
        object ProxyExecute (string method, params object[] args);

        Type ServiceType {
            get;
        }

        RCProgress GetProgress (string progressID);

        RCParam GetServiceInfo (string paramName);
    }
}
