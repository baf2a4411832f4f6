/*
 * Holds one device configuration parameter: prompt text, tab position, required flag, a default
 * parameter value and an optional array of choices, all fixed at construction but mostly
 * changeable through setters afterwards.
 */
using System;
using JaldeMex.CCTV;

namespace JaldeMex.CCTV
{

	/// <summary>
	/// Publically accessible datatype for representing device configuration parameter objects.
	/// </summary>
	[Serializable]
	public class RCDevConfParam
	{
		public string Prompt
		{
			get { return m_prompt; }
			set { m_prompt = value; }
		}
		
		public int TabIndex
		{
			get { return m_tabIndex; }
			set { m_tabIndex = value; }
		}
		
		public RCParam DefaultParam
		{
			get { return m_parameter; }
			set { m_parameter = value; }
		}

		public bool Required
		{
			get { return m_required; }
			set { m_required = value; }
		}

		/// <summary>
		/// Type is not stored; it is read from whatever DefaultParam currently holds, so assigning
		/// DefaultParam changes it too.
		/// </summary>
		public string Type { get { return m_parameter.Type; } }

		public string[] Options { get { return m_options; } }

		public RCDevConfParam(string device, string prompt, int tabIndex, bool required, RCParam defaultParm, string[] options)
		{
			m_device = device;
			// Only the constructor localizes the prompt; a value assigned later through Prompt is
			// stored as given.
			m_prompt = RCConstLookup.GetLocalized( prompt );
			m_tabIndex = tabIndex;
			m_required = required;
			m_parameter = defaultParm;
			m_options = options;
		}


		private string m_device;
		private string m_prompt;
		private int m_tabIndex;
		private bool m_required;
		private RCParam m_parameter;
		private string [] m_options;
	}

}
