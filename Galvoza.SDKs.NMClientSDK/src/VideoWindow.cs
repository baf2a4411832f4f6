using System;
using System.Drawing;
using System.Windows.Forms;

using Galvoza.Core.Media;
using Galvoza.Shared;

namespace Galvoza.SDKs.NMClientSDK
{
	/// <summary>
	/// The window of a VideoClient: a panel that the decoder draws into, placed in this control under
	/// the aspect ratio of the picture, and the media sink (a VideoControl on the panel's window) that
	/// feeds the decoder. While no video plays the panel shows the inactive image.
	/// </summary>
	internal sealed class VideoWindow : UserControl, IMediaSink
	{
		#region Members

		private Panel			m_videoPanel		= new Panel();
		// The panel's window is handed to the decoder control once it exists (OnPanelHandleCreated).
		private VideoControl	m_vidControl		= new VideoControl(IntPtr.Zero);
		private Size			m_resolution		= new Size(352, 288);
		private Size			m_sourceSize		= Size.Empty;
		private bool			m_fKeepAspect		= false;
		private Image			m_inactiveImage		= null;
		private bool			m_fInactiveScaled	= true;
		private bool			m_fActive			= false;

		#endregion

		#region Construct

		public VideoWindow()
		{
			m_videoPanel.Name = "VideoPanel";
			m_videoPanel.HandleCreated += new EventHandler(this.OnPanelHandleCreated);
			m_videoPanel.Paint += new PaintEventHandler(this.OnPanelPaint);
			this.Controls.Add(m_videoPanel);

			m_vidControl.OnPlayStartEvent += new EventHandler(this.OnVidPlayStart);
			m_vidControl.OnPlayStopEvent += new EventHandler(this.OnVidPlayStop);
			m_vidControl.OnSpeedChanged += new EventHandler(this.OnVidSpeedChanged);
			m_vidControl.OnSrcClosed += new SourceEventHandler(this.OnVidSrcClosed);
			m_vidControl.OnResolutionChanged += new ResChangeHandler(this.OnVidResolutionChanged);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && m_vidControl != null)
			{
				m_vidControl.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Events

		public event EventHandler PlayStarted;
		public event EventHandler PlayStopped;
		public event EventHandler PlaySpeedChanged;
		public event EventHandler ResChanged;
		public event SourceEventHandler SourceClosed;

		private void OnVidPlayStart(object sender, EventArgs e)
		{
			if (PlayStarted != null)
				PlayStarted(this, e);
		}

		private void OnVidPlayStop(object sender, EventArgs e)
		{
			if (PlayStopped != null)
				PlayStopped(this, e);
		}

		private void OnVidSpeedChanged(object sender, EventArgs e)
		{
			if (PlaySpeedChanged != null)
				PlaySpeedChanged(this, e);
		}

		private void OnVidSrcClosed(object sender, SourceEventArgs e)
		{
			if (SourceClosed != null)
				SourceClosed(this, e);
		}

		/// <summary>
		/// Raised by the decoder from the thread pool: the panel is placed anew on the window's thread.
		/// </summary>
		private void OnVidResolutionChanged(object sender, ResChangeArgs args)
		{
			m_sourceSize = args.SourceSize;
			m_resolution = args.ScaledSize;

			if (IsHandleCreated && InvokeRequired)
				BeginInvoke(new MethodInvoker(this.PlacePanel));
			else
				PlacePanel();

			if (ResChanged != null)
				ResChanged(this, EventArgs.Empty);
		}

		private void OnPanelHandleCreated(object sender, EventArgs e)
		{
			m_vidControl.Initialise(m_videoPanel.Handle);
		}

		private void OnPanelPaint(object sender, PaintEventArgs e)
		{
			m_vidControl.RepaintWindow();
		}

		#endregion

		#region Layout

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			PlacePanel();
		}

		private void PlacePanel()
		{
			m_videoPanel.Bounds = VideoRectangle;
		}

		/// <summary>
		/// The panel the decoder draws into; mouse events on it are relative to VideoRectangle.
		/// </summary>
		public Panel VideoPanel
		{
			get { return m_videoPanel; }
		}

