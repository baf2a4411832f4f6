/*
 * Keeps one process-wide registry of device classes keyed by a type ID string, and of live device
 * objects keyed by device ID. Classes enter the type map through RegisterType, or through a
 * reflection scan of loaded assemblies that runs when CreateDevice meets an unknown type ID.
 * CreateDevice builds the matching class from an RCDevice and adds it to the device map;
 * UnregisterDevice and disposal remove and dispose those objects. UpdateDevice compares a device's
 * event lists with those held by its live container object and returns a rebuilt copy when they
 * differ. Both maps are read and changed only inside SyncRoot.
 */
using System;
using System.Collections.Generic;

using System.Reflection;

using Galvoza.NetMedEx.Utility;

using JaldeMex.CCTV;

namespace JaldeMex.CCTV.NetDevice
{
    public sealed class RCNetDevMgr : BaseAsync
    {
        #region Static details

        #region Singleton

        /// <summary>
        /// Created on first read of Instance and cleared by Shutdown, both under sm_lock, so two
        /// threads cannot each build an instance.
        /// </summary>
        private static RCNetDevMgr sm_instance = null;

        private static object sm_lock = new object();

        public static RCNetDevMgr Instance
        {
            get
            {
                lock (sm_lock)
                {
                    if (sm_instance == null)
                    {
                        sm_instance = new RCNetDevMgr();
                    }
                    return sm_instance;
                }
            }
        }

        /// <summary>
        /// Clears the reference after disposing, so the next Instance read builds a fresh manager
        /// with empty maps.
        /// </summary>
        public static void Shutdown()
        {
            lock (sm_lock)
            {
                if (sm_instance != null)
                {
                    sm_instance.BaseDispose();
                    sm_instance = null;
                }
            }
        }

        #endregion Singleton

        #endregion Static details

        #region Public lifecycle

        private RCNetDevMgr()
        {
            m_types = new Dictionary<string, Type>();
            m_devices = new Dictionary<string, IRCNetDevice>();
        }

        /// <summary>
        /// Only assemblies whose full name contains "NetDevice" (a case-sensitive match) are
        /// scanned; device classes in other assemblies are reached only through RegisterType.
        /// </summary>
        private void SearchLoadedAssemblies()
        {
            Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly asm in asms)
            {
                if (asm.FullName.IndexOf("NetDevice") >= 0)
                {
                    SearchAssembly(asm);
                }
            }
        }

