using System.IO;
using Galvoza.Core.Media.Mpeg2TS;
using Galvoza.Core.Media.Mpeg2TS.PSI;
using Xunit;

namespace DraviVexSuite.Tests.Core
{
	/// <summary>
	/// Demultiplexing an MPEG-2 transport stream as the TS layers do: PAT to the PMT PID, PMT
	/// (ProgMap) to the elementary stream PID, TS payloads to PES packets.
	/// </summary>
	public class Mpeg2TsTests
	{
		[Fact]
		public void TransportStreamDemultiplexesToElementaryStream()
		{
			byte[] es1 = MpegStreamBuilder.Mpeg2Video(1);
			byte[] es2 = MpegStreamBuilder.Mpeg2Video(2);
			byte[] ts = MpegStreamBuilder.Concat(
				MpegStreamBuilder.TsPacket(0x0000, true, 0, MpegStreamBuilder.Pat(1, 0x0100)),
				MpegStreamBuilder.TsPacket(0x0100, true, 0, MpegStreamBuilder.Pmt(1, 0x0101, 0x02, 0x0101)),
				MpegStreamBuilder.TsPacket(0x0101, true, 0, MpegStreamBuilder.Pes(0xE0, 90000, es1)),
				MpegStreamBuilder.TsPacket(0x0101, true, 1, MpegStreamBuilder.Pes(0xE0, 93600, es2)));

			MemoryStream input = new MemoryStream(ts);
			int pmtPid = -1;
			ProgMap map = null;
			ProgStream stream = null;
			PesPacket first = null;

			while (input.Position < input.Length)
			{
				TSPacket pkt = new TSPacket(input);
				Assert.True(pkt.IsValid);
				if (pkt.IsProgAssocTab)
				{
					ProgAssocTab pat = new PSIPayload(pkt).PSISection as ProgAssocTab;
					Assert.Equal(1, pat.ProgramCount);
					pmtPid = pat.GetProg(0).PID;
				}
				else if (pkt.PID == pmtPid)
				{
					map = new PSIPayload(pkt).PSISection as ProgMap;
					Assert.NotNull(map);
					stream = new ProgStream(map.GetStream(0).StreamPID);
				}
				else if (stream != null && pkt.PID == stream.PID)
				{
					PesPacket pes = stream.AddTSPacket(pkt);
					if (pes != null)
						first = pes;
				}
			}
			PesPacket last = stream.GetLastTSPacket();

			Assert.Equal(PSISectBase.TABID_PROG_MAP, map.TableID);
			Assert.True(map.CurNextFlag);
			Assert.Equal(0x0101, map.PcrPID);
			Assert.Equal(1, map.StreamCount);
			Assert.Equal(0x02, map.GetStream(0).StreamType);

			Assert.Equal(0xE0u, first.StreamID);
			Assert.Equal(90000ul, first.PresTimestamp);
			Assert.Equal(es1, first.Payload);
			Assert.Equal(93600ul, last.PresTimestamp);
			Assert.Equal(es2, last.Payload);
		}

		[Fact]
		public void AudioPesPacketKeepsItsPayload()
		{
			byte[] es = { 0xFF, 0xFD, 0x90, 0x04, 0x11, 0x22, 0x33, 0x44 };
			TSPacket pkt = new TSPacket(new MemoryStream(
				MpegStreamBuilder.TsPacket(0x0102, true, 0, MpegStreamBuilder.Pes(0xC0, 90000, es))));
			ProgStream stream = new ProgStream(0x0102);
			stream.AddTSPacket(pkt);
			PesPacket pes = stream.GetLastTSPacket();

			Assert.Equal(0xC0u, pes.StreamID);
			Assert.Equal(90000ul, pes.PresTimestamp);
			Assert.Equal(es, pes.Payload);
		}
	}
}
