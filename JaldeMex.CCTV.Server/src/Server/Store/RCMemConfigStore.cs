/*
 * In-memory parameter store keyed by each parameter's full name, implementing both store
 * interfaces explicitly. The string overloads wrap the value in a new RCParam and forward through
 * IThis to the RCParam overloads. Nothing is persisted, so RequiresClose is false and Close does
 * nothing.
 */
using System;
using System.Collections.Generic;
using JaldeMex.CCTV;

namespace JaldeMex.CCTV.Server.Store
{
    public sealed class RCMemConfigStore : IRCConfigStore , IRCServerStore
    {
        private ParamTable m_table = new ParamTable();
        /// <summary>
        /// The interface members are explicit implementations, so the class can call them only
        /// through this interface-typed reference.
        /// </summary>
        IRCConfigStore IThis { get { return this; } }

        #region IRCConfigStore Members

        JaldeMex.CCTV.RCParam[] IRCConfigStore.ListParams(string prefix)
        {
            ParamList plist = new ParamList();

            foreach (RCParam p in m_table.Values)
            {
                // The prefix match is a plain StartsWith on FullName, so an empty prefix returns
                // every parameter.
                if (p.FullName.StartsWith(prefix))
                {
                    plist.Add(p);
                }
            }

            return plist.ToArray();
        }

        void IRCConfigStore.SetParam(string name, object value)
        {
            IThis.SetParam(new RCParam(name, value));
        }

        void IRCConfigStore.SetParam(JaldeMex.CCTV.RCParam param)
        {
            m_table[param.FullName] = param;
        }

        RCParam IRCConfigStore.GetParam(string name)
        {
            if (m_table.ContainsKey(name))
                return m_table[name];

            return null;
        }

        void IRCConfigStore.RemoveParam(string name)
        {
            if (m_table.ContainsKey(name))
            {
                m_table.Remove(name);
            }
        }

        void IRCConfigStore.SetDefault(RCParam param)
        {
            // A default never overwrites an existing entry, whereas SetParam replaces it.
            if (m_table.ContainsKey(param.FullName))
                return;

            m_table[param.FullName] = param;
        }

        void IRCConfigStore.SetDefault(string name, object value)
        {
            IThis.SetDefault(new RCParam(name, value));
        }

        #endregion

        #region IRCServerStore Members

        bool IRCServerStore.RequiresClose
        {
            get { return false; }
        }

        void IRCServerStore.Close()
        {
        }
        #endregion
    }

}
