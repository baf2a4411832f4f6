using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using Galvoza.Core.Messaging;
using Galvoza.Core.DataConn;
using Galvoza.Core.Logging;
using Galvoza.Core.Utilities;
using Galvoza.NetMedEx.Utility;

namespace Galvoza.Lorvalia
{
	// An RCP connection.  This handles registration and sending pending message replies
	internal class LorvaliaTcpConnection : BinaryTcpConnection
	{
		ushort m_nClientID;

		public ushort ClientID
		{
			get{ return m_nClientID;}
			set{ m_nClientID = value;}
		}
		public string UserName
		{
			get {return m_strUserName;}
			set {m_strUserName = value;}
		}
		public string Password
		{
			get {return m_strPassword;}
			set {m_strPassword = value;}
		}

		private string m_strUserName = "service";
		private string m_strPassword = "pass";
		private RCP_MESS_TAG[] m_aEvents;

		/**
		* Create a Lorvalia TCP connection
		*/
		internal LorvaliaTcpConnection(IPEndPoint msgEndPoint, IMessageHandler msgHandler, IBinaryMessageInfo msgInfo, RCP_MESS_TAG[] msgEvents, string strUserName, string strPassword) : base(msgHandler, msgInfo)
		{
			m_aEvents = msgEvents;
			m_strUserName = strUserName;
			m_strPassword = strPassword;

			CreateConnection(msgEndPoint);
		}

		internal LorvaliaTcpConnection(TcpConn tcpConn, IMessageHandler msgHandler, IBinaryMessageInfo msgInfo, RCP_MESS_TAG[] msgEvents, string strUserName, string strPassword) : base(msgHandler, msgInfo)
		{
			m_aEvents = msgEvents;
			m_strUserName = strUserName;
			m_strPassword = strPassword;

			AdoptConnection(tcpConn, false);
		}

		/**
		*	Send registration
		*/
		protected override void CompleteConnection(IPEndPoint ep)
		{
			// If it's an HTTP connection, send the Get request as is needed
			if(ep.Port == LorvaliaAccess.RCPHTTP)
			{
				byte[] reqBytes = ASCIIEncoding.ASCII.GetBytes("GET /rcp_tunnel HTTP 1.0\r\n\r\n"); 
				this.TCPConnection.Send(reqBytes);
			}

			/**
			* Register with the device
			*/
			LorvaliaMessRegisterReq req = new LorvaliaMessRegisterReq();
			req.DestinationEndPoint = ep;
			req.LocalEndPoint = ep;
			req.RegistrationType = RCP_REGISTER_TYPE.NORMAL;
			req.ClientID = 0;
			req.Encryption = RCP_ENCRYPTION.PLAIN_TEXT;

			if(m_strUserName == "" && m_strPassword == "")
				req.Password = "++";
			else
				req.Password = "+"+m_strUserName+":"+m_strPassword+"+";

			if(m_aEvents != null && m_aEvents.Length > 0)
				req.EventTags = m_aEvents;

			try
			{
				// Send a registration message and wait for completion.  If we cannot get the new client ID
				// then we need to throw an exception so that the caller can fallback to a different transport etc.
				this.SendMessage(req, true);
			}
			catch(TimeoutException e)
			{
				throw e;
			}

			LorvaliaMessRegisterReply reply = req.MessageResponse as LorvaliaMessRegisterReply;

			if(reply == null || reply.Result == 0)
				throw new Exception("Unable to create a new lorvalia connection");

			m_nClientID = reply.NewClientID;
		}

		/**
		* Update the client ID
		*/
		public override void Send(BinaryMessage bin)
		{
			LorvaliaMessage msg = (LorvaliaMessage)bin;

			// Set the client ID if the message has none
			if(msg.ClientID == 0)
				msg.ClientID = m_nClientID;

			base.Send(msg);
		}

		/**
		* Remove the pending message handler
		*/
		public override void OnMessage(BinaryMessage bin)
		{
			LorvaliaMessage msg = (LorvaliaMessage )bin;
			MsgRspHandler handler = null;

			// Get the message ID
			string strMessageId = msg.GetMessageID().ToString();

			using( base.SyncRoot.Enter() )
			{
				if (base.IsDisposed)
					return;

				if (m_pendingMessages.ContainsKey(strMessageId))
				{
					// We're expecting this message. Pull out the response
					// handler and then remove it from the queue
					handler = m_pendingMessages[strMessageId];
					m_pendingMessages.Remove(strMessageId);
				}
			}

			// If it was a response, complete the transaction
			if (handler != null)
			{
				handler.ResponseMessage = msg;
				handler.Complete();
				return;
			}

			if (m_cmdHandler != null)
			{
				// Queue up a worker item to handle the messages
				System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(HandleMessage), msg);
			}
		}

		/**
		 *	Pass the message onto the central command handler
		 */
		private void HandleMessage(object obj)
		{
			if(m_cmdHandler != null)
				m_cmdHandler.OnMessage((BinaryMessage)obj);
		}
	} // Cls

	
}
