using System;

namespace Galvoza.Core.Media.RTSP.RTCP
{
	/// <summary>
	/// Summary description for BitGetSet.
	/// </summary>
	public sealed class BitGetSet
	{
		/// <summary>
		/// Holds static helpers only. The constructor throws even when it is reached through
		/// reflection.
		/// </summary>
		private BitGetSet()
		{
			throw new System.InvalidOperationException( "Cannot instantiate this class" );
		}

		public static void SetBoolValue(int offset, ref byte store, bool value)
		{
			SetValue(offset, 1, ref store, (byte)(value ? 1 : 0));
		}

		public static void SetBoolValue(int offset, ushort store, bool value)
		{
			SetValue(offset, 1, ref store, (ushort)(value ? 1 : 0));
		}

		public static void SetBoolValue(int offset, ref uint store, bool value)
		{
			SetValue(offset, 1, ref store, (uint)(value ? 1 : 0));
		}

		public static void SetBoolValue(int offset, ref ulong store, bool value)
		{
			SetValue(offset, 1, ref store, (ulong)(value ? 1 : 0));
		}

		/// <summary>
		/// Writes the low `bits` bits of value into store at bit position offset and leaves the
		/// other bits unchanged. For example offset 2, bits 3, store 0xFF, value 5: mask 7, value
		/// becomes 0x14, cleared store 0xE3, result 0xF7. Bits of value above `bits` are dropped.
		/// </summary>
		public static void SetValue(int offset, int bits, ref byte store, byte value)
		{
			// create the mask for the value to be stored 
			byte mask=(byte)((1<<bits)-1);
			// mask off anything that shouldn't be there, and shift into place
			value=(byte)((value&mask)<<offset);
			// reverse the bits in the mask
			mask=(byte)~(mask<<offset);
			// clear out the previous value and OR in the supplied value
			store=(byte)((store &mask)|value);
		}

		public static void SetValue(int offset, int bits, ref ushort store, ushort value)
		{
			// create the mask for the value to be stored 
			ushort mask=(ushort)((1<<bits)-1);
			// mask off anything that shouldn't be there, and shift into place
			value=(ushort)((value&mask)<<offset);
			// reverse the bits in the mask
			mask=(ushort)~(mask<<offset);
			// clear out the previous value and OR in the supplied value
			store=(ushort)((store &mask)|value);
		}

		public static void SetValue(int offset, int bits, ref uint store, uint value)
		{
			// create the mask for the value to be stored 
			uint mask=(uint)((1<<bits)-1);
			// mask off anything that shouldn't be there, and shift into place
			value= (value & mask) << offset;
			// reverse the bits in the mask
			mask= ~(mask << offset);
			// clear out the previous value and OR in the supplied value
			store= (store & mask) | value;
		}

		public static void SetValue(int offset, int bits, ref ulong store, ulong value)
		{
			// create the mask for the value to be stored 
			ulong mask= (1ul << bits) - 1;
			// mask off anything that shouldn't be there, and shift into place
			value= (value & mask) << offset;
			// reverse the bits in the mask
			mask= ~(mask << offset);
			// clear out the previous value and OR in the supplied value
			store= (store & mask) | value;
		}

		public static bool GetBoolValue(int offset,ulong value)
		{
			return GetValue(offset,1,value) == 1ul;
		}
		public static bool GetBoolValue(int offset,uint value)
		{
			return GetValue(offset,1,value) == 1;
		}
		public static bool GetBoolValue(int offset, ushort value)
		{
			return GetValue(offset,1,value) == 1;
		}

		public static bool GetBoolValue(int offset,byte value)
		{
			return GetValue(offset,1,value) == 1;
		}
		
		/// <summary>
		/// Reads `bits` bits starting at offset. For example GetValue(2, 3, 0xF7): 0xF7 &gt;&gt; 2
		/// = 0x3D, then &amp; 7 gives 5.
		/// </summary>
		public static byte  GetValue(int offset,  int bits, byte value)
		{
			return (byte)((value >> offset) & (byte)((1 << bits) - 1));
		}

		public static ushort GetValue(int offset, int bits, ushort value)
		{
			return (ushort)((value >> offset) & (ushort)((1 << bits) - 1));
		}

		public static uint GetValue(int offset, int bits, uint value)
		{
			// The 1u and 1ul literals keep the mask at the operand width. The byte and ushort
			// versions build their mask in int and then narrow it.
			return ((value >> offset) & ((1u << bits) - 1u));
		}

		public static ulong GetValue(int offset, int bits, ulong value)
		{
			return ((value >> offset) & ((1ul << bits) - 1ul));
		}

		/// <summary>
		/// Shifts the bytes left by `bits` across byte boundaries, carrying each byte's high bits
		/// into the byte before it. For example bits 4 on {0x12, 0x34} gives {0x23, 0x40}. Shifting
		/// by 0 or a count of 0 leaves the buffer unchanged. The loop stops at index count, not at
		/// offset + count.
		/// </summary>
		public static void ShiftArray(byte[] buffer, int offset, int count, int bits)
		{
			if (bits==0) 
				return;
			if (count==0)
				return;
			buffer[offset] <<= bits;
			for (int i=offset+1; i<count; i++)
			{
				ushort t = buffer[i];
				t <<= bits;
				// BitConverter follows the machine byte order. Index 1 is the high byte, the
				// carry, only on little-endian machines.
				byte[] temp = BitConverter.GetBytes(t);
				buffer[i-1] |= temp[1];
				buffer[i] = temp[0];
			}
		}
	}
}
