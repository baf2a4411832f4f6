using System;
using System.Drawing;
using System.Windows.Forms;

using JaldeMex.CCTV.Client;

namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// The configuration import and export controls (RCImportCtrl, RCExportCtrl) on two tabs, both
    /// bound to the given session.
    /// </summary>
    public class RCImportExportDialog : Form
    {
        private TabControl m_tabs;
        private RCImportCtrl m_importCtrl;
        private RCExportCtrl m_exportCtrl;

        public RCImportExportDialog(RCServerClient client)
        {
            m_importCtrl = new RCImportCtrl();
            m_exportCtrl = new RCExportCtrl();
            m_tabs = new TabControl();
            m_tabs.Dock = DockStyle.Fill;
            AddTab("Import", m_importCtrl);
            AddTab("Export", m_exportCtrl);
            Controls.Add(m_tabs);
            Text = "Import / Export";
            ClientSize = new Size(520, 420);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;

            m_importCtrl.SetClient(client);
            m_exportCtrl.SetClient(client);
            m_importCtrl.CheckClient();
            m_exportCtrl.CheckClient();
        }

        /// <summary>
        /// Applies the button look to the buttons of both controls.
        /// </summary>
        public void SetButtonStyle(FlatStyle flatStyle, FlatButtonAppearance flatButtonAppearance, Font font, Color color)
        {
            m_importCtrl.SetButtonStyle(flatStyle, flatButtonAppearance, font, color);
            m_exportCtrl.SetButtonStyle(flatStyle, flatButtonAppearance, font, color);
        }

        /// <summary>
        /// Applies the background colour to the form and both controls.
        /// </summary>
        public void SetFormStyle(Color backColor)
        {
            BackColor = backColor;
            m_importCtrl.SetFormStyle(backColor);
            m_exportCtrl.SetFormStyle(backColor);
        }

        private void AddTab(string text, Control control)
        {
            TabPage page = new TabPage(text);
            control.Dock = DockStyle.Fill;
            page.Controls.Add(control);
            m_tabs.TabPages.Add(page);
        }
    }
}
