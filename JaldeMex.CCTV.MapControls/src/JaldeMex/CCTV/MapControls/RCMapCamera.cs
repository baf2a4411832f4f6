/*
 * Camera icon on the map whose background image is loaded from a URL and can be outlined with a
 * coloured rectangle. Highlight and ClearHighlight only record a request. The base timer's
 * HandleTick applies that request when it differs from the current state, so the border appears or
 * vanishes at the next tick. When highlighting, the original background is kept in m_image and a
 * clone with the border drawn on it is shown; clearing restores the original.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace JaldeMex.CCTV.MapControls
{
	/// <summary>
	/// Summary description for scriptable-camera.
	/// </summary>
	public class RCMapCamera : RCMapApplet
	{
		#region Private members...
		private IContainer components;
		private string m_cameraUrl;
		private float m_width;
		private Color m_highlightColor = Color.Transparent;
		private bool m_highlight;
		/// <summary>
		/// The requested state, compared on each tick with m_highlight, the state actually applied.
		/// </summary>
		private bool m_highlightReq;
		/// <summary>
		/// Holds the unhighlighted original while the bordered clone is displayed.
		/// </summary>
		private Image m_image;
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// RCMapCamera
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = Color.Transparent;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.Cursor = System.Windows.Forms.Cursors.Hand;
			this.Name = "RCMapCamera";
			this.Padding = new System.Windows.Forms.Padding(4);
			this.ResumeLayout(false);
		}
		#endregion

		#region Public constructor(s)...
		public RCMapCamera()
			: base(RCMapControlType.Camera)
		{
			InitializeComponent();

			SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint, true);
		}
		#endregion

		#region Private methods...
		private void SwitchHighlight(bool on)
		{
			m_highlight = on;

			// The state flips even with no image, so the request is not retried until it changes
			// again.
			if (BackgroundImage == null)
				return;
			if (on)
			{
				Image img = BackgroundImage.Clone() as Image;

				// A pen strokes centred on the rectangle, so insetting by half the width keeps the
				// stroke inside the image. Example: a 48x45 image with width 4 gives a rectangle
				// at (2,2) of size 44x41, and the stroke covers pixels 0 to 4 and 44 to 48.
				float offsetX = m_width / 2;
				float offsetY = m_width / 2;
				float width = img.Width - m_width;
				float height = img.Height - m_width;

				using (Graphics g = Graphics.FromImage(img))
				using (Pen pen = new Pen(m_highlightColor, m_width))
					g.DrawRectangle(pen, offsetX, offsetY, width, height);

				m_image = BackgroundImage;
				BackgroundImage = img;
			}
			else
			{
				BackgroundImage = m_image;
			}
		}
		#endregion

		#region Protected methods...
		protected override void HandleTick()
		{
			if (m_highlightReq != m_highlight)
				SwitchHighlight(m_highlightReq);

			base.HandleTick();
		}
		#endregion

		#region Public properties...
		public string ImageUrl
		{
			get { return m_cameraUrl; }
			set
			{
				m_cameraUrl = value;
				// A null or empty URL keeps the current background. A failed download sets it to
				// null.
				if (!string.IsNullOrEmpty(m_cameraUrl))
					BackgroundImage = LoadImage(m_cameraUrl);
			}
		}
		#endregion

		#region Public methods...
		public void Highlight(Color color, float width)
		{
			// The alpha channel is dropped, so the border is always opaque.
			m_highlightColor = Color.FromArgb(color.R, color.G, color.B);
			// Keeps the border at least one pixel wide.
			m_width = Math.Max(1, width);
			m_highlightReq = true;
		}

		public void ClearHighlight()
		{
			m_highlightReq = false;
		}
		#endregion

	}
}
