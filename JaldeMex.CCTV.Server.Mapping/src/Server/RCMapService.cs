/*
 * This is the mapping service component for PelviVel. It is responsible
 * for managing mapset storage and accounting and delivery.
 */

using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Schema;
using Galvoza.NetMedEx.Utility;
using System.Security.Cryptography;
using JaldeMex.CCTV.Server.Properties;
using JaldeMex.CCTV.Server.Store;
using ICSharpCode.SharpZipLib.Zip;

namespace JaldeMex.CCTV.Server
{
    /// <summary>
    /// The new PelviVel mapping component for nicer maps.
    /// </summary>
    /// <remarks>
    /// This new component allows users to upload their own maps as opposed to requiring them
    /// to run a command line tool. The structure of mapsets is identical to that produced by
    /// the command line parser used in the original prototype version of the PelviVel
    /// product. This allows us to create mapsets easily using the command line utility in our
    /// development lab wrapped up with all of the associated data for the mapset as constructed
    /// by the command line parser.
    /// 
    /// The new system however makes it easier for users to upload new maps for their buildings as
    /// and when they make changes to the source map files. This requires a certain amount of integration
    /// whereby the mapping service must be able to access data from the schedule subsystem for options
    /// such as suppressing schedule based camera triggers on displayed maps. The system is designed however
    /// to be optional, with maps being displayed just as easily without the mapping component or schedule
    /// subsystem.
    /// </remarks>
    [RCEvent(new string[] 
    {
        "PelviVel.Mapping.Event.MapsetAdded",
        "PelviVel.Mapping.Event.MapsetUpdated",
        "PelviVel.Mapping.Event.MapsetDeleted"    
    }, PropagateToClient = true)]
    public class RCMapService : RCClientServiceBase, IRCMapService, IRCResContainer
    {
        #region Constants

        /// <summary>
        /// The extension of mapset archive files
        /// </summary>
        const string MapsetExtension = ".mapset";

        /// <summary>
        /// The wild card pattern for locating valid iPix HTML home pages
        /// </summary>
        const string HOME_PAGE_PATTERN = "index.htm*";

        /// <summary>
        /// The size of buffers used during zip operations
        /// </summary>
        const int ZIP_BUFFER_SIZE = 10 * 1024;

        /// <summary>
        /// The name of the security token passed as a header with the requested url
        /// </summary>
        const string SecurityTokenHeader = "x-pelvivel-token";

        /// <summary>
        /// The target URL for triggers that jump the user to the map
        /// </summary>
        public const string TriggerUrl = "video://targets/";

        #endregion

        #region Static variables

        /// <summary>
        /// The static variable values for this class
        /// </summary>
        static readonly RCServiceInfo sm_info = new RCServiceInfo(
            "PelviVel.Mapping",
            new Type[] { typeof(IRCMapService) });

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        /// <param name="mapStore">The mapset store</param>
        public RCMapService(IRCMapStore mapStore)
            : base(sm_info)
        {
            ParamCheck.NotNull(mapStore);
            m_mapStore = mapStore;
        }

        #endregion

        #region Members

        /// <summary>
        /// The object we are using as the mapset storage interface
        /// </summary>
        IRCMapStore m_mapStore;

        /// <summary>
        /// The web server that serves up mapset data to the viewers
        /// </summary>
        HttpServer m_webServer;

        /// <summary>
        /// contains a list of in progress mapset uploads - keyed by string
        /// </summary>
        Hashtable m_uploads = new Hashtable();

        #endregion

        #region Map folder management functions

        string GetMapsetFolderPath(RCMapset mapset)
        {
            ParamCheck.NotNull(mapset);
            return GetMapsetFolderPath(mapset.Path);
        }

        string GetMapsetFolderPath(string path)
        {
            ParamCheck.NotNullOrEmpty(path);
            return Path.Combine(m_mapStore.MapRootFolder, path);
        }

        string GetMapsetArchivePath(RCMapset mapset)
        {
            ParamCheck.NotNull(mapset);
            return GetMapsetArchivePath(mapset.Path);
        }

