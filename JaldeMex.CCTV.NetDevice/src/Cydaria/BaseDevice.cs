/*
 * Represents a network camera reached over HTTP, reading its settings through param.cgi "list"
 * requests and tracking whether it answers. The constructor registers a state service, publishes a
 * configuration URL and starts keepalive polling with placeholder source and viewer counts.
 * Keepalive and reconnect both go through QueryDevice, which lists a parameter group and flips the
 * Connected state, raising an event only when that state changes. The first successful query runs
 * Initialize, which reads the real counts, adds a PTZ service when the camera reports PTZ support,
 * and raises a device-updated event.
 */
using System;
using System.Net;

using JaldeMex.CCTV;

namespace JaldeMex.CCTV.NetDevice.Cydaria {
   internal abstract class BaseDevice : RCNetDeviceBase {

      public const string DevSubType = "PelviVel.Devices.SubType.Camera";

      const string ParamNoSources = "ImageSource.NbrOfSources";
      const string MaxViewers = "Image.MaxViewers";

      const int KEEPALIVE_POLL_TIME_MS = 30000;   // unusually long, only interested in detecting 'offline'

      /// <summary>
      /// Stays null when Username is empty, so requests are sent without credentials.
      /// </summary>
      NetworkCredential m_credentials;

      int m_sourceCount;
      int m_maxViewers;

      bool m_initialized;

      CydariaStateService m_stateSvc;
      RCPtzService m_ptzSvc;

      public BaseDevice(RCDevice device)
         : base(device) {
         if (!String.IsNullOrEmpty(Username)) {
            m_credentials = new NetworkCredential(Username, Password);
         }

         m_stateSvc = new CydariaStateService();
         RegisterService(m_stateSvc);

         RCParam configUrlParam = new RCParam("PelviVel.Devices.Param.ConfigUrl.String",
           String.Format("http://{0}/operator/basic.shtml", this.NetworkAddress));
         SetParam(configUrlParam);

         // allow service set-up without knowing CCTV encoder configuration.
         m_sourceCount = 1;
         m_maxViewers = 10;

         StartKeepaliveCheck(KEEPALIVE_POLL_TIME_MS);
      }

      void OnInitialization() {
         Initialize();
      }

      void Initialize() {
         try {
	      // A failed read has already set m_sourceCount to 0 through the out parameter, so the
	      // default must be assigned again.
	      if (!TryGetDeviceInt(ParamNoSources, out m_sourceCount)) {
                 LOG.WARN(true, "Failed to find the number of sources for axis device");
                 m_sourceCount = 1;
	      }
	      if (!TryGetDeviceInt(MaxViewers, out m_maxViewers)) {
                 LOG.WARN(true, "Failed to find max viewers for axis device");
                 m_maxViewers = 10;
	      }
	      // PTZ detection errors are swallowed so a camera without PTZ parameters still completes
	      // initialization.
	      try {
                  AddPTZService();
	      } catch {
	      }
	      // If anything above throws past the inner handlers, this stays false and QueryDevice
	      // calls Initialize again on its next successful poll.
	      m_initialized = true;
	      RaiseEvent(new RCEvent("PelviVel.Devices.Event.DeviceUpdated", this.DeviceFriendlyName, "UnknownLocation", "UnknownUsername", this.DeviceID, null));
         } catch {
	      LOG.WARN(true, "Initialization failed for axis device.");
         }
      }

      void AddPTZService() {
         StringTable ptzCap = this.ListParams("Properties.Ptz.Ptz");
         // PTZ is enabled if any value in the returned group is "yes".
         if ((ptzCap != null) && ptzCap.ContainsValue("yes")) {
            // One PTZ channel per source, so the source count must already be read.
            m_ptzSvc = new RCPtzService(m_sourceCount);
            this.RegisterService(m_ptzSvc);
            m_ptzSvc.Init(this, "/cydaria/{0}/serial/sink/{1}", "direct", 1, new RCDevPtzProtocol[] { new RCDevPtzProtocol("Direct", "IP", "direct") });
         }
      }

