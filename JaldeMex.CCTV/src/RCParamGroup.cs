using System;
using System.Text.RegularExpressions;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Implements group access by wrapping an RCParamObject and
    /// providing some extra helper methods. This is intended for
    /// provider/consumer state exchange using generated group IDs.
    /// </summary>
    [Serializable]
    public class RCParamGroup : RCParamObject
    {
        /// <summary>
        /// baseRoot is inserted into the pattern without escaping, so dots and other regex
        /// characters in it act as regex syntax.
        /// </summary>
        private const string RegexGroupIdParamFormat =
            "^(?<baseRoot>{0})\\.(?<groupId>[a-zA-Z0-9]*)\\.(?<type>String)$";
        /// <summary>
        /// The type part matches an uppercase letter followed by any letters or digits, so a
        /// longer type name such as "String" matches.
        /// </summary>
        private const string RegexParamInGroupFormat =
            "^(?<baseRoot>{0})\\.(?<groupId>{1})\\.(?<name>([a-zA-Z0-9]*\\.)*[a-zA-Z0-9]*)\\.(?<type>[A-Z][a-zA-Z0-9]*)$";

        /// <summary>
        /// Gets if the completely qualified parameter name matches the specified group ID
        /// </summary>
        /// <param name="baseRoot">Base namespace root name</param>
        /// <param name="paramName">Fully String parameter name</param>
        /// <returns></returns>
        public static bool IsGroupIdParam(string baseRoot, string paramName)
        {
            ParamNotNullOrEmpty(baseRoot);
            ParamNotNullOrEmpty(paramName);

            Regex r = new Regex(String.Format(RegexGroupIdParamFormat, baseRoot));
            return r.IsMatch(paramName);
        }
        /// <summary>
        /// Gets if the specified param name is within the specified namespace
        /// </summary>
        /// <param name="baseRoot">Base namespace root</param>
        /// <param name="groupId">Group ID (namespace)</param>
        /// <param name="paramName">Param to test for</param>
        /// <returns></returns>
        public static bool IsParamInGroup(string baseRoot, string groupId, string paramName)
        {
            ParamNotNullOrEmpty(baseRoot);
            ParamNotNullOrEmpty(groupId);
            ParamNotNullOrEmpty(paramName);

            Regex r = new Regex(String.Format(RegexParamInGroupFormat, baseRoot, groupId));
            return r.IsMatch(paramName);
        }

        /// <summary>
        /// Gets the root namespace of the specified group ID
        /// </summary>
        /// <param name="baseRoot">Base root namespace</param>
        /// <param name="groupId">Group ID</param>
        public static string MakeGroupRoot(string baseRoot, string groupId)
        {
            ParamNotNullOrEmpty(baseRoot);
            ParamNotNullOrEmpty(groupId);
            // Trims surrounding dots so "a." and "g" give "a.g."; the trailing dot lets prefix
            // checks avoid matching a longer group ID.
            return baseRoot.Trim('.') + '.' + groupId.Trim('.') + '.';
        }
        /// <summary>
        /// Makes a parameter name for getting the group ID with the
        /// specified base root. Form:
        /// root."groupId".String
        /// </summary>
        /// <param name="baseRoot"></param>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public static string MakeGroupIdParam(string baseRoot, string groupId)
        {
            ParamNotNullOrEmpty(baseRoot);
            ParamNotNullOrEmpty(groupId);
            return RCParam.NamespacedParamName(baseRoot, groupId, "String");
        }
        /// <summary>
        /// Creates a parameter name with the correct name and group
        /// </summary>
        /// <param name="baseRoot">Name root (not including group ID)</param>
        /// <param name="groupId">Group ID to associate</param>
        /// <param name="paramName">Friendly parameter name</param>
        /// <returns></returns>
        public static string MakeGroupParamName(string baseRoot, string groupId, string paramName)
        {
            ParamNotNullOrEmpty(baseRoot);
            ParamNotNullOrEmpty(groupId);
            ParamNotNullOrEmpty(paramName);
            return RCParam.NamespacedParamName(MakeGroupRoot(baseRoot, groupId), paramName);
        }
        string m_groupId;
        string m_baseRoot;

        public RCParamGroup(string baseRoot, string name)
        {
            ParamNotNullOrEmpty(baseRoot);
            ParamNotNullOrEmpty(name);

            m_baseRoot = baseRoot;
            // A new group gets a fresh 32-character hex ID, which fits the [a-zA-Z0-9]* group ID
            // pattern.
            m_groupId = GetNewID();
            SetGroupIdParam();
            SetGroupNameParam(name);
        }

        /// <summary>
        /// Arguments are not validated; a null parameters array throws on the loop.
        /// </summary>
        public RCParamGroup(string baseRoot, string groupId, RCParam[] parameters)
        {
            m_baseRoot = baseRoot;
            m_groupId = groupId;
            foreach (RCParam p in parameters)
            {
                // Goes through the overridden indexer, so names without the group root are moved
                // into this group.
                this[p.FullName] = p;
            }
            // The ID parameter is set last so it overwrites any ID parameter in the input.
            SetGroupIdParam();
        }

        void SetGroupIdParam()
        {
            string groupIdName = MakeGroupIdParam(m_baseRoot, m_groupId);
            RCParam idParam = new RCParam(groupIdName, m_groupId);
            // The indexer override decides how this name is stored.
            this[idParam.FullName] = idParam;
        }

        void SetGroupNameParam(string name)
        {
            // This name sits outside the group root, so the indexer setter rewrites it under the
            // group root.
            RCParam nameParam = new RCParam("PelviVel.Param.ParamGroupName.String", name);
            this[nameParam.FullName] = nameParam;
        }

        /// <summary>
        /// Gets the GroupID associated with this state group.
        /// </summary>
        public string ParamGroupID
        {
            get { return m_groupId; }
        }

        /// <summary>
        /// Gets the user friendly name applied to this state
        /// group during construction. If none was specified, then
        /// it will return null regardless of internal state.
        /// </summary>
        public string ParamGroupName
        {
            get
            {
                // This lookup also goes through the override and is qualified the same way as in
                // SetGroupNameParam.
                RCParam r = this["PelviVel.Param.ParamGroupName.String"];
                if (r == null)
                {
                    return null;
                }
                return r.AsString;
            }
        }

        /// <summary>
        /// Gets the namespace used to create the parameters
        /// within this group.
        /// </summary>
        public string ParamGroupRoot
        {
            get
            {
                return MakeGroupRoot(m_baseRoot, m_groupId);
            }
        }

        /// <summary>
        /// Gets the specified item from the named group.
        /// If the name is full specified, the group ID must
        /// match this instance. If not, then the friendly name
        /// is used to create the fully qualified name.
        /// </summary>
        /// <param name="name">Item to get</param>
        /// <returns>Item value, or null if it was not found</returns>
        public override RCParam this[string name]
        {
            get
            {
                // Names already under this group's root are used as given; any other name is
                // treated as friendly and qualified.
                if (name.StartsWith(ParamGroupRoot))
                {
                    return base[name];
                }
                name = MakeGroupParamName(m_baseRoot, m_groupId, name);
                return base[name];
            }
            set
            {
                ParamNotNull(value);
                ParamNotNullOrEmpty(name);
                // Support reflection (no auto-namespace)
                if (name.StartsWith(ParamGroupRoot))
                {
                    base[name] = value;
                    return;
                }
                // Friendly name was provided
                name = MakeGroupParamName(m_baseRoot, m_groupId, name);
                // Friendly names are rebuilt from the serialized value under the qualified name,
                // so the stored parameter's FullName matches the key the base indexer checks.
                RCParam nValue = RCParam.FromStringPair(name, value.SerializeValue());
                base[name] = nValue;
            }
        }
    }
}
