using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;

using Galvoza.Core.Data;
using Galvoza.Core.Validate;
using Galvoza.SDKs.NMRecordSDK;
using Galvoza.Shared;
using Galvoza.Shared.Data;
using JaldeMex.CCTV.Server;
using JaldeMex.CCTV.ZenviTix.Store;

namespace JaldeMex.CCTV.ZenviTix
{
  /// <summary>
  /// The NVR: serves the ZenviTix contract over the record SDK. Jobs record their source while
  /// their schedule (or, for event jobs, an event) says so; partitions give them their folder and
  /// chunk sizes; the stores keep jobs, recordings and partitions; exports are served over HTTP.
  /// </summary>
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
  public class ZenviTixServer : IZenviTixServer
  {
    #region Constants

    private const String LOG_CAT = "ZenviTix";
    private const String EVT_SERVER_STARTED = "PelviVel.Event.ServerStarted";
    private const String EVT_DISK_CRITICAL = "PelviVel.Recording.Event.DiskSpaceCritical";
    // Metadata token of a tag, as the record engine writes it: [ZenviTixTag][created][timestamp][category]data
    private const String TAG_TOKEN = "ZenviTixTag";
    private static readonly Regex sm_tagRegex = new Regex(@"^\[ZenviTixTag\]\[(\d+)\]\[(\d+)\]\[([^\]]*)\](.*)$", RegexOptions.Singleline);
    private static readonly TimeSpan sm_tick = TimeSpan.FromSeconds(1);
    private const int DISK_CHECK_TICKS = 60;
    private const int MAX_EVENTS = 256;

    /// <summary>
    /// Source parameters of the contract and the names the access layers read them by.
    /// </summary>
    private static readonly Dictionary<String, String> sm_sourceParams = new Dictionary<String, String>
    {
      { ZenviTixConst.SourceParamUsername, "username" },
      { ZenviTixConst.SourceParamPassword, "password" },
      { ZenviTixConst.SourceParamTransEncWidth, "transWidth" },
      { ZenviTixConst.SourceParamTransHeight, "transHeight" },
      { ZenviTixConst.SourceParamTransIFrame, "transIFrame" },
      { ZenviTixConst.SourceParamTransQuality, "transQuality" },
      { ZenviTixConst.SourceParamTransBitrate, "transBitrate" },
      { ZenviTixConst.SourceParamTransFrameRate, "transFramerate" },
      { ZenviTixConst.SourceParamWatermark, "watermarkPassword" },
    };

    #endregion

    #region Export class

    /// <summary>
    /// One running or finished export, archive or backup.
    /// </summary>
    private class Export
    {
      public ZenviTixProgress Progress = new ZenviTixProgress();
      public ZenviTixExportInfo Info;
      public Exception Error;
    }

    #endregion

    #region Private fields

    private readonly ZenviTixJobStore m_jobStore;
    private readonly ZenviTixRecStore m_recStore;
    private readonly ZenviTixPartStore m_partStore;
    private readonly String m_serviceName;
    private readonly String m_configDir;
    private readonly String m_recDir;
    private readonly String m_archiveDir;
    private readonly String m_exportDir;
    private readonly String m_exportPath;
    private readonly int m_httpPort;
    private readonly DateTime m_startUtc = DateTime.UtcNow;

    // Guards the jobs, alarms, partitions and the recordings the jobs start and stop.
    private readonly object m_lock = new object();
    private readonly Dictionary<String, ZenviTixJob> m_jobs = new Dictionary<String, ZenviTixJob>();
    private readonly Dictionary<String, DateTime> m_alarmEndUtc = new Dictionary<String, DateTime>();
    private readonly Dictionary<String, ZenviTixPartition> m_parts = new Dictionary<String, ZenviTixPartition>();
    private readonly HashSet<String> m_breached = new HashSet<String>();

    private readonly Dictionary<String, Export> m_exports = new Dictionary<String, Export>();

    private readonly List<KeyValuePair<long, ZenviTixEvent>> m_events = new List<KeyValuePair<long, ZenviTixEvent>>();
    // Event numbers start at the start time, so a client's cookie from an earlier run is older.
    private long m_eventSeq = DateTime.UtcNow.Ticks;

    private readonly object m_engineLock = new object();
    private INmrServer m_engine;

    private readonly object m_tickLock = new object();
    private Timer m_timer;
    private int m_ticks;
    private HttpListener m_http;

    #endregion

    #region Initialisation

