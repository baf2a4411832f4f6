/*
 * Receives a transport stream from a network connection or a file and splits it into per-program
 * sources. ProcessData decides from the first data whether buffers begin with an RTP header, then
 * reads TS packets from each buffer. Once a program association table has been accepted, every
 * non-null packet is sent to this source's sinks. PAT sections create one MPTSProgSource per
 * listed PMT PID, registered in the shared source table, and other packets are routed to the
 * program that handles their PID. Attached sinks add and release references, this object is handed
 * to each program as its IRefCounter, and a count falling to zero disposes it.
 */
using System;
using System.Collections;
using System.IO;
using Galvoza.Core;
using Galvoza.Core.DataConn;
using Galvoza.Core.Utilities;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Galvoza.Core.Media.RTP;
using Galvoza.Core.Media.Mpeg2TS;
using Galvoza.Core.Media.Mpeg2TS.PSI;

namespace Galvoza.Calder
{
	internal class MPTSTransSource:CalderSrcBase, IRefCounter
	{
		/// <summary>
		/// Table ID of a PAT section; a PAT-PID section with any other ID is logged and ignored.
		/// </summary>
		private const uint PROGRAM_ASSOC_TABLE_ID = 0;

		/// <summary>
		/// Construct an MPTS Transport Source
		/// </summary>
		/// <param name="name">The source name</param>
		/// <param name="localAddr">The local address</param>
		/// <param name="remAddr">The remote address</param>
		/// <param name="srcTable">Source table to register the sources</param>
		public MPTSTransSource(string name, NetNode localAddr, NetNode remAddr, ISourceTable srcTable)
			: base(name, new MediaDescription(MediaMajorType.MMT_MULTIPLEXED, MediaMinorType.MMT_MULTI_MPEG_TS, MediaFamilyType.MFT_CALDER, ProfileType.PFL_NONE), localAddr, remAddr)
		{
			// The network form keeps the base receive timeout; only the file constructor below
			// also sets RxTimeout to -1.
			if(srcTable == null)
			{
				throw new ArgumentNullException();
			}

			m_srcTable = srcTable;
			base.InitTimeout = -1;
			base.CleanUp = false;
		}
		/// <summary>
		/// Transport Source constructor
		/// </summary>
		/// <param name="name">The source name</param>
		/// <param name="filePath">Path to the file having the transport stream</param>
		/// <param name="srcTable">Source table to register the sources</param>
		public MPTSTransSource(string name, string filePath, ISourceTable srcTable)
			: base(name, new MediaDescription(MediaMajorType.MMT_MULTIPLEXED, MediaMinorType.MMT_MULTI_MPEG_TS, MediaFamilyType.MFT_CALDER, ProfileType.PFL_NONE), filePath)
		{
			if(srcTable == null)
			{
				throw new ArgumentNullException();
			}

			m_srcTable = srcTable;
			base.RxTimeout = -1;
			base.InitTimeout = -1;
			base.CleanUp = false;
		}
		/// <summary>
		/// Each attached sink holds one reference, and each detached sink releases it.
		/// </summary>
		protected override void OnSinkAttach()
		{
			Addref();
		}
		protected override void OnSinkDetach()
		{
			Release();
		}

