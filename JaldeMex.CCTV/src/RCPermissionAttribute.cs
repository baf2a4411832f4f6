using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Names a permission the caller of a service method must hold. A method may carry several;
    /// the server collects them from the methods on the call stack.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public sealed class RCPermissionAttribute : Attribute
    {
        string m_permission;

        /// <param name="permission">Permission name, such as RCConst.CorePerms.Admin</param>
        public RCPermissionAttribute(string permission)
        {
            m_permission = permission;
        }

        /// <summary>
        /// Gets the permission name
        /// </summary>
        public string Permission
        {
            get { return m_permission; }
        }
    }
}
