/*
 * Demultiplexes one program of an MPEG-2 transport stream. Packets on the program map PID are
 * parsed as PMT sections, and each newly seen elementary stream of a supported type gets an
 * MPTSElemenSource, stored by PID and registered by name in the shared source table. Later packets
 * on those PIDs go to the matching child, PCR values on the PCR PID advance a running timestamp,
 * and each handled packet is also sent to this source's own sinks. Until a current PMT is adopted,
 * only map packets are accepted.
 */
using System;
using System.Collections;
using Galvoza.Core.DataConn;
using Galvoza.Core.Media;
using Galvoza.Core.Media.Mpeg2TS;
using Galvoza.Core.Media.Mpeg2TS.PSI;
using Galvoza.Core.Logging;
using Galvoza.Core.Utilities;

namespace Galvoza.Calder
{
	public class MPTSProgSource : BaseMedSrc, ITsPktSink
	{
		/// <summary>
		/// Table ID of a PMT section; other sections arriving on the map PID are rejected.
		/// </summary>
		private const uint PROGRAM_MAP_TABLE_ID = 2;
		/// <summary>
		/// Stream type codes read from the PMT; any other type gets no child source.
		/// </summary>
		private const int STREAM_TYPE_MPEG1_VIDEO = 1;
		private const int STREAM_TYPE_MPEG2_VIDEO = 2;
		private const int STREAM_TYPE_MPEG1_AUDIO = 3;
		private const int STREAM_TYPE_MPEG2_AUDIO = 4;
		private const int STREAM_TYPE_MPEG4_VIDEO = 16;

		/// <summary>
		/// srcTable and refCounter are required because every child source receives them, together
		/// with fFileSource.
		/// </summary>
		internal MPTSProgSource(string name, ushort mapPID, ISourceTable srcTable, bool fFileSource, IRefCounter refCounter)
			: base(name, new MediaDescription(MediaMajorType.MMT_MULTIPLEXED, MediaMinorType.MMT_MULTI_MPEG_TS_PROG, MediaFamilyType.MFT_CALDER, ProfileType.PFL_NONE))
		{
			if(srcTable == null || refCounter == null)
			{
				throw new ArgumentNullException();
			}

			m_fFileConn = fFileSource;
			m_inSTATS.GlobalHandler = false;
			m_srcTable = srcTable;
			m_mapPID = mapPID;
			m_refCounter = refCounter;
			base.RxTimeout = -1;
			base.InitTimeout = -1;
			base.CleanUp = false;
		}
		/// <summary>
		/// Removes every name this program registered and disposes each child before the base
		/// disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				for(int nDIndex = 0;nDIndex < m_aTrStreams.Count;nDIndex++)
				{
					m_srcTable.RemoveSource((string)m_aTrStreams[nDIndex]);
				}

