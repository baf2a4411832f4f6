/*
 * A button that swaps its image by state: checked or not, pressed or not, and hovered or not pick
 * one of eight images, and a separate image shows when disabled. Mouse and enable overrides update
 * the state flags and then call UpdateImage. In check box mode a click toggles Checked and raises
 * CheckedChanged. Two buttons linked through RadioPartner act as a pair: a click disables the
 * clicked one and enables its partner.
 */
namespace JaldeMex.CCTV.UI
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	[DefaultEvent("Click")]
	public class RCMultiImageButton : Button
	{
		#region vars
		private System.ComponentModel.Container components = null;
		private event EventHandler m_checkChanged;
		
		/// <summary>
		/// The eight state images are only shown by UpdateImage; setting them does not redraw,
		/// apart from UncheckedUpImage in the designer.
		/// </summary>
		private Image m_uncheckUpImg;
		private Image m_uncheckUpOverImg;
		private Image m_uncheckDownImg;
		private Image m_uncheckDownOverImg;

		private Image m_checkUpImg;
		private Image m_checkUpOverImg;
		private Image m_checkDownImg;
		private Image m_checkDownOverImg;

		private Image m_disabledImage;

		private bool m_checked;
		private bool m_isCheckBox;

		private bool m_mouseDown;
		private bool m_mouseOver;
		private RCMultiImageButton m_partner;
		/// <summary>
		/// Set while a RadioPartner assignment is running, so the mirrored assignment on the
		/// partner does not loop back forever.
		/// </summary>
		private bool m_updatingPartner;
		#endregion

		#region life cycle
		public RCMultiImageButton()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			Image = m_uncheckUpImg;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Picks the image from Enabled, then Checked, then pressed, then hovered; Checked is
		/// always false outside check box mode, so plain buttons use only the unchecked images.
		/// </summary>
		private void UpdateImage()
		{
			if (Enabled)
			{
				if (Checked)
				{
					if (m_mouseDown)
					{
						if (m_mouseOver)
							CurImg = m_checkDownOverImg;
						else
							CurImg = m_checkDownImg;
					}
					else 
					{
						if (m_mouseOver) 
							CurImg = m_checkUpOverImg;
						else
							CurImg = m_checkUpImg;
					}
				}
				else
				{
					if (m_mouseDown)
					{
						if (m_mouseOver)
							CurImg = m_uncheckDownOverImg;
						else
							CurImg = m_uncheckDownImg;
					}
					else 
					{
						if (m_mouseOver) 
							CurImg = m_uncheckUpOverImg;
						else
							CurImg = m_uncheckUpImg;
					}
				}
			}
			else
			{
				CurImg = m_disabledImage;
			}
		}

		private Image CurImg
		{
			get 
			{
				return Image;
			}
			set 
			{
				// A null image is ignored, so a state with no image set keeps whatever image was
				// last shown.
				if ((value != null) && (Image != value))
					Image = value;
			}
		}
		#endregion

		#region EventRelay
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// The flag is set before the base call so the pressed image shows before Click
			// handlers run.
			m_mouseDown = true;
			UpdateImage();
			base.OnMouseDown (e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			m_mouseDown = false;
			UpdateImage();
			base.OnMouseUp (e);
		}

		protected override void OnClick(EventArgs e)
		{
			if(IsRadio)
			{
				// Radio step: only the enabled button of the pair can be clicked, so clicks
				// alternate between the two.
				Enabled = false;
				m_partner.Enabled = true;
			}

			if(IsCheckBox)
			{
				// Checked ignores writes on a disabled button, so a check box that the radio step
				// has just disabled is not toggled.
				Checked = ! Checked;
				
				if(m_checkChanged != null)
					m_checkChanged(this, new EventArgs());
			}

			UpdateImage();
			base.OnClick (e);
		}

		protected override void OnDoubleClick(EventArgs e)
		{
			// Double clicks get the same handling as clicks, so a fast second click still toggles
			// or switches.
			if(IsRadio)
			{
				Enabled = false;
				m_partner.Enabled = true;
			}

			if(IsCheckBox)
			{
				Checked = ! Checked;
				
				if(m_checkChanged != null)
					m_checkChanged(this, new EventArgs());
			}

			UpdateImage();
			base.OnDoubleClick (e);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			m_mouseOver = true;
			UpdateImage();
			base.OnMouseEnter (e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			m_mouseOver = false;
			UpdateImage();
			base.OnMouseLeave (e);
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			// Switches to DisabledImage or back to the state image when Enabled changes.
			UpdateImage();
			base.OnEnabledChanged (e);
		}
		#endregion EventRelay
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCMultiImageButton));
			this.SuspendLayout();
			// 
			// RCMultiImageButton
			// 
			resources.ApplyResources(this, "$this");			
			this.ResumeLayout(false);
		}
		#endregion

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Properties
		public event System.EventHandler CheckedChanged 
		{ 
			add {m_checkChanged += value;}
			remove {m_checkChanged -= value;}
		}

		[Browsable(true)]
		[Category("Images")]
		public System.Drawing.Image DisabledImage
		{
			get { return m_disabledImage; }
			set { m_disabledImage = value; }
		}
		
		[Browsable(true)]
		[Category("Images")]
		public System.Drawing.Image UncheckedDownImage
		{
			get { return m_uncheckDownImg; }
			set { m_uncheckDownImg = value; }
		}
		
		[Browsable(true)]
		[Category("Images")]
		public System.Drawing.Image UncheckedDownOverImage
		{
			get { return m_uncheckDownOverImg; }
			set { m_uncheckDownOverImg = value; }
		}
		
		[Browsable(true)]
		[Category("Images")]
		public System.Drawing.Image UncheckedUpImage
		{
			get { return m_uncheckUpImg; }
			set
			{
				m_uncheckUpImg = value;
				// In the designer the image shows at once, as the runtime mouse overrides that
				// redraw don't run there.
				if (DesignMode)
					CurImg = value;
			}
		}
		
		[Browsable(true)]
		[Category("Images")]
		public System.Drawing.Image UncheckedUpOverImage
		{
			get { return m_uncheckUpOverImg; }
			set { m_uncheckUpOverImg = value; }
		}
		
		[Browsable(true)]
		[Category("Images")]
		public System.Drawing.Image CheckedUpImage
		{
			get { return m_checkUpImg; }
			set { m_checkUpImg = value; }
		}

		[Browsable(true)]
		[Category("Images")]
		public System.Drawing.Image CheckedUpOverImage
		{
			get { return m_checkUpOverImg; }
			set { m_checkUpOverImg = value; }
		}

		[Browsable(true)]
		[Category("Images")]
		public System.Drawing.Image CheckedDownImage
		{
			get { return m_checkDownImg; }
			set { m_checkDownImg = value; }
		}

		[Browsable(true)]
		[Category("Images")]
		public System.Drawing.Image CheckedDownOverImage
		{
			get { return m_checkDownOverImg; }
			set { m_checkDownOverImg = value; }
		}

		[Browsable(true)]
		[Category("Behavior")]
		public bool IsCheckBox 
		{
			get { return m_isCheckBox; }
			set 
			{ 
				// A button with a radio partner keeps its check box setting until the partner is
				// cleared.
				if ( ! IsRadio )
				{
					m_isCheckBox = value; 
				}
			}
		}

		[Browsable(true)]
		[Category("Behavior")]
		public bool IsRadio 
		{
			get
			{ 
				// Radio mode is not stored; it holds exactly when a partner is set.
				return m_partner != null;
			}
		}
		
		[Browsable(true)]
		[Category("Behavior")]
		public RCMultiImageButton RadioPartner
		{
			get 
			{
				return m_partner;
			}
			set
			{
				// Links both ways. Trace a.RadioPartner = b: a sets its flag and partner, then
				// sets b.RadioPartner = a; b, whose flag is clear, stores a and sets
				// a.RadioPartner = b, which a skips because its flag is set.
				if (m_updatingPartner == false)
				{
					//A button has no radio partner
					if (value == null)
					{
						//Reset the partner's partner, if it has a partner
						if (m_partner != null)
						{
							m_updatingPartner = true;
							// Clearing also unlinks the partner: the partner clears itself, and
							// its call back here is skipped by the flag.
							m_partner.RadioPartner = null;
							m_updatingPartner = false;
						}
						
						//Clear this Partner
						m_partner = null;
						return;
					}
					
					//Set the current value
					//This is here to prevent the set invocations from
					//infinitely recursing
					if ((m_updatingPartner == false) && (value != null))
					{
						m_updatingPartner = true;
						
						m_partner = value;
						m_partner.RadioPartner = this;
						m_updatingPartner = false;
					}
				}
				
				return;
			}
		}

        [Browsable(true)]
        [Category("Behavior")]
        public bool Checked
        {
            get
            {
                // Outside check box mode the button always reads as unchecked, whatever m_checked
                // holds.
                if (!IsCheckBox)
                {
                    return false;
                }
                return m_checked;
            }
            set
            {
                //Disabled can't become selected
                if (!Enabled)
                {
                    return;
                }

                if (IsCheckBox)
                {
                    m_checked = value;
                    // Redraws at once, since Checked can be set from code without any mouse event.
                    UpdateImage();
                }
            }
        }

		#endregion
		
	}
}
