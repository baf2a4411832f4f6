/*
 * Connects one media sink to a target through the AccRouter singleton and forwards playback
 * controls to the attached source's control interface. DoConnect sends a start command (and
 * optionally startstream), finds the target's source and attaches the sink set by SetSink;
 * Disconnect sends stop and detaches it. Connection state is not stored: it is derived from the
 * sink currently having a source. Every control and query takes the shared SyncRoot lock and goes
 * through GetCtrl, which yields null when disposed, disconnected or lacking the needed
 * capabilities, so each member then falls back to a default value or does nothing.
 */
#define CS_LOGGING_SDK

using System;

using Galvoza.Core.Media;
using Galvoza.Core.Data;
using Galvoza.Core.Access;
using Galvoza.Core.Logging;

namespace Galvoza.Core.SDK
{
	public class InternalClient : InternalControl, IMediaClient
	{
		/// <summary>
		/// The sink must be set before connecting; its Source being non-null is what SubIsConnected
		/// treats as connected.
		/// </summary>
		private IMediaSink m_sink;
		private string m_target;

		public InternalClient(
			object syncRoot
			) : base(syncRoot)
		{
		}


		/// <summary>
		/// After the base checks, rejects a connect while already connected or while a connect is
		/// in progress.
		/// </summary>
		protected override void CheckCanConnect(
			string target
			)
		{
			base.CheckCanConnect(target);

			if(IsConnected)
				throw new InvalidOperationException("Client is already connected");

			if(IsConnecting)
				throw new InvalidOperationException("Client is currently connecting");
		}


		/// <summary>
		/// Only building the command runs under SyncRoot; the router calls run outside the lock.
		/// Once the start command has succeeded, a failed attach or a failed startstream sends stop
		/// for the source before the exception propagates, and a failed startstream also detaches
		/// the sink.
		/// </summary>
		protected override void DoConnect(
			string target,
			NamedValue[] options
			)
		{
			AccCmd cmd = null;
			this.m_target = target;

			lock(this.SyncRoot)
			{
				LOG.INFO_SDK("Connecting to {0} with {1} option(s)", target, options==null?0:options.Length);
				cmd = new Access.AccCmd("start", target);
				if(options != null)
				{
					for(int i=0; i<options.Length; i++)
					{
						// Only an option named exactly "password" is masked in the log; its real
						// value is still added to the command.
						if(options[i].Name=="password") 
						{
							LOG.DEBUG_SDK("option: {0} value: {1}", options[i].Name, "********************");
						}
						else 
						{
							LOG.DEBUG_SDK("option: {0} value: {1}", options[i].Name, options[i].Value);
						}
						cmd.AddParam(
							new Access.AccParam(options[i].Name, options[i].Value)
							);
					}
				}
			}

			LOG.INFO_SDK("Sending start command");
			AccResp resp = Access.AccRouter.GetInstance().SendCommand(cmd);
			if(!resp.Success)
			{
				LOG.ERROR_SDK("Command failed with message: {0}", resp.Message);
				throw new ApplicationException(resp.Message);
			}
			LOG.INFO_SDK("Command succeeded");

			IMediaSource m_source = Access.AccRouter.GetInstance().GetMediaSource(target);
			if(m_source == null)
			{
				LOG.ERROR_SDK("No media source found");
				throw new ApplicationException("No media source found");
			}
			
			LOG.INFO_SDK("Attaching media sink to media source");
			try
			{
				m_source.AttachMediaSink(m_sink);
			}
			catch
			{
				LOG.INFO_SDK("Sending stop command");
				Access.AccRouter.GetInstance().SendCommand("stop", m_source.SourceName);
				throw;
			}
			
			// When the start response reports that a start is required, a separate startstream
			// command is sent.
			if(resp.StartRequired)
			{
				cmd = new AccCmd("startstream", target);
				resp = Access.AccRouter.GetInstance().SendCommand(cmd);
				// A response whose message is exactly "Cannot handle command" is not treated as a
				// failure, so a target that does not handle startstream still connects.
				if(resp.Message != "Cannot handle command" && !resp.Success)
				{
					LOG.ERROR_SDK("Command failed with message: {0}", resp.Message);
					LOG.INFO_SDK("Sending stop command");
					Access.AccRouter.GetInstance().SendCommand("stop", m_source.SourceName);
					try
					{
						m_source.DetachMediaSink(m_sink);
					}
					catch(ObjectDisposedException)
					{
						LOG.INFO_SDK("Source already closed");
					}
					throw new ApplicationException(resp.Message);
				}
			}

			LOG.INFO_SDK("Finished connecting");
		}


