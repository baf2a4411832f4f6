using Galvoza.NetMedEx.Utility;
using System;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Threading;
using System.Timers;
using Galvoza.Core.Data;
using Galvoza.SDKs.NMClientSDK;
using JaldeMex.CCTV;
using JaldeMex.CCTV.UI;

namespace VideoWall.Server
{
	internal class View : BaseAsyncControl
	{
		private enum ImageType
		{
			CONNECTING,
			DISCONNECTING,
			BACKGROUND,
			BLACK,
			ERROR
		}
		
	#region Event Code
		private delegate void SetImageDelegate(ImageType type);
		
		private const string RapidDemoParam = "RapidVideoWall.DemoTimeout.TimeSpan";
		
		/// <summary>
		/// Shared by all tiles: once the period runs out, every tile shows the overlay.
		/// </summary>
		private static bool sm_isDemo = false;
		private static System.Timers.Timer sm_demoTimer = null;
		private static Image sm_demoImage = null;
		
		static View()
		{
			try
			{
				RCParam demoParam = RCUILib.GetLicenseParam(RapidDemoParam);
				if (demoParam!=null)
				{
					sm_demoTimer = new System.Timers.Timer();
					sm_demoTimer.Interval = demoParam.AsTimeSpan.TotalMilliseconds;
					// Fires once. Without the license parameter there is no timer and the overlay
					// never appears.
					sm_demoTimer.AutoReset = false;
					sm_demoTimer.Elapsed += new ElapsedEventHandler(OnDemoTimeOut);
					sm_demoTimer.Start();

					System.Reflection.Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
					System.IO.Stream s = a.GetManifestResourceStream("VideoWall.Server.invalid.png");
					// Any failure here is swallowed, leaving the overlay image null.
					sm_demoImage = new Bitmap(s);
				}
			}
			catch 
			{
			}
		}

		private static event ViewEventDelegate sm_event;
		
		public static event ViewEventDelegate Event
		{
			add
			{
				sm_event += value;
			}
			remove
			{
				sm_event -= value;
			}
		}
		
		public static void Clear()
		{
			if (sm_event != null)
			{
				// Every view turns its frame black, since this type is not Menu.
				sm_event(null, new ViewEventArgs(ViewEventType.Clear));
			}
		}
		
		private static void OnDemoTimeOut(object sender, ElapsedEventArgs e)
		{
			// Set on a timer thread and read by SetImage on the UI thread.
			sm_isDemo = true;
			if (sm_demoTimer != null)
			{
				sm_demoTimer.Stop();
			}
		}
		
		private static bool IsDemo
		{
			get { return sm_isDemo; }
		}
		
		private static Image DemoImage
		{
			get { return sm_demoImage; }
		}
		
	#endregion

		private SafeLock m_lock = new SafeLock();
		private Scheduler m_scheduler = new Scheduler();
		private SimpleMutex m_mutex = new SimpleMutex();
		private VideoClient m_viewer;
		private MPDDevice m_device; // desired device
		private Image m_bgImage;
		
		private ViewStore m_store;
		private bool m_keepAspectRatio;

		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code
		private void InitializeComponent()
		{
			m_viewer = new VideoClient();
			SuspendLayout();
			// 
			// m_viewer
			// 
			m_viewer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			m_viewer.BackColor = Color.Black;
			m_viewer.FullScreen = false;
			m_viewer.InactiveImage = null;
			m_viewer.InactiveImageScaled = false;
			m_viewer.Location = new System.Drawing.Point(0, 0);
			m_viewer.Name = "m_viewer";
			m_viewer.OSDBitmap = null;
			m_viewer.Position = -1D;
			m_viewer.Size = new System.Drawing.Size(192, 183);
			m_viewer.Speed = 0D;
			m_viewer.TabIndex = 0;
			m_viewer.ZoomRectangle = new System.Drawing.Rectangle(0, 0, 0, 0);
			// 
			// View
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			BackColor = Color.Black;
			Controls.Add(m_viewer);
			DoubleBuffered = true;
			Name = "View";
			Size = new System.Drawing.Size(192, 183);
			ResumeLayout(false);
		}
		#endregion
		
