using System;
using System.Data;
using System.IO;
using System.Threading;
using Galvoza.NetMedEx.Utility;
using Xunit;

namespace DraviVexSuite.Tests.NetMedExUtility
{
	/// <summary>
	/// DataSetPersist keeps a typed DataSet in an XML file (JaldeMex.CCTV.Server, JaldeMex.CCTV.Server.Mapping stores): saves go through temp and backup
	/// files, and a missing main file is recovered from the backup.
	/// </summary>
	public class DataSetPersistTests
	{
		public class ItemsDataSet : DataSet
		{
			public ItemsDataSet()
			{
				DataSetName = "Items";
				DataTable t = Tables.Add("Item");
				t.Columns.Add("Name", typeof(string));
				t.Columns.Add("Count", typeof(int));
			}
		}

		public sealed class ItemStore : DataSetPersist
		{
			public ItemStore(string path) : base(path, typeof(ItemsDataSet)) { }
			public string Path { get { return Filepath; } }
		}

		private static string NewPath()
		{
			return Path.Combine(Path.GetTempPath(), "dsp-" + Guid.NewGuid().ToString("N"), "items.xml");
		}

		private static DataSet WithItem(string name, int count)
		{
			ItemsDataSet ds = new ItemsDataSet();
			ds.Tables["Item"].Rows.Add(name, count);
			return ds;
		}

		[Fact]
		public void SetData_IsSavedAndReloaded()
		{
			string path = NewPath();
			ItemStore store = new ItemStore(path);
			Assert.True(File.Exists(path));
			ManualResetEvent saved = new ManualResetEvent(false);
			store.Saved += (s, e) => saved.Set();

			store.SetData(WithItem("camera", 3));
			Assert.True(saved.WaitOne(TimeSpan.FromSeconds(10)));
			store.Close();
			Assert.False(File.Exists(path + "-temp"));
			Assert.False(File.Exists(path + "-old"));

			ItemStore again = new ItemStore(path);
			DataTable t = again.GetDataCopy().Tables["Item"];
			Assert.Single(t.Rows);
			Assert.Equal("camera", t.Rows[0]["Name"]);
			Assert.Equal(3, t.Rows[0]["Count"]);
			again.Close();

			// Data of another type is refused.
			ItemStore third = new ItemStore(path);
			Assert.Throws<ArgumentException>(() => third.SetData(new DataSet()));
			third.Close();
		}

		[Fact]
		public void SaveRequestedDuringSave_IsRunAgainAfterIt()
		{
			string path = NewPath();
			ItemStore store = new ItemStore(path);
			int saves = 0;
			ManualResetEvent second = new ManualResetEvent(false);
			store.Saved += (s, e) =>
			{
				if (Interlocked.Increment(ref saves) == 1)
				{
					// Still inside the first save: this request finds the save running.
					store.SetData(WithItem("second", 2));
					Thread.Sleep(500);
				}
				else
					second.Set();
			};
			store.SetData(WithItem("first", 1));
			Assert.True(second.WaitOne(TimeSpan.FromSeconds(10)));
			Assert.Contains("second", File.ReadAllText(path));
			store.Close();
		}

		[Fact]
		public void MissingMainFile_IsRecoveredFromBackup()
		{
			string path = NewPath();
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			WithItem("backup", 7).WriteXml(path + "-old");

			ItemStore store = new ItemStore(path);
			Assert.Equal("backup", store.GetDataCopy().Tables["Item"].Rows[0]["Name"]);
			Assert.True(File.Exists(path));
			store.Close();
		}

		[Fact]
		public void Deserialise_ReplacesContentAndSaves()
		{
			string path = NewPath();
			ItemStore store = new ItemStore(path);
			ManualResetEvent saved = new ManualResetEvent(false);
			store.Saved += (s, e) => saved.Set();
			((ISerialisableDataStore)store).DeserialiseStore(WithItem("remote", 1).GetXml());
			Assert.True(saved.WaitOne(TimeSpan.FromSeconds(10)));
			Assert.Contains("remote", ((ISerialisableDataStore)store).SerialiseStore());
			Assert.Contains("remote", File.ReadAllText(path));
			store.Close();
		}
	}
}
