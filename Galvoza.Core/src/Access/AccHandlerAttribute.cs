/*
 * A method attribute that holds a name and a target path exactly as the constructor receives them
 * and exposes both read-only.
 */
using System;

using Galvoza.Core.Data;
using Galvoza.Core.Logging;

namespace Galvoza.Core.Access
{ 
    /// <summary>
    /// AllowMultiple lets one method carry several name and path pairs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class AccHandlerAttribute : Attribute
    {
        private string m_name;
        private string m_targetpath;

        public AccHandlerAttribute(string name, string targetpath)
        {
            m_name = name;
            m_targetpath = targetpath;
        }

        public string Name
        {
            get
            {
                return m_name;
            }
        }

        public string TargetPath
        {
            get
            {
                return m_targetpath;
            }
        }
    }
}
