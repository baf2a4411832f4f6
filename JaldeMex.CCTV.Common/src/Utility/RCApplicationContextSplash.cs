/*
 * Runs a splash form on a separate thread with its own modal message loop while the caller's
 * thread starts the main form. The main form's Shown event stops the splash, and closing the main
 * form exits the application. m_splashForm is assigned on the splash thread, so calls from other
 * threads may run before it exists.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace JaldeMex.CCTV.Utility
{
    public class RCApplicationContextSplash : RCApplicationContextBase
    {
        private RCSplash m_splashForm;
        private Form m_mainForm;
        private Thread m_splashThread;

        protected Form Splash
        {
            get { return m_splashForm; }
        }

        protected void SplashShowInThread(System.Drawing.Image image)
        {
            // The image travels as the thread argument; ShowDialog keeps this thread alive until
            // the splash closes.
            m_splashThread = new Thread(new ParameterizedThreadStart(ShowSplashDialog));
            m_splashThread.Start(image);
        }

        protected void SplashSetText(string text)
        {
            // The form may still be null right after SplashShowInThread, in which case the text is
            // dropped.
            if (null != m_splashForm)
            {
                m_splashForm.SetStateText(text);
            }
        }

        protected void SplashStop()
        {
            if (null != m_splashForm)
            {
                m_splashForm.Stop();
            }
        }

        protected DialogResult SplashShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // Requires the splash form to exist already, unlike SplashSetText and SplashStop.
            return m_splashForm.ShowMessageBox(text, caption, buttons, icon);
        }

        protected void MainShow(Form mainForm)
        {
            m_mainForm = mainForm;
            // Handlers are attached before Show so the Shown event reaches OnMainFormShown and
            // ends the splash.
            m_mainForm.FormClosing += new FormClosingEventHandler(OnMainFormClosing);
            m_mainForm.FormClosed += new FormClosedEventHandler(OnMainFormClosed);
            m_mainForm.Shown += new EventHandler(OnMainFormShown);

            MainForm = m_mainForm;
            m_mainForm.Show();
            m_mainForm.Activate();
        }

        protected virtual void OnSplashFormClosed(object sender, FormClosedEventArgs e)
        {}
        protected virtual void OnSplashFormClosing(object sender, FormClosingEventArgs e)
        {}

        protected virtual void OnMainFormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing the main form ends the whole application, including the splash thread's
            // message loop.
            Application.Exit();
        }

        protected virtual void OnMainFormClosing(object sender, FormClosingEventArgs e)
        {}
        
        protected virtual void OnMainFormShown(object sender, EventArgs ea)
        {
            SplashStop();
        }

        private void ShowSplashDialog(object o)
        {
            if (o is Image)
            {
                m_splashForm = new RCSplash(o as Image);
            }
            m_splashForm.FormClosing += new FormClosingEventHandler(OnSplashFormClosing);
            m_splashForm.FormClosed += new FormClosedEventHandler(OnSplashFormClosed);
            m_splashForm.ShowDialog();
        }
    }
}
