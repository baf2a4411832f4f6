/*
 * Exposes a Rensavan device's alarm inputs as triggers, reporting the count fixed at construction
 * and building each trigger's target from the network address and index.
 */
using System.Web;

using Galvoza.Core;
using JaldeMex.CCTV;


namespace JaldeMex.CCTV.NetDevice.Rensavan
{
  sealed class RensavanTrigSvc : RCTriggerServiceBase
  {
    private uint m_nAlarmInCount;

    public RensavanTrigSvc(uint alarmInCount)
    {
      m_nAlarmInCount=alarmInCount;
    }

    private RensavanDev Device
    {
      get{return base.Device as RensavanDev;}
    }

    protected override string GetDeviceTarget(int index)
    {
      return string.Format("/rensavan/{0}/bio/source/{1}", 
        this.NetworkAddress, index);
    }

    public override int Count
    {
      get{ return (int)m_nAlarmInCount; }
    }
  }
}