    /// <summary>
    /// Checks the server and recording licences and initialises the server library.
    /// </summary>
    /// <param name="customerID">customer the licence is issued to</param>
    /// <param name="licensePath">licence file</param>
    /// <param name="error">the partial licence text when the check fails</param>
    /// <returns>false when the licence is refused</returns>
    public static bool Initialise(String customerID, String licensePath, out String error)
    {
      if (!RCServerLib.Initialise(customerID, licensePath, out error, "RapidCCTV.Recording"))
      {
        RCLog.ERROR(LOG_CAT, "Licence {0} refused: {1}", licensePath, error);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Constructor for ZenviTixServer: takes up the stored partitions and persistent jobs, serves
    /// the export folder and starts the job timer.
    /// </summary>
    /// <param name="jobStore">persistent jobs</param>
    /// <param name="recStore">recordings</param>
    /// <param name="partStore">partitions</param>
    /// <param name="serviceName">name the server's events come from</param>
    /// <param name="configDir">folder of the record engine's configuration</param>
    /// <param name="recDir">recording folder of jobs without a partition</param>
    /// <param name="archiveDir">archive folder</param>
    /// <param name="exportDir">export folder</param>
    /// <param name="httpPort">port the exports are served on</param>
    /// <param name="exportPath">URL path the exports are served under</param>
    /// <param name="n">passed by the service (12); not read</param>
    public ZenviTixServer(ZenviTixJobStore jobStore, ZenviTixRecStore recStore, ZenviTixPartStore partStore,
      String serviceName, String configDir, String recDir, String archiveDir, String exportDir,
      int httpPort, String exportPath = "/zenvitix_exports/", int n = 12)
    {
      m_jobStore = jobStore;
      m_recStore = recStore;
      m_partStore = partStore;
      m_serviceName = serviceName;
      m_configDir = configDir;
      m_recDir = recDir;
      m_archiveDir = archiveDir;
      m_exportDir = exportDir;
      m_httpPort = httpPort;
      m_exportPath = exportPath;

      foreach (ZenviTixPartition part in m_partStore.List())
      {
        part.RegisterUpdateMethod(OnUpdateJobProperties);
        m_parts[part.PartitionID] = part;
      }
      foreach (ZenviTixJob job in m_jobStore.List())
      {
        // A job whose partition has gone stays stored, but is not taken up.
        try
        {
          job.RecID = null;
          AssignPartition(job);
          m_jobs[job.JobID] = job;
        }
        catch (Exception e)
        {
          RCLog.ERROR(LOG_CAT, "Failed to load job {0}: {1}", job.JobID, e.Message);
        }
      }

      m_http = new HttpListener();
      m_http.Prefixes.Add(String.Format("http://*:{0}{1}", httpPort, exportPath));
      m_http.Start();
      m_http.BeginGetContext(OnExportRequest, null);

      RaiseEvent(EVT_SERVER_STARTED, m_serviceName, null);
      m_timer = new Timer(OnTick, null, TimeSpan.Zero, sm_tick);
    }

    /// <summary>
    /// Stops the timer, the export server and every recording; the jobs stay stored.
    /// </summary>
    public void Shutdown()
    {
      m_timer.Dispose();
      lock (m_tickLock)
      {
        m_http.Close();
        lock (m_lock)
        {
          foreach (ZenviTixJob job in m_jobs.Values)
          {
            if (job.RecID != null)
            {
              try { StopRecording(job); }
              catch (Exception e) { RCLog.WARN(LOG_CAT, "Failed to stop job {0}: {1}", job.JobID, e.Message); }
            }
          }
        }
        lock (m_engineLock)
        {
          if (m_engine != null)
          {
            NMRServerLib.Shutdown();
            m_engine = null;
          }
        }
      }
    }

    /// <summary>
    /// The record engine, initialised on first use; its own licence check refuses it when the
    /// record SDK is not licensed.
    /// </summary>
    private INmrServer Engine
    {
      get
      {
        lock (m_engineLock)
        {
          if (m_engine == null)
          {
            GalvozaLicenseProvider.RapidRecordInit();
            NMRServerLib.Initialise(Path.Combine(m_configDir, "RecordSDKConfig.xml"), true, null, true);
            m_engine = NMRServerLib.GetServerInterface();
          }
          return m_engine;
        }
      }
    }

    #endregion

    #region IZenviTixServer Members

    ZenviTixInfo IZenviTixServer.GetNvrInfo()
    {
      ZenviTixInfo info = new ZenviTixInfo();
      info.Version = Assembly.GetExecutingAssembly().GetName().Version;
      info.Uptime = (DateTime.UtcNow - m_startUtc).TotalHours;
      ZenviTixRec[] recs = m_recStore.List();
      info.TotalRecs = recs.Length;
      info.ActiveRecs = recs.Count(r => r.IsActive);
      lock (m_lock)
      {
        info.ActiveJobs = m_jobs.Values.Count(j => j.RecID != null);
      }
      double read, write, input, output;
      Engine.GetRecorder().GetAggregateStats(out read, out write, out input, out output);
      info.DiskRead = read;
      info.DiskWrite = write;
      info.NetInput = input;
      info.NetOutput = output;
      info.Playbacks = Engine.GetPlayer().GetCurrentSessionCount();
      info.ActiveDiskSpace = FreeSpace(m_recDir);
      info.ArchiveDiskSpace = FreeSpace(m_archiveDir);
      info.ExportSpace = FreeSpace(m_exportDir);
      return info;
    }

    ZenviTixJob IZenviTixServer.StartJob(ZenviTixJobSpec spec)
    {
      ZenviTixJob job = new ZenviTixJob();
      job.JobSpec = spec;
      lock (m_lock)
      {
        AssignPartition(job);
        m_jobs[job.JobID] = job;
        try
        {
          UpdateRecording(job, DateTime.UtcNow);
        }
        catch
        {
          // A job that cannot start is not kept.
          RemoveJob(job);
          throw;
        }
        // A job whose schedule has already ended is gone again.
        if (spec.IsPersistent && m_jobs.ContainsKey(job.JobID))
        {
          m_jobStore.Save(job);
        }
      }
      RCLog.INFO(LOG_CAT, "Started job {0} on {1}", job.JobID, spec.Source.Target);
      return job;
    }

    ZenviTixJob IZenviTixServer.UpdateJob(String jobID, ZenviTixJobSpec spec)
    {
      spec.CheckIsValid();
      lock (m_lock)
      {
        ZenviTixJob job = GetJob(jobID);
        ZenviTixJobSpec oldSpec = job.JobSpec;
        ReleasePartition(job);
        job.JobSpec = spec;
        try
        {
          AssignPartition(job);
        }
        catch
        {
          // A refused update leaves the job as it was, on its partition.
          job.JobSpec = oldSpec;
          AssignPartition(job);
          throw;
        }
        if (job.RecID != null)
        {
          StopRecording(job);
        }
        if (spec.IsPersistent)
        {
          m_jobStore.Save(job);
        }
        else
        {
          m_jobStore.Remove(jobID);
        }
        UpdateRecording(job, DateTime.UtcNow);
        return job;
      }
    }

    void IZenviTixServer.StopJob(String jobID)
    {
      lock (m_lock)
      {
        RemoveJob(GetJob(jobID));
      }
      RCLog.INFO(LOG_CAT, "Stopped job {0}", jobID);
    }

    ZenviTixJob IZenviTixServer.GetJobByRecID(String recID)
    {
      ZenviTixRec rec = m_recStore.Get(recID);
      lock (m_lock)
      {
        foreach (ZenviTixJob job in m_jobs.Values)
        {
          if (job.RecID == recID || (rec != null && job.JobID == rec.JobID))
          {
            return job;
          }
        }
      }
      return null;
    }

    ZenviTixJob[] IZenviTixServer.ListJobs()
    {
      lock (m_lock)
      {
        return m_jobs.Values.ToArray();
      }
    }

    ZenviTixRec[] IZenviTixServer.QueryRecs(ZenviTixRecQuery query)
    {
      query.CheckIsValid();
      Regex userData = query.IsUserDataQuery ? new Regex(query.UserDataQuery) : null;
      // Both bounds unset (DateTime.MinValue) means no time range.
      bool ranged = query.StartUtc != DateTime.MinValue || query.EndUtc != DateTime.MinValue;

      List<ZenviTixRec> found = new List<ZenviTixRec>();
      foreach (ZenviTixRec rec in m_recStore.List())
      {
        if ((query.IsJobBasedQuery && rec.JobID != query.JobID)
          || (ranged && (rec.StartUtc > query.EndUtc || rec.EndUtc < query.StartUtc))
          || (query.ExcludeActiveRecs && rec.IsActive)
          || (query.ExcludeFinishedRecs && !rec.IsActive)
          || (query.ExcludeArchivedRecs && rec.IsArchived)
          || (query.ExcludeNonArchivedRecs && !rec.IsArchived)
          || (userData != null && !userData.IsMatch(rec.SourceUserData ?? "") && !userData.IsMatch(rec.JobUserData ?? "")))
        {
          continue;
        }
        found.Add(rec);
      }
      return found.ToArray();
    }

    ZenviTixRec IZenviTixServer.GetRecInfo(String recID)
    {
      return m_recStore.Get(recID);
    }

    ZenviTixPlayback IZenviTixServer.CreatePlayback(String recID)
    {
      ZenviTixRec rec = GetRec(recID);
      NmrPlaySet plays = Engine.GetPlayer().CreateSessionEx(recID, false, null, null, null);
      String playID = plays.Plays[0].PlayID;

      // The RTSP server's address is "<ip>:<port>" in the engine's configuration.
      String rtspAddr = Convert.ToString(Engine.GetProps(new String[] { "svrRtspAddr" })[0].Value);

      ZenviTixPlayback play = new ZenviTixPlayback();
      play.PlayID = playID;
      play.Recording = rec;
      play.Context = rec.Context;
      play.SourceUserData = rec.SourceUserData;
      play.RtspPort = int.Parse(rtspAddr.Substring(rtspAddr.LastIndexOf(':') + 1));
      // The engine plays a recording at <root>/video/source/<recid>/<playid>.
      play.Target = "/" + recID + "/" + playID;
      return play;
    }

    void IZenviTixServer.ClosePlayback(String playID)
    {
      Engine.GetPlayer().DeleteSession(playID);
    }

    ZenviTixTag IZenviTixServer.TagByJobID(String jobID, String category, String data)
    {
      String recID;
      lock (m_lock)
      {
        recID = GetJob(jobID).RecID;
      }
      if (recID == null)
      {
        throw new InvalidOperationException("Job " + jobID + " is not recording");
      }
      return AddTag(recID, category, data, DateTime.UtcNow);
    }

    ZenviTixTag IZenviTixServer.TagByRecID(String recID, String category, String data, DateTime timestampUtc)
    {
      return AddTag(recID, category, data, timestampUtc);
    }

    ZenviTixTag[] IZenviTixServer.QueryTags(ZenviTixTagQuery query)
    {
      query.CheckIsValid();
      Regex category = new Regex(query.CategoryQuery ?? String.Empty);
      String[] recIDs = query.IsMultiRec ? query.RecIDs : m_recStore.List().Select(r => r.RecID).ToArray();

      List<ZenviTixTag> tags = new List<ZenviTixTag>();
      foreach (String recID in recIDs)
      {
        ZenviTixRec rec = m_recStore.Get(recID);
        NmrRecSet meta = Engine.GetDatabase().GetSessionMetaData(recID, DateTime.MinValue, DateTime.MaxValue,
          @"^\[" + TAG_TOKEN + @"\]", NmrMetaFlags.ALL);
        foreach (NmrRecSet.MetaDataRow row in meta.MetaData)
        {
          ZenviTixTag tag = ParseTag(row.MetaData, rec);
          if (tag != null && category.IsMatch(tag.Category)
            && tag.TimestampUtc >= query.RangeStartUtc && tag.TimestampUtc <= query.RangeEndUtc)
          {
            tags.Add(tag);
          }
        }
      }
      return tags.ToArray();
    }

    void IZenviTixServer.SignalEvent(String strEventDeviceID, String strEventType, ZenviTixParam[] eventParams)
    {
      DateTime now = DateTime.UtcNow;
      lock (m_lock)
      {
        foreach (ZenviTixJob job in m_jobs.Values.ToArray())
        {
          ZenviTixJobSpec spec = job.JobSpec;
          if (!spec.IsEventJob || spec.EventDeviceID != strEventDeviceID
            || (spec.EventTypes != null && spec.EventTypes.Length > 0 && Array.IndexOf(spec.EventTypes, strEventType) < 0))
          {
            continue;
          }

          // The event job records until its post-alarm time has passed; a later event extends it.
          m_alarmEndUtc[job.JobID] = now.AddSeconds(spec.PostAlarmLength);
          UpdateRecording(job, now);
          if (job.RecID != null)
          {
            ZenviTixTagEventInfo info = new ZenviTixTagEventInfo();
            info.EventType = strEventType;
            info.EventTime = now;
            info.PreAlarmLength = (long)spec.PreAlarmLength;
            info.PostAlarmLength = (long)spec.PostAlarmLength;
            if (eventParams != null)
            {
              info.EventParameters.AddRange(eventParams);
            }
            StringWriter text = new StringWriter();
            new XmlSerializer(typeof(ZenviTixTagEventInfo)).Serialize(text, info);
            AddTag(job.RecID, ZenviTixTag.ZenviTixTagEvent, text.ToString(), now);
          }
        }
      }
    }

    ZenviTixEvent[] IZenviTixServer.PollEvents(ref String cookie)
    {
      // A missing or unreadable cookie gets every event still held.
      long since;
      long.TryParse(cookie, out since);
      lock (m_events)
      {
        cookie = m_eventSeq.ToString();
        return m_events.Where(e => e.Key > since).Select(e => e.Value).ToArray();
      }
    }

    ZenviTixProgress IZenviTixServer.BeginArchive(ZenviTixArchiveRequest request)
    {
      request.CheckIsValid();
      ZenviTixExportRequest export = new ZenviTixExportRequest();
      export.Segment = request.Segment;
      export.ExportType = ZenviTixExportType.Native;
      export.ExportPartition = request.ExportPartition;
      export.ArchiveStore = true;
      return BeginExport(export);
    }

    ZenviTixExportInfo IZenviTixServer.EndArchive(String progressID)
    {
      return EndExport(progressID);
    }

    ZenviTixProgress IZenviTixServer.BeginExport(ZenviTixExportRequest request)
    {
      request.CheckIsValid();
      return BeginExport(request);
    }

    ZenviTixProgress IZenviTixServer.GetProgress(String progressID)
    {
      return GetExport(progressID).Progress;
    }

    ZenviTixExportInfo IZenviTixServer.EndExport(String progressID)
    {
      return EndExport(progressID);
    }

    ZenviTixExportInfo IZenviTixServer.CancelExport(String progressID)
    {
      Export export = GetExport(progressID);
      if (!export.Progress.IsComplete)
      {
        Engine.GetRecorder().CancelExport(progressID);
      }
      lock (m_exports)
      {
        m_exports.Remove(progressID);
      }
      return export.Info;
    }

    void IZenviTixServer.DeleteExport(ZenviTixDeleteExportRequest request)
    {
      String dir = (request.ExportPartition != null) ? request.ExportPartition.Location : m_exportDir;
      File.Delete(Path.Combine(dir, request.ExportName));
    }

    void IZenviTixServer.Delete(String recID, bool force, bool archived)
    {
      if (archived)
      {
        // The archived copies are deleted; the recording itself stays.
        foreach (String file in Directory.GetFiles(m_archiveDir, recID + "_*"))
        {
          File.Delete(file);
        }
        ZenviTixRec rec = GetRec(recID);
        rec.IsArchived = false;
        m_recStore.Save(rec);
        return;
      }
      lock (m_lock)
      {
        if (!force && m_jobs.Values.Any(j => j.RecID == recID))
        {
          throw new InvalidOperationException("Recording " + recID + " is still recording");
        }
      }
      Engine.GetRecorder().DeleteSession(recID, force);
      m_recStore.Remove(recID);
    }

    void IZenviTixServer.AddPartition(ZenviTixPartition partition)
    {
      // A partition from a client is copied: only a constructed partition holds a job list.
      String id = String.IsNullOrEmpty(partition.PartitionID) ? Guid.NewGuid().ToString("N") : partition.PartitionID;
      lock (m_lock)
      {
        ZenviTixPartition part;
        if (m_parts.TryGetValue(id, out part))
        {
          part.Name = partition.Name;
          part.Location = partition.Location;
          part.OperationMode = partition.OperationMode;
          part.Size = partition.Size;
          part.Group = partition.Group;
        }
        else
        {
          part = new ZenviTixPartition(id, partition.Name, partition.Location, partition.OperationMode, partition.Size, partition.Group);
          part.RegisterUpdateMethod(OnUpdateJobProperties);
          m_parts[id] = part;
        }
        m_partStore.Save(part);
        part.UpdatePartitionLoopProperties();
      }
    }

    void IZenviTixServer.RemovePartition(String partitionID)
    {
      lock (m_lock)
      {
        ZenviTixPartition part = GetPartition(partitionID);
        if (part.ListJobs().Length > 0)
        {
          throw new InvalidOperationException("Partition " + partitionID + " still has jobs");
        }
        m_parts.Remove(partitionID);
        m_breached.Remove(partitionID);
        m_partStore.Remove(partitionID);
      }
    }

    ZenviTixPartition[] IZenviTixServer.ListPartitions()
    {
      lock (m_lock)
      {
        return m_parts.Values.ToArray();
      }
    }

    ZenviTixPartition IZenviTixServer.GetPartition(String partitionID)
    {
      lock (m_lock)
      {
        ZenviTixPartition part;
        m_parts.TryGetValue(partitionID, out part);
        return part;
      }
    }

    #endregion

    #region Jobs

    private ZenviTixJob GetJob(String jobID)
    {
      ZenviTixJob job;
      if (jobID == null || !m_jobs.TryGetValue(jobID, out job))
      {
        throw new ArgumentException("Unknown job " + jobID);
      }
      return job;
    }

    private ZenviTixRec GetRec(String recID)
    {
      ZenviTixRec rec = m_recStore.Get(recID);
      if (rec == null)
      {
        throw new ArgumentException("Unknown recording " + recID);
      }
      return rec;
    }

    private ZenviTixPartition GetPartition(String partitionID)
    {
      ZenviTixPartition part;
      if (partitionID == null || !m_parts.TryGetValue(partitionID, out part))
      {
        throw new ArgumentException("Unknown partition " + partitionID);
      }
      return part;
    }

    /// <summary>
    /// Puts the job on the partition its spec asks for: the partition of that ID, else the first
    /// partition in the requested group. The spec then holds the partition itself.
    /// </summary>
    private void AssignPartition(ZenviTixJob job)
    {
      ZenviTixPartition wanted = job.JobSpec.Partition;
      if (wanted == null)
      {
        return;
      }
      ZenviTixPartition part;
      if (String.IsNullOrEmpty(wanted.PartitionID) || !m_parts.TryGetValue(wanted.PartitionID, out part))
      {
        part = m_parts.Values.FirstOrDefault(p => p.Group != null
          && p.Group.Split(',').Select(g => g.Trim()).Contains(wanted.Group));
      }
      if (part == null)
      {
        throw new ArgumentException("No partition for group " + wanted.Group);
      }
      job.JobSpec.Partition = part;
      part.AddJob(job);
    }

    private void ReleasePartition(ZenviTixJob job)
    {
      ZenviTixPartition part = job.JobSpec.Partition;
      if (part != null)
      {
        part.RemoveJob(job);
        part.UpdatePartitionLoopProperties();
      }
    }

    /// <summary>
    /// Stops the job's recording and forgets the job.
    /// </summary>
    private void RemoveJob(ZenviTixJob job)
    {
      try
      {
        if (job.RecID != null)
        {
          StopRecording(job);
        }
      }
      finally
      {
        m_jobs.Remove(job.JobID);
        m_alarmEndUtc.Remove(job.JobID);
        m_jobStore.Remove(job.JobID);
        ReleasePartition(job);
      }
    }

    /// <summary>
    /// Whether the job should be recording now: within its schedule, for an event job also within
    /// its alarm time, and not on a full protected partition. Backup jobs do not record.
    /// </summary>
    private bool IsDue(ZenviTixJob job, DateTime now)
    {
      ZenviTixJobSpec spec = job.JobSpec;
      if (spec.IsNvrBackupJob || (spec.Partition != null && m_breached.Contains(spec.Partition.PartitionID)))
      {
        return false;
      }
      if (spec.IsEventJob)
      {
        DateTime alarmEnd;
        if (!m_alarmEndUtc.TryGetValue(job.JobID, out alarmEnd) || now > alarmEnd)
        {
          return false;
        }
      }
      return spec.Schedule == null || spec.Schedule.ValidateUtcTime(now);
    }

    /// <summary>
    /// Starts or stops the job's recording as its schedule says; runs a due backup; forgets a job
    /// whose schedule has ended.
    /// </summary>
    private void UpdateRecording(ZenviTixJob job, DateTime now)
    {
      ZenviTixJobSpec spec = job.JobSpec;
      bool due = IsDue(job, now);
      if (due && job.RecID == null)
      {
        StartRecording(job, now);
      }
      else if (!due && job.RecID != null)
      {
        StopRecording(job);
      }

      if (spec.IsNvrBackupJob && job.BackupProgressID == null
        && (spec.Schedule == null || spec.Schedule.ValidateUtcTime(now)))
      {
        job.BackupProgressID = BeginBackup(job);
      }
      else if (spec.Schedule != null && now > spec.Schedule.EndUtc)
      {
        RemoveJob(job);
      }
    }

    private void StartRecording(ZenviTixJob job, DateTime now)
    {
      ZenviTixJobSpec spec = job.JobSpec;
      ZenviTixPartition part = spec.Partition;

      NamedValueList recProps = new NamedValueList();
      recProps.Add("recFileStore", (part != null) ? part.Location : m_recDir);
      recProps.Add("recStartMeta", job.JobID);
      double loop = spec.IsLoopedJob ? spec.Schedule.LoopDuration : 0.0;
      if (part != null)
      {
        part.SetPartitionJobProps(loop, recProps);
      }
      else if (loop > 0.0)
      {
        recProps.Add("recChunkCount", (int)(loop / ZenviTixPartition.DEFAULT_CHUNK_DURATION) + 1);
        recProps.Add("recChunkSpan", TimeSpan.FromHours(ZenviTixPartition.DEFAULT_CHUNK_DURATION));
      }
      if (spec.PreAlarmLength > 0.0)
      {
        recProps.Add("recPreAlarmTimeSpan", TimeSpan.FromSeconds(spec.PreAlarmLength));
      }

      NamedValueList srcProps = new NamedValueList();
      if (spec.Source.Params != null)
      {
        foreach (ZenviTixParam param in spec.Source.Params)
        {
          String name;
          srcProps.Add(sm_sourceParams.TryGetValue(param.Name, out name) ? name : param.Name, param.Value);
        }
      }

      String recID = Engine.GetRecorder().StartSession(spec.Source.Target, srcProps.ToArray(), recProps.ToArray());
      job.RecID = recID;

      ZenviTixRec rec = new ZenviTixRec();
      rec.RecID = recID;
      rec.JobID = job.JobID;
      rec.StartUtc = now;
      // An end time far ahead marks the recording as active.
      rec.EndUtc = DateTime.MaxValue;
      rec.JobUserData = spec.JobUserData;
      rec.SourceUserData = spec.Source.SourceUserData;
      rec.Context = spec.Context;
      NamedValue count = recProps.FirstOrDefault(p => p.Name == "recChunkCount");
      rec.ChunkCount = (count != null) ? Convert.ToInt32(count.Value) : 0;
      rec.ChunkDuration = TimeSpan.FromHours(ZenviTixPartition.DEFAULT_CHUNK_DURATION);
      m_recStore.Save(rec);
      RCLog.INFO(LOG_CAT, "Job {0} recording {1}", job.JobID, recID);

      // The partition's space is shared again, now with this job recording.
      if (part != null)
      {
        part.UpdatePartitionLoopProperties();
      }
    }

    private void StopRecording(ZenviTixJob job)
    {
      String recID = job.RecID;
      job.RecID = null;
      try
      {
        Engine.GetRecorder().StopSession(recID, new NamedValue[0]);
      }
      finally
      {
        ZenviTixRec rec = m_recStore.Get(recID);
        if (rec != null)
        {
          rec.EndUtc = DateTime.UtcNow;
          m_recStore.Save(rec);
        }
        RCLog.INFO(LOG_CAT, "Job {0} stopped recording {1}", job.JobID, recID);
      }
    }

    /// <summary>
    /// Partition callback: hands the job's new chunk sizes to its recording.
    /// </summary>
    private void OnUpdateJobProperties(ZenviTixJob job, NamedValueList recProps)
    {
      String recID = job.RecID;
      if (recID != null)
      {
        Engine.GetRecorder().UpdateRecordingParams(recID, recProps.ToArray());
      }
    }

    private void OnTick(object state)
    {
      // A tick still running makes the next one skip.
      if (!Monitor.TryEnter(m_tickLock))
      {
        return;
      }
      try
      {
        if (m_ticks++ % DISK_CHECK_TICKS == 0)
        {
          CheckPartitions();
        }
        DateTime now = DateTime.UtcNow;
        lock (m_lock)
        {
          foreach (ZenviTixJob job in m_jobs.Values.ToArray())
          {
            try
            {
              UpdateRecording(job, now);
            }
            catch (Exception e)
            {
              RCLog.WARN(LOG_CAT, "Job {0}: {1}", job.JobID, e.Message);
            }
          }
        }
      }
      finally
      {
        Monitor.Exit(m_tickLock);
      }
    }

    /// <summary>
    /// Raises the disk space event for each protected partition that is nearly full; a full one
    /// stops its jobs until it has space again.
    /// </summary>
    private void CheckPartitions()
    {
      ZenviTixPartition[] parts;
      lock (m_lock)
      {
        parts = m_parts.Values.ToArray();
      }
      foreach (ZenviTixPartition part in parts)
      {
        bool breached = part.InBreich();
        if (breached || part.NearlyFull())
        {
          RaiseEvent(EVT_DISK_CRITICAL, part.Name, part.Location);
        }
        lock (m_lock)
        {
          if (breached)
          {
            m_breached.Add(part.PartitionID);
          }
          else
          {
            m_breached.Remove(part.PartitionID);
          }
        }
      }
    }

    #endregion

    #region Tags and events

    private ZenviTixTag AddTag(String recID, String category, String data, DateTime timestampUtc)
    {
      if (category == null || !ZenviTixTag.IsValidCategoryName(category))
      {
        throw new ArgumentException("Invalid tag category " + category);
      }
      String meta = String.Format("[{0}][{1}][{2}][{3}]{4}", TAG_TOKEN, DateTime.UtcNow.Ticks, timestampUtc.Ticks, category, data);
      Engine.GetDatabase().AddMetaData(recID, meta, true);
      return ParseTag(meta, m_recStore.Get(recID));
    }

    /// <summary>
    /// Reads a tag back from its metadata text; event and gap tags carry their info as XML.
    /// </summary>
    /// <returns>null for metadata that is not a tag</returns>
    private static ZenviTixTag ParseTag(String meta, ZenviTixRec rec)
    {
      Match match = sm_tagRegex.Match(meta ?? "");
      if (!match.Success)
      {
        return null;
      }
      ZenviTixTag tag = new ZenviTixTag();
      tag.CreatedUtc = new DateTime(long.Parse(match.Groups[1].Value), DateTimeKind.Utc);
      tag.TimestampUtc = new DateTime(long.Parse(match.Groups[2].Value), DateTimeKind.Utc);
      tag.Category = match.Groups[3].Value;
      tag.Data = match.Groups[4].Value;
      tag.Recording = rec;

      Type info = (tag.Category == ZenviTixTag.ZenviTixTagEvent) ? typeof(ZenviTixTagEventInfo)
        : (tag.Category == ZenviTixTag.ZenviTixTagGap) ? typeof(ZenviTixTagGapInfo) : null;
      if (info != null)
      {
        try
        {
          tag.TagInfo = (ZenviTixTagDataBase)new XmlSerializer(info).Deserialize(new StringReader(tag.Data));
        }
        catch (InvalidOperationException e)
        {
          RCLog.WARN(LOG_CAT, "Unreadable {0} tag: {1}", tag.Category, e.Message);
        }
      }
      return tag;
    }

    private void RaiseEvent(String eventType, String source, String location)
    {
      ZenviTixEvent evt = new ZenviTixEvent(eventType, m_serviceName, null);
      evt.Source = source;
      evt.Location = location;
      lock (m_events)
      {
        m_events.Add(new KeyValuePair<long, ZenviTixEvent>(++m_eventSeq, evt));
        if (m_events.Count > MAX_EVENTS)
        {
          m_events.RemoveAt(0);
        }
      }
    }

    #endregion

    #region Exports

    private Export GetExport(String progressID)
    {
      lock (m_exports)
      {
        Export export;
        if (progressID == null || !m_exports.TryGetValue(progressID, out export))
        {
          throw new ArgumentException("Unknown progress ID " + progressID);
        }
        return export;
      }
    }

    /// <summary>
    /// Starts exporting the segment into the export folder (archives: the archive folder, or the
    /// requested partition). The file keeps the export name, else the recording and start time.
    /// </summary>
    private ZenviTixProgress BeginExport(ZenviTixExportRequest request)
    {
      ZenviTixRec rec = GetRec(request.Segment.RecID);
      bool mp4 = request.ExportType == ZenviTixExportType.Mp4;
      String dir = (request.ExportPartition != null) ? request.ExportPartition.Location
        : request.ArchiveStore ? m_archiveDir : m_exportDir;
      String name = !String.IsNullOrEmpty(request.ExportName) ? request.ExportName
        : String.Format("{0}_{1:yyyyMMddHHmmss}{2}", rec.RecID, request.Segment.StartUtc, mp4 ? ".mp4" : ".rec");

      Export export = new Export();
      export.Info = new ZenviTixExportInfo();
      export.Info.Filename = name;
      export.Info.HttpPort = m_httpPort;
      export.Info.HttpPath = m_exportPath + name;
      export.Info.Request = request;
      export.Info.Recording = rec;
      export.Info.ExportStartUtc = request.Segment.StartUtc;
      export.Info.ExportEndUtc = request.Segment.EndUtc;

      INmrRecorder recorder = Engine.GetRecorder();
      Directory.CreateDirectory(dir);
      String path = Path.Combine(dir, name);
      String progressID = export.Progress.ProgressID;
      lock (m_exports)
      {
        m_exports[progressID] = export;
      }
      ThreadPool.QueueUserWorkItem(delegate
      {
        try
        {
          recorder.ExportSession(rec.RecID, path, request.Segment.StartUtc, request.Segment.EndUtc,
            (state, fraction) => SetProgress(export, fraction), null,
            mp4 ? FileFormat.MP4 : FileFormat.JaldeMex, SignalFormat.AUTO, progressID, null);
          if (request.ArchiveStore)
          {
            rec.IsArchived = true;
            m_recStore.Save(rec);
          }
          SetProgress(export, ZenviTixProgress.MaxValue);
        }
        catch (Exception e)
        {
          RCLog.ERROR(LOG_CAT, "Export of {0} failed: {1}", rec.RecID, e.Message);
          export.Error = e;
        }
        finally
        {
          export.Progress.IsComplete = true;
        }
      });
      return export.Progress;
    }

    private ZenviTixExportInfo EndExport(String progressID)
    {
      Export export = GetExport(progressID);
      if (!export.Progress.IsComplete)
      {
        throw new InvalidOperationException("Export " + progressID + " has not finished");
      }
      lock (m_exports)
      {
        m_exports.Remove(progressID);
      }
      if (export.Error != null)
      {
        throw new ApplicationException("Export failed: " + export.Error.Message, export.Error);
      }
      return export.Info;
    }

    private static bool SetProgress(Export export, double fraction)
    {
      export.Progress.Value = Math.Max(ZenviTixProgress.MinValue, Math.Min(ZenviTixProgress.MaxValue, fraction));
      return true;
    }

    /// <summary>
    /// Archives the job's backup list, one recording after another (the last BackupDuration hours
    /// of each, or all of it); an archive already there is kept unless BackupOverwrite is set.
    /// </summary>
    /// <returns>the backup's progress ID</returns>
    private String BeginBackup(ZenviTixJob job)
    {
      ZenviTixJobSpec spec = job.JobSpec;
      String[] recIDs = spec.RecordingBackupList ?? new String[0];
      INmrRecorder recorder = Engine.GetRecorder();
      Export export = new Export();
      lock (m_exports)
      {
        m_exports[export.Progress.ProgressID] = export;
      }
      ThreadPool.QueueUserWorkItem(delegate
      {
        try
        {
          Directory.CreateDirectory(m_archiveDir);
          for (int i = 0; i < recIDs.Length; i++)
          {
            ZenviTixRec rec = GetRec(recIDs[i]);
            DateTime end = rec.IsActive ? DateTime.UtcNow : rec.EndUtc;
            DateTime start = (spec.BackupDuration > 0.0) ? end.AddHours(-spec.BackupDuration) : rec.StartUtc;
            String path = Path.Combine(m_archiveDir, String.Format("{0}_{1:yyyyMMddHHmmss}.rec", rec.RecID, start));
            if (spec.BackupOverwrite || !File.Exists(path))
            {
              int done = i;
              recorder.ExportSession(rec.RecID, path, start, end,
                (state, fraction) => SetProgress(export, (done + fraction) / recIDs.Length), null,
                FileFormat.JaldeMex, SignalFormat.AUTO, export.Progress.ProgressID, null);
              rec.IsArchived = true;
              m_recStore.Save(rec);
            }
            SetProgress(export, (i + 1.0) / recIDs.Length);
          }
        }
        catch (Exception e)
        {
          RCLog.ERROR(LOG_CAT, "Backup job {0} failed: {1}", job.JobID, e.Message);
          export.Error = e;
        }
        finally
        {
          export.Progress.IsComplete = true;
        }
      });
      return export.Progress.ProgressID;
    }

    /// <summary>
    /// Serves a file of the export folder: GET &lt;export path&gt;&lt;file name&gt;.
    /// </summary>
    private void OnExportRequest(IAsyncResult result)
    {
      HttpListenerContext context;
      try
      {
        context = m_http.EndGetContext(result);
        m_http.BeginGetContext(OnExportRequest, null);
      }
      catch (Exception)
      {
        // The listener has been closed.
        return;
      }

      using (HttpListenerResponse response = context.Response)
      {
        try
        {
          String path = Path.Combine(m_exportDir, Path.GetFileName(Uri.UnescapeDataString(context.Request.Url.AbsolutePath)));
          if (!File.Exists(path))
          {
            response.StatusCode = (int)HttpStatusCode.NotFound;
            return;
          }
          response.ContentType = "application/octet-stream";
          using (FileStream file = File.OpenRead(path))
          {
            response.ContentLength64 = file.Length;
            file.CopyTo(response.OutputStream);
          }
        }
        catch (Exception e)
        {
          RCLog.WARN(LOG_CAT, "Failed to serve {0}: {1}", context.Request.Url, e.Message);
        }
      }
    }

    private static double FreeSpace(String dir)
    {
      try
      {
        return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(dir))).AvailableFreeSpace;
      }
      catch (Exception)
      {
        return 0;
      }
    }

    #endregion
  }
}
