using System;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// Marks whether a constant holds text that may be localized. Names that are stored or
    /// compared, such as the name root and licence product names, carry RCLocalizable(false).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RCLocalizableAttribute : Attribute
    {
        bool m_localizable;

        public RCLocalizableAttribute(bool localizable)
        {
            m_localizable = localizable;
        }

        /// <summary>
        /// Gets if the marked text may be localized.
        /// </summary>
        public bool Localizable
        {
            get { return m_localizable; }
        }
    }
}
