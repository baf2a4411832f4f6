namespace JaldeMex.Activate
{
	/// <summary>
	/// A named licence parameter (a Param row of the licence) handed to a partial licence.
	/// </summary>
	public sealed class RAParam
	{
		private string m_name;
		private string m_value;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">parameter name</param>
		/// <param name="value">parameter value</param>
		public RAParam(string name, string value)
		{
			m_name = name;
			m_value = value;
		}

		public string Name
		{
			get { return m_name; }
		}

		public string Value
		{
			get { return m_value; }
		}
	}
}
