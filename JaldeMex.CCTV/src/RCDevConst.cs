using System;

namespace JaldeMex.CCTV
{
	//
	///<summary>Constants used by all device interface classes and the devices component</summary>
	//
	public static class RCDevConst
	{
		//
		///<summary>The component name for the devices component</summary>
		//
		public const string ComponentName = "PelviVel.Devices";

		//
		///<summary>The list of device component param names</summary>
		//
		public static class Params
		{
			/// <summary>
			/// Equal to the literal prefix spelled out in each param below; the literals do not use
			/// this root, so changing it leaves them unchanged.
			/// </summary>
			public const string Root = RCConst.NameRoot + "." + "Devices" + "." + "Param";

			///<summary>Param for serial port</summary>
			public const string SerialPort = "PelviVel.Devices.Param.SerialPort.String";

			///<summary>Param for serial port baud rate</summary>
			public const string SerialBaud = "PelviVel.Devices.Param.SerialBaud.Integer";

			///<summary>Param for serial port parity</summary>
			public const string SerialParity = "PelviVel.Devices.Param.SerialParity.String";

			///<summary>Param for serial stop bits</summary>
			public const string SerialStopBits = "PelviVel.Devices.Param.SerialStopBits.String";

			///<summary>Param for serial data bits</summary>
			public const string SerialDataBits = "PelviVel.Devices.Param.SerialDataBits.Integer";

			///<summary>Param for serial SOM</summary>
			public const string SerialSOM = "PelviVel.Devices.Param.SerialDelimiterSOM.String";

			///<summary>Param for serial EOM</summary>
			public const string SerialEOM = "PelviVel.Devices.Param.SerialDelimiterEOM.String";

			///<summary>Param for network adapter address</summary>
			public const string NetworkAddress = "PelviVel.Devices.Param.NetworkAddress.String";

			///<summary>Param for local network port</summary>
			public const string NetworkPort = "PelviVel.Devices.Param.NetworkPort.Integer";
			
			///<summary>Param for local network adapter port (blank for any)</summary>
			public const string LocalPort = "PelviVel.Devices.Param.LocalPort.Integer";

			///<summary>Param for multicast address</summary>
			public const string MulticastAddress = "PelviVel.Devices.Param.MulticastAddress.String";
			
			///<summary>Param for stream transport</summary>
			public const string Transport = "PelviVel.Devices.Param.Transport.String";

			///<summary>Param for stream codec</summary>
			///<remarks>Must be one of "PelviVel.Codecs.*". The possible values could be:
			///PelviVel.Codecs.Mpeg4, PelviVel.Codecs.Mpeg2, etc.</remarks>
			public const string Codec = "PelviVel.Devices.Param.Codec.String";

			///<summary>Param for input id</summary>
			public const string InputID = "PelviVel.Devices.Param.InputID.Integer";

			///<summary>Param for devices index in a list of associated devices</summary>
			public const string Index = "PelviVel.Devices.Param.Index.Integer";

			///<summary>Param for configuration URL (protocol dependent)</summary>
			public const string ConfigUrl = "PelviVel.Devices.Param.ConfigUrl.String";

			///<summary>Param for login name</summary>
			public const string LoginName = "PelviVel.Devices.Param.Username.String";

			///<summary>Param for login password</summary>
			public const string LoginPass = "PelviVel.Devices.Param.Password.String";

			///<summary>Param for camera frame rate</summary>
			public const string SourceFrameRate = "PelviVel.Devices.Param.FrameRate.Integer";

			///<summary>Param for camera bit rate</summary>
			public const string SourceBitRate = "PelviVel.Devices.Param.BitRate.Integer";

			///<summary>Param for camera quality</summary>
			public const string SourceQuality = "PelviVel.Devices.Param.Quality.Integer";

			///<summary>Param for device resolution (i.e. CIF, etc.)</summary>
			public const string SourceResolution = "PelviVel.Devices.Param.Resolution.String";

