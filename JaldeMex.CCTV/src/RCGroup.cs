/*
 * Represents a security group: an ID, a name, a privilege level, a list of global permissions, and
 * a map from resource ID to the permissions held on that resource. Every constructor ends in
 * SetupGroup. It validates the ID, name and privilege and replaces a null map or a null permission
 * array with an empty one. The global permission list is copied in and out, but the resource map
 * is stored and returned by reference, so the group and its callers share it. The lookups answer
 * three questions: whether the group reaches a resource, whether it holds a global permission, and
 * whether it holds a permission on one resource. The admin check is one global permission lookup.
 */
using System;
using System.Collections.Generic;

namespace JaldeMex.CCTV
{
    [Serializable]
    public sealed class RCGroup : RCObject
    {

        public const int DefaultPrivilege = 5000;
        /// <summary>
        /// SetupGroup bounds the privilege value using 0 and MaxPrivilege.
        /// </summary>
        public const int MinPrivilege = 0;
        public const int MaxPrivilege = 10000;
        string m_groupID;
        string m_groupName;
        /// <summary>
        /// Maps each resource ID to the permissions held on that resource. An entry with an empty
        /// array still counts as having the resource.
        /// </summary>
        Dictionary<string,string[]> m_resourceIDPerms;
        string[] m_perms;
        int m_privilege;

        /* This one is for the back-compat code.  It passes a string[] and we
         * assume they all have the same permissions.
         * */
        public RCGroup(string groupName,int privilege,string[] resourceIDs,string[] permissions)
            :this(RCObject.GetNewID(),groupName,privilege,resourceIDs,permissions)
        {
        }

        /// <summary>
        /// Keeps the existing group's ID, resource map and global permissions but takes a new name
        /// and privilege. The map object itself is passed along, so both groups share one
        /// dictionary.
        /// </summary>
        public RCGroup(RCGroup exist,string groupName,int privilege)
            :this(exist.GroupID,groupName,privilege,exist.ResourceIDPermissions,exist.Permissions)
        {
        }

        public RCGroup(string groupID,string groupName,int privilege,string[] resourceIDs,string[] permissions)
        {
            Dictionary<string,string[]> perms = new Dictionary<string,string[]>();
            // Each listed resource gets an empty permission array, so the group reaches the
            // resource but holds no per-resource permissions on it. A duplicate ID makes
            // Dictionary.Add throw ArgumentException, and a null array throws when the loop runs.
            foreach(string resourceID in resourceIDs)
            {
                perms.Add(resourceID,new string[0]);
            }

            SetupGroup(groupID,groupName,privilege,perms,permissions);
        }

        public RCGroup(string groupID,string groupName,int privilege,Dictionary<string,string[]> resourceIDPerms,string[] permissions)
        {
            SetupGroup(groupID,groupName,privilege,resourceIDPerms,permissions);
        }

        void SetupGroup(string groupID,string groupName,int privilege,Dictionary<string,string[]> resourceIDPerms,string[] permissions)
	    {
            RCObject.ParamNotNullOrEmpty(groupID);
            RCObject.ParamNotNullOrEmpty(groupName);
            ParamWithinRange(0,privilege,MaxPrivilege+1);

            // Null inputs become empty collections, so the lookups below never meet a null map or
            // array.
            if(resourceIDPerms == null)
            {
                resourceIDPerms = new Dictionary<string,string[]>();
            }
            if(permissions == null)
            {
                permissions = new string[0];
            }

            m_groupID = groupID;
            // The global permissions are copied. The resource map is kept as the caller's own
            // object, so the caller's later edits show up here.
            m_perms = (string[])permissions.Clone();
            m_resourceIDPerms = resourceIDPerms;
            m_groupName = groupName;
            m_privilege = privilege;
        }


        public string[] ResourceIDs
        {
            get
            {
                // Copies the map's keys into a new array, in the dictionary's enumeration order.
                // Changing this array does not change the group.
                string[] cids = new string[m_resourceIDPerms.Count];
                int i = 0;
                foreach(string rid in m_resourceIDPerms.Keys)
                {
                    cids[i] = rid;
                    i++;
                }

                return cids;
            }
        }

        public Dictionary<string,string[]> ResourceIDPermissions
        {
            get
            {
                // Returns the live map, not a copy, so changes made through it alter this group.
                return m_resourceIDPerms;
            }
        }

        public string[] Permissions
        {
            get
            {
                return (string[])m_perms.Clone();
            }
        }

        public string GroupID
        {
            get
            {
                return m_groupID;
            }
        }
        public string GroupName
        {
            get
            {
                return m_groupName;
            }
        }


        /* Checks if the group has rights over this resource.
         * */
        public bool HasResource(string resourceID)
        {
            try
            {
                // An unknown key throws KeyNotFoundException, which is caught, so the result is
                // false. A resource whose entry is null also gives false.
                if(m_resourceIDPerms[resourceID] != null)
                {
                    return true;

                }
            }
            catch(KeyNotFoundException e)
            {}

            return false;
        }

        /* Checks if the group has this permission.  This checks the 
         * global permission list, not the resource one.
         * */
        public bool HasPermission(string permission)
        {
            // Uses exact, case-sensitive string comparison over the global list only; per-resource
            // permissions are not consulted.
            for(int i = 0; i < m_perms.Length; i++)
            {
                if(m_perms[i] == permission) return true;
            }
            return false;
        }

        /* Checks if the group has this permission.  This checks the 
         * resource permission list, not the global one.
         * */
        public bool HasResourcePermission(string resourceID,string permission)
        {
            try
            {
                // ContainsKey guards the indexer, so an unknown resource falls through to false.
                if(m_resourceIDPerms.ContainsKey(resourceID))
                {
                    string[] perms = m_resourceIDPerms[resourceID];
                    foreach(string perm in perms)
                    {
                        if(perm == permission)
                        {
                            return true;
                        }
                    }

                }
            }
            catch(KeyNotFoundException e)
            {
                return false;
            }
            return false;
        }

        /* Returns the permissions the group has on this resource.
         * */
        public string[] GetResourcePermissions(string resourceID)
        {
            try
            {
                // Returns the stored array itself, not a copy, so a caller can change the group's
                // permissions through it. An unknown resource gets a new empty array.
                return m_resourceIDPerms[resourceID];
            }
            catch(KeyNotFoundException e)
            {
                return new string[0];
            }
        }

        public bool IsAdminGroup
        {
            get
            {
                return HasPermission("PelviVel.Permission.Administration");
            }
        }

        public int Privilege
        {
            get
            {
                return m_privilege;
            }
        }
    }

}
