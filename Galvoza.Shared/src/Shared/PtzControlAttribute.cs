/*
 * Tags a method with control names; several may be stacked on one method, and overrides don't
 * inherit them.
 */
using System;


namespace Galvoza.Shared
{
    //
    // Allows multiple controls to be attached to a method.
    //
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
    public sealed class PtzControlAttribute : Attribute
    {
        private string m_name;

        public PtzControlAttribute(string name)
        {
            // A null or empty name leaves the field null, so ControlName returns null.
            if (name != null && name != String.Empty)
                m_name = name;
        }

        public string ControlName
        {
            get { return m_name; }
        }
    }
}
