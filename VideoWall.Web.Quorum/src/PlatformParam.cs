/*
 * One parameter of a platform command, mapped to the XML elements DisplayPrompt, CommandString,
 * ParamString, InputControlType and ValidationString, while Tag is left out. The parameterless
 * constructor, which XmlSerializer needs, leaves the type NotSet. The other constructors fill a
 * missing command and value with empty strings. Validate checks Value against the regular
 * expression in ValidationString.
 */
using System;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace VideoWall.Web.Quorum
{
    public class PlatformParam
    {
        private string m_prmDisplayName;
        private string m_prmCmd;
        private string m_prmValue;
        private ParamType m_prmType;
        private object m_prmTag;
        /// <summary>
        /// Null or empty means any value passes Validate.
        /// </summary>
        private string m_prmValidString;

        public PlatformParam()
        {
            m_prmType = ParamType.NotSet;
        }

        public PlatformParam(string prmName, ParamType prmType) : this(prmName, "", "", prmType)
        {

        }

        public PlatformParam(string prmName, string prmCmd, ParamType prmType) : this(prmName, prmCmd, "", prmType)
        {

        }

        public PlatformParam(string prmName, string prmCmd, string prmValue, ParamType prmType)
        {
            m_prmDisplayName = prmName;
            m_prmCmd = prmCmd;
            m_prmValue = prmValue;
            m_prmType = prmType;
        }

        /// <summary>
        /// Returns the display name and the value as a pair, for example {"Port", "8080"}.
        /// </summary>
        public string[] Params()
        {
            return new string[] { m_prmDisplayName, m_prmValue };
        } 


        /// <summary>
        /// Not serialised, so whatever a caller stores here is lost on an XML round trip.
        /// </summary>
        [XmlIgnore()]
        public object Tag
        {
            get { return this.m_prmTag; }
            set { this.m_prmTag = value; }
        }

        [XmlElement(ElementName = "DisplayPrompt")]
        public string DisplayName
        {
            get { return this.m_prmDisplayName; }
            set { this.m_prmDisplayName = value; }
        }

        [XmlElement(ElementName = "CommandString")]
        public string Command
        {
            get { return this.m_prmCmd; }
            set { this.m_prmCmd = value; }
        }

        [XmlElement(ElementName = "ParamString")]
        public string Value
        {
            get { return this.m_prmValue; }
            set { this.m_prmValue = value; }
        }

        [XmlElement(ElementName = "InputControlType")]
        public ParamType ParamType
        {
            get { return this.m_prmType; }
            set { this.m_prmType = value; }
        }
        
        [XmlElement(ElementName="ValidationString")]
        public string ValidationString 
        {
            get { return this.m_prmValidString; }
            set { this.m_prmValidString = value; }
        }


        /// <summary>
        /// The pattern is compiled on each call, and IsMatch finds a match anywhere in the value
        /// unless the pattern is anchored, so "\d+" accepts "a1".
        /// </summary>
        public bool Validate()
        {
            // If no string, return true....
            if (String.IsNullOrEmpty(m_prmValidString) == true)
            {
                return true;
            }

            // Compile a regular expression + match:
            try
            {
                Regex r = new Regex(m_prmValidString);
                return r.IsMatch(m_prmValue);
            }
            catch
            {
                // An invalid pattern or a null value makes Regex throw, and that is reported as a
                // failed validation.
                return false;
            }
        }
    }
}
