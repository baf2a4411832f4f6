/*
 * Attribute carrying layout settings for a member: an array element type, the array length given
 * either as a fixed count or as the name of another member, and a byte order. Every constructor
 * defaults to big-endian except the one that takes the order explicitly. Options a constructor
 * does not take are left as null, an empty string or zero.
 */
using System;

namespace Galvoza.Core.Messaging
{
    public class NetworkLayoutAttrib : Attribute
    {
        private Type                    m_arrayType;
        private string                  m_arrayCountName;
        private uint                    m_arrayCount;
        private Galvoza.Core.Messaging.LayoutOrder        m_endiness;

        public Type ArrayType { get { return m_arrayType; }}
        public string ArrayCountName { get { return m_arrayCountName; }}
        /// <summary>
        /// ArrayCount is the only settable property, so a fixed count can also be supplied as a
        /// named argument where the attribute is applied.
        /// </summary>
        public uint ArrayCount { get { return m_arrayCount; } set { m_arrayCount = value; }}
        public Galvoza.Core.Messaging.LayoutOrder Endiness { get { return m_endiness; }}

        public NetworkLayoutAttrib ()
        {
            m_arrayType = null;
            m_arrayCountName = "";
            m_arrayCount = 0;
            m_endiness = Galvoza.Core.Messaging.LayoutOrder.BIG_ENDIAN;
        }
        public NetworkLayoutAttrib (LayoutOrder endiness)
        {
            m_arrayType = null;
            m_arrayCountName = "";
            m_arrayCount = 0;
            m_endiness = endiness;
        }
        /// <summary>
        /// Here the count comes from a member named by countName, and ArrayCount stays 0.
        /// </summary>
        public NetworkLayoutAttrib (Type arrayType, string countName)
        {
            m_arrayType = arrayType;
            m_arrayCountName = countName;
            m_arrayCount = 0;
            m_endiness = Galvoza.Core.Messaging.LayoutOrder.BIG_ENDIAN;
        }
        /// <summary>
        /// Here the element count is fixed, and ArrayCountName is left empty.
        /// </summary>
        public NetworkLayoutAttrib (Type arrayType, uint count)
        {
            m_arrayType = arrayType;
            m_arrayCountName = "";
            m_arrayCount = count;
            m_endiness = Galvoza.Core.Messaging.LayoutOrder.BIG_ENDIAN;
        }
    }
}
