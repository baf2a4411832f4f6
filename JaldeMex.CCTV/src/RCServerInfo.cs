using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Identifies a server to its clients: the machine it runs on and the product serving.
    /// </summary>
    [Serializable]
    public sealed class RCServerInfo : RCObject
    {
        string m_serverID;
        string m_productString;
        string m_productVersion;

        /// <summary>
        /// Describes this machine and the server product creating the info (the calling
        /// assembly's product name and version).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RCServerInfo()
        {
            Assembly product = Assembly.GetCallingAssembly();
            AssemblyProductAttribute[] names = (AssemblyProductAttribute[])product.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            m_serverID = Environment.MachineName;
            m_productString = names.Length > 0 ? names[0].Product : product.GetName().Name;
            m_productVersion = product.GetName().Version.ToString();
        }

        /// <summary>
        /// Gets the name of the server machine
        /// </summary>
        public string ServerID
        {
            get { return m_serverID; }
        }

        public string ProductString
        {
            get { return m_productString; }
        }

        public string ProductVersion
        {
            get { return m_productVersion; }
        }
    }
}
