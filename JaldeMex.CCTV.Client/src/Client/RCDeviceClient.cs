/*
 * Client for the device-manager service. Each operation has a synchronous call that checks its
 * arguments and forwards them with Token, plus Begin/End and one-way forms that hand the method
 * name to base-class helpers. OnEvent turns incoming service events into six named local events.
 * ExportRecording runs one export locally: it asks the service for export info, builds the
 * exporter type that info names, and records it in m_activeExports so that a second export from
 * the same non-NVR recorder is refused as Busy. ExportRecordingPackage feeds many such exports
 * through the nested ExportPackageManager, blocks until all finish, and then writes an HTML index
 * into the package folder.
 */
using System;
using System.Text;
using System.Collections.Generic;
using JaldeMex.CCTV.Export;
using JaldeMex.CCTV.Client.Properties;
using Galvoza.NetMedEx.Utility;
using Galvoza.Shared;
using System.Threading;
using System.IO;
using System.Net;
using JaldeMex.CCTV.Utility;

namespace JaldeMex.CCTV.Client
{
    /// <summary>
    /// Token, CanCallMethod, BeginInvoke, EndInvoke, OneWayInvoke, CallEventAsync, AddHandler and
    /// RemoveHandler are not declared here. This class adds the device-manager calls and the local
    /// bookkeeping for running exports and packages.
    /// </summary>
    public class RCDeviceClient : RCServiceClient
    {
        /// <summary>
        /// Raised by ExportPackageManager after each request in a package finishes, with the
        /// request's ExportStatus already set to the outcome.
        /// </summary>
        public delegate void OnAfterExportRequestCompleteHandler(RCDevRecExportRequest exportRequest);
        /// <summary>
        /// Raised before each package request is started; the handler it returns is passed to
        /// BeginExportRecording as that export's progress callback.
        /// </summary>
        public delegate RCProgressHandler OnBeforeExportRequestHandler(RCDevRecExportRequest exportRequest);
        // events this client can raise
        private const string DeviceAddedEvent = "DeviceAdded";
        private const string DeviceRemovedEvent = "DeviceRemoved";
        private const string DeviceUpdatedEvent = "DeviceUpdated";
        private const string OutputUpdatedEvent = "OutputUpdated";
        private const string CommsLostEvent = "CommsLost";
        private const string CommsRestoredEvent = "CommsRestored";

        /// <summary>
        /// Compared with a device's ComplexType parameter in IsExportSrcNVR; a recorder whose type
        /// matches is exempt from the one-export-per-recorder rule in AddActiveExport.
        /// </summary>
        protected string NVR_DEVICE_ID = "778824AB3A304DE69F46A7F551C1F5B3";
        /// <summary>
        /// Name of the page that CreateHTMLIndexFile writes into each package folder.
        /// </summary>
        private string INDEX_FILE_NAME = "index.html";

        /// <summary>
        /// Thrown by the active-list helpers with a resource message. ExportRecording tells the
        /// busy case apart by comparing the message text with Resources.ExportMsgExportDeviceBusy,
        /// so that resource text has to stay different from the other export messages.
        /// </summary>
        private class ActiveExportException : Exception
        {
            public ActiveExportException(string message)
                : base(message)
            {
            }
        }

        /// <summary>
        /// Pairs a running exporter with the request it serves. CancelExportRecording uses the
        /// exporter, and IsExportActiveForDevice reads the request's RecorderID.
        /// </summary>
        private struct ActiveExport
        {
            private IRCRecordingExport m_rcRecexport;
            public IRCRecordingExport RCRecordingExport
            {
                get { return m_rcRecexport; }
                set { m_rcRecexport = value; }
            }

            private RCDevRecExportRequest m_exportReq;
            public RCDevRecExportRequest ExportRequest
            {
                get { return m_exportReq; }
                set { m_exportReq = value; }
            }
        };

        // list of active exports
        private Dictionary<string, ActiveExport> m_activeExports = new Dictionary<string, ActiveExport>();

        // list of active export package request
        private Dictionary<RCExportPackageRequest, ExportPackageManager> m_activePackageExports = new Dictionary<RCExportPackageRequest, ExportPackageManager>();

        /// <summary>
        /// Binds the base client to the IRCDeviceManager contract, which the Service property below
        /// casts back to.
        /// </summary>
        internal RCDeviceClient(RCServerClient client, IRCClientService service)
            : base(client, typeof(IRCDeviceManager), service)
        {
        }

        /// <summary>
        /// Uses 'as', so the result is null instead of an exception if the base holds a service of
        /// another type.
        /// </summary>
        private IRCDeviceManager Service
        {
            get { return base.Service as IRCDeviceManager; }
        }

        /// <summary>
        /// Creates the exporter by reflection, so exportType needs a public constructor that
        /// accepts the token and the service. 'as' yields null when the object is not an
        /// IRCRecordingExport, and ExportRecording checks for that null.
        /// </summary>
        private IRCRecordingExport CreateRecordingExporter(Type exportType)
        {
            return Activator.CreateInstance(exportType, Token, Service) as IRCRecordingExport;
        }

        /// <summary>
        /// Each device event that OnEvent handles carries the device ID parameter, and its string
        /// is the only payload of the event args.
        /// </summary>
        private RCDevClientEventArgs ArgsFromEvent(RCEvent evt)
        {
            string strID = evt["PelviVel.Devices.Event.Param.DeviceID.String"].AsString;

            return new RCDevClientEventArgs(strID);
        }

