using System;
using System.Collections.Generic;

using Galvoza.Core.Messaging;

namespace JaldeMex.CCTV.NetDevice.Velmevex
{
    /// <summary>
    /// Recording library of a Velmevex recorder. A camera's recording is found from the recorder's
    /// day timeline over the last MAX_RECDAY_COUNT days; the recorder works in its local time.
    /// </summary>
    internal sealed class VelmevexLibrary : RCRecLibraryBase
    {
        private const string ScheduleIdPrefix = "Schedule";
        /// <summary>
        /// Number of days, ending today, whose timeline is searched for recordings.
        /// </summary>
        private const int MAX_RECDAY_COUNT = 31;

        public VelmevexLibrary()
        {
        }

        private VelmevexDev Device
        {
            get
            {
                return base.Device as VelmevexDev;
            }
        }

        /// <summary>
        /// From the first to the end of the last day whose timeline element shows a record type; a
        /// recording that reaches today is still open (ends at DateTime.MaxValue). Null when no day
        /// is recorded or the recorder reports an error.
        /// </summary>
        public override RCDevRec GetRecording(string recID)
        {
            int nCamIndex;
            if (string.IsNullOrEmpty(recID) || !TryGetIndex(recID, out nCamIndex))
            {
                return null;
            }

            DateTime dtToday = DateTime.Now.Date;
            DateTime dtFirstDay = dtToday.AddDays(1 - MAX_RECDAY_COUNT);
            ILTimelineElement[] aDays;
            if (!Device.GetRecordedDays(dtFirstDay, dtToday, 1u << nCamIndex, out aDays))
            {
                return null;
            }

            int nFirst = -1;
            int nLast = -1;
            for (int nDay = 0; nDay < aDays.Length; ++nDay)
            {
                if (aDays[nDay].RecordType != 0)
                {
                    if (nFirst < 0)
                    {
                        nFirst = nDay;
                    }
                    nLast = nDay;
                }
            }
            if (nFirst < 0)
            {
                return null;
            }

            DateTime start = dtFirstDay.AddDays(nFirst).ToUniversalTime();
            DateTime end = dtFirstDay.AddDays(nLast + 1);
            end = (end > DateTime.Now) ? DateTime.MaxValue : end.ToUniversalTime();

            string scheduleID = string.Format("{0}{1}", ScheduleIdPrefix, recID);
            return new RCDevRec(start, end, Device.GetLiveEndpoint(nCamIndex), recID,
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