			///<summary>Param for the key frame period</summary>
			public const string SourceKeyFramePeriod = "PelviVel.Devices.Param.KeyFramePeriod.Integer";

			///<summary>Param for the type id of the complex device</summary>
			public const string ComplexTypeID = "PelviVel.Devices.Param.ComplexType.String";

			///<summary>Param for the friendly type name of the complex device</summary>
			public const string ComplexFriendlyName = "PelviVel.Devices.Param.ComplexFriendlyType.String";

			///<summary>Param for the full name of the container device</summary>
			public const string ContainerFullName = "PelviVel.Devices.Param.ContainerName.String";

			///<summary>Param for the friendly type name of the container device</summary>
			public const string ContainerFriendlyName = "PelviVel.Devices.Param.ContainerType.String";

			/// <summary>
			/// Raw name kept private; the public field adds the payload type through
			/// RCParam.CreateXmlParamName.
			/// </summary>
			private const string PrivPtzProtocolSupported = "PelviVel.Devices.Param.PtzProtocolSupported.Xml";

			/// <summary>
			/// Raw name for the drag operation param; only the derived public name below is
			/// exposed.
			/// </summary>
			private const string PrivAssociatedDragOp = "PelviVel.Devices.Param.AssociatedDragOperation.Xml";

			///<summary>Param for list of supported PTZ units and their address</summary>
			public static readonly string PtzProtocolSupported = RCParam.CreateXmlParamName(PrivPtzProtocolSupported, typeof(RCDevPtzProtocolList));

			///<summary>Param protocol to use - dependant on selected unit. When set it will
			///determine which RCPtzProvider is selected when the right RCSerialConfiguration is given.</summary>
			public const string PtzProtocol = "PelviVel.Devices.Param.PtzProtocol.String";

			///<summary>Param for PTZ camera ptzAddress (to be entered on certain ptz cameras used
			///by some drivers as protocol extension)</summary>
			public const string PtzAddress = "PelviVel.Devices.Param.PtzAddress.Integer";

			///<summary>Param that identifies the PTZ camera associate with this device (can
			///just be another device object that represent the PTZ camera or blank if no
			///PTZ camera available with this device)</summary>
			public const string AssociatedPtzUnit = "PelviVel.Devices.Param.AssociatedPtzUnit.String";

			///<summary>Param that identifies the the camera(s) (0 based index) that can be used
			///to PTZ (if not set means none can)</summary>
			public const string PtzEnabledIndexes = "PelviVel.Devices.Param.PtzEnabledIndexes.StringArray";
			public const string PtzEnabledInputs = PtzEnabledIndexes;

			///<summary>Param that identifies the camera device (on a complex device) that handles
			///the camera associated with this device object</summary>
			public const string AssociatedCamera = "PelviVel.Devices.Param.AssociatedCamera.String";

			///<summary>Param that contains an RCDragOperations that describes what should happen when
			///the user drags video from some other source (i.e. the desktop or camera device in a monitors
			///list) to this device</summary>
			public static readonly string AssociatedDragOperation = RCParam.CreateXmlParamName(PrivAssociatedDragOp,  typeof(JaldeMex.CCTV.RCDragOperation));

			///<summary>Param that identifies the user friendly name for a device</summary>
			public const string DeviceName = "PelviVel.Devices.Param.DeviceName.String";

			///<summary>Param that identifies the user location where a device resides</summary>
			public const string DeviceLocation = "PelviVel.Devices.Param.DeviceLocation.String";

			///<summary>Param that specifies how alarm messages, from three state alarm devices,
			///should be decoded to formulate alarm tags. The meanings of each POSITION are
			///<list type="bullet">
			///<item><description>0 = state 0/1 fired as per normal - if more than two states then
			///only the tags for 0 and 1 are internally cached - the rest are discarded (in addition to
			///all other tags received that match no state</description></item>
			///<item><description>1 = states tags must align to this position - ex. if set to 2 than
			///state alarm 3 is taken from the 3rd position and may identify itself as flipping between
			///states 1 and 2 (in addition to all other tags received that match no state).
			///while all other states are ignored</description></item>
			///</list>
			///<seealso cref="AlarmTag" /></summary>
			public const string AlarmTagFormat = "PelviVel.Devices.Param.AlarmTagFormat.String";

