/*
 * Links a recorder service to an NVR server reached through the owning device. Spot recordings and
 * scheduled recordings become jobs that are started, updated or stopped on that server, and the
 * device turns server jobs back into recordings or schedule infos. ListSchedules and
 * QuerySchedules share a lock-guarded cache of the server's job list. Each method that starts,
 * updates or stops a job clears that cache, so the next read fetches the list again. Groups, Load
 * and AvailableDiskSpace ask the server afresh on every access and are not cached.
 */
using System;
using System.Collections.Generic;
using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV.NetDevice.ZenviTix;

namespace JaldeMex.CCTV.NetDevice.Galvoza
{
  internal class ZenviTixRecSvc : RCRecServiceBase
  {
    private readonly SafeLock m_cacheLock = new SafeLock();
    /// <summary>
    /// Null means the job list must be fetched again; reads and writes happen only while
    /// m_cacheLock is held.
    /// </summary>
    private ZenviTixJob[] m_jobsCache;

    public ZenviTixRecSvc(ZenviTixLibrary library)
      : base(library)
    {
    }

    private ZenviTixServer NvrServer
    {
      get
      {
        return Device.NvrServer;
      }
    }

    private ZenviTixDevice Device
    {
      get
      {
        return base.Device as ZenviTixDevice;
      }
    }

    /// <summary>
    /// Fetches the job list lazily under the lock and returns a copy of the array, so callers can
    /// loop over it after the lock is released while another thread clears or refills the field.
    /// </summary>
    private ZenviTixJob[] GetJobsCache()
    {
      using (m_cacheLock.Enter())
      {
        if (m_jobsCache == null)
          m_jobsCache = NvrServer.ListJobs();
        return (ZenviTixJob[]) m_jobsCache.Clone();
      }
    }

    /// <summary>
    /// Clearing only drops the reference; the server is asked again on the next GetJobsCache call.
    /// </summary>
    internal void DirtyJobsCache()
    {
      using (m_cacheLock.Enter())
        m_jobsCache = null;
    }

    /// <summary>
    /// Starts a non-persistent job marked with the user data that StopSpotRecording checks for.
    /// </summary>
    protected override RCDevRec SubStartSpotRecording(RCDevice device)
    {
      ZenviTixJobSpec spec = new ZenviTixJobSpec()
      {
        Source = ZenviTixDevice.CreateSource(device),
        JobUserData = "SpotRecUserData",
        IsPersistentSpecified = true,
        IsPersistent = false
      };
      ZenviTixJob resp = null;
      try
      {
        // Cleared first so no reader keeps a list that lacks the new job.
        DirtyJobsCache();
        resp = NvrServer.StartJob(spec);
        try
        {
          ZenviTixRec recInfo = NvrServer.GetRecInfo(resp.RecID);
          return Device.ConvertRecording(recInfo);
        }
        catch (Exception ex)
        {
          // If the new recording cannot be read or converted, the job is stopped so that no
          // unreported recording keeps running.
          LOG.ERROR(true, "Failed to convert return message: {0}", new object[1]
          {
            ex
          });
          try
          {
            NvrServer.StopJob(resp.JobID);
            // Cleared again because another thread may have refilled the cache between the start
            // and this stop.
            DirtyJobsCache();
          }
          catch (Exception ex2)
          {
            LOG.ERROR(true, "Failed to stop job: {0}", new object[1]
            {
              ex2
            });
          }
          // The rethrown exception reaches the outer handler, which logs it and wraps it as an
          // ApplicationException like any start failure.
          throw ex;
        }
      }
      catch (Exception ex)
      {
        LOG.ERROR(true, "Failed to create job: {0}", new object[1]
        {
          ex
        });
        throw new ApplicationException("Unable to create recording job", ex);
      }
    }

    protected override RCDevScheduleInfo SubUpdateSchedule(string scheduleID, RCDevSchedule request)
    {
      ZenviTixJobSpec spec = ZenviTixDevice.CreateJobSpec(request);
      try
      {
        DirtyJobsCache();
        ZenviTixJob nvrJob = NvrServer.UpdateJob(scheduleID, spec);
        // A null conversion is turned into an exception, so callers never receive a null schedule
        // info.
        return Device.ConvertScheduledJob(nvrJob) ?? throw new InvalidOperationException("Unable to convert scheduled job");
      }
      catch (Exception ex)
      {
        LOG.ERROR(true, "Failed to update job: {0}", new object[1]
        {
          ex
        });
        throw new ApplicationException("Unable to update recording job", ex);
      }
    }

