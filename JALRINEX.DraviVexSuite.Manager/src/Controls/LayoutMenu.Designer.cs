namespace JALRINEX.DraviVexSuite.Manager.Controls
{
    partial class LayoutMenu
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LayoutMenu));
            this.rcHoverButton1 = new JALRINEX.DraviVexSuite.ClientUI.RCHoverButton();
            this.rcHoverButton2 = new JALRINEX.DraviVexSuite.ClientUI.RCHoverButton();
            this.rcHoverButton3 = new JALRINEX.DraviVexSuite.ClientUI.RCHoverButton();
            this.rcHoverButton4 = new JALRINEX.DraviVexSuite.ClientUI.RCHoverButton();
            this.rcHoverButton5 = new JALRINEX.DraviVexSuite.ClientUI.RCHoverButton();
            this.rcHoverButton6 = new JALRINEX.DraviVexSuite.ClientUI.RCHoverButton();
            this.SuspendLayout();
            // 
            // rcHoverButton1
            // 
            resources.ApplyResources(this.rcHoverButton1, "rcHoverButton1");
            this.rcHoverButton1.ImageDisable = ((System.Drawing.Image)(resources.GetObject("rcHoverButton1.ImageDisable")));
            this.rcHoverButton1.ImageHover = ((System.Drawing.Image)(resources.GetObject("rcHoverButton1.ImageHover")));
            this.rcHoverButton1.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.rcHoverButton1.ImageMultiple = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.div_04;
            this.rcHoverButton1.ImageNormal = ((System.Drawing.Image)(resources.GetObject("rcHoverButton1.ImageNormal")));
            this.rcHoverButton1.ImageSelected = ((System.Drawing.Image)(resources.GetObject("rcHoverButton1.ImageSelected")));
            this.rcHoverButton1.MultiClipSpacer = 1;
            this.rcHoverButton1.Name = "rcHoverButton1";
            this.rcHoverButton1.Tag = "1";
            this.rcHoverButton1.Click += new System.EventHandler(this.OnLayoutClicked);
            // 
            // rcHoverButton2
            // 
            resources.ApplyResources(this.rcHoverButton2, "rcHoverButton2");
            this.rcHoverButton2.ImageDisable = ((System.Drawing.Image)(resources.GetObject("rcHoverButton2.ImageDisable")));
            this.rcHoverButton2.ImageHover = ((System.Drawing.Image)(resources.GetObject("rcHoverButton2.ImageHover")));
            this.rcHoverButton2.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.rcHoverButton2.ImageMultiple = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.div_06;
            this.rcHoverButton2.ImageNormal = ((System.Drawing.Image)(resources.GetObject("rcHoverButton2.ImageNormal")));
            this.rcHoverButton2.ImageSelected = ((System.Drawing.Image)(resources.GetObject("rcHoverButton2.ImageSelected")));
            this.rcHoverButton2.MultiClipSpacer = 1;
            this.rcHoverButton2.Name = "rcHoverButton2";
            this.rcHoverButton2.Tag = "2";
            this.rcHoverButton2.Click += new System.EventHandler(this.OnLayoutClicked);
            // 
            // rcHoverButton3
            // 
            resources.ApplyResources(this.rcHoverButton3, "rcHoverButton3");
            this.rcHoverButton3.ImageDisable = ((System.Drawing.Image)(resources.GetObject("rcHoverButton3.ImageDisable")));
            this.rcHoverButton3.ImageHover = ((System.Drawing.Image)(resources.GetObject("rcHoverButton3.ImageHover")));
            this.rcHoverButton3.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.rcHoverButton3.ImageMultiple = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.div_09;
            this.rcHoverButton3.ImageNormal = ((System.Drawing.Image)(resources.GetObject("rcHoverButton3.ImageNormal")));
            this.rcHoverButton3.ImageSelected = ((System.Drawing.Image)(resources.GetObject("rcHoverButton3.ImageSelected")));
            this.rcHoverButton3.MultiClipSpacer = 1;
            this.rcHoverButton3.Name = "rcHoverButton3";
            this.rcHoverButton3.Tag = "3";
            this.rcHoverButton3.Click += new System.EventHandler(this.OnLayoutClicked);
            // 
            // rcHoverButton4
            // 
            resources.ApplyResources(this.rcHoverButton4, "rcHoverButton4");
            this.rcHoverButton4.ImageDisable = ((System.Drawing.Image)(resources.GetObject("rcHoverButton4.ImageDisable")));
            this.rcHoverButton4.ImageHover = ((System.Drawing.Image)(resources.GetObject("rcHoverButton4.ImageHover")));
            this.rcHoverButton4.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.rcHoverButton4.ImageMultiple = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.div_10;
            this.rcHoverButton4.ImageNormal = ((System.Drawing.Image)(resources.GetObject("rcHoverButton4.ImageNormal")));
            this.rcHoverButton4.ImageSelected = ((System.Drawing.Image)(resources.GetObject("rcHoverButton4.ImageSelected")));
            this.rcHoverButton4.MultiClipSpacer = 1;
            this.rcHoverButton4.Name = "rcHoverButton4";
            this.rcHoverButton4.Tag = "4";
            this.rcHoverButton4.Click += new System.EventHandler(this.OnLayoutClicked);
            // 
            // rcHoverButton5
            // 
            resources.ApplyResources(this.rcHoverButton5, "rcHoverButton5");
            this.rcHoverButton5.ImageDisable = ((System.Drawing.Image)(resources.GetObject("rcHoverButton5.ImageDisable")));
            this.rcHoverButton5.ImageHover = ((System.Drawing.Image)(resources.GetObject("rcHoverButton5.ImageHover")));
            this.rcHoverButton5.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.rcHoverButton5.ImageMultiple = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.div_16;
            this.rcHoverButton5.ImageNormal = ((System.Drawing.Image)(resources.GetObject("rcHoverButton5.ImageNormal")));
            this.rcHoverButton5.ImageSelected = ((System.Drawing.Image)(resources.GetObject("rcHoverButton5.ImageSelected")));
            this.rcHoverButton5.MultiClipSpacer = 1;
            this.rcHoverButton5.Name = "rcHoverButton5";
            this.rcHoverButton5.Tag = "5";
            this.rcHoverButton5.Click += new System.EventHandler(this.OnLayoutClicked);
            // 
            // rcHoverButton6
            // 
            resources.ApplyResources(this.rcHoverButton6, "rcHoverButton6");
            this.rcHoverButton6.ImageDisable = ((System.Drawing.Image)(resources.GetObject("rcHoverButton6.ImageDisable")));
            this.rcHoverButton6.ImageHover = ((System.Drawing.Image)(resources.GetObject("rcHoverButton6.ImageHover")));
            this.rcHoverButton6.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.rcHoverButton6.ImageMultiple = global::JALRINEX.DraviVexSuite.Manager.Properties.Resources.div_01;
            this.rcHoverButton6.ImageNormal = ((System.Drawing.Image)(resources.GetObject("rcHoverButton6.ImageNormal")));
            this.rcHoverButton6.ImageSelected = ((System.Drawing.Image)(resources.GetObject("rcHoverButton6.ImageSelected")));
            this.rcHoverButton6.MultiClipSpacer = 1;
            this.rcHoverButton6.Name = "rcHoverButton6";
            this.rcHoverButton6.Tag = "0";
            this.rcHoverButton6.Click += new System.EventHandler(this.OnLayoutClicked);
            // 
            // LayoutMenu
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(71)))), ((int)(((byte)(81)))), ((int)(((byte)(91)))));
            this.Controls.Add(this.rcHoverButton6);
            this.Controls.Add(this.rcHoverButton5);
            this.Controls.Add(this.rcHoverButton4);
            this.Controls.Add(this.rcHoverButton3);
            this.Controls.Add(this.rcHoverButton2);
            this.Controls.Add(this.rcHoverButton1);
            this.Name = "LayoutMenu";
            this.ResumeLayout(false);

        }

        #endregion

        private JALRINEX.DraviVexSuite.ClientUI.RCHoverButton rcHoverButton1;
        private JALRINEX.DraviVexSuite.ClientUI.RCHoverButton rcHoverButton2;
        private JALRINEX.DraviVexSuite.ClientUI.RCHoverButton rcHoverButton3;
        private JALRINEX.DraviVexSuite.ClientUI.RCHoverButton rcHoverButton4;
        private JALRINEX.DraviVexSuite.ClientUI.RCHoverButton rcHoverButton5;
        private JALRINEX.DraviVexSuite.ClientUI.RCHoverButton rcHoverButton6;
    }
}
