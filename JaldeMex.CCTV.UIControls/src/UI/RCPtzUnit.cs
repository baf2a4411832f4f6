/*
 * Drives one pan-tilt-zoom device. It connects to the device by ID, holds a resource lease while
 * connected, and sends direction and named generic operations through a provider object.
 * SyncConnect checks the device, takes the lease, and connects the provider; if a translator fails
 * to connect, it falls back once to an RCPtzProvider. It then reads the current position and
 * builds preset, tour and aux availability arrays. m_connecting serializes connect and disconnect,
 * and m_activeMutex drops overlapping control calls. An inactivity timer, armed by PTZTimeout and
 * restarted by control and generic operations, disconnects when it fires, and losing the lease
 * also disconnects.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Galvoza.Shared;
using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV.Client;
using JaldeMex.CCTV.Activation;
using JaldeMex.CCTV.Utility;
using Galvoza.Core.Ptz;

namespace JaldeMex.CCTV.UI
{
	public class RCPtzUnit : RCDeviceControl
	{
		const string DisconnectedEvent = "RCPtzUnit.DisconnectedEvent";
		const string ConnectedEvent = "RCPtzUnit.ConnectedEvent";

		/// <summary>
		/// Scales PTZTimeout seconds to timer milliseconds. For example, PTZTimeout = 30 stores
		/// 30000, and reading it back gives 30000 / 1000 = 30.
		/// </summary>
		const int TIMEOUT_MILLISECONDS = 1000;

		#region Private members
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// SyncConnect throws if Acquire(false) fails. SyncDisconnect uses Acquire(true), and
		/// OnLeaseLost acquires and releases it to wait for activity in progress.
		/// </summary>
		private Galvoza.NetMedEx.Utility.SimpleMutex m_connecting = new SimpleMutex();
		private IRCPtzProvider m_ptzProvider;
		/// <summary>
		/// Only SyncControlPtz takes this mutex; a call that cannot acquire it logs and returns
		/// without moving the device.
		/// </summary>
		private Galvoza.NetMedEx.Utility.SimpleMutex m_activeMutex = new SimpleMutex();

		private RCDevice m_device = null;

		/// <summary>
		/// The last direction sent. DoPtzControl compares new values against these using m_margin,
		/// and connect seeds them from the device position or zero.
		/// </summary>
		private double m_lastPan = 0;
		private double m_lastTilt = 0;
		private double m_lastZoom = 0;
		private double m_margin = 5;

		private string m_leaseID = null;

		/// <summary>
		/// Entry i true means preset, tour or aux command i is usable. Each array stays null until
		/// a connect finds its count operation supported.
		/// </summary>
		private bool[] m_presets = null;
		private bool[] m_tours = null;
		private bool[] m_auxcommands = null;

		private System.Timers.Timer m_ptzModeTimer;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// In milliseconds; 0 keeps the inactivity timer from starting.
		/// </summary>
		private int m_ptzInterval = 0;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				if (m_ptzModeTimer != null)
				{
					m_ptzModeTimer.Dispose();
				}
				// Disposing a connected unit disconnects it, which drops the lease and raises
				// Disconnected.
				if (IsConnected)
				{
					SyncDisconnect();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RCPtzUnit));
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// RCPtzUnit
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(255, 255, 128);
			this.Controls.Add(this.label1);
			this.Name = "RCPtzUnit";
			this.ResumeLayout(false);

		}
		#endregion

		#region Public members
		public RCPtzUnit()
		{
			InitializeComponent();

			this.Visible = false;
			if (!IsHandleCreated)
			{
				CreateHandle();
			}

			if (m_ptzProvider == null)
			{
				m_ptzProvider = new RCPtzProvider();
			}

			PtzTimerInit();
		}

		/// <summary>
		/// This overload skips InitializeComponent but still creates the timer.
		/// PTZTimeout and the Sync calls that reset the timer depend on it.
		/// </summary>
		public RCPtzUnit(IPTZControl ptzControl)
		{
			m_ptzProvider = new RCPtzTranslator(ptzControl);
			PtzTimerInit();
		}


		public event EventHandler Disconnected
		{
			add { AddHandler(DisconnectedEvent, value); }
			remove { RemoveHandler(DisconnectedEvent, value); }
		}

		public event EventHandler Connected
		{
			add { AddHandler(ConnectedEvent, value); }
			remove { RemoveHandler(ConnectedEvent, value); }
		}

		#region Properties
		public IRCPtzProvider PTZProvider
		{
			set
			{
				m_ptzProvider = value;
			}
		}

		public bool IsConnected
		{
			get
			{
				return m_ptzProvider != null
					&& m_ptzProvider.IsConnected;
			}
		}

		public double LastZoom
		{
			get
			{
				return m_lastZoom;
			}
		}
		#endregion

		[DefaultValue(5.0)]
		[Browsable(true), Category("PelviVel")]
		public double PtzMargin
		{
			get
			{
				return m_margin;
			}

			set
			{
				m_margin = value;
			}
		}

		public RCDevice Device
		{
			get
			{
				return m_device;
			}
		}

		public bool[] Presets
		{
			get
			{
				return m_presets;
			}
		}

		public bool[] Tours
		{
			get
			{
				return m_tours;
			}

		}

		public bool[] AuxCommands
		{
			get
			{
				return m_auxcommands;
			}

		}

		/// <summary>
		/// Integer division drops any fractional second. Setting 0 stops the timer, and the start
		/// call after it then does nothing. A nonzero value restarts the countdown at once, even
		/// when not connected.
		/// </summary>
		public int PTZTimeout
		{
			get
			{
				return m_ptzInterval / TIMEOUT_MILLISECONDS;
			}

			set
			{
				m_ptzInterval = value * TIMEOUT_MILLISECONDS;
				if (m_ptzInterval == 0)
				{
					PtzTimerStop();
				}
				PtzTimerStart(true);
			}
		}

		#region Async start/stop/pan/tilt/zoom
		public IAsyncResult BeginConnect(string deviceID, AsyncCallback callback, object asyncState)
		{
			// The Begin, Async and End wrappers hand the Sync method's name and arguments to
			// DoBeginInvoke, OneWayInvoke or DoEndInvoke.
			return DoBeginInvoke("SyncConnect", new object[] { deviceID }, callback, asyncState);
		}

		public void SyncConnect(string deviceID)
		{
			ParamCheck.NotNullOrEmpty(deviceID);

			if (!m_connecting.Acquire(false))
			{
				LOG.ERROR(true, "PTZ controller is already connecting");
				throw new InvalidOperationException("PTZ controller is already connecting");
			}

			try
			{
				// Connecting again while connected first drops the old connection and lease.
				if (IsConnected)
				{
					SyncDisconnect();
				}

				RCDevice device = this.DeviceClient.GetDeviceInfo(deviceID);
				if (device == null)
				{
					LOG.ERROR(true, "Failed to find ptz device with id '{0}'", deviceID);
					throw new ArgumentException("No such device");
				}

				if (device.DeviceType != "PelviVel.Devices.Type.PTZDevice")
				{
					LOG.ERROR(true, "Device with id '{0}' is not a PTZ device", device.DeviceID);
					throw new ArgumentException("Not a valid PTZ device");
				}

				string ptzType = device.GetStringValue("PelviVel.Devices.Param.PtzProtocol.String", null);
				if (ptzType == null)
				{
					LOG.ERROR(true, "PTZ device has no protocol parameter");
					throw new ArgumentException("Device has no ptz protocol parameter");
				}

				// A missing address parameter gives address 0.
				long address = device.GetIntegerValue("PelviVel.Devices.Param.PtzAddress.Integer", 0);

				// The lease is taken before the provider connects. Any failure from here on
				// reaches the catch below, which calls SyncDisconnect to drop the lease.
				m_leaseID = this.Client.GetResourceLease(device, new RCLeaseLostHandler(OnLeaseLost), new RCLeaseRenewHandler(OnLeaseRenewal));
				if (string.IsNullOrEmpty(m_leaseID))
				{
					LOG.ERROR(true, "Failed to reserve PTZ unit");
					throw new ApplicationException("Unable to reserve PTZ device");
				}

				try
				{
					// A translator gets protocol and address before connecting; an RCPtzProvider
					// gets them after connecting, further down.
					if (m_ptzProvider is RCPtzTranslator)
					{
						m_ptzProvider.SetProtocol(ptzType);
						m_ptzProvider.SetAddress((int)address);
					}

					try
					{
						m_ptzProvider.Connect(device.Target, ViewingParams.Convert(device.Parameters));
					}
					catch
					{
						if (m_ptzProvider is RCPtzTranslator)
						{
							m_ptzProvider = new RCPtzProvider();
							m_ptzProvider.Connect(device.Target, ViewingParams.Convert(device.Parameters));
						}
					}

					if (!m_ptzProvider.IsConnected)
					{
						throw new ApplicationException("Failed to connect properly");
					}

					if (m_ptzProvider is RCPtzProvider)
					{
						m_ptzProvider.SetProtocol(ptzType);
						m_ptzProvider.SetAddress((int)address);
					}

					// If the position cannot be read, the last values are zeroed, so the margin
					// check compares new commands against zero.
					if (!GetLatestPosition())
					{
						m_lastPan = 0;
						m_lastTilt = 0;
						m_lastZoom = 0;
					}

					m_device = device;

					// Example: a count of 8 with defined presets {1, 4} marks only entries 1 and 4
					// true. Without the defined-presets operation, all 8 are marked true.
					if (SupportsOps("PTZ_PresetGetCount"))
					{
						int count = (int)SyncGenericOp("PTZ_PresetGetCount", null);
						m_presets = new bool[count];
						m_presets.Initialize();

						if (SupportsOps("PTZ_PresetGetDefinedPresets"))
						{
							int[] defnPresets = (int[])SyncGenericOp("PTZ_PresetGetDefinedPresets", null);
							foreach (int index in defnPresets)
							{
								m_presets[index] = true;
							}
						}
						else
						{
							for (int i = 0; i < count; ++i)
							{
								m_presets[i] = true;
							}
						}
					}

					if (SupportsOps("PTZ_MimicGetCount"))
					{
						int count = (int)SyncGenericOp("PTZ_MimicGetCount", null);
						m_tours = new bool[count];
						m_tours.Initialize();

						if (SupportsOps("PTZ_MimicGetDefinedTours"))
						{
							int[] defnTours = (int[])SyncGenericOp("PTZ_MimicGetDefinedTours", null);
							foreach (int index in defnTours)
							{
								m_tours[index] = true;
							}
						}
						else
						{
							for (int i = 0; i < count; ++i)
							{
								m_tours[i] = true;
							}
						}
					}

					// Aux commands have no defined-list query, so every index up to the count is
					// marked true.
					if (SupportsOps("PTZ_AuxGetCount"))
					{
						int count = (int)SyncGenericOp("PTZ_AuxGetCount", null);
						m_auxcommands = new bool[count];
						m_auxcommands.Initialize();
						for (int i = 0; i < count; ++i)
							m_auxcommands[i] = true;
					}

					CallEventAsync(ConnectedEvent);
				}
				catch (Exception e)
				{
					LOG.ERROR(true, "Failed to connect: {0}", e);
					SyncDisconnect();
					throw e;
				}
			}
			finally
			{
				m_connecting.Release();
			}
		}

		public void EndConnect(IAsyncResult asyncResult)
		{
			DoEndInvoke("SyncConnect", asyncResult);
		}

		public IAsyncResult BeginDisconnect(AsyncCallback callback, object asyncState)
		{
			return DoBeginInvoke("SyncDisconnect", new object[0], callback, asyncState);
		}

		public void AsyncDisconnect()
		{
			OneWayInvoke("SyncDisconnect", new object[0]);
		}

		public void SyncDisconnect()
		{
			if (!m_connecting.Acquire(true))
			{
				throw new ApplicationException("Failed to get connection mutex");
			}

			try
			{
				try
				{
					// A provider disconnect error is logged and swallowed, so the lease is still
					// dropped and Disconnected still raised.
					m_ptzProvider.Disconnect();
				}
				catch (Exception e)
				{
					LOG.ERROR(true, "Failed to disconnect ptz provider: {0}", e);
				}
				this.Client.DropLease(m_leaseID);

				CallEventAsync(DisconnectedEvent);

				m_device = null;
			}
			finally
			{
				m_connecting.Release();
			}
		}

		public void EndDisconnect(IAsyncResult asyncResult)
		{
			DoEndInvoke("SyncDisconnect", asyncResult);
		}

		public void SyncControlPtz(double pan, double tilt, double zoom)
		{
			// The timer is restarted before the mutex check, so even a dropped call keeps the
			// connection from timing out.
			PtzTimerReset();

			if (!m_activeMutex.Acquire())
			{
				LOG.INFO(false,"PTZ is already active");
				return;
			}

			try
			{
				DoPtzControl(pan, tilt, zoom, false);
			}
			finally
			{
				m_activeMutex.Release();
			}
		}

		public void AsyncControlPtz(double pan, double tilt, double zoom)
		{
			OneWayInvoke("SyncControlPtz", new object[] { pan, tilt, zoom });
		}

		public void SyncStopPtz()
		{
			// With force set, both calls skip the margin check and the 10 ms pause, so zero is
			// sent even when the last values are already zero. This path neither takes
			// m_activeMutex nor restarts the timer.
			DoPtzControl(0, 0, 0, true);
			DoPtzControl(0, 0, 0, true);
		}

		public void AsyncStopPtz()
		{
			OneWayInvoke("SyncStopPtz", new object[0]);
		}

		public bool SupportsOps(params string[] ops)
		{
			return m_ptzProvider.AreControlsSupported(ops);
		}

		public IAsyncResult BeginGenericOp(string op, object args, AsyncCallback callback, object asyncState)
		{
			return DoBeginInvoke("SyncGenericOp", new object[] { op, args }, callback, asyncState);
		}

		public void AsyncGenericOp(string op, object args)
		{
			OneWayInvoke("SyncGenericOp", new object[] { op, args });
		}

		public object SyncGenericOp(string op, object args)
		{
			// Every generic operation restarts the inactivity countdown, including those that
			// SyncConnect and GetLatestPosition issue.
			PtzTimerReset();
			return m_ptzProvider.Control(op, args);
		}

		public object EndGenericOp(IAsyncResult asyncResult)
		{
			return DoEndInvoke("SyncGenericOp", asyncResult);
		}

		#endregion
		#endregion

		protected override void OnDeviceUpdated(RCTargetEventArgs e)
		{
			// Keeps m_device current when the service reports a change to the connected device;
			// updates for other devices are passed straight to the base.
			if (m_device != null
				&& e.Target.ResourceID == m_device.DeviceID)
			{
				m_device = e.Target as RCDevice;
			}

			base.OnDeviceUpdated(e);
		}

		#region Private members
		private bool OnLeaseRenewal(string leaseID, IRCResource resource)
		{
			// Renews only the current lease. A lease ID from an earlier connection returns false.
			return m_leaseID == leaseID;
		}

		private void OnLeaseLost(string leaseID, IRCResource resource)
		{
			// Loss of an older lease is ignored. The acquire-then-release below waits for a
			// connect or disconnect in progress before disconnecting.
			if (leaseID == m_leaseID)
			{
				m_leaseID = null;
				LOG.INFO(true, "Lease has been lost, disconnecting");

				//
				// wait for ongoing activity to complete
				//
				if (m_connecting.IsHeld)
				{
					LOG.DEBUG(true, "Currently connecting/disconnecting");
					if (!m_connecting.Acquire(true))
					{
						LOG.WARN(true, "Failed to wait for connection mutex");
					}
					else
					{
						m_connecting.Release();
					}
				}
				LOG.DEBUG(true, "Disconnecting due to lease loss");

				SyncDisconnect();
			}
		}

		private void DoPtzControl(double pan, double tilt, double zoom, bool force)
		{
			try
			{
				LOG.INFO(false,"DoPtzControl {0},{1},{2} : {3}", pan, tilt, zoom, force);

				// Example with margin 5 and last pan 10: a new pan of 14 differs by 4, which is
				// not above 5, so nothing is sent; a pan of 16 differs by 6 and is sent. The last
				// values change only after SetDirection returns, and exceptions are logged, not
				// rethrown.
				if (force
					|| Math.Abs(m_lastPan - pan) > PtzMargin
					|| Math.Abs(m_lastTilt - tilt) > PtzMargin
					|| Math.Abs(m_lastZoom - zoom) > PtzMargin)
				{

					LOG.INFO(false,"DoPtzControl Executing SetDirection");

					m_ptzProvider.SetDirection(pan, tilt, zoom);
					m_lastPan = pan;
					m_lastTilt = tilt;
					m_lastZoom = zoom;


					if (!force)
					{
						LOG.INFO(false,"DoPtzControl pausing before returning");
						// The 10 ms pause runs while SyncControlPtz holds m_activeMutex, so
						// control calls arriving in that window are dropped.
						System.Threading.Thread.Sleep(10);
					}

				}
			}
			catch (Exception e)
			{
				LOG.ERROR(true, "Failed to control PTZ unit: {0}", e.Message);
			}
		}

		private bool GetLatestPosition()
		{
			if (SupportsOps("PTZ_AbsoluteGetPosition"))
			{
				try
				{
					// Expects a double array of at least pan, tilt and zoom; any other result, or
					// an exception, returns false and leaves the last values unchanged.
					double[] pos = SyncGenericOp("PTZ_AbsoluteGetPosition", null) as double[];
					if (pos != null
						&& pos.Length >= 3)
					{
						m_lastPan = pos[0];
						m_lastTilt = pos[1];
						m_lastZoom = pos[2];

						return true;
					}
				}
				catch
				{
					return false;
				}
			}

			return false;
		}

		private void PtzTimerInit()
		{
			m_ptzModeTimer = new System.Timers.Timer();
			// With AutoReset false, the timer fires once per start rather than repeatedly.
			m_ptzModeTimer.AutoReset = false;
			m_ptzModeTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnPtzTimerExpire);
		}

		private void PtzTimerStop()
		{
			m_ptzModeTimer.Stop();
		}

		private void PtzTimerStart()
		{
			PtzTimerStart(false);
		}

		private void PtzTimerStart(bool reset)
		{
			if (m_ptzInterval != 0)
			{
				if (reset)
				{
					// On a started System.Timers.Timer, assigning Interval restarts the count, so
					// each reset pushes the timeout back by the full interval.
					m_ptzModeTimer.Interval = m_ptzInterval;
				}
				m_ptzModeTimer.Start();
			}
		}

		private void PtzTimerReset()
		{
			PtzTimerStart(true);
		}

		private void OnPtzTimerExpire(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Elapsed runs on a thread-pool thread, because no SynchronizingObject is set, and
			// disconnects only if the provider is still connected.
			if (m_ptzProvider.IsConnected)
			{
				SyncDisconnect();
			}

			PtzTimerStop();
		}
		#endregion
	}
}
