namespace Galvoza.Core.Media.RTP
{
	/// <summary>
	/// Packet type for RTCP.
	/// </summary>
	public enum ControlType : byte
	{
		/// <summary>Sender report.</summary>
		CTYPE_SR = 200,
		/// <summary>Receiver report.</summary>
		CTYPE_RR = 201,
		/// <summary>Source description.</summary>
		CTYPE_SDES = 202,
		/// <summary>End of participation.</summary>
		CTYPE_BYE = 203,
		/// <summary>Application-defined.</summary>
		CTYPE_APP = 204
	};
}
