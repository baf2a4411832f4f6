/*
 * Answers recording, tag and playback queries for one recorder's cameras by asking the device
 * which days of a range hold recordings, and then which time segments each of those days holds.
 * GetRecording takes the month that GetStartAndEndTime picks, plus the next month when the
 * computed range crosses months, and MakeWholeRec folds every segment found into one start-to-end
 * recording per camera. QueryRecordings filters those per-camera recordings by device ID and by
 * time overlap. QueryTags goes through GetCameraTags to GetRecordingGaps and GetRecordingEvents,
 * which walk the range in windows of at most MAX_RECDAY_COUNT days and turn segments into gap or
 * motion tags. The camera count and states are shared fields, replaced under SyncRoot by
 * UpdateCameraInformation and read by the query methods.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace JaldeMex.CCTV.NetDevice.Taldazo
{
    /// <summary>
    /// Camera indexes here are zero-based, and each one selects its camera through the bit 1
    /// &lt;&lt; index in the 64-bit mask that the device calls take. Recording IDs map to indexes
    /// through TryGetIndex and back to IDs through GetEndpointID.
    /// </summary>
    internal sealed class TaldazoPlaybackSvc : RCRecLibraryBase
    {
        // the number of minutes we acknowledge.  2 to handle clock skew:

        #region Constants 
        private const string ScheduleIdPrefix = "Schedule";
        private const int MIN_UPDATE_INTERVAL = 5 * 1000;
        // We use a few constant to represent playback video markers for DVRs.
        /// <summary>
        /// Videos segment.
        /// </summary>
        private const int VIDEO_SEG_MARKER = 1;
        /// <summary>
        /// Motion Videos
        /// </summary>
        private const int VIDEO_MOTION_MARKER = 2;
        /// <summary>
        /// Minimum Video gap in seconds
        /// </summary>
        private const int MIN_VIDEO_GAP_SIZE = 5; 
        /// Maximum number of days to query on a playback.  It shouldn't take more than a week
        /// to search a single month to find all of the video events.
        private const int MAX_RECDAY_COUNT = 35;
        #endregion 

        #region variables
        /// <summary>
        /// Account for the different camera connection states.
        /// </summary>
        private uint[] m_aCamStates;
        /// <summary>
        /// Camera count.
        /// </summary>
        private uint m_nCamCount;
        #endregion 

        #region Construction 
        /// <summary>
        /// Empty Constructor
        /// </summary>
        /// <remarks/>
        public TaldazoPlaybackSvc()
        {

        }

        /// <summary>
        /// Parameterized Constructor to initalize camera information
        /// </summary>
        /// <remarks/>
        /// <param name="nCamCount">Camera count</param>
        /// <param name="aCamStates">Camera state</param>
        public TaldazoPlaybackSvc(uint nCamCount, uint[] aCamStates)
        {
            // The array reference is stored as given, so later changes the caller makes to its
            // elements show up here. GetRecording indexes it by camera index, so it needs an entry
            // for every index below the camera count.
            m_aCamStates = aCamStates;
            m_nCamCount = nCamCount;
        }
        #endregion

        #region Helpers 
        /// <summary>
        /// Properties to access Device 
        /// </summary>
        /// <remarks/>
        /// <returns>TaldazoDev16Input</returns>
        private TaldazoDev16Input Device
        {
            get
            {
                // The cast uses as, so a base device of any other type gives null, and every call
                // made through Device would then throw NullReferenceException.
                return base.Device as TaldazoDev16Input;
            }
        }

        /// <summary>
        /// Method to get Start and End time 
        /// </summary>
        /// <remarks/>
        /// <param name="query">JaldeMex.CCTV.RCDevRecQuery query</param>
        /// <param name="start">start time rec</param>
        /// <param name="end">end time rec</param>
        /// <param name="fMonthBoundary">bool fMonthBoundary</param>
        /// <returns></returns>
        private void GetStartAndEndTime(JaldeMex.CCTV.RCDevRecQuery query, out DateTime start, out DateTime end, out bool fMonthBoundary)
        {
            // The result always spans exactly one calendar month, the month that holds the
            // computed start. fMonthBoundary tells the caller whether the computed end fell in a
            // different month, so the caller can look at the following month as well.
            fMonthBoundary = false;
            if (RCObject.IsMinDateTime(query.StartUtc))
            {
                if (RCObject.IsMaxDateTime(query.EndUtc))
                {
                    end = DateTime.UtcNow;
                }
                else
                {
                    end = query.EndUtc;
                }
                // With an open start, the range reaches back roughly a month from the end. For
                // example, an end at 10:00 on day D gives D minus 31 days at 10:00, minus 31 days,
                // plus 10 hours, which is D minus 31 days at 20:00.
                start = end.Subtract(TimeSpan.FromDays(31) - end.TimeOfDay);
            }
            else
            {
                start = query.StartUtc;
                if (RCObject.IsMaxDateTime(query.EndUtc))
                {
                    end = DateTime.UtcNow;
                }
                else
                {
                    end = query.EndUtc;
                }
            }
            // Only the month numbers are compared, so a start in one month and an end in the next
            // sets the flag.
            if (start.Month != end.Month)
            {
                fMonthBoundary = true;
            }
            // The start is snapped to midnight on the 1st, and the end becomes midnight on the
            // last day of that same month. In a 30-day month this gives day 1 to day 30, whatever
            // the original end was.
            start = new DateTime(start.Year, start.Month, 1, 0, 0, 0);
            int nDaysInMonth = DateTime.DaysInMonth(start.Year, start.Month);
            end = new DateTime(start.Year, start.Month, nDaysInMonth, 0, 0, 0);
        }

        /// <summary>
        /// Helper Method to get DateTime from UTime.
        /// </summary>
        /// <remarks/>
        /// <param name="nUTime">nUTime</param>
        /// <returns>Date Time</returns>
        private DateTime GetDateTimeFromUTime(ulong nUTime)
        {
            // The 64-bit device time is split into its eight bytes in the machine's byte order and
            // rebuilt as a UTime. Its ActualDateTime is the value returned.
            byte[] aFileTimeBytes = BitConverter.GetBytes(nUTime);
            global::Galvoza.Core.Messaging.UTime uTime = new global::Galvoza.Core.Messaging.UTime(aFileTimeBytes);
            return uTime.ActualDateTime;
        }

        /// <summary>
        /// Helper method to make Whole recording
        /// </summary>
        /// <remarks/>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="nCamIndex"></param>
        /// <returns>RCDevRec</returns>
        private JaldeMex.CCTV.RCDevRec MakeWholeRec(DateTime start, DateTime end, int nCamIndex)
        {
            // Builds one recording for a camera whose span runs from the earliest matching segment
            // start to the latest matching segment end over every recorded day in the range. Any
            // gaps between segments are absorbed into that span.
            byte[] aMonthDays = null;
            bool fInitial = true;
            DateTime recCurTime = start;
            CAMITEM[] camItems = null;

            // These opposite extremes act as sentinels, so the first matching segment replaces
            // both of them.
            DateTime startTimeRec = DateTime.MaxValue;
            DateTime endTimeRec = DateTime.MinValue;

            // A failed month query returns null. Each entry of aMonthDays stands for one day, and
            // a value above zero marks a day that has recordings for this camera.
            if (!Device.GetRecordedMonthDays(start, end, (ulong)(1 << nCamIndex), out aMonthDays))
            {
                return null;
            }

            // recCurTime advances by one day for every entry, recorded or not, which keeps it
            // aligned with nDay. The first step also drops the time of day, so a start in the
            // middle of a day moves to the next midnight.
            for (int nDay = 0; nDay < aMonthDays.Length; ++nDay)
            {
                if (aMonthDays[nDay] > 0)
                {
                    // A failed call or an empty result skips the day but still advances the date.
                    // The mask names a single camera, and only the first CAMITEM is read.
                    if (!Device.GetRecordedDayEvents(recCurTime, (ulong)(1 << nCamIndex), out camItems) || camItems.Length == 0)
                    {
                        AddOneDay(ref recCurTime, ref fInitial);
                        continue;
                    }
                    foreach (TIITEM tiItem in camItems[0].TIItems)
                    {
                        foreach (TLEVITEM  eventItem in tiItem.EventItems)
                        {
                            // Only segment markers and motion markers count. A TIITEM that carries
                            // several matching events is compared again with the same times, which
                            // leaves the range unchanged.
                            if (eventItem.EventType == VIDEO_SEG_MARKER || eventItem.EventType == VIDEO_MOTION_MARKER)
                            {
                                DateTime startTime = GetDateTimeFromUTime(tiItem.StartTime);
                                DateTime endTime = GetDateTimeFromUTime(tiItem.EndTime);

                                if (startTime < startTimeRec)
                                {
                                    startTimeRec = startTime;
                                }

                                if (endTime > endTimeRec)
                                {
                                    endTimeRec = endTime;
                                }
                            }
                        }
                    }
                }
                AddOneDay(ref recCurTime, ref fInitial);
            }

            // If startTimeRec still holds its MaxValue sentinel, no matching segment was found on
            // any day, so there is no recording.
            if ( RCObject.IsMaxDateTime( startTimeRec ) )
            {
                return null;
            }

            string deviceID = GetEndpointID(nCamIndex);
            // The schedule ID is the prefix followed by the endpoint ID; for example, an endpoint
            // ID "X" gives "ScheduleX".
            string scheduleID = string.Format("{0}{1}", ScheduleIdPrefix, deviceID);
            // The two flags mark the recording as exportable and not deletable, in the same
            // argument order that GetRecording uses when it copies IsExportable and CanBeDeleted.
            return new JaldeMex.CCTV.RCDevRec(startTimeRec.ToUniversalTime(), endTimeRec.ToUniversalTime(), 
                Device.GetLiveEndpoint(nCamIndex), deviceID,
                Device.DeviceID, scheduleID, true, false, JaldeMex.CCTV.RCSchedType.None);
        }

        /// <summary>
        /// Builds the export information for the requested part of a recording.
        /// </summary>
        /// <remarks/>
        /// <param name="request"></param>
        /// <param name="rec"></param>
        /// <returns>RCDevRecExportInfo</returns>
        protected override RCDevRecExportInfo SubGetExportInfo(RCDevRecExportRequest request,
            RCDevRec rec)
        {
            string recorderInfo = "{0}/{1}/{2}/{3}";

            // The ID joins the device target, the local-time ticks of the requested start and end,
            // and a 32-digit hex GUID, separated by slashes. The GUID makes two exports of the
            // same range get different IDs.
            string id = string.Format(recorderInfo, rec.Device.Target, request.StartUtc.ToLocalTime().Ticks.ToString(), 
                request.EndUtc.ToLocalTime().Ticks.ToString(), Guid.NewGuid().ToString("N"));

            List<RCParam> devInfoList = new List<RCParam>();
            // The device's parameters are copied into a new array, so the export info does not
            // share the device's collection. The RCParam objects themselves are the same ones.
            foreach (RCParam param in this.Device.DeviceInfo)
            {
                devInfoList.Add(param);
            }
            // Passes the requested times rather than the recording's own times, and names
            // RCDvrExporter as the type that performs the export.
            return new RCDevRecExportInfo(rec, request.StartUtc, request.EndUtc, typeof(JaldeMex.CCTV.Export.RCDvrExporter), id, devInfoList.ToArray());
        }

        /// <summary>
        /// Logs the recorded days and events of a camera.
        /// </summary>
        /// <remarks/>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="nCamIndex"></param>
        private void PrintDVRCamInfo(DateTime start, DateTime end, int nCamIndex)
        {
            byte[] aMonthDays = null;

            // A debug-only dump of the same day map and per-day segments that MakeWholeRec reads.
            // It changes no state.
            LOG.DEBUG(false, "Calling GetRecordedMonthDays for CameraIndex {0} StartTime {1} EndTime {2}", nCamIndex, start, end);
            
            if (!Device.GetRecordedMonthDays(start, end, (ulong)(1 << nCamIndex), out aMonthDays))
            {
                return;
            }

            // Concatenating onto a null string starts from empty, so the log line is one number
            // per day; for example, flags 0,1,1 log as "011". For an empty array it stays null.
            string printString = null;
            for (int nDay = 0; nDay < aMonthDays.Length; ++nDay ) // for every day in that month.
            {
                printString += string.Format("{0}", aMonthDays[nDay]);
               
            }
            LOG.DEBUG(false, printString); 

            // Unlike MakeWholeRec, the walk starts at the date of start (midnight), and every day,
            // recorded or not, moves curDay forward by one.
            DateTime curDay = start.Date;
            for (int nDay = 0; nDay < aMonthDays.Length; ++nDay) // for every day in that month.
            {
                if (aMonthDays[nDay] > 0)
                {
                    CAMITEM[] camItems = null;
                    if (!Device.GetRecordedDayEvents(curDay, (ulong)(1 << nCamIndex), out camItems))
                    {
                        curDay = curDay.Add(TimeSpan.FromDays(1));
                        continue;
                    }

                    // A successful call can still return null or an empty array; both are skipped
                    // the same way as a failed call.
                    if (camItems == null || camItems.Length == 0)
                    {
                        curDay = curDay.Add(TimeSpan.FromDays(1));
                        continue;
                    }
                   
                    LOG.DEBUG(false, "Events for {0} CameraIndex {1} Event Number {2}", curDay.ToString(), nCamIndex, camItems[0].TIItems.Length);
                    for (int nIndex = 0; nIndex < camItems[0].TIItems.Length; nIndex++)
                    {
                        TIITEM tiItem = camItems[0].TIItems[nIndex];
                        global::Galvoza.Core.Messaging.UTime startUTime = new global::Galvoza.Core.Messaging.UTime(BitConverter.GetBytes(tiItem.StartTime));
                        global::Galvoza.Core.Messaging.UTime endUTime = new global::Galvoza.Core.Messaging.UTime(BitConverter.GetBytes(tiItem.EndTime));
                        LOG.DEBUG(false, "EventStartTime {0} EventEndTime {1}", startUTime.ActualDateTime.ToString(), endUTime.ActualDateTime.ToString());
                     
                        // EventCount, not the array length, bounds this loop, so EventItems must
                        // hold at least EventCount entries.
                        for (int nEventIndex = 0; nEventIndex < tiItem.EventCount; nEventIndex++)
                        {
                            LOG.DEBUG(false, "Event({0}): EventType {1}", nEventIndex, tiItem.EventItems[nEventIndex].EventType);
                        }
                    }
                }
                curDay = curDay.Add(TimeSpan.FromDays(1));
            }
        }

        /// <summary>
        /// Helper method to add one day to the date.
        /// </summary>
        /// <remarks/>
        /// <param name="recCurTime">DateTime recCurTime</param>
        /// <param name="fInitial">bool fInitial</param>
        /// <returns/>
        private void AddOneDay(ref DateTime recCurTime, ref bool fInitial)
        {
            // The first call truncates to midnight before adding a day; for example, 14:30 on day
            // D becomes midnight of D+1. Later calls add exactly one day to that midnight value.
            // Each walk keeps its own fInitial, starting at true.
            if (fInitial)
            {
                recCurTime = recCurTime.Date;
                recCurTime = recCurTime.Add(TimeSpan.FromDays(1));
                fInitial = false;
            }
            else
            {
                recCurTime = recCurTime.Add(TimeSpan.FromDays(1));
            }
        }

        #endregion 

        #region Playback 
        /// <summary>
        /// Create Recording Playback Session for given recording.
        /// </summary>
        /// <remarks/>
        /// <param name="recID"></param>
        /// <returns>RCDevPlayback</returns>
        protected override RCDevPlayback SubCreatePlayback(string recID)
        {
            int nCamIndex;
            // An ID that maps to no camera index is logged and rejected with ArgumentException.
            if (!TryGetIndex(recID, out nCamIndex))
            {
                LOG.ERROR(true, "Recording '{0}' not hosted on this recorder", recID);
                throw new ArgumentException("Recording not hosted on this recorder");
            }

            // Each playback gets a fresh GUID as its ID, so repeated calls for the same recording
            // create separate sessions.
            string playID = Guid.NewGuid().ToString("N");
            // The recording is rebuilt from the device here, so a camera where no segments are
            // found now fails with ArgumentException even though its ID is valid.
            RCDevRec recording = this.GetRecording(recID);
            if (recording == null)
            {
                LOG.ERROR(true, "Recording '{0}' no longer exists on this recorder", recID);
                throw new ArgumentException("Recording no longer exists on this recorder");
            }
            // The target comes from the device for this camera and play ID, and starts at the
            // recording's start time.
            string target = Device.GetPlaybackTarget(nCamIndex, playID, recording.StartUtc);
            RCDevPlayback playback = new RCDevPlayback(recording, target, 
                playID, GetPlaybackParams());
            return playback;
        }

        /// <summary>
        /// Stops the playback.
        /// </summary>
        /// <remarks/>
        /// <param name="playID">string playID</param>
        /// <returns/>
        protected override void SubClosePlayback(string playID)
        {
        }

        #endregion 

        #region Tags 
        /// <summary>
        /// Get a list of recording events based on the query parameters.
        /// </summary>
        /// <remarks/>
        /// <param name="dtStartQuery">DateTime.</param>
        /// <param name="dtEndQuery">DateTime.</param>
        /// <param name="nCamIndex">Camera index.</param>
        /// <returns>Recording tags.</returns>
        private RCRecTag[] GetRecordingEvents(DateTime dtStartQuery, DateTime dtEndQuery, int nCamIndex)
        {
            // Turns every motion-marked segment in the range into one RecEvent tag. It returns an
            // empty array when the camera has no recording, and null when a month query fails.
            byte[] aMonthDays = null;
            
            bool fInitial = true;
            CAMITEM[] camItems = null;
            List<RCRecTag> aTags = new List<RCRecTag>();

            // we need the recording...
            string strId = GetEndpointID(nCamIndex);
            // GetRecording's span bounds an open start. Without a recording, an empty array is
            // returned rather than null.
            RCDevRec recording = GetRecording(strId);
            if (recording == null)
            {
                return new RCRecTag[0];
            }
            
            // An open end is replaced by the current UTC time.
            if (RCObject.IsMaxDateTime(dtEndQuery))
            {
                dtEndQuery = DateTime.UtcNow;
            }
            // query to the beginning of history.
            if (RCObject.IsMinDateTime(dtStartQuery))
            {
                if (recording != null)
                {
                    // An open start falls back to the start of the camera's recording.
                    dtStartQuery = recording.StartUtc;
                }
                else
                {
                    // just a month ago... better anyway.
                    dtStartQuery = dtEndQuery.Subtract(TimeSpan.FromDays(MAX_RECDAY_COUNT));
                }
            }

            DateTime recCurTime = dtStartQuery;
            DateTime dtSegmentEnd = dtEndQuery;
            // The range is walked in windows of at most MAX_RECDAY_COUNT days. For example, a
            // 50-day query first asks the device for days 0 to 35, then for days 35 to 50.
            if ((dtStartQuery + TimeSpan.FromDays(MAX_RECDAY_COUNT)) < dtEndQuery)
            {
                dtSegmentEnd = dtStartQuery + TimeSpan.FromDays(MAX_RECDAY_COUNT);
            }
          
            while (dtStartQuery < dtEndQuery)
            {
                // A failed month query discards the tags gathered so far and returns null;
                // GetCameraTags treats null as no tags.
                if (!Device.GetRecordedMonthDays(dtStartQuery, dtSegmentEnd, (ulong)(1 << nCamIndex), out aMonthDays))
                {
                    return null;
                }

                // recCurTime is separate from the window bounds. It moves one day per day entry
                // and carries on from one window to the next.
                for (int nDay = 0; nDay < aMonthDays.Length; ++nDay)
                {
                    if (aMonthDays[nDay] > 0)
                    {
                        if (!Device.GetRecordedDayEvents(recCurTime, (ulong)(1 << nCamIndex), out camItems) || camItems.Length == 0)
                        {
                            AddOneDay(ref recCurTime, ref fInitial);
                            continue;
                        }

                        foreach (TIITEM tiItem in camItems[0].TIItems)
                        {
                            foreach (TLEVITEM eventItem in tiItem.EventItems)
                            {
                                // Only motion markers become tags here. The tag time is the
                                // segment start, and PostAlarmLength is the segment length in
                                // whole seconds, so a segment from 10:00:00 to 10:02:30 gives 150.
                                if (eventItem.EventType == VIDEO_MOTION_MARKER)
                                {
                                    DateTime startTime = GetDateTimeFromUTime(tiItem.StartTime);
                                    DateTime endTime = GetDateTimeFromUTime(tiItem.EndTime);

                                    RCRecTagEventInfo recTag = new RCRecTagEventInfo();
                                    recTag.EventTime = startTime;
                                    recTag.EventType = "PelviVel.Devices.Event.MotionDetection";
                                    recTag.PostAlarmLength = (long)endTime.Subtract(startTime).TotalSeconds;
                                    // The two leading times are the current UTC moment, not the
                                    // event time, which travels in recTag. "RecEvent" is the same
                                    // type name that GetCameraTags selects on.
                                    aTags.Add(new RCRecTag(DateTime.Now.ToUniversalTime(), DateTime.Now.ToUniversalTime(), "", "RecEvent", recTag, recording, true));
                                }
                            }
                        }
                    }
                    AddOneDay(ref recCurTime, ref fInitial);
                }
                // The next window starts where the last one ended and is clipped to the query end,
                // so the loop stops once dtStartQuery reaches dtEndQuery.
                dtStartQuery = dtSegmentEnd;
                if ((dtStartQuery + TimeSpan.FromDays(MAX_RECDAY_COUNT)) < dtEndQuery)
                {
                    dtSegmentEnd = dtStartQuery + TimeSpan.FromDays(MAX_RECDAY_COUNT);
                }
                else 
                {
                    dtSegmentEnd = dtEndQuery;
                }

            } // end while
            return aTags.ToArray();
        }

        /// <summary>
        /// Get a list of recording video gaps based on the query parameters.
        /// </summary>
        /// <remarks/>
        /// <param name="dtStartQuery">DateTime.</param>
        /// <param name="dtEndQuery">DateTime.</param>
        /// <param name="nCamIndex">Camera index.</param>
        /// <returns>Recording tags.</returns>
        private RCRecTag[] GetRecordingGaps(DateTime dtStartQuery, DateTime dtEndQuery, int nCamIndex)
        {
            // Reports the stretches between consecutive matching segments as RecGap tags. It
            // returns an empty array when the camera has no recording, and null when a month query
            // fails.
            byte[] aMonthDays = null;
            bool fInitial = true;
            CAMITEM[] camItems = null;
            List<RCRecTag> aTags = new List<RCRecTag>();

            // we need the recording...
            string strId = GetEndpointID(nCamIndex);
            RCDevRec recording = GetRecording(strId);
            if (recording == null)
            {
                return new RCRecTag[0];
            }
            // start limiting this stuff...
            DateTime dtStart = DateTime.MinValue;

            // An open end uses the recording's end unless that end is itself open, as with the
            // open-ended extension in GetRecording; in that case the current UTC time is used.
            if (RCObject.IsMaxDateTime(dtEndQuery))
            {
                if (recording != null && !RCObject.IsMaxDateTime(recording.EndUtc))
                {
                    dtEndQuery = recording.EndUtc;
                }
                else
                {
                    dtEndQuery = DateTime.UtcNow;
                }

            }
            // query to the beginning of history.
            if (RCObject.IsMinDateTime(dtStartQuery))
            {
                if (recording != null)
                {
                    dtStartQuery = recording.StartUtc;
                }
                else
                {
                    // just a month ago... better anyway.
                    dtStartQuery = dtEndQuery.Subtract(TimeSpan.FromDays(MAX_RECDAY_COUNT));
                }
            }

            // Same windowing as GetRecordingEvents, with at most MAX_RECDAY_COUNT days per device
            // month query.
            DateTime recCurTime = dtStartQuery;
            DateTime dtSegmentEnd = dtEndQuery;
            if ((dtStartQuery + TimeSpan.FromDays(MAX_RECDAY_COUNT)) < dtEndQuery)
            {
                dtSegmentEnd = dtStartQuery + TimeSpan.FromDays(MAX_RECDAY_COUNT);
            }

            while ( dtStartQuery < dtEndQuery )
            {
                if (!Device.GetRecordedMonthDays(dtStartQuery, dtSegmentEnd, (ulong)(1 << nCamIndex), out aMonthDays))
                {
                    return null;
                }

                for (int nDay = 0; nDay < aMonthDays.Length; ++nDay)
                {
                    if (aMonthDays[nDay] > 0)
                    {
                        if (!Device.GetRecordedDayEvents(recCurTime, (ulong)(1 << nCamIndex), out camItems) || camItems.Length == 0)
                        {
                            AddOneDay(ref recCurTime, ref fInitial);
                            continue;
                        }
                        foreach (TIITEM tiItem in camItems[0].TIItems)
                        {
                            foreach (TLEVITEM eventItem in tiItem.EventItems)
                            {
                                // Both segment markers and motion markers count as video, so a gap
                                // is any time covered by neither.
                                if (eventItem.EventType == VIDEO_SEG_MARKER || eventItem.EventType == VIDEO_MOTION_MARKER )
                                {
                                    DateTime startTime = GetDateTimeFromUTime(tiItem.StartTime);
                                    DateTime endTime = GetDateTimeFromUTime(tiItem.EndTime);

                                    RCRecTagGapInfo recTag = new RCRecTagGapInfo();
                                    // dtStart holds the end of the previous matching segment, and
                                    // MinValue means none yet. Before the first segment, the gap
                                    // is measured from the current window's start.
                                    if (RCObject.IsMinDateTime(dtStart))
                                    {
                                        recTag.GapStartTime = dtStartQuery;
                                    }
                                    else
                                    {
                                        recTag.GapStartTime = dtStart;
                                    }
                                    recTag.GapEndTime = startTime;
                                    // A gap is kept only if it is longer than MIN_VIDEO_GAP_SIZE
                                    // seconds. For example, a previous end at 10:00:00 and a next
                                    // start at 10:00:04 adds nothing, while 10:00:06 adds a gap;
                                    // exactly 5 seconds is dropped.
                                    if ( recTag.GapStartTime.AddSeconds( MIN_VIDEO_GAP_SIZE ) < recTag.GapEndTime )
                                    {
                                        LOG.DEBUG(false, "Adding a gap for CameraIndex {0} StartTime {1} EndTime {2}", nCamIndex, recTag.GapStartTime, recTag.GapEndTime);
                                        aTags.Add(new RCRecTag(DateTime.UtcNow, DateTime.UtcNow, "", "RecGap", recTag, recording, true));
                                    }

                                    // dtStart moves to this segment's end even when no gap was
                                    // added. Overlapping segments, or a TIITEM with several
                                    // matching events, then produce a gap that ends before it
                                    // starts, and the size check rejects it.
                                    dtStart = endTime;
                                }
                            }
                        }
                    }
                    AddOneDay(ref recCurTime, ref fInitial);
                }
                dtStartQuery = dtSegmentEnd;
                if ((dtStartQuery + TimeSpan.FromDays(MAX_RECDAY_COUNT)) < dtEndQuery)
                {
                    dtSegmentEnd = dtStartQuery + TimeSpan.FromDays(MAX_RECDAY_COUNT);
                }
                else
                {
                    dtSegmentEnd = dtEndQuery;
                }
               
            } // end while
            return aTags.ToArray();
        }


        /// <summary>
        /// Query camera tags.
        /// </summary>
        /// <remarks/>
        /// <param name="dtStartQuery">Date Time</param>
        /// <param name="dtEndQuery">DateTime</param>
        /// <param name="strTagType">Tag type RecGap or RecEvent</param>
        /// <param name="nCamIndex">Camera index</param>
        /// <returns/>
        private List<RCRecTag> GetCameraTags(DateTime dtStartQuery, DateTime dtEndQuery, string strTagType, int nCamIndex)
        {
            RCRecTag[] recordingTagArray = null;
            List<RCRecTag> cameraTagList = new List<RCRecTag>();
            // A null or empty type returns gaps followed by events. Any type other than "RecGap"
            // or "RecEvent" yields an empty list.
            if ((strTagType == null) || (strTagType == string.Empty))
            {
                recordingTagArray = GetRecordingGaps(dtStartQuery, dtEndQuery, nCamIndex);
                // A null result from a failed month query is skipped, so that camera contributes
                // no tags of that kind.
                if (recordingTagArray != null && recordingTagArray.Length > 0)
                {
                    cameraTagList.AddRange(recordingTagArray);
                }

                recordingTagArray = GetRecordingEvents(dtStartQuery, dtEndQuery, nCamIndex);
                if (recordingTagArray != null && recordingTagArray.Length > 0)
                {
                    cameraTagList.AddRange(recordingTagArray);
                }
            }
            else
            {
                switch (strTagType)
                {
                    case "RecGap":
                        recordingTagArray = GetRecordingGaps(dtStartQuery, dtEndQuery, nCamIndex);
                        if (recordingTagArray != null && recordingTagArray.Length > 0)
                        {
                            cameraTagList.AddRange(recordingTagArray);
                        }
                        break;
                    case "RecEvent":
                        recordingTagArray = GetRecordingEvents(dtStartQuery, dtEndQuery, nCamIndex);
                        if (recordingTagArray != null && recordingTagArray.Length > 0)
                        {
                            cameraTagList.AddRange(recordingTagArray);
                        }
                        break;
                }
            }
            return cameraTagList;
        }

        /// <summary>
        /// Return the tags for these devices. and optionally filter by the query time range.
        /// </summary>
        /// <remarks/>
        /// <param name="query"></param>
        /// <returns/>
        public override RCRecTag[] QueryTags(RCRecTagQuery query)
        {
            List<RCRecTag> alTags = new List<RCRecTag>();

            int nCamIndex = -1;
            // A RecID that maps to no camera gives an empty array. An empty RecID means every
            // camera, marked by index -1.
            if (!string.IsNullOrEmpty(query.RecID))
            {
                if (!TryGetIndex(query.RecID, out nCamIndex))
                {
                    return new RCRecTag[0];
                }
            }
            else
            {
                nCamIndex = -1;
            }

            DateTime dtStartQuery = query.StartUTC;
            DateTime dtEndQuery = query.EndUTC;

            if (-1 == nCamIndex) // All Camera
            {
                // Cameras are queried in index order, so the result is grouped by camera. When no
                // type is given, each camera's gaps come before its events.
                for (int nCamera = 0; nCamera < m_nCamCount; ++nCamera)
                {
                    alTags.AddRange(GetCameraTags(dtStartQuery, dtEndQuery, query.TagType, nCamera));
                }
            }
            else // Specific Camera
            {
                alTags.AddRange(GetCameraTags(dtStartQuery, dtEndQuery, query.TagType, nCamIndex));
            }
            return alTags.ToArray();
        }
        #endregion 

        #region Recorders 
        /// <summary>
        /// Update the information about the cameras.
        /// </summary>
        /// <remarks/>
        /// <param name="nCamCount">camera count.</param>
        /// <param name="aCamStates">camera states.</param>
        /// <returns/>
        public void UpdateCameraInformation(uint nCamCount, uint[] aCamStates)
        {
            // Both fields change together under SyncRoot, so GetRecording and QueryRecordings,
            // which hold the same lock, see the count and the states from the same update.
            using (SyncRoot.Enter())
            {
                m_aCamStates = aCamStates;
                m_nCamCount = nCamCount;
            }
        }


        /// <summary>
        /// A valid recording, using TaldaZo SDK APIs. the complete timeline is always returned.
        /// There are no dependencies on the fMonthBoundary of the recordings.
        /// </summary>
        /// <remarks/>
        /// <param name="recID">string recID</param>
        /// <returns>RCDevRec</returns>
        public override RCDevRec GetRecording(string recID)
        {
            using (SyncRoot.Enter())
            {
                // no scheduled recording for -1 index...
                if (string.IsNullOrEmpty(recID))
                {
                    return null;
                }

                // An ID that maps to no camera index gives null rather than an exception.
                int nCamIndex = 0;
                if (!TryGetIndex(recID, out nCamIndex))
                {
                    return null;
                }
                
                // A fully open query makes GetStartAndEndTime take the current time as the end and
                // a start about 31 days earlier. That start usually falls in the previous month,
                // which sets fMonthBoundary.
                RCDevRecQuery query = new RCDevRecQuery();
                query.SetRange(DateTime.MinValue, DateTime.MaxValue);

                DateTime start;
                DateTime end;
                bool fMonthBoundary;
                             
                GetStartAndEndTime(query, out start, out end, out fMonthBoundary);
              
                RCDevRec rec = MakeWholeRec(start, end, nCamIndex);

                // Both bounds move one month later, and the segments found there are merged in. If
                // only the second pass finds anything, its recording is used as it is; otherwise
                // the first recording keeps its start and other fields, and takes the later end.
                if (fMonthBoundary)
                {
                    start = start.AddMonths(1);
                    end = end.AddMonths(1);
                    RCDevRec rec2 = MakeWholeRec(start, end, nCamIndex);
                    if (rec == null)
                    {
                        rec = rec2;
                    }
                    else if (rec2 != null && rec2.EndUtc > rec.EndUtc)
                    {
                        // build a new record with the appropriate times.
                        rec = new RCDevRec(rec.StartUtc, rec2.EndUtc,
                            rec.Device, rec.RecID,
                            rec.RecorderID, rec.ScheduleID,
                            rec.IsExportable, rec.CanBeDeleted, rec.ScheduleType);
                    }
                }

                if (rec != null)
                {
                    // The extension applies only when the last segment ended less than two minutes
                    // ago and this camera's state entry is 0. For example, a segment that ended 90
                    // seconds ago becomes open-ended with DateTime.MaxValue, while one that ended
                    // 3 minutes ago keeps its end.
                    TimeSpan lastUpdateTime = DateTime.UtcNow - rec.EndUtc;
                       
                    if (lastUpdateTime < TimeSpan.FromMinutes(2) &&
                        m_aCamStates != null && m_aCamStates[nCamIndex] == 0)
                    {
                         // append the "fake" period of recording that estends from the last update 
                         // time until the present moment, indicating that any delay in the recorder file
                         // update is not to be assumed as gaps in the timeline.
                         rec = new RCDevRec(rec.StartUtc, DateTime.MaxValue,
                             rec.Device, rec.RecID,
                             rec.RecorderID, rec.ScheduleID,
                             rec.IsExportable, rec.CanBeDeleted, RCSchedType.None);
                    }
                }

                return rec;
            }
        }

        /// <summary>
        /// Query Recordings method 
        /// </summary>
        /// <remarks/>
        /// <param name="query"></param>
        /// <param name="deviceIDs"></param>
        /// <returns>RCDevRec[]</returns>
        public override RCDevRec[] QueryRecordings(RCDevRecQuery query, string[] deviceIDs)
        {
            using (SyncRoot.Enter())
            {
                if (deviceIDs != null)
                {
                    // The caller's array is sorted in place because Array.BinarySearch needs
                    // sorted input. A null array means no filtering by device.
                    Array.Sort(deviceIDs);
                }

                List<RCDevRec> aRecs = new List<RCDevRec>();
                for (int i = 0; i < m_nCamCount; ++i)
                {
                    // The live endpoint's DeviceID is what the deviceIDs filter matches, not the
                    // recording ID.
                    RCDevice dev = Device.GetLiveEndpoint(i);
                    if (deviceIDs != null && Array.BinarySearch(deviceIDs, dev.DeviceID) < 0)
                    {
                        continue;
                    }

                    string id = GetEndpointID(i);
                    // Each camera's recording is rebuilt from the device on every query, through
                    // the same month passes as a direct GetRecording call.
                    RCDevRec rec = GetRecording(id);
                    // Only recordings that overlap the query range are kept; a recording that
                    // merely touches the range at one instant is left out. Non-exportable
                    // recordings are kept only when the query asks for them.
                    if (rec != null && (query.IncludeNonExportable || rec.IsExportable) &&
                        rec.StartUtc < query.EndUtc && rec.EndUtc > query.StartUtc)
                    {
                        aRecs.Add(rec);
                    }
                }
                // Cameras that have no recording, or that were filtered out, are left out, so the
                // array can be shorter than the camera count.
                return aRecs.ToArray();
            }
        }
        #endregion
    }
}
