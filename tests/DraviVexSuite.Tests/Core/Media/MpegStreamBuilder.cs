using System;
using System.Collections.Generic;
using System.IO;

namespace DraviVexSuite.Tests.Core
{
	/// <summary>
	/// Builds MPEG-2 transport and program stream bytes (ISO/IEC 13818-1) for the parser tests.
	/// </summary>
	internal static class MpegStreamBuilder
	{
		public const int TsPacketLength = 188;

		/// <summary>A 188-byte TS packet carrying payload only, padded with 0xFF.</summary>
		public static byte[] TsPacket(int pid, bool payloadStart, int cc, byte[] payload)
		{
			byte[] pkt = new byte[TsPacketLength];
			for (int i = 0; i < pkt.Length; i++)
				pkt[i] = 0xFF;
			pkt[0] = 0x47;
			pkt[1] = (byte)((payloadStart ? 0x40 : 0) | ((pid >> 8) & 0x1F));
			pkt[2] = (byte)pid;
			pkt[3] = (byte)(0x10 | (cc & 0x0F));
			Array.Copy(payload, 0, pkt, 4, Math.Min(payload.Length, TsPacketLength - 4));
			return pkt;
		}

		/// <summary>PAT with one program, behind a zero pointer field.</summary>
		public static byte[] Pat(int programNumber, int pmtPid)
		{
			return Section(0x00, 1, new byte[] {
				(byte)(programNumber >> 8), (byte)programNumber,
				(byte)(0xE0 | (pmtPid >> 8)), (byte)pmtPid });
		}

		/// <summary>PMT with one elementary stream, behind a zero pointer field.</summary>
		public static byte[] Pmt(int programNumber, int pcrPid, byte streamType, int esPid)
		{
			return Section(0x02, programNumber, new byte[] {
				(byte)(0xE0 | (pcrPid >> 8)), (byte)pcrPid,
				0xF0, 0x00,
				streamType, (byte)(0xE0 | (esPid >> 8)), (byte)esPid, 0xF0, 0x00 });
		}

		private static byte[] Section(byte tableId, int objectId, byte[] body)
		{
			int sectionLength = 5 + body.Length + 4;
			List<byte> b = new List<byte>();
			b.Add(0x00);						// pointer field
			b.Add(tableId);
			b.Add((byte)(0xB0 | (sectionLength >> 8)));
			b.Add((byte)sectionLength);
			b.Add((byte)(objectId >> 8));
			b.Add((byte)objectId);
			b.Add(0xC1);						// version 0, current_next 1
			b.Add(0x00);
			b.Add(0x00);
			b.AddRange(body);
			b.AddRange(new byte[] { 0, 0, 0, 0 });	// CRC, not checked
			return b.ToArray();
		}

		/// <summary>PES packet with a PTS and the given elementary stream bytes.</summary>
		public static byte[] Pes(byte streamId, ulong pts, byte[] es)
		{
			int length = 3 + 5 + es.Length;
			List<byte> b = new List<byte>();
			b.AddRange(new byte[] { 0x00, 0x00, 0x01, streamId, (byte)(length >> 8), (byte)length });
			b.AddRange(new byte[] { 0x84, 0x80, 0x05 });	// data aligned, PTS only, 5 header bytes
			b.Add((byte)(0x21 | ((pts >> 29) & 0x0E)));
			b.Add((byte)(pts >> 22));
			b.Add((byte)(((pts >> 14) & 0xFE) | 1));
			b.Add((byte)(pts >> 7));
			b.Add((byte)(((pts << 1) & 0xFE) | 1));
			b.AddRange(es);
			return b.ToArray();
		}

		/// <summary>MPEG-2 pack header (14 bytes, no stuffing).</summary>
		public static byte[] PackHeader()
		{
			return new byte[] { 0x00, 0x00, 0x01, 0xBA, 0x44, 0x00, 0x04, 0x00, 0x04, 0x01, 0x01, 0x89, 0xC3, 0xF8 };
		}

		/// <summary>Program stream map (0xBC) listing one elementary stream.</summary>
		public static byte[] ProgramStreamMap(byte streamType, byte esId)
		{
			byte[] es = new byte[] { streamType, esId, 0x00, 0x00 };
			int length = 4 + 2 + es.Length + 4;
			List<byte> b = new List<byte>();
			b.AddRange(new byte[] { 0x00, 0x00, 0x01, 0xBC, (byte)(length >> 8), (byte)length });
			b.AddRange(new byte[] { 0x80, 0x01, 0x00, 0x00 });	// current_next, version 0, no program info
			b.AddRange(new byte[] { 0x00, (byte)es.Length });
			b.AddRange(es);
			b.AddRange(new byte[] { 0, 0, 0, 0 });
			return b.ToArray();
		}

		/// <summary>
		/// MPEG-2 video: a 720x576 25 fps sequence header, a GOP header and the header of a
		/// picture of the given coding type (1 I, 2 P, 3 B).
		/// </summary>
		public static byte[] Mpeg2Video(int codingType)
		{
			List<byte> b = new List<byte>();
			b.AddRange(new byte[] { 0x00, 0x00, 0x01, 0xB3, 0x2D, 0x02, 0x40, 0x33, 0xFF, 0xFF, 0xE0, 0x18 });
			b.AddRange(new byte[] { 0x00, 0x00, 0x01, 0xB8, 0x00, 0x08, 0x00, 0x00 });
			b.AddRange(new byte[] { 0x00, 0x00, 0x01, 0x00, 0x00, (byte)(codingType << 3), 0xFF, 0xF8 });
			b.AddRange(new byte[] { 0x00, 0x00, 0x01, 0x01, 0x12, 0x34, 0x56 });
			return b.ToArray();
		}

		public static byte[] Concat(params byte[][] parts)
		{
			MemoryStream ms = new MemoryStream();
			foreach (byte[] p in parts)
				ms.Write(p, 0, p.Length);
			return ms.ToArray();
		}
	}
}
