using System;
using System.Runtime.Serialization;

namespace Galvoza.NetMedEx.Utility
{
	/// <summary>
	/// Thrown when an internal assert fails (see ASSERT and the LOG classes).
	/// </summary>
	[Serializable]
	public class AssertException : Exception
	{
		/// <summary>
		/// Construct using a message
		/// </summary>
		public AssertException(string message) : base(message)
		{
		}

		/// <summary>
		/// Construct from serialized data, so the exception can cross a remoting boundary.
		/// </summary>
		protected AssertException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
