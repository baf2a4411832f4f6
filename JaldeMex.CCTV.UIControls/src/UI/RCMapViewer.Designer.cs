namespace JaldeMex.CCTV.UI
{
    partial class RCMapViewer
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCMapViewer));
            this.m_browser = new System.Windows.Forms.WebBrowser();
            this.m_context = new System.Windows.Forms.ContextMenu();
            this.SuspendLayout();
            // 
            // m_browser
            // 
            this.m_browser.AllowWebBrowserDrop = false;
            resources.ApplyResources(this.m_browser, "m_browser");
            this.m_browser.IsWebBrowserContextMenuEnabled = false;
            this.m_browser.MinimumSize = new System.Drawing.Size(20, 20);
            this.m_browser.Name = "m_browser";
            this.m_browser.ScriptErrorsSuppressed = true;
            this.m_browser.Url = new System.Uri(BlankPageString, System.UriKind.Absolute);
            this.m_browser.WebBrowserShortcutsEnabled = false;
            this.m_browser.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.OnNavigating);
            this.m_browser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.OnDocumentCompleted);
            this.m_browser.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.OnNavigated);
            // 
            // RCMapViewer
            // 
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.m_browser);
            this.Name = "RCMapViewer";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.WebBrowser m_browser;
        private System.Windows.Forms.ContextMenu m_context;
    }
}
