using System;
using System.Globalization;
using System.Threading;

namespace JaldeMex.CCTV
{
	/// <summary>
	/// Provides static methods used to handle and localize constant values.
	/// </summary>
	/// <remarks>
	/// All constant values are essentially 'dot-path' strings. To each
	/// constant is optionally appended a 'collection identifier' or a
	/// 'parameter type identifier', which identifies that the constant has
	/// a certain utility in its usage.
	/// <para/>
	/// In general, gets following pattern:
	/// <para/>
	/// [ROOT].[PATH].[FOR].[DESIRED].[WORD]
	/// <para/>
	/// Sometimes accompanied by an additional identifier:
	/// <para/>
	/// [ROOT].[PATH].[FOR].[DESIRED].[WORD].[COLLECTION]
	/// <para/>
	/// Or:
	/// <para/>
	/// [ROOT].[PATH].[FOR].[DESIRED].[WORD].[ARGUMENT]
	/// <para>
	/// As such, constants may be defined as parameters for the program or
	/// simple constants to simplify the code.
	/// </para>
	/// In addition to already defined constants, SDK users are free to create
	/// their own constants. However, SDK users must take note of the standard
	/// methodology used to publish their constants to ensure unique and valid
	/// constants. For more information regarding the usage of dot-path notation
	/// and how to define new constant values correctly, view information
	/// regarding <see cref="RCConstants"/>.
	/// <para/>
	/// This class also supports the process of localization. All user-facing
	/// strings in the SDKs which use these constants are expected to be
	/// localized. This class provides methods that can query a resource
	/// assembly given a constant value and return a localized string
	/// appropriate.
	/// <para/>
	/// The constant values hold the default representation of the strings they
	/// represent. They can be used as the English strings in a program if
	/// localization is not desired. The resource assembly is an optional build
	/// artifact and its language library should be deployed onto the system and
	/// referenced by software wanting to use PelviVel SDKs but would not like
	/// the strings to be hard-coded into the assemblies they use (e.g. for end
	/// user software).
	/// <para/>
	/// The default culture used in the strings are en-US.
	/// </remarks>
	/// <example>
	/// For example, the constant value given below:
	/// <code>
	/// PelviVel.Axis.OID.ChannelCount.String.Plural
	/// </code>
	/// </example>
	/// <example>
	/// This would be exactly equivalent to the string in the program as
	/// is currently.
	/// </example>
	public static class RCConstLookup
	{
		/// <summary>
		/// User for matching a constants plural representation.
		/// </summary>
		private const string Plural		= ".Plural";

		/// <summary>
		/// A list of strings representing commonly seen parameter types.
		/// </summary>
		private static string[] sm_paramTypes
			= new string[]
				{
					".String", ".Integer", ".TimeSpan", ".StringArray",
					".DateTime", ".Bool", ".Double", ".Days", ".ByteArray",
					".Image"
				};

		/// <summary>
		/// Gets the last token of a dot-path.
		/// </summary>
		/// <example>given 'PelviVel.Axis.Addr', this method will return 'Addr'.</example>
		/// <param name="input">The dot-path from which to get the last token.</param>
		/// <returns>The last token in the dot-path or NULL if it cannot be obtained.</returns>
		public static string GetLastToken(string input)
		{
			try
			{
				// RemoveEmptyEntries drops blanks from doubled, leading or trailing dots, so
				// "A..B." gives "A" and "B". An empty string gives no entries and returns null; a
				// null input throws and is caught, also giving null.
				string[] arr = input.Split(new string[] { "." },
					StringSplitOptions.RemoveEmptyEntries);

				if (arr.Length >= 1)
					return arr[arr.Length - 1];
			}
			catch { }

			return null;
		}

