using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VideoWall.Web.Quorum
{
    public class PlatformInfo
    {
        public PlatformInfo()
        {
        }

        public PlatformInfo(string name, string targetFormat)
        {
            m_name = name;
            m_targetFormat = targetFormat;
        }

        /// <summary>
        /// Constructs a new Platform Info object 
        /// This constructor would be used if we have all parameters specified already.
        /// If we want to populate parameters incrementally, use another constructor with no params,
        /// add platform params incrementally using AddAParam method...
        /// and lastly get target string using the GetTargetString() method
        /// </summary>
        public PlatformInfo(string name, string targetFormat, List<PlatformParam> inPrms, List<PlatformParam> devPrms)
        {
            m_name = name;
            m_targetFormat = targetFormat;
            m_inputParams = inPrms;
            m_deviceParams = devPrms;
        }

        public PlatformInfo(string name, string targetFormat, PlatformParam[] inPrms, PlatformParam[] devPrms)
        {
            m_name = name;
            m_targetFormat = targetFormat;
            m_inputParams = new List<PlatformParam>(inPrms);
            m_deviceParams = new List<PlatformParam>(devPrms);
        }

        #region Format and String Generator Member Functions

        /// <summary>
        /// Format String Generator
        /// </summary>
        private string GenerateTargetString(string formatString, params string[] args)
        {
            string returnString = null;

            //try and format the string if the format string does not match the
            // input params then the format function throws an error
            try
            {
                returnString = String.Format(formatString, args);
            }
            catch (FormatException)
            {
                string argsString = "";
                foreach (string input in args)
                {
                    argsString += input + " ";
                }
                throw new PlatformInfoException(String.Format("Error: Formating error when generating target string from: "
                    + "Format String: {0}: when supplied with {1}.", formatString, argsString));
            }
            catch (Exception)
            {
                throw new PlatformInfoException(String.Format("Error: Unexpected exception while generating target String from: "
                    + "Format String: {0}", formatString));
            }
            return returnString;
        }

        /// <summary>
        /// The method to collect the params out of the param list
        /// </summary>
        /// <returns>
        /// A string containing the resultant target string for this platform. 
        /// throws PlatformInfoException - when the target format param count does not match the input param count,
        /// or on any other error while building the string
        /// </returns>
        public string GetTargetString()
        {
            string returnString = null;

            try
            {
                //collect all the input param Values
                List<string> inputValues = new List<string>();

                foreach (PlatformParam param in m_inputParams)
                {
                    //so if the param is not null and is not empty string line
                    if (!String.IsNullOrEmpty(param.Command))
                    {
                        inputValues.Add(param.Command);
                    }

                    if (!String.IsNullOrEmpty(param.Value))
                    {
                        inputValues.Add(param.Value);
                    }
                }

                //now format the target string
                returnString = GenerateTargetString(m_targetFormat, inputValues.ToArray());
            }
            catch (PlatformInfoException err)
            {
                throw err;
            }
            catch (Exception err)
            {
                throw new PlatformInfoException(String.Format("Error: Unexpected Exception: {0}", err.ToString()));
            }

            return returnString;
        }


        #endregion

        #region Setter Member Functions

        /// <summary>
        /// Adds a param to the list of params.
        /// </summary>
        /// <param name="name">The display name of the param</param>
        /// <param name="param">The Validation format of the param</param>
        /// <param name="paramType">The Type of the param</param>
        public void AddAParam(string name, string param, ParamType paramType)
        {
            //the last value is empty string as the string is not known yet.
            m_inputParams.Add(new PlatformParam(name, "", "", paramType) { ValidationString = param });
        }

        /// <summary>
        /// -Method to return the
        /// 	  - list of Input Params that must be given for this platform
        /// </summary>
		public string[] GetParams()
		{
			string[] paramArray = new string[m_inputParams.Count];

			int count = 0;
			foreach (PlatformParam param in m_inputParams)
			{
				paramArray[count++] = param.DisplayName;
			}
			return paramArray;
		}
		
		public PlatformParam[] GetParamArray()
		{	
			List<PlatformParam> allParams = new List<PlatformParam>(m_inputParams);
			allParams.AddRange(m_deviceParams);

			return allParams.ToArray();
		}

        /// <summary>
        /// Gets the value of the named param, or an empty string if there is none
        /// </summary>
        /// <returns></returns>
        public string GetParamValue(string name)
        {
            foreach (PlatformParam param in m_inputParams)
            {
                if (param.DisplayName == name)
                {
                    return param.Value;
                }
            }

            // not in input parameters - so the desired parameters must be under device
            // params
            foreach (PlatformParam param in m_deviceParams)
            {
                if (param.DisplayName == name)
                {
                    return param.Value;
                }
            }

            //if still not found return empty string
            return "";
        }


		public PlatformParam GetParam(string name)
		{
			foreach (PlatformParam param in m_inputParams)
			{
				if (param.DisplayName == name)
				{
					return param;
				}
			}

			// not in input parameters - so the desired parameters must be under device
			// params
			foreach (PlatformParam param in m_deviceParams)
			{
				if (param.DisplayName == name)
				{
					return param;
				}
			}

			//if still not found return null
			return null;
		}
		
		public bool HasParam(string name)
		{
			foreach (PlatformParam param in m_inputParams)
			{
				if (param.DisplayName == name)
				{
					return true;
				}
			}

			// not in input parameters - so the desired parameters must be under device
			// params
			foreach (PlatformParam param in m_deviceParams)
			{
				if (param.DisplayName == name)
				{
					return true;
				}
			}

			//if still not found return false
			return false;
		}
		
		public bool IsParamValid(string name)
		{
			foreach (PlatformParam param in m_inputParams)
			{
				if (param.DisplayName == name)
				{
					return param.Validate();
				}
			}

			// not in input parameters - so the desired parameters must be under device
			// params
			foreach (PlatformParam param in m_deviceParams)
			{
				if (param.DisplayName == name)
				{
					return param.Validate();
				}
			}

			//if still false return false
			return false;
		}
        #endregion Setter Member Functions

        #region  Modification Getters and Setter members

        /// <summary>
        /// Get or set the platform name
        /// </summary>
        [XmlElement(ElementName = "PlatformName")]
        public string PlatformName
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// Get or set the target string format
        /// </summary>
        [XmlElement(ElementName = "TargetStringFormat")]
        public string TargetStringFormat
        {
            get { return m_targetFormat; }
            set { m_targetFormat = value; }
        }

        /// <summary>
        /// Set the Input Param list 
        /// </summary>
        [XmlElement(ElementName = "InputParameter")]
        public List<PlatformParam> InputParameters
        {
            get { return m_inputParams; }
            set { m_inputParams = value;  }
        }
                
        /// <summary>
        /// Set the Device Param list 
        /// </summary>
        [XmlElement(ElementName = "DeviceParameter")]
        public List<PlatformParam> DeviceParameters
        {
            get { return m_deviceParams; }
            set { m_deviceParams = value;  }
        }
                
        #endregion Modification Getters and Setter members
                

        public string GetPlatformString()
        {
            return m_name;
        }

        List<PlatformParam> m_inputParams = new List<PlatformParam>();
        List<PlatformParam> m_deviceParams = new List<PlatformParam>();

        string m_name;
        string m_targetFormat;
    } 

}//eon
