/*
 * Paints one of several state images (normal, hover, selected, disabled) stretched over the
 * control, with optional centred text, and swaps between them on mouse and enable changes. Every
 * swap goes through the private Image property, which stores the picture in m_image and
 * invalidates, so OnPaint redraws it. A click toggles a checked state that pins the selected image
 * until the next click. The state images can be assigned one by one or cut from a single strip
 * image by UpdateImages, which overwrites all four whenever the strip or its spacer changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Rectangle=System.Drawing.Rectangle;

namespace JaldeMex.CCTV.UI.Elements
{
    /// <summary>
    ///  Defines a style of button with various images for its different states.
    /// </summary>
    public class RCHoverButton : UserControl
    {

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private Image m_sel, m_norm, m_hover, m_dis, m_multi; // one image per state
        /// <summary>
        /// The image OnPaint draws; it holds whichever state image was last assigned through the
        /// Image property.
        /// </summary>
        Image m_image;
        /// <summary>
        /// Pixel gap between neighbouring frames in m_multi; UpdateImages subtracts three of them
        /// from the strip width, one for each gap between the four frames.
        /// </summary>
        int m_spacer; // used for multi-bmp control.
        private bool m_checked;
        ImageLayout m_layout;
        string m_text;
        private bool m_showText;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCHoverButton));
            this.SuspendLayout();
            // 
            // RCHoverButton
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "RCHoverButton";
            this.ResumeLayout(false);

        }

        #endregion


		/// <summary>
		/// Default constructor
		/// </summary>
        public RCHoverButton()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // Enabling or disabling the control switches between the normal and disabled images
            // through SetDisplayButton.
            this.EnabledChanged += OnEnabledChanged;
            UpdateImages();
        }

        /// <summary>
        ///  Selected image of this control.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Images")]
        public Image ImageSelected
        {
            get
            {
                return m_sel;
            }
            set
            {
                m_sel = value;
            }
        }


		/// <summary>
		///  Hover image of this control.
		/// </summary>
        [System.ComponentModel.Category("Images")]
        [System.ComponentModel.Browsable(true)]
        public Image ImageHover
        {
            get
            {
                return m_hover;
            }
            set
            {
                m_hover = value;
            }
        }

		/// <summary>
		///  The normal state image of the control.
		/// </summary>
        [System.ComponentModel.Category("Images")]
        [System.ComponentModel.Browsable(true)]
        public Image ImageNormal
        {
            get
            {
                return m_norm;
            }
            set
            {
                m_norm = value;
                // Assigning the normal image also shows it at once, whatever the enabled or
                // checked state.
                Image = m_norm;
            }
        }

		/// <summary>
		/// The Disabled state image of the control.
		/// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Images")]
        public Image ImageDisable
        {
            get
            {
                return m_dis;
            }
            set
            {
                m_dis = value;
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Images")]
        public Image ImageMultiple
        {
            get
            {
                return m_multi;
            }
            set
            {
                m_multi = value;
                // Setting the strip cuts all four state images from it again, replacing any
                // assigned separately through ImageNormal, ImageSelected, ImageDisable or
                // ImageHover.
                UpdateImages();
            }
        }

        [System.ComponentModel.Category("Images")]
        [System.ComponentModel.Browsable(true)]
        public int MultiClipSpacer
        {
            get
            {
                return m_spacer;
            }
            set
            {
                m_spacer = value;
                // Cuts the frames again with the new gap; with no strip set, UpdateImages does
                // nothing.
                UpdateImages();
            }
        }


		/// <summary>
		/// Image stretch mechanism. A member of <see cref="ImageLayout"/> enum
		/// type.
		/// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Images")]
        public ImageLayout ImageLayout
        {
            get
            {
                return m_layout;
            }
            set
            {
                m_layout = value;
            }
        }
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Behavior")]
        [System.ComponentModel.DefaultValue(false)]
        public bool Checked
        {
            get
            {
                return m_checked;
            }
            set
            {
                m_checked = value;
                // Checking shows the selected image; unchecking falls back to the normal or
                // disabled image according to Enabled, not to hover.
                if (m_checked)
                {
                    this.Image = m_sel;
                }
                else
                {
                    SetDisplayButton();
                }
            }
        }

        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DefaultValue(false)]
        public bool ShowText
        {
            get
            {
                return m_showText;
            }
            set
            {
                m_showText = value;
                this.Invalidate();
            }
        }

        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get
            {
                return m_text;
            }
            set
            {
                this.SuspendLayout();
                // The text is kept in m_text rather than in the base Text, and OnPaint draws it
                // only when ShowText is true.
                m_text = value;
                this.ResumeLayout();
                this.Invalidate();
            }

        }

        /// <summary>
        /// With this override left empty, the Click event is raised only from OnMouseClick, which
        /// calls base.OnClick itself after updating the checked state.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
        }


        /// <summary>
        /// All image changes pass through here, so each one triggers a repaint through Invalidate.
        /// </summary>
        private Image Image
        {
            get
            {
                return m_image;
            }
            set
            {
                this.SuspendLayout();
                m_image = value;
                this.ResumeLayout();
                this.Invalidate();
            }
        }


        #region Overriden Button EventHandlers

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The press is ignored when it lands outside 0..Width by 0..Height, when Clicks is 1,
            // or when the button is checked; so only a repeated press, such as the second of a
            // double-click on an unchecked button, shows the hover image and raises MouseDown.
            if ((e.X < 0 || e.Y < 0 || e.X > Width || e.Y > Height) || 
                e.Clicks == 1 || m_checked == true)
            {
                return;
            }
            this.Image = m_hover;
            base.OnMouseDown(e);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            // While checked the selected image stays; otherwise entering shows the hover image.
            if (m_checked == false)
            {
                this.Image = m_hover;
            }
            base.OnMouseEnter(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Same filter as OnMouseDown: a single release, one outside the bounds, or one while
            // checked returns early without raising MouseUp.
            if ((e.X < 0 || e.Y < 0 || e.X > Width || e.Y > Height) ||
                e.Clicks == 1 || m_checked == true)
            {
                return;
            }
            this.Image = m_norm;
            base.OnMouseUp(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            // Leaving an unchecked button restores the normal image; a checked one keeps its
            // selected image.
            if (m_checked == false)
            {
                this.Image = m_norm;
            }
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Toggles m_checked directly rather than through Checked, so the image is chosen here:
        /// selected on check, and hover on uncheck because the pointer is still over the control.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            if (m_checked == false)
            {
                m_checked = true;
                this.Image = m_sel;
            }
            else
            {
                m_checked = false;
                this.Image = m_hover;
            }
            base.OnClick(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
             base.OnPaint(e);
            Graphics g = e.Graphics;
            if(m_image != null)
            {
                // The image is stretched to the full control size.
                g.DrawImage(m_image, 0, 0, this.Width, this.Height);
            }
            if (!string.IsNullOrEmpty(m_text) && m_showText)
            {
                // The text is measured within the control's size so it can wrap, then centred;
                // e.g. a 100x30 control with text measuring 40x14 draws it at (30, 8).
                SizeF size = g.MeasureString(m_text, Font, new SizeF(Width, Height));
                PointF pt = new PointF((float)((this.Width - size.Width) / 2), (float)((this.Height - size.Height) / 2));
                g.DrawString(m_text, Font, new SolidBrush(ForeColor), new RectangleF(pt, size));
            }
        }


        #endregion

        private void UpdateImages()
        {
            if (m_multi != null)
            {
                // The strip is copied into a Bitmap so regions can be cut from it with Clone,
                // keeping its pixel format.
                Bitmap bmp = new Bitmap(m_multi);
                int r;
                
                // Frame width is the strip width less three gaps, divided by four, and the
                // remainder in r is dropped; e.g. a 403-pixel strip with a 1-pixel spacer gives x
                // = 100, so the frames start at 0, 101, 202 and 303.
                int x = Math.DivRem(m_multi.Width - m_spacer * 3, 4, out r);
                m_norm = bmp.Clone(
                    new Rectangle(0, 0, x, m_multi.Height), 
                    bmp.PixelFormat);
                // Refreshes the displayed image as soon as the normal frame exists.
                SetDisplayButton();
                m_sel = bmp.Clone(
                    new Rectangle(x + m_spacer, 0, x, m_multi.Height),
                    bmp.PixelFormat);
                m_dis = bmp.Clone(
                    new Rectangle(2 * x + 2 * m_spacer, 0, x, m_multi.Height),
                    bmp.PixelFormat);


                m_hover = bmp.Clone(
                    new Rectangle(3 * x + 3 * m_spacer, 0, x, m_multi.Height),
                    bmp.PixelFormat);

                
            }
        }

        private void OnEnabledChanged(object sender, EventArgs e)
        {
            SetDisplayButton();
        }

        /// <summary>
        /// Picks the resting image from Enabled alone; the checked state is not consulted here.
        /// </summary>
        private void SetDisplayButton()
        {
            if (Enabled)
            {
                Image = m_norm;
            }
            else
            {
                Image = m_dis;
            }
        }
    }
}