		/// <summary>
		/// Removes the last element of a dot-path.
		/// </summary>
		/// <param name="input">The dot-path from which to remove the last element.</param>
		/// <returns>The resulting string or NULL if it cannot be obtained.</returns>
		/// <example>
		/// For example, "PelviVel.Axis.Addr" would be PelviVel.Axis.
		/// </example>
		public static string RemoveLastToken(string input)
		{
			try
			{
				// With a single token such as "Addr", the lengths are equal and null is returned.
				// PrivGetLocalized relies on that null to end its truncation loop.
				string last = GetLastToken(input);

				// Count 1 is for '.' character as well, don't remove one more
				// char then!
				if ((last != null) && (input.Length > last.Length))
					return input.Substring(0, input.Length - last.Length - 1);
			}
			catch { }

			return null;
		}

		/// <summary>
		/// Prepares a constant value so it can be used as a resource name.
		/// </summary>
		/// <param name="constantValue">The constant value to be prepared.</param>
		/// <returns>
		/// The resource name which can be used to lookup the constant in a
		/// resource file.
		/// </returns>
		public static string MakeResourceName(string constantValue)
		{
			// Resource names use underscores in place of dots, so "PelviVel.Axis.Addr" becomes
			// "PelviVel_Axis_Addr". A null argument throws here.
			return constantValue.Replace(".", "_");
		}

		/////////////////////////////////////////////////////
		// The following methods determine if a given constant represents a
		// parameter type
		/////////////////////////////////////////////////////

		/// <summary>
		/// Determines if the string is a parameter name string.
		/// </summary>
		/// <param name="input">The string to be determined.</param>
		/// <returns>
		/// True if the string is a parameter name string. False otherwise.
		/// </returns>
		private static bool IsParamName(string input)
		{
			foreach (string arg in sm_paramTypes)
			{
				// Any single match is enough, so the order of sm_paramTypes does not matter.
				// ".StringArray" does not end with ".String", so both entries are needed.
				if (input.EndsWith(arg))
					return true;
			}

			return false;
		}

		/////////////////////////////////////////////////////
		// The following methods determine the IDENTITY of constants.
		// In other words, do they end with a certain identifier or not
		/////////////////////////////////////////////////////

		/// <summary>
		/// Determines if the string is a plural constant.
		/// </summary>
		/// <param name="input">The string to be determined.</param>
		/// <returns>True if the string is a plural constant. False otherwise.</returns>
		private static bool IsPlural(string input)
		{
			return input.EndsWith(Plural);
		}

		/////////////////////////////////////////////////////
		// The following methods that provide localization support
		/////////////////////////////////////////////////////

		/// <summary>
		/// Localizes a constant.
		/// </summary>
		/// <param name="constantValue">
		/// The constant value that needs to be localized.
		/// </param>
		/// <returns>
		/// The localized string or the dot path name if it couldnt be
		/// localized.
		/// </returns>
		public static string GetLocalized(string constantValue)
		{
			return PrivGetLocalized(constantValue, false);
		}

		/// <summary>
		/// Localizes a constant, appropriates for plurals.
		/// </summary>
		/// <param name="constantValue">
		/// The constant value that needs to be localized.
		/// </param>
		/// <returns>
		/// The localized string or the dot path name if it couldnt be
		/// localized.
		/// </returns>
		public static string GetLocalizedPlural(string constantValue)
		{
			// Appending ".Plural" makes the plural key the first one tried. Truncation then falls
			// back to the singular form, so "X.Y" tries "X.Y.Plural", then "X.Y", then "X".
			return PrivGetLocalized(constantValue + Plural, false);
		}

		/// <summary>
		/// Strictly localizes a constant, without truncation or iteration beyond <see cref="RCConstLookup"/>
		/// </summary>
		/// <param name="constantValue">
		/// The constant value that needs to be localized.
		/// </param>
		/// <returns>
		/// The localized string or NULL if the constant cannot be exaclty localized by <see cref="RCConstLookup"/>
		/// </returns>
		public static string GetLocalizedExact(string constantValue)
		{
			return PrivGetLocalized(constantValue, true);
		}