		/// <summary>
		/// Where the picture lies in this control: the whole client area, or with KeepAspectRatio the
		/// largest rectangle of the picture's aspect ratio centred in it.
		/// </summary>
		public Rectangle VideoRectangle
		{
			get
			{
				Rectangle client = ClientRectangle;
				if (!m_fKeepAspect || client.Width == 0 || client.Height == 0 || m_resolution.Width == 0 || m_resolution.Height == 0)
				{
					return client;
				}

				Rectangle rec = VideoClient.CorrectAspectRatio(client, (double)m_resolution.Width / m_resolution.Height, false);
				rec.Location = VideoClient.CalcCentreTLC(rec, client);
				return rec;
			}
		}

		/// <summary>
		/// The display size of the picture, as the decoder last reported it.
		/// </summary>
		public Size Resolution
		{
			get { return m_resolution; }
			set
			{
				m_resolution = value;
				PlacePanel();
			}
		}

		/// <summary>
		/// The size the picture is shown at.
		/// </summary>
		public Size ScaledResolution
		{
			get { return VideoRectangle.Size; }
		}

		/// <summary>
		/// The size of the source's frames, as the decoder last reported it.
		/// </summary>
		public Size SourceSize
		{
			get { return m_sourceSize; }
		}

		public bool KeepAspectRatio
		{
			get { return m_fKeepAspect; }
			set
			{
				m_fKeepAspect = value;
				PlacePanel();
			}
		}

		#endregion

		#region Inactive image

		public Image InactiveImage
		{
			get { return m_inactiveImage; }
			set
			{
				m_inactiveImage = value;
				ShowActiveState();
			}
		}

		public bool InactiveImageScaled
		{
			get { return m_fInactiveScaled; }
			set
			{
				m_fInactiveScaled = value;
				ShowActiveState();
			}
		}

		/// <summary>
		/// Active: the decoder's picture shows; inactive: the inactive image does.
		/// </summary>
		public void SwapActiveState(bool active)
		{
			m_fActive = active;
			ShowActiveState();
		}

		private void ShowActiveState()
		{
			m_videoPanel.BackgroundImageLayout = m_fInactiveScaled ? ImageLayout.Stretch : ImageLayout.Center;
			m_videoPanel.BackgroundImage = m_fActive ? null : m_inactiveImage;
		}

		#endregion

		#region Decoder control

		protected override void OnBackColorChanged(EventArgs e)
		{
			m_vidControl.BackColor = BackColor;
			base.OnBackColorChanged(e);
		}

		public RenderMode RenderMode
		{
			get { return m_vidControl.RenderMode; }
			set { m_vidControl.RenderMode = value; }
		}

		public bool TimeThrottle
		{
			get { return m_vidControl.TimeThrottle; }
			set { m_vidControl.TimeThrottle = value; }
		}

		public Image ScreenCapture
		{
			get { return m_vidControl.ScreenCapture; }
		}

		public Image OSDBitmap
		{
			get { return m_vidControl.OSDBitmap; }
			set { m_vidControl.OSDBitmap = value; }
		}

		public void SetOSDBitmap(Image osdImage, AnchorPoint anchorPoint, Point ptOffset, bool fScaleOSD)
		{
			m_vidControl.SetOSDBitmap(osdImage, anchorPoint, ptOffset, fScaleOSD);
		}

		public Rectangle ZoomRectangle
		{
			get { return m_vidControl.ZoomRectangle; }
			set { m_vidControl.ZoomRectangle = value; }
		}

		public void ClearZoomRectangle()
		{
			m_vidControl.ClearZoomRectangle();
		}

		public void SetWatermarkPW(string pw)
		{
			m_vidControl.SetWatermarkPassword(pw);
		}

		#endregion

		#region IMediaSink members

		private IMediaSink VidSink
		{
			get { return m_vidControl; }
		}

		IStatHandler[] IMediaSink.StatHandlers
		{
			get { return VidSink.StatHandlers; }
		}

		string IMediaSink.SinkName
		{
			get { return VidSink.SinkName; }
		}

		bool IMediaSink.CanHandle(MediaDescription desc)
		{
			return VidSink.CanHandle(desc);
		}

		void IMediaSink.ControlSink(MediaSnkCtrl ctrl, object data)
		{
			VidSink.ControlSink(ctrl, data);
		}

		void IMediaSink.SendMedia(MediaPacket mPacket)
		{
			VidSink.SendMedia(mPacket);
		}

		void IMediaSink.RegisterSource(IMediaSource src)
		{
			VidSink.RegisterSource(src);
		}

		void IMediaSink.UnregisterSource(IMediaSource src)
		{
			VidSink.UnregisterSource(src);
		}

		IMediaSource IMediaSink.Source
		{
			get { return VidSink.Source; }
		}

		#endregion
	}
}
