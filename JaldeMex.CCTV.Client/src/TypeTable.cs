namespace JaldeMex.CCTV
{
	#region References

	using System;
	using System.Collections.Generic;

	#endregion

	#region TypeTable

	/// <summary>
	/// A string to Type dictionary.
	/// </summary>
	internal sealed class TypeTable : Dictionary<string, Type>
	{
		/// <summary>
		/// Adds nothing to the base dictionary; keys use default string comparison.
		/// </summary>
		public TypeTable() : base() { /* Intentionally blank */}
	}

	#endregion
}
