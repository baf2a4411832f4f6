using System;

namespace JaldeMex.CCTV.NetDevice
{
	/// <summary>An interface describing access to special services provided by JaldeMex.CCTV.NetDevice.Devices.RCRecordService.</summary>
	public interface IRCRecordService : IRCNetDevService
	{
		/// <summary>List of available logical recording groups.</summary>
		RCRecGroup[] Groups
		{
			// Recording groups currently available from this service.
			get;
		}

		/// <summary>Indicates the current utilization of recording resources.</summary>
		/// <value>A value between 0 and 1 indicating scheduled recording resources.</value>
		double Load
		{
			// Ranges from 0 to 1; for example, 0.25 means a quarter of recording resources are
			// scheduled.
			get;
		}

		/// <summary>Indicates the remaining available storage (bytes) for this recording library.</summary>
		/// <value>A value indicating the remaining storage space for recordings.</value>
		double AvailableDiskSpace
		{
			// Measured in bytes; it is a double, so very large values lose precision in their
			// lowest digits.
			get;
		}

		/// <summary>Determines those devices which can be recorded by this recording service.</summary>
		/// <param name="device">The candidate device to test for recordability.</param>
		bool CanRecordDevice(RCDevice device);

		/// <summary>Starts a free form recording of the given device.</summary>
		/// <param name="device">RCDevice to begin recording.</param>
		/// <returns>RCDevRec object containing a time stamp, date, and duration information about the recording.</returns>
		RCDevRec StartSpotRecording(RCDevice device);

		/// <summary>Stops a spot recording of the specified device.</summary>
		/// <param name="recID"> ID of spot recording to stop.</param>
		void StopSpotRecording(string recID);
		
		/// <summary>Sets up a recording schedule for a particular device or set of devices.</summary>
		/// <param name="schedule">Describes when and how to record specified devices.</param>
		/// <returns>If the schedule.Aggregate property is true, then the schedule info for the
		/// overlapping schedule that resulted from the new schedule is returned, otherwise null
		/// is returned.  See <see cref="JaldeMex.CCTV.NetDevice.RCDevScheduleInfo"/> for an
		/// explanation of this functionality.</returns>
		RCDevScheduleInfo ScheduleRecording(RCDevSchedule schedule);

		/// <summary>Updates an existing recording schedule with new information.</summary>
		/// <param name="scheduleID">ID of the schedule to update.</param>
		/// <param name="schedule">New description of the desired schedule.</param>
		/// <returns> Updated RCDevScheduleInfo object.</returns>
		RCDevScheduleInfo UpdateSchedule(string scheduleID, RCDevSchedule schedule);

		/// <summary>Retrieve a list of recording schedules containing one or more of a specified set of devices.</summary>
		/// <param name="query"> Describes which schedules to identify.</param>
		/// <param name="deviceIDs">Device IDs to search for.</param>
		/// <returns> Matching schedules.</returns>
		IAsyncResult BeginQuerySchedules(RCDevScheduleQuery query, string[] deviceIDs, AsyncCallback callback, object asyncState);
		/// <summary>
		/// Completes BeginQuerySchedules and returns the schedules that include any of the device
		/// IDs given.
		/// </summary>
		RCDevScheduleInfo[] EndQuerySchedules(IAsyncResult asyncResult);

		/// <summary>Gets a list of all scheduled recordings.</summary>
		/// <returns> List of all scheduled recordings.</returns>
		IAsyncResult BeginListSchedules(AsyncCallback callback, object asyncState);
		/// <summary>
		/// Completes BeginListSchedules and returns every scheduled recording.
		/// </summary>
		RCDevScheduleInfo[] EndListSchedules(IAsyncResult asyncResult);

		/// <summary>Deletes a recording schedule with the specified ID.</summary>
		/// <param name="scheduleID">Unique ID of the recording schedule to delete.</param>
		void DeleteSchedule(string scheduleID);

		/// <summary>Retrieves an interface to the library holding the available recordings.</summary>
		IRCRecordLibrary Library
		{
			// Library holding this service's recordings, used for playback, queries and exports.
			get;
		}
	}
}
