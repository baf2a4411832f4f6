namespace JALRINEX.DraviVexSuite.ClientUI
{
    using JaldeMex.CCTV.UI;
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class PlaybackTimeLine : RCAsyncControl
    {
        #region Private Fields

        private System.ComponentModel.IContainer components;
        private RCTimeLine m_rcTimeLine;
        private System.Windows.Forms.Button m_btnPrevious;
        private System.Windows.Forms.Button m_btnNext;

        private DraviVexViewer m_viewer;

        #endregion Private Fields

        #region Private Methods

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlaybackTimeLine));
            this.m_btnPrevious = new System.Windows.Forms.Button();
            this.m_btnNext = new System.Windows.Forms.Button();
            this.m_rcTimeLine = new JaldeMex.CCTV.UI.RCTimeLine();
            this.SuspendLayout();
            // 
            // m_btnPrevious
            // 
            resources.ApplyResources(this.m_btnPrevious, "m_btnPrevious");
            this.m_btnPrevious.Name = "m_btnPrevious";
            this.m_btnPrevious.UseVisualStyleBackColor = true;
            this.m_btnPrevious.Click += new System.EventHandler(this.m_btnPrevious_Click);
            // 
            // m_btnNext
            // 
            resources.ApplyResources(this.m_btnNext, "m_btnNext");
            this.m_btnNext.Name = "m_btnNext";
            this.m_btnNext.UseVisualStyleBackColor = true;
            this.m_btnNext.Click += new System.EventHandler(this.m_btnNext_Click);
            // 
            // m_rcTimeLine
            // 
            resources.ApplyResources(this.m_rcTimeLine, "m_rcTimeLine");
            this.m_rcTimeLine.BackFadeEnd = System.Drawing.Color.FromArgb(((int)(((byte)(163)))), ((int)(((byte)(173)))), ((int)(((byte)(184)))));
            this.m_rcTimeLine.BackFadeStart = System.Drawing.Color.FromArgb(((int)(((byte)(173)))), ((int)(((byte)(183)))), ((int)(((byte)(194)))));
            this.m_rcTimeLine.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(173)))), ((int)(((byte)(183)))), ((int)(((byte)(194)))));
            this.m_rcTimeLine.DisableColor = System.Drawing.Color.DarkGray;
            this.m_rcTimeLine.MarkerEventImage = global::JALRINEX.DraviVexSuite.ClientUI.Properties.Resources.mark_event;
            this.m_rcTimeLine.MarkerRecImage = global::JALRINEX.DraviVexSuite.ClientUI.Properties.Resources.mark_rec;
            this.m_rcTimeLine.Name = "m_rcTimeLine";
            this.m_rcTimeLine.TextAndTick = System.Drawing.Color.LightCyan;
            // 
            // PlaybackTimeLine
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(71)))), ((int)(((byte)(81)))), ((int)(((byte)(91)))));
            this.Controls.Add(this.m_btnNext);
            this.Controls.Add(this.m_btnPrevious);
            this.Controls.Add(this.m_rcTimeLine);
            this.Name = "PlaybackTimeLine";
            this.ResumeLayout(false);

        }

        #endregion Private Methods
        public PlaybackTimeLine(DraviVexViewer viewer)
        {
            m_viewer = viewer;
            InitializeComponent();

            if (m_viewer != null)
            {
                m_viewer.StateChanged += OnStateChanged;
            }

            m_rcTimeLine.MarkerRecColor = System.Drawing.Brushes.Orange;
            m_rcTimeLine.MarkerRecEventColor = System.Drawing.Brushes.Blue;
        }

        private void OnStateChanged(object sender, ViewEventArgs e)
        {
            if (e.State == ViewState.Play)
            {
                m_rcTimeLine.Enabled = true;
            }
            else
            {
                m_rcTimeLine.Enabled = false;
            }
        }

        private void m_btnPrevious_Click(object sender, EventArgs e)
        {
            m_rcTimeLine.Previous();
        }

        private void m_btnNext_Click(object sender, EventArgs e)
        {
            m_rcTimeLine.Next();
        }

        public RCTimeLine TimeLine
        {
            get
            {
                return m_rcTimeLine;
            }
        }

        #region Protected Methods

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }

                    if (m_viewer != null)
                    {
                        m_viewer.StateChanged -= OnStateChanged;
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion Protected Methods

        #region Public Methods

        public void Reset()
        {
            m_rcTimeLine.Reset();
        }

        public void ViewDateTime(DateTime newDt)
        {
            m_rcTimeLine.ViewDateTime(newDt);
        }

        #endregion Public Methods
    }
}
