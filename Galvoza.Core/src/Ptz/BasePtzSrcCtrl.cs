using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using Galvoza.Core.Media;
using Galvoza.Shared;

namespace Galvoza.Core.Ptz
{
	/// <summary>
	/// BasePtzSrcCtrl is the PTZ control of a live source. The controls arrive through
	/// IMediaSourceControl.Control (PTZ_SetProtocol, PTZ_SetAddress, PTZ_EnablePTZ ...); a serial
	/// protocol chosen by name turns them into bytes, which the derived class sends to the device
	/// in OnSendPtzData. With the "direct" protocol the derived class's own [PtzControl] methods
	/// serve the controls.
	/// </summary>
	public abstract class BasePtzSrcCtrl : BaseLiveSrcCtrl, IPTZControl
	{
		#region Private members
		/// <summary>
		/// Controls that the base serves itself, whatever the protocol
		/// </summary>
		private static readonly string[] sm_baseControls = new string[] {
			PtzCommands.EnablePTZ,
			PtzCommands.GetPTZState,
			PtzCommands.SetProtocol,
			PtzCommands.SetAddress,
			PtzCommands.SetSerialPort,
			PtzCommands.GetProtocols,
			PtzCommands.SetDirection };

		/// <summary>
		/// Serial protocols offered to FilterProtocols
		/// </summary>
		private static readonly string[] sm_protocols = new string[] {
			PARAMS.PTZ_CDOME_V1,
			PARAMS.PTZ_ALLVIEW_V1,
			PARAMS.PTZ_ZR_DHC1630,
			PARAMS.PTZ_PELCO_P,
			PARAMS.PTZ_PELCO_D,
			PARAMS.PTZ_GANZPT_V32,
			PARAMS.PTZ_VICON,
			PARAMS.PTZ_SENSORMATIC,
			PARAMS.PTZ_BBV };

		private PTZProtocol m_ptzProtocol;
		private string m_protocol;
		private int m_address;
		private int m_serialPort;
		private bool m_enabled;

		/// <summary>
		/// [PtzControl] methods of the derived class, used with the "direct" protocol
		/// </summary>
		private Hashtable m_directHandlers = new Hashtable();
		private delegate object ControlHandler(string control, object args);
		#endregion

		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="handler">handler to use for keyframe requests</param>
		protected BasePtzSrcCtrl(KeyframeRequestHandler handler) : base(handler)
		{
			m_caps |= MedSrcCaps.CAN_USE_PTZ_CONTROL;
			m_controls = sm_baseControls;

			BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			foreach (MethodInfo meth in GetType().GetMethods(flags))
			{
				foreach (PtzControlAttribute attr in meth.GetCustomAttributes(typeof(PtzControlAttribute), false))
				{
					m_directHandlers[attr.ControlName] = Delegate.CreateDelegate(typeof(ControlHandler), this, meth);
				}
			}
		}//END BasePtzSrcCtrl
		#endregion

		#region Abstract members
		/// <summary>
		/// Opens the PTZ link to the device; returns whether PTZ is now enabled
		/// </summary>
		protected abstract bool EnablePtzChannel();

		/// <summary>
		/// Closes the PTZ link to the device; returns whether PTZ is still enabled
		/// </summary>
		protected abstract bool DisablePtzChannel();

		/// <summary>
		/// Sends the bytes made by the serial protocol to the device
		/// </summary>
		protected abstract void OnSendPtzData(object sender, byte[] buffer);

		/// <summary>
		/// Chooses which of the serial protocols the device offers (and may add "direct")
		/// </summary>
		protected abstract string[] FilterProtocols(string[] protocols);
		#endregion

		#region Properties
		/// <summary>
		/// Name of the protocol chosen with SetProtocol; null until then
		/// </summary>
		public string Protocol
		{
			get { return m_protocol; }
		}

		/// <summary>
		/// PTZ address of the camera
		/// </summary>
		public int Address
		{
			get { return m_address; }
		}

		/// <summary>
		/// Serial port of the device the camera is wired to
		/// </summary>
		public int SerialPort
		{
			get { return m_serialPort; }
		}
		#endregion

		#region Data from the device
		/// <summary>
		/// Bytes received from the PTZ link are handed to the serial protocol
		/// </summary>
		public void PtzDataReceived(object sender, byte[] buffer)
		{
			PTZProtocol prot = m_ptzProtocol;
			if (prot != null)
				prot.PtzDataReceived(sender, buffer);
		}//END PtzDataReceived
		#endregion

		#region IPTZControl Members
		public bool IsCapable
		{
			get { return ((IMediaSourceControl)this).IsCapable(MedSrcCaps.CAN_USE_PTZ_CONTROL); }
		}

		public bool SetAddress(int address)
		{
			m_address = address;
			PTZProtocol prot = m_ptzProtocol;
			if (prot != null)
				return prot.SetAddress(address);
			return true;
		}

