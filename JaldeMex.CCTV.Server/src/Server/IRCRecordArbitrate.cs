/*
 * Contract for deciding where devices get recorded, spot or scheduled, and listing recording
 * groups.
 */
namespace JaldeMex.CCTV.Server
{
  public interface IRCRecordArbitrate
  {
    bool CanRecordDevice(RCDevice device);
    RCDevRec SpotRecord(RCDevice device);

    RCDevScheduleInfo ScheduleRecording(RCDevSchedule schedule);

    RCRecGroup[] GetRecordingGroups();
  }
}
