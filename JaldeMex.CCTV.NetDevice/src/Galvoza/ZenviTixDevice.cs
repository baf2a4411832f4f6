/*
 * Connects the device framework to a remote ZenviTix recording server. The constructor builds one
 * ZenviTixServer client and registers library, recording, config, backup and statistics services
 * around it, then starts a periodic keepalive check. Each check (CheckNVRStatus) polls server
 * events using a cookie kept between calls and re-raises them as RCEvents. It also compares free
 * disk space in MB against low and critical thresholds, and at the critical level it neutralizes
 * every schedule. Static and instance converters translate devices, schedules, jobs, queries,
 * recordings, tags and playbacks between framework and ZenviTix types, and recording IDs are
 * prefixed with this device's DeviceID. Events listed in HandledEvents are forwarded to the server
 * through the IRCServerEventSink members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

using Galvoza.NetMedEx.Utility;

using JaldeMex.CCTV.NetDevice.ZenviTix;

namespace JaldeMex.CCTV.NetDevice.Galvoza
{
    /// <summary>
    /// Network device implementation for interfacing with ZenviTix recording servers
    /// </summary>
    [RCNetDevice("778824AB3A304DE69F46A7F551C1F5B3", "PelviVel.Devices.SubType.NVR")]
    [RCDevConfigNetworkAddress(0)]
    [RCDevConfig("PromptLowDiskSpaceLevel", 1, "PelviVel.Recording.Param.LowDiskSpaceLevel.Integer", false, DEFAULT_LOW_DISK_SPACE_LEVEL)]
    [RCDevConfig("PromptCriticalDiskSpaceLevel", 2, "PelviVel.Recording.Param.CriticalDiskSpaceLevel.Integer", false, DEFAULT_CRITICAL_DISK_SPACE_LEVEL)]
    internal class ZenviTixDevice : RCNetDeviceBase, IRCServerEventSink
    {
        #region constants
        /// <summary>
        /// Same type ID as the RCNetDevice attribute; CreateJobSpec compares a complex device's
        /// ComplexType param against it to decide whether that device is a valid backup source.
        /// </summary>
        public const string DevTypeID = "778824AB3A304DE69F46A7F551C1F5B3";
        public const string DevSubType = "PelviVel.Devices.SubType.NVR";

        /// <summary>
        /// Defaults in MB for the RCDevConfig attributes; they equal GB_LEN and QGB_LEN, which
        /// CheckNVRStatus uses as fallbacks when the threshold params have no value.
        /// </summary>
        public const string DEFAULT_LOW_DISK_SPACE_LEVEL = "1024";
        public const string DEFAULT_CRITICAL_DISK_SPACE_LEVEL = "256";

        /// <summary>
        /// Bytes per MB (1024 * 1024); CheckNVRStatus divides AvailableDiskSpace by it, e.g.
        /// 5368709120 bytes / 1048576 = 5120 MB.
        /// </summary>
        internal const Int64 MB_DIV = 1048576;
        /// <summary>
        /// Fallback low-space threshold in MB; QGB_LEN below is the fallback critical threshold,
        /// also in MB.
        /// </summary>
        internal const Int64 GB_LEN = 1024;
        internal const Int64 QGB_LEN = 256;

        /// <summary>
        /// JobUserData tags stored on jobs: ConvertRecording maps them to Spot, Event or Block
        /// recordings, ConvertScheduledJob drops spot jobs and reads backup fields only for
        /// BackupUserData, and CreateJobSpec sets the event and backup tags.
        /// </summary>
        internal const string SpotRecUserData = "SpotRecUserData";
        internal const string EventRecUserData = "EventRecUserData";
        internal const string BackupUserData = "BackupUserData";

        /// <summary>
        /// Fallback keepalive interval in ms, used by the constructor when SchedulerResolution has
        /// no value.
        /// </summary>
        internal const int DISK_CHK_TIME = 20000;
        internal const int SCHED_TIME_MS = 1000;
        
        /// <summary>
        /// Port and service name are combined with NetworkAddress into the server URL in the
        /// constructor.
        /// </summary>
        private const int DefaultPort = 25775;
        private const string NvrServiceName = "zenvitix";
        /// <summary>
        /// Target name that CreateJobSpec puts on a backup job's source in place of the device's
        /// own Target.
        /// </summary>
        private const string NvrBackup = "Nvr Backup";

        /// <summary>
        /// ZenviTix param names: ConvertDeviceParams maps framework params onto them, while
        /// ConvertNvrParams maps only the username and password names back.
        /// </summary>
        private const string UserNameParam = "ZenviTix.Params.Source.Username";
        private const string PasswordParam = "ZenviTix.Params.Source.Password";
        private const string SourceFrameRate = "ZenviTix.Params.Source.TransFrameRate";
        private const string SourceBitrate = "ZenviTix.Params.Source.TransBitrate";
        private const string SourceQuality = "ZenviTix.Params.Source.TransQuality";
        private const string SourceResolution = "ZenviTix.Params.Source.TransResolution";
        private const string SourceIFrame = "ZenviTix.Params.Source.TransIFrame";
        private const string SourceWatermark = "ZenviTix.Params.Source.Watermark";
        #endregion

        /// <summary>
        /// Passed by ref to PollEvents on every status check, so whatever value the server hands
        /// back is kept and sent on the next poll.
        /// </summary>
        private string m_eventCookie;
        /// <summary>
        /// The one server client created in the constructor; the config, backup and statistics
        /// services receive the same instance, and NvrServer exposes it.
        /// </summary>
        private ZenviTixServer m_nvrServer;

        #region static methods 
        /// <summary>
        /// Converts RCDevice's RCParams to ZenviTix's ZenviTixParams
        /// </summary>
        /// <param name="device">Device with source configurations and parameters</param>
        /// <returns>Array of ZenviTix representations of source parameters</returns>
        internal static ZenviTixParam[] ConvertDeviceParams(RCDevice device)
        {
            List<ZenviTixParam> paramList = new List<ZenviTixParam>();

            // Only seven framework params are recognized; each copies its value as a string
            // through AsString, and every other param is logged at debug level and left out.
            foreach (RCParam param in device)
            {
                ZenviTixParam nvrParam = null;

                switch(param.FullName)
                {
                    case "PelviVel.Devices.Param.Username.String":
                        nvrParam = new ZenviTixParam();
                        nvrParam.Name = UserNameParam;
                        nvrParam.Value = param.AsString;
                        paramList.Add(nvrParam);
                        break;
                    case "PelviVel.Devices.Param.Password.String":
                        nvrParam = new ZenviTixParam();
                        nvrParam.Name = PasswordParam;
                        nvrParam.Value = param.AsString;
                        paramList.Add(nvrParam);
                        break;
                    case "PelviVel.Devices.Param.FrameRate.Integer":
                        nvrParam = new ZenviTixParam();
                        nvrParam.Name = SourceFrameRate;
                        nvrParam.Value = param.AsString;
                        paramList.Add(nvrParam);
                        break;
                    case "PelviVel.Devices.Param.BitRate.Integer":
                        nvrParam = new ZenviTixParam();
                        nvrParam.Name = SourceBitrate;
                        nvrParam.Value = param.AsString;
                        paramList.Add(nvrParam);
                        break;
                    case "PelviVel.Devices.Param.Quality.Integer":
                        nvrParam = new ZenviTixParam();
                        nvrParam.Name = SourceQuality;
                        nvrParam.Value = param.AsString;
                        paramList.Add(nvrParam);
                        break;
                    case "PelviVel.Devices.Param.Resolution.String":
                        nvrParam = new ZenviTixParam();
                        nvrParam.Name = SourceResolution;
                        nvrParam.Value = param.AsString;
                        paramList.Add(nvrParam);
                        break;
                    case "PelviVel.Devices.Param.KeyFramePeriod.Integer":
                        nvrParam = new ZenviTixParam();
                        nvrParam.Name = SourceIFrame;
                        nvrParam.Value = param.AsString;
                        paramList.Add(nvrParam);
                        break;
                    default:
                        LOG.DEBUG(false, "Not converting unknown RCParam '{0}'", param.FullName);
                        break;
                }
            }

            // The watermark param is appended unconditionally, so the array always ends with it; a
            // device with no known params yields a one-element array.
            ZenviTixParam watermarkParam = new ZenviTixParam();
            watermarkParam.Name = SourceWatermark;
            watermarkParam.Value = "PelviVelWatermark";
            paramList.Add(watermarkParam);

            return paramList.ToArray();
        }

        /// <summary>
        /// Converts ZenviTixParams to RCParamList
        /// </summary>
        /// <param name="nvrParams">ZenviTixParams to be converted</param>
        /// <returns></returns>
        internal static ParamList ConvertNvrParams(ZenviTixParam[] nvrParams)
        {
            ParamList returnParams = new ParamList();

            // Only username and password are mapped back; transcoding params and the watermark are
            // logged and dropped, so a round trip through ConvertDeviceParams loses them.
            foreach (ZenviTixParam nvrParam in nvrParams)
            {
                switch(nvrParam.Name)
                {
                    case UserNameParam:
                        returnParams.Add("PelviVel.Devices.Param.Username.String", nvrParam.Value);
                        break;
                    case PasswordParam:
                        returnParams.Add("PelviVel.Devices.Param.Password.String", nvrParam.Value);
                        break;
                    default:
                        LOG.DEBUG(false, "Not converting unknown ZenviTixParam '{0}'", nvrParam.Name);
                        break;
                }
            }

            return returnParams;
        }

        /// <summary>
        /// Converts a RCDevice to a ZenviTix source
        /// </summary>
        /// <param name="device">Source device to convert to ZenviTixSource</param>
        /// <returns>ZenviTix source</returns>
        internal static ZenviTixSource CreateSource(RCDevice device)
        {
            ZenviTixSource returnSource = new ZenviTixSource();
            // SourceUserData carries the DeviceID; ConvertRecording and ConvertScheduledJob read
            // it back to find the device again.
            returnSource.SourceUserData = device.DeviceID;
            returnSource.Target = device.Target;
            returnSource.Params = ConvertDeviceParams(device);
            return returnSource;
        }

        /// <summary>
        /// Converts an RCDevSchedule to a ZenviTixSchedule
        /// </summary>
        /// <param name="inSched">RCDevSchedule to be converted</param>
        /// <returns>ZenviTix representation of a schedule</returns>
        internal static ZenviTixSchedule CreateSchedule(RCDevSchedule inSched)
        {
            ZenviTixSchedule returnSched = new ZenviTixSchedule();
            returnSched.StartUtc = inSched.Schedule.StartUtc;
            returnSched.EndUtc = inSched.Schedule.EndUtc;
            // Loop length is sent as fractional hours, e.g. a 36-hour TimeSpan gives 36.0; the
            // Specified flag is set so the value is included.
            returnSched.LoopDuration = inSched.LoopDuration.TotalHours;
            returnSched.LoopDurationSpecified = true;

            List<ZenviTixSchedulePeriod> periods = new List<ZenviTixSchedulePeriod>();
            foreach (RCSchedule.Period period in inSched.Schedule.Periods)
            {
                ZenviTixSchedulePeriod nvrPeriod = new ZenviTixSchedulePeriod();
                // Offsets and durations become fractional hours, e.g. an 08:30 start offset gives
                // 8.5; ConvertScheduledJob reverses this with TimeSpan.FromHours.
                nvrPeriod.StartHourUtc = period.StartOffset.TotalHours;
                nvrPeriod.DurationHours = period.Duration.TotalHours;
                periods.Add(nvrPeriod);
            }
            returnSched.Periods = periods.ToArray();

            returnSched.TimeZoneID = inSched.TimeZoneID;

            return returnSched;
        }

        /// <summary>
        /// Converts an RCDevSchedule to a ZenviTixJobSpec
        /// </summary>
        /// <param name="schedule">schedule to use</param>
        /// <returns>ZenviTix representation of RCDevSchedule</returns>
        internal static ZenviTixJobSpec CreateJobSpec(RCDevSchedule schedule)
        {
            // The schedule's DeviceID must resolve to a known device; otherwise an
            // ArgumentException is thrown before any spec is built.
            RCDevice device = GetRCDevice(schedule.DeviceID);
            if (device == null)
            {
                throw new ArgumentException("Unable to find device to record from");
            }

            ZenviTixJobSpec returnVal = new ZenviTixJobSpec();
            ZenviTixSource source = null;
            // Cameras go straight through. A complex device is accepted only when its ComplexType
            // param equals DevTypeID; it becomes a backup job whose source targets NvrBackup and
            // is tagged BackupUserData. Every other device type throws.
            if (device.DeviceType != "PelviVel.Devices.Type.Camera")
            {
                if (device.DeviceType == "PelviVel.Devices.Type.ComplexDevice")
                {
                    RCParam param = device.GetParam("PelviVel.Devices.Param.ComplexType.String");
                    if (param != null && param.AsString == DevTypeID)
                    {
                        source = CreateSource(device);
                        source.Target = NvrBackup;
                        returnVal.JobUserData = BackupUserData;
                    }
                    else
                    {
                        throw new ArgumentException("Invalid device ID specified!");
                    }
                }
                else
                {
                    throw new ArgumentException("Invalid device ID specified!");
                }
            }

            // Context holds the XML serialization of an RCDeviceInfo built from the resolved
            // device.
            XmlSerializer xDevSer = new XmlSerializer(typeof(RCDeviceInfo));
            StringWriter strOut = new StringWriter();
            RCDeviceInfo rcInfo = new RCDeviceInfo(device);
            xDevSer.Serialize(strOut, rcInfo);

            returnVal.Context = strOut.ToString();

            // The backup branch keeps its source with the overridden Target; all other jobs get a
            // fresh source built from the device.
            returnVal.Source = source != null ? source : CreateSource(device);
            returnVal.IsPersistent = true;
            returnVal.IsPersistentSpecified = true;

            returnVal.Schedule = CreateSchedule(schedule);

            returnVal.PostAlarmLength = schedule.PostAlarmLength.TotalSeconds;

            if (schedule.Group != null)
            {
                ZenviTixPartition partition = new ZenviTixPartition();
                partition.Group = schedule.Group.Name;
                // The partition mode is converted by enum member name, so Enum.Parse throws
                // ArgumentException if ZenviTixPartitionMode has no member with the same name as
                // the group's mode.
                partition.OperationMode = (ZenviTixPartitionMode)Enum.Parse(typeof(ZenviTixPartitionMode), schedule.Group.OperationMode.ToString());
                returnVal.Partition = partition;
            }

            // The Specified flags are set only for positive lengths, so a zero pre- or post-alarm
            // length is marked as not specified; ConvertScheduledJob reads these lengths back only
            // when their flag is set.
            if (returnVal.PostAlarmLength > 0)
            {
                returnVal.PostAlarmLengthSpecified = true;
            }

            returnVal.PreAlarmLength = schedule.PreAlarmLength.TotalSeconds;

            if (returnVal.PreAlarmLength > 0)
            {
                returnVal.PreAlarmLengthSpecified = true;
            }

            returnVal.EventDeviceID = schedule.EventDeviceID;
            returnVal.EventTypes = schedule.EventTypes;

            // This runs after the backup branch, so any job with an EventDeviceID ends up tagged
            // EventRecUserData. A camera job without one keeps a null JobUserData, which
            // ConvertRecording treats as a Block recording.
            if (!string.IsNullOrEmpty(schedule.EventDeviceID))
            {
                returnVal.JobUserData = EventRecUserData;
            }

            return returnVal;
        }

        #endregion

        #region Instance methods

        /// <summary>Constructor for ZenviTixDevice</summary>
        /// <param name="device">Device definition</param>
        public ZenviTixDevice(RCDevice device) : base(device)
        {
            m_nvrServer = new ZenviTixServer();
            m_nvrServer.Url = string.Format("http://{0}:{1}/{2}", NetworkAddress, DefaultPort, NvrServiceName);

            ZenviTixLibrary libSvc = new ZenviTixLibrary();
            // The recording service wraps the library service, while config, backup and statistics
            // each receive this device and the shared server client.
            ZenviTixRecSvc recSvc = new ZenviTixRecSvc(libSvc);
            ZenviTixConfigSvc configSvc = new ZenviTixConfigSvc(this, m_nvrServer);
            ZenviTixBackupSvc backupSvc = new ZenviTixBackupSvc(this, m_nvrServer);
            ZenviTixStatisticsSvc statsSvc = new ZenviTixStatisticsSvc(this, m_nvrServer);

            // CheckNVRStatus later looks up IRCRecordService and casts the result to
            // ZenviTixRecSvc, so the recording service registered here must be that type.
            RegisterService(libSvc);
            RegisterService(recSvc);
            RegisterService(configSvc);
            RegisterService(backupSvc);
            RegisterService(statsSvc);

            // The config URL param points clients to a local configuration control for this
            // device.
            RCParam configUrlParam = new RCParam("PelviVel.Devices.Param.ConfigUrl.String",
		                            string.Format("local://JaldeMex.CCTV.UI.ZenviTixConfigCtrl"));
            SetParam(configUrlParam);
            // The keepalive period comes from the SchedulerResolution param, with DISK_CHK_TIME
            // (20000 ms) as the fallback, and is passed on as whole milliseconds.
            TimeSpan checkTimeSpan = DefVal("PelviVel.Recording.Param.SchedulerResolution.TimeSpan", TimeSpan.FromMilliseconds(DISK_CHK_TIME)).AsTimeSpan;
            StartKeepaliveCheck((int)checkTimeSpan.TotalMilliseconds);
        }

        /// <summary>
        /// Reading liveness runs the full status check, which can raise events and neutralize
        /// schedules as side effects.
        /// </summary>
        protected internal override bool IsDeviceAlive
        {
            get
            {
                return CheckNVRStatus();
            }
        }

        /// <summary>
        /// Reconnecting just runs the same status check; success means the server answered a poll
        /// without an exception being thrown.
        /// </summary>
        protected internal override bool DoDeviceReconnect()
        {
            return CheckNVRStatus();
        }

        /// <summary>
        /// Returns false as soon as any step throws, including a failed poll or a missing recording
        /// service, and true otherwise. Events raised before the exception stay raised.
        /// </summary>
        private bool CheckNVRStatus()
        {
            try
            {
                LOG.DEBUG(true, "Polling for NVR Alarms");
                // The cookie is updated in place by the poll and reused on the next check.
                ZenviTixEvent[] evts = NvrServer.PollEvents(ref m_eventCookie);
                ZenviTixRecSvc recSvc = GetService(typeof(IRCRecordService)) as ZenviTixRecSvc;

                foreach (ZenviTixEvent evt in evts)
                {
                    RCEvent rcEvt = null;
                    switch (evt.EventType)
                    {
                        // A critical-disk event from the server keeps its partition and directory
                        // as params, and the job cache is flushed before the event is raised.
                        case "PelviVel.Recording.Event.DiskSpaceCritical":
                            rcEvt = new RCEvent(
                                evt.EventID,
                                new RCTimestamp(evt.UtcTimestamp, TimeSpan.Zero),
                                evt.EventType,
                                DeviceFriendlyName,
                                "UnknownSource",
                                "UnknownUsername",
                                DeviceID,
                                new RCParam("PelviVel.Recording.Event.Param.PartitionInfo.String", evt.Source),
                                new RCParam("PelviVel.Recording.Event.Param.DiskEventDir.String", evt.Location)
                                );
                            recSvc.DirtyJobsCache(); //Flush the job cache so that we clear any records for pending jobs
                            break;
                        // deliver the NVR started as a device event, so that clients can update the URL to his service if needed
                        case "PelviVel.Event.ServerStarted":
                            // rcEvt stays null in this case, so only the DeviceUpdated device
                            // event is raised and nothing further happens for this server event.
                            RaiseDeviceEvent("PelviVel.Devices.Event.DeviceUpdated");
                            break;
                        default:
                            // Any other server event is forwarded with its ID, type and timestamp
                            // and no extra params.
                            rcEvt = new RCEvent(evt.EventID, new RCTimestamp(evt.UtcTimestamp, TimeSpan.Zero),
                                    evt.EventType, DeviceFriendlyName, "UnknownLocation", "UnknownUsername", DeviceID);
                            break;
                    }

                    if (rcEvt != null)
                    {
                        RaiseEvent(rcEvt);
                    }
                }

                LOG.DEBUG(true, "Checking Disk Space");
                // Free bytes become whole MB by integer division, e.g. 1610612736 / 1048576 = 1536
                // MB.
                Int64 diskFreespace = -1;
                diskFreespace = (Int64)recSvc.AvailableDiskSpace;
                diskFreespace /= MB_DIV;

                if (diskFreespace > -1)
                {
                    // Thresholds are in MB, with fallbacks of 1024 and 256. Critical is checked
                    // first, so with the defaults 200 MB raises only the critical event, 800 MB
                    // raises the low event, and 1536 MB raises nothing. The warning repeats on
                    // every check while the condition holds.
                    Int64 diskLowThreshold = DefVal("PelviVel.Recording.Param.LowDiskSpaceLevel.Integer", GB_LEN).AsInt64;
                    Int64 diskCriticalThreashold = DefVal("PelviVel.Recording.Param.CriticalDiskSpaceLevel.Integer", QGB_LEN).AsInt64;

                    LOG.DEBUG(true, "Recording directory has {0}MB left before low level", (diskFreespace - diskLowThreshold));
                    LOG.DEBUG(true, "Recording directory has {0}MB left before critical level", (diskFreespace - diskCriticalThreashold));
                    
                    if (diskFreespace <= diskCriticalThreashold)
                    {
                        LOG.WARN(true, "Disk space is below critical level: {0} <= {1}", diskFreespace, diskCriticalThreashold);

                        RCEvent evt = new RCEvent("PelviVel.Recording.Event.DiskSpaceCritical", DeviceFriendlyName, FullName,
                                                    Username, DeviceID,
                                                    new RCParam("PelviVel.Recording.Event.Param.FreeDiskBytes.Integer", diskFreespace),
                                                    new RCParam("PelviVel.Recording.Event.Param.DiskEventLevel.Integer", diskCriticalThreashold));

                        RaiseEvent(evt);

                        // Every listed schedule is rewritten, not only those for a particular
                        // source.
                        RCDevScheduleInfo[] schedules = recSvc.ListSchedules();

                        //
                        //  neutralize schedules (disables them) by setting schedule to now to max,
                        //    you can't delete until streams clean them, also cannot set empty time
                        //    spans to block.  duration 0 may work, but this is the safest.

                        RCSchedule emptySched = new RCSchedule(DateTime.MaxValue, DateTime.MaxValue, null);
                        RCDevSchedule devSchedule;

                        for (int i = 0; i < schedules.Length; ++i)
                        {
                            // Only each schedule's loop duration and device ID are carried into
                            // the replacement; its timing becomes the MaxValue-to-MaxValue
                            // schedule with no periods, and it keeps its existing ScheduleID.
                            devSchedule = new RCDevSchedule(emptySched, schedules[i].Schedule.LoopDuration, schedules[i].Schedule.DeviceID);
                            recSvc.UpdateSchedule(schedules[i].ScheduleID, devSchedule);
                        }
                    }
                    else if (diskFreespace <= diskLowThreshold)
                    {
                        LOG.WARN(true, "Disk space is below low level: {0}MB <= {1}MB", diskFreespace, diskLowThreshold);
                        RCEvent evt = new RCEvent("PelviVel.Recording.Event.DiskSpaceLow", DeviceFriendlyName, FullName,
                                                    Username, DeviceID,
                                                    new RCParam("PelviVel.Recording.Event.Param.FreeDiskBytes.Integer", diskFreespace),
                                                    new RCParam("PelviVel.Recording.Event.Param.DiskEventLevel.Integer", diskLowThreshold));

                        RaiseEvent(evt);
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        //================================================
        internal void RaiseDeviceEvent(string eventType, params RCParam[] eventParams)
        {
            // The device looks itself up by DeviceID so it can add its DeviceID and FullName
            // params ahead of any caller params.
            RCDevice device = GetRCDevice(DeviceID);
            ParamList paramList = new ParamList();
            paramList.Add(new RCParam("PelviVel.Devices.Event.Param.DeviceID.String", device.DeviceID));
            paramList.Add(new RCParam("PelviVel.Devices.Event.Param.DeviceName.String", device.FullName));
            // A caller can explicitly pass null for the params array, so it is checked before
            // adding.
            if (eventParams != null)
            {
                paramList.AddRange(eventParams);
            }
            RCEvent devEvent = new RCEvent(eventType, DeviceFriendlyName, "UnknownLocation", "UnknownUsername", DeviceID, paramList.ToArray());
            RaiseEvent(devEvent);
        }

        internal ZenviTixServer NvrServer
        {
            get { return m_nvrServer; }
        }

        protected override void Dispose(bool isDisposing)
        {
            try
            {
            }
            finally
            {
                base.Dispose(isDisposing);
            }
        }

        /// <summary>
        /// Converts a ZenviTixRec to an RCDevRec
        /// </summary>
        /// <param name="nvrRec">ZenviTixRec to convert</param>
        /// <returns>The converted RCDevRec</returns>
        internal RCDevRec ConvertRecording(ZenviTixRec nvrRec)
        {
            try
            {
                // Spot recordings get no job ID. Event recordings and every other tag, including
                // null and BackupUserData, carry the job's ID; any unrecognized tag is classed as
                // Block.
                string jobID = null;
                RCSchedType recType;

                //Given the service and the job, determine what RCSchedule type this recording was made for
                switch (nvrRec.JobUserData)
                {
                    case SpotRecUserData:
                        recType = RCSchedType.Spot;
                        break;
                    case EventRecUserData:
                        recType = RCSchedType.Event;
                        jobID = nvrRec.JobID;
                        break;
                    default:
                        recType = RCSchedType.Block;
                        jobID = nvrRec.JobID;
                        break;
                }

                // The framework recording ID is DeviceID + RecID, e.g. DeviceID "D1" and RecID
                // "42" give "D142", and TryGetRealRecID strips the prefix again. The last flag is
                // true for recordings that are not archived.
                return new RCDevRec(nvrRec.StartUtc, nvrRec.EndUtc, GetRCDevice(nvrRec.SourceUserData),
                    DeviceID + nvrRec.RecID, DeviceID, jobID, true, !nvrRec.IsArchived, recType);
            }
            catch (Exception e)
            {
                // Any failure, for example while resolving the source device, is logged and
                // returns null, so callers must handle a null recording.
                LOG.WARN(true, "Unable to convert recording from Recorder {0}\n{1}", FullName, e);
                return null;
            }
        }

        /// <summary>
        /// Converts a ZenviTixRecTag to a RCRecTag
        /// </summary>
        /// <param name="nvrTag">ZenviTixTag to convert</param>
        /// <returns>RCRecTag representing the ZenviTixTag</returns>
        internal RCRecTag ConvertTag(ZenviTixTag nvrTag)
        {
            try
            {
                RCRecTagDataBase tagData = null;
                // RecEvent and RecGap tags get typed data copied from their info objects; any
                // other category falls through with tagData left null and keeps the raw Data
                // string.
                switch (nvrTag.Category)
                {
                    case "RecEvent":
                        RCRecTagEventInfo evt = new RCRecTagEventInfo();
                        ZenviTixTagEventInfo evtInfo = nvrTag.EventTagInfo;
                        evt.EventTime = evtInfo.EventTime;
                        evt.EventType = evtInfo.EventType;
                        evt.PostAlarmLength = evtInfo.PostAlarmLength;
                        evt.PreAlarmLength = evtInfo.PreAlarmLength;
                        evt.TagVersion = evtInfo.TagDataVersion;

                        if (evtInfo.EventParameters != null)
                        {
                            for (int i = 0; i < evtInfo.EventParameters.Length; ++i)
                            {
                                // Each stored name/value pair is rebuilt into a typed RCParam by
                                // FromStringPair.
                                RCParam param = RCParam.FromStringPair(evtInfo.EventParameters[i].Name, evtInfo.EventParameters[i].Value);
                                evt.EventParameters.Add(param);
                            }
                        }
                        tagData = evt;
                        break;
                    case "RecGap":
                        RCRecTagGapInfo gap = new RCRecTagGapInfo();
                        ZenviTixTagGapInfo gapInfo = nvrTag.GapTagInfo;
                        gap.TagVersion = gapInfo.TagDataVersion;
                        gap.GapStartTime = gapInfo.GapStartTime;
                        gap.GapEndTime = gapInfo.GapEndTime;
                        tagData = gap;
                        break;
                    default:
                        break;
                }

                // ConvertRecording returns null on failure, so a tag can end up attached to a null
                // recording rather than being rejected.
                RCDevRec rec = ConvertRecording(nvrTag.Recording);
                if (tagData == null)
                {
                    return new RCRecTag(nvrTag.TimestampUtc, nvrTag.CreatedUtc, null, nvrTag.Category, nvrTag.Data,
                                        rec, true);
                }
                else
                {
                    return new RCRecTag(nvrTag.TimestampUtc, nvrTag.CreatedUtc, null, nvrTag.Category, tagData,
                                        rec, true);
                }
            }
            catch (Exception e)
            {
                // A failure such as a RecEvent tag with no EventTagInfo is logged and returns
                // null.
                LOG.WARN(true, "Unable to convert recording tag from Recorder {0}\n{1}", FullName, e);
                return null;
            }
        }

        /// <summary>
        /// Formats a ZenviTix UserData query from an array of DeviceIDs
        /// </summary>
        /// <param name="deviceIDs">Array of DeviceIDs to query for</param>
        /// <returns>Formatted UserdataQuery that matches any of the provided DeviceIDs</returns>
        private string FormatUserDataQuery(string[] deviceIDs)
        {
            // With no IDs there is no filter, and ConvertRecQuery leaves UserDataQuery null.
            if (deviceIDs == null || deviceIDs.Length == 0)
            {
                return null;
            }

            // Builds a regex alternation of escaped IDs, e.g. ["a.b", "c"] gives "a\.b|c", so any
            // listed DeviceID matches a source's user data.
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.Append(Regex.Escape(deviceIDs[0]));
            for(int i = 1; i < deviceIDs.Length; ++i)
            {
                queryBuilder.Append('|');
                queryBuilder.Append(Regex.Escape(deviceIDs[i]));
            }

            Regex queryRegex = new Regex(queryBuilder.ToString());
            return queryBuilder.ToString();
        }

        /// <summary>
        /// COnverts a zenviTixPlayback to an RCDevPlayback
        /// </summary>
        /// <param name="nvrPlay">ZenviTixPlayback to convert</param>
        /// <param name="svcParams">Array of extra RCParams relevant to the playback, such as a viewport ID</param>
        /// <returns>RCDevPlayback corresponding to the ZenviTixPlayback</returns>
        internal RCDevPlayback ConvertPlayback(ZenviTixPlayback nvrPlay, RCParam[] svcParams)
        {
            // Builds an RTSP-over-TCP path to the server's playback port, e.g. Target "3" ends the
            // path with "/video/source3".
            string transform = string.Format("/mediastream/RTSP/TCP/{0}:{1}/video/source{2}",
                NetworkAddress, nvrPlay.RtspPort, nvrPlay.Target);

            // Server params are converted first, and caller params are added only when no param of
            // the same name exists, so a server username or password takes precedence over a
            // same-named caller param.
            ParamList paramList = ConvertNvrParams(nvrPlay.Params);
            foreach (RCParam svcParam in svcParams) 
            {
                if (!paramList.Contains(svcParam.FullName))
                {
                    paramList.Add(svcParam);
                }
            }

            return new RCDevPlayback(ConvertRecording(nvrPlay.Recording), transform, 
                                       nvrPlay.PlayID, paramList.ToArray());
        }

        /// <summary>
        /// Converts an RCRecTagQuery to a ZenviTixTagQuery
        /// </summary>
        /// <param name="query">RCRecTagQuery to convert</param>
        /// <returns>ZenviTixTagQuery corresponding to the provided query</returns>
        internal ZenviTixTagQuery ConvertTagQuery(RCRecTagQuery query)
        {
            ZenviTixTagQuery tagQuery = new ZenviTixTagQuery();
            tagQuery.CategoryQuery = query.TagType;
            // Both range bounds are always flagged as specified, so every tag query is limited to
            // the given time range.
            tagQuery.RangeStartUtc = query.StartUTC;
            tagQuery.RangeStartUtcSpecified = true;
            tagQuery.RangeEndUtc = query.EndUTC;
            tagQuery.RangeEndUtcSpecified = true;

            string realRecID = null;
            // A recording ID from this device has its DeviceID prefix stripped. A null ID or one
            // without this prefix sends the query with no recording ID list.
            if (query.RecID != null && TryGetRealRecID(query.RecID, out realRecID))
            {
                tagQuery.RecIDs = new string[] {realRecID};
            }
            else
            {
                tagQuery.RecIDs = null;
            }

            return tagQuery;
        }

        /// <summary>
        /// Converts an RCDevRecQuery to a ZenviTixRecQuery
        /// </summary>
        /// <param name="query">RCDevRecQuery to convert</param>
        /// <param name="deviceIDs">Array of DeviceIDs to query for</param>
        /// <returns>ZenviTixRecQuery corresponding to the arguments provided</returns>
        internal ZenviTixRecQuery ConvertRecQuery(RCDevRecQuery query, string[]deviceIDs)
        {
            // Both time bounds are always flagged as specified, and the device list becomes a
            // regex over source user data.
            ZenviTixRecQuery recQuery = new ZenviTixRecQuery();
            recQuery.StartUtcSpecified = true;
            recQuery.StartUtc = query.StartUtc; 
            recQuery.EndUtcSpecified = true;
            recQuery.EndUtc = query.EndUtc;
            recQuery.UserDataQuery = FormatUserDataQuery(deviceIDs);

            return recQuery;
        }

        /// <summary>
        /// Reverses the prefix added by ConvertRecording, e.g. with DeviceID "D1", "D142" gives
        /// "42". Null, empty or foreign IDs return false with realRecID null.
        /// </summary>
        internal bool TryGetRealRecID(string recID, out string realRecID)
        {
            realRecID = null;
            if (string.IsNullOrEmpty(recID) || !recID.StartsWith(DeviceID))
            {
                return false;
            }

            realRecID = recID.Substring(DeviceID.Length);
            return true;
        }
        
        /// <summary>
        /// Converts a ZenviTixJob to an RCDevScheduleInfo
        /// </summary>
        /// <param name="job">ZenviTixJob to convert</param>
        /// <returns>RCDevScheduleInfo corresponding to the provided job</returns>
        internal RCDevScheduleInfo ConvertScheduledJob(ZenviTixJob job)
        {
            // Jobs without a schedule and spot jobs return null, so callers listing schedules must
            // skip null results.
            if (job.JobSpec.Schedule == null || job.JobSpec.JobUserData == SpotRecUserData)
            {
                return null;
            }
            List<RCSchedule.Period> rcSchedPeriodList = new List<RCSchedule.Period>();
            if (job.JobSpec.Schedule.Periods != null)
            {
                foreach (ZenviTixSchedulePeriod period in job.JobSpec.Schedule.Periods)
                {
                    // Hours are converted back to TimeSpans, reversing CreateSchedule, e.g. 8.5
                    // becomes 08:30.
                    rcSchedPeriodList.Add(new RCSchedule.Period(TimeSpan.FromHours(period.StartHourUtc),
                                                                TimeSpan.FromHours(period.DurationHours)));
                }
            }

            RCSchedule rcSched = new RCSchedule(job.JobSpec.Schedule.StartUtc, job.JobSpec.Schedule.EndUtc,
                                                        rcSchedPeriodList.ToArray());

            // The source's SourceUserData, which CreateSource set to the DeviceID, becomes the
            // schedule's device.
            RCDevSchedule devSchedule = new RCDevSchedule(rcSched, TimeSpan.FromHours(job.JobSpec.Schedule.LoopDuration), job.JobSpec.Source.SourceUserData);

            devSchedule.TimeZoneID = job.JobSpec.Schedule.TimeZoneID;
            devSchedule.EventDeviceID = job.JobSpec.EventDeviceID;
            devSchedule.EventTypes = job.JobSpec.EventTypes;

            // Pre- and post-alarm lengths are restored only when flagged as specified, which
            // CreateJobSpec does only for positive values.
            if (job.JobSpec.PreAlarmLengthSpecified)
            {
                devSchedule.PreAlarmLength = TimeSpan.FromSeconds(job.JobSpec.PreAlarmLength);
            }
            if (job.JobSpec.PostAlarmLengthSpecified)
            {
                devSchedule.PostAlarmLength = TimeSpan.FromSeconds(job.JobSpec.PostAlarmLength);
            }

            if (job.JobSpec.Partition != null)
            {
                // The partition mode is mapped back by enum name, so RCRecMode needs a member with
                // the same name or Enum.Parse throws.
                RCRecGroup group = new RCRecGroup(job.JobSpec.Partition.Group, (RCRecMode)Enum.Parse(typeof(RCRecMode), job.JobSpec.Partition.OperationMode.ToString()));
                devSchedule.Group = group;
            }

            if (job.JobSpec.JobUserData == BackupUserData)
            {
                // An unspecified backup duration becomes TimeSpan.MaxValue, and an unspecified
                // overwrite flag becomes false.
                devSchedule.BackupDuration = job.JobSpec.BackupDurationSpecified ? TimeSpan.FromHours(job.JobSpec.BackupDuration) : TimeSpan.MaxValue;
                devSchedule.BackupRecordingList = job.JobSpec.RecordingBackupList;
                devSchedule.OverwriteExistingBackups = job.JobSpec.BackupOverwriteSpecified ? job.JobSpec.BackupOverwrite : false;
                devSchedule.BackupProgress = job.BackupProgressID;
            }
            else if(job.RecID != null)
            {
                // A non-backup job with a recording gets the same DeviceID-prefixed ID that
                // ConvertRecording produces.
                devSchedule.RecordingID = DeviceID + job.RecID;
            }

            return new RCDevScheduleInfo(job.JobID, DeviceID, devSchedule, true);
        }
        #endregion

        #region IRCServerEventSink Members

        protected override IRCServerEventSink GetEventSink()
        {
            // The device itself is returned as its event sink, so the HandledEvents and SendEvent
            // members below are what receive events.
            return this;
        }

        string[] IRCServerEventSink.HandledEvents
        {
            get
            {
                // A new array is built on every read and lists the five event types this sink
                // accepts.
                return new string[] 
                {
                    "PelviVel.Devices.Event.MotionDetection",
                    "PelviVel.Devices.Event.TriggerAlarm",
                    "PelviVel.Devices.Event.VideoLost",
                    "PelviVel.Devices.Event.VideoRestored",
                    "PelviVel.Event.CustomEvent"
                };
            }
        }

        void IRCServerEventSink.SendEvent(RCEvent evt)
        {
            // Any failure while copying params or signalling the server is swallowed, so sending
            // an event never throws to the caller.
            try
            {
                List<ZenviTixParam> evtParams = new List<ZenviTixParam>();
                // Each event param is sent as its full name plus its serialized value, in index
                // order.
                for (int i = 0; i < evt.Count; ++i)
                {
                    ZenviTixParam newParam = new ZenviTixParam();
                    newParam.Name = ((RCParamObject)evt)[i].FullName;
                    newParam.Value = ((RCParamObject)evt)[i].SerializeValue();

                    evtParams.Add(newParam);
                }

                NvrServer.SignalEvent(evt.ResourceID, evt.EventType, evtParams.ToArray());
            }
            catch
            {
            }
        }

        #endregion
    }
}
