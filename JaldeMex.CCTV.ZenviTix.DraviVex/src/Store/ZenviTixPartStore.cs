using System;

namespace JaldeMex.CCTV.ZenviTix.Store
{
  /// <summary>
  /// The recording partitions of the NVR.
  /// </summary>
  public class ZenviTixPartStore : ZenviTixStore
  {
    /// <summary>
    /// Constructor for ZenviTixPartStore
    /// </summary>
    /// <param name="cnnString">connection string of the database</param>
    public ZenviTixPartStore(String cnnString)
      : base(cnnString, "ZenviTixPartitions",
        "PartitionID nvarchar(64) NOT NULL PRIMARY KEY, Name ntext, Location ntext, Mode nvarchar(16), Size float, PartGroup ntext")
    {
    }

    /// <summary>
    /// Adds the partition, or replaces the stored partition of the same ID.
    /// </summary>
    public void Save(ZenviTixPartition part)
    {
      Execute("DELETE FROM ZenviTixPartitions WHERE PartitionID = @p0; " +
        "INSERT INTO ZenviTixPartitions (PartitionID, Name, Location, Mode, Size, PartGroup) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
        part.PartitionID, part.Name, part.Location, part.OperationMode.ToString(), (double)part.Size, part.Group);
    }

    /// <summary>
    /// Removes the partition of this ID; an unknown ID does nothing.
    /// </summary>
    public void Remove(String partitionID)
    {
      Execute("DELETE FROM ZenviTixPartitions WHERE PartitionID = @p0", partitionID);
    }

    /// <summary>
    /// All stored partitions, each a new partition object with no jobs.
    /// </summary>
    public ZenviTixPartition[] List()
    {
      return Query("SELECT PartitionID, Name, Location, Mode, Size, PartGroup FROM ZenviTixPartitions",
        row => new ZenviTixPartition(
          GetString(row, "PartitionID"),
          GetString(row, "Name"),
          GetString(row, "Location"),
          (ZenviTixPartition.Mode)Enum.Parse(typeof(ZenviTixPartition.Mode), GetString(row, "Mode")),
          Convert.ToDecimal(row["Size"]),
          GetString(row, "PartGroup"))).ToArray();
    }
  }
}
