using System;
using System.Collections.Generic;
using System.Threading;
using Galvoza.Core.Media;
using Galvoza.Core.Messaging;
using Galvoza.Core.Utilities;
using Galvoza.Core.Logging;

namespace Galvoza.Rensavan
{
	/// <summary>
	/// Class that represents the export of Blade data.  The export process is handled via control messaging
	/// in an asynchronous manner.  The requester of the export may request the data from the disk blade
	/// in a synchronous manner.  This class will provide media packets to any sink currently attached that is 
	/// also designated as an export media sink.
	/// </summary>
	internal class BladeExportSource : BaseMedSrc, IRefCounter
	{
		protected int m_refCount = 0;
		protected bool m_fIsStarted = false;
		protected int m_nInputNumber;
		protected string m_strExportID;
		protected ISourceTable m_srcTable;
		protected RensavanSession m_session;
		protected List<RecordVolumeInformation> m_aVolumeInfo;
		/// <summary>
		/// Filled by QueryBlocks and then walked in index order by the request thread; sorting
		/// relies on the BlockInfo comparison.
		/// </summary>
		protected SortableList m_aDiskBlocks = new SortableList();
		protected DateTime m_startExportTime;
		protected DateTime m_endExportTime;
        protected ulong m_nCurTimestamp = 0;
        /// <summary>
        /// Starts at -1 so the pre-increment in BlockRequestThread makes the first requested index
        /// 0.
        /// </summary>
        protected int m_nBlockIndex = -1;
        protected Thread m_reqThread = null;
		protected MsgRspHandler m_curBlockRequest = null;
		protected bool m_fActive = true;

		public BladeExportSource(string strSourceID, string strExportID, RensavanSession session, DateTime startTime, DateTime endTime, int nInputNumber, ISourceTable srcTable)
			: base(strSourceID, new MediaDescription(MediaMajorType.MMT_AUDIO, MediaMinorType.MMT_AUDIO_G711_ALAW, MediaFamilyType.MFT_RENSAVAN_RECORD)) //placeholder - not used
		{
			// An infinite init timeout and disabled factory clean-up keep the source alive until
			// the block thread finishes or the last sink detaches.
			InitTimeout = Timeout.Infinite;
			CleanUp = false;
			m_nInputNumber = nInputNumber;
			m_startExportTime = startTime;
			m_endExportTime = endTime;
			m_srcTable = srcTable;
			m_session = session;
			m_strExportID = strExportID;
            // install a default control interface, with a blank keyframerequest handler
            SetControlInterface(new BaseLiveSrcCtrl(null));
		}

        protected override bool IsStarted
		{
			get 
			{
				lock (SyncRoot)
				{
					return m_fIsStarted;
				}
			}
		}

        /// <summary>
        /// Removes the source from the access layer after its entire content has been played
        /// </summary>
        /// <param name="objState"></param>
        private void RemoveAccessLayerSrc(object objState)
        {
            m_srcTable.RemoveSource(base.SourceName);
        }

		/// <summary>
		/// Fetches every queued block in sequence until the list runs out or Dispose clears
		/// m_fActive; always schedules disposal on exit.
		/// </summary>
		protected void BlockRequestThread()
		{
			try
			{
                // The pre-increment means m_nBlockIndex ends one past the last block, so it cannot
                // be reused to resend blocks.
                while ((++m_nBlockIndex) < m_aDiskBlocks.Count && m_fActive)
                {
					RequestBlock();
				}
			}
			catch (ThreadAbortException)
			{
				// intentional
			}
			finally
			{
				// Disposes on a pool thread, never on this one, because Dispose aborts m_reqThread
				// and would otherwise abort itself mid-cleanup.
				ThreadPool.QueueUserWorkItem(new WaitCallback(AsyncDispose));
			}
		}
		protected override void StartStreaming()
		{
			try
			{
				// A source can be started only once; a second start throws.
				if (IsStarted)
				{
					throw new InvalidOperationException("Source has already been started");
				}
				if (!QueryBlocks())
				{
					throw new InvalidOperationException(string.Format("ExportSource - cannot be started {0}", SourceName));
				}
                // Throws when no stored block matches the span and input, so no thread is created
                // for an empty export.
                if (m_aDiskBlocks.Count == 0)
                {
                    throw new InvalidOperationException(string.Format("ExportSource - cannot be started - No valid data within range {0}", SourceName));
                }
                m_reqThread = new Thread(new ThreadStart(BlockRequestThread));
                m_reqThread.Priority = ThreadPriority.AboveNormal;
                // Set before Start so IsStarted is already true by the time the thread runs.
                m_fIsStarted = true;
                m_reqThread.Start();
			}
			catch (Exception e)
			{
				throw e;	//throw it up
			}
		}
		public void Addref()
		{
			Interlocked.Increment(ref m_refCount);
		}
		public void Release()
		{
			// The last release disposes the source; a count that drops below zero also disposes.
			if (Interlocked.Decrement(ref m_refCount) <= 0)
			{
				Dispose();	//all sinks have been removed, so just clean up	
			}
		}
		protected override void OnSinkAttach()
		{
			// Each attached sink holds one reference, so detaching the final sink tears the export
			// down.
			Addref();
			base.OnSinkAttach();
		}
		protected override void OnSinkDetach()
		{
			Release();
			base.OnSinkDetach();
		}

