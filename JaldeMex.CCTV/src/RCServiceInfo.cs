using System;
using System.Collections.Generic;
using System.Collections;

namespace JaldeMex.CCTV
{
	/// <summary>
	/// Client-side service information. This will probably
	/// be obtained by querying the Server using 'AllServices'.
	/// Contains all information about a service, including name and
	/// service interface types. The channel will be used to obtain
	/// the service instance via RCContext's GetService methods.
	/// </summary>
	/// <seealso cref="JaldeMex.CCTV.RCContext"/>
    [Serializable]
    public sealed class RCServiceInfo : RCObject
    {
        string m_friendlyName;
        string[] m_serviceTypes;
        public RCServiceInfo(string friendlyName, params Type[] serviceTypes)
        {
            ParamNotNullOrEmpty(friendlyName);
            ParamNotNullOrEmpty(serviceTypes);

            m_friendlyName = friendlyName;
            // The Hashtable is keyed by FullName, so adding the same interface twice makes Add
            // throw.
            Hashtable parameterNames = new Hashtable();
            for (int i = 0; i < serviceTypes.Length; i++)
            {
                Type t = serviceTypes[i];
                // Each type must be an interface deriving from IRCClientService; the first one
                // that fails aborts construction.
                if (!t.IsInterface)
                {
                    LOG.ERROR(true, "'serviceTypes' must be interfaces");
                    throw new ArgumentException("'serviceTypes' must be interfaces");
                }
                if (!typeof(IRCClientService).IsAssignableFrom(t))
                {
                    LOG.ERROR(true, "'serviceTypes' must implement IRCClientService");
                    throw new ArgumentException("'serviceTypes' must extend IRCClientService");
                }
                parameterNames.Add(t.FullName, null);
            }
            m_serviceTypes = new string[parameterNames.Count];
            // Order follows the hashtable keys, not the order of the arguments.
            parameterNames.Keys.CopyTo(m_serviceTypes, 0);
        }
		/// <summary>
		/// Gets the user-friendly name of this service
		/// </summary>
        public string FriendlyName
        {
            get { return m_friendlyName; }
        }
		/// <summary>
		/// Gets the list of interface types for this service
		/// </summary>
        public string[] ServiceTypes
        {
            get { return m_serviceTypes.Clone() as string[]; }
        }
    }
}
