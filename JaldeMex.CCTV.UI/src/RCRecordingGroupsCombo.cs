/*
 * Shows recording groups fetched asynchronously from DeviceClient in a drop-down list. Login and
 * each device add, delete or update start a fresh fetch. The completion callback moves to the UI
 * thread, keeps only groups whose OperationMode is in Filter, refills the list and selects the
 * first entry. A shared flag stops SelectedGroupChanged from firing while the list is being
 * filled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace JaldeMex.CCTV.UI
{
	public class RCRecordingGroupsCombo : RCDeviceControl
	{
		const string SelectedGroupChangedEvent = "SelectedGroupChanged";
		/// <summary>
		/// A null or empty filter keeps every group.
		/// </summary>
		private RCRecMode[] m_filter;
		private bool m_fDisbaleEvent;
		public RCRecordingGroupsCombo()
		{
			InitializeComponent();
			m_combo.DisplayMember = "ToString()";
		}

		private void OnComboSizeChanged( object sender, EventArgs e )
		{
			// Keeps the control's size matched to the combo.
			this.Size = m_combo.Size;
		}
		protected override void OnLoggedIn( EventArgs e )
		{
			RefreshGroups();
			base.OnLoggedIn( e );
		}
		protected override void OnDeviceAdded( RCTargetEventArgs e )
		{
			RefreshGroups();
			base.OnDeviceAdded( e );
		}
		protected override void OnDeviceDeleted( RCTargetEventArgs e )
		{
			RefreshGroups();
			base.OnDeviceDeleted( e );
		}
		protected override void OnDeviceUpdated( RCTargetEventArgs e )
		{
			RefreshGroups();
			base.OnDeviceUpdated( e );
		}
		public void RefreshGroups()
		{
			DeviceClient.BeginListRecordingGroups( OnListGroupsComplete, null );
		}
		void OnListGroupsComplete( IAsyncResult result )
		{
			// The callback may run on a worker thread, so it reposts itself with the same result
			// before touching the combo.
			if ( InvokeRequired )
			{
				BeginInvoke( (AsyncCallback)OnListGroupsComplete, new object[] { result } );
				return;
			}
			m_combo.BeginUpdate();
			try
			{
				List<RCRecGroup> lgroups = new List<RCRecGroup>( DeviceClient.EndListRecordingGroups( result ) );
				if ( m_filter != null && m_filter.Length > 0 )
				{
					List<RCRecMode> lfilter = new List<RCRecMode>( m_filter );
					// Loops over a copy because removing from a list while enumerating it throws.
					// For example, filter {A} with groups of modes A, B, A leaves two groups.
					foreach ( RCRecGroup group in lgroups.ToArray() )
					{
						if ( !lfilter.Contains( group.OperationMode ) )
							lgroups.Remove( group );
					}
				}
				m_combo.Items.Clear();
				m_fDisbaleEvent = true;
				m_combo.Items.AddRange( lgroups.ToArray() );
				if ( m_combo.Items.Count != 0 )
					m_combo.SelectedIndex = 0;
			}
			finally
			{
				m_combo.EndUpdate();
				// Cleared in finally so that an exception from EndListRecordingGroups does not
				// leave the event blocked.
				m_fDisbaleEvent = false;
			}

		}
		private void OnSelectedIndexChanged( object sender, EventArgs e )
		{
			if ( !m_fDisbaleEvent )
				CallEvent( SelectedGroupChangedEvent );
		}
		public event EventHandler SelectedGroupChanged
		{
			add { base.AddHandler( SelectedGroupChangedEvent, value ); }
			remove { base.RemoveHandler( SelectedGroupChangedEvent, value ); }
		}

		public RCRecGroup SelectedGroup
		{
			get { return m_combo.SelectedItem as RCRecGroup; }
			set { m_combo.SelectedItem = value; }
		}
		public RCRecMode[] Filter
		{
			get { return m_filter; }
			// A new filter applies only on the next RefreshGroups.
			set { m_filter = value; }
		}

		#region Designer
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( RCRecordingGroupsCombo ) );
			this.m_combo = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// m_combo
			// 
			resources.ApplyResources( this.m_combo, "m_combo" );
			this.m_combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_combo.FormattingEnabled = true;
			this.m_combo.Name = "m_combo";
			this.m_combo.SelectedIndexChanged += new System.EventHandler( this.OnSelectedIndexChanged );
			this.m_combo.SizeChanged += new System.EventHandler( this.OnComboSizeChanged );
			// 
			// $this
			// 
			resources.ApplyResources( this, "$this" );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add( this.m_combo );
			this.Name = "RCRecordingGroupsCombo";
			this.ResumeLayout( false );

		}
		#endregion
		private ComboBox m_combo;

		#endregion
	}
}