			///<summary>Param that specifies how the position indicatorss passed to
			///RCAlarmDevice.EnableState() should be used</summary>
			public const string ComplexAlarmLogic = "PelviVel.Devices.Param.ComplexAlarmLogic.String";

			///<summary>Param that specifies how alarm messages, from two state or more alarm devices,
			///should be decoded to formulate alarm tags. The characters '0' to '9' are used to
			///identify the alarm messages that represent the initial state 0 to 9. Any other character
			///is ignored. Positional arguments in the EnableState method refer to the position
			///within the tag character string not the first, second, third, tag etc 
			///(ex string '2' = state 0 while '10' = state 1).
			///<seealso cref="AlarmTagFormat" /></summary>
			public const string AlarmTag = "PelviVel.Devices.Param.AlarmTag.String";
			
			///<summary>Param set or return list of ptz preset names configured by the user</summary>
			public const string PresetNames = "PelviVel.Devices.Param.PresetNames.StringArray";

			///<summary>Param set or return list of ptz tour names configured by the user</summary>
			public const string TourNames = "PelviVel.Devices.Param.TourNames.StringArray";

			///<summary>Param that identifies the sub type within the devices type list</summary>
			public const string SubType = "PelviVel.Devices.Param.SubType.String";

			///<summary>Param that identifies if duplicate events are allowed (it normally is not unless the
			///connection is lost and motion state misses the OFF message</summary>
			public const string DuplicateEvent = "PelviVel.Devices.Param.DuplicateEvent.Bool";

			///<summary>Param that indicates if the trigger is already on</summary>
			///<remarks>If this param is true then the current state is State0 otherwise it is State1.</remarks>
			public const string EventState = "PelviVel.Devices.Param.EventState.Bool";

			///<summary>Param that indicates the total number of cameras per device</summary>
			public const string NumberOfCameras = "PelviVel.Devices.Param.NumberOfCameras.Integer";
		}

		//
		///<summary>The list of standard device activity ids</summary>
		//
		public static class Activities
		{
			///<summary>Activities reported as a device progresses in the connection sequence</summary>
			public const string Root = RCDevConst.ComponentName + RCConst.Activities;
			/// <summary>
			/// Each activity reads "PelviVel.Devices.Activities.&lt;Name&gt;", for example
			/// "PelviVel.Devices.Activities.Connected".
			/// </summary>
			public const string Connected = Root + "." + "Connected";
			public const string Connecting = Root + "." + "Connecting";
			public const string Disconnected = Root + "." + "Disconnected";
			public const string FailedToConnect = Root + "." + "FailedToConnect";
			public const string RecordingExport = Root + "." + "RecordingExport";
		}

		//
		///<summary>The list of standard device description ids</summary>
		//
		public static class Descriptions
		{
			///<summary>Devices can set these description to identify how they are used internally by
			///their driver or complex device - you can set the camera's description for example but
			///only if its a component of an RCComplexDevice</summary>
			public const string Root = RCDevConst.ComponentName + RCConst.Descriptions;
			/// <summary>
			/// Expands to "PelviVel.Devices.Descriptions.Encoder".
			/// </summary>
			public const string Encoder = Root + "." + "Encoder";
			public const string Input = Root + "." + "Input";
		}

		//
		///<summary>The list of standard parameter names used in device events</summary>
		//
		public static class EventParams
		{
			///<summary>Event param root for this component</summary>
			public const string Root = RCDevConst.ComponentName + RCConst.EventParams;

			///<summary>Event param for device ID</summary>
			public const string DeviceID = Root + "." + "DeviceID" + "." + "String";

			///<summary>Event param for device name</summary>
			public const string DeviceName = Root + "." + "DeviceName" + "." + "String";
		}