		/// <summary>
		/// Returns the control only if it passes the capability check and lists genCtrl among its
		/// generic controls; a null list counts as no controls.
		/// </summary>
		private IMediaSourceControl GetCtrl(
			MedSrcCaps caps,
			string genCtrl
			)
		{
			IMediaSourceControl ctrl = GetCtrl(caps);
			if(ctrl==null) return null;

			string[] lsGenCtrl = ctrl.ListControls();
			for(int i=0; lsGenCtrl != null && i<lsGenCtrl.Length; i++)
				if(lsGenCtrl[i]==genCtrl)
					return ctrl;

			return null;
		}


		/// <summary>
		/// Returns the sink source's control only when not disposed or disposing, a sink is set,
		/// the client is connected, a control exists and it reports IsCapable for the given flags;
		/// callers read null as "unsupported".
		/// </summary>
		private IMediaSourceControl GetCtrl(
			MedSrcCaps caps
			)
		{
			if(this.IsDisposed || this.IsDisposing)
				return null;

			if(m_sink == null)
			{
				LOG.INFO_SDK("No media sink has been set");
				return null;
			}

			if(!this.IsConnected)
				return null;

			if(m_sink.Source.SourceControl == null)
				return null;

			if(!m_sink.Source.SourceControl.IsCapable(caps))
				return null;

			return m_sink.Source.SourceControl;
		}


		protected override bool SubIsConnected
		{
			get
			{
				try
				{
					// A sink that throws ObjectDisposedException when its Source is read counts as
					// disconnected rather than propagating the error.
					return (m_sink!= null && m_sink.Source!=null);
				}
				catch(ObjectDisposedException)
				{
					LOG.WARN_SDK("Our sink has been disposed");
					return false;
				}
			}
		}


		protected override void Dispose(bool disposing)
		{
			lock(this.SyncRoot)
			{
				// Returning early on an already disposed client makes repeated Dispose calls
				// harmless; disconnect failures are only logged so that disposal still completes.
				if(this.IsDisposed)
					return;

				if(disposing)
				{
					try
					{
						this.Disconnect();
					}
					catch(Exception ex)
					{
						LOG.WARN_SDK("Failed to disconnect during object disposal: {0}", ex.Message);
					}
				}
			}
		}


		public void SetSink(IMediaSink sink)
		{
			if(sink == null)
				throw new ArgumentNullException();

			lock(this.SyncRoot)
			{
				// Only one sink may be held; replacing it requires UnsetSink with the same sink
				// first.
				if(m_sink != null)
					throw new InvalidOperationException("Sink has already been set on this client");

				m_sink = sink;
			}
		}


		public void UnsetSink(IMediaSink sink)
		{
			lock(this.SyncRoot)
			{
				// Passing any sink other than the held one throws; null is accepted only when no
				// sink is held.
				if(sink != m_sink)
					throw new ArgumentException("Not the associated sink");

				m_sink = null;
			}
		}


		public override string Target
		{
			get
			{
				lock(this.SyncRoot)
				{
					// The stored target is returned only while the sink has a source, so a target
					// kept from a failed connect reads as an empty string.
					if(this.IsDisposed || this.IsDisposing ||
						m_sink == null || m_sink.Source == null)
					{
						return String.Empty;
					}
					return m_target;
				}
			}
		}


		public override void Disconnect()
		{
			lock(this.SyncRoot)
			{
				LOG.INFO_SDK("Disconnecting");

				if(this.IsDisposed)
				{
					LOG.WARN_SDK("Client has been disposed !");
					return;
				}

				if(!this.SubIsConnected) return;

				// Stop is sent before the sink is detached, and a source that was already disposed
				// is tolerated; a failed stop only logs a warning and still counts as
				// disconnected.
				IMediaSource src = m_sink.Source;
				LOG.INFO_SDK("Detaching media sink from media source");
				LOG.INFO_SDK("Sending stop command");
				AccResp resp = Access.AccRouter.GetInstance().SendCommand("stop", src.SourceName);
				try
				{
					src.DetachMediaSink(m_sink);
				}
				catch(ObjectDisposedException)
				{
					LOG.INFO_SDK("Source already closed");
				}
				if(!resp.Success)
				{
					LOG.WARN_SDK("Command failed with message: {0}", resp.Message);
				}
				else
				{
					LOG.INFO_SDK("Command succeeded");
				}

				LOG.INFO_SDK("Finished disconnecting");
			}
		}


