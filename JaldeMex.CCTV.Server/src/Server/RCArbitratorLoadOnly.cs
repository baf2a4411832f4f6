/*
 * Picks a recorder for a device by trying recorders in ascending order of load, using the first
 * one that accepts the device and does not throw. SpotRecord and ScheduleRecording follow the same
 * pattern, and the class itself is the comparer passed to Array.Sort.
 */
namespace JaldeMex.CCTV.Server {
	using System;
	using System.Collections.Generic;
	
	using Galvoza.NetMedEx.Utility;
	
	using JaldeMex.CCTV.NetDevice;

	public class RCArbitratorLoadOnly:RCArbitrator, System.Collections.Generic.IComparer<IRCRecordService>  {
		
		public override RCDevRec SpotRecord(RCDevice device) {
			IRCRecordService[] recorders = this.GetRecorders();
			// Sorting with this class as comparer puts the least-loaded recorder first: recorders
			// with loads 5, 2 and 9 are tried as 2, 5, 9.
			Array.Sort(recorders, this);
			
			foreach(IRCRecordService recorder in recorders) {
				
				if(recorder.CanRecordDevice(device)) {
					try {
						return recorder.StartSpotRecording(device);
					}
					catch(Exception e) {
						// A failed attempt is logged and the next recorder in load order is tried
						// instead of aborting.
						LOG.WARN(true, "Failed to spot record '{0}' on '{1}': {2}", device.FullName, recorder.Device.FullName, e);
						continue;
					}
				}
			}
			
			// Reached when there are no recorders, none can record the device, or every attempt
			// threw.
			throw new ApplicationException("Failed to record this device");
		}
		
		public override RCDevScheduleInfo ScheduleRecording(RCDevSchedule schedule) {
			ParamCheck.NotNull(schedule);
			
			RCDevice device = NetDevMgr.GetRCDevice(schedule.DeviceID);
			IRCRecordService[] recorders = this.GetRecorders();
			
			if(schedule.Group != null) {
				recorders = this.FilterRecorders(schedule.Group, recorders);
			}
			
			// An unresolved device ID, or a null result from the group filter, skips the loop and
			// ends in the exception below.
			if(device != null && recorders != null) {
				Array.Sort(recorders, this);
				
				foreach(IRCRecordService recorder in recorders) {
					if(recorder.CanRecordDevice(device)) {
						try {
							return recorder.ScheduleRecording(schedule);
						}
						catch(Exception e) {// not ideal, but we want to hide failures in a usable manner
							LOG.WARN(true, "Failed to schedule recording on '{0}': {1}", recorder.Device.FullName, e);
							continue;
						}
					}
				}
			}
			
			throw new ApplicationException("Failed to record this device");
		}
		
		int IComparer<IRCRecordService>.Compare(IRCRecordService x, IRCRecordService y) {
			ParamCheck.NotNull(x);
			ParamCheck.NotNull(y);
			
			return x.Load.CompareTo(y.Load);
		}
	}
}
