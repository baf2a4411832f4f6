using System;
using System.Drawing;
using System.Windows.Forms;

namespace VideoWall.Server {
	/// <summary>
	/// A FlowMenu section: a header button showing Text over a body of controls. Clicking the header
	/// toggles Expanded; a collapsed panel shows only its header.
	/// </summary>
	public class SlidePanel : UserControl {
		public event EventHandler OnClicked;
		public event EventHandler OnExpanded;
		public event EventHandler OnCollapsed;

		private Button m_button;
		private FlowLayoutPanel m_body;
		private bool m_expanded;

		public SlidePanel() {
			m_body				= new FlowLayoutPanel();
			m_body.Dock			= DockStyle.Fill;
			m_body.AutoScroll	= true;
			m_body.FlowDirection	= FlowDirection.TopDown;
			m_body.WrapContents	= false;
			m_body.Visible		= false;

			m_button			= new Button();
			m_button.Dock		= DockStyle.Top;
			m_button.Height		= 32;
			m_button.FlatStyle	= FlatStyle.Flat;
			m_button.ForeColor	= Color.LightGray;
			m_button.Click		+= OnButtonClick;

			// The body first, so the docked header takes the top and the body the rest.
			base.Controls.Add(m_body);
			base.Controls.Add(m_button);
			// Auto-sized, so the flow menu's auto-size rows take GetPreferredSize's height.
			AutoSize			= true;
		}

		/// <summary>The header's caption.</summary>
		public override string Text {
			get { return m_button.Text; }
			set { m_button.Text = value; }
		}

		/// <summary>The controls added to the body (the header is not one of them).</summary>
		public new ControlCollection Controls {
			get { return m_body.Controls; }
		}

		public Size ButtonSize {
			get { return m_button.Size; }
		}

		public bool WrapContents {
			get { return m_body.WrapContents; }
			set { m_body.WrapContents = value; }
		}

		public FlowDirection FlowDirection {
			get { return m_body.FlowDirection; }
			set { m_body.FlowDirection = value; }
		}

		/// <summary>Shows or hides the body, raising OnExpanded or OnCollapsed when it changes.</summary>
		public bool Expanded {
			get { return m_expanded; }
			set {
				if(m_expanded == value) {
					return;
				}
				m_expanded		= value;
				m_body.Visible	= value;
				EventHandler handler	= value ? OnExpanded : OnCollapsed;
				if(handler != null) {
					handler(this, EventArgs.Empty);
				}
			}
		}

		public void AddControl(Control control) {
			m_body.Controls.Add(control);
		}

		public void ClearControls() {
			m_body.Controls.Clear();
		}

		/// <summary>Collapsed, the panel asks only for its header's height.</summary>
		public override Size GetPreferredSize(Size proposedSize) {
			Size size	= new Size(Width, m_button.Height);
			if(m_expanded) {
				size.Height	+= m_body.GetPreferredSize(new Size(Width, 0)).Height;
			}
			return size;
		}

		private void OnButtonClick(object sender, EventArgs e) {
			Expanded	= !Expanded;
			if(OnClicked != null) {
				OnClicked(this, EventArgs.Empty);
			}
		}
	}
}
