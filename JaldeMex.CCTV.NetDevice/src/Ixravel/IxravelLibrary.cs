using System;
using System.Collections.Generic;

using Galvoza.Core.Messaging;

namespace JaldeMex.CCTV.NetDevice.Ixravel
{
	/// <summary>
	/// Recording library of an Ixravel recorder. Each video input is one recording, running from the
	/// first to the last block of the disk volumes that holds video of that input.
	/// </summary>
	internal sealed class IxravelLibrary : RCRecLibraryBase
	{
		const string ScheduleIdPrefix = "Schedule";

		public IxravelLibrary()
		{
		}

		IxravelDev Device
		{
			get { return base.Device as IxravelDev; }
		}

		#region Recordings
		/// <summary>
		/// The recording of one input, or null when the ID is not one of ours, the recorder does not
		/// answer or holds no video of the input.
		/// </summary>
		public override RCDevRec GetRecording(string recID)
		{
			int nCamIndex;
			if (!TryGetIndex(recID, out nCamIndex) || nCamIndex < 0 || nCamIndex >= Device.VidInputCount)
				return null;

			RecordVolumeInformation[] aRecVols;
			if (!Device.QueryDiskVolumeInformation(out aRecVols))
				return null;

			DateTime startTime = DateTime.MaxValue;
			DateTime endTime = DateTime.MinValue;
			// A volume is asked for by its position in the volume list.
			for (int nVolume = 0; nVolume < aRecVols.Length; nVolume++)
			{
				KTMiniHeader[] aMiniHeaders;
				if (!Device.QueryDiskVolumeMiniHeaders(nVolume, out aMiniHeaders) || aMiniHeaders == null)
					continue;

				foreach (KTMiniHeader miniHeader in aMiniHeaders)
				{
					if (!miniHeader.HasVideoPresent(nCamIndex))
						continue;
					if (miniHeader.StartRecordTime.ActualDateTime < startTime)
						startTime = miniHeader.StartRecordTime.ActualDateTime;
					if (miniHeader.EndRecordTime.ActualDateTime > endTime)
						endTime = miniHeader.EndRecordTime.ActualDateTime;
				}
			}

			if (RCObject.IsMaxDateTime(startTime))
				return null;

			return new RCDevRec(startTime.ToUniversalTime(), endTime.ToUniversalTime(),
				Device.GetLiveEndpoint(nCamIndex), recID,
				Device.DeviceID, ScheduleIdPrefix + recID, true, false, RCSchedType.None);
		}

		/// <summary>
		/// The recordings of the asked devices (all inputs when deviceIDs is null) that overlap the
		/// query's range.
		/// </summary>
		public override RCDevRec[] QueryRecordings(RCDevRecQuery query, string[] deviceIDs)
		{
			List<RCDevRec> aRecs = new List<RCDevRec>();
			for (int i = 0; i < Device.VidInputCount; i++)
			{
				RCDevice dev = Device.GetLiveEndpoint(i);
				if (deviceIDs != null && Array.IndexOf(deviceIDs, dev.DeviceID) < 0)
					continue;

				RCDevRec rec = GetRecording(GetEndpointID(i));
				if (rec != null && rec.StartUtc < query.EndUtc && rec.EndUtc > query.StartUtc)
					aRecs.Add(rec);
			}
			return aRecs.ToArray();
		}
		#endregion

		#region Playback
		/// <summary>
		/// Playback starts at the beginning of the recording.
		/// </summary>
		protected override RCDevPlayback SubCreatePlayback(string recID)
		{
			int nCamIndex;
			if (!TryGetIndex(recID, out nCamIndex))
			{
				LOG.ERROR(true, "Recording '{0}' not hosted on this recorder", recID);
				throw new ArgumentException("Recording not hosted on this recorder");
			}

			RCDevRec recording = GetRecording(recID);
			if (recording == null)
			{
				LOG.ERROR(true, "Recording '{0}' no longer exists on this recorder", recID);
				throw new ArgumentException("Recording no longer exists on this recorder");
			}

			string playID = Guid.NewGuid().ToString("N");
			string target = Device.GetPlaybackTarget(nCamIndex, playID, recording.StartUtc);
			return new RCDevPlayback(recording, target, playID, GetPlaybackParams());
		}

		protected override void SubClosePlayback(string playID)
		{
		}
		#endregion
	}
}