		//
		///<summary>The list of standard event ids</summary>
		//
		public static class Events
		{
			///<summary>RED events for this component</summary>
			public const string Root = RCDevConst.ComponentName + RCConst.Events;

			///<summary>Event ID for device added</summary>
			public const string DeviceAdded = Root + "." + "DeviceAdded";

			///<summary>Event ID for device updated</summary>
			public const string DeviceUpdated = Root + "." + "DeviceUpdated";

			///<summary>Event ID for device removed</summary>
			public const string DeviceRemoved = Root + "." + "DeviceRemoved";

			///<summary>Event ID for device connecting</summary>
			public const string DeviceConnecting = Root + "." + "DeviceConnecting";

			///<summary>Event ID for device connected</summary>
			public const string DeviceConnected = Root + "." + "DeviceConnected";

			///<summary>Event ID for device disconnected</summary>
			public const string DeviceDisconnected = Root + "." + "DeviceDisconnected";

			///<summary>Event ID for motion detection</summary>
			///<remarks>Resource id will be that of the motion device</remarks>
			public const string MotionDetection = Root + "." + "MotionDetection";

			///<summary>Event ID for motion being stopped</summary>
			///<remarks>Resource id will be that of the motion device</remarks>
			public const string MotionStopped = Root + "." + "MotionStopped";

			///<summary>Event ID for alarm being triggered</summary>
			///<remarks>Resource id will be that of the trigger device</remarks>
			public const string TriggerAlarm = Root + "." + "TriggerAlarm";

			///<summary>Event ID for connection failing</summary>
			///<remarks>Resource id will be that of the complex device</remarks>
			public const string ConnectionFailed = Root + "." + "ConnectionFailed";

			///<summary>Event ID for video lost</summary>
			///<remarks>Resource id will be that of the complex device</remarks>
			public const string VideoLost = Root + "." + "VideoLost";

			///<summary>Event ID for video restored</summary>
			///<remarks>Resource id will be that of the complex device</remarks>
			public const string VideoRestored = Root + "." + "VideoRestored";

			///<summary>Event ID for stream lost</summary>
			///<remarks>Resource id will be that of the multicast device</remarks>
			public const string StreamLost = Root + "." + "StreamLost";

			///<summary>Event ID for comms lost
			///<remarks>Resource id will be that of the complex device</remarks></summary>
			public const string CommsLost = Root + "." + "CommsLost";

			///<summary>Event ID for comms restored
			///<remarks>Resource id will be that of the complex device</remarks></summary>
			public const string CommsRestored = Root + "." + "CommsRestored";

			///<summary>Event ID for output updated</summary>
			///<remarks>Resource id will be that of the output device</remarks>
			public const string OutputUpdated = Root + "." + "OutputUpdated";

			///<summary>Event ID for recognition service started</summary>
			///<remarks>Resource id will be that of the recognition device</remarks>
			public const string RecognitionStarted = Root + "." + "RecognitionStarted";

			///<summary>Event ID for recognition service stopped</summary>
			///<remarks>Resource id will be that of the recognition device</remarks>
			public const string RecognitionStopped = Root + "." + "RecognitionStopped";

			///<summary>Event ID for behaviour service started</summary>
			///<remarks>Resource id will be that of the recognition device</remarks>
			public const string BehaviourStarted = Root + "." + "BehaviourStarted";

			///<summary>Event ID for behaviour service stopped</summary>
			///<remarks>Resource id will be that of the recognition device</remarks>
			public const string BehaviourStopped = Root + "." + "BehaviourStopped";

			///<summary>Event ID for recording export complete</summary>
			///<remarks>Resource id will be that of the device</remarks>
			public const string RecordingExported = Root + "." + "RecordingExported";
		}

		//
		///<summary>The list of device component image names</summary>
		//
		public static class Images
		{
			///<summary>RCDevice type images for client side display</summary>
			public const string Root = ComponentName + RCConst.Images;

			///<summary>RCDevice.Internal.Root image for the root node for the devices tree</summary>
			public const string TreeRoot = Root + "." + "TreeRoot";

