using System;
using System.Collections.Generic;
using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV.NetDevice;

namespace JaldeMex.CCTV.Server
{
	//! Base class for all resource arbitration implementations
	public abstract class RCArbitrator : BaseAsync, IRCRecordArbitrate
	{
		const string LOG_CAT = "Rec_Arbitration";

		#region Methods / Interface (IRCRecordArbitrate)

		//! Can any recorder record the device
		bool IRCRecordArbitrate.CanRecordDevice(RCDevice device)
		{
			IRCRecordService[] recorders = GetRecorders();
			// A null device, or no recorders, answers false.
			if (recorders != null && device != null)
			{
				foreach (IRCRecordService r in recorders)
				{
					if (r.CanRecordDevice(device) == true)
						return true;
				}
			}

			return false;
		}

		//! Returns a list of recording groups (if any)
		RCRecGroup[] IRCRecordArbitrate.GetRecordingGroups()
		{
			Dictionary<string, RCRecGroup> tmp = new Dictionary<string, RCRecGroup>();

			IRCRecordService[] recorders = GetRecorders();
			if (recorders != null)
			{
				foreach (IRCRecordService svc in recorders)
				{
					RCRecGroup[] groups = svc.Groups;
					// Groups are keyed by their ToString text, so equal groups from several
					// services appear once. The last one seen wins. Groups must be non-null, or
					// the loop throws.
					foreach (RCRecGroup g in groups)
						tmp[g.ToString()] = g;
				}
			}

			// Return results
			RCRecGroup[] results = new RCRecGroup[tmp.Keys.Count];
			tmp.Values.CopyTo(results, 0);
			return results;
		}

		//! Event (alarm) record request
		public abstract RCDevRec SpotRecord(RCDevice device);

		//! Schedule a recording session
		public abstract RCDevScheduleInfo ScheduleRecording(RCDevSchedule schedule);

		#endregion


		#region Methods

		protected RCNetDevMgr NetDevMgr
		{
			get { return RCNetDevMgr.Instance; }
		}

		//! Get the recording services
		protected IRCRecordService[] GetRecorders()
		{
			// Every service returned here must implement IRCRecordService. Otherwise the cast
			// below throws InvalidCastException.
			IRCNetDevService[] services = NetDevMgr.GetServices(typeof(IRCRecordService));
			List<IRCRecordService> list = new List<IRCRecordService>();

			foreach (IRCNetDevService svc in services)
			{
				IRCRecordService recorder = (IRCRecordService)svc;
				list.Add(recorder);
			}

			return list.ToArray();
		}

		//! Find all recorders that match the record group
		protected IRCRecordService[] FilterRecorders(RCRecGroup grp, IRCRecordService[] recorders)
		{
			List<IRCRecordService> list = new List<IRCRecordService>();

			// Loop through recorders
			foreach (IRCRecordService svc in recorders)
			{
				List<RCRecGroup> grps = new List<RCRecGroup>(svc.Groups);
				// Matching uses RCRecGroup equality, not the ToString key used in
				// GetRecordingGroups.
				if (grps.Contains(grp) == true)
					list.Add(svc);
			}

			// Return result
			return list.ToArray();
		}

		#endregion
	}
}