		protected override void ProcessData(byte[] buffer, int count)
		{
			// Null or empty input is ignored, and so is all data once disposal has begun.
			if(buffer == null || count <= 0)
			{
				return;
			}
			if(m_fDisposing)
			{
				return;
			}

			// The framing is decided once. A leading 'G', the TS sync byte, means raw TS packets;
			// a set high bit is taken as an RTP header. A buffer matching neither is dropped, and
			// the check runs again on the next buffer.
			if(!m_checkedForRtp)
			{
				if((char)buffer[0] == 'G')
				{
					m_hasRtp = false;
				}
				else if((buffer[0] & 0x80) == 0x80)
				{
					m_hasRtp = true;
				}
				else
				{
					LOG.WARN("Unknown media type");
					return;
				}
				m_checkedForRtp = true;
			}

			MemoryStream memStream = new MemoryStream(buffer, 0, count);
			try
			{
				if(m_hasRtp)
				{
					// The RTP header is parsed only to move the stream position past it.
					new RTPDataHeader(memStream);
				}
				// Reads packets until the stream position reaches count; invalid packets are
				// logged and null packets are not forwarded.
				while (memStream.Position < count)
				{
					TSPacket tsPacket = new TSPacket(memStream);
					if(!tsPacket.IsValid)
					{
						LOG.WARN("Invalid TS packet");
					}
					else if(!tsPacket.IsNullPacket)
					{
						// Until a PAT is accepted, only PAT packets pass. Passing packets are
						// stamped with the current absolute time converted from 100 ns units to
						// the 90 kHz clock.
						if(m_pat != null || tsPacket.IsProgAssocTab)
						{
							ulong timestamp = MediaTime.ConvertTime(MediaTime.GetAbsTimestamp(), MediaTime.RESOLUTION_100NANOS, MediaTime.RESOLUTION_90kHz);

							MediaPacket mPacket = new MediaPacket(new SrcProfInfo(base.Description, timestamp, m_seqNum++, 0), tsPacket.Data, 0, (uint)tsPacket.Data.Length);
							mPacket.Type = PacketType.PKT_DEFAULT;
							base.SendMediaToSinks(mPacket);
							// Only PAT packets that start a section and carry a payload are
							// parsed.
							if(tsPacket.IsProgAssocTab && tsPacket.PStartFlag && tsPacket.HasPayload)
							{
								PSIPayload psiData = new PSIPayload(tsPacket.Payload);
								if(psiData.PSISection.TableID != PROGRAM_ASSOC_TABLE_ID)
								{
									LOG.ERROR("PAT table id is incorrect");
								}
								else
								{
									ProgAssocTab pat = psiData.PSISection as ProgAssocTab;
									if(pat == null)
									{
										LOG.ERROR("Invalid program association table");
									}
									else if(pat.CurNextFlag && (m_pat == null || pat.Version >= m_pat.Version))
									{
										// A current PAT is adopted when none is held or its
										// version is not lower. Each listed PMT PID not yet in
										// m_progMap gets a program source named source
										// name/program/source/program number, flagged as file-fed
										// when the connection is a FileConn.
										m_pat = psiData.PSISection as ProgAssocTab;
										for(int nPrg = 0;nPrg < m_pat.ProgramCount;nPrg++)
										{
											ProgAssocTab.ProgEntry entry = m_pat.GetProg(nPrg);
											if(!m_progMap.Contains(entry.PID))
											{
												string strName = string.Format("{0}/program/source/{1}", base.SourceName, entry.ProgNum);
												MPTSProgSource tsSrc = new MPTSProgSource(strName, entry.PID, m_srcTable, m_conn is FileConn, this);
												m_progMap.Add(entry.PID, tsSrc);
												m_srcTable.AddSource(strName, tsSrc);
												m_aTrStreams.Add(strName);
											}
										}
									}
								}
							}
							else if(m_progMap.Contains(tsPacket.PID))
							{
								// A PID already in m_progMap, either a PMT PID or one learned
								// below, is routed directly.
								MPTSProgSource mProg = m_progMap[tsPacket.PID] as MPTSProgSource;
								if(mProg != null)
								{
									mProg.SendPacket(tsPacket);
								}
							}
							else // For TS packets that do not follow the order within the file, we do not have an associated PMT yet
							{
								// The handled PIDs of each program are searched, and the first
								// match is cached in m_progMap so later packets on that PID are
								// routed directly. A PID that no program claims is dropped.
								MPTSProgSource mProgTarget = null;
								foreach(MPTSProgSource mProg in m_progMap.Values)
								{
									if(mProg != null)
									{
										ushort[] pids = mProg.GetHandledPids();
										for(int nIndex = 0;nIndex < pids.Length;nIndex++)
										{
											if(tsPacket.PID == pids[nIndex])
											{
												m_progMap[pids[nIndex]] = mProg;
												mProgTarget = mProg;
												break;
											}
										}
										if(mProgTarget!=null)
										{
											break;
										}
									}
								}
								if(mProgTarget!=null)
								{
									mProgTarget.SendPacket(tsPacket);
								}
							}
						}
					}
				}
			}
			finally
			{
				memStream.Close();
			}
		}
		/// <summary>
		/// Called for each attached sink.
		/// </summary>
		public void Addref()
		{
			m_refCount++;
		}
		/// <summary>
		/// At zero, m_fDisposing is set before the base disposal so ProcessData ignores any further
		/// data.
		/// </summary>
		public void Release()
		{
			m_refCount--;
			lock(this.SyncRoot)
			{
				if(m_refCount == 0)
				{
					m_fDisposing = true;
					base.Dispose();
				}
			}
		}
		/// <summary>
		/// Unregisters every program name, disposes each program in m_progMap, then removes this
		/// source's own name; the base disposal runs in finally even if a step fails.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if(disposing)
				{
					foreach(string trSrc in m_aTrStreams)
					{
						m_srcTable.RemoveSource(trSrc);
					}
					foreach(IDisposable disSrc in m_progMap.Values)
					{
						if(disSrc != null)
						{
							disSrc.Dispose();
						}
					}
					m_srcTable.RemoveSource(base.SourceName);
				}
			}
			finally
			{
				base.Dispose (disposing);
			}
		}
		/// <summary>
		/// Maps a PMT PID, or a PID learned while routing, to the MPTSProgSource that handles it.
		/// </summary>
		private System.Collections.Hashtable m_progMap = new Hashtable();
		private bool m_hasRtp = false;
		private bool m_checkedForRtp = false;
		private ProgAssocTab m_pat = null;
		private System.Collections.ArrayList m_aTrStreams = new ArrayList();
		/// <summary>
		/// Sequence number for packets sent to this source's sinks.
		/// </summary>
		private ushort m_seqNum = 0;
		private ISourceTable m_srcTable = null;
		private int m_refCount = 0;
		private bool m_fDisposing = false;
	}
}