			///<summary>RCDevice.Internal.Root selected image for the root node for the devices tree</summary>
			public const string TreeRootSelected = Root + "." + "TreeRootSelected";

			///<summary>RCDevice.Internal.Group image for device groups</summary>
			public const string Group = Root + "." + "Group";

			///<summary>RCDevice.Internal.GroupSelected image for the selected device groups</summary>
			public const string GroupSelected = Root + "." + "GroupSelected";

			///<summary>RCDevice.Internal.Camera image for cameras</summary>
			public const string Camera = Root + "." + "Camera";

			///<summary>RCDevice.Internal.CameraSelected image for selected cameras</summary>
			public const string CameraSelected = Root + "." + "CameraSelected";

			///<summary>RCDevice.Internal.CameraCommsLost image for lost camera comms</summary>
			public const string CameraCommsLost = Root + "." + "CameraCommsLost";

			///<summary>RCDevice.Internal.CameraCommsLostSelected image for lost camera comms for selected devices</summary>
			public const string CameraCommsLostSelected = Root + "." + "CameraCommsLostSelected";
			
			///<summary>RCDevice.Internal.Trigger image for triggers</summary>
			public const string Trigger = Root + "." + "Trigger";

			///<summary>RCDevice.Internal.TriggerSelected image for selected triggers</summary>
			public const string TriggerSelected = Root + "." + "TriggerSelected";

			///<summary>RCDevice.Internal.ComplexDevice image for complex device</summary>
			public const string ComplexDevice = Root + "." + "ComplexDevice";

			///<summary>RCDevice.Internal.ComplexDeviceSelected image for selected complex-device</summary>
			public const string ComplexDeviceSelected = Root + "." + "ComplexDevice";

			///<summary>RCDevice.Internal.ComplexDeviceCommsLost image for lost complex-device comms</summary>
			public const string ComplexDeviceCommsLost = Root + "." + "ComplexDeviceCommsLost";

			///<summary>RCDevice.Internal.ComplexDeviceCommsLostSelected image for lost complex-device comms for selected complex-device</summary>
			public const string ComplexDeviceCommsLostSelected = Root + "." + "ComplexDeviceCommsLostSelected";

			///<summary>RCDevice.Internal.Ptz image for pan-tilt-zoom device</summary>
			public const string Ptz = Root + "." + "Ptz";

			///<summary>RCDevice.Internal.PtzSelected image for the selected pan-tilt-zoom devices</summary>
			public const string PtzSelected = Root + "." + "PtzSelected";

			///<summary>RCDevice.Internal.Monitor image for monitors</summary>
			public const string Monitor = Root + "." + "Monitor";

			///<summary>RCDevice.Internal.MonitorSelected image for selected monitors</summary>
			public const string MonitorSelected = Root + "." + "MonitorSelected";

			///<summary>RCDevice.Internal.EventSource image for event source devices</summary>
			public const string EventSource = Root + "." + "EventSource";

			///<summary>RCDevice.Internal.EventSourceSelected for event source devices that are selected</summary>
			public const string EventSourceSelected = Root + "." + "EventSourceSelected";

			///<summary>RCDevice.Internal.Unknown image for unknown device types</summary>
			public const string Unknown = Root + "." + "Unknown";

			///<summary>RCDevice.Internal.UnknownSelected for unknown device types that are selected</summary>
			public const string UnknownSelected = Root + "." + "UnknownSelected";

			///<summary>RCDevice.Internal.Output image for output devices</summary>
			public const string Output = Root + "." + "Output";

			///<summary>RCDevice.Internal.OutputSelected for output devices that are selected</summary>
			public const string OutputSelected = Root + "." + "OutputSelected";

			///<summary>RCDevice.Internal.OutputCommsLost image for output devices with Failed Comms</summary>
			public const string OutputCommsLost = Root + "." + "OutputCommsLost";

			///<summary>RCDevice.Internal.OutputCommsLostSelected for output devices with failed comms that are selected</summary>
			public const string OutputCommsLostSelected = Root + "." + "OutputCommsLostSelected";

