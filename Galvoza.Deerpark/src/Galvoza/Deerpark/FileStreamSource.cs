/*
 * A per-stream media source fed by its container. SendMedia waits up to ten seconds for a sink to
 * attach, sets the sinks' UTC start time once before the first packet, then forwards the packet. A
 * start time of DateTime.MinValue is replaced by a fixed default. When the last sink detaches, the
 * container's callback is invoked asynchronously so the detach does not block.
 */
using System;
using System.Threading;
using Galvoza.Core.Media;

namespace Galvoza.Deerpark
{
	class FileStreamSource : BaseMedSrc
	{
		const int SINK_ATTACH_TIMEOUT = 10*1000;
		readonly DateTime WELL_KNOWN_START = new DateTime(1977, 12, 3);

		private SinkDetached m_pfnSinkDetach;
		private ManualResetEvent m_evStart = new ManualResetEvent(false);
		private bool m_fInitial = true;
		private DateTime m_startTimeUtc;

		internal FileStreamSource(string strSrcName, MediaDescription medDesc, SinkDetached sinkDetach, DateTime startTime) : base(strSrcName, medDesc)
		{
			InitTimeout = -1;
			RxTimeout = -1;
			CleanUp = false;

			m_inSTATS.GlobalHandler = false;

			m_pfnSinkDetach = sinkDetach;
			if(startTime.Equals(DateTime.MinValue))
			{
				m_startTimeUtc = WELL_KNOWN_START;
			}
			else
			{
				m_startTimeUtc = startTime;
			}

			SetControlInterface(new BaseLiveSrcCtrl(null));
		}

		private void OnDetachComplete(IAsyncResult asyncResult)
		{
			m_pfnSinkDetach.EndInvoke(asyncResult);
		}

		protected override void OnSinkDetach()
		{
			try
			{
				if(SinkCount == 0 && m_pfnSinkDetach != null)
				{
					// Do not perform a blocking call in the sink detach because
					// this blocks the entire media tree from running
					IAsyncResult asyncResult;
					asyncResult = m_pfnSinkDetach.BeginInvoke(new AsyncCallback(OnDetachComplete), this);
				}
			}
			finally
			{
				base.OnSinkDetach();
			}
		}

		protected override void OnSinkAttach()
		{
			base.OnSinkAttach();
			m_evStart.Set();
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if(m_evStart != null)
				{
					m_evStart.Close();
					m_evStart = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		internal void SendMedia(MediaPacket mPacket)
		{
			CheckDisposed();

			// Wait for the sinks to attach
			m_evStart.WaitOne(SINK_ATTACH_TIMEOUT, false);

			if(m_fInitial)
			{
				ControlSinks(MediaSnkCtrl.SET_UTC_STARTTIME, m_startTimeUtc);
				m_fInitial = false;
			}

			SendMediaToSinks(mPacket);
		}
	}
}
