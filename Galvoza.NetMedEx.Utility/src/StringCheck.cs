using System;

namespace Galvoza.NetMedEx.Utility
{
	/// <summary>
	/// Checks on the form of strings. A failed check throws an ArgumentException.
	/// </summary>
	public static class StringCheck
	{
		/// <summary>
		/// Passes for a non-empty string of letters and digits that starts with a letter.
		/// </summary>
		public static void AlphaNumAlphaStart(string value)
		{
			ParamCheck.NotNullOrEmpty(value);
			if (!char.IsLetter(value[0]))
				LOG.ArgumentException("'{0}' must start with a letter", value);
			foreach (char c in value)
			{
				if (!char.IsLetterOrDigit(c))
					LOG.ArgumentException("'{0}' must hold only letters and digits", value);
			}
		}
	}
}