		/// <summary>
		/// Implements the localization algorithm.
		/// </summary>
		/// <remarks>
		/// ConstLookup first tries to find localization for the exact provided
		/// string. If this is not the case, it continues to truncate parts of
		/// the original constant value to try and find localization for the
		/// sub-constant string.
		/// </remarks>
		/// <param name="constantValue">
		/// The constant value that needs to be localized.
		/// </param>
		/// <param name="findExact">
		/// True if exact localization is to be performed. False if truncation
		/// of the constant value is allowed to attempt localization.
		/// </param>
		/// <returns>
		/// The localized string or NULL if the constant cannot be exaclty localized by <see cref="RCConstLookup"/>
		/// </returns>
		private static string PrivGetLocalized(string constantValue, bool findExact)
		{
			string input;
			string resName;
			string rv, temp;

			try
			{
				input = constantValue;

				// Try and find localize starting from most end-specific
				// sub-constant
				for ( ; !string.IsNullOrEmpty(input); )
				{
					resName = MakeResourceName(input);

					if (null != resName)
					{
						// Set the right culture before lookup
						if (Thread.CurrentThread.CurrentUICulture
						    != CultureInfo.CurrentCulture)
						{
							// This changes the UI culture of the calling thread, and the change
							// stays after the call returns. GetString with no culture argument
							// looks up CurrentUICulture.
							Thread.CurrentThread.CurrentUICulture
								= CultureInfo.CurrentCulture;
						}

						// GetString returns null when no culture in the fallback chain holds the
						// name, and the loop then shortens the key.
						temp = JaldeMex.CCTV.ConstRes.ResourceManager
							.GetString(resName);

						if (temp != null)
						{
							return temp;
						}
					}

					// Didnt work, if no need for exact, shorten constant and
					// continue
					if (!findExact)
						input = RemoveLastToken(input);
					else
						break;
				}
			}
			catch { }

			// Exact mode returns null without logging and without the last-token fallback.
			if (findExact)
				return null;

			// So localization failed, now fall back to the last token of the
			// constant value
			LOG.INFO(true, "Unable to localize constant string {0}",
				new object[] { constantValue });

			try
			{
				input = constantValue;

				// The plural suffix and then a parameter-type suffix are stripped, so both
				// "A.Count.String" and "A.Count.String.Plural" fall back to "Count".
				if (IsPlural(input))
					input = RemoveLastToken(input);
				if (IsParamName(input))
					input = RemoveLastToken(input);

				temp = RCConstLookup.GetLastToken(input);

				if (!string.IsNullOrEmpty(temp))
				{
					rv = temp;
					return rv;
				}
			}
			catch { }

			// Still unable to do localize, return original string at least
			return constantValue;
		}

		#region Device constant names used by the net-device drivers

		/// <summary>
		/// Device state names (RCDevConst.States).
		/// </summary>
		public static class StateNames
		{
			public const string Connected = RCDevConst.States.Connected;
			public const string Running = RCDevConst.States.Running;
		}

		/// <summary>
		/// Device event names (RCDevConst.Events).
		/// </summary>
		public static class DeviceEventNames
		{
			public const string CommsLost = RCDevConst.Events.CommsLost;
			public const string CommsRestored = RCDevConst.Events.CommsRestored;
			public const string MotionDetection = RCDevConst.Events.MotionDetection;
			public const string MotionStopped = RCDevConst.Events.MotionStopped;
			public const string TriggerAlarm = RCDevConst.Events.TriggerAlarm;
			public const string VideoLost = RCDevConst.Events.VideoLost;
			public const string VideoRestored = RCDevConst.Events.VideoRestored;
		}

		/// <summary>
		/// Device parameter names (RCDevConst.Params).
		/// </summary>
		public static class ParameterNames
		{
			public const string ConfigUrl = RCDevConst.Params.ConfigUrl;
			public const string Username = RCDevConst.Params.LoginName;
			public const string Password = RCDevConst.Params.LoginPass;
		}

		/// <summary>
		/// Device type names (RCDevConst.Types).
		/// </summary>
		public static class DeviceTypeNames
		{
			public const string Camera = RCDevConst.Types.Camera;
		}

		/// <summary>
		/// Device descriptions (RCDevConst.Descriptions).
		/// </summary>
		public static class Descriptions
		{
			public const string Encoder = RCDevConst.Descriptions.Encoder;
			public const string Input = RCDevConst.Descriptions.Input;
		}

		#endregion
	}
}
