using System;
using System.Collections.Generic;

using JaldeMex.CCTV;

namespace JaldeMex.CCTV.NetDevice.Evroza
{
    /// <summary>
    /// Recording library of an Evroza recorder. The recorder records each input all the time, so
    /// each input is one recording still in progress; its tags are the recorder's logged events.
    /// </summary>
    internal sealed class HHLibrary : RCRecLibraryBase
    {
        #region Members

        private const string ScheduleIdPrefix = "Schedule";

        /// <summary>
        /// How far back a recording is taken to reach, in days.
        /// </summary>
        private const int MAX_HISTORY_DAYS = 31;

        private HHDvrBase m_device;

        #endregion

        #region Construction

        public HHLibrary(HHDvrBase device) {
            m_device = device;
        }

        #endregion

        #region Recordings

        /// <summary>
        /// The recording of one input, from MAX_HISTORY_DAYS ago and still going (MaxValue).
        /// </summary>
        public override RCDevRec GetRecording(string recID) {
            int index;
            if (!TryGetIndex(recID, out index) || index < 0 || index >= m_device.VidInputCount)
                return null;

            return new RCDevRec(DateTime.UtcNow.AddDays(-MAX_HISTORY_DAYS), DateTime.MaxValue,
                m_device.GetLiveEndpoint(index), recID,
                m_device.DeviceID, ScheduleIdPrefix + recID, true, false, RCSchedType.None);
        }

        public override RCDevRec[] QueryRecordings(RCDevRecQuery query, string[] deviceIDs) {
            List<RCDevRec> recs = new List<RCDevRec>();
            for (int i = 0; i < m_device.VidInputCount; i++) {
                RCDevice dev = m_device.GetLiveEndpoint(i);
                if (deviceIDs != null && Array.IndexOf(deviceIDs, dev.DeviceID) < 0)
                    continue;

                RCDevRec rec = GetRecording(GetEndpointID(i));
                if (rec != null && rec.StartUtc < query.EndUtc && rec.EndUtc > query.StartUtc)
                    recs.Add(rec);
            }
            return recs.ToArray();
        }

        #endregion

        #region Tags

        /// <summary>
        /// The recorder's events in the query range, as event tags of the recordings of their
        /// inputs. An open start reaches back to the recording start, an open end to now.
        /// </summary>
        public override RCRecTag[] QueryTags(RCRecTagQuery query) {
            int recIndex = -1;
            if (!string.IsNullOrEmpty(query.RecID) && !TryGetIndex(query.RecID, out recIndex))
                return new RCRecTag[0];

            if (!string.IsNullOrEmpty(query.TagType) && query.TagType != "RecEvent")
                return new RCRecTag[0];

            DateTime endUtc = RCObject.IsMaxDateTime(query.EndUTC) ? DateTime.UtcNow : query.EndUTC;
            DateTime startUtc = RCObject.IsMinDateTime(query.StartUTC) ? DateTime.UtcNow.AddDays(-MAX_HISTORY_DAYS) : query.StartUTC;

            List<RCRecTag> tags = new List<RCRecTag>();
            foreach (HHDvrBase.HHAlarm alarm in m_device.QueryForHistoricEvents(startUtc, endUtc)) {
                if (alarm.IsNoEventsMessage || alarm.Input < 0 || alarm.Input >= m_device.VidInputCount)
                    continue;
                if (recIndex >= 0 && alarm.Input != recIndex)
                    continue;

                RCDevRec rec = GetRecording(GetEndpointID(alarm.Input));
                RCRecTagEventInfo info = new RCRecTagEventInfo();
                info.EventTime = alarm.Timestamp.UniversalTime;
                info.EventType = GetEventType(alarm);
                info.PostAlarmLength = alarm.AlarmDuration;
                tags.Add(new RCRecTag(info.EventTime, DateTime.UtcNow, "", "RecEvent", info, rec, true));
            }
            return tags.ToArray();
        }

        /// <summary>
        /// The same classification, in the same order, as the live events.
        /// </summary>
        private static string GetEventType(HHDvrBase.HHAlarm alarm) {
            if (alarm.IsMotionDetection)
                return RCDevConst.Events.MotionDetection;
            if (alarm.IsTriggerEvent)
                return RCDevConst.Events.TriggerAlarm;
            if (alarm.IsVideoLoss)
                return RCDevConst.Events.VideoLost;
            if (alarm.IsVideoRestore)
                return RCDevConst.Events.VideoRestored;
            return RCConst.CoreEvents.CustomEventName(alarm.AlarmText.Trim());
        }

        #endregion

        #region Playback

        protected override RCDevPlayback SubCreatePlayback(string recID) {
            int index;
            if (!TryGetIndex(recID, out index)) {
                LOG.ERROR(true, "Recording '{0}' not hosted on this recorder", recID);
                throw new ArgumentException("Recording not hosted on this recorder");
            }

            RCDevRec recording = GetRecording(recID);
            if (recording == null) {
                LOG.ERROR(true, "Recording '{0}' no longer exists on this recorder", recID);
                throw new ArgumentException("Recording no longer exists on this recorder");
            }

            string playID = Guid.NewGuid().ToString("N");
            string target = m_device.GetPlaybackTarget(index, playID, recording.StartUtc);
            return new RCDevPlayback(recording, target, playID, GetPlaybackParams());
        }

        protected override void SubClosePlayback(string playID) {
        }

        #endregion
    }
}
