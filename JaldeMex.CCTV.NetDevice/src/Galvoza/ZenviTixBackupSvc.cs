using System;
using System.Collections.Generic;
using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice.ZenviTix;

namespace JaldeMex.CCTV.NetDevice.Galvoza
{
/// <summary>
/// Provides a backup interface for the ZenviTix
/// </summary>
internal class ZenviTixBackupSvc : RCNetServiceBase, IRCRecordBackupService
{
    private ZenviTixServer m_nvrServer; // NVR server references
    private ZenviTixDevice m_nvrDev;    // NVR device reference

    /// <summary>
    /// Initializes a new instance of the <c>ZenviTixBackupSvc</c> class.
    /// </summary>
    /// <param name="dev">The nvr device reference</param>
    /// <param name="server">A reference to the server to use</param>
    public ZenviTixBackupSvc(ZenviTixDevice dev, ZenviTixServer server)
        : base(typeof(IRCRecordBackupService))
    {
        m_nvrServer = server;
        m_nvrDev = dev;
    }

    #region IRCRecordBackupService Members

    /// <summary>
    /// Gets the progress of the specified backup job
    /// </summary>
    /// <param name="strProgressID">A unique job identifier</param>
    /// <returns>An RCProgress object containing the value; N/A if the job does not exist</returns>
    public RCProgress GetBackupJobProgress(string strProgressID)
    {
        try
        {
            // Any failure, including an unknown job ID, is reported as null rather than as an
            // exception.
            ZenviTixProgress dinS = m_nvrServer.GetProgress(strProgressID);
            return new RCProgress(dinS.Value);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Requests a schedule be registered for a backup operation
    /// </summary>
    /// <param name="schedule">The device schedule</param>
    /// <param name="aRecIDs">The ID's of recordings to be backed up</param>
    /// <param name="fOverwrite">True for overwrite existing job</param>
    /// <param name="tsTimeFromEnd">The duration of time to be backed up from the end</param>
    /// <returns>A <c>RCDevScheduleInfo</c> object describing the operation; Null if a new job is unable to be scheduled</returns>
    public RCDevScheduleInfo ScheduleBackupJob(RCDevSchedule schedule, string[] aRecIDs, bool fOverwrite, TimeSpan tsTimeFromEnd)
    {
        // The job spec is built outside the try block, so an exception from CreateJobSpec is not
        // wrapped in an ApplicationException.
        ZenviTixJobSpec jobSpec = ZenviTixDevice.CreateJobSpec(schedule);
        try
        {
            jobSpec.RecordingBackupList = aRecIDs;
            // TimeSpan.MaxValue is mapped to 0.0 hours, and the server receives the duration in
            // hours. For example, 90 minutes is sent as 1.5.
            jobSpec.BackupDuration = tsTimeFromEnd == TimeSpan.MaxValue ? 0.0 : tsTimeFromEnd.TotalHours;
            // The Specified flags must be set, or the duration and overwrite values are not
            // treated as present.
            jobSpec.BackupDurationSpecified = true;
            jobSpec.BackupOverwrite = fOverwrite;
            jobSpec.BackupOverwriteSpecified = true;
            ZenviTixJob nvrJob = m_nvrServer.StartJob(jobSpec);                 // Starts the job on server
            RCDevScheduleInfo schedInfo = m_nvrDev.ConvertScheduledJob(nvrJob); // Convert the job to schedule info
            if (schedInfo == null)
            {
                // A null conversion is turned into an exception, so the caller gets either a
                // schedule or an ApplicationException, never null.
                throw new InvalidOperationException("Unable to convert scheduled job");
            }
            return schedInfo;
        }
        catch (Exception e)
        {
            LOG.ERROR(true, "Failed to create job: {0}", e);
            throw new ApplicationException("Unable to create backup job", e);
        }
    }

    /// <summary>
    /// Request a schedule be deleted
    /// </summary>
    /// <param name="strJobID">The scheduled to be deleted</param>
    public void DeleteBackupJob(string strJobID)
    {
        try
        {
            // Failures are logged and swallowed, so deleting a job that does not exist does not
            // throw.
            m_nvrServer.StopJob(strJobID);
        }
        catch (Exception e)
        {
            LOG.WARN(true, "Failed to delete job on server: {0}", e);
        }
    }

    /// <summary>
    /// Returns all scheduled jobs of backup type that are currently queued
    /// </summary>
    /// <returns>An array of schedules matching the specified job type</returns>
    public RCDevScheduleInfo[] ListBackupJobs()
    {
        List<RCDevScheduleInfo> retVal = new List<RCDevScheduleInfo>();
        try
        {
            // If listing fails, an empty array is returned. If one conversion fails, only that job
            // is skipped.
            ZenviTixJob[] nvrJobs = m_nvrServer.ListJobs();
            foreach (ZenviTixJob nvrJob in nvrJobs)
            {
                try
                {
                    RCDevScheduleInfo schedInfo = m_nvrDev.ConvertScheduledJob(nvrJob);
                    // Only jobs tagged with this user-data marker count as backup jobs. Other jobs
                    // on the server are left out.
                    if (schedInfo != null && nvrJob.JobSpec.JobUserData == "BackupUserData")
                    {
                        retVal.Add(schedInfo);
                    }
                }
                catch (Exception e)
                {
                    LOG.WARN(true, "Failed to convert nvr job to schedule info: {0}", e);
                }
            }
        }
        catch (Exception e)
        {
            LOG.WARN(true, "Failed to list backup jobs on server: {0}", e);
        }
        return retVal.ToArray();
    }

    #endregion
}
}