		public bool SetSerialPort(int port)
		{
			m_serialPort = port;
			PTZProtocol prot = m_ptzProtocol;
			if (prot != null)
				return prot.SetSerialPort(port);
			return true;
		}

		/// <summary>
		/// Chooses the protocol by name, as PTZProvider.SetProtocol; only names that
		/// ProtocolsSupported returns are accepted
		/// </summary>
		public bool SetProtocol(string type)
		{
			if (type == null || Array.IndexOf(ProtocolsSupported(), type) < 0)
				return false;

			PTZProtocol prot;
			switch (type)
			{
				case PARAMS.PTZ_CDOME_V1:
					prot = new CDomeProtocol();
					break;
				case PARAMS.PTZ_ALLVIEW_V1:
					prot = new AllViewProtocol();
					break;
				case PARAMS.PTZ_ZR_DHC1630:
					prot = new LGRPTZProtocol();
					break;
				case PARAMS.PTZ_PELCO_P:
					prot = new PelcoPProtocol();
					break;
				case PARAMS.PTZ_PELCO_D:
					prot = new PelcoDProtocol();
					break;
				case PARAMS.PTZ_GANZPT_V32:
					prot = new PrivazaPTProtocol();
					break;
				case PARAMS.PTZ_VICON:
					prot = new ViconProtocol();
					break;
				case PARAMS.PTZ_SENSORMATIC:
					prot = new SensormaticProtocol();
					break;
				case PARAMS.PTZ_BBV:
					prot = new BBVProtocol();
					break;
				case PARAMS.PTZ_IP_DIRECT:
					// the derived class serves the controls itself
					prot = null;
					break;
				default:
					return false;
			}

			List<string> controls = new List<string>(sm_baseControls);
			ICollection names = (prot != null) ? prot.ControlsSupported() : m_directHandlers.Keys;
			foreach (string name in names)
			{
				if (!controls.Contains(name))
					controls.Add(name);
			}

			if (prot != null)
				prot.PtzSendData = new PtzSendDataDelegate(OnSendPtzData);
			m_ptzProtocol = prot;
			m_protocol = type;
			m_controls = controls.ToArray();
			return true;
		}//END SetProtocol

		public bool SetDirection(double pan, double tilt, double zoom)
		{
			if (m_protocol == PARAMS.PTZ_IP_DIRECT)
			{
				object ret = Control(PtzCommands.SetDirection, new double[] { pan, tilt, zoom });
				return (ret is bool) && (bool)ret;
			}

			PTZProtocol prot = m_ptzProtocol;
			if (prot == null)
				return false;
			return prot.SetDirection(pan, tilt, zoom);
		}//END SetDirection

		/// <summary>
		/// Passes the control to the serial protocol, or to the derived class's own handler
		/// with the "direct" protocol
		/// </summary>
		/// <exception cref="NotSupportedException">no protocol serves the control</exception>
		public object Control(string control, object args)
		{
			if (m_protocol == PARAMS.PTZ_IP_DIRECT)
			{
				ControlHandler handler = m_directHandlers[control] as ControlHandler;
				if (handler == null)
					throw new NotSupportedException("Control '" + control + "' is not supported");
				return handler.Invoke(control, args);
			}

			PTZProtocol prot = m_ptzProtocol;
			if (prot == null)
				throw new NotSupportedException("No PTZ protocol has been set");
			return prot.Control(control, args);
		}//END Control

		public string[] ControlsSupported()
		{
			return m_controls;
		}

		public bool AreControlsSupported(params string[] controls)
		{
			if (controls != null)
			{
				foreach (string c in controls)
				{
					if (c == null || Array.IndexOf(m_controls, c) < 0)
						return false;
				}
			}
			return true;
		}

		public string[] ProtocolsSupported()
		{
			return FilterProtocols((string[])sm_protocols.Clone());
		}
		#endregion

		#region BaseLiveSrcCtrl Members
		/// <summary>
		/// Serves IMediaSourceControl.Control: the PTZ_* set-up controls here, the rest through
		/// the protocol
		/// </summary>
		protected override object InternalControl(string name, object args)
		{
			switch (name)
			{
				case PtzCommands.EnablePTZ:
					{
						bool enable = Convert.ToBoolean(args);
						m_enabled = enable ? EnablePtzChannel() : DisablePtzChannel();
						return (m_enabled == enable);
					}
				case PtzCommands.GetPTZState:
					return m_enabled;
				case PtzCommands.SetProtocol:
					return SetProtocol(args as string);
				case PtzCommands.SetAddress:
					return SetAddress(Convert.ToInt32(args));
				case PtzCommands.SetSerialPort:
					return SetSerialPort(Convert.ToInt32(args));
				case PtzCommands.GetProtocols:
					return ProtocolsSupported();
				case PtzCommands.SetDirection:
					{
						double[] vals = args as double[];
						if (vals == null || vals.Length < 3)
							return false;
						return SetDirection(vals[0], vals[1], vals[2]);
					}
				default:
					return Control(name, args);
			}
		}//END InternalControl
		#endregion
	}//END class
}//END namespace
