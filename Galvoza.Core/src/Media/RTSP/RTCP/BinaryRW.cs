/*
 * Static helpers that move fixed-width integers and raw byte runs between .NET values and either a
 * byte array at an offset or a Stream, in a chosen byte order. Each integer read copies its bytes
 * into a fresh array, reverses that array with Reverse when the host order differs from the
 * requested one, then decodes it with BitConverter. Each write runs the other way: BitConverter
 * encodes in host order, Reverse swaps if needed, and the bytes go to the stream or are
 * block-copied into the buffer. Stream reads go through ReadFully, so short reads are retried. No
 * state is kept, so the methods can be called in any order.
 */
using System;
using System.IO;

namespace Galvoza.Core.Media.RTSP.RTCP
{
	public sealed class BinaryRW
	{
		/// <summary>
		/// Allows to skip the specified count of bytes on the stream.
		/// WARNING: this operation is strictly increasing and cannot be used to
		/// set the position on the stream.
		/// </summary>
		/// <param name="s">Stream to operate on</param>
		/// <param name="count">Bytes to skip. Must be greater than zero</param>
		public static void SkipBytes(Stream s, int count)
		{
			// A seekable stream moves its position directly. A stream that can only be read
			// consumes the bytes one at a time. A stream that can only be written is padded with
			// zero bytes. If the stream allows none of these, the method returns without doing
			// anything.
			if( s.CanSeek )
			{
				// The offset is relative to the current position, so a count of 4 at position 10
				// lands at 14 without reading anything.
				s.Seek(count, SeekOrigin.Current);
			}
			else if( s.CanRead )
			{
				for( int i = 0; i < count; i++ )
				{
					// ReadByte returns -1 at the end of the stream, so skipping past the end
					// throws instead of stopping early.
					if( s.ReadByte() < 0 )
					{
						throw new EndOfStreamException();
					}
				}
			}
			else if( s.CanWrite )
			{
				for( int i = 0; i < count; i++ )
				{
					s.WriteByte(0);
				}
			}
		}

		/// <summary>
		/// Stream.Read may return fewer bytes than asked for, so this loops, filling the buffer
		/// from index read onward until count bytes have arrived. A count of 0 returns at once.
		/// </summary>
		private static void ReadFully(Stream s, byte[] buffer, int count)
		{
			int read = 0;
			while( read < count )
			{
				int n = s.Read(buffer, read, count - read);
				// A return of 0 means the stream has ended; without this check the loop would spin
				// forever on a truncated stream.
				if( n <= 0 )
				{
					throw new EndOfStreamException();
				}
				read += n;
			}
		}

		#region Swapping
		/// <summary>
		/// Reverses the order of elements in the given buffer
		/// </summary>
		/// <param name="buffer">The buffer to reverse</param>
		public static void Reverse(byte[] buffer)
		{
			Reverse(buffer, 0, buffer.Length);
		}
		
		/// <summary>
		/// Reverses the order of the specified elements in the given buffer
		/// </summary>
		/// <param name="buffer">The buffer containing the bytes to reverse</param>
		/// <param name="offset">Start reversing buffer at this offset</param>
		/// <param name="count">Number of elements to reverse</param>
		public static void Reverse(byte[] buffer, int offset, int count)
		{
			// The range is checked up front, so an out-of-range request throws ArgumentException
			// before any byte is swapped.
			if( buffer.Length < offset+count )
			{
				throw new ArgumentException("Buffer not long enough", "buffer");
			}

			// Swaps mirror pairs from both ends inward, count/2 times, and a middle byte stays put
			// when count is odd. For example, offset 1 and count 3 on {a,b,c,d} gives one swap,
			// producing {a,d,c,b}.
			for( int i = 0; i < count/2; i++ )
			{
				byte temp = buffer[offset+i];
				buffer[offset+i] = buffer[offset+count-i-1];
				buffer[offset+count-i-1] = temp;
			}
		}
		#endregion
		
		#region Reading
		/// <summary>
		/// Returns a copy of the bytes in the passed buffer starting at offset and reading count bytes.
		/// </summary>
		public static byte[] GetBytes(byte[] buffer, int offset, int count)
		{
			// Copies byte by byte. A range past the end of buffer throws IndexOutOfRangeException
			// partway through, and a count of 0 yields an empty array.
			byte[] result = new byte[count];
			for( int i = 0; i < count; i++ )
			{
				result[i] = buffer[i+offset];
			}
			return result;
		}

		public static byte[] ReadRawBytes(byte[] buffer, int offset, int count)
		{
			byte[] result = new byte[count];
			// BlockCopy checks the range before copying, so a bad offset or count throws
			// ArgumentException and no partial result is returned.
			System.Buffer.BlockCopy(buffer, offset, result, 0, count);
			return result;
		}

