using System;
using System.IO;

namespace Galvoza.NetMedEx.Utility
{
	/// <summary>
	/// Bit-field, byte-order and system helpers.
	/// 
	/// Bit fields count from the least significant bit: GetValue(6, 2, b) reads bits 6 and 7 of b.
	/// Network byte order is big-endian.
	/// </summary>
	public static class Sys
	{
		#region Bit fields

		/// <summary>
		/// Mask of count bits starting at bit start.
		/// </summary>
		private static ulong Mask(int start, int count)
		{
			return ((count >= 64) ? ulong.MaxValue : ((1UL << count) - 1)) << start;
		}

		private static ulong Get(int start, int count, ulong value)
		{
			return (value & Mask(start, count)) >> start;
		}

		private static ulong Set(int start, int count, ulong value, ulong target)
		{
			ulong mask = Mask(start, count);
			return (target & ~mask) | ((value << start) & mask);
		}

		public static byte GetValue(int start, int count, byte value) { return (byte)Get(start, count, value); }
		public static ushort GetValue(int start, int count, ushort value) { return (ushort)Get(start, count, value); }
		public static uint GetValue(int start, int count, uint value) { return (uint)Get(start, count, value); }

		public static void SetValue(int start, int count, byte value, ref byte target) { target = (byte)Set(start, count, value, target); }
		public static void SetValue(int start, int count, ushort value, ref ushort target) { target = (ushort)Set(start, count, value, target); }
		public static void SetValue(int start, int count, uint value, ref uint target) { target = (uint)Set(start, count, value, target); }

		public static bool GetBoolValue(int bit, byte value) { return Get(bit, 1, value) != 0; }
		public static bool GetBoolValue(int bit, ushort value) { return Get(bit, 1, value) != 0; }
		public static bool GetBoolValue(int bit, uint value) { return Get(bit, 1, value) != 0; }
		public static bool GetBoolValue(int bit, int value) { return Get(bit, 1, (uint)value) != 0; }

		#endregion

		#region Byte order

		/// <summary>
		/// True when this machine stores the least significant byte first.
		/// </summary>
		public static bool LittleEndian
		{
			get { return BitConverter.IsLittleEndian; }
		}

		/// <summary>
		/// Reverses the array in place.
		/// </summary>
		public static void ReverseBytes(byte[] data)
		{
			Array.Reverse(data);
		}

		/// <summary>
		/// Returns a reversed copy of the array; the array itself is left as it is.
		/// </summary>
		public static byte[] GetReverseBytes(byte[] data)
		{
			return GetReverseBytes(data, 0, data.Length);
		}

		/// <summary>
		/// Returns a reversed copy of count bytes from offset.
		/// </summary>
		public static byte[] GetReverseBytes(byte[] data, int offset, int count)
		{
			byte[] result = new byte[count];
			Buffer.BlockCopy(data, offset, result, 0, count);
			Array.Reverse(result);
			return result;
		}

		/// <summary>
		/// Returns count bytes from offset in host order, for reading a big-endian value.
		/// </summary>
		private static byte[] NetToHost(byte[] data, int offset, int count)
		{
			if (LittleEndian)
				return GetReverseBytes(data, offset, count);
			byte[] result = new byte[count];
			Buffer.BlockCopy(data, offset, result, 0, count);
			return result;
		}

		/// <summary>
		/// Returns the host-order bytes in network order.
		/// </summary>
		private static byte[] HostToNet(byte[] data)
		{
			if (LittleEndian)
				ReverseBytes(data);
			return data;
		}

		public static void NetBytesToHost(byte[] data, int offset, out short value) { value = BitConverter.ToInt16(NetToHost(data, offset, 2), 0); }
		public static void NetBytesToHost(byte[] data, int offset, out ushort value) { value = BitConverter.ToUInt16(NetToHost(data, offset, 2), 0); }
		public static void NetBytesToHost(byte[] data, int offset, out int value) { value = BitConverter.ToInt32(NetToHost(data, offset, 4), 0); }
		public static void NetBytesToHost(byte[] data, int offset, out uint value) { value = BitConverter.ToUInt32(NetToHost(data, offset, 4), 0); }
		public static void NetBytesToHost(byte[] data, int offset, out long value) { value = BitConverter.ToInt64(NetToHost(data, offset, 8), 0); }
		public static void NetBytesToHost(byte[] data, int offset, out ulong value) { value = BitConverter.ToUInt64(NetToHost(data, offset, 8), 0); }

		public static byte[] HostToNetBytes(short value) { return HostToNet(BitConverter.GetBytes(value)); }
		public static byte[] HostToNetBytes(ushort value) { return HostToNet(BitConverter.GetBytes(value)); }
		public static byte[] HostToNetBytes(int value) { return HostToNet(BitConverter.GetBytes(value)); }
		public static byte[] HostToNetBytes(uint value) { return HostToNet(BitConverter.GetBytes(value)); }
		public static byte[] HostToNetBytes(long value) { return HostToNet(BitConverter.GetBytes(value)); }
		public static byte[] HostToNetBytes(ulong value) { return HostToNet(BitConverter.GetBytes(value)); }

		#endregion

		#region System

		/// <summary>
		/// Returns the free bytes available to this user on the drive holding path.
		/// </summary>
		public static ulong GetDiskSpace(string path)
		{
			ParamCheck.NotNullOrEmpty(path);
			return (ulong)new DriveInfo(path).AvailableFreeSpace;
		}

		#endregion
	}
}