      bool TryGetDeviceString(string paramName, out string value) {
         try {
	      StringTable paramTable = this.ListParams(paramName);
	      // The full requested name is the lookup key, which only matches because ListParams
	      // strips the "root." prefix from returned names.
	      return paramTable.TryGetValue(paramName, out value);
         } catch (Exception exc) {
	      LOG.WARN(true, "Failed to get list of parameters: {0}", exc);
	      value = null;
	      return false;
         }
      }

      bool TryGetDeviceInt(string paramName, out int value) {
         value = 0;
         string valueString = null;
         // The parse runs only if the string was found; value is 0 when either step fails.
         return TryGetDeviceString(paramName, out valueString) && int.TryParse(valueString, out value);
      }

      StringTable ListParams(string paramGroup) {
         // The group text is inserted into the query string without escaping.
         string url = String.Format("http://{0}/axis-cgi/admin/param.cgi?action=list&group={1}", this.NetworkAddress, paramGroup);
         HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;
         webRequest.Credentials = m_credentials;
         HttpWebResponse webResponse = webRequest.GetResponse() as HttpWebResponse;
         try {
	      // The finally block closes the response even if reading throws.
	      using (System.IO.StreamReader reader = new System.IO.StreamReader(webResponse.GetResponseStream(), System.Text.ASCIIEncoding.ASCII)) {
                 StringTable stringTable = new StringTable();
                 string line;
                 string pname, pvalue;
                 while ((line = reader.ReadLine()) != null) {
                    line = line.Trim();
                    // The split is at the first '=', so values containing '=' stay whole:
                    // "root.Brand.Brand=A=B" gives name "root.Brand.Brand" and value "A=B".
                    int delimiter = line.IndexOf('=');
                    if (delimiter < 0) {
                       LOG.ERROR(true, "Parameter line '{0}' has no assigment symbol", line);
                       continue;
                    }
                    pname = line.Substring(0, delimiter);
                    pvalue = line.Substring(delimiter + 1);
                    // For example, requesting "ImageSource.NbrOfSources" returns
                    // "root.ImageSource.NbrOfSources=1", which is stored under
                    // "ImageSource.NbrOfSources".
                    if (pname.StartsWith("root.") && !paramGroup.StartsWith("root.")) {
                       // fix some inconsistencies: group reports name=value while 
                       // request for properties.media.maxviewers.Image needs to be .Image.maxviewers
                       pname = pname.Substring(5);
                    }
                    stringTable.Add(pname, pvalue);
                 }
                 return stringTable;
	      }
         } finally {
	      webResponse.Close();
         }
      }

      /// <summary>
      /// The returned table is discarded; any exception while listing "brand" counts as the device
      /// being offline.
      /// </summary>
      bool QueryDevice() {
         try {
	      this.ListParams("brand");
         } catch {
	      // Events fire only on a state change, so repeated failed polls raise CommsLost once.
	      if (m_stateSvc.GetState("PelviVel.Devices.States.Connected")) {
                 m_stateSvc.SetState("PelviVel.Devices.States.Connected", false);
                 this.RaiseEvent(this.DeviceID, "PelviVel.Devices.Event.CommsLost");
	      }
	      return false;
         }
         // Initialization waits for the first successful contact, so the real counts are read once
         // the camera answers.
         if (!m_initialized) {
	      this.Initialize();
         }
         if (!m_stateSvc.GetState("PelviVel.Devices.States.Connected")) {
	      m_stateSvc.SetState("PelviVel.Devices.States.Connected", true);
	      this.RaiseEvent(this.DeviceID, "PelviVel.Devices.Event.CommsRestored");
         }
         return true;
      }

      /// <summary>
      /// Every read makes a network request and may change the Connected state.
      /// </summary>
      protected internal override bool IsDeviceAlive {
         get {
            return this.QueryDevice();
         }
      }

      protected internal override bool DoDeviceReconnect() {
         return QueryDevice();
      }

      public System.Net.ICredentials Credentials {
         get {
            return m_credentials;
         }
      }

      /// <summary>
      /// Stays 1 until Initialize reads the camera.
      /// </summary>
      public int LiveSourceCount {
         get {
            return m_sourceCount;
         }
      }
   }
}