		public static byte[] ReadRawBytes(Stream s ,int count)
		{
			byte[] result = new byte[count];
			// Reads until count bytes arrive; a stream that ends first throws
			// EndOfStreamException.
			ReadFully(s, result, count);
			return result;
		}

		public static byte[] ReadSwappedBytes(byte[] buffer, int offset, int count, bool fromBigEndian)
		{
			byte[] result = new byte[count];
			System.Buffer.BlockCopy(buffer, offset, result, 0, count);
			// The bytes are reversed exactly when the host order differs from the source order. On
			// a little-endian host with fromBigEndian true, this flips the copied run.
			if( BitConverter.IsLittleEndian == fromBigEndian )
			{
				Reverse(result);
			}

			return result;
		}

		public static byte[] ReadSwappedBytes(Stream s, int count, bool fromBigEndian)
		{
			byte[] result = new byte[count];
			ReadFully(s, result, count);
			if( BitConverter.IsLittleEndian == fromBigEndian )
			{
				Reverse(result);
			}
			
			return result;
		}

		public static byte ReadByte(byte[] buffer, int offset)
		{
			return buffer[offset];
		}

		public static byte ReadByte(Stream s)
		{
			int val = s.ReadByte();
			if( val == -1 )
			{
				throw new EndOfStreamException();
			}
			return (byte)val;
		}

		public static short ReadInt16(byte[] buffer, int offset, bool fromBigEndian)
		{
			// Works on a copy, so the caller's buffer is never reordered.
			byte[] bytes = GetBytes(buffer, offset, 2);
			if( BitConverter.IsLittleEndian == fromBigEndian )
			{
				// For example, bytes 0x01 0x02 read as big-endian on a little-endian host become
				// 0x02 0x01, which BitConverter decodes as 0x0102 = 258.
				Reverse(bytes);
			}
			return BitConverter.ToInt16(bytes, 0);
		}

		public static short ReadInt16(Stream s, bool fromBigEndian)
		{
			byte[] bytes = new byte[2];
			// Reads until all bytes arrive, so a truncated stream throws EndOfStreamException
			// rather than yielding a partial value; the same holds for every
			// stream reader below.
			ReadFully(s, bytes, 2);
			// Same order rule as the buffer readers: reverse only when the host order is not the
			// requested order.
			if( BitConverter.IsLittleEndian == fromBigEndian )
			{
				Reverse(bytes);
			}
			return BitConverter.ToInt16(bytes, 0);
		}

		public static ushort ReadUInt16(byte[] buffer, int offset, bool fromBigEndian)
		{
			byte[] bytes = GetBytes(buffer, offset, 2);
			if( BitConverter.IsLittleEndian == fromBigEndian )
			{
				Reverse(bytes);
			}
			return BitConverter.ToUInt16(bytes, 0);
		}

		public static ushort ReadUInt16(Stream s, bool fromBigEndian)
		{
			byte[] bytes = new byte[2];
			ReadFully(s, bytes, 2);
			if( BitConverter.IsLittleEndian == fromBigEndian )
			{
				Reverse(bytes);
			}
			return BitConverter.ToUInt16(bytes, 0);
		}

		public static int ReadInt32(byte[] buffer, int offset, bool fromBigEndian)
		{
			byte[] bytes = GetBytes(buffer, offset, 4);
			if( BitConverter.IsLittleEndian == fromBigEndian )
			{
				Reverse(bytes);
			}
			return BitConverter.ToInt32(bytes, 0);
		}

		public static int ReadInt32(Stream s, bool fromBigEndian)
		{
			byte[] bytes = new byte[4];
			ReadFully(s, bytes, 4);
			if( BitConverter.IsLittleEndian == fromBigEndian )
			{
				Reverse(bytes);
			}
			return BitConverter.ToInt32(bytes, 0);
		}

		public static uint ReadUInt32(byte[] buffer, int offset, bool fromBigEndian)
		{
			byte[] bytes = GetBytes(buffer, offset, 4);
			if( BitConverter.IsLittleEndian == fromBigEndian )
			{
				Reverse(bytes);
			}
			return BitConverter.ToUInt32(bytes, 0);
		}

		public static uint ReadUInt32(Stream s, bool fromBigEndian)
		{
			byte[] bytes = new byte[4];
			ReadFully(s, bytes, 4);
			if( BitConverter.IsLittleEndian == fromBigEndian )
			{
				Reverse(bytes);
			}
			return BitConverter.ToUInt32(bytes, 0);
		}