		/// <summary>
		/// Requests the mini headers for all blocks within the specified range 
		/// </summary>
		protected bool QueryBlocks()
		{
			// Holds SyncRoot for the whole query, so IsStarted readers wait until the block list
			// is built.
			lock (SyncRoot)
			{
                /* query the device for the start and end time */
                MsgRspHandler rspHandler = new MsgRspHandler();
                KTMultiVolumeInfoRequest pVolumeInfoRequest = new KTMultiVolumeInfoRequest();
                try
                {
                    if (!m_session.SendControlMessage(pVolumeInfoRequest, rspHandler, (int)KTMsgType.MULTI_VOLUME_INFO_REQ))
                    {
                        return false;
                    }
                    KTMultiVolumeInformationReply pReply = rspHandler.ResponseMessage as KTMultiVolumeInformationReply;
                    if (pReply == null)
                    {
                        return false;
                    }
                    // May be null, which QueryDiskVolumes then reports as failure.
                    m_aVolumeInfo = pReply.DiskVolumes;
                }
                finally
                {
                    rspHandler.Dispose();
                }
                if (!QueryDiskVolumes())
                {
                    return false;
                }
			}
            return true;
		}

        /// <summary>
        /// Picks volumes overlapping the span, then keeps their blocks that overlap it and match
        /// the input number.
        /// </summary>
        private bool QueryDiskVolumes()
        {
            if (m_aVolumeInfo == null)
            {
                return false;
            }
            /* find all disk volumes that include the range in question */
            List<int> volCandidates = new List<int>();
            int i, j;
            // If no volume overlaps, the span is moved onto recorded data with its length kept,
            // and the search is repeated.
            do
            {
                for (i = 0; i < m_aVolumeInfo.Count; i++)
                {
					// Overlap test is inclusive at both ends, so a block touching the span edge is
					// included.
					if (m_endExportTime >= m_aVolumeInfo[i].StartTime.ActualDateTime &&
						m_startExportTime <= m_aVolumeInfo[i].EndTime.ActualDateTime)
                    {
                        volCandidates.Add(i);
                    }
                }
                if (volCandidates.Count == 0)
                {
                    /* if the volume does not contain any data within range simply set the range to the last valid block */
                    /* fix start and end export times to begin and end of unit */
                    if (m_aVolumeInfo.Count == 0)
                    {
                        return true;
                    }
                    DateTime startTime = DateTime.MaxValue;
                    DateTime endTime = DateTime.MinValue;
                    // Example: a 10-minute request that lies after the last recording becomes the
                    // final 10 minutes before the latest end time.
                    TimeSpan duration = m_endExportTime - m_startExportTime; //we will have to clip length - default to speficied length 
                    for (j = 0; j < m_aVolumeInfo.Count; j++)
                    {
						if (m_aVolumeInfo[j].StartTime.ActualDateTime < startTime)
						{
							startTime = m_aVolumeInfo[j].StartTime.ActualDateTime;
						}
						// Start and end times are both checked against each bound, so volumes
						// whose end precedes their start still widen the range.
						if (m_aVolumeInfo[j].EndTime.ActualDateTime < startTime)
						{
							startTime = m_aVolumeInfo[j].EndTime.ActualDateTime;
						}
						if (m_aVolumeInfo[j].StartTime.ActualDateTime > endTime)
						{
							endTime = m_aVolumeInfo[j].StartTime.ActualDateTime;
						}
						if (m_aVolumeInfo[j].EndTime.ActualDateTime > endTime)
						{
							endTime = m_aVolumeInfo[j].EndTime.ActualDateTime;
						}
                    }
                    // Span wholly after the recorded range: slide it back to finish at the latest
                    // recorded time.
                    if (m_startExportTime > endTime)
                    {
                        /* time has run out figure out and new zero point (called because it reached the end of the disk */
                        m_startExportTime = endTime.Subtract(duration);
                        m_endExportTime = endTime;
                    }
                    // Span wholly before the recorded range: slide it forward to begin at the
                    // earliest recorded time.
                    else if (m_endExportTime < startTime)
                    {
                        m_startExportTime = startTime;
                        m_endExportTime = m_startExportTime.Add(duration);
                    }
                    else
                    {
                        return true;
                    }
                }
            } while (volCandidates.Count == 0);

            for (i = 0; i < volCandidates.Count; i++)
            {
                KTMultiVolumeMiniHeaderRequest pVolMiniHeaderReq = new KTMultiVolumeMiniHeaderRequest();
                // The volume index is sent as a byte, so indexes above 255 wrap.
                pVolMiniHeaderReq.DiskVolume = (byte)volCandidates[i];
                MsgRspHandler rspHandler = new MsgRspHandler();
                try
                {
                    if (!m_session.SendControlMessage(pVolMiniHeaderReq, rspHandler, (int)KTMsgType.MULTI_VOLUME_MINIHEADER_REQ))
                    {
                        return false;
                    }
                    KTBladeMiniHeaderBlockDataReply responseMsg = rspHandler.ResponseMessage as KTBladeMiniHeaderBlockDataReply;
                    if (responseMsg == null)
                    {
                        return false;
                    }
                    if (responseMsg.VolumeMiniHeaders != null)
                    {
                        for (j = 0; j < responseMsg.VolumeMiniHeaders.Count; j++)
                        {
							if (m_endExportTime >= responseMsg.VolumeMiniHeaders[j].StartRecordTime.ActualDateTime &&
								m_startExportTime <= responseMsg.VolumeMiniHeaders[j].EndRecordTime.ActualDateTime &&
								m_nInputNumber == responseMsg.VolumeMiniHeaders[j].InputNumber)
                            {
                                BlockInfo pInfo = new BlockInfo();
                                pInfo.nBlockNumber = responseMsg.VolumeMiniHeaders[j].BlockNumber;
                                // Records the volume that reported the block, taken from the
                                // request.
                                pInfo.nDiskVolume = pVolMiniHeaderReq.DiskVolume;
                                pInfo.dtStartTime = responseMsg.VolumeMiniHeaders[j].StartRecordTime.ActualDateTime;
                                pInfo.dtEndTime = responseMsg.VolumeMiniHeaders[j].EndRecordTime.ActualDateTime;
                                m_aDiskBlocks.Add(pInfo);
                            }
                        }
                    }
                }
                finally
                {
                    rspHandler.Dispose();
                }
            }
            return true;
        }

