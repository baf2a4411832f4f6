/*
 * Hosts SlidePanel controls stacked in one table, one row per panel, and lays out the rows when a
 * panel expands. An expanded panel's row takes the remaining height and the other rows shrink to
 * their auto size. In single mode, expanding one panel first collapses all the others. The index
 * of the last expanded panel backs the Selected and SelectedPanel members and the two size
 * properties. Each expansion is passed on to OnPanelExpanded subscribers after the layout
 * finishes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;


namespace VideoWall.Server {
	public class FlowMenu : UserControl {
		public bool SingleMode {
			get { return m_singleMode; }
			set { m_singleMode = value; }
		}
		private bool m_singleMode		= true;
		
		[System.ComponentModel.Browsable(true),
		System.ComponentModel.Category("PelviVel")]
		public event EventHandler OnPanelExpanded {
			add { m_onExpanded += value; }
			remove { m_onExpanded -= value; }
		}
		private EventHandler m_onExpanded;
		
		public Size SelectedSize {
			get {
				// Returns an empty Size whenever no panel is selected, including right after
				// AddSlidePanel resets the selection to -1.
				if(m_selectedIndex < m_flowTable.Controls.Count && m_selectedIndex >= 0) {
					return m_flowTable.Controls[m_selectedIndex].Size;
				}
				return new Size();
			}
		}
		
		public Size SelectedInnerSize {
			get {
				if(m_selectedIndex < m_flowTable.Controls.Count && m_selectedIndex >= 0) {
					Size size	= new Size(0, 0);

					// Only the button height is subtracted and the width stays the same; for
					// example, a 200x300 panel with a 200x24 button gives 200x276.
					Size bSize	= ((SlidePanel)m_flowTable.Controls[m_selectedIndex]).ButtonSize;
					size.Height	= bSize.Height;
					
					return m_flowTable.Controls[m_selectedIndex].Size-size;
				}
				return new Size();
			}
		}
		
		public int Selected {
			get { return m_selectedIndex; }
		}
		private int m_selectedIndex	= -1;
		
		public SlidePanel SelectedPanel {
			get {
				if(m_selectedIndex < m_flowTable.Controls.Count && m_selectedIndex >= 0) {
					return m_flowTable.Controls[m_selectedIndex]  as SlidePanel;
				}
				return null;
			}
		}

		private System.ComponentModel.IContainer components = null;
		private TableLayoutPanel m_flowTable;

		public FlowMenu() {
			InitializeComponent();
		}
		
		public void AddSlidePanel(SlidePanel panel) {
			panel.OnExpanded += OnExpanded;
			panel.OnCollapsed += OnCollapsed;
			
			m_flowTable.Controls.Add(panel);
			panel.Dock = DockStyle.Fill;
			
			// Adds one RowStyle per panel so that RowStyles[i] matches Controls[i]; LayoutMenu
			// depends on this pairing.
			m_flowTable.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			
			// With -1 the loop changes no rows; the call only clears the selection.
			LayoutMenu(-1);
		}
		
		private void OnExpanded(object sender, EventArgs e) {
			Control c = sender as Control;
			if(c != null) {
				int index	= m_flowTable.Controls.IndexOf(c);
				LayoutMenu(index);

				if(m_onExpanded != null) {
					SendOnExpandedEvent();
				}
			}
		}
		
		private void OnCollapsed(object sender, EventArgs e) {
		}
		
		private void SendOnExpandedEvent() {
			// BeginInvoke queues the subscribers on the UI thread, so they run after the current
			// layout work returns; the control needs a window handle for this.
			BeginInvoke(	new EventHandler(m_onExpanded.Invoke), 
							new Object[] {this, new EventArgs()});
		}

		private void LayoutMenu(int index) {
			m_selectedIndex = index;
			for(int i = 0; i < m_flowTable.Controls.Count; i++) {
				SlidePanel panel	= m_flowTable.Controls[i] as SlidePanel;
				if(panel != null && index >= 0) {
					if(m_singleMode == true) {
						// Collapses every panel except the one at index, so only the panel that
						// raised OnExpanded stays open.
						if(m_flowTable.Controls.IndexOf(panel) != index) {
							panel.Expanded	= false;
						}
					}
					
					// Compress panel to open
					if(panel.Expanded) {
						// A 100 percent row takes all the height left after the auto-sized rows.
						m_flowTable.RowStyles[i].SizeType	= SizeType.Percent;
						m_flowTable.RowStyles[i].Height		= 100;
					}
					else {
						m_flowTable.RowStyles[i].SizeType = SizeType.AutoSize;
					}
				}
			}
		}
		
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FlowMenu));
			this.m_flowTable = new TableLayoutPanel();
			this.SuspendLayout();
			resources.ApplyResources(this.m_flowTable, "m_flowTable");
			this.m_flowTable.Name = "m_flowTable";
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.m_flowTable);
			this.MinimumSize = new Size(218, 100);
			this.Name = "FlowMenu";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