		public bool CanStartAndStop
		{
			get
			{
				lock(this.SyncRoot)
				{
					// Each Can... property is true exactly when GetCtrl finds a control for its
					// capability flags.
					return null != GetCtrl(
						MedSrcCaps.CAN_START |
						MedSrcCaps.CAN_STOP
						);
				}
			}
		}


		public bool CanPauseAndResume
		{
			get
			{
				lock(this.SyncRoot)
				{
					return null != GetCtrl(
						MedSrcCaps.CAN_PAUSE |
						MedSrcCaps.CAN_UNPAUSE
						);
				}
			}
		}


		public bool CanAdjustPosition
		{
			get
			{
				lock(this.SyncRoot)
				{
					return null != GetCtrl(
						MedSrcCaps.CAN_SET_POS_ABS |
						MedSrcCaps.CAN_GET_POS_ABS
						);
				}
			}
		}


		public bool CanAdjustSpeed
		{
			get
			{
				lock(this.SyncRoot)
				{
					return null != GetCtrl(
						MedSrcCaps.CAN_SET_SPEED |
						MedSrcCaps.CAN_GET_SPEED
						);
				}
			}
		}


		public bool CanRequestKeyFrame
		{
			get
			{
				lock(this.SyncRoot)
				{
					return null != GetCtrl(
						MedSrcCaps.CAN_REQUEST_KEYFRAME
						);
				}
			}
		}


		public double MinSpeed
		{
			get
			{
				lock(this.SyncRoot)
				{
					IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_GET_SPEED);
					// Without a speed-capable control, a connected client reports normal speed 1.0
					// and a disconnected one 0.0; MaxSpeed and Speed use the same fallback.
					if(ctrl == null)
						return IsConnected ? 1.0 : 0.0;

					return ctrl.MinSpeed;
				}
			}
		}


