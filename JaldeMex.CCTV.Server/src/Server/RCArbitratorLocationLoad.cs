/*
 * Chooses a recorder for a device by ordering all recorders with RecLocationLoadComparer against
 * the device's location, then trying them in that order. SpotRecord and ScheduleRecording each
 * skip recorders whose CanRecordDevice is false, log and move on when a recorder throws, return
 * the first success, and throw ApplicationException when none succeeds. ScheduleRecording first
 * resolves the device through NetDevMgr from the schedule's device ID and, when the schedule names
 * a group, narrows the recorders through FilterRecorders.
 */
using System;
using JaldeMex.CCTV.NetDevice;

namespace JaldeMex.CCTV.Server
{
  public sealed class RCArbitratorLocationLoad : RCArbitrator
  {
    const string LOG_CAT = "Rec_Arbitration";

    public override RCDevRec SpotRecord(RCDevice device)
    {
      Galvoza.NetMedEx.Utility.ParamCheck.NotNull(device);

      IRCRecordService[] recorders = GetRecorders();
      RecLocationLoadComparer comparer = new RecLocationLoadComparer(device.Location);
      // Array.Sort reorders the array in place; it is unstable, so recorders the comparer ranks
      // equal have no guaranteed order.
      Array.Sort(recorders, comparer);

      // Logs the resulting order before any recording attempt is made.
      for (int i = 0; i < recorders.Length; i++)
      {
        IRCRecordService rec = recorders[i];
        RCLog.INFO(LOG_CAT, "{0} Rec {1}: {2} Dev", i, rec.Device.FullName, device.FullName);
      }

      foreach (IRCRecordService recorder in recorders)
      {
        if (recorder.CanRecordDevice(device))
        {
          try
          {
            return recorder.StartSpotRecording(device);
          }
          catch (Exception ex)
          {
            RCLog.WARN(LOG_CAT, "Failed to spot record '{0}' on '{1}': {2}", device.FullName, recorder.Device.FullName, ex);
            continue;
          }
        }
      }

      // Reached when there are no recorders, none accepts the device, or every accepting recorder
      // threw.
      throw new ApplicationException("Failed to record this device");
    }

    public override RCDevScheduleInfo ScheduleRecording(RCDevSchedule schedule)
    {
      Galvoza.NetMedEx.Utility.ParamCheck.NotNull(schedule);

      /* locate the device to record */
      RCDevice device = NetDevMgr.GetRCDevice(schedule.DeviceID);
      if (device == null)
      {
        RCLog.ERROR(LOG_CAT, "Unable to find device to scheduled recording for");
        throw new ApplicationException("Unable to find device to scheduled recording for");
      }

      RCLog.DEBUG(LOG_CAT, "Device to be recorded is '{0}'", device.FullName);

      /* order potential recorders by location of recording */
      IRCRecordService[] recorders = GetRecorders();
      if (schedule.Group != null)
        recorders = FilterRecorders(schedule.Group, recorders);

      // A null result from FilterRecorders skips every attempt and falls through to the exception
      // below.
      if (recorders != null)
      {
        RecLocationLoadComparer comparer = new RecLocationLoadComparer(device.Location);
        Array.Sort(recorders, comparer);

        foreach (IRCRecordService recorder in recorders)
        {
          RCLog.DEBUG(LOG_CAT, "Attempting to recording on '{0}'", recorder.Device.DeviceFriendlyName);

          if (!recorder.CanRecordDevice(device))
          {
            RCLog.DEBUG(LOG_CAT, "Recorder '{0}' cannot record this schedule", recorder.Device.DeviceFriendlyName);
            continue;
          }

          try
          {
            return recorder.ScheduleRecording(schedule);
          }
          catch (Exception ex)
          {
            RCLog.WARN(LOG_CAT, "Failed to schedule recording on '{0}': {1}", recorder.Device.FullName, ex);
            continue;
          }
        }
      }

      // Reached when no recorder remains after filtering, none accepts the device, or every
      // accepting recorder threw.
      throw new ApplicationException("Failed to schedule this recording");
    }
  }
}
