using System;

namespace JaldeMex.CCTV
{
    [Serializable]
    public class RCRecGroup
    {
        private String m_name;
        private RCRecMode m_mode;

        /// <summary>
        /// Recording group name.
        /// </summary>
        public String Name
        {
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// Recording mode the group is operating in.
        /// </summary>
        public RCRecMode OperationMode
        {
            get
            {
                return m_mode;
            }
        }

        /// <summary>
        /// Constructor to define a recording gorup in a particular mode
        /// </summary>
        /// <param name="name">Name of the recording group</param>
        /// <param name="mode">Operating mode of the recording group.</param>
        public RCRecGroup(String name, RCRecMode mode)
        {
            m_name = name;
            m_mode = mode;
        }

        public override string ToString()
        {
            // A null name prints as an empty string before the mode text.
            return this.Name + " (" + RCRecPartition.GetRecModeName(this.OperationMode) + ")";
        }

        public override int GetHashCode()
        {
            // The hash uses both name and mode, matching the two fields Equals compares. A null
            // name concatenates as empty.
            String s = this.m_name + this.m_mode.ToString();
            return s.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            RCRecGroup rhsObj = obj as RCRecGroup;
            if (rhsObj == null)
            {
                return false;
            }
            // Names are compared by value with the string operator, so two null names count as
            // equal.
            if (rhsObj.Name != this.Name || rhsObj.OperationMode != this.OperationMode)
            {
                return false;
            }
            return true;
        }
    }
}
