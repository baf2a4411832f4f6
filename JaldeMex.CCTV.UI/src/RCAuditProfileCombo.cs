using System;
using System.Windows.Forms;

using JaldeMex.CCTV.Client;

namespace JaldeMex.CCTV.UI
{
	/// <summary>
	/// Lists the server's audit profiles by name and selects one.
	/// </summary>
	public class RCAuditProfileCombo : RCAuditControl
	{
		private const string SelectedProfileChangedEvent = "SelectedProfileChangedEvent";
		private ComboBox m_combo;

		public RCAuditProfileCombo()
		{
			m_combo = new ComboBox();
			m_combo.Dock = DockStyle.Fill;
			m_combo.DisplayMember = "ParamGroupName";
			m_combo.SelectedIndexChanged += new EventHandler(OnComboSelectedIndexChanged);
			Controls.Add(m_combo);
			Height = m_combo.Height;
		}

		public ComboBoxStyle DropDownStyle
		{
			get { return m_combo.DropDownStyle; }
			set { m_combo.DropDownStyle = value; }
		}

		/// <summary>
		/// The selected profile, or null. Setting selects the listed profile with the same ID.
		/// </summary>
		public RCParamGroup SelectedProfile
		{
			get { return m_combo.SelectedItem as RCParamGroup; }
			set
			{
				m_combo.SelectedIndex = -1;
				if (value == null)
					return;
				for (int i = 0; i < m_combo.Items.Count; i++)
				{
					if (((RCParamGroup)m_combo.Items[i]).ParamGroupID == value.ParamGroupID)
					{
						m_combo.SelectedIndex = i;
						return;
					}
				}
				m_combo.SelectedIndex = m_combo.Items.Add(value);
			}
		}

		public event EventHandler SelectedProfileChanged
		{
			add { AddHandler(SelectedProfileChangedEvent, value); }
			remove { RemoveHandler(SelectedProfileChangedEvent, value); }
		}

		protected override void OnLoggedIn(EventArgs e)
		{
			base.OnLoggedIn(e);
			RefreshProfiles();
		}

		protected override void OnProfileAdded(RCAuditProfileEventArgs args)
		{
			RefreshProfiles();
		}

		protected override void OnProfileRemoved(RCAuditProfileEventArgs args)
		{
			RefreshProfiles();
		}

		protected override void OnProfileUpdated(RCAuditProfileEventArgs args)
		{
			RefreshProfiles();
		}

		private void RefreshProfiles()
		{
			if (AuditClient == null)
				return;
			RCParamGroup selected = SelectedProfile;
			m_combo.BeginUpdate();
			m_combo.Items.Clear();
			foreach (RCParamGroup profile in AuditClient.ListProfiles())
				m_combo.Items.Add(profile);
			m_combo.EndUpdate();
			SelectedProfile = selected;
		}

		private void OnComboSelectedIndexChanged(object sender, EventArgs e)
		{
			CallEventAsync(SelectedProfileChangedEvent);
		}
	}
}
