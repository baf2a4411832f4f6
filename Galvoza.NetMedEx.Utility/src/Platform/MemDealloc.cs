namespace Galvoza.NetMedEx.Utility.Platform
{
	using System;

	/// <summary>
	/// Defines an entity to free unmanaged memory.
	/// </summary>
	public delegate void MemDealloc(IntPtr ptr, object userParam);
}
