/*
 * Holds progress for one non-empty progress ID. It either stores a fraction locally or forwards
 * each query to a network device service given at construction.
 */
using System;
using Galvoza.NetMedEx.Utility;
using Galvoza.NetMedEx.Utility.Logging;

using Galvoza.Shared;


namespace JaldeMex.CCTV.Server
{
	internal class ProgressEntry
	{
		private string m_progressID;
		private double m_value;
		private IRCNetDevService m_netSvc;

		public ProgressEntry(string progressID)
		{
			ParamCheck.NotNullOrEmpty(progressID);

			m_value = 0.0;
			m_progressID = progressID;
		}

		public ProgressEntry(string progressID, IRCNetDevService netDevSrvc)
		{
			ParamCheck.NotNullOrEmpty(progressID);
			ParamCheck.NotNull(netDevSrvc);

			m_value = 0.0;
			m_progressID = progressID;
			m_netSvc = netDevSrvc;
		}

		/// <summary>
		/// When a service was given, it is asked on every call and the local value is ignored.
		/// </summary>
		public RCProgress GetProgress()
		{
			if (m_netSvc != null)
				return m_netSvc.GetProgress(m_progressID);
			else
				return new RCProgress(m_value);
		}

		/// <summary>
		/// Accepts 0.0 to 1.0 inclusive; for example, 1.5 throws and the previous value is kept.
		/// </summary>
		public void UpdateValue(double value)
		{
			if (value < 0.0 || value > 1.0)
				throw new ArgumentException();

			m_value = value;
		}
	}
}
