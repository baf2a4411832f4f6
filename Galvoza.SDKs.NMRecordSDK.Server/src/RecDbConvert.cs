/*
 * Converts recordings between the client-side NmrRecSet and the database RecDbSet in both
 * directions, and maps metadata flag bits to and from persist, category and author values. Each
 * ConvertRecSet overload walks every recording. It converts its times between the given time zone
 * and UTC and stores the Source column and the extended columns as RecordParams rows, or turns
 * those rows back. Metadata rows go through ConvertFromFlags on the way in and ConvertToFlags on
 * the way out. ConvertToFlags rebuilds ACTIVE or INACTIVE from the recording's start and end, and
 * IsMinTime and IsMaxTime treat times near the DateTime extremes as open bounds. ConvertQueryFlags
 * turns the same flags into a MetaDataQuery filter.
 */
using System;
using System.Collections;

using Galvoza.Shared;
using Galvoza.Shared.Data;


namespace Galvoza.SDKs.NMRecordSDK
{
	#region class RecDbConvert

	/// <summary>
	/// Holds only static members; the private constructor throws, so the class is never
	/// instantiated.
	/// </summary>
	internal sealed class RecDbConvert
	{
		#region Class Data 

		// max possible values
		private static DateTime sm_minValueUTC;
		private static DateTime sm_maxValueUTC;

		/// <summary>
		/// Seven-day margin: any time within this distance of the minimum or maximum value counts
		/// as that extreme.
		/// </summary>
		private static TimeSpan	sm_cutoffLimit;

		#endregion

		#region Class Constructors

		static RecDbConvert()
		{
			sm_minValueUTC = DateTime.MinValue.ToUniversalTime();
			sm_maxValueUTC = DateTime.MaxValue.ToUniversalTime();
			sm_cutoffLimit = TimeSpan.FromDays(7d);
		}