		public View(ViewStore store)
		{
			ParamCheck.NotNull(store);
			m_store = store;
			InitializeComponent();
			// Each view holds its own copy, which GetSnapshot returns to and never disposes.
			m_bgImage = (Image)global::VideoWall.Server.Properties.Resources.background.Clone();
			// The static event holds every view. Dispose unsubscribes so a closed view can be
			// collected.
			sm_event += new ViewEventDelegate(OnSelected);
			m_viewer.MouseDown += OnMouseClick;
			// A 1-pixel inset lets the control's BackColor show as a frame. For example, a 192x183
			// control gives a 190x181 viewer at (1,1).
			m_viewer.Size = new System.Drawing.Size(Width-2, Height-2);
			m_viewer.Location = new System.Drawing.Point(1, 1);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			m_viewer.Size = new System.Drawing.Size(Width-2, Height-2);
			m_viewer.Location = new System.Drawing.Point(1, 1);
		}

		private void OnSelected(object sender, ViewEventArgs args)
		{
			if (InvokeRequired)
			{
				// The event can be raised from any thread, so handling moves to the UI thread.
				BeginInvoke(new ViewEventDelegate(OnSelected), new object[]{sender,args});
				return;
			}
			// The view that raised Selected turns red, other non-Menu events turn it black, and
			// Menu leaves the colour as it is.
			if (sender == this && args.Type == ViewEventType.Selected)
			{
				BackColor = Color.Red;
				return;
			}
			if (args.Type != ViewEventType.Menu)
			{
				BackColor = Color.Black;
			}
		}

		private void OnMouseClick(object sender, MouseEventArgs e)
		{
			switch (e.Button)
			{
				case MouseButtons.Left:
					if (sm_event != null)
					{
						sm_event(this, new ViewEventArgs());
					}
					break;
					
				case MouseButtons.Right:
					if (sm_event != null)
					{
						sm_event(this, new ViewEventArgs(ViewEventType.Menu));
					}
					break;
			}
		}
		
		private SafeLock SyncRoot
		{
			get { return m_lock; }
		}
		
		private void CheckConnection(object sender, ScheduledEventArgs e)
		{
			using(SyncRoot.Enter())
			{
				// The mutex stops the periodic and the scheduled checks from overlapping.
				// Returning before the try means Release is only called after a successful
				// Acquire.
				if (IsDisposed || Disposing || !m_mutex.Acquire())
				{
					return;
				}
				
				// The snapshot also goes along as AsyncState, so the completion can tell whether
				// the wanted device changed meanwhile.
				MPDDevice deviceCopy=m_device;
				try
				{
					// Only the part before the first '?' is compared, so a target that differs
					// only in its query causes no reconnect.
					if (!deviceCopy.IsValid || SimplifiedTarget(m_viewer.Target)!=SimplifiedTarget(deviceCopy.Target))
					{
						if (m_viewer.IsConnected)
						{
							try
							{
								m_viewer.Disconnect();
							}
							catch(Exception ex)
							{
								MPDLog.DEBUG("VideoWall View", "Failed to Disconnect() from viewer : {0}", ex.ToString());
							}
							InternalSetAspect(false);
						}
					}
					// Runs every second while disconnected; this is what reconnects a dropped
					// tile.
					if (deviceCopy.IsValid && !m_viewer.IsConnected && !m_viewer.IsConnecting)
					{
						NamedValue[] nvParams=null;
						SetImage(ImageType.CONNECTING);
						try
						{
							nvParams=null;
							if (deviceCopy.Params!=null)
							{
								List<NamedValue> list = new List<NamedValue>();
								for (int i=0; i<deviceCopy.Params.Length; i++)
								{
									try
									{
										// Names are lowercased. A parameter whose name is null
										// throws and is skipped with a warning.
										list.Add(new NamedValue(deviceCopy.Params[i].Name.ToLower(), deviceCopy.Params[i].Type, deviceCopy.Params[i].Value));
									}
									catch(Exception ex)
									{
										if (deviceCopy.Params[i].Name!=null)
											MPDLog.WARN("VideoWall CheckConnection", "Connecting to {0}, ignoring parameter: {1}, exception while parsing: {2}", deviceCopy.Target, deviceCopy.Params[i].Name, ex.ToString());
										else
											MPDLog.WARN("VideoWall CheckConnection", "Connecting to {0}, ignoring parameter, exception: {1}", deviceCopy.Target, ex.ToString());
									}
								}
								// With no usable parameters, null is passed instead of an empty
								// array.
								if (list.Count>0)
									nvParams= list.ToArray();
							}

							MPDLog.DEBUG("VideoWall CheckConnection", "Connecting to {0}", deviceCopy.Target); 
							m_viewer.BeginConnect(deviceCopy.Target, nvParams, OnEndConnect,deviceCopy);
						}
						catch(Exception ex)
						{
							MPDLog.DEBUG("VideoWall CheckConnection", "Failed to connect to device: {0}\n\n{1}", deviceCopy.Target, ex.Message);
							SetImage(ImageType.ERROR);
						}
					}
				}
				catch(Exception ex)
				{
					MPDLog.DEBUG("VideoWall CheckConnection", "Error checking connection status Device = {0}, : {1}", deviceCopy.Target, ex.ToString());
				}
				finally
				{
					m_mutex.Release();
					// Runs on every check, so the inactive image goes back to the background each
					// second.
					SetImage(ImageType.BACKGROUND);
				}
			}
		}
		
