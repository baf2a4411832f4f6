using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Runtime.CompilerServices;

using Galvoza.Core.DataConn;
using Galvoza.Core.Logging;
using Galvoza.Core.Utilities;

namespace Galvoza.Core.Messaging
{
	/// <summary>
	/// Delegate type for transport events
	/// </summary>
	public delegate void OnConnectionLostHandler();

	/// <summary>
	/// Base class for messaging transports. A transport class is responsible
	/// for sending and receiving of messages using a network connection.
	/// </summary>
	public class MessageTransport : IDisposable
	{
		/// <summary>
		/// Returns a reference to this object for synchronization
		/// </summary>
		public object SyncRoot
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Returns the user of this transport instance
		/// </summary>
		public ITransportUser TransportUser
		{
			get
			{
				return m_transportUser;
			}

			set
			{
				m_transportUser = value;
			}
		}		

		/// <summary>
		/// Returns the received data buffer. This is used for receiving large files.
		/// This value is null in most cases.
		/// </summary>
		public byte[] ContentData
		{
			get
			{
				return m_abContent;
			}
		}

		/// <summary>
		/// Returns the local end point of the IP connection
		/// </summary>
		public IPEndPoint LocalEndPoint
		{
			get
			{
				return m_localEndPoint;
			}
		}

		/// <summary>
		/// Returns the offset, in bytes, of the received data buffer. This is used for
		/// receiving large files. This value is 0 in most cases.
		/// </summary>
		public int ContentOffset
		{
			get
			{
				return m_nContentOffset;
			}
		}

		/// <summary>
		/// Returns the size, in bytes of the received data buffer. This is used for
		/// receiving large files. This value is 0 in most cases.
		/// </summary>
		public int ContentSize
		{
			get
			{
				return m_nContentSize;
			}
		}

		public IpConn ProtocolConnection
		{
			get
			{
				return m_dataConnection;
			}
		}

		public bool IsDisposed
		{
			get
			{
				return m_fIsDisposed;
			}
		}

		public bool Keepalive
		{
			get
			{
				return m_fKeepalive;
			}

			set
			{
				m_fKeepalive = value;
			}
		}

		public bool IsEnabled
		{
			get
			{
				return m_fEnabled;
			}
			set
			{
				lock(SyncRoot)
				{
					if(value)
					{
						if(!m_fEnabled && !m_fIsDisposed)
						{
							if(m_transportUser == null)
							{
								throw new InvalidOperationException("No Transport User has been registered");
							}

							if(m_dataConnection == null)
							{
								throw new InvalidOperationException("No Transport Connection Exists");
							}

							m_fEnabled = true;

							// A connection keeps receiving after a disable, so it is started only once.
							if(!m_dataConnection.IsReceiving)
							{
								m_dataConnection.StartReceive(m_rxDataHandler);
							}
						}
					}
					else
					{
						if(m_fEnabled)
						{
							if(m_transportUser == null)
							{
								throw new InvalidOperationException("No Transport User has been registered");
							}

							if(m_dataConnection == null)
							{
								throw new InvalidOperationException("No Transport Connection Exists");
							}

							m_fEnabled = false;
						}
					}
				}
			}
		}

		#region Private Members

		// a SOCK_STREAM is not packet based, so we need to contend with framing issues. the following five attributes maintain this state
		private ReceiveState			m_receiveState = ReceiveState.RS_HEADER;
		private RxDataHandler			m_rxDataHandler = null;
		private int						m_nRemaining	= 0;
		private uint					m_nOffset		= 0;
		private byte[]					m_abDataLeft	= null;

		// raw, synchronous network connection
		private IpConn					m_dataConnection = null;

		// receives parsed messages
		private ITransportUser			m_transportUser = null;

		// message object being parsed from the input network steam
		private IMessage				m_Message = null;
		private Type					m_typeMsg = null;

		// disposal state
		private bool					m_fIsDisposed = false;

		private bool					m_fEnabled = false;

		// a buffer containing any binary data that is contained within the message
		private byte[]					m_abContent = null;

		// Holds the offset of this buffer
		private int						m_nContentOffset = 0;

		// Holds the size of this buffer
		private int						m_nContentSize = 0;

		// keep track of multi-part boundaries
		private byte[]				m_abBoundary = null;


		#endregion Private Members

