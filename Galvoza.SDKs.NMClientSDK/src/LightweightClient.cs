using Galvoza.Core.Media;
using Galvoza.Core.SDK;

namespace Galvoza.SDKs.NMClientSDK
{
	/// <summary>
	/// Client made by NMClientLib.CreateLightweightClient: connects and controls a source without
	/// rendering it, the media going to a sink that drops it.
	/// </summary>
	internal sealed class LightweightClient : InternalClient
	{
		internal LightweightClient() : base(new object())
		{
			SetSink(new NullMediaSink());
		}
	}
}
