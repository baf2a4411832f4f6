using System;
using System.Runtime.Serialization;

namespace Galvoza.NetMedEx.Utility
{
	/// <summary>
	/// Thrown when a SafeLock cannot be entered within its wait; the message names the wait that
	/// ran out.
	/// </summary>
	[Serializable]
	public class SafeLockException : Exception
	{
		/// <summary>
		/// Construct using a message and the wait that ran out.
		/// </summary>
		public SafeLockException(string message, TimeSpan timeout)
			: base(string.Format("{0} ({1})", message, timeout))
		{
		}

		/// <summary>
		/// Construct from serialized data, so the exception can cross a remoting boundary.
		/// </summary>
		protected SafeLockException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