		#region Connection Settings

		// if this is FALSE then message content is read until the connection closes
		private bool					m_fKeepalive = true;

		private IPEndPoint			m_localEndPoint = new IPEndPoint(IPAddress.Any, 0);


		#endregion Connection Settings

		#region Constructor

		public MessageTransport(IpConn netConn, Type typeMsg)
		{
			m_typeMsg					= typeMsg;

			m_dataConnection			= netConn;
			m_dataConnection.ConnectionLost +=new EventHandler(this.OnConnectionLost);
			m_receiveState				= ReceiveState.RS_HEADER;
			m_rxDataHandler				= new RxDataHandler(this.OnDataAvailable);
			m_localEndPoint				= (IPEndPoint)m_dataConnection.LocalAddr;

			m_Message					= CreateMessage();
		}

		public MessageTransport(IpConn netConn, ITransportUser transUser)
		{
			m_dataConnection			= netConn;
			m_dataConnection.ConnectionLost +=new EventHandler(this.OnConnectionLost);
			m_receiveState				= ReceiveState.RS_HEADER;
			m_rxDataHandler				= new RxDataHandler(this.OnDataAvailable);
			m_transportUser				= transUser;
			m_localEndPoint				= (IPEndPoint)m_dataConnection.LocalAddr;

			m_Message					= CreateMessage();
		}

		/// <summary>
		/// Construct a network transport and register the subscriber
		/// for received message events. Inbound data is asynchronous 
		/// so a subscriber MUST be registered before use.
		/// </summary>
		public MessageTransport(IpConn netConn, ITransportUser transUser, bool fKeepalive)
		{
			m_dataConnection			= netConn;
			m_dataConnection.ConnectionLost +=new EventHandler(this.OnConnectionLost);
			m_receiveState				= ReceiveState.RS_HEADER;
			m_rxDataHandler				= new RxDataHandler(this.OnDataAvailable);
			m_transportUser				= transUser;
			m_fKeepalive				= fKeepalive;
			m_localEndPoint				= (IPEndPoint)m_dataConnection.LocalAddr;

			m_Message					= CreateMessage();
		}

		#endregion Constructor

		IMessage CreateMessage()
		{
			if(m_typeMsg != null)
			{
				return (IMessage)Activator.CreateInstance(m_typeMsg);
			}
			else
			{
				return m_transportUser.CreateMessage();
			}
		}

		public void SendMessage(IMessage msg, bool fContent)
		{
			lock(SyncRoot)
			{
				if(m_fIsDisposed)
				{
					throw new ObjectDisposedException(GetType().FullName, "Transport has been disposed");
				}

				byte[] abTemp = msg.Serialise(fContent);
				m_dataConnection.Send(abTemp, 0, abTemp.Length);
			}
		}
		
		/// <summary>
		/// Thread safe time driven routine for sending data to the network
		/// as quickly as possible to the destination.
		/// </summary>
		public uint SendData(byte[] abData, uint nOffset, uint nSize)
		{
			uint nBytesSent;

			lock(SyncRoot)
			{
				if(m_dataConnection == null)
				{
					throw new InvalidOperationException("Transport has no data connection");
				}

				m_dataConnection.Send(abData, (int)nOffset, (int)nSize);
				nBytesSent = nSize;
			}

			return nBytesSent;
		}

		/// <summary>
		/// Thread safe time driven routine for sending data to the network
		/// as quickly as possible to the destination.
		/// </summary>
		public uint SendData(byte[] abData, uint nOffset, uint nSize, IPEndPoint remoteAddr)
		{
			uint nBytesSent;

			lock(SyncRoot)
			{
				if(m_dataConnection == null)
				{
					throw new InvalidOperationException("Transport has no data connection");
				}

                m_dataConnection.SendTo(abData, (int)nOffset, (int)nSize, remoteAddr);
				nBytesSent = nSize;
			}

			return nBytesSent;
		}

