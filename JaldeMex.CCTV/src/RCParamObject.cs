using System;
using System.Collections.Generic;
using System.Collections;
using System.Text.RegularExpressions;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Provides base functionality for serializing parameter information and
    /// exchanging parameter information across the RapidCCTV Client interface.
    /// Also provides a read/write mechanism for accessing the parameters.
    /// </summary>
    [Serializable]
    public abstract class RCParamObject : RCObject, IEnumerable
    {
        /// <summary>
        /// Starts as an empty array, never null, so Count and the lookups need no null check.
        /// </summary>
        RCParam[] m_params = new RCParam[0];
        /// <summary>
        /// Lazy match of each {...} token, such as "{camera}" or "{count:int}".
        /// </summary>
        private const string FORMAT_REGEX = "(?<prms>\\{.*?\\})";

        protected RCParamObject()
        {
        }

        /// <summary>
        /// Copies the contents of one object into a new object
        /// </summary>
        /// <param name="exist"></param>
        protected RCParamObject(RCParamObject exist)
        {
            // The parameter array is cloned but the RCParam elements are shared with the source
            // object.
            SetParams(exist.m_params);
        }

        /// <summary>
        /// Sets parameters for this object. This call replaces
        /// all other settings, and is intended for object initialization.
        /// </summary>
        /// <param name="parameters">Array of object parameters; null
        /// leaves the current parameters unchanged</param>
        protected void SetParams(RCParam[] parameters)
        {
            if (parameters == null)
            {
                return;
            }
            // Shallow clone: the caller's array can change afterwards without affecting this
            // object, but the elements are shared.
            m_params = parameters.Clone() as RCParam[];
        }
        /// <summary>
        /// Retrieves a copy of the internal parameter collection
        /// </summary>
        /// <returns>Array of parameters, length might be zero</returns>
        protected RCParam[] GetParams()
        {
            return m_params.Clone() as RCParam[];
        }

        /// <summary>
        /// Gets the number of parameters associated with
        /// this object
        /// </summary>
        public int Count
        {
            get { return m_params.Length; }
        }

        /// <summary>
        /// Gets a parameter at the specified index
        /// </summary>
        public RCParam this[int index]
        {
            get { return m_params[index]; }
        }

        /// <summary>
        /// Sets a parameter to the specified value,
        /// either replacing an existing value or creating a new one
        /// </summary>
        /// <param name="name">Param name to set (known value)</param>
        /// <param name="value"></param>
        public void SetParam(string name, object value)
        {
            // Goes through the virtual indexer, so subclasses such as RCParamGroup can rewrite the
            // name.
            this[name] = new RCParam(name, value);
        }

        /// <summary>
        /// Gets a parameter by name, which may be null.
        /// </summary>
        /// <param name="name">Param name</param>
        public RCParam GetParam(string name)
        {
            foreach (RCParam param in m_params)
            {
                // Names compare by exact, case-sensitive string equality; the first match wins.
                if (param.FullName == name)
                {
                    return param;
                }
            }
            return null;
        }

        public string GetFormatedParams(string format)
        {
            Regex r = new Regex(FORMAT_REGEX, RegexOptions.Compiled);
            string fstr = format;
            foreach (Match m in r.Matches(format))
            {
                // Tokens are lowercased, so "{Camera:INT}" matches a parameter whose friendly name
                // is "camera" and returns an int.
                string s = m.Value.ToLower();
                string[] typeSplit = s.Trim(new char[] { '{','}' }).Split(new char[] {':'});
                string paramType = typeSplit[0];
                string retType = "string";
                if (typeSplit.Length > 1)
                    retType = typeSplit[1];

                foreach (RCParam p in m_params)
                {
                    try
                    {
                        if (p.FriendlyName.ToLower() == paramType)
                        {
                            switch (retType)
                            {
                                case "int":
                                    // Replace swaps every occurrence of the token, so a repeated
                                    // token is filled in the first time it matches.
                                    fstr = fstr.Replace(m.Value, p.AsInt32.ToString());
                                    break;
                                case "string":
                                default:
                                    fstr = fstr.Replace(m.Value, p.AsString);
                                    break;
                            }
                        }
                    }
                    catch
                    {
                        // If conversion throws for any parameter, the token is replaced with an
                        // empty string; tokens matching no parameter stay in the output.
                        fstr = fstr.Replace(m.Value, string.Empty);
                    }
                }
            }
            return fstr;
        }
        /// <summary>
        /// Clears all parameters from the list
        /// </summary>
        public void ClearParams()
        {
            m_params = new RCParam[0];
        }

        /// <summary>
        /// Removes a parameter from the list
        /// </summary>
        /// <param name="name">The name of the parameter to remove. If
        /// parameter is not found, nothing happens.</param>
        public void RemoveParam(string name)
        {
            // A new array is built only when a match is found; otherwise m_params is left as it
            // is.
            List<RCParam> parameters = new List<RCParam>(m_params);
            foreach (RCParam param in parameters)
            {
                if (param.FullName == name)
                {
                    parameters.Remove(param);
                    m_params = parameters.ToArray();
                    break;
                }
            }
        }

        /// <summary>
        /// Used to modify the parameters in this object. If the parameter
        /// does not exist, it is added. If it does exist, it is replaced.
        /// </summary>
        /// <param name="name">Full name of parameter to modify</param>
        /// <returns>Value of named parameter</returns>
        public virtual RCParam this[string name]
        {
            get
            {
                foreach (RCParam param in m_params)
                {
                    if (param.FullName == name)
                    {
                        return param;
                    }
                }
                return null;
            }
            set
            {
                ParamNotNull(value);
                // The indexer name must equal the parameter's own FullName, so the stored key and
                // the name always agree.
                if (value.FullName != name)
                {
                    throw new ArgumentException("Incorrect name specified");
                }
                // Search existing parameters, update if one found
                for (int i = 0; i < m_params.Length; i++)
                {
                    if (m_params[i].FullName == name)
                    {
                        m_params[i] = value;
                        return;
                    }
                }
                // Not found, add it
                Array.Resize(ref m_params, m_params.Length + 1);
                m_params[m_params.Length - 1] = value;
            }
        }

        /// <summary>
        /// Checks for a parameter and returns the actual value
        /// otherwise, if the parameter could not be found,
        /// return the default value specified. The parameter
        /// must be a string parameter.
        /// </summary>
        /// <param name="name">Name of param to find</param>
        /// <param name="notExistValue">Default value to return (can be null)</param>
        /// <returns>Parameter value specified by 'name', or notExistValue if
        /// the value did not exist</returns>
        public string GetStringValue(string name, string notExistValue)
        {
            ParamNotNullOrEmpty(name);
            RCParam param = this[name];
            // A parameter of another type gives the default, the same as a missing one.
            if (param == null || !param.IsString)
            {
                return notExistValue;
            }
            return param.AsString;
        }

        /// <summary>
        /// Check for a parameter and returns the actual value if found
        /// otherwise, if the parameter could not be found,
        /// return the default value specified. The parameter
        /// must be an integer parameter.
        /// </summary>
        /// <param name="name">Name of parameter to find</param>
        /// <param name="notExistValue">Default value to return if not found</param>
        /// <returns>Parameter value specified by 'name', or notExistValue if
        /// the value did not exist</returns>
        public long GetIntegerValue(string name, long notExistValue)
        {
            ParamNotNullOrEmpty(name);
            RCParam param = this[name];
            // A parameter that is not an integer gives the default rather than an error.
            if (param == null || !param.IsInteger)
            {
                return notExistValue;
            }
            return param.AsInt64;
        }

        #region Enumeration support (IEnumerable)

        /// <summary>
        /// Enumerates the live array, so a replacement made during enumeration shows up.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_params.GetEnumerator();
        }

        /// <summary>
        /// Public Add lets collection initializer syntax fill the object; adding an existing name
        /// replaces it.
        /// </summary>
        public void Add(object item)
        {
            ParamNotNull(item);
            RCParam param = item as RCParam;
            if (param == null)
            {
                throw new ArgumentException("Item is of incorrect type for RCParamObject collection");
            }
            this[param.FullName] = param;
        }
        #endregion
    }
}
