/*
 * Attribute that only stores a name and a type name, both given at construction and exposed
 * read-only.
 */
using System;

namespace Galvoza.Core.Messaging
{
    public class ObjectLayoutAttrib : Attribute
    {
        private string m_name;
        private string m_typeName;

        public string Name { get { return m_name; }}
        public string TypeName { get { return m_typeName; }}

        public ObjectLayoutAttrib (string name, string typeName)
        {
            m_name = name;
            m_typeName = typeName;
        }
    }
}
