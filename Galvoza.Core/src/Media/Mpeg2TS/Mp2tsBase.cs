/*
 * Reads MPEG-2 transport stream structures from a Stream that is attached once, through the
 * constructor or SetStream, whose position at that moment is kept. Every byte reader goes through
 * that stream and throws InvalidOperationException when fewer bytes arrive than asked for. Integer
 * readers default to big-endian order: they fill a right-aligned buffer and reverse it on
 * little-endian hosts. The static GetValue and GetBoolValue overloads then cut bit fields out of
 * the values read.
 */
namespace Galvoza.Core.Media.Mpeg2TS
{
	using System ;
	using System.IO ;

	public abstract class Mp2tsBase
	{
		private Stream	m_stream ;
		private long	m_startPos ;

		protected static void
			ReportLackOfBytes()
		{
			throw new InvalidOperationException("Not enough bytes in the stream to parse this object") ;
		}

		/// <summary>
		/// True when bit offset is set, where bit 0 is the least significant.
		/// </summary>
		public static bool
			GetBoolValue(
			int offset,
			ulong value)
		{
			return GetValue(
				offset,
				1,
				value) == 1 ;
		}

		public static bool
			GetBoolValue(
			int offset,
			uint value)
		{
			return GetValue(
				offset,
				1,
				value) == 1 ;
		}

		public static bool
			GetBoolValue(
			int offset,
			ushort value)
		{
			return GetValue(
				offset,
				1,
				value) == 1 ;
		}

		public static bool
			GetBoolValue(
			int offset,
			byte value)
		{
			return GetValue(
				offset,
				1,
				value) == 1 ;
		}

		public static byte
			GetValue(
			int offset,
			int bits,
			byte value)
		{
			return (byte)((value >> offset) & ((byte)((1 << bits) - 1))) ;
		}

		/// <summary>
		/// Shifts right by offset and keeps the low bits bits; e.g. offset 0 and 12 bits of 0xB00D
		/// give 0x00D.
		/// </summary>
		public static ushort
			GetValue(
			int offset,
			int bits,
			ushort value)
		{
			return (ushort)((value >> offset) & ((ushort)((1 << bits) - 1))) ;
		}

		public static uint
			GetValue(
			int offset,
			int bits,
			uint value)
		{
			return (value >> offset) & ((1u << bits) - 1u);
		}

		public static ulong
			GetValue(
			int offset,
			int bits,
			ulong value)
		{
			return (value >> offset) & ((1ul << bits) - 1ul);
		}

		/// <summary>
		/// Leaves the stream unset, so SetStream must run before any read.
		/// </summary>
		public
			Mp2tsBase()
		{
		}

		public
			Mp2tsBase(Stream stream)
		{
			SetStream(stream) ;
		}

		protected Stream
			BaseStream
		{
			get
			{
				return m_stream ;
			}
		}
			

		protected long
			BaseStartPos
		{
			get
			{
				return m_startPos ;
			}
		}

		/// <summary>
		/// A second call throws, so a stream is attached at most once per object.
		/// </summary>
		protected void
			SetStream(Stream stream)
		{
			if (m_stream != null)
			{
				throw new InvalidOperationException("Cannot replace stream in packet") ;
			}

			m_stream = stream ;
			
			m_startPos = stream.Position ;
		}

		protected void
			SkipBytes(int count)
		{
			for (int i = 0 ; i < count ; i++)
			{
				ReadByte() ;
			}
		}

		/// <summary>
		/// End of stream (-1) becomes an InvalidOperationException instead of a value.
		/// </summary>
		protected byte
			ReadByte()
		{
			int
				result ;

			if ((result = m_stream.ReadByte()) < 0)
			{
				ReportLackOfBytes() ;
			}

			return (byte)result ;
		}

		protected byte[]
			ReadBytes(int count)
		{
			byte[] result = new byte[count] ;

			ReadBytes(result, 0, count) ;

			return result ;
		}

		protected void
			ReadBytes(
			byte[]	buf,
			int		off,
			int		count)
		{
			// Any read returning fewer than count bytes is treated as a lack of bytes.
			if (m_stream.Read(buf, off, count) != count)
			{
				ReportLackOfBytes() ;
			}
		}

		/// <summary>
		/// Reads count bytes into a zeroed buffer of buflen bytes. With fEndianSwap on a
		/// little-endian host the bytes land right-aligned and the whole buffer is reversed: count
		/// 3, buflen 4 and bytes 01 02 03 give 00 01 02 03, reversed to 03 02 01 00, which
		/// BitConverter reads as 0x010203.
		/// </summary>
		protected byte[]
			ReadBytesEx(
			int		count,
			int		buflen,
			bool	fEndianSwap)
		{
			if (buflen < count)
			{
				throw new ArgumentException(
					string.Format(
					"Cannot read {0} bytes into buffer of {1}",
					count,
					buflen)) ;
			}

			byte[] buf =
				new byte[buflen] ;

			if (fEndianSwap)
			{
				if (BitConverter.IsLittleEndian)
				{
					if (m_stream.Read(buf, buflen - count, count) != count)
					{
						ReportLackOfBytes() ;
					}
					Array.Reverse(
						buf,
						0,
						buflen) ;
				}
				else
				{
					if (m_stream.Read(buf, 0, count) != count)
					{
						ReportLackOfBytes() ;
					}
				}
			}
			else
			{
				if (m_stream.Read(buf, 0, count) != count)
				{
					ReportLackOfBytes() ;
				}
			}

			return buf ;
		}

		/// <summary>
		/// Defaults to all 8 bytes in big-endian order.
		/// </summary>
		protected ulong
			ReadUInt64()
		{
			return ReadUInt64(
				8,
				true) ;
		}

		/// <summary>
		/// Reads fewer than 8 bytes as a zero-extended big-endian value.
		/// </summary>
		protected ulong
			ReadUInt64(int bytesToRead)
		{
			return ReadUInt64(
				bytesToRead,
				true) ;
		}

		protected ulong
			ReadUInt64(
			int bytesToRead,
			bool fEndianSwap)
		{
			return BitConverter.ToUInt64(
				ReadBytesEx(
					bytesToRead,
					8,
					fEndianSwap),
				0) ;
		}

		protected uint
			ReadUInt32()
		{
			return ReadUInt32(
				4,
				true) ;
		}

		protected uint
			ReadUInt32(int bytesToRead)
		{
			return ReadUInt32(
				bytesToRead,
				true) ;
		}

		protected uint
			ReadUInt32(
			int bytesToRead,
			bool fEndianSwap)
		{
			return BitConverter.ToUInt32(
				ReadBytesEx(
				bytesToRead,
				4,
				fEndianSwap),
				0) ;
		}

		protected ushort
			ReadUInt16()
		{
			return ReadUInt16(
				2,
				true) ;
		}

		protected ushort
			ReadUInt16(int bytesToRead)
		{
			return ReadUInt16(
				bytesToRead,
				true) ;
		}

		protected ushort
			ReadUInt16(
			int bytesToRead,
			bool fEndianSwap)
		{
			return BitConverter.ToUInt16(
				ReadBytesEx(
				bytesToRead,
				2,
				fEndianSwap),
				0) ;
		}
	}
}
