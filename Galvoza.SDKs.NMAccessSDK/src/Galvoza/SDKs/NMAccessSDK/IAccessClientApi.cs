/*
 * Declares public callbacks for exported images with their completion fraction, and for received
 * packets and frames. It also declares an interface that exposes frame arrival as an event.
 */
using System.Drawing;
using System.Drawing.Imaging;
using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Galvoza.Core.Access;
using Galvoza.Core.Recording;
using Galvoza.Core.Utilities;

namespace Galvoza.SDKs.NMAccessSDK
{
	//===========================================================
	public delegate void ExportFrameCallback(Image img, double fractionComplete, object objUser);
	public delegate void PacketReceivedHandler(object sender, MediaPacket pkt);
	public delegate void FrameReceivedHandler(object sender, MediaFrame frame);

	public interface IFrameReceive
	{
		event FrameReceivedHandler FrameReceived;
	}
}
