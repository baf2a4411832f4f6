/*
 * Shows an alarm icon on the map: a steady inactive picture, or, while active, a picture that
 * alternates between an active image and an optional flash image. The three image URL properties
 * download their bitmaps through the base class's LoadImage when set. Setting Active only records
 * the state. The base class timer's periodic HandleTick call is what actually changes the picture
 * box's image. Clicks on the docked picture box are re-raised as this control's own Click and
 * DoubleClick, which the base class turns into its asynchronous ClickEvent and DoubleClickEvent
 * notifications.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace JaldeMex.CCTV.MapControls
{
    /// <summary>
    /// Summary description for scriptable-alarm.
    /// </summary>
    public class RCMapAlarm : RCMapApplet
    {
        private delegate void StringSetter(string value);

        #region Private members...
        private string m_inactiveUrl;
        private Image m_inactiveImage;
        private string m_activeUrl;
        private Image m_activeImage;
        private string m_flashUrl;
        private Image m_flashImage;
        private bool m_active;
        private IContainer components;
        /// <summary>
        /// Fills the whole control. HandleTick swaps its Image reference, and the URL setters
        /// compare against it before disposing an image.
        /// </summary>
        private PictureBox m_pictureBox;
        #endregion

        #region Public constructor(s)...
        /// <summary>
        /// Default constructor.
        /// </summary>
        public RCMapAlarm()
            : base(RCMapControlType.Alarm)
        {
            InitializeComponent();

            // Set after InitializeComponent so the transparent BackColor shows the map behind the
            // icon.
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint, true);
        }
        #endregion

        #region Private methods...
        /// <summary>
        /// Called when the user clicks the mouse button
        /// </summary>
        /// <param name="sender">The loaded icon object.</param>
        /// <param name="e">The event parameters.</param>
        private void OnClick(object sender, EventArgs e)
        {
            // The picture box covers the control and so receives the click itself. Raising Click
            // here reaches the handler the base constructor wired up.
            OnClick(e);
        }

        private void OnDoubleClick(object sender, EventArgs e)
        {
            OnDoubleClick(e);
        }
        #endregion

        #region Protected methods...
        /// <summary>
        /// Trace while active: if the active image is showing, it is replaced by the flash image
        /// when one is loaded. Any other image, including flash, inactive or none, is replaced by
        /// the active image. With the default 250 ms interval, each of the two images therefore
        /// shows for one tick. Without a flash image the active image stays steady. While inactive,
        /// only the inactive image is shown.
        /// </summary>
        protected override void HandleTick()
        {
            if (m_active)
            {
                if (m_pictureBox.Image == m_activeImage)
                {
                    if (m_flashImage != null)
                        m_pictureBox.Image = m_flashImage;
                }
                else if (m_pictureBox.Image != m_activeImage)
                {
                    m_pictureBox.Image = m_activeImage;
                }
            }
            else if (m_pictureBox.Image != m_inactiveImage)
            {
                m_pictureBox.Image = m_inactiveImage;
            }

            base.HandleTick();
        }
        #endregion

        #region Public properties...
        /// <summary>
        /// Any state change takes effect at the next tick, not immediately.
        /// </summary>
        public string ActiveImageUrl
        {
            get
            {
                return m_activeUrl;
            }

            set
            {
                // An image that is on screen is detached from the picture box before being
                // disposed, so the box never holds a disposed image. A null URL, or a failed
                // download (LoadImage returns null), leaves no active image.
                m_activeUrl = value;
                if (m_activeImage != null)
                {
                    if (m_pictureBox.Image == m_activeImage)
                        m_pictureBox.Image = null;
                    m_activeImage.Dispose();
                    m_activeImage = null;
                }
                if (m_activeUrl != null)
                {
                    m_activeImage = LoadImage(m_activeUrl);
                }
            }
        }

        public string ActiveFlashImageUrl
        {
            get
            {
                return m_flashUrl;
            }

            set
            {
                // Uses the same replace-and-dispose sequence. A null flash image makes the active
                // state show the active image without flashing.
                m_flashUrl = value;
                if (m_flashImage != null)
                {
                    if (m_pictureBox.Image == m_flashImage)
                        m_pictureBox.Image = null;
                    m_flashImage.Dispose();
                    m_flashImage = null;
                }
                if (m_flashUrl != null)
                {
                    m_flashImage = LoadImage(m_flashUrl);
                }
            }
        }

        public string InactiveImageUrl
        {
            get
            {
                return m_inactiveUrl;
            }

            set
            {
                // Uses the same sequence. If this image is null, an inactive alarm shows an empty
                // picture box.
                m_inactiveUrl = value;
                if (m_inactiveImage != null)
                {
                    if (m_pictureBox.Image == m_inactiveImage)
                        m_pictureBox.Image = null;
                    m_inactiveImage.Dispose();
                    m_inactiveImage = null;
                }
                if (m_inactiveUrl != null)
                {
                    m_inactiveImage = LoadImage(m_inactiveUrl);
                }
            }
        }

        /// <summary>
        /// The new value is only picked up by the next HandleTick.
        /// </summary>
        public bool Active
        {
            get { return m_active; }
            set { m_active = value; }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            m_pictureBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize) (m_pictureBox)).BeginInit();
            SuspendLayout();
            // 
            // m_pictureBox
            // 
            m_pictureBox.Cursor = System.Windows.Forms.Cursors.Hand;
            m_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            m_pictureBox.Location = new System.Drawing.Point(0, 0);
            m_pictureBox.Name = "m_pictureBox";
            m_pictureBox.Size = new System.Drawing.Size(48, 45);
            m_pictureBox.TabIndex = 0;
            m_pictureBox.TabStop = false;
            m_pictureBox.WaitOnLoad = true;
            m_pictureBox.DoubleClick += new System.EventHandler(this.OnDoubleClick);
            m_pictureBox.Click += new System.EventHandler(OnClick);
            // 
            // RCMapAlarm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.Transparent;
            Controls.Add(m_pictureBox);
            Name = "RCMapAlarm";
            Size = new System.Drawing.Size(48, 45);
            ((System.ComponentModel.ISupportInitialize) (m_pictureBox)).EndInit();
            ResumeLayout(false);
        }
        #endregion
    }
}