		protected void OnConnectionLost(object objState, EventArgs evArgs)
		{
			if(m_fKeepalive == false && m_Message != null && m_receiveState == ReceiveState.RS_CLOSING)
			{
				// notify subscribers that we have received a complete message
				// and then discard it. if the subscriber needs to reference
				// the message, it is his/her responsibility to copy it for
				// safe keeping.
				if(m_transportUser != null)
				{
					// reset content stream for reading
					if(m_Message.Content != null && m_Message.Content.Position != 0)
					{
						m_Message.Content.Position = 0;
					}

					try
					{
						m_transportUser.OnTransportMessage(this, m_Message);
					}
					catch
					{
					}

					m_abContent = null;
					m_nContentOffset = m_nContentSize = 0;
					m_Message = null;
				}
			}
			else
			{
				m_receiveState = ReceiveState.RS_HEADER;

				if(m_transportUser != null)
				{
					m_transportUser.OnTransportEvent(this, TransportEvent.TE_NETWORK_ERROR);
				}
			}						
		}

		/// <summary>
		/// Locates the first occurence of the specified boundary within the specified data buffer.
		/// </summary>
		private bool FindBoundaryOffset(byte[] data, int size, byte[] boundary)
		{
			if(size - m_nOffset < boundary.Length)
			{
				return false;
			}
			else
			{
				while(m_nOffset <= (size - boundary.Length))
				{
					if(data[m_nOffset] == boundary[0] && CheckBoundary(data, size, boundary) == true)
					{
						return true;
					}

					m_nOffset++;
				}
			}
		
			return false;
		}

		/// <summary>
		/// Determines if the specified boundary exists at the member variable m_nOffset offset
		/// of the data buffer.
		/// </summary>
		private bool CheckBoundary(byte[] data, int size, byte[] boundary)
		{
			for(uint i = 0; i < boundary.Length; i++)
			{
				if(data[i + m_nOffset] != boundary[i])
				{
					return false;
				}
			}
		
			return true;
		}

