/*
 * Implements IRCPtzProvider by forwarding every member to one PTZProvider created in the
 * constructor. The members are explicit interface implementations, so they are reachable only
 * through an IRCPtzProvider reference, and connection state, target and results all come from the
 * wrapped provider.
 */
using Galvoza.Core.Data;
using Galvoza.SDKs.NMClientSDK;

namespace JaldeMex.CCTV.Utility
{
	///<summary>
	///Provides an implementation to control a PTZ camera.
	///</summary>
	public class RCPtzProvider : IRCPtzProvider
	{
		/// <summary>
		/// Assigned only in the constructor, so every call on one instance acts on the same
		/// provider and its connection.
		/// </summary>
		PTZProvider m_ptzProvider;

		/// <summary>
		/// Instantiates a new camera control instance.
		/// </summary>
		public RCPtzProvider()
		{
			m_ptzProvider = new PTZProvider();
		}

		#region IRCPtzProvider Members

		bool IRCPtzProvider.IsConnected { get { return m_ptzProvider.IsConnected; } }
		bool IRCPtzProvider.IsConnecting { get { return m_ptzProvider.IsConnecting; } }
		string IRCPtzProvider.Target { get { return m_ptzProvider.Target; } }
		bool IRCPtzProvider.AreControlsSupported(params string[] controls) { return m_ptzProvider.AreControlsSupported(controls); }
		void IRCPtzProvider.Connect(string target) { m_ptzProvider.Connect(target);}
		void IRCPtzProvider.Connect(string target, params NamedValue[] options) { m_ptzProvider.Connect(target, options);}
		/// <summary>
		/// The control name and argument are passed through unchanged, and the wrapped provider's
		/// result is returned as is.
		/// </summary>
		object IRCPtzProvider.Control(string control, object args) { return m_ptzProvider.Control(control, args);}
		void IRCPtzProvider.Disconnect() { m_ptzProvider.Disconnect(); }
		bool IRCPtzProvider.SetAddress(int address) { return m_ptzProvider.SetAddress(address); }
		bool IRCPtzProvider.SetDirection(double pan, double tilt, double zoom) { return m_ptzProvider.SetDirection(pan, tilt, zoom); }
		bool IRCPtzProvider.SetProtocol(string type) { return m_ptzProvider.SetProtocol(type); }
		#endregion
	}
}
