namespace Galvoza.NetMedEx.Utility.Platform
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Unmanaged memory helpers. Strings are held as ANSI text in the global heap.
	/// </summary>
	public static class Mem
	{
		/// <summary>
		/// Copies the string into newly allocated unmanaged memory; release it with Free.
		/// </summary>
		public static IntPtr Alloc(string str)
		{
			return Marshal.StringToHGlobalAnsi(str);
		}

		/// <summary>
		/// Releases memory returned by Alloc.
		/// </summary>
		public static void Free(IntPtr ptr)
		{
			Marshal.FreeHGlobal(ptr);
		}

		/// <summary>
		/// Reads a null-terminated ANSI string.
		/// </summary>
		public static string ToString(IntPtr ptr)
		{
			return Marshal.PtrToStringAnsi(ptr);
		}

		/// <summary>
		/// Copies count bytes from unmanaged memory into dest at destOff.
		/// </summary>
		public static void Copy(IntPtr src, byte[] dest, int destOff, int count)
		{
			Marshal.Copy(src, dest, destOff, count);
		}

		/// <summary>
		/// Copies count bytes from src at srcOff into unmanaged memory.
		/// </summary>
		public static void Copy(byte[] src, int srcOff, IntPtr dest, int count)
		{
			Marshal.Copy(src, srcOff, dest, count);
		}
	}
}