		public static long ReadInt64(byte[] buffer, int offset, bool fromBigEndian)
		{
			byte[] bytes = GetBytes(buffer, offset, 8);
			if( BitConverter.IsLittleEndian == fromBigEndian )
			{
				Reverse(bytes);
			}
			return BitConverter.ToInt64(bytes, 0);
		}

		public static long ReadInt64(Stream s, bool fromBigEndian)
		{
			byte[] bytes = new byte[8];
			ReadFully(s, bytes, 8);
			if( BitConverter.IsLittleEndian == fromBigEndian )
			{
				Reverse(bytes);
			}
			return BitConverter.ToInt64(bytes, 0);
		}

		public static ulong ReadUInt64(byte[] buffer, int offset, bool fromBigEndian)
		{
			byte[] bytes = GetBytes(buffer, offset, 8);
			if( BitConverter.IsLittleEndian == fromBigEndian )
			{
				Reverse(bytes);
			}
			return BitConverter.ToUInt64(bytes, 0);
		}

		public static ulong ReadUInt64(Stream s, bool fromBigEndian)
		{
			byte[] bytes = new byte[8];
			ReadFully(s, bytes, 8);
			if( BitConverter.IsLittleEndian == fromBigEndian )
			{
				Reverse(bytes);
			}
			return BitConverter.ToUInt64(bytes, 0);
		}
		#endregion
		#region Writing

		public static void WriteByte(Stream s, byte value)
		{
			s.WriteByte(value);
		}

		public static void WriteByte(byte[] buffer, int offset, byte value)
		{
			buffer[offset] = value;
		}

		public static void WriteInt16(Stream s, short value, bool toBigEndian)
		{
			// BitConverter.GetBytes encodes in host order, so a reversal is needed only when the
			// target order differs from it.
			byte[] bytes = BitConverter.GetBytes(value);
			if( toBigEndian == BitConverter.IsLittleEndian )
			{
				// For example, WriteInt32 with value 1 and toBigEndian true on a little-endian
				// host turns 01 00 00 00 into 00 00 00 01.
				Reverse(bytes);
			}
			s.Write(bytes, 0, bytes.Length);
		}

		public static void WriteInt16(byte[] buffer, int offset, short value, bool toBigEndian)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			if( toBigEndian == BitConverter.IsLittleEndian )
			{
				Reverse(bytes);
			}
			// The copy length is the width of the value (2, 4 or 8 bytes). If offset leaves too
			// little room, BlockCopy throws and nothing is written.
			System.Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
		}

		public static void WriteUInt16(Stream s, ushort value, bool toBigEndian)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			if( toBigEndian == BitConverter.IsLittleEndian )
			{
				Reverse(bytes);
			}
			s.Write(bytes, 0, bytes.Length);
		}

		public static void WriteUInt16(byte[] buffer, int offset, ushort value, bool toBigEndian)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			if( toBigEndian == BitConverter.IsLittleEndian )
			{
				Reverse(bytes);
			}
			System.Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
		}

		public static void WriteInt32(Stream s, int value, bool toBigEndian)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			if( toBigEndian == BitConverter.IsLittleEndian )
			{
				Reverse(bytes);
			}
			s.Write(bytes, 0, bytes.Length);
		}

		public static void WriteInt32(byte[] buffer, int offset, int value, bool toBigEndian)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			if( toBigEndian == BitConverter.IsLittleEndian )
			{
				Reverse(bytes);
			}
			System.Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
		}

		public static void WriteUInt32(Stream s, uint value, bool toBigEndian)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			if( toBigEndian == BitConverter.IsLittleEndian )
			{
				Reverse(bytes);
			}
			s.Write(bytes, 0, bytes.Length);
		}

		public static void WriteUInt32(byte[] buffer, int offset, uint value, bool toBigEndian)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			if( toBigEndian == BitConverter.IsLittleEndian )
			{
				Reverse(bytes);
			}
			System.Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
		}

		public static void WriteInt64(Stream s, long value, bool toBigEndian)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			if( toBigEndian == BitConverter.IsLittleEndian )
			{
				Reverse(bytes);
			}
			s.Write(bytes, 0, bytes.Length);
		}
		
		public static void WriteInt64(byte[] buffer, int offset, long value, bool toBigEndian)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			if( toBigEndian == BitConverter.IsLittleEndian )
			{
				Reverse(bytes);
			}
			System.Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
		}

		public static void WriteUInt64(Stream s, ulong value, bool toBigEndian)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			if( toBigEndian == BitConverter.IsLittleEndian )
			{
				Reverse(bytes);
			}
			s.Write(bytes, 0, bytes.Length);
		}

		public static void WriteUInt64(byte[] buffer, int offset, ulong value, bool toBigEndian)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			if( toBigEndian == BitConverter.IsLittleEndian )
			{
				Reverse(bytes);
			}
			System.Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
		}
		#endregion
	}
}
