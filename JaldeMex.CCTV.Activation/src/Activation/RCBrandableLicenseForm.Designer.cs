namespace JaldeMex.CCTV.Activation {
    partial class RCBrandableLicenseForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private global::System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(RCBrandableLicenseForm));
            this.m_licenseControl = new global::JaldeMex.CCTV.Activation.RCLicenseControl();
            this.SuspendLayout();
            resources.ApplyResources(this.m_licenseControl, "m_licenseControl");
            this.m_licenseControl.BrandedLink = null;
            this.m_licenseControl.BrandedName = null;
            this.m_licenseControl.CustomerID = null;
            this.m_licenseControl.LicenseInfo = "";
            this.m_licenseControl.MinimumSize = new global::System.Drawing.Size(383, 221);
            this.m_licenseControl.Name = "m_licenseControl";
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_licenseControl);
            this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RCBrandableLicenseForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = global::System.Windows.Forms.SizeGripStyle.Hide;
            this.ResumeLayout(false);
        }

        #endregion

        private RCLicenseControl m_licenseControl;
    }
}