        string GetMapsetArchivePath(string path)
        {
            ParamCheck.NotNullOrEmpty(path);
            return Path.Combine(m_mapStore.MapArchiveFolder, path + MapsetExtension);
        }

        #endregion

        #region Self cast reference

        IRCMapService IThis
        {
            get
            {
                return this;
            }
        }

        #endregion

        #region Event handling functions

        /// <summary>
        /// Called whenever an XML document validation error occurs when parsing JASC XML
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The event arguments</param>
        private void OnXmlValidationError(object sender, ValidationEventArgs e)
        {
            LOG.WARN(
                false,
                "XML Validation error: '{0}' severity '{1}'", 
                e.Message, 
                e.Severity);
        }

        /// <summary>
        /// Called to raise a mapset event of any type
        /// </summary>
        /// <param name="eventType">The type of event being raised</param>
        /// <param name="mapsetID">The mapset ID that was changed</param>
        private void RaiseMapEvent(string eventType, string mapsetID)
        {
            RaiseEvent(
                eventType, 
                mapsetID, 
                new RCParam("PelviVel.Mapping.Event.Param.MapsetID.String", mapsetID));
        }

        #endregion

        #region Map Validation code

        /// <summary>
        /// Perform validation of http url headers
        /// </summary>
        /// <param name="sender">The sender of the validation request</param>
        /// <param name="args">The arguments relating to the header validation</param>
        private void OnValidatingHeaders(object sender, HttpHeaderValidateArgs args)
        {
            // Get the requested URL
            string url = args.Url.ToString();

            // Get the security token value
            string token = args[SecurityTokenHeader];

            // Decide what type of resource is being validated
            string urlLower = url.ToLower();
            if (urlLower.EndsWith(".htm") || urlLower.EndsWith(".html"))
            {
                // We're validating a request for an HTML page so first check that the client has
                // user the right permission to fetch maps.
                if (!CanUseMapsets(token))
                {
                    LOG.WARN(false, "Token not valid in requested map header");
                    args.IsValid = false;
                    return;
                }

                // The user is valid so now check that the user has access to the requested map
                string[] pathParts = url.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
                if (pathParts.Length > 0)
                {
                    // The first part is the mapset's folder: its Path, as the viewer builds the URL.
                    RCMapset[] maps = Array.FindAll(m_mapStore.ListMapsets(),
                        map => string.Equals(map.Path, pathParts[0], StringComparison.OrdinalIgnoreCase));

                    // NOTE : If the path is valid then find the mapset at that path
                    if (maps.Length == 0)
                    {
                        LOG.WARN(false, "Unknown mapset requested: {0}", url);
                        args.IsValid = false;
                        return;
                    }

                    // Determine whether or not the user can view the maps in the returned collection. We will
                    // only allow it if they can view every one of them
                    foreach (RCMapset map in maps)
                    {
                        // Check that the user can view this mapset
                        if (!CanViewMapset(token, map.MapsetID))
                        {
                            LOG.WARN(false, "User cannot view mapset {0}", map.MapsetID);
                            args.IsValid = false;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether or not the user can view location maps
        /// </summary>
        /// <param name="token">The user token</param>
        /// <returns>True if the user can view maps, otherwise false</returns>
        [RCPermission("PelviVel.Mapping.Permission.CanUseMaps")]
        bool CanUseMapsets(string token)
        {
            try
            {
                using (Authenticate(token))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether or not the user can view location maps
        /// </summary>
        /// <param name="token">The user token</param>
        /// <param name="mapsetID">The mapset being requested</param>
        /// <returns>True if the user can view maps, otherwise false</returns>
        [RCPermission("PelviVel.Mapping.Permission.CanUseMaps")]
        bool CanViewMapset(string token, string mapsetID)
        {
            try
            {
                using (Authenticate(token))
                {
                    return CanAccess(mapsetID);
                }
            }
            catch 
            {
                return false;
            }
        }

        #endregion

        #region Service Configuration

        protected override string GetLicenseProductName()
        {
            return "PelviVel.Mapping";
        }

        protected override void OnSetParam(RCParam param)
        {
            switch (param.FullName)
            {
                case "PelviVel.Mapping.Param.HttpDocRoot.String":
                    ParamCheck.CanCreateWritableDirectory(param.AsString);
                    break;
            }
            base.OnSetParam(param);
        }

        protected override void OnHosted()
        {
            m_webServer = new HttpServer(
                m_mapStore.MapRootFolder,
                DefVal("PelviVel.Mapping.Param.HttpAddr.String", "0.0.0.0").AsString,
                DefVal("PelviVel.Mapping.Param.HttpPort.Integer", 8080).AsInt32,
                DefVal("PelviVel.Mapping.Param.HttpListenQueue.Integer", 16).AsInt32,
                DefVal("PelviVel.Mapping.Param.HttpPriority.Integer", 2).AsInt32,
                DefVal("PelviVel.Mapping.Param.HttpKeepAliveThreshold.Integer", 128).AsInt32,
                DefVal("PelviVel.Mapping.Param.HttpMaxRequests.Integer", 512).AsInt32,
                DefVal("PelviVel.Mapping.Param.HttpRxTimeout.TimeSpan", TimeSpan.FromSeconds(10.0)).AsTimeSpan);
            m_webServer.ValidatingHeaders += OnValidatingHeaders;
        }

        #endregion

        #region Disposal

        protected override void Dispose(bool isDisposing)
        {
            try
            {
                if (isDisposing)
                {
                    m_webServer.Shutdown();
                }
            }
            finally
            {
                base.Dispose(isDisposing);
            }
        }

        #endregion

        #region Mapset Parsing

        /// <summary>
        /// Parses a mapset and extracts required attributes
        /// </summary>
        /// <param name="folder">The folder containing the mapset</param>
        /// <returns>The mapset</returns>
        public RCMapset ParseMapset(string folder, string mapsetName, RCMapset existing, string progress)
        {
            ParamCheck.NotNullOrEmpty(mapsetName);
            ParamCheck.NotNullOrEmpty(folder);

            // Locate all of the map pages
            String[] pages = RCMapsetParser.FindMapsetPages(folder);
            if (pages.Length < 1)
            {
                throw new ArgumentException("Mapset has no pages");
            }

            // Create a table of maps indexed by their ID      
            MapObjectTable mobjTable = new MapObjectTable();

            // Iterate through the html pages looking for maps
            for (int page = 0; page < pages.Length; page++)
            {
                UpdateProgressValue(progress, page / (double)pages.Length);
                String doc = pages[page];
                RCMapsetParser.GetPageTriggers(doc, folder, mobjTable);
                RCMapsetParser.GetPageObjects(doc, folder, mobjTable);
            }

            // Determine if this is a new map or an update of an existing one
            if (existing != null)
            {
                // Now organize the items into the different types
                List<RCMapObject> objects = new List<RCMapObject>();

                foreach (RCMapObject obj in existing.MapObjects)
                {
                    if (mobjTable.ContainsKey(obj.ObjectID))
                    {
                        objects.Add(obj);
                        mobjTable.Remove(obj.ObjectID);
                    }
                }

                // Add all unmatched map objects (they are new)
                objects.AddRange(mobjTable.Values);

                // Create the new map
                string oldPath = existing.Path;
                existing = new RCMapset(
                    existing.MapsetID,
                    mapsetName,
                    Path.GetFileNameWithoutExtension(folder),
                    objects.ToArray());

                // Store the map
                m_mapStore.UpdateMapset(existing);

                // Notify viewers of the mapset change
                RaiseMapEvent(
                    "PelviVel.Mapping.Event.MapsetUpdated",
                    existing.MapsetID);

                // Delete the existing mapset data
                try
                {
                    Directory.Delete(Path.Combine(m_mapStore.MapRootFolder, oldPath), true);
                }
                catch (Exception error)
                {
                    LOG.WARN(true, "Failed to delete existing mapset data: {0}", error.Message);
                }
                try
                {
                    File.Delete(GetMapsetArchivePath(oldPath));
                }
                catch (Exception error)
                {
                    LOG.WARN(true, "Failed to delete existing mapset archive: {0}", error.Message);
                }

                // Return the parsed map
                return m_mapStore.GetMapset(existing.MapsetID);
            }
            else
            {
                // Now organize the items into the different types
                RCMapObject[] objects = new RCMapObject[mobjTable.Count];
                mobjTable.Values.CopyTo(objects, 0);

                // Create the new map
                RCMapset mapset = new RCMapset(
                    RCObject.GetNewID(),
                    mapsetName,
                    Path.GetFileNameWithoutExtension(folder),
                    objects);

                // Store the newly parsed mapset
                m_mapStore.AddMapset(mapset);

                // Notify viewers of the mapset change
                RaiseMapEvent(
                    "PelviVel.Mapping.Event.MapsetAdded",
                    mapset.MapsetID);

                // Return the mapset to the caller
                return mapset;
            }
        }

        #endregion

        #region IRCMapService Members

        [RCPermission("PelviVel.Mapping.Permission.CanUseMaps")]
        RCMapset IRCMapService.GetMapset(string token, string mapsetID)
        {
            ParamCheck.NotNullOrEmpty(mapsetID);
            using (Authenticate(token))
            {
                CheckCanAccess(mapsetID);
                return m_mapStore.GetMapset(mapsetID);
            }
        }

        [RCPermission("PelviVel.Mapping.Permission.CanUploadMap")]
        string IRCMapService.StartMapsetUpload(string token, string mapsetName, string existID)
        {
            using (Authenticate(token))
            {
                RCMapset existing = null;

                // Determine if this upload is a replacement for an existing mapset
                if (!String.IsNullOrEmpty(existID))
                {
                    // The client is trying to update a mapset so ensure that they
                    // have permission to do so.
                    CheckHasPermission("PelviVel.Mapping.Permission.CanUpdateMapset");
                    existing = m_mapStore.GetMapset(existID);
                    if (existing == null)
                    {
                        LOG.ERROR(true, "Mapset '{0}' doesn't exist", existID);
                        throw new ArgumentException("No such mapset");
                    }
                    CheckCanAccess(existID);
                }

                // Create a unique cookie ID for this client
                using (SyncRoot.Enter())
                {
                    String cookie = Guid.NewGuid().ToString("N");

                    // Create the folder to store the extracted data
                    String folder = GetMapsetFolderPath(cookie);
                    String mapArchive = GetMapsetArchivePath(cookie);
                    ParamCheck.CanCreateWritableDirectory(folder);

                    // Hook into the upload queue - we only support uploading data once per cookie
                    MapUpload upload = new MapUpload(
                        mapArchive,
                        folder,
                        mapsetName,
                        existing);
                    m_uploads.Add(cookie, upload);
                    return cookie;
                }
            }
        }
        [RCPermission("PelviVel.Mapping.Permission.CanUploadMap")]
        void IRCMapService.UploadChunk(string token, string cookie, int chunkID, byte[] data)
        {
            using (Authenticate(token))
            {
                MapUpload upload;
                using (SyncRoot.Enter())
                {
                    // Locate the upload cookie object
                    upload = m_uploads[cookie] as MapUpload;
                    if (upload == null)
                    {
                        LOG.ERROR(true, "Invalid upload cookie supplied");
                        throw new ArgumentException("Invalid upload cookie supplied");
                    }

                    // Upload the data to the chunk
                    try
                    {
                        upload.AddChunk(data, chunkID);
                    }
                    catch (Exception error)
                    {
                        LOG.ERROR(true, "Failed to upload chunk: {0}", error.Message);
                        m_uploads.Remove(cookie);
                        upload.Cleanup();
                        upload.Dispose();
                        throw;
                    }
                }
            }
        }

        [RCPermission("PelviVel.Mapping.Permission.CanUploadMap")]
        RCMapset IRCMapService.CompleteMapsetUpload(string token, string cookie, string sha1Hash, string progressID)
        {
            using (Authenticate(token))
            {
                MapUpload upload = null;
                using (SyncRoot.Enter())
                {
                    // Locate the upload cookie object
                    upload = m_uploads[cookie] as MapUpload;
                }

                // Make sure the cookie was valid
                if (upload == null)
                {
                    LOG.ERROR(true, "Invalid upload cookie supplied");
                    throw new ArgumentException("Invalid upload cookie supplied");
                }

                // Validate the client has permission to complete the upload
                if (upload.IsReplacement)
                {
                    // The client is trying to update a mapset so ensure that they
                    // have permission to do so.
                    CheckHasPermission("PelviVel.Mapping.Permission.CanUpdateMapset");
                }

                // Save the extraction folder
                String folder = upload.Folder;

                // NOTE : This method requires expensive disk operations therefore
                // it is not called whilst holding the sync root lock.
                try
                {
                    try
                    {
                        // Rename the upload to the requested mapset name
                        upload.CompleteUpload(sha1Hash);
                    }
                    catch (Exception error)
                    {
                        // Delete the broken upload object
                        LOG.ERROR(true, "Failed to complete mapset upload: {0}", error.Message);
                        upload.Cleanup();
                        throw;
                    }
                }
                finally
                {
                    // Remove the cookie from the collection of available cookies
                    m_uploads.Remove(cookie);

                    // Clean up the cookie at this point
                    upload.Dispose();
                }

                // We now need to create a progress notification interface so that the caller
                // can see what has happened whilst we are parsing the mapset
                CreateProgress(progressID, Resources.ParsingMapsMsg);

                // Parse the mapset and sign it off                
                try
                {
                    RCMapset mapset = ParseMapset(folder, upload.MapsetName, upload.Existing, progressID);
                    return mapset;
                }
                catch (Exception error)
                {
                    LOG.ERROR(true, "Failed to parse mapset: {0}", error.Message);

                    // If for some reason the upload could not be parsed then clean up
                    upload.Cleanup();

                    // Rethrow the exception
                    throw;
                }
                finally
                {
                    // Clean up the progress interface
                    RemoveProgress(progressID);
                }
            }
        }

        [RCPermission("PelviVel.Mapping.Permission.CanUploadMap")]
        void IRCMapService.CancelUpload(string token, string cookie)
        {
            using (Authenticate(token))
            {
                using (SyncRoot.Enter())
                {
                    // Locate the upload cookie object
                    MapUpload upload = m_uploads[cookie] as MapUpload;
                    if (upload != null)
                    {
                        // Remove the cookie from the collection of available cookies
                        m_uploads.Remove(cookie);

                        upload.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Update the mapset to the specified parameters
        /// </summary>
        /// <param name="token">The user token</param>
        /// <param name="mapsetID">The target mapset ID</param>
        /// <param name="objects">The new objects in the mapset</param>
        [RCPermission("PelviVel.Mapping.Permission.CanUpdateMapset")]
        void IRCMapService.UpdateMapset(string token, string mapsetID, RCMapObject[] objects)
        {
            ParamCheck.NotNullOrEmpty(mapsetID);
            ParamCheck.NotNull(objects);

            using (Authenticate(token))
            {
                RCMapset current = m_mapStore.GetMapset(mapsetID);
                if (current == null)
                {
                    LOG.WARN(true, "Mapset '{0}' doesn't exist", mapsetID);
                    return;
                }
                if(!CanAccess(mapsetID))
                {
                    LOG.WARN(true, "User cannot access mapset '{0}'", mapsetID);
                    return;
                }
                MapObjectList updated = new MapObjectList();

                // Iterate through the existing objects updating them with new data
                foreach (RCMapObject obj in current.MapObjects)
                {
                    // Locate the updated version of this object supplied by the caller
                    bool found = false;
                    foreach (RCMapObject update in objects)
                    {
                        if (update.ObjectID == obj.ObjectID && update.ObjectType == obj.ObjectType)
                        {
                            // Update anything that client can't modify
                            update.ObjectKey = obj.ObjectKey;
                            update.ObjectType = obj.ObjectType;

                            updated.Add(update);
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        // Add existing objects as well to remove
                        // them from the store
                        updated.Add(obj);
                    }
                }

                // Store the updated mapset
                RCMapset updatedMapset = new RCMapset(current.MapsetID, current.Name, current.Path, updated.ToArray());
                m_mapStore.UpdateMapset(updatedMapset);

                // Notify viewers
                RaiseMapEvent("PelviVel.Mapping.Event.MapsetUpdated", updatedMapset.MapsetID);

            }
        }

        [RCPermission("PelviVel.Mapping.Permission.CanDeleteMapset")]
        void IRCMapService.DeleteMapset(string token, string mapsetID)
        {
            ParamCheck.NotNullOrEmpty(mapsetID);
            using (Authenticate(token))
            {
                RCMapset current = m_mapStore.GetMapset(mapsetID);
                if (current == null)
                {
                    LOG.WARN(true, "Mapset '{0}' doesn't exist", mapsetID);
                    return;
                }
                if(!CanAccess(mapsetID))
                {
                     LOG.WARN(true, "User can't access mapset '{0}'", mapsetID);
                     return;
                }
                m_mapStore.DeleteMapset(mapsetID);
                try
                {
                    Directory.Delete(GetMapsetFolderPath(current), true);
                }
                catch (Exception error)
                {
                    LOG.WARN(true, "Failed to delete mapset folder : {0}", error.Message);
                }
                try
                {
                    File.Delete(GetMapsetArchivePath(current));
                }
                catch (Exception error)
                {
                    LOG.WARN(true, "Failed to delete mapset archive: {0}", error.Message);
                }

                // Notify viewers
                RaiseMapEvent("PelviVel.Mapping.Event.MapsetDeleted", mapsetID);
            }
        }

        [RCPermission("PelviVel.Mapping.Permission.CanUseMaps")]
        RCMapset[] IRCMapService.ListMapsets(string token)
        {
            using (Authenticate(token))
            {

                MapsetList all = new MapsetList(m_mapStore.ListMapsets());
                MapsetList final = new MapsetList(all.Count);
                foreach (RCMapset mapset in all)
                {
                    if (CanAccess(mapset.MapsetID))
                    {
                        final.Add(mapset);
                    }
                }

                return final.ToArray();
            }
        }

        [RCPermission("PelviVel.Mapping.Permission.CanDownloadMap")]
        byte[] IRCMapService.DownloadMapset(string token, string mapsetID)
        {
            using (Authenticate(token))
            {
                // Find the mapset
                RCMapset mapset = m_mapStore.GetMapset(mapsetID);
                if (mapset == null || !CanAccess(mapsetID))
                {
                    LOG.ERROR(true, "No such mapset");
                    throw new ArgumentException("No such mapset");
                }

                // Get the path to the mapset archive
                String path = GetMapsetArchivePath(mapset);

                // Check the file exists
                if (!File.Exists(path))
                {
                    LOG.ERROR(true, "No such mapset");
                    throw new ArgumentException("No such mapset");
                }

                // Open the file and read the full contents
                using (FileStream fs = File.OpenRead(path))
                {
                    byte[] data = new byte[fs.Length];
                    int read = 0;
                    while (read < fs.Length)
                    {
                        read += fs.Read(data, read, data.Length - read);
                    }

                    // Return the data to the caller
                    return data;
                }
            }
        }

        #endregion

        #region IRCResContainer Members

        IRCResource IRCResContainer.GetResourceInfo(String resourceID)
        {
            if (String.IsNullOrEmpty(resourceID))
            {
                return null;
            }
            else
            {
                return m_mapStore.GetMapset(resourceID);
            }
        }

        #endregion
    }
}
