using System;

namespace Galvoza.NetMedEx.Utility
{
	#region ASSERT class
	/// <summary>
	/// used to implement internal asserts for strict programming
	/// </summary>
	public sealed class ASSERT
	{
		#region class interface
		/// <summary>
		/// performs an internal assert
		/// </summary>
		public static void IsTrue(bool test, string messageFormat, params object[] messageArgs)
		{
			// A failed check is passed to logging and does not return an error to the caller.
			if (!test)
				LOG.AssertException(messageFormat, messageArgs);
		}

		/// <summary>
		/// performs an internal assert
		/// </summary>
		public static void IsNull(object test, string messageFormat, params object[] messageArgs)
		{
			if (test != null)
				LOG.AssertException(messageFormat, messageArgs);
		}
		/// <summary>
		/// performs an internal assert
		/// </summary>
		public static void NotNull(object test, string messageFormat, params object[] messageArgs)
		{
			if (test == null)
				LOG.AssertException(messageFormat, messageArgs);
		}
		#endregion

		#region c'tor
		/// <summary>
		/// constructor; private to inhibit instantiation
		/// </summary>
		private ASSERT()
		{
			// Throwing here means no instance can be created, even through reflection, so only the
			// static checks are usable.
			throw new InvalidOperationException("Cannot instantiate this class");
		}
		#endregion
	}
	#endregion
}
