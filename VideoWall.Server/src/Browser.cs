using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace VideoWall.Server {
	/// <summary>
	/// Shows a web page's address (a device's config page or the wall's own web site) with the user
	/// name to log in with; the link opens it in the system's browser (Mono has no embedded one).
	/// </summary>
	public class Browser : Form {
		private LinkLabel m_link;
		private Label m_user;
		private string m_password;

		public Browser() {
			m_link				= new LinkLabel();
			m_link.Dock			= DockStyle.Top;
			m_link.Height		= 40;
			m_link.TextAlign	= ContentAlignment.MiddleCenter;
			m_link.LinkClicked	+= OnLinkClicked;

			m_user				= new Label();
			m_user.Dock			= DockStyle.Top;
			m_user.TextAlign	= ContentAlignment.MiddleCenter;

			Button close		= new Button();
			close.Text			= "Close";
			close.Dock			= DockStyle.Bottom;
			close.DialogResult	= DialogResult.Cancel;

			Controls.Add(m_user);
			Controls.Add(m_link);
			Controls.Add(close);
			CancelButton		= close;
			ClientSize			= new Size(420, 120);
			StartPosition		= FormStartPosition.CenterParent;
			Text				= "Browser";
		}

		public string Url {
			get { return m_link.Text; }
			set { m_link.Text = value; }
		}

		public string Username {
			get { return (string)m_user.Tag; }
			set {
				m_user.Tag	= value;
				m_user.Text	= string.IsNullOrEmpty(value) ? string.Empty : "User name: " + value;
			}
		}

		public string Password {
			get { return m_password; }
			set { m_password = value; }
		}

		private void OnLinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			try {
				Process.Start(Url);
			}
			catch(Exception ex) {
				MPDLog.WARN("VideoWall Browser", "Could not open {0}: {1}", Url, ex.Message);
			}
		}
	}
}
