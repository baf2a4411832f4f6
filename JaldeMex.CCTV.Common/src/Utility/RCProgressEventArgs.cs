using System;

using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.Utility
{
	/// <summary>
	/// Provides event data for a progress event source.
	/// </summary>
	/// <seealso cref="RCProgressCallback"/>
	public class RCProgressEventArgs : EventArgs
	{
		/// <summary>
		/// Constructs using the specified parameters.
		/// </summary>
		/// <param name="progress">Progress object.</param>
		/// <param name="userParam">User-defined event data.</param>
		public RCProgressEventArgs(RCProgress progress, object userParam)
			: this(progress, userParam, false)
		{
		}

		/// <summary>
		/// Constructs using the specified parameters.
		/// </summary>
		/// <param name="progress">Progress object.</param>
		/// <param name="userParam">User-defined event data.</param>
		/// <param name="isComplete">Indicating whether this is the progress event which indicates progress has ended.</param>
		public RCProgressEventArgs(RCProgress progress, object userParam, bool isComplete)
		{
			ParamCheck.NotNull(progress);
			m_progress = progress;
			m_userParam = userParam;
			m_isComplete = isComplete;
		}

		/// <summary>
		/// Gets whether progress has completed.
		/// </summary>
		public bool IsComplete { get { return m_isComplete; } }

		/// <summary>
		/// Gets or sets whether progress completed without exception.
		/// </summary>
		/// <remarks>
		/// Only checked if <see cref="IsComplete"/> is <see langword="true" />.  Setting this value forces an end on this progress event.
		/// </remarks>
		public bool Success { get { return IsComplete && m_success; } set { m_success = value; m_isComplete = true; } }

		/// <summary>
		/// Gets the progress object.
		/// </summary>
		public RCProgress Progress { get { return m_progress; } }

		/// <summary>
		/// User-defined event data.
		/// </summary>
		public object UserParam { get { return m_userParam; } }

		/// <summary>
		/// Gets or sets the optional exception that caused a progress event to complete.
		/// </summary>
		public Exception Exception { get { return m_exception; } set { m_exception = value; } }

		private RCProgress m_progress;		
		private object m_userParam;
		private Exception m_exception;
		private bool m_isComplete;
		private bool m_success = true;
	}
}
