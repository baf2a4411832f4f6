/*
 * Media sink that accepts every media description and discards each packet and control it
 * receives, under a name unique to each instance.
 */
using System;
using System.Threading;
using Galvoza.Core;
using Galvoza.Core.Media;
using Galvoza.Shared;

namespace Galvoza.Core.Media
{
	public class NullMediaSink : BaseMedSink
	{
		private static int	sm_index=0;
		private static string  GenNewName()
		{
			// Interlocked keeps names unique across threads; the first is "/null/media/sink/1".
			return String.Format("/null/media/sink/{0}",Interlocked.Increment(ref sm_index));
		}
		public NullMediaSink() : base(GenNewName())
		{
		}

		protected override bool ImplCanHandle(MediaDescription desc)
		{
			return true;
		}

		protected override void ImplControlSink(MediaSnkCtrl ctrl, object data)
		{
		}

		protected override void  ImplSendMedia(MediaPacket mPacket)
		{
		}
	}
}