		private void OnEndConnect(IAsyncResult result)
		{
			MPDDevice deviceCopy=(MPDDevice)result.AsyncState;
			MPDLog.DEBUG("VideoWall CheckConnection", "Connecting to Complete, {0}", m_viewer.Target); 
			try
			{
				m_viewer.EndConnect(result);
				// The viewer's resulting target is copied back only if the connection belongs to
				// the device still wanted.
				if (m_viewer.IsConnected && deviceCopy.IsValid && deviceCopy.DeviceID==m_device.DeviceID)
				{
					m_device.Target=m_viewer.Target;
				}
			}
			catch(Exception ex)
			{
				MPDLog.DEBUG("VideoWall CheckConnection", "Failed to connect to device: {0}\n\n{1}", deviceCopy.Target, ex.Message);
			}
			finally
			{
				// Disconnect resets the aspect to false, so the chosen setting is applied again
				// after each attempt.
				InternalSetAspect(m_keepAspectRatio);
				SetImage(ImageType.ERROR);
			}
		}
		
		private void SetImage(ImageType type)
		{
			try
			{
				// BeginInvoke keeps worker threads from blocking. The catch covers a handle that
				// is already gone.
				if (InvokeRequired)
				{
					BeginInvoke(new SetImageDelegate(SetImage), new object[]{type});
					return;
				}
				if (!m_viewer.Disposing && !m_viewer.IsDisposed)
				{
					switch (type)
					{
						case ImageType.CONNECTING:
							m_viewer.InactiveImageScaled = false;
							m_viewer.InactiveImage = global::VideoWall.Server.Properties.Resources.connecting;
							break;
						
						case ImageType.DISCONNECTING:
							m_viewer.InactiveImageScaled = false;
							m_viewer.InactiveImage = global::VideoWall.Server.Properties.Resources.disconnecting;
							break;
						
						case ImageType.BACKGROUND:
							m_viewer.InactiveImageScaled = true;
							m_viewer.InactiveImage = m_bgImage;
							break;
						
						case ImageType.ERROR:
							m_viewer.InactiveImageScaled = false;
							m_viewer.InactiveImage = global::VideoWall.Server.Properties.Resources.error;
							break;
						
						default:
							m_viewer.InactiveImageScaled = false;
							m_viewer.InactiveImage = global::VideoWall.Server.Properties.Resources.blacksquare;
							break;
					}
					if (IsDemo)
					{
						// Once the period has run out, the overlay is applied again on every image
						// change.
						m_viewer.SetOSDBitmap(DemoImage, Galvoza.Shared.AnchorPoint.Centre, 0, 0, true);
					}
				}
			}
			catch
			{
				// Control must be disposing or is already disposed
			}
		}
		
