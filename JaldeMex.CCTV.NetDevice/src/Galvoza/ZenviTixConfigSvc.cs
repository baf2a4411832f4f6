using System;
using System.Collections.Generic;
using JaldeMex.CCTV;
using JaldeMex.CCTV.NetDevice.ZenviTix;

namespace JaldeMex.CCTV.NetDevice.Galvoza
{
	/// <summary>
	/// Storage configuration of a ZenviTix recorder: its partitions, as RCRecPartitions.
	/// </summary>
	internal class ZenviTixConfigSvc : RCNetServiceBase, IRCRecordConfigService
	{
		private ZenviTixServer m_nvrServer;
		private ZenviTixDevice m_nvrDev;

		public ZenviTixConfigSvc(ZenviTixDevice dev, ZenviTixServer server)
			: base(typeof(IRCRecordConfigService))
		{
			m_nvrServer = server;
			m_nvrDev = dev;
		}

		#region IRCRecordConfigService Members

		public RCRecPartition[] GetPartitions()
		{
			List<RCRecPartition> partitions = new List<RCRecPartition>();
			foreach (ZenviTixPartition part in m_nvrServer.ListPartitions())
			{
				// The two mode enums share their member names.
				partitions.Add(new RCRecPartition(part.PartitionID, part.Name,
					(RCRecMode)Enum.Parse(typeof(RCRecMode), part.OperationMode.ToString()),
					part.Location, part.Size, part.Group));
			}
			return partitions.ToArray();
		}

		public void AddPartition(RCRecPartition partition)
		{
			ZenviTixPartition part = new ZenviTixPartition();
			part.PartitionID = partition.PartitionID;
			part.Name = partition.Name;
			part.Group = partition.Group;
			part.Location = partition.Location;
			part.Size = partition.Size;
			part.OperationMode = (ZenviTixPartitionMode)Enum.Parse(typeof(ZenviTixPartitionMode), partition.OperationMode.ToString());
			m_nvrServer.AddPartition(part);
		}

		public void RemovePartition(string partitionID)
		{
			m_nvrServer.RemovePartition(partitionID);
		}

		#endregion
	}
}
