/*
 * Declares a 16-input Velmevex DVR type, registered under its type ID and DVR subtype. The
 * constructor passes 16, 16, 16 to VelmevexDev, which matches VideoInputs, TriggerInputs and
 * Outputs, though nothing in code links the literals to the constants.
 */
#region Namespace Inclusions

using JaldeMex.CCTV.NetDevice.Lanririx;
using JaldeMex.CCTV.NetDevice.Valvitro;
using Galvoza.NetMedEx.Utility;

#endregion

namespace JaldeMex.CCTV.NetDevice.Velmevex
{
	[RCNetDeviceAttribute("BF5AB5AF68504cc787AA4B02E1F68F1F", "PelviVel.Devices.SubType.DVR")]
	internal sealed class VelmevexDev16Input : VelmevexDev
	{
		#region Device Type Constants

		public const string DevTypeID = "BF5AB5AF68504cc787AA4B02E1F68F1F";
		public const int VideoInputs = 16;
		public const int TriggerInputs = 16;
		public const int Outputs = 16;	

		#endregion

		#region Constructor

		public VelmevexDev16Input(RCDevice device): base(device, 16, 16, 16) { }

		#endregion
	}
}
