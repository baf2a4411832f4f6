/*
 * Records media sources into session files, keeps each session in a database, and later exports,
 * segments, streams out or imports those recordings. A new session gets its source through the
 * access router and a Recording sink from CreateRecordingSink, and the sink is attached to the
 * source. Live sinks are held in m_recs, which is read and written under SyncRoot. The sinks call
 * back through the IRecObserver methods to update the database and fire events. Exports and
 * segments build a SegmentSession over the recorded files, feed it into a sink and clean up in
 * finally blocks; cancelable exports are tracked in m_activeExports under a lock on that
 * dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;

using Galvoza.Core.Access;
using Galvoza.Core.Data;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using static Galvoza.Core.Media.MediaStatsHandler;
using Galvoza.Core.Media.Recording;
using Galvoza.Core.Utilities;
using Galvoza.Shared;
using Galvoza.Shared.Data;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.SDKs.NMRecordSDK
{
	/////////////////////////////////////////////////////////////////////////
	// The public recording service object
	/////////////////////////////////////////////////////////////////////////

	internal sealed class Recorder : ComponentBase, IRecorderInternal, IRecObserver
	{
		/// <summary>
		/// Size of the copy buffer used by ExportSessionToStream and ImportSessionFromStream (64
		/// KiB). Each stream read or write moves at most this many bytes.
		/// </summary>
		private const int FILE_BUFFER_SZ = 0x10000;
		private const int FILE_HEADER_SZ = 0x14;
		private const string NEW_FORMAT_ID = "Cs07";
        /// <summary>
        /// Four-byte ASCII marker that ExportSessionToStream writes first. ImportSessionFromStream
        /// rejects any stream that does not begin with exactly these bytes.
        /// </summary>
        private const string NEW_FORMAT_ID_2 = "CS08";
        /// <summary>
        /// Four-byte ASCII marker written after the last file of an exported stream. On import a
        /// different value is only logged, but a stream that ends before these four bytes fails the
        /// import.
        /// </summary>
        private const string NEW_FORMAT_TAIL = "END ";
        private const string DVD_PARAM_BKIMG = "dvdBkImage";
        private const string DVD_PARAM_TITLE = "dvdTitle";
        private const string DVD_SESSION_INFOS = "dvdSessions";
        private const int ZIP_COMP = 5;
        private const int ZIP_BLOCK_SZ = 102400;
        private const string ZIP_META_NAME = "recordingMetaInfo";
        private const string ZIP_REC_NAME = "recordingName";
        private const string ZIP_LENGTH_INFO = "recLengthInfo";

        #region Database

        /// <summary>
        /// Holds all persistent session state: rows, extended parameters and meta data. The
        /// constructor rejects null before any other member can use it.
        /// </summary>
        private IRecDbInternal	    m_db;
		/// <summary>
		/// Returned unchanged by GetMaxActiveSessionCount.
		/// </summary>
		private int                 m_maxRecs;
        /// <summary>
        /// Active Recording sinks keyed by recording ID. Every access is made while holding
        /// SyncRoot. Entries are added by CreateRecordingSink and removed by StopRecordingSink, or
        /// replaced on restart. Dispose sets the field to null, so later members rely on
        /// CheckDisposed before touching it.
        /// </summary>
        private Hashtable           m_recs = new Hashtable();
		private IRecorderInternal   m_iThis;
		/// <summary>
		/// Used only by a forced DeleteSession, to delete the playback sessions that reference the
		/// recording being deleted.
		/// </summary>
		private IPlayerInternal     m_iPlay;
        /// <summary>
        /// Maps an export ID to the SegmentSession streaming it, so CancelExport on another thread
        /// can stop it. Entries exist only while ExportSession or ExportSegment is running.
        /// Dictionary.Add throws if the same export ID is already registered.
        /// </summary>
        private Dictionary<string, SegmentSession> m_activeExports = new Dictionary<string, SegmentSession>();

        #endregion

		#region Constructor

		/// <summary>
		/// Stores the dependencies, registers default recording properties, then finishes sessions
		/// left open by an earlier run. The order matters: CompleteActiveRecordings needs m_db and
		/// reads a property, so it must run last.
		/// </summary>
		internal Recorder(IPropertyTable props, String location, IRecDbInternal db, int maxRecs, IPlayerInternal player, 
            SafeLock syncRoot )
			: base( props, syncRoot, location )
		{
			m_iThis = this;
            
            // Checked before anything stores or uses the database. The exception is thrown without
            // a parameter name.
            if( db == null )
            {
                throw new ArgumentNullException();
            }

            m_db = db;
            m_maxRecs = maxRecs;
            m_iPlay = player;

			Path.Combine(location, "Recordings");

			// These defaults are the keys that CreateRecordingSink and ReapRecording later read
			// from the combined property table. recChunkCount and recChunkLength default to their
			// type's maximum and recChunkSpan to one hour. recKeyFramePeriod -1 and recWriteSize 0
			// are handed to Recording as they are.
			Props.GetOrSet( "recFileStore",        "Recordings" );
			Props.GetOrSet( "recChunkCount",       int.MaxValue );
			Props.GetOrSet( "recChunkLength",      long.MaxValue );
			Props.GetOrSet( "recChunkSpan",        TimeSpan.FromHours( 1 ) );
			Props.GetOrSet( "recPreAlarmTimeSpan", TimeSpan.Zero );
			Props.GetOrSet( "recFileSuffix",       ".rec" );
			Props.GetOrSet( "recStartMeta",        "Recording session created" );
			Props.GetOrSet( "recEndMeta",          "Recording session ended");
			Props.GetOrSet( "recSavePeriod",       10000 );
			Props.GetOrSet( "recKeyFramePeriod",   -1 );
			Props.GetOrSet( "recWriteSize",        0 );

			// Must run after the property defaults are set, because it reads the dbFaultEndMeta
			// property and stores its default in the same table.
			CompleteActiveRecordings();
		}
		
		#endregion

		#region Destructor

		/// <summary>
		/// Under SyncRoot, copies the active recordings into a list, queues their disposal on a
		/// thread-pool thread, and clears and nulls m_recs. The lock is therefore released without
		/// waiting for any recording to shut down. With disposing false, nothing is done.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			ArrayList list;

			using( SyncRoot.Enter() )
			{
				if( disposing )
				{
					if( m_recs != null )
					{
						list = new ArrayList();
						list.AddRange( m_recs.Values );
						// A separate list is needed because m_recs is cleared straight after. The
						// worker disposes the recordings from this copy.
						ThreadPool.QueueUserWorkItem( new WaitCallback( AsyncRecDispose ), list );
						m_recs.Clear();
						m_recs = null;
					}
				}
			}
		}

		#endregion

		#region helper methods

		/// <summary>
		/// The machine name is stored as the creator of sessions. CompleteActiveRecordings uses it
		/// to select only this machine's unfinished sessions.
		/// </summary>
		private string CreatorID
		{
			get { return Environment.MachineName; }
		}

		/// <summary>
		/// Copies each NamedValue into dict under its Name and returns the same dict. Later values
		/// overwrite earlier ones and existing keys. For example, a recSavePeriod already loaded
		/// from the database is replaced by one in values. A null values array returns dict
		/// unchanged.
		/// </summary>
		private IDictionary CreateParamTable( IDictionary dict, NamedValue[] values )
		{
			if( values != null )
			{
				foreach( NamedValue prop in values )
				{
					dict[prop.Name] = prop;
				}
			}

			return dict;
		}

		/// <summary>
		/// For every session the database still lists as active for this creator, opens its media
		/// file and marks the session complete. The end time comes from the file and the end meta
		/// from dbFaultEndMeta. Failures are logged per session so the loop continues. Each opened
		/// file is released in its own try.
		/// </summary>
		private void CompleteActiveRecordings()
		{
            string defMeta = "Completed on reload after unclean database shutdown";
            string dbFault = (string)Props.GetOrSet("dbFaultEndMeta", defMeta);
			// Filtered by CreatorID, so sessions that other machines created in a shared database
			// are left alone.
			NmrRecSet activeRecs = m_db.GetSessionsByState(true, false, CreatorID, null, null, NmrMetaFlags.ALL);
			if (activeRecs != null)
			{
				MediaFileContainer mfc;

				foreach (NmrRecSet.RecsRow rec in activeRecs.Recs)
				{
					mfc = null;

					try
					{
						mfc = MedFileMgr.Instance.GetMediaFile(rec.Location);

						LOG.INFO_SDK("Completing session. " + rec.RecID + " was not completed properly");

						// The container's EndTime is read as ticks and turned into a DateTime, so
						// the recorded end reflects the data actually written, not the time of the
						// restart.
						m_db.CompleteRecording(rec.RecID, dbFault, new DateTime((long)mfc.EndTime), true);
					}
					catch (Exception e)
					{
                        string meta = "Failed to complete recording session on restart" + rec.RecID +
                                " was not completed properly: {0}";

                        LOG.ERROR_SDK(meta, e.ToString());
						
						// Only a missing file removes the database entry. Any other failure leaves
						// the session active, so it is tried again on the next start.
						if (e is FileNotFoundException)
						{
							m_db.RemoveEntry(rec.RecID);
						}
					}

					try
					{
						if (mfc != null)
						{
							MedFileMgr.Instance.ReleaseMediaFile(mfc);
							mfc = null;
						}
					}
					catch 
					{
					}

				}
			}
		}

		/// <summary>
		/// Resolves both paths to full form and tests, ignoring case, whether path lies under
		/// folder. A null or empty folder means the current directory. The trailing separator keeps
		/// sibling names from matching: with base "C:\data\Rec\", "C:\data\Recordings\x" fails.
		/// GetFullPath resolves ".." segments, so "..\x" is tested against its real location.
		/// </summary>
		private static bool IsInsideFolder(string folder, string path)
		{
			string baseDir = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder);

			if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
				baseDir += Path.DirectorySeparatorChar;

			return Path.GetFullPath(path).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Loops because Stream.Read may return fewer bytes than asked. Throws EndOfStreamException
		/// if the stream ends before count bytes arrive. A count of 0 returns an empty array, and a
		/// negative count makes the array allocation throw.
		/// </summary>
		private byte[] ReadBuffer(Stream stream, int count)
		{
			int	    cnt = 0;
			byte[]	buff = new byte[count];

			while (cnt < count)
			{
				int nread = stream.Read(buff, cnt, count - cnt);

				if (nread < 1)
					throw new EndOfStreamException("Reached the end of the stream");

				cnt += nread;
			}
			return buff;
		}

		/// <summary>
		/// SourceShutdown handler that CreateRecordingSink subscribes for every Recording. It stops
		/// the session without detaching the sink from its source, then fires recsourceshutdown
		/// with the sink name. Every exception is caught and logged as a warning.
		/// </summary>
		void OnRecShutdown(String recid)
		{
			try
			{
				LOG.INFO_SDK("Signal to shutdown RECORDING {0}", recid);
				Recording _recording = null;

				using (SyncRoot.Enter())
				{
					// Only the lookup is done under the lock. StopSession takes SyncRoot again on
					// its own.
					_recording = (Recording)m_recs[recid];
				}

				if (_recording == null)
				{
					LOG.WARN_SDK("Session already shutdown");
					return;
				}

				try
				{
					// fDetach false: the sink stays attached to the source that signalled the
					// shutdown. Failures are ignored so the event below still fires.
					StopSession(recid, null, false);
				}
				catch
				{
				}

				if (((IMediaSink)_recording).SinkName.ToLower().IndexOf("audio") != -1)
				{
					RecAccess.FireRecEvent("recsourceshutdown", ((IMediaSink)_recording).SinkName, null);
				}
				else
				{
					RecAccess.FireRecEvent("recsourceshutdown", ((IMediaSink)_recording).SinkName, null);
				}
			}
			catch (Exception e)
			{
				LOG.WARN_SDK( "Failed to signal shutdown for recording {0} {1}", recid, e.Message );
			}
		}

		/// <summary>
		/// Fetches one recording and checks the answer. No row gives ArgumentException; more than
		/// one row, or a row whose RecID differs from id, gives ApplicationException. The whole set
		/// is returned so callers can read its ExtData and MetaData tables as well as rinf.
		/// </summary>
		private NmrRecSet GetSingleRecInfo(string id,
										   bool fIncludeParams,
										   bool fIncludeMeta,
										   out NmrRecSet.RecsRow rinf)
		{
			NmrRecSet set = m_db.GetRecordingInfo(id, fIncludeMeta, fIncludeParams);

			if (set.Recs.Count < 1)
				throw new ArgumentException("Specified recording doesn't exist");

			if (set.Recs.Count > 1)
				throw new ApplicationException("Received invalid response from database ( too many entries )");

			rinf = set.Recs[0];

			if (rinf.RecID != id)
				throw new ApplicationException("Received invalid response from database( wrong id )");

			return set;
		}


        /// <summary>
        /// Sends a "start" access command for target, carrying every property except
        /// watermarkPassword, and throws with the response message if it fails. It then looks up
        /// the media source by the same target. fStartSource reports the response's StartRequired
        /// flag; the callers use it to decide whether to send "startstream" after attaching a sink.
        /// </summary>
        private IMediaSource GetSource(String target, NamedValue[] props, out bool fStartSource)
		{
			fStartSource = false;

			LOG.INFO_SDK("Getting source {0}", target);

			AccCmd startCmd               = new AccCmd("start", target);
            String watermarkPassword      = null;

			if (props != null) // combined params can be null
			{
				foreach (NamedValue prop in props)
				{
                    if (prop.Name == "watermarkPassword")
                    {
                        // The watermark password is handed to the source directly
                        // and is kept out of the source access command

                        watermarkPassword = prop.ValueString;

                        continue;
                    }

					startCmd.AddParam(prop.Name, prop.Value);
				}
			}


			AccResp resp = Router.SendCommand(startCmd);

			if (!resp.Success)
				throw new Exception(resp.Message);

			// Set only after a successful response. If the command fails, the out value stays
			// false because the method throws.
			fStartSource = resp.StartRequired;

            IMediaSource src = Router.GetMediaSource(target);

			if (src == null)
				throw new Exception("Media source not found");

            // The password is applied only to a BaseMedSrc that is not already watermarking. Other
            // sources, or one already watermarking, keep their current state.
            if (watermarkPassword != null && src is BaseMedSrc)
            {
                BaseMedSrc bmSrc = src as BaseMedSrc;

                if (bmSrc.Watermarking == false)
                {
                    bmSrc.SetWatermarkPW(watermarkPassword);
                }
            }
            
			LOG.INFO_SDK("Got source {0}", target);

			return src;
		}

		/////////////////////////////////////////////////////////////////////
		// threaded members
		/////////////////////////////////////////////////////////////////////

		private void AsyncRecDispose(object state)
		{
			// Disposes each recording handed over by Dispose. A failure is logged and the loop
			// moves on, so one recording cannot stop the others from being disposed.
			ArrayList list = state as ArrayList;

			foreach (Recording rec in list)
			{
				try
				{
					rec.Dispose();
				}
				catch (Exception e)
				{
					LOG.ERROR("Failed to dispose recording", e);
				}
			}
		}

		#endregion

		#region INmrRecorder Members

		/// <summary>
		/// Fills all four values from the global StatHandler. Disk read throughput and network
		/// input both use GlobalInputBitRate with different contexts, while the write and send
		/// values come from their own global properties.
		/// </summary>
		void INmrRecorder.GetAggregateStats(
			out double nDiskReadThroughput, 
			out double nDiskWriteThroughput,
			out double nNetInputBitrate, 
			out double nNetOutputBitrate)
		{
			nDiskReadThroughput = StatHandler.GlobalInputBitRate(STAT_CONTEXT_TYPE.STAT_CONTEXT_DISK);
			nDiskWriteThroughput = StatHandler.GlobalWriteThroughput;

			nNetInputBitrate = StatHandler.GlobalInputBitRate(STAT_CONTEXT_TYPE.STAT_CONTEXT_NETWORK);
			nNetOutputBitrate = StatHandler.GlobalSendBitRate;
		}

		/// <summary>
		/// Both outputs are always assigned non-null objects. An empty ID or an inactive session
		/// returns them at their initial values. For an active session, input figures come from the
		/// source's input handler and output figures from the sink's output handler; a missing
		/// handler leaves that output at its initial value.
		/// </summary>
		void INmrRecorder.GetSessionStats(
			string recid,
			out InputStatistics inputStats,
			out WriteStatistics writeStats)
		{
			Recording rec = null;
			writeStats = new WriteStatistics();
			inputStats = new NetReceiveStatistics();

			if (recid == null || recid == String.Empty)
			{
				LOG.WARN_SDK("'{0}' is not a valid recording ID", recid);
				return;
			}

			using (SyncRoot.Enter())
			{
				rec = (Recording)m_recs[recid];
			}

			if (rec == null)
			{
				LOG.WARN_SDK("Session already stopped");
				return;
			}

			IMediaSource src = rec.Source;
			IStatHandler handler = GetStatHandler(src.StatHandlers,
								STAT_HANDLER_TYPE.STAT_HANDLER_INPUT);

			if (handler != null)
			{
				// The cast assumes the input handler is an InputStats. A different implementation
				// would throw InvalidCastException here.
				InputStats istats = (InputStats)handler;

				// A network context yields NetReceiveStatistics with sequence, bitrate and drop
				// counts. Any other context yields ReadStatistics with read throughput.
				if (handler.HandlerContext == STAT_CONTEXT_TYPE.STAT_CONTEXT_NETWORK)
				{
					inputStats = new NetReceiveStatistics();
				}
				else
				{
					inputStats = new ReadStatistics();
				}

				inputStats.nPackets = (ulong)istats.ReadPackets;
				inputStats.nBytes = (ulong)istats.ReadBytes;
				inputStats.nBlocks = (ulong)istats.ReadBlocks;
				inputStats.nAvgBlockTime = istats.AvgBlockTime;

				if (handler.HandlerContext == STAT_CONTEXT_TYPE.STAT_CONTEXT_NETWORK)
				{
					((NetReceiveStatistics)inputStats).nOutOfSequence = (ulong)istats.OutOfSequencePackets;
					((NetReceiveStatistics)inputStats).nInputBitrate = istats.InputBitRate;
					((NetReceiveStatistics)inputStats).nDroppedPackets = (ulong)istats.DroppedPackets;
				}
				else
				{
					((ReadStatistics)inputStats).nReadThroughput = istats.InputBitRate / 8;
				}
			}

			handler = GetStatHandler(((IMediaSink)rec).StatHandlers, 
						STAT_HANDLER_TYPE.STAT_HANDLER_OUTPUT);
			if (handler != null)
			{
				WriteStats wstats = (WriteStats)handler;

                writeStats.nPackets = (ulong)wstats.WrittenPackets;
                writeStats.nBytes = (ulong)wstats.WrittenBytes;
                writeStats.nBlocks = (ulong)wstats.WrittenBlocks;
				// Converted from bits to bytes per second the same way as the input throughput.
				writeStats.nWriteThroughput = wstats.WriteBitrate / 8;
				writeStats.nAvgBlockWriteTime = wstats.AverageWriteTime;
			}
		}

		/// <summary>
		/// Returns the first handler whose HandlerType matches, or null when the array is null or
		/// has no match.
		/// </summary>
		private IStatHandler GetStatHandler(IStatHandler[] aStats, 
			STAT_HANDLER_TYPE nHandleType)
		{
			if (aStats != null)
			{
				for (int i = 0; i < aStats.Length; i++)
				{
					if (aStats[i].HandlerType == nHandleType)
					{
						return aStats[i];
					}
				}
			}

			return null;
		}

		NmrRecSet INmrRecorder.GetActiveSessions()
		{
			// Unlike CompleteActiveRecordings, no creator filter is passed, so active sessions of
			// every machine in the database are returned.
			return m_db.GetSessionsByState(true, false,
										   null, null, null, NmrMetaFlags.ALL);
		}

		private object GetExtParamValue(NmrRecSet.RecsRow rec, string name)
		{
			if (rec == null || name == null)
				return null;

			// search for the record parameter;
			NmrRecSet theSet = rec.Table.DataSet as NmrRecSet;

			NmrRecSet.ExtDataRow extRow = theSet.ExtData.FindByNameRecID(name, rec.RecID);

			if (extRow == null)
				return null;

			return extRow.Value;
		}


		/// <summary>
		/// Returns silently for an empty ID, null properties or a session that is no longer active.
		/// Only the m_recs lookup is locked; the update itself runs on the Recording outside
		/// SyncRoot.
		/// </summary>
		void INmrRecorder.UpdateRecordingParams(string recid, NamedValue[] recProps)
		{
			CheckDisposed();

			if (recid == null || recid == String.Empty || recProps == null)
			{
				LOG.WARN_SDK("'{0}' is not a valid recording ID", recid);
				return;
			}

			Recording rec = null;

			// find the recording
			using (SyncRoot.Enter())
			{

				LOG.INFO_SDK("UpdateRecordingParams RECORD Session {0}.", recid);

				rec = (Recording)m_recs[recid];
			}

			if (rec == null)
			{
				LOG.WARN_SDK("Session stopped");
				return;
			}

			rec.UpdateRecParams(recProps);
		}

		/// <summary>
		/// Reattaches a new sink to a recording that already has a database row. It reads the
		/// source target and file location from the row and merges the stored extended parameters
		/// with sinkProps, with sinkProps winning. The sink is created with fRestart set, so an
		/// existing sink with the same ID is replaced, no new row is made and the same file
		/// location is reused. The database row is updated only after attach and start succeed.
		/// </summary>
		void INmrRecorder.RestartSession(String strRecID, 
            NamedValue[] srcProps, NamedValue[] sinkProps)
		{
			LOG.INFO_SDK("Re-Starting RECORD session with ID {0}", strRecID);
            
			CheckDisposed();

			///////////////////////////////////////////////////////////////////////
			// Get DB entry for recording and find source string
			///////////////////////////////////////////////////////////////////////

            bool fIsAudioRec = false;
			String strSource = null;
			IMediaSink sink = null;
			NmrRecSet.RecsRow rinf = null;

            NmrRecSet recset = m_db.GetRecordingInfo(strRecID, false, true);

            if (recset == null || recset.Recs.Count != 1)
            {
                throw new ArgumentException(String.Format("Recording not found {0}", strRecID));
            }

            rinf = recset.Recs[0];

            strSource = rinf.Source;

            if (strSource == null)
            {
                throw new InvalidOperationException(String.Format("Recording {0} does not have a source target string", strRecID));
            }

			// The match is case-sensitive here. CreateSegmentEx and OnFileEnd lower-case the
			// source first. The result only chooses the "audio" or "video" sink name.
			fIsAudioRec = strSource.IndexOf( "audio" ) >= 0;
		

			///////////////////////////////////////////////////////////////////////
			// Attach the recording initiation and controls to the source
			///////////////////////////////////////////////////////////////////////

			// 1) Get the source
            bool fStartSource = false;
            IMediaSource src = GetSource(strSource, srcProps, out fStartSource);

			
			// 2) Generate a sink and add it to the source

			//   merge all params recorded in the DB and params passed in.
			Hashtable paramTable   = new Hashtable();

			// get paramTable from db
			foreach (DataRow paramRow in rinf.GetChildRows("RecExtData"))
			{
				// Stored parameters come back as strings with a type name and are rebuilt into
				// NamedValue objects keyed by name, so CreateParamTable can override them by name.
				NmrRecSet.ExtDataRow extRow = (NmrRecSet.ExtDataRow)paramRow;
				NamedValue param = new NamedValue(extRow.Name, extRow.Type, extRow.Value);
				paramTable[param.Name] = param;
			}

			IDictionary combinedParams = CreateParamTable(paramTable, sinkProps);

			// create and attach the rec sink
			try
			{
				LOG.INFO_SDK("Restarting recording sink for RecID {0}", strRecID);
				NamedValue[] tmpParamArray = null;

				// An empty merged table passes null rather than a zero-length array.
				if (combinedParams.Count > 0)
				{
					// create an array for the recording
					tmpParamArray = new NamedValue[combinedParams.Count];
					combinedParams.Values.CopyTo(tmpParamArray, 0);
				}

				sink = ((IRecorderInternal)this).CreateRecordingSink(strRecID,
					tmpParamArray, fIsAudioRec ? "audio" : "video", strSource, 
                    rinf.Location, true);

				// 3) Attach the sink to the source
				//
				try
				{
					LOG.INFO_SDK("Attaching sink {0} to source {1}", sink.SinkName, src.SourceName);

					src.AttachMediaSink(sink);
				}
				catch (Exception e)
				{
					// Stopping the sink removes it from m_recs and records the failure text as end
					// meta before the exception is rethrown.
					LOG.WARN_SDK("Failed to attach sink to source: {0}", e);

					NamedValue[] recMeta = new NamedValue[] 
						{ new NamedValue("recEndMeta",e.Message) };

					((IRecorderInternal)this).StopRecordingSink(strRecID, recMeta);
					throw;
				}
				///////////////////////////////////////////////////////////////////////
				// Start the source
				///////////////////////////////////////////////////////////////////////

				try
				{
                    // "startstream" is sent only when the earlier "start" response asked for it. A
                    // response of "Cannot handle command" counts as success, so targets that do
                    // not handle the command do not fail the restart.
                    if (fStartSource)
                    {
                        // start the access source
                        AccCmd startCmd = new AccCmd("startstream", strSource);
                        AccResp resp = AccRouter.GetInstance().SendCommand(startCmd);

                        if (resp.Message != "Cannot handle command" && !resp.Success)
                        {
                            LOG.ERROR_SDK("Command failed with message: {0}", resp.Message);
                            throw new ApplicationException(resp.Message);
                        }
                    }

                    // Starts the source locally only if it has a control that can start and is not
                    // already running, so a source that is already running is not started twice.
                    if (src.SourceControl != null && src.SourceControl.IsCapable(MedSrcCaps.CAN_START) &&
                            !src.SourceControl.Running)
                    {
                        LOG.INFO_SDK("Starting source for recording {0}", strRecID);
                        src.SourceControl.Start();
                    }
				}
				catch (Exception e)
				{
					LOG.ERROR_SDK("Failed to start source: {0}", e.Message);

					// Write an end meta to reflect the reason
					NamedValue[] recMeta = new NamedValue[] 
						{ new NamedValue("recEndMeta",e.Message) };

					((IRecorderInternal)this).StopRecordingSink(strRecID, recMeta);

					// Detach errors are ignored so the original start failure is what propagates.
					try
					{
						src.DetachMediaSink(sink);
					}
					catch
					{
					}
					throw;
				}
			}
			catch (Exception e)
			{
				LOG.ERROR_SDK("Failed to start recording: {0}", e.Message);
				throw;
			}


			///////////////////////////////////////////////////////////////////////
			// Update the database: reset the erc server and creator(computer) names and the start time
			///////////////////////////////////////////////////////////////////////
            m_db.UpdateOnRestart(strRecID);

			if (sink != null)
			{
				RecAccess.FireRecEvent("recstarted", sink.SinkName, null);

				return;
			}
		}

		/// <summary>
		/// Creates a new recording ID, gets the source, creates the sink, which also writes the
		/// database row and the directory, attaches it and starts the source. It then fires
		/// reccreated and returns the ID. sourceStr must not be null, because it is searched before
		/// anything else. On any failure the sink is stopped with the error as end meta and the
		/// exception is rethrown.
		/// </summary>
		String INmrRecorder.StartSession(String sourceStr, NamedValue[] sourceParams, NamedValue[] sinkParams)
		{
			CheckDisposed();

			// create the db entry for the recording
			String strRecID = Guid.NewGuid().ToString("N");
			bool fIsAudioRec = sourceStr.IndexOf("audio") >= 0;
			IMediaSink sink = null;

			LOG.INFO_SDK("Starting new RECORD session for {0} with ID {1}", sourceStr, strRecID);

			///////////////////////////////////////////////////////////////////////
			// Get the source for the recording
			///////////////////////////////////////////////////////////////////////
			
			LOG.INFO_SDK("Attempting to get media source for new RecID: {0} with target {1}",
							strRecID, sourceStr);

            bool fStartSource = false;
            IMediaSource src = GetSource(sourceStr, sourceParams, out fStartSource);


			///////////////////////////////////////////////////////////////////////
			// Create the recording sink
			///////////////////////////////////////////////////////////////////////

			try
			{
				LOG.INFO_SDK("Creating recording sink with ID {0}", strRecID);

				// No location and fRestart false: CreateRecordingSink builds the path from
				// recFileStore, the ID and recFileSuffix, and inserts the database row.
				sink = ((IRecorderInternal)this).CreateRecordingSink(strRecID,
					sinkParams, 
					fIsAudioRec ? "audio" : "video", sourceStr, null, false);

				// Attach the sink to the source

				try
				{
					LOG.INFO_SDK("Attaching sink {0} to source {1} for recid {2}",
						sink.SinkName, src.SourceName, strRecID);

					src.AttachMediaSink(sink);
				}
				catch (Exception e)
				{
					LOG.WARN_SDK("Failed to attach sink to source: {0} {1}",
						strRecID, e);

					NamedValue[] recMeta = new NamedValue[] 
						{ new NamedValue("recEndMeta",e.Message) };

					((IRecorderInternal)this).StopRecordingSink(strRecID, recMeta);
					throw;
				}

				///////////////////////////////////////////////////////////////////////
				// Start the source
				///////////////////////////////////////////////////////////////////////

				try
				{
                    if (fStartSource)
                    {
                        // Start the source
                        AccCmd startCmd = new AccCmd("startstream", sourceStr);
                        AccResp resp = AccRouter.GetInstance().SendCommand(startCmd);

                        if (resp.Message != "Cannot handle command" && !resp.Success)
                        {
                            LOG.ERROR_SDK("Command failed with message: {0}", resp.Message);
                            throw new ApplicationException(resp.Message);
                        }
                    }

                    if (src.SourceControl != null && src.SourceControl.IsCapable(MedSrcCaps.CAN_START) &&
                            !src.SourceControl.Running)
                    {
                        LOG.INFO_SDK("Calling Start( ) on source control interface");
                        src.SourceControl.Start();
                    }
				}
				catch (Exception e)
				{
					LOG.ERROR_SDK("Failed to start source: {0}", e.Message);

					// Write an end meta to reflect the reason
					NamedValue[] recMeta = new NamedValue[] 
									   { new NamedValue("recEndMeta",e.Message) };

					((IRecorderInternal)this).StopRecordingSink(strRecID, recMeta);

					try
					{
						src.DetachMediaSink(sink);
					}
					catch
					{
                        /* ignore errors */
					}
					throw;
				}
			}
			catch (Exception e)
			{
				LOG.ERROR_SDK("Failed to start recording: {0} {1}", strRecID, e.Message);
				throw;
			}

			// Only reccreated is fired here. recstarted follows from OnChunkStarted when the first
			// chunk actually begins.
			if (sink != null)
			{
				RecAccess.FireRecEvent("reccreated", sink.SinkName, null);
			}

			return strRecID;
		}

		void INmrRecorder.StopSession(string recid, NamedValue[] propList)
		{
			StopSession(recid, propList, true);
		}

		/// <summary>
		/// Returns silently for an empty ID or a session that is not active. Otherwise it stops the
		/// sink, which removes it from m_recs and writes any end meta, ignoring errors. It then
		/// fires recstopped and detaches the sink only when fDetach is true. The public StopSession
		/// passes true; OnRecShutdown passes false.
		/// </summary>
		private void StopSession(string recid, NamedValue[] propList, bool fDetach)
		{
			Recording rec = null;

			if ( recid == null || recid == String.Empty )
			{
				LOG.WARN_SDK( "'{0}' is not a valid recording ID", recid );
				return;
			}

			// find the recording
			using (SyncRoot.Enter())
			{
				LOG.INFO_SDK("Stopping RECORD Session {0}.", recid);

				rec = (Recording)m_recs[recid];
			}

			if (rec == null)
			{
				LOG.WARN_SDK("Session already stopped");
				return;
			}


			LOG.INFO_SDK("Stopping recording sink for {0}", recid);
			//stop the sink
            IMediaSource src = rec.Source;

			try
			{
				((IRecorderInternal)this).StopRecordingSink(recid, propList);
			}
			catch
			{
			}

			if( src != null )
			{
				// detach the sink
				try
				{
					// Both branches fire the same event.
					if( src.SourceName.IndexOf( "audio" ) != -1 )
					{
						RecAccess.FireRecEvent("recstopped", ((IMediaSink)rec).SinkName, null);
					}
					else
					{
						RecAccess.FireRecEvent("recstopped", ((IMediaSink)rec).SinkName, null);
					}

					LOG.INFO_SDK("Detaching recording {0} from media source {1}", 
						recid, src.SourceName );

					if (fDetach == true)
						src.DetachMediaSink(rec);
				}
				catch (Exception e)
				{
					LOG.ERROR("Failed to detach media sink from source", e);
				}
			}
			else
			{
				LOG.WARN_SDK("Recording {0} has null media source", recid );
			}
		}
		

		void INmrRecorder.DeleteSession(String id)
		{
			((INmrRecorder)this).DeleteSession(id, false);
		}

		/// <summary>
		/// With force set, deletes every playback session of the recording, stops it if unfinished,
		/// then in a finally block deletes its media files (errors ignored) and removes the
		/// database row, so the row goes even if the earlier steps fail. Without force, an
		/// unfinished recording is refused. Other exceptions from the file deletion still remove
		/// the row while propagating.
		/// </summary>
		void INmrRecorder.DeleteSession(String id, bool force)
		{
			LOG.INFO_SDK("Deleting RECORD session {0}.", id);

			///////////////////////////////////////////////////////////////////////
			// Get session information and check that it exists
			///////////////////////////////////////////////////////////////////////

			NmrRecSet recset = m_db.GetRecordingInfo(id, false, false);
			// Found by primary key in the returned set. An unknown ID gives a null row and an
			// ArgumentException.
			NmrRecSet.RecsRow rinf = (NmrRecSet.RecsRow)recset.Recs.Rows.Find(id);

			if (rinf == null)
			{
				LOG.ERROR_SDK("RECORD session {0} does not exist", id);
				throw new ArgumentException("No such recording");
			}

			///////////////////////////////////////////////////////////////////////
			// Stop recording session if still active.
			///////////////////////////////////////////////////////////////////////

			if( force )
			{
				try
				{
					try
					{
						// Failing to list the plays and failing to delete any one play are both
						// ignored, so the recording is still stopped and deleted.
						NmrPlaySet plays = m_iPlay.GetSessionsByRec(id);
						foreach (NmrPlaySet.PlaysRow play in plays.Plays)
						{
							try
							{
								m_iPlay.DeleteSession(play.PlayID);
							}
							catch
							{
							}
						}
					}
					catch
					{
					}

					if (!rinf.HasFinished)
					{
						// stop the recording

						try
						{
							((INmrRecorder)this).StopSession(id, null);
						}
						catch
						{
						}
					}
				}
				finally
				{
					// RecID is the same as the Descriptor ID
					try
					{
						MedFileMgr.Instance.DeleteMediaFiles(rinf.Location);
					}
					catch
					{
					}

					m_db.RemoveEntry(rinf.RecID);
				}
			}
			else
			{
				if (!rinf.HasFinished)
				{
					LOG.ERROR_SDK("Recording session {0} is still active", id);
					throw new Exception("Cannot delete a recording until it has finished");
				}

				// Cleared only for InvalidOperationException. Any other exception from the file
				// deletion leaves it true, so the row is removed while the exception propagates.
				bool removeFromDatabase = true;

				try
				{
					// RecID is the same as the Descriptor ID
					MedFileMgr.Instance.DeleteMediaFiles(rinf.Location);
				}
				catch (InvalidOperationException)
				{
					removeFromDatabase = false;
					throw;
				}
				finally
				{
					// the database entry is kept when the media files are still in use
					if (removeFromDatabase)
						m_db.RemoveEntry(rinf.RecID);
				}
			}
		}
		

		NmrRecSet INmrRecorder.GetRecordingInfo(String id, bool fIncludeMeta, bool fIncludeRecoredParams)
		{
			return m_db.GetRecordingInfo(id, fIncludeMeta, fIncludeRecoredParams);
		}

		NmrRecSet INmrRecorder.GetSessionInfo(String id)
		{
			return m_db.GetSessionInfo(id);
		}

		void INmrRecorder.AddMetaData(String recid, String data, bool persistent)
		{
			LOG.INFO_SDK("Adding meta data {0} to RECORD {1}: persistent={2}", 
				data, recid, persistent );

			// ACTIVE is always set; PERSIST is added only when persistent is true.
			NmrMetaFlags flags = NmrMetaFlags.ACTIVE;

			if (persistent)
				flags |= NmrMetaFlags.PERSIST;

			m_db.AddMetaData(recid, data, flags);
		}
		
		/// <summary>
		/// Counts under SyncRoot after CheckDisposed, since Dispose sets m_recs to null.
		/// </summary>
		int INmrRecorder.GetCurrentActiveSessionCount()
		{
			int nrecs;

			using( SyncRoot.Enter() )
			{
				CheckDisposed();
				nrecs = m_recs.Count;
			}
			return nrecs;
		}
	
		int INmrRecorder.GetMaxActiveSessionCount()
		{
			return m_maxRecs;
		}

        /// <summary>
        /// Exports the specified time period of an existing session into a segment file
        /// </summary>
        /// <param name="id">
        /// The session ID used to identify the existing session file and segment information
        /// </param>
        /// <param name="start">The start time of the exported segment</param>
        /// <param name="end">The end time of the exported segment</param> 
        private void ExportSegment(string id, string file, DateTime start, DateTime end, ProgressUpdateHandler callback, object userParam, string strExportID, NamedValue[] options)
        {
            // ExportSegment copies the requested span of a recording into a file in the recorder's
            // own format, using an export sink, and runs the streaming on the caller's thread. The
            // sink is registered in m_activeExports so CancelExport can stop it. Cleanup in
            // finally always unregisters it, sends ExportCancel with the record set, detaches,
            // disposes the source, releases the file and stops the sink.
            IMediaSink sink = null; // The sink used for proccessing the recording file segment
            SegmentSession src = null; // The source used to parse the recording file segment
            string sinkTarget = null;

            // Get session information
            NmrRecSet.RecsRow rinf = null;
            // Parameters are included; MetaData is filled separately below for the exported
            // window.
            NmrRecSet recset = GetSingleRecInfo(id, true, false, out rinf);

            // The meta window is widened by one minute on each side, so 10:00 to 10:30 queries
            // 09:59 to 10:31. MinValue and MaxValue are left as they are, because AddMinutes on
            // them would throw ArgumentOutOfRangeException.
            NmrRecSet metaSet = m_db.GetSessionMetaData(id, start == DateTime.MinValue ? start : start.AddMinutes(-1),
                end == DateTime.MaxValue ? end : end.AddMinutes(1), null,
                NmrMetaFlags.ALL);

            if (metaSet != null && metaSet.MetaData.Count > 0)
                recset.MetaData.Merge(metaSet.MetaData);

            // Extract directory path to determine if file is delivered in
            // absolute or relative terms
            String strPath = GetAbsPath(rinf.Location);

            if (!File.Exists(strPath))
                strPath = Path.GetFullPath(rinf.Location);

            string strPathFold = Path.GetDirectoryName(strPath);

            if (!strPathFold.EndsWith(Path.DirectorySeparatorChar.ToString()))
                strPathFold += Path.DirectorySeparatorChar;

            // Set the recording session's record file
            MediaFileContainer recFile = MedFileMgr.Instance.GetMediaFile(strPath);

            if (recFile == null)
                throw new ApplicationException("Invalid recording file");

            try
            {
                // Initialize the segment source for the new session
                src = new SegmentSession(rinf.Location, start, end,
                        false, rinf.Source, callback, userParam,
                        true, !rinf.HasFinished);

                // EscapeDataString turns slashes in the file name into %2F, so the name stays one
                // segment of the sink target.
                sinkTarget = "/westwood/fileexport/sink/csrec/" + Uri.EscapeDataString(file);
                AccCmd startCmd = new AccCmd("start", sinkTarget);

                if (options != null)
                {
                    for (int i = 0; i < options.Length; i++)
                    {
                        startCmd.AddParam(options[i].Name, options[i].Value);
                    }
                }

                try
                {
                    // A failed start is only logged. If it left no sink, GetMediaSink returns null
                    // and the InvalidOperationException below ends the export.
                    Router.SendCommand(startCmd);
                }
                catch (Exception e)
                {
                    LOG.WARN("Failed to start the file export sink", e);
                }

                sink = Router.GetMediaSink(sinkTarget);

                if (sink == null)
                {
                    throw new InvalidOperationException("Failed to create exported record segment file");
                }

                src.AttachMediaSink(sink);

                // Registered before streaming starts so CancelExport can reach the session while
                // it runs.
                lock (m_activeExports)
                {
                    m_activeExports.Add(strExportID, src);
                }

                src.StartStreaming();
            }
            finally
            {
                try
                {
                    lock (m_activeExports)
                    {
                        if (m_activeExports.ContainsKey(strExportID))
                        {
                            m_activeExports.Remove(strExportID);
                        }
                    }

                    if (sink != null && src != null)
                    {
                        try
                        {
                            // Sent on every exit where both sink and source exist, carrying the
                            // record set with the merged meta data.
                            sink.ControlSink(MediaSnkCtrl.ExportCancel, recset);
                        }
                        catch
                        {
                            /* nothing */
                        }

                        try
                        {
                            src.DetachMediaSink(sink);
                        }
                        catch
                        {
                            /* nothing */
                        }
                    }
                }
                catch
                {
                    /* nothing */
                }

                //Dispose the segment session when the sink gets disposed or exception
                try
                {
                    // Inside its own try, so a source that was never created only raises a
                    // swallowed exception.
                    src.Dispose();
                }
                catch
                {
                    /* nothing */
                }

                try
                {
                    MedFileMgr.Instance.ReleaseMediaFile(recFile);
                }
                catch
                {
                    /* nothing */
                }

                // The stop command is sent on every exit, success or failure.
                AccCmd stopCmd = new AccCmd("stop", sinkTarget);

                try
                {
                    Router.SendCommand(stopCmd);
                }
                catch (Exception e)
                {
                    LOG.WARN("Failed to stop the file export sink", e);
                }

            }
		}

		string INmrRecorder.CreateSegment(string existID, DateTime start, DateTime end )
		{
			// Same as CreateSegmentEx with no extra options.
			return ((INmrRecorder)this).CreateSegmentEx(existID, start, end, null);
		}

		/// <summary>
		/// Copies the start-to-end span of an existing recording into a new recording with its own
		/// ID and returns that ID once finished, blocking the caller. A SegmentSession reads the
		/// old files, a new Recording sink marked as a segment writes the copy, and the database
		/// gets a new row. After streaming ends it waits for the row to finish, then records the
		/// span and persistent meta with CompleteSegment, even on failure.
		/// </summary>
		string INmrRecorder.CreateSegmentEx(string existID, DateTime start,
											DateTime end, NamedValue[] options )
		{
			string strID = Guid.NewGuid().ToString("N");
			SegmentSession src = null;
			IMediaSource realSrc = null;

			Recording recSink = null;
			IMediaSink sink = null;

			NmrRecSet.RecsRow rinf = null;
			string sinkTarget = null;

			CheckDisposed();


			// Get segmentation start and stop time
			NmrRecSet recset = GetSingleRecInfo(existID, true, false, out rinf);

			if (rinf == null)
			{
				//Session doesn't exist
				throw new ArgumentException("No such recording");
			}

			try
			{
				///////////////////////////////////////////////////////////////////////
				// Create the media segment source

				src = new SegmentSession(rinf.Location, start, end,
											false, rinf.Source, null, null,
											false, !rinf.HasFinished);

				realSrc = src;

				// Create the recording sink

				Hashtable paramTable = new Hashtable();

				// Add the existing recording's params, unless they are already specified
				NmrRecSet.ExtDataRow formatRow = recset.ExtData.FindByNameRecID("recUseNewFormat", existID);

				if (formatRow != null)
					paramTable["recUseNewFormat"] = new NamedValue(formatRow.Name, bool.Parse(formatRow.Value) );

				paramTable["recSegRecID"] = new NamedValue("recSegRecID",existID);
				paramTable["recStartMeta"] = new NamedValue("recStartMeta","Segment Creation Start");

				// don't bother throttling
				paramTable["recNoThrottle"] = new NamedValue("recNoThrottle",true);

				// Set to their largest values in place of the recorder defaults, for example the
				// one-hour recChunkSpan.
				paramTable["recChunkCount"] = new NamedValue("recChunkCount",int.MaxValue);
				paramTable["recChunkSpan"] = new NamedValue("recChunkSpan", TimeSpan.MaxValue);
				paramTable["recChunkLength"] = new NamedValue("recChunkLength",long.MaxValue);	

				if (options != null)
				{
					foreach (NamedValue nm in options)
						paramTable[nm.Name] = nm;
				}


				NamedValue[] paramArray = new NamedValue[paramTable.Count];
				paramTable.Values.CopyTo(paramArray, 0);

				// determine the real sink name (if existID is an AV session, the segment strID will be an
				// AV session as well
				bool fIsAudioRec = rinf.Source.ToLower().IndexOf("audio") >= 0;
				sinkTarget = fIsAudioRec ? "audio" : "video";

				// fRestart false with no location: a fresh database row and the default path under
				// recFileStore are used.
				recSink = (Recording)((IRecorderInternal)this).CreateRecordingSink(
					strID,
					paramArray,
					sinkTarget,
					rinf.Source,
                    null, 
                    false );
				
				// Segments are skipped by OnRecRestart and by OnChunkStarted's start-time update,
				// so the row keeps the start written below.
				recSink.IsSegment = true;

				sink = recSink;

				// update the database with new segment creation information
				m_db.UpdateRecording(strID, start,false,rinf.Source);
			}
			catch (Exception e)
			{
				LOG.ERROR("Exception when creating recording sink", e);
				// Setup failure: the sink is stopped, which removes it from m_recs and writes end
				// meta, then a detach is tried. Errors here are ignored, including a null realSrc
				// when the SegmentSession constructor threw. The source is disposed and the
				// exception rethrown.
				NamedValue[] recMeta = new NamedValue[] 
					{ new  NamedValue("recEndMeta",e.Message) };
				try
				{
					((IRecorderInternal)this).StopRecordingSink(strID, recMeta);
					realSrc.DetachMediaSink(sink);	
				}
				catch
				{
                    /* ignore errors */
				}
				finally
				{
					if (src != null)
					{
						src.Dispose();
					}
				}
				throw;
			}

			try
			{
				///////////////////////////////////////////////////////////////////////
				// Attach and start the recording
				///////////////////////////////////////////////////////////////////////

				RecAccess.FireRecEvent("reccreated", sink.SinkName, null);
				realSrc.AttachMediaSink(sink);										// Attach sink to source
				// Streaming runs in the background; WaitForCompletion below blocks this thread
				// until it ends.
				src.DoStreamingAsync();												// and start streaming to it in the 
																					// background

				///////////////////////////////////////////////////////////////////////
				// wait until the session has been completed
				///////////////////////////////////////////////////////////////////////

				src.WaitForCompletion();										// Wait for completion

				///////////////////////////////////////////////////////////////////////
				// End the recording
				///////////////////////////////////////////////////////////////////////

				NamedValue[] recMeta = new NamedValue[] 
					       { new NamedValue("recEndMeta","Segment Creation End") };

				RecAccess.FireRecEvent("recstopped", sink.SinkName, null);
				((IRecorderInternal)this).StopRecordingSink(strID, recMeta);


				///////////////////////////////////////////////////////////////////////
				// Wait until the recording has been completed
				///////////////////////////////////////////////////////////////////////

				NmrRecSet.RecsRow dbRow = null;
				// Polls every 50 ms until the database marks the row finished, as
				// CompleteRecording does in OnFileEnd, so the segment is complete before the sink
				// is detached.
				while( true )
				{
					GetSingleRecInfo(strID, false, false, out dbRow);

					if (dbRow.HasFinished)
					{
						break;
					}
					Thread.Sleep(50);
				}

				// detach the sink
				src.DetachMediaSink(sink);
			}
			finally
			{
				// Dispose the session

				try
				{
					src.Dispose();
				}
				catch
				{
                    /* ignore errors */
				}
			

				// Add any segmentation meta to the database
				// Note: perhaps segmentation info should be in the media container
				NmrRecSet set = m_db.GetSessionMetaData(existID, 
					rinf.CreationTime.AddDays(-1), 
					src.EndTime.AddDays(1), 
					null,
					NmrMetaFlags.PERSIST);


				m_db.CompleteSegment(strID, src.StartTime, src.EndTime,
											 set, src.SourceName);

			}

			return strID;
		}


        #region ExportAVSession methods

        /// <summary>
        /// Clamps the range to the overlap of the video and audio sessions, builds one
        /// SegmentSession per session, and joins them in a MultiSession. It works out the audio
        /// sync offset, starts the export sink, streams both channels in the background and waits
        /// for each. It then stops the sink and disposes the MultiSession. Only the video channel
        /// reports progress.
        /// </summary>
        void INmrRecorder.ExportAVSession(
               string strVideoSessionID,
               string strAudioSessionID,
               string strFileName,
               DateTime startTime, DateTime endTime,
               ProgressUpdateHandler optProgCallback, object userParam,
               FileFormat fileFormat, SignalFormat sigFormat,
               NamedValue[] optEncodingParams)
        {
            String strPath;             // path to file(s) of one session
            MediaFileContainer recFile; // file of one session
            IMediaSink sink = null;     // The sink used for proccessing the recording file segment
            SegmentSession src = null;  // The source used to parse the recording file segment
            MultiSession multiSrc = null; // The multisource used as the audio-video src
            string sinkTarget = null;
            AccCmd startCmd = null;

            string strSessionID = null; // ID of one of the two sessions (audio & video)
            ArrayList mSrcs = new ArrayList(2);

            // Find the latest startTime and the earliest endTime
            // of both the sessions
            for (int i = 1; i <= 2; i++)
            {
                // First pass uses the video session, second the audio session.
                if (i == 1)            // 1st iteration: for video
                    strSessionID = strVideoSessionID;
                else
                    strSessionID = strAudioSessionID;

                NmrRecSet.RecsRow tmpRinf;
                GetSingleRecInfo(strSessionID, false, false, out tmpRinf);

                // Example: 10:00 to 11:00 requested, video 10:05 to 10:50, audio 10:02 to 10:55,
                // giving 10:05 to 10:50.
                if (startTime < (tmpRinf.StartTime))
                    startTime = (tmpRinf.StartTime);

                if (endTime > (tmpRinf.EndTime))
                    endTime = (tmpRinf.EndTime);
            }


            // Create a segment source for each session (audio & video) and
            // add it to the arraylist mSrcs
            for (int i = 1; i <= 2; i++)
            {
                if (i == 1)             // 1st iteration: for video
                    strSessionID = strVideoSessionID;
                else
                    strSessionID = strAudioSessionID;

                // Get session information
                NmrRecSet.RecsRow rinf;
                GetSingleRecInfo(strSessionID, true, false, out rinf);

                // Extract directory path to determine if file is delivered in
                // absolute or relative terms
                strPath = GetAbsPath(rinf.Location);

                if (!File.Exists(strPath))
                    strPath = Path.GetFullPath(rinf.Location);

                string strPathFold = Path.GetDirectoryName(strPath);

                if (!strPathFold.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    strPathFold += Path.DirectorySeparatorChar;

                // Set the recording session's record file
                recFile = MedFileMgr.Instance.GetMediaFile(strPath);

                try
                {
                    // On failure every source built so far is disposed before rethrowing. The
                    // finally releases the file after each construction attempt.
                    if (recFile == null)
                        throw new ApplicationException("Invalid recording file");

                    // Initialize the segment source for the new session
                    src = new SegmentSession(rinf.Location, startTime, endTime,
                                false, rinf.Source + "/" + strSessionID, (i == 1) ? optProgCallback : null, userParam,
                                true, !rinf.HasFinished);
                }
                catch (Exception exc)
                {
                    // cleanup and return, to avoid probable crashes.

                    foreach (KeyValuePair<string, IMediaSource> kvp in mSrcs)
                    {
                        SegmentSession segsession = kvp.Value as SegmentSession;

                        try
                        {
                            segsession.Dispose();
                        }
                        catch
                        {
                        }
                    }

                    if (src != null)
                        src.Dispose();

                    throw exc;
                }
                finally
                {
                    MedFileMgr.Instance.ReleaseMediaFile(recFile);
                }

                // Keys are "1" for video and "2" for audio. Below, index 0 is read as video and 1
                // as audio.
                KeyValuePair<string, IMediaSource> kvpSrc =
                    new KeyValuePair<string, IMediaSource>(i.ToString(), src);

                mSrcs.Add(kvpSrc);
            }

            string strMultiSession = Guid.NewGuid().ToString("N");
            multiSrc = new MultiSession((KeyValuePair<string, IMediaSource>[])mSrcs.ToArray(
                typeof(KeyValuePair<string, IMediaSource>)), strMultiSession, true);


            SegmentSession vidSegSession = (multiSrc[0] as MediaChannel).SinkSource as SegmentSession;
            SegmentSession audSegSession = (multiSrc[1] as MediaChannel).SinkSource as SegmentSession;

            DateTime vidStreamStartTime = vidSegSession.GetActualStartTime(startTime);
            DateTime audStreamStartTime = audSegSession.GetActualStartTime(startTime);

            // Example: video starts at .300 s and audio at .100 s, so the delta is +200 ms. The
            // int cast drops the fraction, so 200.7 becomes 200.
            TimeSpan tsDelta = (vidStreamStartTime - audStreamStartTime);
            int iSyncDelta = (int)tsDelta.TotalMilliseconds;
            // positive => audio started earlier, we have to delay audio by this much
            // negative => video started earlier, we have to advance audio by this much

            try
            {
                // load the export sink and initialize it to correct file name and settings

                string strFileFormat = "mp4"; // default file format

                // FFMT_CSREC and any format not listed keep the "mp4" default.
                switch (fileFormat)
                {
                    case FileFormat.FFMT_ASF:
                        strFileFormat = "asf";
                        break;

                    case FileFormat.FFMT_MP4:
                        strFileFormat = "mp4";
                        break;

                    case FileFormat.FFMT_AVI:
                        strFileFormat = "avi";
                        break;

                    case FileFormat.FFMT_CSREC:
                        break;
                }

                sinkTarget = "/calder/fileexport/sink/" + strFileFormat + "/" + Uri.EscapeDataString(strFileName);
                startCmd = new AccCmd("start", sinkTarget);
                // The signal format is always sent here, whereas ExportSession leaves it out for
                // SIGFMT_NOT_USED.
                startCmd.AddParam("fileSignalFormat", (int)sigFormat);

                // Omitted when the streams start together.
                if (iSyncDelta != 0)
                {
                    startCmd.AddParam("transAudSyncDelta", iSyncDelta);
                }

                if (optEncodingParams != null)
                {
                    for (int i = 0; i < optEncodingParams.Length; i++)
                    {
                        startCmd.AddParam(optEncodingParams[i].Name, optEncodingParams[i].Value);
                    }
                }

                try
                {
                    Router.SendCommand(startCmd);
                }
                catch (Exception e)
                {
                    LOG.WARN("Failed to start the file export sink", e);
                }

                sink = Router.GetMediaSink(sinkTarget);

                if (sink == null)
                {
                    throw new InvalidOperationException("Failed to create encoded file");
                }

                // Attach the sink to the source
                multiSrc.AttachMediaSink(sink);

                // Start streaming to the sink

                for (int i = 0; i < multiSrc.Sources.Count; i++)
                {
                    src = ((MediaChannel)multiSrc[i]).SinkSource as SegmentSession;
                    src.DoStreamingAsync();												// start streaming to the sink
                                                                                        // in the background
                }
            }
            catch (Exception)
            {
                // Close encoded file
                if (sink != null)
                {
                    try
                    {
                        Router.SendCommand(new AccCmd("stop", sinkTarget));
                    }
                    catch (Exception e)
                    {
                        LOG.WARN("Failed to stop the file export sink", e);
                    }
                }

                if (multiSrc != null)
                {
                    try
                    {
                        multiSrc.Dispose();
                    }
                    finally
                    {
                        multiSrc = null;
                    }
                }
                throw;
            }

            if (multiSrc != null)
            {
                try
                {
                    try
                    {
                        // Wait for completion
                        for (int i = 0; i < multiSrc.Sources.Count; i++)
                        {
                            src = ((MediaChannel)multiSrc[i]).SinkSource as SegmentSession;
                            src.WaitForCompletion();
                        }
                    }
                    catch
                    {
                    }

                    // Close encoded file
                    startCmd = new AccCmd("stop", sinkTarget);

                    try
                    {
                        Router.SendCommand(startCmd);
                    }
                    catch (Exception e)
                    {
                        LOG.WARN("Failed to stop the file export sink", e);
                    }
                }
                finally
                {
                    multiSrc.Dispose();
                }
            }

        }
        #endregion


		/// <summary>
		/// An unknown export ID is ignored. Otherwise the session is cancelled and removed, and the
		/// exporting thread's own cleanup then finds no entry to remove.
		/// </summary>
		void INmrRecorder.CancelExport(string strExportID)
		{
			SegmentSession src;

			lock (m_activeExports)
			{
				if (m_activeExports.ContainsKey(strExportID))
				{
					src = m_activeExports[strExportID];

					if (src != null)
					{
						src.CancelExport();
					}
					m_activeExports.Remove(strExportID);
				}
			}
		}


        // exporting frames
        void INmrRecorder.ExportFrames(
            string strSessionID,
            TimeSpan interval,
            DateTime startTime,
            DateTime endTime,
            bool fIFrameOnly,
            ImageFormat imgFormat,
            Size resolution,
            NamedValue[] exportParams,
            ExportFrameCallback exportFrameCallback,
            object userParam
            )
        {
            // ExportFrames decodes the requested span of one session into images at the given
            // interval through a FrameTranscodeSink, which hands each frame to
            // exportFrameCallback. It runs synchronously: the method returns after
            // WaitForCompletion, with the file released, the sink detached and the source
            // disposed.
            String strPath;             // path to file(s) of one session
            MediaFileContainer recFile; // file of one session
            IMediaSink sink = null;     // The sink used for proccessing the recording file segment
            SegmentSession src = null;  // The source used to parse the recording file segment

            // Get session information
            NmrRecSet.RecsRow rinf = null;
            GetSingleRecInfo(strSessionID, true, false, out rinf);

            // Extract directory path to determine if file is delivered in
            // absolute or relative terms
            strPath = GetAbsPath(rinf.Location);

            if (!File.Exists(strPath))
                strPath = Path.GetFullPath(rinf.Location);

            string strPathFold = Path.GetDirectoryName(strPath);

            if (!strPathFold.EndsWith(Path.DirectorySeparatorChar.ToString()))
                strPathFold += Path.DirectorySeparatorChar;

            // Set the recording session's record file
            recFile = MedFileMgr.Instance.GetMediaFile(strPath);

            if (recFile == null)
                throw new ApplicationException("Invalid recording file");

            try
            {
                // Initialize the segment source for the new session
                src = new SegmentSession(rinf.Location, startTime, endTime,
                            fIFrameOnly, rinf.Source, null, null,
                            true, !rinf.HasFinished);

                Hashtable paramTable = new Hashtable();

                if (exportParams != null)
                {
                    foreach (NamedValue param in exportParams)
                    {
                        // Hashtable.Add throws ArgumentException on a repeated name, unlike the
                        // other parameter merges, which overwrite.
                        paramTable.Add(param.Name, param.Value);
                    }
                }

                sink = new FrameTranscodeSink(
                                strSessionID + " " + startTime + " " + endTime + " " + interval,
                                interval,
                                startTime, endTime, imgFormat, resolution,
                                exportFrameCallback, userParam, paramTable);

                if (sink == null)
                {
                    throw new InvalidOperationException("Failed to create encoded file");
                }

                // Attach the sink to the source
                src.AttachMediaSink(sink);

                // start streaming to the sink
                src.StartStreaming();
                src.WaitForCompletion();				// until completion
            }
            catch (Exception e)
            {
                // Logged once with the message and once in full before rethrowing.
                LOG.ERROR_SDK("Failed to extract thumbnails: {0}", e.Message);
                LOG.ERROR_EX(e.ToString());
                throw;
            }
            finally
            {
                try
                {
                    MedFileMgr.Instance.ReleaseMediaFile(recFile);

                    if (sink != null && src != null)
                    {
                        src.DetachMediaSink(sink);
                    }
                }
                catch (Exception e)
                {
                    LOG.WARN_SDK("Failed to clean up: {0}", e.Message);
                    LOG.WARN_EX(e.Message);
                }
                finally
                {
                    src.Dispose();
                }
            }
        }

		// Export individual session
		void INmrRecorder.ExportSession(string nSessionID,
											string strFileName, DateTime startTime,
											DateTime endTime,
											ProgressUpdateHandler progCallback,
											object userParam,
											FileFormat fileFormat, SignalFormat sigFormat,
                                            string strExportID, NamedValue[] optEncodingParams)
													
		{
            // FFMT_CSREC is routed to ExportSegment, which writes the recorder's own format. Every
            // other format is transcoded by an export sink chosen from the format name, with "dvd"
            // for formats not listed. The export is registered for cancellation and the sink is
            // stopped on every exit once its target exists.
            if (fileFormat == FileFormat.FFMT_CSREC)
            {
                ExportSegment(nSessionID, strFileName, startTime, endTime, progCallback, userParam, strExportID, optEncodingParams);
                return; // special handling for segment 'fileformat'
            }


            String strPath;    // path to file(s) of one session 
            MediaFileContainer recFile; // file of one session
            IMediaSink sink = null; // The sink used for proccessing the recording file segment
            SegmentSession src = null; // The source used to parse the recording file segment
            string sinkTarget = null;

			// Get session information
			NmrRecSet.RecsRow rinf = null;
			GetSingleRecInfo(nSessionID, true, false, out rinf);

			// Extract directory path to determine if file is delivered in
			// absolute or relative terms
			strPath = GetAbsPath(rinf.Location);

			if (!File.Exists(strPath))
				strPath = Path.GetFullPath(rinf.Location);

			string strPathFold = Path.GetDirectoryName(strPath);

			if (!strPathFold.EndsWith(Path.DirectorySeparatorChar.ToString()))
				strPathFold += Path.DirectorySeparatorChar;

			// Set the recording session's record file
			recFile = MedFileMgr.Instance.GetMediaFile(strPath);

			if (recFile == null)
				throw new ApplicationException("Invalid recording file");


			try
			{
				// Initialize the segment source for the new session
				src = new SegmentSession(rinf.Location, startTime, endTime,
											false, rinf.Source, progCallback, userParam,
											true, !rinf.HasFinished);
				// load the export sink and initialize it to correct file name and settings

				string strFileFormat = "dvd"; // default file format

				switch (fileFormat)
				{
                    case FileFormat.FFMT_ASF:
						strFileFormat = "asf";
						break;

					case FileFormat.FFMT_JPEG:
						strFileFormat = "jpeg";
						break;

					case FileFormat.FFMT_MP4:
						strFileFormat = "mp4";
						break;

					case FileFormat.FFMT_VCD:
						strFileFormat = "vcd";
						break;

					case FileFormat.FFMT_SVCD:
						strFileFormat = "svcd";
						break;

					case FileFormat.FFMT_DVD:
						strFileFormat = "dvd";
						break;

					case FileFormat.FFMT_QTMOV:
						strFileFormat = "mov";
						break;

					case FileFormat.FFMT_M4A:
						strFileFormat = "m4a";
						break;

					case FileFormat.FFMT_AVI:
						strFileFormat = "avi";
						break;

                    case FileFormat.FFMT_FLV:
                        strFileFormat = "flv";
                        break;
				}

				sinkTarget = "/calder/fileexport/sink/" + strFileFormat + "/" + Uri.EscapeDataString(strFileName);
				AccCmd startCmd = new AccCmd("start", sinkTarget);

				// Left out when the signal format is unused.
				if ( sigFormat != SignalFormat.SIGFMT_NOT_USED )
				{
					startCmd.AddParam( "fileSignalFormat", (int)sigFormat );
				}

				if (optEncodingParams != null)
				{
					for (int i = 0; i < optEncodingParams.Length; i++)
					{
						startCmd.AddParam(optEncodingParams[i].Name, optEncodingParams[i].Value);
					}
				}

				try
				{
					Router.SendCommand(startCmd);
				}
				catch (Exception e)
				{
					LOG.WARN("Failed to start the file export sink", e);
				}

				sink = Router.GetMediaSink(sinkTarget);

				if (sink == null)
				{
					throw new InvalidOperationException("Failed to create encoded file");
				}

				// Attach the sink to the source
				src.AttachMediaSink(sink);

                // Keep track of the new transcoding (cancelable) session
                lock (m_activeExports)
                {
                    m_activeExports.Add(strExportID, src);
                }

				// Start streaming to the sink
				src.StartStreaming();
			}
			finally
			{
				// Close encoded file
				if (sinkTarget != null)
				{
					AccCmd stopCmd = new AccCmd("stop", sinkTarget);

					try
					{
						Router.SendCommand(stopCmd);
					}
					catch (Exception e)
					{
						LOG.WARN("Failed to stop the file export sink", e);
					}
				}

                try
                {
                    // Remove the new transcoding (cancelable) session
                    lock (m_activeExports)
                    {
                        if (m_activeExports.ContainsKey(strExportID))
                        {
                            m_activeExports.Remove(strExportID);
                        }
                    }


                    MedFileMgr.Instance.ReleaseMediaFile(recFile);
                }
                catch
                {
                    /* nothing */
                }

                try
                {
                    try
                    {
                        if (sink != null && src != null)
                        {
                            src.DetachMediaSink(sink);
                        }
                    }
                    catch
                    {
                        /* nothing */
                    }
                }
                finally
                {
                    src.Dispose();
                }
			}
		}


		/// <summary>
		/// Writes one recording as a single stream: "CS08" (4 bytes), a total size (8), a file
		/// count (8), the XML length (8) and the XML record set. Then, for each file, come the name
		/// length (8), the name, the size (8) and the bytes, and finally "END " (4). Integers use
		/// BitConverter's byte order. The output stream is always closed here.
		/// </summary>
		void INmrRecorder.ExportSessionToStream(string id, Stream output,
			ProgressUpdateHandler callback, object userParam)
		{
			long wcount = 0;
			long thissz;
			String strPath;
			long totalSz = 0;
			NmrRecSet.RecsRow rinf;

			/* Get information */
			NmrRecSet recset = GetSingleRecInfo(id, true, true, out rinf);

			StringWriterEx str = new StringWriterEx(Encoding.UTF8);
			recset.WriteXml(str);
			str.Flush();

			String strRecInf = str.ToString();

			str.Close();

			// Extract directory path to determine if file is delivered in
			// absolute or relative terms
			strPath = GetAbsPath(rinf.Location);

			if (!File.Exists(strPath))
				strPath = Path.GetFullPath(rinf.Location);

			string strFolder = Path.GetDirectoryName(strPath);

			if (!strFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
				strFolder += Path.DirectorySeparatorChar;

			// Set the recording session's record file
			MediaFileContainer recFile = MedFileMgr.Instance.GetMediaFile(strPath);

			if (recFile == null)
				throw new ArgumentException("Invalid session, no recording file");

			try
			{
				ArrayList files = recFile.MediaFileNames;
				if (files == null) 
				{
					throw new ApplicationException("Invalid recording file");
				}

				// Add the name of the index file to the list
				// Note: the index file must be the first file in the list
				files.Insert(0, recFile.IndexFileName);

				////////////////////////////////////////////////////////
				// Calculate the  total file size
				////////////////////////////////////////////////////////
	
				foreach (String file in files)
				{	
					// Each file adds its length, the UTF-8 byte count of its path as listed, and
					// 16 for its two length fields. A 1000-byte file listed as "C:\r\a.idx" adds
					// 1026. The total goes into the header and is the progress denominator.
					FileInfo finf = new FileInfo(file);
					totalSz += finf.Length;
					totalSz += Encoding.UTF8.GetByteCount(file);
					totalSz += 16;
				}

				totalSz += 8;
				totalSz += Encoding.UTF8.GetByteCount(strRecInf);
				// The header marker, total size, file count and XML length field: 4 + 8 + 4 + 8.
				totalSz += 4 + 8 + 4 + 8;

				////////////////////////////////////////////////////////
				// Write the header
				////////////////////////////////////////////////////////
				byte[] data = Encoding.ASCII.GetBytes(NEW_FORMAT_ID_2);
				output.Write(data, 0, 4);
				wcount += 4;

				data = BitConverter.GetBytes(totalSz);
				output.Write(data, 0, 8);
				wcount += 8;

				// The count is written as a long, matching the 8 bytes the importer reads.
				data = BitConverter.GetBytes((long)files.Count);
				output.Write(data, 0, 8);
				wcount += 8;

	
				/////////////////////////////////////////////////////////
				// Write the record information
				////////////////////////////////////////////////////////

				data = Encoding.UTF8.GetBytes(strRecInf);

				byte[] lenOfData = BitConverter.GetBytes((long)data.Length);
				output.Write(lenOfData, 0, 8);
				wcount += 8;
				output.Write(data, 0, data.Length);
				wcount += data.Length;


				byte[] tmpbuff = new byte[FILE_BUFFER_SZ];

				////////////////////////////////////////////////////////
				// Process all the files
				////////////////////////////////////////////////////////

				foreach (String file in files)
				{
					// Every file must lie under the recording's folder. A file outside it fails
					// the export with ArgumentException, after the header has already been
					// written.
					if (file.StartsWith(strFolder) == false)
						throw new ArgumentException("File '" + file + "' not in hierarchy");
		
					// Only the bare file name is stored. The importer rebuilds the path under its
					// own target folder.
					data = Encoding.UTF8.GetBytes(Path.GetFileName(file));
					
					lenOfData = BitConverter.GetBytes((long)data.Length);
					output.Write(lenOfData,0,8);
					wcount += 8;
					output.Write(data, 0, data.Length);
					wcount += data.Length;									

					// ReadWrite sharing lets the files be read while a still-active recording
					// keeps writing them.
					FileStream fr = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

					try
					{
						thissz = fr.Length;
						lenOfData = BitConverter.GetBytes(thissz);
						output.Write(lenOfData, 0, 8);
						wcount += 8;

						int cnt = 0;
						while ((cnt = fr.Read(tmpbuff, 0, FILE_BUFFER_SZ)) > 0) 
						{
							output.Write(tmpbuff, 0, cnt);
							wcount += cnt;

							if (callback != null)
							{
								// Example: 32768 bytes written of 65536 gives 0.5. A false return
								// aborts with ApplicationException, and the output is still
								// closed.
								double progress = (wcount / (double)totalSz);

								if (callback(userParam, progress) == false)
									throw new ApplicationException("Export aborted");
							}
						}
					}
					finally
					{
						try
						{
							fr.Close();
						}
						catch (Exception e)
						{
							LOG.ERROR_SDK("Failed to close file {0}: {1}", file, e.Message);
						}
					}
				}

				data = Encoding.ASCII.GetBytes(NEW_FORMAT_TAIL);
				output.Write(data, 0, 4);
				wcount += 4;

				if (callback != null)
				{
					callback(userParam, 1.0);
				}
			}
			finally
			{
				// The caller's stream is closed even on success, so it cannot be written again
				// afterwards.
				output.Close();
				MedFileMgr.Instance.ReleaseMediaFile(recFile);
			}
		}

		String INmrRecorder.ImportSession(string file, string location )
		{
			// No progress callback.
			return ((INmrRecorder) this).ImportSession( 
				file, location, null, null );
		}


        /// <summary>
        /// Reads the stream format that ExportSessionToStream writes and recreates the recording
        /// under location. If its ID already exists, a new one is given and the old ID is replaced
        /// in every file name and in the non-.bin files' contents. After the first file is written,
        /// the row is imported, the session callback runs and reccreated fires. On failure with
        /// deleteOnFail, written files and the imported recording are deleted and the exception
        /// rethrown.
        /// </summary>
        string INmrRecorder.ImportSessionFromStream(Stream stream, string location, ImportSessionCallback session, ProgressUpdateHandler callback, object userParam, bool deleteOnFail)
        {

            NmrRecSet importDatabase = null;
            string newRecordingId = null;
            ArrayList delfiles = new ArrayList();

            LOG.INFO_SDK("ImportSessionFromStream");
            try
            {
                byte[] buffer;
                long NumOfRead = 0;
                long totalSize;
                long nfiles;

                ////////////////////////////////////////////////////////
                // Read the header, get the total size and the number 
                // of files to retrive from the file.
                ////////////////////////////////////////////////////////

                /*
                * BEGIN FILE HEADER READ
                */

                buffer = ReadBuffer(stream, 4);
                NumOfRead += 4;

                string fileId = Encoding.ASCII.GetString(buffer);

                if (fileId != NEW_FORMAT_ID_2)
                    throw new ArgumentException("Incorrect export file version");

                buffer = ReadBuffer(stream, 8);
                NumOfRead += 8;
                // Used for the log line and as the progress denominator.
                totalSize = BitConverter.ToInt64(buffer, 0);

                buffer = ReadBuffer(stream, 8);
                NumOfRead += 8;
                nfiles = BitConverter.ToInt64(buffer, 0);

                LOG.INFO_SDK(
                    "This file is {0} bytes and has {1} chunks",
                    totalSize, nfiles);

                /*
                * BEGIN DATABASE READ INTO DATASET
                */
                buffer = ReadBuffer(stream, 8);
                NumOfRead += 8;

                long dbEntryLen = BitConverter.ToInt64(buffer, 0);
                // The whole XML record block is read into memory before parsing.
                buffer = ReadBuffer(stream, (int)dbEntryLen);
                NumOfRead += dbEntryLen;

                string strRecInf = Encoding.UTF8.GetString(buffer);

                // Translate the record header into the record information set.
                importDatabase = new NmrRecSet();

                XmlReaderSettings xmlSettings = new XmlReaderSettings();
                // With DTDs prohibited and no resolver, ReadXml neither processes a DTD nor
                // fetches external resources.
                xmlSettings.DtdProcessing = DtdProcessing.Prohibit;
                xmlSettings.XmlResolver = null;

                using (StringReader strDb = new StringReader(strRecInf))
                using (XmlReader xmlDb = XmlReader.Create(strDb, xmlSettings))
                {
                    importDatabase.ReadXml(xmlDb);
                }

                bool gotRec = false;
                // Only the first Recs row is used. A set with no row throws here, before any file
                // is written.
                NmrRecSet.RecsRow tmpRow = importDatabase.Recs[0];

                bool fExists = m_db.HasRecording(tmpRow.RecID);

                string tmpID = tmpRow.RecID;

                // A clash with an existing recording gets a fresh 32-character "N" ID. tmpID keeps
                // the old value so names and contents can be rewritten.
                if (fExists)
                {
                    tmpRow.RecID = Guid.NewGuid().ToString("N");
                }
                /*
                * FOR EACH FILE...
                */
                for (long lp = 0; lp < nfiles; lp++)
                {
                    /*
                    * BEGIN FILE ENTRY HEADING READ
                    *
                    * CHUNK PATH (with GUID replaced for new recording)
                    */

                    buffer = ReadBuffer(stream, 8);
                    NumOfRead += 8;

                    long nNameLen = BitConverter.ToInt64(buffer, 0);
                    buffer = ReadBuffer(stream, (int)nNameLen);
                    NumOfRead += nNameLen;

                    string filename = Encoding.UTF8.GetString(buffer);


                    if (tmpID != tmpRow.RecID)
                    {
                        // Every occurrence of the old ID in the stored name is replaced.
                        filename = filename.Replace(tmpID, tmpRow.RecID);
                    }

                    filename = Path.Combine(location, filename);

                    // Path.Combine returns a rooted name unchanged, so an absolute name or one
                    // climbing out with ".." fails this test before any file is opened.
                    if (!IsInsideFolder(location, filename))
                        throw new ArgumentException("File '" + filename + "' not in hierarchy");


                    /*
                    * FILE SIZE
                    */
                    buffer = ReadBuffer(stream, 8);
                    NumOfRead += 8;

                    long thisFileSz = BitConverter.ToInt64(buffer, 0);
                    /*
                    * BEGIN FILE READ
                    */

                    FileStream fw = File.Open(filename, FileMode.Create,
                        FileAccess.Write, FileShare.Read);

                    delfiles.Add(filename);

                    try
                    {
                        long thisWriteCnt = 0;
                        byte[] tmpbuff = new byte[FILE_BUFFER_SZ];

                        while (thisWriteCnt < thisFileSz)
                        {
                            // Never asks for more than the buffer or the bytes left in this file,
                            // so the next entry's header is not consumed.
                            long torw = Math.Min(
                                thisFileSz - thisWriteCnt,
                                tmpbuff.Length);

                            int nread = stream.Read(tmpbuff, 0, (int)torw);

                            if (nread < 1)
                            {
                                // A short .bin chunk turns off deleteOnFail for the whole import,
                                // so every written file and any imported recording are kept.
                                if (filename.EndsWith(".bin") == true)
                                    deleteOnFail = false;

                                throw new EndOfStreamException("Reached the end of the stream");
                            }

                            // read the section and write it out to file
                            fw.Write(tmpbuff, 0, nread);
                            thisWriteCnt += nread;

                            NumOfRead += nread;

                            if (callback != null)
                            {
                                // Counts all bytes read so far, headers included, against the
                                // header total.
                                double progress = (NumOfRead / (double)totalSize);

                                if (callback(userParam, progress) == false)
                                    throw new ApplicationException("Import has been cancelled");
                            }
                        }
                    }
                    finally
                    {
                        fw.Close();
                    }

                    // The index and the segments' meta files name their files after the recording: renamed, so
                    // are the names in them (an ID of the same length keeps their layout)
                    if (tmpID != tmpRow.RecID && !filename.EndsWith(".bin"))
                    {
                        // Code page 28591 (ISO-8859-1) maps each byte to one character and back,
                        // so only the ID text changes and all other bytes are rewritten unchanged.
                        Encoding bytes = Encoding.GetEncoding(28591);
                        File.WriteAllText(filename, bytes.GetString(File.ReadAllBytes(filename)).Replace(tmpID, tmpRow.RecID), bytes);
                    }
                    /*
                    * IF PATH OK, INSERT INTO DB
                    */
                    if (!gotRec)
                    {
                        // Something has been written, complete the recording information
                        importDatabase.Recs[0].Location = filename;

                        // Opening and releasing the first file, the index, checks that it can be
                        // read as a media container before the row is imported. A failure becomes
                        // ApplicationException.
                        try
                        {
                            MedFileMgr.Instance.ReleaseMediaFile(MedFileMgr.Instance.GetMediaFile(filename));
                        }
                        catch (Exception e)
                        {
                            throw new ApplicationException("Failed to read media files", e);
                        }

                        /*
                        * IMPORT THE DATABASE INTO DB
                        */
                        LOG.INFO_SDK("Importing session into the database");

                        // The returned ID is what events, the session callback and failure cleanup
                        // use.
                        newRecordingId = m_db.ImportRecording(importDatabase);

                        if (session != null)
                        {
                            try
                            {
                                // Exceptions from the caller's handler are logged and do not fail
                                // the import.
                                session(newRecordingId, userParam);
                            }
                            catch (Exception e)
                            {
                                LOG.WARN_SDK("Exception thrown by session import handler: {0}", e.Message);
                            }
                        }

                        gotRec = true;

                        RecAccess.FireRecEvent("reccreated", RecAccess.GetSinkName(newRecordingId, "unknown"), null);
                    }
                }

                // Missing tail bytes throw EndOfStreamException and fail the import; a wrong value
                // is only logged.
                buffer = ReadBuffer(stream, 4);
                string end = Encoding.ASCII.GetString(buffer);

                if (end != NEW_FORMAT_TAIL)
                {
                    LOG.WARN_SDK("Import file tail marker is incorrect: {0}", end);
                }

                if (callback != null)
                {
                    callback(userParam, 1.0);
                }
            }
            catch (Exception e)
            {
                LOG.ERROR_SDK("Failed to import file: {0}", e.Message);

                // Files are deleted one by one with failures logged. The imported row is then
                // removed with a forced delete, which also tries to delete the media files and the
                // playback sessions.
                if (deleteOnFail)
                {
                    foreach (string file in delfiles)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception e2)
                        {
                            LOG.WARN_SDK("Failed to clean up import file '{0}': {1}", file, e2.Message);
                        }
                    }

                    if (newRecordingId != null)
                    {
                        try
                        {
                            ((INmrRecorder)this).DeleteSession(newRecordingId, true);
                        }
                        catch (Exception e3)
                        {
                            LOG.WARN_SDK("Failed to clean up failed import: {0}", e3.Message);
                        }
                    }
                }

                // The files kept (deleteOnFail false, or a .bin chunk cut short) stay, and any recording made of
                // them was handed to the session callback, but the import has still failed
                throw;
            }

            return newRecordingId;
        }


		/// <summary>
		/// Checks that the file and target folder exist and adds a trailing separator to location.
		/// It then imports from a fresh read stream with deleteOnFail true and no session callback.
		/// The using block disposes the stream after the import has closed or failed.
		/// </summary>
		String INmrRecorder.ImportSession(string file, string location,
									ProgressUpdateHandler callback, object userParam)
		{
			if (File.Exists(file) == false)
				throw new ArgumentException("File doesn't exist");

			if (Directory.Exists(location) == false)
				throw new ArgumentException("Directory doesn't exist");

			if (location.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
				location += Path.DirectorySeparatorChar;


			////////////////////////////////////////////////////////
			// Make sure type of the file
			////////////////////////////////////////////////////////

			FileStream strm = File.OpenRead(file);

			try
			{
				byte[] buffer = new byte[4];

				int n = 0;
				
				while (n < 4)
				{
					int nread = strm.Read(buffer, n, 4 - n);

					if (nread < 1)
						break;

					n += nread;
				}
			}
			finally
			{
				strm.Close();
			}


			using (FileStream strmRead = File.OpenRead(file))
			{
				return ((INmrRecorder)this).ImportSessionFromStream(strmRead, location, null, callback, userParam, true);
			}
		}

		#endregion

		#region IRecorderInternal

		/// <summary>
		/// Returns the active sink for the ID, or null when none exists. CheckDisposed runs first,
		/// under SyncRoot.
		/// </summary>
		IMediaSink IRecorderInternal.GetRecordingSink(string recid)
		{
			IMediaSink _sink = null;

			using (SyncRoot.Enter())
			{
				CheckDisposed();
				_sink =  m_recs[recid] as IMediaSink ;
			}

			return _sink;
		}

        /// <summary>
        /// A taken ID throws unless fRestart is set, in which case the old sink is removed and
        /// disposed outside the lock. It then builds the file location and directory, adds a
        /// database row for new recordings, reads the recording settings and creates the Recording.
        /// The sink is subscribed to OnRecShutdown and added to m_recs. On failure a row created
        /// here is removed and the exception rethrown.
        /// </summary>
        IMediaSink IRecorderInternal.CreateRecordingSink( string recid,
			NamedValue[] props, string strMediaType, string strSourceTarget,
            string strLocation, bool fRestart)
		{
			Recording _recording = null;

            using (SyncRoot.Enter())
			{
				CheckDisposed();

				if (m_recs.Contains(recid))
				{
                    if (!fRestart)
                    {
					    throw new ArgumentException(
						    String.Format("Recording ID {0} is already used", recid));
                    }

                    // Recording is being restarted, dump the existing sink

                    LOG.WARN_SDK(
                        "Recording ID {0} already has a recording sink, disposing exsiting!",
                         recid );

                    _recording = m_recs[recid] as Recording;

                    m_recs.Remove(recid);
				}
			}

            // Disposed outside SyncRoot so the lock is not held while the old sink shuts down.
            if (_recording != null)
            {
                try
                {
                    _recording.Dispose();
                }
                catch { }
            }


			LOG.DEBUG_SDK("PROPTABLE " + "Recording ID : " + recid);

			IDictionary paramTable = CombineProps(props);

			foreach (string key in paramTable.Keys)
			{
				LOG.DEBUG_SDK("PROPTABLE " + key + " : " + paramTable[key]);
			}

			// Create the directory for the recording file(s)
			String recLoc = null;

            // New recording: with the defaults, "Recordings" combined with the ID plus ".rec"
            // gives Recordings\<id>.rec, relative to the current directory. A restart reuses
            // strLocation when given, otherwise the same default path.
            if (!fRestart)
            {
                recLoc = Path.Combine(
                    (string)paramTable["recFileStore"],
                    recid );

                recLoc += (string)paramTable["recFileSuffix"];
            }
            else if (strLocation != null)
            {
                recLoc = strLocation;
            }
            else
            {
                recLoc = Path.Combine(
                    (string)paramTable["recFileStore"],
                    recid );

                recLoc += (string)paramTable["recFileSuffix"];
            }

			string directory = Path.GetDirectoryName(recLoc);

			// A bare file name has no directory part, and nothing is created.
			if (directory != null && directory != String.Empty)
			{
				if (!Directory.Exists(directory))
				{
					Directory.CreateDirectory(directory);
				}
			}

			try
			{
                ///////////////////////////////////////////////
                // Updates the database

                if (!fRestart)
                {
                    m_db.CreateRecording(recid,
                        (string)paramTable["recStartMeta"], recLoc,
                        strSourceTarget, props );
                }


                ///////////////////////////////////////////////
                // Setting up recording handling behavior

                int kfinterval = (int)paramTable["recKeyFramePeriod"];
                object oprop = paramTable["recNoThrottle"];
                bool fNoThrottle = false;

                if (oprop != null)
                    fNoThrottle = (bool)oprop;

                //
                // default to the new format
                oprop = paramTable["recUseNewFormat"];
                // A missing recUseNewFormat selects the new format.
                bool fUseNewFormat = true;

                if (oprop != null)
                    fUseNewFormat = (bool)oprop;


                //
                // default to zero (no restrictions)
                oprop = paramTable["recWriteSize"];
                int nMaxSize = 0;

                if (oprop != null)
                {
                    nMaxSize = Convert.ToInt32(oprop);
                }

                oprop = paramTable["recPreAlarmEnabled"];
                bool fPreAlarmEnabled = false;

                if (oprop != null)
                {
                    fPreAlarmEnabled = Convert.ToBoolean(oprop);
                }

                // Create a new recording sink
                _recording = new Recording( recid,
                    RecAccess.GetSinkName( recid, strMediaType ), recLoc,
                    (int)paramTable["recSavePeriod"],
                    (TimeSpan)paramTable["recChunkSpan"],
                    Convert.ToInt64( paramTable["recChunkLength"] ),
                    Convert.ToInt32( paramTable["recChunkCount"] ),
                    (TimeSpan)paramTable["recPreAlarmTimeSpan"], nMaxSize,
                    this, kfinterval, fNoThrottle,
                    fUseNewFormat, fRestart, false, fPreAlarmEnabled
                );


				// Lets a source shutdown stop this session through OnRecShutdown.
				_recording.SourceShutdown += new SrcStoppedHandler( this.OnRecShutdown );

                using (SyncRoot.Enter())
                {
                    m_recs.Add(recid, _recording);
                }
				
				return _recording;

			}
			catch (Exception e) 
			{
				LOG.WARN_SDK( 
					"Failed to start recording {0} {1}",
					RecAccess.GetSinkName(recid, strMediaType), e.ToString());


                // Only a row created by this call is removed; a restarted recording keeps its
                // existing row.
                if (!fRestart)
                {
				    m_db.RemoveEntry(recid);
                }

                // don't eat the exception, pass it up
                // to the client!
				
                throw e;
			}
		}


        /// <summary>
        /// Works only on recordings that are not active; an active one returns TimeSpan.Zero. A
        /// temporary Recording is built over the stored location with the restart flag set, used
        /// only for ReapRecording, and always disposed. A positive span moves the stored start
        /// forward: 08:00 with 2 hours reaped becomes 10:00.
        /// </summary>
        TimeSpan INmrRecorder.ReapRecording(string strRecID, NamedValue[] recProps, DateTime reapDateTime)
        {
            Recording rec = null;
            String strSource = null;
            bool fIsAudioRec = false;
            NmrRecSet.RecsRow rinf = null;

            LOG.INFO_SDK("Reaping RECORD session with ID {0}", strRecID);

            CheckDisposed();

            NmrRecSet recset = m_db.GetRecordingInfo(strRecID, false, true);

            if (recset == null || recset.Recs.Count != 1)
            {
                throw new ArgumentException(String.Format("Recording not found {0}", strRecID));
            }

            lock (SyncRoot)
            {
                rec = m_recs[strRecID] as Recording;
            }
            
            if (rec != null)
                return TimeSpan.Zero;

            rinf = recset.Recs[0];

            strSource = rinf.Source;

            if (strSource == null)
            {
                throw new InvalidOperationException(String.Format("Recording {0} does not have a source target string", strRecID));
            }

            fIsAudioRec = strSource.IndexOf("audio") >= 0;

            LOG.DEBUG_SDK("PROPTABLE " + "Recording ID : " + strRecID);

            IDictionary paramTable = CombineProps(recProps);

            String recLoc = null;
            recLoc = rinf.Location;

            int nMaxSize = 0;
            // Only recWriteSize is read leniently; the other settings are cast as in
            // CreateRecordingSink.
            object oprop = paramTable["recWriteSize"];
            if (oprop != null)
            {
                nMaxSize = Convert.ToInt32(oprop);
            }


            rec = new Recording(strRecID, RecAccess.GetSinkName(strRecID, fIsAudioRec ? "audio" : "video"), recLoc,
                (int)paramTable["recSavePeriod"],
                (TimeSpan)paramTable["recChunkSpan"],
                Convert.ToInt64(paramTable["recChunkLength"]),
                Convert.ToInt32(paramTable["recChunkCount"]),
                (TimeSpan)paramTable["recPreAlarmTimeSpan"], nMaxSize,
                this, 0, false,
                true, true, true, false);

            TimeSpan tsDiskReaped = TimeSpan.Zero;
            
            try
            {
                tsDiskReaped = rec.ReapRecording(reapDateTime);

                if (tsDiskReaped > TimeSpan.Zero)
                {
                    m_db.UpdateRecording(strRecID, rinf.StartTime + tsDiskReaped, true, rinf.Source);
                }
            }
            finally
            {
                rec.Dispose();
            }

            return tsDiskReaped;
        }

		/// <summary>
		/// An unknown ID returns silently. Otherwise the recording is stopped, and in a finally
		/// block it is removed from m_recs and any recEndMeta from the combined properties is added
		/// as meta, with errors there ignored. Removal happens even when StopRecording throws.
		/// </summary>
		void IRecorderInternal.StopRecordingSink(string recid, NamedValue[] props)
		{
			Recording _recording = null;

            using (SyncRoot.Enter())
			{
				CheckDisposed();
				_recording = m_recs[recid] as Recording;
			}

			if (_recording == null)
			{
                return;
			}


			try
			{
				_recording.StopRecording();
			}
			finally
			{
				// remove from array
				LOG.INFO_SDK("Recording {0} stopped removing from active table", recid );

                using (SyncRoot.Enter())
				{
					m_recs.Remove(recid);
				}

				try
				{
					IDictionary paramTable = CombineProps(props);
					String endMeta = paramTable["recEndMeta"] as String;
					
					if (endMeta != null)
					{
                        m_db.AddMetaData(recid, endMeta, false);
					}
				}
				catch {}

				LOG.INFO_SDK("StopRecordingSink {0} Complete", recid );
			}
		}


		#endregion

		#region IRecObserver Members

		/// <summary>
		/// Adds a tag entry "[tag][now ticks][timestamp ticks][category]data" to the recording's
		/// meta data. For category "alarm" and data "door" the entry ends in "[alarm]door". An
		/// unknown recording logs a warning and returns; the ID and category checks run only after
		/// that lookup. Storage failures are logged and rethrown.
		/// </summary>
		void IRecObserver.OnRecMeta(string recID, string category, string data, 
			DateTime timestampUtc)
		{
			LOG.INFO_SDK("OnRecMeta: Adding meta data for RecID {0} meta {1}", recID, data);

			///////////////////////////
			// Check RecID
			NmrRecSet recset = null;

			recset = m_db.GetRecordingInfo(recID, false, false);

			if( recset.Recs == null || recset.Recs.Count < 1 )
			{
				LOG.WARN_SDK( "OnRecMeta: Failed to find RecID {0}", recID );
				return;
			}

			///////////////////////////
			// Tag the recording to create bookmark/timeline

			ParamCheck.NotNullOrEmpty( recID );
			ParamCheck.NotNullOrEmpty( category );

			try
			{
				String timeline = String.Format("[{0}][{1}][{2}][{3}]{4}",
					"ZenviTixTag", DateTime.UtcNow.Ticks, timestampUtc.Ticks, category, data );

                m_db.AddMetaData(recID, timeline, false);
			}
			catch( Exception e )
			{
				LOG.ERROR( "Failed to tag recording: {0}", e );
				throw;
			}
		}


		/// <summary>
		/// Marks the recording complete with the file's end time and no extra meta, then fires
		/// endofrec with its media type and a utctimestamp value. Failures are only logged, and the
		/// completion log below is written either way.
		/// </summary>
		void IRecObserver.OnFileEnd(string recID, DateTime recEndUtc)
		{
			LOG.INFO_SDK("OnFileEnd: Completing Recording RecID {0} EndTime {1}",
				recID, recEndUtc);

			// Get the DB entry

			///////////////////////////
			// Check RecID
			NmrRecSet recset = null;

			recset = m_db.GetRecordingInfo(recID, false, true);

			if (recset.Recs == null || recset.Recs.Count < 1)
			{
				LOG.WARN_SDK("OnFileEnd: Failed to find RecID {0} EndTime {1}",
					recID, recEndUtc);

				return;
			}

			NmrRecSet.RecsRow dbrow = recset.Recs[0];

			try
			{
				LOG.INFO_SDK("RECORD session {0} has finished", recID);

				m_db.CompleteRecording(recID, null, recEndUtc, true);

				string mediaType = dbrow.Source.ToLower().IndexOf("audio") >= 0 ? "audio" : "video";

				NamedValue[] eventData = new NamedValue[] {
					 new NamedValue( "utctimestamp", recEndUtc )
				};

				RecAccess.FireRecEvent("endofrec", recID, mediaType, eventData);
			}
			catch( Exception e )
			{
				LOG.WARN_EX("Failed to complete recording for {0} {1}", recID, e.Message);
			}
	
			LOG.INFO_SDK("RECORD session {0} has been successfully completed", recID);
		}

		/// <summary>
		/// Does nothing once the recorder is disposed or the recording is not active. For
		/// non-segment recordings, the end time is added in universal sortable format as meta
		/// flagged END and FROM_RECORDER.
		/// </summary>
		void IRecObserver.OnRecRestart(string strRecID, DateTime recEndUtc)
		{
			Recording _recording = null;

			using (SyncRoot.Enter())
			{
				if (IsDisposed)
				{
					LOG.WARN("Recorder has been disposed");
					return;
				}

				LOG.INFO_SDK("Recording {0} has restarted from {1}", 
							 strRecID, recEndUtc.ToString("u") );

				_recording = (Recording)m_recs[strRecID];
			}

			if (_recording == null)
				return;

			// write
			if (!_recording.IsSegment)
			{
				m_db.AddMetaData(strRecID, recEndUtc.ToString("u"), NmrMetaFlags.END | NmrMetaFlags.FROM_RECORDER);
			}
		}

		/// <summary>
		/// For non-segment recordings the stored start time is updated, and the update reports
		/// whether it changed. The first chunk flags the recording as started and fires recstarted.
		/// A changed start fires recstartchanged, and every chunk fires newrecchunk with its start
		/// time.
		/// </summary>
		void IRecObserver.OnChunkStarted(string strRecID, DateTime recStartUtc)
		{
			Recording _recording = null;

			// find the recording
			using (SyncRoot.Enter())
			{
				_recording = (Recording)m_recs[strRecID];
			}

			if (_recording == null)
			{
				LOG.WARN_SDK("Recording chunk has failed to start for {0}", strRecID);
				return;
			}
			
			LOG.INFO_SDK("Recording chunk has begun for {0} rec start time is {1}",
						  strRecID, recStartUtc);

			// if higher than the existing recording start time, update the DB
			// don't update if segment
			bool timeChanged = false;

			if (!_recording.IsSegment)
			{
				// if updated, we will get a notice of start time change
				timeChanged = m_db.UpdateRecording(strRecID, recStartUtc, true, 
					_recording.Source.SourceName);
			}

			if (!_recording.HasStarted)
			{
				_recording.FlagHasStarted();
				RecAccess.FireRecEvent("recstarted", ((IMediaSink)_recording).SinkName, null);
			}

			if (timeChanged)
			{
				RecAccess.FireRecEvent("recstartchanged", ((IMediaSink)_recording).SinkName, null );
			}

			NamedValue[] metaData = new NamedValue[] {
				 new NamedValue( "recstarttime", recStartUtc )
			};

			RecAccess.FireRecEvent("newrecchunk", ((IMediaSink)_recording).SinkName, metaData );
		}

		#endregion
	}
}
