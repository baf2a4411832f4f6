using System;
using System.Collections.Generic;
using System.Drawing;
using Galvoza.NetMedEx.Utility;

namespace VideoWall.Server.Modules
{
  /// <summary>
  /// Module to control receipt and execession of CoVi commands.
  /// </summary>
  class CoViModule : MarshalByRefObject, IMPDCoViSupport, IMPDModule, IDisposable
  {
    private readonly SafeLock m_lock = new SafeLock();
    private readonly string NAME;

    private MPDSystem m_mpd;
    private bool m_started = false;
    private IMPDSystem m_settings;
    private CoviScanManager m_scanman;
    private List<MPDDevice> m_devices;

    /// <summary>
    /// Initializes a new instance of the <see cref="CoViModule"/> class.
    /// </summary>
    /// <param name="mpd">The MPD.</param>
    public CoViModule(MPDSystem mpd)
    {
      // NAME comes from the explicit interface member, so every stored setting for this module is
      // keyed under "CoViModule".
      NAME = ((IMPDModule)this).Name;
      m_mpd = mpd;
      m_mpd.RegisterModuleType(typeof(IMPDCoViSupport), this);
      m_settings = m_mpd;
      // The module restarts itself only if the stored state is "run". The default "stop" keeps a
      // fresh install stopped, and Start and Stop each write the state so it survives a restart.
      if (m_settings.GetValue(NAME, "stop") == "run")
        ((IMPDModule)this).Start();
    }

    /// <summary>
    /// Obtains a lifetime service object to control the lifetime policy for this instance.
    /// </summary>
    /// <returns>
    /// <c>null</c> because the lifetime of this instance should be infinite.
    /// </returns>
    /// <remarks>
    /// This implementation of the method overrides the default lease expiry time (20 minutes under the 1.1 .Net Framework).
    /// By returning null, the code gives you an infinite lifetime; the Remoting layer will then never clean up your object.
    /// </remarks>
    // Stops 20 minute timeouts
    public override object InitializeLifetimeService()
    {
      return null;
    }

    /// <summary>
    /// Gets a synchronization object for the class. This may be necessary
    /// to ensure that more than one thread cannot access the class at
    /// the same time.
    /// </summary>
    /// <value>The sync root.</value>
    private SafeLock SyncRoot
    {
      get { return m_lock; }
    }

    /// <summary>
    /// Cleans up before the destructor finalizes.
    /// </summary>
    private void CleanUp()
    {
      m_mpd.UnregisterModuleType(typeof(IMPDCoViSupport));
    }

    #region IMPDModule Members

    string IMPDModule.Name
    {
      get { return "CoViModule"; }
    }

    string IMPDModule.Description
    {
      get { return "Command video to start and stop based on external control"; }
    }

    void IMPDModule.Start()
    {
      // The run state is written before the started check, so a repeated Start still records
      // "run".
      m_settings.SetValue(NAME, "run");
      if (m_started)
        return;
      // Set the layouts - alter this as required
      MPDLayout[] allLayouts = Modules.Layout.GetLayouts();
      Rectangle[] screens = Modules.Layout.GetScreens();
      List<MPDLayout> list = new List<MPDLayout>();
      foreach (MPDLayout l in allLayouts)
      {
        // Only these four layout names survive. Every other layout is dropped from the set that is
        // offered.
        if (l.Name == "Matrix:1x1" || l.Name == "Polo:1x16")
        {
          // single view layouts are only offered on a single screen
          if (screens.Length == 1)
            list.Add(l);
        }
        else if (l.Name == "Matrix:2x2" || l.Name == "Matrix:4x4")
        {
          list.Add(l);
        }
      }

      // This replaces the whole layout list, not just adds to it.
      Modules.Layout.SetLayouts(list.ToArray());

      m_scanman = new CoviScanManager(m_settings, "CoVi SCAN Manager");
      
      // The flag is set last, so if building the layouts or the scan manager throws, the module
      // stays stopped.
      m_started = true;
    }

    void IMPDModule.Stop()
    {
      m_settings.SetValue(NAME, "stop");
      if (!m_started)
        return;
      if (m_scanman != null)
      {
        m_scanman.Dispose();
        m_scanman = null;
      }
      m_started = false;
    }

    bool IMPDModule.Started
    {
      get
      {
        MPDLog.DEBUG("CoviModule", "CoviModule Started = {0}", m_started);
        return m_started;
      }
    }
    #endregion IMPDModule Members

    /// <summary>
    /// Releases unmanaged resources and performs other cleanup operations before the
    /// <see cref="CoViModule"/> is reclaimed by garbage collection.
    /// </summary>
    /// <userdoc>
    /// To support deterministic finalization, derived classes should not implement a destructor (C# syntax)
    /// Instead, they should override the Dispose(Boolean) method.
    /// </userdoc>
    ~CoViModule()
    {
      InternalDispose(false);
    }

    #region IDisposable Members

    /// <summary>
    /// Releases all resources used by this <see cref="CoViModule"/>.
    /// </summary>
    public void Dispose()
    {
      GC.SuppressFinalize(this);
      InternalDispose(true);
    }

