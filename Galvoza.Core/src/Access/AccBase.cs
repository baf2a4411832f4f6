/*
 * Named containers of parameters and nested groups, with every read and write serialised on one
 * private lock. The name is accepted only if NewNamedValue.NameIsAllowed approves it. Parameters
 * are kept by name as raw values, and groups are AccParamGroup instances, which are themselves
 * AccBase, so groups can nest.
 */
using System;
using System.Collections;

using Galvoza.Core.Data;

namespace Galvoza.Core.Access
{
	public abstract class AccBase
	{
        private string m_name;
        private Object m_lock = new Object();
        /// <summary>
        /// Maps a parameter name to its raw value. The AccParam wrapper is dropped on add and
        /// rebuilt by Params.
        /// </summary>
        private Hashtable m_params = new Hashtable();
        private Hashtable m_groups = new Hashtable();


        protected AccBase(string name)
        {
            if ( !NewNamedValue.NameIsAllowed(name) )
                throw new ArgumentException("Not a valid name");

            m_name = name;
        }


        protected object SyncRoot
        {
            get { return m_lock; }
        }

		public string Name
		{
			get { return m_name; }
		}

		public bool HasParam(string name)
		{
			lock ( SyncRoot )
				return m_params.Contains(name);
		}

		/// <summary>
		/// Matches only the exact runtime type, not a base type or interface. A missing or null
		/// value gives false.
		/// </summary>
		public bool HasParam(string name, System.Type type)
		{
            lock ( SyncRoot )
            {
                object value = m_params[name];
                if ( value != null && value.GetType() == type )
                    return true;
            }

            return false;
        }

		public void AddParam(string name, object value)
		{
			AccParam param = new AccParam(name, value);
			AddParam(param);
		}

		/// <summary>
		/// Hashtable.Add throws ArgumentException on a duplicate name, so an existing parameter
		/// cannot be replaced here.
		/// </summary>
		public void AddParam(AccParam param)
		{
			lock ( SyncRoot )
				m_params.Add(param.Name, param.Value);
		}

		public object this[string name]
		{
			get 
            { 
                lock ( SyncRoot )
                    return m_params[name];
            }
		}

		public AccParamGroup AddGroup(string name)
		{
			// The group is built before the lock is taken, so an invalid name throws from the
			// AccBase constructor and m_groups is left unchanged.
			AccParamGroup group = new AccParamGroup(name);
			
            lock ( SyncRoot )
    			m_groups.Add(name, group);

			return group;
		}

		public AccParamGroup GetGroup(string name)
		{
            lock ( SyncRoot )
    			return m_groups[name] as AccParamGroup;
		}

		public System.Collections.ICollection Params
		{
			get 
            { 
                lock ( SyncRoot ) 
                {
                    // Copies the entries under the lock, so callers can enumerate the result
                    // without holding it. Groups are not included.
                    ArrayList coll = new ArrayList();
			
                    foreach (string key in m_params.Keys)
				        coll.Add(new AccParam(key, m_params[key]));

                    return coll;
                }
			}
		}
	}
}
