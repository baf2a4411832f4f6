/*
 * Abstract media source that reads raw packets from either a UDP connection or a file receiver and
 * passes each received buffer to the subclass's ProcessData. Both constructors wire the
 * connection's ReceiveComplete event to Dispose, so the end of reception tears the source down;
 * StartStreaming begins reception.
 */
using System;

using Galvoza.Core.Logging;
using Galvoza.Core.Media;
using Galvoza.Core.Media.RTP;
using Galvoza.Core.Utilities;
using Galvoza.Core.DataConn;


namespace Galvoza.Calder
{
	internal abstract class CalderSrcBase : BaseMedSrc
	{
		protected BaseConn m_conn;
		protected bool     m_fFileConn = false;
	
		public CalderSrcBase(string name, MediaDescription description, NetNode localAddr, NetNode remAddr) 
			: base( name, description )
		{
			m_conn               = new UdpConn(localAddr, "cald:", remAddr);
			m_inSTATS.HandlerContext = STAT_CONTEXT_TYPE.STAT_CONTEXT_NETWORK;

			// When reception ends, OnReceiveComplete disposes this source.
			m_conn.ReceiveComplete    += new EventHandler( OnReceiveComplete );
			
			SetControlInterface(new BaseLiveSrcCtrl(null));
		}

		public CalderSrcBase(string name, MediaDescription description, string filePath) 
			: base( name, description )
		{
			m_conn               = new CambridgeFileReceiver(filePath);
			m_inSTATS.HandlerContext = STAT_CONTEXT_TYPE.STAT_CONTEXT_DISK;

			m_conn.ReceiveComplete    += new EventHandler( OnReceiveComplete );
			
			SetControlInterface(new BaseLiveSrcCtrl(null));
			m_fFileConn = true;
		}

		//This is the datareceiveHandler function whereever it will be set
		private void OnReceivedData(Byte[] buffer, Int32 count, DateTime utcTimestamp)
		{
			ProcessData(buffer, count);
		} 

		#region Common BaseMedSrc implementation

		protected override bool IsStarted { get { return m_conn.IsReceiving; } }

		protected override void StartStreaming()
		{
			try
			{
				// OnReceivedData forwards only the buffer and count and drops the timestamp.
				m_conn.StartReceive( new RxDataHandler(OnReceivedData) );
			}
			finally
			{
				// The base start runs in finally, so it runs even if StartReceive throws; the
				// exception still propagates.
				base.StartStreaming();
			}
		}
		
		protected abstract void ProcessData(Byte[] buffer, Int32 count);

		#endregion Common BaseMedSrc implementation

		#region Common IDisposable implementation

		protected override void Dispose(bool disposing)
		{
			lock(this)
			{
				// m_conn is set to null after closing, so a second Dispose call skips Close.
				if(disposing && null != m_conn)
				{
					m_conn.Close();
					m_conn = null;
				}
				base.Dispose(disposing);
			}
		}
		
		
		private void OnReceiveComplete(object sender, EventArgs e) 
		{
		    Dispose();
		}
		#endregion Common IDisposable implementation
	}
}
