using System;
using System.Drawing;
using System.Windows.Forms;

namespace JaldeMex.CCTV.Utility
{
    /// <summary>
    /// Splash screen showing an image and a line of start-up state text. It runs on its own
    /// thread, so the members called from other threads marshal onto it.
    /// </summary>
    public class RCSplash : Form
    {
        private Label m_lblState;

        public RCSplash(Image image)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            BackgroundImage = image;
            if (image != null)
            {
                ClientSize = image.Size;
            }

            m_lblState = new Label();
            m_lblState.Dock = DockStyle.Bottom;
            m_lblState.BackColor = Color.Transparent;
            Controls.Add(m_lblState);
        }

        public void SetStateText(string text)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string>(SetStateText), text);
                return;
            }
            m_lblState.Text = text;
        }

        public void Stop()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(Stop));
                return;
            }
            Close();
        }

        public DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            if (InvokeRequired)
            {
                return (DialogResult)Invoke(new Func<string, string, MessageBoxButtons, MessageBoxIcon, DialogResult>(ShowMessageBox),
                    text, caption, buttons, icon);
            }
            return MessageBox.Show(this, text, caption, buttons, icon);
        }
    }
}