		/// <summary>
		/// Called when the connection has received some data to be processed.
		/// </summary>
		protected void OnDataAvailable(byte[] abNetworkData, int nCount, DateTime dateTime)
		{
			try
			{
				// Data that arrives while the transport is disabled is dropped.
				if(m_fIsDisposed || !m_fEnabled)
				{
					return;
				}

				switch(m_receiveState)
				{
					case ReceiveState.RS_HEADER:
					{
						byte[] abData;

						if(m_abDataLeft != null)
						{
							// add the buffer that we were unable to process last time
							abData = new byte[m_nRemaining + nCount];
							ArrayHelper.Copy(m_abDataLeft, m_nOffset, 
											abData, 0, m_nRemaining);
							ArrayHelper.Copy(abNetworkData, 0, 
											abData, m_nRemaining, nCount);
							m_abDataLeft = null;
						}
						else
						{
							abData = abNetworkData;
						}

						m_nOffset = 0;
						m_nRemaining += nCount;

						// process any pending messages
						ProcessMessages(abData);

						break;
					}

					case ReceiveState.RS_CLOSING:
					{
						if(m_Message != null)
						{
							if(m_Message.Content != null)
							{
								m_Message.Content.Write(abNetworkData, 0, nCount);
								m_nContentSize = (int)m_Message.Content.Length;
							}
						}	
						break;
					}

					case ReceiveState.RS_CONTENTSEARCH:
					{
						if(m_abBoundary != null)
						{
							byte[] abData;

							if(m_abDataLeft != null)
							{
								// add the buffer that we were unable to process last time
								abData = new byte[m_nRemaining + nCount];
								ArrayHelper.Copy(m_abDataLeft, m_nOffset, 
												abData, 0, m_nRemaining);
								ArrayHelper.Copy(abNetworkData, 0, 
												abData, m_nRemaining, nCount);
								m_abDataLeft = null;
								m_nOffset = 0;
								m_nRemaining += nCount;
							}
							else
							{
								abData = abNetworkData;
								m_nOffset = 0;
								m_nRemaining = nCount;
							}

							// Try to find the remainder of this datagram
							if(FindBoundaryOffset(abData, m_nRemaining, m_abBoundary))
							{
								if(m_Message.Content == null)
								{
									m_Message.Content = new MemoryStream();
								}

								// write up to the boundary
								m_Message.Content.Write(abData, 0, (int)m_nOffset);
								m_Message.ContentSize = (uint)m_Message.Content.Length;

								m_nContentSize = (int)m_Message.Content.Length;
								m_nContentOffset = 0;
								m_abContent = m_Message.Content.GetBuffer();

								m_nRemaining -= (int)m_nOffset;
								
								if(m_Message.Content.Position != 0)
								{
									m_Message.Content.Position = 0;
								}

								try
								{
									m_transportUser.OnTransportMessage(this, m_Message);
								}
								catch
								{
								}

								m_abContent = null;
								m_nContentOffset = m_nContentSize = 0;

								m_receiveState = ReceiveState.RS_HEADER;
								m_Message = CreateMessage();

								if(m_nRemaining > 0)
								{
									ProcessMessages(abData);
								}
							}
							else
							{
								if(m_Message.Content == null)
								{
									m_Message.Content = new MemoryStream();
								}
								
								// boundary not found, add the search buffer and then wait for a new buffer
								m_Message.Content.Write(abData, 0, (int)m_nOffset);
								m_abDataLeft = abData;
								m_nRemaining -= (int)m_nOffset;
							}
						}
					}
						break;

					case ReceiveState.RS_CONTENT:
					{
						if(m_Message != null && (m_nRemaining + nCount) >= m_Message.ContentSize)
						{
							//
							// end of message, content has been read
							//
							int nExtra = (int)(m_Message.ContentSize - m_nRemaining);

							if(m_Message != null && m_Message.Content != null)
							{
								// write the last portion of the data buffer out
								m_Message.Content.Write(abNetworkData, 0, nExtra);
							}

							// set number of bytes read
							m_nRemaining += nCount;	
							m_nRemaining -= (int)m_Message.ContentSize;

							if(m_Message.Content != null)
							{
								m_abContent = m_Message.Content.GetBuffer();
							}

							try
							{
								if(m_Message.Content != null && m_Message.Content.Position != 0)
								{
									m_Message.Content.Position = 0;
								}

								m_transportUser.OnTransportMessage(this, m_Message);
							}
							catch
							{
							}

							m_abContent = null;
							m_nContentOffset = m_nContentSize = 0;

							// start looking for a new message
							m_receiveState = ReceiveState.RS_HEADER;

							m_Message = CreateMessage();

							//
							// we are running over the header lately with the
							// previous code, so lets check to see if there is
							// any data remaining
							//
							if(m_nRemaining > 0)
							{
								//
								// send off whats left of the buffer
								// after m_nExtra bytes have been extracted
								//
								m_nOffset = (uint)nExtra;
								ProcessMessages(abNetworkData);
							}	
						}
						else
						{
							// continue reading message contents
							if(m_Message != null)
							{
								m_Message.Content.Write(abNetworkData, 0, nCount);
							}

							m_nRemaining += nCount;
						}
					}
						break;
				}
			}
			catch(ThreadAbortException)
			{
				Reset();
			}
			catch(Exception e)
			{
				LOG.WARN(e);

				// reset receive state
				Reset();
			}
		}

		private void Reset()
		{
			if(m_Message != null)
			{
				m_Message.Dispose();
			}

			m_receiveState = ReceiveState.RS_HEADER;
			m_nRemaining = 0;
			m_Message = CreateMessage();
			m_abContent = null;
			m_nContentOffset = m_nContentSize = 0;
			m_abDataLeft = null;
			m_nOffset = 0;
		}