			///<summary>RCDevice.Internal.OutputSet image for a set of outputs</summary>
			public const string OutputSet = Root + "." + "OutputSet";

			///<summary>RCDevice.Internal.OutputSetSelected for a set of outputs</summary>
			public const string OutputSetSelected = Root + "." + "OutputSetSelected";
		}

		//
		///<summary>The list of standard perms</summary>
		//
		public static class Perms
		{
			///<summary>Perm root for this component</summary>
			public const string Root = RCDevConst.ComponentName + RCConst.Perms;

			///<summary>Global Perm to required to query the status of a device</summary>
			public const string CanGetDeviceInfo = Root +  "." + "CanGetDeviceInfo";

			///<summary>Global Perm to required to update the parameters of a device</summary>
			public const string CanUpdateDevice = Root + "." + "CanUpdateDevice";

			///<summary>Global Perm to required to query the device list</summary>
			public const string CanQueryDevices = Root + "." + "CanQueryDevices";

			///<summary>Global Perm to required to remove device from the device list</summary>
			public const string CanRemoveDevices = Root + "." + "CanRemoveDevices";

			///<summary>Global Perm to required to add a device to the device list</summary>
			public const string CanAddDevice = Root + "." + "CanAddDevice";

			///<summary>Global Perm to required to query the recordings</summary>
			public const string CanQueryRecordings = Root + "." + "CanQueryRecordings";

			///<summary>Global Perm to required to query the tags associated with a recording</summary>
			public const string CanQueryRecordingTags = Root + "." + "CanQueryRecordingTags";

			///<summary>Global Perm to required create playback sessions</summary>
			public const string CanCreatePlaybacks = Root + "." + "CanCreatePlaybacks";

			///<summary>Global Perm to required export a recording</summary>
			public const string CanExportRecordings = Root + "." + "CanExportRecordings";

			///<summary>Global Perm to required to spot record a device</summary>
			public const string CanSpotRecord = Root + "." + "CanSpotRecord";

			///<summary>Global Perm to required to schedule recordings on a device</summary>
			public const string CanScheduleRecord = Root + "." + "CanScheduleRecord";

			///<summary>Global perm to required to delete a recording</summary>
			public const string CanDeleteRecordings = Root + "." + "CanDeleteRecordings";

			///<summary>Global Perm to required to list all schedules belonging to other entities</summary>
			public const string CanListSchedules = Root + "." + "CanListSchedules";

			///<summary>Global Perm to required to delete schedules</summary>
			///<remarks>Users will automatically get perms to clean their own devices</remarks>
			public const string CanDeleteSchedules = Root + "." + "CanDeleteSchedules";
		}

		//
		///<summary>The list of standard state ids for the device component</summary>
		//
		///	<remarks>Application may define their own state ids as well.</remarks>
		//
		public static class States
		{
			///<summary>Params that are related to the devices actual state</summary>
			public const string Root = RCDevConst.ComponentName + RCConst.States;

			///<summary>The device/state is currently running</summary>
			public const string Running = Root + "." + "Running";

			///<summary>The device is connected to its media transport.
			///<remarks>For PTZ devices this state represents the device connected to a control unit
			///that actually moves</remarks></summary>
			public const string Connected = Root + "." + "Connected";
		}

		//
		///<summary>Values of the PTZ params: the protocol of a camera driven directly
		///(Params.PtzProtocol) and the mark of an input with PTZ (Params.PtzEnabledIndexes)</summary>
		//
		public static class State
		{
			public const string Direct = "direct";
			public const string Enabled = "Enabled";
		}

		//
		///<summary>The list of standard device sub type ids</summary>
		//
		///<remarks>Sub Types allows device like cameras to be sub typed to things specific
		///to a application - ex. an application might only care about an IRCamera
		///sub type of Camera. This should be veiwed as subclass without the memory overhead or 
		///interface breaking.</remarks>
		//
		public static class SubTypes
		{
			///<summary>The root list of standard device type ids</summary>
			public const string Root = ComponentName + RCConst.SubTypes;
			/// <summary>
			/// Sub type names read "PelviVel.Devices.SubType.&lt;Name&gt;".
			/// </summary>
			public const string Unknown = Root + "." + "Unknown";

