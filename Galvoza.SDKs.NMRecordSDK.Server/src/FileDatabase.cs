/*
 * Keeps recording sessions, their metadata notes and extra named values in one in-memory NmrRecSet
 * that is loaded from and saved to a single XML file. The constructor resolves the file path,
 * loads the file or creates it, and then arms a one-shot timer whose callback saves any pending
 * changes and re-arms itself, so edits reach disk in batches rather than on each call. Every read
 * and write goes through the shared SyncRoot lock, which the timer, the finalizer and Dispose also
 * take. Queries build a new NmrRecSet holding copies of the matching rows, and metadata is
 * filtered by time range, regex and flag bits.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Data;
using System.Threading;


using Galvoza.Shared;
using Galvoza.Shared.Data;

using Galvoza.Core.Logging;
using Galvoza.Core.Data;


using Galvoza.NetMedEx.Utility;

namespace Galvoza.SDKs.NMRecordSDK
{
    internal sealed class FileDatabase : ComponentBase, IRecDbInternal, INmrDatabase
	{
		private const string DB_FILE = "nmrdbx.xml";
        /// <summary>
        /// Milliseconds before the first save and between later saves; the first delay can be
        /// overridden by the "dbSavePeriod" setting.
        /// </summary>
        private const int DB_SAVE_PRD = 5000;
    
		private string m_dbPath;
		private NmrRecSet	m_recs = new NmrRecSet();
		private Timer		m_saveTimer;
        private IRecDbInternal m_iThis;

		public FileDatabase(IPropertyTable props, string location, SafeLock syncRoot) : base(props, syncRoot, location)
		{
			LOG.INFO_SDK("Creating new File Database");
            
            m_iThis = this;

			string type = (string)props.GetOrSet("dbDatabaseType", "fileDataBase");
			
			// Only the "fileDataBase" type is accepted; any other configured value stops
			// construction here, before any file is touched.
			if (type != "fileDataBase")
			{
				throw new InvalidOperationException("Unknown database type specified in configuration");
			}
	
			string dbroot = Path.Combine(location, FileDatabase.DB_FILE);

			m_dbPath = (string)props.GetOrSet("dbFilePath", FileDatabase.DB_FILE);
            // A relative "dbFilePath" is taken relative to the component location, so the default
            // "nmrdbx.xml" ends up directly inside the location folder.
            if (!Path.IsPathRooted(m_dbPath)) {
			    m_dbPath = Path.Combine(location, m_dbPath);
            }
           
			if (File.Exists(m_dbPath))
			{
				LOG.INFO_SDK("Loading file from disk: " + m_dbPath);
				LoadDb();
			}
			else
			{

				string dir = Path.GetDirectoryName(m_dbPath);
				// GetDirectoryName yields an empty string for a bare file name, which has no
				// folder to create.
				if (dir != String.Empty && !Directory.Exists(dir))
				{
					Directory.CreateDirectory(dir);
				}

				LOG.INFO_SDK("Creating new file on disk: " + m_dbPath);
				// Forced, because a new empty set has no pending changes and an unforced save
				// would write nothing.
				SaveDb(true);
			}

            Props.GetOrSet("dbSaveTimerLockWait", 200); 

			LOG.INFO_SDK("Creating save timer");
            int prd = (int)Props.GetOrSet("dbSavePeriod", FileDatabase.DB_SAVE_PRD);
			// The period is Timeout.Infinite, so the timer fires once; OnSaveTimer re-arms it
			// after each run.
			m_saveTimer = new Timer(new TimerCallback(OnSaveTimer), null, prd, Timeout.Infinite);
			
		}
		~FileDatabase()
		{
			try {
				// Last-chance save for an instance that was never disposed; any failure is only
				// logged.
				SaveDb(false);
			} catch {
				LOG.WARN_SDK("Failed to save database in destructor");
			}
		}
	
		private void OnSaveTimer(object state)
		{
			using (SyncRoot.Enter())
			{
				try
				{
					// After Dispose both m_recs and m_saveTimer are null, so a callback that was
					// already queued neither saves nor re-arms.
					if (m_recs != null) 
					{
						SaveDb(false);
					}
		
				}
				catch (Exception X)
				{
					LOG.ERROR("Got exception", X);
					LOG.ERROR_SDK("Failed to save database to disk: {0}", X.Message);
				}
				finally
				{
					if (m_saveTimer != null)
					{
						try
						{
							// Re-arms with the fixed DB_SAVE_PRD value rather than the configured
							// period, again as a one-shot.
							m_saveTimer.Change(FileDatabase.DB_SAVE_PRD, Timeout.Infinite);
						}
						catch (Exception)
						{
							LOG.ERROR_SDK("Failed to reset database timer");
						}
					}
				}
			}
		}
  
        #region Database Serialization    
		private void LoadDb()
		{
			using (SyncRoot.Enter())
			{
				LOG.INFO_SDK("Loading up database from disk");

				if (!File.Exists(m_dbPath))
				{
					LOG.ERROR_SDK("Database file doesn't exist");
					return;
				}

				try
				{
					// ReadXml merges into the existing set. A file that fails to load leaves the
					// set empty or partly filled, so a copy of that file is kept beside it.
					m_recs.ReadXml(m_dbPath);
					// Marks the loaded rows as unchanged so the next timer tick finds nothing to
					// save until something is edited.
					m_recs.AcceptChanges();
				}
				catch (Exception X)			
				{
					LOG.ERROR("Got exception ", X);
					LOG.WARN_SDK("Failed to load database from file");
					string keptPath = m_dbPath + "-unreadable-" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") + ".xml";
					File.Copy(m_dbPath, keptPath, false);
					LOG.WARN_SDK("Kept copy of unreadable database file as '{0}'", keptPath);
				}

			}

		}

		private void SaveDb(bool force)
		{
			using (SyncRoot.Enter())
			{
                string dt;
                string tmpPath;
                string backupPath;

				// Timer ticks pass false, so an unchanged set causes no disk I/O; only
				// construction of a new file forces a write.
				if (m_recs.HasChanges() == false && !force) 
				{
					return;
				}
				LOG.INFO_SDK("Saving database to disk");

                DateTime now = System.DateTime.Now;

				// The timestamp goes down to milliseconds, which keeps the temp and backup names
				// distinct between saves.
				dt = now.ToString("yyyy-MM-dd_HH-mm-ss-fff");

				tmpPath = m_dbPath + "-temp-" + dt + ".xml";
				backupPath = m_dbPath + "-backup-" + dt + ".xml";
	
				LOG.INFO_SDK("Writing database to temporary file '{0}'", tmpPath);
				// The full set is written to a temp file first, so a failed write leaves the
				// current database file untouched.
				m_recs.WriteXml(tmpPath, XmlWriteMode.IgnoreSchema);
	
				if (File.Exists(m_dbPath))
				{
					LOG.INFO_SDK("Backing up current database file '{0}' to '{1}'", m_dbPath, backupPath);
					// Sequence: temp written, current file renamed to backup, temp renamed to the
					// real path, backup deleted; if the process stops part-way, either the old
					// file or the backup remains on disk.
					File.Move(m_dbPath, backupPath);
				}
				LOG.INFO_SDK("Moving temporary file '{0}' to '{1}'", tmpPath, m_dbPath);
				File.Move(tmpPath, m_dbPath);

				if (File.Exists(backupPath))
				{
					LOG.INFO_SDK("Deleting old database file '{0}'", backupPath);
					File.Delete(backupPath);				
				}

				// Clearing the change flags after a successful write is what makes the next
				// unforced save a no-op.
				m_recs.AcceptChanges();
			}

		}
        #endregion

        #region INmrDatabase Implementation
        bool INmrDatabase.HasRecording(string id) {
            return GetRec(id) != null;
        }
		#endregion

        #region Helper Methods

		/// <summary>
		/// Drops notes of one recording that are stamped earlier than its current StartTime,
		/// keeping any with the PERSIST flag; for example, after the start moves to 10:00 a plain
		/// note stamped 09:59 is removed while a PERSIST note at 09:59 stays.
		/// </summary>
		private void RemoveOldMetaData(NmrRecSet.RecsRow rec)
		{
			using (SyncRoot.Enter())
			{
				LOG.INFO_SDK("Removing old meta data from recording: " + rec.RecID);

				// DataTable.Select filter expression matching every metadata row of this
				// recording.
				string rgx = String.Format("RecID = '{0}'", rec.RecID);
				DataRow[] metaRows = m_recs.MetaData.Select(rgx);

				foreach (DataRow row in metaRows)
				{
					NmrRecSet.MetaDataRow mdrow = (NmrRecSet.MetaDataRow)row;
					NmrMetaFlags flags = NMRClientLib.ConvertMFlags(mdrow.Flags);
					
					// Rows are collected by Select before the loop, so removing them here does not
					// disturb the iteration.
					if (mdrow.TimeStamp < rec.StartTime && (flags & NmrMetaFlags.PERSIST) == 0) 
					{
						m_recs.MetaData.RemoveMetaDataRow(mdrow);
					}
				}
			}
		}
	
		/// <summary>
		/// Primary-key lookup on the Recs table; null when the id is unknown, which callers turn
		/// into an exception or a false result.
		/// </summary>
		private NmrRecSet.RecsRow GetRec(string id)
		{
			return	m_recs.Recs.Rows.Find(id) as NmrRecSet.RecsRow;
		}


		/// <summary>
		/// Copies one recording row and its "RecExtData" child rows into the caller's result set
		/// and returns the copy now held in that set; an unknown id throws.
		/// </summary>
		private NmrRecSet.RecsRow AddRec(NmrRecSet returnSet, string id)
		{
			using (SyncRoot.Enter())
			{
				NmrRecSet.RecsRow rec = GetRec(id);

				if (rec == null)
				{
					throw new ArgumentException("No such recording");
				}
				returnSet.Recs.ImportRow(rec);
				DataRow[] extRows = rec.GetChildRows("RecExtData");
				foreach (DataRow extRow in extRows)
				{
					NmrRecSet.ExtDataRow extData =  (NmrRecSet.ExtDataRow)extRow;
					returnSet.ExtData.ImportRow(extData);
				}

				return (NmrRecSet.RecsRow)returnSet.Recs.Rows.Find(id);
			}
		}

		/// <summary>
		/// Same as the full overload with no time limit, from DateTime.MinValue to
		/// DateTime.MaxValue.
		/// </summary>
		private NmrRecSet.RecsRow AddRecAndMeta(NmrRecSet returnSet, string recid, string metaRegex, NmrMetaFlags mdTypes) 
		{
            return AddRecAndMeta(returnSet, recid, DateTime.MinValue, DateTime.MaxValue, metaRegex, mdTypes);
        }

        /// <summary>
        /// Builds the result for one recording: the record and its extra data are copied, then each
        /// metadata note is kept only if its timestamp is within from..until inclusive, it matches
        /// the regex when one is given, and it shares at least one flag bit with mdTypes. If the
        /// recording has notes but none pass, its row is taken back out of the result and null is
        /// returned; a recording with no notes at all is always returned.
        /// </summary>
        private NmrRecSet.RecsRow AddRecAndMeta(NmrRecSet returnSet, string recid, DateTime from, DateTime until, string regex, NmrMetaFlags mdTypes) 
		{
			NmrRecSet.RecsRow retVal = AddRec(returnSet, recid);
			// The source row is read from the live set, because the copied row in returnSet has no
			// metadata children yet.
			NmrRecSet.RecsRow recRow = GetRec(recid);			
			
            Regex rgx = null;

            // A null or empty pattern means no text filter.
            if (regex != null && regex != String.Empty) {
                rgx = new Regex(regex);
            }

			DataRow[] mdRows = recRow.GetChildRows("RecMetaData");

			if (mdRows.Length > 0) 
			{
                
				foreach (DataRow mdRow in mdRows)
				{
					NmrRecSet.MetaDataRow mdRow1 = (NmrRecSet.MetaDataRow)mdRow;
					
                    if (mdRow1.TimeStamp < from || mdRow1.TimeStamp > until) {
                        continue;
                    }

                    if (rgx != null  && !rgx.IsMatch(mdRow1.MetaData)) {
                        continue;
                    }

                    NmrMetaFlags flags = NMRClientLib.ConvertMFlags(mdRow1.Flags);
					if ((flags & mdTypes) != NmrMetaFlags.NONE) 
					{
						returnSet.MetaData.ImportRow(mdRow1);
					}
				}

				// Counts the notes actually imported for the copied row, which is how "none passed
				// the filters" is detected.
				if (retVal.GetChildRows("RecMetaData").Length == 0) 
				{
    				returnSet.Recs.RemoveRecsRow(retVal);
	    			returnSet.AcceptChanges();
		    		return null;
				}
			}

			return retVal;
		}

        #endregion

        #region ComponentBase Implementation
		
        protected override void Dispose(bool disposing)
		{
			using(SyncRoot.Enter()) 
			{
				// The timer is disposed and nulled before the final save, so a late tick sees the
				// null fields and skips its own save.
				if (disposing) 
				{
					LOG.INFO_SDK("File database being disposed");
					m_saveTimer.Dispose();
					m_saveTimer = null;

					SaveDb(false);

					m_recs.Dispose();
					m_recs = null;
				}
			}
		}
        #endregion

        #region IRecDbInternal Implementation        
        void IRecDbInternal.CreateRecording(string id, string meta, string file, string sourceTarget, NamedValue[] extData)
		{
			using (SyncRoot.Enter())
			{
		
				CheckDisposed();

                // Stamped with the local clock; the opening note below uses the same CreationTime
                // as its timestamp.
                NmrRecSet.RecsRow rec = m_recs.Recs.AddRecsRow(id, file, DateTime.Now, 
                    DateTime.MinValue, DateTime.MaxValue, false, false, sourceTarget);

				// The opening note is START and PERSIST, so later start-time resets never
				// remove it.
				m_recs.MetaData.AddMetaDataRow(rec, rec.CreationTime, 
                    NMRClientLib.ConvertMFlags(NmrMetaFlags.START | NmrMetaFlags.PERSIST), meta);

                // Each NamedValue becomes one ExtData row holding its name, type text and value
                // text.
                if (extData != null)
                {
                    foreach (NamedValue nv in extData)
                    {
                        m_recs.ExtData.AddExtDataRow(rec, nv.Name, nv.TypeString, nv.ValueString);
                    }
                }
			}
		}
		
		/// <summary>
		/// Moves a recording's start forward and purges older non-persistent notes; returns true
		/// only when the start actually moved.
		/// </summary>
		bool IRecDbInternal.UpdateRecording(string id, DateTime newStartTime, bool utc, string sourceTarget)
		{
            bool retVal = false;

            // The stored times are local, so a UTC value is converted before it is compared.
            if (utc) { //For resetting the recstart time using a timestamp in UTC rather than local
                newStartTime = newStartTime.ToLocalTime();
            }

			using (SyncRoot.Enter())
			{
				CheckDisposed();
				NmrRecSet.RecsRow rec = GetRec(id);

				if (rec == null)
				{
					LOG.ERROR("Don't have entry with id: " + id);
					throw new ArgumentException("Don't have entry with id: " + id);
				}
	
				// A start time equal to or earlier than the stored one is ignored, so the start
				// only ever moves later.
				if (rec.StartTime < newStartTime) 
				{
					rec.StartTime = newStartTime;
					RemoveOldMetaData(rec);
					retVal = true;
				}

				// Source is filled in only when it is still empty; an existing source is kept.
				if (rec.Source == null || rec.Source == String.Empty) 
				{
					rec.Source = sourceTarget;
				}
			}
			return retVal;
		}
		
		/// <summary>
		/// Sets the end time once and optionally adds an END note stamped at that end time; calling
		/// it again throws.
		/// </summary>
		void IRecDbInternal.CompleteRecording(string id, string meta, DateTime endTime, bool utc)
		{
            
            if (utc) { //For resetting the recstart time using a timestamp in UTC rather than local
                endTime = endTime.ToLocalTime();
            }

			using (SyncRoot.Enter())
			{
                CheckDisposed();
                NmrRecSet.RecsRow rec = GetRec(id);
                if (rec == null)
                {
                    LOG.ERROR("Don't have entry with id: " + id);
                    throw new ArgumentException("Don't have entry with id: " + id);
                }

                if (rec.HasFinished) 
                {
                    LOG.ERROR("Recording has already been completed" + id);
                    throw new InvalidOperationException("Recording has already been completed");
                }
                rec.EndTime = endTime;

                if (meta != null)
                {

                    m_recs.MetaData.AddMetaDataRow(rec, endTime,
                        NMRClientLib.ConvertMFlags(NmrMetaFlags.END),
                         meta);

                }
			}
		}
		
		/// <summary>
		/// Overwrites a finished segment's times and source with the given values and copies in
		/// notes and extra data. The target must carry a "recSegRecID" extra value and must already
		/// be finished, or an exception is thrown.
		/// </summary>
		void IRecDbInternal.CompleteSegment(string recid, DateTime startTime, DateTime endTime, NmrRecSet metaData, string sourceName)
		{
			using (SyncRoot.Enter())
			{
		
				CheckDisposed();
				NmrRecSet.RecsRow rec = GetRec(recid);

				if (rec == null)
				{
					LOG.ERROR("Don't have entry with id: " + recid);
					throw new ArgumentException("Don't have entry with id: " + recid);
				}

                // The session info is used only to look for the "recSegRecID" extra value.
                NmrRecSet info = m_iThis.GetSessionInfo(recid);
                bool foundSegExtData = false;

                foreach (NmrRecSet.ExtDataRow edrow in info.ExtData) {
                    if (edrow.Name == "recSegRecID") {
                        foundSegExtData = true;
                        break;
                    }
                }

                if (!foundSegExtData)
                    throw new ArgumentException("Not a segment");

				if (!rec.HasFinished)
				{
					LOG.ERROR("Recording has not yet completed" + recid);
					throw new InvalidOperationException("Recording has not yet completed");
				}

                // CreationTime and StartTime both take the segment start.
                rec.CreationTime = rec.StartTime = startTime;
				rec.EndTime = endTime;
                rec.Source = sourceName;

                if (metaData != null) 
                {

                    foreach (NmrRecSet.MetaDataRow mdRow in metaData.MetaData) {
                        // Notes with null text are skipped rather than added.
                        if (mdRow.MetaData != null) {
                            m_recs.MetaData.AddMetaDataRow(rec, mdRow.TimeStamp, mdRow.Flags, mdRow.MetaData);
                        }
                    }
                    foreach (NmrRecSet.ExtDataRow edRow in metaData.ExtData)
                    {
                        try
                        {
						    m_recs.ExtData.AddExtDataRow(rec, edRow.Name, edRow.Type, edRow.Value);
                        }
                        catch (ConstraintException)
                        { }
                    }
               
                }
			}
		}

		void IRecDbInternal.RemoveEntry(string id)
		{
			using (SyncRoot.Enter())
			{
		
				CheckDisposed();
				NmrRecSet.RecsRow rec = GetRec(id);

				// An unknown id is treated as already removed.
				if (rec == null)
				{
					// Fail silently!
					return;
				}
				m_recs.Recs.RemoveRecsRow(rec);

				// Written straight away instead of waiting for the timer.
				SaveDb(false);
			}		
		}

		/// <summary>
		/// Records a restart: two RESTART notes stamped now, the first holding the previous end
		/// time and now in "u" format, and then the end time is set to DateTime.MaxValue.
		/// </summary>
		void IRecDbInternal.UpdateOnRestart(string id)
		{		
			using (SyncRoot.Enter())
			{
				CheckDisposed();
				NmrRecSet.RecsRow rec = GetRec(id);
				if (rec == null)
				{
					LOG.ERROR("Don't have entry with id: " + id);
					throw new ArgumentException("Don't have entry with id: " + id);
				}

				DateTime now = System.DateTime.Now;
				string meta = "recVidLossMeta:" + rec.EndTime.ToString("u") + ":" + now.ToString("u");

				// adjustFlags is false, so the notes keep exactly the RESTART flag.
				AddMetaData(id, meta, NmrMetaFlags.RESTART, now, false);
				AddMetaData(id, "Recording session re-started", NmrMetaFlags.RESTART, now, false);
	
				rec.EndTime = DateTime.MaxValue;
			}	
		}

		/// <summary>
		/// Shared path for adding one note; a null text throws before the lock is taken.
		/// </summary>
		private void AddMetaData(string id, string meta, NmrMetaFlags flags, DateTime ts, bool adjustFlags)
		{
			if (meta == null)
			{
				LOG.ERROR("Cannot add a null meta data string");
				throw new ArgumentException("Cannot add a null string");
			}

			using (SyncRoot.Enter())
			{
				CheckDisposed();
				NmrRecSet.RecsRow rec = GetRec(id);
				if (rec == null)
				{
					throw new ArgumentException("No such recording");
				}
                // If adjust flags, then over-ride the users notion of type.
				if (adjustFlags) 
				{
					// With adjustment, an unfinished recording gets ACTIVE and loses INACTIVE, and
					// a finished one gets INACTIVE and PERSIST and loses ACTIVE; for example,
					// ACTIVE on a finished recording is stored as INACTIVE|PERSIST.
					if (!rec.HasFinished)
					{
						flags |= NmrMetaFlags.ACTIVE;
						flags &= ~NmrMetaFlags.INACTIVE;
					}
					else
					{
						flags |= NmrMetaFlags.INACTIVE;
						flags &= ~NmrMetaFlags.ACTIVE;
                        flags |= NmrMetaFlags.PERSIST;
					}
				}

				m_recs.MetaData.AddMetaDataRow(rec, ts, NMRClientLib.ConvertMFlags(flags), meta);

			}
		}

        /// <summary>
        /// Stamps the note with the current local time and applies the ACTIVE/INACTIVE adjustment.
        /// </summary>
        void IRecDbInternal.AddMetaData(string id, string meta, NmrMetaFlags flags) {
            DateTime now = DateTime.Now;
            AddMetaData(id, meta, flags, now, true);
        }
                
		/// <summary>
		/// Adds an exported set to the database and returns its recording id; the set must hold
		/// exactly one recording whose id is not already present.
		/// </summary>
		string IRecDbInternal.ImportRecording(NmrRecSet recSet)
		{
			string retVal;
			using (SyncRoot.Enter())
			{
				if (recSet.Recs.Count != 1)
				{
					throw new ArgumentException("Can only import a single recording at a time");
				}
				NmrRecSet.RecsRow recRow = recSet.Recs[0];

				if (GetRec(recRow.RecID) != null)
				{
					throw new ArgumentException("Recording already exists in database");
				}
	
				// Merge brings in every table of recSet, so the recording's notes and extra data
				// come along with it.
				m_recs.Merge(recSet);
				retVal = recRow.RecID;
			}
			return retVal;
		}
		
        #endregion

        #region INmrDatabase Implementation
		// This is going to be horribly inefficient, for every 
		// query we are just loading up all meta-data into a
		// read-only nmrrecset, then discarding it!
		int INmrDatabase.GetSessionCount()
		{
			int retVal;
			using (SyncRoot.Enter())
			{
				// Counts every recording, whether finished or not.
				retVal = m_recs.Recs.Rows.Count;
			}
			return retVal;
		}

		NmrRecSet INmrDatabase.GetRecordingInfo(string recid, bool fIncludeMeta, bool fIncludeRecoredParams)
		{
			NmrRecSet retVal;
			using (SyncRoot.Enter())
			{
				CheckDisposed();
				retVal = new NmrRecSet();

				if (fIncludeMeta) 
				{
					// With metadata, every note of the recording is included because there is no
					// time, text or flag limit; without it, only the record and its extra data are
					// copied.
					AddRecAndMeta(retVal, recid, DateTime.MinValue, DateTime.MaxValue, null, NmrMetaFlags.ALL);
				}
				else 
				{
					AddRec(retVal, recid);
				}
			}
			return retVal;
		}


		NmrRecSet INmrDatabase.GetSessionInfo(string recid)
		{
			NmrRecSet retVal;
			using (SyncRoot.Enter())
			{
				CheckDisposed();
				// All notes with any flag bit; by the rule in AddRecAndMeta, a recording whose
				// notes all lack flag bits comes back without its record row.
				retVal = (this as IRecDbInternal).GetSessionMetaData(recid, DateTime.MinValue, DateTime.MaxValue, null, NmrMetaFlags.ALL);
			}
			return retVal;
		}


		void INmrDatabase.AddMetaData(string recid, string metaData, bool persistent)
		{
			
            // Starts as ACTIVE, but the adjustment in the private AddMetaData changes it to
            // INACTIVE|PERSIST once the recording is finished.
            NmrMetaFlags flags = NmrMetaFlags.ACTIVE;

            if (persistent)
                flags |= NmrMetaFlags.PERSIST;

            (this as IRecDbInternal).AddMetaData(recid, metaData, flags);

		}


		NmrRecSet INmrDatabase.GetSessionMetaData(string recid, DateTime from, DateTime until, string metaRegex, NmrMetaFlags metaTypes)
		{
            NmrRecSet retVal;
			using (SyncRoot.Enter())
			{
				CheckDisposed();
				retVal = new NmrRecSet();
				AddRecAndMeta(retVal, recid, from, until, metaRegex, metaTypes);
			}
			return retVal;
		}


		NmrRecSet INmrDatabase.GetAllSessions()
		{
			// Both states, no source filter and no text filter.
			return (this as IRecDbInternal).GetSessionsByState(true, true, null, null, null, NmrMetaFlags.ALL);
		
		}


		NmrRecSet INmrDatabase.GetSessionsByState(bool active, bool inactive, string creatorID, string srcRgxStr, string metaRgx, NmrMetaFlags metaTypes)
		{

            Regex srcRgx = null;
            
            if (srcRgxStr != null && srcRgxStr != String.Empty) {
                srcRgx = new Regex(srcRgxStr);
            }

			NmrRecSet retVal = new NmrRecSet();

			using (SyncRoot.Enter())
			{
		
				CheckDisposed();

				// Asking for neither state returns an empty set without scanning.
				if (!inactive && !active)
				{
					return retVal;
				}

				foreach (NmrRecSet.RecsRow rec in m_recs.Recs.Rows) 
				{
                    if (srcRgx != null) {
                        if (rec.Source == null || !srcRgx.IsMatch(rec.Source)) {
                            continue;
                        }
                    }
					// Traced through: active only keeps unfinished recordings, inactive only keeps
					// finished ones, and both keep every recording.
					if ((rec.HasFinished == inactive) || (rec.HasFinished != active))
					{
						// A recording whose notes all fail the filters is dropped by
						// AddRecAndMeta, so not every matching recording appears in the result.
						AddRecAndMeta(retVal, rec.RecID, metaRgx, metaTypes);
					}
				}
			}
			return retVal;

		}

		NmrRecSet INmrDatabase.GetSessionsByDateTime(DateTime from, DateTime until, bool fullSpanOnly, string srcRgxStr, string metaRgxStr, NmrMetaFlags metaTypes)
		{
            Regex srcRgx = null;
            
            if (srcRgxStr != null && srcRgxStr != String.Empty) {
                srcRgx = new Regex(srcRgxStr);
            }

			NmrRecSet retVal = new NmrRecSet();

			using (SyncRoot.Enter())
			{
				CheckDisposed();
				foreach (NmrRecSet.RecsRow rec in m_recs.Recs.Rows) 
				{

                    if (srcRgx != null) {
                        if (rec.Source == null || !srcRgx.IsMatch(rec.Source)) {
                            continue;
                        }
                    }

					// Recordings that report no start are skipped under both modes.
					if (rec.HasStarted) 
					{
						if (fullSpanOnly)
						{
							// Full-span mode keeps only recordings that cover the whole range: for
							// a range of 10:00 to 11:00, a start at 09:30 with an end at 11:15, or
							// with no end yet, passes, while a start at 10:05 fails.
							if (rec.StartTime > from) 
							{
								continue;
							}
							if (rec.HasFinished && rec.EndTime < until) 
							{
								continue;
							}
						}
						else
						{
							// Overlap mode drops recordings that ended before the range begins or
							// started after it ends; for a range of 10:00 to 11:00, a recording
							// running from 09:00 to 10:30 is kept.
							if (rec.HasFinished && rec.EndTime < from)
							{
								continue;
							}
							if (rec.StartTime > until)
							{
								continue;
							}
						}
						AddRecAndMeta(retVal, rec.RecID, metaRgxStr, metaTypes);
					}
				}
			}
			return retVal;

		}
        #endregion

	}
}
