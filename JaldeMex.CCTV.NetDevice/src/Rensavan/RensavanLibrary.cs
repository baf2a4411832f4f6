using System;
using System.Collections.Generic;

using Galvoza.Core.Messaging;

namespace JaldeMex.CCTV.NetDevice.Rensavan
{
	/// <summary>
	/// Recording library of a Rensavan recorder. A camera's recording spans the blocks its input
	/// holds on the recorder's disk volumes; the block times are the recorder's local time.
	/// </summary>
	internal sealed class RensavanLibrary : RCRecLibraryBase
	{
		private const string ScheduleIdPrefix = "Schedule";

		public RensavanLibrary()
		{
		}

		private RensavanDev Device
		{
			get { return base.Device as RensavanDev; }
		}

		/// <summary>
		/// Earliest block start to latest block end of the camera's input over all disk volumes;
		/// null when the recorder holds no block for it or a query fails.
		/// </summary>
		public override RCDevRec GetRecording(string recID)
		{
			int nCamIndex;
			if (string.IsNullOrEmpty(recID) || !TryGetIndex(recID, out nCamIndex))
			{
				return null;
			}

			RecordVolumeInformation[] aRecVols;
			if (!Device.QueryDiskVolumeInformation(out aRecVols))
			{
				return null;
			}

			DateTime start = DateTime.MaxValue;
			DateTime end = DateTime.MinValue;
			for (int nVolume = 0; nVolume < aRecVols.Length; nVolume++)
			{
				KTBladeMiniHeader[] aMiniHeaders;
				if (!Device.QueryDiskVolumeMiniHeaders(nVolume, out aMiniHeaders) || aMiniHeaders == null)
				{
					continue;
				}
				foreach (KTBladeMiniHeader header in aMiniHeaders)
				{
					if (header.InputNumber != nCamIndex)
					{
						continue;
					}
					if (header.StartRecordTime.ActualDateTime < start)
					{
						start = header.StartRecordTime.ActualDateTime;
					}
					if (header.EndRecordTime.ActualDateTime > end)
					{
						end = header.EndRecordTime.ActualDateTime;
					}
				}
			}

			if (RCObject.IsMaxDateTime(start))
			{
				return null;
			}

			string scheduleID = string.Format("{0}{1}", ScheduleIdPrefix, recID);
			return new RCDevRec(start.ToUniversalTime(), end.ToUniversalTime(),
				Device.GetLiveEndpoint(nCamIndex), recID,
				Device.DeviceID, scheduleID, true, false, RCSchedType.None);
		}

		/// <summary>
		/// The recordings of the requested cameras (all when deviceIDs is null) that overlap the
		/// query range.
		/// </summary>
		public override RCDevRec[] QueryRecordings(RCDevRecQuery query, string[] deviceIDs)
		{
			List<RCDevRec> aRecs = new List<RCDevRec>();
			for (int i = 0; i < Device.VidInputCount; ++i)
			{
				RCDevice dev = Device.GetLiveEndpoint(i);
				if (deviceIDs != null && Array.IndexOf(deviceIDs, dev.DeviceID) < 0)
				{
					continue;
				}

				RCDevRec rec = GetRecording(GetEndpointID(i));
				if (rec != null && rec.StartUtc < query.EndUtc && rec.EndUtc > query.StartUtc)
				{
					aRecs.Add(rec);
				}
			}
			return aRecs.ToArray();
		}

		/// <summary>
		/// Playback of the whole recording, from its start.
		/// </summary>
		protected override RCDevPlayback SubCreatePlayback(string recID)
		{
			int nCamIndex;
			if (!TryGetIndex(recID, out nCamIndex))
			{
				LOG.ERROR(true, "Recording '{0}' not hosted on this recorder", recID);
				throw new ArgumentException("Recording not hosted on this recorder");
			}

			RCDevRec recording = this.GetRecording(recID);
			if (recording == null)
			{
				LOG.ERROR(true, "Recording '{0}' no longer exists on this recorder", recID);
				throw new ArgumentException("Recording no longer exists on this recorder");
			}

			string playID = Guid.NewGuid().ToString("N");
			string target = Device.GetPlaybackTarget(nCamIndex, playID, recording.StartUtc);
			return new RCDevPlayback(recording, target, playID, GetPlaybackParams());
		}

		/// <summary>
		/// The playback stream belongs to the access layer; there is nothing to release here.
		/// </summary>
		protected override void SubClosePlayback(string playID)
		{
		}
	}
}