			///<summary>(NOT CURRENTLY USED) - reserved for a mechanism for distinguishing
			///internal alarm devices from external alarm buttons</summary>
			public const string Alarm = Root + "." + "Alarm";

			///<summary>The generic camera device type without ptz controls (like a network camera)
			///- has inputs (single or multiple cameras) and an optional audio source and
			///slave unit if the camera can be ptz'ed</summary>
			public const string Camera = Root + "." + "Camera";

			///<summary>Standard complex device (generic DVR/NVR).
			///Only "devices known" - has Camera/SubType child devices and PTZ devices (if PTZ)
			///devices, if the unit has an audio input then the device will
			///have an optional audio device in the list of child devices, slave I/O devices
			///will also be children</summary>
			public const string DVR = Root + "." + "DVR";

			///<summary>Standard electronic video recorder like a DVR (or NVR - same is the same)</summary>
			public const string NVR = Root + "." + "NVR";

			///<summary>Standard Encoder valid for PTZ and non-PTZ encoders (has Camera/SubType
			///children as well as PanTiltZoom devices if the unit is actually a PTZ unit on the site</summary>
			public const string Encoder = Root + "." + "Encoder";

			//
			///<summary>The sub type for recognition devices</summary>
			//
			public const string Recognition = Root + "." + "Recognition";

			///<summary>This is the sub type for video wall monitor processors.</summary>
			public const string VideoWall = Root + "." + "VideoWall";

			///<summary>An Gateway is a device that bridges between a complex device and another system</summary>
			public const string Gateway = Root + "." + "Gateway";
		}

		//
		///<summary>Sub type names some drivers use (SubTypes)</summary>
		//
		public static class DevSubTypes
		{
			public const string CAMERA = SubTypes.Camera;
			public const string ENCODER = SubTypes.Encoder;
		}

		//
		///<summary>The list of standard device type ids</summary>
		//
		public static class Types
		{
			///<summary>The root list of standard device type ids</summary>
			public const string Root = ComponentName + RCConst.Types;
			/// <summary>
			/// Type names read "PelviVel.Devices.Type.&lt;Name&gt;", for example
			/// "PelviVel.Devices.Type.Camera".
			/// </summary>
			public const string Unknown = Root + "." + "Unknown";
			public const string Camera = Root + "." + "Camera";
			public const string ComplexDevice = Root + "." + "ComplexDevice";
			public const string Trigger = Root + "." + "Trigger";
			public const string Output = Root + "." + "Output";
			public const string Keyboard = Root + "." + "Keyboard";
			public const string PTZDevice = Root + "." + "PTZDevice";
			public const string Display = Root + "." + "Display";
			public const string EventSource = Root + "." + "EventSource";
			public const string Server = Root + "." + "Server";
			public const string Client = Root + "." + "Client";

			//
			///<summary>The list of standard plural device type names</summary>
			//
			public static class Plurals
			{
				/// <summary>
				/// Plural names append ".Plural", for example
				/// "PelviVel.Devices.Type.Camera.Plural"; Output, Keyboard, Server, Client and
				/// Unknown have none.
				/// </summary>
				public const string CameraPlural = Camera + RCConst.Plural;
				public const string ComplexDevicePlural = ComplexDevice + RCConst.Plural;
				public const string TriggerPlural = Trigger + RCConst.Plural;
				public const string PTZDevicePlural = PTZDevice + RCConst.Plural;
				public const string DisplayPlural = Display + RCConst.Plural;
				public const string EventSourcePlural = EventSource + RCConst.Plural;
			}
		}

		//
		///<summary>Type names some drivers use (Types)</summary>
		//
		public static class DevTypes
		{
			public const string CAMERA = Types.Camera;
			public const string PTZ = Types.PTZDevice;
		}
	}
}
