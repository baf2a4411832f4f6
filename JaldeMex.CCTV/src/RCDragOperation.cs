using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace JaldeMex.CCTV
{
    /// <summary>
    /// A drag target object contains information about what is being dragged
    /// and how it should behave on its helper/owner object.
    /// </summary>
    [Serializable]
    public struct RCDragTarget
    {
        /// <summary>
        /// If not null, indicates the associated container ID of the dragging DeviceID
        /// null if the device is to be dragged that has not been associated with a container
        /// Note: You can not associate a device with a container unless you are m_dragOp == Live
        /// </summary>
        public string ContainerID;

        /// <summary>
        /// If not null, indicates the device to drag onto the receiving target
        /// If null then RecID is required to be present and to drag a recording
        /// </summary>
        public string DeviceID;

        /// <summary>
        /// This value is only valid if RecID is valid.  Indicates the ID of the
        /// recorder which created the RecID.  If this is same as ContainerID, then
        /// we are creating a playback from TheContainer object.  Otherwise, we are
        /// creating a playback thru the remote RecorderID.
        /// </summary>
        public string RecorderID;

        /// <summary>
        /// If not null, the associated recording with which to drag onto the
        /// target.  RecorderID must also be present if this ID is non-null.
        /// We do not keep track of recording ID's as GUIDs so if we are not
        /// accessing the device through a recorder then we create the playback
        /// through RecorderID.  If we are accessin the device through a recorder
        /// then RecorderID is required to be null and the playback is created
        /// through TheContainer object.
        /// </summary>
        public string RecID;

        /// <summary>
        /// This property only matters if the drag target is recorded content (or both
        /// recorded and live).  In this case, it will start playback at a spefic time
        /// and play in reverse from there.  If both this time and StartUTC/EndUTC are
        /// specified, it will playback at PlayTime at BOTH the device AND recorder
        /// level to within bounds of StartUTC and EndUTC.
        /// </summary>
        public DateTime PlayTime;

        /// <summary>
        /// This property only matters if the drag target is recorded content (or both
        /// recorded and live).  In this case, it will start playback over a spefic
        /// period of time and playback from StartUTC until EndUTC.  If both this
        /// time and PlayTime are specified, it will playback at PlayTime at BOTH
        /// the device AND recorder level to within bounds of StartUTC and EndUTC.
        /// </summary>
        public DateTime StartUTC, EndUTC;

        /// <summary>
        /// Drag target constructor for live content
        /// </summary>
        /// <param name="containerID">Required to be non-null for live content</param>
        /// <param name="deviceID">Required to be non-null for live content</param>
        public RCDragTarget(string containerID, string deviceID, string recorderID, string recID)
        {
            this.ContainerID = containerID;
            this.DeviceID = deviceID;
            this.RecID = recID;
            this.RecorderID = recorderID;

            // A PlayTime of MinValue means no specific playback point. A range of MinValue to
            // MaxValue means no time bounds.
            this.PlayTime = DateTime.MinValue;
            this.StartUTC = DateTime.MinValue;
            // An EndUTC of MaxValue sorts ahead of every recording target in AddTarget.
            this.EndUTC = DateTime.MaxValue;

        }

        /// <summary>
        /// Drag target constructor for playback content
        /// </summary>
        /// <param name="containerID">Required to be non-null for playback content</param>
        /// <param name="deviceID">Non-null if dragging from a device in a container</param>
        /// <param name="recorderID">Required to be non-null for playback content</param>
        /// <param name="recID">Required to be non-null for playback content</param>
        /// <param name="playbackTime">Required to be non-min for playback content</param>
        public RCDragTarget(string containerID, string deviceID, string recorderID, string recID, DateTime playbackTime)
        {
            this.ContainerID = containerID;
            this.DeviceID = deviceID;
            this.RecID = recID;
            this.RecorderID = recorderID;

            this.PlayTime = playbackTime;
            this.StartUTC = DateTime.MinValue;
            this.EndUTC = DateTime.MaxValue;
        }

        /// <summary>
        /// Drag target constructor for live devices
        /// </summary>
        /// <param name="dev">The RC device to associate this live content with</param>
        public RCDragTarget(RCDevice dev)
        {
            if (dev == null)
            {
                // ArgumentException is thrown here, not ArgumentNullException.
                throw new System.ArgumentException("RCDevice can not be null!");
            }
            this.DeviceID = dev.DeviceID;
            this.ContainerID = dev.ContainerID;
            // Empty strings are used here instead of null. The string.IsNullOrEmpty checks in
            // RCDragOperation treat both the same, so this target counts as having no recording.
            this.RecID = string.Empty;
            this.RecorderID = string.Empty;
            this.PlayTime = DateTime.MinValue;
            this.StartUTC = DateTime.MinValue;
            this.EndUTC = DateTime.MaxValue;
        }

        /// <summary>
        /// Drag target constructor for playback of devices
        /// </summary>
        /// <param name="dev">The RC Device to associate this playback with</param>
        /// <param name="playbackTime">The specific point in time to playback</param>
        public RCDragTarget(RCDevice dev, DateTime playbackTime)
        {
            if (dev == null) { throw new System.ArgumentException("RCDevice can not be null!"); }
            this.DeviceID = dev.DeviceID;
            this.ContainerID = dev.ContainerID;
            this.RecID = string.Empty;
            this.RecorderID = string.Empty;

            this.PlayTime = playbackTime;
            this.StartUTC = DateTime.MinValue;
            this.EndUTC = DateTime.MaxValue;
        }

        /// <summary>
        /// Drag target drag operation for a recording
        /// </summary>
        /// <param name="rec">The RCDevRec object to target</param>
        public RCDragTarget(RCDevRec rec)
        {
            if (rec == null) { throw new System.ArgumentException("RCDevRec can not be null!"); }

            this.RecID = rec.RecID;
            this.RecorderID = rec.RecorderID;
            // rec.Device is dereferenced without a check, so a recording without a device throws
            // here.
            this.DeviceID = rec.Device.DeviceID;
            this.ContainerID = rec.Device.ContainerID;

            this.PlayTime = DateTime.MinValue;
            // The range is copied from the recording, so AddTarget ranks recordings that end later
            // ahead of those that end earlier.
            this.StartUTC = rec.StartUtc;
            this.EndUTC = rec.EndUtc;
        }

        /// <summary>
        /// Drag target drag operation for a recording
        /// </summary>
        /// <param name="rec">The RCDevRec object to target</param>
        /// <param name="playbackTime">The specific point in time to playback</param>
        public RCDragTarget(RCDevRec rec, DateTime playbackTime)
        {
            if (rec == null) { throw new System.ArgumentException("RCDevRec can not be null!"); }

            this.RecID = rec.RecID;
            this.RecorderID = rec.RecorderID;
            this.DeviceID = rec.Device.DeviceID;
            this.ContainerID = rec.Device.ContainerID;

            this.PlayTime = playbackTime;
            this.StartUTC = rec.StartUtc;
            this.EndUTC = rec.EndUtc;
        }
    }

    /// <summary>
    /// A drag operation is for drag operations that either begin with a 
    /// given RCDevice and chosen playback time, with no preference as to what
    /// is dragged onto the target OR an explicit drag operation start device,
    /// device playback time, recorder and recording ID to employ against the target.
    /// 
    /// This is a pretty public class and should be able to serialize pretty cheaply
    /// </summary>
    [Serializable]
    public class RCDragOperation : RCObject
    {
        public enum DragOp
        {
            Live,
            Playback,
            None
        }

        /// <summary>
        /// The default is Live, the enum's first member. An operation built with the parameterless
        /// constructor is therefore live until Operation is set.
        /// </summary>
        private DragOp m_dragOp;
        
        /// <summary>
        /// Indicates the mode of playback we are being requested as; live, recorded or unknown
        /// </summary>
        public DragOp Operation
        {
            get { return m_dragOp; }
            set { m_dragOp = value; }
        }

        /// <summary>
        /// If we are doing a drag & drop of a recording, this list has the the
        /// specific targets to request playback of in the order of importance.
        /// Where the first element is the recording with the most relevance,
        /// the last element is the recording with the least relevance.
        /// </summary>
        private List<RCDragTarget> m_targets = new List<RCDragTarget>();
        public RCDragTarget[] Targets 
        { 
            // A new array is returned on each read, so changing it does not alter the list.
            get { return m_targets.ToArray(); } 
            // Assigning Targets skips AddTarget, so neither the order nor the device-or-recording
            // check is applied. A null value throws from the List constructor.
            set { m_targets = new List<RCDragTarget>(value); } 
        }

        /// <summary>
        /// Default constructor for serialize, do not use
        /// </summary>
        public RCDragOperation() { }

        /// <summary>
        /// Constructor for live or playback with no drag targets specified
        /// </summary>
        /// <param name="op">The drag operation mode to use</param>
        public RCDragOperation(DragOp op)
        {
            m_dragOp = op;
        }

        /// <summary>
        /// Add a target to the target list; the list is kept sorted by
        /// descending end time.
        /// </summary>
        /// <param name="target"></param>
        public void AddTarget(RCDragTarget target)
        {
            // A target must name a device, a recording, or both.
            if (String.IsNullOrEmpty(target.DeviceID) && String.IsNullOrEmpty(target.RecID))
            {
                throw new ArgumentException("Drag target needs atleast a device ID or recording ID");
            }

            // Add the target to the list
            m_targets.Add(target);

            // Sort the targets in the proper list
            m_targets.Sort(delegate (RCDragTarget target1, RCDragTarget target2) {
                // The arguments are swapped, so the order is by descending EndUTC. For example,
                // ends of 10:00, MaxValue and 12:00 sort as MaxValue, 12:00, 10:00. List.Sort is
                // not stable, so targets with equal ends can change places on each add.
                return Comparer<DateTime>.Default.Compare(target2.EndUTC, target1.EndUTC);
            });
        }

        /// <summary>
        /// A drag operation can now specify multiple targets to try to play back against; this function
        /// gets a drag target that has a recording address and whose recorder id is the same as the
        /// device's container id. If no such target is found, the first target is returned; if there
        /// are no targets, the call will throw an exception.
        /// </summary>
        /// <returns>The RCDragTarget that is the estimated best way to play a local recording</returns>
        public RCDragTarget GetLocalRecording()
        {
            foreach (RCDragTarget target in m_targets)
            {
                // A target counts as local when it names a recording and its recorder is the
                // container it was dragged from.
                if (!String.IsNullOrEmpty(target.RecID) && target.ContainerID == target.RecorderID)
                    return target;
            }

            // If no target is local, the fallback is the first target in sorted order, which is
            // the one with the latest end. It may have no recording at all.
            if (m_targets.Count > 0)
                return m_targets[0];

            // An empty target list throws a plain Exception, not an argument or operation
            // exception.
            throw new Exception("No suitable recording found!");
        }

        /// <summary>
        /// A drag operation can now specify multiple targets to try to play back against; this function
        /// gets a drag target that has a device id specified or throws an exception.
        /// </summary>
        /// <returns>The RCDragTarget that is the estimated best way to play a device in the container</returns>
        public RCDragTarget GetFirstDevice()
        {
            foreach (RCDragTarget target in m_targets)
            {
                // Because the list is sorted, this returns the device target with the latest end.
                // Live targets, ending at MaxValue, come first.
                if (!String.IsNullOrEmpty(target.DeviceID))
                    return target;
            }
            
            throw new Exception("No device found!");
        }

        /// <summary>
        /// Retrieves a value indicating if the drag operation is specifying we should
        /// play the device targets live
        /// </summary>
        [XmlIgnore]
        public bool IsLive
        {
            // IsLive and IsRecording are computed from Operation and excluded from XML, so only
            // Operation is serialized. For DragOp.None both are false.
            get { return m_dragOp == DragOp.Live; }
        }

        /// <summary>
        /// Retrieves a value indicating if the drag operation is specifying we should
        /// play the device targets from recordings
        /// </summary>
        [XmlIgnore]
        public bool IsRecording
        {
            get { return m_dragOp == DragOp.Playback; }
        }
    }
}
