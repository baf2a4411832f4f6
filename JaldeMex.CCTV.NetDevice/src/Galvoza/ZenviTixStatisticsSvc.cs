/*
 * Statistics service that asks the NVR server for its info and wraps it in RCNvrStats. A null
 * result yields null, and so does any exception, after it is logged.
 */
using System;
using JaldeMex.CCTV;
using JaldeMex.CCTV.Devices;
using JaldeMex.CCTV.NetDevice.ZenviTix;

namespace JaldeMex.CCTV.NetDevice.Galvoza
{
	class ZenviTixStatisticsSvc : RCStatisticsServiceBase
	{
		private ZenviTixServer m_nvrServer;
		private ZenviTixDevice m_nvrDev = null;
		
		public ZenviTixStatisticsSvc(ZenviTixDevice dev, ZenviTixServer server)
			: base()
		{
			m_nvrServer = server;
			m_nvrDev = dev;
		}

		public override RCDevStatistics GetDeviceStatistics()
		{
			try
			{
				ZenviTixInfo info = this.NvrServer.GetNvrInfo();

				if (info != null)
				{
					return new RCNvrStats(info);
				}
			}
			catch (Exception ex)
			{
				LOG.ERROR(true, "Error while trying to get NVR Statistics Information:{0}", ex.Message);
			}

			// Callers must handle null for both the no-info case and the error case.
			return null;
		}

		private ZenviTixServer NvrServer
		{
			get { return m_nvrServer; }
		}
	}
}