		protected void AsyncDispose(object objState)
		{
			// Waits five seconds before disposal so the final packets can drain to sinks.
			Thread.Sleep(5000);
			Dispose();
		}

		protected override void Dispose(bool fDisposing)
		{
			lock (SyncRoot)
			{
				try
				{
					if (!IsDisposed)
					{
						if (fDisposing)
						{
							// Cleared first so the request loop stops before its thread is
							// aborted.
							m_fActive = false;
							if (m_reqThread != null)
							{
								m_reqThread.Abort();
								m_reqThread = null;
							}
							if (m_curBlockRequest != null)
							{
								// Completing the pending request releases a thread blocked waiting
								// on the device reply.
								m_curBlockRequest.Complete();
								m_curBlockRequest = null;
							}
                            m_session.RemoveSource(m_strExportID);

                            /* remove source from access layer */
                            ThreadPool.QueueUserWorkItem(new WaitCallback(RemoveAccessLayerSrc), this);
						}
					}
				}
				finally
				{
					base.Dispose(fDisposing);
				}
			}
		}
		/// <summary>
		/// For each ready block requests the block from the device and attempts to pass it on to the sink
		/// if possible
		/// </summary>
		protected bool RequestBlock()
		{
			/* request the block */
			MsgRspHandler rspHandler = new MsgRspHandler();
			// The thread loop guarantees m_nBlockIndex is within range here.
			BlockInfo pInfo = (BlockInfo)m_aDiskBlocks[m_nBlockIndex];
			KTSendDataBlockRequest pDataBlockReq = new KTSendDataBlockRequest();
			pDataBlockReq.BlockNumber = pInfo.nBlockNumber;
			try
			{
				// Published so Dispose can complete the request and unblock this thread.
				m_curBlockRequest = rspHandler;
				if (!m_session.SendControlMessage(pDataBlockReq, rspHandler, (int)KTMsgType.SEND_BLOCK_REQUEST))
				{
					return false;
				}
				KTRawDataBlock responseMsg = rspHandler.ResponseMessage as KTRawDataBlock;
				if (responseMsg == null)
				{
					return false;
				}

				/* create the media packet and pass it through */
				ulong nDuration = 1;
				if (m_nBlockIndex > 0)
				{
					TimeSpan diff = (((BlockInfo)m_aDiskBlocks[m_nBlockIndex]).dtStartTime - ((BlockInfo)m_aDiskBlocks[m_nBlockIndex-1]).dtStartTime);
					// Example: blocks starting 2 s apart add 2000 ms converted to the standard
					// clock rate.
					nDuration = MediaTime.ConvertTime((ulong)diff.TotalMilliseconds, (uint)MediaTime.NumericRate.MS, (uint)MediaTime.NumericRate.STANDARD_CLOCK);
				}
				m_nCurTimestamp += nDuration;
				// Timestamps are cumulative across the export, not wall-clock times.
				SrcProfInfo profInfo = new SrcProfInfo(Description, m_nCurTimestamp, 0, 0);
				MediaPacket packet = new MediaPacket(profInfo, responseMsg.BlockData, (uint)responseMsg.BlockDataOffset, (uint)responseMsg.BlockDataLen, null);
				/* bodge!  To be on the safe side, we should mark the outgoing media type as "Export", then the sink can choose to ignore/use it. Or assign a 
				 * special Source type? */
				packet.Type = PacketType.PKT_DEFAULT;
				SendMediaToSinks(packet);
			}
			finally
			{
				rspHandler.Dispose();
				m_curBlockRequest = null;
			}
			return true;
		}
	}
}
