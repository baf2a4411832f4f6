using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JaldeMex.CCTV;
using JaldeMex.CCTV.UI;
using Xunit;

namespace DraviVexSuite.Tests.CCTVUI
{
	/// <summary>
	/// NVRBackupConfigDlg: reads the NVR's backup job into its controls and replaces it through the
	/// NVR service proxy it is given.
	/// </summary>
	public class BackupDialogTests
	{
		/// <summary>An NVR backup service proxy that records each Execute and lists the jobs it is given.</summary>
		public class RecordingProxy : IRCNetServiceProxy
		{
			public RCDevScheduleInfo[] Jobs = new RCDevScheduleInfo[0];
			public readonly List<KeyValuePair<string, object[]>> Calls = new List<KeyValuePair<string, object[]>>();

			public object Execute(string method, params object[] args)
			{
				Calls.Add(new KeyValuePair<string, object[]>(method, args));
				return method == "ListBackupJobs" ? Jobs : null;
			}

			public IRCNetDevice Device { get { return null; } }
			public Type ServiceType { get; set; }
			public RCParam GetServiceParam(string paramName) { return null; }
		}

		private static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true).Single();
		}

		[Fact]
		public void Ok_DeletesTheListedJob_AndSchedulesTheCheckedDaysOnTheChosenPartition()
		{
			RCRecPartition[] parts = {
				new RCRecPartition("p1", "Disk 1", RCRecMode.Overwrite, "/data/1", 1000m, "Disk 1"),
				new RCRecPartition("p2", "Archive", RCRecMode.Archive, "/data/2", 1000m, "Archive") };
			// The NVR has a Wednesday 14:30 backup to the archive group.
			RCDevSchedule existing = new RCDevSchedule(new RCSchedule(DateTime.MinValue, DateTime.MaxValue,
				new RCSchedule.Period(TimeSpan.FromDays(2) + new TimeSpan(14, 30, 0), TimeSpan.FromMinutes(1))), TimeSpan.Zero, "nvr1");
			existing.Group = new RCRecGroup("Archive", RCRecMode.Archive);
			RecordingProxy proxy = new RecordingProxy();
			proxy.Jobs = new[] { new RCDevScheduleInfo("job1", "rec1", existing, true) };
			List<string> answered = new List<string>();

			using (NVRBackupConfigDlg dialog = new NVRBackupConfigDlg(parts, proxy, "nvr1"))
			using (Timer user = new Timer())
			{
				dialog.Show();
				Application.DoEvents();
				CheckedListBox days = Find<CheckedListBox>(dialog, "m_listDays");
				Assert.Equal(new[] { 2 }, days.CheckedIndices.Cast<int>().ToArray());
				Assert.Equal("Wednesday", days.Items[2]);
				Assert.Same(parts[1], Find<ComboBox>(dialog, "m_cbPartitions").SelectedItem);
				Assert.Equal(new TimeSpan(14, 30, 0), Find<DateTimePicker>(dialog, "m_dtTime").Value.TimeOfDay);

				// Friday too; the user answers Yes to deleting the old job and to scheduling the new one.
				days.SetItemChecked(4, true);
				user.Interval = 50;
				user.Tick += delegate
				{
					foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
					{
						if (f != dialog && f.Visible)
						{
							answered.Add(f.Text);
							f.DialogResult = DialogResult.Yes;
						}
					}
				};
				user.Start();
				Find<Button>(dialog, "m_btnOK").PerformClick();
			}

			Assert.Equal(new[] { "ListBackupJobs", "ListBackupJobs", "DeleteBackupJob", "ScheduleBackupJob" },
				proxy.Calls.Select(c => c.Key).ToArray());
			Assert.Equal(new object[] { "job1" }, proxy.Calls[2].Value);
			object[] schedule = proxy.Calls[3].Value;
			Assert.Equal(new object[] { null, true, TimeSpan.MaxValue }, schedule.Skip(1).ToArray());
			RCDevSchedule job = (RCDevSchedule)schedule[0];
			Assert.Equal("nvr1", job.DeviceID);
			Assert.Equal("Archive", job.Group.Name);
			Assert.Equal(new[] { TimeSpan.FromDays(2) + new TimeSpan(14, 30, 0), TimeSpan.FromDays(4) + new TimeSpan(14, 30, 0) },
				job.Schedule.Periods.Select(p => p.StartOffset).ToArray());
			Assert.Equal(2, answered.Count);
		}

		[Fact]
		public void AJobSavedWithoutAPartition_StillOpensWithItsDays()
		{
			RCRecPartition[] parts = { new RCRecPartition("p1", "Disk 1", RCRecMode.Overwrite, "/data/1", 1000m, "Disk 1") };
			RCDevSchedule existing = new RCDevSchedule(new RCSchedule(DateTime.MinValue, DateTime.MaxValue,
				new RCSchedule.Period(TimeSpan.FromDays(1) + new TimeSpan(9, 0, 0), TimeSpan.FromMinutes(1))), TimeSpan.Zero, "nvr1");
			RecordingProxy proxy = new RecordingProxy();
			proxy.Jobs = new[] { new RCDevScheduleInfo("job1", "rec1", existing, true) };

			using (NVRBackupConfigDlg dialog = new NVRBackupConfigDlg(parts, proxy, "nvr1"))
			{
				dialog.Show();
				Application.DoEvents();
				Assert.Equal(new[] { 1 }, Find<CheckedListBox>(dialog, "m_listDays").CheckedIndices.Cast<int>().ToArray());
			}
		}
	}
}