    protected bool m_fdisposed = false;
    /// <summary>
    /// Releases the resources used by this <see cref="CoViModule"/> instance.
    /// </summary>
    /// <param name="disposing"><c>true</c> if explicitly disposing, otherwise <c>false</c>.</param>
    protected void InternalDispose(bool disposing)
    {
      // CleanUp runs only on an explicit Dispose. The finalizer path does nothing, and the flag
      // makes a second Dispose a no-op.
      lock (this)
      {
        if (disposing && !m_fdisposed)
        {
          m_fdisposed = true;
          CleanUp();
        }
      }
    }

    private void CheckRunning()
    {
      if (!m_started)
        throw new Exception("CoviModule not running");
    }

    private string UpdateTarget(MPDDevice dev)
    {
      // Have to request a new stream address as the old ones
      // can only be used once.
      string[] s = dev.UserParam.Split(':');
      // UserParam has the form "stream:port" (set in ListDevices). With "3:80" the Target gets
      // channel=3, device=80 and a fresh token as {2}.
      string vat = m_scanman.GetVideoAccessToken(dev);
      return string.Format(dev.Target, s[0], s[1], vat);
    }
    #endregion IDisposable Members

    #region IMPDCoViSupport Members
    void IMPDCoViSupport.SetScanManager(string ipAddress, int port, string userName, string password)
    {
      ((IMPDModule)this).Stop();
      m_settings.SetValue("CoviScanManagerAddress", ipAddress);
      // The same key spelling is read in GetScanManagerInfo, so both places must change together.
      m_settings.SetValue("CoviScanMangerPort", port.ToString());
      m_settings.SetValue("CoviUserName", userName);
      // Only the MD5 hash of the password is stored.
      m_settings.SetValue("CoviPasswordHash",
        CoviScanManager.CreateMd5Hash(password));
      m_settings.SaveChanges();
    }

    void IMPDCoViSupport.GetScanManagerInfo(out string ipAddress, out int port, out string userName)
    {
      ipAddress = m_settings.GetValue("CoviScanManagerAddress", "0.0.0.0");
      // int.Parse throws if the stored port is not a number.
      port = int.Parse(m_settings.GetValue("CoviScanMangerPort",
        "1672"));
      userName = m_settings.GetValue("CoviUserName",
        "Administrator");
    }

    List<MPDDevice> IMPDCoViSupport.ListDevices()
    {
      MPDLog.DEBUG("CoviModule", "ListDevices Called");
      // The cached list is rebuilt on every call and Connect searches it. Callers get a copy, so
      // they cannot alter the cache.
      m_devices = new List<MPDDevice>();
      VideoWall.Server.CoviWebClientService.Camera[] cams = m_scanman.CameraList();
      if (cams != null)
      {
        foreach (VideoWall.Server.CoviWebClientService.Camera cam in cams)
        {
          // Only active cameras are listed. Each stream becomes its own device, so a camera with
          // three streams gives three devices with the same DeviceID.
          if (cam.Status == CoviWebClientService.CameraStatus.active)
          {
            VideoWall.Server.CoviWebClientService.MediaStream[] streams = m_scanman.CameraStreams(cam.Guid);
            if (streams != null)
            {
              foreach (VideoWall.Server.CoviWebClientService.MediaStream stream in streams)
              {
                MPDDevice dev = new MPDDevice();
                dev.DeviceID = cam.Guid.ToString();
                dev.Name = cam.Name + ":" + stream.Name;
                // The placeholders {0}, {1} and {2} are filled per connection by UpdateTarget.
                dev.Target = @"/mediastream/RTSP/TCP/" + cam.Address + ":554/video/source/live/live.mp4?channel={0}&device={1}{2}";
                dev.UserParam = stream.ID.ToString() + ":" + cam.PortNumber.ToString();
                m_devices.Add(dev);
              }
            }
          }
        }
      }
      return new List<MPDDevice>(m_devices);
    }

    void IMPDCoViSupport.Connect(int view, Guid cameraGuid, int channelNo)
    {
      string guid = cameraGuid.ToString();
      string chan = channelNo.ToString();
      // The device list is built on demand. If nothing matches, no view is connected and no error
      // is raised.
      if ((m_devices == null) || (m_devices.Count <= 0))
        // We have not generated a list of devices so do it now
        ((IMPDCoViSupport)this).ListDevices();
      foreach (MPDDevice dev in m_devices)
      {
        string[] userParams = dev.UserParam.Split(':');
        // A device matches on both stream ID and camera GUID, and the first match wins.
        if ((userParams[0] == chan) &&
          (dev.DeviceID == guid))
        {
          // We have found the device that we are looking for
          MPDDevice target = new MPDDevice(dev.Name, "Covi Device",
            dev.DeviceID, UpdateTarget(dev),
            dev.UserParam, dev.Params);
          Modules.Control.Connect(view, target, false);
          break;
        }
      }
    }

    void IMPDCoViSupport.Disconnect(int view)
    {
      Modules.Control.Disconnect(view);
    }

    #endregion IMPDCoViSupport Members
  }
}
