using System;
using System.Collections.Generic;
using System.Globalization;
using JaldeMex.CCTV.Devices;
using JaldeMex.CCTV.NetDevice.ZenviTix;

namespace JaldeMex.CCTV.NetDevice.Galvoza
{
	/// <summary>
	/// Statistics of a ZenviTix recorder, taken from its info at construction.
	/// </summary>
	[Serializable]
	public class RCNvrStats : RCDevStatistics
	{
		private Dictionary<string, string> m_stats = new Dictionary<string, string>();

		public RCNvrStats(ZenviTixInfo info)
		{
			Add("Product", info.Product);
			Add("Uptime", info.Uptime);
			Add("ActiveRecs", info.ActiveRecs);
			Add("TotalRecs", info.TotalRecs);
			Add("ActiveJobs", info.ActiveJobs);
			Add("Playbacks", info.Playbacks);
			Add("DiskRead", info.DiskRead);
			Add("DiskWrite", info.DiskWrite);
			Add("NetInput", info.NetInput);
			Add("NetOutput", info.NetOutput);
			Add("ActiveDiskSpace", info.ActiveDiskSpace);
			Add("ArchiveDiskSpace", info.ArchiveDiskSpace);
			Add("ExportSpace", info.ExportSpace);
		}

		private void Add(string name, object value)
		{
			m_stats[name] = Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public override string[] GetStatisticNames()
		{
			string[] names = new string[m_stats.Count];
			m_stats.Keys.CopyTo(names, 0);
			return names;
		}

		public override Dictionary<string, string> GetStatisticPairs()
		{
			return new Dictionary<string, string>(m_stats);
		}

		/// <summary>
		/// An unknown name gives null.
		/// </summary>
		public override string GetStatistic(string name)
		{
			string value;
			return m_stats.TryGetValue(name, out value) ? value : null;
		}
	}
}
