/*
 * Renders a UserControl whose only child is a borderless Button that shows one of several images,
 * chosen by mouse state and a checked flag. The images come either from separate properties or
 * from one strip that UpdateImages cuts into four frames. Every displayed image passes through the
 * private Image setter, which rebuilds it at the control's size from a 4-pixel left cap, a tiled
 * 2-pixel middle and a 4-pixel right cap. A click on the button toggles the checked state and then
 * raises the control's Click event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace JALRINEX.DraviVexSuite.ClientUI
{
    public class GMSHoverButton : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Child button that receives the mouse events; its BackgroundImage is what the user sees.
        /// </summary>
        private Button m_image;
        private Image m_sel;
        private Image m_norm;
        private Image m_hover;
        private Image m_dis;
        /// <summary>
        /// Optional strip of four equal frames; setting it overwrites m_norm, m_sel, m_dis and
        /// m_hover.
        /// </summary>
        private Image m_multi;
        /// <summary>
        /// Gap in pixels between neighbouring frames in m_multi.
        /// </summary>
        private int m_spacer;
        private bool m_checked;
        private ImageLayout m_layout;
        /// <summary>
        /// Last composed bitmap handed to m_image, kept so it can be disposed once a newer one
        /// replaces it.
        /// </summary>
        private Bitmap m_built;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GMSHoverButton));
            this.m_image = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_image
            // 
            resources.ApplyResources(this.m_image, "m_image");
            this.m_image.FlatAppearance.BorderSize = 0;
            this.m_image.Name = "m_image";
            this.m_image.UseVisualStyleBackColor = true;
            // 
            // GMSHoverButton
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_image);
            this.Name = "GMSHoverButton";
            this.ResumeLayout(false);
        }

        #endregion

        public GMSHoverButton()
        {
            InitializeComponent();

            // m_multi is still null here, so this call has no effect; images appear once
            // properties are assigned after construction.
            UpdateImages();
            m_image.BackgroundImageLayout = m_layout;
            m_image.BackgroundImage = m_norm;
            m_image.MouseDown += new MouseEventHandler(OnMouseDown);
            m_image.MouseEnter += new EventHandler(OnMouseEnter);
            m_image.MouseUp += new MouseEventHandler(OnMouseUp);
            m_image.MouseLeave += new EventHandler(OnMouseLeave);
            m_image.MouseClick += new MouseEventHandler(OnMouseClicked);
        }

        [Browsable(true)]
        [Category("Images")]
        public Image ImageSelected
        {
            get { return m_sel; }
            set { m_sel = value; }
        }
        [Browsable(true)]
        [Category("Images")]
        public Image ImageHover
        {
            get { return m_hover; }
            set { m_hover = value; }
        }

        [Browsable(true)]
        [Category("Images")]
        public Image ImageNormal
        {
            get { return m_norm; }
            // Unlike the setters for the selected, hover and disabled images, this one also
            // redraws the button at once.
            set { m_norm = value; Image = m_norm; }
        }
        [Browsable(true)]
        [Category("Images")]
        public Image ImageDisable
        {
            get { return m_dis; }
            set { m_dis = value; }
        }

        [Browsable(true)]
        [Category("Images")]
        public Image ImageMultiple
        {
            get { return m_multi; }
            set { m_multi = value; UpdateImages(); }
        }

        [Browsable(true)]
        [Category("Images")]
        public int MultiClipSpacer
        {
            get { return m_spacer; }
            set { m_spacer = value; UpdateImages(); }
        }

        [Browsable(true)]
        [Category("Images")]
        public ImageLayout ImageLayout
        {
            get { return m_layout; }
            set { m_image.BackgroundImageLayout = m_layout = value; }
        }

        [Browsable(true)]
        [Category("Behavior")]
        [DefaultValue(false)]
        public bool Checked
        {
            get { return m_checked; }
            // Setting Checked from code shows the selected or normal frame but does not raise
            // Click.
            set { m_checked = value; if (m_checked) Image = m_sel; else Image = m_norm; }
        }

        /// <summary>
        /// Left empty, so clicks on the control's own surface raise no Click; Click comes only from
        /// OnMouseClicked through base.OnClick, after the checked state has changed.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
        }

        private Image Image
        {
            get { return m_image.BackgroundImage; }
            set
            {
                // A null image is ignored and the current picture stays, so an unset frame never
                // blanks the button.
                if (value == null)
                    return;
                Bitmap normbit = new Bitmap(value);
                // The source must be at least 12 pixels wide: columns 0-3 form the left cap, 5-6
                // the middle and 8-11 the right cap. A narrower image makes Clone throw.
                Image left = normbit.Clone(new Rectangle(0, 0, 4, normbit.Height), normbit.PixelFormat);
                Image middle = normbit.Clone(new Rectangle(5, 0, 2, normbit.Height), normbit.PixelFormat);
                Image end = normbit.Clone(new Rectangle(8, 0, 4, normbit.Height), normbit.PixelFormat);
                Bitmap newbit = new Bitmap(Width, Height);
                Graphics g = Graphics.FromImage(newbit);
                // Tiles the stretched middle column across the full width before the caps are
                // drawn over the edges. For Width 50, columns start at 0, 2, ..., 50, and the caps
                // then cover x 0-3 and 46-49.
                for (int x = 0; x <= Width; x += middle.Width)
                {
                    g.DrawImage(middle, x, 0, middle.Width, Height);
                }
                g.DrawImage(left, 0, 0, left.Width, Height);
                g.DrawImage(end, Width - end.Width, 0, end.Width, Height);
                g.Dispose();
                left.Dispose();
                middle.Dispose();
                end.Dispose();
                normbit.Dispose();
                // The old bitmap is disposed only after m_image points at the new one, so the
                // button never holds a disposed image.
                Bitmap old = m_built;
                m_built = newbit;
                m_image.BackgroundImage = newbit;
                if (old != null)
                    old.Dispose();
            }
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            // Returns for presses outside the control's bounds, for presses with a click count of
            // 1 and while checked.
            if (e.X < 0 || e.Y < 0 || e.X > Width || e.Y > Height || e.Clicks == 1 || m_checked)
                return;

            Image = m_hover;
        }

        private void OnMouseEnter(object sender, EventArgs e)
        {
            if (m_checked)
                return;
            Image = m_hover;
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            if (e.X < 0 || e.Y < 0 || e.X > this.Width || e.Y > this.Height || e.Clicks == 1 || m_checked)
                return;
            Image = m_norm;
        }

        private void OnMouseLeave(object sender, EventArgs e)
        {
            if (m_checked)
                return;
            Image = m_norm;
        }

        private void OnMouseClicked(object sender, MouseEventArgs e)
        {
            // Unchecked switches to the selected frame; checked switches back to the hover frame,
            // because the pointer is still over the button.
            if (!m_checked)
            {
                m_checked = true;
                Image = m_sel;
            }
            else
            {
                m_checked = false;
                Image = m_hover;
            }
            base.OnClick(new EventArgs());
        }

        private void UpdateImages()
        {
            //make images
            if (m_multi != null)
            {
                Bitmap bm = new Bitmap(m_multi);

                int mod;
                // Frame width is the strip width less three spacers, divided by four, with any
                // remainder dropped. For a 103-pixel strip and spacer 1: (103 - 3) / 4 = 25, so
                // frames start at x 0, 26, 52 and 78.
                int size = Math.DivRem(m_multi.Width - m_spacer * 3, 4, out mod); //4 images w/ space in between
                m_norm = bm.Clone(new Rectangle(0, 0, size, m_multi.Height), bm.PixelFormat);
                // The frames in the strip are ordered normal, selected, disabled, hover; only the
                // normal frame is drawn here.
                Image = m_norm;
                m_sel = bm.Clone(new Rectangle(size + m_spacer, 0, size, m_multi.Height), bm.PixelFormat);
                m_dis = bm.Clone(new Rectangle(2 * size + 2 * m_spacer, 0, size, m_multi.Height), bm.PixelFormat);
                m_hover = bm.Clone(new Rectangle(3 * size + 3 * m_spacer, 0, size, m_multi.Height), bm.PixelFormat);
            }
        }

    }//end class hoverbutton
} // end namespace
