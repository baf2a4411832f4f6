using System;
using System.Text;
using Galvoza.Core.DataConn;
using Galvoza.Core.Utilities;
using Galvoza.Lorvalia.Messaging;

namespace Galvoza.Lorvalia
{
	// Media connection of a TCP source: the device's HTTP port is asked for the media of an RCP+
	// session, then sends RTP packets in TPKT frames, which TpktConn strips before ProcessData.
	internal class HbTpktConn : TpktConn
	{
		private uint m_nSessionID;
		private LorvaliaMediaType m_media = LorvaliaMediaType.Video;

		internal HbTpktConn(string connName, NetNode remAddr) : base(remAddr, connName)
		{
		}

		// Session the media belongs to, known once the source's CONNECT_PRIM has been answered
		internal uint SessionID
		{
			get { return m_nSessionID; }
			set { m_nSessionID = value; }
		}

		internal LorvaliaMediaType Media
		{
			get { return m_media; }
			set { m_media = value; }
		}

		/**
		* Ask for the session's media before receiving, in the form the audio sink uses
		*/
		protected override void SubStartReceive()
		{
			string get = String.Format("GET /media_tunnel/{0}/{1:00}/00 HTTP 1.0\r\n\r\n", m_nSessionID.ToString("X"), (int)m_media);
			SendRaw(Encoding.ASCII.GetBytes(get));
			base.SubStartReceive();
		}
	}
}
