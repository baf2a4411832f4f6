using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
namespace JALRINEX.DraviVexSuite.ClientUI
{
	public class RCHoverButton : System.Windows.Forms.UserControl
	{
		private System.Drawing.Image m_sel;
		private System.Drawing.Image m_norm;
		private System.Drawing.Image m_hover;
		private System.Drawing.Image m_dis;
		private System.Drawing.Image m_multi;
		private int m_spacer;
		private bool m_checked;
		private bool m_mouseOver;
		private bool m_checking;
		private bool m_stayChecked = true;
		private System.Windows.Forms.ImageLayout m_layout;
		#region Properties
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("Images")]
		public Image ImageSelected
		{
			get { return m_sel; }
			set { m_sel = value; }
		}
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("Images")]
		public Image ImageHover
		{
			get { return m_hover; }
			set { m_hover = value; }
		}
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("Images")]
		public Image ImageNormal
		{
			get { return m_norm; }
			set
			{
				m_norm = value;
				// Shown at once whatever the current state. The other image setters change nothing
				// on screen until the next state change.
				this.Image = m_norm;
			}
		}
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("Images")]
		public Image ImageDisable
		{
			get { return m_dis; }
			set { m_dis = value; }
		}

		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("Images")]
		public System.Drawing.Image ImageMultiple
		{
			get { return m_multi; }
			set
			{
				m_multi = value;
				this.UpdateImages();
			}
		}

		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("Images")]
		public int MultiClipSpacer
		{
			get { return m_spacer; }
			set
			{
				m_spacer = value;
				this.UpdateImages();
			}
		}
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("Images")]
		public System.Windows.Forms.ImageLayout ImageLayout
		{
			get { return m_layout; }
			// Kept in step with the picture box so the layout also applies to images set later.
			set { this.m_image.BackgroundImageLayout = m_layout = value; }
		}

		[System.ComponentModel.DefaultValue(false)]
		[System.ComponentModel.Category("Behavior")]
		[System.ComponentModel.Browsable(true)]
		public bool Checked
		{
			get { return this.m_checked; }
			set
			{
				this.m_checked = value;
				this.SetDisplayButton();
			}
		}

		[System.ComponentModel.Category("Behavior")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue(true)]
		public bool StayChecked
		{
			get { return m_stayChecked; }
			set { m_stayChecked = value; }
		}

		private Image Image
		{
			get { return m_image.BackgroundImage; }
			set { m_image.BackgroundImage = value; }
		}
		#endregion
		#region Utility Methods
		public RCHoverButton()
		{
			this.InitializeComponent();
			// Does nothing here because no strip image has been set yet.
			this.UpdateImages();
            //Make sure our layout matches the grid image.
            m_image.BackgroundImageLayout = m_layout;
            //Make sure our background image matches the gridImage
            m_image.BackgroundImage = m_norm;
            //Connect up the mouse handlers.
            m_image.MouseDown += OnMouseDown;
            m_image.MouseEnter += OnMouseEnter;
            m_image.MouseUp += OnMouseUp;
            m_image.MouseLeave += OnMouseLeave;
            m_image.MouseClick += OnMouseClicked;
		}

		/// <summary>
		/// Left empty so that Click is raised only from clicks on the picture box, through
		/// OnMouseClicked.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
		}

		private void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			//If we're not checked, we're going to transitioning to being checked
			//mark the fact that we're checking.
			if (Checked == false)
			{
				// With StayChecked on, the release that follows this press is ignored, so the
				// button stays down until the next press and release. With it off, that release
				// clears Checked again.
				m_checking = m_stayChecked;
				Checked = true;
			}
		}

		private void OnMouseEnter(object sender, System.EventArgs e)
		{
			this.m_mouseOver = true;

			//Transition to the mouse over state.
			SetDisplayButton();
		}

		private void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// The press came from an unchecked button that should stay checked. Any other release
			// unchecks, including the one that follows a press on a button already checked.
			if (m_checking == true)
			{
				m_checking = false;
				return;
			}
			//We're no longer checked.
			this.Checked = false;
		}

		private void OnMouseLeave(object sender, System.EventArgs e)
		{
			this.m_mouseOver = false;

			//Transition to the normal state.
			SetDisplayButton();
		}

		private void OnMouseClicked(object sender, MouseEventArgs e)
		{
			base.OnClick(new EventArgs());
		}

		/// <summary>
		/// Updates the images if we have a multi image.
		/// </summary>
		private void UpdateImages()
		{
			//If we have a multi image, use that to make the others.
			if (m_multi != null)
			{
				// Re-cutting replaces all four single images, including any set one by one before
				// this.
				Bitmap multi = new Bitmap(m_multi);
				int remainder = 0;
				// ( multiWidth - 3 * spacer ) / 4
				int div = System.Math.DivRem(m_multi.Width - (m_spacer * 3), 4, out remainder);
				this.m_norm = multi.Clone(new Rectangle(0, 0, div, m_multi.Height), multi.PixelFormat);
				this.m_sel = multi.Clone(new Rectangle(div + m_spacer, 0, div, m_multi.Height), multi.PixelFormat);
				this.m_dis = multi.Clone(new Rectangle(2 * div + (2 * m_spacer), 0, div, m_multi.Height), multi.PixelFormat);
				this.m_hover = multi.Clone(new Rectangle(3 * div + (3 * m_spacer), 0, div, m_multi.Height), multi.PixelFormat);
				SetDisplayButton();
			}
		}

		private void OnEnabledChanged(object sender, System.EventArgs e)
		{
			//Do the right thing dependent upon our current mode and state.
			SetDisplayButton();
		}

		/// <summary>
		/// Disabled takes precedence over checked, checked over hover, and hover over normal.
		/// </summary>
		private void SetDisplayButton()
		{
			//If we're enabled,
			if (this.Enabled == true)
			{
				//We're always in the selected state if we're checked.
				if (Checked == true)
					Image = m_sel;
				//If we're still enabled, but not checked,
				//change based upon whether the mouse is over us.
				else
				{
					if (m_mouseOver == true)
						Image = m_hover;
					else
						Image = m_norm;
				}
			}
			//If we're disabled,
			else
				Image = m_dis;
		}
		#endregion
		#region Windows Form Stuff
		private System.Windows.Forms.PictureBox m_image;
		private System.ComponentModel.IContainer components;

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
			this.m_image = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.m_image)).BeginInit();
			this.SuspendLayout();
			// 
			// m_image
			// 
			resources.ApplyResources(this.m_image, "m_image");
			this.m_image.Name = "m_image";
			this.m_image.TabStop = false;
			this.m_image.EnabledChanged += new System.EventHandler(this.OnEnabledChanged);
			// 
			// RCHoverButton
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_image);
			this.Name = "RCHoverButton";
			((System.ComponentModel.ISupportInitialize)(this.m_image)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		#endregion
	}
}
