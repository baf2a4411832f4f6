namespace Galvoza.Core.Access
{
	/// <summary>
	/// AccResp implements a class that is returned from AccRouter
	/// after a AccCmd has been executed
	/// </summary>
	public class AccResp : AccBase
	{	
		/// <summary>
		/// Fixed message text for commands the router could not handle.
		/// </summary>
		public const string ACCRSP_UNHANDLED	= "Cannot handle command";	

		#region protected members
		private string m_message;
		private bool m_success;
		private bool m_fSourceStart;

		private AccCmd m_cmd;
		#endregion

		#region constructors
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">a short string response</param>
		/// <param name="command">the corresponding command object that generated
		/// this response</param>
		/// <param name="success">whether the command was successful</param>
		public AccResp (AccCmd command, bool success, string message):base (command.Name)
		{
			// command must not be null, because its Name is read in the base constructor call.
			m_message = message;
			m_success = success;
			m_cmd = command;
		}//END AccResp

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="fStartSource">whether the calling class needs to start
		/// the media pump itself</param>
		/// <param name="message">a short string response</param>
		/// <param name="command">the corresponding command object that generated
		/// this response</param>
		/// <param name="success">whether the command was successful</param>
		public AccResp (AccCmd command, bool success, bool fStartSource, string message):base (command.Name)
		{
			m_message = message;
			m_success = success;
			m_cmd = command;
			// Signals to the caller that it has to start the media source itself.
			m_fSourceStart = fStartSource;
		}//END AccResp

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="fStartSource">whether the calling class needs to start
		/// the media pump itself</param>
		/// <param name="command">the corresponding command object that generated
		/// this response</param>
		public AccResp (AccCmd command, bool fStartSource):this(command, true, fStartSource, null)
		{
		}//END AccResp

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="command">the corresponding command object that generated
		/// this response</param>
		public AccResp (AccCmd command):this(command, true, null)
		{
		}//END AccResp
		#endregion

		#region public functions
		public string Message
		{
			get
			{
				return m_message;
			}
		}//END Message

		public bool Success
		{
			get
			{
				return m_success;
			}
		}//END Success

		public bool StartRequired
		{
			get
			{
				return m_fSourceStart;
			}
		}//END StartRequired

		public AccCmd Command
		{
			get
			{
				return m_cmd;
			}
		}//END Command
		#endregion
	}//END class
}//END namespace
