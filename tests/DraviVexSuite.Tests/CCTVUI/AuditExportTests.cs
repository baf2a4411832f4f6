using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using JaldeMex.CCTV;
using JaldeMex.CCTV.UI;
using Xunit;

namespace DraviVexSuite.Tests.CCTVUI
{
	/// <summary>
	/// The audit list's PDF export (RCAuditTrailListView.ExportAuditList, iTextSharp).
	/// </summary>
	public class AuditExportTests
	{
		/// <summary>
		/// The audit list as its constructor leaves it: the licence check of its base refuses, and the
		/// test goes on behind it with the constructor's own body (the designer's controls).
		/// </summary>
		private static RCAuditTrailListView BehindTheLicence(out ListView list)
		{
			RCAuditTrailListView view = (RCAuditTrailListView)FormatterServices.GetUninitializedObject(typeof(RCAuditTrailListView));
			TargetInvocationException refused = Assert.Throws<TargetInvocationException>(
				() => typeof(RCAuditTrailListView).GetConstructor(Type.EmptyTypes).Invoke(view, null));
			Assert.IsType<LicenseException>(refused.InnerException);
			const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
			typeof(RCAuditTrailListView).GetMethod("InitializeComponent", Private).Invoke(view, null);
			list = (ListView)typeof(RCAuditTrailListView).GetField("m_listView", Private).GetValue(view);
			return view;
		}

		private static string PageText(string file)
		{
			PdfReader reader = new PdfReader(file);
			StringBuilder text = new StringBuilder();
			for (int page = 1; page <= reader.NumberOfPages; page++)
				text.Append(Encoding.GetEncoding(1252).GetString(reader.GetPageContent(page)));
			reader.Close();
			return text.ToString();
		}

		[Fact]
		public void ExportAuditList_WritesAPdfTableOfTheListedEvents()
		{
			ListView list;
			RCAuditTrailListView view = BehindTheLicence(out list);
			foreach (string user in new[] { "alice", "bob" })
			{
				RCEvent evt = new RCEvent("PelviVel.Users.Event.Login", "Test.Server", "Site", user, "Site");
				list.Items.Add(new ListViewItem(user) { Tag = evt });
			}
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "-audit.pdf");
			try
			{
				view.ExportAuditList(file);

				Assert.Equal("%PDF", Encoding.ASCII.GetString(File.ReadAllBytes(file), 0, 4));
				string text = PageText(file);
				Assert.Contains("(DRAVIVEX Audit Trail Exported at", text);
				foreach (string cell in new[] { "Category", "Type", "Time", "User", "alice", "bob" })
					Assert.Contains("(" + cell + ")", text);
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
