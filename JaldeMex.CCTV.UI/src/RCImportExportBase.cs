/*
 * Defines the XML shapes used to export and import device and user configuration, and a base
 * control that gives derived controls the device and user service clients plus ImportDone and
 * ExportDone events. DeviceList turns a flat RCDevice array into one item per device that has a
 * complex type, nesting the triggers, cameras, outputs and custom events whose ContainerID points
 * at it. UserList builds one item per user and one per group, querying the user client for group
 * names and membership and resolving group resources against the device array. Their array
 * properties copy to and from internal ArrayLists so XmlSerializer can write and read them, and
 * the parameterless constructors give deserialization an empty list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

using JaldeMex.CCTV;
using JaldeMex.CCTV.Client;


namespace JaldeMex.CCTV.UI
{
	/// <summary>
	/// Base control for import and export screens: it holds the serializable snapshot types,
	/// exposes the service clients and stores ImportDone and ExportDone handlers under string keys.
	/// </summary>
	public class RCImportExportBase : RCBaseControl
	{
        #region Data Structures
        /// <summary>
        /// Fields shared by the child items nested under a device; Description, FullName and ID are
        /// written as attributes and each event name as a repeated EventsToRaise element.
        /// </summary>
        public class BaseItem
        {
            [XmlAttribute("Description")]
            public string Description = string.Empty;
            [XmlAttribute("FullName")]
            public string FullName = string.Empty;
            [XmlAttribute("ID")]
            public string ID = string.Empty;
            [XmlElement("EventsToRaise")]
            public string[] EventsToRaise;
        }

        public class OutputItem : BaseItem
        {
            public OutputItem()
            {
            }
        }

        public class CustomEventItem : BaseItem
        {
            [XmlAttribute("ComplexAlarmLogic")]
            public string ComplexAlarmLogic = string.Empty;

            public CustomEventItem()
            {
            }
        }

        /// <summary>
        /// PTZ fields hold values copied from the PTZ unit a camera points at, with the address
        /// kept as text; they stay empty when the camera has no associated unit or it is not found.
        /// </summary>
        public class CameraItem : BaseItem
        {
            [XmlAttribute("PTZProtocol")]
            public string PTZProtocol = string.Empty;
            [XmlAttribute("PTZAddress")]
            public string PTZAddress = string.Empty;
            [XmlAttribute("PTZTarget")]
            public string PTZTarget = string.Empty;

            public CameraItem()
            {
            }
        }

        /// <summary>
        /// Camera holds the FullName of the associated camera, not its ID, so the reference reads
        /// by name in the exported file.
        /// </summary>
        public class TriggerItem : BaseItem
        {
            [XmlAttribute("Camera")]
            public string Camera = string.Empty;

            public TriggerItem()
            {
            }
        }

        /// <summary>
        /// One top-level device in the export; connection settings are attributes and each array
        /// becomes a run of repeated child elements, which XmlSerializer leaves out entirely when
        /// the array is null.
        /// </summary>
        public class DeviceListItem
        {
            [XmlAttribute("ComplexAlarmLogic")]
            public string ComplexAlarmLogic = string.Empty;
            [XmlAttribute("FullName")]
            public string FullName = string.Empty;
            [XmlAttribute("ID")]
            public string ID = string.Empty;
            [XmlAttribute("Location")]
            public string Location = string.Empty;
            [XmlAttribute("NetworkAddress")]
            public string NetworkAddress = string.Empty;
            [XmlAttribute("Name")]
            public string Name = string.Empty;
            [XmlAttribute("Password")]
            public string Password = string.Empty;
            [XmlAttribute("ProtocolType")]
            public string ProtocolType = string.Empty;
            [XmlAttribute("ProtocolFriendlyName")]
            public string ProtocolFriendlyName = string.Empty;
            /// <summary>
            /// Defaults to 1 so a device read from XML without a PtzAddress attribute gets the same
            /// value that export uses when the parameter is missing.
            /// </summary>
            [XmlAttribute("PtzAddress")]
            public int PtzAddress = 1;
            [XmlAttribute("PtzProtocol")]
            public string PtzProtocol = string.Empty;
            [XmlAttribute("UserName")]
            public string UserName = string.Empty;

            [XmlElement("Camera")]
            public CameraItem[] Cameras;
            [XmlElement("CustomEvent")]
            public CustomEventItem[] CustomEvents;
            [XmlElement("EventsToRaise")]
            public string[] EventsToRaise;
            [XmlElement("Output")]
            public OutputItem[] Outputs;
            [XmlElement("PtzEnabledIndexes")]
            public string[] PtzEnabledIndexes;
            [XmlElement("Trigger")]
            public TriggerItem[] Triggers;
        }

        /// <summary>
        /// Root of the device export; items are built from m_devices when the array constructor is
        /// used, or filled through the Devices setter when deserialized.
        /// </summary>
        [XmlRootAttribute("DeviceList")]
        public class DeviceList
        {
            public const string version = "1.0";
            /// <summary>
            /// Source devices used to build items and to resolve ID references; it is null after
            /// the parameterless constructor until DevicesList is set.
            /// </summary>
            private RCDevice[] m_devices = null;
            /// <summary>
            /// Holds DeviceListItem objects in insertion order, one per device that has a complex
            /// type.
            /// </summary>
            private ArrayList m_deviceList = null;
            [XmlAttribute("Version")]
            public string Version = null;

            /// <summary>
            /// Used by XmlSerializer; the list starts empty and the Version attribute is reset to
            /// the constant before reading, so a file without the attribute keeps "1.0".
            /// </summary>
            public DeviceList()
            {
                m_devices = null;
                m_deviceList = new ArrayList();
                Version = version;
            }

            /// <summary>
            /// Builds the whole list at once, so every lookup during construction searches this
            /// same array.
            /// </summary>
            public DeviceList(RCDevice[] devices)
            {
                m_devices = devices;
                m_deviceList = new ArrayList();
                Version = version;
                AddFromDevicesList();
            }

            /// <summary>
            /// Appends, rather than replaces, so calling it twice on the same source duplicates
            /// every item. After the parameterless constructor DevicesList must be set first,
            /// because iterating a null array throws.
            /// </summary>
            public void AddFromDevicesList()
            {
                foreach (RCDevice device in m_devices)
                {
                    Add(device);
                }
            }

            /// <summary>
            /// Scans each device, then its cameras, triggers, outputs and custom events, before the
            /// next device; the first match wins. For example, with device "D1" holding camera
            /// "C5", asking for "C5" misses D1's own ID and returns the camera's FullName. Returns
            /// null when nothing matches.
            /// </summary>
            public string GetFullNameFromID(string targetID)
            {
                foreach (DeviceListItem dlItem in Devices)
                {
                    if (dlItem.ID == targetID)
                        return dlItem.FullName;
                    if (dlItem.Cameras != null)
                    {
                        foreach (CameraItem item in dlItem.Cameras)
                        {
                            if (item.ID == targetID)
                                return item.FullName;
                        }
                    }
                    if (dlItem.Triggers != null)
                    {
                        foreach (TriggerItem item in dlItem.Triggers)
                        {
                            if (item.ID == targetID)
                                return item.FullName;
                        }
                    }
                    if (dlItem.Outputs != null)
                    {
                        foreach (OutputItem item in dlItem.Outputs)
                        {
                            if (item.ID == targetID)
                                return item.FullName;
                        }
                    }
                    if (dlItem.CustomEvents != null)
                    {
                        foreach (CustomEventItem item in dlItem.CustomEvents)
                        {
                            if (item.ID == targetID)
                                return item.FullName;
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Write-only so XmlSerializer ignores it; it lets callers supply source devices to an
            /// instance created without them.
            /// </summary>
            public RCDevice[] DevicesList
            {
                set { m_devices = value; }
            }

            [XmlElement("Device")]
            public DeviceListItem[] Devices
            {
                // Each read returns a new array, so changing its length or slots does not alter
                // the list, though the items themselves are shared.
                get
                {
                    DeviceListItem[] array = new DeviceListItem[m_deviceList.Count];
                    m_deviceList.CopyTo(array);
                    return array;
                }
                set
                {
                    // A null value leaves the current contents untouched instead of clearing them.
                    if (value == null) return;
                    DeviceListItem[] array = value;
                    m_deviceList.Clear();
                    foreach (DeviceListItem item in array)
                        m_deviceList.Add(item);
                }
            }

            private void Add(DeviceListItem item)
            {
                m_deviceList.Add(item);
            }

            /// <summary>
            /// Turns one source device into an item with its children; devices lacking the complex
            /// type parameter, such as the children themselves, produce nothing here and appear
            /// only nested under their container.
            /// </summary>
            private void Add(RCDevice device)
            {
                string complexType = device.GetStringValue("PelviVel.Devices.Param.ComplexType.String", null);
                if (complexType == null)
                    return;

                DeviceListItem item = new DeviceListItem();

                item.Location = device.Location;
                item.Name = device.Name;
                item.FullName = device.FullName;
                item.ID = device.DeviceID;
                item.NetworkAddress = device.GetStringValue("PelviVel.Devices.Param.NetworkAddress.String", null);

                RCParam usernameParam = device.GetParam("PelviVel.Devices.Param.Username.String");
                RCParam passwordParam = device.GetParam("PelviVel.Devices.Param.Password.String");

                // Missing credential parameters become empty strings, so the attributes are still
                // written.
                item.UserName = (usernameParam == null ? String.Empty : usernameParam.AsString);
                item.Password = (passwordParam == null ? String.Empty : passwordParam.AsString);
                // Reads the same parameter checked above, so the value is known not to be null
                // here.
                item.ProtocolType = device.GetStringValue("PelviVel.Devices.Param.ComplexType.String", null);
                item.ProtocolFriendlyName = device.GetStringValue("PelviVel.Devices.Param.ComplexFriendlyType.String", null);
                item.PtzAddress = (int)device.GetIntegerValue("PelviVel.Devices.Param.PtzAddress.Integer", 1);

                // The parameter's IList is copied into a plain string array for the serializer;
                // when the parameter is absent the field stays null and no PtzEnabledIndexes
                // elements are written.
                RCParam ptzEnabledIndexes = device.GetParam("PelviVel.Devices.Param.PtzEnabledIndexes.StringArray");
                if (ptzEnabledIndexes != null)
                {
                    IList<string> strIndexes = ptzEnabledIndexes.AsStringArray;
                    string[] savedIndexes = new string[strIndexes.Count];
                    for (int i = 0; i < strIndexes.Count; i++)
                    {
                        savedIndexes[i] = strIndexes[i];
                    }
                    item.PtzEnabledIndexes = savedIndexes;
                }
                item.PtzProtocol = device.GetStringValue("PelviVel.Devices.Param.PtzProtocol.String", null);
                item.EventsToRaise = device.EventsToRaise;
                // Unlike the other lookups this defaults to an empty string, so the attribute is
                // present even when the device has no alarm logic.
                item.ComplexAlarmLogic = device.GetStringValue("PelviVel.Devices.Param.ComplexAlarmLogic.String", String.Empty);

                // Get Triggers belonging to this item
                List<TriggerItem> tList = new List<TriggerItem>();
                // Direct children only: a trigger is included when its ContainerID equals this
                // device's ID and its type is the trigger type.
                foreach (RCDevice devTrigger in GetDeviceList(device.DeviceID, "PelviVel.Devices.Type.Trigger"))
                {
                    TriggerItem tItem = new TriggerItem();
                    tItem.ID = devTrigger.DeviceID;
                    tItem.Description = devTrigger.Description;
                    tItem.FullName = devTrigger.FullName;
                    // The associated camera is stored as a device ID and is resolved to a FullName
                    // through the same source array; an ID that matches no device leaves Camera
                    // empty.
                    string triggerCamera = devTrigger.GetStringValue("PelviVel.Devices.Param.AssociatedCamera.String", null);
                    if (!String.IsNullOrEmpty(triggerCamera))
                    {
                        RCDevice camera = GetDevice(triggerCamera);
                        if (camera != null)
                            tItem.Camera = camera.FullName;
                    }
                    tItem.EventsToRaise = devTrigger.EventsToRaise;
                    tList.Add(tItem);
                }
                item.Triggers = tList.ToArray();

                // Get Cameras belonging to this item
                List<CameraItem> cList = new List<CameraItem>();
                foreach (RCDevice devCamera in GetDeviceList(device.DeviceID, "PelviVel.Devices.Type.Camera"))
                {
                    CameraItem cItem = new CameraItem();
                    cItem.ID = devCamera.DeviceID;
                    cItem.Description = devCamera.Description;
                    cItem.EventsToRaise = devCamera.EventsToRaise;
                    cItem.FullName = devCamera.FullName;
                    // The camera references its PTZ unit by device ID, and the unit's protocol,
                    // address and target are copied onto the camera item.
                    string cameraTargetPTZ = devCamera.GetStringValue("PelviVel.Devices.Param.AssociatedPtzUnit.String", null);
                    if (!String.IsNullOrEmpty(cameraTargetPTZ))
                    {
                        RCDevice ptz = GetDevice(cameraTargetPTZ);
                        if (ptz != null)
                        {
                            cItem.PTZProtocol = ptz.GetStringValue("PelviVel.Devices.Param.PtzProtocol.String", null);
                            // A missing address parameter becomes "0" here, whereas the
                            // device-level address above defaults to 1.
                            cItem.PTZAddress = ptz.GetIntegerValue("PelviVel.Devices.Param.PtzAddress.Integer", 0).ToString();
                            cItem.PTZTarget = ptz.Target;
                        }
                    }
                    cList.Add(cItem);
                }
                item.Cameras = cList.ToArray();


                // Get Outputs belonging to this item
                List<OutputItem> oList = new List<OutputItem>();
                // Outputs carry only description, name and ID; their EventsToRaise is not filled
                // in, so it is left out of the XML.
                foreach (RCDevice devOutput in GetDeviceList(device.DeviceID, "PelviVel.Devices.Type.Output"))
                {
                    OutputItem oItem = new OutputItem();
                    oItem.Description = devOutput.Description;
                    oItem.FullName = devOutput.FullName;
                    oItem.ID = devOutput.DeviceID;
                    oList.Add(oItem);
                }
                item.Outputs = oList.ToArray();


                // Get Custom Events belonging to this item
                List<CustomEventItem> eList = new List<CustomEventItem>();
                foreach (RCDevice devEvent in GetDeviceList(device.DeviceID, "PelviVel.Devices.Type.EventSource"))
                {
                    CustomEventItem eItem = new CustomEventItem();
                    eItem.Description = devEvent.Description;
                    eItem.FullName = devEvent.FullName;
                    eItem.ID = devEvent.DeviceID;
                    // Defaults to null, so an event source without alarm logic writes no
                    // ComplexAlarmLogic attribute.
                    eItem.ComplexAlarmLogic = devEvent.GetStringValue("PelviVel.Devices.Param.ComplexAlarmLogic.String", null);
                    eList.Add(eItem);
                }
                item.CustomEvents = eList.ToArray();

                Add(item);
            }

            /// <summary>
            /// Linear search by device ID over the source array; returns null when no device
            /// matches.
            /// </summary>
            private RCDevice GetDevice(string deviceID)
            {
                foreach (RCDevice device in m_devices)
                {
                    if (device.DeviceID == deviceID)
                        return device;
                }
                return null;
            }

            /// <summary>
            /// Returns the devices whose ContainerID and DeviceType both match, in source order; it
            /// scans the whole array each call, and Add calls it four times per device.
            /// </summary>
            private RCDevice[] GetDeviceList(string deviceID, string type)
            {
                List<RCDevice> list = new List<RCDevice>();
                foreach (RCDevice device in m_devices)
                {
                    if (device.ContainerID == deviceID && device.DeviceType == type)
                    {
                        list.Add(device);
                    }
                }
                return list.ToArray();
            }
        }

        /// <summary>
        /// One exported user; password periods are written as day counts and group membership as
        /// repeated Groups elements holding group names.
        /// </summary>
        public class UserListItem
        {
            [XmlElement("Groups")]
            public string[] Groups;
            [XmlAttribute("FullName")]
            public string FullName = string.Empty;
            [XmlAttribute("Name")]
            public string Name = string.Empty;
            [XmlAttribute("Password")]
            public string Password = string.Empty;
            [XmlAttribute("PasswordCreation")]
            public string PasswordCreation = string.Empty;
            [XmlAttribute("PasswordWarningPeriod")]
            public string PasswordWarningPeriod = string.Empty;
            [XmlAttribute("PasswordExpiryPeriod")]
            public string PasswordExpiryPeriod = string.Empty;
            [XmlAttribute("PrimaryGroupName")]
            public string PrimaryGroupName = string.Empty;
        }

        /// <summary>
        /// A device a group can access, with its ID, name, address and protocol copied from the
        /// device and its per-resource permissions.
        /// </summary>
        public class ResourceItem
        {
            [XmlElement("ResourcePermission")]
            public string[] ResourcePermissions;
            [XmlAttribute("Address")]
            public string Address = string.Empty;
            [XmlAttribute("Fullname")]
            public string Fullname = string.Empty;
            [XmlAttribute("ID")]
            public string ResourceID = string.Empty;
            [XmlAttribute("Protocol")]
            public string Protocol = string.Empty;
        }

        /// <summary>
        /// One exported group; Resources is null when the group has no resource ID list, so no
        /// Resource elements are written then.
        /// </summary>
        public class GroupItem
        {
            [XmlAttribute("IsAdminGroup")]
            public bool IsAdminGroup;
            [XmlElement("Permission")]
            public string[] Permissions;
            [XmlAttribute("Privilege")]
            public int Privilege;
            [XmlElement("Resource")]
            public ResourceItem[] Resources;
            [XmlAttribute("Name")]
            public string Name = string.Empty;
        }

        /// <summary>
        /// Root of the user export; the array constructor queries the user client for groups, so it
        /// needs a live client as well as users and devices.
        /// </summary>
        [XmlRootAttribute("UserList")]
        public class UserList
        {
            [XmlElement("Version")]
            public const string Version = "1.0";
            /// <summary>
            /// Source users, the user client used for group queries and the devices used to resolve
            /// resources; all three stay null after the parameterless constructor.
            /// </summary>
            private RCUser[] m_users = null;
            private ArrayList m_userList = null;
            private ArrayList m_groupList = null;
            private RCDevice[] m_devices = null;
            private RCUserClient m_userclient = null;

            public UserList()
            {
                m_users = null;
                m_userclient = null;
                m_devices = null;
                m_userList = new ArrayList();
                m_groupList = new ArrayList();
            }

            public UserList(RCUser[] users, RCUserClient userclient, RCDevice[] devices)
            {
                m_users = users;
                m_devices = devices;
                m_userclient = userclient;
                m_userList = new ArrayList();
                m_groupList = new ArrayList();
                AddFromUsersList();
            }

            /// <summary>
            /// Adds every user first and then every group returned by an unfiltered query, so
            /// groups no user belongs to are still exported; calling it again appends duplicates.
            /// </summary>
            public void AddFromUsersList()
            {
                foreach (RCUser user in m_users)
                {
                    Add(user);
                }
                foreach (RCGroup group in GetGroups())
                {
                    Add(group);
                }
            }

            private RCGroup[] GetGroups()
            {
                RCGroupQuery query = new RCGroupQuery();
                return m_userclient.QueryGroups(query);
            }

            /// <summary>
            /// Narrows the query to groups that the given user belongs to.
            /// </summary>
            private RCGroup[] GetGroups(string userID)
            {
                RCGroupQuery query = new RCGroupQuery();
                query.UserID = userID;
                return m_userclient.QueryGroups(query);
            }

            [XmlElement("User")]
            public UserListItem[] Users
            {
                // Returns a fresh array each call, filled in insertion order.
                get
                {
                    UserListItem[] array = new UserListItem[m_userList.Count];
                    m_userList.CopyTo(array);
                    return array;
                }
                set
                {
                    // A null value keeps the existing users rather than clearing them.
                    if (value == null) return;
                    UserListItem[] array = value;
                    m_userList.Clear();
                    foreach (UserListItem item in array)
                        m_userList.Add(item);
                }
            }

            [XmlElement("Group")]
            public GroupItem[] Groups
            {
                get
                {
                    GroupItem[] array = new GroupItem[m_groupList.Count];
                    m_groupList.CopyTo(array);
                    return array;
                }
                set
                {
                    // As with Users, a null value is ignored and any other value replaces the
                    // whole group list.
                    if (value == null) return;
                    GroupItem[] array = value;
                    m_groupList.Clear();
                    foreach (GroupItem item in array)
                        m_groupList.Add(item);
                }
            }

            private void Add(UserListItem item)
            {
                m_userList.Add(item);
            }

            /// <summary>
            /// Builds a user item, filling each password field only when its parameter exists, so
            /// absent ones stay empty strings.
            /// </summary>
            private void Add(RCUser user)
            {
                UserListItem item = new UserListItem();
                item.FullName = user.FullName;
                item.Name = user.Username;

                RCParam param = ((RCParamObject)user)["PelviVel.Users.Param.PasswordExpiry.TimeSpan"];
                if (param != null)
                {
                    // TotalDays gives a possibly fractional day count: a 30 day span writes "30"
                    // and a 36 hour span writes "1.5".
                    item.PasswordExpiryPeriod = param.AsTimeSpan.TotalDays.ToString();
                }

                param = ((RCParamObject)user)["PelviVel.Users.Param.PasswordWarning.TimeSpan"];
                if (param != null)
                {
                    item.PasswordWarningPeriod = param.AsTimeSpan.TotalDays.ToString();
                }

                param = ((RCParamObject)user)["PelviVel.Users.Param.PasswordCreation.DateTime"];
                if (param != null)
                {
                    // The creation time is formatted with default DateTime.ToString, which follows
                    // the current culture.
                    item.PasswordCreation = param.AsDateTime.ToString();
                }

                // Resolved through a separate query by group ID; an unknown ID yields an empty
                // name.
                item.PrimaryGroupName = GetGroupName(user.PrimaryGroupID);

                // Membership is fetched per user, so exporting n users costs n queries plus one
                // per primary group lookup.
                RCGroup[] groups = GetGroups(user.UserID);
                item.Groups = new string[groups.Length];
                for (int count = 0; count < groups.Length; count++)
                {
                    item.Groups[count] = groups[count].GroupName;
                }

                Add(item);
            }

            private void Add(GroupItem item)
            {
                m_groupList.Add(item);
            }

            /// <summary>
            /// Copies a group's settings and turns each resource ID into a ResourceItem, skipping
            /// IDs that match no source device, so such resources are dropped from the export.
            /// </summary>
            private void Add(RCGroup group)
            {
                GroupItem item = new GroupItem();
                item.Name = group.GroupName;
                item.IsAdminGroup = group.IsAdminGroup;
                item.Permissions = group.Permissions;
                item.Privilege = group.Privilege;
                if (group.ResourceIDs != null)
                {
                    List<ResourceItem> list = new List<ResourceItem>();

                    foreach (string resId in group.ResourceIDs)
                    {
                        RCDevice dev = GetDevice(resId);
                        if (dev == null)
                            continue;
                        ResourceItem ritem = new ResourceItem();
                        ritem.ResourceID = resId;
                        ritem.Fullname = dev.FullName;
                        ritem.Address = dev.GetStringValue("PelviVel.Devices.Param.NetworkAddress.String", String.Empty);
                        ritem.Protocol = dev.GetStringValue("PelviVel.Devices.Param.ComplexType.String", String.Empty);
                        // Permissions come from the group for this single resource ID, not from
                        // the group-wide Permissions list.
                        ritem.ResourcePermissions = group.GetResourcePermissions(resId);
                        list.Add(ritem);
                    }
                    item.Resources = list.ToArray();
                }
                Add(item);
            }

            /// <summary>
            /// Queries by a single group ID and takes the first result, returning an empty string
            /// when the query yields null or nothing.
            /// </summary>
            private string GetGroupName(string groupID)
            {
                RCGroupQuery locGroup = new RCGroupQuery();
                locGroup.GroupIDs = new string[] { groupID };
                RCGroup[] locGroupArray = m_userclient.QueryGroups(locGroup);
                if (locGroupArray == null || locGroupArray.Length == 0)
                    return String.Empty;
                return locGroupArray[0].GroupName;
            }

            /// <summary>
            /// Linear search of the source devices by ID; returns null on no match, which Add uses
            /// to skip the resource.
            /// </summary>
            private RCDevice GetDevice(string deviceID)
            {
                foreach (RCDevice device in m_devices)
                {
                    if (device.DeviceID == deviceID)
                        return device;
                }
                return null;
            }
        }
        #endregion

        #region Delegates
        /// <summary>
        /// Raised when all the configuration data has been imported.
        /// </summary>
        [Browsable(true)]
        public event EventHandler ImportDone
        {
            // Handlers are kept by the base control under the string key, so the event has no
            // backing field here.
            add{ AddHandler(ImportDoneEvent, value);}
            remove{ RemoveHandler(ImportDoneEvent, value);}
        }


        /// <summary>
        /// Raised when all the configuration data has been exported.
        /// </summary>
        [Browsable(true)]
        public event EventHandler ExportDone
        {
            add{ AddHandler(ExportDoneEvent, value);}
            remove{ RemoveHandler(ExportDoneEvent, value);}
        }


        /// <summary>
        /// Key under which the ExportDone handlers are stored.
        /// </summary>
        protected const string ExportDoneEvent = "ExportDoneEvent";


        /// <summary>
        /// Key under which the ImportDone handlers are stored.
        /// </summary>
        protected const string ImportDoneEvent = "ImportDoneEvent";
        
        #endregion
        #region Variables
        protected const int BlankPtzAddress = -99;
        #endregion

		#region Constructors
		public RCImportExportBase()
		{
        }
		#endregion

		#region Public Properties
		/// <summary>
		/// The device client.
		/// </summary>
		[Browsable(false)]
		public RCDeviceClient DeviceClient
		{
			get
			{
				// The as cast yields null if the service client is missing or is not an
				// RCDeviceClient, so callers must check before use.
				return GetServiceClient(typeof(IRCDeviceManager)) as RCDeviceClient;
			}
		}

        /// <summary>
        /// The user client.
        /// </summary>
        [Browsable(false)]
        protected RCUserClient UserClient
        {
            get
            {
                // Same lookup as DeviceClient but for the user manager service, null when not
                // available as an RCUserClient.
                return GetServiceClient(typeof(IRCUserManager)) as RCUserClient;
            }
        }
		#endregion

		#region Protected Methods
		/// <summary>
		/// Lists the services required by this control.
		/// </summary>
		/// <param name="list">An empty list to be populated with type information.</param>
		protected override void ListRequiredServices(TypeList list)
		{
			// The device manager is registered here before the base class adds its own required
			// services to the same list.
			list.Add(typeof(IRCDeviceManager));

			base.ListRequiredServices(list);
		}


		/// <summary>
		/// Invoked when a user has logged in, this is where the UI state can be changed to reflect the new user.
		/// </summary>
		/// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
		protected override void OnLoggedIn(EventArgs e)
		{
			RCDeviceClient deviceClient = DeviceClient;

			// Base handling runs after reading the client, so login state changes are applied by
			// the base control.
			base.OnLoggedIn(e);
        }



		/// <summary>
		/// Invoked when a user has logged out, this is where the UI state can be changed to reflect the new user.
		/// </summary>
		/// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
		protected override void OnLoggedOut(EventArgs e)
		{
			RCDeviceClient deviceClient = DeviceClient;

			// Base handling applies the logout state after the device client is read.
			base.OnLoggedOut(e);
		}
		#endregion
	}
}