		private RecDbConvert()
		{
			throw new InvalidOperationException("Cannot instantiate this class");
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Returns true for any value earlier than seven days after the UTC minimum, so a start
		/// stored as DateTime.MinValue, as ConvertRecSet does for a null StartUTC, counts as no
		/// lower bound.
		/// </summary>
		public static bool IsMinTime(DateTime value)
		{
			DateTime cutoffTime = sm_minValueUTC+sm_cutoffLimit;
			// we assume minTime is in UTC
			if(value < cutoffTime)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Mirror of IsMinTime: any value later than seven days before the UTC maximum counts as no
		/// upper bound, which covers the DateTime.MaxValue used for a null EndUTC.
		/// </summary>
		public static bool IsMaxTime(DateTime value)
		{
			DateTime cutoffTime = sm_maxValueUTC-sm_cutoffLimit;
			// we assume maxTime is in UTC
			if(value > cutoffTime)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Starts from a query with every filter off and switches on only the parts the flags ask
		/// for.
		/// </summary>
		public static MetaDataQuery ConvertQueryFlags(NmrMetaFlags flags)
		{
			MetaDataQuery meta;

			meta = new MetaDataQuery();

			meta.SearchOnPersist = false;
			meta.SearchOnActive = false;
			meta.Categories = null;
			meta.Authors = null;

			// True only when every bit is set, that is, when the flags equal -1 as a long; such a
			// value returns the query with no filter at all.
			if (((long)flags & -1L) == -1L)
				return meta;

			if ((flags&NmrMetaFlags.PERSIST) == NmrMetaFlags.PERSIST)
			{
				meta.SearchOnPersist = true;
				meta.Persist = true;
			}
			
			bool active =(flags&NmrMetaFlags.ACTIVE) == NmrMetaFlags.ACTIVE;
			bool inactive =(flags&NmrMetaFlags.INACTIVE) == NmrMetaFlags.INACTIVE;
			// Both ACTIVE and INACTIVE set, or neither, leaves the active state unfiltered; only
			// one of them selects that state.
			if (active==inactive)
				meta.SearchOnActive = false;
			else if (active)
			{
				meta.SearchOnActive = true;
				meta.Active= true;
			}
			else if (inactive)
			{
				meta.SearchOnActive = true;
				meta.Active= false;
			}

			ArrayList	arr;

			#region Category filter

			// Unlike ConvertFromFlags, every set category bit is kept here; Categories stays null
			// when none is set.
			arr = new ArrayList();

			if ((flags&NmrMetaFlags.START) == NmrMetaFlags.START)
				arr.Add("internal:start");

			if ((flags&NmrMetaFlags.END) == NmrMetaFlags.END)
				arr.Add("internal:end");

			if ((flags&NmrMetaFlags.RESTART) == NmrMetaFlags.RESTART)
				arr.Add("internal:restart");

			if (arr.Count > 0)
				meta.Categories = (string[])arr.ToArray(typeof(string));

			#endregion
			#region Author filter

			// Authors are collected the same way and stay null when no author bit is set.
			arr = new ArrayList();

			if ((flags&NmrMetaFlags.FROM_DATABASE) == NmrMetaFlags.FROM_DATABASE)
				arr.Add("internal:db");

			if ((flags&NmrMetaFlags.FROM_PLAYER) == NmrMetaFlags.FROM_PLAYER)
				arr.Add("internal:player");

			if ((flags&NmrMetaFlags.FROM_RECORDER) == NmrMetaFlags.FROM_RECORDER)
				arr.Add("internal:recorder");

			if (arr.Count > 0)
				meta.Authors = (string[])arr.ToArray(typeof(string));

			#endregion

			return meta;
		}

		/// <summary>
		/// Picks at most one category and one author by priority: START over END over RESTART, and
		/// DATABASE over PLAYER over RECORDER. For example, START|END gives "internal:start".
		/// ACTIVE and INACTIVE are ignored.
		/// </summary>
		public static void ConvertFromFlags(
			NmrMetaFlags flags, 
			out bool persist,
			out string category,
			out string author)
		{
			persist = ((flags&NmrMetaFlags.PERSIST)  == NmrMetaFlags.PERSIST);

			if ((flags&NmrMetaFlags.START) == NmrMetaFlags.START)
				category = "internal:start";
			else if ((flags&NmrMetaFlags.END) == NmrMetaFlags.END)
				category = "internal:end";
			else if ((flags&NmrMetaFlags.RESTART) == NmrMetaFlags.RESTART)
				category = "internal:restart";
			else
				category = null;

			if ((flags&NmrMetaFlags.FROM_DATABASE) == NmrMetaFlags.FROM_DATABASE)
				author = "internal:db";
			else if ((flags&NmrMetaFlags.FROM_PLAYER) == NmrMetaFlags.FROM_PLAYER)
				author = "internal:player";
			else if ((flags&NmrMetaFlags.FROM_RECORDER) == NmrMetaFlags.FROM_RECORDER)
				author = "internal:recorder";
			else
				author = null;
		}

		/// <summary>
		/// Reverse of ConvertFromFlags. An unknown or null category or author adds no bit, and
		/// ACTIVE or INACTIVE is always added from the time window.
		/// </summary>
		public static NmrMetaFlags ConvertToFlags(
			bool persist, 
			string category, 
			string author,
			DateTime timestampUTC,
			DateTime recStartUTC,
			DateTime recEndUTC)
		{
			NmrMetaFlags flags = 0;

			if (persist)
				flags |= NmrMetaFlags.PERSIST;

			switch (category)
			{
			case "internal:start":
				flags |= NmrMetaFlags.START;
				break;
			case "internal:end":
				flags |= NmrMetaFlags.END;
				break;
			case "internal:restart":
				flags |= NmrMetaFlags.RESTART;	
				break;
			}
			
			switch (author)
			{
			case "internal:db":
				flags |= NmrMetaFlags.FROM_DATABASE;
				break;
			case "internal:player":
				flags |= NmrMetaFlags.FROM_PLAYER;
				break;
			case "internal:recorder":
				flags |= NmrMetaFlags.FROM_RECORDER;
				break;
			}

			// Example: if recEnd is DateTime.MaxValue, any timestamp at or after recStart is
			// ACTIVE. A timestamp before a real recStart is INACTIVE.
			if ((IsMinTime(recStartUTC) || timestampUTC>=recStartUTC) 
				&& (IsMaxTime(recEndUTC) || timestampUTC<=recEndUTC))
				// Here, do not use !=, as it flags ranged will not match. 
				// This filters does an AND filtering.
			{
				flags |= NmrMetaFlags.ACTIVE;
			}
			else
			{
				flags |= NmrMetaFlags.INACTIVE;
			}

			return flags;
		}

		/// <summary>
		/// Builds a RecDbSet from a client recordset. The string RecID is parsed with new Guid,
		/// which throws on a value that is not a GUID string.
		/// </summary>
		public static RecDbSet ConvertRecSet(NmrRecSet rs, TimeZone tz, string creatorId)
		{
			RecDbSet db = new RecDbSet();

			RecDbSet.RecordingsRow dbRec;
			Guid recID;
			RecDbSet.RecordParamsRow dbParam;
			NmrRecSet.ExtDataRow[] extRows;
			NmrRecSet.MetaDataRow[] metaRows;
			RecDbSet.RecordMetaDataRow dbMeta;
			NmrMetaFlags flags;
			bool persist;
			string category;
			string author;

			foreach (NmrRecSet.RecsRow srcRec in rs.Recs.Rows)
			{
				dbRec = db.Recordings.NewRecordingsRow();
				recID = new Guid(srcRec.RecID);
				dbRec.RecID = recID;
				// Set.Name ignored
				dbRec.Location = srcRec.Location;
				// SrcGuid ignored
				// duration ignored
				dbRec.CreatorID = creatorId;
				// Local times in tz are converted to UTC for storage.
				dbRec.CreateUTC = tz.ToUniversalTime(srcRec.CreationTime);
				dbRec.Started = srcRec.HasStarted;
				dbRec.Finished = srcRec.HasFinished;
				// other members ignored

				if (dbRec.Started)
				{
					// StartUTC and EndUTC are only assigned when the matching started or finished
					// flag is set.
					dbRec.StartUTC = tz.ToUniversalTime(srcRec.StartTime);
				}
				
				if (dbRec.Finished)
				{
					dbRec.EndUTC = tz.ToUniversalTime(srcRec.EndTime);
				}
				
				db.Recordings.AddRecordingsRow(dbRec);

				// Convert inbuild columns
				dbParam = db.RecordParams.NewRecordParamsRow();
				dbParam.RecID = recID;
				// Every recording gets exactly one "Source.string" param, even when Source is
				// null. The reverse overload turns this name back into the Source column.
				dbParam.Name = "Source.string";
				if (!srcRec.IsSourceNull())
					dbParam.Value = srcRec.Source;
				db.RecordParams.AddRecordParamsRow(dbParam);

				// Convert extended columns
				extRows = srcRec.GetExtDataRows();
				foreach (NmrRecSet.ExtDataRow extRow in extRows)
				{
					dbParam = db.RecordParams.NewRecordParamsRow();
					dbParam.RecID = recID;
					// MakeName packs name and type into one param name; the reverse overload
					// splits it with GetName and GetType.
					dbParam.Name = RecDbParams.MakeName(extRow.Name, extRow.Type);
					if (!extRow.IsNull("Value"))
						dbParam.Value = extRow.Value;
					db.RecordParams.AddRecordParamsRow(dbParam);
				}

				// Convert meta data (aka Events)
				metaRows = srcRec.GetMetaDataRows();
				foreach (NmrRecSet.MetaDataRow metaRow in metaRows)
				{
					dbMeta = db.RecordMetaData.NewRecordMetaDataRow();
					dbMeta.RecID = recID;
					dbMeta.TimestampUTC = tz.ToUniversalTime(metaRow.TimeStamp);
					// Only persist, category and author survive this step. ACTIVE or INACTIVE is
					// not stored, because ConvertToFlags recomputes it when reading back.
					flags = NMRClientLib.ConvertMFlags(metaRow.Flags);
					ConvertFromFlags(flags, out persist, out category, out author);
					dbMeta.Persist =  persist;
					dbMeta.Category = category;
					dbMeta.AuthorID = author;
					if (!metaRow.IsMetaDataNull())
					{
						dbMeta.StringValue = metaRow.MetaData;
					}
					// binary not set, because we allow string data only converted
					// from recordset here
					dbMeta.SetBinaryValueNull();

					db.RecordMetaData.AddRecordMetaDataRow(dbMeta);
				}
			}

			return db;
		}

		/// <summary>
		/// Builds a client recordset from database rows. Times are converted from UTC to local time
		/// in tz.
		/// </summary>
		public static NmrRecSet ConvertRecSet(RecDbSet db, TimeZone tz)
		{
			NmrRecSet rs = new NmrRecSet();

			NmrRecSet.RecsRow rec;
			string recIDString;
			DateTime recStart;
			DateTime recEnd;
			RecDbSet.RecordParamsRow[] prms;
			NmrRecSet.ExtDataRow extData;
			RecDbSet.RecordMetaDataRow[] metaData;
			NmrRecSet.MetaDataRow metaRow;
			string cat;
			string auth;
			NmrMetaFlags flags;

			foreach (RecDbSet.RecordingsRow dbRec in db.Recordings.Rows)
			{
				rec = rs.Recs.NewRecsRow();

				// The "N" format gives 32 hex digits without hyphens, which new Guid accepts when
				// the set is converted back.
				recIDString = dbRec.RecID.ToString("N");
				rec.RecID = recIDString;
				rec.Location = dbRec.Location;
				rec.CreationTime = tz.ToLocalTime(dbRec.CreateUTC);
				// duration ignored
				if (dbRec.IsStartUTCNull())
				{
					// A missing start becomes DateTime.MinValue with no time zone conversion, so
					// IsMinTime later treats it as an open lower bound.
					rec.StartTime = DateTime.MinValue;
					recStart = DateTime.MinValue;
				}
				else
				{
					rec.StartTime = tz.ToLocalTime(dbRec.StartUTC);
					recStart = dbRec.StartUTC;
				}
				if (dbRec.IsEndUTCNull())
				{
					// A missing end likewise becomes DateTime.MaxValue, an open upper bound for
					// IsMaxTime.
					rec.EndTime = DateTime.MaxValue;
					recEnd = DateTime.MaxValue;
				}
				else
				{
					rec.EndTime = tz.ToLocalTime(dbRec.EndUTC);
					recEnd = dbRec.EndUTC;
				}
				rec.HasStarted = dbRec.Started;
				rec.HasFinished = dbRec.Finished;
				rs.Recs.AddRecsRow(rec);

				// Convert params. Params that have the flag inbuild 
				// are converted to columns
				prms = dbRec.GetRecordParamsRows();
				foreach(RecDbSet.RecordParamsRow prm in prms)
				{
					// Only "Source.string" maps to a column; every other param becomes an ExtData
					// row.
					switch (prm.Name)
					{
					case "Source.string":
						if (!prm.IsValueNull())
						{
							rec.Source = prm.Value;
						}
						break;
					// other extended columns
					default:
						extData = rs.ExtData.NewExtDataRow();
						extData.RecID = recIDString;
						extData.Name = RecDbParams.GetName(prm.Name);
						extData.Type = RecDbParams.GetType(prm.Name);
						if (!prm.IsValueNull())
						{
							extData.Value = prm.Value;
						}
						rs.ExtData.AddExtDataRow(extData);
						break;
					}
				}

				// Convert meta data (aka Events) for binay data sotre.
				metaData = dbRec.GetRecordMetaDataRows();
				foreach (RecDbSet.RecordMetaDataRow dbMeta in metaData)
				{
					// we exclude binary data from the recordset
					if (!dbMeta.IsBinaryValueNull())
						continue;

					metaRow = rs.MetaData.NewMetaDataRow();
					metaRow.RecID = recIDString;
					metaRow.TimeStamp = tz.ToLocalTime(dbMeta.TimestampUTC);
					if (!dbMeta.IsStringValueNull())
					{
						metaRow.MetaData = dbMeta.StringValue;
					}
					cat = dbMeta.IsCategoryNull()?null:dbMeta.Category;
					auth = dbMeta.IsAuthorIDNull()?null:dbMeta.AuthorID;
					// recStart and recEnd are kept in UTC rather than local time so they compare
					// directly with TimestampUTC when ACTIVE or INACTIVE is decided.
					flags = ConvertToFlags(dbMeta.Persist, cat, auth, dbMeta.TimestampUTC, recStart, recEnd);
					metaRow.Flags =  NMRClientLib.ConvertMFlags(flags);

					rs.MetaData.AddMetaDataRow(metaRow);
				}
			}

			return rs;
		}

		#endregion
	}

	#endregion
}
