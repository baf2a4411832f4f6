using System;

namespace JaldeMex.CCTV.NetDevice
{
	/// <summary>An interface for recording libraries that can backup recordings.</summary>
	public interface IRCRecordBackupService: IRCNetDevService
	{
		/// <summary>Used to schedule backup jobs.</summary>
		/// <param name="schedule">          The schedule describing when to start backups.</param>
		/// <param name="aRecIDs">           The recordings to backup.</param>
		/// <param name="fOverwrite">        if set to <c><c>true</c></c> then overwrite existing recordings on the backup disk.</param>
		/// <param name="tsTimeFromEnd">     length of time in span from recording end to start backup.</param>
		/// <returns>If the schedule's Aggregate parameter is true, then the scheduleinfo of the resulting rolled up schedule is returned, 
		/// if not then null is returned.  You can also retrieve this information from the updated schedule list resulting from ListSchedules
		/// in the new RCDevScheduleInfo[].RCDevSchedule.RCDevScheduleInfo.Aggregate item.</returns>
		RCDevScheduleInfo ScheduleBackupJob(RCDevSchedule schedule, string[] aRecIDs, bool fOverwrite, TimeSpan tsTimeFromEnd);

		/// <summary>Deletes an existing backup job.</summary>
		/// <param name="strJobID">ID of job to delete.</param>
		void DeleteBackupJob(string strJobID);

		/// <summary>
		/// Lists the backup jobs created through ScheduleBackupJob, as schedule info records.
		/// </summary>
		RCDevScheduleInfo[] ListBackupJobs();

		/// <summary>
		/// Takes a progress ID and returns the progress of that backup job.
		/// </summary>
		RCProgress GetBackupJobProgress(string strProgressID);
	}
}
