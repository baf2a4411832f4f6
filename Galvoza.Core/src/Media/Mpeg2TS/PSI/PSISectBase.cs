/*
 * Parses MPEG-2 program-specific information sections from a stream. GetSection reads the table id
 * byte and builds a program association table, a program map, or an IgnoreSect for any other id.
 * Each constructor chain first reads the two-byte length word, which fixes the section end. It
 * then reads the five bytes common to program sections, then the table body up to four bytes
 * before the end, and finally skips those last four bytes.
 */
namespace Galvoza.Core.Media.Mpeg2TS.PSI
{
	using System ;
	using System.IO ;

	public abstract class PSISectBase : Mp2tsBase
	{
		public const byte TABID_PROG_ASSOC		= 0x00 ;
		public const byte TABID_CONT_ACCESS		= 0x01 ;
		public const byte TABID_PROG_MAP		= 0x02 ;
		public const byte TABID_TSDESC			= 0x03 ;


		public static PSISectBase
			GetSection(
			Stream stream)
		{
			int
				res ;

			// The table id is read here, before the base constructor attaches the stream, so
			// BaseStartPos points just past it.
			if ((res = stream.ReadByte()) < 0)
			{
				ReportLackOfBytes() ;
			}

			byte tid =
				(byte)res ;

			switch (tid)
			{
				case PSISectBase.TABID_PROG_ASSOC :
					return new ProgAssocTab(stream, tid) ;
				
				case PSISectBase.TABID_PROG_MAP :
					return new ProgMap(stream, tid) ;

				// Conditional access and any unknown table id both end up as IgnoreSect.
				case PSISectBase.TABID_CONT_ACCESS :
				default :
					return new IgnoreSect(stream, tid) ;
			}
		}

		protected
			PSISectBase(
			Stream	stream,
			byte	tableID) : base(stream)
		{
			m_tableID = tableID ;

			// Big-endian word: bit 15 is the section syntax flag, and bits 0-11 hold the section
			// length.
			m_data = ReadUInt16() ;

			// Section length counts the bytes after this word, so this is where the section ends;
			// e.g. length 13 with the word read at bytes 1-2 puts the end at 16.
			m_endPos = stream.Position + SectLength ;
		}

		protected long
			EndPos
		{
			get
			{
				return m_endPos ;
			}
		}

		public uint
			TableID
		{
			get
			{
				return m_tableID ;
			}
		}

		public bool
			SectSyntaxFlag
		{
			get
			{
				return (GetBoolValue(15, m_data)) ;
			}
		}

		public uint
			SectLength
		{
			get
			{
				return GetValue(0, 12, m_data) ;
			}
		}

		private byte	m_tableID ;
		private ushort	m_data ;

		private readonly long m_endPos ;
	}
}

namespace Galvoza.Core.Media.Mpeg2TS.PSI
{
	using System ;
	using System.IO ;
	using System.Collections ;

	public abstract class ProgSectBase : PSISectBase
	{
		protected readonly ushort m_objectID ;
		protected readonly byte	m_control ;

		protected readonly byte m_sectNum ;
		protected readonly byte m_lastSectNum ;

		protected
			ProgSectBase(
			Stream stream,
			byte id) : base(stream, id)
		{
			// Five bytes shared by association and map sections, read right after the length word.
			m_objectID = ReadUInt16() ;
			m_control = ReadByte() ;
			m_sectNum = ReadByte() ;
			m_lastSectNum = ReadByte() ;
		}

		public byte
			Version
		{
			get
			{
				// Bits 1-5 of the control byte; bit 0 is the current/next flag.
				return GetValue(1, 5, m_control) ;
			}
		}

		public bool
			CurNextFlag
		{
			get
			{
				return (GetBoolValue(0, m_control)) ;
			}
		}

		public byte
			SectNum
		{
			get
			{
				return m_sectNum ;
			}
		}

		public byte
			LastSectNum
		{
			get
			{
				return m_lastSectNum ;
			}
		}
	}
}

namespace Galvoza.Core.Media.Mpeg2TS.PSI
{
	using System ;
	using System.IO ;
	using System.Collections ;

	public sealed class ProgAssocTab : ProgSectBase
	{
		private ArrayList m_programs = new ArrayList() ;

		public
			ProgAssocTab(
			Stream stream,
			byte id) : base(stream, id)
		{
			long endPos = EndPos - 4 ;

			// CRC32 at the end of this section,
			// subtract 4 bytes from end position

			while (stream.Position < endPos)
			{
				// Each entry is four bytes: the program number, then a word whose low 13 bits are
				// the PID. C# evaluates arguments left to right, so the number is read first.
				// Length 13 fits exactly one entry: 5 header bytes, 4 entry bytes and 4 CRC bytes.
				ProgEntry entry = 
					new ProgEntry(
						ReadUInt16(),
						GetValue(
							0,
							13,
							ReadUInt16())) ;

				m_programs.Add(entry) ;
			}

			// Consumes the four CRC bytes.
			SkipBytes(4) ;
		}

		/// <summary>
		/// The stream id read by ProgSectBase.
		/// </summary>
		public ushort
			StreamID
		{
			get
			{
				return m_objectID ;
			}
		}

		public int
			ProgramCount
		{
			get
			{
				return m_programs.Count ;
			}
		}

		public ProgEntry
			GetProg(int index)
		{
			// Throws for an index outside 0 to ProgramCount-1.
			return (ProgEntry)m_programs[index] ;
		}

		public sealed class ProgEntry
		{
			public readonly ushort	ProgNum ;
			public readonly ushort	PID ;

			public
				ProgEntry(
				ushort	pn,
				ushort	pid)
			{
				ProgNum = pn ;
				PID		= pid ;
			}
		}
	}
}

namespace Galvoza.Core.Media.Mpeg2TS.PSI
{
	using System ;
	using System.IO ;
	using System.Collections ;

	/// <summary>
	/// Program map section: the PCR PID and the elementary streams (type and PID) of one program.
	/// </summary>
	public sealed class ProgMap : ProgSectBase
	{
		private ushort m_pcrPID ;
		private ArrayList m_streams = new ArrayList() ;

		public
			ProgMap(
			Stream stream,
			byte id) : base(stream, id)
		{
			// CRC32 at the end of this section,
			// subtract 4 bytes from end position
			long endPos = EndPos - 4 ;

			// Keeps the low 13 bits of the word and drops the top 3.
			m_pcrPID = GetValue(0, 13, ReadUInt16()) ;

			// Program descriptors are skipped.
			SkipBytes(GetValue(0, 12, ReadUInt16())) ;

			// Each entry is 5 bytes plus its descriptors, which are skipped.
			while (stream.Position < endPos)
			{
				byte streamType = ReadByte() ;
				ushort pid = GetValue(0, 13, ReadUInt16()) ;
				// The low 12 bits give the length of this stream's descriptors.
				SkipBytes(GetValue(0, 12, ReadUInt16())) ;

				m_streams.Add(new StreamInfo(streamType, pid)) ;
			}

			SkipBytes(4) ;
		}

		public ushort
			PcrPID
		{
			get
			{
				return m_pcrPID ;
			}
		}

		public int
			StreamCount
		{
			get
			{
				return m_streams.Count ;
			}
		}

		public StreamInfo
			GetStream(int index)
		{
			return (StreamInfo)m_streams[index] ;
		}

		public sealed class StreamInfo
		{
			public readonly byte	StreamType ;
			public readonly ushort	StreamPID ;

			public
				StreamInfo(
				byte	type,
				ushort	pid)
			{
				StreamType	= type ;
				StreamPID	= pid ;
			}
		}
	}
}
