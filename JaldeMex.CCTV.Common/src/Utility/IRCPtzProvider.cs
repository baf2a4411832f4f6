using Galvoza.Core.Data;

namespace JaldeMex.CCTV.Utility
{
	///<summary>
	///Controls a PTZ camera.
	///</summary>
	public interface IRCPtzProvider
	{
		bool IsConnected { get; }
		bool IsConnecting { get; }
		string Target { get; }
		void Connect(string target);
		void Connect(string target, params NamedValue[] options);
		void Disconnect();
		bool AreControlsSupported(params string[] controls);
		object Control(string control, object args);
		bool SetAddress(int address);
		bool SetProtocol(string type);
		bool SetDirection(double pan, double tilt, double zoom);
	}
}