		private void InternalSetAspect(object state)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new WaitCallback(InternalSetAspect), new object[]{state});
				return;
			}
			if (!m_viewer.Disposing && !m_viewer.IsDisposed)
			{
				m_viewer.KeepAspectRatio = (bool)state;
			}
		}
		
		private void MakeShown()
		{
			if (InvokeRequired)
			{
				BeginInvoke(new ThreadStart(MakeShown), new object[]{});
				return;
			}
			Show();
		}
		
		private string SimplifiedTarget(string target)
		{
			// Remove certain string from target (such as query param)
			string cleaned;
			
			// For example, "cam/a?x=1" becomes "cam/a".
			if (target.Contains("?"))
			{
				string[] ss = target.Split('?');
				cleaned = ss[0];
			}
			else
			{
				cleaned= target;
			}
			return cleaned;
		}
		
		private void ScheduleCheckConnection()
		{
			// Dispose disposes the scheduler, so later calls schedule nothing.
			if (m_scheduler != null && !m_scheduler.IsDisposed && !m_scheduler.IsDisposing)
			{
				m_scheduler.ScheduleEvent(CheckConnection, null);
			}
		}
		
		#region Overrides
		protected override void OnLoad(EventArgs e)
		{
			SetImage(ImageType.BACKGROUND);
			// First check after 1 s, then one every second.
			m_scheduler.SchedulePeriodicEvent(TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(1000), CheckConnection, null);
			// Called by name, so this string must match the method name.
			OneWayInvoke("ConnectStored", null);
			base.OnLoad(e);
		}
		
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
					m_scheduler.Dispose();
					sm_event -= OnSelected;
				}
				base.Dispose(disposing);
			}
			catch
			{
				// Already disposed or disposing
			}
		}
		#endregion
		
		private void ConnectStored()
		{
			using(SyncRoot.Enter())
			{
				try
				{
					if (m_store.HasStoredDevice)
					{
						m_device = m_store.StoredDevice;
						ScheduleCheckConnection();
					}
				}
				catch
				{
					// Ignore a stored device that cannot be read
				}
			}
		}
		
		public void SetAspect(object state)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new WaitCallback(SetAspect), new object[]{state});
				return;
			}
			m_keepAspectRatio=(bool)state;
			if (!m_viewer.Disposing && !m_viewer.IsDisposed && m_viewer.IsConnected)
			{
				InternalSetAspect(m_keepAspectRatio);
			}
		}

		public void Disconnect()
		{
			using(SyncRoot.Enter())
			{
				m_store.ClearStoredService();
				// The next check disconnects the viewer whenever this device is not valid.
				m_device = new MPDDevice();
				ScheduleCheckConnection();
			}
		}
		
		public void Connect(MPDDevice device, bool persist)
		{
			ParamCheck.NotNull(device);
			using(SyncRoot.Enter())
			{
				// The connection itself is made later on the scheduler thread. A failure to
				// persist still leaves the tile connecting.
				m_device = device;
				ScheduleCheckConnection();
				if (persist)
				{
					try
					{
						m_store.StoreService(device);
					}
					catch
					{
						// Ignore lack of persist
					}
				}
			}
		}
		
		public MPDDevice GetCurrentDevice()
		{
			MPDDevice device;
			using(SyncRoot.Enter())
			{
				device=m_device;
			}
			return device;
		}

		public MPDViewStatus GetStatus(int index, bool capture)
		{
			MPDViewState state;
			if (m_viewer.IsConnecting)
			{
				state = MPDViewState.Connecting;
			}
			else if (m_viewer.IsConnected)
			{
				state = MPDViewState.Connected;
			}
			else
			{
				state = MPDViewState.Disconnected;
			}
			// Without capture, the status carries no snapshot.
			return new MPDViewStatus(index, state, m_device, capture ? GetSnapshot() : null);
		}
		
		public byte[] GetSnapshot()
		{
			Image img=null;
			MemoryStream ms = null;
			try
			{
				using(SyncRoot.Enter())
				{
					if (m_viewer.IsConnected)
					{
						img = m_viewer.ScreenCapture;
					}
				}
				if (img == null)
				{
					img = m_bgImage;
				}
				ms = new MemoryStream();
				img.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
				// GetBuffer returns the stream's whole internal array, which can run past the
				// JPEG's last byte. It stays readable after the stream is disposed.
				return ms.GetBuffer();
			}
			finally
			{
				// The capture is disposed after encoding; the shared background image never is.
				if (img != null && img != m_bgImage)
				{
					img.Dispose();
				}
				if (ms != null)
				{
					ms.Dispose();
				}
			}
		}
		
		public void InvokeDispose()
		{
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(InvokeDispose), null);
			}
			else
			{
				Dispose();
			}
		}
	}
}