        private void SearchAssembly(Assembly asm)
        {
            // If GetTypes throws, for example a ReflectionTypeLoadException when a dependency
            // cannot load, the error is logged and that whole assembly is skipped while the scan
            // carries on.
            try
            {
                Type[] types = asm.GetTypes();
                foreach (Type type in types)
                {
                    PrivRegisterType(type);
                }
            }
            catch (Exception ex)
            {
                LOG.ERROR(true, "Failed to examine types in assembly: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Compares the arrays as multisets: lengths must agree, then sorted copies are compared
        /// position by position. Order is ignored but duplicates count, so {"b","a"} matches
        /// {"a","b"} while {"a","a"} does not. The inputs are left unsorted, and a null array
        /// throws.
        /// </summary>
        private bool IsMatchingSet(string[] set1, string[] set2)
        {
            if (set1.Length != set2.Length)
            {
                return false;
            }

            List<string> lst1 = new List<string>(set1);
            List<string> lst2 = new List<string>(set2);
            lst1.Sort();
            lst2.Sort();

            for (int i = 0; i < lst1.Count; i++)
            {
                if (lst1[i] != lst2[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Accepts only concrete classes that implement IRCNetDevice, carry exactly one
        /// RCNetDeviceAttribute and have a public constructor taking one RCDevice. Returns true
        /// when the type is added or its ID is already taken, and false when any of these checks
        /// fails.
        /// </summary>
        private bool PrivRegisterType(Type type)
        {
            if (type.IsAbstract || type.IsValueType || type.IsInterface)
            {
            }
            else
            {
                Type inter = typeof(IRCNetDevice);
                if (inter.IsAssignableFrom(type))
                {
                    object[] attrs = type.GetCustomAttributes(typeof(RCNetDeviceAttribute), false);
                    if (attrs.Length == 1)
                    {
                        RCNetDeviceAttribute ca = attrs[0] as RCNetDeviceAttribute;

                        if (type.GetConstructor(new Type[] { typeof(RCDevice) }) == null)
                        {
                            LOG.WARN(true, "Complex device type {0} doesn't have correct constructor taking a single RCDevice object", type);
                        }
                        else
                        {
                            // The check and the Add share one lock entry, so concurrent
                            // registrations cannot both pass the check and make Add throw on a
                            // duplicate key.
                            using (SyncRoot.Enter())
                            {
                                if (m_types.ContainsKey(ca.DeviceType))
                                {
                                    // The first class registered for an ID is kept, and this still
                                    // counts as success, so RegisterType does not throw for a
                                    // duplicate.
                                    LOG.WARN(true, "Device type ID {0} is already registered", ca.DeviceType);
                                    return true;
                                }
                                else
                                {
                                    m_types.Add(ca.DeviceType, type);
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        protected override void Dispose(bool isDisposing)
        {
            try
            {
                if (isDisposing)
                {
                    using (SyncRoot.Enter())
                    {
                        // Keys are copied first because UnregisterDevice removes entries, which
                        // would break a live enumeration of m_devices. The same thread enters
                        // SyncRoot again inside UnregisterDevice.
                        string[] ids = new string[m_devices.Keys.Count];
                        m_devices.Keys.CopyTo(ids, 0);
                        foreach (string id in ids)
                        {
                            UnregisterDevice(id);
                        }
                    }
                }
            }
            finally
            {
                // Base disposal runs even if a device's Dispose throws partway through the loop.
                base.Dispose(isDisposing);
            }
        }

        #endregion Public lifecycle

        //
        // Device query interface
        //
        #region Device query interface
        IRCDeviceQuery m_deviceQuery;
        /// <summary>
        /// Read and written without SyncRoot; while it is null, GetRCDevice returns
        /// RCDevice.UnknownDevice for every ID.
        /// </summary>
        public IRCDeviceQuery DeviceQuery
        {
            get { return m_deviceQuery; }
            set { m_deviceQuery = value; }
        }
        #endregion Device query interface

        //
        // SYNCHRONIZED - modifies single dictionary only.
        //
        public void RegisterType(Type type)
        {
            // Throws only for types PrivRegisterType rejects. An ID that is already registered is
            // not an error here.
            if (!PrivRegisterType(type))
            {
                throw new ArgumentException("Unable to register this type");
            }
        }

        //
        // SYNCHRONIZED - registers device into list.
        //
        public void RegisterDevice(IRCNetDevice device)
        {
            ParamCheck.NotNull(device);

            using (SyncRoot.Enter())
            {
                // Dictionary.Add throws ArgumentException when this DeviceID is already live, so
                // each ID maps to one device object at a time.
                m_devices.Add(device.DeviceID, device);
            }
        }


        //
        // SYNCHRONIZED - get services from all assigned sub-devices.
        //
        public IRCNetDevService[] GetServices(Type type)
        {
            // Collects the services under the lock and returns a snapshot array. Devices whose
            // GetService returns null are skipped, so the result can be empty but is never null.
            List<IRCNetDevService> svcList = new List<IRCNetDevService>();

            using (SyncRoot.Enter())
            {
                IRCNetDevService svc;
                foreach (IRCNetDevice device in m_devices.Values)
                {
                    svc = device.GetService(type);
                    if (svc != null)
                    {
                        svcList.Add(svc);
                    }
                }
            }

            return svcList.ToArray();
        }

        //
        // SYNCHRONIZED - removes device from list.
        //
        public void UnregisterDevice(string deviceID)
        {
            ParamCheck.NotNullOrEmpty(deviceID);

            IRCNetDevice dev;
            using (SyncRoot.Enter())
            {
                // An unknown ID is ignored. The device is removed from the map before it is
                // disposed, and its Dispose runs while SyncRoot is still held.
                m_devices.TryGetValue(deviceID, out dev);
                if (dev != null)
                {
                    m_devices.Remove(deviceID);
                    dev.Dispose();
                }
            }
        }

        public RCDevice GetRCDevice(string deviceID)
        {
            RCDevice dev;

            // Never consults the query for a null or empty ID. An ID the query cannot find becomes
            // RCDevice.DeletedDevice for that ID, not null.
            if ((m_deviceQuery == null) || (deviceID == null) || (deviceID == string.Empty))
            {
                dev = RCDevice.UnknownDevice;
            }
            else
            {
                dev = m_deviceQuery.GetDevice(deviceID);
                if (dev == null)
                {
                    dev = RCDevice.DeletedDevice(deviceID);
                }
            }
            return dev;
        }

        //
        // SYNCHRONIZED - returns explicit reference to device behaviour object.
        //
        public IRCNetDevice GetDevice(string deviceID)
        {
            ParamCheck.NotNullOrEmpty(deviceID);

            using (SyncRoot.Enter())
            {
                // An unregistered ID gives null rather than an exception; null or empty IDs are
                // rejected by ParamCheck before the lock.
                if (!m_devices.ContainsKey(deviceID))
                {
                    return null;
                }
                return m_devices[deviceID];
            }
        }

        //
        // SYNCHRONIZED - returns list of device IDs currently running behaviours. The list may be stale after return
        //
        public string[] DeviceIDs
        {
            get
            {
                using (SyncRoot.Enter())
                {
                    // Snapshot copy, so callers can iterate it while devices are added or removed.
                    string[] ret = new string[m_devices.Count];
                    m_devices.Keys.CopyTo(ret, 0);
                    return ret;
                }
            }
        }

        //
        // SYNCHRONIZED - create a complex device of the specific type. Throws an exception for failure to create.
        //
        public IRCNetDevice CreateDevice(RCDevice device)
        {
            if (device.DeviceType != "PelviVel.Devices.Type.ComplexDevice")
            {
                LOG.ERROR(true, "Supplied device is not a complex device");
                throw new ArgumentException("Supplied device is not a complex device");
            }

            // The class to build is chosen by this string parameter, which must equal the type ID
            // under which a class was registered.
            RCParam typeParam = device["PelviVel.Devices.Param.ComplexType.String"];
            if (typeParam == null)
            {
                LOG.ERROR(true, "Supplied device doesn't have a complex type ID parameter");
                throw new ArgumentException("Supplied device doesn't have a complex type ID parameter");
            }

            using (SyncRoot.Enter())
            {
                // An unknown ID triggers a rescan that can pick up device classes from assemblies
                // loaded since the last scan. Classes found again only log duplicate warnings, and
                // the second check decides failure.
                if (!m_types.ContainsKey(typeParam.AsString))
                {
                    SearchLoadedAssemblies();
                }

                if (!m_types.ContainsKey(typeParam.AsString))
                {
                    LOG.ERROR(true, "Cannot handle complex devices of this type");
                    throw new ArgumentException("Cannot handle complex devices of this type");
                }

                Type type = m_types[typeParam.AsString];
                // Uses the single-RCDevice constructor that PrivRegisterType checked for; an
                // exception inside that constructor arrives wrapped in TargetInvocationException.
                // RegisterDevice then enters SyncRoot again and keys the object by its own
                // DeviceID.
                IRCNetDevice dev = Activator.CreateInstance(type, new object[] { device }) as IRCNetDevice;
                RegisterDevice(dev);
                return dev;
            }
        }

        //
        // SYNCHRONIZED - update an existing device. The routine will - for now - update all params. Returns the modified
        // device if updates were needed, or null if no change. If the new device has no events to be raised, this gets all events.
        //
        public RCDevice UpdateDevice(RCDevice device)
        {
            ParamCheck.NotNull(device);

            // A device with a container is looked up through ContainerID; a complex device without
            // one is its own container. For example, device "D1" in container "C1" and complex
            // device "C1" both resolve to live device "C1".
            string containerID = null;
            if (device.HasContainer)
            {
                //This is a normal device connected to its container.
                containerID = device.ContainerID;
            }
            else if (device.DeviceType == "PelviVel.Devices.Type.ComplexDevice")
            {
                //In this case the device is the container and we use its own ID for the container.
                containerID = device.DeviceID;
            }

            if (containerID == null)
            {
                throw new ArgumentException("Device supplied is not complex and/or has no container", "device");
            }

            RCDevice newdev = null;

            using (SyncRoot.Enter())
            {
                IRCNetDevice cont;
                m_devices.TryGetValue(containerID, out cont);
                // A missing container only logs, and the caller gets null, the same result as "no
                // change".
                if (cont == null)
                {
                    LOG.WARN(true, "Container device {0} not found while updating device {1}", containerID, device.DeviceID);
                    newdev = null;
                }
                else
                {
                    string[] names = cont.GetRaisableEvents(device.DeviceID);

                    // The device's chosen events are pushed into the container only when the
                    // container offers raisable events and the device has events. Otherwise the
                    // container's current selection stands and is what gets compared and reported
                    // below.
                    if (names.Length > 0 && device.HasEvents)
                    {
                        cont.SetEventsToRaise(device.DeviceID, device.EventsToRaise);
                    }

                    newdev = null;
                    // Read after the push so it reflects what the container actually accepted.
                    string[] names2 = cont.GetEventsToRaise(device.DeviceID);
                    // A copy is built only when either list differs as a multiset. For example,
                    // incoming RaisableEvents {a} against the container's {a,b} yields a new
                    // device that carries {a,b}.
                    if (!IsMatchingSet(names, device.RaisableEvents) || !IsMatchingSet(names2, device.EventsToRaise))
                    {
                        newdev = new RCDevice(device.DeviceID, device.DeviceType, device.Target, device.FullName, device.Description, device.ContainerID, names);
                        newdev.EventsToRaise = names2;
                        // Every parameter of the incoming device is carried into the copy, keyed
                        // by its FullName.
                        foreach (RCParam param in device)
                        {
                            newdev[param.FullName] = param;
                        }
                    }
                }
            }

            return newdev;
        }

        #region Member data

        /// <summary>
        /// Maps an RCNetDeviceAttribute type ID to its concrete class; nothing in this class ever
        /// removes an entry.
        /// </summary>
        private Dictionary<string, Type> m_types;
        /// <summary>
        /// Live device objects keyed by DeviceID. An object removed through UnregisterDevice, or
        /// during disposal, is disposed here.
        /// </summary>
        private Dictionary<string, IRCNetDevice> m_devices;

        #endregion Member data
    }
}