    protected override RCDevScheduleInfo SubScheduleRecording(RCDevSchedule request)
    {
      ZenviTixJobSpec spec = ZenviTixDevice.CreateJobSpec(request);
      try
      {
        DirtyJobsCache();
        ZenviTixJob nvrJob = NvrServer.StartJob(spec);
        return Device.ConvertScheduledJob(nvrJob) ?? throw new InvalidOperationException("Unable to convert scheduled job");
      }
      catch (Exception ex)
      {
        LOG.ERROR(true, "Failed to create job: {0}", new object[1]
        {
          ex
        });
        throw new ApplicationException("Unable to create recording job", ex);
      }
    }

    /// <summary>
    /// Builds one group per distinct group name across the server's partitions; partitions with a
    /// null or empty group are skipped.
    /// </summary>
    public override RCRecGroup[] Groups
    {
      get
      {
        Dictionary<string, RCRecGroup> dictionary = new Dictionary<string, RCRecGroup>();
        foreach (ZenviTixPartition nvrPartition in NvrServer.ListPartitions())
        {
          if (!string.IsNullOrEmpty(nvrPartition.Group) && !dictionary.ContainsKey(nvrPartition.Group))
          {
            // Maps the server's operation mode to RCRecMode by member name, so the two names must
            // match or Enum.Parse throws.
            RCRecMode recMode = (RCRecMode) Enum.Parse(typeof (RCRecMode), nvrPartition.OperationMode.ToString());
            RCRecGroup rcRecGroup = new RCRecGroup(nvrPartition.Group, recMode);
            dictionary[rcRecGroup.ToString()] = rcRecGroup;
          }
        }
        RCRecGroup[] array = new RCRecGroup[dictionary.Keys.Count];
        dictionary.Values.CopyTo(array, 0);
        return array;
      }
    }

    /// <summary>
    /// Jobs times 100, scaled per 2^30 units of active disk space: 4 jobs with 2^31 units give 400
    /// * 2^30 / 2^31 = 200.
    /// </summary>
    public override double Load
    {
      get
      {
        ZenviTixInfo nvrInfo = NvrServer.GetNvrInfo();
        double load = nvrInfo.ActiveJobs*100;
        load = Math.Pow(2, 30)*load/nvrInfo.ActiveDiskSpace;
        return load;
      }
    }

    public override double AvailableDiskSpace
    {
      get
      {
        ZenviTixInfo nvrInfo = NvrServer.GetNvrInfo();
        return nvrInfo.ActiveDiskSpace;
      }
    }

    public override bool CanRecordDevice(RCDevice device)
    {
      // Accepts only devices whose type string is the camera type, and only while this service is
      // neither disposed nor disposing.
      return !IsDisposed && !IsDisposing && (device != null && device.DeviceType == "PelviVel.Devices.Type.Camera");
    }

    public override void StopSpotRecording(string recID)
    {
      string realRecId;
      // An ID that does not map to this recorder only logs a warning and returns, without
      // throwing.
      if (!Device.TryGetRealRecID(recID, out realRecId))
      {
        LOG.WARN(true, "Specified recording is not from this recorder", new object[0]);
      }
      else
      {
        ZenviTixJob jobByRecId = NvrServer.GetJobByRecID(realRecId);
        // Only jobs carrying the spot marker may be stopped here, so a scheduled job that shares
        // the recording is never ended through this path.
        if (jobByRecId == null || jobByRecId.JobSpec.JobUserData != "SpotRecUserData")
        {
          LOG.ERROR(true, "Could not find spot recording job for recording", new object[0]);
          throw new InvalidOperationException("Could not find spot recording job for recording");
        }
        NvrServer.StopJob(jobByRecId.JobID);
        DirtyJobsCache();
      }
    }

