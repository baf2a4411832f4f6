using System;
using System.Net.Sockets;
using Galvoza.Core.Media;
using Galvoza.Core.Utilities;

namespace Galvoza.Evroza.Sources
{
	/// <summary>
	/// The PTZ sink of a recorder camera: the bytes of each data packet (the client's "direct"
	/// PTZ protocol) are written as they are to the recorder's control port.
	/// </summary>
	internal sealed class HHPtzSink : BaseMedSink
	{
		private NetNode m_controlNode;
		private TcpClient m_client;

		public HHPtzSink( string name, NetNode controlNode )
			: base( name )
		{
			m_controlNode = controlNode;
		}

		protected override bool ImplCanHandle( MediaDescription desc )
		{
			return desc.MajorType == MediaMajorType.MMT_DATA;
		}

		protected override void ImplControlSink( MediaSnkCtrl ctrl, object data )
		{
		}

		/// <summary>
		/// The connection is opened with the first command and kept for the next ones.
		/// </summary>
		protected override void ImplSendMedia( MediaPacket mPacket )
		{
			lock ( SyncRoot )
			{
				if ( m_client == null )
				{
					m_client = new TcpClient();
					m_client.Connect( m_controlNode );
				}
				byte[] data = mPacket.PayLoadDataCopy;
				m_client.GetStream().Write( data, 0, data.Length );
			}
		}

		protected override void Dispose( bool disposing )
		{
			try
			{
				lock ( SyncRoot )
				{
					if ( disposing && m_client != null )
					{
						m_client.Close();
						m_client = null;
					}
				}
			}
			finally
			{
				base.Dispose( disposing );
			}
		}
	}
}