				foreach(IDisposable disSrc in m_streams.Values)
				{
					if(disSrc != null)
					{
						disSrc.Dispose();
					}
				}
			}
			base.Dispose (disposing);
		}
		/// <summary>
		/// Returns a copy taken under SyncRoot, so later PMT updates do not change the array.
		/// </summary>
		public BaseMedSrc[] GetSources()
		{
			BaseMedSrc[] srcs;
			lock(base.SyncRoot)
			{
				srcs = new BaseMedSrc[m_streams.Count];
				m_streams.Values.CopyTo(srcs, 0);
			}
			return srcs;
		}
		/// <summary>
		/// Lists the map PID, every elementary PID and, once a PMT is known, the PCR PID, which may
		/// repeat an elementary PID. MPTSTransSource uses this list to route packets whose PID it
		/// has not yet mapped.
		/// </summary>
		public ushort[] GetHandledPids()
		{
			System.Collections.ArrayList pids = new System.Collections.ArrayList();
			lock(this.SyncRoot)
			{
				pids.Add(m_mapPID);
				pids.AddRange(m_streams.Keys);
				if(m_progMap!=null) // Program map can be null before the get the map table
				{
					pids.Add(m_progMap.PcrPID);
				}
			}
			return (ushort[])pids.ToArray(typeof(ushort));
		}
		public void SendPacket(TSPacket tsp)
		{
			bool fValid = false;

			// Before a PMT has been adopted, every non-map packet is dropped.
			if(m_progMap == null && tsp.PID != m_mapPID)
			{
				LOG.WARN("Waiting for Program Map");
				return;
			}
			if(tsp.PID == m_mapPID)
			{
				PSIPayload payload = new PSIPayload(tsp);
				ProgMap optMap = payload.PSISection as ProgMap;
				if(optMap == null || optMap.TableID != PROGRAM_MAP_TABLE_ID)
				{
					LOG.WARN("Not the program map table");
					return;
				}
				// A section that is not yet current is logged and is neither adopted nor
				// forwarded.
				if(!optMap.CurNextFlag)
				{
					LOG.WARN("Program map not yet applicable");
				}
				else
				{
					for(int nIndex = 0;nIndex < optMap.StreamCount;nIndex++)
					{
						ProgMap.StreamInfo info = optMap.GetStream(nIndex);
						// PIDs already in m_streams are skipped, so a repeated or updated PMT adds
						// only new streams and never removes old ones.
						if(!m_streams.Contains(info.StreamPID))
						{
							MediaDescription desc = null;
							switch(info.StreamType)
							{
								case STREAM_TYPE_MPEG1_AUDIO:
									desc = new MediaDescription(MediaMajorType.MMT_AUDIO, MediaMinorType.MMT_AUDIO_MPEG1, MediaFamilyType.MFT_CALDER, ProfileType.PFL_NONE);
									break;
								case STREAM_TYPE_MPEG2_AUDIO:
									desc = new MediaDescription(MediaMajorType.MMT_AUDIO, MediaMinorType.MMT_AUDIO_MPEG2, MediaFamilyType.MFT_CALDER, ProfileType.PFL_NONE);
									break;
								case STREAM_TYPE_MPEG1_VIDEO:
									desc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_MPEG1_ES, MediaFamilyType.MFT_CALDER, ProfileType.PFL_NONE);
									break;
								case STREAM_TYPE_MPEG2_VIDEO:
									desc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_MPEG2_ES, MediaFamilyType.MFT_CALDER, ProfileType.PFL_NONE);
									break;
								case STREAM_TYPE_MPEG4_VIDEO:
									desc = new MediaDescription(MediaMajorType.MMT_VIDEO, MediaMinorType.MMT_VIDEO_MPEG4, MediaFamilyType.MFT_CALDER, ProfileType.PFL_NONE);
									break;
							}
							if(desc != null)
							{
								// Create Source
								string strName = string.Format("{0}/{1}/source/{2}", base.SourceName, (desc.MajorType == MediaMajorType.MMT_AUDIO ? "audio": "video"), info.StreamPID);
								// Names take the form source name/audio or video/source/PID, e.g.
								// prog/video/source/256 for a video stream on PID 256. The child
								// is added to the map, the source table and the name list together
								// under the lock.
								lock(this.SyncRoot)
								{
									MPTSElemenSource tsSrc = new MPTSElemenSource(strName, desc, info.StreamPID, m_fFileConn, m_srcTable, m_refCounter);
									m_streams.Add(info.StreamPID, tsSrc);
									m_srcTable.AddSource(strName, tsSrc);
									m_aTrStreams.Add(strName);
								}
							}
						}
					}
					// The PMT is adopted even when it added no new streams.
					m_progMap = optMap;
					fValid = true;
				}
			}
			else
			{

				// A packet whose PID has no child returns here, without reaching the PCR step or
				// the sinks.
				MPTSElemenSource tsSrc;
				lock(this.SyncRoot)
				{
					tsSrc = m_streams[tsp.PID] as MPTSElemenSource;
				}
				if(tsSrc == null)
				{
					return;
				}

				tsSrc.SendPacket(tsp);
				fValid = true;
			}

			// The first PCR only records m_lastPcr; each later one adds its distance from the
			// previous PCR base. For example, a last PCR of 1000 and a new one of 1090 add 90.
			// When the base goes backwards, the added step is 35 - last + new instead.
			if(m_progMap != null && tsp.PID == m_progMap.PcrPID && tsp.HasAdaptField && tsp.AdaptField.PCRFlag)
			{
				if(m_firstTS)
				{
					if(m_lastPcr > tsp.AdaptField.PCRBase)
					{
						m_timeStamp = m_timeStamp + 35 - m_lastPcr + tsp.AdaptField.PCRBase;
					}
					else
					{
						m_timeStamp = m_timeStamp + tsp.AdaptField.PCRBase - m_lastPcr;
					}
				}
				m_firstTS = true;
				m_lastPcr = tsp.AdaptField.PCRBase;
				fValid = true;
			}

			if(!fValid)
			{
				return;
			}

			// Handled packets go to this source's sinks with the running PCR timestamp and an
			// incrementing sequence number.
			MediaPacket mPacket = new MediaPacket(new SrcProfInfo(base.Description, m_timeStamp, m_seqNum++, 0), tsp.Data, 0, (uint)tsp.Data.Length);
			base.SendMediaToSinks(mPacket);
		}
		/// <summary>
		/// Maps an elementary PID to its MPTSElemenSource; additions and packet-path lookups take
		/// SyncRoot.
		/// </summary>
		private System.Collections.Hashtable m_streams = new System.Collections.Hashtable();
		private ProgMap m_progMap = null;
		private ushort m_mapPID = 0;
		/// <summary>
		/// Source-table names registered by this program, removed again in Dispose.
		/// </summary>
		private System.Collections.ArrayList m_aTrStreams = new ArrayList();
		private ulong m_lastPcr = 0;
		private ulong m_timeStamp = 0;
		private ushort m_seqNum = 0;
        /// <summary>
        /// Becomes true once the first PCR has been seen.
        /// </summary>
        private bool m_firstTS = false;
        private ISourceTable m_srcTable = null;
		private IRefCounter m_refCounter = null;
        private bool m_fFileConn = false;
    }
}