    public override RCDevScheduleInfo[] QuerySchedules(RCDevScheduleQuery query, string[] deviceIDs)
    {
      // Sorts the caller's array in place, because Array.BinarySearch below needs it ordered.
      if (deviceIDs != null)
        Array.Sort(deviceIDs);
      LOG.DEBUG(true, "Querying recording schedules on server {0}", new object[1]
      {
        Device.DeviceID
      });
      List<RCDevScheduleInfo> devScheduleInfoList = new List<RCDevScheduleInfo>();
      try
      {
        // Without FlushCache the query may see a job list fetched before recent changes made
        // outside this class.
        if (query.FlushCache)
          DirtyJobsCache();
        ZenviTixJob[] jobsCache = GetJobsCache();
        List<string> stringList = new List<string>();
        if (query.EventIDs != null)
          stringList.AddRange(query.EventIDs);
        foreach (ZenviTixJob nvrJob in jobsCache)
        {
          try
          {
            RCDevScheduleInfo devScheduleInfo = Device.ConvertScheduledJob(nvrJob);
            if (devScheduleInfo != null)
            {
              // Keeps jobs whose device is in the list; a null list keeps every device.
              if (deviceIDs != null && Array.BinarySearch(deviceIDs, devScheduleInfo.Schedule.DeviceID) < 0)
                continue;
              // A set start bound drops jobs with no time window as well as jobs that begin
              // earlier; a minimum StartUtc means no bound. For example, a query starting at 10:00
              // drops a job starting at 09:00.
              if (!RCObject.IsMinDateTime(query.StartUtc) && (devScheduleInfo.Schedule.Schedule == null || devScheduleInfo.Schedule.Schedule.StartUtc < query.StartUtc))
                continue;
              // The end bound works the same way: with a bound at 12:00, a job ending at 13:00 is
              // dropped.
              if (!RCObject.IsMaxDateTime(query.EndUtc) && (devScheduleInfo.Schedule.Schedule == null || devScheduleInfo.Schedule.Schedule.EndUtc > query.EndUtc))
                continue;
              if (stringList.Count > 0)
              {
                // When event IDs are given, only schedules whose event device is one of them are
                // kept.
                if (!string.IsNullOrEmpty(devScheduleInfo.Schedule.EventDeviceID) && stringList.Contains(devScheduleInfo.Schedule.EventDeviceID))
                  devScheduleInfoList.Add(devScheduleInfo);
              }
              else
                devScheduleInfoList.Add(devScheduleInfo);
            }
          }
          catch (Exception ex)
          {
            // A job that fails to convert is skipped, so one bad job does not lose the others.
            LOG.WARN(true, "Failed to convert nvr job to schedule info: {0}", new object[1]
            {
              ex
            });
          }
        }
      }
      catch (Exception ex)
      {
        // A failure to fetch the list is only logged, so the caller gets the matches gathered so
        // far, which is often an empty array.
        LOG.WARN(true, "Failed to get list of jobs from server: {0}", new object[1]
        {
          ex
        });
      }
      LOG.DEBUG(true, "Found {0} schedule infos", new object[1]
      {
        devScheduleInfoList.Count
      });
      return devScheduleInfoList.ToArray();
    }

    public override RCDevScheduleInfo[] ListSchedules()
    {
      LOG.DEBUG(true, "Listing jobs on server", new object[0]);
      List<RCDevScheduleInfo> devScheduleInfoList = new List<RCDevScheduleInfo>();
      try
      {
        // Uses the cache without the flush option that QuerySchedules offers.
        foreach (ZenviTixJob nvrJob in GetJobsCache())
        {
          try
          {
            RCDevScheduleInfo devScheduleInfo = Device.ConvertScheduledJob(nvrJob);
            if (devScheduleInfo != null)
              devScheduleInfoList.Add(devScheduleInfo);
          }
          catch (Exception ex)
          {
            LOG.WARN(true, "Failed to convert nvr job to schedule info: {0}", new object[1]
            {
              ex
            });
          }
        }
      }
      catch (Exception ex)
      {
        LOG.WARN(true, "Failed to get list of jobs from server: {0}", new object[1]
        {
          ex
        });
      }
      LOG.DEBUG(true, "Returning {0} schedule infos", new object[1]
      {
        devScheduleInfoList.Count
      });
      return devScheduleInfoList.ToArray();
    }

    public override void DeleteSchedule(string scheduleID)
    {
      try
      {
        DirtyJobsCache();
        // Stop failures are only logged, so the caller cannot tell whether the job was removed.
        NvrServer.StopJob(scheduleID);
      }
      catch (Exception ex)
      {
        LOG.WARN(true, "Failed to delete job on server: {0}", new object[1]
        {
          ex
        });
      }
    }
  }
}
