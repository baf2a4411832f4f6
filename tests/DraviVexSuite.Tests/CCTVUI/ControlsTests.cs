using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using JaldeMex.CCTV;
using JaldeMex.CCTV.UI;
using JaldeMex.CCTV.UI.AuditTrail;
using JaldeMex.CCTV.UI.Export;
using Xunit;

namespace DraviVexSuite.Tests.CCTVUI
{
	/// <summary>
	/// Every form and control of the UI library: those that no licence gates open with their resources;
	/// the licensed ones (RCBaseControl and what holds one) refuse to construct.
	/// </summary>
	public class ControlsTests
	{
		private static Control Create(Type type)
		{
			if (type == typeof(NVRBackupConfigDlg))
				return new NVRBackupConfigDlg(new RCRecPartition[0], new BackupDialogTests.RecordingProxy(), "nvr1");
			if (type == typeof(RCImportExportDialog))
				return new RCImportExportDialog(null);
			if (type == typeof(RCImportExportProgressDialog))
				return new RCImportExportProgressDialog(10, "Importing", "Importing");
			if (type == typeof(RCExportPkgTaskCtrl))
				return new RCExportPkgTaskCtrl(null, new RCExportPackageRequest("pkg", "", "/tmp", new[] { new RCDevRecExportRequest("rec1", "avi") }));
			if (type == typeof(RCExportTaskDescDialog))
			{
				RCDevice camera = new RCDevice("PelviVel.Devices.Type.Camera", "cam1", "Site/Gate", "Gate", null);
				DateTime start = DateTime.UtcNow.AddHours(-1);
				return new RCExportTaskDescDialog(new RCDevRec(start, start.AddMinutes(30), camera, "rec1", "recorder1", null,
					true, true, default(RCSchedType)), camera);
			}
			try
			{
				return (Control)Activator.CreateInstance(type);
			}
			catch (TargetInvocationException ex)
			{
				throw ex.InnerException;
			}
		}

		[Fact]
		public void Controls_OpenWithTheirResources_AndLicensedOnesRefuse()
		{
			Type[] types = typeof(RCListViewSorter).Assembly.GetExportedTypes()
				.Where(t => typeof(Control).IsAssignableFrom(t) && !t.IsAbstract).ToArray();
			List<string> opened = new List<string>();
			List<string> refused = new List<string>();
			foreach (Type type in types)
			{
				if (typeof(RCBaseControl).IsAssignableFrom(type) || type == typeof(RCAuditTrailListSelector) || type == typeof(RCImportExportDialog))
				{
					Assert.Throws<LicenseException>(() => Create(type));
					refused.Add(type.Name);
					continue;
				}
				using (Control control = Create(type))
				using (Form host = control as Form ?? new Form())
				{
					if (control != host)
						host.Controls.Add(control);
					host.Show();
					Application.DoEvents();
					host.Close();
				}
				opened.Add(type.Name);
			}
			Assert.Contains("NVRBackupConfigDlg", opened);
			Assert.Contains("RCExportTaskDescDialog", opened);
			Assert.Contains("RCVideoClock", opened);
			Assert.Contains("ZenviTixConfigCtrl", opened);
			Assert.Contains("RCExportCtrl", refused);
			Assert.Contains("RCAuditTrailListView", refused);
			Assert.Contains("RCAuditTrailListSelector", refused);
		}
	}
}