        /// <summary>
        /// Returns true only when the request names a recorder, the service returns a device for
        /// it, and that device's ComplexType parameter equals NVR_DEVICE_ID. If any of these is
        /// missing the result is false. The lookup is a synchronous service round trip.
        /// </summary>
        protected bool IsExportSrcNVR(RCDevRecExportRequest exportRequest)
        {
            //Get the device used to create the export and check if its an NVR
            if (!String.IsNullOrEmpty(exportRequest.RecorderID))
            {
                RCDevice srcDevice = this.GetDeviceInfo(exportRequest.RecorderID);
                if (srcDevice != null)
                {
                    RCParam complexDevTypeParam = srcDevice.GetParam("PelviVel.Devices.Param.ComplexType.String");
                    if (complexDevTypeParam != null && (complexDevTypeParam.AsString == NVR_DEVICE_ID))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Maps each service event type to the matching local event name and raises it
        /// asynchronously; any other type is only logged at debug level.
        /// </summary>
        protected override void OnEvent(RCEvent evt)
        {
            switch (evt.EventType)
            {
                case "PelviVel.Devices.Event.DeviceAdded":
                    CallEventAsync(DeviceAddedEvent, ArgsFromEvent(evt));
                    break;
                case "PelviVel.Devices.Event.DeviceRemoved":
                    CallEventAsync(DeviceRemovedEvent, ArgsFromEvent(evt));
                    break;
                case "PelviVel.Devices.Event.DeviceUpdated":
                    CallEventAsync(DeviceUpdatedEvent, ArgsFromEvent(evt));
                    break;
                case "PelviVel.Devices.Event.OutputUpdated":
                    CallEventAsync(OutputUpdatedEvent, ArgsFromEvent(evt));
                    break;
                case "PelviVel.Devices.Event.CommsLost":
                    CallEventAsync(CommsLostEvent, ArgsFromEvent(evt));
                    break;
                case "PelviVel.Devices.Event.CommsRestored":
                    CallEventAsync(CommsRestoredEvent, ArgsFromEvent(evt));
                    break;
                default:
                    LOG.DEBUG(false, "Not handling event '{0}'", evt.EventType);
                    break;
            }
        }

        public bool CanAddDevice
        {
            get { return CanCallMethod("AddDevice"); }
        }

        /// <summary>
        /// The Begin form packs the arguments into an array for the named method. The End form
        /// passes the same name and casts the result with 'as', which gives null if the completed
        /// call returned some other type.
        /// </summary>
        public IAsyncResult BeginAddDevice(RCDevice device, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("AddDevice", new object[] { device }, callback, asyncState);
        }

        /// <summary>
        /// The argument check runs before the round trip, and the string the service returns is
        /// passed through unchanged.
        /// </summary>
        public string AddDevice(RCDevice device)
        {
            ParamCheck.NotNull(device);

            return Service.AddDevice(Token, device);
        }

        public string EndAddDevice(IAsyncResult asyncResult)
        {
            return EndInvoke("AddDevice", asyncResult) as string;
        }

        public IAsyncResult BeginAddComplexDevice(string typeID, string friendlyType, string name, string location, string address,
            string notes, RCParam[] parameters, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("AddComplexDevice", new object[] { typeID, friendlyType, name, location, address, notes, parameters }, callback, asyncState);
        }

        /// <summary>
        /// Builds a complex device locally and submits it through AddDevice, so it also goes
        /// through that method's null check.
        /// </summary>
        public string AddComplexDevice(string typeID, string friendlyType, string name, string location, string address,
            string notes, RCParam[] parameters)
        {
            ParamCheck.NotNullOrEmpty(typeID);
            ParamCheck.NotNullOrEmpty(friendlyType);
            ParamCheck.NotNullOrEmpty(address);

            // Name and location are merged by RCDevice.GetFullName; the other constructor
            // arguments are left null.
            var device = new RCDevice("PelviVel.Devices.Type.ComplexDevice", null, RCDevice.GetFullName(name, location), notes, null);
            // Caller parameters are copied by FullName, so a later parameter with the same name
            // overwrites an earlier one.
            if (parameters != null)
                foreach (RCParam p in parameters)
                    device[p.FullName] = p;

            // These three are set after the caller's parameters, so they replace any entries with
            // the same name in parameters.
            device.SetParam("PelviVel.Devices.Param.ComplexFriendlyType.String", friendlyType);
            device.SetParam("PelviVel.Devices.Param.ComplexType.String", typeID);
            device.SetParam("PelviVel.Devices.Param.NetworkAddress.String", address);

            return AddDevice(device);
        }

        public string EndAddComplexDevice(IAsyncResult asyncResult)
        {
            return EndInvoke("AddComplexDevice", asyncResult) as string;
        }

        public bool CanGetDeviceInfo
        {
            get { return CanCallMethod("GetDeviceInfo"); }
        }

        public IAsyncResult BeginGetDeviceInfo(string deviceID, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("GetDeviceInfo", new object[] { deviceID }, callback, asyncState);
        }

        /// <summary>
        /// Also used by IsExportSrcNVR to inspect the recorder behind an export.
        /// </summary>
        public RCDevice GetDeviceInfo(string deviceID)
        {
            ParamCheck.NotNullOrEmpty(deviceID);

            return Service.GetDeviceInfo(Token, deviceID);
        }

        public RCDevice EndGetDeviceInfo(IAsyncResult asyncResult)
        {
            return EndInvoke("GetDeviceInfo", asyncResult) as RCDevice;
        }

        public bool CanUpdateLocation
        {
            get { return CanCallMethod("UpdateDevice"); }
        }

        public IAsyncResult BeginUpdateLocation(string oldLocation, string newLocation, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("UpdateLocation", new object[] { oldLocation, newLocation }, callback, asyncState);
        }

        /// <summary>
        /// One-way form: no IAsyncResult comes back, so there is no End call through which a
        /// failure could be collected.
        /// </summary>
        public void AsyncUpdateLocation(string oldLocation, string newLocation)
        {
            OneWayInvoke("UpdateLocation", new object[] { oldLocation, newLocation });
        }

        /// <summary>
        /// Only NotNull checks are applied here, unlike the NotNullOrEmpty checks used by most
        /// other calls.
        /// </summary>
        public void UpdateLocation(string oldLocation, string newLocation)
        {
            ParamCheck.NotNull(oldLocation);
            ParamCheck.NotNull(newLocation);

            Service.UpdateLocation(Token, oldLocation, newLocation);
        }

        public void EndUpdateLocation(IAsyncResult asyncResult)
        {
            EndInvoke("UpdateLocation", asyncResult);
        }

        public bool CanUpdateDevice
        {
            get { return CanCallMethod("UpdateDevice"); }
        }

        public IAsyncResult BeginUpdateDevice(RCDevice device, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("UpdateDevice", new object[] { device }, callback, asyncState);
        }

        public void AsyncUpdateDevice(RCDevice device)
        {
            OneWayInvoke("UpdateDevice", new object[] { device });
        }

        public void UpdateDevice(RCDevice device)
        {
            ParamCheck.NotNull(device);

            Service.UpdateDevice(Token, device);
        }

        public void EndUpdateDevice(IAsyncResult asyncResult)
        {
            EndInvoke("UpdateDevice", asyncResult);
        }

        public bool CanQueryDevices
        {
            get { return CanCallMethod("QueryDevices"); }
        }

        public IAsyncResult BeginQueryDevices(RCDeviceQuery query, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("QueryDevices", new object[] { query }, callback, asyncState);
        }

        public RCDevice[] QueryDevices(RCDeviceQuery query)
        {
            ParamCheck.NotNull(query);

            return Service.QueryDevices(Token, query);
        }

        public RCDevice[] EndQueryDevices(IAsyncResult asyncResult)
        {
            return EndInvoke("QueryDevices", asyncResult) as RCDevice[];
        }

        public bool CanRemoveDevices
        {
            get { return CanCallMethod("RemoveDevices"); }
        }

        public void AsyncRemoveDevices(string[] deviceIDs)
        {
            OneWayInvoke("RemoveDevices", new object[] { deviceIDs });
        }

        public IAsyncResult BeginRemoveDevices(string[] deviceIDs, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("RemoveDevices", new object[] { deviceIDs }, callback, asyncState);
        }

        public void RemoveDevices(string[] deviceIDs)
        {
            ParamCheck.NotNullOrEmpty(deviceIDs);

            Service.RemoveDevices(Token, deviceIDs);
        }

        public void EndRemoveDevices(IAsyncResult asyncResult)
        {
            EndInvoke("RemoveDevices", asyncResult);
        }

        /// <summary>
        /// Convenience overload that records the activity with a null message.
        /// </summary>
        public void DeviceActivity(string deviceID, string activity)
        {
            DeviceActivity(deviceID, activity, null);
        }

        /// <summary>
        /// ExportRecording uses this to log each finished export against its device.
        /// </summary>
        public void DeviceActivity(string deviceID, string activity, string message)
        {
            ParamCheck.NotNullOrEmpty(deviceID);
            ParamCheck.NotNullOrEmpty(activity);

            Service.DeviceActivity(Token, deviceID, activity, message);
        }

        public bool CanQueryRecordingTags
        {
            get { return CanCallMethod("QueryRecordingTags"); }
        }

        public IAsyncResult BeginQueryRecordingTags(RCRecTagQuery tagQuery, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("QueryRecordingTags", new object[] { tagQuery }, callback, asyncState);
        }

        public RCRecTag[] QueryRecordingTags(RCRecTagQuery tagQuery)
        {
            ParamCheck.NotNull(tagQuery);

            return Service.QueryRecordingTags(Token, tagQuery);
        }

        public RCRecTag[] EndQueryRecordingTags(IAsyncResult asyncResult)
        {
            return EndInvoke("QueryRecordingTags", asyncResult) as RCRecTag[];
        }

        public bool CanQueryRecordings
        {
            get { return CanCallMethod("QueryRecordings"); }
        }

        public IAsyncResult BeginQueryRecordings(RCDeviceQuery deviceQuery, RCDevRecQuery query, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("QueryRecordings", new object[] { deviceQuery, query }, callback, asyncState);
        }

        /// <summary>
        /// deviceQuery is not checked and is forwarded as given, null included; only the recording
        /// query is required.
        /// </summary>
        public RCDevRecQueryResult QueryRecordings(RCDeviceQuery deviceQuery, RCDevRecQuery query)
        {
            ParamCheck.NotNull(query);

            return Service.QueryRecordings(Token, deviceQuery, query);
        }

        public RCDevRecQueryResult EndQueryRecordings(IAsyncResult asyncResult)
        {
            return EndInvoke("QueryRecordings", asyncResult) as RCDevRecQueryResult;
        }

        public bool CanCreatePlayback
        {
            get { return CanCallMethod("CreatePlayback"); }
        }

        public IAsyncResult BeginCreatePlayback(string recID, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("CreatePlayback", new object[] { recID }, callback, asyncState);
        }

        public RCDevPlayback CreatePlayback(string recID)
        {
            ParamCheck.NotNullOrEmpty(recID);

            return Service.CreatePlayback(Token, recID);
        }

        public RCDevPlayback EndCreatePlayback(IAsyncResult asyncResult)
        {
            return EndInvoke("CreatePlayback", asyncResult) as RCDevPlayback;
        }

        public void AsyncClosePlayback(RCDevPlayback playback)
        {
            OneWayInvoke("ClosePlayback", new object[] { playback });
        }

        public IAsyncResult BeginClosePlayback(string playID, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("ClosePlayback", new object[] { playID }, callback, asyncState);
        }

        public void ClosePlayback(string playID)
        {
            ParamCheck.NotNullOrEmpty(playID);

            Service.ClosePlayback(Token, playID);
        }

        public void EndClosePlayback(IAsyncResult asyncResult)
        {
            EndInvoke("ClosePlayback", asyncResult);
        }

        /// <summary>
        /// Returns null when the package is not registered. The dictionary is keyed by the request
        /// object, so matching depends on that type's equality.
        /// </summary>
        private ExportPackageManager GetActiveExportPackage(RCExportPackageRequest packageRequest)
        {
            ExportPackageManager ExportPackageRequest = null;
            lock (m_activePackageExports)
            {
                if (m_activePackageExports.ContainsKey(packageRequest))
                {
                    ExportPackageRequest = m_activePackageExports[packageRequest];
                }
            }

            return ExportPackageRequest;
        }

        /// <summary>
        /// Refuses a second registration of an equal package request while the first is still
        /// running. ExportRecordingPackage calls this outside its try, so this exception reaches
        /// that method's caller.
        /// </summary>
        private void AddActiveExportPackage(RCExportPackageRequest exportPackageRequest, ExportPackageManager exportPackageMgr)
        {
            lock (m_activePackageExports)
            {
                if (m_activePackageExports.ContainsKey(exportPackageRequest))
                {
                    throw new ActiveExportException(Resources.ExportMsgExportAlreadyActive);
                }

                //Add the new export package request to the list of active exports                
                m_activePackageExports.Add(exportPackageRequest, exportPackageMgr);
            }
        }

        /// <summary>
        /// Throws when the package is not registered, which the finally in ExportRecordingPackage
        /// would pass on.
        /// </summary>
        private void RemoveActiveExportPackage(RCExportPackageRequest exportPackageRequest)
        {
            lock (m_activePackageExports)
            {
                if (m_activePackageExports.ContainsKey(exportPackageRequest))
                {
                    //Remove the export from the active list
                    m_activePackageExports.Remove(exportPackageRequest);
                }
                else
                {
                    throw new ActiveExportException(Resources.ExportMsgPkgDoesNotExist);
                }
            }
        }

        //
        // Export Package Methods
        //
        public IAsyncResult BeginExportRecordingPackage(RCExportPackageRequest exportPackage, object progUsrParam,
                                                        String strWatermark, String[] exportPlayerFiles,
                                                        OnBeforeExportRequestHandler onBeforeExportRequest,
                                                        OnAfterExportRequestCompleteHandler onAfterExportRequest,
                                                        AsyncCallback callback, object asyncState)
        {
            // The array follows ExportRecordingPackage's parameter order.
            return BeginInvoke("ExportRecordingPackage", new object[] { exportPackage, progUsrParam, strWatermark, exportPlayerFiles, onBeforeExportRequest, onAfterExportRequest }, callback, asyncState);
        }

        public ExportStatus EndExportRecordingPackage(IAsyncResult asyncResult)
        {
            return (ExportStatus)EndInvoke("ExportRecordingPackage", asyncResult);
        }

        /// <summary>
        /// Asks the running package's manager to cancel, and only logs when no such package is
        /// registered. Success is returned in both cases.
        /// </summary>
        public ExportStatus CancelExportRecordingPackage(RCExportPackageRequest exportPackage)
        {
            ExportPackageManager pkgMgr = GetActiveExportPackage(exportPackage);
            if (pkgMgr != null)
            {
                pkgMgr.CancelExporting();
            }
            else
            {
                LOG.ERROR(true, "Failed to cancel export package: {0}", exportPackage.PackageName);
            }
            return ExportStatus.Success;

        }

        /// <summary>
        /// Blocking package export. It checks the target, creates Path/PackageName, registers a
        /// manager, and waits in StartExporting until every request has finished. If at least one
        /// request succeeded, it writes the index page (with player files for native exports) and
        /// returns Success. Otherwise, or if that stage throws, it logs the error and returns
        /// Crashed. The registration is removed in finally on every path that got past
        /// AddActiveExportPackage.
        /// </summary>
        public ExportStatus ExportRecordingPackage(RCExportPackageRequest exportPackage, object progUsrParam, 
                                                    String strWatermark, String[] exportPlayerFiles,
                                                    OnBeforeExportRequestHandler onBeforeExportRequest,
                                                    OnAfterExportRequestCompleteHandler onAfterExportRequest)
        {

            ParamCheck.NotNull(exportPackage);
            ParamCheck.CanCreateWritableDirectory(Path.Combine(exportPackage.Path, exportPackage.PackageName));

            // Default result; each failure path below returns it unchanged.
            ExportStatus exportStatus = ExportStatus.Crashed;
            bool bOpArgComplete = false;

            //Check and create the folder to export to
            try
            {
                // CreateDirectory does nothing if the folder already exists, so exporting into an
                // existing package folder goes ahead, and index.html is then overwritten.
                Directory.CreateDirectory(Path.Combine(exportPackage.Path, exportPackage.PackageName));
            }
            catch (Exception)
            {
                LOG.ERROR(true, string.Format("Could not create directory {0}", Path.Combine(exportPackage.Path, exportPackage.PackageName)));
                return exportStatus;
            }

            // Handlers are attached before StartExporting, because the manager raises them during
            // its first scheduling pass.
            ExportPackageManager pkgMgr = new ExportPackageManager(this, exportPackage, strWatermark);
            if (onBeforeExportRequest != null)
                pkgMgr.OnBeforeExportRequest += onBeforeExportRequest;
            if (onAfterExportRequest != null)
                pkgMgr.OnAfterExportRequest += onAfterExportRequest;

            //Add the new package to the active package list
            AddActiveExportPackage(exportPackage, pkgMgr);

            // Example: three requests, one succeeds and two crash. StartExporting reports Crashed,
            // the loop below finds the success, the index is written with the not-available text
            // for the two failures, and the method returns Success.
            try
            {
                //Export all the recordings into the package folder
                ExportPackageManager.ExportPackageStatus exportStat = pkgMgr.StartExporting();

                //Check for the completion criteria
                if (exportStat.Status != ExportStatus.Success)
                {
                    //Not all exports have completed successfully, check if any of them have succeeded and mark as success
                    foreach (RCDevRecExportRequest expReq in exportStat.ExportRequests)
                    {
                        if (expReq.ExportStatus == ExportStatus.Success)
                        {
                            bOpArgComplete = true;
                            break;
                        }
                    }
                }
                else
                {
                    //All exports have completed successfully
                    bOpArgComplete = true;
                }

                if (bOpArgComplete)
                {

                    // For native exports the player files are copied into the package folder and
                    // listed on the index page; other types get the index without a player
                    // section.
                    if (IsNativeExport(exportPackage))
                    {
                        //Move the native playback files to the export pacakge folder
                        CopyFilesToFolder(exportPlayerFiles, Path.Combine(exportPackage.Path, exportPackage.PackageName));
                        //Create the html index page
                        CreateHTMLIndexFile(exportPackage, exportPlayerFiles);
                    }
                    else
                    {
                        //For exports other than native type create basic HTML page with links
                        CreateHTMLIndexFile(exportPackage);
                    }
                    exportStatus = ExportStatus.Success;
                }
                else
                {
                    // Thrown only to reach the shared catch below, which logs the message and
                    // leaves the result as Crashed.
                    String strErrMsg = String.Format("Failed to perform exports: {0}", CreateErrorLogMessage(exportStat));
                    throw new Exception(strErrMsg);
                }

            }
            catch (Exception exp)
            {
                LOG.ERROR(true, exp.Message);
            }
            finally
            {
                //Remove the active package from the list
                RemoveActiveExportPackage(exportPackage);
            }

            return exportStatus;
        }

        /// <summary>
        /// Builds one 'device:start:end:status;' entry for each request that did not succeed, e.g.
        /// 'Lobby:&lt;start&gt;:&lt;end&gt;:Crashed;'. Times are shown in local time, and the
        /// stored value is used if the conversion throws.
        /// </summary>
        private String CreateErrorLogMessage(ExportPackageManager.ExportPackageStatus status)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (RCDevRecExportRequest request in status.ExportRequests)
            {
                if (request.ExportStatus != ExportStatus.Success)
                {
                    stringBuilder.Append(request.Device.FullName);
                    try
                    {
                        stringBuilder.Append(":" + request.StartUtc.ToLocalTime().ToString());
                    }
                    catch(Exception)
                    {
                        stringBuilder.Append(":" + request.StartUtc.ToString());
                    }
                    try
                    {
                        stringBuilder.Append(":" + request.EndUtc.ToLocalTime().ToString());
                    }
                    catch (Exception)
                    {
                        stringBuilder.Append(":" + request.EndUtc.ToString());
                    }
                    stringBuilder.Append(":" + Enum.GetName(typeof(ExportStatus), request.ExportStatus));
                    stringBuilder.Append(";");
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// True if any request in the package is native, even when others are not; one native
        /// request is enough for the whole package to get the player files.
        /// </summary>
        private bool IsNativeExport(RCExportPackageRequest exportPackage)
        {
            //Check if export is of native type
            bool bIsNative = false;
            foreach (RCDevRecExportRequest recInfo in exportPackage.ExportRequests)
            {
                if (recInfo.ExportType == "ExportTypeNative")
                {
                    bIsNative = true;
                    break;
                }
            }
            return bIsNative;
        }

        private void CreateHTMLIndexFile(RCExportPackageRequest exportPackage)
        {
            CreateHTMLIndexFile(exportPackage, null);
        }

        /// <summary>
        /// Writes Path/PackageName/index.html and replaces any existing file. The helpers must run
        /// in this order: StartDoc opens html, Description opens body, and EndDoc closes both. The
        /// player section is added only when files are given.
        /// </summary>
        private void CreateHTMLIndexFile(RCExportPackageRequest exportPackage, string[] exportPlayerFiles)
        {
            using (StreamWriter htmlDoc = File.CreateText(Path.Combine(exportPackage.Path, 
                                                        Path.Combine(exportPackage.PackageName, this.INDEX_FILE_NAME))))
            {
                //Print start tags
                StartDoc(htmlDoc);

                //Print package title
                PackageTitle(htmlDoc, exportPackage);

                //Print package description
                Description(htmlDoc, exportPackage);

                //enumerate each export and print details
                foreach (RCDevRecExportRequest request in exportPackage.ExportRequests)
                {
                    ExportDescription(htmlDoc, request);
                }

                if (exportPlayerFiles != null && exportPlayerFiles.Length > 0)
                {
                    ExportPlayerDesc(htmlDoc, exportPlayerFiles);
                }

                //Print end tags
                EndDoc(htmlDoc);
            }
        }

        private void StartDoc(StreamWriter sWr)
        {
            sWr.WriteLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
            sWr.WriteLine("<html xmlns=\"http://www.w3.org/1999/xhtml\" >");
        }

        /// <summary>
        /// The package name is HTML-encoded here and in Description, as are the device name,
        /// location, notes and event ID below.
        /// </summary>
        private void PackageTitle(StreamWriter sWr, RCExportPackageRequest exportPackage)
        {
            sWr.WriteLine("<head><title>");
            sWr.WriteLine(WebUtility.HtmlEncode(exportPackage.PackageName));
            sWr.WriteLine("</title></head>");
        }

        /// <summary>
        /// Writes the package header block and leaves body open for the per-export entries that
        /// follow.
        /// </summary>
        private void Description(StreamWriter sWr, RCExportPackageRequest exportPackage)
        {
            sWr.WriteLine("<span style=\"font-family: Arial;\"></span>");
            sWr.WriteLine("<body>");

            //Insert export package header details
            sWr.WriteLine("<H1>" + Resources.ExportPkgHTMLPkgDetails + ":</H1>");
            sWr.WriteLine("<div style=\"margin-left: 40px;\">");

            //Insert package name
            sWr.WriteLine("<span style=\"font-weight: bold;\">" + Resources.ExportPkgHTMLPkgName + " :</span>");
            sWr.WriteLine(WebUtility.HtmlEncode(exportPackage.PackageName));
            sWr.WriteLine("<br>");

            //Insert package creation time
            sWr.WriteLine("<span style=\"font-weight: bold;\">" + Resources.ExportPkgHTMLPkgCreated + " :</span>");
            // The timestamp is written with its default ToString, without the local-time
            // conversion used for the export start and end times.
            sWr.WriteLine(exportPackage.Timestamp.ToString());
            sWr.WriteLine("<br>");

            sWr.WriteLine("</div>");

            //Insert package notes
            sWr.WriteLine("<H2>" + Resources.ExportPkgHTMLPkgNotes + " :</H2>");
            sWr.WriteLine("<div style=\"margin-left: 40px;\">");
            sWr.WriteLine(WebUtility.HtmlEncode(exportPackage.Notes));
            sWr.WriteLine("</div><br/>");

            //Insert horizontal break
            sWr.WriteLine("<hr style=\"width: 100%; height: 2px;\" />");

            //Insert export details header
            sWr.WriteLine("<H1>" + Resources.ExportPkgHTMLExportedRecs + ":</H1>");

        }

        /// <summary>
        /// Writes one block per request, successful or not; only successful requests get a link.
        /// </summary>
        private void ExportDescription(StreamWriter sWr, RCDevRecExportRequest exportRequest)
        {
            sWr.WriteLine("<div style=\"margin-left: 40px;\">");
            
            //Insert export request details
            sWr.WriteLine("<span style=\"font-weight: bold;\">" + Resources.ExportPkgHTMLCamera + " : </span>");
            sWr.WriteLine(WebUtility.HtmlEncode(exportRequest.DeviceName));
            sWr.WriteLine("<br>");

            sWr.WriteLine("<span style=\"font-weight: bold;\">" + Resources.ExportPkgHTMLLocation + " : </span>");
            sWr.WriteLine(WebUtility.HtmlEncode(exportRequest.Location));
            sWr.WriteLine("<br>");

            sWr.WriteLine("<span style=\"font-weight: bold;\">" + Resources.ExportPkgHTMLStartTime + " : </span>");
            // ToLocalTime is wrapped so that a conversion failure still prints the stored value
            // instead of stopping the page.
            try
            {
                sWr.WriteLine(exportRequest.StartUtc.ToLocalTime().ToString());
            }
            catch (Exception)
            {
                sWr.WriteLine(exportRequest.StartUtc.ToString());
            }
            sWr.WriteLine("<br>");

            sWr.WriteLine("<span style=\"font-weight: bold;\">" + Resources.ExportPkgHTMLEndTime + " : </span>");
            try
            {
                sWr.WriteLine(exportRequest.EndUtc.ToLocalTime().ToString());
            }
            catch (Exception)
            {
                sWr.WriteLine(exportRequest.EndUtc.ToString());
            }
            sWr.WriteLine("<br>");

            // The event line appears only for requests that carry an event.
            if (exportRequest.GetEvent != null)
            {
                sWr.WriteLine("<span style=\"font-weight: bold;\">" + Resources.ExportPkgHTMLEvent + " : </span>");
                sWr.WriteLine(WebUtility.HtmlEncode(exportRequest.GetEvent.EventID));
                sWr.WriteLine("<br>");
            }

            //Insert export name as a link
            String strExportExtn = "";
            // Same type-to-extension mapping as DummyRecordingExporter; any other type gets no
            // extension, so its link has none either.
            switch (exportRequest.ExportType)
            {
                case "ExportTypeMP4":
                    strExportExtn = ".mp4";
                    break;

                case "ExportTypeNative":
                    strExportExtn = ".rex";
                    break;

                default:
                    strExportExtn = "";
                    break;
            }

            sWr.WriteLine("<span style=\"font-weight: bold;\">" + Resources.ExportPkgHTMLLink + " : </span>");
            //Make sure that the export was successufull
            if (exportRequest.ExportStatus == ExportStatus.Success)
            {
                // The link target is the request's hash key plus the extension.
                // ExportPackageManager passes that hash key to BeginExportRecording as the export
                // name, so for a native request with key 'abc' the link is 'abc.rex'.
                String strExportFile = WebUtility.HtmlEncode(exportRequest.GetHashKey + strExportExtn);
                sWr.WriteLine("<a href=\"" + strExportFile + "\">" +
                                            Resources.ExportPkgHTMLRecLink + " : " + strExportFile + "</a>");
            }
            else
            {
                sWr.WriteLine(Resources.ExportPkgHTMLRecLinkNotAvailable);
            }

            sWr.WriteLine("<br></div><br>");

        }

        /// <summary>
        /// Links each player file by its bare file name, which is where CopyFilesToFolder placed it
        /// in the package folder.
        /// </summary>
        private void ExportPlayerDesc(StreamWriter sWr, String[] exportPlayerFiles)
        {
            //Insert horizontal break
            sWr.WriteLine("<hr style=\"width: 100%; height: 2px;\" />");
            sWr.WriteLine("<h1>"+Resources.ExportPkgHTMLExportPlayer+"</h1>");
            sWr.WriteLine("<ul>");
            foreach (String playerFile in exportPlayerFiles)
            {
                sWr.WriteLine("<li>");
                String strPlayerFile = WebUtility.HtmlEncode(Path.GetFileName(playerFile));
                sWr.WriteLine("<a href=\"" + strPlayerFile + "\">" + strPlayerFile + "</a>");
                sWr.WriteLine("</li>");
            }
            sWr.WriteLine("</ul>");
        }

        private void EndDoc(StreamWriter sWr)
        {
            sWr.WriteLine("</body>");
            sWr.WriteLine("</html>");
        }

        /// <summary>
        /// Copies each file into destFolder under its own name and overwrites existing copies; null
        /// or empty input copies nothing. A copy that throws lands in ExportRecordingPackage's
        /// catch, which logs it and returns Crashed.
        /// </summary>
        private void CopyFilesToFolder(String[] sourcefiles, String destFolder)
        {
            if (sourcefiles != null && sourcefiles.Length > 0)
            {
                foreach (String srcFile in sourcefiles)
                {
                    File.Copy(srcFile, Path.Combine(destFolder, Path.GetFileName(srcFile)), true);
                }
            }
        }

        /// <summary>
        /// Returns a new DummyRecordingExporter, the simulated exporter defined at the end of this
        /// class.
        /// </summary>
        public IRCRecordingExport CreateDummyRecordingExporter(Type exportType)
        {
            return new DummyRecordingExporter();
        }

        public bool CanExportRecordings
        {
            // Permission is checked against the service method named ExportRecording, even though
            // the export itself runs in this client.
            get { return CanCallMethod("ExportRecording"); }
        }

        /// <summary>
        /// Looks up by the request's hash key and returns null when no export with that key is
        /// running; CancelExportRecording turns that null into an error.
        /// </summary>
        private IRCRecordingExport GetActiveExport(RCDevRecExportRequest request)
        {
            IRCRecordingExport recExport = null;
            lock (m_activeExports)
            {
                if (m_activeExports.ContainsKey(request.GetHashKey))
                {
                    recExport = m_activeExports[request.GetHashKey].RCRecordingExport;
                }
            }
            return recExport;
        }

        /// <summary>
        /// True when any running export has the same non-empty RecorderID; a request without a
        /// RecorderID is never counted as active. AddActiveExport calls this while holding the same
        /// lock, which works because Monitor locks can be re-entered by the thread that holds them.
        /// </summary>
        protected bool IsExportActiveForDevice(RCDevRecExportRequest request)
        {
            bool bRet = false;

            if (request != null)
            {
                if (!String.IsNullOrEmpty(request.RecorderID))
                {
                    lock (m_activeExports)
                    {
                        foreach (ActiveExport a in m_activeExports.Values)
                        {
                            if (!String.IsNullOrEmpty(a.ExportRequest.RecorderID))
                            {
                                if (request.RecorderID == a.ExportRequest.RecorderID)
                                {
                                    bRet = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// Applies two rules under one lock: no two running exports share a hash key, and a
        /// recorder that is not an NVR runs at most one export at a time. Example: exports A and B
        /// both come from recorder R1, which is not an NVR. A is registered; B finds A's RecorderID
        /// and throws the busy exception, which ExportRecording reports as Busy.
        /// </summary>
        private void AddActiveExport(RCDevRecExportRequest request, IRCRecordingExport export)
        {
            lock (m_activeExports)
            {
                if (m_activeExports.ContainsKey(request.GetHashKey))
                {
                    throw new ActiveExportException(Resources.ExportMsgExportAlreadyActive);
                }

                //If the export source is NVR then the device take care of multiple exports from it
                //check if its not an NVR and if its busy then fail else add it to active export list

                if(!IsExportSrcNVR(request) && IsExportActiveForDevice(request))
                {
                    throw new ActiveExportException(Resources.ExportMsgExportDeviceBusy);
                }

                //Add the new export to the list of active exports
                ActiveExport activeExp = new ActiveExport();
                activeExp.ExportRequest = request;
                activeExp.RCRecordingExport = export;
                // Stored under the hash key, the same key that GetActiveExport and
                // RemoveActiveExport use.
                m_activeExports.Add(request.GetHashKey, activeExp);
            }
        }

        /// <summary>
        /// Throws when the key is absent; ExportRecording calls this in finally only when
        /// AddActiveExport succeeded.
        /// </summary>
        private void RemoveActiveExport(RCDevRecExportRequest request)
        {
            lock (m_activeExports)
            {
                if (m_activeExports.ContainsKey(request.GetHashKey))
                {
                    //Remove the export from the active list
                    m_activeExports.Remove(request.GetHashKey);
                }
                else
                {
                    throw new ActiveExportException(Resources.ExportMsgExportDoesNotExist);
                }
            }
        }

        /// <summary>
        /// The array follows ExportRecording's parameter order.
        /// </summary>
        public IAsyncResult BeginExportRecording(RCDevRecExportRequest request, string strFolder, string strExportName,
            RCProgressHandler progressHandler, object progUsrParam, String strWatermark, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("ExportRecording", new object[] { request, strFolder, strExportName, progressHandler, progUsrParam, strWatermark },
                               callback, asyncState);
        }

        /// <summary>
        /// Only null is rejected; this is a direct synchronous call with no Begin/End pair.
        /// </summary>
        public RCDevExportType[] GetExportTypes(string strRecID)
        {
            ParamCheck.NotNull(strRecID);

            return Service.GetExportTypes(Token, strRecID);
        }

        /// <summary>
        /// Runs one export synchronously on the calling thread. It gets export info from the
        /// service, builds the exporter that info names, fills in the export parameters, registers
        /// the export, runs it and records device activity. Then it unregisters the export and
        /// disposes the exporter. Failures inside the try are logged and reported through the
        /// status: Crashed by default, Busy when the recorder is already exporting.
        /// </summary>
        public ExportStatus ExportRecording(RCDevRecExportRequest request, string strFolder, string strExportName,
                                            RCProgressHandler progressHandler, object progUsrParam, 
                                            String strWatermark)
        {
            ParamCheck.NotNull(request);
            ParamCheck.NotNull(progressHandler);
            ParamCheck.CanCreateWritableDirectory(strFolder);

            ExportStatus exportStatus = ExportStatus.Crashed;

            // GetExportInfo and CreateRecordingExporter run before the try, so their exceptions go
            // to the caller instead of becoming a status.
            RCDevRecExportInfo exportInfo = Service.GetExportInfo(Token, request);
            IRCRecordingExport recExport = CreateRecordingExporter(exportInfo.ExporterType);
            if (recExport == null)
            {
                String strErrMsg = String.Format("Cannot export from device: {0}", request.Device == null ? request.DeviceName : request.Device.FullName);
                LOG.ERROR(true, strErrMsg);
                exportStatus = ExportStatus.Crashed;
                return exportStatus;
            }

            // A request that runs from the minimum to the maximum date means the whole recording,
            // so its range is replaced with the one the service reports.
            if (RCObject.IsMinDateTime(request.StartUtc) && RCObject.IsMaxDateTime(request.EndUtc))
            {
                request.SetExportRange(exportInfo.StartUtc, exportInfo.EndUtc);
            }

            //Collect the export parameters
            List<RCParam> exportParams = new List<RCParam>();
            if (exportInfo.Params != null)
                exportParams.AddRange(exportInfo.Params);

            if (strFolder != null)
                exportParams.Add(new RCParam("PelviVel.Export.Param.ExportPath.String", strFolder));
            if (strExportName != null)
                exportParams.Add(new RCParam("PelviVel.Export.Param.ExportName.String", strExportName));
            if (strWatermark != null)
            {
                exportParams.Add(new RCParam("PelviVel.Export.Param.Watermark.String", strWatermark));
            }

            if (exportInfo.ExportURI != null)
                exportParams.Add(new RCParam("PelviVel.Export.Param.ExportTarget.String", exportInfo.ExportURI));

            // bAdded records whether this call made the registration. After a duplicate or busy
            // failure the entry belongs to another export and must not be removed in finally.
            bool bAdded = false;
            try
            {
                //Add the new export to the list of active exports
                AddActiveExport(request, recExport);
                bAdded = true;

                // exportStatus is set before DeviceActivity, so if reporting the activity fails,
                // the general catch logs it but the clip's status is kept.
                exportStatus = recExport.ExportRecordingClip(request, exportInfo, progressHandler, progUsrParam, exportParams.ToArray());

                DeviceActivity(request.Device == null ? "Unknown" : request.Device.DeviceID,
                               "PelviVel.Devices.Activities.RecordingExport",
                               String.Format("Export {0} from {1} to {2}", request.DeviceName, request.StartUtc.ToString(), request.EndUtc.ToString()));
            }
            catch (ActiveExportException e)
            {
                // Busy is recognised by its message text; other registration failures, such as a
                // duplicate hash key, leave the status as Crashed.
                if (e.Message == Resources.ExportMsgExportDeviceBusy)
                {
                    exportStatus = ExportStatus.Busy;
                }
                // request.Device may be null here, so the device name is used in that case.
                String strErrMsg = String.Format("Failed to start export for: {0}:{1}", request.Device == null ? request.DeviceName : request.Device.FullName, e.Message);
                LOG.ERROR(true, strErrMsg);
            }
            catch (Exception exp)
            {
                String strErrMsg = String.Format("Failed to export for: {0}:{1}", request.Device == null ? request.DeviceName : request.Device.FullName, exp.Message);
                LOG.ERROR(true, strErrMsg);
            }
            finally
            {
                try
                {
                    //Remove the active export from the list
                    if (bAdded)
                        RemoveActiveExport(request);
                }
                catch (Exception exp)
                {
                    String strErrMsg = String.Format("Failed to remove export for {0} from active list: {1}", request.Device.FullName, exp.Message);
                    LOG.ERROR(true, strErrMsg);
                }
                finally
                {
                    // Disposal sits in an inner finally so the exporter is disposed even if
                    // removal from the list throws.
                    if (recExport is IDisposable)
                        (recExport as IDisposable).Dispose();
                }
            }

            return exportStatus;
        }

        public ExportStatus EndExportRecording(IAsyncResult asyncResult)
        {
            return (ExportStatus)EndInvoke("ExportRecording", asyncResult);
        }

        /// <summary>
        /// Hands the cancel to the exporter registered under the request's hash key. When none is
        /// registered it logs and throws, so callers should expect an exception for exports that
        /// have already finished or never started.
        /// </summary>
        public ExportStatus CancelExportRecording(RCDevRecExportRequest request)
        {
            try
            {
                IRCRecordingExport recExport = GetActiveExport(request);
                if (recExport != null)
                {
                    return recExport.CancelExportRecordingClip(request);
                }
                else
                {
                    String strMsg = String.Format("Could not determine Export to Cancel from RecID {0}", request.RecID);
                    LOG.ERROR(true, strMsg);
                    throw new Exception(strMsg);
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        public bool CanDeleteRecordings
        {
            get { return CanCallMethod("DeleteRecording"); }
        }

        public void AsyncDeleteRecording(string recID)
        {
            OneWayInvoke("DeleteRecording", new object[] { recID });
        }

        public IAsyncResult BeginDeleteRecording(string recID, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("DeleteRecording", new object[] { recID }, callback, asyncState);
        }

        public void DeleteRecording(string recID)
        {
            ParamCheck.NotNullOrEmpty(recID);

            Service.DeleteRecording(Token, recID);
        }

        public void EndDeleteRecording(IAsyncResult asyncResult)
        {
            EndInvoke("DeleteRecording", asyncResult);
        }

        public IAsyncResult BeginCanSpotRecordDevice(string deviceID, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("CanSpotRecordDevice", new object[] { deviceID }, callback, asyncState);
        }

        /// <summary>
        /// Short-circuits, so the service is asked only when this client may call all three
        /// spot-recording methods.
        /// </summary>
        public bool CanSpotRecordDevice(string deviceID)
        {
            return CanSpotRecord && Service.CanSpotRecordDevice(Token, deviceID);
        }

        public bool EndCanSpotRecordDevice(IAsyncResult asyncResult)
        {
            return (bool)EndInvoke("CanSpotRecordDevice", asyncResult);
        }

        public bool CanSpotRecord
        {
            // True only when the check, start and stop methods are all callable.
            get { return CanCallMethod("CanSpotRecordDevice") && CanCallMethod("StartSpotRecording") && CanCallMethod("StopSpotRecording"); }
        }

        public IAsyncResult BeginStartSpotRecording(string deviceID, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("StartSpotRecording", new object[] { deviceID }, callback, asyncState);
        }

        public RCDevRec StartSpotRecording(string deviceID)
        {
            ParamCheck.NotNullOrEmpty(deviceID);

            return Service.StartSpotRecording(Token, deviceID);
        }

        public RCDevRec EndStartSpotRecording(IAsyncResult asyncResult)
        {
            return EndInvoke("StartSpotRecording", asyncResult) as RCDevRec;
        }

        public void AsyncStopSpotRecording(RCDevRec rec)
        {
            OneWayInvoke("StopSpotRecording", new object[] { rec });
        }

        public IAsyncResult BeginStopSpotRecording(string recID, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("StopSpotRecording", new object[] { recID }, callback, asyncState);
        }

        public void StopSpotRecording(string recID)
        {
            ParamCheck.NotNullOrEmpty(recID);

            Service.StopSpotRecording(Token, recID);
        }

        public void EndStopSpotRecording(IAsyncResult asyncResult)
        {
            EndInvoke("StopSpotRecording", asyncResult);
        }

        public IAsyncResult BeginCanScheduleRecordDevice(string deviceID, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("CanScheduleRecordDevice", new object[] { deviceID }, callback, asyncState);
        }

        public bool CanScheduleRecordDevice(string deviceID)
        {
            // Same pattern as CanSpotRecordDevice: there is no service call unless
            // ScheduleRecording is permitted.
            return CanScheduleRecordings && Service.CanScheduleRecordDevice(Token, deviceID);
        }

        public bool EndCanScheduleRecordDevice(IAsyncResult asyncResult)
        {
            return (bool)EndInvoke("CanScheduleRecordDevice", asyncResult);
        }

        public bool CanScheduleRecordings
        {
            get { return CanCallMethod("ScheduleRecording"); }
        }

        public IAsyncResult BeginScheduleRecording(RCDevSchedule schedule, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("ScheduleRecording", new object[] { schedule }, callback, asyncState);
        }

        public RCDevScheduleInfo ScheduleRecording(RCDevSchedule schedule)
        {
            ParamCheck.NotNull(schedule);

            return Service.ScheduleRecording(Token, schedule);
        }

        public RCDevScheduleInfo EndScheduleRecording(IAsyncResult asyncResult)
        {
            return EndInvoke("ScheduleRecording", asyncResult) as RCDevScheduleInfo;
        }

        public IAsyncResult BeginUpdateSchedule(string scheduleID, RCDevSchedule schedule, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("UpdateSchedule", new object[] { scheduleID, schedule }, callback, asyncState);
        }

        public RCDevScheduleInfo UpdateSchedule(string scheduleID, RCDevSchedule schedule)
        {
            // scheduleID is checked only for null, so an empty string is forwarded.
            ParamCheck.NotNull(scheduleID);
            ParamCheck.NotNull(schedule);

            return Service.UpdateSchedule(Token, scheduleID, schedule);
        }

        public RCDevScheduleInfo EndUpdateSchedule(IAsyncResult asyncResult)
        {
            return EndInvoke("UpdateSchedule", asyncResult) as RCDevScheduleInfo;
        }

        public bool CanListSchedules
        {
            get { return CanCallMethod("ListSchedules"); }
        }

        public IAsyncResult BeginListSchedules(AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("ListSchedules", new object[] { }, callback, asyncState);
        }

        public RCDevScheduleInfo[] ListSchedules()
        {
            return Service.ListSchedules(Token);
        }

        public RCDevScheduleInfo[] EndListSchedules(IAsyncResult asyncResult)
        {
            return EndInvoke("ListSchedules", asyncResult) as RCDevScheduleInfo[];
        }

        public bool CanQuerySchedules
        {
            get { return CanCallMethod("QuerySchedules"); }
        }

        public IAsyncResult BeginQuerySchedules(RCDeviceQuery deviceQuery, RCDevScheduleQuery query,
            AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("QuerySchedules", new object[] { deviceQuery, query }, callback, asyncState);
        }

        public RCDevScheduleQueryResult QuerySchedules(RCDeviceQuery deviceQuery, RCDevScheduleQuery query)
        {
            ParamCheck.NotNull(query);

            return Service.QuerySchedules(Token, deviceQuery, query);
        }

        public RCDevScheduleQueryResult EndQuerySchedules(IAsyncResult asyncResult)
        {
            return EndInvoke("QuerySchedules", asyncResult) as RCDevScheduleQueryResult;
        }

        public IAsyncResult BeginListRecordingGroups(AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("ListRecordingGroups", new object[] { }, callback, asyncState);
        }

        public RCRecGroup[] ListRecordingGroups()
        {
            return Service.ListRecordingGroups(Token);
        }

        public RCRecGroup[] EndListRecordingGroups(IAsyncResult asyncResult)
        {
            return EndInvoke("ListRecordingGroups", asyncResult) as RCRecGroup[];
        }

        public bool CanDeleteSchedules
        {
            get { return CanCallMethod("DeleteSchedule"); }
        }

        public void AsyncDeleteSchedule(string scheduleID)
        {
            OneWayInvoke("DeleteSchedule", new object[] { scheduleID });
        }

        public IAsyncResult BeginDeleteSchedule(string scheduleID, AsyncCallback callback, object asyncState)
        {
            return BeginInvoke("DeleteSchedule", new object[] { scheduleID }, callback, asyncState);
        }

        public void DeleteSchedule(string scheduleID)
        {
            ParamCheck.NotNullOrEmpty(scheduleID);

            Service.DeleteSchedule(Token, scheduleID);
        }

        public void EndDeleteSchedule(IAsyncResult asyncResult)
        {
            EndInvoke("DeleteSchedule", asyncResult);
        }

        /// <summary>
        /// Subscribers are stored under DeviceAddedEvent, the key OnEvent raises for the service's
        /// device-added event type; the other five events follow the same pattern.
        /// </summary>
        public event RCDevClientEventHandler DeviceAdded
        {
            add { AddHandler(DeviceAddedEvent, value); }
            remove { RemoveHandler(DeviceAddedEvent, value); }
        }

        public event RCDevClientEventHandler DeviceUpdated
        {
            add { AddHandler(DeviceUpdatedEvent, value); }
            remove { RemoveHandler(DeviceUpdatedEvent, value); }
        }

        public event RCDevClientEventHandler DeviceRemoved
        {
            add { AddHandler(DeviceRemovedEvent, value); }
            remove { RemoveHandler(DeviceRemovedEvent, value); }
        }

        public event RCDevClientEventHandler OutputUpdated
        {
            add { AddHandler(OutputUpdatedEvent, value); }
            remove { RemoveHandler(OutputUpdatedEvent, value); }
        }

        public event RCDevClientEventHandler CommsLost
        {
            add { AddHandler(CommsLostEvent, value); }
            remove { RemoveHandler(CommsLostEvent, value); }
        }

        public event RCDevClientEventHandler CommsRestored
        {
            add { AddHandler(CommsRestoredEvent, value); }
            remove { RemoveHandler(CommsRestoredEvent, value); }
        }

        /// <summary>
        /// Drives the exports of one package. A request moves from m_toStart to m_active when it
        /// starts and to m_complete when it finishes; a Busy result sends it back to m_toStart. All
        /// list changes happen under m_listLock, and StartExporting waits on that lock until
        /// ProcessExportList finds m_toStart and m_active both empty.
        /// </summary>
        private class ExportPackageManager
        {
            /// <summary>
            /// 15000 ms, i.e. a 15-second delay before retrying deferred requests while nothing is
            /// running.
            /// </summary>
            private const int DEF_PROCESS_LIST_INTERVAL = 15000;
            /// <summary>
            /// Result of StartExporting: the overall status plus the finished requests, copied into
            /// its own list.
            /// </summary>
            public class ExportPackageStatus
            {
                private ExportStatus m_exportStatus;
                public ExportStatus Status
                {
                    get { return m_exportStatus; }
                }

                public RCDevRecExportRequest[] ExportRequests
                {
                    // Returns a new array on each read, so callers cannot change the stored list.
                    get { return m_exportRequests.ToArray(); }
                }

                private List<RCDevRecExportRequest> m_exportRequests = new List<RCDevRecExportRequest>();

                public ExportPackageStatus(ExportStatus exportStatus, List<RCDevRecExportRequest> exportRequests)
                {
                    m_exportStatus = exportStatus;
                    m_exportRequests.AddRange(exportRequests);
                }
            }

            private RCExportPackageRequest m_exportPackageRequest;
            private RCDeviceClient m_deviceClient;
            private String m_waterMark;

            private event OnBeforeExportRequestHandler m_OnBeforeExportRequest;

            /// <summary>
            /// Invoked without a null check in OnExportRecordingComplete. With no subscriber the
            /// call throws into that method's outer catch, after the request's status and lists
            /// have already been updated.
            /// </summary>
            private event OnAfterExportRequestCompleteHandler m_OnAfterExportRequest;

            public event OnBeforeExportRequestHandler OnBeforeExportRequest
            {
                add { m_OnBeforeExportRequest += value; }
                remove { m_OnBeforeExportRequest -= value; }
            }

            public event OnAfterExportRequestCompleteHandler OnAfterExportRequest
            {
                add { m_OnAfterExportRequest += value; }
                remove { m_OnAfterExportRequest -= value; }
            }

            /// <summary>
            /// Guards all three lists and is also the monitor that StartExporting waits on and
            /// ProcessExportList pulses.
            /// </summary>
            private System.Object m_listLock = new System.Object();

            private List<RCDevRecExportRequest> m_active = new List<RCDevRecExportRequest>();

            private List<RCDevRecExportRequest> m_complete = new List<RCDevRecExportRequest>();

            private List<RCDevRecExportRequest> m_toStart = new List<RCDevRecExportRequest>();

            /// <summary>
            /// One-shot timer: StartProcessTimer arms it with an infinite period, so each arming
            /// fires once.
            /// </summary>
            private Timer m_processListTimer;

            private int m_processListTimerDueTime = ExportPackageManager.DEF_PROCESS_LIST_INTERVAL;

            /// <summary>
            /// The timer is created unarmed, and the pending list is filled before StartExporting
            /// runs its first pass.
            /// </summary>
            public ExportPackageManager(RCDeviceClient deviceClient, RCExportPackageRequest packageRequest, String waterMark)
            {
                this.m_deviceClient = deviceClient;
                this.m_waterMark = waterMark;
                this.InitProcessTimer();
                lock (m_listLock)
                {
                    this.m_exportPackageRequest = packageRequest;
                    this.m_toStart.AddRange(packageRequest.ExportRequests);
                }
            }

            private void InitProcessTimer()
            {
                // The single-argument Timer constructor does not start the timer;
                // StartProcessTimer arms it.
                m_processListTimer = new Timer(new TimerCallback(OnProcessListTimer));
            }

            private void StartProcessTimer()
            {
                m_processListTimer.Change(this.m_processListTimerDueTime, Timeout.Infinite);
            }

            private bool CanStartDVRExport(RCDevRecExportRequest exportRequest)
            {
                return true;
            }

            /// <summary>
            /// Only a request whose last result was Busy is held back; any other status, including
            /// Crashed, lets it be started again.
            /// </summary>
            private bool CanStartExport(RCDevRecExportRequest exportRequest)
            {
                //Check if the export is not busy to take up this export request
                if(exportRequest.ExportStatus == ExportStatus.Busy)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Completion callback for each BeginExportRecording; AsyncState is the request itself,
            /// passed as the last argument there. If the End call throws, the status stays Crashed.
            /// Every outcome goes through UpdatePackageManager so that the lists keep moving.
            /// </summary>
            private void OnExportRecordingComplete(IAsyncResult asyncResult)
            {
                try
                {
                    ExportStatus exportStatus = ExportStatus.Crashed;
                    RCDevRecExportRequest request = asyncResult.AsyncState as RCDevRecExportRequest;
                    try
                    {
                        exportStatus = m_deviceClient.EndExportRecording(asyncResult);
                    }
                    catch (Exception exp)
                    {
                        LOG.ERROR(true, "ExportRecording Failed with:{0}", exp.Message);
                    }

                    // The outcome is stored on the request before the lists change, so the next
                    // scheduling pass and StartExporting's final check see it.
                    request.ExportStatus = exportStatus;
                    if (exportStatus == ExportStatus.Success)
                    {
                        UpdatePackageManager(request, exportStatus);
                    }
                    else if (exportStatus == ExportStatus.Busy)
                    {
                        UpdatePackageManager(request, exportStatus);
                    }
                    else
                    {
                        LOG.WARN(true, "Export of recording {0}, failed to complete: {1}", request.RecID, exportStatus.ToString());
                        UpdatePackageManager(request, exportStatus);
                    }

                    //Raise the after export request event
                    m_OnAfterExportRequest(request);
                }
                catch (Exception)
                {
                    LOG.ERROR(true, "Failed to identify and process the export recording request that has completed");
                }
            }

            /// <summary>
            /// Timer callback, run on a thread-pool thread; it repeats the scheduling pass for
            /// requests deferred as Busy.
            /// </summary>
            private void OnProcessListTimer(object stateInfo)
            {
                ProcessExportList();
            }

            /// <summary>
            /// Scheduling pass; returns true when nothing is pending or running. It starts every
            /// startable request and defers Busy ones. It pulses the waiting StartExporting thread
            /// once both lists are empty, and arms the timer to retry when requests remain but none
            /// are running.
            /// </summary>
            private bool ProcessExportList()
            {
                bool bRet = false;
                //Synchronized delegate so recursive calls to process export lists are protected
                lock (m_listLock)
                {
                    if (m_toStart.Count == 0 && m_active.Count == 0)
                    {
                        bRet = true;
                        // Wakes StartExporting, which is blocked in Monitor.Wait on the same lock;
                        // this method is the only one that releases it, so any path that leaves a
                        // request stranded outside all three lists would hang the package export.
                        Monitor.Pulse(m_listLock);
                    }
                    else if (m_toStart.Count > 0)
                    {
                        // Deferred requests go into a new list that replaces m_toStart after the
                        // loop, because m_toStart cannot be changed while it is being enumerated.
                        List<RCDevRecExportRequest> exportReqList = new List<RCDevRecExportRequest>();
                        //Start any pending exports in this package
                        foreach (RCDevRecExportRequest request in m_toStart)
                        {
                            if (this.CanStartExport(request))
                            {
                                try
                                {
                                    // Each handler must return a progress handler because
                                    // ExportRecording rejects a null one; with no subscriber this
                                    // call throws, and the request is logged and completed as
                                    // Crashed below.
                                    RCProgressHandler progressHandler = m_OnBeforeExportRequest(request);
                                    AsyncCallback callback = new AsyncCallback(this.OnExportRecordingComplete);

                                    m_deviceClient.BeginExportRecording(request,
                                                                Path.Combine(this.m_exportPackageRequest.Path, this.m_exportPackageRequest.PackageName),
                                                                request.GetHashKey,
                                                                progressHandler,
                                                                request,
                                                                this.m_waterMark,
                                                                callback,
                                                                request);

                                    // Added after BeginExportRecording returns. A completion
                                    // callback on another thread blocks on m_listLock, so its
                                    // Remove happens only after this Add.
                                    m_active.Add(request);
                                }
                                catch (Exception exp)
                                {
                                    LOG.ERROR(true, "Failed to start export of recording {0}: {1}", request.RecID, exp.Message);
                                    request.ExportStatus = ExportStatus.Crashed;
                                    // A request that fails to start counts as finished and
                                    // Crashed, so it cannot hold up the package.
                                    m_complete.Add(request);
                                }
                            }
                            else
                            {
                                //Cannot start export at this point, hold on to it
                                exportReqList.Add(request);
                            }
                        }
                        this.m_toStart = exportReqList;
                        // Covers the case where every pending request failed to start and nothing
                        // is running.
                        if (m_toStart.Count == 0 && m_active.Count == 0)
                        {
                            bRet = true;
                            Monitor.Pulse(m_listLock);
                        }

                        // Example: two requests remain, both Busy, and none are running. The first
                        // is marked Crashed, so on the tick 15 s later CanStartExport lets it
                        // start again while the second stays deferred.
                        if (m_toStart.Count != 0 && m_active.Count == 0)
                        {
                            //Check if all the export requests are in busy state
                            bool bIsBusy = true;
                            foreach (RCDevRecExportRequest expReq in m_toStart)
                            {
                                if (expReq.ExportStatus != ExportStatus.Busy)
                                {
                                    bIsBusy = false;
                                    break;
                                }
                            }

                            //Take the first export request and mark it as crashed so that process loop doesnt go on forever
                            if(bIsBusy)
                                m_toStart[0].ExportStatus = ExportStatus.Crashed;
                                
                            StartProcessTimer();
                        }
                    }
                }

                return bRet;
            }

            /// <summary>
            /// Blocks the calling thread until the package drains. The first pass and the Wait
            /// happen under one lock, so a pulse from a completion callback cannot fall between
            /// them and be missed. Once the lists are empty, every request has reached m_complete.
            /// </summary>
            public ExportPackageStatus StartExporting()
            {
                ExportStatus exportStatus = ExportStatus.Success;
                //Synchronized delegate so recursive calls to process export lists are protected
                lock (m_listLock)
                {
                    //Process the export list
                    bool bDone = ProcessExportList();

                    //Wait till all the exports are complete
                    if (!bDone)
                        Monitor.Wait(m_listLock);
                }

                //Mark the status as crashed if any of the export was crashed
                foreach (RCDevRecExportRequest request in this.m_complete)
                {
                    // Any request that did not succeed makes the overall status Crashed;
                    // ExportRecordingPackage then checks the individual requests itself.
                    if (request.ExportStatus != ExportStatus.Success)
                    {
                        exportStatus = ExportStatus.Crashed;
                        break;
                    }
                }

                return new ExportPackageStatus(exportStatus, this.m_complete);
            }

            /// <summary>
            /// Busy results go back to m_toStart for a later retry; any other status is final and
            /// goes to m_complete. The scheduling pass runs after the lock is released and may
            /// start deferred requests or wake StartExporting.
            /// </summary>
            public void UpdatePackageManager(RCDevRecExportRequest exportRequest, ExportStatus exportStatus)
            {
                //Synchronized delegate so recursive calls to process export lists are protected
                lock (m_listLock)
                {
                    if (exportStatus == ExportStatus.Busy)
                    {
                        this.m_active.Remove(exportRequest);
                        this.m_toStart.Add(exportRequest);
                    }
                    else
                    {
                        this.m_active.Remove(exportRequest);
                        this.m_complete.Add(exportRequest);
                       
                    }
                }

                //Check for any other deferred export starts
                ProcessExportList();

            }

            /// <summary>
            /// Pending requests move to m_complete with their current status and are not started.
            /// Running ones are asked to cancel but stay in m_active until their completion
            /// callbacks move them on and eventually pulse StartExporting. A failed cancel is
            /// logged for that request and does not stop the others.
            /// </summary>
            public void CancelExporting()
            {
                //Synchronized delegate so recursive calls to process export lists are protected
                lock (m_listLock)
                {
                    this.m_complete.AddRange(this.m_toStart);
                    this.m_toStart.Clear();

                    foreach (RCDevRecExportRequest request in this.m_active)
                    {
                        try
                        {
                            // Called while m_listLock is held, so completion callbacks that need
                            // the lock wait until this loop ends.
                            this.m_deviceClient.CancelExportRecording(request);
                        }
                        catch (Exception exp)
                        {
                            String strStartTime;
                            try
                            {
                                strStartTime = request.StartUtc.ToLocalTime().ToString();
                            }
                            catch(Exception)
                            {
                                strStartTime = request.StartUtc.ToString();
                            }
                            String strEndTime;
                            try
                            {
                                strEndTime = request.EndUtc.ToLocalTime().ToString();
                            }
                            catch (Exception)
                            {
                                strEndTime = request.EndUtc.ToString();
                            }

                            LOG.ERROR(true, "Unble to cancel export for: {0}:{1}:{2}. Reason: {3}",
                                               request.Device.FullName,
                                               strStartTime,
                                               strEndTime,
                                               exp.Message);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Simulated exporter: it writes a text file in place of a recording, reports progress and
        /// checks for cancellation between steps.
        /// </summary>
        private class DummyRecordingExporter : RCBaseRecExporter
        {
            private bool m_cancelled = false;
            private object m_lock = new object();

            public DummyRecordingExporter() :
                base()
            {
            }

            public DummyRecordingExporter(string strToken, object devMngr)
                : base(strToken, devMngr)
            {
            }

            /// <summary>
            /// Works in one tick per 30 s of requested range; each tick writes a line and sleeps 2
            /// s. Example: a 10-minute range gives 20 ticks, about 40 s of work, with progress
            /// 0.05, 0.10 and so on up to 1 on the last tick. With 0 ticks the file is created
            /// empty and Crashed is returned.
            /// </summary>
            public override ExportStatus ExportRecordingClip(RCDevRecExportRequest recRequest, RCDevRecExportInfo recInfo, RCProgressHandler progHandler, object progUserParam, RCParam[] exportParams)
            {
                TimeSpan range = recRequest.EndUtc - recRequest.StartUtc;
                // Convert.ToInt32 rounds to the nearest integer, with ties going to the even one.
                // So 45 s gives 1.5, which becomes 2; 75 s gives 2.5, which also becomes 2; and 15
                // s or less becomes 0.
                int ticks = Convert.ToInt32(range.TotalSeconds / 30);

                // Both start empty. If the parameters lack them, the file is created in the
                // current directory with only the extension as its name.
                String strOutputFolder = "";
                String strOutputFile = "";
                ExportStatus expStatus = ExportStatus.Crashed;
                //Scan through the export parameter array and extract the filename and output folder name
                for (int ndx = 0; ndx < exportParams.Length; ndx++)
                {
                    switch (exportParams[ndx].FullName)
                    {
                        case "PelviVel.Export.Param.ExportPath.String":
                            strOutputFolder = exportParams[ndx].AsString;
                            break;
                        case "PelviVel.Export.Param.ExportName.String":
                            strOutputFile = exportParams[ndx].AsString;
                            break;
                    }
                }

                String strExportExtn = "";
                switch (recRequest.ExportType)
                {
                    case "ExportTypeMP4":
                        strExportExtn = ".mp4";
                        break;

                    case "ExportTypeNative":
                        strExportExtn = ".rex";
                        break;

                    default:
                        strExportExtn = "";
                        break;
                }
                
                // Same extension that CreateHTMLIndexFile puts on its links, so the page links to
                // this file.
                strOutputFile += strExportExtn;

                double prog = 0;
                using (StreamWriter fileWriter = File.CreateText(Path.Combine(strOutputFolder, strOutputFile)))
                {
                    //Loop with 30 second intervals till the desired start
                    for (int i = 1; i <= ticks; i++)
                    {
                        //Write a line into the output file and pause for 2 seconds
                        fileWriter.WriteLine("All work and no play makes Jack a dull boy!");
                        System.Threading.Thread.Sleep(2000);

                        //Check the cancelled flag to see if someone has called the cancel method
                        lock (m_lock)
                        {
                            // Cancellation is noticed only between ticks, up to 2 s after the flag
                            // is set, and returns Success with the partial file.
                            if (m_cancelled == true)
                            {
                                fileWriter.WriteLine("Export has been cancelled at progress: {0}", prog.ToString());
                                expStatus = ExportStatus.Success;
                                break;
                            }
                        }

                        //Increment the progress until the desired start point of export is reached
                        if (i < ticks)
                        {
                            // Progress is i/ticks for all but the last tick, e.g. tick 3 of 20
                            // reports 0.15. The last tick reports exactly 1, which also sets the
                            // completion flag in the event args.
                            prog = (double)(i / (double)ticks);
                        }
                        else
                        {
                            expStatus = ExportStatus.Success;
                            prog = 1;
                        }

                        //Call back with the progress for this tick
                        if(progHandler != null)
                           progHandler(this, new RCProgressEventArgs(new RCProgress(prog), progUserParam, prog == 1));
                    }
                }

                return expStatus;
            }

            /// <summary>
            /// Sets the flag that ExportRecordingClip polls; nothing here clears it, so this
            /// instance stays cancelled afterwards.
            /// </summary>
            public override ExportStatus CancelExportRecordingClip(RCDevRecExportRequest requestInfo)
            {
                //Lock the shared resource for cancel operation
                lock (m_lock)
                {
                    //Set the watch dog flag to be checked 
                    m_cancelled = true;
                }
                return ExportStatus.Success;
            } 
        }
    }

}
