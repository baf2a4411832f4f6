using System;
using System.Data;

using JaldeMex.CCTV.Server;

namespace JaldeMex.CCTV.ZenviTix.Store
{
  /// <summary>
  /// The recordings the NVR's jobs made: what the record engine does not know of them (job, user
  /// data, archive state). Times are kept as UTC ticks.
  /// </summary>
  public class ZenviTixRecStore : ZenviTixStore
  {
    private const String COLUMNS = "RecID, JobID, StartUtc, EndUtc, JobUserData, SourceUserData, IsArchived, " +
      "TimezoneID, Context, ChunkCount, ChunkDuration, ChunkByteLen";

    /// <summary>
    /// Constructor for ZenviTixRecStore
    /// </summary>
    /// <param name="cnnString">connection string of the database</param>
    public ZenviTixRecStore(String cnnString)
      : base(cnnString, "ZenviTixRecs",
        "RecID nvarchar(64) NOT NULL PRIMARY KEY, JobID nvarchar(64), StartUtc bigint, EndUtc bigint, JobUserData ntext, " +
        "SourceUserData ntext, IsArchived int, TimezoneID int NULL, Context ntext, ChunkCount int, ChunkDuration bigint, " +
        "ChunkByteLen bigint")
    {
    }

    /// <summary>
    /// Adds the recording, or replaces the stored recording of the same ID.
    /// </summary>
    public void Save(ZenviTixRec rec)
    {
      Execute("DELETE FROM ZenviTixRecs WHERE RecID = @p0; INSERT INTO ZenviTixRecs (" + COLUMNS + ") " +
        "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)",
        rec.RecID, rec.JobID, rec.StartUtc.Ticks, rec.EndUtc.Ticks, rec.JobUserData, rec.SourceUserData,
        rec.IsArchived ? 1 : 0, rec.TimezoneID, rec.Context, rec.ChunkCount, rec.ChunkDuration.Ticks, rec.ChunkByteLen);
    }

    /// <summary>
    /// Removes the recording of this ID; an unknown ID does nothing.
    /// </summary>
    public void Remove(String recID)
    {
      Execute("DELETE FROM ZenviTixRecs WHERE RecID = @p0", recID);
    }

    /// <summary>
    /// The recording of this ID, or null.
    /// </summary>
    public ZenviTixRec Get(String recID)
    {
      ZenviTixRec[] recs = Query("SELECT " + COLUMNS + " FROM ZenviTixRecs WHERE RecID = @p0", Read, recID).ToArray();
      return (recs.Length > 0) ? recs[0] : null;
    }

    /// <summary>
    /// All stored recordings.
    /// </summary>
    public ZenviTixRec[] List()
    {
      return Query("SELECT " + COLUMNS + " FROM ZenviTixRecs", Read).ToArray();
    }

    /// <summary>
    /// Copies every recording of an older records database (the same table) into this one.
    /// </summary>
    /// <returns>false when the old database could not be read or copied</returns>
    public bool ImportFrom(String cnnString)
    {
      try
      {
        ZenviTixRec[] recs = new ZenviTixRecStore(cnnString).List();
        foreach (ZenviTixRec rec in recs)
        {
          Save(rec);
        }
        RCLog.INFO("ZenviTix", "Imported {0} recordings", recs.Length);
        return true;
      }
      catch (Exception e)
      {
        RCLog.ERROR("ZenviTix", "Failed to import recordings: {0}", e.Message);
        return false;
      }
    }

    private static ZenviTixRec Read(IDataRecord row)
    {
      ZenviTixRec rec = new ZenviTixRec();
      rec.RecID = GetString(row, "RecID");
      rec.JobID = GetString(row, "JobID");
      rec.StartUtc = new DateTime(Convert.ToInt64(row["StartUtc"]), DateTimeKind.Utc);
      rec.EndUtc = new DateTime(Convert.ToInt64(row["EndUtc"]), DateTimeKind.Utc);
      rec.JobUserData = GetString(row, "JobUserData");
      rec.SourceUserData = GetString(row, "SourceUserData");
      rec.IsArchived = Convert.ToInt32(row["IsArchived"]) != 0;
      rec.TimezoneID = (row["TimezoneID"] == DBNull.Value) ? null : Convert.ToInt32(row["TimezoneID"]);
      rec.Context = GetString(row, "Context");
      rec.ChunkCount = Convert.ToInt32(row["ChunkCount"]);
      rec.ChunkDuration = new TimeSpan(Convert.ToInt64(row["ChunkDuration"]));
      rec.ChunkByteLen = Convert.ToInt64(row["ChunkByteLen"]);
      return rec;
    }
  }
}
