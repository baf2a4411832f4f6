using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace JaldeMex.CCTV.ZenviTix.Store
{
  /// <summary>
  /// The persistent recording jobs; each job is kept whole, as its data contract XML.
  /// </summary>
  public class ZenviTixJobStore : ZenviTixStore
  {
    private static readonly DataContractSerializer sm_serializer = new DataContractSerializer(typeof(ZenviTixJob));

    /// <summary>
    /// Constructor for ZenviTixJobStore
    /// </summary>
    /// <param name="cnnString">connection string of the jobs database</param>
    public ZenviTixJobStore(String cnnString)
      : base(cnnString, "ZenviTixJobs", "JobID nvarchar(64) NOT NULL PRIMARY KEY, Job ntext")
    {
    }

    /// <summary>
    /// Adds the job, or replaces the stored job of the same ID.
    /// </summary>
    public void Save(ZenviTixJob job)
    {
      StringWriter text = new StringWriter();
      using (XmlWriter writer = XmlWriter.Create(text))
      {
        sm_serializer.WriteObject(writer, job);
      }
      Execute("DELETE FROM ZenviTixJobs WHERE JobID = @p0; INSERT INTO ZenviTixJobs (JobID, Job) VALUES (@p0, @p1)",
        job.JobID, text.ToString());
    }

    /// <summary>
    /// Removes the job of this ID; an unknown ID does nothing.
    /// </summary>
    public void Remove(String jobID)
    {
      Execute("DELETE FROM ZenviTixJobs WHERE JobID = @p0", jobID);
    }

    /// <summary>
    /// All stored jobs.
    /// </summary>
    public ZenviTixJob[] List()
    {
      return Query("SELECT Job FROM ZenviTixJobs", delegate(System.Data.IDataRecord row)
      {
        using (XmlReader reader = XmlReader.Create(new StringReader(GetString(row, "Job"))))
        {
          return (ZenviTixJob)sm_serializer.ReadObject(reader);
        }
      }).ToArray();
    }
  }
}
