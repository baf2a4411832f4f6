/*
 * Contract for managing devices and their recordings, derived from IRCClientService. Every method
 * takes a string token first. Devices are passed in as RCDevice values and otherwise named by
 * string IDs, recordings by recID and schedules by scheduleID. CanSpotRecordDevice and
 * CanScheduleRecordDevice return a bool for a deviceID. CreatePlayback returns an RCDevPlayback
 * while ClosePlayback takes a playID, and the export calls share an RCDevRecExportRequest.
 */
namespace JaldeMex.CCTV {
    public interface IRCDeviceManager : IRCClientService {

        void DeviceActivity(string token, string deviceID, string activity, string message);

        /// <summary>
        /// AddDevice, UpdateDevice and UpdateSimpleDevice each take a whole RCDevice and hand back
        /// a string rather than the updated object.
        /// </summary>
        string AddDevice(string token, RCDevice device);
        string UpdateDevice(string token, RCDevice device);
        string UpdateSimpleDevice(string token, RCDevice device);
        RCDevice [] QueryDevices(string token, RCDeviceQuery query);
        RCDevice GetDeviceInfo(string token, string deviceID);
        void RemoveDevices(string token, string [] deviceIDs);

        RCDevRecQueryResult QueryRecordings(string token, RCDeviceQuery devices, 
                                            RCDevRecQuery query);
        RCRecTag[] QueryRecordingTags(string token, RCRecTagQuery tagQuery);

        RCDevPlayback CreatePlayback(string token, string recID);
        void ClosePlayback(string token, string playID);

        /// <summary>
        /// ExportRecording and CancelExportRecording take the same request and a caller-supplied
        /// progressID, and both return an RCDevRecExport. The progressID is a string of the kind
        /// IRCClientService.GetProgress takes, so the caller chooses it rather than receiving it.
        /// </summary>
        RCDevRecExport ExportRecording(string token, RCDevRecExportRequest request, string progressID);
        RCDevRecExport CancelExportRecording(string token, RCDevRecExportRequest request, string progressID);
        RCDevExportType[] GetExportTypes(string token, string recID);
        RCDevRecExportInfo GetExportInfo(string token, RCDevRecExportRequest request);
        void DeleteExport(string token, RCDevRecExport export);

        void DeleteRecording(string token, string recID);

        bool CanSpotRecordDevice(string token, string deviceID);
        /// <summary>
        /// StartSpotRecording returns an RCDevRec, but StopSpotRecording takes a plain recID
        /// string.
        /// </summary>
        RCDevRec StartSpotRecording(string token, string deviceID);
        void StopSpotRecording(string token, string recID);

        bool CanScheduleRecordDevice(string token, string deviceID);
        RCDevScheduleInfo ScheduleRecording(string token, RCDevSchedule schedule);
        RCDevScheduleInfo UpdateSchedule(string token, string scheduleID, RCDevSchedule schedule);
        RCDevScheduleQueryResult QuerySchedules(string token, RCDeviceQuery devices, RCDevScheduleQuery query);
        RCDevScheduleInfo[] ListSchedules(string token);
        void DeleteSchedule(string token, string scheduleID);

        RCRecGroup[] ListRecordingGroups (string token);

        /// <summary>
        /// UpdateLocation works on location strings, old and new, not on device IDs.
        /// </summary>
        void UpdateLocation(string token, string oldLocation, string newLocation);
    }
}
