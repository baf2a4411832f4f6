using System;
using System.Windows.Forms;

namespace JaldeMex.CCTV.UI
{
	/// <summary>
	/// Shows the fields and parameters of one audit trail entry.
	/// </summary>
	public class RCAuditTrailDetails : UserControl
	{
		private ListView m_listView;
		private RCEvent m_entry;

		public RCAuditTrailDetails()
		{
			m_listView = new ListView();
			m_listView.Dock = DockStyle.Fill;
			m_listView.View = View.Details;
			m_listView.FullRowSelect = true;
			m_listView.HeaderStyle = ColumnHeaderStyle.None;
			m_listView.Columns.Add("Name", 150);
			m_listView.Columns.Add("Value", 300);
			Controls.Add(m_listView);
		}

		/// <summary>
		/// The entry shown; null clears the list.
		/// </summary>
		public RCEvent AuditEntry
		{
			get { return m_entry; }
			set
			{
				m_entry = value;
				m_listView.BeginUpdate();
				m_listView.Items.Clear();
				if (m_entry != null)
				{
					AddRow("Event", RCConstLookup.GetLocalized(m_entry.EventType));
					AddRow("Time", m_entry.Timestamp.LocalTime.ToString());
					AddRow("User", m_entry.Username);
					AddRow("Source", m_entry.Source);
					AddRow("Location", m_entry.Location);
					foreach (RCParam param in m_entry)
						AddRow(param.FriendlyName, param.AsString);
				}
				m_listView.EndUpdate();
			}
		}

		private void AddRow(string name, string value)
		{
			m_listView.Items.Add(new ListViewItem(new string[] { name, value ?? string.Empty }));
		}
	}
}
