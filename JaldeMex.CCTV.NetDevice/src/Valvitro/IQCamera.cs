/*
 * Defines a single-input Valvitro camera that publishes its configuration page URL as a device
 * parameter, registers a state service and tracks reachability by pinging its network address.
 * QueryDevice pings up to twice, and only a change in the stored Connected state raises CommsLost
 * or CommsRestored, so repeated polls in the same condition raise nothing. Names and descriptions
 * are built from localized strings and the one-based input number.
 */
using System;
using System.Net.NetworkInformation;

using JaldeMex.CCTV;

namespace JaldeMex.CCTV.NetDevice.Valvitro
{
  [RCNetDeviceAttribute("E8311D543D284f4aAB22B4365D658C4F")]
  [RCDevConfigUsernameAttribute(0, false)]
  [RCDevConfigPasswordAttribute(1, false)]
  [RCDevConfigNetworkAddress(2)]  
  sealed class IQCamera : ValvitroDevBase
  {
    public const string DevTypeID="E8311D543D284f4aAB22B4365D658C4F";
    public const int VideoInputs = 1;

    private ValvitroStateService m_stateSvc=null;
    private Ping m_ping=null;

    public IQCamera(RCDevice device) : base(device, VideoInputs) 
    {
      RCParam param = new RCParam("PelviVel.Devices.Param.ConfigUrl.String",
        string.Format("http://{0}/imageset.html",this.NetworkAddress));
      SetParam(param);

      m_stateSvc=new ValvitroStateService();
      RegisterService(m_stateSvc);
      m_ping=new Ping();
    }

    internal override string GetLiveTarget(int index)
    {
      // The index is not used, so the path depends only on the network address.
      return string.Format("/valvitro/{0}/video/source/mjpeg/now.jpg?snap=spush",
        this.NetworkAddress);
    }

    internal override string GetDeviceName(int index)
    {
      // The {3:00} format zero-pads the one-based number, so index 0 ends in 01.
      return string.Format("{0}/{1}/{2} {3:00}",
        this.FullName, 
        RCConstLookup.GetLocalizedPlural("PelviVel.Devices.Type.Camera"),
        RCConstLookup.GetLocalized("PelviVel.Devices.Descriptions.Input"),
        index + 1);
    }

    internal override string GetDeviceDesc(int index)
    {
      // Unlike the device name, the number here is not zero-padded.
      return string.Format("{0} - {1} - {2}",
        RCDevice.GetName(this.FullName), 
        this.DeviceTypeName,
        index+1);
    }

    private string DeviceTypeName
    {
      get{return RCConstLookup.GetLocalized("PelviVel.Devices.Type.Camera");}
    }

    protected override bool QueryDevice()
    {
      PingReply reply=m_ping.Send(this.NetworkAddress);
      // A single failed ping is retried once before the camera counts as unreachable.
      if(reply.Status != IPStatus.Success)
      {
        reply=m_ping.Send(this.NetworkAddress);
        if(reply.Status != IPStatus.Success)
        {       
          if(m_stateSvc.GetState("PelviVel.Devices.States.Connected"))
          {
            m_stateSvc.SetState("PelviVel.Devices.States.Connected",false);
            RaiseEvent(this.DeviceID,"PelviVel.Devices.Event.CommsLost");
          }
          return false;
        }
      }
      if(!m_stateSvc.GetState("PelviVel.Devices.States.Connected"))
      {
        m_stateSvc.SetState("PelviVel.Devices.States.Connected",true);
        RaiseEvent(this.DeviceID,"PelviVel.Devices.Event.CommsRestored");
      }
      return true;
    }
  }
}