		public double MaxSpeed
		{
			get
			{
				lock(this.SyncRoot)
				{
					IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_GET_SPEED);
					if(ctrl == null)
						return IsConnected ? 1.0 : 0.0;
					
					return ctrl.MaxSpeed;
				}
			}
		}


		public bool IsStarted
		{
			get
			{
				lock(this.SyncRoot)
				{
					// A source without start/stop control is considered started for as long as the
					// client is connected.
					IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_START | MedSrcCaps.CAN_STOP);
					if(ctrl == null)
						return IsConnected;

					return ctrl.Running;
				}
			}
		}


		public bool IsPaused
		{
			get
			{
				lock(this.SyncRoot)
				{
					IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_PAUSE | MedSrcCaps.CAN_UNPAUSE);
					// A source that cannot pause is always reported as not paused.
					if(ctrl == null)
						return false;

					return ctrl.Paused;
				}
			}
		}


		public double Position
		{
			get
			{
				lock(this.SyncRoot)
				{
					IMediaSourceControl ctrl
						= GetCtrl(MedSrcCaps.CAN_SET_POS_ABS | MedSrcCaps.CAN_GET_POS_ABS);

					// -1.0 means the position cannot be read.
					if(ctrl == null)
						return -1.0;

					return ctrl.AbsPosition.TotalMilliseconds;
				}
			}
			set
			{
				lock(this.SyncRoot)
				{
					IMediaSourceControl ctrl
						= GetCtrl(MedSrcCaps.CAN_SET_POS_ABS | MedSrcCaps.CAN_GET_POS_ABS);

					if(ctrl == null)
					{
						LOG.DEBUG_SDK("Source is not capable of changing position");
						return;
					}

					LOG.INFO_SDK("Set position to {0}", value);
					// The value is in milliseconds; for example, 1500 becomes a TimeSpan of 1.5
					// seconds.
					ctrl.AbsPosition = TimeSpan.FromMilliseconds(value);
				}
			}
		}


		public double Length
		{
			get
			{
				lock(this.SyncRoot)
				{
					IMediaSourceControl ctrl
						= GetCtrl(MedSrcCaps.CAN_GET_LENGTH);

					// -1.0 means the length is not available.
					if(ctrl == null)
						return -1.0;

					return ctrl.TotalLength.TotalMilliseconds;
				}
			}
		}


		public double Speed
		{
			get
			{
				lock(this.SyncRoot)
				{
					IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_GET_SPEED);
					if(ctrl == null)
						return IsConnected ? 1.0 : 0.0;

					return ctrl.Speed;
				}
			}
			set
			{
				lock(this.SyncRoot)
				{
					IMediaSourceControl ctrl = GetCtrl(
						MedSrcCaps.CAN_SET_SPEED |
						MedSrcCaps.CAN_GET_SPEED
						);
					// Setting speed on a source without speed control is silently ignored, as are
					// the start, stop, pause, resume and key-frame requests below when
					// unsupported.
					if(ctrl == null) return;

					LOG.INFO_SDK("Setting speed to {0}", value);
					ctrl.Speed = value;
				}
			}
		}


		public void Resume()
		{
			lock(this.SyncRoot)
			{
				IMediaSourceControl ctrl = GetCtrl(
					MedSrcCaps.CAN_PAUSE | MedSrcCaps.CAN_UNPAUSE
					);
				if(ctrl == null) return;

				LOG.INFO_SDK("Resuming stream");
				ctrl.Paused = false;
			}
		}


		public void Start()
		{
			lock(this.SyncRoot)
			{
				LOG.INFO_SDK("Starting stream");

				IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_START | MedSrcCaps.CAN_STOP);
				if(ctrl == null) return;
				
				LOG.INFO_SDK("Starting source");
				ctrl.Start();
			}
		}


		public void Stop()
		{
			lock(this.SyncRoot)
			{
				LOG.INFO_SDK("Stopping stream");

				IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_START | MedSrcCaps.CAN_STOP);
				if(ctrl == null) return;

				LOG.INFO_SDK("Stopping stream");
				ctrl.Stop();
			}
		}


		public void RequestKeyFrame()
		{
			lock(this.SyncRoot)
			{
				IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_REQUEST_KEYFRAME);
				if(ctrl == null) return;

				LOG.DEBUG_SDK("Requesting key frame");
				ctrl.KeyFrame();
			}
		}


		public void Pause()
		{
			lock(this.SyncRoot)
			{
				IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_PAUSE | MedSrcCaps.CAN_UNPAUSE);
				if(ctrl == null) return;

				LOG.DEBUG_SDK("Pausing stream");
				ctrl.Paused = true;
			}
		}


		public object GetParameter(
			string strParamName
			)
		{
			lock(this.SyncRoot)
			{
				IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_USE_PARAMETERS);
				// Returns null when the source does not support parameters, which callers cannot
				// tell apart from a parameter whose value is null.
				if(ctrl == null) return null;

				return ctrl.GetParameter(strParamName);
			}
		}


		public bool IsParameterQuerySupported(
			string strParamName
			)
		{
			lock(this.SyncRoot)
			{
				IMediaSourceControl ctrl = GetCtrl(MedSrcCaps.CAN_USE_PARAMETERS);
				if(ctrl == null) return false;

				string[] lsParams = ctrl.ListParameters();
				if(lsParams == null) return false;

				// Parameter names are compared exactly, with case-sensitive string equality.
				foreach(string strParam in lsParams)
					if(strParam == strParamName)
						return true;

				return false;
			}
		}


		public object GenericControl(
			string controlName,
			object controlData
			)
		{
			lock(this.SyncRoot)
			{
				IMediaSourceControl ctrl = GetCtrl(
					MedSrcCaps.CAN_USE_GENERIC_CONTROL,
					controlName
					);
				if(ctrl == null) return null;

				// The two key-frame play controls take a double in milliseconds, which is
				// converted to the TimeSpan the source expects; for example, 250.0 becomes 0.25
				// seconds. A null or non-double argument makes the unboxing cast throw.
				switch(controlName)
				{
					case "playSkipNearestKeyFrame":
					case "playNearestKeyFrame":
						double dfEscape = (double)controlData;
						controlData = TimeSpan.FromMilliseconds(dfEscape);
						break;

					default:
						break;
				}

				object res = ctrl.Control(controlName, controlData);
				if(res != null)
				{
					// The three time-based controls return a TimeSpan, which is converted back to
					// total milliseconds; for example, 2 seconds becomes 2000.0. Other results
					// pass through unchanged.
					switch(controlName)
					{
						case "playSkipOneIFrameBW":
						case "playSkipNearestKeyFrame":
						case "playNearestKeyFrame":
							TimeSpan span = (TimeSpan)res;
							res = span.TotalMilliseconds;
							break;
						default:
							break;
					}
				}

				return res;
			}
		}


		public bool IsGenericControlSupported(
			string controlName
			)
		{
			lock(this.SyncRoot)
			{
				// Uses the same check as GenericControl, so true here means GenericControl will
				// reach the source rather than return null.
				return null != GetCtrl(
					MedSrcCaps.CAN_USE_GENERIC_CONTROL,
					controlName
					);
			}
		}
	}
}
