/*
 * Holds one of two kinds of queued item: a media packet to send, or a sink control command with
 * its data, told apart by m_isSendMedia. Each accessor checks that kind and throws
 * InvalidOperationException when read on the other kind, so callers test IsSendMedia or
 * IsControlSink first.
 */
using System;
using Galvoza.Core.Media;

namespace Galvoza.Core.Media
{
	/// <remarks>
	/// Not thread safe
	/// </remarks>
	internal class MediaEntry
	{
		private bool m_isSendMedia;
		private MediaSnkCtrl m_ctrl;
		private object m_data;

		public MediaEntry(MediaSnkCtrl ctrl, object data)
		{
			m_ctrl = ctrl;
			m_data = data;
			m_isSendMedia = false;
		}

		/// <summary>
		/// m_ctrl stays null here; the packet is kept in m_data and read back through MediaPacket.
		/// </summary>
		public MediaEntry(MediaPacket pkt)
		{
			m_data = pkt;
			m_isSendMedia = true;
		}


		#region Properties

		public MediaPacket MediaPacket
		{
			get
			{
				if (!m_isSendMedia)
					throw new InvalidOperationException("Not a SendMediaPacket entry");
				return m_data as MediaPacket;
			}
		}

		public MediaSnkCtrl Control
		{
			get
			{
				if (m_isSendMedia)
					throw new InvalidOperationException("Not a ControlSink entry");
				return m_ctrl;
			}			
		}

		public object ControlData
		{
			get
			{
				if (m_isSendMedia)
					throw new InvalidOperationException("Not a ControlSink entry");
				return m_data;
			}
		}

		public bool IsSendMedia
		{
			get { return m_isSendMedia; }
		}

		public bool IsControlSink
		{
			get { return !m_isSendMedia; }
		}

		#endregion
	}
}