		private void ProcessMessages(byte[] abData)
		{
			uint nHeaderBytes = 0;
			uint nContentBytes = 0;
			uint nTotalBytes;
			bool fDecoderError = false;
			
			//
			// parse header and content from stream
			while(true)
			{
				if(m_nRemaining <= 0)
				{
					m_nRemaining = 0;
					break;
				}
				
				bool fHeaderFound = m_Message.FindMessageHeader(abData, (int)m_nOffset, (uint)m_nRemaining, m_abBoundary, out fDecoderError);
				if(!fHeaderFound)
				{
					if(fDecoderError)
					{
						m_nRemaining--;
						m_nOffset++;
						continue;
					}
					else
					{
						if(m_nRemaining > 0)
						{
							m_abDataLeft = abData;
						}
						break;
					}
				}

				try
				{
					m_Message.ReadHeader(abData, m_nOffset, (uint)m_nRemaining,
						ref nHeaderBytes, ref nContentBytes, ref m_abBoundary);

					if(nContentBytes == UInt32.MaxValue)
					{
						m_receiveState = ReceiveState.RS_CONTENTSEARCH;
						m_nRemaining -= (int)nHeaderBytes;
						m_nOffset += nHeaderBytes;

						if(m_nRemaining > 0)
						{
							m_abDataLeft = abData;
							OnDataAvailable(new byte[0], 0, DateTime.Now);
						}
						break;
					}

					// update cursor
					nTotalBytes = nHeaderBytes + nContentBytes;
					m_nOffset += nHeaderBytes;

					// if this is a zero length content buffer, then ignore m_fKeepalive
					if(nContentBytes != 0 || m_fKeepalive == false)	
					{
						if(m_fKeepalive == false)
						{
							m_receiveState = ReceiveState.RS_CLOSING;
							m_nRemaining -= (int)nHeaderBytes;
							
							m_Message.Content = new MemoryStream();
							m_abContent = m_Message.Content.GetBuffer();
							m_nContentSize = 0;
							m_nContentOffset = 0;

							if(m_nRemaining > 0)
							{
								m_Message.Content.Write(abData, (int)m_nOffset, m_nRemaining);
								m_nContentSize = (int)m_Message.Content.Length;
							}

							m_nOffset = 0;
							break;
						}
						else
						{
							m_Message.ContentSize = nContentBytes;

							if(m_nRemaining - nHeaderBytes >= 0)
							{
								//
								// at a minimum, we have received the entire message header
								// now lets check and see if we have received the entire
								// contents, as well
								//
								if(nTotalBytes > m_nRemaining) // no we dont
								{
									m_receiveState = ReceiveState.RS_CONTENT;
									m_nRemaining -= (int)nHeaderBytes;

									if(nContentBytes > int.MaxValue)
									{
										throw new InvalidDataException("Content length exceeds the supported size");
									}

									// create memory stream, we have more to process; it grows as content arrives
									m_Message.Content = new MemoryStream();
									m_abContent = m_Message.Content.GetBuffer();
									m_nContentSize = (int)nContentBytes;
									m_nContentOffset = 0;

									if(m_nRemaining > 0)
									{
										// write existing content
										m_Message.Content.Write(abData, (int)m_nOffset, m_nRemaining);
									}

									m_nOffset = 0;
									break;
								}
								else // yes we have
								{
									// create a special memory stream that is really attached to the data stream
									m_abContent = abData;
									m_nContentSize = (int)nContentBytes;
									m_nContentOffset = (int)m_nOffset;
									m_Message.Content = new MemoryStream(m_abContent, (int)m_nOffset, (int)nContentBytes, true, true);

									// remove header and content bytes from local total
									m_nRemaining -= (int)nTotalBytes;
									m_nOffset += nContentBytes;
								}
							}
						}
					}
					else
					{
						// always decrement remaining by total bytes
						m_nRemaining -= (int)nTotalBytes;
					}

					// notify subscribers that we have received a complete message
					// and then discard it. if the subscriber needs to reference
					// the message, it is his/her responsibility to copy it for
					// safe keeping.
					if(m_transportUser != null)
					{
						// reset content stream for reading
						if(m_Message.Content != null && (int)m_Message.Content.Position > 0)
						{
							m_Message.Content.Position = 0;
						}

						// process message application level
						try
						{
							m_transportUser.OnTransportMessage(this, m_Message);
						}
						catch
						{
						}
					}

					m_abContent = null;
					m_nContentOffset = m_nContentSize = 0;

					// start looking for a new message
					m_Message = CreateMessage();
				}
				catch(ThreadAbortException)
				{
					Reset();
					break;
				}
				catch(Exception e)
				{
					LOG.WARN(e);

					// reset receive state
					Reset();
					break;
				}
			}
		}

		#region IDisposable Members

		~MessageTransport()
		{
			InternalDispose(false);
		}

		/// <summary>
		/// Disposes of this object
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			InternalDispose(true);
		}

		/// <summary>
		/// Called to dispose of this object. 
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected void InternalDispose(bool fDisposing)
		{
			if(m_fIsDisposed == false)
			{
				try
				{
					if(fDisposing)
					{
						if(m_dataConnection != null)
						{
							m_dataConnection.Close();
							m_dataConnection = null;
						}

						if(m_Message != null)
						{
							m_Message.Dispose();
							m_Message = null;
						}
					}
				}
				finally
				{
					m_fIsDisposed = true;
				}
			}
		}

		#endregion
	}
}
